/*
 * Contract for live metrics: a current snapshot, read-only histories of CPU and RAM use and of CPU
 * and GPU temperatures, and a callback monitor that defaults to 1500 ms intervals.
 */
using BravoTo.Core.Models;
namespace BravoTo.Core.Interfaces;

public interface ISystemMonitorService
{
    IReadOnlyList<double> CpuHistory { get; }
    IReadOnlyList<double> RamHistory { get; }
    IReadOnlyList<double> CpuTempHistory { get; }
    IReadOnlyList<double> GpuTempHistory { get; }
    Task<SystemMetrics> GetCurrentMetricsAsync();
    void StartMonitoring(Action<SystemMetrics> onMetricsUpdated, int intervalMs = 1500);
}

/*
 * Contract for a periodic monitor: set a rule, start it with an interval in milliseconds, stop it,
 * and read the last evaluation or subscribe to alert changes.
 */
using BravoTo.Core.Models;
namespace BravoTo.Core.Interfaces;

public interface IHealthMonitorService
{
    MonitorEvaluation LastEvaluation { get; }
    event Action<MonitorEvaluation>? AlertChanged;
    void SetRule(MonitorRule rule);
    void Start(int intervalMs);
    void Stop();
}

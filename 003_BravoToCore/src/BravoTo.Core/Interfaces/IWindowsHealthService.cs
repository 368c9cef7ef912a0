/*
 * Contract for Windows health status, running a named system tool with streamed output and
 * cancellation, and creating a restore point.
 */
using BravoTo.Core.Models;
namespace BravoTo.Core.Interfaces;

public interface IWindowsHealthService
{
    Task<WindowsHealthStatus> GetHealthStatusAsync();
    Task<string> RunSystemToolAsync(string toolName, IProgress<string>? outputProgress, CancellationToken cancellationToken);
    Task<bool> CreateRestorePointAsync(string description);
}

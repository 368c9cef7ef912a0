/*
 * Contract for deeper checks: event log issues, scheduled tasks, drive health and Defender status,
 * plus enabling or disabling a task by its path.
 */
using BravoTo.Core.Models;
namespace BravoTo.Core.Interfaces;

public interface IDeepDiagnosticsService
{
    Task<List<EventLogIssue>> GetEventLogIssuesAsync();
    Task<List<ScheduledTaskInfo>> GetScheduledTasksAsync();
    Task<List<DriveHealthInfo>> GetDriveHealthAsync();
    Task<DefenderStatus> GetDefenderStatusAsync();
    Task<bool> SetTaskEnabledAsync(string taskPath, bool enabled);
}

/*
 * Contract for a single weekly maintenance task: read its nullable status, register it for a day
 * and hour, or remove it.
 */
using BravoTo.Core.Models;
namespace BravoTo.Core.Interfaces;

public interface IMaintenanceSchedulerService
{
    Task<ScheduledTaskStatus?> GetTaskAsync();
    Task<bool> RegisterWeeklyAsync(DayOfWeek day, int hour);
    Task<bool> UnregisterAsync();
}

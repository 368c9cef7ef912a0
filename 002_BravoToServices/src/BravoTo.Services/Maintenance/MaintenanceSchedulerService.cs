/*
 * Registers, queries and removes the weekly maintenance task by running schtasks with arguments
 * from MaintenanceTaskBuilder. On other platforms every method returns null or false without
 * running anything.
 */
using BravoTo.Core.Interfaces;
using BravoTo.Core.Models;
using BravoTo.Core.Utilities;

namespace BravoTo.Services.Maintenance;

/// <summary>
/// Haftalık bakım görevini schtasks ile kaydeder, sorgular ve kaldırır. Görev uygulamayı
/// --maintenance ile başlatır (App.xaml.cs penceresiz bakıma yönlendirir).
/// </summary>
public class MaintenanceSchedulerService : IMaintenanceSchedulerService
{
    public async Task<ScheduledTaskStatus?> GetTaskAsync()
    {
        if (!OperatingSystem.IsWindows()) return null;
        var run = await ProcessRunner.RunAsync("schtasks", MaintenanceTaskBuilder.BuildQueryArguments());
        // A failed query yields null; otherwise only the first parsed task row is returned.
        return run.Succeeded ? ScheduledTaskParser.Parse(run.Output).FirstOrDefault() : null;
    }

    public async Task<bool> RegisterWeeklyAsync(DayOfWeek day, int hour)
    {
        // The task relaunches this executable, so registration is refused when the process path is
        // unknown.
        if (!OperatingSystem.IsWindows() || string.IsNullOrEmpty(Environment.ProcessPath)) return false;
        var run = await ProcessRunner.RunAsync("schtasks", MaintenanceTaskBuilder.BuildCreateArguments(Environment.ProcessPath, day, hour));
        // The exit code and trimmed output are logged so a failed registration leaves its reason
        // in the log.
        Logger.Info($"Bakım görevi kaydı ({day} {hour:00}:00): çıkış kodu {run.ExitCode} {run.Output.Trim()}");
        return run.Succeeded;
    }

    public async Task<bool> UnregisterAsync()
    {
        if (!OperatingSystem.IsWindows()) return false;
        var run = await ProcessRunner.RunAsync("schtasks", MaintenanceTaskBuilder.BuildDeleteArguments());
        Logger.Info($"Bakım görevi kaldırma: çıkış kodu {run.ExitCode}");
        return run.Succeeded;
    }
}

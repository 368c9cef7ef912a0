/*
 * Checks the maintenance and deep-diagnostics services against the real machine. Disk optimisation
 * rows must mirror the fixed, ready drives that DriveInfo reports. Protected system tasks and
 * packages are refused on every platform, and off Windows each Windows-only query must return an
 * empty or negative result rather than invented data.
 */
using BravoTo.Services.Diagnostics;
using BravoTo.Services.Maintenance;

namespace BravoTo.Tests;

public class MaintenanceTests
{
    [Fact]
    public async Task DiskRows_ListThisMachinesFixedDrivesWithTheirSizes()
    {
        var rows = await new MaintenanceService().GetDiskOptimizationStatusAsync();
        var expected = DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady).ToList();

        // Drive names lose their trailing backslash and keep DriveInfo's order.
        Assert.Equal(expected.Select(d => d.Name.TrimEnd('\\')), rows.Select(r => r.Drive));
        Assert.All(rows.Zip(expected), p =>
        {
            Assert.Equal(p.Second.TotalSize, p.First.TotalBytes);
            Assert.InRange(p.First.FreeBytes, 0, p.First.TotalBytes);
            // Off Windows every row reports a failed analysis, a null percentage and a Turkish
            // note that the operation runs only on Windows.
            if (!OperatingSystem.IsWindows())
                Assert.Equal((false, (double?)null, "Bu işlem yalnızca Windows'ta çalışır; analiz yapılamadı."),
                    (p.First.AnalysisOk, p.First.FragmentationPercent, p.First.AnalysisNote));
        });
    }

    [Fact]
    public async Task ProtectedTasksAndPackagesAreRefusedAndOffWindowsNothingIsInvented()
    {
        var deep = new DeepDiagnosticsService();
        var maintenance = new MaintenanceService();

        Assert.False(await deep.SetTaskEnabledAsync(@"\Microsoft\Windows\Defrag\ScheduledDefrag", false));
        Assert.False(await maintenance.UninstallAppxAsync("Microsoft.Windows.ShellExperienceHost"));
        // Everything below asserts empty results, which only holds off Windows, so the test stops
        // here on Windows.
        if (OperatingSystem.IsWindows()) return;

        Assert.Empty(await deep.GetEventLogIssuesAsync());
        Assert.Empty(await deep.GetScheduledTasksAsync());
        Assert.Empty(await deep.GetDriveHealthAsync());
        Assert.False((await deep.GetDefenderStatusAsync()).Available);
        var store = await maintenance.RunComponentStoreCleanupAsync();
        // Off Windows the cleanup reports Completed true with Success false and no elevation
        // requirement.
        Assert.Equal((true, false, false), (store.Completed, store.Success, store.ElevationRequired));
        Assert.Empty(await maintenance.GetAppxAppsAsync());
        Assert.Null(await new MaintenanceSchedulerService().GetTaskAsync());
        Assert.False(await new MaintenanceSchedulerService().RegisterWeeklyAsync(DayOfWeek.Monday, 9));
    }
}

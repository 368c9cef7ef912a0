/*
 * Contract for maintenance actions: disk optimization status and optimization of one drive,
 * component store cleanup with progress, and listing or uninstalling packaged apps by package
 * name.
 */
using BravoTo.Core.Models;
namespace BravoTo.Core.Interfaces;

public interface IMaintenanceService
{
    Task<List<DiskOptimizationRow>> GetDiskOptimizationStatusAsync();
    Task<bool> OptimizeDiskAsync(string drive, IProgress<string>? progress = null);
    Task<ComponentStoreResult> RunComponentStoreCleanupAsync(IProgress<string>? progress = null);
    Task<List<AppxAppInfo>> GetAppxAppsAsync();
    Task<bool> UninstallAppxAsync(string packageName);
}

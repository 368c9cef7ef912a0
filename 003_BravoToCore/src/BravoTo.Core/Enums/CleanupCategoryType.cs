/*
 * Names the groups of removable files that a CleanupItem's Category can hold.
 */
namespace BravoTo.Core.Enums;

public enum CleanupCategoryType
{
    TemporaryFiles,
    WindowsUpdateCache,
    ThumbnailCache,
    ErrorReports,
    CrashDumps,
    DirectXShaderCache,
    DeliveryOptimization,
    WindowsLogs,
    BrowserCache
}

namespace BravoTo.Core.Utilities;

/// <summary>
/// Detects the headless Windows Task Scheduler invocation contract for the app (shared with App.xaml.cs).
/// </summary>
public static class MaintenanceMode
{
    public static bool IsMaintenanceMode(IEnumerable<string>? args)
    {
        // The flag can be in any position and matches case-insensitively, so "--MAINTENANCE" also
        // counts. Null args means a normal launch.
        return args != null && args.Any(a => string.Equals(a, "--maintenance", StringComparison.OrdinalIgnoreCase));
    }
}

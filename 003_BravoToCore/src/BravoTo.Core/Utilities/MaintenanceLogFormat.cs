namespace BravoTo.Core.Utilities;

/// <summary>
/// Canonical one-line format for maintenance completion records appended to the rotating log file.
/// </summary>
public static class MaintenanceLogFormat
{
    public static string BuildLogLine(DateTime when, long bytesFreed, int itemCount, string? note = "")
    {
        // Integer division truncates. 1,572,864 bytes gives 1 MB, and anything under 1 MiB gives
        // 0.
        long mb = bytesFreed / 1024 / 1024;
        string baseLine = $"{when:yyyy-MM-dd HH:mm:ss} maintenance complete: {itemCount} item(s), {mb} MB freed";
        // A null or blank note adds nothing; otherwise the trimmed note follows " - ".
        return string.IsNullOrWhiteSpace(note) ? baseLine : baseLine + " - " + note.Trim();
    }
}

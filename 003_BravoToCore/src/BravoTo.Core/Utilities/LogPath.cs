namespace BravoTo.Core.Utilities;

/// <summary>
/// Pure daily-log filename builder lifted from Logger: one log file per calendar day.
/// </summary>
public static class LogPath
{
    public static string GetDailyLogPath(string directory, DateTime now)
    {
        // The name depends only on the date part of now, so every call on the same day gets the
        // same file.
        return Path.Combine(directory, $"quadarel_doctor_{now:yyyyMMdd}.log");
    }
}

/*
 * Static logging front end. Each call formats a timestamped, level-tagged line and appends it to a
 * per-day file under local app data. It then stores the line in a 200-line buffer and raises
 * OnLogAdded. Failures from file I/O or from listeners are swallowed.
 */
using System.Collections.Generic;

namespace BravoTo.Core.Utilities;

public static class Logger
{
    private static readonly object _lock = new();
    private static readonly string LogDir =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "BravoTo", "Logs");
    private static string LogFilePath = LogPath.GetDailyLogPath(LogDir, DateTime.Now);
    private static DateOnly _logFileDate = DateOnly.FromDateTime(DateTime.Now);
    private static readonly LogBuffer RecentBuffer = new(200);

    public static event Action<string>? OnLogAdded;

    static Logger()
    {
        try
        {
            if (!Directory.Exists(LogDir))
                Directory.CreateDirectory(LogDir);
        }
        catch
        {
            // Sessizce geç: logger çökerse programın çakılmasını istemiyoruz.
        }
    }

    public static void Info(string message) => Log("INFO", message);
    public static void Warning(string message) => Log("WARN", message);
    public static void Error(string message, Exception? ex = null)
    {
        string details = ex != null ? $"{message} | Exception: {ex}" : message;
        Log("ERROR", details);
    }

    /// <summary>
    /// Takes the newest max lines from a buffer snapshot; because the buffer holds 200 lines,
    /// larger values return at most 200.
    /// </summary>
    public static IReadOnlyList<string> GetRecentLines(int max = 100)
        => RecentBuffer.ToList().TakeLast(max).ToList();

    public static string GetLogDirectory() => LogDir;

    public static string GetCurrentLogPath() => LogFilePath;

    private static void Log(string level, string message)
    {
        string timestamp = DateTime.Now.ToString("HH:mm:ss");
        string line = $"[{timestamp}] [{level}] {message}";

        try
        {
            lock (_lock)
            {
                // The day check and the path swap share the append's lock, so the first write
                // after midnight goes to the new day's file.
                DateOnly today = DateOnly.FromDateTime(DateTime.Now);
                if (today != _logFileDate)
                {
                    _logFileDate = today;
                    LogFilePath = LogPath.GetDailyLogPath(LogDir, DateTime.Now);
                }
                // Disk dolduysa vs.: satır yine de son satırlara ve dinleyicilere gider.
                try { File.AppendAllText(LogFilePath, line + Environment.NewLine); } catch { }
            }

            // The buffer and the event run outside the lock, so a slow listener does not hold up
            // file writes; the outer catch absorbs any listener exception.
            RecentBuffer.Add(line);
            OnLogAdded?.Invoke(line);
        }
        catch
        {
            // Dinleyici hata verirse programın çakılmasına izin verilmemeli.
        }
    }
}

/*
 * Collects the raw data for a deep-diagnostics view: critical and error events from the System and
 * Application logs, scheduled tasks through a PowerShell script, physical disks and Defender
 * status through WMI. Interpretation is left to the Core classifiers (EventLogSummarizer,
 * ScheduledTaskAnalyzer, DriveHealthClassifier, DefenderAgeClassifier), which turn that data into
 * the returned models. Blocking event-log and WMI reads run inside Task.Run, while the task list
 * and the enable/disable call await ProcessRunner. Off Windows every read returns an empty list or
 * a default DefenderStatus. Event-log and task-list read or parse failures are logged as warnings,
 * not thrown.
 */
using System.Diagnostics.Eventing.Reader;
using System.Management;
using System.Runtime.Versioning;
using System.Text.Json;
using BravoTo.Core.Interfaces;
using BravoTo.Core.Models;
using BravoTo.Core.Utilities;

namespace BravoTo.Services.Diagnostics;

/// <summary>
/// Derin Teşhis sayfası: olay günlüğü, planlı görevler, fiziksel disk sağlığı ve Defender durumu.
/// Ham veriyi Windows'tan okur, yorumu Core'daki saf mantığa bırakır. Windows dışında "yok" yanıtı verir.
/// </summary>
public class DeepDiagnosticsService : IDeepDiagnosticsService
{
    /// <summary>
    /// Limits the rows taken from each log, so at most 1000 raw rows reach the summarizer across
    /// both logs.
    /// </summary>
    private const int MaxEventRowsPerLog = 500;
    private static readonly string[] EventLogs = { "System", "Application" };

    // Get-ScheduledTask + Get-ScheduledTaskInfo → JSON dizi (tarih ISO 8601, hiç çalışmamışsa null).
    private const string TaskScript =
        "$rows = Get-ScheduledTask | ForEach-Object { " +
        "$i = $_ | Get-ScheduledTaskInfo -ErrorAction SilentlyContinue; " +
        "[pscustomobject]@{ Name = $_.TaskName; Path = $_.TaskPath; State = [string]$_.State; " +
        "LastRun = if ($i -and $i.LastRunTime -and $i.LastRunTime.Year -ge 2000) { $i.LastRunTime.ToString('o') } else { $null }; " +
        "LastResult = if ($i) { [long]$i.LastTaskResult } else { 0 } } }; " +
        "ConvertTo-Json -Compress -InputObject @($rows)";

    // Bilgi amaçlı Task Scheduler sonuç kodları (SCHED_S_*): hata sayılmaz.
    private static readonly HashSet<long> InformationalResults = new() { 0, 0x41300, 0x41301, 0x41302, 0x41303, 0x41304, 0x41305, 0x41306 };

    public Task<List<EventLogIssue>> GetEventLogIssuesAsync()
    {
        return Task.Run(() =>
        {
            if (!OperatingSystem.IsWindows()) return new List<EventLogIssue>();
            // Taken once so that the cutoff is fixed for the whole summary.
            DateTime now = DateTime.Now;
            var rows = new List<RawEventLogEntry>();
            foreach (string log in EventLogs) rows.AddRange(ReadCriticalAndErrors(log));
            // The 24-hour cutoff matches the 86,400,000 ms window in the XPath query, so the
            // summarizer applies the same window again on its side.
            return EventLogSummarizer.Summarize(rows, now.AddHours(-24));
        });
    }

    public async Task<List<ScheduledTaskInfo>> GetScheduledTasksAsync()
    {
        if (!OperatingSystem.IsWindows()) return new List<ScheduledTaskInfo>();
        // The script wraps its rows in @(...) before ConvertTo-Json, so even a single task comes
        // back as a JSON array and EnumerateArray works.
        var run = await ProcessRunner.RunPowerShellAsync(TaskScript);
        // Covers both a process that did not start (its output is then the exception message) and
        // a nonzero exit code.
        if (!run.Succeeded)
        {
            Logger.Warning($"Planlı görevler okunamadı: {run.Output.Trim()}");
            return new List<ScheduledTaskInfo>();
        }

        var rows = new List<RawScheduledTask>();
        // A bad element stops parsing, but the rows added before it are kept and still analyzed;
        // if the third task lacks "LastResult", the first two are returned.
        try
        {
            using var json = JsonDocument.Parse(run.Output);
            foreach (var task in json.RootElement.EnumerateArray())
            {
                string state = task.GetProperty("State").GetString() ?? string.Empty;
                long lastResult = task.GetProperty("LastResult").GetInt64();
                // The script writes JSON null when the task never ran or its year is before 2000,
                // and GetString then gives null, so LastRunTime stays null.
                string? lastRun = task.GetProperty("LastRun").GetString();
                // A raw "Ready" task whose last result is not informational becomes
                // "OperationFailed" (result 0 stays "Ready"), and any other state becomes
                // "Unknown". Enabled is derived from the raw state, so only "Disabled" counts as
                // off. The trailing backslash is trimmed from the path, so
                // "\Microsoft\Windows\Defrag\" becomes "\Microsoft\Windows\Defrag".
                rows.Add(new RawScheduledTask
                {
                    Name = task.GetProperty("Name").GetString() ?? string.Empty,
                    TaskPath = (task.GetProperty("Path").GetString() ?? string.Empty).TrimEnd('\\'),
                    State = state switch
                    {
                        "Disabled" => "Disabled",
                        "Running" => "Running",
                        "Ready" when !InformationalResults.Contains(lastResult) => "OperationFailed",
                        "Ready" => "Ready",
                        _ => "Unknown"
                    },
                    LastRunTime = lastRun is null ? null : DateTime.Parse(lastRun, null, System.Globalization.DateTimeStyles.RoundtripKind),
                    Enabled = state != "Disabled"
                });
            }
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException or KeyNotFoundException or FormatException)
        {
            Logger.Warning($"Planlı görev çıktısı çözümlenemedi: {ex.Message}");
        }
        // The list may be empty or partial after a parse error; Analyze sorts and flags whatever
        // was read.
        return ScheduledTaskAnalyzer.Analyze(rows, DateTime.Now);
    }

    public Task<List<DriveHealthInfo>> GetDriveHealthAsync()
    {
        return Task.Run(() =>
        {
            if (!OperatingSystem.IsWindows()) return new List<DriveHealthInfo>();
            return StorageWmi.GetPhysicalDisks().Select(disk =>
            {
                // Health is 100 minus wear, clamped: wear 7 gives 93, wear 120 gives 0. A disk
                // without a wear value gets null.
                int? healthPercent = disk.Wear.HasValue ? Math.Clamp(100 - disk.Wear.Value, 0, 100) : null;
                // SmartStatus is preferred, and HealthText is used only when SmartStatus is null.
                var (level, key) = DriveHealthClassifier.Classify(healthPercent, disk.SmartStatus ?? disk.HealthText);
                return new DriveHealthInfo
                {
                    Model = disk.Model,
                    MediaType = DriveHealthClassifier.MapMediaType(disk.MediaType),
                    SizeBytes = disk.SizeBytes,
                    HealthPercent = healthPercent,
                    TemperatureC = disk.TemperatureC,
                    Level = level,
                    MessageKey = key
                };
            }).ToList();
        });
    }

    public Task<DefenderStatus> GetDefenderStatusAsync()
    {
        return Task.Run(() =>
        {
            if (!OperatingSystem.IsWindows()) return new DefenderStatus();
            // Only the first instance is used. With no instance, a default DefenderStatus is
            // returned and Available is not set.
            var mp = StorageWmi.Query(@"root\Microsoft\Windows\Defender", "SELECT * FROM MSFT_MpComputerStatus").FirstOrDefault();
            if (mp is null) return new DefenderStatus();

            DateTime? lastUpdated = null;
            // The value is in WMI DMTF datetime form. A missing or empty value leaves lastUpdated
            // null.
            if (StorageWmi.Text(mp, "AntivirusSignatureLastUpdated") is { Length: > 0 } dmtf)
            {
                try { lastUpdated = ManagementDateTimeConverter.ToDateTime(dmtf); }
                catch (ArgumentException) { /* okunamayan tarih: yaş bilinmiyor */ }
            }
            // An unreadable date gives a null age, which Classify turns into the "unknown" band.
            int? ageDays = DefenderAgeClassifier.AgeInDays(lastUpdated, DateTime.Now);
            // The "is true" tests make a null or non-boolean WMI value count as disabled.
            return new DefenderStatus
            {
                Available = true,
                RealTimeProtectionEnabled = mp["RealTimeProtectionEnabled"] is true,
                IoProtectionEnabled = mp["IoavProtectionEnabled"] is true,
                BehaviorMonitorEnabled = mp["BehaviorMonitorEnabled"] is true,
                SignatureLastUpdated = lastUpdated,
                SignatureAgeDays = ageDays,
                SignatureBand = DefenderAgeClassifier.Classify(ageDays).Level
            };
        });
    }

    public async Task<bool> SetTaskEnabledAsync(string taskPath, bool enabled)
    {
        // This check comes before the OS check, so a locked path is refused and logged on every
        // platform.
        if (ScheduledTaskAnalyzer.IsSystemTask(taskPath))
        {
            Logger.Warning($"Sistem görevi değiştirilemez (kilitli): {taskPath}");
            return false;
        }
        if (!OperatingSystem.IsWindows()) return false;
        // The path goes in as its own list argument, so a task name with spaces reaches schtasks
        // as one argument without manual quoting.
        var run = await ProcessRunner.RunAsync("schtasks", new[] { "/Change", "/TN", taskPath, enabled ? "/ENABLE" : "/DISABLE" });
        Logger.Info($"schtasks /Change {taskPath} {(enabled ? "/ENABLE" : "/DISABLE")}: çıkış kodu {run.ExitCode}");
        return run.Succeeded;
    }

    [SupportedOSPlatform("windows")]
    private static IEnumerable<RawEventLogEntry> ReadCriticalAndErrors(string log)
    {
        var rows = new List<RawEventLogEntry>();
        try
        {
            // Level 1 is critical and level 2 is error, within the last 86,400,000 ms (24 h).
            // ReverseDirection reads newest first, so the per-log cap keeps the most recent
            // events.
            var query = new EventLogQuery(log, PathType.LogName,
                "*[System[(Level=1 or Level=2) and TimeCreated[timediff(@SystemTime) <= 86400000]]]")
            { ReverseDirection = true };
            using var reader = new EventLogReader(query);
            // The next record is read only while the list is below the cap; otherwise the loop
            // ends, so the record after the 500th is never fetched.
            for (EventRecord? record = reader.ReadEvent(); record != null; record = rows.Count < MaxEventRowsPerLog ? reader.ReadEvent() : null)
            {
                using (record)
                {
                    string message;
                    // If the description cannot be formatted, the row is still added with an empty
                    // message.
                    try { message = record.FormatDescription() ?? string.Empty; }
                    catch (EventLogException) { message = string.Empty; }
                    // Any level other than 1 is labelled "Error", since the query asks only for 1
                    // and 2. A missing provider falls back to the log name, and a missing time
                    // becomes DateTime.MinValue, which falls before any cutoff. Only the first
                    // line of the message is kept.
                    rows.Add(new RawEventLogEntry
                    {
                        Source = record.ProviderName ?? log,
                        Level = record.Level == 1 ? "Critical" : "Error",
                        Time = record.TimeCreated ?? DateTime.MinValue,
                        Message = message.Split('\n')[0].Trim()
                    });
                }
            }
        }
        catch (Exception ex) when (ex is EventLogException or UnauthorizedAccessException)
        {
            // Rows read before the failure are still returned, and the other log is read as usual.
            Logger.Warning($"'{log}' olay günlüğü okunamadı: {ex.Message}");
        }
        return rows;
    }
}

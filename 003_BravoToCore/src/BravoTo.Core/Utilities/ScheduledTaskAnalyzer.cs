using BravoTo.Core.Models;

namespace BravoTo.Core.Utilities;

/// <summary>
/// Pure sorting / flagging over already-fetched Task Scheduler rows.
/// Tasks are ordered by last run time descending (input order on ties) and
/// capped at maxTasks. A task flagged BOTH failed and heavy gets the
/// failed reason: failed is the actionable one.
/// </summary>
public static class ScheduledTaskAnalyzer
{
    public static readonly IReadOnlyList<string> KnownHeavyTasks = new[]
    {
        "ScheduledDefrag",
        "DiskDefrag",
        "Schedule Scan Static",
        "Consolidator",
        "Cache Maintenance",
        "Antimalware Service Executable",
        "Microsoft-Windows-DiskDiagnosticDataCollector",
        "StartComponentCleanup",
    };

    public static readonly IReadOnlyList<string> FailedStates = new[]
    {
        "OperationFailed",
        "Unknown",
    };

    public static List<ScheduledTaskInfo> Analyze(
        IEnumerable<RawScheduledTask>? tasks,
        DateTime now,
        TimeSpan? recentWindow = null,
        int maxTasks = 30)
    {
        if (tasks == null || maxTasks < 1)
        {
            return new List<ScheduledTaskInfo>();
        }

        // A null window means the last 24 hours.
        TimeSpan window = recentWindow ?? TimeSpan.FromHours(24);
        var infos = new List<ScheduledTaskInfo>();
        foreach (RawScheduledTask? t in tasks)
        {
            if (t == null)
            {
                continue;
            }

            var info = new ScheduledTaskInfo
            {
                Name = t.Name,
                TaskPath = t.TaskPath,
                State = t.State,
                LastRunTime = t.LastRunTime,
                Enabled = t.Enabled,
                CanModify = !IsSystemTask(t.TaskPath)
            };

            string reason = string.Empty;
            // State must equal a listed name, ignoring case. Failed is checked first so it wins
            // over heavy. The recent check includes the window edge, and a LastRunTime later than
            // now also counts as recent.
            if (FailedStates.Any(s => string.Equals(s, t.State, StringComparison.OrdinalIgnoreCase)))
            {
                reason = "failed";
            }
            else if (t.LastRunTime.HasValue
                     && now - t.LastRunTime.Value <= window
                     && IsKnownHeavy(t.Name))
            {
                reason = "heavy-recent";
            }

            info.NeedsAttention = reason.Length > 0;
            info.AttentionReason = reason;
            infos.Add(info);
        }

        // Tasks that never ran sort last, because they are treated as DateTime.MinValue. The index
        // tie-break keeps input order among equal times.
        return infos
            .Select((t, i) => (t, i))
            .OrderByDescending(x => x.t.LastRunTime ?? DateTime.MinValue)
            .ThenBy(x => x.i)
            .Select(x => x.t)
            .Take(maxTasks)
            .ToList();
    }

    /// <summary>
    /// True for built-in Microsoft Windows tasks, which act as their own
    /// watchdog and must be observe-only. Third-party agents (Dropbox, Espresso,
    /// updaters) live outside \Microsoft\Windows and stay actionable.
    /// </summary>
    public static bool IsSystemTask(string? taskPath)
    {
        // Leading backslashes are ignored. A null or empty path counts as non-system and stays
        // modifiable.
        return !string.IsNullOrEmpty(taskPath)
               && taskPath.TrimStart('\\').StartsWith("Microsoft\\Windows", StringComparison.OrdinalIgnoreCase);
    }

    public static bool IsKnownHeavy(string? name)
    {
        // Names must match exactly apart from case; a name that only contains an entry is not
        // heavy.
        return name != null
               && KnownHeavyTasks.Any(k => name.Equals(k, StringComparison.OrdinalIgnoreCase));
    }
}

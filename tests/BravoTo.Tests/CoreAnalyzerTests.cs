/*
 * Checks the Core ranking logic against one fixed reference time: how event-log rows are grouped
 * and ordered, how scheduled tasks are flagged, locked and sorted, and how the command palette
 * ranks its matches.
 */
using BravoTo.Core.Models;
using BravoTo.Core.Utilities;

namespace BravoTo.Tests;

public class CoreAnalyzerTests
{
    private static readonly DateTime Now = new(2026, 12, 10, 12, 0, 0);

    /// <summary>
    /// The hour offset is counted back from Now, so 48 falls outside the 24-hour cutoff used below.
    /// </summary>
    private static RawEventLogEntry Ev(string source, string level, int hoursAgo, string msg = "m")
        => new() { Source = source, Level = level, Time = Now.AddHours(-hoursAgo), Message = msg };

    [Fact]
    public void EventLogSummarizer_WeighsCriticalsOrdersByScoreCountFirstSeenAndCaps()
    {
        var rows = new[]
        {
            Ev("Disk", "Error", 3, "old"), Ev("Disk", "Error", 1, "newest"),
            Ev("Kernel-Power", "Critical", 2),
            Ev("App", "Error", 5), Ev("App", "Error", 4), Ev("App", "Error", 6),
            Ev("Tie", "Error", 1), Ev("Tie", "Error", 1),
            Ev("Ancient", "Critical", 48),
            null!,
        };

        var issues = EventLogSummarizer.Summarize(rows, Now.AddHours(-24));

        // App's three errors score 3.0, the same as Kernel-Power's single critical, and the larger
        // count puts App first. Disk and Tie both score 2.0, and Disk comes first because it was
        // first seen earlier. Ancient is outside the cutoff, and the null row is skipped.
        Assert.Equal(new[] { "App", "Kernel-Power", "Disk", "Tie" }, issues.Select(i => i.Source));
        Assert.Equal((3.0, 3), (issues[0].SeverityScore, issues[0].Count));
        Assert.Equal((3.0, 1), (issues[1].SeverityScore, issues[1].Count));
        // The latest message is taken from the row with the newest time (1 h ago), not from the
        // older "old" row.
        Assert.Equal(("newest", Now.AddHours(-1)), (issues[2].LatestMessage, issues[2].LatestTime));
        Assert.Equal(2, EventLogSummarizer.Summarize(rows, Now.AddHours(-24), maxIssues: 2).Count);
        // A null input gives an empty list instead of throwing.
        Assert.Empty(EventLogSummarizer.Summarize(null, Now));
    }

    [Fact]
    public void ScheduledTaskAnalyzer_FlagsFailedOverHeavyLocksSystemTasksAndSortsByLastRun()
    {
        var tasks = new[]
        {
            new RawScheduledTask { Name = "Never", TaskPath = @"\Vendor", State = "Ready", LastRunTime = null },
            new RawScheduledTask { Name = "ScheduledDefrag", TaskPath = @"\Microsoft\Windows\Defrag", State = "Ready", LastRunTime = Now.AddHours(-2) },
            new RawScheduledTask { Name = "StartComponentCleanup", TaskPath = @"\Microsoft\Windows\Servicing", State = "OperationFailed", LastRunTime = Now.AddHours(-1) },
            new RawScheduledTask { Name = "Consolidator", TaskPath = @"\Microsoft\Windows\Customer Experience", State = "Ready", LastRunTime = Now.AddDays(-3) },
            new RawScheduledTask { Name = "Updater", TaskPath = @"\Dropbox", State = "Unknown", LastRunTime = Now.AddDays(-3) },
        };

        var infos = ScheduledTaskAnalyzer.Analyze(tasks, Now);

        // Sorted by last run time, newest first. The two tasks at three days stay in input order
        // here, and a task that never ran comes last.
        Assert.Equal(new[] { "StartComponentCleanup", "ScheduledDefrag", "Consolidator", "Updater", "Never" }, infos.Select(t => t.Name));
        // The "Unknown" state is flagged as failed just like "OperationFailed". ScheduledDefrag,
        // run 2 h ago, is flagged heavy-recent.
        Assert.Equal(new[] { "failed", "heavy-recent", "", "failed", "" }, infos.Select(t => t.AttentionReason));
        // Tasks under \Microsoft\Windows are locked. The other two paths can be changed.
        Assert.Equal(new[] { false, false, false, true, true }, infos.Select(t => t.CanModify));
        Assert.Equal("DD_TaskAttention_Heavy", infos[1].AttentionReasonKey);
        Assert.Equal("DD_TaskState_OperationFailed", infos[0].StateKey);
        Assert.Equal(2, ScheduledTaskAnalyzer.Analyze(tasks, Now, maxTasks: 2).Count);
        // A root folder whose name only starts with "Microsoft" is not treated as a system task,
        // so the match follows path segments.
        Assert.False(ScheduledTaskAnalyzer.IsSystemTask(@"\MicrosoftEdgeUpdate"));
    }

    [Fact]
    public void PaletteEngine_RanksExactPrefixWordContainsSubsequenceCategory()
    {
        var all = new List<PaletteEntry>
        {
            new() { Id = "sub", Title = "Disk Temizle", Category = "Aksiyon" },
            new() { Id = "contains", Title = "Santaral Testi", Category = "Aksiyon" },
            new() { Id = "word", Title = "Hızlı Tara", Category = "Aksiyon" },
            new() { Id = "prefix", Title = "Tarayıcı", Category = "Aksiyon" },
            new() { Id = "exact", Title = "Tara", Category = "Aksiyon" },
            new() { Id = "cat", Title = "Ayarlar", Category = "Tara-Görünüm" },
            new() { Id = "none", Title = "Rapor", Category = "Belge" },
        };

        // The query is trimmed and matched case-insensitively. The order is exact title, title
        // prefix, word start, substring ("Santaral" contains "tara"), and finally a category
        // match. "Rapor" matches nothing.
        Assert.Equal(new[] { "exact", "prefix", "word", "contains", "cat" }, PaletteEngine.Search(all, "  Tara ").Select(e => e.Id));
        // d, t, m, l appear in order in "Disk Temizle", so it matches as a subsequence and no
        // other title does.
        Assert.Equal(new[] { "sub" }, PaletteEngine.Search(all, "dtml").Select(e => e.Id));
        // An empty query returns entries in input order, cut to max.
        Assert.Equal(new[] { "sub", "contains" }, PaletteEngine.Search(all, "", max: 2).Select(e => e.Id));
        Assert.Empty(PaletteEngine.Search(null, "x"));
    }
}

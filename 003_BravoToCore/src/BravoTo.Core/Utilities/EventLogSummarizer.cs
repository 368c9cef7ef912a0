using BravoTo.Core.Models;

namespace BravoTo.Core.Utilities;

/// <summary>
/// Pure aggregation over already-fetched event rows.
/// Groups by Source; scores every entry with a level weight (critical x3,
/// error x1) and sums the weights per source -- a single critical followed
/// by twenty errors scores 23, not 3. Severity descending, then events desc,
/// FIRST appearance in the row stream on ties (Dictionary preserves insertion
/// order) so equal scores keep a deterministic order without depending on the LINQ
/// OrderBy stability guarantee. Caller owns the max-rows fetch cap; maxIssues caps the result.
/// </summary>
public static class EventLogSummarizer
{
    public const double CriticalWeight = 3.0;

    public const double ErrorWeight = 1.0;

    public static List<EventLogIssue> Summarize(
        IEnumerable<RawEventLogEntry>? entries,
        DateTime windowStart,
        int maxIssues = 10)
    {
        // A non-positive maxIssues yields an empty list, the same as null input.
        if (entries == null || maxIssues < 1)
        {
            return new List<EventLogIssue>();
        }

        // These are parallel lists indexed by slot, and bySource maps a source to its slot. Slot
        // order is order of first appearance, which is the final tie-break.
        var bySource = new Dictionary<string, int>();
        var order = new List<string>();
        var score = new List<double>();
        var count = new List<int>();
        var latestMessage = new List<string>();
        var latestTime = new List<DateTime>();

        foreach (RawEventLogEntry? entry in entries)
        {
            // Null rows are skipped, and so are rows before windowStart. A row exactly at
            // windowStart is kept.
            if (entry == null || entry.Time < windowStart)
            {
                continue;
            }

            // Every level other than Critical (case-insensitive) weighs as an error, including
            // warnings if the caller passes any.
            double weight = string.Equals(entry.Level, "Critical", StringComparison.OrdinalIgnoreCase)
                ? CriticalWeight
                : ErrorWeight;
            if (!bySource.TryGetValue(entry.Source, out int slot))
            {
                slot = order.Count;
                bySource[entry.Source] = slot;
                order.Add(entry.Source);
                score.Add(0);
                count.Add(0);
                latestMessage.Add(string.Empty);
                latestTime.Add(DateTime.MinValue);
            }

            score[slot] += weight;
            count[slot]++;
            // Only a strictly later time replaces the stored message, so on equal timestamps the
            // first message seen stays.
            if (entry.Time > latestTime[slot])
            {
                latestTime[slot] = entry.Time;
                latestMessage[slot] = entry.Message;
            }
        }

        var issues = new List<EventLogIssue>(order.Count);
        for (int i = 0; i < order.Count; i++)
        {
            issues.Add(new EventLogIssue
            {
                Source = order[i],
                SeverityScore = score[i],
                Count = count[i],
                LatestMessage = latestMessage[i],
                LatestTime = latestTime[i]
            });
        }

        // Example: A has 1 critical (score 3) and B has 3 errors (score 3). The scores tie, and B
        // has more events, so B comes first.
        return issues
            .Select((issue, firstSeen) => (issue, firstSeen))
            .OrderByDescending(t => t.issue.SeverityScore)
            .ThenByDescending(t => t.issue.Count)
            .ThenBy(t => t.firstSeen)
            .Select(t => t.issue)
            .Take(maxIssues)
            .ToList();
    }
}

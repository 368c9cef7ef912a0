/*
 * Summarizes event log entries from one source: how many there were, the latest time and message,
 * and a severity score.
 */
namespace BravoTo.Core.Models;
public sealed class EventLogIssue
{
    public string Source { get; set; } = string.Empty;
    public int Count { get; set; }
    public DateTime LatestTime { get; set; }
    public string LatestMessage { get; set; } = string.Empty;
    public double SeverityScore { get; set; }
}

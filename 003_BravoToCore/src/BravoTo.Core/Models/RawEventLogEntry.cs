namespace BravoTo.Core.Models;
/// <summary>Olay günlüğünden okunmuş ham satır (EventLogSummarizer girdisi).</summary>
public sealed class RawEventLogEntry
{
    public string Source { get; set; } = string.Empty;
    public string Level { get; set; } = string.Empty;
    public DateTime Time { get; set; }
    public string Message { get; set; } = string.Empty;
}

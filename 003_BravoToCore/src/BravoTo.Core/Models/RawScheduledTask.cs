/*
 * Carries a task as read: name, path, state as text, optional last run time and enabled flag,
 * before any analysis.
 */
namespace BravoTo.Core.Models;
/// <summary>Görev Zamanlayıcı'dan okunmuş ham görev (ScheduledTaskAnalyzer girdisi).</summary>
public sealed class RawScheduledTask
{
    public string Name { get; set; } = string.Empty;
    public string TaskPath { get; set; } = string.Empty;
    public string State { get; set; } = "Unknown";
    /// <summary>
    /// Null when no last run time was read.
    /// </summary>
    public DateTime? LastRunTime { get; set; }
    public bool Enabled { get; set; } = true;
}

/*
 * Describes one scheduled task for display and editing. StateKey and AttentionReasonKey turn its
 * locale-neutral State and AttentionReason strings into resource keys.
 */
namespace BravoTo.Core.Models;
public sealed class ScheduledTaskInfo
{
    public string Name { get; set; } = string.Empty;
    public string TaskPath { get; set; } = string.Empty;
    public string State { get; set; } = "Ready"; // Ready, Running, Disabled
    public bool Enabled { get; set; } = true;
    public DateTime? LastRunTime { get; set; }
    /// <summary>
    /// When this is set, an AttentionReason of "heavy-recent" maps to the heavy key, and any other
    /// value, empty included, maps to the failed key.
    /// </summary>
    public bool NeedsAttention { get; set; }
    public string AttentionReason { get; set; } = string.Empty;
    public bool CanModify { get; set; } = true;
    // Status-pill text resource key, keyed off State.
    public string StateKey => State switch
    {
        "Ready" => "DD_TaskState_Ready",
        "Running" => "DD_TaskState_Running",
        "Disabled" => "DD_TaskState_Disabled",
        "OperationFailed" => "DD_TaskState_OperationFailed",
        _ => "DD_TaskState_Unknown"
    };
    // Locale-neutral "needs attention" reason -> resource key; empty hides the row.
    public string AttentionReasonKey => NeedsAttention
        ? (AttentionReason == "heavy-recent" ? "DD_TaskAttention_Heavy" : "DD_TaskAttention_Failed")
        : string.Empty;
}

/*
 * Immutable task row that keeps the raw state text beside the mapped state.
 */
namespace BravoTo.Core.Models;
public sealed record ScheduledTaskStatus(string Name, ScheduledTaskState State, string StateText, string NextRunTime)
{
    public override string ToString() => $"{Name} [{StateText}] next={NextRunTime}";
}

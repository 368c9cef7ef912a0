/*
 * Five task states, and Ready is the enum's default value (0).
 */
namespace BravoTo.Core.Models;

public enum ScheduledTaskState
{
    Ready,
    Running,
    Disabled,
    Queued,
    Unknown
}

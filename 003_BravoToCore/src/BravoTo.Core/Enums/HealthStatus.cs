/*
 * Health grades from best to worst; declaration order gives them the values 0 to 4.
 */
namespace BravoTo.Core.Enums;

public enum HealthStatus
{
    Excellent,
    Good,
    Fair,
    NeedsAttention,
    Critical
}

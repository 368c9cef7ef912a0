/*
 * Startup impact grades, ordered so that a larger value means more impact.
 */
namespace BravoTo.Core.Enums;

public enum StartupImpact
{
    Low,
    Medium,
    High
}

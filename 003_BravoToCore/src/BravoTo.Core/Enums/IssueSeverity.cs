/*
 * Severity levels from least to most severe, with values 0 for Info up to 5 for Critical.
 */
namespace BravoTo.Core.Enums;

public enum IssueSeverity
{
    Info,
    Low,
    Medium,
    Warning,
    High,
    Critical
}

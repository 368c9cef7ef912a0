/*
 * One detected problem with its texts, severity and category, whether it can be fixed
 * automatically and by which action name, and whether it has been fixed.
 */
using BravoTo.Core.Enums;
namespace BravoTo.Core.Models;
public class SystemIssue
{
    public string Title { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string TechnicalDetails { get; set; } = string.Empty;
    public IssueSeverity Severity { get; set; }
    public string Category { get; set; } = string.Empty;
    public string Recommendation { get; set; } = string.Empty;
    public bool CanBeAutoFixed { get; set; }
    public string FixActionName { get; set; } = string.Empty;
    /// <summary>
    /// Starts false, and only a caller that sets it marks the issue as fixed.
    /// </summary>
    public bool IsFixed { get; set; }
}

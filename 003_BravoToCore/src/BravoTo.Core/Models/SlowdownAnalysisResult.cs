/*
 * Result of a slowdown analysis: a main reason and summary text, lists of culprits, memory-heavy
 * apps and recommendations, and the startup count, uptime and RAM usage figures.
 */
namespace BravoTo.Core.Models;
public class SlowdownAnalysisResult
{
    public string PrimaryReason { get; set; } = string.Empty;
    public string SummaryText { get; set; } = string.Empty;
    public List<string> Culprits { get; set; } = new();
    public List<string> TopMemoryApps { get; set; } = new();
    public List<string> Recommendations { get; set; } = new();
    public int ActiveStartupAppsCount { get; set; }
    public double SystemUptimeDays { get; set; }
    public double CurrentRamUsagePercent { get; set; }
    /// <summary>
    /// Nullable so an unknown main drive free space can be told apart from a real 0 percent, unlike
    /// the other figures, which default to zero.
    /// </summary>
    public double? MainDriveFreePercent { get; set; }
}

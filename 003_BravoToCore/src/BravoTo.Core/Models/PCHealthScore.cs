/*
 * Holds an overall health score with its performance, storage, startup and Windows-health
 * sub-scores and an optional hardware score. The status band, bilingual label and hex color are
 * all computed from OverallScore on each read, so setting that one number updates all three.
 */
using BravoTo.Core.Enums;
namespace BravoTo.Core.Models;
public class PCHealthScore
{
    public int OverallScore { get; set; }
    public int PerformanceScore { get; set; }
    public int StorageScore { get; set; }
    public int StartupScore { get; set; }
    public int WindowsHealthScore { get; set; }
    public int? HardwareScore { get; set; }
    // Status derived deterministically from OverallScore so the displayed
    // band always agrees with the number.
    public HealthStatus Status => OverallScore switch
    {
        >= 85 => HealthStatus.Excellent,
        >= 70 => HealthStatus.Good,
        >= 50 => HealthStatus.Fair,
        >= 30 => HealthStatus.NeedsAttention,
        _ => HealthStatus.Critical
    };
    // StatusText/color follow <see cref="Status"/>.
    public string StatusText => Status switch
    {
        HealthStatus.Excellent => "Harika (Excellent)",
        HealthStatus.Good => "İyi (Good)",
        HealthStatus.Fair => "Orta (Fair)",
        HealthStatus.NeedsAttention => "Dikkat Gerektiriyor (Needs Attention)",
        HealthStatus.Critical => "Kritik (Critical)",
        _ => "Bilinmiyor"
    };
    /// <summary>
    /// The bands are checked from the top down, so exactly 85 is Excellent, 84 is Good and 29 is
    /// Critical; for example, 72 falls in the &gt;= 70 arm, Good, which gives #06B6D4.
    /// </summary>
    public string StatusColor => Status switch
    {
        HealthStatus.Excellent => "#10B981",
        HealthStatus.Good => "#06B6D4",
        HealthStatus.Fair => "#F59E0B",
        HealthStatus.NeedsAttention => "#F97316",
        HealthStatus.Critical => "#EF4444",
        _ => "#94A3B8"
    };
}

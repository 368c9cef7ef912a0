/*
 * Health view of one drive. Level and MessageKey start in the unknown state until a classifier
 * sets them.
 */
namespace BravoTo.Core.Models;
public sealed class DriveHealthInfo
{
    public string Model { get; set; } = string.Empty;
    public string MediaType { get; set; } = "Unknown";
    public long SizeBytes { get; set; }
    /// <summary>
    /// Null when the drive does not report a value, which is kept apart from a real zero.
    /// </summary>
    public int? HealthPercent { get; set; }
    public double? TemperatureC { get; set; }
    /// <summary>DriveHealthClassifier seviyesi: "healthy", "degraded", "critical" veya "unknown".</summary>
    public string Level { get; set; } = "unknown";
    public string MessageKey { get; set; } = "Health_Unknown";
}

/*
 * Describes one drive: letter, model, type, total and free bytes, usage percent, health, and an
 * optional SMART status and temperature.
 */
namespace BravoTo.Core.Models;
public class StorageDeviceInfo
{
    public string DriveLetter { get; set; } = string.Empty;
    public string Model { get; set; } = "Unknown";
    public string DiskType { get; set; } = "Unknown";
    public long TotalSizeBytes { get; set; }
    public long FreeSizeBytes { get; set; }
    public double UsagePercent { get; set; }
    public string HealthStatus { get; set; } = "Unknown";
    /// <summary>
    /// Stays null when unset, while the text fields above fall back to "Unknown".
    /// </summary>
    public string? SmartStatus { get; set; }
    public double? TemperatureC { get; set; }
}

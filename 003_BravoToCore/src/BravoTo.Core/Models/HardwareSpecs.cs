/*
 * Snapshot of hardware and Windows details for reports. Numeric fields that may be unavailable are
 * nullable, and strings default to empty or "Unknown".
 */
namespace BravoTo.Core.Models;
public class HardwareSpecs
{
    public string CpuName { get; set; } = string.Empty;
    public int? CpuCores { get; set; }
    public int? CpuThreads { get; set; }
    public double? CpuBaseClockGhz { get; set; }
    public string GpuName { get; set; } = string.Empty;
    public string GpuVramFormatted { get; set; } = string.Empty;
    /// <summary>
    /// Stored as raw bytes, while GpuVramFormatted is already display text.
    /// </summary>
    public long TotalRamBytes { get; set; }
    public int? RamSpeedMhz { get; set; }
    public int? RamModuleCount { get; set; }
    public string MotherboardManufacturer { get; set; } = string.Empty;
    public string MotherboardModel { get; set; } = string.Empty;
    public string BiosVersion { get; set; } = string.Empty;
    public string WindowsVersion { get; set; } = string.Empty;
    public string WindowsBuild { get; set; } = string.Empty;
    /// <summary>
    /// Null means the Secure Boot state is unknown, which is kept apart from false.
    /// </summary>
    public bool? IsSecureBootEnabled { get; set; }
    public string TpmStatus { get; set; } = "Unknown";
    public string DirectXVersion { get; set; } = "Unknown";
    /// <summary>
    /// Starts as an empty list, so it is never null unless a caller assigns null.
    /// </summary>
    public List<StorageDeviceInfo> Disks { get; set; } = new();
}

/*
 * Snapshot of system usage: CPU, RAM, disk, optional GPU and temperature readings, network rates
 * and uptime, stamped with local time when created. The formatted RAM strings show N/A whenever
 * TotalRamBytes is not positive.
 */
namespace BravoTo.Core.Models;
public class SystemMetrics
{
    public double CpuUsagePercent { get; set; }
    public double RamUsagePercent { get; set; }
    public long TotalRamBytes { get; set; }
    public long UsedRamBytes { get; set; }
    public long FreeRamBytes { get; set; }
    public double DiskUsagePercent { get; set; }
    public double? GpuUsagePercent { get; set; }
    public double? GpuVramUsagePercent { get; set; }
    public double? CpuTemperatureC { get; set; }
    public double? GpuTemperatureC { get; set; }
    public double NetworkDownloadKbps { get; set; }
    public double NetworkUploadKbps { get; set; }
    public TimeSpan Uptime { get; set; }
    public DateTime Timestamp { get; set; } = DateTime.Now;
    public string TotalRamFormatted => TotalRamBytes > 0 ? FormatBytes(TotalRamBytes) : "N/A";
    public string UsedRamFormatted => TotalRamBytes > 0 ? FormatBytes(UsedRamBytes) : "N/A";
    public string FreeRamFormatted => TotalRamBytes > 0 ? FormatBytes(FreeRamBytes) : "N/A";
    public string UptimeFormatted => $"{(int)Uptime.TotalDays}d {Uptime.Hours}h {Uptime.Minutes}m";

    public static string FormatBytes(long bytes)
    {
        string[] suf = { "B", "KB", "MB", "GB", "TB" };
        int i = 0;
        decimal dValue = bytes;
        // Divides while the rounded next quotient is at least 1. For example, 1536 gives 1.5 KB,
        // and 600 also moves up because 600/1024 rounds to 1, so it prints 0.6 KB.
        while (Math.Round(dValue / 1024) >= 1)
        {
            dValue /= 1024;
            i++;
        }
        return string.Format("{0:n1} {1}", dValue, suf[i]);
    }
}

/*
 * Reads physical disk details from WMI. GetPhysicalDisks first maps each Win32_DiskDrive Index to
 * its Status. It then goes through MSFT_PhysicalDisk objects in the storage namespace, reading
 * wear and temperature from each disk's related reliability counter. The SMART status is paired by
 * matching the disk's DeviceId text to that Index. Query and ReliabilityCounter turn errors into
 * an empty list or null and log a warning, so a missing class or missing rights give partial data
 * rather than an exception. Text and Number convert raw property values and return null when a
 * value is absent.
 */
using System.Management;
using System.Runtime.Versioning;
using BravoTo.Core.Utilities;

namespace BravoTo.Services;

/// <summary>Bir fiziksel diskin WMI (root\Microsoft\Windows\Storage) bilgileri.</summary>
internal sealed record PhysicalDiskInfo(
    string DeviceId,
    string Model,
    long? MediaType,
    int? HealthCode,
    long SizeBytes,
    int? Wear,
    double? TemperatureC,
    string? SmartStatus)
{
    /// <summary>MSFT_PhysicalDisk.HealthStatus: 0 Healthy, 1 Warning, 2 Unhealthy, diğerleri Unknown.</summary>
    public string HealthText => HealthCode switch
    {
        0 => "Healthy",
        1 => "Warning",
        2 => "Unhealthy",
        _ => "Unknown"
    };
}

/// <summary>HardwareService ve DeepDiagnosticsService'in paylaştığı WMI sorguları.</summary>
[SupportedOSPlatform("windows")]
internal static class StorageWmi
{
    public const string StorageScope = @"root\Microsoft\Windows\Storage";

    /// <summary>WQL sorgusu; hata olursa (yetki, sınıf yok) boş liste döner ve günlüğe yazar.</summary>
    public static List<ManagementBaseObject> Query(string scope, string wql)
    {
        try
        {
            using var searcher = new ManagementObjectSearcher(scope, wql);
            return searcher.Get().Cast<ManagementBaseObject>().ToList();
        }
        catch (Exception ex)
        {
            Logger.Warning($"WMI sorgusu başarısız ({scope}: {wql}): {ex.Message}");
            return new List<ManagementBaseObject>();
        }
    }

    /// <summary>
    /// Trims the value's string form; a null property value gives null.
    /// </summary>
    public static string? Text(ManagementBaseObject o, string property) => o[property]?.ToString()?.Trim();

    /// <summary>
    /// Parses through the string form, so a non-integral value such as "12.5" gives null, while a
    /// UInt64 size such as 512110190592 parses as a long.
    /// </summary>
    public static long? Number(ManagementBaseObject o, string property)
        => o[property] is { } v && long.TryParse(v.ToString(), out long n) ? n : null;

    /// <summary>
    /// MSFT_PhysicalDisk, her birinin MSFT_StorageReliabilityCounter'ı (aşınma, sıcaklık) ve aynı numaralı
    /// Win32_DiskDrive'ın SMART durumu ("OK", "PredFail", "Degraded"...).
    /// </summary>
    public static List<PhysicalDiskInfo> GetPhysicalDisks()
    {
        // Grouping by Index keeps only the first drive's status when indexes repeat, so
        // ToDictionary cannot throw on duplicate keys. Drives with no Index share the empty key.
        // Spaces are removed from the status, so "Pred Fail" becomes "PredFail".
        var smartByIndex = Query(@"root\CIMV2", "SELECT Index, Status FROM Win32_DiskDrive")
            .GroupBy(d => Text(d, "Index") ?? string.Empty)
            .ToDictionary(g => g.Key, g => Text(g.First(), "Status")?.Replace(" ", string.Empty));
        var disks = new List<PhysicalDiskInfo>();
        foreach (var disk in Query(StorageScope, "SELECT * FROM MSFT_PhysicalDisk"))
        {
            int? wear = null;
            double? temperature = null;
            if (ReliabilityCounter(disk) is { } counter)
            {
                // The long is cast to int? for the record's Wear field; a missing value stays
                // null.
                wear = (int?)Number(counter, "Wear");
                // A temperature of zero or below is treated as not reported and stored as null.
                temperature = Number(counter, "Temperature") is long t and > 0 ? t : null;
            }
            // The storage DeviceId is compared as text with the Win32_DiskDrive Index, so "0"
            // matches Index 0. A disk with no match gets a null SmartStatus.
            string deviceId = Text(disk, "DeviceId") ?? string.Empty;
            disks.Add(new PhysicalDiskInfo(
                deviceId,
                Text(disk, "FriendlyName") ?? "Unknown",
                Number(disk, "MediaType"),
                (int?)Number(disk, "HealthStatus"),
                Number(disk, "Size") ?? 0,
                wear,
                temperature,
                smartByIndex.GetValueOrDefault(deviceId)));
        }
        return disks;
    }

    private static ManagementBaseObject? ReliabilityCounter(ManagementBaseObject disk)
    {
        try
        {
            // GetRelated exists only on ManagementObject, so any other kind of object yields null.
            // When there are several related counters, the first one is used.
            return (disk as ManagementObject)?.GetRelated("MSFT_StorageReliabilityCounter")
                .Cast<ManagementBaseObject>().FirstOrDefault();
        }
        catch (Exception ex)
        {
            Logger.Warning($"Disk güvenilirlik sayacı okunamadı: {ex.Message}");
            return null;
        }
    }
}

/*
 * Gathers storage and system details on thread-pool threads. Fixed drives come from FixedDrives,
 * and on Windows each drive is enriched by matching its letter through MSFT_Partition to a
 * physical disk. CPU, GPU, RAM, board, BIOS, OS, Secure Boot, TPM and DirectX data come from WMI,
 * the registry and a dxdiag report. Each source fails on its own and leaves its fields at
 * HardwareSpecs defaults. GetHardwareSpecsAsync attaches the drive list in every case, so callers
 * on other platforms still get disks.
 */
using System.Runtime.Versioning;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Win32;
using BravoTo.Core.Interfaces;
using BravoTo.Core.Models;
using BravoTo.Core.Utilities;

namespace BravoTo.Services.Hardware;

/// <summary>
/// Sürücüler (DriveInfo, Windows'ta WMI ile fiziksel diske eşlenir) ve donanım özellikleri (WMI, kayıt defteri).
/// Bir sorgu başarısız olursa ya da Windows dışında alan "Unknown"/null kalır; sürücüler yine DriveInfo'dan gelir.
/// </summary>
public class HardwareService : IHardwareService
{
    public Task<List<StorageDeviceInfo>> GetStorageDevicesAsync()
    {
        return Task.Run(() =>
        {
            // Ana sürücü (Windows'ta C:\, Unix'te /) listede ilk sırada gelir.
            string systemRoot = Path.GetPathRoot(Environment.SystemDirectory) is { Length: > 0 } root ? root : "/";
            // UsagePercent is used space over total, to one decimal: 500 GB total with 125 GB free
            // gives 75.0. A zero-size drive reports 0 instead of dividing by zero. The system
            // root, for example C:\ from C:\Windows\system32, has the same form as DriveInfo names
            // so the sort below can match it.
            var devices = FixedDrives.Read().Select(d => new StorageDeviceInfo
            {
                DriveLetter = d.Name,
                TotalSizeBytes = d.TotalBytes,
                FreeSizeBytes = d.FreeBytes,
                UsagePercent = d.TotalBytes > 0 ? Math.Round((double)(d.TotalBytes - d.FreeBytes) / d.TotalBytes * 100.0, 1) : 0
            }).ToList();

            if (OperatingSystem.IsWindows()) AttachPhysicalDisks(devices);
            // OrderByDescending is stable, so only the system drive moves to the front and the
            // rest keep DriveInfo's order.
            return devices
                .OrderByDescending(d => string.Equals(d.DriveLetter, systemRoot, StringComparison.OrdinalIgnoreCase))
                .ToList();
        });
    }

    public async Task<HardwareSpecs> GetHardwareSpecsAsync()
    {
        var specs = OperatingSystem.IsWindows() ? await Task.Run(ReadWindowsSpecs) : new HardwareSpecs();
        // DirectX is read separately because it awaits an external dxdiag run; a null result keeps
        // the default value.
        if (OperatingSystem.IsWindows()) specs.DirectXVersion = await ReadDirectXVersionAsync() ?? specs.DirectXVersion;
        specs.Disks = await GetStorageDevicesAsync();
        return specs;
    }

    [SupportedOSPlatform("windows")]
    private static void AttachPhysicalDisks(List<StorageDeviceInfo> devices)
    {
        // Sürücü harfi → disk numarası (MSFT_Partition), disk numarası → fiziksel disk / SMART durumu.
        var diskByLetter = StorageWmi.Query(StorageWmi.StorageScope, "SELECT DriveLetter, DiskNumber FROM MSFT_Partition")
            .Where(p => p["DriveLetter"] is char letter && char.IsLetter(letter))
            .GroupBy(p => char.ToUpperInvariant((char)p["DriveLetter"]))
            .ToDictionary(g => g.Key, g => StorageWmi.Text(g.First(), "DiskNumber") ?? string.Empty);
        // Partitions are keyed by upper-case letter and disks by DeviceId, and duplicate entries
        // keep their first row. The partition's DiskNumber text is the lookup key into DeviceId,
        // so both must use the same string form. A drive without a letter, partition or disk match
        // keeps its original fields.
        var physical = StorageWmi.GetPhysicalDisks().GroupBy(d => d.DeviceId).ToDictionary(g => g.Key, g => g.First());

        foreach (var device in devices)
        {
            if (device.DriveLetter.Length == 0
                || !diskByLetter.TryGetValue(char.ToUpperInvariant(device.DriveLetter[0]), out string? diskNumber)
                || !physical.TryGetValue(diskNumber, out var disk))
                continue;
            device.Model = disk.Model;
            device.DiskType = DriveHealthClassifier.MapMediaType(disk.MediaType);
            device.HealthStatus = disk.HealthText;
            device.SmartStatus = disk.SmartStatus;
            device.TemperatureC = disk.TemperatureC;
        }
    }

    [SupportedOSPlatform("windows")]
    private static HardwareSpecs ReadWindowsSpecs()
    {
        const string cimv2 = @"root\CIMV2";
        var specs = new HardwareSpecs();

        // Each WMI class is queried independently and only its first row is used, so a machine
        // with several processors or adapters reports the first one.
        if (StorageWmi.Query(cimv2, "SELECT Name, NumberOfCores, NumberOfLogicalProcessors, MaxClockSpeed FROM Win32_Processor").FirstOrDefault() is { } cpu)
        {
            specs.CpuName = StorageWmi.Text(cpu, "Name") ?? string.Empty;
            specs.CpuCores = (int?)StorageWmi.Number(cpu, "NumberOfCores");
            specs.CpuThreads = (int?)StorageWmi.Number(cpu, "NumberOfLogicalProcessors");
            // MaxClockSpeed is in MHz: 3600 becomes 3.6 GHz, and a zero or missing value leaves
            // the field null.
            specs.CpuBaseClockGhz = StorageWmi.Number(cpu, "MaxClockSpeed") is long mhz and > 0 ? Math.Round(mhz / 1000.0, 2) : null;
        }

        if (StorageWmi.Query(cimv2, "SELECT Name, AdapterRAM FROM Win32_VideoController").FirstOrDefault() is { } gpu)
        {
            specs.GpuName = StorageWmi.Text(gpu, "Name") ?? string.Empty;
            if (StorageWmi.Number(gpu, "AdapterRAM") is long vram and > 0) specs.GpuVramFormatted = SystemMetrics.FormatBytes(vram);
        }

        var modules = StorageWmi.Query(cimv2, "SELECT Speed FROM Win32_PhysicalMemory");
        if (modules.Count > 0)
        {
            specs.RamModuleCount = modules.Count;
            // Max over nullable speeds ignores modules without a Speed value; the result is null
            // only if no module reports one.
            specs.RamSpeedMhz = modules.Select(m => (int?)StorageWmi.Number(m, "Speed")).Max();
        }

        if (StorageWmi.Query(cimv2, "SELECT TotalPhysicalMemory FROM Win32_ComputerSystem").FirstOrDefault() is { } system)
            specs.TotalRamBytes = StorageWmi.Number(system, "TotalPhysicalMemory") ?? 0;

        if (StorageWmi.Query(cimv2, "SELECT Manufacturer, Product FROM Win32_BaseBoard").FirstOrDefault() is { } board)
        {
            specs.MotherboardManufacturer = StorageWmi.Text(board, "Manufacturer") ?? string.Empty;
            specs.MotherboardModel = StorageWmi.Text(board, "Product") ?? string.Empty;
        }

        if (StorageWmi.Query(cimv2, "SELECT SMBIOSBIOSVersion FROM Win32_BIOS").FirstOrDefault() is { } bios)
            specs.BiosVersion = StorageWmi.Text(bios, "SMBIOSBIOSVersion") ?? string.Empty;

        if (StorageWmi.Query(cimv2, "SELECT Caption, BuildNumber FROM Win32_OperatingSystem").FirstOrDefault() is { } os)
        {
            specs.WindowsVersion = StorageWmi.Text(os, "Caption") ?? string.Empty;
            specs.WindowsBuild = StorageWmi.Text(os, "BuildNumber") ?? string.Empty;
        }

        specs.IsSecureBootEnabled = ReadSecureBoot();
        specs.TpmStatus = ReadTpmStatus() ?? specs.TpmStatus;
        return specs;
    }

    /// <summary>dxdiag'ın XML raporundaki DirectXVersion öğesi ("DirectX 12"); rapor alınamazsa null.</summary>
    [SupportedOSPlatform("windows")]
    private static async Task<string?> ReadDirectXVersionAsync()
    {
        // A GUID in the file name keeps concurrent runs from sharing a report. The finally block
        // deletes the file whether or not parsing succeeded, and File.Delete does not throw for a
        // missing file.
        string report = Path.Combine(Path.GetTempPath(), $"BravoTo-dxdiag-{Guid.NewGuid():N}.xml");
        try
        {
            await ProcessRunner.RunAsync("dxdiag", new[] { "/whql:off", "/x", report });
            if (!File.Exists(report)) return null;
            // Only the first DirectXVersion element is taken, and blank text is treated like a
            // missing report.
            string? version = XDocument.Load(report).Descendants("DirectXVersion").FirstOrDefault()?.Value.Trim();
            return string.IsNullOrEmpty(version) ? null : version;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or XmlException)
        {
            Logger.Warning($"DirectX sürümü okunamadı: {ex.Message}");
            return null;
        }
        finally
        {
            try { File.Delete(report); } catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        }
    }

    [SupportedOSPlatform("windows")]
    private static bool? ReadSecureBoot()
    {
        try
        {
            using var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\SecureBoot\State");
            // Value 1 means enabled and any other integer means disabled; a missing key or a
            // non-integer value gives null, meaning unknown.
            return key?.GetValue("UEFISecureBootEnabled") is int value ? value == 1 : null;
        }
        catch (Exception ex)
        {
            Logger.Warning($"Secure Boot durumu okunamadı: {ex.Message}");
            return null;
        }
    }

    /// <summary>"Not detected", "TPM 2.0 Enabled/Disabled" ya da sorgu reddedilirse "TPM status unknown".</summary>
    [SupportedOSPlatform("windows")]
    private static string? ReadTpmStatus()
    {
        try
        {
            using var searcher = new System.Management.ManagementObjectSearcher(
                @"root\CIMV2\Security\MicrosoftTpm", "SELECT SpecVersion, IsEnabled_InitialValue FROM Win32_Tpm");
            var tpm = searcher.Get().Cast<System.Management.ManagementBaseObject>().FirstOrDefault();
            if (tpm is null) return "Not detected";
            // SpecVersion is a comma-separated list whose first entry is the spec level. For
            // example, 2.0, 0, 1.59 with IsEnabled_InitialValue true yields TPM 2.0 Enabled, and a
            // false or missing flag reads as Disabled.
            string version = (StorageWmi.Text(tpm, "SpecVersion") ?? string.Empty).Split(',')[0].Trim();
            string state = tpm["IsEnabled_InitialValue"] is true ? "Enabled" : "Disabled";
            return version.Length > 0 ? $"TPM {version} {state}" : $"TPM {state}";
        }
        catch (Exception ex)
        {
            Logger.Warning($"TPM durumu okunamadı: {ex.Message}");
            return "TPM status unknown";
        }
    }
}

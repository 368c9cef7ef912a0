/*
 * Wraps Windows maintenance tools as async operations: defrag analyzes and optimizes each drive,
 * DISM cleans the component store, and PowerShell lists and removes AppX packages. Each call runs
 * through ProcessRunner and hands the raw output to a dedicated parser or classifier. On other
 * platforms the methods return false, empty lists or a fixed note instead of running anything.
 */
using System.Diagnostics;
using System.Text.Json;
using BravoTo.Core.Interfaces;
using BravoTo.Core.Models;
using BravoTo.Core.Utilities;

namespace BravoTo.Services.Maintenance;

/// <summary>
/// Bakım Merkezi: disk analizi/optimizasyonu (defrag), bileşen deposu temizliği (DISM) ve
/// AppX uygulamaları (PowerShell). Windows dışında işlem yapılmaz, "yok" yanıtı verilir.
/// </summary>
public class MaintenanceService : IMaintenanceService
{
    private const string NotWindowsNote = "Bu işlem yalnızca Windows'ta çalışır; analiz yapılamadı.";

    public async Task<List<DiskOptimizationRow>> GetDiskOptimizationStatusAsync()
    {
        // The trailing backslash is trimmed because the name is passed to defrag as its drive
        // argument, so C:\ becomes C:.
        var rows = FixedDrives.Read()
            .Select(d => new DiskOptimizationRow { Drive = d.Name.TrimEnd('\\'), TotalBytes = d.TotalBytes, FreeBytes = d.FreeBytes })
            .ToList();

        foreach (var row in rows)
        {
            if (!OperatingSystem.IsWindows())
            {
                row.AnalysisNote = NotWindowsNote;
                continue;
            }
            // Drives are analyzed one after another. AnalysisOk depends on the parser finding the
            // completion marker, not on the exit code. If the process never started, the runner's
            // output replaces the parser's last line as the note.
            var run = await ProcessRunner.RunAsync("defrag", new[] { row.Drive, "/A", "/V" });
            var analysis = DefragOutputParser.Analyze(run.Output);
            row.FragmentationPercent = analysis.FragmentationPercent;
            row.AnalysisOk = analysis.CompletionMarkerFound;
            row.AnalysisNote = run.Started ? analysis.LastLine : run.Output;
        }
        return rows;
    }

    public async Task<bool> OptimizeDiskAsync(string drive, IProgress<string>? progress = null)
    {
        if (!OperatingSystem.IsWindows()) return false;
        var run = await ProcessRunner.RunAsync("defrag", new[] { drive, "/O", "/V" }, progress);
        Logger.Info($"defrag {drive} /O: çıkış kodu {run.ExitCode}, tamamlandı: {run.Succeeded}");
        return run.Succeeded;
    }

    public async Task<ComponentStoreResult> RunComponentStoreCleanupAsync(IProgress<string>? progress = null)
    {
        if (!OperatingSystem.IsWindows())
            return new ComponentStoreResult { Completed = true, Success = false, Message = NotWindowsNote };

        var watch = Stopwatch.StartNew();
        var run = await ProcessRunner.RunAsync("DISM.exe", new[] { "/Online", "/Cleanup-Image", "/StartComponentCleanup" }, progress);
        watch.Stop();
        // Success needs both a successful exit and the parser's completion flag, and the duration
        // is wall time around the whole DISM run. Exit code 740 or the English elevation message
        // sets ElevationRequired.
        var (completed, summary) = ComponentStoreOutputParser.Parse(run.Output);
        var result = new ComponentStoreResult
        {
            Completed = true,
            Success = run.Succeeded && completed,
            ElevationRequired = run.ExitCode == 740
                                || run.Output.Contains("Elevated permissions are required", StringComparison.OrdinalIgnoreCase),
            Message = run.Started ? summary : run.Output,
            Duration = watch.Elapsed
        };
        Logger.Info($"DISM StartComponentCleanup: çıkış kodu {run.ExitCode}, başarılı: {result.Success}, süre: {watch.Elapsed}");
        return result;
    }

    public async Task<List<AppxAppInfo>> GetAppxAppsAsync()
    {
        if (!OperatingSystem.IsWindows()) return new List<AppxAppInfo>();
        // @() forces an array, so a single package still serializes as a JSON array that
        // Deserialize<string[]> can read.
        var run = await ProcessRunner.RunPowerShellAsync("ConvertTo-Json -Compress -InputObject @(Get-AppxPackage | ForEach-Object { $_.Name })");
        if (!run.Succeeded)
        {
            Logger.Warning($"AppX paketleri okunamadı: {run.Output.Trim()}");
            return new List<AppxAppInfo>();
        }
        try
        {
            // Blank names are dropped, duplicates are removed ignoring case, and the list is
            // sorted case-insensitively before each name is classified as removable or not.
            return (JsonSerializer.Deserialize<string[]>(run.Output) ?? Array.Empty<string>())
                .Where(n => !string.IsNullOrWhiteSpace(n))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Order(StringComparer.OrdinalIgnoreCase)
                .Select(n => new AppxAppInfo { Name = n, Removable = AppxClassifier.IsRemovable(n) })
                .ToList();
        }
        catch (JsonException ex)
        {
            Logger.Warning($"AppX listesi çözümlenemedi: {ex.Message}");
            return new List<AppxAppInfo>();
        }
    }

    public async Task<bool> UninstallAppxAsync(string packageName)
    {
        // The protection check runs before the platform check, so a protected package is refused
        // and logged on every platform.
        if (!AppxClassifier.IsRemovable(packageName))
        {
            Logger.Warning($"Korunan uygulama kaldırılamaz: {packageName}");
            return false;
        }
        if (!OperatingSystem.IsWindows()) return false;
        // Doubling single quotes keeps the name inside the single-quoted PowerShell literal, so
        // it's becomes 'it''s'. -ErrorAction Stop turns a removal error into a terminating error
        // so the run fails.
        string quoted = packageName.Replace("'", "''");
        var run = await ProcessRunner.RunPowerShellAsync($"Get-AppxPackage -Name '{quoted}' | Remove-AppxPackage -ErrorAction Stop");
        Logger.Info($"Remove-AppxPackage {packageName}: çıkış kodu {run.ExitCode}");
        return run.Succeeded;
    }
}

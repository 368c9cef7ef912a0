/*
 * Turns readings from four injected services (storage devices, live system metrics, startup
 * entries and a cleanup scan) into three kinds of diagnostic output: a weighted health score, a
 * list of user-facing issues, and one ranked slowdown explanation, plus an automatic fix for the
 * cleanup category. Each public method runs inside Task.Run, awaits the services it needs in a
 * fixed sequence, and reports Turkish progress text through an optional IProgress. Only the first
 * storage device returned is treated as the main drive. No results are cached between calls, so
 * each method queries its services again whenever it runs.
 */
using System.Diagnostics;
using BravoTo.Core.Enums;
using BravoTo.Core.Interfaces;
using BravoTo.Core.Models;
using BravoTo.Core.Utilities;

namespace BravoTo.Services.Diagnostics;

public class DiagnosticsService : IDiagnosticsService
{
    private readonly IHardwareService _hardwareService;
    private readonly ISystemMonitorService _monitorService;
    private readonly ICleanupService _cleanupService;
    private readonly IStartupManagerService _startupService;

    public DiagnosticsService(
        IHardwareService hardwareService,
        ISystemMonitorService monitorService,
        ICleanupService cleanupService,
        IStartupManagerService startupService)
    {
        _hardwareService = hardwareService;
        _monitorService = monitorService;
        _cleanupService = cleanupService;
        _startupService = startupService;
    }

    /// <summary>
    /// Builds four subscores that always have a value plus an optional hardware subscore, then
    /// returns their weighted average. Each subscore starts from a base, subtracts one penalty per
    /// tier group, and is clamped to a floor.
    /// </summary>
    public async Task<PCHealthScore> CalculateHealthScoreAsync(IProgress<string>? progress = null)
    {
        return await Task.Run(async () =>
        {
            progress?.Report("Sistem metrikleri alınıyor...");
            var metrics = await _monitorService.GetCurrentMetricsAsync();

            progress?.Report("Depolama alanı taranıyor...");
            var disks = await _hardwareService.GetStorageDevicesAsync();

            progress?.Report("Başlangıç uygulamaları analiz ediliyor...");
            var startupItems = await _startupService.GetStartupItemsAsync();

            progress?.Report("Geçici dosyalar taranıyor...");
            var cleanupItems = await _cleanupService.ScanCleanupItemsAsync();

            // When no storage device is returned this is null: the disk-usage penalty is skipped
            // and the hardware score stays null.
            var mainDrive = disks.FirstOrDefault();
            int performanceScore = 100;
            // Within each if/else chain only the first matching tier applies, so 95% RAM costs 40
            // points, not 40+25+12. With both RAM and CPU in their worst tiers the score is
            // 100-40-35 = 25.
            if (metrics.RamUsagePercent > 90) performanceScore -= 40;
            else if (metrics.RamUsagePercent > 75) performanceScore -= 25;
            else if (metrics.RamUsagePercent > 60) performanceScore -= 12;

            if (metrics.CpuUsagePercent > 90) performanceScore -= 35;
            else if (metrics.CpuUsagePercent > 70) performanceScore -= 20;
            else if (metrics.CpuUsagePercent > 50) performanceScore -= 10;

            // The clamp keeps the score within 5..100.
            performanceScore = Math.Clamp(performanceScore, 5, 100);

            int storageScore = 100;
            if (mainDrive != null)
            {
                // Disk usage and cleanup size are penalised separately and then added together.
                // For example, 96% usage with 20 GiB of cleanable files gives 100-65-30 = 5.
                if (mainDrive.UsagePercent > 95) storageScore -= 65;
                else if (mainDrive.UsagePercent > 88) storageScore -= 40;
                else if (mainDrive.UsagePercent > 75) storageScore -= 15;
            }

            // The size thresholds are binary gigabytes: 15 GiB and 5 GiB. For example, 8 GiB of
            // cleanable files costs 15 points.
            long totalCleanupBytes = cleanupItems.Sum(c => c.SizeBytes);
            if (totalCleanupBytes > 15L * 1024 * 1024 * 1024) storageScore -= 30;
            else if (totalCleanupBytes > 5L * 1024 * 1024 * 1024) storageScore -= 15;
            storageScore = Math.Clamp(storageScore, 5, 100);

            int startupScore = 100;
            // Only enabled startup entries are counted. For example, 13 enabled entries fall in
            // the >12 tier, so the score is 100-35 = 65.
            int activeStartupCount = startupItems.Count(s => s.IsEnabled);
            if (activeStartupCount > 18) startupScore -= 60;
            else if (activeStartupCount > 12) startupScore -= 35;
            else if (activeStartupCount > 8) startupScore -= 15;
            startupScore = Math.Clamp(startupScore, 5, 100);

            // This score starts at 95, so even a freshly booted machine never reaches 100 here.
            // The largest penalty gives 60, so the floor of 20 is not reached by these tiers
            // alone.
            int windowsScore = 95;
            if (metrics.Uptime.TotalDays > 21) windowsScore -= 35;
            else if (metrics.Uptime.TotalDays > 10) windowsScore -= 25;
            else if (metrics.Uptime.TotalDays > 5) windowsScore -= 12;
            windowsScore = Math.Clamp(windowsScore, 20, 100);

            int? hardwareScore = null;
            if (mainDrive != null)
            {
                // A null status is treated as an empty string. The value is trimmed and matched
                // case-insensitively against three groups of status words, checked in order.
                var smart = (mainDrive.SmartStatus ?? string.Empty).Trim();
                if (smart.Equals("Pre-fail", StringComparison.OrdinalIgnoreCase) ||
                    smart.Equals("Bad", StringComparison.OrdinalIgnoreCase) ||
                    smart.Equals("PredFail", StringComparison.OrdinalIgnoreCase))
                {
                    hardwareScore = 10;
                }
                else if (smart.Equals("Warning", StringComparison.OrdinalIgnoreCase) ||
                         smart.Equals("Degraded", StringComparison.OrdinalIgnoreCase))
                {
                    hardwareScore = 60;
                }
                else if (smart.Equals("OK", StringComparison.OrdinalIgnoreCase) ||
                         smart.Equals("Healthy", StringComparison.OrdinalIgnoreCase) ||
                         smart.Equals("Passed", StringComparison.OrdinalIgnoreCase))
                {
                    hardwareScore = 100;
                }
                else if (mainDrive.TemperatureC is double temp)
                {
                    // The nested conditional picks the first band that matches. For example, 75 °C
                    // is not above 80 but is above 70, so the score is 40.
                    hardwareScore = temp > 80 ? 20 : temp > 70 ? 40 : temp > 60 ? 70 : 100;
                }
            }

            // The weights without hardware add up to 0.85, and dividing by weightTotal rescales
            // the result back to a 0..100 range. For example, scores of 88, 85, 65 and 83 give 22
            // + 21.25 + 13 + 12.45 = 68.7, and 68.7 / 0.85 ≈ 80.8.
            double weightedSum = (performanceScore * 0.25) + (storageScore * 0.25) + (startupScore * 0.20) + (windowsScore * 0.15);
            double weightTotal = 0.85;
            if (hardwareScore.HasValue)
            {
                weightedSum += hardwareScore.Value * 0.15;
                weightTotal += 0.15;
            }

            // The cast truncates rather than rounds, so 80.8 becomes 80. With a hardware score of
            // 100 added, the same inputs give 83.7 / 1.0, which truncates to 83.
            int overallScore = (int)(weightedSum / weightTotal);

            progress?.Report("Sağlık puanı hesaplandı.");
            return new PCHealthScore
            {
                OverallScore = overallScore,
                PerformanceScore = performanceScore,
                StorageScore = storageScore,
                StartupScore = startupScore,
                WindowsHealthScore = windowsScore,
                HardwareScore = hardwareScore
            };
        });
    }

    /// <summary>
    /// Runs five independent checks in a fixed order and adds at most one issue per check, so the
    /// list keeps that order. An empty list means no threshold was crossed.
    /// </summary>
    public async Task<List<SystemIssue>> ScanIssuesAsync(IProgress<string>? progress = null)
    {
        return await Task.Run(async () =>
        {
            var issues = new List<SystemIssue>();

            progress?.Report("Disk alanı kontrol ediliyor...");
            var disks = await _hardwareService.GetStorageDevicesAsync();
            var mainDrive = disks.FirstOrDefault();

            if (mainDrive != null)
            {
                // Usage above 85% raises the issue, and usage above 92% makes it High severity.
                // The free figure in the text truncates usage first, so 90.6% usage is shown as
                // 10% free.
                if (mainDrive.UsagePercent > 85)
                {
                    issues.Add(new SystemIssue
                    {
                        Title = $"Ana Sürücü ({mainDrive.DriveLetter}) Dolmak Üzere",
                        Description = $"Diskinizde yalnızca %{(100 - (int)mainDrive.UsagePercent)} boş alan kaldı. Disk doluluğu sistem performansını doğrudan düşürür.",
                        TechnicalDetails = $"Toplam: {SystemMetrics.FormatBytes(mainDrive.TotalSizeBytes)}, Boş: {SystemMetrics.FormatBytes(mainDrive.FreeSizeBytes)}",
                        Severity = mainDrive.UsagePercent > 92 ? IssueSeverity.High : IssueSeverity.Medium,
                        Category = "Depolama",
                        Recommendation = "Gereksiz geçici dosyaları temizleyin ve kullanmadığınız büyük dosyaları silin.",
                        CanBeAutoFixed = false,
                        FixActionName = "Depolama Analizini Aç"
                    });
                }
            }

            progress?.Report("Geçici dosyalar taranıyor...");
            var cleanupItems = await _cleanupService.ScanCleanupItemsAsync();
            long cleanupBytes = cleanupItems.Sum(c => c.SizeBytes);

            // This is the only issue created with CanBeAutoFixed set to true. Its Category string
            // "Temizlik" is the exact value that FixIssueAsync checks for.
            if (cleanupBytes > 1024L * 1024 * 1024) // > 1 GB
            {
                issues.Add(new SystemIssue
                {
                    Title = $"{SystemMetrics.FormatBytes(cleanupBytes)} Gereksiz Dosya Bulundu",
                    Description = "Windows ve uygulamaların bıraktığı geçici önbellek dosyaları diskinizde yer kaplıyor.",
                    TechnicalDetails = $"Toplam {cleanupItems.Sum(c => c.FileCount)} dosya taranmıştır (Temp, Önbellek, Çöp Kutusu).",
                    Severity = IssueSeverity.Low,
                    Category = "Temizlik",
                    Recommendation = "Güvenli temizleme aracı ile bu dosyaları temizleyin.",
                    CanBeAutoFixed = true,
                    FixActionName = "Dosyaları Temizle"
                });
            }

            progress?.Report("Başlangıç programları kontrol ediliyor...");
            var startupItems = await _startupService.GetStartupItemsAsync();
            // Only entries that are both enabled and rated High impact are counted. Their names
            // are joined with commas in the description, while the technical details count all
            // enabled entries.
            var highImpactEnabled = startupItems.Where(s => s.IsEnabled && s.Impact == StartupImpact.High).ToList();

            if (highImpactEnabled.Count > 0)
            {
                issues.Add(new SystemIssue
                {
                    Title = $"{highImpactEnabled.Count} Yüksek Etkili Başlangıç Programı",
                    Description = $"{string.Join(", ", highImpactEnabled.Select(h => h.Name))} gibi programlar Windows açılışını geciktiriyor.",
                    TechnicalDetails = $"Toplam etkin başlangıç programı: {startupItems.Count(s => s.IsEnabled)}",
                    Severity = IssueSeverity.Medium,
                    Category = "Başlangıç",
                    Recommendation = "Sık kullanmadığınız başlangıç programlarını devre dışı bırakın.",
                    CanBeAutoFixed = false,
                    FixActionName = "Başlangıç Yöneticisini Aç"
                });
            }

            progress?.Report("Sistem çalışma süresi ve bellek inceleniyor...");
            var metrics = await _monitorService.GetCurrentMetricsAsync();

            // Seven full days or more triggers this issue. The boot time shown is estimated by
            // subtracting the uptime from the current local time.
            if (metrics.Uptime.TotalDays >= 7)
            {
                issues.Add(new SystemIssue
                {
                    Title = "Bilgisayar Uzun Süredir Yeniden Başlatılmadı",
                    Description = $"Sisteminiz {(int)metrics.Uptime.TotalDays} gündür kesintisiz çalışıyor. Windows bileşenleri ve bellek şişmiş olabilir.",
                    TechnicalDetails = $"Son açılış: {DateTime.Now - metrics.Uptime:dd.MM.yyyy HH:mm}",
                    Severity = IssueSeverity.Low,
                    Category = "Windows",
                    Recommendation = "Windows'u yeniden başlatmak arka plan artıklarını ve bellek sızıntılarını temizler.",
                    CanBeAutoFixed = false,
                    FixActionName = "Windows'u Yeniden Başlat"
                });
            }

            if (metrics.RamUsagePercent > 80)
            {
                issues.Add(new SystemIssue
                {
                    Title = "Yüksek RAM Kullanımı Algılandı",
                    Description = $"Sistem belleğinizin %{(int)metrics.RamUsagePercent}'i şu anda kullanımda.",
                    TechnicalDetails = $"Kullanılan RAM: {metrics.UsedRamFormatted} / {metrics.TotalRamFormatted}",
                    Severity = IssueSeverity.Medium,
                    Category = "Performans",
                    Recommendation = "Arka planda gereksiz çalışan ağır uygulamaları sonlandırın.",
                    CanBeAutoFixed = false,
                    FixActionName = "İşlem Yöneticisini Aç"
                });
            }

            progress?.Report("Tarama tamamlandı.");
            return issues;
        });
    }

    /// <summary>
    /// Collects startup, uptime, RAM and free-space figures along with up to five memory-heavy
    /// processes. It then chooses a single primary reason using a fixed priority order.
    /// </summary>
    public async Task<SlowdownAnalysisResult> AnalyzeSlowdownAsync(IProgress<string>? progress = null)
    {
        return await Task.Run(async () =>
        {
            progress?.Report("CPU ve RAM yükü analiz ediliyor...");
            var metrics = await _monitorService.GetCurrentMetricsAsync();

            progress?.Report("Başlangıç programları kontrol ediliyor...");
            var startups = await _startupService.GetStartupItemsAsync();

            progress?.Report("Sürücü alanı kontrol ediliyor...");
            var disks = await _hardwareService.GetStorageDevicesAsync();
            var mainDrive = disks.FirstOrDefault();

            // The free percentage stays null when there is no drive or its total size is zero,
            // which avoids a division by zero. For example, 50 GB free of 500 GB gives 10.0.
            var result = new SlowdownAnalysisResult
            {
                ActiveStartupAppsCount = startups.Count(s => s.IsEnabled),
                SystemUptimeDays = Math.Round(metrics.Uptime.TotalDays, 1),
                CurrentRamUsagePercent = metrics.RamUsagePercent,
                MainDriveFreePercent = mainDrive != null && mainDrive.TotalSizeBytes > 0
                    ? Math.Round((double)mainDrive.FreeSizeBytes / mainDrive.TotalSizeBytes * 100, 1)
                    : null
            };

            // Get top 5 RAM-heavy processes
            Process[] processes = Array.Empty<Process>();
            // A failure anywhere in enumeration leaves TopMemoryApps empty or only partly filled
            // instead of failing the analysis. The finally block disposes every Process object
            // obtained.
            try
            {
                processes = Process.GetProcesses();
                var topProcesses = processes
                    .Where(p =>
                    {
                        try
                        {
                            // Reading process properties can throw for processes that have exited
                            // or cannot be accessed, so such processes are excluded. Only working
                            // sets above 50 MiB qualify.
                            return !string.IsNullOrEmpty(p.ProcessName) && p.WorkingSet64 > 50L * 1024 * 1024;
                        }
                        catch
                        {
                            return false;
                        }
                    })
                    .OrderByDescending(p => p.WorkingSet64)
                    .Take(5)
                    .ToList();

                foreach (var p in topProcesses)
                {
                    // Each entry is formatted separately, so one unreadable process only drops
                    // that line from the list.
                    try
                    {
                        result.TopMemoryApps.Add($"{p.ProcessName} – {SystemMetrics.FormatBytes(p.WorkingSet64)}");
                    }
                    catch { }
                }
            }
            catch { }
            finally { foreach (var p in processes) p.Dispose(); }

            // Logic determination
            if (result.ActiveStartupAppsCount > 8)
            {
                // The branches run in priority order and only the first match applies: more than 8
                // enabled startup apps, then under 12% free disk space, then RAM above 80%, then
                // more than 7 days of uptime, and otherwise the balanced case.
                result.PrimaryReason = "Başlangıçta Açılan Fazla Sayıda Program";
                result.SummaryText = $"Windows açılışında arka planda çalışan {result.ActiveStartupAppsCount} adet program tespit edildi. Bu durum sistem açılışını ve arka plan RAM tüketimini artırıyor.";
                result.Culprits.Add($"{result.ActiveStartupAppsCount} adet başlangıç programı");
                result.Recommendations.Add("Gereksiz başlangıç uygulamalarını devre dışı bırakın.");
            }
            else if (result.MainDriveFreePercent.HasValue && result.MainDriveFreePercent.Value < 12)
            {
                result.PrimaryReason = "Kritik Derecede Düşük Disk Alanı";
                result.SummaryText = $"C: sürücünüzde yalnızca %{result.MainDriveFreePercent} boş alan kaldı. Windows sanal bellek (swap) alanı oluşturmakta zorlanıyor.";
                // Used space is derived from the rounded free value. For example, 10.0% free is
                // shown as 90 percent full.
                result.Culprits.Add($"C: sürücüsü %{100 - result.MainDriveFreePercent} dolu");
                result.Recommendations.Add("Geçici dosyaları temizleyin ve büyük dosyaları harici diske taşıyın.");
            }
            else if (result.CurrentRamUsagePercent > 80)
            {
                result.PrimaryReason = "Yüksek Bellek (RAM) Baskısı";
                result.SummaryText = $"Mevcut RAM kullanımınız %{(int)result.CurrentRamUsagePercent}. Ağır uygulamalar belleğin büyük kısmını tüketiyor.";
                // Takes the first three entries of TopMemoryApps, which are already sorted largest
                // first. There can be fewer, or none, if process enumeration failed.
                result.Culprits.AddRange(result.TopMemoryApps.Take(3));
                result.Recommendations.Add("Kullanmadığınız tarayıcı sekmelerini veya ağır uygulamaları kapatın.");
            }
            else if (result.SystemUptimeDays > 7)
            {
                result.PrimaryReason = "Uzun Süreli Açık Kalma (Uptime)";
                result.SummaryText = $"Bilgisayarınız {result.SystemUptimeDays} gündür yeniden başlatılmadı. Windows arka plan görevleri ve beklemedeki güncellemeler gecikmeye sebep olabilir.";
                result.Culprits.Add($"Çalışma süresi: {result.SystemUptimeDays} gün");
                result.Recommendations.Add("Windows'u 'Yeniden Başlat' seçeneğiyle kapatıp açın.");
            }
            else
            {
                result.PrimaryReason = "Sistem Genel Olarak Dengeli";
                result.SummaryText = "Ciddi bir tıkanıklık tespit edilmedi. Hafif geçici dosya temizliği ve periyodik bakım ile bilgisayarınız optimum hızda kalabilir.";
                result.Recommendations.Add("Düzenli temizlik yapın ve gereksiz başlangıç programlarını kapalı tutun.");
            }

            if (result.Recommendations.Count == 0)
            {
                result.Recommendations.Add("Sistem sağlık puanını düzenli olarak takip edin.");
            }

            return result;
        });
    }

    /// <summary>
    /// Handles only issues in the "Temizlik" category. It runs a fresh scan, cleans everything
    /// found, marks the issue fixed and returns true. Any other category returns false without
    /// changing anything.
    /// </summary>
    public async Task<bool> FixIssueAsync(SystemIssue issue)
    {
        return await Task.Run(async () =>
        {
            try
            {
                if (issue.Category == "Temizlik")
                {
                    // Cleaning uses a new scan result rather than the figures the issue was built
                    // from, so it covers whatever is present at the time of the fix.
                    var items = await _cleanupService.ScanCleanupItemsAsync();
                    await _cleanupService.CleanSelectedAsync(items);
                    issue.IsFixed = true;
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // Any exception is logged with the issue title and returned as false, and IsFixed
                // is left unchanged.
                Logger.Error($"FixIssueAsync failed for {issue.Title}", ex);
                return false;
            }
        });
    }
}

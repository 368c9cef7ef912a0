/*
 * Builds a report model, localized to Turkish or English, from health scores, hardware specs,
 * detected issues and a slowdown analysis. Build formats each input into lines and groups them
 * into five sections in a fixed order: scores, hardware, storage, slowdown, issues. It then adds a
 * title, subtitle, date and score meta line, and footer; the two records only carry that result.
 * ReportFileName applies the same language rule to suggest a dated PDF name.
 */
using BravoTo.Core.Models;

namespace BravoTo.Core.Utilities;

// Rapor bölüm başlıklarını ve satırlarını seçilen dilde (tr/en) üretir.
public sealed record ReportSection(string Title, IReadOnlyList<string> Lines);

public sealed record ReportContent(
    string Title,
    string Subtitle,
    string MetaLine,
    IReadOnlyList<ReportSection> Sections,
    string FooterLine);

public static class ReportContentBuilder
{
    public static ReportContent Build(
        PCHealthScore health,
        HardwareSpecs hw,
        IReadOnlyList<SystemIssue> issues,
        SlowdownAnalysisResult slowdown,
        string language,
        DateTime generatedAt = default)
    {
        // Only "en" in any casing selects English; every other value, including null or "de",
        // falls back to Turkish.
        bool tr = !string.Equals(language, "en", StringComparison.OrdinalIgnoreCase);
        // default(DateTime) stands for "not given" and is replaced by the local current time, so a
        // caller cannot pass DateTime.MinValue itself as a report date.
        DateTime now = generatedAt == default ? DateTime.Now : generatedAt;
        // Every visible string goes through L, so adding a line means supplying both the Turkish
        // and the English text.
        string L(string trText, string enText) => tr ? trText : enText;

        // Hardware health is optional: a null score prints "not measured" instead of a number,
        // while the four other scores are always printed.
        var scores = new List<string>
        {
            $"{L("Performans", "Performance")}: {health.PerformanceScore} / 100",
            $"{L("Depolama", "Storage")}: {health.StorageScore} / 100",
            $"{L("Başlangıç", "Startup")}: {health.StartupScore} / 100",
            $"{L("Windows Sağlığı", "Windows Health")}: {health.WindowsHealthScore} / 100",
            health.HardwareScore is { } hwScore
                ? $"{L("Donanım Sağlığı", "Hardware Health")}: {hwScore} / 100"
                : L("Donanım Sağlığı", "Hardware Health") + ": " + L("ölçülmedi", "not measured"),
        };

        // Secure Boot is a three-state flag; null shows as Unknown rather than being treated as
        // disabled.
        string secureBoot = hw.IsSecureBootEnabled == true
            ? L("Etkin", "Enabled")
            : hw.IsSecureBootEnabled == false
                ? L("Devre Dışı", "Disabled")
                : L("Bilinmiyor", "Unknown");

        // Optional CPU details appear only when known and are joined in parentheses. For example,
        // 8 cores, 16 threads and 3.6 GHz give "(8 cores, 16 threads, ~3.6 GHz)"; with none known,
        // no parentheses are added.
        var cpuDetails = new List<string>();
        if (hw.CpuCores is { } cores)
        {
            cpuDetails.Add($"{cores} {L("Çekirdek", "cores")}");
        }

        if (hw.CpuThreads is { } threads)
        {
            cpuDetails.Add($"{threads} {L("İzlek", "threads")}");
        }

        if (hw.CpuBaseClockGhz is { } ghz)
        {
            cpuDetails.Add($"~{ghz} GHz");
        }

        var ramDetails = new List<string>();
        if (hw.RamSpeedMhz is { } speed)
        {
            ramDetails.Add($"@ {speed} MHz");
        }

        if (hw.RamModuleCount is { } modules)
        {
            ramDetails.Add($"({modules} {L("Modül", "modules")})");
        }

        // A non-positive RAM total prints Unknown instead of a formatted zero.
        string totalRamFormatted = hw.TotalRamBytes > 0
            ? SystemMetrics.FormatBytes(hw.TotalRamBytes)
            : L("Bilinmiyor", "Unknown");

        string[] hardware =
        {
            $"{L("İşlemci (CPU)", "Processor (CPU)")}: {hw.CpuName}" + (cpuDetails.Count > 0 ? " (" + string.Join(", ", cpuDetails) + ")" : string.Empty),
            $"{L("Ekran Kartı (GPU)", "Graphics (GPU)")}: {hw.GpuName} ({L("VRAM", "VRAM")}: {hw.GpuVramFormatted})",
            $"{L("Bellek (RAM)", "Memory (RAM)")}: {totalRamFormatted}" + (ramDetails.Count > 0 ? " " + string.Join(" ", ramDetails) : string.Empty),
            $"{L("Anakart / BIOS", "Motherboard / BIOS")}: {hw.MotherboardManufacturer} {hw.MotherboardModel} ({L("BIOS", "BIOS")}: {hw.BiosVersion})",
            $"{L("İşletim Sistemi", "Operating System")}: {hw.WindowsVersion} ({hw.WindowsBuild})",
            $"{L("Güvenlik", "Security")}: Secure Boot: {secureBoot}, {hw.TpmStatus}",
        };

        // The usage percentage is truncated by the int cast, so 73.9 shows as 73. An empty disk
        // list becomes one placeholder line, so the section is never empty.
        List<string> disks = hw.Disks.Count > 0
            ? hw.Disks.Select(d =>
                    $"[{d.DriveLetter}] {d.Model} ({d.DiskType}): {L("Toplam", "Total")} {SystemMetrics.FormatBytes(d.TotalSizeBytes)}, " +
                    $"{L("Boş", "Free")} {SystemMetrics.FormatBytes(d.FreeSizeBytes)} " +
                    $"(%{(int)d.UsagePercent} {L("dolu", "used")}, {L("Sağlık", "Health")}: {d.HealthStatus})")
                .ToList()
            : new List<string> { L("Takılı sabit disk bulunamadı.", "No fixed disk detected.") };

        var slowdownLines = new List<string>
        {
            L("Birincil Sebep", "Primary Reason") + ": " + slowdown.PrimaryReason,
            L("Özet", "Summary") + ": " + slowdown.SummaryText,
        };
        if (slowdown.TopMemoryApps.Count > 0)
        {
            slowdownLines.Add(L("En çok bellek tüketen uygulamalar:", "Top memory consumers:"));
            // At most five memory consumers are listed, each indented under the heading line.
            slowdownLines.AddRange(slowdown.TopMemoryApps.Take(5).Select(a => "   - " + a));
        }

        List<string> issueLines;
        if (issues.Count == 0)
        {
            issueLines = new List<string>
            {
                L("Tebrikler! Sisteminizde kritik bir sorun tespit edilmedi.", "Congratulations! No critical issue was detected on your system."),
            };
        }
        else
        {
            issueLines = new List<string>();
            int i = 1;
            foreach (SystemIssue si in issues)
            {
                // Each issue takes four lines, numbered from 1: a heading with severity, an
                // indented description, an indented recommendation and a blank separator.
                issueLines.Add($"[{i++}] [{si.Severity}] {si.Title}");
                issueLines.Add("   " + L("Açıklama", "Description") + ": " + si.Description);
                issueLines.Add("   " + L("Öneri", "Recommendation") + ": " + si.Recommendation);
                issueLines.Add(string.Empty);
            }
            // The separator after the last issue is dropped, so the section does not end on a
            // blank line.
            if (issueLines.Count > 0 && issueLines[^1] == string.Empty)
            {
                issueLines.RemoveAt(issueLines.Count - 1);
            }
        }

        var sections = new List<ReportSection>
        {
            new(L("KATEGORİ PUANLARI", "CATEGORY SCORES"), scores),
            new(L("DONANIM BİLGİLERİ", "HARDWARE"), hardware),
            new(L("DEPOLAMA DURUMU", "STORAGE"), disks),
            new(L("YAVAŞLAMA ANALİZİ", "SLOWDOWN ANALYSIS"), slowdownLines),
            new(L("TESPİT EDİLEN SORUNLAR VE TAVSİYELER", "DETECTED ISSUES & RECOMMENDATIONS"), issueLines),
        };

        string meta = $"{L("Rapor Tarihi", "Report Date")}: {now:dd.MM.yyyy HH:mm:ss}   •   {L("PC Sağlık Puanı", "PC Health Score")}: {health.OverallScore} / 100 ({health.StatusText})";
        string footer = L(
            "Quadarel PC Doctor — Gizlilik dostu, gerçek sistem teşhis yazılımı. Tüm veriler yalnızca bu makinede üretildi.",
            "Quadarel PC Doctor — privacy-friendly, real system diagnostics. All data was produced on this machine only.");

        return new ReportContent(
            Title: L("QUADAREL PC DOCTOR", "QUADAREL PC DOCTOR"),
            Subtitle: L("Sistem Sağlık Raporu", "System Health Report"),
            MetaLine: meta,
            Sections: sections,
            FooterLine: footer);
    }
}

public static class ReportFileName
{
    // Default save name for the health report PDF.
    public static string Suggest(string language, DateTime when)
    {
        // The file name follows the same language rule as Build. Only the date part of when is
        // used, so two reports saved on the same day get the same suggestion.
        string baseName = !string.Equals(language, "en", StringComparison.OrdinalIgnoreCase)
            ? "BravoTo-Rapor"
            : "BravoTo-Report";
        return $"{baseName}-{when:yyyy-MM-dd}.pdf";
    }
}

/*
 * Checks the language-specific report content built from fixed sample data; the settings and PDF
 * tests reuse that data through the internal static members. The Turkish test fixes the section
 * order, the titles and exact line formats. The English test covers empty issues and disks, an
 * upper-case language code and the file name for each language.
 */
using BravoTo.Core.Enums;
using BravoTo.Core.Models;
using BravoTo.Core.Utilities;

namespace BravoTo.Tests;

public class ReportContentBuilderTests
{
    internal static readonly PCHealthScore Health = new() { OverallScore = 72, PerformanceScore = 80, StorageScore = 60, StartupScore = 85, WindowsHealthScore = 83 };

    /// <summary>
    /// A method rather than a field, so each caller gets its own instance and changes to it cannot
    /// leak between tests.
    /// </summary>
    internal static HardwareSpecs Hardware() => new()
    {
        CpuName = "Test CPU", CpuCores = 8, CpuThreads = 16, TotalRamBytes = 16L * 1024 * 1024 * 1024, RamSpeedMhz = 3200,
        IsSecureBootEnabled = true, TpmStatus = "TPM 2.0 Enabled",
        Disks = { new StorageDeviceInfo { DriveLetter = @"C:\", Model = "NVMe", DiskType = "SSD", TotalSizeBytes = 1000, FreeSizeBytes = 250, UsagePercent = 75, HealthStatus = "Healthy" } }
    };

    internal static readonly List<SystemIssue> Issues = new()
    {
        new() { Title = "Disk dolu", Severity = IssueSeverity.High, Description = "az yer", Recommendation = "temizle" },
        new() { Title = "RAM yüksek", Severity = IssueSeverity.Medium, Description = "d", Recommendation = "r" },
    };

    internal static readonly SlowdownAnalysisResult Slowdown = new() { PrimaryReason = "Dengeli", SummaryText = "Sorun yok", TopMemoryApps = { "chrome – 1.0 GB" } };

    [Fact]
    public void Build_Turkish_HoldsScoresHardwareDisksSlowdownAndNumberedIssues()
    {
        // A fixed timestamp makes the meta line exact.
        var c = ReportContentBuilder.Build(Health, Hardware(), Issues, Slowdown, "tr", new DateTime(2026, 12, 10, 9, 30, 0));

        Assert.Equal("Sistem Sağlık Raporu", c.Subtitle);
        // The Turkish date reads day.month.year with 24-hour time, and a score of 72 is labelled
        // İyi (Good).
        Assert.Equal("Rapor Tarihi: 10.12.2026 09:30:00   •   PC Sağlık Puanı: 72 / 100 (İyi (Good))", c.MetaLine);
        Assert.Equal(new[] { "KATEGORİ PUANLARI", "DONANIM BİLGİLERİ", "DEPOLAMA DURUMU", "YAVAŞLAMA ANALİZİ", "TESPİT EDİLEN SORUNLAR VE TAVSİYELER" },
            c.Sections.Select(s => s.Title));
        // This sample sets no hardware-health score, so the category list ends with a not-measured
        // line.
        Assert.Equal("Donanım Sağlığı: ölçülmedi", c.Sections[0].Lines[^1]);
        Assert.Equal("İşlemci (CPU): Test CPU (8 Çekirdek, 16 İzlek)", c.Sections[1].Lines[0]);
        Assert.Contains("Secure Boot: Etkin, TPM 2.0 Enabled", c.Sections[1].Lines[^1]);
        Assert.StartsWith(@"[C:\] NVMe (SSD)", c.Sections[2].Lines[0]);
        Assert.Equal("   - chrome – 1.0 GB", c.Sections[3].Lines[^1]);
        var issueLines = c.Sections[4].Lines;
        // Issues are numbered from 1 in list order, with the severity in brackets.
        Assert.Equal(new[] { "[1] [High] Disk dolu", "[2] [Medium] RAM yüksek" }, issueLines.Where(l => l.StartsWith('[')));
        Assert.Equal(7, issueLines.Count); // son boş satır kırpılır
    }

    [Fact]
    public void Build_English_NoIssuesNoDisksAndFileName()
    {
        // The upper-case "EN" still selects English, and an empty HardwareSpecs leaves the RAM
        // line as Unknown.
        var c = ReportContentBuilder.Build(Health, new HardwareSpecs(), new List<SystemIssue>(), new SlowdownAnalysisResult(), "EN");

        Assert.Equal("System Health Report", c.Subtitle);
        Assert.Equal("No fixed disk detected.", Assert.Single(c.Sections[2].Lines));
        Assert.Equal("Congratulations! No critical issue was detected on your system.", Assert.Single(c.Sections[4].Lines));
        Assert.Contains("Memory (RAM): Unknown", c.Sections[1].Lines);
        // The file name uses a language-specific word and a yyyy-MM-dd date.
        Assert.Equal("BravoTo-Report-2026-12-10.pdf", ReportFileName.Suggest("en", new DateTime(2026, 12, 10)));
        Assert.Equal("BravoTo-Rapor-2026-12-10.pdf", ReportFileName.Suggest("tr", new DateTime(2026, 12, 10)));
    }
}

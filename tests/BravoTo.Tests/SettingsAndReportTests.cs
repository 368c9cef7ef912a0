/*
 * Checks settings persistence through the redirected application-data folder and report output in
 * text and PDF, reusing the sample data from ReportContentBuilderTests. The PDF test reads the
 * written file back with PdfPig to show that Turkish characters survive as extractable text.
 */
using BravoTo.Core.Utilities;
using BravoTo.Services;
using UglyToad.PdfPig;

namespace BravoTo.Tests;

public class SettingsAndReportTests
{
    /// <summary>
    /// This is the file the test corrupts later to check the fallback to defaults.
    /// </summary>
    private static string SettingsFile =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BravoTo", "settings.json");

    [Fact]
    public void Settings_SavedByOneInstanceLoadByAnotherAndBrokenFileKeepsDefaults()
    {
        var first = new SettingsService { Language = "en", Theme = "Light", MonitorEnabled = true, MonitorCritPercent = 97, SmtpHost = "smtp.example.com", HasSeenOnboarding = true };
        first.Save();

        // A fresh instance that calls Load proves the values came from disk and not from shared
        // memory.
        var second = new SettingsService();
        second.Load();
        Assert.Equal(("en", "Light", true, 97, "smtp.example.com", true),
            (second.Language, second.Theme, second.MonitorEnabled, second.MonitorCritPercent, second.SmtpHost, second.HasSeenOnboarding));
        // Properties that were never set keep their defaults after the round trip: tray on, warn
        // 85, disk free 10, port 587, TLS on.
        Assert.Equal((true, 85, 10, 587, true), (second.MinimizeToTray, second.MonitorWarnPercent, second.MonitorDiskFreeMinPercent, second.SmtpPort, second.SmtpUseTls));

        // With invalid JSON, Load must not throw and every value falls back to its default,
        // including Turkish and Dark.
        File.WriteAllText(SettingsFile, "{ bozuk json");
        var third = new SettingsService();
        third.Load();
        Assert.Equal(("tr", "Dark", false, 95, false), (third.Language, third.Theme, third.MonitorEnabled, third.MonitorCritPercent, third.HasSeenOnboarding));
    }

    [Fact]
    public async Task TextReport_InChosenLanguageIsWrittenToTheGivenFile()
    {
        // The language in settings selects English, so the Turkish section heading must be absent.
        var report = new ReportService(new SettingsService { Language = "en" });
        string text = await report.GenerateTextReportAsync(ReportContentBuilderTests.Health, ReportContentBuilderTests.Hardware(),
            ReportContentBuilderTests.Issues, ReportContentBuilderTests.Slowdown);

        Assert.Contains("PC Health Score: 72 / 100", text);
        Assert.Contains("DETECTED ISSUES & RECOMMENDATIONS", text);
        Assert.Contains("[1] [High] Disk dolu", text);
        Assert.DoesNotContain("KATEGORİ PUANLARI", text);

        // The nested folders do not exist yet; the export must create them and write the text
        // unchanged.
        string file = Path.Combine(TestEnvironment.Root, "reports", "nested", "report.txt");
        await report.ExportReportToFileAsync(file, text);
        Assert.Equal(text, await File.ReadAllTextAsync(file));
    }

    [Fact]
    public async Task Pdf_IsWrittenUnderSuggestedNameWithTurkishTextExtractable()
    {
        var content = ReportContentBuilder.Build(ReportContentBuilderTests.Health, ReportContentBuilderTests.Hardware(),
            ReportContentBuilderTests.Issues, ReportContentBuilderTests.Slowdown, "tr");
        string dir = Path.Combine(TestEnvironment.Root, "pdf");

        string path = await new ReportPdfService().GeneratePdfAsync(content, "tr", dir);

        // The returned path is the given folder joined with today's suggested Turkish file name.
        Assert.Equal(Path.Combine(dir, ReportFileName.Suggest("tr", DateTime.Now)), path);
        using var pdf = PdfDocument.Open(path);
        string words = string.Join(" ", pdf.GetPages().SelectMany(p => p.GetWords()).Select(w => w.Text));
        Assert.Contains("Sistem Sağlık Raporu", words);
        Assert.Contains("DONANIM BİLGİLERİ", words);
        Assert.Contains("Başlangıç: 85 / 100", words);
        Assert.Contains("Gizlilik dostu", words);
    }
}

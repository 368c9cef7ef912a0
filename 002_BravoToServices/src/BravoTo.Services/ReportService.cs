/*
 * Produces the plain-text health report and writes it to disk. GenerateTextReportAsync builds the
 * shared report content in the saved language on a worker thread. It places a 72-character rule of
 * '=' above and below the header and before the footer, and underlines each section title with
 * dashes of the same length. ExportReportToFileAsync creates the destination folder when needed
 * and writes the text as UTF-8.
 */
using System.Text;
using BravoTo.Core.Interfaces;
using BravoTo.Core.Models;
using BravoTo.Core.Utilities;

namespace BravoTo.Services;

/// <summary>
/// Sağlık raporunu (ReportContentBuilder) ayarlardaki dilde düz metin olarak üretir ve dosyaya yazar.
/// </summary>
public class ReportService : IReportService
{
    private readonly ISettingsService _settings;

    public ReportService(ISettingsService settings)
    {
        _settings = settings;
    }

    public Task<string> GenerateTextReportAsync(PCHealthScore health, HardwareSpecs hardware, List<SystemIssue> issues, SlowdownAnalysisResult slowdown)
    {
        return Task.Run(() =>
        {
            var content = ReportContentBuilder.Build(health, hardware, issues, slowdown, _settings.Language);
            string rule = new('=', 72);
            var sb = new StringBuilder();
            sb.AppendLine(rule).AppendLine(content.Title).AppendLine(content.Subtitle).AppendLine(rule);
            sb.AppendLine(content.MetaLine);
            foreach (var section in content.Sections)
            {
                // The underline matches the title's length, so a title of "Disk" gets "----".
                sb.AppendLine().AppendLine(section.Title).AppendLine(new string('-', section.Title.Length));
                foreach (var line in section.Lines) sb.AppendLine(line);
            }
            sb.AppendLine().AppendLine(rule).AppendLine(content.FooterLine);
            return sb.ToString();
        });
    }

    public async Task ExportReportToFileAsync(string filePath, string reportText)
    {
        // Resolving the full path first means a bare file name gets the working directory as its
        // folder, so there is still a folder to create.
        string? directory = Path.GetDirectoryName(Path.GetFullPath(filePath));
        if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
        await File.WriteAllTextAsync(filePath, reportText, Encoding.UTF8);
        Logger.Info($"Rapor kaydedildi: {filePath}");
    }
}

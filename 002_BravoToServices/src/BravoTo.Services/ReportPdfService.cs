/*
 * Renders a ReportContent as an A4 PDF on a worker thread and returns the saved file path.
 * GeneratePdfAsync creates the target folder, builds the file name from the language and the
 * current local time, then passes content to a PageWriter in a fixed order: title, subtitle, meta
 * line, each section's title and lines, and the footer. Each part has its own size and style.
 * PageWriter owns the current graphics object, the vertical cursor and the page bounds. It wraps
 * text at spaces and starts a new page when a line would cross the bottom margin. The font family
 * is chosen once per process and reused for every PDF.
 */
using BravoTo.Core.Interfaces;
using BravoTo.Core.Utilities;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Utils;

namespace BravoTo.Services;

/// <summary>
/// Sağlık raporunu PdfSharpCore ile A4 PDF olarak yazar. Yazı tipi, PdfSharpCore'un kendi
/// çözücüsünün sistemde bulduğu ilk aileden seçilir (Windows'ta Segoe UI/Arial, Linux'ta DejaVu Sans);
/// metin Unicode olarak gömülür, böylece Türkçe harfler (ş, ğ, İ, ı) metin olarak kalır.
/// </summary>
public class ReportPdfService : IReportPdfService
{
    /// <summary>
    /// Order sets priority: the first family the resolver can find wins, and if none is found the
    /// resolver's default font name is used instead.
    /// </summary>
    private static readonly string[] PreferredFamilies = { "Segoe UI", "Arial", "DejaVu Sans" };
    /// <summary>
    /// Lazy runs the font probe only once, on the first PDF, and by default only one thread
    /// computes the value even when several PDFs start at the same moment.
    /// </summary>
    private static readonly Lazy<string> FontFamily = new(PickFontFamily);

    public Task<string> GeneratePdfAsync(ReportContent content, string language, string directory)
    {
        return Task.Run(() =>
        {
            Directory.CreateDirectory(directory);
            string path = Path.Combine(directory, ReportFileName.Suggest(language, DateTime.Now));

            using var document = new PdfDocument();
            document.Info.Title = $"{content.Title} - {content.Subtitle}";
            // The PageWriter constructor adds the first page itself, so a report with no sections
            // still gets one page.
            var writer = new PageWriter(document, FontFamily.Value);

            writer.Write(content.Title, 20, XFontStyle.Bold);
            writer.Write(content.Subtitle, 13, XFontStyle.Regular);
            writer.Write(content.MetaLine, 9, XFontStyle.Regular);
            foreach (var section in content.Sections)
            {
                writer.Space(10);
                writer.Write(section.Title, 12, XFontStyle.Bold);
                foreach (var line in section.Lines) writer.Write(line, 10, XFontStyle.Regular);
            }
            writer.Space(14);
            writer.Write(content.FooterLine, 8, XFontStyle.Italic);
            // Disposes only the last page's graphics; each earlier page's graphics were disposed
            // when NewPage moved on.
            writer.Close();

            document.Save(path);
            Logger.Info($"PDF rapor kaydedildi: {path}");
            return path;
        });
    }

    private static string PickFontFamily()
    {
        var probe = new FontResolver { NullIfFontNotFound = true };
        // NullIfFontNotFound makes a missing family resolve to null rather than a fallback face,
        // so FirstOrDefault can skip it and move to the next name.
        return PreferredFamilies.FirstOrDefault(f => probe.ResolveTypeface(f, false, false) != null) ?? probe.DefaultFontName;
    }

    /// <summary>Satırları sözcük sınırında kaydırarak yazar; sayfa dolunca yeni sayfaya geçer.</summary>
    private sealed class PageWriter
    {
        /// <summary>
        /// Margin in points on all four sides; on A4, about 595 by 842 points, this leaves a text
        /// width of about 495 points and a bottom limit near 792.
        /// </summary>
        private const double Margin = 50;
        private readonly PdfDocument _document;
        private readonly string _family;
        /// <summary>
        /// Null only until the constructor's NewPage call runs, which is why later uses can apply
        /// the null-forgiving operator.
        /// </summary>
        private XGraphics? _gfx;
        /// <summary>
        /// Top of the next line in points; NewPage resets it to Margin.
        /// </summary>
        private double _y;
        private double _width;
        private double _bottom;

        public PageWriter(PdfDocument document, string family)
        {
            _document = document;
            _family = family;
            NewPage();
        }

        /// <summary>
        /// Only moves the cursor and never breaks the page, so any overflow is caught by the bottom
        /// check in the next Write.
        /// </summary>
        public void Space(double points) => _y += points;

        public void Write(string text, double size, XFontStyle style)
        {
            var font = new XFont(_family, size, style, new XPdfFontOptions(PdfFontEncoding.Unicode));
            double lineHeight = font.GetHeight() * 1.15;
            foreach (var line in Wrap(text, font))
            {
                // The check runs for each wrapped line, so a long paragraph can continue onto the
                // next page partway through.
                if (_y + lineHeight > _bottom) NewPage();
                _gfx!.DrawString(line, font, XBrushes.Black, new XRect(Margin, _y, _width, lineHeight), XStringFormats.TopLeft);
                _y += lineHeight;
            }
        }

        public void Close() => _gfx?.Dispose();

        private IEnumerable<string> Wrap(string text, XFont font)
        {
            // Null or empty text still yields one empty line, so blank lines in a section keep
            // their vertical space.
            if (string.IsNullOrEmpty(text))
            {
                yield return string.Empty;
                yield break;
            }
            string current = string.Empty;
            // Splits only on single spaces; a single word wider than the line is not broken and is
            // placed whole on its own line.
            foreach (var word in text.Split(' '))
            {
                string candidate = current.Length == 0 ? word : current + " " + word;
                // When current is empty, the word is always taken, so every line holds at least
                // one word. Example: if "aaa bbb" measures 120 points against a width of 100,
                // "aaa" is yielded and "bbb" starts the next line.
                if (current.Length > 0 && _gfx!.MeasureString(candidate, font).Width > _width)
                {
                    yield return current;
                    current = word;
                }
                else
                {
                    current = candidate;
                }
            }
            yield return current;
        }

        private void NewPage()
        {
            // Disposes the previous page's graphics before the new page is added and drawn on.
            _gfx?.Dispose();
            var page = _document.AddPage();
            page.Size = PdfSharpCore.PageSize.A4;
            _gfx = XGraphics.FromPdfPage(page);
            _width = page.Width.Point - 2 * Margin;
            _bottom = page.Height.Point - Margin;
            _y = Margin;
        }
    }
}

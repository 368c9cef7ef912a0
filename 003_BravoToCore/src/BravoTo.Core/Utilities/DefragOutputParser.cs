/*
 * Extracts a fragmentation percentage and a completion flag from defrag output without running
 * anything. The English regex is tried first, then the Turkish patterns in array order until one
 * matches. A found percentage also counts as completion, and the last non-blank line, cut to 120
 * characters, is returned only when no percentage was found.
 */
using System.Globalization;

namespace BravoTo.Core.Utilities;

/// <summary>
/// Pure defrag /O /A /V stdout analysis: converts raw captured output into a
/// structured summary without executing anything or touching the system.
/// </summary>
public static class DefragOutputParser
{
    // Do NOT merge the patterns — capturing group positions differ by English vs Turkish word order.
    private static readonly System.Text.RegularExpressions.Regex EnPercent = new(
        @"fragmentation\s*:\s*([\d]+(?:[.,]\d+)?)\s*%",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant);

    // Turkish defrag.exe output forms: "...% parçalılık" or "...parçalılık % ..."
    private static readonly System.Text.RegularExpressions.Regex[] TrPatterns =
    [
        new(
            @"parç?alılık[^\d%]{0,20}?([\d]+(?:[.,]\d+)?)\s*%",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant),
        new(
            @"parç?alılık[^\d%]{0,20}?%([\d]+(?:[.,]\d+)?)",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant),
        new(
            @"%([\d]+(?:[.,]\d+)?)\s*parç?alılık",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant),
    ];

    public static (bool CompletionMarkerFound, double? FragmentationPercent, string LastLine) Analyze(string? output)
    {
        if (string.IsNullOrWhiteSpace(output))
        {
            return (false, null, string.Empty);
        }
        // Splitting on '\n' and right-trimming also strips the '\r' from CRLF output.
        List<string> nonEmptyLines = [.. output.Split('\n').Select(l => l.TrimEnd()).Where(l => !string.IsNullOrWhiteSpace(l))];

        double? pct = null;
        // Only the first match in the whole text is used, so when several values are reported the
        // earliest one wins.
        var m = EnPercent.Match(output);
        if (m.Success)
        {
            pct = ToDouble(m.Groups[1].Value);
        }
        if (!pct.HasValue)
        {
            // The patterns accept the percent sign after the number or before it, and the optional
            // ç in parç?alılık also matches the word spelled without it.
            foreach (var rx in TrPatterns)
            {
                var tm = rx.Match(output);
                if (tm.Success)
                {
                    pct = ToDouble(tm.Groups[1].Value);
                    break;
                }
            }
        }

        // The [^\n]{0,24} gap requires the Turkish 'complete' word to sit on the same line as the
        // word before it.
        bool marker = pct.HasValue
                      || System.Text.RegularExpressions.Regex.IsMatch(output,
                          @"optimization\s+complete|iyileştirme[^\n]{0,24}tamamlandı|analysis\s+complete|analiz[^\n]{0,24}tamamlandı",
                          System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant);

        string lastLine = !pct.HasValue && nonEmptyLines.Count > 0 ? Truncate(nonEmptyLines[^1], 120) : string.Empty;

        return (marker, pct, lastLine);
    }

    private static double? ToDouble(string raw)
    {
        // Commas become dots so invariant parsing reads 12,5 as 12.5; a capture that fails to
        // parse yields null, which lets the later patterns or the last-line fallback apply.
        string normalized = raw.Replace(',', '.');
        return double.TryParse(normalized, NumberStyles.Float, CultureInfo.InvariantCulture, out double v)
            ? v
            : null;
    }

    private static string Truncate(string s, int max) => s.Length <= max ? s : s[..max] + "…";
}

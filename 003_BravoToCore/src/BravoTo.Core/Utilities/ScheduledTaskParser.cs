/*
 * Turns verbose schtasks CSV output, with English or Turkish headers, into ScheduledTaskStatus
 * rows. Parse locates a header line to learn the column indices, then splits each later non-empty
 * line and maps its status text with MapState while keeping the raw text. Empty input, or input
 * with no recognizable header, yields an empty list.
 */
using System.Text;
using BravoTo.Core.Models;
namespace BravoTo.Core.Utilities;
public static class ScheduledTaskParser
{
    // schtasks /query /fo csv /v header labels, EN and TR. The parser resolves
    // columns from the header rather than by position.
    private const string EnName = "TaskName", TrName = "Görev Adı";
    private const string EnStatus = "Status", TrStatus = "Durum";
    private const string EnNext = "Next Run Time", TrNextPrefix = "Sonraki Çalıştırma";
    public static IReadOnlyList<ScheduledTaskStatus> Parse(string? csvOutput)
    {
        var results = new List<ScheduledTaskStatus>();
        if (string.IsNullOrWhiteSpace(csvOutput))
        {
            return results;
        }
        // Normalizes CRLF and lone CR to LF so that records split the same way whatever line
        // endings the output used.
        var lines = csvOutput.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
        int nameIdx = -1, statusIdx = -1, nextIdx = -1, headerIdx = -1;
        for (var i = 0; i < lines.Length; i++)
        {
            var fields = SplitCsvLine(lines[i]);
            for (var f = 0; f < fields.Count; f++)
            {
                var label = Unquote(fields[f]).Trim();
                if (label.Equals(EnName, StringComparison.OrdinalIgnoreCase) ||
                    label.Equals(TrName, StringComparison.OrdinalIgnoreCase))
                {
                    nameIdx = f;
                }
                else if (label.Equals(EnStatus, StringComparison.OrdinalIgnoreCase) ||
                         label.Equals(TrStatus, StringComparison.OrdinalIgnoreCase))
                {
                    statusIdx = f;
                }
                else if (label.Equals(EnNext, StringComparison.OrdinalIgnoreCase) ||
                         (nextIdx < 0 && label.StartsWith(TrNextPrefix, StringComparison.OrdinalIgnoreCase)))
                {
                    nextIdx = f;
                }
            }
            // The indices are not reset between lines, so a label seen on an earlier line still
            // counts. The scan stops at the first line where both name and status are known, and
            // the next-run column remains optional.
            if (nameIdx >= 0 && statusIdx >= 0)
            {
                headerIdx = i;
                break;
            }
        }
        if (headerIdx < 0)
        {
            return results; // no recognizable header — nothing to trust
        }
        for (var i = headerIdx + 1; i < lines.Length; i++)
        {
            var line = lines[i].Trim();
            if (line.Length == 0)
            {
                continue;
            }
            var fields = SplitCsvLine(line);
            // Rows too short to hold both the name and status columns are skipped, as are rows
            // whose name is empty.
            if (fields.Count <= Math.Max(nameIdx, statusIdx))
            {
                continue;
            }
            var name = Unquote(fields[nameIdx]).Trim();
            if (name.Length == 0)
            {
                continue;
            }
            var rawState = Unquote(fields[statusIdx]).Trim();
            var nextRun = nextIdx >= 0 && fields.Count > nextIdx
                ? Unquote(fields[nextIdx]).Trim()
                : string.Empty;
            results.Add(new ScheduledTaskStatus(name, MapState(rawState), rawState, nextRun));
        }
        return results;
    }
    public static ScheduledTaskState MapState(string? raw)
    {
        // Lowercases with the invariant culture and lists both dotted and undotted Turkish
        // spellings, so "Hazır" and "HAZIR" both reach Ready. Any other text, null included, maps
        // to Unknown.
        return (raw ?? string.Empty).Trim().ToLowerInvariant() switch
        {
            "ready" or "hazir" or "hazır" => ScheduledTaskState.Ready,
            "running" or "çalişiyor" or "çalışıyor" => ScheduledTaskState.Running,
            "disabled" or "kapali" or "kapalı" => ScheduledTaskState.Disabled,
            "queued" or "sirada" or "sırada" => ScheduledTaskState.Queued,
            _ => ScheduledTaskState.Unknown
        };
    }
    // Splits one CSV line into fields, honoring double-quoted fields and the
    // "" escape for a literal quote inside a quoted field.
    internal static List<string> SplitCsvLine(string line)
    {
        var fields = new List<string>();
        var current = new StringBuilder();
        var inQuotes = false;
        for (var i = 0; i < line.Length; i++)
        {
            var c = line[i];
            if (inQuotes)
            {
                if (c == '"')
                {
                    // Inside quotes, a doubled quote stands for one literal quote, and the second
                    // character is skipped; for example, "a""b" yields a"b.
                    if (i + 1 < line.Length && line[i + 1] == '"')
                    {
                        current.Append('"');
                        i++;
                    }
                    else
                    {
                        inQuotes = false;
                    }
                }
                else
                {
                    current.Append(c);
                }
            }
            else if (c == '"')
            {
                inQuotes = true;
            }
            else if (c == ',')
            {
                fields.Add(current.ToString());
                current.Clear();
            }
            else
            {
                current.Append(c);
            }
        }
        // The last field is added after the loop, so an empty line gives one empty field and a
        // trailing comma gives a final empty field.
        fields.Add(current.ToString());
        return fields;
    }
    private static string Unquote(string s)
    {
        // Strips one surrounding pair of quotes when present; a lone quote character is returned
        // unchanged.
        if (s.Length >= 2 && s.StartsWith('"') && s.EndsWith('"'))
        {
            return s[1..^1];
        }
        return s;
    }
}

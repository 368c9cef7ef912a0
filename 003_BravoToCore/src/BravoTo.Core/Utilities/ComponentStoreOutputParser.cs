/*
 * Reads DISM component-cleanup stdout into a success flag and a short summary. Success means a
 * known English or Turkish completion phrase appears anywhere in the text, and the summary is the
 * last non-blank line, capped at 120 characters.
 */
namespace BravoTo.Core.Utilities;

/// <summary>
/// Pure-logic interpretation of <c>DISM.exe /Online /Cleanup-Image /StartComponentCleanup</c> stdout for the Maintenance Center.
/// </summary>
public static class ComponentStoreOutputParser
{
    public static (bool CompletedSuccessfully, string Summary) Parse(string output)
    {
        if (string.IsNullOrWhiteSpace(output))
        {
            return (false, string.Empty);
        }

        // Both Turkish casings are listed because ordinal case-insensitive comparison does not
        // pair dotted capital İ with lowercase i.
        bool ok = output.Contains("The operation completed successfully.", StringComparison.OrdinalIgnoreCase)
                  || output.Contains("İşlem başarıyla tamamlandı", StringComparison.OrdinalIgnoreCase)
                  || output.Contains("işlem başarıyla tamamlandı", StringComparison.OrdinalIgnoreCase);

        var lines = output.Split('\n').Select(l => l.TrimEnd()).Where(l => !string.IsNullOrWhiteSpace(l)).ToList();
        string last = lines.Count switch
        {
            0 => string.Empty,
            _ when lines[^1].Length > 120 => lines[^1][..120] + "…",
            _ => lines[^1]
        };

        return (ok, last);
    }
}

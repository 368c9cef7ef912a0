/*
 * Totals of a cleanup run, with a one-line Summary built from them.
 */
namespace BravoTo.Core.Models;
public class CleanupResult
{
    public long TotalBytesCleaned { get; set; }
    public int TotalFilesCleaned { get; set; }
    public List<string> CleanedCategories { get; set; } = new();
    /// <summary>
    /// With 2 files and the categories "A" and "B", this gives "2 file(s), &lt;formatted size&gt;
    /// freed (A, B)"; with no categories, the part in parentheses is left out.
    /// </summary>
    public string Summary =>
        $"{TotalFilesCleaned} file(s), {SystemMetrics.FormatBytes(TotalBytesCleaned)} freed"
        + (CleanedCategories.Count > 0 ? " (" + string.Join(", ", CleanedCategories) + ")" : string.Empty);
}

/*
 * Filters and ranks palette entries against a search query. Search normalizes the query, asks
 * Score for a tier per entry, drops null and zero-scoring entries, then orders by score with input
 * position breaking ties and keeps at most max. Score checks tiers from strongest to weakest
 * (exact title, title prefix, word prefix, substring, subsequence, category), and the first hit
 * wins. Normalize is applied to both sides, so spacing differences do not affect matching.
 */
using System.Linq;
using BravoTo.Core.Models;

namespace BravoTo.Core.Utilities;

// Pure, WPF'siz, test edilebilir filtre+skorlama motoru.
public static class PaletteEngine
{
    /// <summary>
    /// Geçilen <paramref name="all"/> kataloğunu <paramref name="query"/> ile filtre+sırala.
    /// <paramref name="all"/> null/boşsa boş liste döner.
    /// </summary>
    public static List<PaletteEntry> Search(IReadOnlyList<PaletteEntry>? all, string query, int max = 12)
    {
        if (all is null || all.Count == 0)
        {
            return new List<PaletteEntry>();
        }

        if (max < 1) { max = 1; }
        string q = Normalize(query);
        List<(PaletteEntry e, int s)> scored = new();
        for (int i = 0; i < all.Count; i++)
        {
            PaletteEntry e = all[i];
            if (e is null) { continue; }
            // An empty query gives every entry the same 50, so the result is simply the first max
            // non-null entries in catalog order.
            int s = q.Length == 0 ? 50 : Score(e, q);
            if (s > 0)
            {
                scored.Add((e, s));
            }
        }
        return scored
            .Select((t, idx) => (t.e, t.s, idx))
            .OrderByDescending(t => t.s)
            .ThenBy(t => t.idx)   // eşit skorda girdi sırası korunur
            .Take(max)
            .Select(t => t.e)
            .ToList();
    }

    /// <summary>
    /// For example, query "ne" against title "Network Test" scores 90 as a prefix, "test" scores 75
    /// as a word prefix, and "nwt" scores 40 as a subsequence.
    /// </summary>
    private static int Score(PaletteEntry e, string q)
    {
        string t = Normalize(e.Title);
        string c = Normalize(e.Category);
        // Başlığı olmayan girdi: sadece kategori eşleşir.
        if (t.Length == 0)
        {
            return c.Contains(q, StringComparison.OrdinalIgnoreCase) ? 30 : 0;
        }
        if (string.Equals(t, q, StringComparison.OrdinalIgnoreCase)) { return 100; }
        if (t.StartsWith(q, StringComparison.OrdinalIgnoreCase)) { return 90; }
        if (t.Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Any(w => w.StartsWith(q, StringComparison.OrdinalIgnoreCase)))
        {
            return 75;
        }
        if (t.Contains(q, StringComparison.OrdinalIgnoreCase)) { return 60; }
        if (IsSubsequence(q, t)) { return 40; }
        return c.Contains(q, StringComparison.OrdinalIgnoreCase) ? 30 : 0;
    }

    private static bool IsSubsequence(string q, string hay)
    {
        int j = 0;
        for (int i = 0; i < hay.Length && j < q.Length; i++)
        {
            if (char.ToLowerInvariant(hay[i]) == char.ToLowerInvariant(q[j]))
            {
                j++;
            }
        }
        return j == q.Length;
    }

    private static string Normalize(string? s)
    {
        if (string.IsNullOrWhiteSpace(s))
        {
            return string.Empty;
        }
        // Ardışık boşlukları teke indir
        return string.Join(' ', s.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries));
    }
}

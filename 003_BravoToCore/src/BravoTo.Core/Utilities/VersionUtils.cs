namespace BravoTo.Core.Utilities;
/// <summary>
/// Lenient x.y.z comparison for the update prompt. Deliberately not
/// <see cref="Version"/> parsing: it also accepts a leading "v" and treats
/// missing or unparsable segments as zero.
/// </summary>
public static class VersionUtils
{
    public static (int Maj, int Min, int Patch) Parse(string? version)
    {
        if (string.IsNullOrWhiteSpace(version))
        {
            return (0, 0, 0);
        }
        // Only a leading v or V is removed. "v1.2.3" gives (1,2,3), and "1.2-beta" gives (1,0,0)
        // because a failed TryParse yields 0.
        version = version.Trim().TrimStart('v', 'V');
        // RemoveEmptyEntries makes "1..2" read as (1,2,0), not (1,0,2).
        var segments = version.Split('.', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var maj = 0;
        var min = 0;
        var patch = 0;
        if (segments.Length > 0) int.TryParse(segments[0], out maj);
        if (segments.Length > 1) int.TryParse(segments[1], out min);
        if (segments.Length > 2) int.TryParse(segments[2], out patch);
        return (maj, min, patch);
    }
    public static int Compare(string? a, string? b)
    {
        var (aMaj, aMin, aPatch) = Parse(a);
        var (bMaj, bMin, bPatch) = Parse(b);
        if (aMaj != bMaj) return aMaj < bMaj ? -1 : 1;
        if (aMin != bMin) return aMin < bMin ? -1 : 1;
        if (aPatch != bPatch) return aPatch < bPatch ? -1 : 1;
        return 0;
    }
    /// <summary>
    /// Equal versions are not newer, e.g. "v2.0" and "2.0.0" compare equal, and so do two null
    /// inputs.
    /// </summary>
    public static bool IsNewer(string? candidate, string? current) => Compare(candidate, current) > 0;
}

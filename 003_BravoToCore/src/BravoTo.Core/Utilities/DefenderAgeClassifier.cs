namespace BravoTo.Core.Utilities;

/// <summary>
/// Pure classification of Microsoft Defender signature age. Boundaries lifted
/// verbatim from DefenderService.ToHealth so the 4 buckets are unit-testable
/// without realistic dates.
/// </summary>
public static class DefenderAgeClassifier
{
    /// <summary>
    /// Inclusive max age for "fresh" (green badge).
    /// </summary>
    public const int FreshMaxDays = 3;

    /// <summary>
    /// Inclusive max age for "aged" (amber badge); above this is "stale".
    /// </summary>
    public const int AgedMaxDays = 13;

    /// <summary>
    /// Maps an age in days (null = timestamp unavailable) to (level, localeKey).
    /// Bucket order is locked by the original code: fresh ≤ 3, aged ≤ 13, stale > 13.
    /// </summary>
    public static (string Level, string MessageKey) Classify(int? ageDays)
    {
        // A missing timestamp gets its own bucket and is never reported as stale.
        if (!ageDays.HasValue)
        {
            return ("unknown", "Def_Sig_Unknown");
        }

        // Example: 0 to 3 days is fresh, 4 to 13 is aged, and 14 or more is stale.
        if (ageDays.Value <= FreshMaxDays)
        {
            return ("fresh", "Def_Sig_Fresh");
        }

        if (ageDays.Value <= AgedMaxDays)
        {
            return ("aged", "Def_Sig_Aged");
        }

        return ("stale", "Def_Sig_Stale");
    }

    /// <summary>
    /// Whole days between the signature last-updated timestamp and now,
    /// clamped to ≥ 0 (clock skew); null when no timestamp is available.
    /// </summary>
    public static int? AgeInDays(DateTime? lastUpdated, DateTime now)
    {
        if (!lastUpdated.HasValue)
        {
            return null;
        }

        // This compares calendar dates, not elapsed hours. 23:59 yesterday to 00:01 today counts
        // as 1 day.
        int days = (now.Date - lastUpdated.Value.Date).Days;
        // A future timestamp gives 0 and so classifies as fresh.
        return Math.Max(0, days);
    }
}

namespace BravoTo.Core.Utilities;

/// <summary>
/// Pure mapping of raw WMI/StorageReliability signals to the internal health
/// level and locale key; lifted verbatim from DriveHealthService.Execute so the
/// classification is unit-testable without the WMI/Storage boundary.
/// </summary>
public static class DriveHealthClassifier
{
    /// <summary>
    /// Both thresholds are exclusive. 90 is healthy, 89 is degraded, 60 is degraded and 59 is
    /// critical.
    /// </summary>
    public const int DegradedBelow = 90;
    public const int CriticalBelow = 60;

    /// <summary>
    /// Maps (healthPercent, status) to (level, localeKey). Precedence locked by
    /// the original code: explicit failure in status wins, then a threshold ladder,
    /// then a status keyword.
    /// </summary>
    public static (string Level, string MessageKey) Classify(int? healthPercent, string? status)
    {
        string s = (status ?? string.Empty).Trim();
        // These are case-insensitive substring checks, so any status containing one of the words
        // matches.
        bool explicitFail = s.Contains("Fail", StringComparison.OrdinalIgnoreCase)
                            || s.Contains("PredFail", StringComparison.OrdinalIgnoreCase)
                            || s.Contains("Unreadable", StringComparison.OrdinalIgnoreCase);
        bool explicitWarn = s.Contains("Degraded", StringComparison.OrdinalIgnoreCase)
                            || s.Contains("Warning", StringComparison.OrdinalIgnoreCase);

        if (explicitFail)
        {
            return ("critical", "Health_Critical");
        }

        // When a percentage is present, a warning status can lift healthy to degraded. A low
        // percentage is still critical whatever the status says.
        if (healthPercent.HasValue)
        {
            if (healthPercent.Value < CriticalBelow)
            {
                return ("critical", "Health_Critical");
            }

            if (healthPercent.Value < DegradedBelow || explicitWarn)
            {
                return ("degraded", "Health_Degraded");
            }

            return ("healthy", "Health_Healthy");
        }

        if (explicitWarn)
        {
            return ("degraded", "Health_Degraded");
        }

        // Without a percentage, a missing or empty status counts as healthy. Any other
        // unrecognised status is unknown.
        if (s.Equals("OK", StringComparison.OrdinalIgnoreCase) || s.Length == 0)
        {
            return ("healthy", "Health_Healthy");
        }

        return ("unknown", "Health_Unknown");
    }

    /// <summary>
    /// MSFT_PhysicalDisk.MediaType → stable English display token (not localized;
    /// SSD/HDD/Unknown preserved verbatim from the original switch).
    /// </summary>
    public static string MapMediaType(long? mediaType)
    {
        // Null and any code not listed give "Unknown".
        return mediaType switch
        {
            1 => "HDD",
            2 => "HDD",
            3 => "HDD",
            4 => "SSD",
            12 => "HDD",
            _ => "Unknown"
        };
    }
}

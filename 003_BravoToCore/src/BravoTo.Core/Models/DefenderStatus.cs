namespace BravoTo.Core.Models;
/// <summary>
/// Windows Defender's state as one structured snapshot: the three protection
/// flags and the signature band.
/// </summary>
public sealed class DefenderStatus
{
    public bool Available { get; set; }
    public bool RealTimeProtectionEnabled { get; set; }
    public bool IoProtectionEnabled { get; set; }
    public bool BehaviorMonitorEnabled { get; set; }
    /// <summary>Signature age band: "fresh", "aged", "stale" or "unknown".</summary>
    public string SignatureBand { get; set; } = "unknown";
    /// <summary>
    /// Nullable so an unknown signature date stays distinct from a real one. Any band outside the
    /// four listed maps to Def_Sig_Unknown.
    /// </summary>
    public DateTime? SignatureLastUpdated { get; set; }
    public int? SignatureAgeDays { get; set; }
    // Localized label text resource key, keyed off SignatureBand.
    public string SignatureLabelKey => SignatureBand switch
    {
        "fresh" => "Def_Sig_Fresh",
        "aged" => "Def_Sig_Aged",
        "stale" => "Def_Sig_Stale",
        _ => "Def_Sig_Unknown"
    };
}

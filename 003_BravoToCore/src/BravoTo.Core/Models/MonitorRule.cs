namespace BravoTo.Core.Models;
/// <summary>
/// CPU/RAM/disk thresholds with a sustain/clear filter: a level is raised after
/// <see cref="ConsecutiveSamplesToAlert"/> consecutive triggering samples and
/// lowered after <see cref="ConsecutiveSamplesToClear"/> clear samples.
/// </summary>
public class MonitorRule
{
    /// <summary>
    /// Percent thresholds. By default a warning starts at 85 and a critical level at 95.
    /// </summary>
    public int WarnPercent { get; set; } = 85;
    public int CritPercent { get; set; } = 95;
    public int DiskFreeMinPercent { get; set; } = 10;
    public int ConsecutiveSamplesToAlert { get; set; } = 3;
    public int ConsecutiveSamplesToClear { get; set; } = 5;
    /// <summary>
    /// Copies field by field so a rule can be edited without touching the original. New properties
    /// must be added here too.
    /// </summary>
    public MonitorRule Clone() => new()
    {
        WarnPercent = WarnPercent,
        CritPercent = CritPercent,
        DiskFreeMinPercent = DiskFreeMinPercent,
        ConsecutiveSamplesToAlert = ConsecutiveSamplesToAlert,
        ConsecutiveSamplesToClear = ConsecutiveSamplesToClear
    };
}
public class MonitorEvaluation
{
    public MonitorAlertLevel Level { get; init; }
    public bool LevelChanged { get; init; }
    public IReadOnlyList<string> ActiveAlerts { get; init; } = Array.Empty<string>();
}

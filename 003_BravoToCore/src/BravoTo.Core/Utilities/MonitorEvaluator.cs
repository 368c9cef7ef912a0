using BravoTo.Core.Models;

namespace BravoTo.Core.Utilities;

/// <summary>
/// Pure per-sample judgment plus the debounce state machine. The raw judgment
/// compares each metric against the rule's critical floor first, then the
/// warning floor; disk input is USAGE percent (free = 100 - usage), critical
/// when free space is at or below half the free floor, warning at or below the
/// floor. The state machine confirms level changes over consecutive samples.
/// </summary>
public static class MonitorEvaluator
{
    public static (MonitorAlertLevel Level, List<string> Reasons) EvaluateRaw(
        double cpuPercent,
        double ramPercent,
        double diskUsagePercent,
        MonitorRule rule)
    {
        var reasons = new List<string>();
        MonitorAlertLevel level = MonitorAlertLevel.Ok;
        // The input is usage, so free space is derived from it. Example: 92% usage gives 8% free.
        // Clamping keeps out-of-range usage inside 0..100.
        double freePercent = Math.Clamp(100.0 - diskUsagePercent, 0, 100);

        // CPU and RAM share the same thresholds. Each metric adds at most one reason, and any
        // critical hit sets the level outright.
        if (cpuPercent >= rule.CritPercent)
        {
            reasons.Add($"Cpu={cpuPercent:F0}% (crit>={rule.CritPercent}%)");
            level = MonitorAlertLevel.Critical;
        }
        else if (cpuPercent >= rule.WarnPercent)
        {
            reasons.Add($"Cpu={cpuPercent:F0}% (warn>={rule.WarnPercent}%)");
            level = Max(level, MonitorAlertLevel.Warning);
        }

        if (ramPercent >= rule.CritPercent)
        {
            reasons.Add($"Ram={ramPercent:F0}% (crit>={rule.CritPercent}%)");
            level = MonitorAlertLevel.Critical;
        }
        else if (ramPercent >= rule.WarnPercent)
        {
            reasons.Add($"Ram={ramPercent:F0}% (warn>={rule.WarnPercent}%)");
            level = Max(level, MonitorAlertLevel.Warning);
        }

        // Example: with DiskFreeMinPercent 10, free space at 5% or below is critical and up to 10%
        // is a warning.
        if (freePercent <= rule.DiskFreeMinPercent / 2.0)
        {
            reasons.Add($"DiskFree={freePercent:F0}% (min={rule.DiskFreeMinPercent}%)");
            level = MonitorAlertLevel.Critical;
        }
        else if (freePercent <= rule.DiskFreeMinPercent)
        {
            reasons.Add($"DiskFree={freePercent:F0}% (min={rule.DiskFreeMinPercent}%)");
            level = Max(level, MonitorAlertLevel.Warning);
        }

        return (level, reasons);
    }

    /// <summary>
    /// This relies on the enum's numeric order rising with severity, which the comparisons in
    /// MonitorStateMachine also assume.
    /// </summary>
    private static MonitorAlertLevel Max(MonitorAlertLevel a, MonitorAlertLevel b)
    {
        return a >= b ? a : b;
    }
}

/// <summary>
/// Confirmation debounce: worsening needs <c>rule.ConsecutiveSamplesToAlert</c>
/// violating samples in a row, recovery needs
/// <c>rule.ConsecutiveSamplesToClear</c> healthy ones (1 = resolve on the first
/// good sample). The counters reset whenever the raw level matches the confirmed
/// one, and the active-alert list stays empty while the confirmed level is Ok.
/// Call <see cref="Apply"/> once per sample per monitored unit.
/// </summary>
public sealed class MonitorStateMachine
{
    /// <summary>
    /// The state is per instance, so each monitored unit needs its own machine.
    /// </summary>
    private MonitorAlertLevel _confirmed = MonitorAlertLevel.Ok;
    private int _violationStreak;
    private int _healthyStreak;

    public MonitorAlertLevel ConfirmedLevel => _confirmed;

    public MonitorEvaluation Apply(MonitorAlertLevel rawLevel, IReadOnlyList<string> rawAlerts, MonitorRule rule)
    {
        bool changed = false;

        // The streak counts every sample above the confirmed level, even when the raw level
        // changes between them. The level confirmed is the latest raw one.
        if (rawLevel > _confirmed)
        {
            _violationStreak++;
            _healthyStreak = 0;
            // A setting of 1 or less confirms on the first violating sample. The same holds for
            // ConsecutiveSamplesToClear below.
            if (_violationStreak >= rule.ConsecutiveSamplesToAlert)
            {
                _confirmed = rawLevel;
                _violationStreak = 0;
                changed = true;
            }
        }
        else if (rawLevel < _confirmed)
        {
            // Recovery can stop at an intermediate level. If Critical is confirmed and Warning
            // stays raw for enough samples, Warning is confirmed.
            _healthyStreak++;
            _violationStreak = 0;
            if (_healthyStreak >= rule.ConsecutiveSamplesToClear)
            {
                _confirmed = rawLevel;
                _healthyStreak = 0;
                changed = true;
            }
        }
        else
        {
            _violationStreak = 0;
            _healthyStreak = 0;
        }

        // These alerts are the current sample's reasons. While a drop is still pending they can be
        // fewer than the confirmed level implies, or empty.
        IReadOnlyList<string> alerts = _confirmed == MonitorAlertLevel.Ok ? Array.Empty<string>() : rawAlerts;
        return new MonitorEvaluation { Level = _confirmed, ActiveAlerts = alerts, LevelChanged = changed };
    }

    public void Reset()
    {
        _confirmed = MonitorAlertLevel.Ok;
        _violationStreak = 0;
        _healthyStreak = 0;
    }
}

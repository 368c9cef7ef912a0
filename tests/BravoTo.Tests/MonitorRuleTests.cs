/*
 * Tests the pure alert logic with one shared rule that keeps the default thresholds and sets
 * streaks of 3 samples to alert and 2 to clear. EvaluateRaw classifies a single reading of CPU,
 * RAM and disk use. MonitorStateMachine turns a sequence of raw levels into a confirmed level that
 * changes only after a full streak.
 */
using BravoTo.Core.Models;
using BravoTo.Core.Utilities;

namespace BravoTo.Tests;

public class MonitorRuleTests
{
    private static readonly MonitorRule Rule = new() { ConsecutiveSamplesToAlert = 3, ConsecutiveSamplesToClear = 2 };

    [Fact]
    public void EvaluateRaw_CriticalBeatsWarningAndDiskUsesFreeSpace()
    {
        // 84% CPU sits just below the 85% warning threshold, and 50% disk use leaves ample free
        // space, so the level is Ok.
        Assert.Equal(MonitorAlertLevel.Ok, MonitorEvaluator.EvaluateRaw(84, 10, 50, Rule).Level);

        var warn = MonitorEvaluator.EvaluateRaw(85, 10, 90, Rule);
        Assert.Equal(MonitorAlertLevel.Warning, warn.Level);
        Assert.Equal(2, warn.Reasons.Count); // CPU uyarısı + %10 boş disk

        // Critical RAM outranks the CPU warning. Each breached metric is listed with the threshold
        // it crossed, and 10% disk use adds no reason.
        var crit = MonitorEvaluator.EvaluateRaw(90, 95, 10, Rule);
        Assert.Equal(MonitorAlertLevel.Critical, crit.Level);
        Assert.Equal(new[] { "Cpu=90% (warn>=85%)", "Ram=95% (crit>=95%)" }, crit.Reasons);

        // 95% disk use leaves 5% free, which is Critical on its own.
        Assert.Equal(MonitorAlertLevel.Critical, MonitorEvaluator.EvaluateRaw(0, 0, 95, Rule).Level);
    }

    [Fact]
    public void StateMachine_RaisesAfterStreakClearsAfterHealthyStreakAndResets()
    {
        var sm = new MonitorStateMachine();
        var alerts = new[] { "Cpu=99%" };

        Assert.False(sm.Apply(MonitorAlertLevel.Warning, alerts, Rule).LevelChanged);
        Assert.False(sm.Apply(MonitorAlertLevel.Warning, alerts, Rule).LevelChanged);
        // An Ok sample after two warnings resets the streak, so the warning needs three fresh
        // samples.
        Assert.False(sm.Apply(MonitorAlertLevel.Ok, alerts, Rule).LevelChanged); // seri kırılır
        sm.Apply(MonitorAlertLevel.Warning, alerts, Rule);
        sm.Apply(MonitorAlertLevel.Warning, alerts, Rule);
        // The third consecutive warning raises, with LevelChanged true and the alerts passed
        // through.
        var raised = sm.Apply(MonitorAlertLevel.Warning, alerts, Rule);
        Assert.Equal((MonitorAlertLevel.Warning, true), (raised.Level, raised.LevelChanged));
        Assert.Equal(alerts, raised.ActiveAlerts);

        // One healthy sample out of the two needed keeps Warning confirmed and reports no change.
        var stillWarn = sm.Apply(MonitorAlertLevel.Ok, Array.Empty<string>(), Rule);
        Assert.Equal((MonitorAlertLevel.Warning, false), (stillWarn.Level, stillWarn.LevelChanged));
        var cleared = sm.Apply(MonitorAlertLevel.Ok, Array.Empty<string>(), Rule);
        Assert.Equal((MonitorAlertLevel.Ok, true), (cleared.Level, cleared.LevelChanged));
        Assert.Empty(cleared.ActiveAlerts);

        // Three critical samples confirm Critical; Reset then returns the confirmed level to Ok
        // without any streak.
        for (int i = 0; i < 3; i++) sm.Apply(MonitorAlertLevel.Critical, alerts, Rule);
        Assert.Equal(MonitorAlertLevel.Critical, sm.ConfirmedLevel);
        sm.Reset();
        Assert.Equal(MonitorAlertLevel.Ok, sm.ConfirmedLevel);
    }
}

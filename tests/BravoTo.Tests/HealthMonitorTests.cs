/*
 * Runs the health monitor on live system metrics through a wrapper that counts samples. It checks
 * that a warning is raised only after the configured streak, that the alert clears once a rule
 * change makes samples healthy, and that Stop ends sampling. Task completion sources carry the
 * AlertChanged callbacks over to the async test body, and each wait is bounded by a 10-second
 * timeout.
 */
using BravoTo.Core.Interfaces;
using BravoTo.Core.Models;
using BravoTo.Services.Diagnostics;
using BravoTo.Services.Monitor;

namespace BravoTo.Tests;

public class HealthMonitorTests
{
    /// <summary>Gerçek SystemMonitorService'e yönlendirir, yalnızca alınan örnekleri sayar.</summary>
    private sealed class CountingMonitor : ISystemMonitorService
    {
        private readonly SystemMonitorService _inner = new();
        /// <summary>
        /// A public field, so Interlocked can increment it by reference from the sampling thread.
        /// </summary>
        public int Samples;
        public IReadOnlyList<double> CpuHistory => _inner.CpuHistory;
        public IReadOnlyList<double> RamHistory => _inner.RamHistory;
        public IReadOnlyList<double> CpuTempHistory => _inner.CpuTempHistory;
        public IReadOnlyList<double> GpuTempHistory => _inner.GpuTempHistory;
        /// <summary>
        /// The count rises before delegating, so every sampling call is counted even if the metric
        /// read fails.
        /// </summary>
        public Task<SystemMetrics> GetCurrentMetricsAsync() { Interlocked.Increment(ref Samples); return _inner.GetCurrentMetricsAsync(); }
        public void StartMonitoring(Action<SystemMetrics> onMetricsUpdated, int intervalMs = 1500) => _inner.StartMonitoring(onMetricsUpdated, intervalMs);
    }

    /// <summary>
    /// WaitAsync throws TimeoutException after 10 seconds, so a missing event fails the test
    /// instead of hanging it.
    /// </summary>
    private static async Task<T> Within<T>(TaskCompletionSource<T> tcs)
        => await tcs.Task.WaitAsync(TimeSpan.FromSeconds(10));

    [Fact]
    public async Task Monitor_RaisesWarningAfterStreakClearsUnderAMetRuleAndStopEndsSampling()
    {
        var monitor = new CountingMonitor();
        var health = new HealthMonitorService(monitor);
        // RunContinuationsAsynchronously keeps the awaiting test code from running inline on the
        // monitor's callback thread.
        var raised = new TaskCompletionSource<(MonitorEvaluation Eval, int Samples)>(TaskCreationOptions.RunContinuationsAsynchronously);
        var cleared = new TaskCompletionSource<MonitorEvaluation>(TaskCreationOptions.RunContinuationsAsynchronously);
        health.AlertChanged += e =>
        {
            // Reading Samples at the moment of the event ties the warning to a sample count; with
            // ConsecutiveSamplesToAlert = 3 the expected value is 3, so the first two breaching
            // samples must not raise.
            if (e.Level == MonitorAlertLevel.Warning) raised.TrySetResult((e, monitor.Samples));
            else if (e.Level == MonitorAlertLevel.Ok) cleared.TrySetResult(e);
        };

        // Bu makinenin RAM kullanımı %1'in üzerinde: kural bozulur; kritik eşiğe hiçbir ölçüm ulaşamaz.
        health.SetRule(new MonitorRule { WarnPercent = 1, CritPercent = 101, DiskFreeMinPercent = 0, ConsecutiveSamplesToAlert = 3, ConsecutiveSamplesToClear = 1 });
        // Sampling every 40 ms keeps the three-sample streak well inside the 10-second wait.
        health.Start(40);

        var (warning, samples) = await Within(raised);
        Assert.Equal(3, samples);
        Assert.True(warning.LevelChanged);
        Assert.Contains(warning.ActiveAlerts, a => a.StartsWith("Ram="));

        // Thresholds above 100% cannot be met, so the next sample is Ok; with
        // ConsecutiveSamplesToClear = 1 that single sample clears the alert.
        health.SetRule(new MonitorRule { WarnPercent = 101, CritPercent = 102, DiskFreeMinPercent = 0, ConsecutiveSamplesToClear = 1 });
        var ok = await Within(cleared);
        Assert.Empty(ok.ActiveAlerts);
        Assert.Equal(MonitorAlertLevel.Ok, health.LastEvaluation.Level);

        health.Stop();
        // The first delay lets any sample already in flight finish; the count must then stay flat
        // for 300 ms, several 40 ms intervals.
        await Task.Delay(100);
        int afterStop = monitor.Samples;
        await Task.Delay(300);
        Assert.Equal(afterStop, monitor.Samples);
    }
}

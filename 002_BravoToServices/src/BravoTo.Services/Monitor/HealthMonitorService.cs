/*
 * Runs a background loop that samples metrics at a fixed interval, scores them against the current
 * rule and feeds the result to a state machine. AlertChanged is raised only when the level
 * changes. _lock guards the rule, the state machine and the last evaluation, which the loop writes
 * and callers read from other threads.
 */
using BravoTo.Core.Interfaces;
using BravoTo.Core.Models;
using BravoTo.Core.Utilities;

namespace BravoTo.Services.Monitor;

/// <summary>
/// Arka plan sağlık monitörü: ISystemMonitorService örneklerini kurala göre değerlendirir
/// (MonitorEvaluator + MonitorStateMachine). Seviye değişince günlüğe yazar ve AlertChanged'i tetikler.
/// </summary>
public class HealthMonitorService : IHealthMonitorService
{
    private readonly ISystemMonitorService _monitor;
    private readonly MonitorStateMachine _state = new();
    private readonly object _lock = new();
    private MonitorRule _rule = new();
    private CancellationTokenSource? _cts;
    private MonitorEvaluation _last = new();

    public HealthMonitorService(ISystemMonitorService monitor)
    {
        _monitor = monitor;
    }

    public MonitorEvaluation LastEvaluation
    {
        get { lock (_lock) return _last; }
    }

    public event Action<MonitorEvaluation>? AlertChanged;

    public void SetRule(MonitorRule rule)
    {
        // The rule is cloned so later edits to the caller's object do not reach the running loop.
        lock (_lock) _rule = rule.Clone();
    }

    public void Start(int intervalMs)
    {
        // Stopping first keeps a single loop alive. The loop takes its token from a local, so
        // replacing _cts later does not redirect it.
        Stop();
        var cts = new CancellationTokenSource();
        _cts = cts;
        _ = Task.Run(() => RunLoopAsync(intervalMs, cts.Token));
    }

    public void Stop()
    {
        _cts?.Cancel();
        _cts?.Dispose();
        _cts = null;
        lock (_lock)
        {
            _state.Reset();
            _last = new MonitorEvaluation();
        }
    }

    private async Task RunLoopAsync(int intervalMs, CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            try
            {
                var metrics = await _monitor.GetCurrentMetricsAsync();
                MonitorEvaluation evaluation;
                lock (_lock)
                {
                    // Checked again under the lock because Stop may run while the sample was being
                    // awaited; without this check a late sample could overwrite the reset state.
                    if (token.IsCancellationRequested) return;
                    var raw = MonitorEvaluator.EvaluateRaw(metrics.CpuUsagePercent, metrics.RamUsagePercent, metrics.DiskUsagePercent, _rule);
                    evaluation = _state.Apply(raw.Level, raw.Reasons, _rule);
                    _last = evaluation;
                }
                if (evaluation.LevelChanged)
                {
                    string message = $"Sağlık monitörü: {evaluation.Level} {string.Join(" • ", evaluation.ActiveAlerts)}".TrimEnd();
                    if (evaluation.Level == MonitorAlertLevel.Ok) Logger.Info(message);
                    else Logger.Warning(message);
                    // Raised outside the lock on a thread-pool thread, so handlers that touch UI
                    // have to marshal to it themselves.
                    AlertChanged?.Invoke(evaluation);
                }
            }
            catch (Exception ex)
            {
                Logger.Warning($"Sağlık monitörü örneği alınamadı: {ex.Message}");
            }

            try
            {
                await Task.Delay(intervalMs, token);
            }
            catch (OperationCanceledException)
            {
                return;
            }
        }
    }
}

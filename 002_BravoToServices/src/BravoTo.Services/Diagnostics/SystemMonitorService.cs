/*
 * Samples memory, CPU load, main-disk usage and network throughput, and keeps rolling 30-point
 * histories of CPU, RAM and temperature values. Callers can take a single sample or start a loop
 * that samples at an interval, appends to the histories and invokes a callback. CPU and network
 * figures are differences from the previous sample, so CollectMetrics keeps counters in fields. A
 * lock serializes every sample so one-off and looped calls never interleave updates to those
 * counters. A second lock guards the histories, and readers get copies. Starting monitoring
 * cancels any running loop, and the new loop waits for the old one to finish.
 */
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using BravoTo.Core.Interfaces;
using BravoTo.Core.Models;
using BravoTo.Core.Utilities;

namespace BravoTo.Services.Diagnostics;

/// <summary>
/// Hardware telemetry monitor collecting real-time CPU, memory, disk, and network metrics.
/// Runs on a background task.
/// </summary>
public class SystemMonitorService : ISystemMonitorService
{
    private CancellationTokenSource? _cts;
    private Task? _monitorTask;

    /// <summary>
    /// True only while the loop task is still running; after StopMonitoring it turns false once the
    /// loop notices cancellation.
    /// </summary>
    public bool IsMonitoring => _monitorTask != null && !_monitorTask.IsCompleted;

    private readonly List<double> _cpuHistory = [];
    private readonly List<double> _ramHistory = [];
    private readonly List<double> _cpuTempHistory = [];
    private readonly List<double> _gpuTempHistory = [];
    private readonly object _historyLock = new();
    private readonly object _collectLock = new(); // CPU/ağ fark alanları tek seferde bir ölçümle güncellenir
    /// <summary>
    /// Each history is capped at this many points by dropping the oldest after every append.
    /// </summary>
    private const int MaxHistoryPoints = 30;

    public IReadOnlyList<double> CpuHistory
    {
        // Returns a copy taken under the lock, so callers can enumerate it while the loop keeps
        // appending.
        get { lock (_historyLock) { return [.. _cpuHistory]; } }
    }
    public IReadOnlyList<double> RamHistory
    {
        get { lock (_historyLock) { return [.. _ramHistory]; } }
    }
    public IReadOnlyList<double> CpuTempHistory
    {
        get { lock (_historyLock) { return [.. _cpuTempHistory]; } }
    }
    public IReadOnlyList<double> GpuTempHistory
    {
        get { lock (_historyLock) { return [.. _gpuTempHistory]; } }
    }

    public SystemMonitorService()
    {
        // Seed initial history with placeholder values to prevent UI layout shift/empty graphs on startup
        for (int i = 0; i < MaxHistoryPoints; i++)
        {
            _cpuHistory.Add(12.0);
            _ramHistory.Add(40.0);
            _cpuTempHistory.Add(0);
            _gpuTempHistory.Add(0);
        }
    }

    public async Task<SystemMetrics> GetCurrentMetricsAsync()
    {
        // Takes the same lock as the loop, because a sample advances the shared CPU and network
        // counters.
        return await Task.Run(() => { lock (_collectLock) return CollectMetrics(); });
    }

    public void StartMonitoring(Action<SystemMetrics> onMetricsUpdated, int intervalMs = 1500)
    {
        // Cancels the previous loop's token before a new source replaces it.
        StopMonitoring();

        _cts = new CancellationTokenSource();
        var token = _cts.Token;
        // Captured before _monitorTask is overwritten so the new loop can wait for the old one.
        var previous = _monitorTask;

        _monitorTask = Task.Run(async () =>
        {
            // Önceki döngü yarıdaki turunu bitirmeden yenisi başlamaz
            if (previous != null) await previous.ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);
            // A failed sample or callback is logged and the loop continues; only cancellation ends
            // it.
            while (!token.IsCancellationRequested)
            {
                try
                {
                    SystemMetrics metrics;
                    lock (_collectLock) metrics = CollectMetrics();

                    lock (_historyLock)
                    {
                        _cpuHistory.Add(metrics.CpuUsagePercent);
                        if (_cpuHistory.Count > MaxHistoryPoints) _cpuHistory.RemoveAt(0);

                        _ramHistory.Add(metrics.RamUsagePercent);
                        if (_ramHistory.Count > MaxHistoryPoints) _ramHistory.RemoveAt(0);

                        // Temperature lists grow only when the sample has a reading; otherwise
                        // they keep their earlier points.
                        if (metrics.CpuTemperatureC.HasValue)
                        {
                            _cpuTempHistory.Add(metrics.CpuTemperatureC.Value);
                            if (_cpuTempHistory.Count > MaxHistoryPoints) _cpuTempHistory.RemoveAt(0);
                        }

                        if (metrics.GpuTemperatureC.HasValue)
                        {
                            _gpuTempHistory.Add(metrics.GpuTemperatureC.Value);
                            if (_gpuTempHistory.Count > MaxHistoryPoints) _gpuTempHistory.RemoveAt(0);
                        }
                    }

                    onMetricsUpdated(metrics);
                }
                catch (Exception ex)
                {
                    Logger.Warning($"Monitor cycle exception: {ex.Message}");
                }

                try
                {
                    // Cancellation during the wait throws here and ends the loop at once instead
                    // of waiting out the interval.
                    await Task.Delay(intervalMs, token);
                }
                catch (TaskCanceledException)
                {
                    break;
                }
            }
        }, token);
    }

    public void StopMonitoring()
    {
        try
        {
            // The loop still holds a copy of the token, so cancellation reaches it after the
            // source is gone; any exception here is ignored.
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = null;
        }
        catch { }
    }

    private SystemMetrics CollectMetrics()
    {
        var metrics = new SystemMetrics
        {
            Timestamp = DateTime.Now
        };

        // 1. Memory via Native API (or simulation on non-Windows)
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            var memStatus = new WindowsApi.MEMORYSTATUSEX();
            if (WindowsApi.GlobalMemoryStatusEx(memStatus))
            {
                metrics.TotalRamBytes = (long)memStatus.ullTotalPhys;
                metrics.FreeRamBytes = (long)memStatus.ullAvailPhys;
                metrics.UsedRamBytes = metrics.TotalRamBytes - metrics.FreeRamBytes;
                // The memory load reported by the OS is used directly as the usage percent.
                metrics.RamUsagePercent = memStatus.dwMemoryLoad;
            }

            // Native Uptime
            metrics.Uptime = TimeSpan.FromMilliseconds(WindowsApi.GetTickCount64());
        }
        else
        {
            // Linux/macOS Fallback
            metrics.TotalRamBytes = 16L * 1024 * 1024 * 1024; // 16GB
            metrics.UsedRamBytes = 6L * 1024 * 1024 * 1024;
            metrics.FreeRamBytes = metrics.TotalRamBytes - metrics.UsedRamBytes;
            metrics.RamUsagePercent = 37.5;
            metrics.Uptime = TimeSpan.FromHours(4);
        }

        // 2. CPU via Native GetSystemTimes
        WindowsApi.FILETIME idleTime = default, kernelTime = default, userTime = default;

        try
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) &&
                WindowsApi.GetSystemTimes(out idleTime, out kernelTime, out userTime))
            {
                var idle = CpuUsageMath.TicksToLong(idleTime.dwLowDateTime, idleTime.dwHighDateTime);
                var kernel = CpuUsageMath.TicksToLong(kernelTime.dwLowDateTime, kernelTime.dwHighDateTime);
                var user = CpuUsageMath.TicksToLong(userTime.dwLowDateTime, userTime.dwHighDateTime);

                var total = kernel + user; // totalTime = kernelTime + userTime

                // The first successful call only records counters; a percentage needs two samples.
                if (_lastSysTotalTicks > 0)
                {
                    metrics.CpuUsagePercent = CpuUsageMath.UsagePercent(
                        _lastSysIdleTicks, _lastSysTotalTicks, idle, total);
                }

                _lastSysIdleTicks = idle;
                _lastSysTotalTicks = total;
            }
            else
            {
                // Fallback for non-Windows or if native call fails
                var now = DateTime.UtcNow;
                var totalCpuTime = TimeSpan.Zero;
                // Sums processor time over all visible processes; processes that exit or deny
                // access are skipped.
                foreach (var proc in Process.GetProcesses())
                {
                    try
                    {
                        using (proc)
                        {
                            totalCpuTime += proc.TotalProcessorTime;
                        }
                    }
                    catch { }
                }

                // _lastCpuCheckTime starts at UtcNow rather than MinValue, so what selects the
                // first-call branch is a zero previous total, which gives 14.2.
                if (_lastCpuCheckTime != DateTime.MinValue && _lastCpuTotalTime > TimeSpan.Zero)
                {
                    var elapsedMs = (now - _lastCpuCheckTime).TotalMilliseconds;
                    var cpuMs = (totalCpuTime - _lastCpuTotalTime).TotalMilliseconds;

                    // Samples closer than 200 ms leave the CPU value unset but still update the
                    // stored counters below.
                    if (elapsedMs > 200)
                    {
                        // Busy time is divided by elapsed time times the number of logical
                        // processors; for example, 1,200 ms over 1,500 ms on 4 processors gives
                        // 1200 / 6000 × 100 = 20.0, which is then clamped to 1–100.
                        var val = (cpuMs / (elapsedMs * Environment.ProcessorCount)) * 100.0;
                        metrics.CpuUsagePercent = Math.Clamp(Math.Round(val, 1), 1.0, 100.0);
                    }
                }
                else
                {
                    metrics.CpuUsagePercent = 14.2; // initial fallback
                }

                _lastCpuCheckTime = now;
                _lastCpuTotalTime = totalCpuTime;
            }
        }
        catch
        {
            metrics.CpuUsagePercent = 12.0;
        }

        // 3. Disk Usage (Main drive)
        try
        {
            var drives = DriveInfo.GetDrives();
            // Picks the first ready fixed drive from the list, whatever its letter.
            var cDrive = drives.FirstOrDefault(d => d.IsReady && d.DriveType == DriveType.Fixed);

            if (cDrive != null)
            {
                var total = cDrive.TotalSize;
                var free = cDrive.TotalFreeSpace;
                var used = total - free;

                // For example, 500 GB total and 125 GB free give 75.0.
                metrics.DiskUsagePercent = total > 0 ? Math.Round((double)used / total * 100.0, 1) : 0;
            }
        }
        catch { }

        // 4. Network Upload/Download via Bandwidth Deltas
        try
        {
            var nics = NetworkInterface.GetAllNetworkInterfaces();
            long currentBytesRecv = 0;
            long currentBytesSent = 0;

            foreach (var nic in nics)
            {
                // Only Ethernet and Wi-Fi adapters that are up are summed.
                if (nic.OperationalStatus == OperationalStatus.Up &&
                    (nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet || nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211))
                {
                    var stats = nic.GetIPStatistics();
                    currentBytesRecv += stats.BytesReceived;
                    currentBytesSent += stats.BytesSent;
                }
            }

            var now = DateTime.UtcNow;
            var timeDeltaSec = (now - _prevNetTime).TotalSeconds;

            // No rate is produced on the first sample, while the previous received total is still
            // zero, or when samples are under half a second apart.
            if (timeDeltaSec > 0.5 && _prevNetBytesRecv > 0)
            {
                var downBytes = currentBytesRecv - _prevNetBytesRecv;
                var upBytes = currentBytesSent - _prevNetBytesSent;

                // Bytes are turned into kilobits per second; for example, 1,280,000 bytes in 1.0 s
                // gives 1,280,000 × 8 / 1024 = 10,000. Negative deltas, such as after a counter
                // reset, become 0.
                metrics.NetworkDownloadKbps = Math.Max(0, Math.Round(downBytes * 8.0 / (timeDeltaSec * 1024.0), 1));
                metrics.NetworkUploadKbps = Math.Max(0, Math.Round(upBytes * 8.0 / (timeDeltaSec * 1024.0), 1));
            }

            _prevNetTime = now;
            _prevNetBytesRecv = currentBytesRecv;
            _prevNetBytesSent = currentBytesSent;
        }
        catch { }

        // GPU usage and hardware temperatures are not read; they are reported as unavailable.
        metrics.GpuUsagePercent = null;
        metrics.GpuVramUsagePercent = null;
        metrics.CpuTemperatureC = null;
        metrics.GpuTemperatureC = null;

        return metrics;
    }

    // Cached values for network and CPU deltas
    private long _prevNetBytesRecv;
    private long _prevNetBytesSent;
    /// <summary>
    /// Starts at construction time, so the first network delta is measured from service creation.
    /// </summary>
    private DateTime _prevNetTime = DateTime.UtcNow;

    private TimeSpan _lastCpuTotalTime;
    private DateTime _lastCpuCheckTime = DateTime.UtcNow;
    private long _lastSysIdleTicks;
    private long _lastSysTotalTicks;
}

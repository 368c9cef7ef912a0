using System.Diagnostics;
using BravoTo.Core.Interfaces;
using BravoTo.Core.Models;
using BravoTo.Core.Utilities;

namespace BravoTo.Services.Diagnostics;

public class ProcessService : IProcessService
{
    /// <summary>
    /// Names are compared case-insensitively against ProcessName, which has no ".exe". The set both
    /// labels processes and blocks killing them.
    /// </summary>
    private static readonly HashSet<string> ProtectedProcesses = new(StringComparer.OrdinalIgnoreCase)
    {
        "system", "smss", "csrss", "wininit", "services", "lsass", "svchost",
        "fontdrvhost", "winlogon", "explorer", "dwmapp", "dwm", "taskmgr", "SecurityHealthService", "MsMpEng"
    };

    public async Task<List<ProcessItem>> GetProcessesAsync()
    {
        return await Task.Run(() =>
        {
            var results = new List<ProcessItem>();
            try
            {
                var allProcesses = Process.GetProcesses();
                foreach (var p in allProcesses)
                {
                    try
                    {
                        bool isProtected = ProtectedProcesses.Contains(p.ProcessName);
                        string path = string.Empty, publisher = string.Empty;
                        // MainModule can throw for processes that are protected or of another
                        // bitness. GetVersionInfo throws on an empty path. Either way the entry is
                        // still added with empty path and publisher.
                        try { path = p.MainModule?.FileName ?? string.Empty; publisher = FileVersionInfo.GetVersionInfo(path).CompanyName ?? string.Empty; } catch { }

                        results.Add(new ProcessItem
                        {
                            Id = p.Id,
                            Name = p.ProcessName,
                            WorkingSetBytes = p.WorkingSet64,
                            Publisher = isProtected ? "Microsoft Corporation" : (publisher.Length > 0 ? publisher : "Process"),
                            ExecutablePath = path,
                            IsSystemProcess = isProtected,
                            CpuPercent = 0.5
                        });
                    }
                    catch { }
                    finally { p.Dispose(); }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("GetProcesses error", ex);
            }

            return results.OrderByDescending(p => p.WorkingSetBytes).ToList();
        });
    }

    public async Task<bool> KillProcessAsync(int processId)
    {
        return await Task.Run(() =>
        {
            try
            {
                // A missing PID makes GetProcessById throw. The catch below turns that into false.
                using var process = Process.GetProcessById(processId);
                // The check is by name only, so any process whose name matches the set is refused.
                if (ProtectedProcesses.Contains(process.ProcessName))
                {
                    Logger.Warning($"Sonlandırma engellendi: '{process.ProcessName}' kritik bir Windows sistem bileşenidir.");
                    return false;
                }

                process.Kill();
                Logger.Info($"Process {processId} ({process.ProcessName}) sonlandırıldı.");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"KillProcess failed for PID {processId}", ex);
                return false;
            }
        });
    }
}

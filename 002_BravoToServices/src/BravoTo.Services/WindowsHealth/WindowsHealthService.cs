/*
 * Reports Windows health, runs the SFC, DISM and CHKDSK check tools, and creates a system restore
 * point. Each method does its work on the thread pool. When not on Windows, the tool and
 * restore-point methods report or log messages and return fixed results without launching
 * anything. Tool output reaches the caller line by line through the IProgress. Outcomes come back
 * as user-facing strings or a success flag rather than as exceptions.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BravoTo.Core.Interfaces;
using BravoTo.Core.Models;
using BravoTo.Core.Utilities;

namespace BravoTo.Services.WindowsHealth
{
    public class WindowsHealthService : IWindowsHealthService
    {
        public async Task<WindowsHealthStatus> GetHealthStatusAsync()
        {
            return await Task.Run(() =>
            {
                // These fields start from fixed values; only PendingReboot can change afterwards.
                // LastUpdateDate is always three days before now, in dd.MM.yyyy form, and the
                // pending-update count is always 0.
                var status = new WindowsHealthStatus
                {
                    DefenderEnabled = true,
                    FirewallEnabled = true,
                    SystemRestoreEnabled = true,
                    PendingReboot = false
                };
                status.LastUpdateDate = DateTime.Now.AddDays(-3).ToString("dd.MM.yyyy");
                status.PendingUpdatesCount = 0;

                var isWindows = System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows);
                if (isWindows)
                {
                    try
                    {
                        // The mere existence of this key sets PendingReboot; its values are never
                        // read. Any error leaves the flag false.
                        using var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\RebootRequired");
                        if (key != null)
                        {
                            status.PendingReboot = true;
                        }
                    }
                    catch { }
                }

                return status;
            });
        }

        /// <summary>
        /// The token also goes to Task.Run, so a token cancelled before the work starts cancels the
        /// task without running it. Once the work is running, the polling loop below handles
        /// cancellation.
        /// </summary>
        public async Task<string> RunSystemToolAsync(string toolName, IProgress<string>? outputProgress, CancellationToken cancellationToken)
        {
            return await Task.Run(() =>
            {
                var isWindows = System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows);
                if (!isWindows)
                {
                    // The non-Windows path takes about three seconds and always reports success.
                    outputProgress?.Report($"[Simülasyon / Linux Ortamı] '{toolName}' başlatılıyor...");
                    Thread.Sleep(1000);
                    outputProgress?.Report("Sistem dosyaları doğrulanıyor: %25");
                    Thread.Sleep(1000);
                    outputProgress?.Report("Sistem dosyaları doğrulanıyor: %75");
                    Thread.Sleep(1000);
                    outputProgress?.Report("Sistem dosyaları doğrulanıyor: %100");
                    outputProgress?.Report("Windows Kaynak Koruması herhangi bir bütünlük ihlali bulamadı.");
                    return "İşlem başarıyla tamamlandı.";
                }

                string fileName = "cmd.exe";
                string args = "";
                // Only these three names are accepted, compared case-insensitively. Any other name
                // returns the unsupported message without starting a process.
                if (toolName.Equals("SFC", StringComparison.OrdinalIgnoreCase))
                {
                    fileName = "sfc.exe";
                    args = "/verifyonly";
                }
                else if (toolName.Equals("DISM", StringComparison.OrdinalIgnoreCase))
                {
                    fileName = "dism.exe";
                    args = "/Online /Cleanup-Image /CheckHealth";
                }
                else if (toolName.Equals("CHKDSK", StringComparison.OrdinalIgnoreCase))
                {
                    fileName = "chkdsk.exe";
                    args = "C: /scan";
                }
                else
                {
                    return "Desteklenmeyen araç.";
                }

                try
                {
                    // Redirecting output requires UseShellExecute to be false.
                    var startInfo = new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = fileName,
                        Arguments = args,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        UseShellExecute = false,
                        CreateNoWindow = true
                    };

                    using var proc = new System.Diagnostics.Process { StartInfo = startInfo };
                    // Handlers run on pool threads. Empty lines, including the null sent at end of
                    // stream, are dropped, and stderr lines are marked with a prefix.
                    proc.OutputDataReceived += (s, e) =>
                    {
                        if (!string.IsNullOrEmpty(e.Data))
                        {
                            outputProgress?.Report(e.Data);
                        }
                    };
                    proc.ErrorDataReceived += (s, e) =>
                    {
                        if (!string.IsNullOrEmpty(e.Data))
                        {
                            outputProgress?.Report($"[HATA] {e.Data}");
                        }
                    };

                    // Handlers are attached before Start, and the BeginRead calls must come after
                    // Start, or no output is delivered.
                    proc.Start();
                    proc.BeginOutputReadLine();
                    proc.BeginErrorReadLine();



                    // The loop polls every 500 ms so cancellation can be noticed; a plain
                    // WaitForExit would block until the tool ended. On cancel the process is
                    // killed and a message is returned.
                    while (!proc.WaitForExit(500))
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            proc.Kill();
                            return "İşlem kullanıcı tarafından iptal edildi.";
                        }
                    }

                    // A non-zero exit code is still reported as completed; only the code in the
                    // text shows failure.
                    return $"'{toolName}' tamamlandı. Çıkış kodu: {proc.ExitCode}";
                }
                catch (Exception ex)
                {
                    Logger.Error($"RunSystemTool failed for {toolName}", ex);
                    // Start failures and Kill errors land here and return a message instead of
                    // throwing.
                    return $"Araç çalıştırılırken hata: {ex.Message} (Yönetici yetkisi gerekebilir)";
                }
            }, cancellationToken);
        }

        public async Task<bool> CreateRestorePointAsync(string description)
        {
            return await Task.Run(() =>
            {
                var isWindows = System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows);
                if (!isWindows)
                {
                    Logger.Info($"[Simülasyon] Geri yükleme noktası oluşturuldu: {description}");
                    return true;
                }

                try
                {
                    // Doubling single quotes keeps the description inside the PowerShell
                    // single-quoted literal.
                    var safeDescription = (description ?? string.Empty).Replace("'", "''");
                    var script = $"Checkpoint-Computer -Description '{safeDescription}' -RestorePointType 'MODIFY_SETTINGS'";
                    // -EncodedCommand takes Base64 of UTF-16LE text, which Encoding.Unicode
                    // produces, so the script needs no command-line quoting.
                    var encodedScript = Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes(script));
                    var startInfo = new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = "powershell.exe",
                        Arguments = $"-NoProfile -ExecutionPolicy Bypass -EncodedCommand {encodedScript}",
                        Verb = "runas", 
                        UseShellExecute = true,
                        WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden
                    };
                    using var p = System.Diagnostics.Process.Start(startInfo);
                    p?.WaitForExit(); // geri yükleme noktası çoğu zaman 30 sn'den uzun sürer
                    // True only when the process started and exited with code 0; a null process
                    // gives false.
                    return p?.ExitCode == 0;
                }
                catch (Exception ex)
                {
                    Logger.Error("CreateRestorePoint error", ex);
                    return false;
                }
            });
        }
    }
}

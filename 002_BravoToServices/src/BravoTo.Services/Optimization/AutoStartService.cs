/*
 * Turns starting with Windows on or off by writing the quoted path of the running executable under
 * the current user's Run key, or deleting it. It returns false off Windows, when no process path
 * is known, or on any exception, which is logged.
 */
using Microsoft.Win32;
using BravoTo.Core.Interfaces;
using BravoTo.Core.Utilities;

namespace BravoTo.Services.Optimization;

/// <summary>
/// "Windows ile birlikte başlat": uygulamanın yolunu HKCU\...\Run altına yazar (StartupManagerService'in
/// okuduğu anahtar) veya kapatılınca siler. Windows dışında ya da hata olursa false döner.
/// </summary>
public class AutoStartService : IAutoStartService
{
    private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string ValueName = "Quadarel PC Doctor";

    public Task<bool> SetEnabledAsync(bool enabled)
    {
        return Task.Run(() =>
        {
            if (!OperatingSystem.IsWindows()) return false;
            try
            {
                // Opens the key for writing, and creates it if it is missing.
                using var key = Registry.CurrentUser.CreateSubKey(RunKey, true);
                if (enabled)
                {
                    if (string.IsNullOrEmpty(Environment.ProcessPath)) return false;
                    // Quoted so that a path with spaces is read as one command.
                    key.SetValue(ValueName, $"\"{Environment.ProcessPath}\"", RegistryValueKind.String);
                }
                else
                {
                    // With false, deleting a value that does not exist does not throw, so turning
                    // it off twice still returns true.
                    key.DeleteValue(ValueName, false);
                }
                Logger.Info($"Windows ile başlatma {(enabled ? "etkinleştirildi" : "kapatıldı")}.");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("AutoStart registry update failed", ex);
                return false;
            }
        });
    }
}

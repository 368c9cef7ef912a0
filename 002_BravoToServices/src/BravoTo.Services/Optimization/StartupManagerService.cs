/*
 * Lists Windows registry Run-key startup entries and turns them on or off. GetStartupItemsAsync
 * reads the current-user hive first and then the local-machine hive into one list, tagging each
 * entry with "HKCU" or "HKLM". ToggleStartupItemAsync uses that tag to reopen the same key for
 * writing, then either writes the stored command back or deletes the value by name. Disabling
 * removes the value outright, so re-enabling depends on the caller still holding the StartupItem
 * with its Name and CommandPath. Both methods run on the thread pool and return an empty list or
 * false when not on Windows.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Win32;
using BravoTo.Core.Interfaces;
using BravoTo.Core.Models;
using BravoTo.Core.Enums;
using BravoTo.Core.Utilities;

namespace BravoTo.Services.Optimization;

public class StartupManagerService : IStartupManagerService
{
    /// <summary>
    /// Both Run constants hold the same relative path, so only the hive they are opened under tells
    /// user entries from machine entries apart.
    /// </summary>
    private const string RunKeyUser = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string RunKeyMachine = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string StartupDisabledKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\Run";

    /// <summary>
    /// Results list current-user entries first, then machine entries; a value name present in both
    /// hives appears twice, once per hive.
    /// </summary>
    public async Task<List<StartupItem>> GetStartupItemsAsync()
    {
        return await Task.Run(() =>
        {
            var items = new List<StartupItem>();
            var isWindows = System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows);
            if (isWindows)
            {
                ReadRegistryStartup(Registry.CurrentUser, RunKeyUser, items, false);
                ReadRegistryStartup(Registry.LocalMachine, RunKeyMachine, items, true);
            }
            return items;
        });
    }

    /// <summary>
    /// Appends to the caller's list in place. Any exception, such as a denied read, is logged and
    /// ends reading for this key, while items added before it stay in the list.
    /// </summary>
    private void ReadRegistryStartup(RegistryKey root, string subKey, List<StartupItem> list, bool isMachine)
    {
        try
        {
            using var key = root.OpenSubKey(subKey);
            if (key == null) return;

            foreach (var name in key.GetValueNames())
            {
                // Non-string values go through ToString. Null or empty data is skipped, so every
                // item has a non-empty CommandPath.
                var val = key.GetValue(name)?.ToString() ?? string.Empty;
                if (string.IsNullOrEmpty(val)) continue;

                // Criticality is a case-insensitive substring test on the value name, not on the
                // command; for example "WindowsDefender" matches "Windows", and
                // ToggleStartupItemAsync then refuses to change that item.
                var isCritical = name.Contains("Security", StringComparison.OrdinalIgnoreCase) ||
                                 name.Contains("Windows", StringComparison.OrdinalIgnoreCase) ||
                                 name.Contains("Audio", StringComparison.OrdinalIgnoreCase);

                // Impact comes from the command text, and the first matching branch wins: a path
                // containing both "Chrome" and "Steam" gets High. Commands matching none of these
                // stay Low.
                var impact = StartupImpact.Low;
                if (val.Contains("Spotify", StringComparison.OrdinalIgnoreCase) || val.Contains("Discord", StringComparison.OrdinalIgnoreCase) || val.Contains("Chrome", StringComparison.OrdinalIgnoreCase))
                    impact = StartupImpact.High;
                else if (val.Contains("Steam", StringComparison.OrdinalIgnoreCase) || val.Contains("OneDrive", StringComparison.OrdinalIgnoreCase))
                    impact = StartupImpact.Medium;

                // IsEnabled is always true because only values still present in the Run key are
                // read. Publisher follows the isCritical flag, not the file itself.
                list.Add(new StartupItem
                {
                    Name = name,
                    Publisher = isCritical ? "Microsoft / Driver" : "Application Vendor",
                    CommandPath = val,
                    Impact = impact,
                    IsEnabled = true,
                    IsSystemCritical = isCritical,
                    RegistryKeyLocation = isMachine ? "HKLM" : "HKCU"
                });
            }
        }
        catch (Exception ex)
        {
            Logger.Warning($"ReadRegistryStartup error: {ex.Message}");
        }
    }

    /// <summary>
    /// Returns true only after the registry write or delete succeeds; every guard failure and every
    /// exception yields false.
    /// </summary>
    public async Task<bool> ToggleStartupItemAsync(StartupItem item, bool enable)
    {
        return await Task.Run(() =>
        {
            try
            {
                // This check blocks enabling as well as disabling, and it returns before the
                // registry is touched.
                if (item.IsSystemCritical)
                {
                    Logger.Warning($"Attempt to disable critical startup item blocked: {item.Name}");
                    return false;
                }

                var isWindows = System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows);
                if (isWindows)
                {
                    // Name is the registry value name and CommandPath is the data written back on
                    // enable, so both must be present.
                    if (string.IsNullOrWhiteSpace(item.Name) || string.IsNullOrWhiteSpace(item.CommandPath))
                        return false;
                    // Any location other than exactly "HKLM" or "HKCU" maps to null and ends the
                    // call with false.
                    var hive = item.RegistryKeyLocation switch
                    {
                        "HKLM" => Registry.LocalMachine,
                        "HKCU" => Registry.CurrentUser,
                        _ => null
                    };
                    if (hive is null)
                        return false;
                    var key = item.RegistryKeyLocation == "HKLM" ? RunKeyMachine : RunKeyUser;
                    // The key is opened writable; a refused write access throws and is handled by
                    // the catch below.
                    using var subKey = hive.OpenSubKey(key, true);
                    if (subKey is null)
                        return false;
                    // Enable writes a string value holding the stored command. Disable deletes the
                    // value, and the false argument keeps an already missing value from throwing.
                    if (enable)
                        subKey.SetValue(item.Name, item.CommandPath, RegistryValueKind.String);
                    else
                        subKey.DeleteValue(item.Name, false);
                }
                else
                {
                    return false;
                }

                // The in-memory flag changes only after the registry change has gone through.
                item.IsEnabled = enable;
                Logger.Info($"Startup item '{item.Name}' set to {(enable ? "Enabled" : "Disabled")}");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"ToggleStartupItem error for {item.Name}", ex);
                return false;
            }
        });
    }
}

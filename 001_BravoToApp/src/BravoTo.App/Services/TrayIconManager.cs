/*
 * Owns the tray icon and its context menu for the app's lifetime. The constructor wires three
 * caller-supplied actions to the menu items and to double-click. UpdateTelemetry rewrites the
 * tooltip from each metrics sample, and ShowBalloon surfaces notifications. Dispose must be called
 * to take the icon off the tray.
 */
using System.Windows.Forms;
using BravoTo.App.Localization;
using BravoTo.Core.Models;

namespace BravoTo.App.Services;

/// <summary>
/// Sistem tepsisi simgesi: çift tıklama pencereyi açar; menüden aç / tara / çık.
/// İpucu metni canlı CPU ve RAM değerlerini gösterir; izleme uyarıları balon olarak çıkar.
/// </summary>
public sealed class TrayIconManager : IDisposable
{
    // NotifyIcon.Text için güvenli üst sınır.
    private const int MaxTooltipLength = 63;

    private readonly NotifyIcon _icon;
    private readonly ContextMenuStrip _menu;

    public TrayIconManager(Action showWindow, Action scanNow, Action exit)
    {
        var strings = AppStrings.Shared;
        _menu = new ContextMenuStrip();
        _menu.Items.Add(strings["App_Title"], null, (_, _) => showWindow());
        _menu.Items.Add(strings["Dash_ScanBtn"], null, (_, _) => scanNow());
        _menu.Items.Add(new ToolStripSeparator());
        _menu.Items.Add("Çıkış", null, (_, _) => exit());

        _icon = new NotifyIcon
        {
            Icon = LoadAppIcon(),
            Text = strings["App_Title"],
            ContextMenuStrip = _menu,
            Visible = true
        };
        _icon.DoubleClick += (_, _) => showWindow();
    }

    public void UpdateTelemetry(SystemMetrics metrics)
    {
        string text = $"{AppStrings.Shared["App_Title"]}\nCPU %{metrics.CpuUsagePercent:0} • RAM %{metrics.RamUsagePercent:0}";
        // The tooltip is cut rather than rejected: a 70-character string keeps its first 63
        // characters, so a long title can cut off part of the RAM figure.
        _icon.Text = text.Length <= MaxTooltipLength ? text : text[..MaxTooltipLength];
    }

    public void ShowBalloon(string title, string text, ToolTipIcon icon)
        => _icon.ShowBalloonTip(5000, title, text, icon);

    public void Dispose()
    {
        _icon.Visible = false;
        _icon.Dispose();
        _menu.Dispose();
    }

    private static System.Drawing.Icon LoadAppIcon()
    {
        try
        {
            // Falls back to the generic application icon when the process path is unknown, when
            // extraction yields null, or when it throws an argument or I/O error; other exceptions
            // still propagate.
            if (Environment.ProcessPath is { } path && System.Drawing.Icon.ExtractAssociatedIcon(path) is { } icon)
                return icon;
        }
        catch (Exception ex) when (ex is ArgumentException or System.IO.IOException)
        {
            // Simge okunamazsa sistem uygulama simgesi kullanılır.
        }
        return System.Drawing.SystemIcons.Application;
    }
}

/*
 * Contract for application settings: language, theme, tray and startup behaviour, monitor
 * thresholds in percent, SMTP details and the onboarding flag. SettingsService keeps property
 * changes in memory until Save is called.
 */
namespace BravoTo.Core.Interfaces;

public interface ISettingsService
{
    string Language { get; set; }
    string Theme { get; set; }
    bool MinimizeToTray { get; set; }
    bool StartWithWindows { get; set; }
    bool MonitorEnabled { get; set; }
    int MonitorWarnPercent { get; set; }
    int MonitorCritPercent { get; set; }
    int MonitorDiskFreeMinPercent { get; set; }
    string SmtpHost { get; set; }
    int SmtpPort { get; set; }
    bool SmtpUseTls { get; set; }
    string SmtpFrom { get; set; }
    string SmtpTo { get; set; }
    bool HasSeenOnboarding { get; set; }
    void Load();
    void Save();
}

/*
 * Keeps user settings in a single JSON file under the roaming application data folder. Each public
 * property reads or writes one field of a private SettingsData instance. Changes stay in memory
 * until Save is called, and Load replaces the whole instance with what is on disk. A missing file
 * leaves the current values as they are. An unreadable or malformed file resets everything to
 * defaults and logs a warning. Save failures are logged, not thrown.
 */
using System.Text.Json;
using BravoTo.Core.Interfaces;
using BravoTo.Core.Utilities;

namespace BravoTo.Services;

/// <summary>
/// Kullanıcı ayarlarını %APPDATA%\BravoTo\settings.json dosyasında (System.Text.Json) saklar.
/// Dosya yoksa varsayılanlar geçerlidir; okunamazsa varsayılanlar korunur ve uyarı yazılır.
/// </summary>
public class SettingsService : ISettingsService
{
    /// <summary>
    /// Indented output keeps the settings file readable by hand.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    private readonly string _filePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BravoTo", "settings.json");

    /// <summary>
    /// Starts with defaults, so the properties work before Load runs or when no file exists yet.
    /// </summary>
    private SettingsData _data = new();

    public string Language { get => _data.Language; set => _data.Language = value; }
    public string Theme { get => _data.Theme; set => _data.Theme = value; }
    public bool MinimizeToTray { get => _data.MinimizeToTray; set => _data.MinimizeToTray = value; }
    public bool StartWithWindows { get => _data.StartWithWindows; set => _data.StartWithWindows = value; }
    public bool MonitorEnabled { get => _data.MonitorEnabled; set => _data.MonitorEnabled = value; }
    public int MonitorWarnPercent { get => _data.MonitorWarnPercent; set => _data.MonitorWarnPercent = value; }
    public int MonitorCritPercent { get => _data.MonitorCritPercent; set => _data.MonitorCritPercent = value; }
    public int MonitorDiskFreeMinPercent { get => _data.MonitorDiskFreeMinPercent; set => _data.MonitorDiskFreeMinPercent = value; }
    public string SmtpHost { get => _data.SmtpHost; set => _data.SmtpHost = value; }
    public int SmtpPort { get => _data.SmtpPort; set => _data.SmtpPort = value; }
    public bool SmtpUseTls { get => _data.SmtpUseTls; set => _data.SmtpUseTls = value; }
    public string SmtpFrom { get => _data.SmtpFrom; set => _data.SmtpFrom = value; }
    public string SmtpTo { get => _data.SmtpTo; set => _data.SmtpTo = value; }
    public bool HasSeenOnboarding { get => _data.HasSeenOnboarding; set => _data.HasSeenOnboarding = value; }

    public void Load()
    {
        // The early return keeps whatever is in memory, including values set before Load.
        if (!File.Exists(_filePath)) return;
        try
        {
            // A file holding only null deserializes to null and falls back to defaults. Keys
            // missing from the file keep their initializer defaults, because the deserializer
            // first creates the object with new.
            _data = JsonSerializer.Deserialize<SettingsData>(File.ReadAllText(_filePath)) ?? new SettingsData();
        }
        catch (Exception ex)
        {
            // Discards every in-memory value, including any set before Load, not just the
            // unreadable part.
            _data = new SettingsData();
            Logger.Warning($"Ayar dosyası okunamadı, varsayılanlar kullanılıyor ({_filePath}): {ex.Message}");
        }
    }

    public void Save()
    {
        try
        {
            // GetDirectoryName cannot return null here because the path is built from a folder
            // plus two parts.
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
            File.WriteAllText(_filePath, JsonSerializer.Serialize(_data, JsonOptions));
        }
        catch (Exception ex)
        {
            Logger.Error($"Ayarlar kaydedilemedi ({_filePath})", ex);
        }
    }

    /// <summary>
    /// Property names are the JSON keys, and by default they are matched case-sensitively on read.
    /// Defaults: language "tr", theme "Dark", warning at 85 and critical at 95 percent, a minimum
    /// of 10 percent free disk space, and SMTP port 587 with TLS.
    /// </summary>
    private sealed class SettingsData
    {
        public string Language { get; set; } = "tr";
        public string Theme { get; set; } = "Dark";
        public bool MinimizeToTray { get; set; } = true;
        public bool StartWithWindows { get; set; }
        public bool MonitorEnabled { get; set; }
        public int MonitorWarnPercent { get; set; } = 85;
        public int MonitorCritPercent { get; set; } = 95;
        public int MonitorDiskFreeMinPercent { get; set; } = 10;
        public string SmtpHost { get; set; } = string.Empty;
        public int SmtpPort { get; set; } = 587;
        public bool SmtpUseTls { get; set; } = true;
        public string SmtpFrom { get; set; } = string.Empty;
        public string SmtpTo { get; set; } = string.Empty;
        public bool HasSeenOnboarding { get; set; }
    }
}

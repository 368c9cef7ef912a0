/*
 * Backs the main window: it holds every value the views bind to, exposes the commands, and
 * forwards each user action to the injected services before writing the results back into
 * properties and collections. On construction it copies saved settings into fields, applies the
 * language, subscribes to the health monitor, builds the commands and the palette, starts the live
 * metrics feed and begins loading data in the background. Most actions share one route: a command
 * or palette entry calls RunCommandTask or a command from CreateSafeAsyncCommand, the async method
 * calls a service, and any failure ends in ReportCommandError. Status text, the notification feed
 * and the before/after comparison list are shared outputs that many of these methods overwrite.
 * The IsScanning, DeepDiagLoading, MaintenanceLoading, NetDeepLoading, SchedBusy,
 * ComponentStoreBusy and PdfBusy flags keep each kind of work from being started twice at once.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Input;
using BravoTo.App.Localization;
using BravoTo.App.Themes;
using BravoTo.Core.Enums;
using BravoTo.Core.Interfaces;
using BravoTo.Core.Models;
using BravoTo.Core.Utilities;

namespace BravoTo.App.ViewModels;

public class MainViewModel : ViewModelBase
{
    public string AppVersion { get; } = Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3) ?? "1.0.0";
    /// <summary>
    /// The mail fields hold edits in memory only. SaveMailSettings copies them to the settings
    /// service, while SendReportByEmailAsync builds its SmtpSettings straight from these fields, so
    /// edits that have not been saved are still used for sending.
    /// </summary>
    private string _smtpHost = "";
    private int _smtpPort = 587;
    private bool _smtpUseTls = true;
    private string _smtpFrom = "";
    private string _smtpTo = "";
    private string _recentLogText = string.Empty;
    private readonly IHardwareService _hardwareService;
    private readonly ISystemMonitorService _monitorService;
    private readonly IDeepDiagnosticsService _deepDiagService;
    private readonly IMaintenanceService _maintenanceService;
    private readonly IMaintenanceSchedulerService _schedulerService;
    private readonly IHeadlessMaintenanceService _headlessMaintenanceService;
    private readonly IDiagnosticsService _diagnosticsService;
    private readonly ICleanupService _cleanupService;
    private readonly IStartupManagerService _startupService;
    private readonly IProcessService _processService;
    private readonly IWindowsHealthService _windowsHealthService;
    private readonly INetworkService _networkService;
    private readonly IStorageAnalyzerService _storageAnalyzerService;
    private readonly IUpdateService _updateService;
    private readonly IReportService _reportService;
    private readonly IReportPdfService _reportPdfService;
    private readonly ISettingsService _settingsService;
    private readonly IAutoStartService _autoStartService;
    private readonly IHealthMonitorService _healthMonitor;
    private readonly IMailService _mailService;
    /// <summary>
    /// The constructor loads these monitor fields straight from the settings service, so the
    /// persisting setters below do not run during startup.
    /// </summary>
    private bool _monitorEnabled;
    private int _monitorWarnPercent;
    private int _monitorCritPercent;
    private int _monitorDiskFreeMinPercent;
    /// <summary>
    /// Holds the level last pushed by the health monitor's AlertChanged event, and is reset to Ok
    /// when monitoring is switched off.
    /// </summary>
    private MonitorAlertLevel _monitorStatusLevel;
    /// <summary>
    /// Holds every palette entry, with titles in the current language. BuildPaletteCommands
    /// rebuilds it and RefreshPaletteResults filters it into PaletteResults.
    /// </summary>
    private List<PaletteEntry> _paletteAll = new();
    /// <summary>
    /// Keyed by the same Id strings as _paletteAll. ExecutePaletteEntry does nothing for an entry
    /// whose Id has no action here.
    /// </summary>
    private readonly Dictionary<string, Action> _paletteActions = new();
    private bool _paletteVisible;
    private string _paletteQuery = string.Empty;
    private int _paletteSelectedIndex;
    private string _currentTab = "Dashboard";
    private SystemMetrics _metrics = new();
    private PCHealthScore _healthScore = new();
    private HardwareSpecs _hardwareSpecs = new();
    private SlowdownAnalysisResult _slowdownResult = new();
    private NetworkInfo _networkInfo = new();
    /// <summary>
    /// Stays false until HealthScore is first assigned a different object. Until then
    /// HealthScoreDisplay shows a dash and HealthScoreStatusText falls back to the scan status.
    /// </summary>
    private bool _hasHealthScore;
    private bool _deepDiagLoading;
    private bool _deepDiagRan;
    private List<EventLogIssue> _eventIssues = new();
    private List<ScheduledTaskInfo> _deepDiagTasks = new();
    private List<DriveHealthInfo> _driveHealths = new();
    private DefenderStatus _defenderInfo = new();
    private bool _maintenanceLoading;
    private bool _maintenanceRan;
    private List<DiskOptimizationRow> _diskOptimizations = new();
    private bool _componentStoreBusy;
    private ComponentStoreResult _componentStore = new();
    private bool _schedBusy;
    private bool _schedRegistered;
    private string _schedStatusText = string.Empty;
    /// <summary>
    /// A Monday-first index into DayNames (0 = Monday through 6 = Sunday). It is converted to
    /// DayOfWeek only when the weekly task is registered.
    /// </summary>
    private int _schedDayIndex;
    private int _schedHour = 9;
    private List<AppxAppInfo> _appxApps = new();
    private bool _netDeepLoading;
    /// <summary>
    /// DeepDiagRan, MaintenanceRan and NetDeepRan are set as soon as a run starts, even if the run
    /// then fails. NavigateCommand reads _netDeepRan so the deep network probe runs automatically
    /// only on the first visit to the Network tab.
    /// </summary>
    private bool _netDeepRan;
    private List<ServerLatencyResult> _serverLatencies = new();
    private List<DnsLookupResult> _dnsLookups = new();
    private List<NetstatPortRow> _listeningPorts = new();
    private WindowsHealthStatus _winHealth = new();
    private UpdateCheckResult _updateInfo = new();
    private List<double> _cpuHistoryPoints = new();
    private List<double> _ramHistoryPoints = new();
    private List<double> _cpuTempHistoryPoints = new();
    private List<double> _gpuTempHistoryPoints = new();
    private bool _isScanning;
    /// <summary>
    /// The constructor's call to UpdateLocalizedTexts replaces this initial literal with the
    /// localized ready text.
    /// </summary>
    private string _scanStatusText = "Sistem Durumu: Hazır";
    private string _actionMessage = "";
    private string _selectedLanguage = "tr";
    private string _selectedTheme = "Dark";
    private bool _minimizeToTray = true;
    private bool _startWithWindows;
    private string _totalCleanableText = "";
    private string _issueCountText = "";
    private string _readyStatusText = "";
    private bool _pdfBusy;

    /// <summary>
    /// A shared localization instance. Setting Loc.Language changes what L returns for every key,
    /// which is why a language switch re-raises every label that calls L on demand.
    /// </summary>
    public AppStrings Loc { get; } = AppStrings.Shared;

    /// <summary>Tepsi ikonu gelişmiş istatistik penceresi için.</summary>
    public Action<SystemMetrics>? OnMetricsForTray { get; set; }
    /// <summary>İzleme uyarısı: (başlık, mesaj, hata mı).</summary>
    public Action<string, string, bool>? OnMonitorAlertForTray { get; set; }
    /// <summary>
    /// A change is saved at once. RestartMonitor then starts or stops the health monitor, so the
    /// switch takes effect without restarting the app.
    /// </summary>
    public bool MonitorEnabled
    {
        get => _monitorEnabled;
        set
        {
            if (_monitorEnabled != value) { _monitorEnabled = value; _settingsService.MonitorEnabled = value; _settingsService.Save(); OnPropertyChanged(nameof(MonitorEnabled)); RestartMonitor(); }
        }
    }
    /// <summary>
    /// Each threshold is saved unclamped exactly as entered. ApplyMonitorRule clamps it only in the
    /// rule handed to the monitor.
    /// </summary>
    public int MonitorWarnPercent
    {
        get => _monitorWarnPercent;
        set
        {
            if (_monitorWarnPercent != value) { _monitorWarnPercent = value; _settingsService.MonitorWarnPercent = value; _settingsService.Save(); OnPropertyChanged(nameof(MonitorWarnPercent)); ApplyMonitorRule(); }
        }
    }
    public int MonitorCritPercent
    {
        get => _monitorCritPercent;
        set
        {
            if (_monitorCritPercent != value) { _monitorCritPercent = value; _settingsService.MonitorCritPercent = value; _settingsService.Save(); OnPropertyChanged(nameof(MonitorCritPercent)); ApplyMonitorRule(); }
        }
    }
    public int MonitorDiskFreeMinPercent
    {
        get => _monitorDiskFreeMinPercent;
        set
        {
            if (_monitorDiskFreeMinPercent != value) { _monitorDiskFreeMinPercent = value; _settingsService.MonitorDiskFreeMinPercent = value; _settingsService.Save(); OnPropertyChanged(nameof(MonitorDiskFreeMinPercent)); ApplyMonitorRule(); }
        }
    }
    /// <summary>
    /// The private setter also raises MonitorStatusText, because that text is rebuilt from the
    /// monitor state on every read.
    /// </summary>
    public MonitorAlertLevel MonitorStatusLevel
    {
        get => _monitorStatusLevel;
        private set { if (_monitorStatusLevel != value) { _monitorStatusLevel = value; OnPropertyChanged(nameof(MonitorStatusLevel)); OnPropertyChanged(nameof(MonitorStatusText)); } }
    }
    /// <summary>
    /// Computed on each read from the monitor's LastEvaluation, not from MonitorStatusLevel.
    /// Example: a Warning with active alerts A and B gives the localized warning text followed by
    /// "A • B"; with no active alerts only the level text appears.
    /// </summary>
    public string MonitorStatusText
    {
        get
        {
            if (!_monitorEnabled) return L("Mon_Off");
            var e = _healthMonitor.LastEvaluation;
            string lvl = e.Level switch
            {
                MonitorAlertLevel.Critical => L("Mon_StatusCrit"),
                MonitorAlertLevel.Warning => L("Mon_StatusWarn"),
                _ => L("Mon_StatusOk")
            };
            string alerts = e.ActiveAlerts.Count > 0 ? string.Join(" • ", e.ActiveAlerts) : string.Empty;
            return alerts.Length > 0 ? $"{lvl} {alerts}" : lvl;
        }
    }
    /// <summary>
    /// Null writes are stored as empty strings, so the mail code never reads null. None of these
    /// SMTP setters persist anything; only SaveMailSettings does.
    /// </summary>
    public string SmtpHost { get => _smtpHost; set { if (_smtpHost != value) { _smtpHost = value ?? ""; OnPropertyChanged(nameof(SmtpHost)); } } }
    public int SmtpPort { get => _smtpPort; set { if (_smtpPort != value) { _smtpPort = value; OnPropertyChanged(nameof(SmtpPort)); } } }
    public bool SmtpUseTls { get => _smtpUseTls; set { if (_smtpUseTls != value) { _smtpUseTls = value; OnPropertyChanged(nameof(SmtpUseTls)); } } }
    public string SmtpFrom { get => _smtpFrom; set { if (_smtpFrom != value) { _smtpFrom = value ?? ""; OnPropertyChanged(nameof(SmtpFrom)); } } }
    public string SmtpTo { get => _smtpTo; set { if (_smtpTo != value) { _smtpTo = value ?? ""; OnPropertyChanged(nameof(SmtpTo)); } } }
    /// <summary>
    /// Asked from Logger on every read, so it always shows the path of the current log file.
    /// </summary>
    public string LogPath => Logger.GetCurrentLogPath();
    /// <summary>
    /// Filled by RefreshLogText at startup and each time the Reports tab is opened through
    /// NavigateCommand.
    /// </summary>
    public string RecentLogText
    {
        get => _recentLogText;
        private set { if (_recentLogText != value) { _recentLogText = value; OnPropertyChanged(nameof(RecentLogText)); } }
    }

    /// <summary>
    /// The same collection instance is cleared and refilled on each search, so bindings keep their
    /// reference.
    /// </summary>
    public ObservableCollection<PaletteEntry> PaletteResults { get; } = new();
    /// <summary>
    /// Opening resets the query to empty, which reruns the search over all entries if the previous
    /// query was not empty, and selects the first row. Closing leaves the query as it was until the
    /// next opening.
    /// </summary>
    public bool PaletteVisible
    {
        get => _paletteVisible;
        set
        {
            if (_paletteVisible != value)
            {
                _paletteVisible = value;
                OnPropertyChanged(nameof(PaletteVisible));
                if (value) { PaletteQuery = string.Empty; PaletteSelectedIndex = 0; OnPropertyChanged(nameof(PaletteResults)); }
            }
        }
    }
    /// <summary>
    /// Every change reruns the search immediately through RefreshPaletteResults.
    /// </summary>
    public string PaletteQuery
    {
        get => _paletteQuery;
        set
        {
            if (_paletteQuery != value) { _paletteQuery = value ?? string.Empty; OnPropertyChanged(nameof(PaletteQuery)); RefreshPaletteResults(); }
        }
    }
    /// <summary>
    /// There is no equality check here, so every write raises a notification, including the reset
    /// to 0 after the bound list writes -1.
    /// </summary>
    public int PaletteSelectedIndex { get => _paletteSelectedIndex; set { _paletteSelectedIndex = value; OnPropertyChanged(nameof(PaletteSelectedIndex)); } }

    public string CurrentTab
    {
        get => _currentTab;
        set => SetProperty(ref _currentTab, value);
    }

    public SystemMetrics Metrics
    {
        get => _metrics;
        set => SetProperty(ref _metrics, value);
    }

    /// <summary>
    /// Only a real change sets _hasHealthScore and re-raises the two derived score texts. Assigning
    /// the same object changes nothing.
    /// </summary>
    public PCHealthScore HealthScore
    {
        get => _healthScore;
        set
        {
            if (SetProperty(ref _healthScore, value))
            {
                _hasHealthScore = true;
                OnPropertyChanged(nameof(HealthScoreDisplay));
                OnPropertyChanged(nameof(HealthScoreStatusText));
            }
        }
    }

    /// <summary>
    /// Shows a dash until a score has been received, so the default zero score of the initial
    /// object is never displayed as a result.
    /// </summary>
    public string HealthScoreDisplay => _hasHealthScore ? HealthScore.OverallScore.ToString() : "—";
    /// <summary>
    /// Before any score exists this shows the scan status instead. That is why the ScanStatusText
    /// setter also raises this property.
    /// </summary>
    public string HealthScoreStatusText => _hasHealthScore ? HealthScore.StatusText : ScanStatusText;

    /// <summary>
    /// All seven formatted hardware labels below are derived from this object, so assigning new
    /// specs re-raises each one.
    /// </summary>
    public HardwareSpecs HardwareSpecs
    {
        get => _hardwareSpecs;
        set
        {
            if (SetProperty(ref _hardwareSpecs, value))
            {
                OnPropertyChanged(nameof(CpuTopologyText));
                OnPropertyChanged(nameof(CpuBaseClockText));
                OnPropertyChanged(nameof(RamSpeedText));
                OnPropertyChanged(nameof(RamModulesText));
                OnPropertyChanged(nameof(DirectXText));
                OnPropertyChanged(nameof(SecureBootText));
                OnPropertyChanged(nameof(TpmStatusText));
            }
        }
    }

    // ---- Donanım Derinleştirme formatlanmış label'ları ----
    public string CpuTopologyText
    {
        // Fills a localized template with the core and thread counts, and a null count becomes
        // "—". Example: 8 cores with an unknown thread count gives the template filled with 8 and
        // —.
        get
        {
            var fmt = L("Hw_CpuTopology");
            var cores = HardwareSpecs.CpuCores?.ToString() ?? "—";
            var threads = HardwareSpecs.CpuThreads?.ToString() ?? "—";
            return string.Format(fmt, cores, threads);
        }
    }
    /// <summary>
    /// The nullable double is passed into the localized template, so any format specifier in that
    /// template decides the rounding. A null value shows the generic unknown text instead.
    /// </summary>
    public string CpuBaseClockText
    {
        get
        {
            var ghz = HardwareSpecs.CpuBaseClockGhz;
            return ghz.HasValue ? string.Format(L("Hw_CpuClock"), ghz.Value) : L("Health_Unknown");
        }
    }
    /// <summary>
    /// Same pattern as the clock text: the speed fills a template, and null falls back to the
    /// unknown text.
    /// </summary>
    public string RamSpeedText
    {
        get
        {
            var mhz = HardwareSpecs.RamSpeedMhz;
            return mhz.HasValue ? string.Format(L("Hw_RamSpeed"), mhz.Value) : L("Health_Unknown");
        }
    }
    public string RamModulesText
    {
        get
        {
            var n = HardwareSpecs.RamModuleCount;
            return n.HasValue ? string.Format(L("Hw_RamModules"), n.Value) : L("Health_Unknown");
        }
    }
    /// <summary>
    /// The specs carry the literal "Unknown" when no version was found. It is compared
    /// case-insensitively and replaced by the localized unknown word inside the same template.
    /// </summary>
    public string DirectXText
        => string.Equals(HardwareSpecs.DirectXVersion, "Unknown", StringComparison.OrdinalIgnoreCase)
            ? string.Format(L("Hw_DirectX"), L("Health_Unknown"))
            : string.Format(L("Hw_DirectX"), HardwareSpecs.DirectXVersion);
    /// <summary>
    /// Maps the three states of the nullable bool: true, false, and null for "not known".
    /// </summary>
    public string SecureBootText
        => HardwareSpecs.IsSecureBootEnabled switch
        {
            true  => L("Hw_SecureBootEnabled"),
            false => L("Hw_SecureBootDisabled"),
            _     => L("Hw_SecureBootUnknown")
        };
    /// <summary>
    /// Two exact status strings map to their own texts. Any other text is kept, and only the words
    /// Enabled, Disabled and "status unknown" inside it are swapped for localized words, so "2.0
    /// Enabled" becomes "2.0 " followed by the localized on word.
    /// </summary>
    public string TpmStatusText
    {
        get
        {
            var s = HardwareSpecs.TpmStatus;
            if (s.Equals("Unknown", StringComparison.OrdinalIgnoreCase)) return L("Health_Unknown");
            if (s.Equals("Not detected", StringComparison.OrdinalIgnoreCase)) return L("Hw_TpmNotDetected");
            // Enabled is replaced before Disabled. "Disabled" does not contain "Enabled", so the
            // two replacements cannot clash.
            return s.Replace("Enabled", L("DD_DefOn"), StringComparison.OrdinalIgnoreCase)
                    .Replace("Disabled", L("DD_DefOff"), StringComparison.OrdinalIgnoreCase)
                    .Replace("status unknown", L("Health_Unknown"), StringComparison.OrdinalIgnoreCase);
        }
    }

    public SlowdownAnalysisResult SlowdownResult
    {
        get => _slowdownResult;
        set => SetProperty(ref _slowdownResult, value);
    }

    public NetworkInfo NetworkInfo
    {
        get => _networkInfo;
        set => SetProperty(ref _networkInfo, value);
    }

    /// <summary>
    /// These result lists are replaced as whole new objects, so SetProperty sees a new reference.
    /// Methods that edit an item in place, such as ToggleTaskAsync, raise the list property by
    /// hand.
    /// </summary>
    public bool DeepDiagLoading { get => _deepDiagLoading; set => SetProperty(ref _deepDiagLoading, value); }
    public bool DeepDiagRan { get => _deepDiagRan; set => SetProperty(ref _deepDiagRan, value); }
    public List<EventLogIssue> EventIssues { get => _eventIssues; set => SetProperty(ref _eventIssues, value); }
    public List<ScheduledTaskInfo> DeepDiagTasks { get => _deepDiagTasks; set => SetProperty(ref _deepDiagTasks, value); }
    public List<DriveHealthInfo> DriveHealths { get => _driveHealths; set => SetProperty(ref _driveHealths, value); }
    public DefenderStatus DefenderInfo { get => _defenderInfo; set => SetProperty(ref _defenderInfo, value); }

    /// <summary>
    /// MaintenanceLoading, ComponentStoreBusy and SchedBusy are checked at the top of their
    /// methods, so a second click while one is running returns at once.
    /// </summary>
    public bool MaintenanceLoading { get => _maintenanceLoading; set => SetProperty(ref _maintenanceLoading, value); }
    public bool MaintenanceRan { get => _maintenanceRan; set => SetProperty(ref _maintenanceRan, value); }
    public bool ComponentStoreBusy { get => _componentStoreBusy; set => SetProperty(ref _componentStoreBusy, value); }
    public bool SchedBusy { get => _schedBusy; set => SetProperty(ref _schedBusy, value); }
    public bool SchedRegistered { get => _schedRegistered; set => SetProperty(ref _schedRegistered, value); }
    public string SchedStatusText { get => _schedStatusText; set => SetProperty(ref _schedStatusText, value); }
    public int SchedDayIndex { get => _schedDayIndex; set => SetProperty(ref _schedDayIndex, value); }
    public int SchedHour { get => _schedHour; set => SetProperty(ref _schedHour, value); }
    /// <summary>
    /// RebuildDayNames rebuilds this for each language. It is empty only until the constructor's
    /// first UpdateLocalizedTexts call.
    /// </summary>
    public string[] DayNames { get; private set; } = Array.Empty<string>();
    /// <summary>
    /// The hour choices 0 to 23 for the weekly schedule. SchedHour holds the chosen value itself,
    /// not an index.
    /// </summary>
    public IReadOnlyList<int> Hours { get; } = Enumerable.Range(0, 24).ToArray();
    public List<DiskOptimizationRow> DiskOptimizations { get => _diskOptimizations; set => SetProperty(ref _diskOptimizations, value); }
    public ComponentStoreResult ComponentStore { get => _componentStore; set => SetProperty(ref _componentStore, value); }
    public List<AppxAppInfo> AppxApps { get => _appxApps; set => SetProperty(ref _appxApps, value); }

    public bool NetDeepLoading { get => _netDeepLoading; set => SetProperty(ref _netDeepLoading, value); }
    public bool NetDeepRan { get => _netDeepRan; set => SetProperty(ref _netDeepRan, value); }
    public List<ServerLatencyResult> ServerLatencies { get => _serverLatencies; set => SetProperty(ref _serverLatencies, value); }
    public List<DnsLookupResult> DnsLookups { get => _dnsLookups; set => SetProperty(ref _dnsLookups, value); }
    public List<NetstatPortRow> ListeningPorts { get => _listeningPorts; set => SetProperty(ref _listeningPorts, value); }

    public WindowsHealthStatus WinHealth
    {
        get => _winHealth;
        set => SetProperty(ref _winHealth, value);
    }

    public UpdateCheckResult UpdateInfo
    {
        get => _updateInfo;
        set => SetProperty(ref _updateInfo, value);
    }

    /// <summary>
    /// Each history list is replaced only when UpdateCharts gets new data, so bound charts redraw
    /// once per real change.
    /// </summary>
    public List<double> CpuHistoryPoints
    {
        get => _cpuHistoryPoints;
        set => SetProperty(ref _cpuHistoryPoints, value);
    }

    public List<double> RamHistoryPoints
    {
        get => _ramHistoryPoints;
        set => SetProperty(ref _ramHistoryPoints, value);
    }

    public List<double> CpuTempHistoryPoints
    {
        get => _cpuTempHistoryPoints;
        set => SetProperty(ref _cpuTempHistoryPoints, value);
    }

    public List<double> GpuTempHistoryPoints
    {
        get => _gpuTempHistoryPoints;
        set => SetProperty(ref _gpuTempHistoryPoints, value);
    }

    /// <summary>
    /// One flag shared by full scan, slowdown analysis, cleanup and fix-all, so at most one of them
    /// runs at a time.
    /// </summary>
    public bool IsScanning
    {
        get => _isScanning;
        set => SetProperty(ref _isScanning, value);
    }

    /// <summary>
    /// Changes also re-raise HealthScoreStatusText, which shows this text until the first score
    /// exists.
    /// </summary>
    public string ScanStatusText
    {
        get => _scanStatusText;
        set
        {
            if (SetProperty(ref _scanStatusText, value))
            {
                OnPropertyChanged(nameof(HealthScoreStatusText));
            }
        }
    }

    public string ActionMessage
    {
        get => _actionMessage;
        set => SetProperty(ref _actionMessage, value);
    }

    /// <summary>
    /// A real change saves the language, switches Loc, and then re-raises or rebuilds every
    /// localized text, the day names and the palette titles.
    /// </summary>
    public string SelectedLanguage
    {
        get => _selectedLanguage;
        set
        {
            if (SetProperty(ref _selectedLanguage, value))
            {
                _settingsService.Language = value;
                _settingsService.Save();
                Loc.Language = value;
                UpdateLocalizedTexts();
            }
        }
    }

    /// <summary>
    /// A real change saves the theme and applies it at once through ThemeManager. The paired radio
    /// properties are raised from OnPropertyChangedCore.
    /// </summary>
    public string SelectedTheme
    {
        get => _selectedTheme;
        set
        {
            if (SetProperty(ref _selectedTheme, value))
            {
                _settingsService.Theme = value;
                _settingsService.Save();
                ThemeManager.Apply(value);
            }
        }
    }

    public bool MinimizeToTray
    {
        get => _minimizeToTray;
        set
        {
            if (SetProperty(ref _minimizeToTray, value))
            {
                _settingsService.MinimizeToTray = value;
                _settingsService.Save();
            }
        }
    }

    /// <summary>
    /// The field changes first so the toggle moves immediately. The auto-start change then runs
    /// asynchronously and may flip it back.
    /// </summary>
    public bool StartWithWindows
    {
        get => _startWithWindows;
        set
        {
            if (SetProperty(ref _startWithWindows, value))
            {
                // Runs through RunCommandTask so an exception from the auto-start service is
                // logged and reported instead of escaping the setter. The setting is saved only
                // after the service reports success.
                RunCommandTask(async () =>
                {
                    // Kayıt yazılamadıysa ayarı kaydetme, başarı bildirme; anahtarı geri al
                    if (!await _autoStartService.SetEnabledAsync(value))
                    {
                        // The field is reverted directly and then notified, bypassing this setter,
                        // so SetEnabledAsync is not called a second time with the opposite value.
                        _startWithWindows = !value;
                        OnPropertyChanged(nameof(StartWithWindows));
                        return;
                    }
                    _settingsService.StartWithWindows = value;
                    _settingsService.Save();
                    LogNotification(value ? L("Act_AutoStartOnTitle") : L("Act_AutoStartOffTitle"), value ? L("Act_AutoStartOnMsg") : L("Act_AutoStartOffMsg"));
                }, "StartWithWindows");
            }
        }
    }

    // Settings page RadioButton bindings (paired, with backward compat to SelectedTheme/SelectedLanguage)
    public bool ThemeIsDark { get => SelectedTheme == "Dark"; set { if (value) SelectedTheme = "Dark"; } }
    /// <summary>
    /// Radio-button pairs. A setter acts only on true, because WPF writes false to the button being
    /// unchecked, and clearing the selection on that write would be wrong. OnPropertyChangedCore
    /// re-raises the getters.
    /// </summary>
    public bool ThemeIsLight { get => SelectedTheme == "Light"; set { if (value) SelectedTheme = "Light"; } }
    public bool LangIsTr { get => SelectedLanguage == "tr"; set { if (value) SelectedLanguage = "tr"; } }
    public bool LangIsEn { get => SelectedLanguage == "en"; set { if (value) SelectedLanguage = "en"; } }

    public string TotalCleanableText
    {
        get => _totalCleanableText;
        set => SetProperty(ref _totalCleanableText, value);
    }

    public string IssueCountText
    {
        get => _issueCountText;
        set => SetProperty(ref _issueCountText, value);
    }

    public string ReadyStatusText
    {
        get => _readyStatusText;
        set => SetProperty(ref _readyStatusText, value);
    }

    // Collections
    public ObservableCollection<SystemIssue> Issues { get; } = new();
    /// <summary>
    /// The load methods clear and refill these collections in place, in the order the services
    /// return the items.
    /// </summary>
    public ObservableCollection<CleanupItem> CleanupItems { get; } = new();
    public ObservableCollection<StartupItem> StartupItems { get; } = new();
    public ObservableCollection<ProcessItem> ProcessList { get; } = new();
    public ObservableCollection<StorageDeviceInfo> StorageDrives { get; } = new();
    public ObservableCollection<LargeFileInfo> LargeFilesList { get; } = new();
    public ObservableCollection<OptimizationComparison> Comparisons { get; } = new();
    public ObservableCollection<AppNotificationItem> Notifications { get; } = new();
    /// <summary>
    /// RunToolAsync clears this at the start of each tool run and then appends a start line, every
    /// progress line and a result line.
    /// </summary>
    public ObservableCollection<string> DiagnosticsConsoleOutput { get; } = new();

    // Commands
    public ICommand NavigateCommand { get; }
    public ICommand ScanMyPcCommand { get; }
    public ICommand WhyIsMyPcSlowCommand { get; }
    public ICommand CleanFilesCommand { get; }
    public ICommand ToggleStartupItemCommand { get; }
    public ICommand KillProcessCommand { get; }
    public ICommand RunSfcCommand { get; }
    public ICommand RunDismCommand { get; }
    public ICommand CreateRestorePointCommand { get; }
    public ICommand FlushDnsCommand { get; }
    public ICommand ResetNetworkCommand { get; }

    // Deep Diagnostics
    public ICommand RunDeepDiagCommand { get; }
    public ICommand ToggleTaskCommand { get; }
    public ICommand OptimizeDiskCommand { get; }
    public ICommand ComponentCleanupCommand { get; }
    /// <summary>
    /// Assigned in the constructor. The null! initializer only satisfies the nullable checks until
    /// then.
    /// </summary>
    public RelayCommand RegisterScheduledMaintenanceCommand { get; private set; } = null!;
    public RelayCommand UnregisterScheduledMaintenanceCommand { get; private set; } = null!;
    public RelayCommand RefreshScheduledMaintenanceCommand { get; private set; } = null!;
    public ICommand UninstallAppCommand { get; }
    public ICommand RunNetworkDeepCommand { get; }
    public ICommand ExportReportCommand { get; }
    public ICommand GeneratePdfReportCommand { get; }
    /// <summary>
    /// Checked at the top of GeneratePdfReportAsync, so a second request while a PDF is being built
    /// returns at once.
    /// </summary>
    public bool PdfBusy { get => _pdfBusy; set => SetProperty(ref _pdfBusy, value); }
    public string PdfStatusText { get => _pdfStatusText; set => SetProperty(ref _pdfStatusText, value); }
    private string _pdfStatusText = string.Empty;

    // İlk kurulum (4 adım)
    public bool ShowOnboarding { get => _showOnboarding; set => SetProperty(ref _showOnboarding, value); }
    /// <summary>
    /// These pass-through properties read _onboarding and have no notifications of their own.
    /// UpdateOnboardingTexts raises them after each step change.
    /// </summary>
    public int OnboardingIndex => _onboarding.Index;
    public bool OnboardingCanBack => _onboarding.CanGoBack;
    public bool OnboardingCanFinish => _onboarding.CanFinish;
    public int OnboardingStepCount => OnboardingFlow.StepCount;
    public string OnboardingTitle { get => _onboardingTitle; set => SetProperty(ref _onboardingTitle, value); }
    public string OnboardingBody { get => _onboardingBody; set => SetProperty(ref _onboardingBody, value); }
    public string OnboardingProgress { get => _onboardingProgress; set => SetProperty(ref _onboardingProgress, value); }
    public RelayCommand OnboardingNextCommand { get; private set; } = null!;
    public RelayCommand OnboardingBackCommand { get; private set; } = null!;
    public RelayCommand OnboardingFinishCommand { get; private set; } = null!;

    private bool _showOnboarding;
    /// <summary>
    /// Replaced with a new flow in the constructor when onboarding has not been seen. Next, Back
    /// and Finish change its state in place.
    /// </summary>
    private OnboardingFlow _onboarding = new OnboardingFlow();
    private string _onboardingTitle = string.Empty;
    private string _onboardingBody = string.Empty;
    private string _onboardingProgress = string.Empty;

    public ICommand FixAllIssuesCommand { get; }
    public ICommand ScanLargeFilesCommand { get; }
    public ICommand DeleteLargeFileCommand { get; }
    public ICommand CheckUpdateCommand { get; }
    public ICommand SaveMailSettingsCommand { get; }
    public ICommand SendReportByEmailCommand { get; }
    public ICommand OpenLogFolderCommand { get; }
    public ICommand CopyLogCommand { get; }
    public ICommand TogglePaletteCommand { get; }
    public ICommand ClosePaletteCommand { get; }
    public ICommand ExecutePaletteCommand { get; }

    /// <summary>
    /// Builds the entries with titles in the current language. UpdateLocalizedTexts calls it again,
    /// so a language switch retitles the palette, and it ends by refreshing the results against the
    /// current query.
    /// </summary>
    private void BuildPaletteCommands()
    {
        string catNav = L("Pal_Cat_Nav");
        string catAction = L("Pal_Cat_Action");
        string catSystem = L("Pal_Cat_System");
        string catView = L("Pal_Cat_View");

        _paletteAll = new List<PaletteEntry>
        {
            new() { Id = "nav.Dashboard", Title = L("Nav_Dashboard"), Category = catNav, GlyphKey = "NavIconDashboard" },
            new() { Id = "nav.WhySlow", Title = L("Nav_WhySlow"), Category = catNav, GlyphKey = "NavIconWhySlow" },
            new() { Id = "nav.Monitor", Title = L("Nav_Monitor"), Category = catNav, GlyphKey = "NavIconMonitor" },
            new() { Id = "nav.Scan", Title = L("Nav_Scan"), Category = catNav, GlyphKey = "NavIconScan" },
            new() { Id = "nav.Cleanup", Title = L("Nav_Cleanup"), Category = catNav, GlyphKey = "NavIconCleanup" },
            new() { Id = "nav.LargeFiles", Title = L("Nav_LargeFiles"), Category = catNav, GlyphKey = "NavIconStorage" },
            new() { Id = "nav.Startup", Title = L("Nav_Startup"), Category = catNav, GlyphKey = "NavIconStartup" },
            new() { Id = "nav.Process", Title = L("Nav_Process"), Category = catNav, GlyphKey = "NavIconProcess" },
            new() { Id = "nav.Hardware", Title = L("Nav_Hardware"), Category = catNav, GlyphKey = "NavIconHardware" },
            new() { Id = "nav.DeepDiag", Title = L("Nav_DeepDiag"), Category = catNav, GlyphKey = "NavIconDeepDiag" },
            new() { Id = "nav.Maintenance", Title = L("Nav_Maintenance"), Category = catNav, GlyphKey = "NavIconMaintenance" },
            new() { Id = "nav.WinHealth", Title = L("Nav_WinHealth"), Category = catNav, GlyphKey = "NavIconWinHealth" },
            new() { Id = "nav.Network", Title = L("Nav_Network"), Category = catNav, GlyphKey = "NavIconNetwork" },
            new() { Id = "nav.BeforeAfter", Title = L("Nav_BeforeAfter"), Category = catNav, GlyphKey = "NavIconCompare" },
            new() { Id = "nav.Reports", Title = L("Nav_Reports"), Category = catNav, GlyphKey = "NavIconReports" },
            new() { Id = "nav.Settings", Title = L("Nav_Settings"), Category = catNav, GlyphKey = "NavIconSettings" },
            new() { Id = "act.Scan", Title = L("Dash_ScanBtn"), Category = catAction, GlyphKey = "NavIconScan", Hint = "Ctrl+K" },
            new() { Id = "act.WhySlow", Title = L("Dash_WhySlowBtn"), Category = catAction, GlyphKey = "NavIconWhySlow" },
            new() { Id = "act.FixAll", Title = L("Dash_QuickFixBtn"), Category = catAction, GlyphKey = "NavIconSparkle" },
            new() { Id = "act.Cleanup", Title = L("Cln_CleanBtn"), Category = catAction, GlyphKey = "NavIconCleanup" },
            new() { Id = "act.LargeFiles", Title = L("Lf_ScanBtn"), Category = catAction, GlyphKey = "NavIconStorage" },
            new() { Id = "act.Update", Title = L("Set_UpdateBtn"), Category = catAction, GlyphKey = "NavIconReports" },
            new() { Id = "act.Export", Title = L("Rp_ExportBtn"), Category = catAction, GlyphKey = "NavIconReports" },
            new() { Id = "act.Email", Title = L("Mail_Send"), Category = catAction, GlyphKey = "NavIconReports" },
            new() { Id = "act.Log", Title = L("Log_Open"), Category = catAction, GlyphKey = "NavIconReports" },
            new() { Id = "act.Dns", Title = L("Pal_FlushDns"), Category = catSystem, GlyphKey = "NavIconNetwork" },
            new() { Id = "act.ResetNet", Title = L("Pal_ResetNetwork"), Category = catSystem, GlyphKey = "NavIconNetwork" },
            new() { Id = "act.Restore", Title = L("Pal_RestorePoint"), Category = catSystem, GlyphKey = "NavIconWinHealth" },
            new() { Id = "act.NetDeep", Title = L("Pal_NetDeep"), Category = catSystem, GlyphKey = "NavIconNetwork" },
            new() { Id = "view.Dark", Title = L("Pal_ThemeDark"), Category = catView, GlyphKey = "NavIconSettings" },
            new() { Id = "view.Light", Title = L("Pal_ThemeLight"), Category = catView, GlyphKey = "NavIconSettings" },
            new() { Id = "view.Tr", Title = L("Pal_LangTr"), Category = catView, GlyphKey = "NavIconSettings" },
            new() { Id = "view.En", Title = L("Pal_LangEn"), Category = catView, GlyphKey = "NavIconSettings" }
        };

        // Without this refresh the visible results would still carry titles from the previous
        // language until the query changed.
        RefreshPaletteResults();
    }

    /// <summary>Palet eylemlerini VM kapsamında doğrudan kaydet.</summary>
    private void RegisterPaletteActions()
    {
        // The Ids match the entries in _paletteAll. Tab names mostly match the Id suffix, but
        // nav.WinHealth opens the tab named WindowsHealth.
        _paletteActions["nav.Dashboard"] = Nav("Dashboard");
        _paletteActions["nav.WhySlow"] = Nav("WhySlow");
        _paletteActions["nav.Monitor"] = Nav("Monitor");
        // The Scan, DeepDiag and Maintenance entries also start their loads. The other nav entries
        // only set CurrentTab, so tabs such as Startup or Network show whatever was loaded before,
        // unlike NavigateCommand, which starts loaders for them.
        _paletteActions["nav.Scan"] = () => { CurrentTab = "Scan"; RunCommandTask(RunFullScanAsync, "nav.Scan"); };
        _paletteActions["nav.Cleanup"] = Nav("Cleanup");
        _paletteActions["nav.LargeFiles"] = Nav("LargeFiles");
        _paletteActions["nav.Startup"] = Nav("Startup");
        _paletteActions["nav.Process"] = Nav("Process");
        _paletteActions["nav.Hardware"] = Nav("Hardware");
        _paletteActions["nav.DeepDiag"] = () => { CurrentTab = "DeepDiag"; RunCommandTask(RunDeepDiagnosticsAsync, "nav.DeepDiag"); };
        _paletteActions["nav.Maintenance"] = () => { CurrentTab = "Maintenance"; RunCommandTask(LoadMaintenanceAsync, "nav.Maintenance"); };
        // Unlike navigating to Network through NavigateCommand, this runs the deep probe even if
        // it has run before. Only NetDeepLoading stops overlapping runs.
        _paletteActions["act.NetDeep"] = () => { CurrentTab = "Network"; RunCommandTask(RunNetworkDeepAsync, "act.NetDeep"); };
        _paletteActions["nav.WinHealth"] = Nav("WindowsHealth");
        _paletteActions["nav.Network"] = Nav("Network");
        _paletteActions["nav.BeforeAfter"] = Nav("BeforeAfter");
        _paletteActions["nav.Reports"] = Nav("Reports");
        _paletteActions["nav.Settings"] = Nav("Settings");
        _paletteActions["act.Scan"] = () => RunCommandTask(RunFullScanAsync, "act.Scan");
        _paletteActions["act.WhySlow"] = () => RunCommandTask(RunWhyIsMyPcSlowAsync, "act.WhySlow");
        _paletteActions["act.FixAll"] = () => RunCommandTask(FixAllRecommendedAsync, "act.FixAll");
        _paletteActions["act.Cleanup"] = () => RunCommandTask(RunCleanupAsync, "act.Cleanup");
        _paletteActions["act.LargeFiles"] = () => RunCommandTask(LoadLargeFilesAsync, "act.LargeFiles");
        _paletteActions["act.Update"] = () => RunCommandTask(CheckForUpdatesAsync, "act.Update");
        _paletteActions["act.Export"] = () => RunCommandTask(ExportReportAsync, "act.Export");
        _paletteActions["act.Email"] = () => RunCommandTask(SendReportByEmailAsync, "act.Email");
        // Runs synchronously without RunCommandTask, because OpenLogFolder catches and logs its
        // own exceptions.
        _paletteActions["act.Log"] = OpenLogFolder;
        _paletteActions["act.Dns"] = () => RunCommandTask(FlushDnsAsync, "act.Dns");
        _paletteActions["act.ResetNet"] = () => RunCommandTask(ResetNetworkAsync, "act.ResetNet");
        _paletteActions["act.Restore"] = () => RunCommandTask(CreateRestorePointAsync, "act.Restore");
        _paletteActions["view.Dark"] = () => SelectedTheme = "Dark";
        _paletteActions["view.Light"] = () => SelectedTheme = "Light";
        _paletteActions["view.Tr"] = () => SelectedLanguage = "tr";
        _paletteActions["view.En"] = () => SelectedLanguage = "en";

        // A local helper that returns a closure capturing the tab name, so each entry switches to
        // its own fixed tab.
        Action Nav(string tab) => () => CurrentTab = tab;
    }

    /// <summary>
    /// The shared handler for command failures: it logs the full exception, puts the message in
    /// ActionMessage, and adds a Warning item to the notification feed.
    /// </summary>
    private void ReportCommandError(string actionId, Exception ex)
    {
        Logger.Error($"UI action '{actionId}' failed", ex);
        ActionMessage = $"{L("Act_Error")}: {ex.Message}";
        LogNotification(L("Act_Error"), ActionMessage, IssueSeverity.Warning);
    }

    /// <summary>
    /// Declared async void so synchronous setters and RelayCommand lambdas can start async work
    /// without awaiting it. Every exception is caught here, because one escaping an async void
    /// method would be rethrown on the dispatcher with no caller to handle it.
    /// </summary>
    private async void RunCommandTask(Func<Task> action, string actionId)
    {
        try { await action(); }
        catch (Exception ex) { ReportCommandError(actionId, ex); }
    }

    /// <summary>
    /// Wraps an async method in an AsyncRelayCommand whose onError callback reports through
    /// ReportCommandError, tagged with actionId.
    /// </summary>
    private AsyncRelayCommand CreateSafeAsyncCommand(Func<Task> action, string actionId) =>
        new(action, onError: ex => ReportCommandError(actionId, ex));

    /// <summary>
    /// Asks PaletteEngine for matches over all entries with the current query, passing 12 as the
    /// limit, and copies them into the bound collection.
    /// </summary>
    private void RefreshPaletteResults()
    {
        var matches = PaletteEngine.Search(_paletteAll, _paletteQuery, 12);
        PaletteResults.Clear();
        foreach (var m in matches) { PaletteResults.Add(m); }
        // Clear() iki yönlü bağlı ListBox üzerinden -1 yazar; Enter ilk sonucu çalıştırsın.
        if (PaletteResults.Count > 0 && (PaletteSelectedIndex < 0 || PaletteSelectedIndex >= PaletteResults.Count))
        { PaletteSelectedIndex = 0; }
        // Raised in addition to the collection's own change events, for bindings on the property
        // itself.
        OnPropertyChanged(nameof(PaletteResults));
    }

    /// <summary>
    /// The same path is used to open and to close, so opening goes through the reset logic in
    /// PaletteVisible.
    /// </summary>
    private void TogglePalette() => PaletteVisible = !PaletteVisible;

    /// <summary>CommandParameter olmadan da çalışan doğrudan eylem yolu (Enter/tıklama).</summary>
    public void ExecutePaletteEntry(PaletteEntry? entry)
    {
        // With no entry passed, as on the Enter key, the highlighted row is used. An index of -1
        // or one past the end leaves entry null and the method returns.
        if (entry is null && PaletteSelectedIndex >= 0 && PaletteSelectedIndex < PaletteResults.Count)
            entry = PaletteResults[PaletteSelectedIndex];

        if (entry is null) return;

        // The palette closes before the action runs, so PaletteVisible is already false during the
        // action. Closing does not clear the query.
        PaletteVisible = false;

        // An Id without a registered action does nothing, and no error is shown.
        if (_paletteActions.TryGetValue(entry.Id, out var action) && action is not null)
        {
            action();
        }
    }

    /// <summary>
    /// The newest item goes first. Once the count passes 12 the last item is removed, so a 13th
    /// entry pushes out the oldest. TimeAgo is fixed text set at insertion and is not updated here.
    /// </summary>
    public void LogNotification(string title, string message, IssueSeverity severity = IssueSeverity.Info)
    {
        Notifications.Insert(0, new AppNotificationItem
        {
            Title = title,
            Message = message,
            Severity = severity,
            TimeAgo = L("Feed_JustNow")
        });
        // Keep only latest 12 items
        if (Notifications.Count > 12)
        {
            Notifications.RemoveAt(Notifications.Count - 1);
        }
    }

    /// <summary>
    /// Hooks every notification raised through the base class. When the theme or language changes,
    /// the paired radio-button properties are raised as well, wherever the change came from: a
    /// setter, the palette, or UpdateLocalizedTexts.
    /// </summary>
    protected override void OnPropertyChangedCore(string propertyName)
    {
        base.OnPropertyChangedCore(propertyName);

        if (propertyName == nameof(SelectedTheme))
        {
            OnPropertyChanged(nameof(ThemeIsDark));
            OnPropertyChanged(nameof(ThemeIsLight));
        }

        if (propertyName == nameof(SelectedLanguage))
        {
            OnPropertyChanged(nameof(LangIsTr));
            OnPropertyChanged(nameof(LangIsEn));
        }
    }

    /// <summary>
    /// The order of the wiring matters. Settings are copied into fields, the language is applied,
    /// the monitor is subscribed and optionally started, onboarding is prepared, and commands and
    /// palette are built. Then live metrics start and background loading begins without being
    /// awaited.
    /// </summary>
    public MainViewModel(
        IHardwareService hardwareService,
        ISystemMonitorService monitorService,
        IDiagnosticsService diagnosticsService,
        ICleanupService cleanupService,
        IStartupManagerService startupService,
        IProcessService processService,
        IWindowsHealthService windowsHealthService,
        INetworkService networkService,
        IStorageAnalyzerService storageAnalyzerService,
        IUpdateService updateService,
        IReportService reportService,
        IReportPdfService reportPdfService,
        ISettingsService settingsService,
        IAutoStartService autoStartService,
        IHealthMonitorService healthMonitorService,
        IMailService mailService,
        IDeepDiagnosticsService deepDiagnosticsService,
        IMaintenanceService maintenanceService,
        IMaintenanceSchedulerService schedulerService,
        IHeadlessMaintenanceService headlessMaintenanceService)
    {
        _hardwareService = hardwareService;
        _monitorService = monitorService;
        _diagnosticsService = diagnosticsService;
        _cleanupService = cleanupService;
        _startupService = startupService;
        _processService = processService;
        _windowsHealthService = windowsHealthService;
        _networkService = networkService;
        _storageAnalyzerService = storageAnalyzerService;
        _updateService = updateService;
        _reportService = reportService;
        _reportPdfService = reportPdfService;
        _settingsService = settingsService;
        _autoStartService = autoStartService;
        _healthMonitor = healthMonitorService;
        _deepDiagService = deepDiagnosticsService;
        _maintenanceService = maintenanceService;
        _schedulerService = schedulerService;
        _headlessMaintenanceService = headlessMaintenanceService;
        _mailService = mailService;

        // Fields are assigned instead of properties so the side effects of the setters do not fire
        // while loading: saving, applying the theme, registering auto-start and restarting the
        // monitor.
        _selectedLanguage = _settingsService.Language;
        // Any stored theme other than "Light", in any case, becomes "Dark". For example, "light"
        // gives "Light" and an empty value gives "Dark".
        _selectedTheme = string.Equals(_settingsService.Theme, "Light", StringComparison.OrdinalIgnoreCase) ? "Light" : "Dark";
        _minimizeToTray = _settingsService.MinimizeToTray;
        _startWithWindows = _settingsService.StartWithWindows;
        _monitorEnabled = _settingsService.MonitorEnabled;
        _monitorWarnPercent = _settingsService.MonitorWarnPercent;
        _monitorCritPercent = _settingsService.MonitorCritPercent;
        _monitorDiskFreeMinPercent = _settingsService.MonitorDiskFreeMinPercent;
        _smtpHost = _settingsService.SmtpHost;
        _smtpPort = _settingsService.SmtpPort;
        _smtpUseTls = _settingsService.SmtpUseTls;
        _smtpFrom = _settingsService.SmtpFrom;
        _smtpTo = _settingsService.SmtpTo;
        // Set before UpdateLocalizedTexts so the first labels, day names and palette titles are
        // built in the saved language.
        Loc.Language = _selectedLanguage;

        // Runs before any command exists. It builds the day names and the palette entries, so
        // BuildPaletteCommands runs here and again after the actions are registered.
        UpdateLocalizedTexts();

        // The event can arrive off the UI thread, so the handler moves to the dispatcher, and it
        // does nothing when there is no current Application. Levels above Ok, by enum order, add a
        // feed item and call the tray callback; the error flag is true only for Critical.
        _healthMonitor.AlertChanged += eval =>
        {
            System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
            {
                MonitorStatusLevel = eval.Level;
                if (eval.Level > MonitorAlertLevel.Ok)
                {
                    LogNotification(L("Feed_MonitorTitle"), MonitorStatusText,
                        eval.Level == MonitorAlertLevel.Critical ? IssueSeverity.Critical : IssueSeverity.Warning);
                    var tray = eval.Level == MonitorAlertLevel.Critical ? L("Mon_StatusCrit") : L("Mon_StatusWarn");
                    OnMonitorAlertForTray?.Invoke(tray, MonitorStatusText, eval.Level == MonitorAlertLevel.Critical);
                }
            });
        };
        // The rule is applied before Start so the first evaluation uses the saved thresholds.
        // 10000 is the same Start argument that RestartMonitor passes.
        if (_monitorEnabled)
        {
            ApplyMonitorRule();
            _healthMonitor.Start(10000);
        }
        // Loads the recent log lines once at startup. The Reports tab reloads them on each visit
        // through NavigateCommand.
        RefreshLogText();

        // İlk açılış rehberi (görünür; tamamlanınca bir daha gösterme)
        if (!_settingsService.HasSeenOnboarding)
        {
            // A fresh flow starts at its first step. Users who have finished onboarding never see
            // it, and only FinishOnboardingAsync writes HasSeenOnboarding.
            _onboarding = new OnboardingFlow();
            ShowOnboarding = true;
            UpdateOnboardingTexts();
        }

        // Initialize Commands
        NavigateCommand = new RelayCommand(p =>
        {
            // Parameters that are not strings are ignored. CurrentTab is set first and then the
            // tab's loader is started without awaiting it. Network also starts the deep probe, but
            // only while _netDeepRan is still false, and tabs not listed here only switch.
            if (p is string tab)
            {
                CurrentTab = tab;
                if (tab == "Startup") RunCommandTask(LoadStartupItemsAsync, "Navigate.Startup");
                else if (tab == "Storage") RunCommandTask(LoadStorageAsync, "Navigate.Storage");
                else if (tab == "Process") RunCommandTask(LoadProcessesAsync, "Navigate.Process");
                else if (tab == "Network") { RunCommandTask(LoadNetworkAsync, "Navigate.Network"); if (!_netDeepRan) RunCommandTask(RunNetworkDeepAsync, "Navigate.NetworkDeep"); }
                else if (tab == "Cleanup") RunCommandTask(LoadCleanupAsync, "Navigate.Cleanup");
                else if (tab == "WindowsHealth") RunCommandTask(LoadWindowsHealthAsync, "Navigate.WindowsHealth");
                else if (tab == "LargeFiles") RunCommandTask(LoadLargeFilesAsync, "Navigate.LargeFiles");
                else if (tab == "Reports") RefreshLogText();
                else if (tab == "Scan") RunCommandTask(RunFullScanAsync, "Navigate.Scan");
                else if (tab == "DeepDiag") RunCommandTask(RunDeepDiagnosticsAsync, "Navigate.DeepDiag");
                else if (tab == "Maintenance") RunCommandTask(LoadMaintenanceAsync, "Navigate.Maintenance");
            }
        });

        // Commands built this way route failures through ReportCommandError. A loader started with
        // RunCommandTask does the same through its actionId.
        ScanMyPcCommand = CreateSafeAsyncCommand(RunFullScanAsync, "ScanMyPc");
        WhyIsMyPcSlowCommand = CreateSafeAsyncCommand(RunWhyIsMyPcSlowAsync, "WhyIsMyPcSlow");
        
        CleanFilesCommand = CreateSafeAsyncCommand(RunCleanupAsync, "CleanFiles");

        ToggleStartupItemCommand = new RelayCommand(p =>
        {
            if (p is StartupItem item)
            {
                RunCommandTask(async () =>
                {
                    // Enabled items are counted before and after so the before/after list records
                    // the change. Example: 8 enabled, and disabling one gives 7, a delta of "-1"
                    // and an improvement; enabling one gives "+1" and no improvement.
                    int enabledBefore = StartupItems.Count(i => i.IsEnabled);
                    bool targetState = !item.IsEnabled;
                    bool success = await _startupService.ToggleStartupItemAsync(item, targetState);
                    if (success)
                    {
                        // The item is changed in place only after the service reports success, so
                        // the checkbox never shows a state the system did not accept.
                        item.IsEnabled = targetState;
                        OnPropertyChanged(nameof(StartupItems));
                        int enabledAfter = StartupItems.Count(i => i.IsEnabled);
                        // A "+" is added only for positive deltas, because negative numbers
                        // already carry their minus sign.
                        AddComparison(L("Ba_StartupMetric"), $"{enabledBefore} {L("Ba_ItemUnit")}", $"{enabledAfter} {L("Ba_ItemUnit")}",
                            enabledAfter == enabledBefore ? L("Ba_NoChange") : $"{(enabledAfter - enabledBefore > 0 ? "+" : "")}{(enabledAfter - enabledBefore)} {L("Ba_ItemUnit")}",
                            enabledAfter <= enabledBefore);
                    }
                    else
                    {
                        // On failure a warning dialog is shown and the item keeps its old state
                        // and count.
                        System.Windows.MessageBox.Show(L("Act_StartupChangeFail"), L("Act_Error"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                    }
                }, "ToggleStartupItem");
            }
        });

        KillProcessCommand = new RelayCommand(p =>
        {
            // A parameter that is not a ProcessItem is ignored. The kill itself is guarded and
            // confirmed in KillProcessAsync.
            if (p is ProcessItem proc) RunCommandTask(() => KillProcessAsync(proc), "KillProcess");
        });

        // SFC and DISM share RunToolAsync and differ only in the tool name passed to the Windows
        // health service.
        RunSfcCommand = CreateSafeAsyncCommand(() => RunToolAsync("SFC"), "RunSfc");
        RunDismCommand = CreateSafeAsyncCommand(() => RunToolAsync("DISM"), "RunDism");
        CreateRestorePointCommand = CreateSafeAsyncCommand(CreateRestorePointAsync, "CreateRestorePoint");
        FlushDnsCommand = CreateSafeAsyncCommand(FlushDnsAsync, "FlushDns");
        ResetNetworkCommand = CreateSafeAsyncCommand(ResetNetworkAsync, "ResetNetwork");
        RunDeepDiagCommand = CreateSafeAsyncCommand(RunDeepDiagnosticsAsync, "DeepDiagnostics");
        ToggleTaskCommand = new RelayCommand(p =>
        {
            if (p is ScheduledTaskInfo task) RunCommandTask(() => ToggleTaskAsync(task), "ToggleScheduledTask");
        });
        OptimizeDiskCommand = new RelayCommand(p =>
        {
            if (p is DiskOptimizationRow row) RunCommandTask(() => OptimizeDiskAsync(row), "OptimizeDisk");
        });
        ComponentCleanupCommand = CreateSafeAsyncCommand(RunComponentCleanupAsync, "ComponentCleanup");
        // The busy check for these three lives inside the methods, through SchedBusy, not in the
        // commands.
        RegisterScheduledMaintenanceCommand = new RelayCommand(_ => RunCommandTask(RegisterScheduledMaintenanceAsync, "RegisterScheduledMaintenance"));
        UnregisterScheduledMaintenanceCommand = new RelayCommand(_ => RunCommandTask(UnregisterScheduledMaintenanceAsync, "UnregisterScheduledMaintenance"));
        RefreshScheduledMaintenanceCommand = new RelayCommand(_ => RunCommandTask(RefreshScheduledMaintenanceAsync, "RefreshScheduledMaintenance"));
        UninstallAppCommand = new RelayCommand(p =>
        {
            if (p is AppxAppInfo app) RunCommandTask(() => UninstallAppAsync(app), "UninstallApp");
        });
        RunNetworkDeepCommand = CreateSafeAsyncCommand(RunNetworkDeepAsync, "NetworkDiagnostics");
        ExportReportCommand = CreateSafeAsyncCommand(ExportReportAsync, "ExportReport");
        GeneratePdfReportCommand = CreateSafeAsyncCommand(GeneratePdfReportAsync, "GeneratePdfReport");
        // The onboarding methods are synchronous but return Task, so they fit RunCommandTask's
        // Func<Task> and get its error reporting.
        OnboardingNextCommand = new RelayCommand(_ => RunCommandTask(() => AdvanceOnboardingAsync(true), "OnboardingNext"));
        OnboardingBackCommand = new RelayCommand(_ => RunCommandTask(() => AdvanceOnboardingAsync(false), "OnboardingBack"));
        OnboardingFinishCommand = new RelayCommand(_ => RunCommandTask(FinishOnboardingAsync, "OnboardingFinish"));
        FixAllIssuesCommand = CreateSafeAsyncCommand(FixAllRecommendedAsync, "FixAllIssues");
        ScanLargeFilesCommand = CreateSafeAsyncCommand(LoadLargeFilesAsync, "ScanLargeFiles");
        DeleteLargeFileCommand = new RelayCommand(p =>
        {
            // Confirmation and removal from the list are handled in DeleteLargeFileSafely, which
            // asks before deleting anything.
            if (p is LargeFileInfo file) RunCommandTask(() => DeleteLargeFileSafely(file), "DeleteLargeFile");
        });
        CheckUpdateCommand = CreateSafeAsyncCommand(CheckForUpdatesAsync, "CheckForUpdates");

        SaveMailSettingsCommand = new RelayCommand(_ => SaveMailSettings());
        SendReportByEmailCommand = CreateSafeAsyncCommand(SendReportByEmailAsync, "SendReportByEmail");
        OpenLogFolderCommand = new RelayCommand(_ => OpenLogFolder());
        CopyLogCommand = new RelayCommand(_ => CopyLog());

        TogglePaletteCommand = new RelayCommand(_ => TogglePalette());
        ClosePaletteCommand = new RelayCommand(_ => PaletteVisible = false);
        // The cast gives null for any parameter that is not a PaletteEntry, and that null falls
        // back to the highlighted row in ExecutePaletteEntry.
        ExecutePaletteCommand = new RelayCommand(p => ExecutePaletteEntry(p as PaletteEntry));
        // The actions are registered before the entries are rebuilt, so every entry in _paletteAll
        // already has a matching action when results are shown.
        RegisterPaletteActions();
        BuildPaletteCommands();

        LogNotification(L("Feed_ReadyTitle"), L("Feed_ReadyMsg"), IssueSeverity.Info);

        // Start monitoring
        _monitorService.StartMonitoring(m =>
        {
            // The tray callback gets each sample directly on the thread of the monitoring
            // callback, before the dispatcher hop; only Metrics and the charts are updated on the
            // UI thread. After StartMonitoring, InitializeDataAsync is started without being
            // awaited, so the constructor returns at once.
            OnMetricsForTray?.Invoke(m);
            System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
            {
                Metrics = m;
                UpdateCharts();
            });
        }, 1500);

        // Initialize hardware specs and storage in the background
        RunCommandTask(InitializeDataAsync, "InitializeData");
    }

    /// <summary>
    /// Each of the four series is replaced only when BuildChartPoints returns a new list, so
    /// unchanged histories raise no notification.
    /// </summary>
    private void UpdateCharts()
    {
        var cpu = BuildChartPoints(_monitorService.CpuHistory, CpuHistoryPoints);
        if (cpu is not null) CpuHistoryPoints = cpu;
        var ram = BuildChartPoints(_monitorService.RamHistory, RamHistoryPoints);
        if (ram is not null) RamHistoryPoints = ram;
        var cpuTemp = BuildChartPoints(_monitorService.CpuTempHistory, CpuTempHistoryPoints);
        if (cpuTemp is not null) CpuTempHistoryPoints = cpuTemp;
        var gpuTemp = BuildChartPoints(_monitorService.GpuTempHistory, GpuTempHistoryPoints);
        if (gpuTemp is not null) GpuTempHistoryPoints = gpuTemp;
    }

    /// <summary>
    /// Returns null to mean "leave as is": when the history is empty, so an existing chart is not
    /// blanked, or when it equals the shown list element by element. Otherwise it returns a copy, a
    /// new reference SetProperty can detect. Example: [10,12] against [10,12] gives null, and
    /// [10,12,15] gives a new list.
    /// </summary>
    private static List<double>? BuildChartPoints(IReadOnlyList<double> source, List<double> current)
    {
        if (source.Count == 0) return null;
        // Sadece yeni değer geldiyse yeniden üret (gereksiz UI binding gürültüsünü azalt)
        if (current.SequenceEqual(source)) return null;
        return new List<double>(source);
    }

    /// <summary>
    /// The single lookup point for localized text. Every call reads Loc with its current language.
    /// </summary>
    private string L(string key) => Loc[key];

    /// <summary>
    /// Re-raises the labels that call L on demand and reassigns the texts stored as plain strings.
    /// As a result, a language switch resets the ready text, the cleanable-total text and the scan
    /// status to their default localized texts.
    /// </summary>
    private void UpdateLocalizedTexts()
    {
        OnPropertyChanged(nameof(SelectedLanguage));
        OnPropertyChanged(nameof(SelectedTheme));

        // Donanım Derinleştirme label'ları
        OnPropertyChanged(nameof(CpuTopologyText));
        OnPropertyChanged(nameof(CpuBaseClockText));
        OnPropertyChanged(nameof(RamSpeedText));
        OnPropertyChanged(nameof(RamModulesText));
        OnPropertyChanged(nameof(DirectXText));
        OnPropertyChanged(nameof(SecureBootText));
        OnPropertyChanged(nameof(TpmStatusText));

        ReadyStatusText = L("Sidebar_Ready");
        TotalCleanableText = L("Cln_SafeNote");
        ScanStatusText = L("Sidebar_Ready");
        RebuildDayNames();
        BuildPaletteCommands();
    }

    /// <summary>
    /// Loads hardware specs first, then storage, startup and cleanup lists at the same time, then
    /// runs the full scan, which reloads cleanup itself. A failure in any step skips the rest and
    /// is only logged. If another scan holds IsScanning, the final scan returns without running.
    /// </summary>
    private async Task InitializeDataAsync()
    {
        try
        {
            HardwareSpecs = await _hardwareService.GetHardwareSpecsAsync();
            await Task.WhenAll(
                LoadStorageAsync(),
                LoadStartupItemsAsync(),
                LoadCleanupAsync());

            // Trigger initial full scan score calculation
            await RunFullScanAsync();
        }
        catch (Exception ex)
        {
            Logger.Error("InitializeDataAsync failed", ex);
        }
    }

    /// <summary>
    /// The IsScanning check makes a second request return at once instead of queuing. The finally
    /// block clears the flag even when the core scan throws.
    /// </summary>
    public async Task RunFullScanAsync()
    {
        if (IsScanning) return;
        IsScanning = true;
        try
        {
            await RunFullScanCoreAsync();
        }
        finally
        {
            IsScanning = false;
        }
    }

    /// <summary>
    /// Leaves IsScanning alone, so cleanup and fix-all, which already hold the flag, can call it
    /// directly; RunFullScanAsync would return immediately for them. The Progress object posts each
    /// message back to the thread that created it, which is the UI thread when called from a
    /// command.
    /// </summary>
    private async Task RunFullScanCoreAsync()
    {
        ScanStatusText = L("Scan_StatusScanning");
        var progress = new Progress<string>(msg => ScanStatusText = msg);

        try
        {
            // The score comes first, then the issue scan, both reporting to the same progress.
            // Issues is refilled only after both succeed, so a failure keeps the previous list.
            HealthScore = await _diagnosticsService.CalculateHealthScoreAsync(progress);
            var detectedIssues = await _diagnosticsService.ScanIssuesAsync(progress);
            
            Issues.Clear();
            foreach (var i in detectedIssues) Issues.Add(i);

            await LoadCleanupAsync();
            UpdateIssueCountText();
            ScanStatusText = L("Scan_StatusDone");
            // The feed item is Low severity when any issue was found and Info when none was, and
            // it shows the score out of 100 with the issue count.
            LogNotification(L("Feed_ScanDoneTitle"), $"{L("Dash_HealthTitle")}: {HealthScore.OverallScore}/100 • {Issues.Count} {L("Dash_IssuesCount")}",
                Issues.Count > 0 ? IssueSeverity.Low : IssueSeverity.Info);
        }
        catch (Exception ex) 
        { 
            Logger.Error("Full system scan failed", ex);
            // Failures are caught here and only shown in the status line with a fixed prefix.
            // Callers such as RunCleanupAsync therefore continue normally after a failed rescan.
            ScanStatusText = "Hata: " + ex.Message; 
        }
    }

    /// <summary>
    /// Has no catch block: an exception goes to the command's error handler after finally clears
    /// IsScanning. The switch to the WhySlow tab happens only when the analysis succeeds.
    /// </summary>
    public async Task RunWhyIsMyPcSlowAsync()
    {
        if (IsScanning) return;
        IsScanning = true;
        ScanStatusText = L("Scan_StatusSlowdown");
        try
        {
            SlowdownResult = await _diagnosticsService.AnalyzeSlowdownAsync();
            CurrentTab = "WhySlow";
        }
        finally
        {
            IsScanning = false;
        }
    }

    /// <summary>
    /// Replaces the startup list with the service result in the returned order.
    /// ToggleStartupItemCommand counts enabled items from this collection.
    /// </summary>
    private async Task LoadStartupItemsAsync()
    {
        var items = await _startupService.GetStartupItemsAsync();
        StartupItems.Clear();
        foreach (var i in items) StartupItems.Add(i);
    }

    private async Task LoadStorageAsync()
    {
        var drives = await _hardwareService.GetStorageDevicesAsync();
        StorageDrives.Clear();
        foreach (var d in drives) StorageDrives.Add(d);
    }

    /// <summary>
    /// Scans only the drive that holds the user profile. Example: a profile under C:\Users\name
    /// gives the root "C:\", which is also the fallback when GetPathRoot returns null.
    /// </summary>
    private async Task LoadLargeFilesAsync()
    {
        string rootDrive = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)) ?? "C:\\";
        // The size threshold is 100 × 1024 × 1024 = 104,857,600 bytes, so only files of at least
        // about 100 MB are expected back.
        var files = await _storageAnalyzerService.ScanLargeFilesAsync(rootDrive, 100 * 1024 * 1024);
        LargeFilesList.Clear();
        foreach (var f in files) LargeFilesList.Add(f);
    }

    private async Task DeleteLargeFileSafely(LargeFileInfo file)
    {
        // Uses Replace instead of string.Format, so the file name is inserted exactly as it is and
        // stray braces in the template cannot raise FormatException. The full path is shown under
        // the message.
        var confirm = System.Windows.MessageBox.Show($"{L("Act_DeleteConfirm").Replace("{0}", file.FileName).Replace("{1}", file.SizeFormatted)}\n\n{file.FullPath}", L("Act_DeleteTitle"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning);
        if (confirm == System.Windows.MessageBoxResult.Yes)
        {
            bool success = await _storageAnalyzerService.DeleteLargeFileSafelyAsync(file.FullPath);
            if (success)
            {
                // The row is removed only when the service reports success. A failure shows an
                // error dialog and keeps the row.
                LargeFilesList.Remove(file);
                ActionMessage = L("Act_Deleted") + " " + file.FileName;
            }
            else
            {
                System.Windows.MessageBox.Show(L("Act_DeleteFail"), L("Act_Error"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
    }

    /// <summary>
    /// Only the first 50 processes, in the order the service returns them, are added to the bound
    /// list.
    /// </summary>
    private async Task LoadProcessesAsync()
    {
        var procs = await _processService.GetProcessesAsync();
        ProcessList.Clear();
        // Limit UI binding to top 50 processes to prevent heavy re-render loop lag
        foreach (var p in procs.Take(50)) ProcessList.Add(p);
    }

    /// <summary>
    /// The total covers every scanned item, selected or not, and is formatted by
    /// SystemMetrics.FormatBytes. It replaces the default note that UpdateLocalizedTexts puts in
    /// the same text.
    /// </summary>
    private async Task LoadCleanupAsync()
    {
        var items = await _cleanupService.ScanCleanupItemsAsync();
        CleanupItems.Clear();
        foreach (var i in items) CleanupItems.Add(i);
        
        long total = items.Sum(i => i.SizeBytes);
        TotalCleanableText = L("Cln_Total") + " " + SystemMetrics.FormatBytes(total);
    }

    /// <summary>
    /// Reads the current Issues count, so it must run after Issues has been refilled.
    /// </summary>
    private void UpdateIssueCountText()
    {
        IssueCountText = L("Dash_IssuesCount") + " " + Issues.Count.ToString();
    }

    private async Task LoadWindowsHealthAsync()
    {
        WinHealth = await _windowsHealthService.GetHealthStatusAsync();
    }

    /// <summary>
    /// Two sequential awaits. The ping result is written into the object already assigned, and
    /// SetProperty cannot see an in-place change, so NetworkInfo is raised again by hand.
    /// </summary>
    private async Task LoadNetworkAsync()
    {
        NetworkInfo = await _networkService.GetNetworkInfoAsync();
        // Stores the result of pinging a fixed address in CurrentPingMs.
        NetworkInfo.CurrentPingMs = await _networkService.TestPingAsync("1.1.1.1");
        OnPropertyChanged(nameof(NetworkInfo));
    }

    /// <summary>
    /// Returns at once while a run is in progress. DeepDiagRan is set before the work starts, so it
    /// stays true even if every query fails.
    /// </summary>
    private async Task RunDeepDiagnosticsAsync()
    {
        if (DeepDiagLoading) return;
        DeepDiagLoading = true;
        DeepDiagRan = true;
        ScanStatusText = L("DD_Scanning");
        try
        {
            // All four queries start before any await, so they run at the same time.
            var eventsTask = _deepDiagService.GetEventLogIssuesAsync();
            var tasksTask = _deepDiagService.GetScheduledTasksAsync();
            var drivesTask = _deepDiagService.GetDriveHealthAsync();
            var defenderTask = _deepDiagService.GetDefenderStatusAsync();
            // If any query throws, WhenAll rethrows and none of the four properties is assigned,
            // so the previous results stay. Awaiting the finished tasks afterwards only unwraps
            // their typed results.
            await Task.WhenAll(eventsTask, tasksTask, drivesTask, defenderTask);
            EventIssues = await eventsTask;
            DeepDiagTasks = await tasksTask;
            DriveHealths = await drivesTask;
            DefenderInfo = await defenderTask;
            // Counts only tasks flagged NeedsAttention, and the feed message reports that number
            // with the event issue count.
            int notableTasks = DeepDiagTasks.Count(t => t.NeedsAttention);
            LogNotification(L("Feed_DeepDiagTitle"), string.Format(L("Feed_DeepDiagMsg"), EventIssues.Count, notableTasks), IssueSeverity.Info);
        }
        catch (Exception ex)
        {
            Logger.Error("DeepDiagnostics failed", ex);
        }
        finally
        {
            ScanStatusText = L("DD_Ready");
            DeepDiagLoading = false;
        }
    }

    /// <summary>
    /// Tasks with CanModify false are skipped without any message. The target state is the opposite
    /// of the current one.
    /// </summary>
    private async Task ToggleTaskAsync(ScheduledTaskInfo task)
    {
        if (!task.CanModify) return;
        bool target = !task.Enabled;
        try
        {
            // The full task name is the folder path joined with the name by a backslash. Example:
            // TaskPath "\Foo" and Name "Bar" give "\Foo\Bar".
            bool ok = await _deepDiagService.SetTaskEnabledAsync(task.TaskPath + "\\" + task.Name, target);
            if (ok)
            {
                // The item is changed in place only on success, so DeepDiagTasks is raised by hand
                // for its row to refresh.
                task.Enabled = target;
                OnPropertyChanged(nameof(DeepDiagTasks));
                LogNotification(L("Feed_TaskToggledTitle"), string.Format(L("Feed_TaskToggledMsg"), task.Name, target ? L("DD_Enabled") : L("DD_Disabled")), IssueSeverity.Info);
            }
            else
            {
                LogNotification(L("Feed_TaskToggledTitle"), string.Format(L("Feed_TaskToggleFailedMsg"), task.Name), IssueSeverity.Warning);
            }
        }
        catch (Exception ex)
        {
            Logger.Error("ToggleTask failed", ex);
        }
    }

    /// <summary>
    /// The schedule status is refreshed first. It has its own catch, so a failure there does not
    /// stop the disk and app lists from loading.
    /// </summary>
    private async Task LoadMaintenanceAsync()
    {
        if (MaintenanceLoading) return;
        MaintenanceLoading = true;
        MaintenanceRan = true;
        await RefreshScheduledMaintenanceAsync();
        ScanStatusText = L("Maint_Scanning");
        try
        {
            var disksTask = _maintenanceService.GetDiskOptimizationStatusAsync();
            var appsTask = _maintenanceService.GetAppxAppsAsync();
            // Both queries run at the same time. If either throws, neither list is replaced.
            await Task.WhenAll(disksTask, appsTask);
            DiskOptimizations = await disksTask;
            AppxApps = await appsTask;
            LogNotification(L("Feed_MaintTitle"), string.Format(L("Feed_MaintMsg"), DiskOptimizations.Count, AppxApps.Count), IssueSeverity.Info);
        }
        catch (Exception ex)
        {
            Logger.Error("LoadMaintenance failed", ex);
        }
        finally
        {
            ScanStatusText = L("Maint_Ready");
            MaintenanceLoading = false;
        }
    }

    /// <summary>
    /// The per-row IsOptimizing flag blocks a second run on the same drive while other drives stay
    /// available. The flag is cleared in finally.
    /// </summary>
    private async Task OptimizeDiskAsync(DiskOptimizationRow row)
    {
        if (row.IsOptimizing) return;
        row.IsOptimizing = true;
        OnPropertyChanged(nameof(DiskOptimizations));
        try
        {
            // The progress text is ignored. Each report only re-raises DiskOptimizations so bound
            // rows refresh while the run is in progress.
            var progress = new Progress<string>(_ => OnPropertyChanged(nameof(DiskOptimizations)));
            bool ok = await _maintenanceService.OptimizeDiskAsync(row.Drive, progress);
            LogNotification(L("Feed_OptimizeTitle"), string.Format(ok ? L("Feed_OptimizeOkMsg") : L("Feed_OptimizeFailMsg"), row.Drive), ok ? IssueSeverity.Info : IssueSeverity.Warning);
        }
        catch (Exception ex)
        {
            Logger.Error("OptimizeDisk failed", ex);
        }
        finally
        {
            row.IsOptimizing = false;
            OnPropertyChanged(nameof(DiskOptimizations));
        }
    }

    /// <summary>
    /// Returns at once while busy. ComponentStore is reset to an empty result before the run, so
    /// the view does not show the previous outcome while the new one runs.
    /// </summary>
    private async Task RunComponentCleanupAsync()
    {
        if (ComponentStoreBusy) return;
        ComponentStoreBusy = true;
        ComponentStore = new ComponentStoreResult();
        try
        {
            var progress = new Progress<string>(_ => OnPropertyChanged(nameof(ComponentStore)));
            ComponentStore = await _maintenanceService.RunComponentStoreCleanupAsync(progress);
            // Checked in order: needing elevation wins over success, and anything else counts as
            // failure.
            if (ComponentStore.ElevationRequired)
                LogNotification(L("Feed_DismTitle"), L("Feed_DismElevMsg"), IssueSeverity.Warning);
            else if (ComponentStore.Success)
                LogNotification(L("Feed_DismTitle"), string.Format(L("Feed_DismOkMsg"), ComponentStore.Duration.TotalMinutes.ToString("0.#")), IssueSeverity.Info);
            else
                LogNotification(L("Feed_DismTitle"), L("Feed_DismFailMsg"), IssueSeverity.Warning);
        }
        catch (Exception ex)
        {
            Logger.Error("ComponentCleanup failed", ex);
        }
        finally
        {
            ComponentStoreBusy = false;
            OnPropertyChanged(nameof(ComponentStore));
        }
    }

    private void RebuildDayNames()
    {
        // Assigning a new DayNames array makes the bound ComboBox write -1 into SchedDayIndex. The
        // day saved here is then written back to the field and raised again.
        int day = SchedDayIndex; // yeni listede ComboBox seçimi kaybedip -1 yazar; seçilen gün geri konur
        // Monday-first short day keys.
        DayNames = new[]
        {
            L("Maint_Day_Mon"), L("Maint_Day_Tue"), L("Maint_Day_Wed"), L("Maint_Day_Thu"),
            L("Maint_Day_Fri"), L("Maint_Day_Sat"), L("Maint_Day_Sun")
        };
        OnPropertyChanged(nameof(DayNames));
        _schedDayIndex = day;
        OnPropertyChanged(nameof(SchedDayIndex));
    }

    /// <summary>
    /// A null task means nothing is registered. Any exception is logged and shown as a load
    /// failure, and SchedRegistered becomes false.
    /// </summary>
    private async Task RefreshScheduledMaintenanceAsync()
    {
        try
        {
            var status = await _schedulerService.GetTaskAsync();
            if (status is null)
            {
                SchedRegistered = false;
                SchedStatusText = L("Maint_SchedNotRegistered");
                return;
            }
            SchedRegistered = true;
            string stateKey = status.State switch
            {
                ScheduledTaskState.Ready => "DD_TaskState_Ready",
                ScheduledTaskState.Running => "DD_TaskState_Running",
                ScheduledTaskState.Disabled => "DD_TaskState_Disabled",
                ScheduledTaskState.Queued => "DD_TaskState_Queued",
                _ => "DD_TaskState_Unknown"
            };
            // Fills the template with the next run time and the localized task state. States not
            // listed map to the unknown key.
            SchedStatusText = string.Format(L("Maint_SchedRegistered"), status.NextRunTime, L(stateKey));
        }
        catch (Exception ex)
        {
            Logger.Error("RefreshScheduledMaintenance failed", ex);
            SchedRegistered = false;
            SchedStatusText = L("Maint_SchedLoadFail");
        }
    }

    private async Task RegisterScheduledMaintenanceAsync()
    {
        if (SchedBusy) return;
        SchedBusy = true;
        try
        {
            // Converts the Monday-first index to DayOfWeek. Example: 0 (Monday) gives (0+1)%7 = 1
            // = Monday, and 6 (Sunday) gives 7%7 = 0 = Sunday.
            var day = (DayOfWeek)((SchedDayIndex + 1) % 7);
            // The index is clamped to 0–6 only for the display name, so -1 shows Monday's name.
            // The DayOfWeek value above is computed from the unclamped index.
            string dayName = DayNames[Math.Clamp(SchedDayIndex, 0, 6)];
            bool ok = await _schedulerService.RegisterWeeklyAsync(day, SchedHour);
            if (ok)
            {
                // The status is refreshed first and then replaced by the confirmation text, so the
                // user sees the chosen day and hour instead of the raw task state. The hour is
                // padded, so 9 shows as "09".
                await RefreshScheduledMaintenanceAsync();
                SchedStatusText = string.Format(L("Maint_SchedOk"), dayName, SchedHour.ToString("00"));
                LogNotification(L("Maint_SchedTitle"), SchedStatusText, IssueSeverity.Info);
            }
            else
            {
                SchedStatusText = L("Maint_SchedFail");
            }
        }
        catch (Exception ex)
        {
            Logger.Error("RegisterScheduledMaintenance failed", ex);
            SchedStatusText = L("Maint_SchedFail");
        }
        finally
        {
            SchedBusy = false;
        }
    }

    /// <summary>
    /// The status is refreshed whatever the result, and then the final text is set, so the success
    /// or failure message is what remains shown.
    /// </summary>
    private async Task UnregisterScheduledMaintenanceAsync()
    {
        if (SchedBusy) return;
        SchedBusy = true;
        try
        {
            bool ok = await _schedulerService.UnregisterAsync();
            await RefreshScheduledMaintenanceAsync();
            SchedStatusText = ok ? L("Maint_SchedRemoved") : L("Maint_SchedFail");
        }
        catch (Exception ex)
        {
            Logger.Error("UnregisterScheduledMaintenance failed", ex);
            SchedStatusText = L("Maint_SchedFail");
        }
        finally
        {
            SchedBusy = false;
        }
    }

    private async Task UninstallAppAsync(AppxAppInfo app)
    {
        // Apps with Removable false are ignored without a dialog. Otherwise nothing is done unless
        // the user answers Yes.
        if (!app.Removable) return;
        var confirm = System.Windows.MessageBox.Show(string.Format(L("Maint_UninstallConfirm"), app.Name), L("Maint_UninstallTitle"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning);
        if (confirm != System.Windows.MessageBoxResult.Yes) return;
        try
        {
            bool ok = await _maintenanceService.UninstallAppxAsync(app.Name);
            if (ok)
            {
                // Builds a new filtered list so SetProperty sees a new reference. The match is by
                // name, case-insensitively, so every entry with the same name is removed.
                AppxApps = AppxApps.Where(a => !string.Equals(a.Name, app.Name, StringComparison.OrdinalIgnoreCase)).ToList();
                LogNotification(L("Feed_AppxTitle"), string.Format(L("Feed_AppxOkMsg"), app.Name), IssueSeverity.Info);
            }
            else
            {
                LogNotification(L("Feed_AppxTitle"), string.Format(L("Feed_AppxFailMsg"), app.Name), IssueSeverity.Warning);
            }
        }
        catch (Exception ex)
        {
            Logger.Error("UninstallApp failed", ex);
        }
    }

    /// <summary>
    /// Returns at once while a probe runs. NetDeepRan is set before the work, so navigation will
    /// not trigger the probe again even if this run fails.
    /// </summary>
    private async Task RunNetworkDeepAsync()
    {
        if (NetDeepLoading) return;
        NetDeepLoading = true;
        NetDeepRan = true;
        ScanStatusText = L("Net_DeepScanning");
        try
        {
            var serversTask = _networkService.ProbeServersAsync();
            var dnsTask = _networkService.ProbeDnsAsync();
            var portsTask = _networkService.GetListeningPortsAsync();
            // All three probes run at the same time. If any fails, none of the three lists is
            // replaced.
            await Task.WhenAll(serversTask, dnsTask, portsTask);
            ServerLatencies = await serversTask;
            DnsLookups = await dnsTask;
            ListeningPorts = await portsTask;
            // Servers count as reachable when Band is exactly "good" or "fair". The comparison is
            // case-sensitive, so any other spelling is not counted.
            int good = ServerLatencies.Count(s => s.Band == "good" || s.Band == "fair");
            LogNotification(L("Feed_NetDeepTitle"), string.Format(L("Feed_NetDeepMsg"), good, ListeningPorts.Count), IssueSeverity.Info);
        }
        catch (Exception ex)
        {
            Logger.Error("NetworkDeep failed", ex);
        }
        finally
        {
            ScanStatusText = L("Net_DeepReady");
            NetDeepLoading = false;
        }
    }

    /// <summary>
    /// Holds IsScanning for the whole run, so scans and fixes cannot start in between.
    /// </summary>
    private async Task RunCleanupAsync()
    {
        if (IsScanning) return;
        IsScanning = true;
        ScanStatusText = L("Scan_StatusCleaning");
        try
        {
            // Null means nothing was selected or the user declined, and in either case the status
            // goes back to ready without cleaning.
            var cleanupResult = await ExecuteSelectedCleanupAsync();
            if (cleanupResult is null)
            {
                ScanStatusText = L("Sidebar_Ready");
                return;
            }

            // Records the before/after result and then rescans through the core method, because
            // RunFullScanAsync would return immediately while this method holds IsScanning.
            await RefreshAfterCleanupAsync(cleanupResult.Value.result, cleanupResult.Value.categories, cleanupResult.Value.beforeBytes);

            // Automatically rescan score after cleanup
            await RunFullScanCoreAsync();
        }
        catch (Exception ex)
        {
            Logger.Error("Cleanup operation failed", ex);
            ActionMessage = L("Act_Error") + ": " + ex.Message;
        }
        finally
        {
            IsScanning = false;
        }
    }

    /// <summary>
    /// The same route as RunCleanupAsync, plus a DNS flush before the rescan. Declining or
    /// selecting nothing stops it before the flush.
    /// </summary>
    private async Task FixAllRecommendedAsync()
    {
        if (IsScanning) return;
        IsScanning = true;
        ScanStatusText = L("Scan_StatusFixing");
        try
        {
            var cleanupResult = await ExecuteSelectedCleanupAsync();
            if (cleanupResult is null)
            {
                ScanStatusText = L("Sidebar_Ready");
                return;
            }

            await RefreshAfterCleanupAsync(cleanupResult.Value.result, cleanupResult.Value.categories, cleanupResult.Value.beforeBytes);

            // Reached only after a successful cleanup. Its message replaces the cleaned-bytes
            // message that RefreshAfterCleanupAsync left in ActionMessage.
            bool dnsFlushed = await _networkService.FlushDnsAsync();
            ActionMessage = dnsFlushed ? L("Act_FixApplied") : L("Act_FixPartial");

            // Rescan score
            await RunFullScanCoreAsync();
        }
        catch (Exception ex)
        {
            Logger.Error("Quick fix operation failed", ex);
            ActionMessage = L("Act_Error") + ": " + ex.Message;
        }
        finally
        {
            IsScanning = false;
        }
    }

    /// <summary>
    /// Shows an information dialog and returns null when nothing is selected, and returns null when
    /// the user declines. Otherwise it returns the service result with the data
    /// RefreshAfterCleanupAsync needs to measure what changed.
    /// </summary>
    private async Task<(CleanupResult result, CleanupCategoryType[] categories, long beforeBytes)?> ExecuteSelectedCleanupAsync()
    {
        var selected = CleanupItems.Where(item => item.IsSelected).ToList();
        if (selected.Count == 0)
        {
            System.Windows.MessageBox.Show(
                L("Cln_NoneSelected"),
                L("Cln_Title"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            return null;
        }

        // The before figure is the sum of the selected items only. Example: 300 MB and 200 MB
        // selected give 500 MB, and the confirm dialog lists both names with that total.
        long beforeBytes = selected.Sum(item => item.SizeBytes);
        string selectedNames = string.Join(", ", selected.Select(item => item.Name));
        var confirm = System.Windows.MessageBox.Show(
            string.Format(L("Cln_ConfirmBody"), selectedNames, SystemMetrics.FormatBytes(beforeBytes)),
            L("Cln_ConfirmTitle"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning);
        if (confirm != System.Windows.MessageBoxResult.Yes) return null;

        // Captured before cleaning so the after figure can be measured over the same categories
        // once the list has been rescanned.
        var categories = selected.Select(item => item.Category).Distinct().ToArray();
        var result = await _cleanupService.CleanSelectedAsync(selected);
        return (result, categories, beforeBytes);
    }

    /// <summary>
    /// Rescans first and then sums what remains in the cleaned categories. Example: before 500 MB,
    /// and if the rescan finds 20 MB left in those categories, the row shows 500 MB → 20 MB with
    /// the service's file and byte counts. It counts as an improvement only when bytes were
    /// actually cleaned.
    /// </summary>
    private async Task RefreshAfterCleanupAsync(CleanupResult result, IEnumerable<CleanupCategoryType> categories, long beforeBytes)
    {
        await LoadCleanupAsync();
        var categorySet = categories.ToHashSet();
        long afterBytes = CleanupItems.Where(item => categorySet.Contains(item.Category)).Sum(i => i.SizeBytes);
        AddComparison(L("Ba_CleanupMetric"), SystemMetrics.FormatBytes(beforeBytes), SystemMetrics.FormatBytes(afterBytes),
            string.Format(L("Ba_CleanupDelta"), result.TotalFilesCleaned, SystemMetrics.FormatBytes(result.TotalBytesCleaned)), result.TotalBytesCleaned > 0);
        ActionMessage = $"{L("Act_Cleaned")} {SystemMetrics.FormatBytes(result.TotalBytesCleaned)} ({result.TotalFilesCleaned} {L("Cln_FileCount")})";
        LogNotification(L("Feed_CleanDoneTitle"), L("Act_Cleaned") + " " + SystemMetrics.FormatBytes(result.TotalBytesCleaned));
        UpdateIssueCountText();
    }

    /// <summary>
    /// Inserts at the front so the newest comparison is shown first. Unlike the notification feed,
    /// no size limit is applied here.
    /// </summary>
    private void AddComparison(string metricName, string beforeValue, string afterValue, string changeDelta, bool isImprovement)
    {
        Comparisons.Insert(0, new OptimizationComparison
        {
            MetricName = metricName,
            BeforeValue = beforeValue,
            AfterValue = afterValue,
            ChangeDelta = changeDelta,
            IsImprovement = isImprovement
        });
    }

    private async Task KillProcessAsync(ProcessItem proc)
    {
        // Processes flagged as system processes are refused with a fixed warning, before any
        // confirmation is asked.
        if (proc.IsSystemProcess)
        {
            System.Windows.MessageBox.Show("Bu işlem kritik bir Windows sistem bileşenidir ve sonlandırılamaz.", "Güvenlik Koruması", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            return;
        }

        bool confirm = System.Windows.MessageBox.Show($"'{proc.Name}' işlemini sonlandırmak istediğinizden emin misiniz?", "İşlem Sonlandır", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes;
        // The && short-circuits, so the service is called only after the user answers Yes. The row
        // is removed only when the kill succeeds.
        bool success = confirm && await _processService.KillProcessAsync(proc.Id);
        if (success) ProcessList.Remove(proc);
    }

    private async Task RunToolAsync(string tool)
    {
        // The console starts fresh for each run, with a start line stamped with the local time.
        DiagnosticsConsoleOutput.Clear();
        DiagnosticsConsoleOutput.Add($"[{DateTime.Now:HH:mm:ss}] {tool} başlatılıyor...");

        // Each output line is posted back to the thread that created the Progress object, the UI
        // thread when started from a command, so the collection is changed there.
        var progress = new Progress<string>(line => DiagnosticsConsoleOutput.Add(line));
        using var cts = new CancellationTokenSource();

        // The token comes from a source created and disposed within this method, and the method
        // itself never cancels it.
        string result = await _windowsHealthService.RunSystemToolAsync(tool, progress, cts.Token);
        DiagnosticsConsoleOutput.Add($"[{DateTime.Now:HH:mm:ss}] Sonuç: {result}");
    }

    /// <summary>
    /// The status line shows a "creating" text while waiting and then the same success or failure
    /// text that goes to ActionMessage. A fixed description is passed for the restore point.
    /// </summary>
    private async Task CreateRestorePointAsync()
    {
        ScanStatusText = L("Act_RestoreCreating");
        bool success = await _windowsHealthService.CreateRestorePointAsync("Quadarel PC Doctor Safe Point");
        ActionMessage = success ? L("Act_RestoreOk") : L("Act_RestoreFail");
        ScanStatusText = ActionMessage;
    }

    /// <summary>
    /// Only ActionMessage reports the result; nothing is added to the feed.
    /// </summary>
    private async Task FlushDnsAsync()
    {
        bool success = await _networkService.FlushDnsAsync();
        ActionMessage = success ? L("Act_DnsOk") : L("Act_DnsFail");
    }

    private async Task ResetNetworkAsync()
    {
        bool success = await _networkService.ResetNetworkStackAsync();
        ActionMessage = success ? L("Act_ResetOk") : L("Act_ResetFail");
    }

    /// <summary>
    /// Picks one of three status texts: offline when the check failed, otherwise update available
    /// with the latest version, or up to date with the current version. The dialog adds release
    /// notes, or an offline note when the check failed.
    /// </summary>
    private async Task CheckForUpdatesAsync()
    {
        ScanStatusText = L("Act_UpdateChecking");
        UpdateInfo = await _updateService.CheckForUpdatesAsync();
        ScanStatusText = !UpdateInfo.CheckSucceeded
            ? L("Act_UpdateOffline")
            : UpdateInfo.IsUpdateAvailable
                ? L("Act_UpdateAvailable") + " " + UpdateInfo.LatestVersion
                : L("Act_UpToDate") + " " + UpdateInfo.CurrentVersion;

        string msg = ScanStatusText + "\n\n" + (UpdateInfo.CheckSucceeded ? UpdateInfo.ReleaseNotes : L("Act_UpdateOfflineNote"));
        if (UpdateInfo.IsUpdateAvailable)
        {
            msg += "\n\n" + L("Act_UpdateOpenDownload");
            var confirm = System.Windows.MessageBox.Show(msg, L("Act_UpdateTitle"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Information);
            // The link opens only after a Yes answer and only when it is an absolute https URI on
            // the single accepted host, compared case-insensitively. Any other link is silently
            // not opened.
            if (confirm == System.Windows.MessageBoxResult.Yes && System.Uri.TryCreate(UpdateInfo.DownloadUrl, System.UriKind.Absolute, out var dlUri)
                && dlUri.Scheme == System.Uri.UriSchemeHttps && string.Equals(dlUri.Host, "downloads.example", StringComparison.OrdinalIgnoreCase))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(dlUri.AbsoluteUri) { UseShellExecute = true });
            }
        }
        else
        {
            System.Windows.MessageBox.Show(msg, L("Act_UpdateTitle"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        }
    }

    /// <summary>
    /// Issues is copied into a new list, so the report works on a snapshot of the bound collection.
    /// </summary>
    private async Task ExportReportAsync()
    {
        string report = await _reportService.GenerateTextReportAsync(
            HealthScore,
            HardwareSpecs,
            new System.Collections.Generic.List<SystemIssue>(Issues),
            SlowdownResult);

        string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        // The file name carries a minute-resolution timestamp, so two exports within the same
        // minute produce the same path on the desktop.
        string file = System.IO.Path.Combine(desktop, $"Quadarel_PC_Doctor_Report_{DateTime.Now:yyyyMMdd_HHmm}.txt");
        await _reportService.ExportReportToFileAsync(file, report);
        ActionMessage = L("Act_ReportSaved") + " " + System.IO.Path.GetFileName(file);
        LogNotification(L("Feed_ReportTitle"), System.IO.Path.GetFileName(file));
        System.Windows.MessageBox.Show(ActionMessage, L("Act_ReportTitle"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
    }

    /// <summary>
    /// Each value is clamped on its own before it reaches the monitor: warning 1–99, critical
    /// 2–100, minimum free disk 1–90. Example: 0, 150 and 95 become 1, 100 and 90. Warning and
    /// critical are not checked against each other.
    /// </summary>
    private void ApplyMonitorRule()
    {
        _healthMonitor.SetRule(new MonitorRule
        {
            WarnPercent = Math.Clamp(_monitorWarnPercent, 1, 99),
            CritPercent = Math.Clamp(_monitorCritPercent, 2, 100),
            DiskFreeMinPercent = Math.Clamp(_monitorDiskFreeMinPercent, 1, 90)
        });
        OnPropertyChanged(nameof(MonitorStatusText));
    }

    /// <summary>
    /// Enabling applies the rule and starts the monitor. Disabling stops it and resets the level to
    /// Ok, so no stale alert colour remains.
    /// </summary>
    private void RestartMonitor()
    {
        if (_monitorEnabled) { ApplyMonitorRule(); _healthMonitor.Start(10000); }
        else { _healthMonitor.Stop(); MonitorStatusLevel = MonitorAlertLevel.Ok; }
        OnPropertyChanged(nameof(MonitorStatusText));
    }

    /// <summary>
    /// The only place the SMTP fields are persisted. All five are written and then saved together.
    /// </summary>
    private void SaveMailSettings()
    {
        _settingsService.SmtpHost = _smtpHost;
        _settingsService.SmtpPort = _smtpPort;
        _settingsService.SmtpUseTls = _smtpUseTls;
        _settingsService.SmtpFrom = _smtpFrom;
        _settingsService.SmtpTo = _smtpTo;
        _settingsService.Save();
        ActionMessage = L("Mail_Saved");
        LogNotification(L("Mail_Title"), L("Mail_Saved"));
    }

    /// <summary>
    /// Validation comes first. Validate returns localization keys, so each problem is shown in the
    /// current language; with two problems the two localized texts are joined by ", ". Nothing is
    /// generated or sent when any problem exists.
    /// </summary>
    private async Task SendReportByEmailAsync()
    {
        var cfg = new SmtpSettings { Host = _smtpHost, Port = _smtpPort, UseTls = _smtpUseTls, FromAddress = _smtpFrom, ToAddress = _smtpTo };
        var problems = cfg.Validate();
        if (problems.Count > 0)
        {
            string keys = string.Join(", ", problems.Select(p => L(p)));
            ActionMessage = string.Format(L("Mail_Invalid"), keys);
            LogNotification(L("Mail_Title"), ActionMessage, IssueSeverity.Warning);
            return;
        }
        ScanStatusText = L("Act_MailSending");
        // The report is built from the same data as the text export, using a snapshot copy of
        // Issues.
        string report = await _reportService.GenerateTextReportAsync(HealthScore, HardwareSpecs, new System.Collections.Generic.List<SystemIssue>(Issues), SlowdownResult);
        var result = await _mailService.SendReportAsync(cfg, L("Mail_Subject"), report);
        if (result.Success)
        {
            ActionMessage = L("Mail_Sent");
            LogNotification(L("Mail_Title"), _smtpTo);
        }
        else
        {
            // result.Error is treated as a localization key, and "?" is used when it is null.
            ActionMessage = string.Format(L("Mail_Fail"), L(result.Error ?? "?"));
            LogNotification(L("Mail_Title"), ActionMessage, IssueSeverity.Critical);
        }
        ScanStatusText = ActionMessage;
        // The tray callback fires for both outcomes, with the error flag set only on failure.
        OnMonitorAlertForTray?.Invoke(L("Mail_Title"), ActionMessage, !result.Success);
    }

    /// <summary>
    /// Shows the last 50 log lines joined by newlines, or a localized placeholder when there are
    /// none.
    /// </summary>
    private void RefreshLogText()
    {
        var lines = Logger.GetRecentLines(50);
        RecentLogText = lines.Count > 0 ? string.Join(Environment.NewLine, lines) : L("Log_Empty");
    }

    /// <summary>
    /// Creates the log directory when it is missing so opening cannot fail on a folder that does
    /// not exist. Any failure is logged as a warning instead of reported to the user.
    /// </summary>
    private void OpenLogFolder()
    {
        try
        {
            string dir = Logger.GetLogDirectory();
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            if (OperatingSystem.IsWindows())
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = dir, UseShellExecute = true });
            }
        }
        catch (Exception ex)
        {
            Logger.Warning("Could not open log folder: " + ex.Message);
        }
    }

    /// <summary>
    /// Copies up to the last 200 lines. When there are none, neither the clipboard nor
    /// ActionMessage changes.
    /// </summary>
    private void CopyLog()
    {
        try
        {
            var lines = Logger.GetRecentLines(200);
            if (lines.Count > 0)
            {
                System.Windows.Clipboard.SetText(string.Join(Environment.NewLine, lines));
                ActionMessage = L("Log_Copied");
            }
        }
        catch
        {
            // clipboard may be locked elsewhere — never crash the UI
        }
    }

    // PDF Report
    private async Task GeneratePdfReportAsync()
    {
        // Returns at once while a PDF is being built. PdfBusy is cleared in finally, even on
        // failure.
        if (PdfBusy) return;
        PdfBusy = true;
        try
        {
            // The content is built in the saved language from the settings service, which the
            // SelectedLanguage setter keeps in step with the UI language.
            var content = ReportContentBuilder.Build(
                HealthScore,
                HardwareSpecs,
                new System.Collections.Generic.List<SystemIssue>(Issues),
                SlowdownResult,
                _settingsService.Language);

            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            // The desktop folder is passed as the output directory, and the service returns the
            // full path of the file it wrote.
            string pdfPath = await _reportPdfService.GeneratePdfAsync(content, _settingsService.Language, desktop);

            PdfStatusText = string.Format(L("Rp_PdfOk"), System.IO.Path.GetFileName(pdfPath));
            ActionMessage = L("Act_ReportSaved") + " " + System.IO.Path.GetFileName(pdfPath);
            LogNotification(L("Feed_ReportTitle"), System.IO.Path.GetFileName(pdfPath));

            // Opening the file is the last step. OpenWithDefaultApp catches its own errors, so a
            // viewer failure does not mark the PDF as failed.
            OpenWithDefaultApp(pdfPath);
        }
        catch (Exception ex)
        {
            Logger.Error("GeneratePdfReport failed", ex);
            PdfStatusText = L("Rp_PdfFail");
        }
        finally
        {
            PdfBusy = false;
        }
    }

    /// <summary>
    /// Opens the file through the shell on Windows only. Failures are logged as warnings and not
    /// rethrown.
    /// </summary>
    private static void OpenWithDefaultApp(string filePath)
    {
        try
        {
            if (OperatingSystem.IsWindows())
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(filePath) { UseShellExecute = true });
            }
        }
        catch (Exception ex)
        {
            Logger.Warning("Could not open PDF with default app: " + ex.Message);
        }
    }

    // İlk Kurulum akışı
    private void UpdateOnboardingTexts()
    {
        // The index is clamped to 0–3 for the four steps before keys are looked up. Example: index
        // 2 shows the third step's texts and the progress "3 / " followed by the step count.
        int idx = Math.Clamp(_onboarding.Index, 0, 3);
        OnboardingTitle = L(OnboardingFlow.StepTitleKey(idx));
        OnboardingBody = L(OnboardingFlow.StepBodyKey(idx));
        OnboardingProgress = $"{idx + 1} / {OnboardingFlow.StepCount}";
        OnPropertyChanged(nameof(OnboardingIndex));
        OnPropertyChanged(nameof(OnboardingCanBack));
        OnPropertyChanged(nameof(OnboardingCanFinish));
    }

    /// <summary>
    /// Does nothing once the flow is complete. The texts are updated only when Next or Back reports
    /// that the step actually moved.
    /// </summary>
    private Task AdvanceOnboardingAsync(bool next)
    {
        if (_onboarding.IsComplete) return Task.CompletedTask;
        if (next ? _onboarding.Next() : _onboarding.Back()) UpdateOnboardingTexts();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Marks the flow finished and saves HasSeenOnboarding before hiding the overlay, so it is not
    /// shown on the next start.
    /// </summary>
    private Task FinishOnboardingAsync()
    {
        _onboarding.Finish();
        _settingsService.HasSeenOnboarding = true;
        _settingsService.Save();
        ShowOnboarding = false;
        return Task.CompletedTask;
    }
}

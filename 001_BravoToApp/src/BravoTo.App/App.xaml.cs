/*
 * Boots the WPF application: it installs global error logging, builds a dependency-injection
 * container of singleton services, and then takes one of two paths. With maintenance arguments it
 * runs the headless maintenance service synchronously and shuts down without any UI. Otherwise it
 * loads settings, applies the theme, shows the main window and creates a tray icon whose callbacks
 * reopen the window, start a scan or exit. The window and the tray share one singleton view model,
 * and the process ends only through an explicit Shutdown call.
 */
using System;
using System.Security.Principal;
using System.Windows;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using BravoTo.App.Services;
using BravoTo.App.Themes;
using BravoTo.App.ViewModels;
using BravoTo.App.Views;
using BravoTo.Core.Interfaces;
using BravoTo.Core.Utilities;
using BravoTo.Services;
using BravoTo.Services.Cleanup;
using BravoTo.Services.Diagnostics;
using BravoTo.Services.Hardware;
using BravoTo.Services.Mail;
using BravoTo.Services.Maintenance;
using BravoTo.Services.Monitor;
using BravoTo.Services.Network;
using BravoTo.Services.Optimization;
using BravoTo.Services.Storage;
using BravoTo.Services.WindowsHealth;

namespace BravoTo.App
{
    public partial class App : System.Windows.Application
    {
        private TrayIconManager? _tray;
        private MainWindow? _window;
        private MainViewModel? _viewModel;
        /// <summary>
        /// Set only by ExitApplication; it tells OnWindowClosed that a close is a real exit rather
        /// than a move to the tray.
        /// </summary>
        private bool _allowRealExit;

        /// <summary>
        /// Assigned once in OnStartup before anything resolves a service, so it is null until then.
        /// </summary>
        public static IServiceProvider ServiceProvider { get; private set; } = null!;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Uygulamayı asla çökertmeyen global hata yakalayıcılar
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            // Because ShutdownMode is explicit, closing the last window no longer ends the
            // process, and the tray can keep it alive. This handler only logs; it cannot stop the
            // process from terminating.
            AppDomain.CurrentDomain.UnhandledException += (s, args) => 
            {
                if (args.ExceptionObject is Exception ex) Logger.Error("Unhandled AppDomain Exception", ex);
            };
            DispatcherUnhandledException += (s, args) => 
            {
                Logger.Error("DispatcherUnhandledException", args.Exception);
                System.Windows.MessageBox.Show("Quadarel PC Doctor beklenmeyen bir durumla karşılaştı, ancak sisteminiz güvende.\n\nHata kaydı oluşturuldu.", "Quadarel PC Doctor", MessageBoxButton.OK, MessageBoxImage.Information);
                args.Handled = true; // Çökmeyi engelle ve devam et
            };

            // The container is built before the maintenance check because the headless path also
            // resolves its service from it.
            var services = new ServiceCollection();
            ConfigureServices(services);
            ServiceProvider = services.BuildServiceProvider();

            // In maintenance mode OnStartup blocks until the async run completes. A failure is
            // logged, and Shutdown follows either way, so no settings, window or tray are created.
            if (MaintenanceMode.IsMaintenanceMode(e.Args))
            {
                try
                {
                    var headless = ServiceProvider.GetRequiredService<IHeadlessMaintenanceService>();
                    var summary = headless.RunHeadlessMaintenanceAsync().GetAwaiter().GetResult();
                    Logger.Info("Headless maintenance finished: " + summary);
                }
                catch (Exception ex)
                {
                    Logger.Error("Headless maintenance crashed", ex);
                }
                Shutdown();
                return;
            }

            // Settings are loaded before the theme, the view model and the window are created, so
            // each of them sees the saved values.
            var settings = ServiceProvider.GetRequiredService<ISettingsService>();
            settings.Load();

            Themes.ThemeManager.Apply(settings.Theme); // Temayı uygula
            Logger.Info($"Quadarel PC Doctor AAA başlatıldı. (Tema: {ThemeManager.Current}, Dil: {settings.Language})");

            // This is a singleton, so every window the app opens binds to this same instance, and
            // its state survives a window close.
            _viewModel = ServiceProvider.GetRequiredService<MainViewModel>();

            ShowMainWindow();
            // The window is shown before the tray exists. The tray gets three callbacks: open or
            // restore the window, run the scan command, and exit.
            _tray = new TrayIconManager(ShowMainWindow, () => _viewModel?.ScanMyPcCommand.Execute(null), ExitApplication);
            // Tray metric updates are marshalled onto the UI thread with Dispatcher.Invoke,
            // whatever thread raises them.
            _viewModel.OnMetricsForTray = m => Dispatcher.Invoke(() => _tray?.UpdateTelemetry(m));

            // Canlı izleyicinin uyarıları — pencere kapalıyken de
            // tepsi ikonunda balon bildirimi olarak gösterilir.
            _viewModel.OnMonitorAlertForTray = (title, message, isCritical) => Dispatcher.Invoke(() =>
                _tray?.ShowBalloon("Quadarel PC Doctor — " + title, message,
                    isCritical ? ToolTipIcon.Error : ToolTipIcon.Warning));
        }

        /// <summary>
        /// Runs through the dispatcher so that tray callbacks can call it. An existing window is
        /// shown, restored from minimized and activated. Otherwise a new transient MainWindow is
        /// resolved, bound to the shared view model and hooked to OnWindowClosed.
        /// </summary>
        private void ShowMainWindow() => Dispatcher.Invoke(() =>
        {
            if (_window != null)
            {
                _window.Show(); _window.WindowState = WindowState.Normal; _window.Activate();
                return;
            }
            var window = ServiceProvider.GetRequiredService<MainWindow>();
            window.DataContext = _viewModel;
            _window = window;
            window.Closed += OnWindowClosed;
            window.Show();
            window.Activate();
        });

        /// <summary>
        /// A closed WPF window can't be shown again. When minimize-to-tray applies, the reference
        /// is dropped so the next ShowMainWindow builds a new window. The setting is read at close
        /// time, so a changed MinimizeToTray takes effect on the next close.
        /// </summary>
        private void OnWindowClosed(object? sender, EventArgs e)
        {
            var settings = ServiceProvider.GetRequiredService<ISettingsService>();
            if (!_allowRealExit && settings.MinimizeToTray)
            {
                _window = null;
                return;
            }
            ExitApplication();
        }

        /// <summary>
        /// The flag is set first so that windows closed during Shutdown skip the tray path in
        /// OnWindowClosed. Clearing OnMetricsForTray stops tray updates once the icon is disposed.
        /// </summary>
        private void ExitApplication()
        {
            _allowRealExit = true;
            _tray?.Dispose();
            _tray = null;
            if (_viewModel != null) _viewModel.OnMetricsForTray = null;
            Shutdown();
        }

        /// <summary>
        /// Covers shutdowns that did not pass through ExitApplication, such as the maintenance
        /// path. Because both places null the field, the icon is disposed at most once.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            _tray?.Dispose();
            _tray = null;
            base.OnExit(e);
        }

        /// <summary>
        /// All services are singletons shared for the app's lifetime. MainWindow alone is
        /// transient, because a new window is needed after each close to the tray.
        /// </summary>
        private void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton<ISettingsService, SettingsService>();
            services.AddSingleton<IHardwareService, HardwareService>();
            services.AddSingleton<ISystemMonitorService, SystemMonitorService>();
            services.AddSingleton<ICleanupService, CleanupService>();
            services.AddSingleton<IStartupManagerService, StartupManagerService>();
            services.AddSingleton<IProcessService, ProcessService>();
            services.AddSingleton<IWindowsHealthService, WindowsHealthService>();
            services.AddSingleton<INetworkService, NetworkService>();
            services.AddSingleton<IStorageAnalyzerService, StorageAnalyzerService>();
            services.AddSingleton<IUpdateService, UpdateService>();
            services.AddSingleton<IDiagnosticsService, DiagnosticsService>();
            services.AddSingleton<IDeepDiagnosticsService, DeepDiagnosticsService>();
            services.AddSingleton<IMaintenanceService, MaintenanceService>();
            services.AddSingleton<IMaintenanceSchedulerService, MaintenanceSchedulerService>();
            services.AddSingleton<IHeadlessMaintenanceService, HeadlessMaintenanceService>();
            services.AddSingleton<IReportService, ReportService>();
            services.AddSingleton<IReportPdfService, ReportPdfService>();
            services.AddSingleton<IAutoStartService, AutoStartService>();
            services.AddSingleton<IHealthMonitorService, HealthMonitorService>();
            services.AddSingleton<IMailSender, SmtpSender>();
            services.AddSingleton<IMailService, MailService>();

            services.AddSingleton<MainViewModel>();
            services.AddTransient<MainWindow>();
        }
    }
}

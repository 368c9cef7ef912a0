/*
 * A navigation button that marks itself active when its Tab string equals the window data
 * context's CurrentTab. On load it subscribes to that data context's PropertyChanged. It rechecks
 * after any property change or a new Tab value, and unsubscribes on unload. CurrentTab is read by
 * reflection, so any view model with a string property of that name works.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BravoTo.App.Views
{
    /// <summary>
    /// Sol navigasyondaki her dikey öğe. Aktif sekmeyi (CurrentTab) otomatik izler:
    /// Tab == CurrentTab olduğunda IsActive true olur.
    /// </summary>
    public partial class NavMenuItem : Button
    {
        public static readonly DependencyProperty TabProperty = DependencyProperty.Register(
            nameof(Tab), typeof(string), typeof(NavMenuItem),
            new PropertyMetadata(null, OnTabChanged));

        public static readonly DependencyProperty GlyphDataProperty = DependencyProperty.Register(
            nameof(GlyphData), typeof(Geometry), typeof(NavMenuItem),
            new PropertyMetadata(null));

        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
            nameof(Label), typeof(string), typeof(NavMenuItem),
            new PropertyMetadata(null));

        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            nameof(IsActive), typeof(bool), typeof(NavMenuItem),
            new PropertyMetadata(false));

        public string Tab { get => (string)GetValue(TabProperty); set => SetValue(TabProperty, value); }
        public Geometry GlyphData { get => (Geometry)GetValue(GlyphDataProperty); set => SetValue(GlyphDataProperty, value); }
        public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
        /// <summary>
        /// The setter is private: only UpdateActive writes this value, so styles can bind to it but
        /// callers can't set it.
        /// </summary>
        public bool IsActive { get => (bool)GetValue(IsActiveProperty); private set => SetValue(IsActiveProperty, value); }

        /// <summary>
        /// The subscribed data context, kept so that Unloaded can detach the handler; a non-null
        /// value means the item is already subscribed.
        /// </summary>
        private INotifyPropertyChanged? _vm;

        public NavMenuItem()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// A Tab set before Loaded finds _vm null and does nothing; OnLoaded runs the check again.
        /// </summary>
        private static void OnTabChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => (d as NavMenuItem)?.UpdateActive();

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);
            // The guard prevents a second subscription if Loaded fires again before Unloaded. The
            // data context is taken from the window once, at load.
            if (window?.DataContext is INotifyPropertyChanged vm && _vm == null)
            {
                _vm = vm;
                vm.PropertyChanged += OnVmPropertyChanged;
                UpdateActive();
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_vm != null)
            {
                // Clearing _vm lets a later Loaded subscribe again.
                _vm.PropertyChanged -= OnVmPropertyChanged;
                _vm = null;
            }
        }

        /// <summary>
        /// Fires on every property change, not only CurrentTab, and recomputes the state from
        /// scratch.
        /// </summary>
        private void OnVmPropertyChanged(object? sender, PropertyChangedEventArgs e) => UpdateActive();

        private void UpdateActive()
        {
            // An empty Tab leaves IsActive as it was. If CurrentTab is missing or not a string,
            // the lookup yields null and the item becomes inactive; with Tab A and CurrentTab A it
            // becomes active.
            if (_vm == null || string.IsNullOrEmpty(Tab)) return;
            var currentTab = _vm.GetType().GetProperty("CurrentTab")?.GetValue(_vm) as string;
            IsActive = currentTab == Tab;
        }
    }
}

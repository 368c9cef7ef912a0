/*
 * Code-behind for the main window, mostly driving a command palette held in the view model. It
 * watches PaletteVisible to focus the search box and closes the palette on clicks outside the
 * results list. A click on a result item runs that entry. Arrow, Enter and Escape keys are
 * intercepted to move the selection, run the selected entry or hide the palette. Two visual-tree
 * walkers map a click's original source to the results list or to the clicked item.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using BravoTo.App.ViewModels;
using BravoTo.Core.Models;

namespace BravoTo.App.Views
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Null whenever the DataContext is not a MainViewModel, so every handler checks it before
        /// use.
        /// </summary>
        private MainViewModel? Vm => DataContext as MainViewModel;

        public MainWindow(MainViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            // The handler is subscribed through the constructor's view model reference, so
            // unsubscribing on Closed works even if DataContext changes later.
            viewModel.PropertyChanged += OnViewModelPropertyChanged;
            // Tekil view model kapanan pencereyi tutmasın (tepsiden her açılışta yeni pencere oluşur)
            Closed += (_, _) => viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        }

        /// <summary>
        /// Only a change of PaletteVisible to true acts. The focus call is posted with BeginInvoke
        /// so the visibility change reaches layout first, since a hidden box can't take focus.
        /// </summary>
        private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(MainViewModel.PaletteVisible)) return;
            // Palet her açıldığında arama kutusunu odakla ve mevcut metni seçili yap
            if (Vm?.PaletteVisible == true)
                Dispatcher.BeginInvoke(() => { PaletteSearchBox.Focus(); PaletteSearchBox.SelectAll(); });
        }

        /// <summary>
        /// A click with no visual ancestor equal to the results box hides the palette and is marked
        /// handled. A null source also closes it.
        /// </summary>
        private void OnPaletteBackdropClick(object sender, MouseButtonEventArgs e)
        {
            if (Vm == null) return;
            // Sonuçlar kartının içindeki tıklamada paleti kapatma (geri kalan her yer kapatır)
            if (IsOverDescendant(e.OriginalSource as DependencyObject, PaletteResultsBox)) return;
            Vm.PaletteVisible = false;
            e.Handled = true;
        }

        private void OnPaletteResultClick(object sender, MouseButtonEventArgs e)
        {
            if (Vm == null) return;
            // Liste öğesine tıklandı; doğru veriye ulaşmak için tıklanan öğeyi görsel ağaçta bul
            if (e.OriginalSource is DependencyObject dep)
            {
                // Clicks outside any list item, or on items whose data is not a PaletteEntry,
                // leave the event unhandled and do nothing.
                var listBoxItem = FindParent<System.Windows.Controls.ListBoxItem>(dep);
                if (listBoxItem?.DataContext is PaletteEntry entry)
                {
                    e.Handled = true;
                    Vm.ExecutePaletteEntry(entry);
                }
            }
        }

        /// <summary>
        /// The preview event runs before the focused search box sees the key, so handled keys never
        /// reach it. Up and Down stop at the list ends: with three results and index 2, Down fails
        /// the test 2 &lt; 2 and the key passes through unhandled. When the palette is hidden, no
        /// key is intercepted.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (Vm?.PaletteVisible == true)
            {
                if (e.Key == Key.Up)
                {
                    if (Vm.PaletteSelectedIndex > 0)
                    {
                        Vm.PaletteSelectedIndex--;
                        PaletteResultsBox.ScrollIntoView(PaletteResultsBox.SelectedItem);
                        e.Handled = true;
                    }
                }
                else if (e.Key == Key.Down)
                {
                    if (Vm.PaletteSelectedIndex < Vm.PaletteResults.Count - 1)
                    {
                        Vm.PaletteSelectedIndex++;
                        PaletteResultsBox.ScrollIntoView(PaletteResultsBox.SelectedItem);
                        e.Handled = true;
                    }
                }
                else if (e.Key == Key.Enter || e.Key == Key.Return)
                {
                    // An index of -1 (nothing selected), or an index past a list that has shrunk,
                    // runs nothing.
                    if (Vm.PaletteSelectedIndex >= 0 && Vm.PaletteSelectedIndex < Vm.PaletteResults.Count)
                    {
                        Vm.ExecutePaletteEntry(Vm.PaletteResults[Vm.PaletteSelectedIndex]);
                        e.Handled = true;
                    }
                }
                else if (e.Key == Key.Escape)
                {
                    Vm.PaletteVisible = false;
                    e.Handled = true;
                }
            }

            base.OnPreviewKeyDown(e);
        }

        // ---- Visual-tree yardımcıları (palet tıklamaları için) ----
        private static bool IsOverDescendant(DependencyObject? element, DependencyObject ancestor)
        {
            // Walks parents upward, so the element itself counts as a match.
            while (element != null)
            {
                if (element == ancestor) return true;
                element = VisualTreeHelper.GetParent(element);
            }
            return false;
        }

        /// <summary>
        /// Returns the nearest T, starting with the child itself, or null once the root is passed
        /// without a match.
        /// </summary>
        private static T? FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            while (child != null)
            {
                if (child is T match) return match;
                child = VisualTreeHelper.GetParent(child);
            }
            return null;
        }
    }
}

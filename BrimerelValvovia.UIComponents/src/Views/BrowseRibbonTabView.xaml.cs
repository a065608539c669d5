using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Infragistics.Controls.Editors;
using Infragistics.Windows;
using Infragistics.Windows.Ribbon;
using CommonServiceLocator;
using Prism.Events;
using System.Windows;
using BrimerelValvovia.UIComponents.Events;
using BrimerelValvovia.UIComponents.Interface;
using BrimerelValvovia.UIComponents.ViewModels;
using SelectionChangedEventArgs = Infragistics.Controls.Editors.SelectionChangedEventArgs;

namespace BrimerelValvovia.UIComponents.Views
{
    /// <summary>
    /// This class provides support to the Browse Ribbon.
    /// </summary>
    public partial class BrowseRibbonTabView : RibbonTabItem
    {
        private readonly IEventAggregator eventAggregator;
        public BrowseRibbonTabView()
        {
            InitializeComponent();
            // The aggregator is resolved here rather than injected because the ribbon tab is
            // created from XAML with a parameterless constructor; the view that subscribes to the
            // reopen events must resolve the same instance.
            this.eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
        }

        /// <summary>
        /// Called when [spectrum ribbon clicked].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void SpectrumButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Publishing first makes the browse view show the spectrum pane; the ribbon button is
            // then disabled until that pane's Closed handler enables it again.
            this.eventAggregator.GetEvent<SpectrumPaneReopenEvent>().Publish(Visibility.Visible);
            // The cast result is used without a null check, so this handler assumes the tab's
            // DataContext is a BrowseViewModel.
            var browseViewModel = this.DataContext as BrowseViewModel;
            browseViewModel.IsLibSpectrumEnabled = false;
        }

        /// <summary>
        /// Called when [mol ribbon clicked].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void MolButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Same order as the spectrum button: the mol pane is shown through the event, then the
            // button stays disabled until the pane closes.
            this.eventAggregator.GetEvent<MolPaneReopenEvent>().Publish(Visibility.Visible);
            var viewModel = this.DataContext as BrowseViewModel;
            viewModel.IsMolStructureEnabled = false;
        }

        /// <summary>
        /// Called when [statistics ribbon clicked].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void StatisticsButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Unlike the spectrum and mol handlers, this one reopens the statistics pane through
            // view model flags instead of an event, and tolerates a missing view model.
            var viewModel = this.DataContext as BrowseViewModel;
            if (viewModel != null)
            {
                viewModel.IsStatisticsEnabled = false;
                viewModel.IsLibraryStaticsticsVisible = true;
                // Showing statistics hides maintenance history, so the two are not visible at the
                // same time through this button.
                viewModel.IsMaintenanceHistoryVisible = false;
            }
        }

        /// <summary>
        /// Compound Classes Selection Changed Event
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">Selection Changed Event Arguments</param>
        private void CompClasses_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboEditor = sender as XamComboEditor;
            if (comboEditor != null)
            {
                // The interface is enough here because only the selection setters are called, and
                // a DataContext of another type is ignored.
                var viewwModel = comboEditor.DataContext as IBrowseViewModel;
                viewwModel?.SetSelectedCompoundClasses(comboEditor.SelectedItems);
            }
        }

        /// <summary>
        /// Fragmentation Type Selection Changed Event
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">Selection Changed Event Arguments</param>
        private void FragType_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboEditor = sender as XamComboEditor;
            if (comboEditor != null)
            {
                var viewwModel = comboEditor.DataContext as IBrowseViewModel;
                viewwModel?.SetSelectedFragmentationType(comboEditor.SelectedItems);
            }
        }

        /// <summary>
        /// When the combo editor is loaded, hooks the popup opened handler
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">RoutedEventArguments</param>
        private void XamComboEditor_Loaded(object sender, RoutedEventArgs e)
        {
            // The popup is found by its template part name, so the handler is hooked only if the
            // combo template contains a part named "Popup"; otherwise nothing happens.
            Popup popup = Utilities.GetDescendantFromName(sender as DependencyObject, "Popup") as Popup;
            if (popup != null)
            {
                // This runs on every Loaded event, and Loaded can fire more than once, so the same
                // handler can end up attached several times.
                popup.Opened += this.popup_Opened;
            }
        }

        /// <summary>
        /// When popup opens sets the width to NAN
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">Event Arguments</param>
        private void popup_Opened(object sender, System.EventArgs e)
        {
            Popup popup = sender as Popup;
            if (popup != null)
            { 
                // Only a popup whose direct child is a Grid is adjusted; any other content keeps
                // its width.
                Grid grid = popup.Child as Grid;
                if (grid?.Children != null)
                {
                    Border border = Utilities.GetDescendantFromType(grid, typeof(Border), false) as Border;
                    if (border != null)
                    {
                        // NaN is the WPF value for automatic size, so the first Border below the
                        // Grid sizes to its content and is not held at a fixed width.
                        border.Width = double.NaN;
                    }
                }
            }
        }

        /// <summary>
        /// Curated Spectrum Selection Changed Event
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">Selection Changed Event Arguments</param>
        private void CuratedSpectrum_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboEditor = sender as XamComboEditor;
            if (comboEditor != null)
            {
                var viewwModel = comboEditor.DataContext as IBrowseViewModel;
                viewwModel?.SetSelectedCuratedSpectrum(comboEditor.SelectedItems);
            }
        }
    }
}

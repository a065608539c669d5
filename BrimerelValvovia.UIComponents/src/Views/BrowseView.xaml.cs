using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Diagnostics;
using BrimerelValvovia.UIComponents.Controls;
using BrimerelValvovia.UIComponents.Events;
using BrimerelValvovia.UIComponents.ViewModels;
using CommonServiceLocator;
using Prism.Commands;
using Prism.Events;
using System.Linq;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Ribbon;
using Infragistics.Windows.DockManager;
using Infragistics.Windows.Editors;
using BrimerelValvovia.UIComponents.Classes;
using BrimerelValvovia.UIComponents.Properties;
using BrimerelValvovia.LibrarySearch;
using Infragistics.Windows.DataPresenter.Events;
using Thermofisher.UIComponents.Classes;
using Record = Infragistics.Windows.DataPresenter.Record;

namespace BrimerelValvovia.UIComponents.Views
{
    /// <summary>
    /// Interaction logic for BrowseView.xaml
    /// </summary>
    public partial class BrowseView
    {
        public static readonly DependencyProperty CurrentCursorProperty =
            DependencyProperty.Register("CurrentCursor", typeof(bool?), typeof(BrowseView),
                new PropertyMetadata(CurrentCursorPropertyChanged));

        public static readonly DependencyProperty CommunicatorMessageProperty =
            DependencyProperty.Register("CommunicatorMessage", typeof(CommunicatorMessage), typeof(BrowseView),
                new PropertyMetadata(CommunicatorMessagePropertyChanged));

        public static readonly DependencyProperty SelectedGridRawProperty =
            DependencyProperty.Register("SelectedGridRaw", typeof(int?), typeof(BrowseView),
                new PropertyMetadata(SelectedGridRawPropertyChanged));

        private readonly IEventAggregator eventAggregator;

        private ICommand browserNavigate;

        /// <summary>
        /// Initializes a new instance of the <see cref="BrowseView"/> class.
        /// </summary>
        public BrowseView()
        {
            // Only the first BrowseView created is registered as the application resource
            // "DataSource"; later instances leave that entry unchanged.
            if (!Application.Current.Resources.Contains("DataSource"))
            {
                Application.Current.Resources.Add("DataSource", this);
            }

            InitializeComponent();
            // The view creates its own view model, which replaces any DataContext inherited from
            // its parent.
            DataContext = new BrowseViewModel();
            this.eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>(); 
            // These subscriptions are the receiving side of the ribbon button clicks that publish
            // the reopen events.
            this.eventAggregator.GetEvent<SpectrumPaneReopenEvent>().Subscribe(ReOpenSpectrumPane);
            this.eventAggregator.GetEvent<MolPaneReopenEvent>().Subscribe(ReOpenMolPane);
        }

        public ICommand BrowserNavigate
        {
            // The command is created on first access and then reused.
            get { return browserNavigate ?? (browserNavigate = new DelegateCommand<object>(NavigateUrl)); }
        }

        public void NavigateUrl(object param)
        {
            // Only absolute, well-formed URI strings are passed to the shell; null, empty or
            // relative values do nothing.
            if (param != null &&
                !string.IsNullOrEmpty(Convert.ToString(param)) &&
                Uri.IsWellFormedUriString(Convert.ToString(param), UriKind.Absolute))
            {
                Process.Start(Convert.ToString(param));
            }
        }

        /// <summary>
        /// Sets the selectedGridRaw.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The value.</param>
        public static void SetSelectedGridRaw(UIElement element, int? value)
        {
            element.SetValue(SelectedGridRawProperty, value);
        }

        /// <summary>
        /// Gets the selectedGridRaw.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns></returns>
        public static int? GetSelectedGridRaw(UIElement element)
        {
            return (int?)element.GetValue(SelectedGridRawProperty);
        }

        /// <summary>
        /// Sets the current cursor.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The value.</param>
        public static void SetCurrentCursor(UIElement element, bool? value)
        {
            element.SetValue(CurrentCursorProperty, value);
        }

        /// <summary>
        /// Gets the current cursor.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns></returns>
        public static bool? GetCurrentCursor(UIElement element)
        {
            return (bool?)element.GetValue(CurrentCursorProperty);
        }

        /// <summary>
        /// Sets the communicator message.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The value.</param>
        public static void SetCommunicatorMessage(UIElement element, CommunicatorMessage value)
        {
            element.SetValue(CommunicatorMessageProperty, value);
        }

        /// <summary>
        /// Gets the communicator message.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns></returns>
        public static CommunicatorMessage GetCommunicatorMessage(UIElement element)
        {
            return (CommunicatorMessage)element.GetValue(CommunicatorMessageProperty);
        }

        private static void CommunicatorMessagePropertyChanged(DependencyObject d,
                                                                DependencyPropertyChangedEventArgs e)
        {
            UserControl userControl = d as UserControl;
            if (userControl != null)
            {
                Communicator communicator = userControl.FindAncestor<Communicator>();
                if (communicator != null)
                {
                    var message = e.NewValue as CommunicatorMessage;
                    if (message != null)
                    {
                        communicator.MessageCommunicator.Message = message.MessageText;
                        communicator.MessageCommunicator.MessageType = message.MessageType;
                    }
                }
            }
        }

        private static void SelectedGridRawPropertyChanged(DependencyObject d,
                                                           DependencyPropertyChangedEventArgs e)
        {
            var browseView = d as BrowseView;
            if (browseView != null)
            {
                // A null value selects nothing; otherwise the number is used as an index into the
                // grid's top-level records.
                var selectedRecordId = e.NewValue as int?;
                if (!selectedRecordId.HasValue)
                {
                    return;
                }

                Record recordToSelect = browseView.RecordsGrid.Records[selectedRecordId.Value];

                // When the selected record has children, the grid scrolls to its last viewable
                // child so that the whole expanded group comes into view.
                if (recordToSelect != null && recordToSelect.HasChildren)
                {
                    browseView.RecordsGrid.BringRecordIntoView(recordToSelect.ViewableChildRecords.Last());
                }
            }
        }

        private static void CurrentCursorPropertyChanged(DependencyObject d,
                                                         DependencyPropertyChangedEventArgs e)
        {
            var newValue = e.NewValue as bool?;
            // Only true shows the wait cursor; false and null both clear the override.
            if (newValue != null && newValue == true)
            {
                Mouse.OverrideCursor = Cursors.Wait;
            }
            else
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
        }

        /// <summary>
        /// Fires when Check Editor IsChecked value Changes and subscribes to fire RecordChecked or RecordUnChecked command.
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event arguments</param>
        private void XamCheckEditor_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var cellEditor = e.OriginalSource as XamCheckEditor;
            // HasValueChanged limits the action to real edits, so the check or uncheck command
            // runs on the active grid item only when the value really changed.
            if (cellEditor != null && cellEditor.HasValueChanged)
            {
                BrowseViewModel viewModel = this.DataContext as BrowseViewModel;
                if (viewModel != null)
                {
                    if (cellEditor.IsChecked == true)
                    {
                        viewModel.RecordChecked.Execute(this.RecordsGrid.ActiveDataItem);
                    }
                    else
                    {
                        viewModel.RecordUnChecked.Execute(this.RecordsGrid.ActiveDataItem);
                    }
                }
            }
        }

        /// <summary>
        /// ReOpen closed spectrum Pane.
        /// </summary>
        /// <param name="visibility"> Visibility of the Pane</param>
        private void ReOpenSpectrumPane(Visibility visibility)
        {
            // The visibility comes from the event payload, which the ribbon publishes as Visible.
            this.libraryspectrumViewer.Visibility = visibility;
        }

        /// <summary>
        /// ReOpen closed mol Pane.
        /// </summary>
        /// <param name="visibility"> Visibility of the Pane</param>
        private void ReOpenMolPane(Visibility visibility)
        {
            this.molViewer.Visibility = visibility;
        }

        /// <summary>
        /// Dock closed Library statistics pane and enable Library statics ribbon.
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">ContentPane Closed event Event args</param>
        private void StatisticsPane_OnClosed(object sender, Infragistics.Windows.DockManager.Events.PaneClosedEventArgs e)
        {
            var browseViewModel = this.DataContext as BrowseViewModel;
            // The statistics ribbon button is enabled again so that the closed pane can be
            // reopened.
            browseViewModel.IsStatisticsEnabled = true;

            // Marking the event handled keeps the close from being processed any further, which
            // leaves the pane available to be shown again through the ribbon.
            e.Handled = true;
        }

        /// <summary>
        /// Dock closed  Maintenance history  pane and enable Maintenance history ribbon.
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">ContentPane Closed event Event args</param>
        private void MaintenancePane_OnClosed(object sender, Infragistics.Windows.DockManager.Events.PaneClosedEventArgs e)
        {
            var browseViewModel = this.DataContext as BrowseViewModel;
            browseViewModel.IsMaintenanceHistoryEnabled = true;

            e.Handled = true;
        }

        /// <summary>
        /// Dock closed Library Spectrum Pane and enable Library Spectrum ribbon.
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">ContentPane Closed event Event args</param>
        private void LibraryspectrumViewer_OnClosed(object sender, Infragistics.Windows.DockManager.Events.PaneClosedEventArgs e)
        {
            var browseViewModel = this.DataContext as BrowseViewModel;
            // Reopens the ribbon path that the spectrum button disabled when it showed this pane.
            browseViewModel.IsLibSpectrumEnabled = true;

            e.Handled = true;
        }

        /// <summary>
        /// Dock closed Mol Pane and enable Mol ribbon.
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">ContentPane Closed event Event args</param>
        private void MolViewer_OnClosed(object sender, Infragistics.Windows.DockManager.Events.PaneClosedEventArgs e)
        {
            var browseViewModel = this.DataContext as BrowseViewModel;
            // Reopens the ribbon path that the mol button disabled when it showed this pane.
            browseViewModel.IsMolStructureEnabled = true;

            e.Handled = true;
        }
    }
}

/*
 * Code-behind for a WPF window with an Infragistics data grid named DeleteRecordsGrid. Each record
 * the grid initializes gets its expanded state toggled.
 */
using System.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;

namespace BrimerelValvovia.UIComponents.Views
{
    /// <summary>
    /// Interaction logic for SpectrumRecordsDeletion.xaml
    /// </summary>
    public partial class SpectrumRecordsDeletion : Window
    {
        public SpectrumRecordsDeletion()
        {
            InitializeComponent();
        }

        private void DeleteRecordsGrid_OnInitializeRecord(object sender, InitializeRecordEventArgs e)
        {
            // A toggle flips the record's current state, so the result depends on whether the
            // record was expanded when the event fired.
            DeleteRecordsGrid.ExecuteCommand(DataPresenterCommands.ToggleRecordIsExpanded, e.Record);
        }
    }
}

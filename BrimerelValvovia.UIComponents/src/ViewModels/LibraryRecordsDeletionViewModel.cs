using MvvmDialogs;
using Prism.Commands;
using Prism.Mvvm;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using BrimerelValvovia.LibrarySearch.SearchAlgorithms;
using BrimerelValvovia.UIComponents.Properties;

namespace BrimerelValvovia.UIComponents.ViewModels
{
    /// <summary>
    /// Inherit the models from Bindable base to set the property changed events.
    /// </summary>
    public class LibraryRecordsDeletionViewModel : BindableBase, IModalDialogViewModel, INotifyPropertyChanged
    {
        #region private parameters

        /// <summary>
        /// Records check status
        /// </summary>
        private List<HmaDatabaseRecord> checkedRecords;

        private bool? dialogResult;

        private bool closeTrigger;

        private IDialogService dialogService;
        #endregion
        #region public parameters

        /// <summary>
        /// common delegate commands used during record checkbox handling
        /// </summary>
        public DelegateCommand<object> RecordChecked { get; set; }
        /// <summary>
        /// common delegate commands used during record checkbox handling
        /// </summary>
        public DelegateCommand<object> RecordUnChecked { get; set; }

        /// <summary>
        /// Command set for delete window
        /// </summary>
        public DelegateCommand DeleteRecordsCommand { get; set; }

        /// <summary>
        /// Command set for delete window
        /// </summary>
        public DelegateCommand HeaderCheckedCommand { get; set; }

        /// <summary>
        /// Command set for delete window
        /// </summary>
        public DelegateCommand HeaderUnCheckedCommand { get; set; }

        /// <summary>
        /// Command set for delete window
        /// </summary>
        public DelegateCommand CancelDeleteCommand { get; set; }

        /// <summary>
        /// Property Handler to close the window
        /// </summary>
        public bool CloseTrigger
        {
            get
            {
                return this.closeTrigger;
            }
            set
            {
                this.SetProperty(ref this.closeTrigger, value, "CloseTrigger");
            }
        }

        /// <summary>
        /// handling Dialog result
        /// </summary>
        public bool? DialogResult
        {
            get
            {
                return this.dialogResult;
            }
            set
            {
                this.dialogResult = value;
            }
        }

        /// <summary>
        /// Temp Records used to handle Header checkbox
        /// </summary>
        private List<HmaDatabaseRecord> tempRecords { get; set; }

        /// <summary>
        /// set the check records
        /// </summary>
        public List<HmaDatabaseRecord> CheckedRecords
        {
            get
            {
                return checkedRecords;
            }
            set
            {
                this.SetProperty(ref this.checkedRecords, value, "CheckedRecords");
            }
        }

        #endregion
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the LibraryRecordsDeletionViewModel class.
        /// </summary>
        /// <param name="dialogService">A dialog service for display dialogs from the view-model.</param>
        public LibraryRecordsDeletionViewModel(IDialogService dialogService)
        {
            //intialize all the necessary variables
            this.Initializeparams();
            this.dialogService = dialogService;
        }
        #endregion
        /// <summary>
        /// Delete Records
        /// </summary>
        private void HandleDeleteRecordsCommand()
        {
            // CheckedRecords must be set before this command runs, because a null list throws
            // here. An empty list counts as nothing selected and shows the warning.
            if (CheckedRecords.All(value => value.IsSelected == false))
            {
                ShowMesage((Resources.DeleteWarning), MessageBoxImage.Warning);
                return;
            }
            // The result is set before the close trigger so the view sees true when the trigger
            // closes it.
            this.DialogResult = true;
            CloseTrigger = true;
        }

        /// <summary>
        ///  Show message depending upon the scenario.
        /// </summary>
        /// <param name="message">message</param>
        /// <param name="image">messagebox image</param>
        private void ShowMesage(string message, MessageBoxImage image)
        {
            dialogService.ShowMessageBox(
                this,
                message,
                Resources.Title,
                MessageBoxButton.OK,
                image,
                MessageBoxResult.None);
        }

        /// <summary>
        /// Cancelled saving the records to delete. 
        /// </summary>
        private void HandleCancelCommand()
        {
            // False, not null, so the caller can tell an explicit cancel apart from a dialog that
            // was never answered.
            this.DialogResult = false;
            this.CloseTrigger = true;
        }
        /// <summary>
        /// Handle the initial setup of delegate commands
        /// </summary>
        private void Initializeparams()
        {
            this.DeleteRecordsCommand = new DelegateCommand(this.HandleDeleteRecordsCommand);
            this.CancelDeleteCommand = new DelegateCommand(this.HandleCancelCommand);
            // The header checkbox commands are made here, but the per-record RecordChecked and
            // RecordUnChecked commands are left null in this class.
            this.HeaderUnCheckedCommand = new DelegateCommand(this.OnHeaderUnChecked);
            this.HeaderCheckedCommand = new DelegateCommand(this.OnHeaderChecked);
        }
        /// <summary>
        /// Sets IsSelected to true for all the listitems when header check box is clicked.
        /// </summary>
        private void OnHeaderChecked()
        {
            // A null list is ignored, so the header checkbox does nothing before records are
            // loaded.
            if (this.CheckedRecords != null)
                this.CheckedRecords.All(x => x.IsSelected = true);
        }

        /// <summary>
        /// Sets IsSelected to false for all the listitems when header check box is clicked.
        /// </summary>
        private void OnHeaderUnChecked()
        {
            // A null list is ignored, the same as when the header is checked.
            if (this.CheckedRecords != null)
            {
                foreach (HmaDatabaseRecord dbRecord in this.CheckedRecords)
                {
                    dbRecord.IsSelected = false;
                }
            }
        }

    }
}

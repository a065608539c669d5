/*
 * Backs the modal dialog that lists ChemSpider hits for a compound edit and hands back the one the
 * user confirms. The caller fills ChemSpiderRecords, the header and the count text, then
 * preselects a row through SelectedChemSpiderResultsRecord. It shows the dialog and afterwards
 * reads SelectedChemSpiderRecord. Both commands set DialogResult to false and CloseTrigger to
 * true, and only the select command copies the highlighted row into SelectedChemSpiderRecord, so
 * that property alone tells a confirm from a cancel.
 */
using System.Collections.Generic;
using MvvmDialogs;
using Prism.Commands;
using Prism.Mvvm;
using BrimerelValvovia.UIComponents.ChemSpider;

namespace BrimerelValvovia.UIComponents.ViewModels
{
    public class CompoundEditChemspiderResultsViewModel : BindableBase, IModalDialogViewModel
    {
        public DelegateCommand CancelDeleteCommand {get; set; }
        public DelegateCommand SelectRecordsCommand {get; set; }
        private List<ChemSpiderResult> chemspiderRecords;
        private string results = string.Empty;
        private bool closeTrigger;
        private string displayedImagePath = string.Empty;
        private IDialogService dialogService;
        /// <summary>
        /// Typed as object so it can hold the highlighted row; the select command casts it to
        /// ChemSpiderResult.
        /// </summary>
        private object selectedChemSpiderResultsRecord;
        private string chemSpiderSearchResultsHeader;
        /// <summary>
        /// Constructor which initializes all win params with commands to be invoked
        /// </summary>
        public CompoundEditChemspiderResultsViewModel(IDialogService dialogService)
        {
            Initializeparams();
            this.dialogService = dialogService;
        }
        /// <summary>
        /// Method which initilazes win params with their commands
        /// </summary>
        private void Initializeparams()
        {
            SelectRecordsCommand = new DelegateCommand(SelectSelectedRecordsCommand);
            CancelDeleteCommand = new DelegateCommand(HandleCancelCommand);
        }
        /// <summary>
        /// Stays null unless the select command runs with a row highlighted; the caller reads it
        /// after the dialog closes.
        /// </summary>
        public ChemSpiderResult SelectedChemSpiderRecord { get; set; }
        /// <summary>
        /// Both commands set this to false, so it does not tell a selection from a cancel.
        /// </summary>
        public bool? DialogResult { get; set; }
        /// <summary>
        /// Replacing the list raises a change notification, but adding items to the current list
        /// does not, so the caller fills the list before the dialog is shown.
        /// </summary>
        public List<ChemSpiderResult> ChemSpiderRecords
        {
            get
            {
                return chemspiderRecords;
            }
            set
            {
                chemspiderRecords = value;
                OnPropertyChanged("ChemSpiderRecords");
            }
        }
        public string ChemSpiderSearchResultsHeader
        {
            get { return chemSpiderSearchResultsHeader; }
            set { SetProperty(ref chemSpiderSearchResultsHeader, value); }
        }
        public string NoofResults
        {
            get { return results; }
            set
            {
                results = value;
                OnPropertyChanged("NoofResults");
            }
        }
        public bool CloseTrigger
        {
            get { return closeTrigger; }
            // SetProperty raises a change only when the value differs, so setting true while it is
            // already true notifies nothing.
            set { SetProperty(ref closeTrigger, value); }
        }
        public object SelectedChemSpiderResultsRecord
        {
            get
            {
                return selectedChemSpiderResultsRecord;
            }
            set
            {
                selectedChemSpiderResultsRecord = value;
                OnPropertyChanged("SelectedChemSpiderResultsRecord");
            }
        }
        private void HandleCancelCommand()
        {
            DialogResult = false;
            CloseTrigger = true;
        }
        /// <summary>
        /// With no row highlighted the dialog still closes, and SelectedChemSpiderRecord keeps its
        /// earlier value, which starts as null.
        /// </summary>
        private void SelectSelectedRecordsCommand()
        {
            var csr = (ChemSpiderResult)SelectedChemSpiderResultsRecord;
            if (csr != null)
            {
                SelectedChemSpiderRecord = csr;
            }
            DialogResult = false;
            CloseTrigger = true;
        }
    }
}

/*
 * Handles the Browse tab's saving, CSV export, search-key lookup, page-offset arithmetic and
 * checkbox selection for library records and their spectra. The checkedRecords list is state
 * shared by these methods: OnHeaderChecked, OnRecordChecked and OnRecordUnChecked add and remove
 * entries by CompoundId. UpdateSelectedRecordsStatistics then recounts the selection and toggles
 * the edit tab, and SaveAsData reads the CheckedRecords property to decide what goes into the new
 * library file. SaveData and SaveAsData save the inline edits first, then write the working
 * database file to disk and refresh the cached compound-class, fragmentation-type and
 * curated-spectrum values. Failures in these methods are caught and shown in the communicator.
 */
namespace BrimerelValvovia.UIComponents.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Data;
    using System.IO;
    using System.Linq;
    using BrimerelValvovia.LibrarySearch.SearchAlgorithms;
    using BrimerelValvovia.UIComponents.BaseClasses;
    using BrimerelValvovia.UIComponents.Classes;
    using BrimerelValvovia.UIComponents.Controls;
    using BrimerelValvovia.UIComponents.Events;
    using BrimerelValvovia.UIComponents.Interface;
    using BrimerelValvovia.UIComponents.Properties;
    using BrimerelValvovia.UIComponents.Views;

    /// <summary>
    ///  Defines view model for Browse tab.
    /// </summary>
    public partial class BrowseViewModel : BaseViewModel, IBrowseViewModel, IDataErrorInfo
    {
        #region Private Methods

        /// <summary>
        /// Method to Export selected rows to CSV.
        /// </summary>
        /// <param name="selectedRows"></param>
        /// <param name="fileName"></param>
        private void ExportToCSV(IList<HmaDatabaseRecord> selectedRows, string fileName)
        {
            // ShowDialog blocks until the user closes the export dialog, so the wait cursor only
            // appears once the options are chosen and the export itself runs.
            ExportCSVDialog exportCSVDialog = new ExportCSVDialog();
            exportCSVDialog.ShowDialog();
            this.IsWaitCursor = true;
            ExportCSVDialogViewModel viewModel = (ExportCSVDialogViewModel)exportCSVDialog.DataContext;
            if (viewModel != null)
            {
                var responseDialog = viewModel.DialogResult;
                // Export runs only when the dialog's result is true; a cancelled or unset result
                // (false or null) skips straight to clearing the wait cursor, with no message.
                if (responseDialog.HasValue && responseDialog == true)
                {
                    try
                    {
                        // An empty selection writes no file and shows no message.
                        if (selectedRows.Any())
                        {
                            // The table layout depends on the peak count chosen in the dialog, and
                            // the rows are filled from selectedRows using the same dialog view
                            // model before the table is written to fileName.
                            DataTable dt = DatabaseHelper.CreateDataTableToGenerateCSV(viewModel.NumberOfPeaks);
                            DatabaseHelper.FillDataForCSVExport(dt, selectedRows, viewModel);
                            dt.ToCSV(fileName);
                            this.DisplayInfoMsgInCommunicator("Successfully exported " + fileName);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors while building or writing the CSV are reported here, and the
                        // method then still reaches the cursor reset below.
                        this.DisplayErrorMsgInCommunicator(ex.Message);
                    }
                }
            }

            this.IsWaitCursor = false;
        }

        /// <summary>
        /// Finds the column which needs to be filtered and sets the search key of that column.
        /// </summary>
        /// <returns>The search key value.</returns>
        private SearchKey SetSearchKey()
        {
            // Matches the displayed field name against resource strings in order, and the first
            // match wins; a field that matches none returns SearchKey.Unknown.
            SearchKey searchKey = SearchKey.Unknown;
            if (this.SelectedField == Resources.MaintDraw_RecordGrid_Compound)
            {
                searchKey = SearchKey.Compound;
            }
            else if (this.SelectedField == Resources.MaintDraw_RecordGrid_CompoundClass)
            {
                searchKey = SearchKey.CompoundClass;
            }
            else if (this.SelectedField == Resources.MaintDraw_RecordGrid_Precursormz)
            {
                searchKey = SearchKey.PrecursorMz;
            }
            else if (this.SelectedField == Resources.PrecursorMassRange)
            {
                // Both the precursor m/z column and the precursor mass range entry give the same
                // key, so the two are searched on the same column.
                searchKey = SearchKey.PrecursorMz;
            }
            else if (this.SelectedField == Resources.MaintDraw_RecordGrid_Formula)
            {
                searchKey = SearchKey.Formula;
            }
            else if (this.SelectedField == Resources.MaintDraw_RecordGrid_Filter)
            {
                searchKey = SearchKey.Filter;
            }
            else if (this.SelectedField == Resources.MaintDraw_RecordGrid_PeptideSequence.Replace(" ", string.Empty))
            {
                // The resource text has its spaces removed before the comparison, so SelectedField
                // must hold the name without spaces to reach this key.
                searchKey = SearchKey.PeptideSequence;
            }

            return searchKey;
        }

        /// <summary>
        /// Save Command for Browse Grid
        /// </summary>
        private void SaveData()
        {
            try
            {
                // If the inline edits cannot be saved, nothing is copied and the cached values are
                // not refreshed.
                if (SaveInlineEditedChanges())
                {
                    // Both paths must be set and the working file must exist. Otherwise no copy is
                    // made and the dirty and new-library flags stay as they are, though the cached
                    // values below are still refreshed.
                    if (!string.IsNullOrEmpty(this.DataBaseFile) && !string.IsNullOrEmpty(this.OriginalDataBaseFilePath) && System.IO.File.Exists(this.DataBaseFile))
                    {
                        //If original file doesn't exist, then add the exists file to recent libraries
                        if (!File.Exists(this.OriginalDataBaseFilePath))
                        {
                            // This is checked before the copy, because the copy creates the
                            // original file and the check would then always pass.
                            this.UpdateRecentDbFiles(new RecentFileEntry { FileName = System.IO.Path.GetFileName(this.OriginalDataBaseFilePath), Directory = this.OriginalDataBaseFilePath });
                        }

                        // The working file overwrites the original path, so the saved library is a
                        // full copy of the working database.
                        System.IO.File.Copy(this.DataBaseFile, this.OriginalDataBaseFilePath, true);

                        this.IsDatabaseDirty = false;
                        this.IsNewLibrary = false;
                    }

                    // The cached compound classes, fragmentation types and curated spectra are
                    // refreshed after every successful inline save, whether or not a file was
                    // copied.
                    this.tempCompoundCollection = this.GetCompoundClasses();
                    this.tempfragmentationType = this.GetFragmentationType();
                    this.tempCuratedSpectrum = this.GetCuratedSpectrum();
                }
            }
            catch (Exception ex)
            {
                this.DisplayErrorMsgInCommunicator(ex.Message);
            }
        }

        /// <summary>
        /// Save As Command for Browse Grid
        /// </summary>
        private void SaveAsData()
        {
            try
            {
                // Save As stops when saving the inline edits fails, as SaveData does.
                if (!this.SaveInlineEditedChanges())
                {
                    return;
                }
                // The dialog asks before overwriting an existing file and lists only .db files.
                System.Windows.Forms.SaveFileDialog saveDialog = new System.Windows.Forms.SaveFileDialog { CreatePrompt = false, OverwritePrompt = true, CheckFileExists = false, CheckPathExists = false };
                saveDialog.Filter = "Database file (*.db)|*.db";
                if (saveDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string fileMerge = saveDialog.FileName;
                    this.IsWaitCursor = true;
                    //filter records with isselected spectrum
                    if (this.CheckedRecords == null || this.CheckedRecords.Count() == 0 || this.ReadOnly)
                    {
                        // This branch is taken when nothing is checked or the library is
                        // read-only. In read-only mode the checked records are ignored and, as
                        // !ReadOnly fails here, the whole working file is copied.
                        if (this.IsFindClicked && !this.ReadOnly)
                        {
                            // If a find was run but the filter list is null or empty, nothing is
                            // written to the chosen file, and the reload below still runs against
                            // it.
                            if (this.MultiFilterClassList != null && this.MultiFilterClassList.Count > 0)
                            {
                                var myFilterList = this.PopulateFilters(this.MultiFilterClassList.ToList());
                                this.dbSearch.DoFilterSearch(myFilterList, fileMerge);
                            }
                        }
                        else
                        {
                            // With no find active, the new library is a straight copy of the whole
                            // working database.
                            System.IO.File.Copy(this.DataBaseFile, fileMerge, true);
                        }
                    }
                    else if (this.CheckedRecords != null && this.CheckedRecords.Count > 0)
                    {
                        // Each checked record goes into the new library carrying only its selected
                        // spectra.
                        List<HmaDatabaseRecord> checkedRecordsMerge = new List<HmaDatabaseRecord>();
                        HmaDatabaseRecord compound = null;
                        ObservableCollection<HmaSpectrumData> spectrumDataCollection = null;

                        foreach (var item in this.CheckedRecords)
                        {
                            // The record starts with its own collection; a record with no spectra
                            // (null or empty) keeps it unchanged.
                            spectrumDataCollection = item.SpectrumData;
                            if (item.SpectrumData != null && item.SpectrumData.Count > 0)
                            {
                                // The collection is rebuilt only for records that have spectra. A
                                // record with none keeps its own collection.
                                spectrumDataCollection = new ObservableCollection<HmaSpectrumData>();
                                foreach (var specdata in item.SpectrumData.Where(specdata => specdata.IsSelected == true))
                                {
                                    spectrumDataCollection.Add(specdata);
                                }
                            }

                            // compound is the same object as item, so this assignment replaces the
                            // checked record's own SpectrumData. After Save As, that record holds
                            // only its selected spectra.
                            compound = item;
                            compound.SpectrumData = spectrumDataCollection;

                            checkedRecordsMerge.Add(compound);
                        }

                        // Records are written in ascending CompoundId order, whatever order they
                        // were checked in.
                        var sortedRords = checkedRecordsMerge.OrderBy(o => o.CompoundId).ToList();
                        this.dbSearch.SaveCheckedRecordsAsNewLibrary(fileMerge, sortedRords);
                    }
                    else
                    {
                        if (this.IsFindClicked)
                        {
                            var myFilterList = this.PopulateFilters(this.MultiFilterClassList.ToList());
                            this.dbSearch.DoFilterSearch(myFilterList, fileMerge);
                        }
                    }

                    // After the file is written, the view is reset: the dirty flag is cleared, the
                    // first page size is chosen, the library paging is reinitialised and the
                    // drawers are loaded from the new file. The current page becomes 1 if there is
                    // any page, or 0 if there is none.
                    this.IsDatabaseDirty = false;
                    this.SelectedPageSize = this.PageSizes[0];
                    this.LibraryLoadPageInitialization();
                    this.InitializeDrawers(fileMerge);
                    this.CurrentPageNumber = this.TotalPage != 0 ? 1 : 0;
                    this.SetPageNumber();
                    this.IsWaitCursor = false;
                    if (this.eventAggregator != null)
                    {
                        // The header is read from OriginalDataBaseFilePath after
                        // InitializeDrawers(fileMerge) has run, and a workspace event with the
                        // value 1 is then published.
                        this.TabHeader = Path.GetFileNameWithoutExtension(this.OriginalDataBaseFilePath);
                        this.eventAggregator.GetEvent<AddWorkSpaceEvent>().Publish(1);
                    }
                }

                // These cached values are refreshed even when the file dialog was cancelled.
                this.tempCompoundCollection = this.GetCompoundClasses();
                this.tempfragmentationType = this.GetFragmentationType();
                this.tempCuratedSpectrum = this.GetCuratedSpectrum();
            }
            catch (Exception ex)
            {
                // The wait cursor was set once a file was chosen, so it is cleared before the
                // error is shown.
                this.IsWaitCursor = false;
                this.DisplayErrorMsgInCommunicator(ex.Message);
            }
        }

        /// <summary>
        /// Determines if Save As database can be performed
        /// </summary>
        public bool CanSaveAsDataExecute()
        {
            // Save As is enabled only while a working database file path is set.
            if (string.IsNullOrEmpty(this.DataBaseFile))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Calculates the page off set for skip top records
        /// </summary>
        /// <param name="pageSize"> Page Size from UI</param>
        /// <param name="control"> name of the control invoking the method </param>
        private void PaginationOffsetCalculation(string pageSize, string control)
        {
            // control is the name of the pager action ("First", "Previous", "Next" or "Last"). Any
            // other value is treated as a typed page number and clamped below.
            if (control == "First")
            {
                this.OffSet = 0;
                return;
            }

            if (control == "Previous")
            {
                // Previous and Next use the same formula, so the caller must already have moved
                // CurrentPageNumber. For example, page 3 with PageSize 20 gives OffSet 40.
                this.OffSet = (this.CurrentPageNumber - 1) * this.PageSize;
                return;
            }

            if (control == "Next")
            {
                this.OffSet = (this.CurrentPageNumber - 1) * this.PageSize;
                return;
            }

            if (control == "Last")
            {
                // This finds the zero-based index of the last page and needs a non-zero PageSize.
                // With 45 compounds and PageSize 20, 45 % 20 = 5, so the index is 45 / 20 = 2 and
                // OffSet is 40. With 40 compounds, 40 % 20 = 0, so the index is 40 / 20 - 1 = 1
                // and OffSet is 20.
                int totalCompound = this.TotalCompound % this.PageSize != 0 ? this.TotalCompound / this.PageSize : this.TotalCompound / this.PageSize - 1;
                this.OffSet = totalCompound * this.PageSize;
                return;
            }

            // A typed page number above TotalPage is pulled down to the last page. One below 1 is
            // raised to 1, but only when there are pages.
            if (this.CurrentPageNumber > this.TotalPage)
            {
                this.CurrentPageNumber = this.TotalPage;
            }
            else if (this.CurrentPageNumber < 1 && this.TotalPage > 0)
            {
                this.CurrentPageNumber = 1;
            }

            this.OffSet = (this.CurrentPageNumber - 1) * this.PageSize;
        }

        // Method to Open New Library File
        private void OpenLibraryFile()
        {
            try
            {
                // Pending changes are checked before the library is opened, so edits to the
                // current library are dealt with first.
                this.CheckIfChangesToBeSaved();
                this.OpenLibrary(false);
            }
            catch (Exception ex)
            {
                this.DisplayErrorMsgInCommunicator(ex.Message);
            }
        }
        private void ClosePopup()
        {
            this.CloseTrigger = true;
        }

        /// <summary>
        /// Event to handle when hearder is checked 
        /// This event is fired when master check box header is checked.
        /// </summary>
        private void OnHeaderChecked()
        {
            try
            {
                // Ignored while paging is in progress, so a page change does not select every
                // record on the new page.
                if (this.LibraryCollection != null && !this.paginationIsActive)
                {
                    // All is used as a loop here: each lambda returns true, so All never stops
                    // early and every record, and then every spectrum, is marked selected.
                    this.LibraryCollection.All(x => { x.IsSelected = true; return true; });
                    this.LibraryCollection.All(c => c.SpectrumData.All(x => { x.IsSelected = true; return true; }));
                    if (this.checkedRecords == null)
                    {
                        this.checkedRecords = new List<HmaDatabaseRecord>();
                    }

                    foreach (var item in this.LibraryCollection)
                    {
                        // Records are added only when their CompoundId is not already present, so
                        // records checked on other pages stay in the list and none is added twice.
                        if (!this.checkedRecords.Any(x => x.CompoundId == item.CompoundId))
                        {
                            this.checkedRecords.Add(item);
                        }
                    }

                    this.UpdateSelectedRecordsStatistics();
                    this.IsHeaderChecked = true;
                    if (this.CheckedRecords.Count > 0 && this.IsCompoundTab)
                    {
                        // The work-area tab text names the compound of the last entry in
                        // CheckedRecords.
                        string tabHeader = @"Compound tab and other functions apply to " + this.CheckedRecords[this.CheckedRecords.Count - 1].Compound;
                        this.eventAggregator.GetEvent<WorkAreaSelectedTabChangeEvent>().Publish(tabHeader);
                    }
                }
            }
            catch (Exception ex)
            {
                this.DisplayErrorMsgInCommunicator(ex.Message);
            }
        }

        private void UpdateSelectedRecordsStatistics()
        {
            // The null check is on the checkedRecords field, while the counts are read from the
            // CheckedRecords property.
            if (this.checkedRecords != null)
            {
                this.TotalSelectedCompound = this.CheckedRecords.Count;
                int count = 0;
                foreach (HmaDatabaseRecord item in this.CheckedRecords)
                {
                    if (item.SpectrumData != null && item.SpectrumData.Count > 0)
                    {
                        // Only selected spectra are counted. For example, two checked records, one
                        // with three spectra of which two are selected and one with none, give 2
                        // compounds and 2 spectra.
                        count += item.SpectrumData.Where(x => x.IsSelected).Count();
                    }
                }

                this.TotalSelectedSpectra = count;
                // The edit tab is shown once, when the first compound is selected, and
                // isEditVisible stops repeat events. The hide event is published every time the
                // count is zero.
                if (this.TotalSelectedCompound > 0 && !this.isEditVisible)
                {
                    this.eventAggregator.GetEvent<SetEditTabVisibilityEvent>().Publish(true);
                    this.isEditVisible = true;
                }
                else if (this.TotalSelectedCompound == 0)
                {
                    this.eventAggregator.GetEvent<SetEditTabVisibilityEvent>().Publish(false);
                    this.isEditVisible = false;
                }
            }
        }

        /// <summary>
        /// To send the communicator message which is to be displayed in the communicator control.
        /// </summary>
        /// <param name="message">The message which has to be communicated.</param>
        private void DisplayErrorMsgInCommunicator(string message)
        {
            // Showing an error also clears the wait cursor, so callers do not need their own
            // reset.
            this.Message = new CommunicatorMessage { MessageText = message, MessageType = CommunicatorMessageType.Error };
            this.IsWaitCursor = false;
        }

        private void DisplayInfoMsgInCommunicator(string message)
        {
            // Information messages leave the wait cursor as it is.
            this.Message = new CommunicatorMessage { MessageText = message, MessageType = CommunicatorMessageType.Information };
        }

        /// <summary>
        /// Event to handle when Record is checked
        /// This event is fired only when a check box on a row is checked.
        /// </summary>
        /// <param name="param">Param is the selected record </param>
        private void OnRecordChecked(object param)
        {
            try
            {
                // Nothing happens unless isRecordCheckedRaised is set.
                if (isRecordCheckedRaised)
                {
                    if (param != null)
                    {
                        if (param is HmaDatabaseRecord record)
                        {
                            record.IsSelected = true;
                            if (this.checkedRecords == null)
                            {
                                this.checkedRecords = new List<HmaDatabaseRecord>();
                            }

                            // Both branches add the record only when its CompoundId is not already
                            // in the list; an empty list simply skips the lookup.
                            if (this.checkedRecords.Count > 0)
                            {
                                if (!this.checkedRecords.Any(x => x.CompoundId == record.CompoundId))
                                {
                                    this.checkedRecords.Add(record);
                                }
                            }
                            else
                            {
                                this.checkedRecords.Add(record);
                            }

                            // Spectrum selection is applied to the record instance in
                            // LibraryCollection and also to every checked entry with the same
                            // CompoundId, since the stored entry may be an earlier instance of
                            // that compound.
                            var matchedRecord = this.LibraryCollection.Where(x => x.CompoundId == record.CompoundId).FirstOrDefault();
                            if (matchedRecord != null && matchedRecord.SpectrumData != null)
                            {
                                matchedRecord.SpectrumData.All(x => { x.IsSelected = true; return true; });
                                foreach (var matchedCheckedRecord in this.checkedRecords)
                                {
                                    if (matchedCheckedRecord.CompoundId == matchedRecord.CompoundId)
                                    {
                                        matchedCheckedRecord.SpectrumData.All(x => { x.IsSelected = true; return true; });
                                    }
                                }
                            }
                        }
                        else
                        {
                            //Spectral record has been selected. Mark that as selected. Also mark the parent record as selected.
                            HmaSpectrumData spectrumRecord = param as HmaSpectrumData;
                            HmaDatabaseRecord parentCompound = null;
                            if (spectrumRecord != null)
                            {
                                // A checked spectrum also selects its parent compound.
                                spectrumRecord.IsSelected = true;
                                // The parent is looked up only in LibraryCollection by the
                                // spectrum's CompoundID. If it is not there, nothing is added to
                                // the checked list.
                                parentCompound = this.LibraryCollection.Where(x => x.CompoundId == spectrumRecord.CompoundID).FirstOrDefault();
                                if (parentCompound != null)
                                {
                                    parentCompound.IsSelected = true;
                                    this.checkedRecords = this.checkedRecords ?? new List<HmaDatabaseRecord>();
                                    //Checkedrecord here will be same parent if the parent is checked already previously
                                    if (this.checkedRecords.Count > 0)
                                    {
                                        if (this.checkedRecords.Any(x => x.CompoundId == spectrumRecord.CompoundID))
                                        {
                                            // The existing entry for this compound is removed and
                                            // the current parent instance is added at the end.
                                            // This keeps one entry per compound and makes it the
                                            // last one, which the tab text below uses.
                                            this.checkedRecords.RemoveAt(this.checkedRecords.FindIndex(x => x.CompoundId == parentCompound.CompoundId));
                                        }
                                    }

                                    this.checkedRecords.Add(parentCompound);
                                }
                            }
                        }

                        this.UpdateSelectedRecordsStatistics();
                        this.SelectedItemChanged(param);

                        // The tab text always names the compound most recently added to or moved
                        // to the end of CheckedRecords.
                        if (this.CheckedRecords.Count > 0 && this.IsCompoundTab)
                        {
                            string tabHeader = @"Compound tab and other functions apply to " + this.CheckedRecords[this.CheckedRecords.Count - 1].Compound;
                            this.eventAggregator.GetEvent<WorkAreaSelectedTabChangeEvent>().Publish(tabHeader);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.DisplayErrorMsgInCommunicator(ex.Message);
            }
        }

        /// <summary>
        /// Event to handle when Record is unchecked
        /// This event is fired only when a check box on a row is unchecked.
        /// </summary>
        /// <param name="param">Param is the selected record </param>
        private void OnRecordUnChecked(object param)
        {
            try
            {
                if (isRecordCheckedRaised)
                {
                    if (param != null)
                    {
                        if (param is HmaDatabaseRecord record)
                        {
                            // Only the first entry with this CompoundId is removed.
                            if (this.checkedRecords != null && this.checkedRecords.Count > 0 && this.checkedRecords.Any(x => x.CompoundId == record.CompoundId))
                            {
                                this.checkedRecords.RemoveAt(this.checkedRecords.FindIndex(x => x.CompoundId == record.CompoundId));
                            }

                            var matchedRecord = this.LibraryCollection.Where(x => x.CompoundId == record.CompoundId).FirstOrDefault();
                            if (matchedRecord != null)
                            {
                                matchedRecord.IsSelected = false;
                                // Unchecking a compound also clears the current record selections.
                                this.SelectedRecord = null;
                                this.SelectedLibraryRecord = null;
                                if (matchedRecord != null && matchedRecord.SpectrumData != null)
                                {
                                    matchedRecord.SpectrumData.All(x => { x.IsSelected = false; return true; });
                                }

                                // Any remaining checked entries with the same CompoundId get their
                                // spectra deselected as well.
                                foreach (var item in this.checkedRecords)
                                {
                                    if (item.CompoundId == matchedRecord.CompoundId)
                                    {
                                        item.SpectrumData.All(x => { x.IsSelected = false; return true; });
                                    }
                                }
                            }
                        }
                        else
                        {
                            HmaSpectrumData spectrumRecord = param as HmaSpectrumData;
                            HmaDatabaseRecord parentCompound = null;
                            if (spectrumRecord != null)
                            {
                                spectrumRecord.IsSelected = false;
                                parentCompound = this.LibraryCollection.Where(x => x.CompoundId == spectrumRecord.CompoundID).FirstOrDefault();
                                // The parent's state is re-evaluated only when it is currently
                                // selected.
                                if (parentCompound != null && parentCompound.IsSelected == true)
                                {
                                    var parentcollapse = false;
                                    // The loop ends with parentcollapse true as soon as any
                                    // spectrum is still selected. For example, with spectra A and
                                    // B both selected, unchecking A leaves B selected and the
                                    // parent stays checked; unchecking B then leaves none, so the
                                    // parent is unchecked.
                                    foreach (var specRecords in parentCompound.SpectrumData)
                                    {
                                        if (specRecords.IsSelected == false)
                                        {
                                            parentcollapse = false;
                                        }
                                        else
                                        {
                                            parentcollapse = true;
                                            break;
                                        }
                                    }

                                    // Once no spectrum of the parent remains selected, the parent
                                    // is deselected and its entry is removed from the checked
                                    // list.
                                    if (!parentcollapse)
                                    {
                                        parentCompound.IsSelected = false;
                                        //Checkedrecord here will be same parent if the parent is checked already previously
                                        if (this.checkedRecords.Count > 0)
                                        {
                                            if (this.checkedRecords.Any(x => x.CompoundId == spectrumRecord.CompoundID))
                                            {
                                                this.checkedRecords.RemoveAt(this.checkedRecords.FindIndex(x => x.CompoundId == parentCompound.CompoundId));
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The header checkbox is cleared once no records remain checked.
                        if (this.checkedRecords == null || this.checkedRecords.Count == 0)
                        {
                            this.IsHeaderChecked = false;
                        }

                        this.UpdateSelectedRecordsStatistics();
                        this.SelectedItemChanged(param);
                        // With records still checked, the tab text names the last one; with none
                        // left, it shows the prompt to select a compound.
                        if (this.CheckedRecords.Count > 0 && this.IsCompoundTab)
                        {
                            string tabHeader = @"Compound tab and other functions apply to " + this.CheckedRecords[this.CheckedRecords.Count - 1].Compound;
                            this.eventAggregator.GetEvent<WorkAreaSelectedTabChangeEvent>().Publish(tabHeader);
                        }
                        else if (this.CheckedRecords.Count == 0 && this.IsCompoundTab)
                        {
                            string tabHeader = @"Compound tab is used to edit library records. Select a compound to continue.";
                            this.eventAggregator.GetEvent<WorkAreaSelectedTabChangeEvent>().Publish(tabHeader);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.DisplayErrorMsgInCommunicator(ex.Message);
            }
        }
        #endregion Private Methods
    }
}

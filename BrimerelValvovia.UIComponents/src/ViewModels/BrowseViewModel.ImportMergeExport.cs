/*
 * Runs the browse view's filtered paging, importing, merging, deleting, scan averaging and
 * exporting. Most commands follow the same sequence: a modal dialog collects input, dbSearch or an
 * ImportExport object acts on the database, and then the view resets. That reset is either
 * CurrentPageNumber plus SetPageNumber or UpdateCurrentPage, and it sets IsDatabaseDirty. The
 * members share the checkedRecords list, LibraryCollection, the TotalCompound and TotalPage
 * counters, IsWaitCursor, and the _indicator control with its hosting progressIndicatorWindow.
 * Import progress travels through the ProcessOnReading event. HandleImportCommand_BuildTabOpen
 * attaches ProgressOnImport to that event, and ProgressOnImport creates the progress window on the
 * first event that finds the indicator hidden.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.LibrarySearch;
using BrimerelValvovia.LibrarySearch.SearchAlgorithms;
using BrimerelValvovia.LibrarySearch.SearchCore;
using BrimerelValvovia.UIComponents.BaseClasses;
using BrimerelValvovia.UIComponents.Classes;
using BrimerelValvovia.UIComponents.Controls;
using BrimerelValvovia.UIComponents.Events;
using BrimerelValvovia.UIComponents.Properties;
using Forms = System.Windows.Forms;

namespace BrimerelValvovia.UIComponents.ViewModels
{
    public partial class BrowseViewModel : BaseViewModel, BrimerelValvovia.UIComponents.Interface.IBrowseViewModel, IDataErrorInfo
    {
        #region Private Methods

        /// <summary>
        /// Runs the multi-filter search for the current page and makes the first hit the selected
        /// record, with its structure, plot title and graphic scan. With no filter rows selected,
        /// it falls back to listing the whole database. The wait cursor is raised around both
        /// paths.
        /// </summary>
        private void DisplayMutiFilterData(List<MultiFilterClass> multiFilterClassList, bool recalculateTotalCompoundNo)
        {
            if (recalculateTotalCompoundNo)
            {
                int selectedFilterCount = multiFilterClassList.Where(x => x.SelectedFilter).ToList().Count();
                // The two counts together count the selected filter rows that carry no value. A
                // class or fragmentation row is blank when it has no combobox item, and a
                // compound, formula, filter or peptide row is blank when FilterValue1 is empty.
                // When every selected row is blank, the total reverts to the database-wide count.
                // Example: three selected rows, one class row with no item and two empty formula
                // rows, give 1 + 2 = 3, so the total resets. If one formula row holds text, the
                // sum is 2 against 3 and the total is kept. Zero selected rows also reset, since 0
                // equals 0.
                if ((multiFilterClassList.Where(x => x.SelectedFilter).ToList().Count(x => (x.SelectedFilterCategory == Resources.MaintDraw_RecordGrid_CompoundClass || x.SelectedFilterCategory == Resources.MaintDraw_RecordGrid_FragmentationMode) && x.SelectedComboboxItem == null) +
                    multiFilterClassList.Where(x => x.SelectedFilter).ToList().Count(x => x.SelectedFilterCategory == Resources.MaintDraw_RecordGrid_Compound && string.IsNullOrEmpty(x.FilterValue1) ||
                                                                                   x.SelectedFilterCategory == Resources.MaintDraw_RecordGrid_Formula && string.IsNullOrEmpty(x.FilterValue1) ||
                                                                                   x.SelectedFilterCategory == Resources.MaintDraw_RecordGrid_Filter && string.IsNullOrEmpty(x.FilterValue1) ||
                                                                                   x.SelectedFilterCategory == Resources.MaintDraw_RecordGrid_PeptideSequence && string.IsNullOrEmpty(x.FilterValue1)
                                                                                   )) == selectedFilterCount)
                {
                    TotalCompound = LibrarySearchDB.TotalCompound;
                }
            }

            // When IsNumeric is false, the fetch limit becomes the whole TotalCompound count
            // instead of a user-entered number.
            if (!IsNumeric)
            {
                Limit = TotalCompound;
            }

            // The page label only carries the denominator, for example "/7" when TotalPage is 7.
            PageNumber = "/" + TotalPage;

            if (dbSearch != null)
            {
                // No selected filter rows means unfiltered browsing, so the method returns early
                // and the filtered search below is skipped.
                if (multiFilterClassList.Count(x => x.SelectedFilter) == 0)
                {

                    IsWaitCursor = true;
                    this.DisplayAllEntriesInDatabase(false);
                    IsWaitCursor = false;
                    return;
                }

                this.IsWaitCursor = true;

                Filters filters = this.PopulateFilters(multiFilterClassList);

                // LibraryCollection is replaced only when DoSearch reports success; otherwise the
                // previous collection stays in place.
                if (this.dbSearch.DoSearch(this.DataBaseFile, 10, this.Limit, this.OffSet, filters))
                {
                    this.LibraryCollection = this.dbSearch.FetchFindXamGrid();

                    if (LibraryCollection != null && LibraryCollection.Count > 0)
                    {
                        // Records whose Synonyms text contains "System.Byte[]" have Synonyms
                        // cleared. The isDisplayAllEntriesInDatabaseCalled flag is true only for
                        // the duration of each assignment.
                        var record = LibraryCollection.Where(x => x.Synonyms.Contains("System.Byte[]")).Select(x => x);
                        if (record.Count() > 0)
                        {
                            foreach (var item in record)
                            {
                                this.isDisplayAllEntriesInDatabaseCalled = true;
                                item.Synonyms = null;
                                this.isDisplayAllEntriesInDatabaseCalled = false;
                            }
                        }

                        // The first record drives the detail panes. Its SpectrumData must hold at
                        // least one entry, or the plot title lookup throws and the catch-free
                        // method fails.
                        this.HasData = true;
                        IsNoRecordsLabelVisible = false;
                        this.SelectedLibraryRecord = LibraryCollection[0];
                        SelectedRecord = LibraryCollection[0];
                        this.DisplayMolecularStructure(SelectedRecord.Structure);
                        this.CurrentHeader = this.CreatePlotTitles(SelectedRecord.SpectrumData[0]);
                        CurrentGraphicScan = this.CreateGraphicsScanFromRecord(SelectedRecord);
                    }
                }
                // Selection marks are cleared on every record and spectrum after each filtered
                // search, whether or not the search succeeded.
                UpdateRecordSelection(isChecked:false);

                // A page count of zero overrides the earlier HasData setting. It switches the view
                // to the no-records label and blanks the structure and plot.
                if (this.TotalPage == 0)
                {
                    this.HasData = false;
                    this.IsNoSpectrumLabelVisible = false;
                    this.IsNoRecordsLabelVisible = true;
                    DisplayMolecularStructure(string.Empty);
                    this.CurrentGraphicScan = null;
                }
                this.IsWaitCursor = false;
            }
        }

        /// <summary>
        /// Turns a tolerance into a symmetric mass window around precursorMass. The delta depends
        /// on the ToleranceTypeValues index: index 0 uses the tolerance as is, index 1 uses one
        /// thousandth of it, and index 2 uses parts per million of the precursor mass. Any other
        /// mode string keeps the default delta of 0.01. Example: precursor 500, tolerance 10 with
        /// index 2 gives delta 500 × 10 × 0.000001 = 0.005, so the window is 499.995 to 500.005.
        /// Index 1 with tolerance 5 also gives 0.005.
        /// </summary>
        private void GetPrecursorMassForToleranceType(double precursorMass, double tolerance, string toleranceMode, out double lowMass, out double highMass)
        {
            double delta = 0.01;

            if (toleranceMode == ToleranceTypeValues[0])
            {
                delta = tolerance;
            }
            else if (toleranceMode == ToleranceTypeValues[1])
            {
                delta = tolerance * 0.001;
            }
            else if (toleranceMode == ToleranceTypeValues[2])
            {
                delta = (precursorMass * tolerance) * 0.000001;
            }

            lowMass = precursorMass - delta;
            highMass = precursorMass + delta;
        }

        /// <summary>
        /// Sets one selection value on every record and on every spectrum inside it. A null
        /// collection is ignored.
        /// </summary>
        private void UpdateRecordSelection(bool isChecked)
        {
            if (LibraryCollection is null)
            {
                return;
            }

            foreach (var recordItem in LibraryCollection)
            {
                recordItem.IsSelected = isChecked;

                foreach (var spectrumItem in recordItem.SpectrumData)
                {
                    spectrumItem.IsSelected = isChecked;
                }
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Handles ProcessOnReading during import. While _indicator is hidden, the handler builds a
        /// borderless, topmost, centred window around it and shows it. Later events only update the
        /// bar, so whoever closes the window must also hide the indicator for the next import to
        /// get a new window. Maximum is refreshed on every event. The action picks the message
        /// format: Import reads, Validate validates, Save imports. Any other action only updates
        /// Maximum.
        /// </summary>
        private void ProgressOnImport(object sender, ProgressBarEvents progressEvent)
        {
            if (this._indicator.Visibility != Visibility.Visible)
            {
                progressIndicatorWindow = new Window
                {
                    Title = BrimerelValvovia.UIComponents.Properties.Resources.ProgressIndicator,
                    Topmost = true,
                    WindowState = WindowState.Normal,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    ShowInTaskbar = false,
                    ResizeMode = ResizeMode.NoResize,
                    WindowStyle = WindowStyle.None,
                    Content = this._indicator,
                    Width = 350,
                    Height = 100
                };

                this._indicator.Visibility = Visibility.Visible;
                progressIndicatorWindow.Show();
            }

            this._indicator.Maximum = progressEvent.MaximumEntries;

            switch (progressEvent.Action)
            {
                case ImportAction.Import:
                    this._indicator.Process(string.Format(UIComponents.Properties.Resources.ReadEntries, progressEvent.Entry, progressEvent.MaximumEntries), progressEvent.Entry);
                    break;
                case ImportAction.Validate:
                    this._indicator.Process(string.Format(UIComponents.Properties.Resources.ValidateEntries, progressEvent.Entry, progressEvent.MaximumEntries), progressEvent.Entry);
                    break;
                case ImportAction.Save:
                    this._indicator.Process(string.Format(UIComponents.Properties.Resources.ImportEntries, progressEvent.Entry, progressEvent.MaximumEntries), progressEvent.Entry);
                    break;
                default:
                    break;
            }
        }

        #endregion
        #region Command Handlers

        /// <summary>
        /// An open build tab imports files straight into the current database; otherwise the Import
        /// dialog produces a library that replaces the current one.
        /// </summary>
        private void HandleImportCommand()
        {
            if (this.IsBuildTabOpen)
            {
                this.HandleImportCommand_BuildTabOpen();
            }
            else
            {
                this.HandleImportCommand_BuildTabClosed();
            }

            return;
        }
        /// <summary>
        /// On a confirmed Import dialog, it reinitialises paging and loads the imported library. It
        /// then goes to page 1, or 0 when there are no pages, and names the tab after the database
        /// file. It also publishes AddWorkSpaceEvent with 1. A cancelled dialog changes nothing,
        /// and exceptions are shown in the communicator.
        /// </summary>
        private void HandleImportCommand_BuildTabClosed()
        {
            try
            {
                Views.Import importer = new Views.Import();
                importer.ShowDialog();
                ImportViewModel importViewModel = (ImportViewModel)importer.DataContext;

                if (importViewModel != null)
                {
                    if (importViewModel.DialogResult.GetValueOrDefault() == true)
                    {
                        this.LibraryLoadPageInitialization();
                        this.LoadSelectedLibrary(importViewModel.ImportedLibrary);
                        this.CurrentPageNumber = this.TotalPage == 0 ? 0 : 1;
                        this.SetPageNumber();

                        if (this.eventAggregator != null)
                        {
                            this.TabHeader = Path.GetFileNameWithoutExtension(this.OriginalDataBaseFilePath);
                            this.eventAggregator.GetEvent<AddWorkSpaceEvent>().Publish(1);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
               this.DisplayErrorMsgInCommunicator(exception.Message);
            }
        }
        /// <summary>
        /// Imports one or more chosen files into the open database through ImportExport, refreshing
        /// the grid after each file that imports successfully. Pending changes are handled first
        /// through SaveConfirm(false).
        /// </summary>
        private void HandleImportCommand_BuildTabOpen()
        {
            try
            {                
                this.SaveConfirm(false);

                string allErrorMessages = string.Empty;
                // The handler is attached before the loop raises progress; the finally block
                // detaches it on every path, including a cancelled dialog or an exception.
                this.ProcessOnReading += this.ProgressOnImport;
                // A fresh, hidden indicator is made for each import, so the first progress event
                // in ProgressOnImport creates and shows its window.
                this._indicator = new ProgressIndicator()
                {
                    Maximum = 0,
                    Minimum = 0,
                    Visibility = Visibility.Hidden
                };

                // Several txt, msp or mb files can be picked in one go, starting in
                // _defaultFolder.
                Forms.OpenFileDialog openFileDlg = new Forms.OpenFileDialog
                {
                    CheckFileExists = true,
                    Multiselect = true,
                    InitialDirectory = _defaultFolder,
                    Filter = "TXT file (*.txt)|*.txt|MSP file (*.msp)|*.msp|MB file (*.mb)|*.mb"
                };

                if (openFileDlg.ShowDialog() == Forms.DialogResult.OK)
                {
                    int progressBarEntry = 0;
                    // Progress counts files, not records: the maximum is the number of chosen
                    // files, and Entry is reset to 0 before each file. Example: three files report
                    // entries 0, 1, 0, 2, 0, 3 against a maximum of 3.
                    ProgressBarEvents progressUpdate = new ProgressBarEvents()
                    {
                        Action = ImportAction.Save,
                        MaximumEntries = openFileDlg.FileNames.Length
                    };

                    // One ImportExport instance serves all files.
                    // recordCountOfSelectedFilesProcessed is passed by ref, so its count carries
                    // over from file to file.
                    ImportExport importExport = new ImportExport();
                    importExport.ProgressIndicatorControl = this._indicator;
                    int recordCountOfSelectedFilesProcessed = 0;
                    foreach (var fileName in openFileDlg.FileNames)
                    {
                        if (!string.IsNullOrEmpty(fileName))
                        {
                            progressUpdate.Entry = 0;
                            ProcessOnReading.Invoke(this, progressUpdate);
                            // _xlsFolderPath is overwritten for each file, so it ends up holding
                            // the directory of the last file processed.
                            _xlsFolderPath = System.IO.Path.GetDirectoryName(fileName);
                            // The grid and checked status are refreshed after each successful
                            // file, so the view follows the database as files land.
                            if (importExport.ImportFile(this.dbSearch, fileName, ref recordCountOfSelectedFilesProcessed))
                            {
                                DisplayAllEntriesInDatabase(false);
                                UpdateRecordCheckedStatus();
                            }

                            // allErrorMessages is replaced, not appended, so the message box shows
                            // whatever ErrorMessage holds after the last file.
                            allErrorMessages = importExport.ErrorMessage;
                            progressBarEntry++;
                            progressUpdate.Entry = progressBarEntry;
                            ProcessOnReading.Invoke(this, progressUpdate);
                        }
                    }

                    // Closing the window and hiding the indicator together lets the next import's
                    // first progress event build a new window.
                    if (this.progressIndicatorWindow != null)
                    {
                        this.progressIndicatorWindow.Close();
                        this._indicator.Visibility = Visibility.Hidden;
                    }

                    if (!string.IsNullOrEmpty(allErrorMessages))
                    {
                        MessageBox.Show(allErrorMessages, "mzVault");
                    }

                    // The database is marked dirty whenever files were chosen, regardless of how
                    // many imported.
                    this.IsDatabaseDirty = true;

                }

                // Paging is reset even when the file dialog was cancelled.
                this.CurrentPageNumber = this.TotalPage == 0 ? 0 : 1;
                this.SetPageNumber();
            }
            catch (Exception exception)
            {
                // The progress window is closed on failure too, so it does not stay on top after
                // an error.
                if (this.progressIndicatorWindow != null)
                {
                    this.progressIndicatorWindow.Close();
                    this._indicator.Visibility = Visibility.Hidden;
                }

                DisplayErrorMsgInCommunicator(exception.Message);
            }
            finally
            {
                this.ProcessOnReading -= this.ProgressOnImport;
            }
        }        
        /// <summary>
        /// Import is blocked only by read-only mode.
        /// </summary>
        private bool CanImportDataExecute()
        {
            if (this.ReadOnly)
            {
                return false;
            }

            return true;
        }        
        /// <summary>
        /// Offers to save pending changes, then shows the Merge dialog. On confirmation it loads
        /// MergedLibrary with the same reload, tab naming and workspace event as the import from a
        /// closed build tab.
        /// </summary>
        private void MergeLibrary()
        {
            try
            {
                this.CheckIfChangesToBeSaved();
                Views.Merge merge = new Views.Merge();
                merge.ShowDialog();
                MergeViewModel mvm = (MergeViewModel)merge.DataContext;

                if (mvm != null)
                {
                    if (mvm.DialogResult.GetValueOrDefault() == true)
                    {
                        this.LibraryLoadPageInitialization();
                        this.LoadSelectedLibrary(mvm.MergedLibrary);
                        this.CurrentPageNumber = this.TotalPage == 0 ? 0 : 1;
                        this.SetPageNumber();

                        if (this.eventAggregator != null)
                        {
                            this.TabHeader = Path.GetFileNameWithoutExtension(this.OriginalDataBaseFilePath);
                            this.eventAggregator.GetEvent<AddWorkSpaceEvent>().Publish(1);
                        }
                    }
                }
                
            }
            catch (Exception exception)
            {
                DisplayErrorMsgInCommunicator(exception.Message);
            }
        }
        /// <summary>
        /// Deletes spectra from the last checked record through SpectrumRecordsDeletion. Only a
        /// clone of that one record goes to the dialog, and the first record the dialog returns
        /// goes to SpectrumForDeletion. When every spectrum of that record was selected, the
        /// compound count drops by one and TotalPage is recomputed by rounding up. Example: page
        /// size 20 and 41 compounds, minus one, gives 40, and 40 % 20 is 0, so 2 pages. At 41 the
        /// result would be 41 / 20 + 1 = 3.
        /// </summary>
        private void DeleteSelectedSpectrums()
        {
            try
            {

                this.SaveConfirm(false);
                var viewModel = new SpectrumRecordsDeletionViewModel(new MvvmDialogs.DialogService())
                {
                    CheckedRecords = new List<HmaDatabaseRecord>(1)
                };

                var lastCheckedRecord = checkedRecords.LastOrDefault();

                if (lastCheckedRecord != null)
                {
                    viewModel.CheckedRecords.Add((HmaDatabaseRecord)lastCheckedRecord.Clone());
                }

                Views.SpectrumRecordsDeletion spectrumDeletion = new Views.SpectrumRecordsDeletion();
                spectrumDeletion.DataContext = viewModel;
                spectrumDeletion.ShowDialog();
                if (((SpectrumRecordsDeletionViewModel)spectrumDeletion.DataContext).DialogResult.GetValueOrDefault() == true)
                {
                    if (this.dbSearch.SpectrumForDeletion(((SpectrumRecordsDeletionViewModel)spectrumDeletion.DataContext).CheckedRecords.FirstOrDefault()) == true)
                    {
                        if (checkedRecords != null)
                        {
                            if (checkedRecords.LastOrDefault() != null)
                            {
                                if (viewModel.CheckedRecords.FirstOrDefault().SpectrumData != null &&
                                    viewModel.CheckedRecords.FirstOrDefault().SpectrumData.Where(x => x.IsSelected == true).Count() == viewModel.CheckedRecords.FirstOrDefault().SpectrumData.Count)
                                {
                                    this.TotalCompound -= 1;
                                    this.TotalPage = TotalCompound % this.pageSize != 0 ? TotalCompound / this.pageSize + 1 : TotalCompound / this.pageSize;
                                }
                            }
                        }

                        // Checked lists are cleared before the current page reloads, so the
                        // reloaded page starts with nothing checked.
                        ClearBuffer();
                        UpdateCurrentPage(this.CurrentPageNumber);
                        this.IsDatabaseDirty = true;
                    }
                }
            }
            catch (Exception exception)
            {
                DisplayErrorMsgInCommunicator(exception.Message);
            }
        }
        /// <summary>
        /// Spectrum deletion needs an open database, at least one selected compound and write
        /// access.
        /// </summary>
        private bool CanDeleteSelectedSpectrums()
        {
            if (string.IsNullOrEmpty(this.DataBaseFile) || this.TotalSelectedCompound == 0 || this.ReadOnly)
            {
                return false;
            }
            return true;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Deletes all checked records through LibraryRecordsDeletion, passing clones of them to
        /// the dialog. After a successful delete, CheckedRecords takes the dialog records still
        /// marked selected. Any active filter is dropped by nulling the multiFilterClassList field
        /// directly. Page 1 is reloaded, the database is marked dirty, and ClearBuffer then empties
        /// the checked lists.
        /// </summary>
        private void DeleteLibraryContent()
        {
            try
            {
                this.SaveConfirm(false);
                var viewModel = new LibraryRecordsDeletionViewModel(new MvvmDialogs.DialogService())
                {
                    CheckedRecords = new List<HmaDatabaseRecord>(checkedRecords.Count)
                };

                checkedRecords.ForEach(item => viewModel.CheckedRecords.Add((HmaDatabaseRecord)item.Clone()));

                Views.LibraryRecordsDeletion libraryRecordsDeletion = new Views.LibraryRecordsDeletion();
                libraryRecordsDeletion.DataContext = viewModel;
                libraryRecordsDeletion.ShowDialog();
                if (((LibraryRecordsDeletionViewModel)libraryRecordsDeletion.DataContext).DialogResult.GetValueOrDefault() == true)
                {
                    if (dbSearch.DeleteSelectedRecords(((LibraryRecordsDeletionViewModel)libraryRecordsDeletion.DataContext).CheckedRecords) == true)
                    {
                        

                        this.CheckedRecords = ((LibraryRecordsDeletionViewModel)libraryRecordsDeletion.DataContext).CheckedRecords.Where(x => x.IsSelected == true).ToList();
                        if (MultiFilterClassList != null)
                        {
                            if (this.MultiFilterClassList.Count(x => x.SelectedFilter) > 0)
                            {
                                multiFilterClassList = null;
                            }
                        }

                        this.CurrentPageNumber = 1;
                        UpdateCurrentPage(this.CurrentPageNumber);
                        this.IsDatabaseDirty = true;
                        ClearBuffer();
                    }
                }
            }
            catch (Exception exception)
            {
                DisplayErrorMsgInCommunicator(exception.Message);
            }
        }

        /// <summary>
        /// Averages the scans between two retention times. The scan type comes from SelectedFilter
        /// when it has text. Otherwise it comes from the highest-TIC scan from the start scan up
        /// to, but not including, the end scan. Example: scans 100 to 104 with the largest TIC at
        /// 102 take scan 102's type. When both times map to the same scan, the loop does not run
        /// and the type stays empty. The wait cursor is reset in finally on every path.
        /// </summary>
        public void PerformAveraging(double startRetentionTime, double endRetentionTime)
        {
            try
            {
                if (rawDataService != null)
                {
                    Scan startScan = rawDataService.GetScanAtRetentionTime(startRetentionTime);
                    Scan endScan = rawDataService.GetScanAtRetentionTime(endRetentionTime);

                    string currentScanType = string.Empty;

                    if (!string.IsNullOrEmpty(this.SelectedFilter) && !string.IsNullOrWhiteSpace(this.SelectedFilter))
                    {
                        currentScanType = this.SelectedFilter;
                    }
                    else
                    {
                        double highestTIC = 0;

                        for (int scanTempNum = startScan.ScanStatistics.ScanNumber; scanTempNum < endScan.ScanStatistics.ScanNumber; scanTempNum++)
                        {
                            Scan tempScan = rawDataService.GetScanAtScanNumber(scanTempNum);

                            if (tempScan.ScanStatistics.TIC > highestTIC)
                            {
                                highestTIC = tempScan.ScanStatistics.TIC;
                                currentScanType = tempScan.ScanType;
                            }
                        }
                    }

                    this.IsWaitCursor = true;
                    var averageScan = rawDataService.GetAverageSpectrum(startScan.ScanStatistics.ScanNumber, endScan.ScanStatistics.ScanNumber, currentScanType);
                    // Only a non-null average scan updates the times, the stored average scan, the
                    // marker and the header.
                    if (averageScan is object)
                    {
                        AverageStartTime = startScan.ScanStatistics.StartTime;
                        AverageEndTime = endScan.ScanStatistics.StartTime;
                        SetAverageScan(averageScan, startScan.ScanStatistics.ScanNumber, endScan.ScanStatistics.ScanNumber);
                        SetAverageMarker(startRetentionTime, endRetentionTime, averageScan);
                        // The Contains check keeps the header from collecting the ", Averaged"
                        // suffix more than once when averaging is repeated.
                        if (!this.CuratedSpectrumHeader.Contains("Averaged"))
                        {
                            this.CuratedSpectrumHeader = this.CuratedSpectrumHeader + ", " + "Averaged";
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                DisplayErrorMsgInCommunicator(exception.Message);
            }
            finally
            {
                IsWaitCursor = false;
            }
        }

        /// <summary>
        /// When averaging is on, switching it off and showing the scan at retentionTime are
        /// deferred. A background task waits 100 ms, then posts the action to the dispatcher
        /// captured on the calling thread, so the action runs there and not on the task thread. The
        /// try block covers only the scheduling; an exception inside the posted action is not
        /// caught here. When averaging is off, TurnOnAverage is tried instead.
        /// </summary>
        public void DisableAveragingMode(double retentionTime)
        {
            try
            {
                if (this.IsAverageEnabled == true)
                {
                    Dispatcher currentDispatcher = Dispatcher.CurrentDispatcher;
                    Action action = () =>
                    {
                        IsAverageEnabled = false;
                        int scanNUmber = this.rawDataService.ScanNumberFromRetentionTime(retentionTime);
                        UpdateScan(scanNUmber);                        
                    };

                    Task t = new Task(() =>
                    {
                        Thread.Sleep(100);
                        currentDispatcher.BeginInvoke(action);
                    });
                    t.Start();
                }
                else
                {
                    this.TurnOnAverage();
                }
            }
            catch (Exception exception)
            {
                DisplayErrorMsgInCommunicator(exception.Message);
            }
        }

        /// <summary>
        /// Averaging can be switched on only while the curated scan is not recalibrated; otherwise
        /// the call has no effect.
        /// </summary>
        public void TurnOnAverage()
        {
            if (!this.IsCuratedScanRecalibrated)
            {
                this.IsAverageOn = true;
            }
        }

        /// <summary>
        /// Library content deletion needs an open database, at least one selected compound and
        /// write access.
        /// </summary>
        public bool CanDeleteLibraryContent()
        {
            if (string.IsNullOrEmpty(this.DataBaseFile) || this.TotalSelectedCompound == 0 || this.ReadOnly)
            {
                return false;
            }
            return true;
        }

        #endregion
        #region Export Operations

        /// <summary>
        /// Exports to CSV, MSP or PSI spectral library format, chosen through the save dialog. With
        /// nothing selected, the user can confirm an export of every record in the database, and
        /// all those records and their spectra are marked selected first. With a selection,
        /// checkedRecords is exported as it stands.
        /// </summary>
        private void ExportData()
        {
            try
            {
                string sFile = string.Empty;
                Forms.SaveFileDialog sDialog = new Forms.SaveFileDialog
                {
                    CheckFileExists = false,
                    Filter = "Excel file (*.csv)|*.csv|NIST MSP file (*.msp)|*.msp|PSI spectral library file (*.psislf)|*.psislf",
                    InitialDirectory = this._defaultFolder
                };
                if (sDialog.ShowDialog() == Forms.DialogResult.OK)
                {
                    sFile = sDialog.FileName;
                    // The filter indexes are 1 csv, 2 msp, 3 psislf.
                    if (sDialog.FilterIndex == 3) // .psislf
                    {
                        // The extension is added only when missing, compared case-insensitively.
                        // Example: "lib" with filter 2 becomes "lib.msp", while "lib.MSP" is kept.
                        // With filter 1, "x.msp" becomes "x.msp.csv", because the csv branch
                        // checks only for ".csv".
                        if (!sFile.EndsWith(".psislf", StringComparison.OrdinalIgnoreCase))
                        {
                            sFile += ".psislf";
                        }
                    }
                    else if (sDialog.FilterIndex == 2) // .msp
                    {
                        if (!sFile.EndsWith(".msp", StringComparison.OrdinalIgnoreCase))
                        {
                            sFile += ".msp";
                        }
                    }
                    else if (!sFile.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
                    {
                        sFile += ".csv";
                    }

                    if (TotalSelectedCompound == 0)
                    {
                        if (MessageBox.Show("Do you want to export all entries in the current database?", Resources.Confirmation_Header, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                        {
                            LibrarySearchDB libSearchDb = new LibrarySearchDB(this.DataBaseFile);
                            // The count is read first, so a single GetAllRecords call from offset
                            // 0 returns every record.
                            int cmpdCount = libSearchDb.GetCompoundCount(this.DataBaseFile);
                            List<HmaDatabaseRecord> records = libSearchDb.GetAllRecords(this.DataBaseFile, cmpdCount, 0);
                            if (sFile.EndsWith(".msp", StringComparison.OrdinalIgnoreCase) ||
                                sFile.EndsWith(".psislf", StringComparison.OrdinalIgnoreCase))
                            {
                                this.IsWaitCursor = true;
                                ImportExport importExport = new ImportExport();
                                // This local CheckedRecords collection hides the CheckedRecords
                                // property inside this block; it holds the records loaded from the
                                // database.
                                ObservableCollection<HmaDatabaseRecord> CheckedRecords = new ObservableCollection<HmaDatabaseRecord>();
                                foreach (var item in records)
                                {
                                    CheckedRecords.Add(item);
                                }
                                for (int i = 0; i < records.Count; i++)
                                {
                                    // Every record and every spectrum is flagged selected, so the
                                    // export receives them all marked as chosen.
                                    CheckedRecords[i].IsSelected = true;
                                    foreach (var item in CheckedRecords[i].SpectrumData)
                                    {
                                        item.IsSelected = true;
                                    }
                                }
                                if (importExport.ExportFile(CheckedRecords, sFile))
                                {
                                    // The success message puts the exporter's StatusMessage first,
                                    // then the target path.
                                    this.DisplayInfoMsgInCommunicator(string.Format("Successfully exported {0} to {1}", importExport.StatusMessage, sFile));
                                }
                                this.IsWaitCursor = false;
                            }
                            else
                            {
                                for (int i = 0; i < records.Count; i++)
                                {
                                    records[i].IsSelected = true;
                                    foreach (var item in records[i].SpectrumData)
                                    {
                                        item.IsSelected = true;
                                    }
                                }
                                ExportToCSV(records, sFile);
                            }
                        }
                    }
                    else if (sFile.EndsWith(".msp", StringComparison.OrdinalIgnoreCase) ||
                             sFile.EndsWith(".psislf", StringComparison.OrdinalIgnoreCase))
                    {
                        this.IsWaitCursor = true;
                        ImportExport importExport = new ImportExport();
                        ObservableCollection<HmaDatabaseRecord> CheckedRecords = new ObservableCollection<HmaDatabaseRecord>();
                        foreach (var item in checkedRecords)
                        {
                            CheckedRecords.Add(item);
                        }
                        if (importExport.ExportFile(CheckedRecords, sFile))
                        {
                            this.DisplayInfoMsgInCommunicator(string.Format("Successfully exported {0} to {1}", importExport.StatusMessage, sFile));
                        }
                        this.IsWaitCursor = false;
                    }
                    else
                    {
                        ExportToCSV(checkedRecords, sFile);
                    }
                }
            }
            catch (Exception exception)
            {
                DisplayErrorMsgInCommunicator(exception.Message);
            }
        }

        /// <summary>
        /// Export is allowed when a database is open that is neither read-only nor password
        /// protected. A password-protected library that IsLibraryUnLocked allows export regardless
        /// of the other two conditions.
        /// </summary>
        public bool CanExportExecute()
        {
            if (string.IsNullOrEmpty(this.DataBaseFile) || DatabaseSecurity.ReadOnly == true || DatabaseSecurity.IsPasswordProtected == true)
            {
                if (this.IsLibraryUnLocked == true && DatabaseSecurity.IsPasswordProtected == true)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }
        #endregion
        #region Check/Uncheck All

        /// <summary>
        /// Clears the checked list through both the property and the field, and then refreshes the
        /// selection statistics only when something was checked. The header checkbox is unset every
        /// time, even when the list was already empty.
        /// </summary>
        private void ClearBuffer()
        {
            if (checkedRecords != null && checkedRecords.Count > 0)
            {
                this.CheckedRecords.Clear();
                checkedRecords.Clear();
                UpdateSelectedRecordsStatistics();
            }
            IsHeaderChecked = false;
        }

        #endregion 
    }
}

/*
 * Loads a spectral library into the browse view: it copies the chosen file to a temporary working
 * database, upgrades its schema, and shows one page of compound records with the first record's
 * structure and spectrum. InitializeDrawers prepares the temporary copy, Initialize converts it
 * and opens the search object, and DisplayAllEntriesInDatabase fetches the page selected by Limit
 * and OffSet. The paging helpers keep TotalPage, CurrentPageNumber and the "/N" page label in
 * step, and UpdateRecordCheckedStatus re-applies selections kept in checkedRecords to each freshly
 * fetched page. The remaining methods turn a record or spectrum into a plot and a molecule
 * drawing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.CommonCore.PlotCore;
using BrimerelValvovia.LibrarySearch.SearchAlgorithms;
using BrimerelValvovia.UIComponents.Classes;
using BrimerelValvovia.UIComponents.Constants;
using BrimerelValvovia.UIComponents.Events;
using BrimerelValvovia.UIComponents.Interface;
using BrimerelValvovia.UIComponents.Properties;
using BrimerelValvovia.UIComponents.BaseClasses;
using BrimerelValvovia.CommonCore.WpfMOLFileIO;

namespace BrimerelValvovia.UIComponents.ViewModels
{
    public partial class BrowseViewModel : BaseViewModel, IBrowseViewModel, IDataErrorInfo
    {
        /// <summary>
        /// Clears every selection on the current page and drops those compounds from
        /// checkedRecords; nothing happens while pagination is active or before a library is
        /// loaded.
        /// </summary>
        private void OnHeaderUnChecked()
        {
            try
            {
                if (LibraryCollection != null && !paginationIsActive)
                {
                    // All is used only to run a side effect on each item; the lambda returns true
                    // so All never stops early and every record is visited.
                    LibraryCollection.All(x =>
                                   {
                                       x.IsSelected = false;
                                       return true;
                                   });

                    // The outer lambda returns the inner All result, which is always true (or true
                    // for an empty list), so every spectrum of every record gets unselected.
                    LibraryCollection.All(c =>
                                   {
                                       return c.SpectrumData.All(x =>
                                       {
                                           x.IsSelected = false;
                                           return true;
                                       });
                                   });

                    if (checkedRecords != null && checkedRecords.Count > 0)
                    {
                        foreach (HmaDatabaseRecord record in LibraryCollection)
                        {
                            // Only compounds on the current page are removed, so selections kept
                            // from other pages survive the header uncheck.
                            if (checkedRecords.Any(x => x.CompoundId == record.CompoundId))
                            {
                                checkedRecords.RemoveAt(checkedRecords.FindIndex(x => x.CompoundId == record.CompoundId));
                            }
                        }
                    }

                    UpdateSelectedRecordsStatistics();
                    IsHeaderChecked = false;

                    // With no checked compounds left on the compound tab, the tab-change event is
                    // published with a hint for the user.
                    if (CheckedRecords.Count == 0 && IsCompoundTab)
                    {
                        var eventArgument = "Compound tab is used to edit library records. Select a compound to continue.";
                        eventAggregator.GetEvent<WorkAreaSelectedTabChangeEvent>().Publish(eventArgument);
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayErrorMsgInCommunicator(ex.Message);
            }
        }

        /// <summary>
        /// Fills the page-size choices; every entry except "All" parses as a number, which is what
        /// IsNumeric tracks.
        /// </summary>
        private void LoadPageSizes()
        {
            PageSizes = new List<string>();
            PageSizes.Add("25");
            PageSizes.Add("50");
            PageSizes.Add("100");
            PageSizes.Add("500");
            PageSizes.Add("1000");
            PageSizes.Add("All");

            // Default option is always 25

            selectedPageSize = PageSizes[0];
            // The default 25 is numeric, so IsNumeric starts true.
            IsNumeric = true;
        }

        /// <summary>
        /// Resets paging fields to their startup state with 25 rows per page, pushing the same
        /// limit into the static LibrarySearchDB.Limit used by the fetch.
        /// </summary>
        private void PagnationInitization()
        {
            currentPageNumber = 0;
            TotalPage = 0;
            totalCompound = 1;
            pageSize = 25;
            Limit = pageSize;
            LibrarySearchDB.Limit = Limit;
            // The label is "/" followed by the total page count, so "/0" means no pages.
            pageNumber = "/0";
        }

        /// <summary>
        /// Re-fetches the current page and then restores checkbox state, because the fetch returns
        /// fresh record objects with no selection.
        /// </summary>
        private void ReLoadGrid()
        {
            DisplayAllEntriesInDatabase();
            // Created for without impact of Checked Record in pagination 

            UpdateRecordCheckedStatus();

            // In "All" mode the whole library sits on one page, so the label is fixed at "/1"
            // rather than derived from TotalPage.
            if (!IsNumeric)
            {
                PageNumber = "/1";
            }
            else
            {
                SetPageNumber();
            }
        }

        /// <summary>
        /// Copies selection state from checkedRecords onto matching records of the freshly loaded
        /// page, matching compounds by CompoundId and spectra by both SpectrumID and CompoundID.
        /// </summary>
        private void UpdateRecordCheckedStatus()
        {
            // This is the same collection object, not a copy, so changes below show up in
            // LibraryCollection directly.
            ObservableCollection<HmaDatabaseRecord> tempLibraryCollection = this.LibraryCollection;
            if (CheckedRecords != null && CheckedRecords.Count > 0)
            {
                foreach (var item in tempLibraryCollection)
                {
                    if (checkedRecords.Where(s => s.IsSelected && s.CompoundId == item.CompoundId).Count() > 0)
                    {
                        // The flag is false exactly while selection is being restored here and set
                        // back to true afterwards.
                        isRecordCheckedRaised = false;
                        item.IsSelected = true;

                        foreach (var iteminner in this.checkedRecords.Where(s => s.IsSelected && s.CompoundId == item.CompoundId))
                        {
                            foreach (var spectralData in iteminner.SpectrumData)
                            {
                                foreach (var spectraData in item.SpectrumData)
                                {
                                    if (spectraData.SpectrumID == spectralData.SpectrumID && spectraData.CompoundID == spectralData.CompoundID)
                                    {
                                        spectraData.IsSelected = spectralData.IsSelected;
                                        // Spectrum IDs are expected to be unique within a
                                        // compound, so the search stops at the first match.
                                        break;
                                    }
                                }
                            }
                        }
                        isRecordCheckedRaised = true;
                    }
                }
            }
        }

        /// <summary>
        /// Asks the user for a .db file and, when one is picked, resets the view, loads it, and
        /// records it in the recent-files list.
        /// </summary>
        private void OpenLibrary(bool isNew)
        {
            // Open file dialog and select a .db spectral library file

            System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog
            {
                CheckFileExists = true,
                Multiselect = false,
                RestoreDirectory = true,
            };
            fileDialog.Filter = "Database file (*.db)|*.db";
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (eventAggregator != null)
                {
                    this.TabHeader = "Title";
                    eventAggregator.GetEvent<AddWorkSpaceEvent>().Publish(1);
                }

                IsNewLibrary = isNew;
                DataBaseFile = string.Empty;
                this.OriginalDataBaseFilePath = string.Empty;

                // Loading always starts at the first page size, 25 rows.
                SelectedPageSize = PageSizes[0];

                LibraryLoadPageInitialization();

                // Load the selected library

                if (LoadSelectedLibrary(fileDialog.FileName))
                {
                    // If loaded successfully - update references to populate the compound and spectrum library

                    if (!string.IsNullOrEmpty(DataBaseFile))
                    {
                        // These lookup lists are read only when a working database path is set,
                        // which the failure branch of InitializeDrawers clears.
                        tempCompoundCollection = GetCompoundClasses();
                        tempfragmentationType = GetFragmentationType();
                        tempCuratedSpectrum = GetCuratedSpectrum();
                    }

                    if (!IsStatisticsEnabled && !IsLibraryStaticsticsVisible)
                    {

                        IsLibraryStaticsticsVisible = true;
                        IsMaintenanceHistoryVisible = false;
                    }

                    // When there are pages the view jumps to page 1; when TotalPage is 0 the
                    // current page number is left as it is.
                    int totalPageCount = TotalPage != 0 ? 1 : CurrentPageNumber;
                    this.CurrentPageNumber = totalPageCount;
                    this.SetPageNumber();
                    // The entry stores the bare file name and, in Directory, the full path
                    // returned by the dialog.
                    UpdateRecentDbFiles(new RecentFileEntry { FileName = Path.GetFileName(fileDialog.FileName), Directory = fileDialog.FileName });

                }

                // The filter list is cleared whether or not the load succeeded.
                this.MultiFilterClassList = null;
                if (eventAggregator != null)
                {
                    eventAggregator.GetEvent<AddWorkSpaceEvent>().Publish(1);
                }

            }
        }

        /// <summary>
        /// Returns false for a null or blank path without touching any state; otherwise returns the
        /// result of InitializeDrawers.
        /// </summary>
        public bool LoadSelectedLibrary(string selectedLibrary)
        {
            // Load the selected library available at the path provided

            if (string.IsNullOrWhiteSpace(selectedLibrary))
            {
                return false;
            }

            // Store the parent folder for future user actions

            _defaultFolder = Path.GetDirectoryName(selectedLibrary);

            // The wait cursor is shown only for the duration of the load.
            IsWaitCursor = true;
            bool result = InitializeDrawers(selectedLibrary);
            IsWaitCursor = false;
            return result;
        }

        /// <summary>
        /// Brings the working copy in DataBaseFile up to the expected schema, opens the search
        /// object on it, and shows the first page; returns false only when conversion fails.
        /// </summary>
        private bool Initialize()
        {
            // Add spectra and compound tables to the database file

            bool isConversionSuccess = false;
            // ConvertLibrary works on the temporary copy; it also reports whether the file changed
            // and whether a conversion actually took place.
            var result = DatabaseHelper.ConvertLibrary(DataBaseFile, out bool isDatabaseDirty, out isConversionSuccess);

            if (!result)
            {
                // Unable to add tables as the library may be read-only
                return false;
            }

            // dbSearch must be created before ReadOnly and UserAccess are read from it below.
            IsDatabaseDirty = isDatabaseDirty;
            dbSearch = new LibrarySearchDB(DataBaseFile);
            ReadOnly = dbSearch.ReadOnly;

            // Add missing columns only if column edit is allowed
            if (!ReadOnly && DatabaseHelper.AddMissingColumnsIfNotPresent(DataBaseFile))
            {
                // Copy newly added columns to original if not read only
                File.Copy(DataBaseFile, OriginalDataBaseFilePath, true);
            }

            // Edit-related columns are added when the library is writable or has a non-empty user
            // access value.
            if (!ReadOnly || !string.IsNullOrEmpty(dbSearch.UserAccess))
            {
                // Set the partial edit flag
                if (DatabaseHelper.CheckAndAddPartialEditColumn(DataBaseFile))
                {
                    // Copy newly added columns to original if not read only
                    File.Copy(DataBaseFile, OriginalDataBaseFilePath, true);
                }
                //Added for blob noises and blob masses columns
                if (DatabaseHelper.AddMissingBlobNoisesColumnsIfNotPresent(DataBaseFile))
                {
                    // As with the other schema changes, the updated working copy overwrites the
                    // original file so the added columns persist.
                    File.Copy(DataBaseFile, OriginalDataBaseFilePath, true);
                }                
            }

            // A conversion is saved, logged as a maintenance entry carrying the current database
            // version constant, and saved again so the entry itself is written.
            if (isConversionSuccess)
            {
                // Save the database only if conversion was successful
                this.SaveData();

                string version = ApplicationConstants.UpdateDatabaseVersion;

                AddMaintenceEntry(null, dbSearch, version);

                SaveData();


            }

            // Display the library in grid and set the controls enable/ disabled status


            DisplayAllEntriesInDatabase(true);
            // Command availability depends on the library just opened, so it is refreshed after
            // the grid is filled.
            ExecuteCanExecutes();

            IsFieldsEnabled = true;
            return true;
        }

        private void ExecuteCanExecutes()
        {
            // Change the active status for import data command

            CanImportDataExecute();
        }

        /// <summary>
        /// Fetches one page of records using Limit rows starting at OffSet, refreshes totals and
        /// the version, and selects the first record; with isMaintainRecords true it also reloads
        /// the maintenance history.
        /// </summary>
        private void DisplayAllEntriesInDatabase(bool isMaintainRecords = false)
        {
            LibraryCollection = dbSearch.FetchAllEntriesFromDatabase(DataBaseFile, Limit, OffSet);

            // A synonyms value containing "System.Byte[]" is the text a byte array's ToString
            // produces, so such values are cleared.
            var result = LibraryCollection.Where(x => x.Synonyms.Contains("System.Byte[]")).Select(x => x);
            if (result.Count() > 0)
            {
                foreach (var item in result)
                {
                    // The flag is true only while the Synonyms setter runs for this reset.
                    isDisplayAllEntriesInDatabaseCalled = true;
                    item.Synonyms = null;
                    isDisplayAllEntriesInDatabaseCalled = false;
                }
            }

            // Totals and version are read from static LibrarySearchDB properties right after the
            // fetch above.
            TotalCompound = LibrarySearchDB.TotalCompound;
            TotalSpectra = LibrarySearchDB.TotalSpectra;
            this.DataBaseVersion = LibrarySearchDB.Version;
            if (LibrarySearchDB.TotalCompound == 1)
            {
                this.CurrentPageNumber = 1;
            }

            // True when any record on this page has an empty tag or a tag without the
            // case-sensitive text "Consistent".
            IsCompoundsHasResolveConflicts = LibraryCollection.Where(x => String.IsNullOrEmpty(x.Tag) || !x.Tag.Contains("Consistent")).Count() > 0 ? true : false;


            int recordCount = dbSearch.DatabaseEntriesCount;

            if (isMaintainRecords)
            {
                MaintenanceRecords.Clear();
                ObservableCollection<HmaDataBaseMaintenanceRecord> records = dbSearch.FetchAllMaintenanceEntriesFromDatabase(DataBaseFile);
                if (records != null && records.Count > 0)
                {
                    // Dates must be in the exact "yyyy MM dd" form, or ParseExact throws; newest
                    // entries come first.
                    foreach (var item in records.OrderByDescending(x => DateTime.ParseExact(x.Date, "yyyy MM dd", System.Globalization.CultureInfo.InvariantCulture)))
                    {
                        if (item.NoofCompoundsModified == 0)
                        {
                            // A zero count is shown as blank rather than 0.
                            item.NoofCompoundsModified = null;
                        }
                        // Contains relies on the record type's equality, which skips entries
                        // already in the list.
                        if (!MaintenanceRecords.Contains(item))
                        {
                            MaintenanceRecords.Add(item);
                        }
                    }
                    // The export flag is only ever set to true here, never reset.
                    IsExportHistoryEnabled = true;
                }
            }

            UpdateRecordSelection(false);

            // Display the first item alone


            if (recordCount > 0)
            {
                // If the database reports entries but the fetched page is empty, the previous
                // selection and plot stay as they were.
                if (LibraryCollection != null && LibraryCollection.Count > 0)
                {
                    SelectedLibraryRecord = LibraryCollection[0];
                    SelectedRecord = LibraryCollection[0];
                    this.HasData = true;
                    this.DisplayMolecularStructure(SelectedRecord.Structure);
                    // Assumes the first record has at least one spectrum; an empty spectrum list
                    // would throw here.
                    CurrentHeader = CreatePlotTitles(SelectedRecord.SpectrumData[0]);
                    CurrentGraphicScan = CreateGraphicsScanFromRecord(SelectedRecord);
                }
            }
            else
            {
                // With no entries, the plot, title and structure are emptied, ending with both
                // header and scan set to null.
                IsNoSpectrumLabelVisible = false;
                CurrentHeader = new TextBlock(0, 0);
                CurrentGraphicScan = new GraphicsScan();
                DisplayMolecularStructure(string.Empty);
                CurrentHeader = null;
                CurrentGraphicScan = null;

            }

        }

        /// <summary>
        /// Builds the molecule drawing from MOL text; empty input gives an empty drawing.
        /// </summary>
        private void DisplayMolecularStructure(string molecularStructure)
        {
            if (string.IsNullOrEmpty(molecularStructure))
            {
                this.MoleculeStructure = new MoleculeStructureBuilder(new MolFileLibrary());
                return;
            }
            // The MOL text is encoded as UTF-8 and read back through an in-memory stream so the
            // file reader can parse it.
            using(StreamReader stream = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(molecularStructure))))
            {
        
                try
                {
                    MolFileLibrary molLibary = new MolFileLibrary();
                    // If the text cannot be parsed, MoleculeStructure keeps its previous value.
                    if (molLibary.ReadMolFile(stream))
                    {
                        this.MoleculeStructure = new MoleculeStructureBuilder(molLibary);
                    }

                }
                catch (Exception ex)
                {
                    DisplayErrorMsgInCommunicator(ex.Message);
                }
            }
        }

        /// <summary>
        /// Copies the chosen library into a temporary working file, runs Initialize on it, and sets
        /// security, tab header and edit flags from the result; returns true only when Initialize
        /// succeeds.
        /// </summary>
        private bool InitializeDrawers(string fileName)
        {
            DatabaseSecurity.ClearProperties();
            bool toConvert = false;
            if (string.IsNullOrEmpty(ApplicationCache.TempFolderPath) || !Directory.Exists(ApplicationCache.TempFolderPath))
            {
                // The folder name is a timestamp down to milliseconds, so separate sessions get
                // separate folders; the folder is created only once per cache lifetime.
                string tempFolderPath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Brimerel Scientific", "mzVault"), DateTime.Now.ToString("dd-MM-yyyy HH-mm-ss-fff"));
                Directory.CreateDirectory(tempFolderPath);
                ApplicationCache.TempFolderPath = tempFolderPath;
            }

            // Create a new temporary database for usage - in the temporary folder

            var dbTempFilePath = Path.Combine(ApplicationCache.TempFolderPath, "tempDBFile.db");
            // The working file always has the same name, so each open overwrites the previous
            // working copy.
            ApplicationCache.TempFile = dbTempFilePath;

            if (File.Exists(fileName))
            {
                {
                    // If directly opening a valid database file - create a temporary copy
                    File.Copy(fileName, dbTempFilePath, true);
                    // A fresh copy of an existing file starts clean.
                    IsDatabaseDirty = false;
                }
            }
            else
            {
                // A path that does not exist marks the database dirty and removes any old working
                // copy.
                IsDatabaseDirty = true;
                // If path does not exist - remove the temporary database if it already exists
                if (File.Exists(dbTempFilePath))
                {
                    try
                    {
                        // Forcing a collection and waiting for finalizers releases file handles
                        // still held by unreachable objects, which would otherwise block the
                        // delete.
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        File.Delete(dbTempFilePath);
                    }
                    catch (Exception)
                    {
                        // A failed delete only shows a message; loading carries on regardless.
                        System.Windows.MessageBox.Show(Resources.UnExpected_Errormessage, "Contoso Instruments", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }

            DataBaseFile = dbTempFilePath;
            // The original path is kept so schema upgrades in Initialize can be copied back to it.
            this.OriginalDataBaseFilePath = fileName;

            if (!Initialize())
            {
                // On failure the view is reset to an empty, disabled state and the working path is
                // cleared.
                IsFieldsEnabled = false;
                this.LibraryCollection = null;
                this.TotalPage = 0;
                this.CurrentPageNumber = 0;
                DataBaseFile = string.Empty;
                CurrentHeader = new TextBlock(0, 0);
                CurrentGraphicScan = new GraphicsScan();
                IsNoSpectrumLabelVisible = false;
                DisplayMolecularStructure(string.Empty);
                this.TabHeader = "Title";
            }
            else
            {
                // On success the tab shows the original file name without its extension.
                HasData = !string.IsNullOrEmpty(DataBaseFile);
                this.TabHeader = Path.GetFileNameWithoutExtension(OriginalDataBaseFilePath);
                toConvert = true;

                DatabaseSecurity.ClearProperties();
                // Security settings are refreshed from the opened library: path, version, user
                // access and read-only flag.
                DatabaseSecurity.SetValues(OriginalDataBaseFilePath, LibrarySearchDB.Version, dbSearch.UserAccess, dbSearch.ReadOnly);
                DatabaseSecurity.IsPartialEdit = dbSearch.GetSpectralLibrary().GetIsPartialEditable();
                DataBaseFile = dbTempFilePath;
                if (CompoundListViewModel != null)
                {
                    CompoundListViewModel.DataBaseFile = DataBaseFile;
                    CompoundListViewModel.IsReadOnly = dbSearch.ReadOnly;
                }


                // When the library is read-only and not partially editable, both IsEditable and
                // IsPartialEdits are set to true.
                if (!DatabaseSecurity.IsPartialEdit && DatabaseSecurity.ReadOnly)
                {
                    IsEditable = true;
                    IsPartialEdits = true;
                }
            }

            return toConvert;
        }

        /// <summary>
        /// Empties only the top-level files of the folder; subfolders are left alone, and a missing
        /// folder is ignored.
        /// </summary>
        public static void CleanFiles(string directoryPath)
        {
            if (Directory.Exists(directoryPath))
            {
                // Parent folder exists
                DirectoryInfo directory = new DirectoryInfo(directoryPath);

                // Locked files are moved rather than deleted, under a new name in the system
                // temporary folder.
                foreach (FileInfo file in directory.GetFiles())
                {
                    // Check file accessibility and delete
                    if (!IsFileLocked(file))
                    {
                        // Clear attributes so the file can be deleted
                        File.SetAttributes(file.FullName, FileAttributes.Normal);
                        // Attributes were reset to Normal first so a read-only file can still be
                        // deleted.
                        file.Delete();
                    }
                    else
                    {
                        // Else move the file to be deleted later
                        File.Move(file.FullName, Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
                    }
                }


            }
        }

        /// <summary>
        /// Tests for a lock by opening the file for reading with no sharing; any IOException counts
        /// as locked.
        /// </summary>
        public static bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;

            try
            {
                // FileNotFoundException is an IOException, so a file that has already gone also
                // reports as locked; other exception types are not caught and propagate.
                stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }

        /// <summary>
        /// Formats the page label as "/" plus the total, for example TotalPage 3 gives "/3".
        /// </summary>
        private void SetPageNumber()
        {
            PageNumber = "/" + TotalPage;
        }

        /// <summary>
        /// Resets all per-library state before a new library loads; the new checkedRecords list
        /// drops every earlier selection.
        /// </summary>
        private void LibraryLoadPageInitialization()
        {
            checkedRecords = new List<HmaDatabaseRecord>();
            TotalSelectedCompound = 0;
            TotalSelectedSpectra = 0;
            TotalSpectra = 0;
            TotalCompound = 0;
            LibraryCollection = new ObservableCollection<HmaDatabaseRecord>();
            ClearBuffer();
            TotalPage = 0;
            SetPageNumber();
            IsHeaderChecked = false;

            // sets the current page number to 0
            CurrentPageNumber = 0;
            OffSet = 0;
            // Paging goes back to 25 rows per page, and the static LibrarySearchDB.Limit is kept
            // equal to Limit.
            PageSize = 25; Limit = PageSize;
            LibrarySearchDB.Limit = Limit;

            IsNumeric = true;
            IsFindButtonEnabled = true;

            // The tolerance type is reset to the third entry of ToleranceTypeValues.
            ToleranceOfTypeValue = ToleranceTypeValues[2];

            HasData = false;
            IsNoSpectrumLabelVisible = false;
            IsNoRecordsLabelVisible = false;
            DisplayMolecularStructure(string.Empty);
            CurrentGraphicScan = null;
            this.TabHeader = "Title";
        }

        /// <summary>
        /// Works out TotalPage from TotalCompound and clamps the current page; expects a positive
        /// pageSize because it divides by it.
        /// </summary>
        private void CalculatePageSize(int pageSize)
        {
            // "All" puts every compound on one page, as long as there is at least one compound.
            if (SelectedPageSize != null && SelectedPageSize.Equals("All") && TotalCompound != 0)
            {
                TotalPage = 1;
                CurrentPageNumber = 1;
                return;
            }
            if (TotalCompound == 0)
            {
                TotalPage = 0;
                CurrentPageNumber = 0;
                return;
            }
            // Rounds up: 101 compounds at 25 per page gives 101 % 25 = 1, so 4 + 1 = 5 pages; 100
            // compounds gives exactly 4.
            TotalPage = (TotalCompound % pageSize) != 0 ? TotalCompound / pageSize + 1 : TotalCompound / pageSize;
            // A current page past the end is pulled back, for example page 7 with 5 pages becomes
            // 5.
            CurrentPageNumber = CurrentPageNumber > TotalPage ? TotalPage : CurrentPageNumber;
        }

        /// <summary>
        /// Selects or clears all filter rows; Convert.ToBoolean treats null as false and throws on
        /// values it cannot convert.
        /// </summary>
        public void CheckBoxCheck(object param)
        {
            if (Convert.ToBoolean(param))
            {
                // Only filters not already selected are switched on, and their criterion error
                // flags are set with them.
                MultiFilterClassList.Where(multiFilter => !multiFilter.SelectedFilter).ToList().ForEach(i =>
                {
                    i.SelectedFilter = true;
                    i.Criterion1Error = true;
                    i.Criterion2Error = true;
                });
            }
            else
            {
                // Clearing resets every filter, including its error flags.
                MultiFilterClassList.ToList().ForEach(i =>
                {
                    i.SelectedFilter = false;
                    i.Criterion1Error = false;
                    i.Criterion2Error = false;
                });
            }
        }
        /// <summary>
        /// Updates the plot, title and selection for a clicked grid item, which can be a compound
        /// record or one of its spectra.
        /// </summary>
        private void SelectedItemChanged(object param)
        {
            try
            {
                if (param is HmaDatabaseRecord)
                {
                    HmaDatabaseRecord record = (HmaDatabaseRecord)param;
                    // A record is plotted from its first spectrum, so it needs at least one; the
                    // exception is reported through the communicator.
                    CurrentHeader = CreatePlotTitles(record.SpectrumData[0]);

                    CurrentGraphicScan = CreateGraphicsScanFromRecord(record);

                    DisplayMolecularStructure(record.Structure);

                    SelectedLibraryRecord = param;
                    SelectedRecord = record;
                }
                else if (param is HmaSpectrumData)
                {
                    HmaSpectrumData spectrum = (HmaSpectrumData)param;
                    this.CurrentHeader = CreatePlotTitles(spectrum);
                    CurrentGraphicScan = CreateGraphicsScanFromSpectrum(spectrum, true);
                    SelectedLibraryRecord = param;
                    // The owning record is found by CompoundID among the current page only, giving
                    // null if it is not there.
                    SelectedRecord = LibraryCollection.Where(x => x.CompoundId == spectrum.CompoundID).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                DisplayErrorMsgInCommunicator(ex.Message);
            }
        }

        /// <summary>
        /// Builds a plot from a record's first spectrum; returns null for a null record or a
        /// spectrum with no peaks.
        /// </summary>
        private GraphicsScan CreateGraphicsScanFromRecord(HmaDatabaseRecord record)
        {

            if (record != null)
            {
                // The peak count comes from the mass array, so the intensity array must be at
                // least as long.
                int nPeaks = record.SpectrumData[0].blobMass.Length;
                if (nPeaks > 0)
                {
                    double[] masses = new double[nPeaks];
                    double[] intensities = new double[nPeaks];

                    for (int i = 0; i < nPeaks; i++)
                    {
                        masses[i] = record.SpectrumData[0].blobMass[i];
                        intensities[i] = record.SpectrumData[0].blobIntensity[i];
                    }

                    // The first PeakMassZ value is passed as the base peak mass.
                    double basePeakMass = record.PeakMassZ[0];
                    int scanNumber = record.SpectrumData[0].Scannumber;
                    return CreateGraphicsScan(record, masses, intensities, basePeakMass, scanNumber, true);
                }
            }
            return null;
        }

        /// <summary>
        /// Turns parallel mass and intensity arrays into a centroid or profile scan, setting base
        /// peak values, scan number and a padded mass range.
        /// </summary>
        private GraphicsScan CreateGraphicsScan(HmaDatabaseRecord record, double[] arrayMasses, double[] arrayIntensities, double basePeakMass, int scanNumber, bool isCentroid)
        {
            double basePeakInten = 0;
            double maxPeakMass = 0;

            PeaksPoint[] peakPoints = new PeaksPoint[arrayMasses.Length];

            for (int i = 0; i < arrayMasses.Length; i++)
            {
                peakPoints[i].Position = arrayMasses[i];
                peakPoints[i].Intensity = arrayIntensities[i];

                // This loop picks the intensity at the highest mass; the check below then replaces
                // that value.
                if (arrayMasses[i] > maxPeakMass)
                {
                    maxPeakMass = arrayMasses[i];
                    basePeakInten = peakPoints[i].Intensity;
                }
            }


            if (basePeakInten != basePeakMass)
            {
                basePeakInten = basePeakMass;
            }

            PeaksPointArray peaksArray = new PeaksPointArray();
            peaksArray.PointsArray(peakPoints);

            GraphicsScan spectrumReading = new GraphicsScan(MassSpecServerDevice.MassSpecDevice.MS);
            // BasePeakMass receives basePeakInten, which by now equals the basePeakMass argument,
            // and BasePeakIntensity receives the largest intensity in the peak list.
            spectrumReading.BasePeakMass = basePeakInten;
            // An empty peak list gives a base peak intensity of 0.
            spectrumReading.BasePeakIntensity = arrayIntensities.Length > 0 ? arrayIntensities.Max() : 0;
            spectrumReading.IsCentroid = isCentroid;

            spectrumReading.ScanNumber = scanNumber;

            //set the lowmass and highmass
            if (record != null && record.SpectrumData.Count > 0)
            {
                HmaSpectrumData hmaSpectrum = record.SpectrumData[0];
                // The displayed mass range comes from the first spectrum's scan filter.
                ScanDefinition scanDef = ScanDefinition.FromString(hmaSpectrum.ScanFilter);
                if (hmaSpectrum != null && hmaSpectrum.blobMass != null && hmaSpectrum.blobMass.Length != 0)
                {
                    // When the filter gives no range, the smallest and largest peak masses are
                    // used instead.
                    if (scanDef.Ranges == null || scanDef.Ranges.Length == 0)
                    {
                        scanDef.Ranges = new Range[]{
                        new Range()
                    {
                        Low= hmaSpectrum.blobMass.Min(),
                        High= hmaSpectrum.blobMass.Max()
                    } };
                    }

                }

                if (scanDef.Ranges.Length != 0)
                {
                    // The range is widened by 10 on each side and floored at 0: Low 50 becomes 40,
                    // Low 8 becomes 0, High 500 becomes 510.
                    spectrumReading.LowMass = scanDef.Ranges[0].Low > 10 ? scanDef.Ranges[0].Low - 10 : 0;
                    spectrumReading.HighMass = scanDef.Ranges[0].High + 10;
                    spectrumReading.SetSegmentMassRange(scanDef.Ranges[0].Low, scanDef.Ranges[0].High);
                }
            }

            // The peaks are set last, after the mass range is in place.
            spectrumReading.SetReadings(peaksArray, peaksArray.Length);

            return spectrumReading;
        }
    }
}

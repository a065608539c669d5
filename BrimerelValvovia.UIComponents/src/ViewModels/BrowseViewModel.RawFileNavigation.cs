using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter.Events;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.CommonCore.RawFileReader;
using BrimerelValvovia.LibrarySearch.SearchAlgorithms;
using BrimerelValvovia.SharedServices.Interfaces;
using BrimerelValvovia.UIComponents.BaseClasses;
using BrimerelValvovia.UIComponents.Classes;
using BrimerelValvovia.UIComponents.Events;
using BrimerelValvovia.UIComponents.Interface;
using BrimerelValvovia.UIComponents.Properties;
using BrimerelValvovia.UIComponents.Views;
using BrimerelValvovia.SharedServices.Services;
using System.Xml;
using System.Xml.Linq;
using CommonServiceLocator;

namespace BrimerelValvovia.UIComponents.ViewModels
{
    /// <summary>
    /// This class includes the properties and methods related to BrowseView
    /// </summary>
    public partial class BrowseViewModel : BaseViewModel, IBrowseViewModel, IDataErrorInfo
    {
        // These fields and properties repeat members that BrowseViewModel.cs, .Constructors.cs
        // and .Commands.cs hold in full; the repeat stays out of the build.
#if BROWSEVIEWMODEL_REPEAT
        #region Private Variables
       
        /// <summary>
        /// Collection of compound classes present in the library database.
        /// </summary>
        private ObservableCollection<string> tempCompoundCollection;

        /// <summary>
        /// Collection of fragmentation types present in the library database.
        /// </summary>
        private ObservableCollection<string> tempfragmentationType;

        /// <summary>
        /// Collection of curated spectrum present in the library database.
        /// </summary>
        private ObservableCollection<string> tempCuratedSpectrum;
        /// <summary>
        /// List of records with property as checked.
        /// </summary>
        private List<HmaDatabaseRecord> checkedRecords;

        /// <summary>
        /// Library database access used for queries and updates.
        /// </summary>
        private LibrarySearchDB dbSearch;
        
        /// <summary>
        /// Specifies whether pagination is performed in the library grid.
        /// </summary>
        private bool paginationIsActive;

        /// <summary>
        /// Event aggregator used in workspace creation
        /// </summary>
        private IEventAggregator eventAggregator;

        /// <summary>
        /// Name of the raw file
        /// </summary>
        private string rawFileName;

        /// <summary>
        /// Service used to access the raw data
        /// </summary>
        private IRawDataService rawDataService;

        /// <summary>
        /// Current Scan Number
        /// </summary>
        private int currentScan;

        /// <summary>
        /// FilteredScans which is for filtering the scans
        /// </summary>
        private FilteredScans filteredscans;

        /// <summary>
        /// lowMass current scan
        /// </summary>
        private double lowMass;

        /// <summary>
        /// highMass value for high Mass textbox
        /// </summary>
        private double highMass;

        /// <summary>
        /// Auto Filters observable collection
        /// </summary>
        private ObservableCollection<string> autoFilters;

        /// <summary>
        /// Is Code Triggered flag
        /// </summary>
        private bool isCodeTriggered;

        /// <summary>
        /// Start scan from the filteredscans object
        /// </summary>
        private int startScan;

        /// <summary>
        /// MultiFilterClassList
        /// </summary>
        private ObservableCollection<MultiFilterClass> multiFilterClassList;

        /// <summary>
        /// Recent used DB File path
        /// </summary>
        private string recentUsedDBFilePath;

        #endregion    
        
        #region Public Properties

        /// <summary>
        /// Gets or sets closeTrigger.
        /// </summary>
        public bool CloseTrigger { get; set; }

        /// <summary>
        /// Gets or sets exportHistoryEnabled.
        /// </summary>
        public bool IsExportHistoryEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether average is enabled or not.
        /// </summary>
        public bool IsAverageEnabled { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether average is on or not.
        /// </summary>
        public bool IsAverageOn { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the curated scan is recalibrated or not.
        /// </summary>
        public bool IsCuratedScanRecalibrated { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether header is checked or not.
        /// </summary>
        public bool IsHeaderChecked { get; set; }

        /// <summary>
        /// Gets or sets how many spectra added to the library after the library creation/upgrade
        /// </summary>
        public int TotalSpectra { get; set; }

        /// <summary>
        /// Gets or sets the list of records with property as checked.
        /// </summary>
        public List<HmaDatabaseRecord> CheckedRecords { get; set; }

        /// <summary>
        /// Gets or sets a collection of all filters classes
        /// </summary>
        public ObservableCollection<MultiFilterClass> MultiFilterClassList { get; set; }

        /// <summary>
        /// Gets or sets the header to the tabs.This is overridded method.
        /// </summary>
        public override string TabHeader { get; set; }

        /// <summary>
        /// Gets or sets the communicator message
        /// </summary>
        public CommunicatorMessage Message { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether wait cursor is active or not
        /// </summary>
        public bool IsWaitCursor { get; set; }

        /// <summary>
        /// Gets or sets CurrentHeader property
        /// </summary>
        public TextBlock CurrentHeader { get; set; }

        /// <summary>
        /// Gets or sets the Curated Scan Header
        /// </summary>
        public string CuratedSpectrumHeader { get; set; }

        /// <summary>
        /// Gets or sets common GraphicsScan used for both selected and added scan plots
        /// </summary>
        public GraphicsScan CurrentGraphicScan { get; set; }

        /// <summary>
        /// Gets or sets TotalPage property
        /// </summary>
        public int TotalPage { get; set; }

        /// <summary>
        /// Gets or sets TotalCompound property
        /// </summary>
        public int TotalCompound { get; set; }

        /// <summary>
        /// Gets or sets page size property
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// Gets or sets the database limit
        /// </summary>
        public int Limit { get; set; }

        /// <summary>
        /// Gets or sets OffSet property
        /// </summary>
        public int OffSet { get; set; }

        /// <summary>
        /// Gets or sets the library record collection.
        /// </summary>
        public ObservableCollection<HmaDatabaseRecord> LibraryCollection { get; set; }

        /// <summary>
        /// Gets or sets the current page number in the library.
        /// </summary>
        public int CurrentPageNumber { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user has entered an integer value in the textbox or selected an integral value from the menu.
        /// </summary>
        public bool IsNumeric { get; set; }

        /// <summary>
        /// Gets or sets the database file.
        /// </summary>
        public string DataBaseFile { get; set; }

        /// <summary>
        /// Gets or sets the OriginalDataBaseFilePath.
        /// </summary>
        public string OriginalDataBaseFilePath { get; set; }

        /// <summary>
        /// Gets or sets compoundClasses property
        /// </summary>
        public ObservableCollection<string> CompoundClasses { get; set; }

        /// <summary>
        /// Gets or sets FragmentationType Property
        /// </summary>
        public ObservableCollection<string> FragmentationType { get; set; }

        /// <summary>
        /// Gets or sets CuratedSpectrum Property
        /// </summary>
        public ObservableCollection<string> CuratedSpectrum { get; set; }

        /// <summary>
        /// Gets or sets the selected page size in the library grid.
        /// </summary>
        public string SelectedPageSize { get; set; }

        /// <summary>
        /// Gets or sets the page sizes available and displayed in the dropdown at the bottom of the browser.
        /// </summary>
        public List<string> PageSizes { get; set; }

        /// <summary>
        /// Gets or sets the selected library record.
        /// </summary>
        public object SelectedLibraryRecord { get; set; }

        /// <summary>
        /// Variable to store the selected hmaDatabaseRecord.
        /// </summary>
        public HmaDatabaseRecord SelectedRecord { get; set; }

        /// <summary>
        /// Gets or sets the raw file name.
        /// </summary>
        public string RawFileName { get; set; }

        /// <summary>
        /// Defines the context of the popup control.
        /// </summary>
        public bool IsChromatogramFilterPinned { get; set; }

        /// <summary>
        /// Defines the context of the spectrum control.
        /// </summary>
        public bool IsLibrarySpectrumPinned { get; set; }

        /// <summary>
        /// Defines the context of the query spectrum control.
        /// </summary>
        public bool IsQuerySpectrumPinned { get; set; }

        /// <summary>
        /// Chromatogram region time.
        /// </summary>
        public double ChromatogramRetentionTime { get; set; }

        /// <summary>
        /// Gets or sets the SelectedScan property with value set in XAML grid click event.
        /// </summary>
        public Scan SelectedScan { get; set; }

        /// <summary>
        /// Gets or sets selected Curated Scan property with value set in xaml grid click event.
        /// </summary>
        public Scan CuratedScan { get; set; }

        /// <summary>
        /// Starttime
        /// </summary>
        public double StartTime { get; set; }

        /// <summary>
        /// Is Time range enabled flag
        /// </summary>
        public bool IsTimeRangeEnabled { get; set; }

        /// <summary>
        /// Gets or sets current Scan
        /// </summary>
        public int CurrentScan { get; set; }

        /// <summary>
        /// Gets or sets window units observable collection
        /// </summary>
        public ObservableCollection<string> WindowUnits { get; set; }

        /// <summary>
        /// Window Unit selected flag
        /// </summary>
        public string SelectedWindowUnit { get; set; }

        /// <summary>
        /// Selected Filter
        /// </summary>
        public string SelectedFilter { get; set; }

        /// <summary>
        /// Gets or sets TRaceType Observable Collection
        /// </summary>
        public ObservableCollection<string> TraceTypes { get; set; }

        /// <summary>
        /// Gets or sets endtime
        /// </summary>
        public double EndTime { get; set; }

        /// <summary>
        /// Gets or sets the Filtermass
        /// </summary>
        public double FilterMass { get; set; }

        /// <summary>
        /// Gets or Sets Masstolerance
        /// </summary>
        public double MassTolerance { get; set; }

        /// <summary>
        /// Gets or Sets High Mass
        /// </summary>
        public double HighMass { get; set; }

        /// <summary>
        /// Gets or Sets Low Mass
        /// </summary>
        public double LowMass { get; set; }

        /// <summary>
        /// IsFilterOptionEnabled flag
        /// </summary>
        public bool IsFilterOptionsEnabled { get; set; }
        /// <summary>
        /// Gets or sets the library index of the last scan displayed. This is use to facilitate the deletion of spectra. 
        /// </summary>
        public int? RawNumber { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates wheather createnewlibrary or open library.
        /// </summary>
        public bool IsNewLibrary { get; set; }
        #endregion
#endif

        /// <summary>
        /// Initialize RawFileProperties
        /// </summary>
        /// <param name="filteredScans">Filteredscans object</param>
        private void InitializeFilters(FilteredScans filteredScans)
        {
            // A null filter set leaves the time range and scan position unchanged.
            if (filteredScans == null)
            {
                return;
            }

            IsTimeRangeEnabled = true;
            this.filteredscans = filteredScans;
            // MoveFirst gives the first scan that passes the filter. A result of zero or less
            // means no scan matched, so the current scan is kept as the position.
            this.startScan = this.filteredscans.MoveFirst();
            if (this.startScan > 0)
            {
                this.CurrentScan = this.startScan;
                this.filteredscans.SpectrumPosition = this.startScan;
            }
            else
            {
                this.filteredscans.SpectrumPosition = this.CurrentScan;
            }
        }

        /// <summary>
        /// Open File
        /// </summary>
        /// <param name="filename">filename</param>
        /// <returns>boolean type</returns>
        private bool OpenDataFile(string filename)
        {
            // Null, empty or missing paths return false before the raw data service is asked to
            // open anything.
            if (string.IsNullOrEmpty(filename))
            {
                return false;
            }

            if (!File.Exists(filename))
            {
                return false;
            }

            return this.rawDataService.OpenFile(filename);
        }

        /// <summary>
        /// Initialize Raw File Properties
        /// </summary>
        private void InitializeRawFileProperties()
        {
            IsLibrarySpectrumPinned = true;
            IsChromatogramFilterPinned = false;
            IsQuerySpectrumPinned = false;
            this.rawFileName = string.Empty;
            // An existing raw data service is kept so that any file it has open stays available. A
            // new one is created only on first use.
            this.rawDataService = this.rawDataService == null ? new RawDataService() : this.rawDataService;
            this.autoFilters = new ObservableCollection<string>();
            this.lowMass = 0;
            this.highMass = 0;
            IsFilterOptionsEnabled = false;
            IsTimeRangeEnabled = false;
            this.MassTolerance = 0;
        }

        /// <summary>
        /// Initialize WInd units
        /// </summary>
        private void InitializeWindowUnits()
        {
            this.WindowUnits = new ObservableCollection<string>();
            this.WindowUnits.Add("mmu");
            this.WindowUnits.Add("ppm");
        }

        /// <summary>
        /// Initialize Trace types
        /// </summary>
        private void InitializeTraceTypes()
        {
            this.TraceTypes = new ObservableCollection<string>();
            this.TraceTypes.Add("TIC");
            this.TraceTypes.Add("Base Peak");
            this.TraceTypes.Add("Target Mass");
        }

        /// <summary>
        /// On Preview Key down
        /// </summary>
        /// <param name="args">arguments</param>
        private void OnPreviewKeyDown(object args)
        {
            try
            {
                // The command argument must be a Key. Any other type throws a cast error, which is
                // shown in the communicator.
                Key key = (Key)args;
                if (key == Key.Right)
                {
                    this.NavigateSpectrum(1);
                }
                else if (key == Key.Left)
                {
                    this.NavigateSpectrum(-1);
                }
            }
            catch (Exception ex)
            {
                this.DisplayErrorMsgInCommunicator(ex.Message);
            }
        }

        /// <summary>
        /// Navigation based on user selection (Right arrow/left arrow)
        /// </summary>
        /// <param name="flag">1 or -1</param>
        private void NavigateSpectrum(int flag)
        {
            // Navigation stops at either end of the filtered scans. A returned scan number of -1
            // means no scan was found, and the scan number is then left as it was.
            if ((flag == 1) && (this.filteredscans != null) && this.filteredscans.HasNextSpectrum)
            {
                int scanNumber = this.filteredscans.NextSpectrumNumber;
                this.CurrentScan = scanNumber != -1 ? scanNumber : this.currentScan;
            }

            if (flag == -1 && this.filteredscans != null && this.filteredscans.HasPreviousSpectrum)
            {
                int scanNumber = this.filteredscans.PreviousSpectrumNumber;
                this.CurrentScan = scanNumber != -1 ? scanNumber : this.currentScan;
            }

            // The retention time is updated even when the scan did not change at an end of the
            // range.
            this.UpdateRetentionTime();
        }

        /// <summary>
        /// Update start time 
        /// </summary>
        private void UpdateStartTime()
        {
            try
            {
                // A CurrentScan of zero or less means no scan has been loaded yet, so the
                // chromatogram is not rebuilt.
                if (this.CurrentScan > 0)
                {
                    if (this.rawDataService != null)
                    {
                        // StartTime is held inside the raw file's time range. A value below the
                        // range is raised to the file's start time, and a value past the file's
                        // end time also goes back to the start time, not to the end time.
                        if (this.StartTime < this.rawDataService.StartTime)
                        {
                            this.StartTime = this.rawDataService.StartTime;
                        }

                        if (this.StartTime > this.rawDataService.EndTime)
                        {
                            this.StartTime = this.rawDataService.StartTime;
                        }
                    }

                    this.UpdateChromatogramWithUpdatedParams();
                }
            }
            catch (Exception ex)
            {
                this.DisplayErrorMsgInCommunicator(ex.Message);
            }
        }

        /// <summary>
        /// Update the chromatogram with updated filters
        /// </summary>
        private void UpdateChromatogramWithUpdatedParams()
        {
            // The mass window is symmetric around FilterMass. For example, FilterMass 500 with a
            // tolerance of 0.005 gives LowMass 499.995 and HighMass 500.005. The chromatogram is
            // built only after both bounds are set.
            double tolerance = this.ActualTolerance(this.FilterMass);
            this.HighMass = this.FilterMass + tolerance;
            this.LowMass = this.FilterMass - tolerance;
            this.GenerateChromatogram();
        }

        /// <summary>
        /// Validate tolerance based on window unit (mmu,ppm)
        /// </summary>
        /// <param name="mass">mass</param>
        /// <returns>Validated tolerance in double</returns>
        private double ActualTolerance(double mass)
        {
            double tolerance;
            // The window units come from InitializeWindowUnits: index 1 is "ppm" and index 0 is
            // "mmu". For ppm the tolerance grows with the mass; for example, 5 ppm at mass 500
            // gives 5 * 1e-6 * 500 = 0.0025. For mmu it is fixed; for example, 5 mmu gives 0.005.
            // Any other unit uses MassTolerance as it stands. InitializeWindowUnits must run
            // before this method, or the indexing throws.
            if (this.SelectedWindowUnit == this.WindowUnits[1])
            {
                tolerance = this.MassTolerance * 1e-6 * mass;
            }
            else if (this.SelectedWindowUnit == this.WindowUnits[0])
            {
                tolerance = this.MassTolerance * 1e-3;
            }
            else
            {
                tolerance = this.MassTolerance;
            }

            return tolerance;
        }

        /// <summary>
        /// Update end time
        /// </summary>
        private void UpdateEndTime()
        {
            try
            {
                if (this.CurrentScan > 0)
                {
                    if (this.rawDataService != null)
                    {
                        // EndTime is held inside the raw file's time range. A value past the range
                        // is lowered to the file's end time, and a value before the file's start
                        // time also becomes the end time.
                        if (this.EndTime > this.rawDataService.EndTime)
                        {
                            this.EndTime = this.rawDataService.EndTime;
                        }

                        if (this.EndTime < this.rawDataService.StartTime)
                        {
                            this.EndTime = this.rawDataService.EndTime;
                        }
                    }

                    this.UpdateChromatogramWithUpdatedParams();
                }
            }
            catch (Exception ex)
            {
                this.DisplayErrorMsgInCommunicator(ex.Message);
            }
        }

        /// <summary>
        /// On Filter Param Updated method
        /// </summary>
        private void OnFilterParamUpdated()
        {
            try
            {
                // Nothing is redrawn until a scan has been loaded (CurrentScan > 0).
                if (this.CurrentScan > 0)
                {
                    this.UpdateChromatogramWithUpdatedParams();
                }
            }
            catch (Exception ex)
            {
                this.DisplayErrorMsgInCommunicator(ex.Message);
            }
        }

        /// <summary>
        /// Update Window Unit Filter
        /// </summary>
        private void UpdateWindowUnitFilter()
        {
            try
            {
                // Changes the code makes itself, marked by isCodeTriggered, must not set off a
                // second chromatogram rebuild.
                if (!this.isCodeTriggered)
                {
                    double tolerance = this.ActualTolerance(this.FilterMass);
                    this.HighMass = this.FilterMass + tolerance;
                    this.LowMass = this.FilterMass - tolerance;
                    this.GenerateChromatogram();
                }
            }
            catch (Exception ex)
            {
                this.DisplayErrorMsgInCommunicator(ex.Message);
            }
        }

        /// <summary>
        /// Update Selected Filter 
        /// </summary>
        private void UpdateSelectedFilter()
        {
            try
            {
                if (!this.isCodeTriggered)
                {
                    // Changing the scan filter resets averaging: the average option is turned on
                    // and greyed out.
                    this.GenerateChromatogram();
                    this.IsAverageEnabled = false;
                    this.IsAverageOn = true;
                }
            }
            catch (Exception ex)
            {
                this.DisplayErrorMsgInCommunicator(ex.Message);
            }
        }

        /// <summary>
        /// Update TraceTpe Filter
        /// </summary>
        private void UpdateTraceTypeFilter()
        {
            try
            {
                if (!this.isCodeTriggered)
                {
                    this.GenerateChromatogram();
                }
            }
            catch (Exception ex)
            {
                this.DisplayErrorMsgInCommunicator(ex.Message);
            }
        }

        /// <summary>
        /// Add spectra to the database.
        /// </summary>
        private void AddSpectrum()
        {
            int spectrumID;
            try
            {
                // Ask the user to save current changes if EDIT Metadata or EDIT Spectrum feature used
                this.SaveConfirm(true);

                // The spectrum is added to the last record the user checked, not to the selected
                // one.
                if ((this.CheckedRecords != null) && (this.CheckedRecords.Count > 0))
                {
                    var record = this.checkedRecords.LastOrDefault();
                    if (record != null)
                    {
                        var selectedRecordIndex = record.CompoundId;
                        double[] intensities = null;

                        // Check if the data has been recalibrated then use that to add to Curated Spectra
                        if (this.IsCuratedScanRecalibrated == true)
                        {
                            intensities = SelectedScan.PreferredIntensities;
                        }

                        // The kind of curated spectrum (average or threshold) is read from the
                        // header text, so the header wording must keep "Average" and "Threshold".
                        var isAverageSpectra = this.CuratedSpectrumHeader.Contains("Average");
                        var isThresholdSpectra = this.CuratedSpectrumHeader.Contains("Threshold");
                        if (this.dbSearch.AddThresholdedSpectra(this.RawFileName, this.ChromatogramRetentionTime, record, this.DataBaseFile, this.rawDataService, this.CuratedScan, out spectrumID, isAverageSpectra, isThresholdSpectra, this.IsCuratedScanRecalibrated, intensities) == true)
                        {
                            this.TotalSpectra++;
                            if (this.LibraryCollection != null)
                            {
                                int selectedIndex = this.LibraryCollection.IndexOf(this.LibraryCollection.Where(x => x.CompoundId == selectedRecordIndex).FirstOrDefault());

                                // The page is reloaded so that it shows the new spectrum. The
                                // reload replaces the records, so the record is looked up again by
                                // CompoundId afterwards.
                                this.UpdateCurrentPage(this.CurrentPageNumber);
                                this.IsDatabaseDirty = true;
                                if (this.LibraryCollection.Count > 0 && this.LibraryCollection[selectedIndex] != null && this.LibraryCollection[selectedIndex].SpectrumData != null)
                                {
                                    var spectrumDataIndex = this.LibraryCollection[selectedIndex].SpectrumData.IndexOf(this.LibraryCollection[selectedIndex].SpectrumData.Where(x => x.SpectrumID == spectrumID).FirstOrDefault());
                                    // If the new spectrum ID is not on the reloaded record, the
                                    // record's last spectrum is shown instead.
                                    if (spectrumDataIndex == -1)
                                    {
                                        spectrumDataIndex = this.LibraryCollection[selectedIndex].SpectrumData.IndexOf(this.LibraryCollection[selectedIndex].SpectrumData.LastOrDefault());
                                    }

                                    this.SelectedRecord = this.LibraryCollection[selectedIndex];

                                    if (this.SelectedRecord != null)
                                    {
                                        this.SelectedLibraryRecord = this.LibraryCollection[selectedIndex].SpectrumData[spectrumDataIndex];

                                        this.CurrentHeader = this.CreatePlotTitles(this.LibraryCollection[selectedIndex].SpectrumData[spectrumDataIndex]);
                                        this.CurrentGraphicScan = this.CreateGraphicsScanFromSpectrum(this.LibraryCollection[selectedIndex].SpectrumData[spectrumDataIndex], true);
                                        this.RawNumber = selectedIndex;
                                    }

                                    // The old instance in CheckedRecords is swapped for the
                                    // reloaded one, so the checked list points at the current page
                                    // objects.
                                    this.CheckedRecords.Remove(this.CheckedRecords.Where(x => x.CompoundId == selectedRecordIndex).FirstOrDefault());
                                    this.CheckedRecords.Add(this.LibraryCollection.Where(x => x.CompoundId == selectedRecordIndex).FirstOrDefault());
                                }
                            }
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
        /// Check if changes to be saved
        /// </summary>
        private void CheckIfChangesToBeSaved()
        {
            if (this.IsDatabaseDirty)
            {
                if (MessageBox.Show(Resources.DbModified_WarningLabel, Resources.Confirmation_Header, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    this.SaveInlineEditedChanges();

                    // Saving copies the working file over the original database file. Answering No
                    // keeps the dirty flag, so the user is asked again next time.
                    File.Copy(this.DataBaseFile, this.OriginalDataBaseFilePath, true);
                    this.IsDatabaseDirty = false;
                }
            }
        }

        /// <summary>
        /// Update the retention time onn the chromatogram.
        /// </summary>
        /// <param name="retentionTimeArgs">retention time arg.</param>
        private void OnRetentionTimeSelected(object retentionTimeArgs)
        {
            try
            {
                double retentionTime;
                // The argument is parsed from its text form, so anything that does not parse as a
                // double is ignored.
                if (Double.TryParse(retentionTimeArgs.ToString(), out retentionTime))
                {
                    this.ChromatogramRetentionTime = retentionTime;
                    var argsScanNumber = this.rawDataService.ScanNumberFromRetentionTime(retentionTime);
                    // A retention time that maps to no scan (-1) falls back to scan 1, so a scan
                    // is always shown.
                    if (argsScanNumber == -1)
                    {
                        argsScanNumber = 1;
                    }

                    this.UpdateScan(argsScanNumber);
                }
            }
            catch (Exception ex)
            {
                this.DisplayErrorMsgInCommunicator(ex.Message);
            }
        }

        /// <summary>
        /// Updates the most recently used database file list
        /// </summary>
        /// <param name="recentDbFile">Information about the most recently used database</param>
        private void UpdateRecentDbFiles(IRecentFileEntry recentDbFile)
        {
            // A null entry leaves the recent-file list untouched.
            if (recentDbFile != null)
            {
                XmlDocument doc = new XmlDocument();
                XmlNode root;
                XmlNodeList fileList;
                //// If there is no recent database file list yet, it will create the new one.
                if (!File.Exists(this.recentUsedDBFilePath))
                {
                    XmlElement parentNode = doc.CreateElement("MostRecentDbFiles");
                    doc.AppendChild(parentNode);
                }
                else
                {
                    doc.Load(this.recentUsedDBFilePath);
                }

                root = doc.SelectSingleNode("//MostRecentDbFiles");
                fileList = doc.SelectNodes("//MostRecentDbFiles//MostRecentFileEntry");

                // An entry is matched by its Directory attribute only, so two files with different
                // names in the same folder count as one entry. Every existing entry must carry a
                // Directory attribute, or this lookup throws.
                if (fileList.Cast<XmlNode>().Where(s => s.Attributes["Directory"].Value == recentDbFile.Directory).Count() == 0)
                {
                    // The list holds at most five entries. When it is full, the last entry is
                    // dropped before the new one is put at the front, so the entries stay ordered
                    // from most to least recently used.
                    if (fileList.Count == 5)
                    {
                        root.RemoveChild(fileList.Item(fileList.Count - 1));
                    }

                    XmlElement child = doc.CreateElement("MostRecentFileEntry");
                    child.SetAttribute("FileName", recentDbFile.FileName);
                    child.SetAttribute("Directory", recentDbFile.Directory);
                    // New entries go at the front, so the first entry is always the most recent
                    // one.
                    root.PrependChild(child);
                    doc.Save(this.recentUsedDBFilePath);
                }
                else
                {
                    // A database that is already listed is moved to the front, not added again.
                    // This keeps the list free of duplicates and saves it in its new order.
                    XmlNode node = fileList.Cast<XmlNode>().Where(s => s.Attributes["Directory"].Value == recentDbFile.Directory).FirstOrDefault();
                    if (node != null)
                    {
                        root.RemoveChild(node);
                        root.PrependChild(node);
                        doc.Save(this.recentUsedDBFilePath);
                    }
                }
            }
        }
        /// <summary>
        /// Create new library.
        /// </summary>
        private void OnCreateNewLibrary()
        {
            try
            {
                //// Check if database table has been updated i.e. for Add, Delete, Edit and Import.   
                this.CheckIfChangesToBeSaved();

                if (this.MultiFilterClassList != null)
                {
                    // A filter that is active on the old library is cleared, so it does not carry
                    // over to the new library.
                    if (this.MultiFilterClassList.Count(x => x.SelectedFilter == true) > 0)
                    {
                        this.MultiFilterClassList = null;
                    }
                }

                var folderBrowser = new System.Windows.Forms.SaveFileDialog
                {
                    CreatePrompt = false,
                    OverwritePrompt = false,
                    CheckFileExists = false,
                    CheckPathExists = false
                };

                folderBrowser.Filter = "Database file (*.db)|*.db";
                folderBrowser.Title = "New Library";

                bool? result;
                result = folderBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK ? true : false;

                if (result == true)
                {
                    this.IsNewLibrary = true;
                    this.DataBaseFile = string.Empty;
                    this.OriginalDataBaseFilePath = string.Empty;
                    this.IsExportHistoryEnabled = false;
                    // A new library starts at the first page size on offer.
                    this.SelectedPageSize = this.PageSizes[0];
                    this.LibraryLoadPageInitialization();

                    // DataBaseFile was cleared above. It stays empty if loading failed, and in
                    // that case the filter lists are not filled.
                    this.LoadSelectedLibrary(folderBrowser.FileName);

                    if (!string.IsNullOrEmpty(this.DataBaseFile))
                    {
                        this.tempCompoundCollection = this.GetCompoundClasses();
                        this.tempfragmentationType = this.GetFragmentationType();
                        this.tempCuratedSpectrum = this.GetCuratedSpectrum();
                    }   

                    // The view moves to page 1 only when the library has pages; otherwise the page
                    // number is left as it was.
                    int currentPageNumber = this.TotalPage != 0 ? 1 : this.CurrentPageNumber;
                    this.CurrentPageNumber = currentPageNumber;

                    //// Paging information
                    this.SetPageNumber();
                    //// Modified workspaceViewmodel
                    if (this.eventAggregator != null)
                    {
                        this.TabHeader = Path.GetFileNameWithoutExtension(this.OriginalDataBaseFilePath);
                        this.eventAggregator.GetEvent<AddWorkSpaceEvent>().Publish(1);
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show(Resources.UnExpected_Errormessage, "Contoso Instruments", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Gets the compound classes present in the library.
        /// </summary>
        /// <returns>ObservableCollection of string values.</returns>
        public ObservableCollection<string> GetCompoundClasses()
        {
            return this.dbSearch.GetCompoundClasses(this.DataBaseFile);
        }

        /// <summary>
        /// Gets the fragmentation types present in the library.
        /// </summary>
        /// <returns>ObservableCollection of string values.</returns>
        public ObservableCollection<string> GetFragmentationType()
        {
            return this.dbSearch.GetFragmentationType(this.DataBaseFile);
        }

        /// <summary>
        /// Gets the curated spectrum present in the library.
        /// </summary>
        /// <returns>ObservableCollection of string values.</returns>
        public ObservableCollection<string> GetCuratedSpectrum()
        {
            // Older databases without the curation type column get an empty list, not a query.
            bool isOldDb = DatabaseHelper.IsCurationTypeColumnPresent(this.DataBaseFile);
            if (!isOldDb)
            {
                return new ObservableCollection<string>();
            }

            return this.dbSearch.GetCuratedSpectrum(this.DataBaseFile);
        }

        /// <summary>
        /// Changes displayed in the library grid done by selecting different values the page size dropdown at the bottom of the library viewer.
        /// </summary>
        /// <param name="obj">selected page size object.</param>
        private void OnPageSizeChanged(object obj)
        {
            try
            {
                // Ask the user to save current changes if EDIT Metadata or EDIT Spectrum feature used
                this.SaveConfirm(false);
                // Any change of page size returns to the first page, at offset zero.
                this.OffSet = 0;
                this.CurrentPageNumber = 1;
                int pageSize;
                // A page size that is not a number (a choice such as "All") sets the limit to the
                // total number of compounds, so the whole library loads as one page.
                if (int.TryParse(this.SelectedPageSize, out pageSize))
                {
                    this.IsNumeric = true;
                    this.PageSize = pageSize;
                    this.Limit = this.PageSize;
                }
                else
                {
                    this.IsNumeric = false;
                    this.Limit = this.TotalCompound;
                }

                // The limit is stored in a static field, so it applies to every LibrarySearchDB
                // user.
                LibrarySearchDB.Limit = this.Limit;
                if (!string.IsNullOrEmpty(this.DataBaseFile))
                {
                    if (!this.IsNumeric)
                    {
                        this.CalculatePageSize(this.PageSize);
                    }

                    // This part of the code changes spectra when filter has been applied
                    if (this.MultiFilterClassList == null || this.MultiFilterClassList.Count(x => x.SelectedFilter == true) == 0)
                    {
                        this.ReLoadGrid();
                    }
                    else
                    {
                        this.DisplayMutiFilterData(this.MultiFilterClassList.ToList(), true);
                        this.UpdateRecordCheckedStatus();
                    }
                }
            }
            catch (Exception ex)
            {
                this.DisplayErrorMsgInCommunicator(ex.Message);
            }
        }

        /// <summary>
        /// Move to first page of the library.
        /// </summary>
        private void MoveFirstPage()
        {
            try
            {
                // Ask the user to save current changes if EDIT Metadata or EDIT Spectrum feature used
                this.SaveConfirm(false);
                this.IsWaitCursor = true;
                this.CurrentPageNumber = 1;
                this.PaginationOffsetCalculation(this.PageSize.ToString(), "First");
                // Page wise data fetching when Next/Prev/First/Last and free text in the page number box buttons
                if (this.MultiFilterClassList == null || this.MultiFilterClassList.Count(x => x.SelectedFilter == true) == 0)
                {
                    this.ReLoadGrid();
                }
                else
                {
                    this.DisplayMutiFilterData(this.MultiFilterClassList.ToList(), true);
                    this.UpdateRecordCheckedStatus();
                }

                // paginationIsActive is set only while the header check box is updated, so
                // handlers can tell a paging change apart from a user click.
                this.paginationIsActive = true;
                this.UpdateHeaderCheckBox();
                this.IsWaitCursor = false;
                this.paginationIsActive = false;
            }
            catch (Exception ex)
            {
                this.IsWaitCursor = false;
                this.DisplayErrorMsgInCommunicator(ex.Message);
            }
        }

        /// <summary>
        /// Can first page move execution.
        /// </summary>
        /// <returns>If true the first page can be moved, else first page can't be revisited.</returns>
        private bool CanFirstExecute()
        {
            if (this.CurrentPageNumber > 1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Move to previous page in the library.
        /// </summary>
        private void MovePreviousPage()
        {
            try
            {
                // Ask the user to save current changes if EDIT Metadata or EDIT Spectrum feature used
                this.SaveConfirm(false);
                this.IsWaitCursor = true;
                this.CurrentPageNumber = this.CurrentPageNumber - 1;
                this.PaginationOffsetCalculation(this.PageSize.ToString(), "Previous");
                if (this.MultiFilterClassList == null || this.MultiFilterClassList.Count(x => x.SelectedFilter == true) == 0)
                {
                    this.ReLoadGrid();
                }
                else
                {
                    this.DisplayMutiFilterData(this.MultiFilterClassList.ToList(), true);
                    this.UpdateRecordCheckedStatus();
                }

                this.paginationIsActive = true;
                this.UpdateHeaderCheckBox();
                this.IsWaitCursor = false;
                this.paginationIsActive = false;
            }
            catch (Exception ex)
            {
                this.IsWaitCursor = false;
                this.DisplayErrorMsgInCommunicator(ex.Message);
            }
        }

        /// <summary>
        /// Can previous page move execution.
        /// </summary>
        /// <returns>If true the previous page can be moved, else currrent page is the first page with page number 1.</returns>
        private bool CanPreviousExecute()
        {
            // Previous is turned off when all records are shown on one page.
            if (this.CurrentPageNumber > 1 && this.IsNumeric)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Move to nextpage in the library.
        /// </summary>
        private void MoveNextPage()
        {
            try
            {
                // Ask the user to save current changes if EDIT Metadata or EDIT Spectrum feature used
                this.SaveConfirm(false);
                this.IsWaitCursor = true;
                this.CurrentPageNumber = this.CurrentPageNumber + 1;
                this.PaginationOffsetCalculation(this.PageSize.ToString(), "Next");
                if (this.MultiFilterClassList == null || this.MultiFilterClassList.Count(x => x.SelectedFilter == true) == 0)
                {
                    this.ReLoadGrid();
                }
                else
                {
                    this.DisplayMutiFilterData(this.MultiFilterClassList.ToList(), true);
                    this.UpdateRecordCheckedStatus();
                }

                this.paginationIsActive = true;
                this.UpdateHeaderCheckBox();
                this.IsWaitCursor = false;
                this.paginationIsActive = false;
            }
            catch (Exception ex)
            {
                this.IsWaitCursor = false;
                this.DisplayErrorMsgInCommunicator(ex.Message);
            }
        }

        /// <summary>
        /// Updates the header check box when all records on the page are checked.
        /// </summary>
        private void UpdateHeaderCheckBox()
        {
            if (this.LibraryCollection != null && this.LibraryCollection.Count > 0)
            {
                // The header box is checked only when every record on the page is selected. An
                // empty page leaves the box unchanged.
                var temp = this.LibraryCollection.Where(x => x.IsSelected == true);
                if (temp != null && temp.Count() == this.LibraryCollection.Count)
                {
                    this.IsHeaderChecked = true;
                }
                else
                {
                    this.IsHeaderChecked = false;
                }
            }
        }

        /// <summary>
        /// Can next move execution.
        /// </summary>
        /// <returns>If true the next can be moved, else current page is the last page to be visited</returns>
        private bool CanNextExecute()
        {
            // Next and Last need a loaded database, numeric paging, at least one page, and a
            // current page that is not the last page.
            if (this.CurrentPageNumber != this.TotalPage && !string.IsNullOrEmpty(this.DataBaseFile) && this.IsNumeric && this.TotalPage != 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Move to the last page in the library.
        /// </summary>
        private void MoveLastPage()
        {
            try
            {
                // Ask the user to save current changes if EDIT Metadata or EDIT Spectrum feature used
                this.SaveConfirm(false);
                this.IsWaitCursor = true;
                this.CurrentPageNumber = this.TotalPage;
                this.PaginationOffsetCalculation(this.PageSize.ToString(), "Last");
                // Page wise data fetching when Next/Prev/First/Last and free text in the page number box buttons
                if (this.MultiFilterClassList == null || this.MultiFilterClassList.Count(x => x.SelectedFilter == true) == 0)
                {
                    this.ReLoadGrid();
                }
                else
                {
                    this.DisplayMutiFilterData(this.MultiFilterClassList.ToList(), true);
                    this.UpdateRecordCheckedStatus();
                }

                this.paginationIsActive = true;
                this.UpdateHeaderCheckBox();
                this.IsWaitCursor = false;
                this.paginationIsActive = false;
            }
            catch (Exception ex)
            {
                this.IsWaitCursor = false;
                this.DisplayErrorMsgInCommunicator(ex.Message);
            }
        }

        /// <summary>
        /// Can last page move execution.
        /// </summary>
        /// <returns>If true the last page can be moved, else current page is the last page to be visited.</returns>
        private bool CanLastExecute()
        {
            if (this.CurrentPageNumber != this.TotalPage && !string.IsNullOrEmpty(this.DataBaseFile) && this.IsNumeric && this.TotalPage != 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Update current page contents based on the textbox value.
        /// </summary>
        /// <param name="param">Page number of the page to be displayed.</param>
        private void UpdateCurrentPageContents(object param)
        {
            try
            {
                // Ask the user to save current changes if EDIT Metadata or EDIT Spectrum feature used
                this.SaveConfirm(false);
                this.UpdateCurrentPage(param);
            }
            catch (Exception ex)
            {
                this.DisplayErrorMsgInCommunicator(ex.Message);
            }
        }

        /// <summary>
        /// Update current page based on the text box value.
        /// </summary>
        /// <param name="param">Page number to be visited.</param>
        private void UpdateCurrentPage(object param)
        {
            try
            {
                if (param != null)
                {
                    this.IsWaitCursor = true;
                    // The parameter must convert to an int. Text that does not convert throws, and
                    // the error is shown in the communicator.
                    this.CurrentPageNumber = Convert.ToInt32(param);
                    // Unlike the paging buttons, this call uses SelectedPageSize and not PageSize.
                    this.PaginationOffsetCalculation(this.SelectedPageSize, string.Empty);
                    // Page wise data fetching when Next/Prev/First/Last and free text in the page number box buttons
                    if (this.MultiFilterClassList == null || this.MultiFilterClassList.Count(x => x.SelectedFilter == true) == 0)
                    {
                        this.ReLoadGrid();
                    }
                    else
                    {
                        this.DisplayMutiFilterData(this.MultiFilterClassList.ToList(), true);
                        this.UpdateRecordCheckedStatus();
                    }

                    this.paginationIsActive = true;
                    this.UpdateHeaderCheckBox();
                    this.IsWaitCursor = false;
                    this.paginationIsActive = false;
                }
            }
            catch (Exception ex)
            {
                this.DisplayErrorMsgInCommunicator(ex.Message);
            }
        }
        /// <summary>
        /// Event is called to show the Multifilter UI.
        /// </summary>
        private void ShowMultifilterFilters()
        {
            try
            {
                this.CloseTrigger = false;
                // The filter lists cached when the library was loaded are shown again here, with
                // no new query.
                this.CompoundClasses = this.tempCompoundCollection;
                this.FragmentationType = this.tempfragmentationType;
                this.CuratedSpectrum = this.tempCuratedSpectrum;
                NestedFilterBrowseView multiFilterView = new NestedFilterBrowseView { DataContext = this };

                //// For view nested grid default rows
                if (this.MultiFilterClassList == null)
                {
                    this.MultiFilterClassList = new ObservableCollection<MultiFilterClass>();
                    for (int index = 0; index < 6; index++)
                    {
                        this.MultiFilterClassList.Add(new MultiFilterClass());
                    }
                }

                // The dialog is modal and uses this view model as its DataContext, so any changes
                // it makes apply directly to this screen's state.
                multiFilterView.ShowDialog();
            }
            catch (Exception ex)
            {
                this.DisplayErrorMsgInCommunicator(ex.Message);
            }
        }
    }
}

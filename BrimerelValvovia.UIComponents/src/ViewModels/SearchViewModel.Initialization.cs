/*
 * Sets up the library-search view model and handles the raw-file and chromatogram interaction that
 * follows. The constructor sets flags, fills the unit and trace-type lists, and creates the
 * commands. It then loads the default libraries with their compound and spectra counts and applies
 * the saved query parameters. Later, opening a raw file runs Update: open the file, take its time
 * range, rebuild the filter choices, then generate the chromatogram. Handlers for filter, unit,
 * mass and time edits recompute the mass window and regenerate the chromatogram. The
 * isCodeTriggered flag mutes some of those handlers while InitFilterControl assigns values itself.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.CommonCore.PlotCore;
using BrimerelValvovia.CommonCore.WpfMOLFileIO;
using BrimerelValvovia.LibrarySearch.SearchAlgorithms;
using BrimerelValvovia.LibrarySearch.SearchCore;
using BrimerelValvovia.UIComponents.BaseClasses;
using BrimerelValvovia.UIComponents.Controls;
using BrimerelValvovia.UIComponents.Events;
using BrimerelValvovia.UIComponents.EventArguments;
using BrimerelValvovia.UIComponents.Interface;
using BrimerelValvovia.UIComponents.Classes;
using System.Windows.Input;
using MvvmDialogs.FrameworkDialogs.OpenFile;
using Prism.Commands;
using Prism.Events;
using CommonServiceLocator;
using BrimerelValvovia.UIComponents.Properties;
using BrimerelValvovia.SharedServices.Services;
using MvvmDialogs;
using System.Data;
using System.ComponentModel;

namespace BrimerelValvovia.UIComponents.ViewModels
{
    /// <summary>
    /// Defines the data context for the LibrarySearch view
    /// </summary>
    public partial class SearchViewModel : BaseViewModel, ISearchViewModel, IModalDialogViewModel
    {
        #region Variables

        /// <summary>
        /// Starts as an empty collection, so the getter returns a usable collection until a caller
        /// assigns another one.
        /// </summary>
        private ObservableCollection<object> selectedCompoundClasses = new ObservableCollection<object>();
        private ObservableCollection<object> selectedCuratedSpectrum = new ObservableCollection<object>();
        /// <summary>
        /// Starts empty; the constructor replaces it with the path returned by
        /// RecentFileEntry.GetRecentFileListPath.
        /// </summary>
        private string recentlyUsedDBFilePath = string.Empty;
        /// <summary>
        /// Created unsignaled, so a WaitOne on it blocks until Set is called; each Set releases one
        /// waiter and then resets by itself.
        /// </summary>
        private AutoResetEvent awaitReplyOnRequestEvent = new AutoResetEvent(false);
        private string dbMultipleLibraries = string.Empty;
        /// <summary>
        /// Kept as text, starting at "0".
        /// </summary>
        private string dbMultipleLibrariesHeight = "0";
        #endregion

        #region Constructor

        /// <summary>
        /// constructor
        /// </summary>
        public SearchViewModel(IDialogService dialogService, IDefaultSearchParameters defaultParams)
        {
            // The aggregator comes from the service locator, not from the constructor arguments,
            // so the locator has to be configured before this view model is built.
            eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            // Stays disabled unless InitializeDefaultSearchParameters finds at least one default
            // library and enables it.
            IsFindButtonEnabled = false;
            IsRibbonEnabled = true;
            //Below initialization comes from base class
            IsProgressVisible = false;
            IsSpectrumsEnabled = true;
            BusyIndicatorText = string.Empty;
            IsCancelButtonVisible = true;

            // Kept for OnRawFileOpenCommand, which shows the open-file dialog through it.
            _dialogService = dialogService;

            // Must run before InitializeDefaultSearchParameters: it creates rawDataService and
            // searchDb and sets TabHeader. InitializeDefaultSearchParameters calls
            // TabHeader.Contains, which would throw on a null header.
            InitializeProperties();
            // ActualTolerance and InitFilterControl index WindowUnits[0] and [1], so this list has
            // to exist before either can run.
            InitializeWindowUnits();
            // InitFilterControl picks TraceTypes[0] as the default trace, so the list is filled
            // here first.
            InitializeTraceTypes();
            FragmentToleranceUnitInitialization();

            // ToList copies the static field list, so later changes to FilterFields do not alter
            // LibrarySearchDB.SearchFields.
            FilterFields = LibrarySearchDB.SearchFields.ToList();
            // Written to the backing field, so no change notification is raised at this point.
            searchResults = new ObservableCollection<HmaDatabaseRecord>() { };
            HasData = false;
            // Commands are created before any code path can execute them; for example, the
            // GridData setter calls FilterSelectionCommand.Execute, which would fail on a null
            // command.
            InitializeCommandHandlers();
            IsNegativePlotAllowed = true;
            // Filled before the saved defaults are applied at the end of the constructor, which
            // set SelectedPrecursorToleranceUnit.
            PrecursorToleranceUnitInitialization();
            IsCompoundClassVisible = false;
            IsFilterFieldVisible = true;
            IsExportEnabled = false;
            DbCount = 0;

            // These four collections must exist before InitializeDefaultSearchParameters runs,
            // because it calls statisticsDictionary.Clear and Add.
            CurrentLibraries = new List<string>();
            SelectedLibraries = new List<string>();
            searchingLibraries = new List<string>();
            statisticsDictionary = new Dictionary<string, List<int>>();

            // InitializeDefaultSearchParameters and InitializeDefaultQuerySpectrumParameters read
            // every saved value from this object, so it is stored before they are called.
            defaultSearchParams = defaultParams;
            recentlyUsedDBFilePath = new RecentFileEntry().GetRecentFileListPath();
            IsNewSearchEnabled = false;

            // Set before the defaults are loaded; that step appends "*" to this header when
            // libraries are present.
            SelectedLibrariesHeader = Resources.SelectedLibraries_Label;

            // Loads the default libraries and then the query defaults; any exception is caught
            // inside and shown in the communicator, so construction itself does not fail.
            InitializeDefaultSearchParameters();
            OpenRecentLibraryCommand = new DelegateCommand<object>(OpenRecentLibrary);

            CancelTaskCommand = new DelegateCommand(CancelTask);
            FilterCommand = new DelegateCommand(FilterLibrary);

            // Fixed text, separate from TabHeader, which InitializeDefaultSearchParameters may
            // leave unchanged when it contains "__".
            OriginalTabHeader = "Library Search";
        }

        #endregion Constructor

        #region Public Properties

        public DelegateCommand CancelTaskCommand { get; set; }

        public DelegateCommand FilterCommand { get; private set; }

        /// <summary>
        /// Created in the constructor, not in InitializeCommandHandlers, with OpenRecentLibrary as
        /// its handler and no CanExecute check.
        /// </summary>
        public DelegateCommand<object> OpenRecentLibraryCommand { get; set; }

        /// <summary>
        /// Assigned in InitializeCommandHandlers and bound to ExportData.
        /// </summary>
        public DelegateCommand ExportSearchResultsCommand { get; set; }

        /// <summary>
        /// Gets AddNewSearchWorkSpaceCommand
        /// </summary>
        public DelegateCommand AddNewSearchWorkSpaceCommand { get; private set; }

        /// <summary>
        /// Gets SelectLibraryCommand
        /// </summary>
        public DelegateCommand SelectLibraryCommand { get; private set; }

        /// <summary>
        /// Gets FilterParamsUpdatedCommand
        /// </summary>
        public DelegateCommand FilterParamsUpdatedCommand { get; private set; }

        /// <summary>
        /// Gets FilterChangedCommand
        /// </summary>
        public DelegateCommand FilterChangedCommand { get; private set; }

        /// <summary>
        /// Gets TraceTypeChangedCommand
        /// </summary>
        public DelegateCommand TraceTypeChangedCommand { get; private set; }

        /// <summary>
        /// Gets WindowUnitChangedCommand
        /// </summary>
        public DelegateCommand WindowUnitChangedCommand { get; private set; }

        /// <summary>
        /// Gets StartTimeUpdatedCommand
        /// </summary>
        public DelegateCommand StartTimeUpdatedCommand { get; private set; }

        /// <summary>
        /// Gets EndTimeUpdatedCommand
        /// </summary>
        public DelegateCommand EndTimeUpdatedCommand { get; private set; }

        /// <summary>
        /// Gets PreviewKeyDownCommand
        /// </summary>
        public DelegateCommand<object> PreviewKeyDownCommand { get; private set; }

        /// <summary>
        /// Gets RetentionTimeSelectedCommand
        /// </summary>
        public DelegateCommand<object> RetentionTimeSelectedCommand { get; private set; }

        /// <summary>
        /// Gets or sets RawFileName.
        /// </summary>
        public string RawFileName
        {
            get
            {
                return rawFileName;
            }

            set
            {
                rawFileName = value;
                OnPropertyChanged("RawFileName");
                // An empty or whitespace name, or a view that is not a new-search view, only
                // stores the name. Otherwise the file is opened and the chromatogram built right
                // away through OnRawFileOpenNewSearch.
                if (!string.IsNullOrWhiteSpace(rawFileName) && IsNewSearchView)
                {
                    OnRawFileOpenNewSearch(); //this is required when new search is selected now new raw file selected
                }
            }
        }

        /// <summary>
        /// Gets or sets ChromatogramData.
        /// </summary>
        public ChromatogramGenerationArgs ChromatogramData
        {
            get
            {
                return chromatogramData;
            }

            set
            {
                chromatogramData = value;
                OnPropertyChanged("ChromatogramData");
            }
        }

        /// <summary>
        /// Gets or sets ChromatogramRetentionTime.
        /// </summary>
        public double ChromatogramRetentionTime
        {
            get
            {
                return retentionTime;
            }

            set
            {
                retentionTime = value;
                OnPropertyChanged("ChromatogramRetentionTime");
            }
        }

        /// <summary>
        /// Gets or sets FilterMass.
        /// </summary>
        public double FilterMass
        {
            get
            {
                return filterMass;
            }

            set
            {
                filterMass = value;
                OnPropertyChanged("FilterMass");
            }
        }


        /// <summary>
        /// Gets or sets SelectedScan.
        /// </summary>
        public Scan SelectedScan
        {
            get
            {
                return scan;
            }

            set
            {
                scan = value;
                OnPropertyChanged("SelectedScan");
            }
        }

        /// <summary>
        /// Gets or sets ScanHeader.
        /// </summary>
        public string ScanHeader
        {
            get
            {
                return scanHeader;
            }

            set
            {
                scanHeader = value;
                OnPropertyChanged("ScanHeader");
            }
        }

        /// <summary>
        /// Gets or sets CommunicatorMessage.
        /// </summary>
        public CommunicatorMessage Message
        {
            get
            {
                return errorMessage;
            }

            set
            {
                SetProperty(ref errorMessage, value);
            }
        }

        /// <summary>
        /// Gets or sets IsWaitCursor.
        /// </summary>
        public bool IsWaitCursor
        {
            get
            {
                return isWaitCursor;
            }

            set
            {
                isWaitCursor = value;
                OnPropertyChanged("IsWaitCursor");
            }
        }

        /// <summary>
        /// Gets or sets FilterFieldsList.
        /// </summary>
        public List<string> FilterFields
        {
            get
            {
                return filterFields;
            }

            set
            {
                filterFields = value;
                OnPropertyChanged("FilterFields");
            }
        }

        /// <summary>
        /// Gets or sets HighResScoreCutOff.
        /// </summary>
        public int ScoreCutOff
        {
            get
            {
                return scoreCutOff;
            }

            set
            {
                // A changed cutoff re-enables Apply once after a search has disabled it. Example:
                // 70 to 80 with IsApplyDisabledAfterSearch true sets IsApplyEnabled true and
                // clears the flag; assigning 80 again changes nothing, though the notification is
                // still raised.
                if (scoreCutOff != value)
                {
                    if (IsApplyDisabledAfterSearch)
                    {
                        IsApplyEnabled = true;
                        IsApplyDisabledAfterSearch = false;
                    }
                }

                scoreCutOff = value;
                OnPropertyChanged("ScoreCutOff");
            }
        }

        /// <summary>
        /// Gets or sets HighResScore.
        /// </summary>
        public ObservableCollection<HmaDatabaseRecord> SearchResults
        {
            get
            {
                return searchResults;
            }

            set
            {
                searchResults = value;
                OnPropertyChanged("SearchResults");
            }
        }

        /// <summary>
        /// Gets or sets SearchHits.
        /// </summary>
        public int SearchHits
        {
            get
            {
                return searchHits;
            }

            set
            {
                // Same rule as ScoreCutOff: only an actual change of the hit count re-enables
                // Apply, and only while IsApplyDisabledAfterSearch is set.
                if (searchHits != value)
                {
                    if (IsApplyDisabledAfterSearch)
                    {
                        IsApplyEnabled = true;
                        IsApplyDisabledAfterSearch = false;
                    }
                }
                searchHits = value;
                OnPropertyChanged("SearchHits");
            }
        }

        /// <summary>
        /// Gets or sets HasData.
        /// </summary>
        public bool HasData
        {
            get
            {
                return hasData;
            }

            set
            {
                hasData = value;
                OnPropertyChanged("HasData");
            }
        }

        /// <summary>
        /// Gets or sets MoleculeStructure.
        /// </summary>
        public MoleculeStructureBuilder MoleculeStructure
        {
            get
            {
                return molecularStructure;
            }

            set
            {
                molecularStructure = value;
                OnPropertyChanged("MoleculeStructure");
            }
        }

        /// <summary>
        /// Gets or sets SelectredGrapicScan.
        /// </summary>
        public GraphicsScan SelectedGrapicScan
        {
            get
            {
                return selectedGrapicScan;
            }

            set
            {
                selectedGrapicScan = value;
                OnPropertyChanged("SelectedGrapicScan");
            }
        }



        /// <summary>
        /// Gets or sets the difference spectrum data
        /// </summary>
        public GraphicsScan DifferenceSpectrumScan
        {
            get
            {
                return differenceSpectrumScan;
            }

            set
            {
                differenceSpectrumScan = value;
                OnPropertyChanged("DifferenceSpectrumScan");
            }
        }

        /// <summary>
        /// Gets or sets the library spectrum header
        /// </summary>
        public TextBlock LibrarySpectrumHeader
        {
            get
            {
                return librarySpectrumHeader;
            }

            set
            {
                librarySpectrumHeader = value;
                OnPropertyChanged("LibrarySpectrumHeader");
            }
        }

        /// <summary>
        /// Gets or sets the difference spectrum mass range
        /// </summary>
        public MassRange MassRangeValuesDifferenceSpectrum
        {
            get
            {
                return massRangeValuesDifferenceSpectrum;
            }

            set
            {
                massRangeValuesDifferenceSpectrum = value;
                OnPropertyChanged("MassRangeValuesDifferenceSpectrum");
            }
        }

        /// <summary>
        /// Gets or sets the library spectrum mass range
        /// </summary>
        public MassRange MassRangeValuesLibrarySpectrum
        {
            get
            {
                return massRangeValuesLibrarySpectrum;
            }

            set
            {
                massRangeValuesLibrarySpectrum = value;
                OnPropertyChanged("MassRangeValuesLibrarySpectrum");
            }
        }

        /// <summary>
        /// Gets or sets the query spectrum mass range
        /// </summary>
        public MassRange MassRangeValuesQuerySpectrum
        {
            get
            {
                return massRangeValuesQuerySpectrum;
            }

            set
            {
                massRangeValuesQuerySpectrum = value;
                OnPropertyChanged("MassRangeValuesQuerySpectrum");
            }
        }

        /// <summary>
        /// gets or sets the flag which decides to plot negative plot
        /// </summary>
        public bool IsNegativePlotAllowed
        {
            get
            {
                return isNegativePlotAllowed;
            }

            set
            {
                isNegativePlotAllowed = value;
                OnPropertyChanged("IsNegativePlotAllowed");
            }
        }

        /// <summary>
        /// Gets or sets SelectedCompoundClasses
        /// </summary>
        public ObservableCollection<object> SelectedCompoundClasses
        {
            get
            {
                return selectedCompoundClasses;
            }
            set
            {
                selectedCompoundClasses = value;
                OnPropertyChanged("SelectedCompoundClasses");
            }
        }

        /// <summary>
        /// Gets or sets CompoundClass
        /// </summary>
        public ObservableCollection<string> CompoundClasses
        {
            get
            {
                return compoundClasses;
            }
            set
            {
                compoundClasses = value;
                OnPropertyChanged("CompoundClasses");
            }
        }

        /// <summary>
        /// Gets or sets FragmentationType
        /// </summary>
        public string FragmentationType
        {
            get
            {
                return fragmentationType;
            }
            set
            {
                fragmentationType = value;
                OnPropertyChanged("FragmentationType");
            }
        }
        /// <summary>
        /// Gets or sets IsCompoundClassVisible.
        /// </summary>
        public bool IsCompoundClassVisible
        {
            get { return isCompoundClassVisible; }
            set
            {
                isCompoundClassVisible = value;
                OnPropertyChanged("IsCompoundClassVisible");
            }
        }

        /// <summary>
        /// Gets or sets IsFilterFieldVisible.
        /// </summary>
        public bool IsFilterFieldVisible
        {
            get { return isFilterFieldVisible; }
            set
            {
                isFilterFieldVisible = value;
                OnPropertyChanged("IsFilterFieldVisible");
            }
        }

        /// <summary>
        /// Gets or sets IsOptDbScoreVisible.
        /// </summary>
        public bool IsOptDbScoreVisible
        {
            get { return isOptDbScoreVisible; }
            set
            {
                isOptDbScoreVisible = value;
                OnPropertyChanged("IsOptDbScoreVisible");
            }
        }

        /// <summary>
        /// Gets or sets IsNistScoreVisible.
        /// </summary>
        public bool IsNistScoreVisible
        {
            get { return isNistScoreVisible; }
            set
            {
                isNistScoreVisible = value;
                OnPropertyChanged("IsNistScoreVisible");
            }
        }

        /// <summary>
        /// Gets or sets IsHighResScoreVisible.
        /// </summary>
        public bool IsHighResScoreVisible
        {
            get { return isHighResScoreVisible; }
            set
            {
                isHighResScoreVisible = value;
                OnPropertyChanged("IsHighResScoreVisible");
            }
        }

        /// <summary>
        /// Gets or sets CuratedSpectrum
        /// </summary>
        public ObservableCollection<string> CuratedSpectrum
        {
            get
            {
                return curatedSpectrum;
            }
            set
            {
                curatedSpectrum = value;
                OnPropertyChanged("CuratedSpectrum");
            }
        }

        /// <summary>
        /// Gets or sets GridData, which will udpate its corresponding bindings of the criterion grid and
        /// issues the filter selection command after updating the filter list
        /// </summary>
        public List<NestedFilter> GridData
        {
            get { return gridData; }
            set
            {
                SetProperty(ref gridData, value);
                // A null or empty list is only stored. A non-empty list in a new-search view also
                // runs FilterSelectionCommand, which is bound to FiltersSelected.
                if (gridData != null && gridData.Count > 0 && IsNewSearchView)
                {
                    FilterSelectionCommand.Execute();
                }
            }
        }

        /// <summary>
        /// Gets or sets SelectedFilterItem
        /// </summary>
        public List<NestedFilter> SelectedFilterItem { get; set; }

        /// <summary>
        /// Gets or sets CloseTrigger
        /// </summary>
        public bool CloseTrigger
        {
            get { return closeTrigger; }
            set { SetProperty(ref closeTrigger, value); }
        }

        /// <summary>
        /// Gets or sets RetentionTimeArgs, which selects the retention time in a new search view
        /// </summary>
        public object RetentionTimeArgs
        {
            get { return retentionTimeArgs; }
            set
            {
                retentionTimeArgs = value;
                SetProperty(ref retentionTimeArgs, value);
                // Non-null arguments in a new-search view go to OnRetentionTimeSelected, the same
                // handler that RetentionTimeSelectedCommand uses.
                if (retentionTimeArgs != null && IsNewSearchView)
                {
                    OnRetentionTimeSelected(retentionTimeArgs);
                }
            }
        }

        /// <summary>
        /// Gets or sets RetentionTimeArgs1
        /// </summary>
        public object RetentionTimeArgs1
        {
            get { return retentionTimeArgs1; }
            set
            {
                retentionTimeArgs1 = value;
                SetProperty(ref retentionTimeArgs1, value);
            }
        }

        /// <summary>
        /// Gets or sets OpenRawFileCommand
        /// </summary>
        public DelegateCommand OpenRawFileCommand { get; private set; }

        /// <summary>
        /// Bound to DoSearchOnDatabase in InitializeCommandHandlers.
        /// </summary>
        public DelegateCommand ApplySearchCommand { get; set; }

        /// <summary>
        /// Bound to SelectedItemChanged; the existing comment there says the result grid raises it
        /// on double click.
        /// </summary>
        public DelegateCommand<object> SelectionChangedCommand { get; set; }

        /// <summary>
        /// Gets or sets SpectrumSelectionCommand
        /// </summary>
        public DelegateCommand<SpectrumRegionSelectionArgs> SpectrumSelectionCommand { get; set; }

        /// <summary>
        /// Gets or sets ResetScalingCommand
        /// </summary>
        public DelegateCommand ResetScalingCommand { get; set; }

        /// <summary>
        /// Gets or sets FilterSelectionCommand
        /// </summary>
        public DelegateCommand FilterSelectionCommand { get; set; }

        /// <summary>
        /// Gets or sets HandleFilterCommand
        /// </summary>
        public DelegateCommand HandleFilterCommand { get; set; }

        /// <summary>
        /// Gets or sets CheckboxSelectionCommand
        /// </summary>
        public DelegateCommand<object> CheckboxSelectionCommand { get; set; }
        /// <summary>
        /// Closes the poup
        /// </summary>
        public void ClosePopup()
        {
            // Bound through HandleFilterCommand; the view watches CloseTrigger to close the filter
            // popup.
            CloseTrigger = true;
        }

        /// <summary>
        /// Selects all the checboxes of all the fields under the particular category of criterion
        /// </summary>
        /// <param name="param">The flag determining whether all the checkboxes needs to be selected or deselected</param>
        public void CheckBoxCheck(object param)
        {
            // Convert.ToBoolean turns null into false and parses "True"/"False" strings; any other
            // string throws FormatException. GridData must be non-null in both branches.
            if (Convert.ToBoolean(param))
            {
                // Only rows that are still unchecked are touched: they become checked and both
                // criterion error flags are raised. Rows that were already checked keep their
                // current error flags.
                GridData
                   .Where(data => data.IsFilterChecked == false)
                   .ToList()
                   .ForEach(i =>
                   {
                       i.IsFilterChecked = true;
                       i.Criterion1Error = true;
                       i.Criterion2Error = true;
                   });
            }
            else
            {
                // Clearing resets every row, checked or not, and lowers both error flags.
                GridData
                    .ForEach(i =>
                    {
                        i.IsFilterChecked = false;
                        i.Criterion1Error = false;
                        i.Criterion2Error = false;
                    });
            }

        }

        /// <summary>
        /// Copies the saved query-spectrum defaults into the bound properties. Each pair of radio
        /// flags is derived from one saved value, so the two flags always end up opposite.
        /// </summary>
        private void InitializeDefaultQuerySpectrumParameters()
        {
            SearchHits = defaultSearchParams.SearchHits;
            ScoreCutOff = defaultSearchParams.ScoreCutOff;
            SelectedFilterCategory = defaultSearchParams.SelectedFilterCategory;
            FilterQueryText = defaultSearchParams.FilterText;
            // The unit setter overwrites PrecursorTolerance with its unit default, so the saved
            // tolerance is assigned after it.
            SelectedPrecursorToleranceUnit = defaultSearchParams.PrecursorToleranceUnit;
            PrecursorTolerance = defaultSearchParams.PrecursorTolerance;
            // Only the exact text "Forward Search" selects forward search; any other value,
            // including null, selects reverse search.
            IsForwardSearchChecked = defaultSearchParams.SearchMethod == @"Forward Search" ? true : false;
            IsReverseSearchChecked = !IsForwardSearchChecked;
            IsIntensityTresholdOn = defaultSearchParams.IsIntensityTresholdOn;
            IsAutomaticIntensityChecked = defaultSearchParams.IsAutomaticIntensityChecked;
            IsManualIntensityChecked = !IsAutomaticIntensityChecked;
            IsIgnorePrecursorChecked = defaultSearchParams.IsIgnorePrecursorChecked;
            IsAutomaticFragmentToleranceChecked = defaultSearchParams.IsAutomaticFragmentToleranceChecked;
            IsManualFragmentToleranceChecked = !IsAutomaticFragmentToleranceChecked;
            // Unit and then value, in the same order as the precursor pair above.
            SelectedFragmentToleranceUnit = defaultSearchParams.SelectedFragmentToleranceUnit;
            FragmentTolerance = defaultSearchParams.FragmentTolerance;
        }

        /// <summary>
        /// Everything runs inside one try block. An exception part-way through, for example from
        /// opening a library, is shown as a message and skips the remaining steps, including the
        /// query defaults at the end.
        /// </summary>
        private void InitializeDefaultSearchParameters()
        {
            try
            {
                // Libraries chosen elsewhere, such as in the explorer, become the libraries this
                // view searches.
                CurrentLibraries = defaultSearchParams.SelectedFiles;
                //This was attempted to change statusbar text if a library is selected in the Explorer. 
                CustomMessage = InfobarMessage;

                // A null or empty selection is replaced by an empty list at the end, so later code
                // that reads CurrentLibraries.Count, such as the raw-file open handlers, does not
                // throw.
                if (CurrentLibraries != null && CurrentLibraries.Count > 0)
                {

                    string customMessage = LibraryDetailsMessage(CurrentLibraries);

                    CustomMessage = customMessage;
                    // Publishes the library summary, so subscribers receive the same text as
                    // CustomMessage.
                    eventAggregator.GetEvent<WorkAreaSelectedTabChangeEvent>().Publish(CustomMessage);

                    // A header containing "__" is kept as it is; any other header is reset to the
                    // default text.
                    if (!TabHeader.Contains("__"))
                    {
                        TabHeader = "Library Search";
                    }

                    IsSearchParametersEnabled = true;
                    IsFindButtonEnabled = true;
                    // Compound classes are copied into a new collection; a null source gives an
                    // empty collection instead of a null one.
                    tempCompoundCollection = new ObservableCollection<string>();
                    if (defaultSearchParams.CompoundClasses != null)
                    {
                        foreach (string item in defaultSearchParams.CompoundClasses)
                        {
                            tempCompoundCollection.Add(item);
                        }
                    }
                    CompoundClasses = tempCompoundCollection;
                    tempCuratedSpectrum = new ObservableCollection<string>();
                    if (defaultSearchParams.CuratedSpectrum != null)
                    {
                        foreach (string item in defaultSearchParams.CuratedSpectrum)
                        {
                            tempCuratedSpectrum.Add(item);
                        }
                    }
                    CuratedSpectrum = tempCuratedSpectrum;
                    SelectedLibrariesSummary = FormatSelectedLibraries(CurrentLibraries);
                    // Rebuilt from scratch for each load. The key is the file name without
                    // extension and the value is [compound count, spectra count]. Example:
                    // "D:\libs\Main.db" with 1200 compounds and 3400 spectra gives "Main" ->
                    // [1200, 3400].
                    statisticsDictionary.Clear();
                    foreach (var item in CurrentLibraries)
                    {
                        // Two libraries with the same file name in different folders produce the
                        // same key, so Dictionary.Add throws and the catch block reports it.
                        LibrarySearchDB db = new LibrarySearchDB(item);
                        if (!db.ReadOnly)
                        {
                            //Raw files seem to be using read only databases and these would cause the application to crash
                            DatabaseHelper.AddMissingColumnsIfNotPresent(item);
                        }
                        // Counts are taken for read-only databases as well; only the schema update
                        // above is skipped for them.
                        int compoundCount = db.GetCompoundCount(item);
                        int spectraCount = db.GetSpectraCount(item);
                        List<int> temp = new List<int>();
                        temp.Add(compoundCount);
                        temp.Add(spectraCount);
                        statisticsDictionary.Add(Path.GetFileNameWithoutExtension(item), temp);
                        // FileName holds only the file name, while Directory holds the full path
                        // exactly as given.
                        UpdateRecentDbFiles(new RecentFileEntry() { FileName = Path.GetFileName(item), Directory = item });
                    }
                    // The Contains check keeps repeated loads from producing "**".
                    if (!SelectedLibrariesHeader.Contains("*"))
                    {
                        SelectedLibrariesHeader += "*";
                    }

                    IsNewSearchEnabled = true;
                    // Counts the libraries that passed through the loop above; with no libraries
                    // it keeps the 0 set in the constructor.
                    DbCount = CurrentLibraries.Count;
                }
                else
                {
                    CurrentLibraries = new List<String>();
                }

                // Runs whether or not libraries were found, unless an exception occurred earlier
                // in the try block.
                InitializeDefaultQuerySpectrumParameters();
            }
            catch (Exception ex)
            {
                DisplayErrorMsgInCommunicator(ex.Message);
            }
        }

        #endregion Public Properties

        #region Private Methods

        /// <summary>
        /// Initilizes properties
        /// </summary>
        private void InitializeProperties()
        {
            // Backing fields are written directly here, so no notifications fire during
            // construction.
            rawFileName = string.Empty;
            lowMass = 0d;
            highMass = 0d;
            // This one RawDataService instance is reused by every later file open, time clamp and
            // filter rebuild.
            rawDataService = new RawDataService();
            autoFilters = new ObservableCollection<string>();
            IsFilterOptionsEnabled = false;
            IsTimeRangeEnabled = false;
            MassTolerance = 0d;
            IsChromatogramFilterPinned = true;
            IsQuerySpectrumPinned = true;
            searchDb = new LibrarySearchDB();
            IsQuerySpectrumOptionsEnabled = false;
            IsSearchParametersEnabled = false;
            IsApplyEnabled = false;
            // Gives TabHeader a non-null value before InitializeDefaultSearchParameters checks it
            // for "__".
            TabHeader = "Library Search";
        }

        /// <summary>
        /// Initializes DelegateCommand 
        /// </summary>
        private void InitializeCommandHandlers()
        {
            // Only maps each command to its handler. Several handlers check isCodeTriggered or
            // CurrentScan before doing any work.
            SpectrumSelectionCommand = new DelegateCommand<SpectrumRegionSelectionArgs>(SpectrumGraphRegionSelected);
            ResetScalingCommand = new DelegateCommand(ResetGraphScaling);
            AddNewSearchWorkSpaceCommand = new DelegateCommand(OnAddNewSearchWorkSpace);
            FilterParamsUpdatedCommand = new DelegateCommand(OnFilterParamUpdated);
            FilterChangedCommand = new DelegateCommand(UpdateSelectedFilter);
            TraceTypeChangedCommand = new DelegateCommand(UpdateTraceTypeFilter);
            WindowUnitChangedCommand = new DelegateCommand(UpdateWindowUnitFilter);
            StartTimeUpdatedCommand = new DelegateCommand(UpdateStartTime);
            EndTimeUpdatedCommand = new DelegateCommand(UpdateEndTime);
            PreviewKeyDownCommand = new DelegateCommand<object>(OnPreviewKeyDown);
            // CanExecuteOpenRawFile always returns true, so this command is never disabled by its
            // own check.
            OpenRawFileCommand = new DelegateCommand(OnRawFileOpenCommand, CanExecuteOpenRawFile);
            RetentionTimeSelectedCommand = new DelegateCommand<object>(OnRetentionTimeSelected);
            SelectLibraryCommand = new DelegateCommand(SelectLibrary);
            FilterSelectionCommand = new DelegateCommand(FiltersSelected);
            HandleFilterCommand = new DelegateCommand(ClosePopup);
            CheckboxSelectionCommand = new DelegateCommand<object>(CheckBoxCheck);
            ApplySearchCommand = new DelegateCommand(DoSearchOnDatabase);
            //this gets catled when double click on the result grid 
            SelectionChangedCommand = new DelegateCommand<object>(SelectedItemChanged);
            ExportSearchResultsCommand = new DelegateCommand(ExportData);
        }

        private bool CanExecuteOpenRawFile()
        {
            return true;
        }

        /// <summary>
        /// Fills window units - mmu and ppm
        /// </summary>
        private void InitializeWindowUnits()
        {
            // The order matters: ActualTolerance treats index 0 as mmu and index 1 as ppm, and
            // InitFilterControl selects index 1. Reordering the list would change the tolerance
            // math.
            WindowUnits = new ObservableCollection<string>();
            WindowUnits.Add("mmu");
            WindowUnits.Add("ppm");
        }

        /// <summary>
        /// Fills trace types - TIC, Base Peak and Target Mass
        /// </summary>
        private void InitializeTraceTypes
            ()
        {
            // Index 0, "TIC", is the trace that InitFilterControl selects after each file is
            // opened.
            TraceTypes = new ObservableCollection<string>();
            TraceTypes.Add("TIC");
            TraceTypes.Add("Base Peak");
            TraceTypes.Add("Target Mass");
        }

        /// <summary>
        /// fills the frangment tolerance units
        /// </summary>
        private void FragmentToleranceUnitInitialization()
        {
            // A separate list from PrecursorMassUnits, although it holds the same three units.
            FragmentMassUnits = new List<string>();
            FragmentMassUnits.Add("amu");
            FragmentMassUnits.Add("mmu");
            FragmentMassUnits.Add("ppm");
        }

        /// <summary>
        /// This will add a new workspace with the search configured
        /// </summary>
        private void OnAddNewSearchWorkSpace()
        {
            try
            {
                if (eventAggregator != null)
                {
                    // Publishes AddWorkSpaceEvent with the payload 2; subscribers create the
                    // workspace. Nothing happens when eventAggregator is null.
                    eventAggregator.GetEvent<AddWorkSpaceEvent>().Publish(2);
                }
            }
            catch (Exception ex)
            {
                DisplayErrorMsgInCommunicator(ex.Message);
            }
        }

        /// <summary>
        /// fills the precursor tolerance units
        /// </summary>
        private void PrecursorToleranceUnitInitialization()
        {
            PrecursorMassUnits = new List<string>();
            PrecursorMassUnits.Add("amu");
            PrecursorMassUnits.Add("mmu");
            PrecursorMassUnits.Add("ppm");
        }

        /// <summary>
        /// called when any filter param changes
        /// </summary>
        private void OnFilterParamUpdated()
        {
            try
            {
                // Parameter edits are ignored until CurrentScan is positive.
                if (CurrentScan > 0)
                {
                    UpdateChromatogramWithUpdatedParams();
                }
            }
            catch (Exception ex)
            {
                DisplayErrorMsgInCommunicator(ex.Message);
            }
        }

        /// <summary>
        /// Updates all properties belonging to filter params
        /// </summary>
        private void UpdateChromatogramWithUpdatedParams()
        {
            // The window is centred on FilterMass. Example: FilterMass 500 and MassTolerance 5
            // give 499.9975 to 500.0025 in ppm, and 499.995 to 500.005 in mmu.
            double tolerance = ActualTolerance(FilterMass);
            HighMass = FilterMass + tolerance;
            LowMass = FilterMass - tolerance;
            //this will genearte the chromatogram
            GenerateChromatogram();
        }

        /// <summary>
        /// calculates the tolerance
        /// </summary>
        /// <param name="mass">mass value</param>
        /// <returns>returns double value</returns>
        private double ActualTolerance(double mass)
        {
            double tolerance;

            // Compares the selected unit with the list entries. Any other value, such as null
            // before a unit is chosen, uses MassTolerance as an absolute mass width.
            if (SelectedWindowUnit == WindowUnits[1])
            {
                // Appropriate tolerance calculation in ppm unit
                tolerance = MassTolerance * 1e-06 * mass;
            }
            else if (SelectedWindowUnit == WindowUnits[0])
            {
                // Appropriate tolerance calculation in mmu unit
                tolerance = MassTolerance * 0.001;
            }
            else
            {
                // No unit conversion: 5 gives a half-width of 5 mass units.
                tolerance = MassTolerance;
            }
            return tolerance;
        }

        /// <summary>
        /// method to update selected filter
        /// </summary>
        private void UpdateSelectedFilter()
        {
            try
            {
                // InitFilterControl sets isCodeTriggered while it assigns the filter, trace and
                // unit itself, so these handlers skip regeneration then; Update generates the
                // chromatogram once afterwards.
                if (!isCodeTriggered)
                {
                    GenerateChromatogram();
                }
            }
            catch (Exception ex)
            {
                DisplayErrorMsgInCommunicator(ex.Message);
            }
        }

        /// <summary>
        /// method to update trace type
        /// </summary>
        private void UpdateTraceTypeFilter()
        {
            try
            {
                if (!isCodeTriggered)
                {
                    GenerateChromatogram();
                }
            }
            catch (Exception ex)
            {
                DisplayErrorMsgInCommunicator(ex.Message);
            }
        }

        /// <summary>
        /// method to update window unit
        /// </summary>
        private void UpdateWindowUnitFilter()
        {
            try
            {
                if (!isCodeTriggered)
                {
                    // A unit change recomputes the mass window before regenerating. Unlike the
                    // CurrentScan-guarded handlers, this runs even before a scan is set.
                    double tolerance = ActualTolerance(FilterMass);
                    HighMass = FilterMass + tolerance;
                    LowMass = FilterMass - tolerance;
                    GenerateChromatogram();
                }
            }
            catch (Exception ex)
            {
                DisplayErrorMsgInCommunicator(ex.Message);
            }
        }

        /// <summary>
        /// method to update start time
        /// </summary>
        private void UpdateStartTime()
        {
            try
            {
                if (CurrentScan > 0)
                {
                    if (rawDataService != null)
                    {
                        // A start below the file's start is clamped to it, and a start beyond the
                        // file's end is also reset to the file's start. Example: with a run of 0
                        // to 30, 35 becomes 0 and -2 becomes 0.
                        if (StartTime < rawDataService.StartTime)
                        {
                            StartTime = rawDataService.StartTime;
                        }
                        if (StartTime > rawDataService.EndTime)
                        {
                            StartTime = rawDataService.StartTime;
                        }
                    }
                    UpdateChromatogramWithUpdatedParams();
                }
            }
            catch (Exception ex)
            {
                DisplayErrorMsgInCommunicator(ex.Message);
            }
        }

        /// <summary>
        /// The mirror of UpdateStartTime for the end of the time range; edits are ignored until
        /// CurrentScan is positive.
        /// </summary>
        private void UpdateEndTime()
        {
            try
            {
                if (CurrentScan > 0)
                {
                    if (rawDataService != null)
                    {
                        // An end beyond the file's end is clamped to it, and an end before the
                        // file's start is also reset to the file's end. Example: with a run of 0
                        // to 30, 40 becomes 30 and -1 becomes 30.
                        if (EndTime > rawDataService.EndTime)
                        {
                            EndTime = rawDataService.EndTime;
                        }
                        if (EndTime < rawDataService.StartTime)
                        {
                            EndTime = rawDataService.EndTime;
                        }
                    }
                    UpdateChromatogramWithUpdatedParams();
                }
            }
            catch (Exception ex)
            {
                DisplayErrorMsgInCommunicator(ex.Message);
            }
        }

        /// <summary>
        /// Method to navigate mass spectrum first or last
        /// </summary>
        /// <param name="args">args</param>
        private void OnPreviewKeyDown(object args)
        {
            try
            {
                // args must be a boxed Key; anything else throws InvalidCastException, which is
                // caught and shown. Keys other than Left and Right are ignored.
                Key key = (Key)args;

                if (key == Key.Right)
                    NavigateSpectrum(1);
                else if (key == Key.Left)
                    NavigateSpectrum(-1);
            }
            catch (Exception ex)
            {
                DisplayErrorMsgInCommunicator(ex.Message);
            }
        }

        /// <summary>
        /// method to navigate away from the current displayed scan
        /// </summary>
        /// <param name="flag">indicates direction where one needs to navigate</param>
        private void NavigateSpectrum(int flag)
        {
            // 1 steps forward and -1 steps back; any other value moves nothing. A returned number
            // of -1 keeps the current scan.
            if (flag == 1)
            {
                if (filteredscans != null && filteredscans.HasNextSpectrum)
                {
                    int nextScan = filteredscans.NextSpectrumNumber;
                    CurrentScan = nextScan != -1 ? nextScan : currentScan;
                }
            }
            if (flag == -1)
            {
                if (filteredscans != null && filteredscans.HasPreviousSpectrum)
                {
                    int prevScan = filteredscans.PreviousSpectrumNumber;
                    CurrentScan = prevScan != -1 ? prevScan : currentScan;
                }
            }
            // Runs on every call, including when no step was possible.
            UpdateRetentionTime();
        }

        /// <summary>
        /// Opens the raw file
        /// </summary>
        private void OnRawFileOpenCommand()
        {
            try
            {
                // Published before the dialog opens.
                eventAggregator.GetEvent<RevokeDialogueEvent>().Publish(true);

                // Only one existing .raw file can be chosen.
                OpenFileDialogSettings settings = new OpenFileDialogSettings
                {
                    CheckFileExists = true,
                    Multiselect = false,
                    Filter = "RAW file (*.raw)|*.raw"
                };

                // A null or false result, from cancelling, leaves every property unchanged.
                bool? result = _dialogService.ShowOpenFileDialog(this, settings);

                if (result == true)
                {
                    // Assigning through the property raises its notification; in a new-search view
                    // the setter also opens the file.
                    RawFileName = settings.FileName;
                    // Update reports a failed open in the communicator without throwing, so the
                    // flags below are set in either case.
                    Update(RawFileName);
                    //dual search enhancement - pinning the chromatogram if opened
                    IsChromatogramFilterPinned = true;
                    IsQuerySpectrumOptionsEnabled = true;

                    // CurrentLibraries is never null here: the constructor path replaces a missing
                    // selection with an empty list.
                    if (CurrentLibraries.Count > 0)
                    {
                        IsApplyEnabled = true;
                        IsApplyDisabledAfterSearch = false; //this is the flag which determines whether to keep the apply button disabled ot these depends on the score cut off
                        //and search hits fields, they will be considered only when the hit popup window is opened
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayErrorMsgInCommunicator(ex.Message);
            }
        }

        /// <summary>
        /// This method handles the OpenCommand from new search
        /// </summary>
        private void OnRawFileOpenNewSearch()
        {
            // Same steps as OnRawFileOpenCommand but without a dialog; the RawFileName setter
            // calls it after the name is already stored.
            try
            {
                eventAggregator.GetEvent<RevokeDialogueEvent>().Publish(true);

                Update(RawFileName);

                IsChromatogramFilterPinned = true;
                IsQuerySpectrumOptionsEnabled = true;

                if (CurrentLibraries.Count > 0)
                {
                    IsApplyEnabled = true;
                    IsApplyDisabledAfterSearch = false; //this is the flag which determines whether to keep the apply button disabled ot these depends on the score cut off
                    //and search hits fields, they will be considered only when the hit popup window is opened
                }
            }
            catch (Exception ex)
            {
                DisplayErrorMsgInCommunicator(ex.Message);
            }
        }

        /// <summary>
        /// Opens the file, sets the time range to the whole run, rebuilds the filter choices, then
        /// generates the chromatogram once. When the open fails, it stops after the message and
        /// leaves the previous times and filters in place.
        /// </summary>
        private void Update(string filename)
        {
            if (!OpenDataFile(filename))
            {
                DisplayErrorMsgInCommunicator("Unable to open the RAW file, this is most likely due to the file not containing MS data!");
                return;
            }
            StartTime = rawDataService.StartTime;
            EndTime = rawDataService.EndTime;
            InitFilterControl();
            GenerateChromatogram();
        }

        /// <summary>
        /// opens the data file
        /// </summary>
        /// <param name="filename">file name string</param>
        /// <returns>true or false</returns>
        private bool OpenDataFile(string filename)
        {
            // An empty name or a missing file returns false before rawDataService is touched.
            if (string.IsNullOrEmpty(filename))
                return false;

            if (!File.Exists(filename))
                return false;

            return rawDataService.OpenFile(filename);
        }

        /// <summary>
        /// method to initialize filter
        /// </summary>
        private void InitFilterControl()
        {
            // Suppresses the filter, trace and unit change handlers until the defaults below are
            // in place.
            isCodeTriggered = true;
            AutoFilters.Clear();
            List<string> autoFiltersList = rawDataService.AutoFilters.ToList();
            foreach (var autofilter in autoFiltersList)
            {
                AutoFilters.Add(autofilter);
            }

            if (AutoFilters == null)
            {
                IsFilterOptionsEnabled = false;
                return;
            }
            // A blank entry at index 0 is selected by default. Example: file filters A and B
            // become "", A, B.
            AutoFilters.Insert(0, string.Empty);

            IsFilterOptionsEnabled = true;
            IsTimeRangeEnabled = true;
            SelectedFilter = AutoFilters[0];
            SelectedTraceType = TraceTypes[0];
            // Defaults to ppm with a tolerance of 5. FilterMass is reset to 0, so the first window
            // computed from these values has zero width until a mass is entered.
            SelectedWindowUnit = WindowUnits[1];
            FilterMass = 0d;
            MassTolerance = 5d;
            // Cleared last, so later user changes to the filter, trace or unit regenerate the
            // chromatogram again.
            isCodeTriggered = false;
        }
        #endregion
    }
}

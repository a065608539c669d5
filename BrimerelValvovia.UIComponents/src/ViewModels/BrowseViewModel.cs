/*
 * Holds the state of a library-browsing view model and builds its commands. The constructor binds
 * each Prism DelegateCommand to a handler method of this class. Commands with a CanExecute
 * predicate list, through ObservesProperty, the properties that predicate reads, so the bound
 * control re-enables when one of them changes. The constructor then sets starting values: adducts,
 * the page size and offset, visibility flags, empty collections for modified and selected records,
 * and raw-file and threshold settings. It also subscribes three handlers to event-aggregator
 * events for database changes, security changes and security saves. The fields below are the
 * backing store that these commands and handlers share.
 */
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.SqlTypes;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.CommonCore.PlotCore;
using BrimerelValvovia.CommonCore.WpfMOLFileIO;
using BrimerelValvovia.ElementalComposition.Interfaces;
using BrimerelValvovia.LibrarySearch;
using BrimerelValvovia.LibrarySearch.SearchAlgorithms;
using BrimerelValvovia.SharedServices.Interfaces;
using BrimerelValvovia.UIComponents.BaseClasses;
using BrimerelValvovia.UIComponents.Classes;
using BrimerelValvovia.UIComponents.Controls;
using BrimerelValvovia.UIComponents.EventArguments;
using BrimerelValvovia.UIComponents.Events;
using BrimerelValvovia.UIComponents.Interface;
using BrimerelValvovia.UIComponents.Properties;
using BrimerelValvovia.UXLibrary.Common;

namespace BrimerelValvovia.UIComponents.ViewModels
{
    public partial class BrowseViewModel : BaseViewModel, IBrowseViewModel, IDataErrorInfo
    {
        #region constants

        private const string None = "None";

        #endregion constants

        #region events

        /// <summary>
        /// The new modifier hides a base-class member of the same name. Starting with an empty
        /// lambda means the event always has one subscriber, so it can be raised without a null
        /// check.
        /// </summary>
        public new event EventHandler<ProgressBarEvents> ProcessOnReading = (c, d) => { };
        #endregion events

        #region constructor

        /// <summary>
        /// The order of steps matters. OffSet is only computed after the page sizes are loaded and
        /// the first one is selected. The event subscriptions come after every command and
        /// collection they may touch has been created.
        /// </summary>
        public BrowseViewModel()
        {
            Adducts = LibrarySearchDB.AdductFields;
            // The first adduct becomes the default selection only when LibrarySearchDB supplies a
            // list. Otherwise SelectedAdduct keeps its empty-string initial value.
            if (Adducts != null)
            {
                SelectedAdduct = Adducts[0];
            }
            // Commands built with DelegateCommand<object> receive the XAML CommandParameter as an
            // untyped object. Each handler has to cast that argument itself.
            CheckboxSelectionCommand = new DelegateCommand<object>(CheckBoxCheck);
            libraryCollection = new ObservableCollection<HmaDatabaseRecord>();

            OpenLibraryCommand = new DelegateCommand(OpenLibraryFile);
            HandleCloseCommand = new DelegateCommand(ClosePopup);

            SelectionChangedCommand = new DelegateCommand<object>(SelectedItemChanged);
            HeaderCheckedCommand = new DelegateCommand(OnHeaderChecked);
            HeaderUnCheckedCommand = new DelegateCommand(OnHeaderUnChecked);
            RecordChecked = new DelegateCommand<object>(OnRecordChecked);
            RecordUnChecked = new DelegateCommand<object>(OnRecordUnChecked);

            PageSizeChangedCommand = new DelegateCommand<object>(OnPageSizeChanged);
            UpdateCurrentPageCommand = new DelegateCommand<object>(UpdateCurrentPageContents);

            AverageSpectrumCommand = new DelegateCommand(AverageSpectrum);
            FilterCommand = new DelegateCommand(ShowMultifilterFilters);
            FindFilterCommand = new DelegateCommand<ObservableCollection<MultiFilterClass>>(FindFilterData);
            NewLibraryCommand = new DelegateCommand(OnCreateNewLibrary);
            // ObservesProperty makes Prism raise CanExecuteChanged whenever the named property
            // raises PropertyChanged. So each maintenance command is re-checked when a database is
            // opened or closed, or when read-only mode changes.
            CheckForMissingDataCommand = new DelegateCommand(CheckForMissingData, CanCheckForMissingDataExecute)
                .ObservesProperty(() => DataBaseFile)
                .ObservesProperty(() => ReadOnly);
            FillEmptyFieldsCommand = new DelegateCommand(FillSpectrumMetaDataFeilds, CanFillEmptyFieldsExecute)
                .ObservesProperty(() => DataBaseFile)
                .ObservesProperty(() => ReadOnly);
            RemoveDuplicatesCommand = new DelegateCommand(RemoveDuplicateRecords, CanRemoveDuplicatesExecute)
                .ObservesProperty(() => DataBaseFile)
                .ObservesProperty(() => ReadOnly);
            RemoveDuplicateSpectraCommand = new DelegateCommand(RemoveDuplicateSpectrums, CanRemoveDuplicateSpectrumsExecute)
                .ObservesProperty(() => DataBaseFile)
                .ObservesProperty(() => ReadOnly); ;
            ApplyThresholdCommand = new DelegateCommand(ApplyManualThresholdForSpectrum, CanThresholdCommandExecuted)
                .ObservesProperty(() => DataBaseFile)
                .ObservesProperty(() => ReadOnly);
            ApplyRecalibrateCommand = new DelegateCommand(ApplyRecalibrate, CanRecalibrateCommandExecuted)
                .ObservesProperty(() => DataBaseFile)
                .ObservesProperty(() => ReadOnly);
            // First and Previous only depend on the current page and on whether a find is active.
            // Next and Last also observe DataBaseFile, TotalPage and IsNumeric, because their
            // predicates need the page count of the loaded data.
            FirstPageControl = new DelegateCommand(MoveFirstPage, CanFirstExecute).ObservesProperty(() => CurrentPageNumber).ObservesProperty(() => IsFindClicked);
            PreviousPageControl = new DelegateCommand(MovePreviousPage, CanPreviousExecute).ObservesProperty(() => CurrentPageNumber).ObservesProperty(() => IsFindClicked);
            NextPageControl = new DelegateCommand(MoveNextPage, CanNextExecute).ObservesProperty(() => CurrentPageNumber).ObservesProperty(() => DataBaseFile).ObservesProperty(() => TotalPage).ObservesProperty(() => IsNumeric).ObservesProperty(() => IsFindClicked);
            LastPageControl = new DelegateCommand(MoveLastPage, CanLastExecute).ObservesProperty(() => CurrentPageNumber).ObservesProperty(() => DataBaseFile).ObservesProperty(() => TotalPage).ObservesProperty(() => IsNumeric).ObservesProperty(() => IsFindClicked);
            ImportCommand = new DelegateCommand(HandleImportCommand, CanImportDataExecute)
                .ObservesProperty(() => DataBaseFile)
                .ObservesProperty(() => ReadOnly);
            MergeCommand = new DelegateCommand(MergeLibrary);

            // Both delete commands also observe TotalSelectedCompound. Checking or unchecking a
            // record therefore re-evaluates whether deletion is allowed.
            DeleteLibraryContentCommand = new DelegateCommand(DeleteLibraryContent, CanDeleteLibraryContent)
                .ObservesProperty(() => DataBaseFile)
                .ObservesProperty(() => TotalSelectedCompound)
                .ObservesProperty(() => ReadOnly);
            DeleteSpectrumCommand = new DelegateCommand(DeleteSelectedSpectrums, CanDeleteSelectedSpectrums)
                .ObservesProperty(() => DataBaseFile)
                .ObservesProperty(() => TotalSelectedCompound)
                .ObservesProperty(() => ReadOnly);
            // Observing LibraryCollection only fires when the property itself is reassigned and
            // raises PropertyChanged. Adding items to or removing items from the existing
            // collection does not re-check SaveAs.
            SaveAsCommand = new DelegateCommand(SaveAsData, CanSaveAsDataExecute)
                .ObservesProperty(() => DataBaseFile)
                .ObservesProperty(() => LibraryCollection)
                .ObservesProperty(() => HasData);
            SaveCommand = new DelegateCommand(SaveData)
                .ObservesProperty(() => HasData)
                .ObservesProperty(() => ReadOnly);
            ExportCommand = new DelegateCommand(ExportData, CanExportExecute)
                .ObservesProperty(() => DataBaseFile)
                .ObservesProperty(() => TotalSelectedCompound);
            NewCompoundCommand = new DelegateCommand(CreateNewCompound, CanExecuteCreateNewCompound)
                .ObservesProperty(() => ReadOnly);
            CopyCompoundCommand = new DelegateCommand(CopyCompound, CanCopyExecute)
                .ObservesProperty(() => DataBaseFile)
                .ObservesProperty(() => TotalSelectedCompound)
                .ObservesProperty(() => ReadOnly);
            AddMolStructureCommand = new DelegateCommand(AddMolStructure, CanAddMOlExecute)
                .ObservesProperty(() => ReadOnly)
                .ObservesProperty(() => TotalSelectedCompound);
            // Conflict resolution reuses the CanFillEmptyFieldsExecute predicate, so it is enabled
            // under exactly the same conditions as filling empty spectrum fields.
            RemoveConflictsCommand = new DelegateCommand(ResolveConflictsAction, CanFillEmptyFieldsExecute)
                .ObservesProperty(() => ReadOnly)
                .ObservesProperty(() => DataBaseFile)
                .ObservesProperty(() => LibraryCollection)
                .ObservesProperty(() => HasData);
            // Pagination setup runs before the page sizes are loaded. SelectedPageSize and OffSet
            // are set further down, after LoadPageSizes.
            PagnationInitization();
            IsFindButtonEnabled = false;
            // Enumerable.ToList copies the maintenance fields into a new list. Later changes to
            // FilterFields therefore do not alter the LibrarySearchDB source.
            FilterFields = Enumerable.ToList(LibrarySearchDB.MaintenanceFields);
            ToleranceTypeValues = LibrarySearchDB.ToleranceTypeValues;
            TabHeader = "Title";
            CuratedSpectrumHeader = Resources.Header_CuratedSpectrum;
            IsNoRecordsLabelVisible = false;
            IsNoSpectrumLabelVisible = false;
            IsCompoundClassVisible = false;
            IsFragmentationTypeVisible = false;
            IsFilterFieldVisible = true;
            IsBuildTabOpen = false;
            IsNewLibrary = false;
            IsReadOnly = string.Empty;
            DataBaseVersion = 0;
            // Spreadsheet dialogs start in the user's Personal (Documents) folder until a
            // different folder is chosen.
            _xlsFolderPath = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            LoadPageSizes();
            // PageSizes must already hold at least one entry here, because index 0 is read without
            // a check.
            SelectedPageSize = PageSizes[0];
            // OffSet is the number of records skipped before the current page. For example, page 3
            // with a page size of 50 gives (3 - 1) * 50 = 100.
            OffSet = (CurrentPageNumber - 1) * PageSize;
            TotalCompound = 0;
            TotalSelectedCompound = 0;
            paginationIsActive = false;
            // The recent-file list location comes from a fresh RecentFileEntry.
            // OpenRecentLibraryCommand, created next, opens entries from that list.
            recentUsedDBFilePath =
                new BrimerelValvovia.UIComponents.Classes.RecentFileEntry().GetRecentFileListPath();
            OpenRecentLibraryCommand = new DelegateCommand<object>(OpenRecentLibrary);
            // The aggregator is resolved through the service locator rather than passed in. A
            // locator must therefore be configured before this view model is constructed.
            eventAggregator = CommonServiceLocator.ServiceLocator.Current.GetInstance<IEventAggregator>();
            // After these subscriptions, database modifications, security changes and
            // security-save requests published anywhere through the aggregator reach this
            // instance's handlers.
            eventAggregator.GetEvent<DataBaseModifiedEvent>().Subscribe(OnDataBaseModification);
            eventAggregator.GetEvent<DataBaseSecurityEvent>().Subscribe(OnDataBaseSecurityModification);
            eventAggregator.GetEvent<DatabaseSecuritySaveEvent>().Subscribe(SaveDBSecurity);
            OpenRawFileCommand = new DelegateCommand(OpenRawFile, OpenRawFileCanExecute)
                .ObservesProperty(() => DataBaseFile)
                .ObservesProperty(() => ReadOnly);
            PreviewKeyDownCommand = new DelegateCommand<object>(OnPreviewKeyDown);
            StartTimeUpdatedCommand = new DelegateCommand(UpdateStartTime);
            EndTimeUpdatedCommand = new DelegateCommand(UpdateEndTime);
            FilterParamsUpdatedCommand = new DelegateCommand(OnFilterParamUpdated);
            TraceTypeChangedCommand = new DelegateCommand(UpdateTraceTypeFilter);
            WindowUnitChangedCommand = new DelegateCommand(UpdateWindowUnitFilter);
            // Raw-file properties, window units and trace types are set up before the commands
            // that read them, such as RetentionTimeSelectedCommand and FilterChangedCommand, can
            // be invoked.
            InitializeRawFileProperties();
            InitializeWindowUnits();
            InitializeTraceTypes();
            RetentionTimeSelectedCommand = new DelegateCommand<object>(OnRetentionTimeSelected);
            FilterChangedCommand = new DelegateCommand(UpdateSelectedFilter);
            // Adding a spectrum requires an open raw file and at least the selection state tracked
            // by TotalSelectedCompound, so both are observed.
            AddSpectrumCommand = new DelegateCommand(AddSpectrum, CanExecuteAddSpectrumCommand)
                .ObservesProperty(() => RawFileName)
                .ObservesProperty(() => TotalSelectedCompound);
            InitializeThresholdingProperties();
            // Recalibration depends on which scan is shown and whether it is an averaged scan. A
            // change to either one re-evaluates CanRecalibrateExecute.
            RecalibrateSpectrumCommand = new DelegateCommand(RecalibrateSpectrum, CanRecalibrateExecute)
                .ObservesProperty(() => SelectedScan)
                .ObservesProperty(() => IsAverageScan);
            // These lists collect compounds and spectra edited since the last save. They start
            // empty so that handlers can add to them without null checks.
            modifiedCompoundCollection = new List<HmaDatabaseRecord>();
            modifiedSpectrumCollection = new List<HmaSpectrumData>();
            maintenanceRecords = new ObservableCollection<HmaDataBaseMaintenanceRecord>();
            OpenCompoundListViewCommand = new DelegateCommand(OpenCompoundListView, CanExecuteOpenCompoundList);
            NewCompoundListViewCommand = new DelegateCommand(NewCompoundListView, CanExecuteNewCompoundList);
            OpenXcaliburSequenceCommand = new DelegateCommand(OpenXcaliburSequenceView,CanExecuteOpenSldCompoundList);
            AccessRestrictedLibraryCommand = new DelegateCommand(AccessRestrictedLibrary);
            AccessRestrictedLockCommand = new DelegateCommand(LockLibrary);
            ApplyPasswordCommand = new DelegateCommand(ApplyPassword);
            ClosePasswordCommand = new DelegateCommand(ClosePassword);
            FillCompoundMetadataCommand = new DelegateCommand(
                () => { FillEmptyCompoundMetaDataFields(); }, CanFillEmptyFieldsExecute)
                .ObservesProperty(() => DataBaseFile)
                .ObservesProperty(() => ReadOnly);
            IsExportHistoryEnabled = false;
            ExportMaintenanceHistoryDataCommand = new DelegateCommand(ExportMaintenanceHistoryData);
            FillComoundEditUsingChemspiderCommand = new DelegateCommand(FillEditCompoundUsingChemSpider, FillEditCompoundUsingChemSpiderCanExecute)
                .ObservesProperty(() => DataBaseFile)
                .ObservesProperty(() => ReadOnly);
            // This is evaluated once, when the view model is built. It is not recomputed
            // automatically when DataBaseFile or ReadOnly change later.
            IsSpecturalThresholdEntryEnabled = CanThresholdCommandExecuted();
            // Hash sets keep integer identifiers of spectra and compounds. Adding an identifier a
            // second time leaves the set unchanged, so each one appears at most once.
            SpectrumToDelete = new HashSet<int>();
            CompoundList = new HashSet<int>();
            isDisplayAllEntriesInDatabaseCalled = false;
        }

        #endregion  constructor

        #region properties
        #region read only properties

        /// <summary>
        /// The locked and unlocked states are held in two separate flags rather than one, so each
        /// can be bound on its own.
        /// </summary>
        private bool isLibraryLocked;

        private bool isLibraryUnLocked;

        private ElementalComposition.WpfPeakLabelBuilder peakLabels;

        private bool isCuratedScanRecalibrated;

        private bool isDatabaseDirty;

        private bool allowClose;

        /// <summary>
        /// The three selection collections are created inline, so bindings see an empty collection
        /// rather than null before any selection is made.
        /// </summary>
        private ObservableCollection<object> selectedCompoundClasses = new ObservableCollection<object>();

        private ObservableCollection<object> selectedFragmentationType = new ObservableCollection<object>();

        private ObservableCollection<object> selectedCuratedSpectrum = new ObservableCollection<object>();

        private int offset;

        /// <summary>
        /// The charge starts at 1 until it is changed.
        /// </summary>
        private int charge = 1;

        #endregion read only properties

        #region Properties

        /// <summary>
        /// Gets or sets the whole content of the HMA DB
        /// </summary>
        private ObservableCollection<HmaDatabaseRecord> libraryCollection;

        private ObservableCollection<string> compoundClasses;

        /// <summary>
        /// A temp collection is kept next to each of the compound class, fragmentation type and
        /// curated spectrum lists.
        /// </summary>
        private ObservableCollection<string> tempCompoundCollection;

        private ObservableCollection<string> fragmentationType;

        private ObservableCollection<string> tempfragmentationType;

        private ObservableCollection<string> curatedSpectrum;

        private ObservableCollection<string> tempCuratedSpectrum;

        private string _defaultFolder;
        /// <summary>
        /// gets or sets the ComboBox visibility status
        /// </summary>
        private bool isCompoundClassVisible;
        private bool isFilterFieldVisible;
        private bool isCuratedSpectrumVisible;
        /// <summary>
        /// gets or sets the DataGrid Current Page Number used for pagination
        /// </summary>
        private int currentPageNumber;
        /// <summary>
        /// gets or sets holds the Total number of Compound given by the query
        /// </summary>
        private int totalCompound;
        /// <summary>
        /// gets or sets Total number of Compounds selected to delete.
        /// </summary>
        private int totalSelectedCompound;
        /// <summary>
        /// gets or sets the Page Size for the pagination
        /// </summary>
        private int pageSize;
        /// <summary>
        /// gets or sets the Total pages to form for the pagination
        /// </summary>
        private int totalPage;
        /// <summary>
        /// gets or sets the list containing the compounds whose check box is checked.
        /// </summary>
        private List<HmaDatabaseRecord> checkedRecords;
        /// <summary>
        /// gets or sets the Currently selected Page size
        /// </summary>
        private string selectedPageSize;
        /// <summary>
        /// gets or sets the name of the opened Data Base
        /// </summary>
        private string dataBasefile;
        /// <summary>
        /// Kept separately from dataBasefile so that the path the library was first opened from
        /// stays available.
        /// </summary>
        private string originalDataBaseFilePath;
        private string limitText;
        private string selectedField;
        private bool isFindButtonEnabled;
        private List<string> pageSizes;
        private List<string> filterFields;
        private bool isPageSizeEnabled;
        private string pageNumber;
        /// <summary>
        /// Holds the LibrarySearchDB instance used for database queries once a library is open.
        /// </summary>
        private LibrarySearchDB dbSearch;
        private bool readOnly;
        private bool isFieldsEnabled;
        private bool hasData;
        private bool isNoRecordsLabelVisible;
        private bool isNoSpectrumLabelVisible;
        private object selectedLibraryRecord;
        private string _xlsFolderPath;
        /// <summary>
        /// Initialized to an empty string, then replaced in the constructor with the path returned
        /// by RecentFileEntry.
        /// </summary>
        private string recentUsedDBFilePath = string.Empty;

        private MoleculeStructureBuilder molecularStructure;
        private GraphicsScan _currentScan;
        private TextBlock _currentHeader;
        private TextBlock currentCuratedHeader;
        private string tabHeader;
        private bool isWaitCursor;
        private CommunicatorMessage errorMessage;
        private ProgressIndicator _indicator;
        private Window progressIndicatorWindow;
        private int totalSpectra;
        private bool isQuerySpectrumVisible;
        private bool isChromatogramVisible;
        private int totalSelectedSpectra;
        private IList<string> toleranceTypeValues;
        private string toleranceOfTypeValue;
        /// <summary>
        /// gets or sets whether Header is Checked or not
        /// </summary>
        private bool isHeaderChecked;
        /// <summary>
        /// Set to false in the constructor until paging is started for a loaded result.
        /// </summary>
        private bool paginationIsActive;
        private string isReadOnly;
        private int dataBaseVersion;
        private bool enableCheckBox;
        private IEventAggregator eventAggregator;
        private string rawFileName;
        private bool isChromatogramFilterPinned;
        private bool isLibrarySpectrumPinned;
        private ChromatogramGenerationArgs chromatogramData;

        private double retentionTime;
        private bool isQuerySpectrumPinned;
        /// <summary>
        /// Two separate Scan fields keep the scan currently shown apart from the curated scan.
        /// </summary>
        private Scan scan;
        private Scan curatedScan;
        private string scanHeader;
        private IRawDataService rawDataService;
        private bool isTimeRangeEnabled;
        private double startTime;
        private int currentScan;
        private ObservableCollection<String> windowUnits;
        private FilteredScans filteredscans;
        private string selectedWindowUnit;
        private double endTime;
        private double lowMass;
        private double highMass;
        private double filterMass;
        private bool isTargetMass;
        private double massTolerance;
        private ObservableCollection<string> autoFilters;
        private bool isFilterOptionsEnabled;
        /// <summary>
        /// A flag available to tell changes made by code apart from changes made by the user.
        /// </summary>
        private bool isCodeTriggered;
        private string selectedFilter;
        private string selectedTraceType;
        private ObservableCollection<string> traceTypes;
        private double intensityTreshold;
        private double intensityTresholdForLibrarySpectrums;
        private int startScan;
        private HmaDatabaseRecord selectedRecord;
        /// <summary>
        /// Nullable, so null stands for "no value" rather than any number.
        /// </summary>
        private int? rawNumber;
        private bool isEditVisible;

        private bool isCurationEnabled;

        private bool isManualThresholdChecked;

        private bool isSpecturalManualThresholdChecked;

        private bool isAutomaticThresholdChecked;

        private GraphicMarker graphicMarker;

        private GraphicMarker averageMarker;

        private ObservableCollection<PeakInfo> peaksInScan;
        private double highestIntensity;
        private double baseIntensity;

        private bool isThresholdEntryEnabled;

        private bool isSpecturalThresholdEntryEnabled;

        private GraphicsScan curatedGraphicsScan;
        private string curatedSpectrumHeader;

        private bool isResetEnabled;

        /// <summary>
        /// Paired with modifiedSpectrumCollection. Both are created in the constructor and hold
        /// edited records until they are written back.
        /// </summary>
        private List<HmaDatabaseRecord> modifiedCompoundCollection;

        private List<HmaSpectrumData> modifiedSpectrumCollection;

        private double averageStartTime;

        private double averageEndTime;

        private bool isAverageEnabled;

        /// <summary>
        /// Averaging starts visible. isAverageOn also defaults to true, while isAverageScan starts
        /// false.
        /// </summary>
        private bool isAveragingVisible = true;
        private bool isBrowseTab;
        private bool isCompoundTab;
        private bool isEditable;
        private bool isAverageScan;
        private string[] adducts;

        private bool isStatisticsEnabled;

        /// <summary>
        /// Starts true, unlike most flags here, which default to false.
        /// </summary>
        private bool isRecordCheckedRaised = true;

        private bool isMaintenanceHistoryEnabled;

        private bool isExportHistoryEnabled;

        private bool isCompoundsHasResolveConflicts;

        /// <summary>
        /// Starts as an empty string. The constructor overwrites it with the first adduct whenever
        /// the adduct list is not null.
        /// </summary>
        private string selectedAdduct = string.Empty;

        private bool isLibSpectrumEnabled;

        private bool isMolStructureEnabled;
        private IElementalCompositionParams searchOptions;

        private bool isFragmentationTypeVisible;

        private bool isAccessRestrictLibraryRibbonButtonVisible;

        private bool isAverageOn = true;

        /// <summary>
        /// This is a public field, not a property, so assigning it raises no change notification
        /// for bindings.
        /// </summary>
        public BrimerelValvovia.UIComponents.Views.DBPassword dbPassword;

        private CompoundListViewmodel compoundListViewmodel;

        private ObservableCollection<HmaDataBaseMaintenanceRecord> maintenanceRecords;

        /// <summary>
        /// Created in the constructor rather than inline. Any code that runs before construction
        /// finishes would see null.
        /// </summary>
        private HashSet<int> SpectrumToDelete;
        private HashSet<int> CompoundList;

        private bool isSpecturalCurationEnabled;

        /// <summary>
        /// Explicitly false here and set to false again in the constructor.
        /// </summary>
        private bool isDisplayAllEntriesInDatabaseCalled = false;

        private DuplicateSpectra duplicateSpectrumFieldsMapParams;

        /// <summary>
        /// Without an access modifier, this field is private by C# default.
        /// </summary>
        string messageToDisplay;

        /// <summary>
        /// Holds the filter rows built for the multi-filter find. FindFilterCommand passes a
        /// collection of the same type to its handler.
        /// </summary>
        private ObservableCollection<MultiFilterClass> multiFilterClassList;
        
        private bool isNumeric;
        
        /// <summary>
        /// IsFindClicked is observed by all four paging commands, so changing this flag
        /// re-evaluates paging availability.
        /// </summary>
        private bool isFindClicked;
        private bool closeTrigger;
        private bool isPartialEdits;
        private bool ismaintenanceHistoryVisible;
        private bool isLibraryStaticsticsVisible;

        private bool isSpecturalAutomaticThresholdChecked;

        /// <summary>
        /// Parameter holders for filling compound metadata and finding duplicate compounds, kept
        /// next to duplicateSpectrumFieldsMapParams used for duplicate spectra.
        /// </summary>
        private FillCompoundMetaDataParams databaseFieldsMapParams;
        private DuplicateCompounds duplicateCompoundsparams;
        

        #endregion

        #endregion properties
    }
}

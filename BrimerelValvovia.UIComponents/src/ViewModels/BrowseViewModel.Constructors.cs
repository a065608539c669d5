/*
 * Builds and exposes the state of the browse tab for a spectral library. The main constructor
 * stores the library search object and the raw-data service, binds user actions to Prism
 * DelegateCommands, and sets default flags, paging, filter and threshold values. It also
 * subscribes to two database-security events through the event aggregator. Many commands pass a
 * can-execute method and observe properties such as DataBaseFile, ReadOnly, TotalSelectedCompound
 * or CurrentPageNumber, so their enabled state is re-queried whenever those properties raise
 * change notifications. Several property setters cascade into other flags: ReadOnly and
 * IsBrowseTab decide IsEditable and IsPartialEdits, the lock flags and threshold-mode flags decide
 * whether threshold entry and curation are enabled, and the threshold-mode setters reset or
 * recompute the intensity threshold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Windows.Threading;
using System.Windows.Controls;

using Application = System.Windows.Application;
using System.Collections.ObjectModel;
using Prism.Commands;
using Prism.Events;
using CommonServiceLocator;

using BrimerelValvovia.SharedServices.Interfaces;
using BrimerelValvovia.LibrarySearch.SearchAlgorithms;
using BrimerelValvovia.ElementalComposition;
using BrimerelValvovia.UIComponents.BaseClasses;
using BrimerelValvovia.UIComponents.Classes;
using BrimerelValvovia.UIComponents.Interface;
using System.Data.SQLite;
using Microsoft.Win32;

namespace BrimerelValvovia.UIComponents.ViewModels
{
    /// <summary>
    /// Interacttions logic for Browse.xmal
    /// </summary>
    public partial class BrowseViewModel : BaseViewModel, IBrowseViewModel, IDataErrorInfo
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="BrowseViewModel"/> class.
        /// This constructor populates initial data for browse tab.
        /// </summary>
        /// <param name="dbSearch">The database search.</param>
        public BrowseViewModel(IRawDataService dataService, LibrarySearchDB dbSearch = null)
        {
            // The search object is optional. When it is null, the IsAutomaticThresholdChecked
            // setter sees that and skips its threshold recalculation.
            this.dbSearch = dbSearch;
            this.Adducts = LibrarySearchDB.AdductFields;
            // Defaults the selected adduct to the first entry of the adduct list. When
            // LibrarySearchDB.AdductFields is null, SelectedAdduct stays unset.
            if (this.Adducts != null)
            {
                this.SelectedAdduct = this.Adducts[0];
            }
            // Commands built without a can-execute method, like this group, are always enabled in
            // Prism. The commands further down pass one and observe properties so that Prism
            // re-queries it when those properties change.
            this.CheckboxSelectionCommand = new DelegateCommand<object>(CheckBoxCheck);
            this.libraryCollection = new ObservableCollection<HmaDatabaseRecord>();
            this.OpenLibraryCommand = new DelegateCommand(OpenLibraryFile);
            this.HandleCloseCommand = new DelegateCommand(ClosePopup);
            this.SelectionChangedCommand = new DelegateCommand<object>(SelectedItemChanged);
            this.HeaderCheckedCommand = new DelegateCommand(OnHeaderChecked);
            this.HeaderUnCheckedCommand = new DelegateCommand(OnHeaderUnChecked);
            this.RecordChecked = new DelegateCommand<object>(OnRecordChecked);
            this.RecordUnChecked = new DelegateCommand<object>(OnRecordUnChecked);
            ////New command for pagination.
            this.PageSizeChangedCommand = new DelegateCommand<object>(OnPageSizeChanged);
            // Page-size changes and page-content updates arrive as plain object parameters from
            // the view; the handlers decide how to read them.
            this.UpdateCurrentPageCommand = new DelegateCommand<object>(UpdateCurrentPageContents);
            this.AverageSpectrumCommand = new DelegateCommand(AverageSpectrum);
            this.FilterCommand = new DelegateCommand(ShowMultifilterFilters);
            this.FindFilterCommand = new DelegateCommand<ObservableCollection<MultiFilterClass>>(FindFilterData);
            this.NewLibraryCommand = new DelegateCommand(OnCreateNewLibrary);
            // The library-maintenance commands observe DataBaseFile and ReadOnly, so they are
            // re-evaluated whenever a library is opened or its read-only state changes. Their
            // can-execute methods produce the actual enabled result.
            this.CheckForMissingDataCommand = new DelegateCommand(CheckForMissingData, CanCheckForMissingDataExecute).ObservesProperty(() => this.DataBaseFile).ObservesProperty(() => this.ReadOnly);
            this.FillEmptyFieldsCommand = new DelegateCommand(FillSpectrumMetaDataFeilds, CanFillEmptyFieldsExecute).ObservesProperty(() => this.DataBaseFile).ObservesProperty(() => this.ReadOnly);
            this.RemoveDuplicatesCommand = new DelegateCommand(RemoveDuplicateRecords, CanRemoveDuplicatesExecute).ObservesProperty(() => this.DataBaseFile).ObservesProperty(() => this.ReadOnly);
            this.RemoveDuplicateSpectraCommand = new DelegateCommand(RemoveDuplicateSpectrums, CanRemoveDuplicateSpectrumsExecute).ObservesProperty(() => this.DataBaseFile).ObservesProperty(() => this.ReadOnly);
            this.ApplyThresholdCommand = new DelegateCommand(ApplyManualThresholdForSpectrum, CanThresholdCommandExecuted).ObservesProperty(() => this.DataBaseFile).ObservesProperty(() => this.ReadOnly);
            this.ApplyRecalibrateCommand = new DelegateCommand(ApplyRecalibrate, CanRecalibrateCommandExecuted).ObservesProperty(() => this.DataBaseFile).ObservesProperty(() => this.ReadOnly);
            // First and Previous re-query when the page number changes or IsFindClicked changes.
            // Next and Last also observe DataBaseFile, TotalPage and IsNumeric, so a new library,
            // a new page count or a numeric-entry change refreshes them too.
            this.FirstPageControl = new DelegateCommand(MoveFirstPage, CanFirstExecute).ObservesProperty(() => this.CurrentPageNumber).ObservesProperty(() => this.IsFindClicked);
            this.PreviousPageControl = new DelegateCommand(MovePreviousPage, CanPreviousExecute).ObservesProperty(() => this.CurrentPageNumber).ObservesProperty(() => IsFindClicked);
            this.NextPageControl = new DelegateCommand(MoveNextPage, CanNextExecute).ObservesProperty(() => this.CurrentPageNumber).ObservesProperty(() => this.DataBaseFile).ObservesProperty(() => this.TotalPage).ObservesProperty(() => this.IsNumeric).ObservesProperty(() => IsFindClicked);
            this.LastPageControl = new DelegateCommand(MoveLastPage, CanLastExecute).ObservesProperty(() => this.CurrentPageNumber).ObservesProperty(() => this.DataBaseFile).ObservesProperty(() => this.TotalPage).ObservesProperty(() => this.IsNumeric).ObservesProperty(() => IsFindClicked);

            // Import is gated like the maintenance commands, on the open library and its read-only
            // state.
            this.ImportCommand = new DelegateCommand(HandleImportCommand, CanImportDataExecute).ObservesProperty(() => this.DataBaseFile).ObservesProperty(() => this.ReadOnly);
            // Merge has no can-execute method and observes nothing, so it stays enabled regardless
            // of which library is open.
            this.MergeCommand = new DelegateCommand(MergeLibrary);
            // The delete commands additionally observe TotalSelectedCompound, so checking or
            // unchecking a record re-evaluates them.
            this.DeleteLibraryContentCommand = new DelegateCommand(DeleteLibraryContent, CanDeleteLibraryContent).ObservesProperty(() => this.DataBaseFile).ObservesProperty(() => this.TotalSelectedCompound).ObservesProperty(() => this.ReadOnly);
            this.DeleteSpectrumCommand = new DelegateCommand(DeleteSelectedSpectrums, CanDeleteSelectedSpectrums).ObservesProperty(() => this.DataBaseFile).ObservesProperty(() => this.TotalSelectedCompound).ObservesProperty(() => this.ReadOnly);
            // SaveAs re-queries when the LibraryCollection property itself is replaced or HasData
            // changes. Adding items to the existing collection does not raise a LibraryCollection
            // change, so it does not trigger a re-query.
            this.SaveAsCommand = new DelegateCommand(SaveAsData, CanSaveAsDataExecute).ObservesProperty(() => this.DataBaseFile).ObservesProperty(() => this.LibraryCollection).ObservesProperty(() => this.HasData);
            // Save has no can-execute method, so observing HasData and ReadOnly only raises
            // CanExecuteChanged, and the command reports enabled in every case.
            this.SaveCommand = new DelegateCommand(SaveData).ObservesProperty(() => this.HasData).ObservesProperty(() => this.ReadOnly);
            // Export depends on an open library and the selected count, but not on ReadOnly, so
            // export stays available for read-only libraries.
            this.ExportCommand = new DelegateCommand(ExportData, CanExportExecute).ObservesProperty(() => this.DataBaseFile).ObservesProperty(() => this.TotalSelectedCompound);
            this.NewCompoundCommand = new DelegateCommand(CreateNewCompound, CanExecuteCreateNewCompound).ObservesProperty(() => this.ReadOnly);
            this.CopyCompoundCommand = new DelegateCommand(CopyCompound, CanCopyExecute).ObservesProperty(() => this.DataBaseFile).ObservesProperty(() => this.TotalSelectedCompound).ObservesProperty(() => this.ReadOnly);

            // Adding a structure re-queries on the read-only state and on the number of selected
            // compounds.
            this.AddMolStructureCommand = new DelegateCommand(AddMolStructure, CanAddMOlExecute).ObservesProperty(() => this.ReadOnly).ObservesProperty(() => this.TotalSelectedCompound);
            // As with Save, there is no can-execute method here, so the observed properties only
            // raise notifications and the command stays enabled.
            this.RemoveConflictsCommand = new DelegateCommand(ResolveConflictsAction).ObservesProperty(() => this.ReadOnly).ObservesProperty(() => this.DataBaseFile).ObservesProperty(() => this.LibraryCollection).ObservesProperty(() => this.HasData);

            ////Pagination intialization.
            this.PagnationInitization();
            //For enabling/disabling find button.
            this.IsFindButtonEnabled = false;
            //Populate all string in filter fields.
            this.FilterFields = LibrarySearchDB.MaintenanceFields.ToList();
            ////Acccuracy type of unknown data set.
            this.ToleranceTypeValues = LibrarySearchDB.ToleranceTypeValues; ////populate calculation Type in UI.
            // The following lines set the initial visibility and enablement flags. All detail
            // panes start disabled and no library is marked as new.
            this.TabHeader = "Title";
            this.IsNoRecordsLabelVisible = false;
            this.IsNoSpectrumLabelVisible = false;
            this.IsCompoundClassVisible = false; ////by default make the ccompound class checkbox unmarked or unchecked this helps to identify
            this.IsFragmentationTypeVisible = false;
            this.IsFilterFieldVisible = true;
            this.IsLibSpectrumEnabled = false;
            this.IsMolStructureEnabled = false;
            this.IsStatisticsEnabled = false;
            this.IsBuildTabOpen = false;
            this.IsNewLibrary = false;
            // IsReadOnly starts as an empty string. It only becomes "Yes" or "No" once the
            // ReadOnly setter runs.
            this.IsReadOnly = string.Empty;
            // A version of 0 is the value before any library has been opened.
            this.DataBaseVersion = 0;

            // SpecialFolder.Personal resolves to the user's documents folder, which becomes the
            // starting value of _xlsFolderPath.
            this._xlsFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            ////Load all pages size.
            this.LoadPageSizes();
            ////Firstly select 10 in page size box combo.
            this.SelectedPageSize = this.PageSizes[0];
            ////update OffSet to be the row number used for listing in the browse and select database browser
            this.OffSet = (this.CurrentPageNumber - 1) * this.PageSize;
            ////Stored total number in string variable.
            this.TotalCompound = 0;
            // The selected-count reset notifies the commands that observe TotalSelectedCompound,
            // so selection-dependent commands re-query their state.
            this.TotalSelectedCompound = 0;
            this.paginationIsActive = false;
            // Caches the path of the recent-library list so that opening a recent library does not
            // have to look it up again.
            this.recentUsedDBFilePath = new RecentFileEntry().GetRecentFileListPath();

            //Initialize the DelegateCommand for RecentLibraries
            this.OpenRecentLibraryCommand = new DelegateCommand<object>(OpenRecentLibrary);
            // The aggregator must be resolved before the two Subscribe calls below, because those
            // calls dereference it.
            eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();

            //Making the OpenRawFile Command is active only if SelectedDBFile is not null or Empty and If the database is not read only.
            this.OpenRawFileCommand = new DelegateCommand(OpenRawFile, OpenRawFileCanExecute).ObservesProperty(() => this.DataBaseFile).ObservesProperty(() => this.ReadOnly);
            // Key presses reach the view model as an object parameter and are handled in
            // OnPreviewKeyDown.
            this.PreviewKeyDownCommand = new DelegateCommand<object>(OnPreviewKeyDown);

            // Security changes published elsewhere in the application reach this view model
            // through these two subscriptions. Each payload is handed unchanged to its handler.
            eventAggregator.GetEvent<BrimerelValvovia.UIComponents.Events.DataBaseSecurityEvent>().Subscribe(p => OnDataBaseSecurityModification(p));
            eventAggregator.GetEvent<BrimerelValvovia.UIComponents.Events.DatabaseSecuritySaveEvent>().Subscribe(p => SaveDBSecurity(p));
            // The IsAutomaticThresholdChecked setter reads Filename and Accuracy from this
            // service, so the service has to be assigned before that setter can do any work.
            this.rawDataService = dataService;
            // Start-time, end-time, filter, trace-type and window-unit edits each get their own
            // parameterless command, so the view can notify each change separately.
            this.StartTimeUpdatedCommand = new DelegateCommand(UpdateStartTime);
            this.EndTimeUpdatedCommand = new DelegateCommand(UpdateEndTime);
            this.FilterParamsUpdatedCommand = new DelegateCommand(OnFilterParamUpdated);
            this.TraceTypeChangedCommand = new DelegateCommand(UpdateTraceTypeFilter);
            this.WindowUnitChangedCommand = new DelegateCommand(UpdateWindowUnitFilter);
            // Fills the raw-file, window-unit and trace-type state that the filter commands above
            // operate on.
            this.InitializeRawFileProperties();
            this.InitializeWindowUnits();
            this.InitializeTraceTypes();
            this.IsFilterFieldVisible = true;
            this.RetentionTimeSelectedCommand = new DelegateCommand<object>(OnRetentionTimeSelected);
            this.FilterChangedCommand = new DelegateCommand(UpdateSelectedFilter);
            // Adding a spectrum re-queries when the raw file name changes or when the number of
            // selected compounds changes.
            this.AddSpectrumCommand = new DelegateCommand(AddSpectrum, CanExecuteAddSpectrumCommand).ObservesProperty(() => this.RawFileName).ObservesProperty(()=> this.TotalSelectedCompound);

            this.InitializeThresholdingProperties();
            // Recalibration re-queries when the selected scan changes or when averaging is
            // switched on or off.
            this.RecalibrateSpectrumCommand = new DelegateCommand(RecalibrateSpectrum, CanRecalibrateExecute).ObservesProperty(() => this.SelectedScan).ObservesProperty(() => this.IsAverageScan);
            // Edited compounds and spectra are collected in these lists, which start empty for
            // each new instance.
            this.modifiedCompoundCollection = new List<HmaDatabaseRecord>();
            this.modifiedSpectrumCollection = new List<HmaSpectrumData>();
            this.maintenanceRecords = new ObservableCollection<HmaDataBaseMaintenanceRecord>();
            this.AccessRestrictedLibraryCommand = new DelegateCommand(AccessRestrictedLibrary);
            this.ApplyPasswordCommand = new DelegateCommand(ApplyPassword);
            this.ClosePasswordCommand = new DelegateCommand(ClosePassword);
            this.AccessRestrictedLockCommand = new DelegateCommand(LockLibrary);
            this.IsExportHistoryEnabled = false;
            this.ExportMaintenanceHistoryDataCommand = new DelegateCommand(ExportMaintenanceHistoryData);
            this.FillComoundEditUsingChemspiderCommand = new DelegateCommand(FillEditCompoundUsingChemSpider, FillEditCompoundUsingChemSpiderCanExecute).ObservesProperty(() => this.DataBaseFile).ObservesProperty(() => this.ReadOnly);
            // Seeds the library-spectrum threshold entry flag once from the threshold command's
            // can-execute result. Afterwards, the lock setters and the manual-threshold setter
            // overwrite this flag.
            this.IsSpecturalThresholdEntryEnabled = CanThresholdCommandExecuted();
            this.CuratedSpectrumHeader = BrimerelValvovia.UIComponents.Properties.Resources.Header_CuratedSpectrum;
            // HashSets keep each integer key only once, so marking the same spectrum or compound
            // twice does not change the count.
            this.SpectrumToDelete = new HashSet<int>();
            this.CompoundList = new HashSet<int>();
            // The display-all flag starts false, so the first display-all request can be told
            // apart from later ones.
            this.isDisplayAllEntriesInDatabaseCalled = false;
        }

        /// <summary>
        /// This constructor only stores the search object. It skips the command, collection, event
        /// and default-value setup of the main constructor, so every member that relies on that
        /// setup keeps its default value.
        /// </summary>
        public BrowseViewModel(LibrarySearchDB dbSearch)
        {
            this.dbSearch = dbSearch;
        }

        #endregion Constructor



        #region Public Properties

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the same collection is
        /// assigned again.
        /// </summary>
        public ObservableCollection<HmaDataBaseMaintenanceRecord> MaintenanceRecords
        {
            get
            {
                return maintenanceRecords;
            }

            set
            {
                maintenanceRecords = value;
                OnPropertyChanged("MaintenanceRecords");
            }
        }

        public bool IsLibraryLocked
        {
            get
            {
                return this.isLibraryLocked;
            }

            // Locking disables both library-spectrum threshold entry and curation, and unlocking
            // re-enables both. The IsLibraryUnLocked setter writes the same two flags, so
            // whichever of the two setters runs last decides their values.
            set
            {
                this.isLibraryLocked = value;
                OnPropertyChanged("IsLibraryLocked");
                this.IsSpecturalThresholdEntryEnabled = !isLibraryLocked;
                this.IsSpecturalCurationEnabled = !isLibraryLocked;
            }
        }

        public bool IsLibraryUnLocked
        {
            get
            {
                return this.isLibraryUnLocked;
            }

            // When unlocked, threshold entry is enabled only if manual thresholding is also
            // checked. For example, unlocked with manual unchecked gives false, and unlocked with
            // manual checked gives true. Curation simply follows the unlocked state.
            set
            {
                this.isLibraryUnLocked = value;
                OnPropertyChanged("IsLibraryUnLocked");
                this.IsSpecturalThresholdEntryEnabled = this.IsLibraryUnLocked && this.IsSpecturalManualThresholdChecked;
                this.IsSpecturalCurationEnabled = this.IsLibraryUnLocked;
            }
        }

        /// <summary>
        /// The view can watch this flag to close itself when it changes.
        /// </summary>
        public bool CloseTrigger
        {
            get
            {
                return closeTrigger;
            }

            set
            {
                SetProperty(ref closeTrigger, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [chemical structure].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [chemical structure]; otherwise, <c>false</c>.
        /// </value>
        public bool IsMolStructureEnabled
        {
            get { return this.isMolStructureEnabled; }
            set { SetProperty(ref this.isMolStructureEnabled, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [library spectrum].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [library spectrum]; otherwise, <c>false</c>.
        /// </value>
        public bool IsLibSpectrumEnabled
        {
            get { return this.isLibSpectrumEnabled; }
            set { SetProperty(ref this.isLibSpectrumEnabled, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [Statstics].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [Statstics]; otherwise, <c>false</c>.
        /// </value>
        public bool IsStatisticsEnabled
        {
            get { return this.isStatisticsEnabled; }
            set { SetProperty(ref this.isStatisticsEnabled, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [compound history].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compound history]; otherwise, <c>false</c>.
        /// </value>
        public bool IsMaintenanceHistoryEnabled
        {
            get { return this.isMaintenanceHistoryEnabled; }
            set { SetProperty(ref this.isMaintenanceHistoryEnabled, value); }
        }

        public bool IsExportHistoryEnabled
        {
            get { return this.isExportHistoryEnabled; }
            set { SetProperty(ref this.isExportHistoryEnabled, value); }
        }


        public bool IsCompoundsHasResolveConflicts
        {
            get
            {
                return isCompoundsHasResolveConflicts;
            }

            set
            {
                this.isCompoundsHasResolveConflicts = value;
                OnPropertyChanged("IsCompoundsHasResolveConflicts");
            }

        }

        /// <summary>
        /// Gets or sets the peak labels.
        /// </summary>
        /// <value>
        /// The peak labels.
        /// </value>
        public WpfPeakLabelBuilder PeakLabels
        {
            get
            {
                return this.peakLabels;
            }
            set
            {
                this.peakLabels = value;
                OnPropertyChanged("PeakLabels");
            }
        }

        /// <summary>
        /// Gets or sets the charge of the element.
        /// </summary>
        /// <value>
        /// The charge of the element.
        /// </value>
        public int Charge
        {
            get { return this.charge; }
            set { SetProperty(ref this.charge, value); }
        }

        /// <summary>
        /// Gets or sets the Adducts as an array of string.
        /// </summary>
        /// <value>
        /// The Adducts as an array of string.
        /// </value>
        public string[] Adducts
        {
            get
            {
                return this.adducts;
            }

            set
            {
                SetProperty(ref this.adducts, value);
            }
        }

        /// <summary>
        /// Gets or sets the selected adduct.
        /// </summary>
        /// <value>
        /// The selected adduct.
        /// </value>
        public string SelectedAdduct
        {
            get
            {
                return this.selectedAdduct;
            }

            set
            {
                SetProperty(ref this.selectedAdduct, value);
            }
        }

        /// <summary>
        /// Unlike the SetProperty-based flags, this setter and the averaging and recalibration
        /// setters below assign the field directly and raise PropertyChanged on every assignment.
        /// </summary>
        public bool IsAverageScan
        {
            get
            {
                return this.isAverageScan;
            }

            set
            {
                this.isAverageScan = value;
                OnPropertyChanged("IsAverageScan");
            }

        }

        public bool IsAveragingVisible
        {
            get
            {
                return this.isAveragingVisible;
            }

            set
            {
                this.isAveragingVisible = value;
                OnPropertyChanged("IsAveragingVisible");
            }

        }

        /// <summary>
        /// The averaging window bounds are stored as given. No ordering between start and end is
        /// enforced here.
        /// </summary>
        public double AverageStartTime
        {
            get
            {
                return this.averageStartTime;
            }
            set
            {
                this.averageStartTime = value;
                OnPropertyChanged("AverageStartTime");
            }
        }

        public double AverageEndTime
        {
            get
            {
                return this.averageEndTime;
            }
            set
            {
                this.averageEndTime = value;
                OnPropertyChanged("AverageEndTime");
            }
        }

        public bool IsAverageEnabled
        {
            get
            {
                return this.isAverageEnabled;
            }
            set
            {
                this.isAverageEnabled = value;
                OnPropertyChanged("IsAverageEnabled");
            }
        }

        public bool IsAverageOn
        {
            get
            {
                return this.isAverageOn;
            }
            set
            {
                this.isAverageOn = value;
                OnPropertyChanged("IsAverageOn");
            }
        }

        public bool IsCuratedScanRecalibrated
        {
            get
            {
                return this.isCuratedScanRecalibrated;
            }

            set
            {
                this.isCuratedScanRecalibrated = value;
                OnPropertyChanged("IsCuratedScanRecalibrated");
            }
        }

        /// <summary>
        /// This property is used to notify whether browse tab is opened or not
        /// </summary>
        /// <value>
        /// It shows whether browse tab is opened or not.
        /// </value>
        public bool IsBrowseTab
        {
            get
            {
                return this.isBrowseTab;
            }

            // The decision below depends on ReadOnly and DatabaseSecurity, so those values should
            // be current before the tab flag is set.
            set
            {


                SetProperty(ref this.isBrowseTab, value);

                if (this.ReadOnly == false)
                {
                    // For a writable library, editability follows the tab flag. Partial edits
                    // start off and are turned on only when this is the browse tab. For example,
                    // IsBrowseTab true gives IsEditable true and IsPartialEdits true, while false
                    // gives both false.
                    this.IsEditable = this.IsBrowseTab;
                    this.IsPartialEdits = false;
                    if (DatabaseSecurity.IsPartialEdit == true && this.ReadOnly == true)
                    {
                        this.IsEditable = true;
                        this.IsPartialEdits = false;
                        return;

                    }
                    if (DatabaseSecurity.IsPartialEdit == true && this.ReadOnly == true)
                    {
                        this.IsPartialEdits = true;
                        return;

                    }
                    // Reaching this point with the browse tab selected turns partial edits on and
                    // stops the evaluation.
                    if (this.IsBrowseTab == true)
                    {
                        this.IsPartialEdits = true;
                        return;
                    }


                }
                else
                {
                    // For a read-only library on the browse tab, both flags become true and the
                    // security checks below are skipped.
                    if (this.IsBrowseTab == true)
                    {
                        this.IsEditable = true;
                        this.IsPartialEdits = true;
                        return;
                    }
                    // Partial-edit security on a read-only database, with either the database or
                    // this library locked, gives editable without partial edits.
                    if (DatabaseSecurity.IsPartialEdit == true && DatabaseSecurity.ReadOnly == true)
                    {
                        if (DatabaseSecurity.IsDBLocked == true || this.IsLibraryLocked == true)
                        {
                            this.IsEditable = true;
                            this.IsPartialEdits = false;
                            return;

                        }

                    }
                    // Without partial-edit security, a locked read-only database turns both flags
                    // on.
                    if (DatabaseSecurity.IsPartialEdit == false && DatabaseSecurity.ReadOnly == true)
                    {
                        if (DatabaseSecurity.IsDBLocked == true)
                        {
                            this.IsEditable = true;
                            this.IsPartialEdits = true;
                            return;
                        }

                    }
                    // Without partial-edit security, an unlocked read-only database gives editable
                    // without partial edits. If none of these branches match, both flags keep
                    // their previous values.
                    if (DatabaseSecurity.IsPartialEdit == false && DatabaseSecurity.ReadOnly == true && DatabaseSecurity.IsDBLocked == false)
                    {
                        this.IsEditable = true;
                        this.IsPartialEdits = false;

                    }
                }

            }
        }


        public bool IsCompoundTab
        {
            get
            {
                return this.isCompoundTab;
            }

            set
            {
                SetProperty(ref this.isCompoundTab, value);
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is editable.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is editable; otherwise, <c>false</c>.
        /// </value>
        public bool IsEditable
        {
            get
            {
                return this.isEditable;
            }

            set
            {
                SetProperty(ref this.isEditable, value);
                OnPropertyChanged("IsEditable");
            }
        }

        /// <summary>
        /// Holds a "Yes"/"No" text mirror of ReadOnly for display, and is kept in step by the
        /// ReadOnly setter.
        /// </summary>
        public string IsReadOnly
        {
            get
            {
                return this.isReadOnly;
            }

            set
            {
                SetProperty(ref this.isReadOnly, value);
            }
        }

        /// <summary>
        /// Holds the version number of the open library. The constructor sets it to 0.
        /// </summary>
        public int DataBaseVersion
        {
            get
            {
                return this.dataBaseVersion;
            }

            set
            {
                SetProperty(ref this.dataBaseVersion, value);

            }
        }

        public bool IsThresholdEntryEnabled
        {
            get
            {
                return this.isThresholdEntryEnabled;
            }

            set
            {
                SetProperty(ref this.isThresholdEntryEnabled, value);
            }
        }
        public bool IsSpecturalThresholdEntryEnabled
        {
            get
            {
                return this.isSpecturalThresholdEntryEnabled;
            }

            set
            {
                SetProperty(ref this.isSpecturalThresholdEntryEnabled, value);
            }
        }
        public bool IsSpecturalCurationEnabled
        {
            get
            {
                return this.isSpecturalCurationEnabled;
            }

            set
            {
                SetProperty(ref this.isSpecturalCurationEnabled, value);
            }
        }
        /// <summary>
        /// Only this class can change the curation flag, and every assignment raises
        /// PropertyChanged.
        /// </summary>
        public bool IsCurationEnabled
        {
            get
            {
                return this.isCurationEnabled;
            }
            private set
            {
                this.isCurationEnabled = value;
                this.OnPropertyChanged("IsCurationEnabled");
            }
        }

        public bool IsAutomaticThresholdChecked
        {
            get
            {
                return this.isAutomaticThresholdChecked;
            }

            set
            {
                // The threshold is recomputed on both checking and unchecking, but only when a
                // search object, a selected scan and a loaded raw file are all present.
                SetProperty(ref this.isAutomaticThresholdChecked, value);

                if (this.dbSearch != null && this.SelectedScan != null && !string.IsNullOrEmpty(rawDataService.Filename))
                {
                    // The threshold is computed from the selected scan and the raw data's accuracy
                    // values, and is stored on the search object as a fraction.
                    this.dbSearch.IntensityThreshold = this.dbSearch.GetRenriNorIntensityThreshold(this.SelectedScan, this.rawDataService.Accuracy.ToArray());
                    // Converts the stored fraction to a percentage rounded to two decimals for
                    // display. For example, 0.12345 gives 12.345, which is formatted as "12.35"
                    // and parsed back to 12.35. Formatting and parsing both use the current
                    // culture.
                    this.IntensityTreshold = double.Parse((this.dbSearch.IntensityThreshold * 100).ToString("0.##"));
                }
            }
        }

        public bool IsSpecturalAutomaticThresholdChecked
        {
            get
            {
                return this.isSpecturalAutomaticThresholdChecked;
            }

            set
            {
                SetProperty(ref this.isSpecturalAutomaticThresholdChecked, value);                
                // Checking automatic mode sets the library-spectrum threshold to NaN. Unchecking
                // it leaves the current value unchanged.
                if (this.IsSpecturalAutomaticThresholdChecked)
                {
                    IntensityTresholdForLibrarySpectrums = double.NaN;
                }
            }
        }

        public bool IsManualThresholdChecked
        {
            get
            {
                return this.isManualThresholdChecked;
            }

            set
            {
                SetProperty(ref this.isManualThresholdChecked, value);
                // Manual-threshold entry for the unknown scan is enabled exactly when manual mode
                // is checked.
                this.IsThresholdEntryEnabled = this.isManualThresholdChecked;
            }
        }
        public bool IsSpecturalManualThresholdChecked
        {
            get
            {
                return this.isSpecturalManualThresholdChecked;
            }

            set
            {
                SetProperty(ref this.isSpecturalManualThresholdChecked, value);
                // This overwrites any value the lock setters gave to
                // IsSpecturalThresholdEntryEnabled.
                this.IsSpecturalThresholdEntryEnabled = this.isSpecturalManualThresholdChecked;
                // Checking manual mode sets the library-spectrum threshold to 3. Unchecking it
                // keeps whatever value was entered.
                if (this.IsSpecturalManualThresholdChecked)
                {
                    IntensityTresholdForLibrarySpectrums = 3; //default value
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [database is dirty].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [database is dirty]; otherwise, <c>false</c>.
        /// </value>
        public bool IsDatabaseDirty
        {
            get
            {
                return this.isDatabaseDirty;
            }

            private set
            {
                // The dirty flag raises PropertyChanged only when its value actually changes, and
                // only this class can set it.
                if (this.isDatabaseDirty != value)
                {
                    this.isDatabaseDirty = value;
                    this.OnPropertyChanged("IsDatabaseDirty");
                }
            }
        }

        /// <summary>
        /// The info-bar text is a fixed resource string, independent of any state.
        /// </summary>
        public override string InfobarMessage
        {
            get
            {
                return BrimerelValvovia.UIComponents.Properties.Resources.BrowseTab_InfoBarMessage;
            }
        }



        /// <summary>
        /// Gets or sets a value indicating whether to [close instance].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [close instance]; otherwise, <c>false</c>.
        /// </value>
        public override bool AllowClose
        {
            get
            {
                return allowClose;
            }
            // Close permission is stored without raising a change notification.
            set
            {
                this.allowClose = value;
            }
        }

        public override bool AllowFloatingOnly
        {
            // Always returns false, so the tab is never limited to floating-only mode.
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [check unknow].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [check unknow]; otherwise, <c>false</c>.
        /// </value>
        public bool IsHeaderChecked
        {
            get
            {
                return isHeaderChecked;
            }

            // The header check state raises PropertyChanged on every assignment. The header
            // commands set in the constructor respond to the user toggling it.
            set
            {
                isHeaderChecked = value;
                OnPropertyChanged("IsHeaderChecked");
            }
        }

        /// <summary>
        /// Gets or sets value for tolerance type.
        /// </summary>
        /// <value>
        /// The tolerance type.
        /// </value>
        public IList<string> ToleranceTypeValues
        {
            get
            {
                return this.toleranceTypeValues;
            }

            // Assigned once in the constructor from LibrarySearchDB.ToleranceTypeValues. Replacing
            // the list raises PropertyChanged.
            set
            {
                this.toleranceTypeValues = value;
                this.OnPropertyChanged("ToleranceTypeValues");
            }
        }

        /// <summary>
        /// Gets or sets value for tolerance type of.
        /// </summary>
        /// <value>
        /// The tolerance type of.
        /// </value>
        public string ToleranceOfTypeValue
        {
            get
            {
                return toleranceOfTypeValue;
            }
            set
            {
                toleranceOfTypeValue = value;
                OnPropertyChanged("ToleranceOfTypeValue");
            }
        }

        public int TotalSpectra
        {
            get
            {
                return totalSpectra;
            }
            set
            {
                SetProperty(ref totalSpectra, value);
            }
        }
        public int TotalSelectedSpectra
        {
            get
            {
                return totalSelectedSpectra;
            }
            set
            {
                SetProperty(ref totalSelectedSpectra, value);
            }
        }

        public List<HmaDatabaseRecord> CheckedRecords
        {
            get
            {
                return checkedRecords;
            }
            // This is a plain List, so only replacing it raises PropertyChanged. Adding or
            // removing records inside the list does not notify bindings.
            set
            {
                checkedRecords = value;
                OnPropertyChanged("CheckedRecords");
            }

        }

        //If data base is in read only mode.
        public bool ReadOnly
        {
            get
            {
                return readOnly;
            }

            set
            {
                // After storing the flag, the setter refreshes the "Yes"/"No" mirror and
                // IsEditable. IsPartialEdits is not recalculated here; it is set only by the
                // IsBrowseTab setter.
                SetProperty(ref this.readOnly, value);
                this.IsReadOnly = readOnly ? "Yes" : "No";

                // A writable library makes IsEditable follow the tab flag. In the read-only branch
                // it takes the ReadOnly value, which is true there.
                if (this.ReadOnly == false)
                {
                    this.IsEditable = this.IsBrowseTab;
                }
                else
                {
                    this.IsEditable = this.ReadOnly;
                }
                OnPropertyChanged("ReadOnly");

            }

        }

        /// <summary>
        /// Replacing the filter list raises PropertyChanged. Edits inside the ObservableCollection
        /// notify through the collection itself.
        /// </summary>
        public ObservableCollection<MultiFilterClass> MultiFilterClassList
        {
            get
            {
                return multiFilterClassList;
            }
            set
            {
                multiFilterClassList = value;
                OnPropertyChanged("MultiFilterClassList");
            }
        }



        #endregion Public Properties
    }
}

/*
 * Holds the bindable state of a library-search tab that can also be shown as a modal dialog. It
 * covers the search parameters (intensity threshold, fragment and precursor tolerance, forward and
 * reverse search), the result and summary values, the enable and pin flags for the panes, and the
 * chromatogram filter options, along with the private fields they share. Every bindable setter
 * raises a change notification, through SetProperty or OnPropertyChanged. Most parameter setters
 * also re-enable Apply after a search: if IsApplyDisabledAfterSearch is set, they turn
 * IsApplyEnabled on and clear the flag. The intensity-threshold setters rebuild the red threshold
 * line exposed as SpectrumMarker. Setting a non-empty CurrentLibraries on a new search view
 * triggers InitializeDatabases.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using MvvmDialogs;
using Prism.Events;
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.CommonCore.PlotCore;
using BrimerelValvovia.CommonCore.WpfMOLFileIO;
using BrimerelValvovia.LibrarySearch.SearchAlgorithms;
using BrimerelValvovia.LibrarySearch.SearchCore;
using BrimerelValvovia.SharedServices.Interfaces;
using BrimerelValvovia.UIComponents.BaseClasses;
using BrimerelValvovia.UIComponents.Classes;
using BrimerelValvovia.UIComponents.Controls;
using BrimerelValvovia.UIComponents.EventArguments;
using BrimerelValvovia.UIComponents.Interface;
using BrimerelValvovia.UIComponents.Properties;

namespace BrimerelValvovia.UIComponents.ViewModels
{
    public partial class SearchViewModel : BaseViewModel, ISearchViewModel, MvvmDialogs.IModalDialogViewModel
    {
        #region Constructor
        /// <summary>
        /// Plain auto-property with no change notification, so bound controls are not told when it
        /// is replaced.
        /// </summary>
        public List<string> SelectedLibraries { get; set; }
        private bool isNewSearchView;
        /// <summary>
        /// Gates database initialization in the CurrentLibraries setter. It has to be true before
        /// CurrentLibraries is assigned, or that assignment will not initialize anything.
        /// </summary>
        public bool IsNewSearchView
        {
            get => isNewSearchView;

            set
            {
                isNewSearchView = value;
                SetProperty(ref this.isNewSearchView, value, "IsNewSearchView");

            }
        }
        /// <summary>
        /// Backing value for the MvvmDialogs modal-dialog result. The setter stores it without
        /// raising a change notification.
        /// </summary>
        private bool? dialogResult;
        public bool? DialogResult
        {
            get { return dialogResult; }
            set => dialogResult = value;
        }
        /// <summary>
        /// Backing field is isFindButtonEnabled, declared with the other private fields at the end
        /// of the class.
        /// </summary>
        public bool IsFindButtonEnabled
        {
            get => isFindButtonEnabled;
            set
            {
                isFindButtonEnabled = value;
                OnPropertyChanged("IsFindButtonEnabled");
            }
        }
        public bool DefaultSearchViewTabHeader
        {
            get => defaultSearchViewTabHeader;
            set
            {
                defaultSearchViewTabHeader = value;
                OnPropertyChanged("DefaultSearchViewTabHeader");
            }
        }
        /// <summary>
        /// Starts at 0 and only changes through the setter, which raises "SearchViewID".
        /// </summary>
        private int searchViewID = 0;
        public int SearchViewID
        {
            get => searchViewID;
            set
            {
                searchViewID = value;
                OnPropertyChanged("SearchViewID");
            }
        }

        private string originalTabHeader;

        public string OriginalTabHeader
        {
            get => originalTabHeader;
            set
            {
                SetProperty(ref this.originalTabHeader, value, "OriginalTabHeader");

            }
        }


        private List<string> searchingLibraries;

        public List<string> SearchingLibraries
        {
            get => searchingLibraries;
            set
            {
                SetProperty(ref this.searchingLibraries, value, "SearchingLibraries");

            }
        }

        private string selectedLibrariesHeader;

        public string SelectedLibrariesHeader
        {
            get => selectedLibrariesHeader;
            set
            {
                SetProperty(ref this.selectedLibrariesHeader, value, "SelectedLibrariesHeader");

            }
        }
        /// <summary>
        /// Read-only exposure of the injected raw-data service field. Other code reads the service
        /// through this property rather than the field.
        /// </summary>
        public IRawDataService RawDataService => this.rawDataService;

        private string selectedLibrariesSummary;

        public string SelectedLibrariesSummary
        {
            get => selectedLibrariesSummary;
            set
            {
                SetProperty(ref this.selectedLibrariesSummary, value, "SelectedLibrariesSummary");

            }
        }
        private int dbCount;

        public int DbCount
        {
            get => dbCount;
            set
            {
                SetProperty(ref this.dbCount, value, "DbCount");

            }
        }
        private List<string> currentLibraries;

        /// <summary>
        /// SetProperty stores the list first, and the check then reads the stored field.
        /// InitializeDatabases runs only when the list is non-null, has at least one entry and
        /// IsNewSearchView is already true. A null or empty list is stored and announced but starts
        /// no initialization.
        /// </summary>
        public List<string> CurrentLibraries
        {
            get => currentLibraries;
            set
            {
                SetProperty(ref this.currentLibraries, value, "CurrentLibraries");
                if (currentLibraries != null && currentLibraries.Count > 0 && IsNewSearchView)
                {
                    InitializeDatabases();
                }
            }
        }
        private object selectedLibraryRecord;

        public object SelectedLibraryRecord
        {
            get => selectedLibraryRecord;
            set
            {
                selectedLibraryRecord = value;
                OnPropertyChanged("SelectedLibraryRecord");

            }
        }

        /// <summary>
        /// Always returns the same resource string, whatever the state of the view model.
        /// </summary>
        public override string InfobarMessage
        {
            get
            {
                return Resources.SearchTab_CommunicatorMessage;
            }
        }

        private string customMessage;
        public string CustomMessage
        {
            get => customMessage;
            set
            {
                customMessage = value;
                OnPropertyChanged("CustomMessage");
            }
        }


        #endregion

        #region Properties

        /// <summary>
        /// The setter is private, so only this class replaces the marker. The intensity-threshold
        /// setters assign a new line marker or null, and null removes the threshold line from the
        /// spectrum.
        /// </summary>
        public GraphicMarker SpectrumMarker
        {
            get { return graphicMarker; }
            private set
            {
                SetProperty(ref this.graphicMarker, value, "SpectrumMarker");
            }
        }

        /// <summary>
        /// This and the following summary and count properties only store their value and raise a
        /// change notification. None of their setters derives or validates anything.
        /// </summary>
        private long? resultSpectraCount;

        public long? ResultSpectraCount
        {
            get => resultSpectraCount;
            set
            {
                SetProperty(ref this.resultSpectraCount, value, "ResultSpectraCount");
            }
        }

        private long? resultCompoundCount;

        public long? ResultCompoundCount
        {
            get => resultCompoundCount;
            set
            {
                SetProperty(ref this.resultCompoundCount, value, "ResultCompoundCount");
            }
        }

        private string filterTextSummary;

        public string FilterTextSummary
        {
            get => filterTextSummary;
            set
            {
                SetProperty(ref filterTextSummary, value, "FilterTextSummary");
            }
        }

        private bool isExportEnabled;

        public bool IsExportEnabled
        {
            get => isExportEnabled;
            set
            {
                SetProperty(ref isExportEnabled, value, "IsExportEnabled");
            }
        }

        private bool isNewSearchEnabled;

        public bool IsNewSearchEnabled
        {
            get => isNewSearchEnabled;
            set
            {
                SetProperty(ref isNewSearchEnabled, value, "IsNewSearchEnabled");
            }
        }

        private string dbFileSummary;

        public string DbFileSummary
        {
            get => dbFileSummary;
            set
            {
                SetProperty(ref dbFileSummary, value, "DbFileSummary");
            }
        }

        private string precursorToleranceSummary;

        public string PrecursorToleranceSummary
        {
            get => precursorToleranceSummary;
            set
            {
                SetProperty(ref precursorToleranceSummary, value, "PrecursorToleranceSummary");
            }
        }

        private double? scoreCutoffSummary;

        public double? ScoreCutoffSummary
        {
            get => scoreCutoffSummary;
            set
            {
                SetProperty(ref scoreCutoffSummary, value, "ScoreCutoffSummary");
            }
        }

        private long? hitsSummary;

        public long? HitsSummary
        {
            get => hitsSummary;
            set
            {
                SetProperty(ref hitsSummary, value, "HitsSummary");
            }
        }

        private string rawFileSummary;

        public string RawFileSummary
        {
            get => rawFileSummary;
            set
            {
                SetProperty(ref rawFileSummary, value, "RawFileSummary");
            }
        }

        private string searchTypeSummary;

        public string SearchTypeSummary
        {
            get => searchTypeSummary;
            set
            {
                SetProperty(ref searchTypeSummary, value, "SearchTypeSummary");
            }
        }

        private string filterSummary;

        public string FilterSummary
        {
            get => filterSummary;
            set
            {
                SetProperty(ref filterSummary, value, "FilterSummary");
            }
        }

        public string DbMultipleLibrariesHeight
        {
            get => dbMultipleLibrariesHeight;
            set
            {
                SetProperty(ref dbMultipleLibrariesHeight, value, "DbMultipleLibrariesHeight");
            }
        }

        public string DbMultipleLibraries
        {
            get => dbMultipleLibraries;
            set
            {
                SetProperty(ref dbMultipleLibraries, value, "DbMultipleLibraries");
            }
        }

        private string precursorStateSummary;

        public string PrecursorStateSummary
        {
            get => precursorStateSummary;
            set
            {
                SetProperty(ref precursorStateSummary, value, "PrecursorStateSummary");
            }
        }

        private string fragmentSummary;

        public string FragmentSummary
        {
            get => fragmentSummary;
            set
            {
                SetProperty(ref fragmentSummary, value, "FragmentSummary");
            }
        }

        private string intensitySummary;

        public string IntensitySummary
        {
            get => intensitySummary;
            set
            {
                SetProperty(ref intensitySummary, value, "IntensitySummary");
            }
        }

        private string precursorSummary;

        public string PrecursorSummary
        {
            get => precursorSummary;
            set
            {
                SetProperty(ref precursorSummary, value, "PrecursorSummary");
            }
        }

        private int? queryScanNo;

        public int? QueryScanNo
        {
            get => queryScanNo;
            set
            {
                SetProperty(ref queryScanNo, value, "QueryScanNo");
            }
        }

        private long? spectraCount;

        public long? SpectraCount
        {
            get => spectraCount;
            set
            {
                SetProperty(ref spectraCount, value, "SpectraCount");
            }
        }

        private long? compoundCount;

        public long? CompoundCount
        {
            get => compoundCount;
            set
            {
                SetProperty(ref compoundCount, value, "CompoundCount");
            }
        }

        private bool isRibbonEnabled;

        public bool IsRibbonEnabled
        {
            get => isRibbonEnabled;
            set
            {
                SetProperty(ref isRibbonEnabled, value, "IsRibbonEnabled");
            }
        }

        private bool isPrecursorOptionsEnabled;

        public bool IsPrecursorOptionsEnabled
        {
            get => isPrecursorOptionsEnabled;
            set
            {
                SetProperty(ref isPrecursorOptionsEnabled, value, "IsPrecursorOptionsEnabled");
            }
        }

        private bool isFilterTextEnabled;

        public bool IsFilterTextEnabled
        {
            get => isFilterTextEnabled;
            set
            {
                SetProperty(ref isFilterTextEnabled, value, "IsFilterTextEnabled");
            }
        }

        private bool isSearchParametersEnabled;

        public bool IsSearchParametersEnabled
        {
            get => isSearchParametersEnabled;
            set
            {
                SetProperty(ref isSearchParametersEnabled, value, "IsSearchParametersEnabled");
            }
        }

        private bool isQuerySpectrumOptionsEnabled;

        public bool IsQuerySpectrumOptionsEnabled
        {
            get => isQuerySpectrumOptionsEnabled;
            set
            {
                SetProperty(ref isQuerySpectrumOptionsEnabled, value, "IsQuerySpectrumOptionsEnabled");
            }
        }

        private List<string> fragmentMassUnits;

        public List<string> FragmentMassUnits
        {
            get => fragmentMassUnits;
            set
            {
                SetProperty(ref fragmentMassUnits, value, "FragmentMassUnits");
            }
        }

        private List<string> precursorMassUnits;

        public List<string> PrecursorMassUnits
        {
            get => precursorMassUnits;
            set
            {
                SetProperty(ref precursorMassUnits, value, "PrecursorMassUnits");
            }
        }
        private bool allowClose;

        /// <summary>
        /// Stores the flag without raising a change notification, so the binding sees a new value
        /// only when it reads the property again.
        /// </summary>
        public override bool AllowClose
        {
            get
            {
                return allowClose;
            }

            set
            {
                allowClose = value;
            }
        }

        /// <summary>
        /// Fixed at false for this view model.
        /// </summary>
        public override bool AllowFloatingOnly => false;

        private bool isIntensityTresholdOn;

        /// <summary>
        /// When switched off, the threshold line is removed. When switched on and a scan is
        /// selected, a red horizontal line is drawn at baseIntensity from position 0 to the larger
        /// of highMass and the scan's high mass. For example, highMass 500 and a scan high mass of
        /// 800 end the line at 800. With no selected scan, the existing marker is left as it is.
        /// baseIntensity is the value last computed by the IntensityTreshold setter.
        /// </summary>
        public bool IsIntensityTresholdOn
        {
            get => isIntensityTresholdOn;
            set
            {
                if (!value)
                {
                    SpectrumMarker = null;
                }
                else
                {

                    if (SelectedScan != null)
                    {

                        GraphicMarker graphicMarker = new GraphicMarker
                        {
                            LineColor = PlotColor.Red,
                            Scale = GraphicMarkerBase.ScaleType.Absolute,
                            IntensityScale = GraphicMarkerBase.ScaleType.Absolute,
                            Thickness = 1,
                            MarkerStyle = BrimerelValvovia.CommonCore.PlotCore.GraphicMarker.Style.Line,
                            StartIntensity = baseIntensity,
                            EndIntensity = baseIntensity,
                            StartPosition = 0,
                            EndPosition = highMass > SelectedScan.ScanStatistics.HighMass ? highMass
                                : SelectedScan.ScanStatistics.HighMass,
                            ClipIntensityToTrace = true,
                            Behind = false
                        };
                        SpectrumMarker = graphicMarker;
                    }

                }
                // After a search Apply is disabled and IsApplyDisabledAfterSearch is set. The
                // first parameter change turns Apply back on and clears the flag, so later changes
                // skip this block. Here it fires even when the value equals the current one.
                if (IsApplyDisabledAfterSearch)
                {
                    IsApplyEnabled = true;
                    IsApplyDisabledAfterSearch = false;
                }
                // The notification is raised last, so SpectrumMarker has already been updated when
                // listeners see the new flag.
                SetProperty(ref this.isIntensityTresholdOn, value, "IsIntensityTresholdOn");
            }
        }

        private bool isAutomaticIntensityChecked;

        /// <summary>
        /// After storing the flag, the threshold is recomputed whenever a search database, a
        /// selected scan and a non-empty raw file name all exist, and this happens for both true
        /// and false. Reading rawDataService.Filename needs rawDataService to be set.
        /// </summary>
        public bool IsAutomaticIntensityChecked
        {
            get => isAutomaticIntensityChecked;
            set
            {
                if (IsApplyDisabledAfterSearch)
                {
                    IsApplyEnabled = true;
                    IsApplyDisabledAfterSearch = false;
                }

                SetProperty(ref this.isAutomaticIntensityChecked, value, "IsAutomaticIntensityChecked");
                if (searchDb != null && SelectedScan != null && !String.IsNullOrEmpty(rawDataService.Filename))
                {
                    // The database computes a fractional threshold from the selected scan and the
                    // service's accuracy values, and the result is kept on searchDb for the
                    // search.
                    searchDb.IntensityThreshold = searchDb.GetRenriNorIntensityThreshold(SelectedScan,
                        this.rawDataService.Accuracy.ToArray());
                    // Converts the fraction to a percent rounded to at most two decimals by
                    // formatting with "0.##" and parsing back. For example, 0.01234 becomes 1.234,
                    // then "1.23", then 1.23. Assigning IntensityTreshold then recomputes
                    // baseIntensity and redraws the marker.
                    IntensityTreshold = Double.Parse((100 * searchDb.IntensityThreshold).ToString("0.##"));

                }

            }
        }

        private bool isManualIntensityChecked;

        public bool IsManualIntensityChecked
        {
            get => isManualIntensityChecked;
            set
            {
                if (IsApplyDisabledAfterSearch)
                {
                    IsApplyEnabled = true;
                    IsApplyDisabledAfterSearch = false;
                }
                SetProperty(ref isManualIntensityChecked, value, "IsManualIntensityChecked");
            }
        }

        private double intensityTreshold;

        public double IntensityTreshold
        {
            get => intensityTreshold;
            set
            {
                // The value is compared before SetProperty, because afterwards the field already
                // equals the new value. A change in value is the only thing that re-enables Apply
                // here.
                if (intensityTreshold != value && IsApplyDisabledAfterSearch)
                {
                    IsApplyEnabled = true;
                    IsApplyDisabledAfterSearch = false;
                }
                SetProperty(ref this.intensityTreshold, value, "IntensityTreshold");
                // Turns the percent into an absolute intensity. For example, highestIntensity
                // 2,000,000 with a threshold of 1.5 gives 30,000. The result is the height of the
                // threshold line, and IsIntensityTresholdOn reuses it.
                baseIntensity = highestIntensity * IntensityTreshold / 100;
                // The marker is rebuilt whenever a scan is selected, whether or not
                // IsIntensityTresholdOn is set. Its end position uses the same rule: the larger of
                // highMass and the scan's high mass.
                if (SelectedScan != null)
                {

                    GraphicMarker graphicMarker = new GraphicMarker
                    {
                        LineColor = PlotColor.Red,
                        Scale = GraphicMarkerBase.ScaleType.Absolute,
                        IntensityScale = GraphicMarkerBase.ScaleType.Absolute,
                        Thickness = 1,
                        MarkerStyle = GraphicMarker.Style.Line,
                        StartIntensity = baseIntensity,
                        EndIntensity = baseIntensity,
                        StartPosition = 0,
                        EndPosition = highMass > SelectedScan.ScanStatistics.HighMass ? highMass
                            : SelectedScan.ScanStatistics.HighMass,
                        ClipIntensityToTrace = true,
                        Behind = false
                    };
                    SpectrumMarker = graphicMarker;
                }
            }
        }

        private bool isAutomaticFragmentToleranceChecked;

        /// <summary>
        /// After storing the flag, the unit is forced to "ppm". The unit setter then resets
        /// FragmentTolerance to 10 whenever manual tolerance is not checked.
        /// </summary>
        public bool IsAutomaticFragmentToleranceChecked
        {
            get => isAutomaticFragmentToleranceChecked;
            set
            {
                if (IsApplyDisabledAfterSearch)
                {
                    IsApplyEnabled = true;
                    IsApplyDisabledAfterSearch = false;
                }
                SetProperty(ref isAutomaticFragmentToleranceChecked, value, "IsAutomaticFragmentToleranceChecked");
                SelectedFragmentToleranceUnit = "ppm";
            }
        }

        private bool isManualFragmentToleranceChecked;

        public bool IsManualFragmentToleranceChecked
        {
            get => isManualFragmentToleranceChecked;
            set
            {
                if (IsApplyDisabledAfterSearch)
                {
                    IsApplyEnabled = true;
                    IsApplyDisabledAfterSearch = false;
                }
                SetProperty(ref isManualFragmentToleranceChecked, value, "IsManualFragmentToleranceChecked");
            }
        }

        private double fragmentTolerance;

        /// <summary>
        /// Like IntensityTreshold, the value is compared before SetProperty so that only a real
        /// change re-enables Apply.
        /// </summary>
        public double FragmentTolerance
        {
            get => fragmentTolerance;
            set
            {
                if (fragmentTolerance != value && IsApplyDisabledAfterSearch)
                {
                    IsApplyEnabled = true;
                    IsApplyDisabledAfterSearch = false;
                }
                SetProperty(ref this.fragmentTolerance, value, "FragmentTolerance");
            }
        }

        private string selectedFragmentToleranceUnit;

        public string SelectedFragmentToleranceUnit
        {
            get => selectedFragmentToleranceUnit;
            set
            {
                // The comparison has to come before SetProperty. Afterwards the field equals
                // value, and the test could never detect a change.
                if (selectedFragmentToleranceUnit != value && IsApplyDisabledAfterSearch)
                {
                    IsApplyEnabled = true;
                    IsApplyDisabledAfterSearch = false;
                }
                SetProperty(ref this.selectedFragmentToleranceUnit, value, "SelectedFragmentToleranceUnit");
                // Only when manual tolerance is not checked is the tolerance reset to the unit's
                // default: 0.05 for exactly "amu" and 10 for any other value, including "ppm" and
                // null. A manually entered tolerance survives a unit change.
                if (!IsManualFragmentToleranceChecked)
                {
                    FragmentTolerance = selectedFragmentToleranceUnit == "amu" ? 0.05 : 10;
                }
            }
        }

        private bool isIgnorePrecursorChecked;

        public bool IsIgnorePrecursorChecked
        {
            get => isIgnorePrecursorChecked;
            set
            {
                if (IsApplyDisabledAfterSearch)
                {
                    IsApplyEnabled = true;
                    IsApplyDisabledAfterSearch = false;
                }
                SetProperty(ref isIgnorePrecursorChecked, value, "IsIgnorePrecursorChecked");
            }
        }

       

        private string selectedFilterCategory;

        public string SelectedFilterCategory
        {
            get => selectedFilterCategory;
            set
            {
                SetProperty(ref this.selectedFilterCategory, value, "SelectedFilterCategory");
            }
        }

        private string filterQueryText;

        public string FilterQueryText
        {
            get => filterQueryText;
            set
            {
                SetProperty(ref this.filterQueryText, value, "FilterQueryText");
            }
        }

        private double precursorMass;

        public double PrecursorMass
        {
            get => precursorMass;
            set
            {
                SetProperty(ref precursorMass, value, "PrecursorMass");
            }
        }

        private double collisionEnergy;

        public double CollisionEnergy
        {
            get => collisionEnergy;
            set
            {
                SetProperty(ref collisionEnergy, value, "CollisionEnergy");
            }
        }

        private int noOfFiltersSelected;

        public int NoOfFiltersSelected
        {
            get => noOfFiltersSelected;
            set
            {
                SetProperty(ref noOfFiltersSelected, value, "NoOfFiltersSelected");
            }
        }

        private double precursorTolerance;

        public double PrecursorTolerance
        {
            get => precursorTolerance;
            set
            {
                SetProperty(ref precursorTolerance, value, "PrecursorTolerance");
            }
        }

        private string selectedPrecursorToleranceUnit;

        public string SelectedPrecursorToleranceUnit
        {
            get => selectedPrecursorToleranceUnit;
            set
            {
                SetProperty(ref selectedPrecursorToleranceUnit, value, "SelectedPrecursorToleranceUnit");
                // Always resets the precursor tolerance, with no manual check: 0.05 for exactly
                // "amu", otherwise 5. This setter does not touch the Apply state.
                PrecursorTolerance = selectedPrecursorToleranceUnit == "amu" ? 0.05 : 5;
            }
        }

        private bool isForwardSearchChecked;

        public bool IsForwardSearchChecked
        {
            get => isForwardSearchChecked;
            set
            {
                if (IsApplyDisabledAfterSearch)
                {
                   IsApplyEnabled = true;
                    IsApplyDisabledAfterSearch = false;
                }
                SetProperty(ref isForwardSearchChecked, value, "IsForwardSearchChecked");
            }
        }

        private bool isReverseSearchChecked;

        public bool IsReverseSearchChecked
        {
            get => isReverseSearchChecked;
            set
            {
                if (IsApplyDisabledAfterSearch)
                {
                    IsApplyEnabled = true;
                    IsApplyDisabledAfterSearch = false;
                }
                SetProperty(ref isReverseSearchChecked, value, "IsReverseSearchChecked");
            }
        }

        /// <summary>
        /// Drives the Apply command's availability. Parameter setters turn it back on only while
        /// IsApplyDisabledAfterSearch is set.
        /// </summary>
        private bool isApplyEnabled;

        public bool IsApplyEnabled
        {
            get => isApplyEnabled;
            set
            {
                SetProperty(ref isApplyEnabled, value, "IsApplyEnabled");
            }
        }

        private bool isApplyDisabledAfterSearch;

        /// <summary>
        /// Marks that Apply was disabled by a finished search. Each parameter setter that sees it
        /// re-enables Apply and clears it, so the re-enable happens once per search.
        /// </summary>
        public bool IsApplyDisabledAfterSearch
        {
            get => isApplyDisabledAfterSearch;
            set
            {
                SetProperty(ref isApplyDisabledAfterSearch, value, "IsApplyDisabledAfterSearch");
            }
        }

        private bool askforOverWriteResults;

        public bool AskforOverWriteResults
        {
            get => askforOverWriteResults;
            set
            {
                SetProperty(ref askforOverWriteResults, value, "AskforOverWriteResults");
            }
        }
        private bool isProgressVisible;

        public bool IsProgressVisible
        {
            get => isProgressVisible;
            set
            {
                SetProperty(ref isProgressVisible, value, "IsProgressVisible");
            }
        }
        private bool isSpectrumsEnabled;

        public bool IsSpectrumsEnabled
        {
            get => isSpectrumsEnabled;
            set
            {
                SetProperty(ref isSpectrumsEnabled, value, "IsSpectrumsEnabled");
            }
        }

        private string busyIndicatorText;

        public string BusyIndicatorText
        {
            get => busyIndicatorText;
            set
            {
                SetProperty(ref busyIndicatorText, value, "BusyIndicatorText");
            }
        }

        private bool isCancelButtonVisible;

        public bool IsCancelButtonVisible
        {
            get => isCancelButtonVisible;
            set
            {
                SetProperty(ref isCancelButtonVisible, value, "IsCancelButtonVisible");
            }
        }

        private string tabHeader;

        public override string TabHeader
        {
            get => tabHeader;
            set
            {
                SetProperty(ref this.tabHeader, value, "TabHeader");

            }
        }

        private string databaseFile;
        public string DatabaseFile
        {
            get => databaseFile;
            set
            {
                SetProperty(ref this.databaseFile, value, "DatabaseFile");
            }
        }
        private bool isChromatogramFilterPinned;

        /// <summary>
        /// Pinning the chromatogram filter unpins the library spectrum, difference spectrum and
        /// structure panes, and unpinning it pins all three. The query spectrum pin is not
        /// affected.
        /// </summary>
        public bool IsChromatogramFilterPinned
        {
            get { return isChromatogramFilterPinned; }
            set
            {
                SetProperty(ref this.isChromatogramFilterPinned, value, "IsChromatogramFilterPinned");
                IsLibrarySpectrumPinned = !isChromatogramFilterPinned ? true : false;
                IsDifferenceSpectrumPinned = !isChromatogramFilterPinned ? true : false;
                IsMolStructurePinned = !isChromatogramFilterPinned ? true : false;

            }
        }

        private bool isLibrarySpectrumPinned;

        public bool IsLibrarySpectrumPinned
        {
            get => isLibrarySpectrumPinned;
            set
            {
                SetProperty(ref this.isLibrarySpectrumPinned, value, "IsLibrarySpectrumPinned");

            }
        }

        private bool isDifferenceSpectrumPinned;

        public bool IsDifferenceSpectrumPinned
        {
            get => isDifferenceSpectrumPinned;
            set
            {
                SetProperty(ref this.isDifferenceSpectrumPinned, value, "IsDifferenceSpectrumPinned");
            }
        }

        private bool ismolStructurePinned;

        public bool IsMolStructurePinned
        {
            get => ismolStructurePinned;
            set
            {
                SetProperty(ref this.ismolStructurePinned, value, "IsMolStructurePinned");
            }
        }

        private bool isQuerySpectrumPinned;

        public bool IsQuerySpectrumPinned
        {
            get => isQuerySpectrumPinned;
            set
            {
                SetProperty(ref this.isQuerySpectrumPinned, value, "IsQuerySpectrumPinned");

            }
        }

        private int currentScan;
        /// <summary>
        /// The new position is mirrored into filteredscans.SpectrumPosition, so filteredscans has
        /// to exist before this is set.
        /// </summary>
        public int CurrentScan
        {
            get => currentScan;
            set
            {

                currentScan = value;
                filteredscans.SpectrumPosition = currentScan = value;
                OnPropertyChanged("CurrentScan");


            }
        }

        /// <summary>
        /// Also used as a lower bound for the end position of the threshold marker, together with
        /// the selected scan's high mass.
        /// </summary>
        private double highMass;
        public double HighMass
        {
            get => highMass;
            set
            {
                highMass = value;
                OnPropertyChanged("HighMass");
            }
        }

        private double lowMass;
        public double LowMass
        {
            get => lowMass;
            set
            {
                lowMass = value;
                OnPropertyChanged("LowMass");
            }
        }

        private ObservableCollection<string> windowUnits;
        public ObservableCollection<string> WindowUnits
        {
            get => windowUnits;
            set
            {
                windowUnits = value;
                OnPropertyChanged("WindowUnits");
            }
        }

        private ObservableCollection<string> traceTypes;
        public ObservableCollection<string> TraceTypes
        {
            get => traceTypes;
            set
            {
                traceTypes = value;
                OnPropertyChanged("TraceTypes");
            }
        }

        private ObservableCollection<string> autoFilters;
        public ObservableCollection<string> AutoFilters
        {
            get => autoFilters;
            set
            {
                autoFilters = value;
                OnPropertyChanged("AutoFilters");
            }
        }

        private bool isTimeRangeEnabled;
        public bool IsTimeRangeEnabled
        {
            get => isTimeRangeEnabled;
            set
            {
                isTimeRangeEnabled = value;
                OnPropertyChanged("IsTimeRangeEnabled");
            }
        }

        private bool isFilterOptionsEnabled;
        public bool IsFilterOptionsEnabled
        {
            get => isFilterOptionsEnabled;
            set
            {
                isFilterOptionsEnabled = value;
                OnPropertyChanged("IsFilterOptionsEnabled");
            }
        }

        private string selectedFilter;
        public string SelectedFilter
        {
            get => selectedFilter;
            set
            {
                selectedFilter = value;
                OnPropertyChanged("SelectedFilter");
            }
        }

        private bool isTargetMass;
        public bool IsTargetMass
        {
            get => isTargetMass;
            set
            {
                isTargetMass = value;
                OnPropertyChanged("IsTargetMass");
            }
        }

        private double massTolerance;
        public double MassTolerance
        {
            get => massTolerance;
            set
            {
                massTolerance = value;
                OnPropertyChanged("MassTolerance");
            }
        }

        private string selectedTraceType;
        /// <summary>
        /// IsTargetMass is true only for the exact string "Target Mass", case-sensitive, and false
        /// for anything else, including null. Its notification is raised before SelectedTraceType's
        /// own.
        /// </summary>
        public string SelectedTraceType
        {
            get => selectedTraceType;
            set
            {
                selectedTraceType = value;
                if (value == "Target Mass")
                {
                    IsTargetMass = true;
                }
                else
                {
                    IsTargetMass = false;
                }
                OnPropertyChanged("SelectedTraceType");
            }

        }

        private string selectedWindowUnit;
        public string SelectedWindowUnit
        {
            get => selectedWindowUnit;
            set
            {
                selectedWindowUnit = value;
                OnPropertyChanged("SelectedWindowUnit");
            }

        }

        private double startTime;
        public double StartTime
        {
            get => startTime;
            set
            {
                startTime = value;
                OnPropertyChanged("StartTime");
            }

        }

        private double endTime;
        public double EndTime
        {
            get => endTime;
            set
            {
                endTime = value;
                OnPropertyChanged("EndTime");
            }

        }
        #endregion

        private bool isNegativePlotAllowed;

        private string lastSavedPath;

        /// <summary>
        /// Reference intensity for the percent threshold: baseIntensity is this value times
        /// IntensityTreshold divided by 100.
        /// </summary>
        private double highestIntensity;
        /// <summary>
        /// Absolute intensity of the threshold line. It is recomputed only in the IntensityTreshold
        /// setter, and IsIntensityTresholdOn reads it as it stands.
        /// </summary>
        private double baseIntensity;
        /// <summary>
        /// Backing field of SpectrumMarker, replaced through its setter whenever the threshold line
        /// changes.
        /// </summary>
        private GraphicMarker graphicMarker;
        private GraphicsScan selectedGrapicScan;
        private GraphicsScan differenceSpectrumScan;
        private List<string> filterFields;
        private int scoreCutOff;
        private ObservableCollection<HmaDatabaseRecord> searchResults;
        private int searchHits;
        /// <summary>
        /// Search database used by IsAutomaticIntensityChecked to compute and store the automatic
        /// intensity threshold. While it is null, automatic recomputation is skipped.
        /// </summary>
        private LibrarySearchDB searchDb;
        private bool isLibraryLatestVersion;
        private Dictionary<string, List<int>> statisticsDictionary;
        /// <summary>
        /// Maps a string key to its collection of matched records.
        /// </summary>
        private Dictionary<string, ObservableCollection<HmaDatabaseRecord>> resultsDictionary;
        private CancellationTokenSource source;
        private Thread runningTaskThread;
        private TextBlock librarySpectrumHeader;
        private MassRange massRangeValuesQuerySpectrum;
        private MassRange massRangeValuesLibrarySpectrum;
        private MassRange massRangeValuesDifferenceSpectrum;
        private MoleculeStructureBuilder molecularStructure;
        private ObservableCollection<string> compoundClasses;
        private ObservableCollection<string> tempCompoundCollection;
        private ObservableCollection<string> curatedSpectrum;
        private string fragmentationType;
        private ObservableCollection<string> tempCuratedSpectrum;
        private bool isCompoundClassVisible;
        private bool isFilterFieldVisible;
        private ObservableCollection<string> invalidFiles;
        private bool isOptDbScoreVisible;
        private bool isNistScoreVisible;
        private bool isHighResScoreVisible;
        private SearchAlgorithm defaultSearchAlgorithm;
        private SortType sortType;
        private bool closeTrigger;
        private string libDetails;
        private bool defaultSearchViewTabHeader;
        private CommunicatorMessage errorMessage;
        private bool isFindButtonEnabled;
        /// <summary>
        /// Starts as null rather than an empty list, so readers need to handle null.
        /// </summary>
        private List<KeyValuePair<string, dynamic>> PreviousFilterList = null;
        private dynamic retentionTimeArgs;
        private dynamic retentionTimeArgs1;
        private List<NestedFilter> gridData;
        private bool isCodeTriggered;
        private int startScan;
        private string scanHeader;
        private string rawFileName;
        private ChromatogramGenerationArgs chromatogramData;
        private double retentionTime;
        private double filterMass;
        /// <summary>
        /// Backing field of the RawDataService property. Its Filename and Accuracy are read during
        /// the automatic threshold computation.
        /// </summary>
        private IRawDataService rawDataService;
        /// <summary>
        /// Receives each CurrentScan value as its SpectrumPosition.
        /// </summary>
        private FilteredScans filteredscans;
        private CommonCore.Data.Business.Scan scan;
        private IDialogService _dialogService;
        private bool isWaitCursor;
        private bool hasData;
        private IDefaultSearchParameters defaultSearchParams;
        private IEventAggregator eventAggregator;
    }
}

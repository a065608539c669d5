using CommonServiceLocator;
using MvvmDialogs;
using MvvmDialogs.FrameworkDialogs.OpenFile;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using BrimerelValvovia.LibrarySearch.SearchCore;
using BrimerelValvovia.UIComponents.Classes;
using BrimerelValvovia.UIComponents.Events;
using BrimerelValvovia.UIComponents.EventArguments;
using BrimerelValvovia.UIComponents.Interface;
using BrimerelValvovia.UIComponents.Properties;

namespace BrimerelValvovia.UIComponents.ViewModels
{
    /// <summary>
    /// The class DefaultSearchOptionsViewModel acts as the view model for 
    /// setting the DefaultSearchOptions view.
    /// </summary>
    public class DefaultSearchOptionsViewModel : BindableBase
    {
        /// <summary>
        /// Library name.
        /// </summary>
        string selectedLibrary;

        /// <summary>
        /// Dialog Service for File browsing.
        /// </summary>
        IDialogService dialogService;

        /// <summary>
        /// Compound classes selected for the search.
        /// </summary>
        ObservableCollection<object> selectedCompoundClasses = new ObservableCollection<object>();

        /// <summary>
        /// Library database used to retrieve compound classes and curated spectrum sources.
        /// </summary>
        LibrarySearchDB searchDb;

        /// <summary>
        /// Compound Classes of currently selecetd library.
        /// </summary>
        ObservableCollection<string> tempCompoundCollection = null;

        /// <summary>
        /// Search hit value.
        /// </summary>
        int searchHits;

        /// <summary>
        /// ScoreCutoff value.
        /// </summary>
        int scoreCutOff;

        /// <summary>
        /// Field of the library for which query can be made to refine results.
        /// </summary>
        List<string> filterFields;

        /// <summary>
        /// Selected field for which to filter the search.
        /// </summary>
        string selectedFilterCategory;

        /// <summary>
        /// Filter text/count, based on the selected field.
        /// </summary>
        string filterQueryText;

        /// <summary>
        /// Flag to indicate whether no field for filtering is selected.
        /// </summary>
        bool isNoneChecked;

        /// <summary>
        /// Precursor mass.
        /// </summary>
        double precursorMass;

        /// <summary>
        /// Flag to indicate whether the filter text box is enabled.
        /// </summary>
        bool isFilterTextEnabled;

        /// <summary>
        /// Flag to indicate whether the precursor options are enabled.
        /// </summary>
        bool isPrecursorOptionsEnabled;

        /// <summary>
        /// Flag to indicate the visibility of filter field checkboxes.
        /// </summary>
        bool isFilterFieldVisible;

        /// <summary>
        /// Classes of compounds in the currently selected library/libraries.
        /// </summary>
        ObservableCollection<string> compoundClasses;

        /// <summary>
        /// Flag to indicate if Forward search is enabled.
        /// </summary>
        bool isForwardSearchChecked;

        /// <summary>
        /// Flag to indicate if Reverse search is enabled.
        /// </summary>
        bool isReverseSearchChecked;

        /// <summary>
        /// Flag to indicate if intensity treshold is enabled.
        /// </summary>
        bool isIntensityTresholdOn;

        /// <summary>
        /// Flag to indicate if Automatic intensity calculation is enabled.
        /// </summary>
        bool isAutomaticIntensityChecked;

        /// <summary>
        /// Flag to indicate if manual intensity calculation is enabled.
        /// </summary>
        bool isManualIntensityChecked;

        /// <summary>
        /// Flag to indicate if Intensity precursor ion exclusions is enabled.
        /// </summary>
        bool isIgnorePrecursorChecked;

        /// <summary>
        /// Flag to indicate if Automatic Fragment tolerance is enabled.
        /// </summary>
        bool isAutomaticFragmentToleranceChecked;

        /// <summary>
        /// Flag to indicate if manual Fragment tolerance is enabled.
        /// </summary>
        bool isManualFragmentToleranceChecked;

        /// <summary>
        /// Fragment mass tolerance value.
        /// </summary>
        double fragmentTolerance;

        /// <summary>
        /// Fragment Mass tolerance unit collection.
        /// </summary>
        List<string> fragmentMassUnits;

        /// <summary>
        /// Selected fragment tolerance unit.
        /// </summary>
        string selectedFragmentToleranceUnit;

        /// <summary>
        /// Default search parameters.
        /// </summary>
        IDefaultSearchParameters defaultSearchParams;

        /// <summary>
        /// Precursor mass tolerance value.
        /// </summary>
        double precursorTolerance;

        /// <summary>
        /// Selected precursor tolerance unit.
        /// </summary>
        string selectedPrecursorToleranceUnit;

        /// <summary>
        /// The list of precursor mass unit.
        /// </summary>
        List<string> precursorMassUnits;

        /// <summary>
        /// Path of file containing the search parameters.
        /// </summary>
        string savedSearchParamsFilePath;

        /// <summary>
        /// Flag to indicate the visibility of precursor options.
        /// </summary>
        bool isPrecursorOptionsVisible;

        /// <summary>
        /// Event aggregator used to register and fire events across view models
        /// </summary>
        IEventAggregator eventAggregator;

        /// <summary>
        /// List of all selected library files.
        /// </summary>
        List<string> selectedFiles;

        /// <summary>
        /// String to display all selected library names in tooltip.
        /// </summary>
        string selectedFilesToolTip;

        /// <summary>
        /// List of all invalid library files.
        /// </summary>
        List<string> invalidFiles;

        /// <summary>
        /// Flag to indicate whether Opt DP is selected.
        /// </summary>
        bool isOptDpScoreChecked;

        /// <summary>
        /// Flag to indicate whether NIST is selected.
        /// </summary>
        bool isNistScoreChecked;

        /// <summary>
        /// Flag to indicate whether All is selected
        /// </summary>
        bool isAllScoreChecked;

        /// <summary>
        /// Flag to indicate whether HighRes is selected.
        /// </summary>
        bool isHighResScoreChecked;

        /// <summary>
        /// Flag to indicate whether the individual score check boxes are enabled.
        /// </summary>
        bool enableCheckBox;

        /// <summary>
        /// Source of the curated librabry.
        /// </summary>
        ObservableCollection<string> curatedSpectrum;

        /// <summary>
        /// Holder for curated library source.
        /// </summary>
        ObservableCollection<string> tempCuratedCollection;

        /// <summary>
        /// Gets or sets the selected files tool tip.
        /// </summary>
        /// <value>
        /// The selected files tool tip.
        /// </value>
        public string SelectedFilesToolTip
        {
            get { return selectedFilesToolTip; }
            set
            {
                SetProperty(ref selectedFilesToolTip, value);
            }
        }

        /// <summary>
        /// Gets or sets the selected files.
        /// </summary>
        /// <value>
        /// The selected files.
        /// </value>
        public List<string> SelectedFiles
        {
            get { return selectedFiles; }
            set
            {
                SetProperty(ref selectedFiles, value);
            }
        }

        /// <summary>
        /// Gets or sets the precursor mass units.
        /// </summary>
        /// <value>
        /// The precursor mass units.
        /// </value>
        public List<string> PrecursorMassUnits
        {
            get { return precursorMassUnits; }
            set
            {
                SetProperty(ref precursorMassUnits, value);
            }
        }

        /// <summary>
        /// Gets or sets the fragment mass units.
        /// </summary>
        /// <value>
        /// The fragment mass units.
        /// </value>
        public List<string> FragmentMassUnits
        {
            get { return fragmentMassUnits; }
            set
            {
                SetProperty(ref fragmentMassUnits, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [ignore precursor checked].
        /// </summary>
        /// <value>
        /// <c>true</c> if [ignore precursor checked]; otherwise, <c>false</c>.
        /// </value>
        public bool IsIgnorePrecursorChecked
        {
            get { return isIgnorePrecursorChecked; }
            set
            {
                SetProperty(ref isIgnorePrecursorChecked, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is automatic intensity checked.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is automatic intensity checked; otherwise, <c>false</c>.
        /// </value>
        public bool IsAutomaticIntensityChecked
        {
            get { return isAutomaticIntensityChecked; }
            set
            {
                SetProperty(ref isAutomaticIntensityChecked, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is manual intensity checked.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is manual intensity checked; otherwise, <c>false</c>.
        /// </value>
        public bool IsManualIntensityChecked
        {
            get { return isManualIntensityChecked; }
            set
            {
                SetProperty(ref isManualIntensityChecked, value);
            }
        }

        /// <summary>
        /// Gets or sets the filter query text.
        /// </summary>
        /// <value>
        /// The filter query text.
        /// </value>
        public string FilterQueryText
        {
            get { return filterQueryText; }
            set
            {
                SetProperty(ref filterQueryText, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the precursor option is visible or not.
        /// </summary>
        public bool IsPrecursorOptionsVisible
        {
            get { return isPrecursorOptionsVisible; }
            set
            {
                SetProperty(ref isPrecursorOptionsVisible, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the precursor options is enabled or not.
        /// </summary>
        public bool IsPrecursorOptionsEnabled
        {
            get { return isPrecursorOptionsEnabled; }
            set
            {
                SetProperty(ref isPrecursorOptionsEnabled, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the filter text box is enabled or not.
        /// </summary>
        public bool IsFilterTextEnabled
        {
            get
            {
                return isFilterTextEnabled;
            }
            set
            {
                SetProperty(ref isFilterTextEnabled, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether none field option is checked.
        /// </summary>
        public bool IsNoneChecked
        {
            get
            {
                return isNoneChecked;
            }
            set
            {
                SetProperty(ref isNoneChecked, value);

                // Initializing FilterQueryText textbox to empty string on NONE check event.
                FilterQueryText = string.Empty;
                // The filter text box and the precursor options are mutually exclusive. "Precursor
                // m/z" enables only the precursor options, any other category enables only the
                // text box, and None disables both.
                IsFilterTextEnabled = !isNoneChecked && (selectedFilterCategory != "Precursor m/z");
                IsPrecursorOptionsEnabled = !isNoneChecked && (selectedFilterCategory == "Precursor m/z");
                // Visibility depends only on the category, not on None, so the precursor options
                // stay visible but disabled when None is checked.
                IsPrecursorOptionsVisible = selectedFilterCategory == "Precursor m/z";
            }
        }

        /// <summary>
        /// Gets or sets the visibility of filter field search parameters.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [filter text visible]; otherwise, <c>false</c>.
        /// </value>
        public bool IsFilterFieldVisible
        {
            get { return isFilterFieldVisible; }
            set
            {
                isFilterFieldVisible = value;
                OnPropertyChanged(() => IsFilterFieldVisible);
            }
        }

        /// <summary>
        /// Gets or sets the compound classes of the selected libraries.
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
                OnPropertyChanged(() => CompoundClasses);
            }
        }

        /// <summary>
        /// Gets or sets the curated spectrum sources of the selected libraries.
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
                OnPropertyChanged(() => CuratedSpectrum);
            }
        }

        /// <summary>
        /// Gets or sets the selected filter category.
        /// </summary>
        public string SelectedFilterCategory
        {
            get { return selectedFilterCategory; }
            set
            {
                SetProperty(ref selectedFilterCategory, value);

                // Initializing FilterQueryText textbox to empty string on category change.
                FilterQueryText = string.Empty;
            }
        }

        /// <summary>
        /// Gets or sets the fields according which the search hits can be filtered.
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
                OnPropertyChanged(() => FilterFields);
            }
        }

        /// <summary>
        /// Gets or sets the score cut off default value.
        /// </summary>
        public int ScoreCutOff
        {
            get
            {
                return scoreCutOff;
            }

            set
            {
                scoreCutOff = value;
                OnPropertyChanged(() => ScoreCutOff);
            }
        }

        /// <summary>
        /// Gets or sets the search hits default value.
        /// </summary>
        public int SearchHits
        {
            get
            {
                return searchHits;
            }

            set
            {
                searchHits = value;
                OnPropertyChanged(() => SearchHits);
            }
        }

        /// <summary>
        /// Gets or sets the collection of selected compound classes.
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
                OnPropertyChanged(() => SelectedCompoundClasses);
            }
        }

        /// <summary>
        /// Gets or sets the selected library.
        /// </summary>
        /// <value>
        /// The selected library.
        /// </value>
        public string SelectedLibrary
        {
            get { return selectedLibrary; }
            set
            {
                SetProperty(ref selectedLibrary, value);
            }
        }

        /// <summary>
        /// Gets or sets the search method value forward/reverse search.
        /// </summary>
        public bool IsForwardSearchChecked
        {
            get { return isForwardSearchChecked; }
            set
            {
                SetProperty(ref isForwardSearchChecked, value);
            }
        }

        /// <summary>
        /// Gets or sets the search method value forward/reverse search.
        /// </summary>
        public bool IsReverseSearchChecked
        {
            get { return isReverseSearchChecked; }
            set
            {
                SetProperty(ref isReverseSearchChecked, value);
            }
        }

        /// <summary>
        /// Gets or sets the option whether intensity treshold is enabled or not.
        /// </summary>
        public bool IsIntensityTresholdOn
        {
            get { return isIntensityTresholdOn; }
            set
            {
                SetProperty(ref isIntensityTresholdOn, value);
            }
        }

        /// <summary>
        /// Gets or sets the option whether automatic fragment tolerance is enabled or not.
        /// </summary>
        public bool IsAutomaticFragmentToleranceChecked
        {
            get { return isAutomaticFragmentToleranceChecked; }
            set
            {
                // Resetting it back to default value if suer clicks on the automatic tolerance option.
                SetProperty(ref isAutomaticFragmentToleranceChecked, value);
                // Any assignment, whether true or false, switches the unit to "ppm", and through
                // the unit setter resets the tolerance to 10.
                SelectedFragmentToleranceUnit = "ppm";
            }
        }

        /// <summary>
        /// Gets or sets the option whether manual setting is enabled or not.
        /// </summary>
        public bool IsManualFragmentToleranceChecked
        {
            get { return isManualFragmentToleranceChecked; }
            set
            {
                SetProperty(ref isManualFragmentToleranceChecked, value);
            }
        }

        /// <summary>
        /// Gets or sets the fragment tolerance value.
        /// </summary>
        public double FragmentTolerance
        {
            get { return fragmentTolerance; }
            set
            {
                SetProperty(ref fragmentTolerance, value);
            }
        }

        /// <summary>
        /// Gets or sets the selected fragment tolerance unit.
        /// </summary>
        public string SelectedFragmentToleranceUnit
        {
            get { return selectedFragmentToleranceUnit; }
            set
            {
                SetProperty(ref selectedFragmentToleranceUnit, value);
                // Every unit change discards the current value and applies the unit default: 0.05
                // for "amu", and 10 for "mmu" or "ppm".
                FragmentTolerance = selectedFragmentToleranceUnit == "amu" ? 0.05 : 10;
            }
        }

        /// <summary>
        /// Gets or sets the precursor mass.
        /// </summary>
        public double PrecursorMass
        {
            get { return precursorMass; }
            set
            {
                SetProperty(ref precursorMass, value);
            }
        }

        /// <summary>
        /// Gets or sets the precursor tolerance value.
        /// </summary>
        public double PrecursorTolerance
        {
            get { return precursorTolerance; }
            set
            {
                SetProperty(ref precursorTolerance, value);
            }
        }

        /// <summary>
        /// Gets or sets the selected precursor tolerance unit.
        /// </summary>
        public string SelectedPrecursorToleranceUnit
        {
            get { return selectedPrecursorToleranceUnit; }
            set
            {
                SetProperty(ref selectedPrecursorToleranceUnit, value);
                // Every unit change replaces the current tolerance with the unit default: 0.05 for
                // "amu", and 5 for "mmu" or "ppm".
                PrecursorTolerance = selectedPrecursorToleranceUnit == "amu" ? 0.05 : 5;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [opt dp score].
        /// </summary>
        public bool IsOptDpScoreChecked
        {
            get { return isOptDpScoreChecked; }
            set
            {
                SetProperty(ref isOptDpScoreChecked, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [nist score].
        /// </summary>
        public bool IsNistScoreChecked
        {
            get { return isNistScoreChecked; }
            set
            {
                SetProperty(ref isNistScoreChecked, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [all score].
        /// </summary>
        public bool IsAllScoreChecked
        {
            get { return isAllScoreChecked; }
            set
            {
                SetProperty(ref isAllScoreChecked, value);
                // Checking All clears and disables the individual scores. Unchecking it only
                // re-enables them and leaves them all unchecked.
                if (isAllScoreChecked)
                {
                    EnableCheckBox = false;
                    IsHighResScoreChecked = false;
                    IsNistScoreChecked = false;
                    IsOptDpScoreChecked = false;
                }
                else
                {
                    EnableCheckBox = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [high res score].
        /// </summary>
        public bool IsHighResScoreChecked
        {
            get { return isHighResScoreChecked; }
            set
            {
                SetProperty(ref isHighResScoreChecked, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the individual score check boxes are enabled.
        /// </summary>
        public bool EnableCheckBox
        {
            get { return enableCheckBox; }
            set
            {
                SetProperty(ref enableCheckBox, value);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultSearchOptionsViewModel"/> class.
        /// </summary>
        /// <param name="dialogService">The dialogService instance passed for creating a file load browser.</param>
        public DefaultSearchOptionsViewModel(IDialogService dialogService)
        {
            this.dialogService = dialogService;
            defaultSearchParams = new DefaultSearchParameters();

            SelectLibraryCommand = new DelegateCommand(SelectLibrary);
            RevertToDefaultValuesCommand = new DelegateCommand(RevertToFactoryValues);

            searchDb = new LibrarySearchDB();

            // Initializing with the List of Search fields and Filtering text and field selection properties.
            FilterFields = LibrarySearchDB.SearchFields.ToList();
            IsFilterTextEnabled = false;
            IsFilterFieldVisible = true;

            // Setting up the Tolerance Unit options.
            FragmentToleranceUnitInitialization();
            PrecursorToleranceUnitInitialization();
            // The file path must be known before GetSearchParameters, which loads from it.
            savedSearchParamsFilePath = defaultSearchParams.GetSearchOptionsFilePath();
            // The saved file is used if it exists, otherwise the factory defaults are used. In
            // both cases the UI properties are filled in from the result.
            GetSearchParameters();

            // Registering the SaveOptionsEvent and RestoreDefaultOptionsEvents.
            eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            // The save and restore events are subscribed only when an aggregator is available.
            // Without it, this screen neither saves nor restores through events.
            if (eventAggregator != null)
            {
                eventAggregator.GetEvent<SaveOptionsEvent>().Subscribe(SaveSearchSettings);
                eventAggregator.GetEvent<RestoreDefaultOptionsEvent>().Subscribe(ExecuteRestoreAll);
            }
        }

        /// <summary>
        /// Gets or sets the command to revert to default values.
        /// </summary>
        public DelegateCommand RevertToDefaultValuesCommand { get; set; }

        /// <summary>
        /// Gets or sets the command to open library file.
        /// </summary>
        public DelegateCommand SelectLibraryCommand { get; set; }

        /// <summary>
        /// Executes the restore all.
        /// </summary>
        /// <param name="param">The parameter.</param>
        private void ExecuteRestoreAll(int param)
        {
            // The event payload is not used. Any RestoreDefaultOptionsEvent resets every option.
            RevertToFactoryValues();
        }

        /// <summary>
        /// The method to initialize Precursor ion Tolerance Unit options.
        /// </summary>
        private void PrecursorToleranceUnitInitialization()
        {
            PrecursorMassUnits = new List<string>();
            PrecursorMassUnits.Add("amu");
            PrecursorMassUnits.Add("mmu");
            PrecursorMassUnits.Add("ppm");
        }

        /// <summary>
        /// The method to initialize Fragment Tolerance Unit options.
        /// </summary>
        private void FragmentToleranceUnitInitialization()
        {
            FragmentMassUnits = new List<string>();
            FragmentMassUnits.Add("amu");
            FragmentMassUnits.Add("mmu");
            FragmentMassUnits.Add("ppm");
        }

        /// <summary>
        /// Method to revert back to factory set search options according to search algorithm.
        /// </summary>
        private void RevertToFactoryValues()
        {
            try
            {
                // Getting the factory default values.
                defaultSearchParams.GetDefaultValues();

                // Initializing the search options default values.
                InitializeDefaultValues();
            }
            catch (Exception ex)
            {
                // Errors are shown to the user rather than thrown, so a failed restore leaves the
                // current UI values as they were.
                ShowMesage(ex.ToString(), MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Method to get saved default search options.
        /// </summary>
        private void GetSearchParameters()
        {
            try
            {
                if (File.Exists(savedSearchParamsFilePath))
                {
                    FileInfo savedSettings = new FileInfo(savedSearchParamsFilePath);
                    using (Stream afs = savedSettings.Open(FileMode.Open, FileAccess.Read))
                    {
                        XmlSerializer serial = new XmlSerializer(typeof(DefaultSearchParameters));
                        IDefaultSearchParameters dsp = (IDefaultSearchParameters)serial.Deserialize(afs);
                        // The deserialized object replaces the instance created in the
                        // constructor, so any later save writes this object back.
                        defaultSearchParams = dsp;
                    }
                }
                else
                {
                    // When there is no saved file, the factory defaults are loaded into the
                    // existing parameters object.
                    defaultSearchParams.GetDefaultValues();
                }

                // Initializing the search options default values.
                InitializeDefaultValues();
            }
            catch (Exception ex)
            {
                // A failed load is reported but not thrown. The view model is still constructed,
                // with whatever values were set before the failure.
                ShowMesage(ex.ToString(), MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Sets the searh options UI properties with the default values retrieved.
        /// </summary>
        private void InitializeDefaultValues()
        {
            // Setting the selected search libraries.
            SelectedFiles = defaultSearchParams.SelectedFiles;
            SelectedLibrary = FormatSelectedLibraries(SelectedFiles);
            SelectedFilesToolTip = CreateToolTip(SelectedFiles);

            // Setting alorithm options UI properties.
            SearchHits = defaultSearchParams.SearchHits;
            ScoreCutOff = defaultSearchParams.ScoreCutOff;

            // Setting filter field options UI properties.
            SelectedFilterCategory = defaultSearchParams.SelectedFilterCategory;
            // The IsNoneChecked setter clears FilterQueryText and reads selectedFilterCategory. It
            // therefore must run after the category is set and before the saved filter text is
            // restored.
            IsNoneChecked = defaultSearchParams.SelectedFilterCategory == "None";
            // This must follow both SelectedFilterCategory and IsNoneChecked, because each of
            // their setters clears the filter text.
            FilterQueryText = defaultSearchParams.FilterText;
            PrecursorMass = defaultSearchParams.PrecursorMass;
            // The unit setter overwrites PrecursorTolerance with its unit default, so the saved
            // tolerance is assigned after it.
            SelectedPrecursorToleranceUnit = defaultSearchParams.PrecursorToleranceUnit;
            PrecursorTolerance = defaultSearchParams.PrecursorTolerance;

            // Setting search options UI properties.
            IsForwardSearchChecked = defaultSearchParams.SearchMethod == "Forward Search";
            IsReverseSearchChecked = !IsForwardSearchChecked;
            IsIntensityTresholdOn = defaultSearchParams.IsIntensityTresholdOn;
            IsAutomaticIntensityChecked = defaultSearchParams.IsAutomaticIntensityChecked;
            IsManualIntensityChecked = !IsAutomaticIntensityChecked;
            IsIgnorePrecursorChecked = defaultSearchParams.IsIgnorePrecursorChecked;

            // Setting fragment tolerance UI properties.
            IsAutomaticFragmentToleranceChecked = defaultSearchParams.IsAutomaticFragmentToleranceChecked;
            IsManualFragmentToleranceChecked = !IsAutomaticFragmentToleranceChecked;
            // The unit setter overwrites FragmentTolerance with its unit default (0.05 for "amu",
            // otherwise 10). The saved tolerance therefore has to be assigned on the next line,
            // not before this one.
            SelectedFragmentToleranceUnit = defaultSearchParams.SelectedFragmentToleranceUnit;
            FragmentTolerance = defaultSearchParams.FragmentTolerance;

            // A stored algorithm of None is treated as High. This keeps at least one score check
            // box selected after loading.
            if (defaultSearchParams.SearchAlgorithm == SearchAlgorithm.None)
            {
                defaultSearchParams.SearchAlgorithm = SearchAlgorithm.High;
            }

            // When All is stored, this setter clears the other three check boxes and disables
            // them. None of the branches below matches All, so that state is kept.
            IsAllScoreChecked = defaultSearchParams.SearchAlgorithm == SearchAlgorithm.All;
            // Each of the following branches sets all four flags explicitly, so the check boxes
            // always match exactly the stored combination.
            if (defaultSearchParams.SearchAlgorithm == SearchAlgorithm.High)
            {
                IsHighResScoreChecked = true;
                IsOptDpScoreChecked = false;
                IsNistScoreChecked = false;
                IsAllScoreChecked = false;
            }
            else if (defaultSearchParams.SearchAlgorithm == SearchAlgorithm.Nist)
            {
                IsHighResScoreChecked = false;
                IsOptDpScoreChecked = false;
                IsNistScoreChecked = true;
                IsAllScoreChecked = false;
            }
            else if (defaultSearchParams.SearchAlgorithm == SearchAlgorithm.Opt)
            {
                IsHighResScoreChecked = false;
                IsOptDpScoreChecked = true;
                IsNistScoreChecked = false;
                IsAllScoreChecked = false;
            }
            else if (defaultSearchParams.SearchAlgorithm == SearchAlgorithm.HighOpt)
            {
                IsHighResScoreChecked = true;
                IsOptDpScoreChecked = true;
                IsNistScoreChecked = false;
                IsAllScoreChecked = false;
            }
            else if (defaultSearchParams.SearchAlgorithm == SearchAlgorithm.HighNist)
            {
                IsHighResScoreChecked = true;
                IsOptDpScoreChecked = false;
                IsNistScoreChecked = true;
                IsAllScoreChecked = false;
            }
            else if (defaultSearchParams.SearchAlgorithm == SearchAlgorithm.OptNist)
            {
                IsHighResScoreChecked = false;
                IsOptDpScoreChecked = true;
                IsNistScoreChecked = true;
                IsAllScoreChecked = false;
            }
        }

        /// <summary>
        /// Method to persist search settings.
        /// </summary>
        private void SaveSearchSettings(SaveDefaultValuesArgs param)
        {
            try
            {
                // At least one scoring algorithm must be selected. Returning with IsSuccess false
                // tells the publisher of SaveOptionsEvent that nothing was written.
                if (!IsAllScoreChecked && !IsHighResScoreChecked && !IsOptDpScoreChecked && !IsNistScoreChecked)
                {
                    MessageBox.Show(BrimerelValvovia.UIComponents.Properties.Resources.NoScoreSelected_ErrorMessage, BrimerelValvovia.UIComponents.Properties.Resources.Title, MessageBoxButton.OK, MessageBoxImage.Information);
                    param.IsSuccess = false;
                    return;
                }

                // Unsubscribing happens only after the score check passes, so a rejected save
                // leaves this instance listening for the next SaveOptionsEvent. Once past this
                // point, later SaveOptionsEvent publications no longer reach this instance.
                eventAggregator.GetEvent<SaveOptionsEvent>().Unsubscribe(SaveSearchSettings);

                // Persisting the search hits and score cut off options.
                defaultSearchParams.SelectedFiles = SelectedFiles;
                defaultSearchParams.SearchHits = SearchHits;
                defaultSearchParams.ScoreCutOff = ScoreCutOff;

                // Persisting the field type for filter search.
                defaultSearchParams.SelectedFilterCategory = SelectedFilterCategory;
                defaultSearchParams.FilterText = FilterQueryText;
                defaultSearchParams.PrecursorMass = PrecursorMass;
                defaultSearchParams.PrecursorTolerance = PrecursorTolerance;
                defaultSearchParams.PrecursorToleranceUnit = SelectedPrecursorToleranceUnit;

                // Persisting the search method options.
                defaultSearchParams.SearchMethod = IsForwardSearchChecked ? "Forward Search" : "Reverse Search";
                defaultSearchParams.IsIntensityTresholdOn = IsIntensityTresholdOn;
                defaultSearchParams.IsAutomaticIntensityChecked = IsAutomaticIntensityChecked;
                defaultSearchParams.IsIgnorePrecursorChecked = IsIgnorePrecursorChecked;

                // Persisting the fragment tolerance options.
                defaultSearchParams.IsAutomaticFragmentToleranceChecked = IsAutomaticFragmentToleranceChecked;
                defaultSearchParams.SelectedFragmentToleranceUnit = SelectedFragmentToleranceUnit;
                defaultSearchParams.FragmentTolerance = FragmentTolerance;

                // Compound classes are rebuilt from the library files only when none are loaded
                // yet. An existing non-empty list is saved as it is.
                if (CompoundClasses == null || CompoundClasses.Count == 0)
                {
                    ObservableCollection<string> tempCompounds = new ObservableCollection<string>();
                    if (SelectedFiles != null && SelectedFiles.Count > 0)
                    {
                        foreach (var selectedFile in SelectedFiles)
                        {
                            // GetCompoundClasses reads through the searchDb field, so the field
                            // must point at this file's database before that call.
                            searchDb = new LibrarySearchDB(selectedFile);
                            if (!searchDb.ReadOnly)
                            {
                                DatabaseHelper.AddMissingColumnsIfNotPresent(selectedFile);
                            }

                            tempCompoundCollection = GetCompoundClasses(selectedFile);
                            // Classes from several libraries are merged without duplicates, in the
                            // order they are first seen. For example, files holding {A,B} and
                            // {B,C} give {A,B,C}.
                            foreach (var compoundClass in tempCompoundCollection)
                            {
                                if (!tempCompounds.Contains(compoundClass))
                                {
                                    tempCompounds.Add(compoundClass);
                                }
                            }
                        }
                    }

                    CompoundClasses = tempCompounds;
                }

                // Retrieving curated spectrum source from databse.
                if (CuratedSpectrum == null || CuratedSpectrum.Count == 0)
                {
                    ObservableCollection<string> tempCurated = new ObservableCollection<string>();
                    if (SelectedFiles != null && SelectedFiles.Count > 0)
                    {
                        foreach (var file in SelectedFiles)
                        {
                            // GetCuratedSpec also reads through the searchDb field, so the field
                            // must be reassigned per file before that call.
                            searchDb = new LibrarySearchDB(file);
                            if (!searchDb.ReadOnly)
                            {
                                DatabaseHelper.AddMissingColumnsIfNotPresent(file);
                            }

                            tempCuratedCollection = GetCuratedSpec(file);
                            foreach (var curatedSrc in tempCuratedCollection)
                            {
                                if (!tempCurated.Contains(curatedSrc))
                                {
                                    tempCurated.Add(curatedSrc);
                                }
                            }
                        }
                    }

                    CuratedSpectrum = tempCurated;
                }

                // Persisting the Compound Classes and Curated Spectrum  search options.
                defaultSearchParams.CompoundClasses = CompoundClasses;
                defaultSearchParams.CuratedSpectrum = CuratedSpectrum;
                defaultSearchParams.SelectedCompoundClasses = SelectedCompoundClasses;
                // All three individual scores checked together are stored as All, the same as
                // checking All itself. For example, HighRes, NIST and OptDP all on is saved as
                // SearchAlgorithm.All.
                if (IsAllScoreChecked || (IsHighResScoreChecked && IsNistScoreChecked && IsOptDpScoreChecked))
                {
                    defaultSearchParams.SearchAlgorithm = SearchAlgorithm.All;
                }
                else if (!IsAllScoreChecked && IsHighResScoreChecked && IsNistScoreChecked && !IsOptDpScoreChecked)
                {
                    defaultSearchParams.SearchAlgorithm = SearchAlgorithm.HighNist;
                }
                else if (!IsAllScoreChecked && IsHighResScoreChecked && IsOptDpScoreChecked && !IsNistScoreChecked)
                {
                    defaultSearchParams.SearchAlgorithm = SearchAlgorithm.HighOpt;
                }
                else if (!IsAllScoreChecked && IsNistScoreChecked && IsOptDpScoreChecked && !IsHighResScoreChecked)
                {
                    defaultSearchParams.SearchAlgorithm = SearchAlgorithm.OptNist;
                }
                else if (!IsAllScoreChecked && IsHighResScoreChecked && !IsNistScoreChecked && !IsOptDpScoreChecked)
                {
                    defaultSearchParams.SearchAlgorithm = SearchAlgorithm.High;
                }
                else if (!IsAllScoreChecked && !IsHighResScoreChecked && IsNistScoreChecked && !IsOptDpScoreChecked)
                {
                    defaultSearchParams.SearchAlgorithm = SearchAlgorithm.Nist;
                }
                else if (!IsAllScoreChecked && !IsHighResScoreChecked && !IsNistScoreChecked && IsOptDpScoreChecked)
                {
                    defaultSearchParams.SearchAlgorithm = SearchAlgorithm.Opt;
                }
                else if (!IsAllScoreChecked && !IsHighResScoreChecked && !IsNistScoreChecked && !IsOptDpScoreChecked)
                {
                    defaultSearchParams.SearchAlgorithm = SearchAlgorithm.High;
                }

                FileInfo updatedSearchParams = new FileInfo(savedSearchParamsFilePath);
                // FileMode.Create truncates any existing settings file, so the file always holds
                // only the latest serialized parameters.
                using (Stream outputFileStream = updatedSearchParams.Open(FileMode.Create, FileAccess.Write))
                {
                    XmlSerializer xSer = new XmlSerializer(typeof(DefaultSearchParameters));
                    xSer.Serialize(outputFileStream, defaultSearchParams);
                }

                // IsSuccess is set only after the file has been written. If an exception occurs,
                // the flag is left untouched and only the error message is shown.
                param.IsSuccess = true;
            }
            catch (Exception ex)
            {
                ShowMesage(ex.ToString(), MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Shows the message in a dialog box.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="image">The image.</param>
        private void ShowMesage(string message, MessageBoxImage image)
        {
            dialogService.ShowMessageBox(this, message, BrimerelValvovia.UIComponents.Properties.Resources.Title, MessageBoxButton.OK, image);
        }

        /// <summary>
        /// Selects the library.
        /// </summary>
        private void SelectLibrary()
        {
            try
            {
                var settings = new OpenFileDialogSettings
                {
                    CheckFileExists = true,
                    Multiselect = true,
                    Filter = "DB file (*.db)|*.db",
                };

                // Only a true result counts as a selection. Both false and null, which means the
                // dialog was cancelled, leave the current selection unchanged.
                bool? success = dialogService.ShowOpenFileDialog(this, settings);

                if (success == true)
                {
                    bool showMessage = false;
                    SelectedFiles = new List<string>();

                    // The selection is replaced as a whole, not appended to. Files chosen earlier
                    // are dropped.
                    SelectedFiles = settings.FileNames.ToList();
                    invalidFiles = new List<string>();

                    // More than five files rejects the whole selection rather than trimming it.
                    // The selection, the label and the tooltip are all reset to empty.
                    if (SelectedFiles.Count > 5)
                    {
                        MessageBox.Show(BrimerelValvovia.UIComponents.Properties.Resources.LibraryCountExceeded_Message, BrimerelValvovia.UIComponents.Properties.Resources.LibraryCountExceeded_Label, MessageBoxButton.OK, MessageBoxImage.Warning);
                        SelectedFiles = new List<string>();
                        SelectedLibrary = string.Empty;
                        SelectedFilesToolTip = BrimerelValvovia.UIComponents.Properties.Resources.SelectedFiles_ToolTip;
                        return;
                    }

                    // The selectedFiles field refers to the same list as SelectedFiles, which was
                    // assigned just above.
                    foreach (var file in selectedFiles)
                    {
                        LibrarySearchDB searchDb = new LibrarySearchDB(file);
                        // Version is read from the LibrarySearchDB type rather than from this
                        // instance. Any file for which it is below 4 is collected as invalid.
                        if (LibrarySearchDB.Version < 4)
                        {
                            showMessage = true;
                            invalidFiles.Add(file);
                        }

                        if (!searchDb.ReadOnly)
                        {
                            DatabaseHelper.AddMissingColumnsIfNotPresent(file);
                        }
                    }

                    if (showMessage && invalidFiles.Count > 0)
                    {
                        string message = string.Empty;

                        // Invalid files are removed only after the loop above has finished, so the
                        // list is never changed while it is being enumerated.
                        foreach (var file in invalidFiles)
                        {
                            SelectedFiles.Remove(file);
                        }

                        message += Resources.V2LibrariesPresent_Message;
                        // The invalid file names use the same numbered format as the tooltip, one
                        // per line.
                        var invalidFileNames = CreateToolTip(invalidFiles.ToList());
                        message = message + invalidFileNames + "\n";
                        message += Resources.SearchConvert_Message;

                        ShowMesage(message, MessageBoxImage.Information);
                    }

                    // Label and tooltip are updated only if valid files remain. If every file was
                    // invalid, the previous label and tooltip stay on screen while SelectedFiles
                    // is empty.
                    if (SelectedFiles.Count > 0)
                    {
                        foreach (var file in SelectedFiles)
                        {
                            searchDb = new LibrarySearchDB(file);
                            if (!searchDb.ReadOnly)
                            {
                                DatabaseHelper.AddMissingColumnsIfNotPresent(file);
                            }
                        }

                        SelectedLibrary = FormatSelectedLibraries(SelectedFiles);
                        SelectedFilesToolTip = CreateToolTip(SelectedFiles);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowMesage(ex.ToString(), MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Retrieves the Compound classes.
        /// </summary>
        /// <param name="file">Selected file name.</param>
        /// <returns>Collection containing compound classes.</returns>
        private ObservableCollection<string> GetCompoundClasses(string file)
        {
            if (!string.IsNullOrEmpty(file))
            {
                return searchDb.GetCompoundClasses(file);
            }

            // An empty or null path returns null instead of an empty collection.
            return null;
        }

        /// <summary>
        /// Retrieves the Curated source of spectrum.
        /// </summary>
        /// <param name="file">Selected file name.</param>
        /// <returns>Collection containing curated spectrum.</returns>
        private ObservableCollection<string> GetCuratedSpec(string file)
        {
            if (!string.IsNullOrEmpty(file))
            {
                return searchDb.GetCuratedSpectrum(file);
            }

            // An empty or null path returns null instead of an empty collection.
            return null;
        }

        /// <summary>
        /// Formats the selected libraries.
        /// </summary>
        /// <param name="libraries">The libraries.</param>
        /// <returns></returns>
        private string FormatSelectedLibraries(List<string> libraries)
        {
            string selectedLibraries = string.Empty;
            if (libraries != null && libraries.Count > 0)
            {
                foreach (var library in libraries)
                {
                    // Each path is quoted and preceded by a space. For example, ["a.db","b.db"]
                    // gives ` "a.db" "b.db"`, including the leading space. A null or empty list
                    // gives an empty string.
                    selectedLibraries += " \"" + library + "\"";
                }
            }

            return selectedLibraries;
        }

        /// <summary>
        /// Creates the tool tip.
        /// </summary>
        /// <param name="libraries">The libraries.</param>
        /// <returns></returns>
        private string CreateToolTip(List<string> libraries)
        {
            string libName = string.Empty;
            if (libraries != null && libraries.Count > 0)
            {
                for (int index = 0; index < libraries.Count; index++)
                {
                    // Entries are numbered from 1, with a newline between entries but not after
                    // the last one. For example, ["a.db","b.db"] gives "1. a.db\n2. b.db".
                    if (index == libraries.Count - 1)
                    {
                        libName += (index + 1) + ". " + libraries[index];
                    }
                    else
                    {
                        libName += (index + 1) + ". " + libraries[index] + "\n";
                    }
                }
            }
            else
            {
                // A null or empty list shows the resource placeholder text instead of an empty
                // tooltip.
                libName = BrimerelValvovia.UIComponents.Properties.Resources.SelectedFiles_ToolTip;
            }

            return libName;
        }
    }
}

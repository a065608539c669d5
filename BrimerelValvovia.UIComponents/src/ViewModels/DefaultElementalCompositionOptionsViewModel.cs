/*
 * Edits the default elemental composition search options held in one IElementalCompositionParams
 * object, SearchOptions, and stores them as XML under the user profile. The constructor builds the
 * enum-to-description lookup lists, loads SearchOptions from the saved file or from defaults, and
 * then copies its values into bindable properties through InitializeParams. The enum, nitrogen
 * rule, unit and mass tolerance properties write back into SearchOptions on every set. The numeric
 * and flag properties are copied back only when the save event arrives. Restore, by command or by
 * event, swaps in fresh defaults and reruns InitializeParams without writing the file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;
using Prism.Events;
using Prism.Mvvm;
using Prism.Commands;
using CommonServiceLocator;
using BrimerelValvovia.ElementalComposition;
using BrimerelValvovia.ElementalComposition.Enumerations;
using BrimerelValvovia.ElementalComposition.Interfaces;
using BrimerelValvovia.UIComponents.Events;

namespace BrimerelValvovia.UIComponents.ViewModels
{
    public class DefaultElementalCompositionOptionsViewModel : BindableBase
    {
        #region fields

        /// <summary>
        /// Selected enum values; each setter also mirrors its choice into SearchOptions as an int.
        /// </summary>
        private DataBrowserCentroidAlgorithm centroidAlgorithm;
        private MissingPacketPenaltyMode missingPacketPenaltyMode;
        private PatternNormalizationMode normalizationMode;
        /// <summary>
        /// Lookup tables from each option enum value to its description text; each is filled once
        /// in the constructor.
        /// </summary>
        private Dictionary<PatternNormalizationMode, string> availablePatternNormalizationMode;
        private Dictionary<MissingPacketPenaltyMode, string> availableMissingPacketPenaltyMode;
        /// <summary>
        /// Mass tolerance bounds follow the selected unit: 0..10 for sbtmmmu and 0..1000 otherwise.
        /// They also feed the tool tip text.
        /// </summary>
        private double massToleranceMaxValue;
        private double massToleranceMinValue;
        /// <summary>
        /// RDB equivalent bounds are set once in the constructor to -1000..1000.
        /// </summary>
        private double rdbEquivMaxValue;
        private double rdbEquivMinValue;
        private Dictionary<DataBrowserCentroidAlgorithm, string> availableCentroidAlgorithms;
        private Dictionary<NitrogenRule, string> nitrogenRules;
        /// <summary>
        /// Unit descriptions are parsed back with GetValueFromDescription, so each entry has to
        /// match an enum description exactly.
        /// </summary>
        private ObservableCollection<string> massToleranceUnits;
        private string massToleranceSelectedUnit;
        private KeyValuePair<NitrogenRule, string> selectedNitrogenRule;
        /// <summary>
        /// The aggregator is kept so ExecuteSave can unsubscribe itself later.
        /// </summary>
        private IEventAggregator eventAggregator;
        /// <summary>
        /// Used by loading and restore to create default parameter objects.
        /// </summary>
        private readonly IElementalCompDataManager elementalCompDataManager;
        /// <summary>
        /// Set by LoadElementalComposition and read by ExecuteSave, so saving writes to the path
        /// chosen at load time.
        /// </summary>
        private string savedElementalCompParamsFilePath;

        #endregion

        #region Construction

        public DefaultElementalCompositionOptionsViewModel()
        {

            // The service locator must be able to supply an IEventAggregator when this constructor
            // runs.
            eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            // ExecuteSave handles SaveDefaultRecalOptionsEvent and ExecuteRestoreAll handles
            // RestoreDefaultOptionsEvent; both take the event's int payload.
            eventAggregator.GetEvent<SaveDefaultRecalOptionsEvent>().Subscribe(ExecuteSave);
            eventAggregator.GetEvent<RestoreDefaultOptionsEvent>().Subscribe(ExecuteRestoreAll);
            elementalCompDataManager = new ElementalCompDataManager();
            // None of these setup calls touches SearchOptions, so they can run while it is still
            // null.
            InitializeMassToleranceUnits();
            // Starting ranges; InitializeParams resets the mass tolerance bounds to match the
            // stored unit.
            MassToleranceMinValue = 0;
            MassToleranceMaxValue = 1000;
            RDBequivMinValue = -1000;
            RDBequivMaxValue = 1000;
            
            InitailizePatternNormalizationModes();
            InitializeCentroidAlgorithms();
            InitializeMissingPacketPenaltyModes();
            InitializeNitrogenRules();

            RestoreCommand = new DelegateCommand(ExecuteRestore);
            
            // Loading has to come before InitializeParams. The unit, nitrogen and enum setters it
            // calls dereference SearchOptions, which stays null until this call assigns it.
            LoadElementalComposition();
            InitializeParams();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Plain edit properties like this one reach SearchOptions only when ExecuteSave copies
        /// them across.
        /// </summary>
        public double IntensityThresholdPercentTheory
        {
            get { return intensityThresholdPercentTheory; }
            set { SetProperty(ref intensityThresholdPercentTheory, value); }
        }

        public double RDBMin
        {
            get { return rdbMin; }
            set { SetProperty(ref rdbMin, value); }
        }

        public double RDBMax
        {
            get { return rdbMax; }
            set { SetProperty(ref rdbMax, value); }
        }

        public double ZeroFitExpectedError
        {
            get { return zeroFitExpectedError; }
            set { SetProperty(ref zeroFitExpectedError, value); }
        }

        public double HundredFitExpectedError
        {
            get { return hundredFitExpectedError; }
            set { SetProperty(ref hundredFitExpectedError, value); }
        }

        public double ExpectedIntensityError
        {
            get { return expectedIntensityError; }
            set { SetProperty(ref expectedIntensityError, value); }
        }

        public double ExpectedMassError
        {
            get { return expectedMassError; }
            set { SetProperty(ref expectedMassError, value); }
        }

        public bool AbsoluteIntensityError
        {
            get { return absoluteIntensityError; }
            set { SetProperty(ref absoluteIntensityError, value); }
        }

        public bool AutomaticIntensityThreshold
        {
            get { return automaticIntensityThreshold; }
            set { SetProperty(ref automaticIntensityThreshold, value); }
        }

        public bool WeightIntensityErrorByAbundance
        {
            get { return weightIntensityErrorByAbundance; }
            set { SetProperty(ref weightIntensityErrorByAbundance, value); }
        }

        public bool WeightMassErrorByAbundance
        {
            get { return weightMassErrorByAbundance; }
            set { SetProperty(ref weightMassErrorByAbundance, value); }
        }

        public bool UseRepresentativeElements
        {
            get { return useRepresentativeElements; }
            set { SetProperty(ref useRepresentativeElements, value); }
        }

        public DataBrowserCentroidAlgorithm CentroidAlgorithm
        {
            get { return centroidAlgorithm; }
            set
            {
                // The return value of SetProperty is ignored, so the write-through on the next
                // line runs even when the value did not change.
                SetProperty(ref centroidAlgorithm, value);
                // Example: choosing UnitMass stores (int)UnitMass in
                // SearchOptions.CentroidAlgorithm right away. This throws if SearchOptions is
                // still null.
                SearchOptions.CentroidAlgorithm = (int) CentroidAlgorithm;
            }
        }

        public MissingPacketPenaltyMode MissingPacketPenaltyMode
        {
            get { return missingPacketPenaltyMode; }
            set
            {
                SetProperty(ref missingPacketPenaltyMode, value);
                SearchOptions.MissingPacketPenaltyMode = (int) MissingPacketPenaltyMode;
            }
        }

        public PatternNormalizationMode NormalizationMode
        {
            get { return normalizationMode; }
            set
            {
                SetProperty(ref normalizationMode, value);
                // Stored as the enum's int value, and InitializeParams casts it back the same way.
                SearchOptions.NormalizationMode = (int) NormalizationMode;
            }
        }

        public Dictionary<PatternNormalizationMode, string> AvailablePatternNormalizationMode
        {
            get { return availablePatternNormalizationMode; }
            set { SetProperty(ref availablePatternNormalizationMode, value); }
        }

        public Dictionary<MissingPacketPenaltyMode, string> AvailableMissingPacketPenaltyMode
        {
            get { return availableMissingPacketPenaltyMode; }
            set { SetProperty(ref availableMissingPacketPenaltyMode, value); }
        }

        public Dictionary<DataBrowserCentroidAlgorithm, string> AvailableCentroidAlgorithms
        {
            get { return availableCentroidAlgorithms; }
            set { SetProperty(ref availableCentroidAlgorithms, value); }
        }

        public Dictionary<NitrogenRule, string> NitrogenRules
        {
            get { return nitrogenRules; }
            set { SetProperty(ref nitrogenRules, value); }
        }

        public double RDBequivMinValue
        {
            get { return rdbEquivMinValue; }
            set { SetProperty(ref rdbEquivMinValue, value); }
        }

        public double RDBequivMaxValue
        {
            get { return rdbEquivMaxValue; }
            set { SetProperty(ref rdbEquivMaxValue, value); }
        }

        public double MassToleranceMinValue
        {
            get { return massToleranceMinValue; }
            set { SetProperty(ref massToleranceMinValue, value); }
        }

        public double MassToleranceMaxValue
        {
            get { return massToleranceMaxValue; }
            set { SetProperty(ref massToleranceMaxValue, value); }
        }

        public ObservableCollection<string> MassToleranceUnits
        {
            get { return massToleranceUnits; }
            set { SetProperty(ref massToleranceUnits, value); }
        }

        public KeyValuePair<NitrogenRule, string> SelectedNitrogenRule
        {
            get { return selectedNitrogenRule; }
            set
            {
                SetProperty(ref selectedNitrogenRule, value);
                // Only the key is stored; the description half of the pair is not kept in
                // SearchOptions.
                SearchOptions.NitrogenRuleToUse = (int) SelectedNitrogenRule.Key;
            }
        }

        public string MassToleranceSelectedUnit
        {
            get { return massToleranceSelectedUnit; }
            set
            {
                SetProperty(ref massToleranceSelectedUnit, value);
                // This runs on every set, including a repeat of the same unit, so ranges, clamping
                // and the tool tip are always re-applied.
                SetSelectedToleranceModeMaxAndMinRanges();
            }
        }

        public IElementalCompositionParams SearchOptions
        {
            get { return searchOptions; }
            set
            {
                // A null value is ignored, so once SearchOptions holds an object this setter never
                // clears it. A failed cast during loading therefore leaves the previous value in
                // place.
                if (value != null)
                    SetProperty(ref searchOptions, value);
            }
        }

        public double MassTolerance
        {
            get { return massTolerance; }
            set
            {
                SetProperty(ref massTolerance, value);
                // No range check is done here; clamping happens only when the unit is switched to
                // sbtmmmu.
                SearchOptions.MassTolerance = MassTolerance;
            }
        }

        public string MassToleranceToolTip
        {
            get { return massToleranceToolTip; }
            set { SetProperty(ref massToleranceToolTip, value); }
        }


        /// <summary>
        /// Bound to the view's restore action; wired to ExecuteRestore in the constructor.
        /// </summary>
        public DelegateCommand RestoreCommand { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// The int payload is ignored; restore always resets every option.
        /// </summary>
        private void ExecuteRestoreAll(int param)
        {
            ExecuteRestore();
        }

        private void ExecuteRestore()
        {
            // Replaces the whole object, so unsaved edits held in the plain properties are lost.
            // Nothing is written to the file.
            SearchOptions =
                elementalCompDataManager.CreateDefaultElementalCompositionParams();
            InitializeParams();
        }

        private void ExecuteSave(int parameter)
        {
            // Unsubscribes before doing the work, so this instance reacts only to the first save
            // event it receives.
            eventAggregator.GetEvent<SaveDefaultRecalOptionsEvent>().Unsubscribe(ExecuteSave);
            // Copies the plain edit properties back; the enum, nitrogen rule and tolerance values
            // are already in SearchOptions through their setters.
            SearchOptions.IntensityThresholdPercentTheory = IntensityThresholdPercentTheory;
            SearchOptions.RDBMin = RDBMin;
            SearchOptions.RDBMax = RDBMax;
            SearchOptions.ZeroFitExpectedError = ZeroFitExpectedError;
            SearchOptions.HundredFitExpectedError = HundredFitExpectedError;
            SearchOptions.ExpectedIntensityError = ExpectedIntensityError;
            SearchOptions.ExpectedMassError = ExpectedMassError;
            SearchOptions.AbsoluteIntensityError = AbsoluteIntensityError;
            SearchOptions.AutomaticIntensityThreshold = AutomaticIntensityThreshold;
            SearchOptions.WeightIntensityErrorByAbundance = WeightIntensityErrorByAbundance;
            SearchOptions.WeightMassErrorByAbundance = WeightMassErrorByAbundance;
            SearchOptions.UseRepresentativeElements = UseRepresentativeElements;
            // Writes to the path resolved at load time.
            SearchOptions.SaveElementalComposition(savedElementalCompParamsFilePath);
        }

        #endregion

        /// <summary>
        /// Turns the selected unit description back into a DataBrowserToleranceMode. It then
        /// applies that unit's bounds, clamps the tolerance for sbtmmmu, stores the unit and
        /// rebuilds the tool tip.
        /// </summary>
        private void SetSelectedToleranceModeMaxAndMinRanges()
        {
            DataBrowserToleranceMode mode =
                MassToleranceSelectedUnit.GetValueFromDescription<DataBrowserToleranceMode>();

            switch (mode)
            {
                case DataBrowserToleranceMode.sbtmmmu:
                    // Example: a tolerance of 25 switched to sbtmmmu becomes 10 in both the
                    // property and SearchOptions. A tolerance of 10 or less is left unchanged.
                    if (MassTolerance > 10)
                    {
                        MassTolerance = 10;
                        SearchOptions.MassTolerance = 10;
                    }
                    MassToleranceMinValue = 0;
                    MassToleranceMaxValue = 10;
                    break;

                // The ppm and user-defined units only widen the range, so a tolerance of 25 is
                // kept as it is.
                case DataBrowserToleranceMode.sbtmppm:
                    MassToleranceMinValue = 0;
                    MassToleranceMaxValue = 1000;
                    break;
                case DataBrowserToleranceMode.sbtmUserdefinedAbsoluteMass:
                    MassToleranceMinValue = 0;
                    MassToleranceMaxValue = 1000; 
                    break;
            }
            // Stored after the switch; for a mode that matches no case, the bounds keep their
            // previous values.
            SearchOptions.MassToleranceUnit = (int) mode;
            // Example: for sbtmmmu this yields "Please enter a value between 0 and 10".
            MassToleranceToolTip = "Please enter a value between " + MassToleranceMinValue + " and " +
                                   MassToleranceMaxValue;
        }

        private void InitializeMassToleranceUnits()
        {
            // The order here is the order the units are offered in; each string must round-trip
            // through GetValueFromDescription.
            MassToleranceUnits = new ObservableCollection<string>();
            MassToleranceUnits.Add(DataBrowserToleranceMode.sbtmmmu.GetDescription());
            MassToleranceUnits.Add(DataBrowserToleranceMode.sbtmppm.GetDescription());
            MassToleranceUnits.Add(DataBrowserToleranceMode.sbtmUserdefinedAbsoluteMass.GetDescription());
        }

        private void InitializeNitrogenRules()
        {
            // Maps each of the three rules to its description for selection; InitializeParams
            // builds matching pairs for the stored rule.
            NitrogenRules = new Dictionary<NitrogenRule, string>
            {
                {NitrogenRule.Even, NitrogenRule.Even.GetDescription()},
                {NitrogenRule.Odd, NitrogenRule.Odd.GetDescription()},
                {NitrogenRule.Both, NitrogenRule.Both.GetDescription()}
            };
        }
        private void InitializeCentroidAlgorithms()
        {
            // Display list of centroid algorithms, keyed by enum so the selection can be cast to
            // int for SearchOptions.
            AvailableCentroidAlgorithms = new Dictionary<DataBrowserCentroidAlgorithm, string>
            {
                {DataBrowserCentroidAlgorithm.FTCA, DataBrowserCentroidAlgorithm.FTCA.GetDescription()},
                {DataBrowserCentroidAlgorithm.UnitMass, DataBrowserCentroidAlgorithm.UnitMass.GetDescription()},
                {DataBrowserCentroidAlgorithm.UnitMassOffset, DataBrowserCentroidAlgorithm.UnitMassOffset.GetDescription()},
                {DataBrowserCentroidAlgorithm.DoubleMass, DataBrowserCentroidAlgorithm.DoubleMass.GetDescription()}
            };
        }

        private void InitializeMissingPacketPenaltyModes()
        {
            // Display list of missing packet penalty modes; the chosen key is stored as an int
            // through MissingPacketPenaltyMode.
            AvailableMissingPacketPenaltyMode = new Dictionary<MissingPacketPenaltyMode, string>
            {
                {
                    MissingPacketPenaltyMode.E2Finder,
                    MissingPacketPenaltyMode.E2Finder.GetDescription()
                },
                {
                    MissingPacketPenaltyMode.NewIntensityCorrection,
                    MissingPacketPenaltyMode.NewIntensityCorrection.GetDescription()
                },
                {
                    MissingPacketPenaltyMode.O18Detection,
                    MissingPacketPenaltyMode.O18Detection.GetDescription()
                },
                {
                    MissingPacketPenaltyMode.RatioBasedScoring,
                    MissingPacketPenaltyMode.RatioBasedScoring.GetDescription()
                },
                {
                    MissingPacketPenaltyMode.RatioBasedTo13C,
                    MissingPacketPenaltyMode.RatioBasedTo13C.GetDescription()
                }
            };
        }

        private void InitailizePatternNormalizationModes()
        {
            // Display list of pattern normalization modes; the chosen key is stored as an int
            // through NormalizationMode.
            AvailablePatternNormalizationMode = new Dictionary<PatternNormalizationMode, string>
            {
                {
                    PatternNormalizationMode.DeviationFromPeaksCount,
                    PatternNormalizationMode.DeviationFromPeaksCount.GetDescription()
                },
                {PatternNormalizationMode.NoModification, PatternNormalizationMode.NoModification.GetDescription()},
                {PatternNormalizationMode.PatternIntensity, PatternNormalizationMode.PatternIntensity.GetDescription()}
            };
        }

        #region Recalibration Parameters

        /// <summary>
        /// This falls back to defaults when the file is absent or malformed. An error opening the
        /// file (locked, no access) still escapes the constructor.
        /// </summary>
        public void LoadElementalComposition()
        {
            // Resolving the path also creates the folders, so they exist even when no file has
            // been saved yet.
            savedElementalCompParamsFilePath = GetElementalCompOptionsFilePath();
            if (!string.IsNullOrEmpty(savedElementalCompParamsFilePath) && File.Exists(savedElementalCompParamsFilePath))
            {
                var xmlFile = new FileInfo(savedElementalCompParamsFilePath);
                try
                {
                    // Opened read-only inside using, so the handle is released before
                    // SearchOptions is used.
                    using (var fs = xmlFile.Open(FileMode.Open, FileAccess.Read))
                    {
                        // XmlSerializer reports bad or unexpected XML as
                        // InvalidOperationException, which is what sends a malformed file to the
                        // catch below.
                        var serializer = new XmlSerializer(typeof(ElementalCompositionParams));
                        // The as cast gives null if the result is not an
                        // IElementalCompositionParams. The setter then ignores it, and on first
                        // load SearchOptions stays null.
                        var elementalCompositionParams = serializer.Deserialize(fs) as IElementalCompositionParams;
                        SearchOptions = elementalCompositionParams;
                    }
                }
                catch (InvalidOperationException)
                {
                    SearchOptions = elementalCompDataManager.CreateDefaultElementalCompositionParams();
                }
            }
            else
            {
                // Defaults are held in memory only; the file is created by the first save.
                SearchOptions = elementalCompDataManager.CreateDefaultElementalCompositionParams();
            }
        }

        

        /// <summary>
        /// Builds two nested folders under the user profile, creating each one if it is absent, and
        /// returns the XML file path inside them.
        /// </summary>
        private string GetElementalCompOptionsFilePath()
        {
            string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

            folderPath = Path.Combine(folderPath, "Brimerel Scientific");
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            folderPath = Path.Combine(folderPath, "mzVault");
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            return Path.Combine(folderPath, "UserDefinedElementCompOptions.xml");
        }

        /// <summary>
        /// Copies SearchOptions into the bindable properties; does nothing if loading left
        /// SearchOptions null.
        /// </summary>
        private void InitializeParams()
        {
            if (SearchOptions != null)
            {
                IntensityThresholdPercentTheory = SearchOptions.IntensityThresholdPercentTheory;
                RDBMin = SearchOptions.RDBMin;
                RDBMax = SearchOptions.RDBMax;
                ZeroFitExpectedError = SearchOptions.ZeroFitExpectedError;
                HundredFitExpectedError = SearchOptions.HundredFitExpectedError;
                ExpectedIntensityError = SearchOptions.ExpectedIntensityError;
                ExpectedMassError = SearchOptions.ExpectedMassError;
                AbsoluteIntensityError = SearchOptions.AbsoluteIntensityError;
                AutomaticIntensityThreshold = SearchOptions.AutomaticIntensityThreshold;
                WeightIntensityErrorByAbundance = SearchOptions.WeightIntensityErrorByAbundance;
                WeightMassErrorByAbundance = SearchOptions.WeightMassErrorByAbundance;
                UseRepresentativeElements = SearchOptions.UseRepresentativeElements;
                // Example: with a previous MassTolerance of 50 and a stored unit of sbtmmmu with
                // tolerance 5, the unit setter first clamps 50 to 10 and writes 10 into
                // SearchOptions. The stored 5 is then restored over it.
                double storedMassTolerance = SearchOptions.MassTolerance;
                // Any stored unit other than sbtmmmu or sbtmppm, including an int outside the
                // enum, falls to the user-defined branch. The unit setter then writes
                // sbtmUserdefinedAbsoluteMass back into SearchOptions.MassToleranceUnit.
                if (((DataBrowserToleranceMode)SearchOptions.MassToleranceUnit) == DataBrowserToleranceMode.sbtmmmu)
                {
                    MassToleranceSelectedUnit = DataBrowserToleranceMode.sbtmmmu.GetDescription();
                    // These bounds match the ones SetSelectedToleranceModeMaxAndMinRanges has just
                    // applied for the same unit.
                    MassToleranceMinValue = 0;
                    MassToleranceMaxValue = 10;
                }
                else if (((DataBrowserToleranceMode)SearchOptions.MassToleranceUnit) == DataBrowserToleranceMode.sbtmppm)
                {
                    MassToleranceSelectedUnit = DataBrowserToleranceMode.sbtmppm.GetDescription();
                    MassToleranceMinValue = 0;
                    MassToleranceMaxValue = 1000;
                }
                else
                {
                    MassToleranceSelectedUnit = DataBrowserToleranceMode.sbtmUserdefinedAbsoluteMass.GetDescription();
                    MassToleranceMinValue = 0;
                    MassToleranceMaxValue = 1000;
                }
                // The stored value is read before the unit is set, because the unit setter may
                // clamp the tolerance held here and write that into SearchOptions.
                MassTolerance = storedMassTolerance;
                // Rebuilt from the final bounds, with the same text as the unit switch produces.
                MassToleranceToolTip = "Please enter a value between " + MassToleranceMinValue + " and " +
                                       MassToleranceMaxValue;

                // A stored value outside the three rules matches no case and leaves the previous
                // selection, which on first construction is the default pair.
                switch ((NitrogenRule)SearchOptions.NitrogenRuleToUse)
                {
                    case NitrogenRule.Even:
                        SelectedNitrogenRule =
                            new KeyValuePair<NitrogenRule, string>(NitrogenRule.Even,
                                NitrogenRule.Even.GetDescription());
                        break;
                    case NitrogenRule.Odd:
                        SelectedNitrogenRule =
                            new KeyValuePair<NitrogenRule, string>(NitrogenRule.Odd,
                                NitrogenRule.Odd.GetDescription());
                        break;
                    case NitrogenRule.Both:
                        SelectedNitrogenRule =
                            new KeyValuePair<NitrogenRule, string>(NitrogenRule.Both,
                                NitrogenRule.Both.GetDescription());
                        break;
                }

                // Each of these setters writes the same int back into SearchOptions, so loading
                // does not alter the stored values. They rely on the non-null check above.
                MissingPacketPenaltyMode = (MissingPacketPenaltyMode)SearchOptions.MissingPacketPenaltyMode;

                NormalizationMode = (PatternNormalizationMode)SearchOptions.NormalizationMode;

                CentroidAlgorithm = (DataBrowserCentroidAlgorithm)SearchOptions.CentroidAlgorithm;
            }
        }

        /// <summary>
        /// Backing fields for the edit properties; searchOptions stays null until
        /// LoadElementalComposition assigns it.
        /// </summary>
        private double intensityThresholdPercentTheory;
        private double rdbMin;
        private double rdbMax;
        private double zeroFitExpectedError;
        private double hundredFitExpectedError;
        private double expectedIntensityError;
        private double expectedMassError;
        private bool absoluteIntensityError;
        private bool automaticIntensityThreshold;
        private bool weightIntensityErrorByAbundance;
        private bool weightMassErrorByAbundance;
        private bool useRepresentativeElements;
        private IElementalCompositionParams searchOptions;
        private double massTolerance;
        private string massToleranceToolTip;

        #endregion
    }
}

/*
 * Holds the duplicate-spectra options: a choice between average and best spectrum, eleven
 * match-criteria checkboxes, a precursor tolerance with a unit and a clamped range, and a
 * retention time tolerance. Construction fills the unit list, then loads the options saved as XML
 * at a path supplied by a DuplicateSpectra object, falling back to that object's defaults. The
 * event aggregator delivers one save request and any number of restore-defaults requests. The unit
 * and tolerance setters both go through UpdatePrecursorMinMaxValues, and the unit setter
 * overwrites the tolerance, so the order of assignment decides which tolerance survives.
 */
using CommonServiceLocator;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using BrimerelValvovia.UIComponents.Classes;
using BrimerelValvovia.UIComponents.EventArguments;
using BrimerelValvovia.UIComponents.Events;
using BrimerelValvovia.UIComponents.Interface;

namespace BrimerelValvovia.UIComponents.ViewModels
{
    public class DuplicateSpectraViewModel : BindableBase
    {
        #region Variables
        /// <summary>
        /// Two independent flags; no code here clears one when the other is set.
        /// </summary>
        private bool _isAverageSpectrumSelected;
        private bool _isBestSpectrumSelected;
        private bool _isPrecursor_mz_Checked;
        private bool _isPolarity_Checked;
        private bool _isIonization_Mode_Checked;
        private bool _isProfile_Centroid_Checked;
        private bool _isMass_Analyzer_Checked;
        private bool _isFragmentation_Mode_Checked;
        private bool _isCollision_Energy_Checked;
        private bool _isRetention_Time_Checked;
        private bool _isScan_Number_Checked;
        private bool _isRaw_file_name_Checked;
        private bool _isCreation_date_Checked;
        /// <summary>
        /// Tolerance in the current unit, held within the min and max fields by
        /// UpdatePrecursorMinMaxValues.
        /// </summary>
        private double _precursor_tolerance;
        /// <summary>
        /// Compared literally against "amu", "mmu" and "ppm"; any other value, null included,
        /// matches no case in the switch.
        /// </summary>
        private string _precursor_tolerance_units;
        private double _retention_time_tolerance;
        private List<string> precursorMassUnits;
        /// <summary>
        /// Both bounds start at 0 and change only when a recognized unit is set. With an
        /// unrecognized unit they keep their previous values.
        /// </summary>
        private double _precursor_tolerance_min_value;
        private double _precursor_tolerance_max_value;

        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Supplies the file path and defaults. It is replaced by the deserialized instance after a
        /// file load and then used for later defaults and for saving.
        /// </summary>
        private IDuplicateSpectra _defaultFieldsMapParams;
        /// <summary>
        /// Read once from the first DuplicateSpectra instance and not refreshed afterwards.
        /// </summary>
        private readonly string _savedDatabaseFieldsMapFilePath;
        #endregion

        #region Properties
        /// <summary>
        /// The selection and criteria properties notify through SetProperty and have no side
        /// effects.
        /// </summary>
        public bool IsAverageSpectrumSelected
        {
            get
            {
                return _isAverageSpectrumSelected;
            }
            set
            {
                SetProperty(ref _isAverageSpectrumSelected, value);
            }
        }

        public bool IsBestSpectrumSelected
        {
            get
            {
                return _isBestSpectrumSelected;
            }
            set
            {
                SetProperty(ref _isBestSpectrumSelected, value);
            }
        }

        public bool IsPrecursor_mz_Checked
        {
            get
            {
                return _isPrecursor_mz_Checked;
            }
            set
            {
                SetProperty(ref _isPrecursor_mz_Checked, value);
            }
        }

        public bool IsPolarity_Checked
        {
            get
            {
                return _isPolarity_Checked;
            }
            set
            {
                SetProperty(ref _isPolarity_Checked, value);
            }
        }

        public bool IsIonization_Mode_Checked
        {
            get
            {
                return _isIonization_Mode_Checked;
            }
            set
            {
                SetProperty(ref _isIonization_Mode_Checked, value);
            }
        }

        public bool IsProfile_Centroid_Checked
        {
            get
            {
                return _isProfile_Centroid_Checked;
            }
            set
            {
                SetProperty(ref _isProfile_Centroid_Checked, value);
            }
        }

        public bool IsMass_Analyzer_Checked
        {
            get
            {
                return _isMass_Analyzer_Checked;
            }
            set
            {
                SetProperty(ref _isMass_Analyzer_Checked, value);
            }
        }

        public bool IsFragmentation_Mode_Checked
        {
            get
            {
                return _isFragmentation_Mode_Checked;
            }
            set
            {
                SetProperty(ref _isFragmentation_Mode_Checked, value);
            }
        }

        public bool IsRetention_Time_Checked
        {
            get
            {
                return _isRetention_Time_Checked;
            }
            set
            {
                SetProperty(ref _isRetention_Time_Checked, value);
            }
        }

        public bool IsCollision_Energy_Checked
        {
            get
            {
                return _isCollision_Energy_Checked;
            }
            set
            {
                SetProperty(ref _isCollision_Energy_Checked, value);
            }
        }


        public bool IsScan_Number_Checked
        {
            get
            {
                return _isScan_Number_Checked;
            }
            set
            {
                SetProperty(ref _isScan_Number_Checked, value);
            }
        }

        public bool IsRaw_file_name_Checked
        {
            get
            {
                return _isRaw_file_name_Checked;
            }
            set
            {
                SetProperty(ref _isRaw_file_name_Checked, value);
            }
        }

        public bool IsCreation_date_Checked
        {
            get
            {
                return _isCreation_date_Checked;
            }
            set
            {
                SetProperty(ref _isCreation_date_Checked, value);
            }
        }

        /// <summary>
        /// Stores and notifies the value first, then clamps it to the unit's range. Clamping
        /// assigns this property again, which re-enters the setter. The nested pass finds the value
        /// on a bound and stops. For example, with "amu" selected, setting 15 stores 15, the update
        /// sees max 10 and assigns 10, and the nested update leaves 10 unchanged. A bound view is
        /// therefore notified of 15 and then 10.
        /// </summary>
        public double PrecursorTolerance
        {
            get
            {
                return _precursor_tolerance;
            }
            set
            {
                SetProperty(ref _precursor_tolerance, value);
                UpdatePrecursorMinMaxValues();
            }
        }
        /// <summary>
        /// No range check applies here, unlike PrecursorTolerance.
        /// </summary>
        public double RetentionTimeTolerance
        {
            get
            {
                return _retention_time_tolerance;
            }
            set
            {
                SetProperty(ref _retention_time_tolerance, value);
            }
        }

        /// <summary>
        /// Changing the unit discards the current tolerance: it becomes 0.05 for "amu" and 5 for
        /// every other value, then the range is applied. With "mmu" or "ppm", 5 fits within 0–1000.
        /// With an unrecognized unit on a fresh instance, both bounds are still 0, so 5 is clamped
        /// down to 0.
        /// </summary>
        public string SelectedPrecursorToleranceUnit
        {
            get
            {
                return _precursor_tolerance_units;
            }
            set
            {
                SetProperty(ref _precursor_tolerance_units, value);
                PrecursorTolerance = _precursor_tolerance_units == "amu" ? 0.05 : 5;
                UpdatePrecursorMinMaxValues();
            }
        }

        /// <summary>
        /// Sets bounds for the current unit (amu 0–10; mmu and ppm 0–1000), then clamps
        /// PrecursorTolerance into them. An unrecognized unit leaves the bounds untouched, but
        /// clamping still uses them.
        /// </summary>
        public void UpdatePrecursorMinMaxValues()
        {
            switch(_precursor_tolerance_units)
            {
                case "amu":
                    PrecursorToleranceMaxValue = 10;
                    PrecursorToleranceMinValue = 0;
                    break;
                case "mmu":
                    PrecursorToleranceMaxValue = 1000;
                    PrecursorToleranceMinValue = 0;
                    break;
                case "ppm":
                    PrecursorToleranceMaxValue = 1000;
                    PrecursorToleranceMinValue = 0;
                    break;
            }

            // Clamping goes through the PrecursorTolerance setter, which calls this method again.
            // By then the value equals a bound, so neither test fires on the nested call.
            if (PrecursorTolerance > PrecursorToleranceMaxValue)
            {
                PrecursorTolerance = PrecursorToleranceMaxValue;
            }
            if (PrecursorTolerance < PrecursorToleranceMinValue)
            {
                PrecursorTolerance = PrecursorToleranceMinValue;
            }
        }

        /// <summary>
        /// Exposed for binding; within this class they are assigned only from
        /// UpdatePrecursorMinMaxValues.
        /// </summary>
        public double PrecursorToleranceMaxValue
        {
            get { return _precursor_tolerance_max_value; }
            set { SetProperty(ref _precursor_tolerance_max_value, value); }
        }

        public double PrecursorToleranceMinValue
        {
            get { return _precursor_tolerance_min_value; }
            set
            {
                SetProperty(ref _precursor_tolerance_min_value, value);
            }
        }

        /// <summary>
        /// List&lt;string&gt; raises no change notification of its own, so only replacing the list
        /// notifies bindings; adding items does not.
        /// </summary>
        public List<string> PrecursorMassUnits
        {
            get
            {
                return precursorMassUnits;
            }
            set
            {
                SetProperty(ref precursorMassUnits, value);
            }
        }
        #endregion

        #region constructor
        /// <summary>
        /// The unit list is filled before LoadValues, so the three units are present by the time a
        /// stored unit is selected.
        /// </summary>
        public DuplicateSpectraViewModel()
        {
            // The command uses the parameterless overload; the restore event is wired to the int
            // overload, which matches that event's payload.
            RestoreCommand = new DelegateCommand(UseDefaultValues);
            _defaultFieldsMapParams = new DuplicateSpectra();
            _savedDatabaseFieldsMapFilePath = _defaultFieldsMapParams.GetDefaultMapOptionsFilePath();

            _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            if (_eventAggregator != null)
            {
                _eventAggregator.GetEvent<SaveOptionsEvent>().Subscribe(SaveValuesInXmlFile);
                _eventAggregator.GetEvent<RestoreDefaultOptionsEvent>().Subscribe(UseDefaultValues);
            }
            PrecursorToleranceUnitInitialization();
            LoadValues();
        }

        /// <summary>
        /// These three strings match the cases in UpdatePrecursorMinMaxValues. A unit added here
        /// also needs a case there, or it keeps whatever bounds were set before.
        /// </summary>
        private void PrecursorToleranceUnitInitialization()
        {
            PrecursorMassUnits = new List<string>();
            PrecursorMassUnits.Add("amu");
            PrecursorMassUnits.Add("mmu");
            PrecursorMassUnits.Add("ppm");
        }

        /// <summary>
        /// A saved file takes precedence, and defaults apply only when there is no path or no file.
        /// A deserialization exception from XmlSerializer is not caught and leaves the constructor.
        /// </summary>
        private void LoadValues()
        {
            if (!GetValuesFromXmlFile())
            {
                UseDefaultValues();
            }
        }


        /// <summary>
        /// Default values will be used to handle the event raised from other tabs
        /// </summary>
        private void UseDefaultValues(int param)
        {
            UseDefaultValues();
        }

        /// <summary>
        /// Get default values from the duplicate spectra parameters
        /// </summary>
        private void UseDefaultValues()
        {
            // Resets the parameters object to its own defaults, then copies every field into the
            // bound properties.
            _defaultFieldsMapParams.GetDefaultMapOptionsValues();
            IsAverageSpectrumSelected = _defaultFieldsMapParams.AverageSpectrumSelected;
            IsBestSpectrumSelected = _defaultFieldsMapParams.BestSpectrumSelected;
            IsCollision_Energy_Checked = _defaultFieldsMapParams.Collision_Energy_Checked;
            IsCreation_date_Checked = _defaultFieldsMapParams.Creation_date_Checked;
            IsFragmentation_Mode_Checked = _defaultFieldsMapParams.Fragmentation_Mode_Checked;
            IsIonization_Mode_Checked = _defaultFieldsMapParams.Ionization_Mode_Checked;
            IsMass_Analyzer_Checked = _defaultFieldsMapParams.Mass_Analyzer_Checked;
            IsPolarity_Checked = _defaultFieldsMapParams.Polarity_Checked;
            IsPrecursor_mz_Checked = _defaultFieldsMapParams.Precursor_mz_Checked;
            IsProfile_Centroid_Checked = _defaultFieldsMapParams.Profile_Centroid_Checked;
            IsRaw_file_name_Checked = _defaultFieldsMapParams.Raw_file_name_Checked;
            IsRetention_Time_Checked = _defaultFieldsMapParams.Retention_Time_Checked;
            IsScan_Number_Checked = _defaultFieldsMapParams.Scan_Number_Checked;
            // The unit must be assigned before the tolerance, because the unit setter overwrites
            // PrecursorTolerance with 0.05 or 5. Assigning the stored tolerance afterwards keeps
            // it, clamped to the new unit's range. In the reverse order, the stored tolerance
            // would be replaced.
            SelectedPrecursorToleranceUnit = _defaultFieldsMapParams.Precursor_Tolerance_Unit;
            PrecursorTolerance = _defaultFieldsMapParams.Precursor_Tolerance;
            RetentionTimeTolerance = _defaultFieldsMapParams.Retention_Time_Tolerance;
        }

        /// <summary>
        /// Load values from saved xml file if it exists
        /// </summary>
        private bool GetValuesFromXmlFile()
        {
            // Returns false without changing state when there is no path or no file.
            if (!string.IsNullOrEmpty(_savedDatabaseFieldsMapFilePath) && File.Exists(_savedDatabaseFieldsMapFilePath))
            {
                FileInfo fileInfo = new FileInfo(_savedDatabaseFieldsMapFilePath);
                using (Stream file = fileInfo.Open(FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(DuplicateSpectra));
                    IDuplicateSpectra serialized = (IDuplicateSpectra)serializer.Deserialize(file);

                    // The loaded object replaces the defaults instance and is the one written back
                    // on save.
                    _defaultFieldsMapParams = serialized;
                    IsAverageSpectrumSelected = _defaultFieldsMapParams.AverageSpectrumSelected;
                    IsBestSpectrumSelected = _defaultFieldsMapParams.BestSpectrumSelected;
                    IsCollision_Energy_Checked = _defaultFieldsMapParams.Collision_Energy_Checked;
                    IsCreation_date_Checked = _defaultFieldsMapParams.Creation_date_Checked;
                    IsFragmentation_Mode_Checked = _defaultFieldsMapParams.Fragmentation_Mode_Checked;
                    IsIonization_Mode_Checked = _defaultFieldsMapParams.Ionization_Mode_Checked;
                    IsMass_Analyzer_Checked = _defaultFieldsMapParams.Mass_Analyzer_Checked;
                    IsPolarity_Checked = _defaultFieldsMapParams.Polarity_Checked;
                    IsPrecursor_mz_Checked = _defaultFieldsMapParams.Precursor_mz_Checked;
                    IsProfile_Centroid_Checked = _defaultFieldsMapParams.Profile_Centroid_Checked;
                    IsRaw_file_name_Checked = _defaultFieldsMapParams.Raw_file_name_Checked;
                    IsRetention_Time_Checked = _defaultFieldsMapParams.Retention_Time_Checked;
                    IsScan_Number_Checked = _defaultFieldsMapParams.Scan_Number_Checked;
                    // Same unit-then-tolerance order as UseDefaultValues. On a fresh instance, a
                    // stored unit outside the three known strings leaves both bounds at 0, so the
                    // stored tolerance loads as 0.
                    SelectedPrecursorToleranceUnit = _defaultFieldsMapParams.Precursor_Tolerance_Unit;
                    PrecursorTolerance = _defaultFieldsMapParams.Precursor_Tolerance;
                    RetentionTimeTolerance = _defaultFieldsMapParams.Retention_Time_Tolerance;
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Make values persistent
        /// </summary>
        private void SaveValuesInXmlFile(SaveDefaultValuesArgs param)
        {
            // Unsubscribes itself first, so each instance writes the file for at most one
            // SaveOptionsEvent.
            _eventAggregator.GetEvent<SaveOptionsEvent>().Unsubscribe(SaveValuesInXmlFile);
            FileInfo fileInfo = new FileInfo(_savedDatabaseFieldsMapFilePath);

            _defaultFieldsMapParams.AverageSpectrumSelected = IsAverageSpectrumSelected;
            _defaultFieldsMapParams.BestSpectrumSelected = IsBestSpectrumSelected;
            _defaultFieldsMapParams.Collision_Energy_Checked = IsCollision_Energy_Checked;
            _defaultFieldsMapParams.Creation_date_Checked = IsCreation_date_Checked;
            _defaultFieldsMapParams.Fragmentation_Mode_Checked = IsFragmentation_Mode_Checked;
            _defaultFieldsMapParams.Ionization_Mode_Checked = IsIonization_Mode_Checked;
            _defaultFieldsMapParams.Mass_Analyzer_Checked = IsMass_Analyzer_Checked;
            _defaultFieldsMapParams.Polarity_Checked = IsPolarity_Checked;
            _defaultFieldsMapParams.Precursor_mz_Checked = IsPrecursor_mz_Checked;
            _defaultFieldsMapParams.Profile_Centroid_Checked = IsProfile_Centroid_Checked;
            _defaultFieldsMapParams.Raw_file_name_Checked = IsRaw_file_name_Checked;
            _defaultFieldsMapParams.Retention_Time_Checked = IsRetention_Time_Checked;
            _defaultFieldsMapParams.Scan_Number_Checked = IsScan_Number_Checked;
            _defaultFieldsMapParams.Precursor_Tolerance_Unit = SelectedPrecursorToleranceUnit;
            // The tolerance is saved as currently held, meaning after any clamping.
            _defaultFieldsMapParams.Precursor_Tolerance = PrecursorTolerance;
            _defaultFieldsMapParams.Retention_Time_Tolerance = RetentionTimeTolerance;

            // FileMode.Create truncates any existing file, so the whole option set is rewritten.
            using (Stream file = fileInfo.Open(FileMode.Create, FileAccess.Write))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(DuplicateSpectra));
                serializer.Serialize(file, _defaultFieldsMapParams);
            }
        }

        #endregion

        /// <summary>
        /// Wired to the parameterless UseDefaultValues; it resets the bound values without saving.
        /// </summary>
        public DelegateCommand RestoreCommand
        {
            get; set;
        }
    }
}

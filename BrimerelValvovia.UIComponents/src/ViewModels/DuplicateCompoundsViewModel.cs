/*
 * Holds the duplicate-compound options: seven identity checkboxes, each paired with its own
 * enabled flag, plus two metadata checkboxes. On construction it loads the options saved as XML at
 * a path supplied by a DuplicateCompounds object, or that object's defaults when no file exists.
 * It listens on the event aggregator for a save request and for restore-defaults requests. A
 * running count of ticked identity boxes feeds CheckCount, which keeps the last ticked box
 * disabled. Saving copies the bound values back into the parameters object and serializes it over
 * the file.
 */
using CommonServiceLocator;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.IO;
using System.Xml.Serialization;
using BrimerelValvovia.UIComponents.Classes;
using BrimerelValvovia.UIComponents.EventArguments;
using BrimerelValvovia.UIComponents.Events;
using BrimerelValvovia.UIComponents.Interface;

namespace BrimerelValvovia.UIComponents.ViewModels
{
    public class DuplicateCompoundsViewModel : BindableBase
    {
        #region variables
        /// <summary>
        /// Enabled state of the seven identity checkboxes; they start false and get their real
        /// values from CheckCount while loading runs.
        /// </summary>
        private bool _enableCheckBoxCName;
        private bool _enableCheckBoxCClass;
        private bool _enableCheckBoxFormula;
        private bool _enableCheckBoxNMass;
        private bool _enableCheckBoxInChi;
        private bool _enableCheckBoxSmiles;
        private bool _enableCheckBoxMolFile;
        /// <summary>
        /// The two metadata boxes start enabled, and no code in this class assigns their Enable
        /// properties afterwards.
        /// </summary>
        private bool _enableCheckBoxDiscardMetadata = true;
        private bool _enableCheckBoxFillCMetadata = true;

        private bool _isCNameChecked = false;
        private bool _isCClassChecked = false;
        private bool _isFormulaChecked = false;
        private bool _isNMassChecked = false;
        private bool _isInChiChecked = false;
        private bool _isSmilesChecked = false;
        private bool _isMolFileChecked = false;
        private bool _isDiscardMetadataChecked = false;
        private bool _isFillCMetadataChecked = false;
        
        /// <summary>
        /// Each of the seven identity setters adds or subtracts one. Both load paths reset it from
        /// the stored Count after assigning the flags, SaveValuesInXmlFile writes it back as Count,
        /// and CheckCount reads it to decide which boxes to disable.
        /// </summary>
        private int _count = 0;
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Supplies the file path and the defaults. It is replaced by the deserialized instance
        /// when a saved file loads, and that instance is then used for later defaults and for
        /// saving.
        /// </summary>
        IDuplicateCompounds _defaultFieldsMapParams;

        /// <summary>
        /// Captured once from the first DuplicateCompounds instance; it is not refreshed when
        /// _defaultFieldsMapParams is replaced by a loaded one.
        /// </summary>
        private readonly string _savedDatabaseFieldsMapFilePath;
        #endregion

        #region constructor
        /// <summary>
        /// The subscriptions are made before LoadValues. If the service locator yields no
        /// aggregator, loading still happens, but the save handler is not reached because it is
        /// only referenced through the subscription.
        /// </summary>
        public DuplicateCompoundsViewModel()
        {
            // The command uses the parameterless overload; the restore event is wired to the int
            // overload, which matches that event's payload.
            RestoreCommand = new DelegateCommand(UseDefaultValues);
            _defaultFieldsMapParams = new DuplicateCompounds();
            _savedDatabaseFieldsMapFilePath = _defaultFieldsMapParams.GetDefaultMapOptionsFilePath();

            _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            if (_eventAggregator != null)
            {
                _eventAggregator.GetEvent<SaveOptionsEvent>().Subscribe(SaveValuesInXmlFile);
                _eventAggregator.GetEvent<RestoreDefaultOptionsEvent>().Subscribe(UseDefaultValues);
            }
            LoadValues();
        }

        /// <summary>
        /// A saved file takes precedence, and defaults apply only when the path is empty or the
        /// file is absent. XmlSerializer throws on malformed content, and that exception is not
        /// caught here, so it leaves the constructor instead of falling back.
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
        /// Get default values from the duplicate compounds parameters
        /// </summary>
        private void UseDefaultValues()
        {
            // Asks the parameters object to reset its own fields, then copies them into the bound
            // properties. After a file load, this resets the deserialized instance rather than a
            // fresh one.
            _defaultFieldsMapParams.GetDefaultMapOptionsValues();
            IsCNameChecked = _defaultFieldsMapParams.CompoundName;
            IsCClassChecked = _defaultFieldsMapParams.CompoundClass;
            IsFormulaChecked = _defaultFieldsMapParams.Formula;
            IsNMassChecked = _defaultFieldsMapParams.NeutralMass;
            IsInChiChecked = _defaultFieldsMapParams.InChiString;
            IsSmilesChecked = _defaultFieldsMapParams.Smiles;
            IsMolFileChecked = _defaultFieldsMapParams.molFile;
            // Each flag assignment above moved _count by one, so it is overwritten with the stored
            // Count before CheckCount computes the final enabled flags.
            _count = _defaultFieldsMapParams.Count;
            IsDiscardMetadataChecked = _defaultFieldsMapParams.DiscardMetadata;
            IsFillCMetadataChecked = _defaultFieldsMapParams.FillCompoundMetadata;

            CheckCount();
        }

        /// <summary>
        /// Load values from saved xml file if it exists
        /// </summary>
        private bool GetValuesFromXmlFile()
        {
            // Returns false without touching any state when there is no path or no file, which
            // lets LoadValues apply defaults.
            if (!string.IsNullOrEmpty(_savedDatabaseFieldsMapFilePath) && File.Exists(_savedDatabaseFieldsMapFilePath))
            {
                FileInfo fileInfo = new FileInfo(_savedDatabaseFieldsMapFilePath);
                using (Stream file = fileInfo.Open(FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(DuplicateCompounds));
                    IDuplicateCompounds serialized = (IDuplicateCompounds)serializer.Deserialize(file);

                    // The loaded object replaces the defaults instance and becomes the one written
                    // back on save.
                    _defaultFieldsMapParams = serialized;
                    IsCNameChecked = _defaultFieldsMapParams.CompoundName;
                    IsCClassChecked = _defaultFieldsMapParams.CompoundClass;
                    IsFormulaChecked = _defaultFieldsMapParams.Formula;
                    IsNMassChecked = _defaultFieldsMapParams.NeutralMass;
                    IsInChiChecked = _defaultFieldsMapParams.InChiString;
                    IsSmilesChecked = _defaultFieldsMapParams.Smiles;
                    IsMolFileChecked = _defaultFieldsMapParams.molFile;
                    _count = _defaultFieldsMapParams.Count;

                    // Runs after _count is restored; the two metadata flags assigned next have no
                    // effect on the enabled flags.
                    CheckCount();

                    IsDiscardMetadataChecked = _defaultFieldsMapParams.DiscardMetadata;
                    IsFillCMetadataChecked = _defaultFieldsMapParams.FillCompoundMetadata;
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
            // Unsubscribes itself first, so each instance handles at most one SaveOptionsEvent,
            // and later save events do not rewrite the file.
            _eventAggregator.GetEvent<SaveOptionsEvent>().Unsubscribe(SaveValuesInXmlFile);
            FileInfo fileInfo = new FileInfo(_savedDatabaseFieldsMapFilePath);
            _defaultFieldsMapParams.CompoundName = IsCNameChecked;
            _defaultFieldsMapParams.CompoundClass = IsCClassChecked;
            _defaultFieldsMapParams.Formula = IsFormulaChecked;
            _defaultFieldsMapParams.NeutralMass = IsNMassChecked;
            _defaultFieldsMapParams.InChiString = IsInChiChecked;
            _defaultFieldsMapParams.Smiles = IsSmilesChecked;
            _defaultFieldsMapParams.molFile = IsMolFileChecked;
            _defaultFieldsMapParams.Count = _count;
            _defaultFieldsMapParams.DiscardMetadata = IsDiscardMetadataChecked;
            _defaultFieldsMapParams.FillCompoundMetadata = IsFillCMetadataChecked;

            // FileMode.Create truncates any existing file, so the whole option set is rewritten.
            using (Stream file = fileInfo.Open(FileMode.Create, FileAccess.Write))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(DuplicateCompounds));
                serializer.Serialize(file, _defaultFieldsMapParams);
            }
        }

        /// <summary>
        /// Based on the count value, modify the accessiblities of the options
        /// </summary>
        private void CheckCount()
        {
            // With exactly one identity box ticked, that box is disabled and the rest stay
            // enabled. For example, with only Formula ticked, _count is 1, EnableCheckBoxFormula
            // becomes false and the other six become true. Any other count, including 0, enables
            // all seven.
            if (_count == 1)
            {
                EnableCheckBoxCName = !_isCNameChecked;
                EnableCheckBoxCClass = !_isCClassChecked;
                EnableCheckBoxFormula = !_isFormulaChecked;
                EnableCheckBoxNMass = !_isNMassChecked;
                EnableCheckBoxInChi = !_isInChiChecked;
                EnableCheckBoxSmiles = !_isSmilesChecked;
                EnableCheckBoxMolFile = !_isMolFileChecked;
            }
            else
            {
                EnableCheckBoxCName = true;
                EnableCheckBoxCClass = true;
                EnableCheckBoxFormula = true;
                EnableCheckBoxNMass = true;
                EnableCheckBoxInChi = true;
                EnableCheckBoxSmiles = true;
                EnableCheckBoxMolFile = true;
            }
        }

        #endregion

        #region New code
        #region enable
        /// <summary>
        /// The Enable properties notify through SetProperty, which raises PropertyChanged only when
        /// the stored value actually changes.
        /// </summary>
        public bool EnableCheckBoxCName
        {
            get { return _enableCheckBoxCName; }
            set { SetProperty(ref _enableCheckBoxCName, value); }
        }

        public bool EnableCheckBoxCClass
        {
            get { return _enableCheckBoxCClass; }
            set { SetProperty(ref _enableCheckBoxCClass, value); }
        }

        public bool EnableCheckBoxFormula
        {
            get { return _enableCheckBoxFormula; }
            set { SetProperty(ref _enableCheckBoxFormula, value); }
        }

        public bool EnableCheckBoxNMass
        {
            get { return _enableCheckBoxNMass; }
            set { SetProperty(ref _enableCheckBoxNMass, value); }
        }

        public bool EnableCheckBoxInChi
        {
            get { return _enableCheckBoxInChi; }
            set { SetProperty(ref _enableCheckBoxInChi, value); }
        }

        public bool EnableCheckBoxSmiles
        {
            get { return _enableCheckBoxSmiles; }
            set { SetProperty(ref _enableCheckBoxSmiles, value); }
        }

        public bool EnableCheckBoxMolFile
        {
            get { return _enableCheckBoxMolFile; }
            set { SetProperty(ref _enableCheckBoxMolFile, value); }
        }

        public bool EnableCheckBoxDiscardMetadata
        {
            get { return _enableCheckBoxDiscardMetadata; }
            set { SetProperty(ref _enableCheckBoxDiscardMetadata, value); }
        }

        public bool EnableCheckBoxFillCMetadata
        {
            get { return _enableCheckBoxFillCMetadata; }
            set { SetProperty(ref _enableCheckBoxFillCMetadata, value); }
        }

        #endregion

        #region is checked
        /// <summary>
        /// Ticking adds one to _count and unticking subtracts one. This happens on every
        /// assignment, even when SetProperty leaves the field as it was, and CheckCount then
        /// refreshes all seven enabled flags. For example, with Formula and Smiles ticked (_count
        /// 2), unticking Smiles gives 1 and disables the Formula box.
        /// </summary>
        public bool IsCNameChecked
        {
            get { return _isCNameChecked; }
            set {
                SetProperty(ref _isCNameChecked, value);
                if (_isCNameChecked)
                {
                    _count += 1;
                }
                else
                {
                    _count -= 1;
                }
                CheckCount();
            }
        }

        /// <summary>
        /// Same counting rule as IsCNameChecked: one added or removed, then CheckCount.
        /// </summary>
        public bool IsCClassChecked
        {
            get { return _isCClassChecked; }
            set
            {
                SetProperty(ref _isCClassChecked, value);
                if (_isCClassChecked)
                {
                    _count += 1;
                }
                else
                {
                    _count -= 1;
                }
                CheckCount();
            }
        }

        /// <summary>
        /// Same counting rule: the count moves by one and the enabled flags are recomputed.
        /// </summary>
        public bool IsFormulaChecked
        {
            get { return _isFormulaChecked; }
            set
            {
                SetProperty(ref _isFormulaChecked, value);
                if (_isFormulaChecked)
                {
                    _count += 1;
                }
                else
                {
                    _count -= 1;
                }
                CheckCount();
            }
        }

        /// <summary>
        /// Same counting rule as the other identity flags.
        /// </summary>
        public bool IsNMassChecked
        {
            get { return _isNMassChecked; }
            set
            {
                SetProperty(ref _isNMassChecked, value);
                if (_isNMassChecked)
                {
                    _count += 1;
                }
                else
                {
                    _count -= 1;
                }
                CheckCount();
            }
        }

        /// <summary>
        /// Same counting rule as the other identity flags.
        /// </summary>
        public bool IsInChiChecked
        {
            get { return _isInChiChecked; }
            set
            {
                SetProperty(ref _isInChiChecked, value);
                if (_isInChiChecked)
                {
                    _count += 1;
                }
                else
                {
                    _count -= 1;
                }
                CheckCount();
            }
        }

        /// <summary>
        /// Same counting rule as the other identity flags.
        /// </summary>
        public bool IsSmilesChecked
        {
            get { return _isSmilesChecked; }
            set
            {
                SetProperty(ref _isSmilesChecked, value);
                if (_isSmilesChecked)
                {
                    _count += 1;
                }
                else
                {
                    _count -= 1;
                }
                CheckCount();
            }
        }

        /// <summary>
        /// Same counting rule as the other identity flags.
        /// </summary>
        public bool IsMolFileChecked
        {
            get { return _isMolFileChecked; }
            set
            {
                SetProperty(ref _isMolFileChecked, value);
                if (_isMolFileChecked)
                {
                    _count += 1;
                }
                else
                {
                    _count -= 1;
                }
                CheckCount();
            }
        }

        /// <summary>
        /// The metadata flags are plain notifying properties and do not touch _count or CheckCount.
        /// </summary>
        public bool IsDiscardMetadataChecked
        {
            get { return _isDiscardMetadataChecked; }
            set
            {
                SetProperty(ref _isDiscardMetadataChecked, value);
            }
        }
        public bool IsFillCMetadataChecked
        {
            get { return _isFillCMetadataChecked; }
            set
            {
                SetProperty(ref _isFillCMetadataChecked, value);
            }
        }

        #endregion

        /// <summary>
        /// Wired in the constructor to the parameterless UseDefaultValues, so it resets the bound
        /// values without writing the file.
        /// </summary>
        public DelegateCommand RestoreCommand
        {
            get; set;
        }
        #endregion
    }
}

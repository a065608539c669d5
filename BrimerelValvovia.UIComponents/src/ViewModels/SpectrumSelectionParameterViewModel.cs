using MvvmDialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using BaseDialogViewModel = Prism.Mvvm.BindableBase;
using Prism.Commands;
using BrimerelValvovia.LibrarySearch.SearchAlgorithms;
using BrimerelValvovia.UIComponents.Properties;

namespace BrimerelValvovia.UIComponents.ViewModels
{
    /// <summary>
    /// Dialog view model for spectrum selection options; the host closes the dialog when
    /// CloseTrigger becomes true and reads DialogResult, and IDataErrorInfo drives the minimum NL
    /// check.
    /// </summary>
    public class SpectrumSelectionParameterViewModel: BaseDialogViewModel, IModalDialogViewModel,  INotifyPropertyChanged, IDataErrorInfo
    {
        #region Fields

        /// <summary>
        /// The bool result of the dialog. 
        /// </summary>
        private bool? dialogResult;

        /// <summary>
        /// Determines whether to close the dialog
        /// </summary>
        private bool closeTrigger;

        /// <summary>
        /// The default flag for selecting best spectra
        /// </summary>
        private bool isBestSpectraSelected;

        /// <summary>
        /// The default flag for selecting spectrum for collision energy selected
        /// </summary>
        private bool isSpectrumForCollisionEnergySelected;

        /// <summary>
        /// The default flag for selecting intense spectra
        /// </summary>
        private bool isIntenseSpectraSelected;

        /// <summary>
        /// The default flag for selecting average spectra
        /// </summary>
        private bool isAverageSpectraSelected;

        /// <summary>
        /// store the the default minimum number of peaks (NL) at the default spectrum similarity threshold. 
        /// If NL presents in a pairwise spectrum comparison, a similarity score is computed from matches; 
        /// otherwise, the similarity is missing and the pairwise comparison is excluded from expanded result tree.
        /// </summary>
        private double minimumNL;

        /// <summary>
        /// Property value for PrecursorMass list box
        /// </summary>
        private List<string> precursorMassUnits;

        /// <summary>
        /// The precursor mass default selected unit
        /// </summary>
        private string selectedPrecursorToleranceUnit;

        /// <summary>
        /// The precursor mass current tolerance
        /// </summary>
        private double precursorTolerance;

        /// <summary>
        /// The flag used to determine whether average spectra is enabled or not
        /// </summary>
        private bool isAverageSpectraEnabled;

        /// <summary>
        /// Flag indicating whether the current minimum NL value failed validation
        /// </summary>
        private bool nlValidation;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether this instance is average spectra enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is average spectra enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsAverageSpectraEnabled { get { return isAverageSpectraEnabled; } set { SetProperty(ref isAverageSpectraEnabled, value); } }

        /// <summary>
        /// Gets or sets the selected tolerance unit.
        /// </summary>
        /// <value>
        /// The selected tolerance unit.
        /// </value>
        public string SelectedPrecursorToleranceUnit
        {
            get { return selectedPrecursorToleranceUnit; }
            set
            {
                SetProperty(ref selectedPrecursorToleranceUnit, value);
                // Changing the unit always resets the tolerance to that unit's default: 0.05 for
                // amu and 5 for mmu or ppm, so any value typed earlier is discarded.
                PrecursorTolerance = (selectedPrecursorToleranceUnit == "amu") ? 0.05 : 5;
            }
        }

        /// <summary>
        /// Gets or sets the precursor tolerance.
        /// </summary>
        /// <value>
        /// The precursor tolerance.
        /// </value>
        public double PrecursorTolerance { get { return precursorTolerance; } set { SetProperty(ref precursorTolerance, value); } }

        /// <summary>
        /// Gets or sets a PrecursorMass property value
        /// </summary>
        /// <value>
        /// PrecursorMass property values
        /// </value>
        public List<string> PrecursorMassUnits { get { return precursorMassUnits; } set { SetProperty(ref precursorMassUnits, value); } }

        /// <summary>
        /// Determines whether to close the dialog
        /// </summary>
        public bool CloseTrigger { get { return closeTrigger;  } set { SetProperty(ref closeTrigger, value); } }

        /// <summary>
        /// Gets or sets the dialog result
        /// </summary>
        public bool? DialogResult { get { return dialogResult; } set { dialogResult = value; } }

        /// <summary>
        /// Gets or sets whether best spectra are selected
        /// </summary>
        public bool IsBestSpectraSelected
        {
            get { return isBestSpectraSelected; }

            set
            {
                // Assigned with change notification, so the view is told when this flag is set
                // from code.
                SetProperty(ref isBestSpectraSelected, value);

                // Choosing best spectra forces intense on and average off; clearing it leaves the
                // other two flags unchanged.
                if(value)
                {
                    IsIntenseSpectraSelected = true;
                    IsAverageSpectraSelected = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether a spectrum per collision energy is selected
        /// </summary>
        public bool IsSpectrumForCollisionEnergySelected
        {
            get
            {
                return isSpectrumForCollisionEnergySelected;
            }
            set
            {
                // Plain assignment with no change notification.
                isSpectrumForCollisionEnergySelected = value;
            }
        }

        /// <summary>
        /// Gets or sets whether intense spectra are selected
        /// </summary>
        public bool IsIntenseSpectraSelected
        {
            get
            {
                return isIntenseSpectraSelected;
            }
            set
            {
                SetProperty(ref isIntenseSpectraSelected, value);
            }
        }

        /// <summary>
        /// Gets or sets whether average spectra are selected
        /// </summary>
        public bool IsAverageSpectraSelected
        {
            get
            {
                return isAverageSpectraSelected;
            }
            set
            {
                SetProperty(ref isAverageSpectraSelected, value);
            }
        }

        /// <summary>
        /// Gets or sets the minimum NL
        /// </summary>
        public double MinimumNL
        {
            get
            {
                return minimumNL;
            }
            set
            {
                // No change notification here; the range check runs only when the binding asks the
                // indexer for "MinimumNL".
                minimumNL = value;
            }
        }

        #endregion Properties

        #region Constructor
        public SpectrumSelectionParameterViewModel(bool isRecalibrateChecked) 
        {
            // Runs before the commands exist and before IsAverageSpectraEnabled is set, so nothing
            // set here may rely on them.
            InitializeParams();

            OkButtonCommand = new DelegateCommand(OnButtonClicked);
            CancelCommand = new DelegateCommand(HandleCancelCommand);

            // Averaging is offered only when recalibration is not checked.
            IsAverageSpectraEnabled = !isRecalibrateChecked;
        }
        #endregion Constructor

        /// <summary>
        /// Gets or sets the OK command
        /// </summary>
        public DelegateCommand OkButtonCommand { get; set; }

        /// <summary>
        /// Gets or sets the cancel command
        /// </summary>
        public DelegateCommand CancelCommand { get; set; }

        /// <summary>
        /// This method gets called when initializing the parameters.
        /// </summary>
        private void InitializeParams()
        {

            // Setting best spectra first already sets intense on and average off; the next lines
            // restate the same defaults.
            IsBestSpectraSelected = true;
            IsSpectrumForCollisionEnergySelected = false;
            IsAverageSpectraSelected = false;
            IsIntenseSpectraSelected = true;

            PrecursorMassUnits = new List<string>();
            PrecursorMassUnits.Add("amu");
            PrecursorMassUnits.Add("mmu");
            PrecursorMassUnits.Add("ppm");
        }

        /// <summary>
        /// This method gets called when OK Button is clicked
        /// </summary>
        private void OnButtonClicked()
        {
            // nlValidation holds the result of the last indexer check for MinimumNL, so OK is
            // refused while that value is out of range and the dialog stays open.
            if (!nlValidation)
            {
                DialogResult = true;
                CloseTrigger = true;
            }
            else
            {
                MessageBox.Show(Resources.NL_Validation_Message, Resources.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Handles the cancel command.
        /// </summary>
        private void HandleCancelCommand()
        {
            // Cancel closes without any validation.
            DialogResult = false;
            CloseTrigger = true;
        }

        /// <summary>
        /// Gets an error message indicating what is wrong with this object.
        /// </summary>
        /// <returns>An error message indicating what is wrong with this object. The default is an empty string ("").</returns>
        public string Error
        {
            // No object-level error is reported; validation is per property only.
            get { return string.Empty; }
        }

        /// <summary>
        /// Gets the error message for the property with the given name.
        /// </summary>
        /// <param name="columnName">Name of the property whose error message to get. In this case, it is NL values. </param>
        /// <returns> In all other cases, it returns null. </returns>
        public string this[string columnName]
        {
            get
            {
                double currentNL = 0;
                // Only MinimumNL is validated; every other property name yields null.
                if (columnName == "MinimumNL")
                {
                    currentNL = Convert.ToDouble(MinimumNL);
                    // Valid values are 0 or anything from 1 up to 10000000000. For example 0.5, -3
                    // and 2e10 are rejected, while 0, 1 and 250 pass. Each outcome also updates
                    // nlValidation, which the OK command reads.
                    if (currentNL < 1 && currentNL > 0) { nlValidation = true; return Resources.NL_Validation_Message;}
                    else if (currentNL > 10000000000) { nlValidation = true; return Resources.NL_Validation_Message;}
                    else if (currentNL < 0) { nlValidation = true; return Resources.NL_Validation_Message;}
                    // Reached only when no range check fails, which clears a rejection left by an
                    // earlier value.
                    nlValidation = false;
                    return null;
                }
                return null;
            }
        }
    }
}

/*
 * Backs a modal dialog that gathers compound list processing settings: formula or precursor mass,
 * adduct, polarity and charge. The constructor fills the adduct choices from
 * LibrarySearchDB.AdductFields and adds two fixed polarities. The OK and Cancel commands set
 * DialogResult first and then CloseTrigger, so the result is already stored when the close
 * notification goes out.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using MvvmDialogs;
using Prism.Commands;
using Prism.Mvvm;
using BrimerelValvovia.UIComponents.Classes;

namespace BrimerelValvovia.UIComponents.ViewModels
{
    public class CompoundListProcessingParamsViewModel :  BindableBase, IModalDialogViewModel
    {

        #region "Private Fields"

        /// <summary>
        /// Changed only through SetProperty, which raises a notification only when the value
        /// actually changes.
        /// </summary>
        private bool _closeTrigger;
        private ObservableCollection<string> _adducts;
        private ObservableCollection<string> _polarities;
        #endregion

        #region "Constructor"

        public CompoundListProcessingParamsViewModel()
        {
            var adductsList = LibrarySearchDB.AdductFields;

            Adducts = new ObservableCollection<string>();

            if (adductsList != null && adductsList.Length > 0)
            {
                foreach (var adduct in adductsList)
                {
                    Adducts.Add(adduct);
                }
                // The first adduct is preselected only if the source list has entries; otherwise
                // SelectedAdduct stays null.
                SelectedAdduct = Adducts.FirstOrDefault();                
            }

            // No polarity is preselected, so SelectedPolarity stays null until the user picks one.
            Polarities = new ObservableCollection<string>();
            Polarities.Add("+");
            Polarities.Add("-");

            OkButtonCommand = new DelegateCommand(HandleOKButtonClicked);
            CancelCommand = new DelegateCommand(HandleCancelCommand);
        }

        #endregion

        #region Bindable Properties

        public bool CloseTrigger
        {
            get { return _closeTrigger; }
            set { SetProperty(ref _closeTrigger, value); }
        }
        /// <summary>
        /// Raises no change notification; callers read it after the dialog closes.
        /// </summary>
        public bool? DialogResult { get; set; }
        
        public bool IsFormulaSelected { get; set; }
        
        public bool IsPrecursorMassSelected { get; set; }

        
        public string Formula { get; set; }

        public ObservableCollection<string> Adducts
        {
            get => _adducts;
            set
            {
                _adducts = value;
                OnPropertyChanged("Adducts");
            }
        }

        public ObservableCollection<string> Polarities
        {
            get => _polarities;
            set
            {
                _polarities = value;
                OnPropertyChanged("Polarities");
            }
        }       

        public string SelectedAdduct { get; set; }
        public string SelectedPolarity {get; set; }

        
        public int? Charge { get; set; }

        
        public double PrecursorMass { get; set; }

        public DelegateCommand OkButtonCommand { get; set; }
        public DelegateCommand CancelCommand { get; set; }
        
        #endregion
        
        #region "Private Methods"

        private void HandleOKButtonClicked()
        {
            // A null Charge converts to 0, so null, 0 and -1 are all rejected when formula mode is
            // on. The message box leaves the dialog open. Precursor mass mode skips this check.
            if (IsFormulaSelected && Convert.ToInt32(Charge) <= 0)
            {
                System.Windows.Forms.MessageBox.Show(Properties.Resources.NoCharge_Error, Properties.Resources.Title,System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }
            else
            {
                DialogResult = true;
                CloseTrigger = true;
            }
        }

        private void HandleCancelCommand()
        {
            DialogResult = false;
            CloseTrigger = true;
        }

        #endregion

    }
}

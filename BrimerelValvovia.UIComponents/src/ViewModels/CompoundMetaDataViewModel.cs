/*
 * Backs a settings form for filling compound metadata: whether ChemSpider is used, whether
 * existing data is overwritten, a charge value, and four ordered field choices. Every form value
 * is mirrored into one FillCompoundMetaDataParams object. The parameterless constructor resolves
 * the Prism event aggregator and subscribes to restore-defaults and save events. It then loads
 * that object's XML file, or applies defaults when the file is absent. Each selection setter
 * writes its enum value into a fixed slot of CompoundMetaDataListToUse and sends repeated keys to
 * UpdateDupicateFields, which can reassign other selections and so re-enter their setters.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Xml.Serialization;
using BrimerelValvovia.ElementalComposition.Enumerations;
using BrimerelValvovia.UIComponents.Classes;
using BrimerelValvovia.UIComponents.EventArguments;
using BrimerelValvovia.UIComponents.Events;
using CommonServiceLocator;

namespace BrimerelValvovia.UIComponents.ViewModels
{
    /// <summary>
    /// Derives from Prism's BindableBase, so each SetProperty call raises PropertyChanged only when
    /// the stored value changes. The extra logic in every setter below still runs on each
    /// assignment.
    /// </summary>
    public class CompoundMetaDataViewModel : BindableBase
    {
        #region Local Variables

        bool fillUsingChemSpider;
        bool fillUsingChemSpiderEnable;
        bool overWriteExistingData;
        IEventAggregator eventAggregator;
        /// <summary>
        /// Set only by the parameterless constructor and null under the int constructor.
        /// GetFillCompoundMetaDataParams checks it for null or empty before opening the file.
        /// </summary>
        readonly string saveFillUsingChemSpiderFilePath;
        /// <summary>
        /// Settings object that every property setter mirrors into and that
        /// SaveFillUsingChemSpiderSettings serializes. Its CompoundMetaDataListToUse array holds
        /// one int per field slot, indexed 0 to 3 by the four selection properties.
        /// </summary>
        FillCompoundMetaDataParams fillCompoundMetadataParams;
        /// <summary>
        /// Backing fields of the four ordered field choices. Each pairs an enum value with its
        /// display text, and an NA key with empty text marks an unused slot.
        /// </summary>
        KeyValuePair<CompoundMetadata, string> selectedCompoundMetadataList1;
        KeyValuePair<CompoundMetadata, string> selectedCompoundMetadataList2;
        KeyValuePair<CompoundMetadata, string> selectedCompoundMetadataList3;
        KeyValuePair<CompoundMetadata, string> selectedCompoundMetadatList4;
        Dictionary<CompoundMetadata, string> compoundMetadataList;
        Dictionary<CompoundMetadata, string> compoundMetadataList1;
        bool nointernetAccess;
        int charge;
        #endregion

        #region Commands 

        /// <summary>
        /// Runs RestoreDefaultValues, the same reset that the restore event triggers.
        /// </summary>
        public DelegateCommand RestoreDefaultValuesCommand { get; set; }
        #endregion 
        
        #region Constructor 

        /// <summary>
        /// The file path is fetched before GetFillCompoundMetaDataParams runs, because that method
        /// reads it to decide between loading the saved file and applying defaults.
        /// </summary>
        public CompoundMetaDataViewModel() 
        {
            fillCompoundMetadataParams = new FillCompoundMetaDataParams();

            // Both subscriptions are made only when the locator returns an aggregator; without
            // one, neither restore nor save events reach this instance.
            eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            if (eventAggregator != null)
            {
                eventAggregator.GetEvent<RestoreDefaultOptionsEvent>().Subscribe(RestoreDefaultValuesExecute);
                eventAggregator.GetEvent<SaveOptionsEvent>().Subscribe(SaveFillUsingChemSpiderSettings);
            }

            saveFillUsingChemSpiderFilePath = fillCompoundMetadataParams.GetFillCompoundMetaParamsFilePath() ;
            RestoreDefaultValuesCommand = new DelegateCommand(RestoreDefaultValues);
            GetFillCompoundMetaDataParams();        
        }

        /// <summary>
        /// Builds only the params object and the command: no subscriptions, no file path and no
        /// load. Selections, lists and flags keep their default values until
        /// RestoreDefaultValuesCommand runs, which works without the aggregator.
        /// </summary>
        public CompoundMetaDataViewModel(int i)
        {
            fillCompoundMetadataParams = new FillCompoundMetaDataParams();
            RestoreDefaultValuesCommand = new DelegateCommand(RestoreDefaultValues);            
        }
        #endregion

        #region Public Properties
       
        public bool NoInternetAccess
        {
            get { return nointernetAccess; }
            set { SetProperty(ref nointernetAccess, value); }
        }

        public int Charge
        {
            get { return charge; }
            set
            {
                // Zero is treated as unset: assigning 0 stores and shows 10, so this setter never
                // leaves a charge of 0 in the view or the params object.
                if (value == 0)
                {
                    SetProperty(ref charge, 10);
                    fillCompoundMetadataParams.Charge = 10;
                    return;
                }
                SetProperty(ref charge, value);
                // Charge already equals value here, because SetProperty has just stored it.
                fillCompoundMetadataParams.Charge = Charge;
            }
        }

        public Dictionary<CompoundMetadata, string> CompoundMetadataList
        {
            get { return compoundMetadataList; }
            set { SetProperty(ref compoundMetadataList, value); }
        }

        public Dictionary<CompoundMetadata, string> CompoundMetadataList1
        {
            get { return compoundMetadataList1; }
            set { SetProperty(ref compoundMetadataList1, value); }
        }

        public KeyValuePair <CompoundMetadata,string> SelectedCompoundMetaList1
        {
            get { return selectedCompoundMetadataList1; }
            set 
            {
                SetProperty (ref selectedCompoundMetadataList1, value);
                // Pattern shared by all four selection setters. The view-model value is stored
                // first, then params slot 0 is updated. A key already present in any slot, this
                // one included, goes to UpdateDupicateFields, which writes the slot itself, hence
                // the early return. An NA key writes NA's int into the slot.
                if (selectedCompoundMetadataList1.Key != CompoundMetadata.NA)
                {
                    if (fillCompoundMetadataParams.CompoundMetaDataListToUse.Contains((int)selectedCompoundMetadataList1.Key))
                    {
                        UpdateDupicateFields(0,SelectedCompoundMetaList1.Key);
                        return;
                    }
                    fillCompoundMetadataParams.CompoundMetaDataListToUse[0] = (int)selectedCompoundMetadataList1.Key;
                }
                else
                {
                    fillCompoundMetadataParams.CompoundMetaDataListToUse[0] = (int)CompoundMetadata.NA;
                }
            }
        }
        public KeyValuePair<CompoundMetadata, string> SelectedCompoundMetaList2
        {
            get { return selectedCompoundMetadataList2; }
            set
            {
                SetProperty(ref selectedCompoundMetadataList2, value);
                if (selectedCompoundMetadataList2.Key != CompoundMetadata.NA)
                {
                    if (fillCompoundMetadataParams.CompoundMetaDataListToUse.Contains((int)selectedCompoundMetadataList2.Key))
                    {
                        UpdateDupicateFields(1, SelectedCompoundMetaList2.Key);
                        return;
                    }
                    // Reached only when the key is in no slot yet, so a direct write cannot create
                    // a repeat.
                    fillCompoundMetadataParams.CompoundMetaDataListToUse[1] = (int)selectedCompoundMetadataList2.Key;
                }
                else
                {
                    fillCompoundMetadataParams.CompoundMetaDataListToUse[1] = (int)CompoundMetadata.NA;
                }
            }
        }

        public KeyValuePair<CompoundMetadata, string> SelectedCompoundMetaList3
        {
            get { return selectedCompoundMetadataList3; }
            set
            {
                SetProperty(ref selectedCompoundMetadataList3, value);
                if (selectedCompoundMetadataList3.Key != CompoundMetadata.NA)
                {
                    if (fillCompoundMetadataParams.CompoundMetaDataListToUse.Contains((int)selectedCompoundMetadataList3.Key))
                    {
                        UpdateDupicateFields(2, SelectedCompoundMetaList3.Key);
                        return;
                    }
                    fillCompoundMetadataParams.CompoundMetaDataListToUse[2] = (int)selectedCompoundMetadataList3.Key;
                }
                else
                {
                    fillCompoundMetadataParams.CompoundMetaDataListToUse[2] = (int)CompoundMetadata.NA;
                }
            }
        }

        public KeyValuePair<CompoundMetadata, string> SelectedCompoundMetaList4
        {
            get { return selectedCompoundMetadatList4; }
            set
            {
                SetProperty(ref selectedCompoundMetadatList4, value);
                if (selectedCompoundMetadatList4.Key != CompoundMetadata.NA)
                {
                    if (fillCompoundMetadataParams.CompoundMetaDataListToUse.Contains((int)selectedCompoundMetadatList4.Key))
                    {
                        UpdateDupicateFields(3, SelectedCompoundMetaList4.Key);
                        return;
                    }
                    fillCompoundMetadataParams.CompoundMetaDataListToUse[3] = (int)selectedCompoundMetadatList4.Key;
                }
                else
                {
                    fillCompoundMetadataParams.CompoundMetaDataListToUse[3] = (int)CompoundMetadata.NA;
                }
            }
        }

        /// <summary>
        /// Copies the flag into the params object; both branches just store the bool.
        /// </summary>
        public bool FillUsingChemSpider
        {
            get { return fillUsingChemSpider; }
            set
            {
                SetProperty(ref fillUsingChemSpider, value);
                if (FillUsingChemSpider)
                {
                    fillCompoundMetadataParams.FillUsingChemSpider = true;
                }
                else
                {
                    fillCompoundMetadataParams.FillUsingChemSpider = false;
                }
            }
        }

        /// <summary>
        /// Also drives NoInternetAccess as its inverse, so disabling the option shows the
        /// no-internet state and enabling it clears that state.
        /// </summary>
        public bool FillUsingChemSpiderEnable
        {
            get { return fillUsingChemSpiderEnable; }
            set
            {
                SetProperty(ref fillUsingChemSpiderEnable, value);
                fillCompoundMetadataParams.FillUsingChemSpiderEnable = FillUsingChemSpiderEnable;
                if (FillUsingChemSpiderEnable)
                {
                    NoInternetAccess = false;
                }
                else
                {
                    NoInternetAccess = true;
                }
            }
        }

        public bool OverWriteExistingData
        {
            get { return overWriteExistingData; }
            set
            {
                SetProperty(ref overWriteExistingData, value);
                // Mirrored so the saved file records the current choice.
                fillCompoundMetadataParams.OverWriteExistingData = OverWriteExistingData;
            }
        }
        #endregion

        #region Private Help Methods
        /// <summary>
        /// Resolves a selection whose key already sits in some slot. duplicateFieldIndex is the
        /// first slot holding the key, found before the new value is written.
        /// </summary>
        private void UpdateDupicateFields(int index,CompoundMetadata slectedCompoundKey)
        {
            int duplicateFieldIndex = Array.IndexOf(fillCompoundMetadataParams.CompoundMetaDataListToUse, (int)slectedCompoundKey);
            // First branch: the earlier copy is in slot 0 and the change came from another slot.
            // The changed slot keeps the key, and slot 0 moves to the first value in 0 to 3 that
            // no slot holds. The first selection is set to the member the switch pairs with that
            // value.
            if (duplicateFieldIndex == 0 && index != 0)
            {              
                fillCompoundMetadataParams.CompoundMetaDataListToUse[index] = (int)slectedCompoundKey;
                // If every value from 0 to 3 is already present, no case runs and slot 0 keeps its
                // previous value.
                for (int i = 0; i < 4; i++)
                {
                    if (!fillCompoundMetadataParams.CompoundMetaDataListToUse.Contains(i))
                    {
                        switch (i)
                        {
                            case 0:
                                // Assigning SelectedCompoundMetaList1 re-enters its setter, which
                                // may write slot 0 itself. The write after the switch then sets
                                // slot 0 to i either way.
                                SelectedCompoundMetaList1 = new KeyValuePair<CompoundMetadata, string>(CompoundMetadata.Description, CompoundMetadata.Description.GetDescription());
                                break;
                            case 1:
                                SelectedCompoundMetaList1 = new KeyValuePair<CompoundMetadata, string>(CompoundMetadata.FormulaMoiety, CompoundMetadata.FormulaMoiety.GetDescription());
                                break;
                            case 2:
                                SelectedCompoundMetaList1 = new KeyValuePair<CompoundMetadata, string>(CompoundMetadata.FormulaWeight, CompoundMetadata.FormulaWeight.GetDescription());
                                break;
                            case 3:
                                SelectedCompoundMetaList1 = new KeyValuePair<CompoundMetadata, string>(CompoundMetadata.MonoisotopicMass, CompoundMetadata.MonoisotopicMass.GetDescription());
                                break;
                        }
                        fillCompoundMetadataParams.CompoundMetaDataListToUse[0] =i ;
                        return;
                    }
                }                                               
            }
            else
            {
                // Second branch: the slot takes the key. If the key now occurs more than once, the
                // selection at its first occurrence is blanked to NA, re-entering that setter,
                // which writes NA's int into that slot. The slot is then overwritten with 4.
                fillCompoundMetadataParams.CompoundMetaDataListToUse[index] = (int)slectedCompoundKey;
                if (fillCompoundMetadataParams.CompoundMetaDataListToUse.Where(x => x.Equals((int)slectedCompoundKey)).Count() > 1)
                {
                    // Example: the slots hold Description, FormulaMoiety, FormulaWeight,
                    // MonoisotopicMass, and the fourth selection becomes FormulaWeight.
                    // duplicateFieldIndex is 2 and slot 3 takes FormulaWeight, making the count 2.
                    // The third selection is set to NA and slot 2 to 4. A first occurrence in slot
                    // 0 has no case, so only the array write applies.
                    switch (duplicateFieldIndex)
                    {
                        case 1:
                            SelectedCompoundMetaList2 = new KeyValuePair<CompoundMetadata, string>(CompoundMetadata.NA, string.Empty);
                            break;
                        case 2:
                            SelectedCompoundMetaList3 = new KeyValuePair<CompoundMetadata, string>(CompoundMetadata.NA, string.Empty);
                            break;
                        case 3:
                            SelectedCompoundMetaList4 = new KeyValuePair<CompoundMetadata, string>(CompoundMetadata.NA, string.Empty);
                            break;
                    }
                    fillCompoundMetadataParams.CompoundMetaDataListToUse[duplicateFieldIndex] =4 ;
                }
            }
        }

        /// <summary>
        /// GetIsNetworkAvailable reports whether any network connection is up, so true does not
        /// prove that the internet or ChemSpider can be reached.
        /// </summary>
        bool IsInterNetAvailable()
        {
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                return true;
            }
            return false;
        }

        #region EventHandlers

        /// <summary>
        /// Handler for RestoreDefaultOptionsEvent; the int payload is ignored.
        /// </summary>
        void RestoreDefaultValuesExecute(int param)
        {          
           RestoreDefaultValues();
        }

        /// <summary>
        /// Shared by the restore event and RestoreDefaultValuesCommand. The option flags are reset
        /// first, then the lists, selections and Charge.
        /// </summary>
        void RestoreDefaultValues()
        {
            InitializeValues();
            InitalizeDefaultCompoundMetaDataValues();
        }

        void SaveFillUsingChemSpiderSettings(SaveDefaultValuesArgs param)
        {
            // Unsubscribing before writing means this instance saves on the first SaveOptionsEvent
            // only and ignores later ones. FileMode.Create replaces any existing file with the XML
            // form of the current params object.
            eventAggregator.GetEvent<SaveOptionsEvent>().Unsubscribe(SaveFillUsingChemSpiderSettings);
            FileInfo fileInfo = new FileInfo(saveFillUsingChemSpiderFilePath);
            using (Stream stream = fileInfo.Open(FileMode.Create, FileAccess.Write))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(FillCompoundMetaDataParams));
                xmlSerializer.Serialize(stream, fillCompoundMetadataParams);
            }
        }
        #endregion

        #region Update Form Values

        /// <summary>
        /// Sets the flags from current connectivity. With a network, both ChemSpider flags are on.
        /// Without one, both are off, and the Enable setter sets NoInternetAccess to true.
        /// OverWriteExistingData is set to true in both cases.
        /// </summary>
        void InitializeValues()
        {
            if(IsInterNetAvailable())
            {
                // The FillUsingChemSpiderEnable setter below sets this to false as well.
                NoInternetAccess= false;
                FillUsingChemSpider = true;
                FillUsingChemSpiderEnable = true;
                  
            }
            else
            {
                FillUsingChemSpider = false;
                FillUsingChemSpiderEnable = false;
            }            
            OverWriteExistingData = true;
        }

        /// <summary>
        /// Loads saved settings when the file exists and applies defaults otherwise. The
        /// deserialized object is a local whose name differs from the field only in letter case;
        /// its values are copied into the field one by one, not swapped in.
        /// </summary>
        void GetFillCompoundMetaDataParams()
        {
            bool networkStatus = IsInterNetAvailable();
            if (!string.IsNullOrEmpty(saveFillUsingChemSpiderFilePath) && File.Exists(saveFillUsingChemSpiderFilePath))
            {
                FileInfo fileInfo = new FileInfo(saveFillUsingChemSpiderFilePath);
                using (Stream stream = fileInfo.Open(FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(FillCompoundMetaDataParams));
                    FillCompoundMetaDataParams fillCompoundMetaDataParams = (FillCompoundMetaDataParams)xmlSerializer.Deserialize(stream);

                    // Offline, the saved ChemSpider choice is ignored and offline defaults apply.
                    // The OverWriteExistingData that InitializeValues sets is then replaced by the
                    // saved value.
                    if (networkStatus)
                    {
                        FillUsingChemSpiderEnable = true;
                        FillUsingChemSpider = fillCompoundMetaDataParams.FillUsingChemSpider;
                    }
                    else
                    {
                        InitializeValues();
                    }

                    OverWriteExistingData = fillCompoundMetaDataParams.OverWriteExistingData;
                    // When five entries all equal 4, the saved slots are replaced by 0 to 4 before
                    // use.
                    if (fillCompoundMetaDataParams.CompoundMetaDataListToUse.Where(x => x.Equals(4)).Count() == 5)
                    {
                        fillCompoundMetaDataParams.CompoundMetaDataListToUse = new int[] { 0, 1, 2, 3, 4 };
                    }
                    // The field now refers to the deserialized array itself, not a copy. The saved
                    // charge is stored before the int overload reads it back through the Charge
                    // setter, where a saved 0 becomes 10.
                    fillCompoundMetadataParams.CompoundMetaDataListToUse = fillCompoundMetaDataParams.CompoundMetaDataListToUse;
                    fillCompoundMetadataParams.Charge = fillCompoundMetaDataParams.Charge;
                    InitalizeDefaultCompoundMetaDataValues(0);
                }
            }
            else
            {
                InitializeValues();
                InitalizeDefaultCompoundMetaDataValues();
            }
        }
        /// <summary>
        /// Default path: rebuilds both choice lists, then selects Description, FormulaMoiety,
        /// FormulaWeight and MonoisotopicMass in order. Each assignment runs the setter's duplicate
        /// check against whatever the slots held before, so the explicit slot writes afterwards are
        /// what fix the final slot contents.
        /// </summary>
        void InitalizeDefaultCompoundMetaDataValues()
        {
            CompoundMetadataList = new Dictionary<CompoundMetadata, string>()
            {
                { CompoundMetadata.Description, CompoundMetadata.Description.GetDescription()},
                { CompoundMetadata.FormulaMoiety, CompoundMetadata.FormulaMoiety.GetDescription()},
                { CompoundMetadata.FormulaWeight, CompoundMetadata.FormulaWeight.GetDescription()},
                { CompoundMetadata.MonoisotopicMass, CompoundMetadata.MonoisotopicMass.GetDescription()}
            };
           
                // Same four entries plus NA with empty text, the pair the selection setters treat
                // as an unused slot.
                CompoundMetadataList1 = new Dictionary<CompoundMetadata, string>()
                {
                    { CompoundMetadata.Description, CompoundMetadata.Description.GetDescription()},
                    { CompoundMetadata.FormulaMoiety, CompoundMetadata.FormulaMoiety.GetDescription()},
                    { CompoundMetadata.FormulaWeight, CompoundMetadata.FormulaWeight.GetDescription()},
                    { CompoundMetadata.MonoisotopicMass, CompoundMetadata.MonoisotopicMass.GetDescription()},
                    { CompoundMetadata.NA, string.Empty}
                };


            SelectedCompoundMetaList1 = new KeyValuePair<CompoundMetadata, string>(CompoundMetadata.Description, CompoundMetadata.Description.GetDescription());
            SelectedCompoundMetaList2 = new KeyValuePair<CompoundMetadata, string>(CompoundMetadata.FormulaMoiety, CompoundMetadata.FormulaMoiety.GetDescription());              
            SelectedCompoundMetaList3 = new KeyValuePair<CompoundMetadata, string>(CompoundMetadata.FormulaWeight, CompoundMetadata.FormulaWeight.GetDescription());
            SelectedCompoundMetaList4 = new KeyValuePair<CompoundMetadata, string>(CompoundMetadata.MonoisotopicMass, CompoundMetadata.MonoisotopicMass.GetDescription());

            // Written after the selections, so any slot changes made by the setters' duplicate
            // handling are overwritten. Only slots 0 to 3 are set.
            fillCompoundMetadataParams.CompoundMetaDataListToUse[0] = (int)CompoundMetadata.Description; ;
            fillCompoundMetadataParams.CompoundMetaDataListToUse[1] = (int)CompoundMetadata.FormulaMoiety ;
            fillCompoundMetadataParams.CompoundMetaDataListToUse[2] = (int)CompoundMetadata.FormulaWeight;
            fillCompoundMetadataParams.CompoundMetaDataListToUse[3] = (int)CompoundMetadata.MonoisotopicMass;

            // Goes through the setter, so the params object receives 10 too.
            Charge = 10;
        }

        /// <summary>
        /// Restores from the params object: rebuilds the lists, applies the saved charge, then maps
        /// slots 0 to 3 back to selections. The int argument is unused and only selects this
        /// overload.
        /// </summary>
        void InitalizeDefaultCompoundMetaDataValues(int k)
        {
            CompoundMetadataList = new Dictionary<CompoundMetadata, string>()
            {
                { CompoundMetadata.Description, CompoundMetadata.Description.GetDescription()},
                { CompoundMetadata.FormulaMoiety, CompoundMetadata.FormulaMoiety.GetDescription()},
                { CompoundMetadata.FormulaWeight, CompoundMetadata.FormulaWeight.GetDescription()},
                { CompoundMetadata.MonoisotopicMass, CompoundMetadata.MonoisotopicMass.GetDescription()}
            };

            CompoundMetadataList1 = new Dictionary<CompoundMetadata, string>()
                {
                    { CompoundMetadata.Description, CompoundMetadata.Description.GetDescription()},
                    { CompoundMetadata.FormulaMoiety, CompoundMetadata.FormulaMoiety.GetDescription()},
                    { CompoundMetadata.FormulaWeight, CompoundMetadata.FormulaWeight.GetDescription()},
                    { CompoundMetadata.MonoisotopicMass, CompoundMetadata.MonoisotopicMass.GetDescription()},
                    { CompoundMetadata.NA, string.Empty}
                };
            Charge = fillCompoundMetadataParams.Charge;
            // Each setter checks against an array that already holds its value. A key found only
            // in its own slot is rewritten unchanged, while a key saved in two slots goes through
            // the duplicate handling.
            SelectedCompoundMetaList1 = SelectCompoundMetaData(fillCompoundMetadataParams.CompoundMetaDataListToUse[0]);
            SelectedCompoundMetaList2 = SelectCompoundMetaData(fillCompoundMetadataParams.CompoundMetaDataListToUse[1]);
            SelectedCompoundMetaList3 = SelectCompoundMetaData(fillCompoundMetadataParams.CompoundMetaDataListToUse[2]);
            SelectedCompoundMetaList4 = SelectCompoundMetaData(fillCompoundMetadataParams.CompoundMetaDataListToUse[3]);
        }

        /// <summary>
        /// Maps a stored slot int back to a selection pair; NA yields empty text. Any other int
        /// falls to default, a pair whose Key is the enum's zero value and whose Value is null.
        /// </summary>
        KeyValuePair<CompoundMetadata, string> SelectCompoundMetaData(int compoundListToUse)
        {
            switch ((CompoundMetadata)compoundListToUse)
            {
                case CompoundMetadata.NA:
                    return new KeyValuePair<CompoundMetadata, string>(CompoundMetadata.NA, string.Empty);

                case CompoundMetadata.Description:
                    return new KeyValuePair<CompoundMetadata, string>(CompoundMetadata.Description, CompoundMetadata.Description.GetDescription());

                case CompoundMetadata.FormulaMoiety:
                    return new KeyValuePair<CompoundMetadata, string>(CompoundMetadata.FormulaMoiety, CompoundMetadata.FormulaMoiety.GetDescription());

                case CompoundMetadata.FormulaWeight:
                    return new KeyValuePair<CompoundMetadata, string>(CompoundMetadata.FormulaWeight, CompoundMetadata.FormulaWeight.GetDescription());

                case CompoundMetadata.MonoisotopicMass:
                    return new KeyValuePair<CompoundMetadata, string>(CompoundMetadata.MonoisotopicMass, CompoundMetadata.MonoisotopicMass.GetDescription());
                default: return new KeyValuePair<CompoundMetadata, string>();
            }
        }


        #endregion
        #endregion
        
    }
}

/*
 * Backs a settings view where the user picks an adduct, a polarity, a charge and up to five
 * compound lists, and keeps those choices in an IDatabaseFieldsMapParams object that is loaded
 * from and saved to an XML file. Every selection setter except Charge writes its enum key as an
 * int into that object at once; Charge is copied only when saving. The constructor builds the
 * option dictionaries and defaults first, then loads the saved file if one exists, then pushes the
 * stored values back into the bound properties. The five compound-list slots share one int array
 * and hold no repeats: choosing a list that another slot already holds clears that other slot. Two
 * Prism events start the save and the restore of defaults.
 */
using CommonServiceLocator;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using BrimerelValvovia.ElementalComposition.Enumerations;
using BrimerelValvovia.UIComponents.Classes;
using BrimerelValvovia.UIComponents.EventArguments;
using BrimerelValvovia.UIComponents.Events;
using BrimerelValvovia.UIComponents.Interface;

namespace BrimerelValvovia.UIComponents.ViewModels
{
    using Enumerations = BrimerelValvovia.ElementalComposition.Enumerations;

    public class DatabaseFieldsMapViewModel : BindableBase
    {
        private Dictionary<Adducts, string> adducts;
        private KeyValuePair<Adducts, string> selectedAdduct;

        private Dictionary<Polarity, string> polarity;
        private KeyValuePair<Polarity, string> selectedPolarity;

        /// <summary>
        /// Starts at 1, is reset to 1 whenever the params hold no charge, and reaches the params
        /// only when settings are saved.
        /// </summary>
        private int charge = 1;

        private IEventAggregator eventAggregator;
        /// <summary>
        /// Holds every selection as ints; it is created in the constructor and replaced by the
        /// deserialized object when a saved file exists, so the setters always write into whichever
        /// instance is current.
        /// </summary>
        private IDatabaseFieldsMapParams defaultFieldsMapParams;
        /// <summary>
        /// Set once from the params built in the constructor, before any file is loaded; both
        /// loading and saving use this path.
        /// </summary>
        private readonly string savedDatabaseFieldsMapFilePath;

        /// <summary>
        /// Slot n mirrors index n-1 of CompoundListToUse.
        /// </summary>
        private KeyValuePair<CompoundList, string> selectedCompoundList1;
        private KeyValuePair<CompoundList, string> selectedCompoundList2;
        private KeyValuePair<CompoundList, string> selectedCompoundList3;
        private KeyValuePair<CompoundList, string> selectedCompoundList4;
        private KeyValuePair<CompoundList, string> selectedCompoundList5;

        private Dictionary<CompoundList, string> compoundLists;

        public DatabaseFieldsMapViewModel()
        {
            // Must exist before the initializer runs, because the selection setters it calls write
            // into this object.
            defaultFieldsMapParams = new DatabaseFieldsMapParams();

            // Fills the dictionaries, sets every selection to its default and gives
            // CompoundListToUse a fresh five-entry array.
            InitializeAdductsAndPolarityAndCompoundLists();

            // Read from the newly built params, so the file location does not depend on anything
            // loaded from the file.
            savedDatabaseFieldsMapFilePath = defaultFieldsMapParams.GetDefaultMapOptionsFilePath();

            eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();

            // Without an aggregator the properties still work, but no save or restore request ever
            // reaches this instance.
            if (eventAggregator != null)
            {
                // SaveOptionsEvent writes the file; RestoreDefaultOptionsEvent resets the
                // selections in memory.
                eventAggregator.GetEvent<SaveOptionsEvent>().Subscribe(SaveDefaultFieldsMapSettings);
                eventAggregator.GetEvent<RestoreDefaultOptionsEvent>().Subscribe(ExecuteRestoreAll);
            }

            // Loading may replace defaultFieldsMapParams, and the next call copies its stored
            // values into the bound properties; when no file exists the defaults are applied twice
            // with the same result.
            GetDefaultFieldsMapParameters();
            InitializeDefaultValues(0);
        }

        /// <summary>
        /// Property to hold Adducts collection enumeration
        /// </summary>
        public KeyValuePair<Adducts, string> SelectedAdduct
        {
            get
            {
                return selectedAdduct;
            }
            set
            {
                SetProperty(ref selectedAdduct, value);
                // Written straight away, so the params always match the visible adduct.
                defaultFieldsMapParams.AdductToUse = (int)SelectedAdduct.Key;
            }
        }

        /// <summary>
        /// Property to return dictionary of Adduct collections enumeration
        /// </summary>
        public Dictionary<Adducts, string> Adducts
        {
            get
            {
                return adducts;
            }
            set
            {
                SetProperty(ref adducts, value);
            }
        }

        /// <summary>
        /// Property to return dictionary of Polarity collections enumeration
        /// </summary>
        public Dictionary<Polarity, string> Polarity
        {
            get
            {
                return polarity;
            }
            set
            {
                SetProperty(ref polarity, value);
            }
        }

        public KeyValuePair<Polarity, string> SelectedPolarity
        {
            get
            {
                return selectedPolarity;
            }
            set
            {
                SetProperty(ref selectedPolarity, value);
                // Written straight away, so the params always match the visible polarity.
                defaultFieldsMapParams.PolarityToUse = (int)SelectedPolarity.Key;
            }
        }

        public int Charge
        {
            get
            {
                return charge;
            }
            set
            {
                // Unlike the other selections, the charge is not written into the params here;
                // SaveDefaultFieldsMapSettings does that before serializing.
                SetProperty(ref charge, value);
            }
        }

        public Dictionary<CompoundList, string> CompoundList
        {
            get
            {
                return compoundLists;
            }
            set
            {
                SetProperty(ref compoundLists, value);
            }
        }

        public KeyValuePair<CompoundList, string> SelectedCompoundList1
        {
            get
            {
                return selectedCompoundList1;
            }
            set
            {
                SetProperty(ref selectedCompoundList1, value);

                // NONE zeroes this slot in CompoundListToUse, so clearing a slot in the UI also
                // removes its key from the saved array.
                if (SelectedCompoundList1.Key != Enumerations.CompoundList.NONE)
                {
                    // Contains is true both when another slot holds this key and when this slot
                    // already holds it, as happens on load; UpdateDuplicateFields handles both
                    // cases.
                    if (defaultFieldsMapParams.CompoundListToUse.Contains((int)SelectedCompoundList1.Key))
                    {
                        UpdateDuplicateFields(0, SelectedCompoundList1.Key);
                    }
                    else
                    {
                        // The key is held by no slot, so it goes straight into index 0.
                        defaultFieldsMapParams.CompoundListToUse[0] = (int)SelectedCompoundList1.Key;
                    }
                }
                else if (defaultFieldsMapParams.CompoundListToUse != null)
                {
                    // Guarded because the initializer sets the slots to NONE before it assigns the
                    // array.
                    defaultFieldsMapParams.CompoundListToUse[0] = 0;
                }
            }
        }

        public KeyValuePair<CompoundList, string> SelectedCompoundList2
        {
            get
            {
                return selectedCompoundList2;
            }
            set
            {
                SetProperty(ref selectedCompoundList2, value);

                // Same scheme as slot 1, on index 1.
                if (SelectedCompoundList2.Key != Enumerations.CompoundList.NONE)
                {
                    if (defaultFieldsMapParams.CompoundListToUse.Contains((int)SelectedCompoundList2.Key))
                    {
                        UpdateDuplicateFields(1, SelectedCompoundList2.Key);
                    }
                    else
                    {
                        defaultFieldsMapParams.CompoundListToUse[1] = (int)SelectedCompoundList2.Key;
                    }
                }
                else if (defaultFieldsMapParams.CompoundListToUse != null)
                {
                    defaultFieldsMapParams.CompoundListToUse[1] = 0;
                }
            }
        }

        public KeyValuePair<CompoundList, string> SelectedCompoundList3
        {
            get
            {
                return selectedCompoundList3;
            }
            set
            {
                SetProperty(ref selectedCompoundList3, value);

                // Same scheme as slot 1, on index 2.
                if (SelectedCompoundList3.Key != Enumerations.CompoundList.NONE)
                {
                    if (defaultFieldsMapParams.CompoundListToUse.Contains((int)SelectedCompoundList3.Key))
                    {
                        UpdateDuplicateFields(2, SelectedCompoundList3.Key);
                    }
                    else
                    {
                        defaultFieldsMapParams.CompoundListToUse[2] = (int)SelectedCompoundList3.Key;
                    }
                }
                else if (defaultFieldsMapParams.CompoundListToUse != null)
                {
                    defaultFieldsMapParams.CompoundListToUse[2] = 0;
                }
            }
        }

        public KeyValuePair<CompoundList, string> SelectedCompoundList4
        {
            get
            {
                return selectedCompoundList4;
            }
            set
            {
                {
                    SetProperty(ref selectedCompoundList4, value);
                    // Tests the backing field instead of the property; both hold the value
                    // SetProperty just stored.
                    if (selectedCompoundList4.Key != Enumerations.CompoundList.NONE)
                    {
                        if (defaultFieldsMapParams.CompoundListToUse.Contains((int)SelectedCompoundList4.Key))
                        {
                            UpdateDuplicateFields(3, SelectedCompoundList4.Key);
                        }
                        else
                        {
                            defaultFieldsMapParams.CompoundListToUse[3] = (int)selectedCompoundList4.Key;
                        }
                    }
                    else if (defaultFieldsMapParams.CompoundListToUse != null)
                    {
                        defaultFieldsMapParams.CompoundListToUse[3] = 0;
                    }
                }
            }
        }

        public KeyValuePair<CompoundList, string> SelectedCompoundList5
        {
            get
            {
                return selectedCompoundList5;
            }
            set
            {
                SetProperty(ref selectedCompoundList5, value);

                // Same scheme as slot 1, on index 4.
                if (SelectedCompoundList5.Key != Enumerations.CompoundList.NONE)
                {
                    if (defaultFieldsMapParams.CompoundListToUse.Contains((int)SelectedCompoundList5.Key))
                    {
                        UpdateDuplicateFields(4, SelectedCompoundList5.Key);
                    }
                    else
                    {
                        defaultFieldsMapParams.CompoundListToUse[4] = (int)SelectedCompoundList5.Key;
                    }
                }
                else if (defaultFieldsMapParams.CompoundListToUse != null)
                {
                    defaultFieldsMapParams.CompoundListToUse[4] = 0;
                }
            }
        }

        /// <summary>
        /// Moves a compound list into the slot at index and clears whichever slot held it before,
        /// so each list appears in at most one slot. With the array [K,0,0,0,0] and K chosen for
        /// slot 3, i is 0, the write gives [K,0,K,0,0], the count is 2, so slot 1 is set to NONE,
        /// whose setter zeroes index 0, leaving [0,0,K,0,0].
        /// </summary>
        private void UpdateDuplicateFields(int index, Enumerations.CompoundList selectedCompoundKey)
        {
            // Looked up before the write below, so i is the first slot that held the key; when i
            // equals index the count stays 1 and nothing is cleared.
            int i = Array.IndexOf(defaultFieldsMapParams.CompoundListToUse, (int)selectedCompoundKey);
            defaultFieldsMapParams.CompoundListToUse[index] = (int)selectedCompoundKey;
            if (defaultFieldsMapParams.CompoundListToUse.Where(x => x.Equals((int)selectedCompoundKey)).Count() > 1)
            {
                // Clearing goes through the property setters rather than the array, so the bound
                // selection in the view also changes to NONE and the setter zeroes the array
                // entry.
                switch (i)
                {
                    case 0:
                        SelectedCompoundList1 = new KeyValuePair<CompoundList, string>(Enumerations.CompoundList.NONE, string.Empty);
                        break;
                    case 1:
                        SelectedCompoundList2 = new KeyValuePair<CompoundList, string>(Enumerations.CompoundList.NONE, string.Empty);
                        break;
                    case 2:
                        SelectedCompoundList3 = new KeyValuePair<CompoundList, string>(Enumerations.CompoundList.NONE, string.Empty);
                        break;
                    case 3:
                        SelectedCompoundList4 = new KeyValuePair<CompoundList, string>(Enumerations.CompoundList.NONE, string.Empty);
                        break;
                    case 4:
                        SelectedCompoundList5 = new KeyValuePair<CompoundList, string>(Enumerations.CompoundList.NONE, string.Empty);
                        break;
                }
                // Setting a slot to NONE zeroes its array entry, so the old holder is cleared.
            }
        }

        /// <summary>
        /// Resets every option list and selection to its defaults; used by the constructor and by
        /// the restore event.
        /// </summary>
        private void InitializeAdductsAndPolarityAndCompoundLists()
        {
            // Initialize adducts
            Adducts = new Dictionary<Adducts, string>
            {
                 {Enumerations.Adducts.H,  Enumerations.Adducts.H.GetDescription() },
                 {Enumerations.Adducts.NH4,  Enumerations.Adducts.NH4.GetDescription() },
                 {Enumerations.Adducts.Na,  Enumerations.Adducts.Na.GetDescription() },
                 {Enumerations.Adducts.HCOO,  Enumerations.Adducts.HCOO.GetDescription() },
                 {Enumerations.Adducts.CH3COO,  Enumerations.Adducts.CH3COO.GetDescription() },
                 {Enumerations.Adducts.Cl,  Enumerations.Adducts.Cl.GetDescription() },
                 {Enumerations.Adducts.Br,  Enumerations.Adducts.Br.GetDescription() }
            };


            // NONE is listed with an empty label so a slot can be left without a list.
            CompoundList = new Dictionary<CompoundList, string>
            {
                 {Enumerations.CompoundList.NONE, string.Empty},
                 {Enumerations.CompoundList.Additives,  Enumerations.CompoundList.Additives.GetDescription() },
                 {Enumerations.CompoundList.Adducts,  Enumerations.CompoundList.Adducts.GetDescription() },
                 {Enumerations.CompoundList.CorePesticides,  Enumerations.CompoundList.CorePesticides.GetDescription() },
                 {Enumerations.CompoundList.Drugs,  Enumerations.CompoundList.Drugs.GetDescription() },
                 {Enumerations.CompoundList.Industrials,  Enumerations.CompoundList.Industrials.GetDescription() },
                 {Enumerations.CompoundList.Mammals,  Enumerations.CompoundList.Mammals.GetDescription() },
                 {Enumerations.CompoundList.Metabolites,  Enumerations.CompoundList.Metabolites.GetDescription() },
                 {Enumerations.CompoundList.Natural,  Enumerations.CompoundList.Natural.GetDescription() },
                 {Enumerations.CompoundList.Peptides,  Enumerations.CompoundList.Peptides.GetDescription() },
            };

            // Default Charge
            Charge = 1;

            // Initialize polarity
            Polarity = new Dictionary<Polarity, string>
            {
                 {Enumerations.Polarity.Plus, "+" },
                 {Enumerations.Polarity.Minus, "-" },
            };

            // Assigned through the setter, so PolarityToUse is written too.
            SelectedPolarity = new KeyValuePair<Polarity, string>(Enumerations.Polarity.Plus, "+");

            // Initialize Collections
            SelectedAdduct = new KeyValuePair<Adducts, string>(Enumerations.Adducts.H, Enumerations.Adducts.H.GetDescription());
            // Runs before the array below is replaced; each setter's NONE branch skips the write
            // when the array is null.
            SelectedCompoundList1 = new KeyValuePair<CompoundList, string>(Enumerations.CompoundList.NONE, string.Empty);
            SelectedCompoundList2 = new KeyValuePair<CompoundList, string>(Enumerations.CompoundList.NONE, string.Empty);
            SelectedCompoundList3 = new KeyValuePair<CompoundList, string>(Enumerations.CompoundList.NONE, string.Empty);
            SelectedCompoundList4 = new KeyValuePair<CompoundList, string>(Enumerations.CompoundList.NONE, string.Empty);
            SelectedCompoundList5 = new KeyValuePair<CompoundList, string>(Enumerations.CompoundList.NONE, string.Empty);
            // One entry per slot, discarding any loaded or chosen lists; the zeros match what a
            // NONE slot writes.
            defaultFieldsMapParams.CompoundListToUse = new int[5];
        }

        /// <summary>
        /// Copies the stored ints in defaultFieldsMapParams into the bound properties, then writes
        /// the resulting adduct and polarity keys back, so a stored value that matches no switch
        /// case is replaced by the current selection.
        /// </summary>
        private void InitializeDefaultValues(int Param)
        {
            if (defaultFieldsMapParams != null)
            {
                // A stored null charge falls back to 1.
                Charge = defaultFieldsMapParams.Charge.HasValue ? Convert.ToInt32(defaultFieldsMapParams.Charge) : 1;

                // A value matching neither case leaves SelectedPolarity as it was.
                switch (defaultFieldsMapParams.PolarityToUse)
                {
                    case (int)Enumerations.Polarity.Plus:
                        SelectedPolarity = new KeyValuePair<Polarity, string>(Enumerations.Polarity.Plus, "+");
                        break;
                    case (int)Enumerations.Polarity.Minus:
                        SelectedPolarity = new KeyValuePair<Polarity, string>(Enumerations.Polarity.Minus, "-");
                        break;
                }
                switch (defaultFieldsMapParams.AdductToUse)
                {
                    case (int)Enumerations.Adducts.H:
                        SelectedAdduct = new KeyValuePair<Adducts, string>(Enumerations.Adducts.H, Enumerations.Adducts.H.GetDescription());
                        break;
                    case (int)Enumerations.Adducts.Na:
                        SelectedAdduct = new KeyValuePair<Adducts, string>(Enumerations.Adducts.Na, Enumerations.Adducts.Na.GetDescription());
                        break;
                    case (int)Enumerations.Adducts.Cl:
                        SelectedAdduct = new KeyValuePair<Adducts, string>(Enumerations.Adducts.Cl, Enumerations.Adducts.Cl.GetDescription());
                        break;
                    case (int)Enumerations.Adducts.CH3COO:
                        SelectedAdduct = new KeyValuePair<Adducts, string>(Enumerations.Adducts.CH3COO, Enumerations.Adducts.CH3COO.GetDescription());
                        break;
                    case (int)Enumerations.Adducts.HCOO:
                        SelectedAdduct = new KeyValuePair<Adducts, string>(Enumerations.Adducts.HCOO, Enumerations.Adducts.HCOO.GetDescription());
                        break;
                    case (int)Enumerations.Adducts.NH4:
                        SelectedAdduct = new KeyValuePair<Adducts, string>(Enumerations.Adducts.NH4, Enumerations.Adducts.NH4.GetDescription());
                        break;
                    case (int)Enumerations.Adducts.Br:
                        SelectedAdduct = new KeyValuePair<Adducts, string>(Enumerations.Adducts.Br, Enumerations.Adducts.Br.GetDescription());
                        break;
                }

                // Indexes 0 to 4 are read, so a non-empty array must have at least five entries;
                // an empty array leaves the slots as they were.
                if (defaultFieldsMapParams.CompoundListToUse.Length != 0)
                {
                    // Each loaded key is already in the array, so the setter goes through
                    // UpdateDuplicateFields; if a saved file repeats a key, as in [K,K,0,0,0],
                    // setting slot 1 finds a count of 2 and clears slot 1 itself, and slot 2 then
                    // keeps K alone.
                    SelectedCompoundList1 = SelectCompoundList(defaultFieldsMapParams.CompoundListToUse[0]);
                    SelectedCompoundList2 = SelectCompoundList(defaultFieldsMapParams.CompoundListToUse[1]);
                    SelectedCompoundList3 = SelectCompoundList(defaultFieldsMapParams.CompoundListToUse[2]);
                    SelectedCompoundList4 = SelectCompoundList(defaultFieldsMapParams.CompoundListToUse[3]);
                    SelectedCompoundList5 = SelectCompoundList(defaultFieldsMapParams.CompoundListToUse[4]);
                }

                // Writing back normalizes the stored ints to keys the switches above recognise.
                defaultFieldsMapParams.AdductToUse = (int)SelectedAdduct.Key;
                defaultFieldsMapParams.PolarityToUse = (int)SelectedPolarity.Key;
            }
        }

        /// <summary>
        /// Maps a stored int back to its key and description label; an int that matches no case
        /// returns the default pair, whose key is the enum's zero value and whose label is null.
        /// </summary>
        private KeyValuePair<CompoundList, string> SelectCompoundList(int compoundListToUse)
        {
            switch (compoundListToUse)
            {
                case (int)Enumerations.CompoundList.NONE:
                    return new KeyValuePair<CompoundList, string>(Enumerations.CompoundList.NONE, Enumerations.CompoundList.NONE.GetDescription());
                case (int)Enumerations.CompoundList.Additives:
                    return new KeyValuePair<CompoundList, string>(Enumerations.CompoundList.Additives, Enumerations.CompoundList.Additives.GetDescription());
                case (int)Enumerations.CompoundList.Adducts:
                    return new KeyValuePair<CompoundList, string>(Enumerations.CompoundList.Adducts, Enumerations.CompoundList.Adducts.GetDescription());
                case (int)Enumerations.CompoundList.CorePesticides:
                    return new KeyValuePair<CompoundList, string>(Enumerations.CompoundList.CorePesticides, Enumerations.CompoundList.CorePesticides.GetDescription());
                case (int)Enumerations.CompoundList.Drugs:
                    return new KeyValuePair<CompoundList, string>(Enumerations.CompoundList.Drugs, Enumerations.CompoundList.Drugs.GetDescription());
                case (int)Enumerations.CompoundList.Industrials:
                    return new KeyValuePair<CompoundList, string>(Enumerations.CompoundList.Industrials, Enumerations.CompoundList.Industrials.GetDescription());
                case (int)Enumerations.CompoundList.Mammals:
                    return new KeyValuePair<CompoundList, string>(Enumerations.CompoundList.Mammals, Enumerations.CompoundList.Mammals.GetDescription());
                case (int)Enumerations.CompoundList.Metabolites:
                    return new KeyValuePair<CompoundList, string>(Enumerations.CompoundList.Metabolites, Enumerations.CompoundList.Metabolites.GetDescription());
                case (int)Enumerations.CompoundList.Natural:
                    return new KeyValuePair<CompoundList, string>(Enumerations.CompoundList.Natural, Enumerations.CompoundList.Natural.GetDescription());
                case (int)Enumerations.CompoundList.Peptides:
                    return new KeyValuePair<CompoundList, string>(Enumerations.CompoundList.Peptides, Enumerations.CompoundList.Peptides.GetDescription());
            }

            return default(KeyValuePair<CompoundList, string>);
        }

        /// <summary>
        /// Replaces defaultFieldsMapParams with the saved XML when the file exists; otherwise
        /// applies the current params to the properties.
        /// </summary>
        private void GetDefaultFieldsMapParameters()
        {
            // A null or empty path or a missing file keeps the params built in the constructor.
            if (!string.IsNullOrEmpty(savedDatabaseFieldsMapFilePath) && File.Exists(savedDatabaseFieldsMapFilePath))
            {
                FileInfo fs = new FileInfo(savedDatabaseFieldsMapFilePath);
                using (Stream serializationStream = fs.Open(FileMode.Open, FileAccess.Read))
                {
                    // The serializer is built for the concrete class, and the result replaces the
                    // params wholesale, including its CompoundListToUse array.
                    XmlSerializer serializer = new XmlSerializer(typeof(DatabaseFieldsMapParams));
                    var defaultFieldsMapParamsLocal = (IDatabaseFieldsMapParams)serializer.Deserialize(serializationStream);
                    defaultFieldsMapParams = defaultFieldsMapParamsLocal;
                }
            }
            else
            {
                InitializeDefaultValues(0);
            }
        }

        /// <summary>
        /// Writes the current choices to the XML file when a save is requested.
        /// </summary>
        private void SaveDefaultFieldsMapSettings(SaveDefaultValuesArgs param)
        {
            // Unsubscribes first, so this instance handles only the first save event it receives.
            eventAggregator.GetEvent<SaveOptionsEvent>().Unsubscribe(SaveDefaultFieldsMapSettings);

            // Needed here because the Charge setter never writes into the params.
            defaultFieldsMapParams.Charge = Charge;
            // Re-applies the params to the properties before writing; with the charge just copied,
            // the properties and params agree, and unmatched adduct or polarity values are
            // normalized.
            InitializeDefaultValues(0);

            FileInfo fs = new FileInfo(savedDatabaseFieldsMapFilePath);
            // FileMode.Create overwrites any existing file, so it holds exactly the current params
            // afterwards.
            using (Stream serializationStream = fs.Open(FileMode.Create, FileAccess.Write))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(DatabaseFieldsMapParams));
                serializer.Serialize(serializationStream, defaultFieldsMapParams);
            }
        }

        /// <summary>
        /// Resets the option lists, selections and compound-list array in memory only; nothing
        /// reaches the file until a save event arrives.
        /// </summary>
        private void ExecuteRestoreAll(int param)
        {
            InitializeAdductsAndPolarityAndCompoundLists();
        }
    }
}

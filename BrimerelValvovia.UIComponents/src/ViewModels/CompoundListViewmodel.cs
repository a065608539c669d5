/*
 * Backs an editable list of compounds that are searched for MS2 spectra in raw files and written
 * as curated records into a spectral library. Edits reach RecordPropertyChanged, which queues the
 * selected row in ModifiedCompounds and clears its Status; an empty Status marks a row as due for
 * processing. ProcessCompoundList validates the queue, then searches and curates spectra on a
 * background task through FindMs2SpectraForCompound and ProcessScanAndAddToDb. It collects the
 * records in the shared processedRecords, saves them with AddRecordsToLibrary and updates the row
 * statuses. Lists load from XML or SLD files and save back to XML.
 */
using Infragistics.Windows.DataPresenter;
using Prism.Commands;
using Prism.Events;
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.CommonCore.Data.Interfaces;
using BrimerelValvovia.CommonCore.Element;
using BrimerelValvovia.CommonCore.PeakDetect;
using BrimerelValvovia.CommonCore.PlotCore;
using BrimerelValvovia.ElementalComposition;
using BrimerelValvovia.ElementalComposition.Enumerations;
using BrimerelValvovia.ElementalComposition.Interfaces;
using BrimerelValvovia.LibrarySearch.SearchAlgorithms;
using BrimerelValvovia.SharedServices.Interfaces;
using BrimerelValvovia.SharedServices.Services;
using BrimerelValvovia.SpectralCuration;
using BrimerelValvovia.SpectralCuration.Interface;
using BrimerelValvovia.UIComponents.BaseClasses;
using BrimerelValvovia.UIComponents.Classes;
using BrimerelValvovia.UIComponents.Controls;
using BrimerelValvovia.UIComponents.Events;
using BrimerelValvovia.UIComponents.Interface;
using BrimerelValvovia.UIComponents.Properties;
using BrimerelValvovia.UIComponents.Views;
using BrimerelValvovia.LibrarySearch;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Serialization;
using System;
using AdductType = BrimerelValvovia.ElementalComposition.Enumerations.Adducts;

namespace BrimerelValvovia.UIComponents.ViewModels
{
    public class CompoundListViewmodel : BaseViewModel
    {
        #region Private Variables

        /// <summary>
        /// Text built by ValidateCompoundEntries. It is reset to empty at the start of each
        /// validation that has queued rows, and it is shown in the communicator when validation
        /// fails.
        /// </summary>
        private string validationErrorMessage = string.Empty;

        /// <summary>
        /// Records produced during one processing run. ProcessCompoundList and ProcessCompounds
        /// replace it with a new collection before searching. CreateRecordForScan appends to it
        /// from the background task, and AddRecordsToLibrary reads it afterwards to write the
        /// entries and flag the saved ones.
        /// </summary>
        private ObservableCollection<HmaDatabaseRecord> processedRecords;

        private ObservableCollection<CompoundInfo> compoundCollection;

        /// <summary>
        /// Queue of rows to process. Rows enter through edits, adding, copying, file selection or
        /// the parameters dialog, and also by having an empty Status when processing starts. The
        /// queue is cleared after every processing run, after a failed validation and after Save
        /// As.
        /// </summary>
        private ObservableCollection<CompoundInfo> modifiedCompounds;

        /// <summary>
        /// Adduct names offered to the grid, filled in the constructor from
        /// LibrarySearchDB.AdductFields; Charges holds only the two polarity signs.
        /// </summary>
        private ObservableCollection<string> adducts;
        private ObservableCollection<string> charges;

        /// <summary>
        /// Spectrum selection flags read by FindMs2SpectraForCompound. Best-spectrum mode starts
        /// true and is checked first, so the collision-energy modes only take effect once the
        /// spectrum selection dialog turns it off.
        /// </summary>
        private bool isBestSpectraSelected = true;

        private bool isIntenseSpectraSelected = true;

        private CommunicatorMessage errorMessage;

        private CompoundInfo selectedCompound;

        private IEventAggregator eventAggregator;

        /// <summary>
        /// Lowest base peak intensity a scan or averaged spectrum must reach to be kept by each of
        /// the three spectrum searches; it stays at 0 until the spectrum selection dialog sets it.
        /// </summary>
        private double minimumNL;

        private string tabHeader;

        private string compoundListFile;

        private bool allowClose;

        /// <summary>
        /// True while the list has no XML file of its own: a fresh list, or one imported from an
        /// SLD file. SaveCompounds then asks for a file name, and SavetoXml clears both flags once
        /// a file is written. isNewXcalList is nullable and every check compares it with true, so
        /// null behaves like false.
        /// </summary>
        private bool isNewCompoundList = false;
        private bool? isNewXcalList = false;

        private bool isCompoundAdded = false;

        private bool isSpectrumForCollisionEnergySelected = false;

        private bool isAverageSpectraSelected = false;

        private bool isThresholdChecked = false;

        private bool isRecalibrateChecked = false;

        private bool isWaitCursor = false;

        private bool isValueChanged = false;

        private bool isGridRefreshed = false;

        private bool isRecalibrateEnabled = false;
        private bool isListDirty = false;
        /// <summary>
        /// Field mapping options used when importing an SLD list; LoadXCalCompoundList creates this
        /// object and GetDefaultSearchParameters may replace it with the saved options.
        /// </summary>
        private IDatabaseFieldsMapParams databaseFieldsMapParams;
        /// <summary>
        /// Maps the keys "User Text 1" to "User Text 5" to the compound field stored in that
        /// sequence user text column. It is filled only by LoadXCalCompoundList and is read when
        /// sample user labels and texts are written.
        /// </summary>
        private Dictionary<string, CompoundList> mapUserLabelstoCompoundList;
        #endregion Private Variables

        #region Public Variables

        public bool IsRecalibrateEnabled
        {
            get
            {
                return isRecalibrateEnabled;
            }

            set
            {
                SetProperty(ref isRecalibrateEnabled, value, "IsRecalibrateEnabled");
            }
        }

        /// <summary>
        /// Unit of PrecursorTolerance. GetPrecursorTolerance recognises exactly "amu", "mmu" and
        /// "ppm", compared case-sensitively; the constructor sets 5 ppm.
        /// </summary>
        public string SelectedPrecursorToleranceUnit { get; set; }

        public double PrecursorTolerance { get; set; }

        public bool IsBestSpectraSelected
        {
            get
            {
                return isBestSpectraSelected;
            }

            set
            {
                SetProperty(ref isBestSpectraSelected, value, "IsBestSpectraSelected");
            }
        }

        public bool IsSpectrumForCollisionEnergySelected
        {
            get
            {
                return isSpectrumForCollisionEnergySelected;
            }

            set
            {
                SetProperty(ref isSpectrumForCollisionEnergySelected, value, "IsSpectrumForCollisionEnergySelected");
            }
        }

        public bool IsAverageSpectraSelected
        {
            get
            {
                return isAverageSpectraSelected;
            }

            set
            {
                SetProperty(ref isAverageSpectraSelected, value, "IsAverageSpectraSelected");
            }
        }

        public bool IsIntenseSpectraSelected
        {
            get
            {
                return isIntenseSpectraSelected;
            }

            set
            {
                SetProperty(ref isIntenseSpectraSelected, value, "IsIntenseSpectraSelected");
            }
        }

        public double MinimumNL
        {
            get
            {
                return minimumNL;
            }

            set
            {
                SetProperty(ref minimumNL, value, "MinimumNL");
            }
        }

        public ObservableCollection<HmaDatabaseRecord> ProcessedRecords
        {
            get
            {
                return processedRecords;
            }
        }

        /// <summary>
        /// Raises a change notification on every assignment, even when the value is unchanged,
        /// unlike the properties that go through SetProperty.
        /// </summary>
        public bool IsWaitCursor
        {
            get
            {
                return isWaitCursor;
            }

            set
            {
                this.isWaitCursor = value;
                OnPropertyChanged("IsWaitCursor");
            }
        }

        public bool IsThresholdChecked
        {
            get
            {
                return isThresholdChecked;
            }

            // Statuses are cleared before the new value is stored, so on the next run every row
            // has an empty Status and is queued again to be curated with the new setting.
            // Assigning the current value clears nothing.
            set
            {
                if (this.IsThresholdChecked != value)
                {
                    SetStatusToAllCompounds();
                }

                SetProperty(ref isThresholdChecked, value, "IsThresholdChecked");
            }
        }

        public bool IsRecalibrateChecked
        {
            get
            {
                return isRecalibrateChecked;
            }

            // Same rule as thresholding: switching recalibration on or off empties every Status so
            // all rows are reprocessed.
            set
            {
                if (this.IsRecalibrateChecked != value)
                {
                    SetStatusToAllCompounds();
                }

                SetProperty(ref isRecalibrateChecked, value, "IsRecalibrateChecked");
            }
        }

        public string DataBaseFile { get; set; }

        public override bool AllowClose
        {
            get
            {
                return this.allowClose;
            }

            set
            {
                this.allowClose = value;
            }
        }

        public override bool AllowFloatingOnly
        {
            get
            {
                return false;
            }
        }

        public override string TabHeader
        {
            get
            {
                return this.tabHeader;
            }

            set
            {
                this.tabHeader = value;
                OnPropertyChanged("TabHeader");
            }
        }

        public ObservableCollection<CompoundInfo> CompoundCollection
        {
            get
            {
                return this.compoundCollection;
            }

            // Subscribes RecordPropertyChanged on every row present in the assigned collection.
            // Rows added later are not covered here, which is why AddCompound and CopyCompound
            // subscribe their new rows themselves. Handlers on the rows of a replaced collection
            // stay attached.
            set
            {
                this.compoundCollection = value;
                if (value != null)
                {
                    foreach (CompoundInfo c in value)
                    {
                        c.PropertyChanged += RecordPropertyChanged;
                    }
                }

                OnPropertyChanged("CompoundCollection");
            }
        }

        public ObservableCollection<CompoundInfo> ModifiedCompounds
        {
            get
            {
                return this.modifiedCompounds;
            }

            set
            {
                SetProperty(ref modifiedCompounds, value, "ModifiedCompounds");
            }
        }

        public override string InfobarMessage
        {
            get { return Resources.BrowseTab_InfoBarMessage; }
        }

        public CommunicatorMessage Message
        {
            get
            {
                return this.errorMessage;
            }

            set
            {
                SetProperty(ref errorMessage, value, "Message");
            }
        }

        public CompoundInfo SelectedCompound
        {
            get
            {
                return this.selectedCompound;
            }

            set
            {
                SetProperty(ref selectedCompound, value, "SelectedCompound");
            }
        }

        public string CompoundListFile
        {
            get
            {
                return this.compoundListFile;
            }

            set
            {
                SetProperty(ref compoundListFile, value, "CompoundListFile");
            }
        }

        public bool IsValueChanged
        {
            get
            {
                return this.isValueChanged;
            }

            set
            {
                SetProperty(ref isValueChanged, value, "IsValueChanged");
            }
        }

        public bool IsCompoundAdded
        {
            get
            {
                return this.isCompoundAdded;
            }

            set
            {
                SetProperty(ref isCompoundAdded, value, "IsCompoundAdded");
            }
        }

        public bool IsListDirty
        {
            get
            {
                return this.isListDirty;
            }

            set
            {
                SetProperty(ref isListDirty, value, "IsListDirty");
            }
        }

        public bool IsGridRefreshed
        {
            get
            {
                return this.isGridRefreshed;
            }

            set
            {
                this.isGridRefreshed = value;
                OnPropertyChanged("IsGridRefreshed");
            }
        }

        public ObservableCollection<string> Adducts
        {
            get { return adducts; }
            set
            {
                adducts = value;
                OnPropertyChanged("Adducts");
            }
        }

        public ObservableCollection<string> Charges
        {
            get { return charges; }
            set
            {
                charges = value;
                OnPropertyChanged("Charges");
            }
        }

        /// <summary>
        /// Set by ProcessCompoundList from the lock state or the library's read-only flag before
        /// the background search, which does no work when it is true.
        /// </summary>
        public bool IsReadOnly { get; set; }
        #endregion Public Variables
        #region Constructor
        /// <summary>
        /// isNew starts an empty list and isNewXcal leads to an SLD import. The rows themselves are
        /// created only by OpenAndInitializeCompoundList or the Load methods, which read these
        /// flags. The event aggregator is fetched from the service locator, and every command is
        /// bound to a private handler below.
        /// </summary>
        public CompoundListViewmodel(bool isNew, bool? isNewXcal = false)
        {
            mapUserLabelstoCompoundList = new Dictionary<string, CompoundList>();
            this.Adducts = new ObservableCollection<string>();
            // AdductFields may be null or empty, in which case the adduct list stays empty.
            string[] adductnamesarray = LibrarySearchDB.AdductFields;

            if (null != adductnamesarray && adductnamesarray.Length > 0)
            {
                foreach (string adduct in adductnamesarray)
                {
                    this.Adducts.Add(adduct);
                }
            }

            this.Charges = new ObservableCollection<string>();
            this.Charges.Add("+");
            this.Charges.Add("-");

            // Default precursor window of 5 ppm, which at m/z 300 is 300 × 5 × 0.000001 = 0.0015
            // on each side.
            SelectedPrecursorToleranceUnit = "ppm";
            PrecursorTolerance = 5.0;

            this.eventAggregator = CommonServiceLocator.ServiceLocator.Current.GetInstance<IEventAggregator>();

            this.isNewCompoundList = isNew;
            this.isNewXcalList = isNewXcal;
            IsReadOnly = false;
            this.CompoundCollection = new ObservableCollection<CompoundInfo>();

            this.ModifiedCompounds = new ObservableCollection<CompoundInfo>();

            this.SelectRawFileCommand = new DelegateCommand(SelectRawFile);

            this.SelectMolFileCommand = new DelegateCommand(SelectMolFile);

            this.AddCompoundCommand = new DelegateCommand(AddCompound);

            this.DeleteCompoundCommand = new DelegateCommand(DeleteCompound);

            this.CopyCompoundCommand = new DelegateCommand(CopyCompound);

            this.SaveCompoundCommand = new DelegateCommand(this.SaveCompounds);

            this.SaveAsCompoundCommand = new DelegateCommand(this.SaveAsCompounds);

            this.ProcessCompoundListCommand = new DelegateCommand(this.ProcessCompoundList);
            this.IsCompoundAdded = false;

            // The field already holds false, so the setter's comparison fails and no statuses are
            // cleared during construction.
            this.IsThresholdChecked = false;

            this.IsListDirty = false;

            this.OpenSpectrumSelectionCommand = new DelegateCommand(this.OpenSpectrumSelection);
            this.SelectionChangedCommand = new DelegateCommand<object>(this.SelectedItemChanged);
            this.OpenCompoundListProcessingParametersCommand = new DelegateCommand<object>(this.OpenCompoundListProcessingParameters);
        }
        #endregion Constructor
        #region Delegate Commands

        public DelegateCommand ProcessCompoundListCommand { get; set; }

        public DelegateCommand SelectRawFileCommand { get; set; }

        public DelegateCommand SelectMolFileCommand { get; set; }

        public DelegateCommand AddCompoundCommand { get; set; }

        public DelegateCommand DeleteCompoundCommand { get; set; }

        public DelegateCommand CopyCompoundCommand { get; set; }

        public DelegateCommand SaveCompoundCommand { get; set; }

        public DelegateCommand SaveAsCompoundCommand { get; set; }

        public DelegateCommand OpenSpectrumSelectionCommand { get; set; }

        public DelegateCommand<object> SelectionChangedCommand { get; set; }

        public DelegateCommand<object> OpenCompoundListProcessingParametersCommand { get; set; }

        #endregion Delegate Commands

        #region Private Methods

        /// <summary>
        /// Returns the half-width of the precursor m/z window in absolute units. "amu" uses the
        /// value as it is, "mmu" scales it by 0.001 (5 becomes 0.005), and "ppm" scales it by the
        /// mass (5 ppm at 300 gives 0.0015). Any other unit falls back to 0.01. Callers build the
        /// window as mass minus and plus this value.
        /// </summary>
        private double GetPrecursorTolerance(double precursorMass)
        {
            double precursorTolerance = 0.01;
            if (SelectedPrecursorToleranceUnit == "amu")
            {
                precursorTolerance = PrecursorTolerance;
            }
            else if (SelectedPrecursorToleranceUnit == "mmu")
            {
                precursorTolerance = PrecursorTolerance * 0.001;
            }
            else if (SelectedPrecursorToleranceUnit == "ppm")
            {
                precursorTolerance = precursorMass * PrecursorTolerance * 0.000001;
            }
            return precursorTolerance;
        }

        /// <summary>
        /// Runs for any property change on a subscribed row, including Status updates, and always
        /// marks the list as changed and dirty. It works on SelectedCompound rather than on sender,
        /// so the change is recalculated and queued for whichever row is selected at that moment.
        /// </summary>
        private void RecordPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.IsValueChanged = true;
            this.IsListDirty = true;
            // A polarity change reprices the precursor from formula, adduct and charge; without a
            // formula the existing mass is kept.
            if(e.PropertyName == "Polarity" && SelectedCompound != null)
            {
                // The parse allows only a decimal point, not a sign or an exponent. The parsed
                // value is passed as the fallback that CalculatePrecursorMass returns when the
                // polarity is neither "+" nor "-".
                var precursorMass = double.Parse(SelectedCompound.PrecursorMass.ToString(), NumberStyles.AllowDecimalPoint);
                this.IsWaitCursor = true;
                if (!string.IsNullOrWhiteSpace(SelectedCompound.Formula))
                {
                    SelectedCompound.PrecursorMass = CalculatePrecursorMass(SelectedCompound, precursorMass);
                }
                this.IsWaitCursor = false;
            }
            // Status changes are excluded so that status updates made during processing do not
            // re-queue the compound. Changes raised from the background processing thread are
            // not queued either.
            if (e.PropertyName != "Status" && SelectedCompound != null && !ModifiedCompounds.Contains(SelectedCompound)
                && (Application.Current == null || Application.Current.Dispatcher.CheckAccess()))
            {
                // Clearing Status marks the row as due for processing, and the Contains check
                // keeps duplicates out of the queue.
                SelectedCompound.Status = string.Empty;
                ModifiedCompounds.Add(SelectedCompound);
            }
        }

        /// <summary>
        /// Empties every row's Status so the next ProcessCompoundList run queues all rows. It is
        /// called when the threshold, recalibration or spectrum selection settings change; a null
        /// or empty collection is skipped.
        /// </summary>
        private void SetStatusToAllCompounds()
        {
            if (CompoundCollection != null && CompoundCollection.Count > 0)
            {
                foreach (var compoundInformation in CompoundCollection)
                {
                    compoundInformation.Status = string.Empty;
                }
            }
        }

        /// <summary>
        /// Command handler for processing. It is async void, so an exception from the awaited task
        /// lands in the catch here. It checks the database file and lock state, queues rows with an
        /// empty Status, validates them and marks them pending. It then searches and curates on a
        /// background task, saves the gathered records to the library and turns the results into
        /// row statuses. The early returns skip the final clearing of SelectedCompound, but the
        /// finally block still drops the wait cursor.
        /// </summary>
        private async void ProcessCompoundList()
        {
            try
            {
                this.IsWaitCursor = true;
                // Without a library path nothing is queued or processed, and the message is only
                // informational.
                if (string.IsNullOrWhiteSpace(DataBaseFile))
                {
                    DisplayErrorMsgInCommunicator("Open a new or an existing editable library to add new records.", CommunicatorMessageType.Information);
                    return;
                }
                if (!string.IsNullOrEmpty(DataBaseFile))
                {
                    var librarySearchDb = new LibrarySearchDB(DataBaseFile);
                    // A password-protected library counts as read-only while it is locked;
                    // otherwise the library's own ReadOnly flag decides. The background task reads
                    // IsReadOnly to decide whether to search at all.
                    if (DatabaseSecurity.IsPasswordProtected)
                    {
                        IsReadOnly = DatabaseSecurity.IsDBLocked;
                    }
                    else
                    {
                        this.IsReadOnly = librarySearchDb.ReadOnly;
                    }
                }
                // Rows with an empty or null Status count as unprocessed and join the queue. Rows
                // that were already processed keep their status and are skipped unless they are
                // edited or reset.
                foreach (var compoundInformation in CompoundCollection)
                {
                    if (!ModifiedCompounds.Contains(compoundInformation) && string.IsNullOrEmpty(compoundInformation.Status))
                    {
                        this.ModifiedCompounds.Add(compoundInformation);
                    }
                }
                // Validation stops at the first bad row and the whole queue is dropped, so no row
                // is processed until the entries are corrected and the run is started again.
                if (!this.ValidateCompoundEntries())
                {
                    ModifiedCompounds.Clear();
                    return;
                }

                processedRecords = new ObservableCollection<HmaDatabaseRecord>();

                // Each row is selected before it is reset, so a change event raised by these
                // assignments finds SelectedCompound already queued and nothing is added to the
                // queue while it is being enumerated. After the loop the last queued row stays
                // selected until processing ends.
                foreach (var compoundInformation in this.ModifiedCompounds)
                {
                    this.SelectedCompound = compoundInformation;
                    compoundInformation.IsValid = true;
                    compoundInformation.Status = "Pending...";
                    compoundInformation.IsThresholded = string.Empty;
                    compoundInformation.IsRecalibrated = string.Empty;
                    compoundInformation.IsAveraged = string.Empty;
                }

                // Searching and curation run off the UI thread. Status changes made in here are
                // not queued by RecordPropertyChanged, because of its Status exclusion and its
                // dispatcher check.
                await Task.Run(() =>
                {
                    bool ifExists = File.Exists(DataBaseFile);
                    if (ifExists && !IsReadOnly)
                    {

                        if (ModifiedCompounds != null && ModifiedCompounds.Count > 0)
                        {
                            foreach (var compoundInformation in ModifiedCompounds)
                            {
                                List<Scan> ms2Spectrum = FindMs2SpectraForCompound(compoundInformation);

                                // FindMs2SpectraForCompound may already have written a specific
                                // status for a missing name, raw file, formula or RT range, and
                                // only a row still pending is relabelled, so that message
                                // survives. A row whose mass was computed during the search had
                                // its Status emptied by CalculatePrecursorMass, so it is not
                                // relabelled either.
                                if (null == ms2Spectrum || ms2Spectrum.Count == 0)
                                {
                                    if (compoundInformation.Status == "Pending...")
                                    {
                                        compoundInformation.Status = "No Spectrum Found";
                                    }
                                    continue;
                                }

                                // ProcessScanAndAddToDb sets "Spectrum Found" through
                                // CreateRecordForScan for each record it adds; a row that yields
                                // no record keeps "Processing...".
                                compoundInformation.Status = "Processing...";

                                ProcessScanAndAddToDb(ms2Spectrum, compoundInformation);
                            }
                        }
                    }
                    else
                    {
                        // When the file is missing or the library is read-only nothing is
                        // searched. Both checks run, so both messages can be raised, and the later
                        // one replaces the earlier in Message.
                        if (!ifExists)
                        {
                            this.DisplayErrorMsgInCommunicator(Resources.NoDBFile, CommunicatorMessageType.Error);

                        }
                        if (IsReadOnly)
                        {
                            this.DisplayErrorMsgInCommunicator(Resources.ReadOnlyDatabase, CommunicatorMessageType.Error);
                        }
                    }
                });

                // Records are written only after the background task has ended. A protected
                // library restricts writing only while it is locked; an unprotected one always
                // honours the library's ReadOnly flag through the default argument.
                // AddRecordsToLibrary also returns false when no records were gathered, which
                // leads to the last branch.
                if (DatabaseSecurity.IsPasswordProtected && AddRecordsToLibrary(processedRecords, DatabaseSecurity.IsDBLocked))
                {
                    foreach (var compoundInformation in ModifiedCompounds)
                    {
                        // A row becomes "Entry added to library" only if some saved record has the
                        // same Compound and CompoundClass. Rows that share both values are matched
                        // by any of their records.
                        if (compoundInformation.Status == "Spectrum Found" && processedRecords.Any(pr => pr.IsEntrySaved && pr.Compound == compoundInformation.Compound && pr.CompoundClass == compoundInformation.CompoundClass))
                        {
                            compoundInformation.Status = "Entry added to library";
                        }

                    }
                    if (eventAggregator != null)
                    {
                        eventAggregator.GetEvent<DataBaseModifiedEvent>().Publish(0);
                    }
                }
                else if (!DatabaseSecurity.IsPasswordProtected && AddRecordsToLibrary(processedRecords))
                {
                    foreach (var compoundInformation in ModifiedCompounds)
                    {
                        if (compoundInformation.Status == "Spectrum Found" && processedRecords.Any(pr => pr.IsEntrySaved && pr.Compound == compoundInformation.Compound && pr.CompoundClass == compoundInformation.CompoundClass))
                        {
                            compoundInformation.Status = "Entry added to library";
                        }

                    }
                    if (eventAggregator != null)
                    {
                        eventAggregator.GetEvent<DataBaseModifiedEvent>().Publish(0);
                    }
                }
                else
                {
                    // Nothing was saved. Rows the background loop never reached, for example
                    // because the library was missing or read-only, go from "Pending..." back to
                    // empty so they are queued next time. Other statuses such as "Spectrum Found"
                    // remain.
                    foreach (var compoundInformation in ModifiedCompounds)
                    {
                        if (compoundInformation.Status == "Pending...")
                        {
                            compoundInformation.Status = string.Empty;
                        }
                    }
                }


                // The queue is emptied whatever the outcome; rows left with an empty Status are
                // picked up again by the next run.
                ModifiedCompounds.Clear();

                this.IsWaitCursor = false;
            }
            catch (Exception ex)
            {
                // On failure the queue is dropped and the exception text is shown in the
                // communicator.
                ModifiedCompounds.Clear();
                this.DisplayErrorMsgInCommunicator(ex.Message, CommunicatorMessageType.Error);
                this.IsWaitCursor = false;
            }
            finally
            {
                this.IsWaitCursor = false;
            }

            SelectedCompound = null;
        }

        /// <summary>
        /// Turns each found scan into at most one library record, curated by the averaging,
        /// threshold and recalibration settings, and appends it to processedRecords. The elemental
        /// composition options are loaded once per call from a file in the user profile folder and
        /// reused for every scan. An exception stops the remaining scans of this row and is shown
        /// in a message box, leaving the row's status as it was.
        /// </summary>
        private void ProcessScanAndAddToDb(List<Scan> ms2Spectrum, CompoundInfo compoundInformation)
        {
            try
            {
                IElementalCompositionParams elementalCompositionParams = new ElementalCompositionParams();

                var pathName = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Brimerel Scientific", "mzVault"), "UserDefinedElementCompOptions.xml");
                var parameters = new ElementalCompDataManager().CreateDefaultElementalCompositionParams();
                parameters.LoadElementalComposition(pathName);
                foreach (var scan in ms2Spectrum)
                {
                    // A new curation helper, database object and raw file handle are created for
                    // each scan. The raw file is closed at the end of each iteration, including
                    // the early continue when no elements are found.
                    ICurateSpectrum curateSpectrum = new CurateSpectrum();
                    LibrarySearchDB objLibrarySearchDb = new LibrarySearchDB();
                    IRawDataService rawData = new RawDataService();
                    rawData.OpenFile(compoundInformation.RawFile);
                    objLibrarySearchDb.IntensityThreshold = objLibrarySearchDb.GetRenriNorIntensityThreshold(scan, rawData.Accuracy.ToArray());

                    // IntensityThreshold is scaled by 100 and rounded to two decimals, then
                    // applied to the base peak. For example 0.01234 becomes 1.23, and a base peak
                    // of 2,000,000 gives 2,000,000 × 1.23 / 100 = 24,600 as the level passed to
                    // RemoveNoisePeaks.
                    var intensityThreshold = double.Parse((objLibrarySearchDb.IntensityThreshold * 100).ToString("0.##"));

                    var thresholdPercentage = scan.PreferredBasePeakIntensity * intensityThreshold / 100;

                    string curationType = string.Empty;
                    Scan averagedScan = null;

                    // Averaging only adds a curation label and sets IsAveraged; this method does
                    // not average anything itself.
                    if (this.isAverageSpectraSelected)
                    {
                        compoundInformation.IsAveraged = "Y";
                        if (!curationType.Contains(Resources.AveragedType))
                            curationType += Resources.AveragedType;
                    }

                    // Branch choice over the three settings. Thresholding alone, or thresholding
                    // with averaging, takes this branch. Recalibration without averaging takes the
                    // next one, with or without thresholding. No curation, or recalibration with
                    // averaging, stores the scan unchanged. Every combination reaches exactly one
                    // branch.
                    if ((this.IsThresholdChecked && !this.IsRecalibrateChecked) || (this.IsThresholdChecked && this.isAverageSpectraSelected))
                    {
                        averagedScan = scan.DeepClone();
                        averagedScan = curateSpectrum.RemoveNoisePeaks(averagedScan, thresholdPercentage);
                        if (!string.IsNullOrEmpty(curationType))
                            curationType += ",";
                        curationType += this.IsThresholdChecked ? Resources.ThresholdedType : string.Empty;

                        this.CreateRecordForScan(averagedScan, false, compoundInformation, curationType, rawData);
                        compoundInformation.IsThresholded = "Y";
                    }
                    else if ((this.IsRecalibrateChecked && !this.isAverageSpectraSelected))
                    {
                        // The first noise removal also fills this dictionary, which satellite peak
                        // removal and segment building then read, so these calls depend on running
                        // in this order.
                        Dictionary<double, int> adjacentPeaksToPreferredMasses = new Dictionary<double, int>();
                        averagedScan = scan.DeepClone();
                        averagedScan = curateSpectrum.RemoveNoisePeaks(averagedScan, thresholdPercentage, adjacentPeaksToPreferredMasses);
                        averagedScan = curateSpectrum.RemoveSatellitePeaks(averagedScan, adjacentPeaksToPreferredMasses);

                        // The signed charge for elemental composition is the magnitude of Charge,
                        // negated for "-" polarity: a charge of 2 gives -2 with "-" and +2 with
                        // any other polarity.
                        var charge = Convert.ToInt32(compoundInformation.Charge);
                        parameters.Charge = compoundInformation.Polarity == "-" ? Math.Abs(charge) * -1 : Math.Abs(charge);

                        var adduct = compoundInformation.Adduct;

                        ISpectrumDataSegments spectrumDataSegments = new BrimerelValvovia.UIComponents.Model.SpectrumDataSegments();

                        var elements = curateSpectrum.GetElementsFromFormula(compoundInformation.Formula, adduct );
                        // If the formula and adduct give no elements, recalibration is impossible.
                        // The cleaned spectrum is stored as is and the next scan follows.
                        if (elements == null || elements.Count == 0)
                        {
                            if (!string.IsNullOrEmpty(curationType))
                                curationType += ",";
                            curationType += this.IsThresholdChecked ? Resources.ThresholdedType : string.Empty;

                            this.CreateRecordForScan(averagedScan, false, compoundInformation, curationType, rawData);
                            rawData.CloseFile();
                            continue;
                        }

                        // Segments depend on the mass analyzer of this scan. A null result skips
                        // composition and calibration; without thresholding no record is then made
                        // for this scan.
                        var massAnalyzerType = rawData.GetMassAnalyzerType(averagedScan.ScanStatistics.ScanNumber);
                        var spectrumDataSegmentList = spectrumDataSegments.GetSpectrumDataSegments(averagedScan, massAnalyzerType,
                            adjacentPeaksToPreferredMasses);

                        if (spectrumDataSegmentList != null)
                        {
                            curateSpectrum.CalculateElementalComposition(elementalCompositionParams, parameters, averagedScan, elements, spectrumDataSegmentList);

                            var measuredMasses = new List<double>();
                            var lockMasses = new List<double>();

                            // Calibration runs only when at least one measured mass was found and
                            // the two lists have the same length; otherwise the spectrum keeps its
                            // measured masses.
                            curateSpectrum.GetLockMasses(spectrumDataSegmentList, measuredMasses, lockMasses);
                            if (measuredMasses.Count > 0 && measuredMasses.Count == lockMasses.Count)
                            {
                                curateSpectrum.CalibrateSpectrum(averagedScan, lockMasses, measuredMasses);
                            }

                            // Without thresholding the recalibrated spectrum is stored here, and
                            // the original scan is passed along so its intensities reach the
                            // record. With thresholding the record is stored below instead.
                            if (!IsThresholdChecked)
                            {
                                if (!string.IsNullOrEmpty(curationType))
                                    curationType += ",";
                                curationType += this.IsRecalibrateChecked ? Resources.RecalibratedType : string.Empty;

                                this.CreateRecordForScan(averagedScan, true, compoundInformation, curationType, rawData, scan);
                            }
                            // IsRecalibrated is set whenever segments were obtained, whether or
                            // not CalibrateSpectrum ran.
                            compoundInformation.IsRecalibrated = "Y";
                        }
                        // Thresholding after recalibration removes noise from the processed
                        // spectrum at the same absolute level and stores one record labelled with
                        // both curation types. No separate recalibrated-only record is made, and
                        // this step also runs when no segments were found.
                        if (IsThresholdChecked)
                        {
                            averagedScan = curateSpectrum.RemoveNoisePeaks(averagedScan, thresholdPercentage);

                            if (!string.IsNullOrEmpty(curationType))
                                curationType += ",";
                            curationType += Resources.ThresholdedType + ", " + Resources.RecalibratedType;

                            this.CreateRecordForScan(averagedScan, false, compoundInformation, curationType, rawData);
                            compoundInformation.IsThresholded = "Y";
                        }


                    }
                    else if ( (!IsThresholdChecked && !IsRecalibrateChecked)  || (this.IsRecalibrateChecked && this.isAverageSpectraSelected))
                    {
                        // Uncurated path: the found scan is stored as it is, labelled only with
                        // the averaging type when averaging is on.
                        this.CreateRecordForScan(scan, false, compoundInformation, curationType, rawData);

                    }
                    rawData.CloseFile();
                }
            }

            catch (Exception ex)
            {
                string msg = "Unhandled Exception details  " + ex;
                MessageBox.Show(msg);
                return;
            }
        }

        /// <summary>
        /// Converts one scan into a library record, copies the row's identifiers and structure onto
        /// it, and fills in the acquisition details of the first spectrum entry from the raw file.
        /// It then appends the record to processedRecords. When isRecalibrated is set and
        /// originalScan is given, the uncalibrated intensities are handed to GetSpectrumAsRecord.
        /// The row's status becomes "Spectrum Found", which ProcessCompoundList raises to "Entry
        /// added to library" once the record is saved.
        /// </summary>
        private void CreateRecordForScan(BrimerelValvovia.CommonCore.Data.Business.Scan inputScan, bool isRecalibrated, CompoundInfo compInfo, string curationType, IRawDataService rawData, Scan originalScan = null)
        {
            {
                SpectralLibrary spectralLibrary = new SpectralLibrary();

                double[] originalPreferredIntensities = null;

                if (isRecalibrated && originalScan != null)
                {
                    originalPreferredIntensities = originalScan.PreferredIntensities;
                }

                // The peak count argument is the full number of preferred masses in the scan.
                var hmaDatabaseRecord = spectralLibrary.GetSpectrumAsRecord(inputScan, compInfo.RawFile ,
                    inputScan.PreferredMasses.Length, rawData.Accuracy.ToList(), rawData,
                    4, isRecalibrated, originalPreferredIntensities,
                    true);

                hmaDatabaseRecord.Compound = compInfo.Compound;
                hmaDatabaseRecord.Formula = compInfo.Formula;
                hmaDatabaseRecord.PeptideSequence = compInfo.PeptideSequence;
                hmaDatabaseRecord.HMDBId = compInfo.HMDBId;
                hmaDatabaseRecord.KEGGId = compInfo.KEGGId;
                hmaDatabaseRecord.PubChemId = compInfo.PubChemId;
                hmaDatabaseRecord.ChemSpiderId = compInfo.ChemSpiderId;
                hmaDatabaseRecord.Tag = compInfo.Tag;
                hmaDatabaseRecord.CasId = compInfo.CasId;
                hmaDatabaseRecord.CompoundClass = compInfo.CompoundClass;
                if (compInfo.mzCloudId != 0 || compInfo.mzCloudId != null)
                {
                    hmaDatabaseRecord.mzCloudId = compInfo.mzCloudId.GetValueOrDefault();
                }

                // The structure is stored as the full text of the mol file; a missing file leaves
                // Structure unset.
                if (!string.IsNullOrEmpty(compInfo.MolFile))
                {
                    if (File.Exists(compInfo.MolFile))
                        hmaDatabaseRecord.Structure = File.ReadAllText(compInfo.MolFile);
                }

                // Collision energy is the first precursor's activation energy with one decimal, so
                // 35 becomes "35.0"; for scans below MS order 2 it stays empty.
                var scanDefinition = rawData.GetScanDefinitionAtScanNumber(inputScan.ScanStatistics.ScanNumber);

                var scanSegment = string.Empty;

                if (scanDefinition.MsOrder >= 2)
                {
                    scanSegment = scanDefinition.Precursors[0].ActivationEnergy.ToString("F1");
                }

                var instrumentName = rawData.GetInstrumentName();

                var hmaSpectrumData = hmaDatabaseRecord.SpectrumData[0];

                // The precursor mass is looked up by the scan's start time, not by its scan
                // number.
                hmaSpectrumData.Precusormass = rawData.GetPrecursorMass(inputScan.ScanStatistics.StartTime);
                hmaSpectrumData.CollisionEnergy = scanSegment;
                hmaSpectrumData.FragmentationMode = rawData.GetFragmentationMode(inputScan.ScanStatistics.ScanNumber);
                hmaSpectrumData.IonizationMode = rawData.GetIonizationMode(inputScan.ScanStatistics.ScanNumber);
                hmaSpectrumData.MassAnalyzer = rawData.GetMassAnalyzer(inputScan.ScanStatistics.ScanNumber);
                hmaSpectrumData.RawFileURL = compInfo.RawFile;
                hmaSpectrumData.InstrumentName = instrumentName != null ? instrumentName : string.Empty;
                hmaSpectrumData.InstrumentOperator = Environment.UserName;
                // The creation date is written with the invariant culture so the stored text does
                // not depend on the user's locale.
                hmaSpectrumData.Date = rawData.CreationDate.ToString(CultureInfo.InvariantCulture);
                // Any polarity other than positive is stored as "-".
                hmaSpectrumData.Polarity = scanDefinition.Polarity == BrimerelValvovia.CommonCore.Data.Business.Polarity.Positive ? "+" : "-";
                hmaSpectrumData.CurationType = curationType;
                processedRecords.Add(hmaDatabaseRecord);

                // A row that yields several records has its status set only on the first one.
                if (!compInfo.Status.Contains("Spectrum Found"))
                {
                    compInfo.Status = "Spectrum Found";
                }
            }
        }

        /// <summary>
        /// Writes the gathered records to the library file and flags each saved one with
        /// IsEntrySaved. Returns false without writing when there are no records or no path, when
        /// isRestrictWrite is set and the library is read-only, or when any exception is thrown.
        /// Otherwise it returns true even if some records failed, so callers check IsEntrySaved on
        /// each record.
        /// </summary>
        private bool AddRecordsToLibrary(ObservableCollection<HmaDatabaseRecord> recordsCollection, bool isRestrictWrite = true)
        {
            if (recordsCollection == null || recordsCollection.Count < 1 || string.IsNullOrEmpty(this.DataBaseFile))
            {
                return false;
            }

            try
            {
                int processIdForMultiCompound = -1;
                string prevCompound = string.Empty;

                var libraryDb = new LibrarySearchDB(DataBaseFile);

                if (isRestrictWrite && libraryDb.ReadOnly)
                {
                    return false;
                }

                // Consecutive records of the same compound share one process id. The first is
                // added with -1 and yields an id, and later ones pass that id. For records A, A,
                // B: if the first A yields id 7, the second A is added under 7 and B starts again
                // from -1. A failed add updates neither prevCompound nor the id.
                foreach (var record in recordsCollection)
                {
                    if (record.Compound != prevCompound)
                    {
                        processIdForMultiCompound = -1;
                    }
                    record.IsEntrySaved = false;
                    int processIdForCompound;
                    if (libraryDb.AddRecordToLibrary(record, processIdForMultiCompound, out processIdForCompound))
                    {
                        record.IsEntrySaved = true;
                        prevCompound = record.Compound;
                        processIdForMultiCompound = processIdForCompound;
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Chooses the spectrum search from the selection flags and returns the scans to store for
        /// a row, or null. A missing name or raw file sets the row's status and IsValid before any
        /// file is opened. Best-spectrum mode takes precedence over the collision-energy modes, and
        /// intense takes precedence over average when both are set; with none of these selected
        /// nothing is searched.
        /// </summary>
        private List<Scan> FindMs2SpectraForCompound(CompoundInfo compoundInformation)
        {
            IRawDataService rawDataService = new RawDataService();

            if (string.IsNullOrEmpty(compoundInformation.Compound))
            {
                compoundInformation.Status = Resources.NoCompoundName;
                compoundInformation.IsValid = false;
                return null;
            }

            if (!File.Exists(compoundInformation.RawFile))
            {
                compoundInformation.Status = Resources.NoRawFile;
                compoundInformation.IsValid = false;
                return null;
            }

            rawDataService.OpenFile(compoundInformation.RawFile);

            // The raw data service is passed open to the chosen search and is closed once the
            // search returns.
            if (isBestSpectraSelected)
            {
                Scan findMs2SpectraForCompound;
                bool isBestSpectrumFound = FindBestSpectrum(compoundInformation, rawDataService, out findMs2SpectraForCompound);
                rawDataService.CloseFile();
                if (isBestSpectrumFound)
                {
                    return new List<Scan>() { findMs2SpectraForCompound };
                }
                else
                {
                    return null;
                }
            }
            else if (isSpectrumForCollisionEnergySelected && isIntenseSpectraSelected)
            {
               List<Scan> bestScans = GetBestScanForDifferentCollisions(compoundInformation, rawDataService);
               rawDataService.CloseFile();
               return bestScans;
            }
            else if (isSpectrumForCollisionEnergySelected && isAverageSpectraSelected)
            {
                List<Scan> averageScans = GetAverageScanForDifferentCollisions(compoundInformation,rawDataService);
                rawDataService.CloseFile();
                return averageScans;
            }
            rawDataService.CloseFile();
            return null;

        }

        /// <summary>
        /// Returns one averaged spectrum for each MS2 filter whose precursor matches the row,
        /// averaged over the scans between the RT range limits. A row without a positive precursor
        /// mass gets one from CalculatePrecursorMass, which is stored back on the row; a NaN or
        /// non-positive result ends the search. Spectra whose base peak is below minimumNL are
        /// dropped, and an empty result is returned as null.
        /// </summary>
        private List<Scan> GetAverageScanForDifferentCollisions(CompoundInfo compoundInformation, IRawDataService rawDataService)
        {
            var spectrumFiltered = new List<Scan>();

            var precursorMass = 0.0;

            if (compoundInformation.PrecursorMass > 0)
            {
                precursorMass = compoundInformation.PrecursorMass;
            }
            else
            {
                precursorMass = CalculatePrecursorMass(compoundInformation, precursorMass);
                if (precursorMass > 0)
                {
                    compoundInformation.PrecursorMass = precursorMass;
                }
                else
                {
                    return null;
                }
            }

            Scan averageStartScan = null;
            Scan averageEndScan = null;

            // An invalid RT range has already set the row's status inside ValidateRTRange.
            if (!CalculateScanRange(rawDataService, compoundInformation, ref averageStartScan, ref averageEndScan))
            {
                return null;
            }

            // Filter precursors are rounded to two decimals, so the window is built around the
            // rounded mass as well: 301.1423 at 5 ppm becomes 301.14 ± 0.0015057.
            var precMass = Math.Round(precursorMass, 2);

            var pretm = GetPrecursorTolerance(precMass);
            var inputPrecLow = precMass - pretm;
            var inputPrecHigh = precMass + pretm;
            // Each AutoFilters entry is split at '@'. The last whitespace-separated token before
            // it is read as the precursor, so text ending in "301.14" gives 301.14. A token that
            // does not parse leaves 0, which falls outside any positive window.
            foreach (var precMassAndActivationEnergy in rawDataService.AutoFilters)
            {
                double prec;
                var filtervalues = precMassAndActivationEnergy.Split('@');
                double.TryParse(filtervalues[0].Split(default(char[]), StringSplitOptions.RemoveEmptyEntries).LastOrDefault(), out prec);
                prec = Math.Round(prec, 2);
                if (prec <= inputPrecHigh && prec >= inputPrecLow)
                {
                    // The polarity sign must appear in the filter text and the text must contain
                    // "ms2"; an empty polarity string matches every filter.
                    if (filtervalues[0].Contains(compoundInformation.Polarity))
                    {
                        if (!filtervalues[0].Contains("ms2")) continue;
                        Scan averagedScan = rawDataService.GetAverageSpectrum(averageStartScan.ScanStatistics.ScanNumber,
                            averageEndScan.ScanStatistics.ScanNumber,
                            precMassAndActivationEnergy);
                        // Each averaged spectrum is kept only if its base peak reaches minimumNL.
                        if (averagedScan.PreferredBasePeakIntensity >= minimumNL)
                        {
                            spectrumFiltered.Add(averagedScan);
                        }
                    }
                }
            }

            if (spectrumFiltered.Count > 0)
            {
                return spectrumFiltered;
            }
            return null;
        }

        /// <summary>
        /// Returns, for each matching MS2 filter, the most intense qualifying scan of that filter
        /// inside the RT range, which gives one spectrum per collision energy. Precursor mass
        /// handling and the null result for an empty list follow the averaging search. If a
        /// chromatogram reader or signal cannot be obtained for any matching filter, the whole
        /// search returns null and scans already chosen are discarded.
        /// </summary>
        private List<Scan> GetBestScanForDifferentCollisions(CompoundInfo compoundInformation, IRawDataService rawDataService)
        {
             var spectrumFiltered = new List<Scan>();

            var precursorMass = 0.0;

            if (compoundInformation.PrecursorMass > 0)
            {
                precursorMass = compoundInformation.PrecursorMass;
            }
            else
            {
                precursorMass = CalculatePrecursorMass(compoundInformation, precursorMass);
                if (precursorMass > 0)
                {
                    compoundInformation.PrecursorMass = precursorMass;
                }
                else
                {
                    return null;
                }
            }


            DoubleRange timeRange;

            if (!CalculateTimeRange(rawDataService, compoundInformation, out timeRange))
            {
                return null;
            }

            
            // Two windows are built: one around the rounded mass, for matching filter text, and
            // one around the unrounded mass, for checking each scan's own precursor.
            var precMass = Math.Round(precursorMass, 2);

            var prectm = GetPrecursorTolerance(precMass);
            var _inputPrecLow = precMass - prectm;
            var _inputPrecHigh = precMass + prectm;

            var tm = GetPrecursorTolerance(precursorMass);
            var inputPrecLow = precursorMass - tm;
            var inputPrecHigh = precursorMass + tm;
       

            foreach (var precMassAndActivationEnergy in rawDataService.AutoFilters)
            {
                double prec;
                var filtervalues = precMassAndActivationEnergy.Split('@');
                double.TryParse(filtervalues[0].Split(default(char[]), StringSplitOptions.RemoveEmptyEntries).LastOrDefault(), out prec);
                prec = Math.Round(prec, 2);
                if (prec >= _inputPrecLow && prec <= _inputPrecHigh)
                {

                    if (filtervalues[0].Contains(compoundInformation.Polarity))
                    {
                        if (!filtervalues[0].Contains("ms2")) continue;

                    // A TIC trace restricted to this filter supplies the scan numbers of that
                    // filter within the RT range.
                    PeakChromatogramSettings peakChromatogramSettings = new PeakChromatogramSettings
                        {
                            ChroSettings = { Trace = TraceType.TIC },
                            Filter = precMassAndActivationEnergy
                        };

                        ChromatogramReader chromatogramReader = rawDataService.GetChromatogramReader(peakChromatogramSettings);

                        if (chromatogramReader == null)
                        {
                            return null;
                        }

                        Signal peakChromatogramSignal = chromatogramReader.ReadData(timeRange.Low, timeRange.High);

                        if (peakChromatogramSignal == null)
                        {
                            return null;
                        }

                        List<Scan> validScans = new List<Scan>();
                        for (int index = 0; index < peakChromatogramSignal.Scans.Count; index++)
                        {
                            Scan scan = rawDataService.GetScanAtScanNumber(peakChromatogramSignal.Scans[index]);
                            var precursorMz = rawDataService.GetPrecursorMass(scan.ScanStatistics.StartTime);
                            // A scan whose most intense peak, at the index MaxIndex returns, lies
                            // inside the precursor window is skipped, so spectra dominated by the
                            // precursor are not chosen. Recalibration also requires a centroid
                            // stream.
                            if (precursorMz >= inputPrecLow && precursorMz <= inputPrecHigh)
                            {
                                int maxIndex = scan.PreferredIntensities.MaxIndex();
                                double matchingMass = scan.PreferredMasses[maxIndex];
                                if (!(matchingMass >= inputPrecLow && matchingMass <= inputPrecHigh))
                                {
                                    if (scan.PreferredBasePeakIntensity >= minimumNL)
                                    {
                                        if (this.IsRecalibrateChecked)
                                        {
                                            if (scan.HasCentroidStream)
                                            {
                                                validScans.Add(scan);
                                            }
                                        }
                                        else
                                        {
                                            validScans.Add(scan);
                                        }
                                    }
                                }
                            }
                        }

                        if (validScans.Count > 0)
                        {
                            // Highest base peak intensity wins within this filter; on a tie the
                            // scan that comes first in chromatogram order is kept.
                            spectrumFiltered.Add(validScans.OrderByDescending(item => item.PreferredBasePeakIntensity).FirstOrDefault());
                        }
                    }
                }
            }

            if (spectrumFiltered.Count > 0)
            {
                return spectrumFiltered;
            }
            return null;
        }

        /// <summary>
        /// Derives the ion m/z from formula, adduct, charge and polarity, and writes the outcome to
        /// the row's Status and IsValid. An unknown formula or adduct, or a charge of 0 or less,
        /// gives NaN; a null charge converts to 0. A positive charge with a polarity that is
        /// neither "+" nor "-" returns preCursorMass unchanged and leaves the status alone.
        /// </summary>
        public double CalculatePrecursorMass(CompoundInfo compoundInformation, double preCursorMass)
        {

            double ELECTMASS = 0.00054858;

            // The formula and adduct must resolve to elements before any mass is computed.
            var ionList = new CurateSpectrum().GetElementsFromFormula(compoundInformation.Formula, compoundInformation.Adduct);
            if ( null == ionList || ionList.Count==0)
            {
                compoundInformation.Status = Resources.UnKnownFormula;
                compoundInformation.IsValid = false;
                return double.NaN;
            }
            var massOfFormula = ComputeMass(compoundInformation.Formula);
            var massOfAdduct = ComputeMass(compoundInformation.Adduct);
            var charge = Convert.ToInt32(compoundInformation.Charge);
            if (compoundInformation.Polarity == "+" && charge > 0)
            {
                // Positive mode adds the adduct mass minus ELECTMASS once per charge, then divides
                // by the charge. With a formula mass of 180.0634 and an adduct mass of 1.007825,
                // charge 1 gives 181.07067642, and charge 2 gives (180.0634 + 2.01455284) / 2 =
                // 91.03897642.
                preCursorMass = (massOfFormula + (charge * (massOfAdduct - ELECTMASS))) / charge;
                compoundInformation.Status = string.Empty;
                compoundInformation.IsValid = true;
            }
            else if (compoundInformation.Polarity == "-" && charge > 0)
            {
                // Negative mode with an H adduct removes the adduct once per charge and adds
                // ELECTMASS back: 180.0634 and 1.007825 at charge 1 give 179.055575 + 0.00054858 =
                // 179.05612358. Any other adduct is added once per charge with no electron term.
                if (compoundInformation.Adduct.Equals("H", StringComparison.CurrentCultureIgnoreCase))
                {
                    preCursorMass = ((massOfFormula - Math.Abs(charge) * massOfAdduct) / Math.Abs(charge)) + ELECTMASS;
                }
                else
                {
                    preCursorMass = (massOfFormula + Math.Abs(charge) * massOfAdduct) / Math.Abs(charge);
                }
                compoundInformation.Status = string.Empty;
                compoundInformation.IsValid = true;
            }
            else if (charge <= 0)
            {
                compoundInformation.Status = "Please enter the charge.";
                compoundInformation.IsValid = false;
                return double.NaN;
            }

            return preCursorMass;
        }

        /// <summary>
        /// Picks the single most intense qualifying MS2 scan whose precursor lies in the tolerance
        /// window around the row's precursor mass, within its RT range. Returns false with a null
        /// scan when no mass can be derived, the RT range is invalid, no chromatogram can be read
        /// or no scan qualifies.
        /// </summary>
        private bool FindBestSpectrum(CompoundInfo compoundInformation, IRawDataService rawDataService,
            out Scan findMs2SpectraForCompound)
        {
            var precursorMass = 0.0;

            if (compoundInformation.PrecursorMass > 0)
            {
                precursorMass = compoundInformation.PrecursorMass;
            }
            else
            {
                precursorMass = CalculatePrecursorMass(compoundInformation, precursorMass);
                if (precursorMass > 0)
                {
                    compoundInformation.PrecursorMass = precursorMass;
                }
                else
                {
                    findMs2SpectraForCompound = null;
                    return false;
                }
            }

            DoubleRange timeRange;

            if (!CalculateTimeRange(rawDataService, compoundInformation, out timeRange))
            {
                findMs2SpectraForCompound = null;
                return false;
            }


            // The chromatogram is a mass-range trace over the precursor window. The "MS2" filter
            // is replaced by the padded polarity whenever a polarity is set, so the "ms2" check on
            // each scan's ScanType below is what limits the result to MS2 scans.
            PeakChromatogramSettings peakChromatogramSettings = new PeakChromatogramSettings
            {
                ChroSettings = { Trace = TraceType.MassRange },
                Filter = "MS2"
            };

            var tm = GetPrecursorTolerance(precursorMass);
            var inputPrecLow = precursorMass - tm;
            var inputPrecHigh = precursorMass + tm;

            // A single mass range from the window's low edge to its high edge: 301.1423 at 5 ppm
            // spans about 301.14079 to 301.14381.
            peakChromatogramSettings.ChroSettings.MassRangeCount = 1;
            peakChromatogramSettings.ChroSettings.SetMassRange(0,
                new Range(inputPrecLow, inputPrecHigh));

            if (!string.IsNullOrEmpty(compoundInformation.Polarity))
            {
                // Adding whitespace to polarity to avoid getting the PI PD polarities while While searching the scans as "+".
                // Similar to mzvault when fetching the data to search.
                peakChromatogramSettings.Filter = string.Format(" {0} ", compoundInformation.Polarity);
            }

            ChromatogramReader chromatogramReader = rawDataService.GetChromatogramReader(peakChromatogramSettings);

            if (chromatogramReader == null)
            {
                findMs2SpectraForCompound = null;
                return false;
            }

            Signal peakChromatogramSignal = chromatogramReader.ReadData(timeRange.Low, timeRange.High);

            if (peakChromatogramSignal == null)
            {
                findMs2SpectraForCompound = null;
                return false;
            }

            var spectrumFilteredByMass = new List<Scan>();

            // Null scans are skipped. A kept scan needs its precursor in the window, "ms2" in its
            // scan type, a base peak of at least minimumNL, and a centroid stream when
            // recalibration is on.
            for (int index = 0; index < peakChromatogramSignal.Scans.Count; index++)
            {
                Scan scan = rawDataService.GetScanAtScanNumber(peakChromatogramSignal.Scans[index]);
                if (scan != null)
                {
                    var precursorMz = rawDataService.GetPrecursorMass(scan.ScanStatistics.StartTime);
                    if (precursorMz >= inputPrecLow && precursorMz <= inputPrecHigh)
                    {
                        if (scan.ScanType.Contains("ms2"))
                        {
                            if (scan.PreferredBasePeakIntensity >= minimumNL)
                            {
                                if (IsRecalibrateChecked)
                                {
                                    if (scan.HasCentroidStream)
                                    {
                                        spectrumFilteredByMass.Add(scan);
                                    }
                                }
                                else
                                {
                                    spectrumFilteredByMass.Add(scan);
                                }
                            }
                        }
                    }
                }
            }

            if (spectrumFilteredByMass.Count > 0)
            {
                findMs2SpectraForCompound = spectrumFilteredByMass.OrderByDescending(item => item.PreferredBasePeakIntensity).FirstOrDefault();
                return true;
            }
            else
            {
                findMs2SpectraForCompound = null;
                return false;
            }
        }

        /// <summary>
        /// Turns the row's RtRange text into a time window. A blank value, "0.00-0.00" or a number
        /// equal to 0 selects the whole run, from the raw file's start time to its end time.
        /// Anything that matches no accepted form leaves IsValid false and puts an error message in
        /// the row's status.
        /// </summary>
        private RTRange ValidateRTRange(IRawDataService rawDataService, CompoundInfo compoundInformation)
        {
            RTRange rtRange = new RTRange();

            double value = 0;
            if (string.IsNullOrWhiteSpace(compoundInformation.RtRange) || compoundInformation.RtRange == "0.00-0.00" || (double.TryParse(compoundInformation.RtRange, out value) && value == 0.00))
            {
                rtRange.RtFrom = rawDataService.StartTime;
                rtRange.RtTo = rawDataService.EndTime;
                rtRange.IsValid = true;
            }
            else if (compoundInformation.RtRange.Contains("-"))
            {
                // Text with a dash must split into exactly two numbers, the second greater than
                // the first and at most 10000. A leading minus sign is read as the separator, so
                // "-3" is rejected.
                var rtrange = compoundInformation.RtRange.Split('-');

                double p, q;
                if (rtrange.Length == 2 && double.TryParse(rtrange.First(), out p) && double.TryParse(rtrange.Last(), out q))
                {
                    if (q > p && q >= 0 && p <= 10000 && q >= 0 && q <= 10000)
                    {
                        rtRange.RtFrom = p;
                        rtRange.RtTo = q;
                        rtRange.IsValid = true;
                    }
                }
            }
            else if (double.TryParse(compoundInformation.RtRange, out value) && value > 0 && value <= 10000)
            {
                // A single positive number up to 10000 gives a window of ±0.05 around it, so "5.2"
                // yields 5.15 to 5.25.
                rtRange.RtFrom = value - 0.05;
                rtRange.RtTo = value + 0.05;
                rtRange.IsValid = true;
            }

            if (!rtRange.IsValid)
            {
                compoundInformation.Status = "Please enter a valid RT Range.";
                compoundInformation.IsValid = false;
            }

            return rtRange;
        }

        /// <summary>
        /// Converts the validated RT window into the scans at its start and end times, for
        /// averaging. Returns false and leaves both refs unchanged when the range is invalid.
        /// </summary>
        private bool CalculateScanRange(IRawDataService rawDataService,
            CompoundInfo compoundInformation,
            ref Scan averageStartScan, ref Scan averageEndScan)
        {
            RTRange rtRange = ValidateRTRange(rawDataService, compoundInformation);

            if (rtRange.IsValid)
            {
                averageStartScan = rawDataService.GetScanAtRetentionTime(rtRange.RtFrom);
                averageEndScan = rawDataService.GetScanAtRetentionTime(rtRange.RtTo);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same validation, returned as a DoubleRange for chromatogram reads; the range is null
        /// when invalid.
        /// </summary>
        private bool CalculateTimeRange(IRawDataService rawDataService,
            CompoundInfo compoundInformation,
            out DoubleRange timeRange)
        {
            RTRange rtRange = ValidateRTRange(rawDataService, compoundInformation);

            if (rtRange.IsValid)
            {
                timeRange = new DoubleRange(rtRange.RtFrom, rtRange.RtTo);
                return true;
            }
            timeRange = null;
            return false;
        }

        /// <summary>
        /// Mass of a formula, taken as LargestIsotopeMass from a charge-neutral simulation that
        /// keeps all exact peaks. An empty string gives 0 without simulating, so an empty adduct
        /// adds nothing in CalculatePrecursorMass.
        /// </summary>
        public double ComputeMass(string formula)
        {
            if (formula.Length == 0)
            {
                return 0;
            }
            Simulation massSimulation = new Simulation
            {
                CentroidAlgorithm = CentroidAlgorithm.ExactAllPeaks,
                Charge = 0,
                FormulaToSimulate = formula
            };
            massSimulation.Simulate();
            return massSimulation.LargestIsotopeMass;
        }

        /// <summary>
        /// Assigns a chosen raw file to the selected row. The row's RT range is reset to the file's
        /// full time span, formatted to two decimals as "start-end", when the range is blank, is
        /// "0.00-0.00", or the file differs from the current one; choosing the same file keeps a
        /// custom range. On reset the row is also queued with an empty status, while IsValueChanged
        /// is set in either case.
        /// </summary>
        private void SelectRawFile()
        {
            try
            {
                var dlg = new System.Windows.Forms.OpenFileDialog();
                dlg.CheckFileExists = true;
                dlg.Multiselect = false;
                dlg.Filter = "RAW file (*.raw)|*.raw";
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (SelectedCompound != null)
                    {
                        int index = CompoundCollection.IndexOf(this.SelectedCompound);
                        if (string.IsNullOrWhiteSpace(this.CompoundCollection[index].RtRange) || this.CompoundCollection[index].RtRange == "0.00-0.00" || (dlg.FileName != SelectedCompound.RawFile))
                        {
                            this.CompoundCollection[index].RawFile = dlg.FileName;
                            IRawDataService rawDataservice = new RawDataService();
                            rawDataservice.OpenFile(CompoundCollection[index].RawFile);
                            var fromRT = rawDataservice.StartTime.ToString("0.##");
                            var toRT = rawDataservice.EndTime.ToString("0.##");
                            rawDataservice.CloseFile();
                            this.CompoundCollection[index].RtRange = fromRT + "-" + toRT;
                            this.CompoundCollection[index].Status = string.Empty;
                            if (!this.ModifiedCompounds.Contains(this.CompoundCollection[index]))
                                this.ModifiedCompounds.Add(this.CompoundCollection[index]);
                        }
                        this.IsValueChanged = true;
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayErrorMsgInCommunicator(ex.Message, CommunicatorMessageType.Error);
            }
        }

        /// <summary>
        /// Stores the chosen mol file path on the selected row and queues it; the file's text is
        /// read only later, when a record is built.
        /// </summary>
        private void SelectMolFile()
        {
            try
            {
                var dlg = new System.Windows.Forms.OpenFileDialog();
                dlg.CheckFileExists = true;
                dlg.Multiselect = false;
                dlg.Filter = "MOL file (*.mol)|*.mol";
                dlg.RestoreDirectory = true;
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (this.SelectedCompound != null)
                    {
                        int index = this.CompoundCollection.IndexOf(this.SelectedCompound);
                        this.CompoundCollection[index].MolFile = dlg.FileName;
                        this.CompoundCollection[index].Status = string.Empty;
                        this.IsValueChanged = true;
                        if (!this.ModifiedCompounds.Contains(this.SelectedCompound))
                            this.ModifiedCompounds.Add(this.SelectedCompound);
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayErrorMsgInCommunicator(ex.Message, CommunicatorMessageType.Error);
            }
        }

        /// <summary>
        /// Refreshes the add and recalibrate availability flags from the list size. An empty list
        /// disables both; a non-empty one enables recalibration unless averaging is on. Called
        /// after every add, delete, copy and open.
        /// </summary>
        private void CanExecute()
        {
            if (this.CompoundCollection == null || this.CompoundCollection.Count <= 0)
            {
                IsCompoundAdded = false;
                IsRecalibrateEnabled = false;
            }
            else
            {
                IsCompoundAdded = true;
                IsRecalibrateEnabled = this.IsAverageSpectraSelected ? false : true;
            }
        }

        /// <summary>
        /// Appends a blank row, subscribes it to change tracking itself because the collection
        /// setter covers only the rows present when it is assigned, then queues and selects it.
        /// </summary>
        private void AddCompound()
        {
            try
            {
                if (this.CompoundCollection == null)
                {
                    this.CompoundCollection = new ObservableCollection<CompoundInfo>();
                }

                // The setter always notifies, so switching IsGridRefreshed to false and back to
                // true raises two notifications, and a bound grid sees a change even if the flag
                // was already true.
                IsGridRefreshed = false;
                this.SelectedCompound = new CompoundInfo();
                this.SelectedCompound.PropertyChanged += RecordPropertyChanged;
                this.CompoundCollection.Add(this.SelectedCompound);
                this.ModifiedCompounds.Add(this.selectedCompound);
                IsGridRefreshed = true;
                this.IsValueChanged = true;
                this.IsListDirty = true;
                this.IsGridRefreshed = true;
                CanExecute();

            }
            catch (Exception ex)
            {
                DisplayErrorMsgInCommunicator(ex.Message, CommunicatorMessageType.Error);
            }

        }

        /// <summary>
        /// Removes the selected row from both the list and the queue, then selects the first
        /// remaining row; when no rows are left the selection is not changed.
        /// </summary>
        private void DeleteCompound()
        {
            try
            {
                if (this.CompoundCollection != null && this.CompoundCollection.Count > 0 && this.SelectedCompound != null)
                {
                    IsGridRefreshed = false;
                    this.CompoundCollection.Remove(this.SelectedCompound);
                    this.ModifiedCompounds.Remove(this.SelectedCompound);
                    this.IsValueChanged = true;
                    this.IsListDirty = true;
                    this.IsGridRefreshed = true;
                    if (this.CompoundCollection != null && this.CompoundCollection.Count > 0)
                    {
                        this.SelectedCompound = CompoundCollection.FirstOrDefault();
                    }
                }
                CanExecute();
            }
            catch (Exception ex)
            {
                DisplayErrorMsgInCommunicator(ex.Message, CommunicatorMessageType.Error);
            }
        }

        /// <summary>
        /// Appends a copy of the selected row, queues it and selects it. The name gets the copy
        /// suffix unless it already contains "Copy", so copying a copy repeats the same name; an
        /// empty name becomes the default name. RtRange is not among the copied fields.
        /// </summary>
        private void CopyCompound()
        {
            try
            {
                if (this.CompoundCollection != null && this.CompoundCollection.Count > 0 && this.SelectedCompound != null)
                {
                    string compoundName = string.Empty;
                    if (string.IsNullOrEmpty(this.SelectedCompound.Compound))
                    {
                        compoundName = Resources.DefaultCompoundName;
                    }
                    else if ((this.SelectedCompound.Compound).Contains("Copy"))
                    {
                        compoundName = this.SelectedCompound.Compound;
                    }
                    else if (!(this.SelectedCompound.Compound).Contains("Copy"))
                    {
                        compoundName = this.SelectedCompound.Compound + Resources.CopyConcat_String;
                    }

                    this.IsGridRefreshed = false;

                    this.CompoundCollection.Add(new CompoundInfo()
                    {
                        Compound = compoundName,
                        Formula = this.SelectedCompound.Formula,
                        PeptideSequence = this.SelectedCompound.PeptideSequence,

                        CasId = this.SelectedCompound.CasId,
                        CompoundClass = this.SelectedCompound.CompoundClass,
                        Tag = this.SelectedCompound.Tag,
                        ChemSpiderId = this.SelectedCompound.ChemSpiderId,
                        HMDBId = this.SelectedCompound.HMDBId,
                        KEGGId = this.SelectedCompound.KEGGId,
                        PubChemId = this.SelectedCompound.PubChemId,
                        SmilesDescription = this.SelectedCompound.SmilesDescription,
                        InChiKey = this.SelectedCompound.InChiKey,
                        RawFile = this.SelectedCompound.RawFile,
                        MolFile = this.SelectedCompound.MolFile,
                        Adduct = this.SelectedCompound.Adduct,
                        Charge = this.SelectedCompound.Charge,
                        Polarity=this.SelectedCompound.Polarity,
                        mzCloudId = this.SelectedCompound.mzCloudId == 0 && this.SelectedCompound.mzCloudId == null ? null : this.SelectedCompound.mzCloudId,
                        PrecursorMass = this.selectedCompound.PrecursorMass
                    });

                    // The new row is taken from the end of the collection, where Add put it. It is
                    // subscribed after being queued, and its Status change is not queued again
                    // because Status is excluded.
                    this.ModifiedCompounds.Add(this.CompoundCollection[this.CompoundCollection.Count - 1]);
                    this.CompoundCollection[this.CompoundCollection.Count - 1].PropertyChanged += RecordPropertyChanged;

                    CompoundCollection[CompoundCollection.Count - 1].Status = string.Empty;
                    
                    this.IsGridRefreshed = true;

                    this.IsListDirty = true;

                    this.SelectedCompound = this.CompoundCollection.LastOrDefault();

                    this.IsValueChanged = true;
                }
                CanExecute();
            }
            catch (Exception ex)
            {
                DisplayErrorMsgInCommunicator(ex.Message, CommunicatorMessageType.Error);
            }
        }

        /// <summary>
        /// A list with its own file is serialized straight to CompoundListFile and marked
        /// unchanged; a new or imported list goes through SavetoXml's dialog instead.
        /// </summary>
        private void SaveCompounds()
        {
            try
            {
                if (!isNewCompoundList && this.isNewXcalList != true)
                {
                    this.SaveCompoundList(this.CompoundListFile);
                    this.IsValueChanged = false;
                }
                else
                {
                    this.SavetoXml();
                }
                // This repeats the first check but runs after saving. SavetoXml clears the
                // new-list flags when a file is chosen, so a dialog save also clears IsListDirty,
                // while a cancelled dialog leaves it set.
                if (!isNewCompoundList && this.isNewXcalList != true)
                {
                    this.IsListDirty = false;
                }
            }
            catch (Exception ex)
            {
                DisplayErrorMsgInCommunicator(ex.Message, CommunicatorMessageType.Error);
            }
        }

        /// <summary>
        /// Asks for an XML file name, prefilled with the current list name. On confirmation it
        /// saves there, adopts the file as the list's own so later saves skip the dialog, renames
        /// the tab and publishes AddWorkSpaceEvent with 5. Cancelling changes nothing.
        /// </summary>
        private void SavetoXml()
        {
            var dlg = new System.Windows.Forms.SaveFileDialog();
            dlg.Filter = "XML Files|*.xml";
            dlg.FileName = Path.GetFileNameWithoutExtension(this.CompoundListFile);
            dlg.CreatePrompt = false;
            dlg.OverwritePrompt = true;
            dlg.CheckFileExists = false;
            dlg.CheckPathExists = false;
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.SaveCompoundList(dlg.FileName);
                this.IsValueChanged = false;
                this.CompoundListFile = dlg.FileName;
                this.isNewXcalList = false;
                this.isNewCompoundList = false;
                this.TabHeader = Path.GetFileNameWithoutExtension(dlg.FileName);
                if (this.eventAggregator != null)
                {
                    this.eventAggregator.GetEvent<AddWorkSpaceEvent>().Publish(5);
                }
            }
        }

        /// <summary>
        /// Checks queued rows only, stopping at the first failure and showing one message. A row
        /// needs a name and an existing raw file. Without a formula, or with a formula but no
        /// adduct, a positive precursor mass must be given. With a formula and an adduct but a
        /// charge of 0 or less, where a null charge counts as 0, a positive mass is required too.
        /// An empty queue is valid.
        /// </summary>
        private bool ValidateCompoundEntries()
        {
            bool isValid = true;
            if (this.ModifiedCompounds != null && this.ModifiedCompounds.Count > 0)
            {
                this.validationErrorMessage = string.Empty;
                foreach (var compoundInformation in this.ModifiedCompounds)
                {
                    if (string.IsNullOrEmpty(compoundInformation.Compound))
                    {
                        this.validationErrorMessage += "Please enter the compound name for all compounds.";
                        isValid = false;
                        break;
                    }
                    else if (string.IsNullOrEmpty(compoundInformation.RawFile) || !File.Exists(compoundInformation.RawFile))
                    {
                        this.validationErrorMessage += "Please select valid raw file for all compounds.";
                        isValid = false;
                        break;
                    }
                    else if (string.IsNullOrEmpty(compoundInformation.Formula))
                    {
                        if (double.IsNaN(compoundInformation.PrecursorMass) || compoundInformation.PrecursorMass <= 0)
                        {
                            this.validationErrorMessage += "Please enter a valid formula with adduct or precursor mass for all compounds.";
                            isValid = false;
                            break;
                        }
                    }
                    else if (string.IsNullOrEmpty(compoundInformation.Adduct))
                    {
                        if (double.IsNaN(compoundInformation.PrecursorMass) || compoundInformation.PrecursorMass <= 0)
                        {
                            this.validationErrorMessage += "Please enter a valid formula with adduct or precursor mass for all compounds.";
                            isValid = false;
                            break;
                        }
                    }
                    else if (!string.IsNullOrEmpty(compoundInformation.Formula) && string.IsNullOrEmpty(compoundInformation.Adduct))
                    {
                        if (double.IsNaN(compoundInformation.PrecursorMass) || compoundInformation.PrecursorMass <= 0)
                        {
                            this.validationErrorMessage += "Please enter a valid formula with adduct or precursor mass for all compounds.";
                            isValid = false;
                            break;
                        }
                    }
                    else if (!string.IsNullOrEmpty(compoundInformation.Formula) && Convert.ToInt32(compoundInformation.Charge) <=0)
                    {
                        if (double.IsNaN(compoundInformation.PrecursorMass) || compoundInformation.PrecursorMass <= 0)
                        {
                            this.validationErrorMessage += "Please enter the charge.";
                            isValid = false;
                            break;
                        }
                    }
                }

                if (!isValid)
                {
                    DisplayErrorMsgInCommunicator(validationErrorMessage, CommunicatorMessageType.Error);
                }
            }
            return isValid;
        }

        /// <summary>
        /// Serializes the whole collection as XML, creating the file or truncating an existing one;
        /// a blank name writes nothing.
        /// </summary>
        private void SaveCompoundList(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return;
            }

            var file = new FileInfo(fileName);

            using (var stream = file.Open(FileMode.Create, FileAccess.Write))
            {
                var serializer = new XmlSerializer(typeof(ObservableCollection<CompoundInfo>));
                serializer.Serialize(stream, this.CompoundCollection);
            }
        }

        /// <summary>
        /// Writes the list to a newly chosen XML file, empties the queue and reloads the list from
        /// that file through LoadCompoundList. The rows are then freshly imported objects and the
        /// tab follows the new file. The new-list flags are not changed here.
        /// </summary>
        private void SaveAsCompounds()
        {
            try
            {
                var dlg = new System.Windows.Forms.SaveFileDialog();
                dlg.Filter = "XML Files|*.xml";
                dlg.CreatePrompt = false;
                dlg.OverwritePrompt = true;
                dlg.CheckFileExists = false;
                dlg.CheckPathExists = false;
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    SaveCompoundList(dlg.FileName);
                    this.IsValueChanged = false;
                    this.ModifiedCompounds.Clear();
                    LoadCompoundList(dlg.FileName);
                }
            }
            catch (Exception ex)
            {
                DisplayErrorMsgInCommunicator(ex.Message, CommunicatorMessageType.Error);
            }
        }

        /// <summary>
        /// Asks whether to save. It returns false when the user agrees but validation fails or no
        /// file is chosen, and answering "No" returns true.
        /// </summary>
        public bool CheckToSaveChanges()
        {
            bool saveDataBase = true;

            if (System.Windows.MessageBox.Show(Resources.CollectionModified_WarningLabel, Resources.Confirmation_Header, System.Windows.MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                if (this.ValidateCompoundEntries())
                {
                    this.SaveCompounds();
                    // SaveCompounds may have cleared the new-list flags through SavetoXml. This
                    // therefore reads true after a direct save or a confirmed dialog, and false
                    // when the dialog was cancelled.
                    saveDataBase = !isNewCompoundList && this.isNewXcalList != true;
                    if (saveDataBase)
                    {
                        this.IsValueChanged = false;
                    }
                }
                else
                {
                    saveDataBase = false;
                }
            }
            return saveDataBase;
        }

        /// <summary>
        /// Fills the view according to the constructor flags. A new list gets a default name and
        /// one blank row; an SLD import or an XML list is opened through a file dialog. Returns
        /// true when content was created or loaded; a cancelled dialog or an exception gives false,
        /// and the exception text is shown.
        /// </summary>
        public bool OpenAndInitializeCompoundList()
        {
            bool isloaded = false;
            try
            {
                if (isNewCompoundList)
                {
                    CompoundListFile = Resources.NewLibrary_Label;
                    isloaded = true;
                    TabHeader = Resources.NewLibrary_Label;
                    this.AddCompound();
                   
                    if(this.CompoundCollection !=null && this.CompoundCollection.Count>0)
                    SelectedCompound = CompoundCollection[0];
                }
                else
                {
                    if (this.isNewXcalList == true)
                    {
                        System.Windows.Forms.OpenFileDialog dlg1 = new System.Windows.Forms.OpenFileDialog();
                        dlg1.CheckFileExists = true;
                        dlg1.Multiselect = false;
                        dlg1.Filter = "SLD Files|*.sld";
                        dlg1.RestoreDirectory = true;
                        if (dlg1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            LoadXCalCompoundList(dlg1.FileName);
                            isloaded = true;
                        }
                    }
                    else
                    {
                        System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
                        dlg.CheckFileExists = true;
                        dlg.Multiselect = false;
                        dlg.Filter = "XML Files|*.xml";
                        dlg.RestoreDirectory = true;
                        if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            this.LoadCompoundList(dlg.FileName);
                            isloaded = true;
                        }
                    }
                }
                CanExecute();

            }
            catch (Exception ex)
            {
                DisplayErrorMsgInCommunicator(ex.Message, CommunicatorMessageType.Error);
            }
            return isloaded;
        }

        /// <summary>
        /// Replaces the collection with the rows imported from an XML list, which the setter
        /// subscribes for change tracking, and selects the first row. The file name and tab header
        /// are updated only when an event aggregator is available.
        /// </summary>
        public void LoadCompoundList(string fileName)
        {
            var importExport = new ImportExport();
            this.CompoundCollection = importExport.ImportCompoundDatabase(fileName);
            if (this.CompoundCollection != null && this.CompoundCollection.Count > 0)
            {
                this.SelectedCompound = CompoundCollection[0];
            }
            if (this.eventAggregator != null)
            {
                this.CompoundListFile = fileName;
                this.TabHeader = Path.GetFileNameWithoutExtension(fileName);
                this.eventAggregator.GetEvent<AddWorkSpaceEvent>().Publish(5);
            }
        }

        /// <summary>
        /// Imports an SLD sequence as rows, using the saved or default field mapping. User text
        /// columns 1 to 5 are mapped from the first five CompoundListToUse entries, so that list
        /// must hold at least five entries when it is not empty. The imported rows then get default
        /// adduct, polarity, charge and precursor mass values.
        /// </summary>
        public void LoadXCalCompoundList(string fileName)
        {
            var importExport = new ImportExport();
            databaseFieldsMapParams = new DatabaseFieldsMapParams();
            GetDefaultSearchParameters();
            if (this.databaseFieldsMapParams.CompoundListToUse.Count() > 0)
            {
                mapUserLabelstoCompoundList.Clear();
                for(int i=0; i< 5; i++)
                {
                    mapUserLabelstoCompoundList.Add("User Text " + (i+1), this.GetCompoundList(databaseFieldsMapParams.CompoundListToUse[i]));
                }
               
            }
            this.CompoundCollection = importExport.ImportXcalsldToCompoundDatabase(fileName, mapUserLabelstoCompoundList);
            if (this.CompoundCollection != null && this.CompoundCollection.Count > 0)
            {
                if (databaseFieldsMapParams != null)
                {
                    // A blank adduct takes the configured AdductToUse, and every "+" polarity is
                    // replaced by the PolarityToUse mapping. A PolarityToUse value that
                    // GetPolarity does not recognise turns these rows' polarity into an empty
                    // string.
                    this.CompoundCollection.Where(x=> string.IsNullOrWhiteSpace(x.Adduct)).ToList().ForEach(i => i.Adduct = this.GetAdduct(databaseFieldsMapParams.AdductToUse));
                    this.CompoundCollection.Where(x => x.Polarity =="+").ToList().ForEach(i => i.Polarity = this.GetPolarity(databaseFieldsMapParams.PolarityToUse));
                    foreach (var comp in this.CompoundCollection)
                    {
                        comp.Charge = databaseFieldsMapParams.Charge;
                        // Every row takes the configured Charge. Rows with a formula and a zero
                        // precursor mass are priced here; CalculatePrecursorMass also rewrites
                        // their Status and IsValid and returns NaN for a bad formula or charge.
                        var precursorMass = double.Parse(comp.PrecursorMass.ToString(), NumberStyles.AllowDecimalPoint);
                        if(precursorMass == 0 && !string.IsNullOrWhiteSpace(comp.Formula))
                        {
                            comp.PrecursorMass = CalculatePrecursorMass(comp, precursorMass);
                        }
                    }
                }
                SelectedCompound = CompoundCollection[0];
            }
            if (this.eventAggregator != null)
            {
                this.CompoundListFile = fileName;
                this.TabHeader = Path.GetFileNameWithoutExtension(fileName);
                this.eventAggregator.GetEvent<AddWorkSpaceEvent>().Publish(5);
            }
        }

        /// <summary>
        /// Shows a message by replacing Message, so only the latest message is kept.
        /// </summary>
        private void DisplayErrorMsgInCommunicator(string message, CommunicatorMessageType messageType = CommunicatorMessageType.Error)
        {
            this.Message = new CommunicatorMessage { MessageText = message, MessageType = messageType };
        }

        /// <summary>
        /// A parameter that is not a CompoundInfo clears the selection, because the as-cast yields
        /// null.
        /// </summary>
        private void SelectedItemChanged(Object param)
        {
            try
            {
                this.SelectedCompound = param as CompoundInfo;

            }
            catch (Exception ex)
            {
                DisplayErrorMsgInCommunicator(ex.Message, CommunicatorMessageType.Error);
            }
        }

        /// <summary>
        /// Edits how a row's precursor is defined through a modal dialog, taking the row from a
        /// grid DataRecord. The dialog opens in formula mode unless formula, adduct or charge is
        /// incomplete and a positive precursor mass exists. On OK, formula mode copies formula,
        /// adduct, charge and polarity and recomputes the mass, which may be NaN. Mass mode keeps
        /// the entered mass and polarity and clears formula, adduct and charge. A row not yet
        /// queued is queued with a null status, which counts as empty.
        /// </summary>
        private void OpenCompoundListProcessingParameters(Object param)
        {
            try
            {
                CompoundListProcessingParamsViewModel compoundListProcessingView = null;
                CompoundInfo compoundInfo = null;
                if (param != null)
                {
                    DataRecord dr = param as DataRecord;
                    compoundInfo = dr.DataItem as CompoundInfo;

                    if (compoundInfo != null)
                    {
                        bool isFormulaSelected = true;

                        if (string.IsNullOrEmpty(compoundInfo.Formula) || string.IsNullOrEmpty(compoundInfo.Adduct)  || Convert.ToInt32(compoundInfo.Charge) <= 0)
                        {
                            if(compoundInfo.PrecursorMass >0)
                            isFormulaSelected = false;
                        }

                        // Dialog defaults: adduct "H" when none is set and charge 1 when none is
                        // set.
                        compoundListProcessingView = new CompoundListProcessingParamsViewModel
                        {
                            Formula = compoundInfo.Formula,
                            PrecursorMass = compoundInfo.PrecursorMass,
                            SelectedAdduct = string.IsNullOrEmpty(compoundInfo.Adduct) ? "H" : compoundInfo.Adduct,
                            SelectedPolarity = compoundInfo.Polarity,
                            Charge = compoundInfo.Charge==null ? 1 : Convert.ToInt32(compoundInfo.Charge),
                            IsPrecursorMassSelected = !isFormulaSelected,
                            IsFormulaSelected = isFormulaSelected
                        };
                        CompoundListProcessingParamsView csv = new CompoundListProcessingParamsView();
                        csv.Owner = Application.Current.MainWindow;
                        csv.DataContext = compoundListProcessingView;
                        csv.ShowDialog();
                    }
                }
                if (null != compoundListProcessingView)
                {
                    if (compoundListProcessingView.DialogResult == true)
                    {
                        if (compoundListProcessingView.IsFormulaSelected)
                        {
                            compoundInfo.Formula = compoundListProcessingView.Formula;
                            compoundInfo.Adduct = compoundListProcessingView.SelectedAdduct;
                            compoundInfo.Charge = compoundListProcessingView.Charge;
                            compoundInfo.Polarity = compoundListProcessingView.SelectedPolarity;
                            double preCursorMass = 0;
                            compoundInfo.PrecursorMass = CalculatePrecursorMass(compoundInfo, preCursorMass);
                        }
                        else if (compoundListProcessingView.IsPrecursorMassSelected)
                        {
                            compoundInfo.PrecursorMass = compoundListProcessingView.PrecursorMass;
                            compoundInfo.Polarity = compoundListProcessingView.SelectedPolarity;
                            compoundInfo.Formula = string.Empty;
                            compoundInfo.Adduct = string.Empty;
                            compoundInfo.Charge = null;
                        }

                        if (!ModifiedCompounds.Contains(compoundInfo))
                        {
                            compoundInfo.Status = null;
                            ModifiedCompounds.Add(compoundInfo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayErrorMsgInCommunicator(ex.Message, CommunicatorMessageType.Error);
            }
        }

        /// <summary>
        /// Opens the spectrum selection dialog with the current settings. On OK each changed
        /// setting is copied back, and any change clears all statuses so every row is reprocessed.
        /// Averaging turns recalibration off and disables it, and the recalibrate setter also
        /// clears statuses if recalibration was on.
        /// </summary>
        private void OpenSpectrumSelection()
        {
            try
            {
                SpectrumSelectionParameterViewModel spectrumSelectionParamsView = new SpectrumSelectionParameterViewModel(IsRecalibrateChecked);
                spectrumSelectionParamsView.IsBestSpectraSelected = this.isBestSpectraSelected;
                spectrumSelectionParamsView.IsSpectrumForCollisionEnergySelected = this.isSpectrumForCollisionEnergySelected;
                spectrumSelectionParamsView.IsAverageSpectraSelected = this.isAverageSpectraSelected;
                spectrumSelectionParamsView.IsIntenseSpectraSelected = this.isIntenseSpectraSelected;
                spectrumSelectionParamsView.MinimumNL = this.minimumNL;
                spectrumSelectionParamsView.SelectedPrecursorToleranceUnit = SelectedPrecursorToleranceUnit;
                spectrumSelectionParamsView.PrecursorTolerance = PrecursorTolerance;
                SpectrumSelectionParameter ssp = new SpectrumSelectionParameter();
                ssp.DataContext = spectrumSelectionParamsView;
                ssp.Owner = Application.Current.MainWindow;
                ssp.ShowDialog();
                bool isProcessingParamsChanged = false;
                if (null != spectrumSelectionParamsView)
                {
                    if (spectrumSelectionParamsView.DialogResult == true)
                    {
                        if (IsBestSpectraSelected != spectrumSelectionParamsView.IsBestSpectraSelected)
                        {
                            isProcessingParamsChanged = true;
                            IsBestSpectraSelected = spectrumSelectionParamsView.IsBestSpectraSelected;
                        }
                        if (IsSpectrumForCollisionEnergySelected != spectrumSelectionParamsView.IsSpectrumForCollisionEnergySelected)
                        {
                            isProcessingParamsChanged = true;
                            IsSpectrumForCollisionEnergySelected = spectrumSelectionParamsView.IsSpectrumForCollisionEnergySelected;
                        }
                        if (IsAverageSpectraSelected != spectrumSelectionParamsView.IsAverageSpectraSelected)
                        {
                            isProcessingParamsChanged = true;
                            IsAverageSpectraSelected = spectrumSelectionParamsView.IsAverageSpectraSelected;
                        }
                        if (IsIntenseSpectraSelected != spectrumSelectionParamsView.IsIntenseSpectraSelected)
                        {
                            isProcessingParamsChanged = true;
                            IsIntenseSpectraSelected = spectrumSelectionParamsView.IsIntenseSpectraSelected;
                        }
                        if (MinimumNL != spectrumSelectionParamsView.MinimumNL)
                        {
                            isProcessingParamsChanged = true;
                            MinimumNL = spectrumSelectionParamsView.MinimumNL;
                        }
                        if (SelectedPrecursorToleranceUnit != spectrumSelectionParamsView.SelectedPrecursorToleranceUnit)
                        {
                            isProcessingParamsChanged = true;
                            SelectedPrecursorToleranceUnit = spectrumSelectionParamsView.SelectedPrecursorToleranceUnit;
                        }
                        if (PrecursorTolerance != spectrumSelectionParamsView.PrecursorTolerance)
                        {
                            isProcessingParamsChanged = true;
                            PrecursorTolerance = spectrumSelectionParamsView.PrecursorTolerance;
                        }
                        if (isProcessingParamsChanged)
                        {
                            this.SetStatusToAllCompounds();
                        }
                        if (this.IsAverageSpectraSelected)
                        {
                            this.IsRecalibrateChecked = false;
                            this.IsRecalibrateEnabled = false;
                        }
                        else
                        {
                            this.IsRecalibrateEnabled = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayErrorMsgInCommunicator(ex.Message, CommunicatorMessageType.Error);
            }
        }

        /// <summary>
        /// Processes every row synchronously, without validation, database checks or saving, and
        /// leaves the records in ProcessedRecords for the caller. Every row without spectra gets
        /// "No Spectrum Found", which replaces any more specific status set during the search,
        /// unlike in ProcessCompoundList.
        /// </summary>
        public void ProcessCompounds()
        {
            try
            {

                processedRecords = new ObservableCollection<HmaDatabaseRecord>();

                foreach (var compoundInformation in this.CompoundCollection)
                {
                    compoundInformation.Status = "Pending...";
                    compoundInformation.IsThresholded = string.Empty;
                    compoundInformation.IsRecalibrated = string.Empty;
                    compoundInformation.IsAveraged = string.Empty;
                }

                if (CompoundCollection != null && CompoundCollection.Count > 0)
                {
                    foreach (var compoundInformation in CompoundCollection)
                    {
                        List<Scan> ms2Spectrum = FindMs2SpectraForCompound(compoundInformation);

                        if (null == ms2Spectrum || ms2Spectrum.Count == 0)
                        {
                            compoundInformation.Status = "No Spectrum Found";
                            continue;
                        }

                        compoundInformation.Status = "Processing...";

                        ProcessScanAndAddToDb(ms2Spectrum, compoundInformation);

                    }
                }

            }
            catch (Exception ex)
            {
                DisplayErrorMsgInCommunicator(ex.Message, CommunicatorMessageType.Error);
                this.IsWaitCursor = false;
            }
            finally
            {
                this.IsWaitCursor = false;
            }
        }
        /// <summary>
        /// Maps a stored adduct number to the name of the matching Adducts member; unlisted numbers
        /// give an empty string.
        /// </summary>
        private string GetAdduct(int adductValue)
        {
            switch (adductValue)
            {
                case (int)AdductType.H:
                    return AdductType.H.ToString();

                case (int)AdductType.Ag:
                    return AdductType.Ag.ToString();

                case (int)AdductType.NH4:
                    return AdductType.NH4.ToString();

                case (int)AdductType.Li:
                    return AdductType.Li.ToString();

                case (int)AdductType.Na:
                    return AdductType.Na.ToString();

                case (int)AdductType.Dip:
                    return AdductType.Dip.ToString();

                case (int)AdductType.K:
                    return AdductType.K.ToString();

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Maps the configured polarity codes to signs: 43 gives "+", 45 gives "-", and anything
        /// else gives an empty string.
        /// </summary>
        private string GetPolarity(int polarity)
        {
            switch (polarity)
            {
                case 43:
                    return "+";
                case 45:
                    return "-";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Casts the stored number to CompoundList and keeps it only if it is one of the listed
        /// members; every other number becomes NONE.
        /// </summary>
        private CompoundList GetCompoundList(int compoudVal)
        {
            switch ((CompoundList) compoudVal)
            {
                case CompoundList.COMPOUNDCLASS:
                    return CompoundList.COMPOUNDCLASS;

                case CompoundList.RTRANGE:
                    return CompoundList.RTRANGE;

                case CompoundList.STRUCTURE:
                    return CompoundList.STRUCTURE;

                case CompoundList.CASID:
                    return CompoundList.CASID;

                case CompoundList.CHEMSPIDERID:
                    return CompoundList.CHEMSPIDERID;

                case CompoundList.HMDBID:
                    return CompoundList.HMDBID;

                case CompoundList.KEGGID:
                    return CompoundList.KEGGID;

                case CompoundList.PUBCHEMID:
                    return CompoundList.PUBCHEMID;

                case CompoundList.TAG:
                    return CompoundList.TAG;

                case CompoundList.NONE:
                    return CompoundList.NONE;

                default:
                    return CompoundList.NONE;
            }
        }

        /// <summary>
        /// Loads the field mapping from the default options file when that file exists, replacing
        /// the object the caller created; otherwise that object fills in its own defaults. A
        /// malformed file makes the XmlSerializer throw to the caller.
        /// </summary>
        private void GetDefaultSearchParameters()
        {
            var fileName = this.databaseFieldsMapParams.GetDefaultMapOptionsFilePath();
            if (File.Exists(fileName))
            {
                var file = new FileInfo(fileName);

                using (var stream = file.Open(FileMode.Open, FileAccess.Read))
                {
                    var serializer = new XmlSerializer(typeof(DatabaseFieldsMapParams));
                    var mzSearchParams = (IDatabaseFieldsMapParams)serializer.Deserialize(stream);
                    this.databaseFieldsMapParams = mzSearchParams;
                }
            }
            else
            {
                this.databaseFieldsMapParams.GetDefaultMapOptionsValues();
            }
        }

        /// <summary>
        /// Writes the list to an SLD sequence file. Each row becomes a sample carrying the raw file
        /// name and folder, the formula as sample id, the compound as name, the precursor mass as
        /// sample weight, and the mapped user texts. Existing samples in the writer are cleared
        /// first, so the saved samples are the current rows; the writer is disposed after saving.
        /// </summary>
        private void SaveandSaveasSldFiles(string fileName, bool openExisting)
        {
            List<SampleInformation> sampleList = new List<SampleInformation>();
            SampleInformation sampleInformation = new SampleInformation();
            if (CompoundCollection != null && CompoundCollection.Count() > 0)
            {
                using (ISequenceFileWriter sequenceFileWriter = SequenceFileWriterFactory.CreateSequenceFileWriter(fileName, openExisting))
                {
                    sequenceFileWriter.Samples.Clear();

                    foreach (var compInfo in CompoundCollection)
                    {
                        sampleInformation = new SampleInformation
                        {
                            RawFileName = Path.GetFileNameWithoutExtension(compInfo.RawFile),
                            Path = Path.GetDirectoryName(compInfo.RawFile),
                            SampleId = compInfo.Formula,
                            SampleName = compInfo.Compound,
                            SampleWeight=compInfo.PrecursorMass
                        };
                        // Blank user label slots are filled while the first row is written; later
                        // calls find them set and change nothing.
                        CreateUserLabelsIfNotexits(sequenceFileWriter);
                        if (mapUserLabelstoCompoundList.Count > 0)
                        {
                            string[] userLabels = sequenceFileWriter.Info.UserLabel;
                            for (int labelIndex = 0; labelIndex < userLabels.Length; labelIndex++)
                            {
                                if (!string.IsNullOrWhiteSpace(userLabels[labelIndex]))
                                {
                                    // Two numbering schemes meet here. The mapping is keyed from
                                    // "User Text 1", while SetUserTextValuesForCompoundList
                                    // expects "User Text 0" for the first slot. Label index 0
                                    // therefore reads the "User Text 1" mapping and writes
                                    // UserText[0].
                                    var compVal = mapUserLabelstoCompoundList["User Text " + (labelIndex + 1)];
                                    string index = "User Text " + labelIndex;
                                    // Each mapped field copies one row value into the slot;
                                    // STRUCTURE stores the mol file path, not the file's contents.
                                    if(compVal != CompoundList.NONE)
                                    {
                                        if (compVal == CompoundList.COMPOUNDCLASS)
                                        {
                                            SetUserTextValuesForCompoundList(sampleInformation, compInfo.CompoundClass, index);
                                        }
                                        if (compVal == CompoundList.CASID)
                                        {
                                            SetUserTextValuesForCompoundList(sampleInformation, compInfo.CasId,index);
                                        }
                                        if (compVal == CompoundList.CHEMSPIDERID)
                                        {
                                            SetUserTextValuesForCompoundList(sampleInformation, compInfo.ChemSpiderId,index);
                                        }
                                        if (compVal == CompoundList.HMDBID)
                                        {
                                            SetUserTextValuesForCompoundList(sampleInformation, compInfo.HMDBId,index);
                                        }
                                        if (compVal == CompoundList.KEGGID)
                                        {
                                            SetUserTextValuesForCompoundList(sampleInformation, compInfo.KEGGId, index);
                                        }
                                        if (compVal == CompoundList.STRUCTURE)
                                        {
                                            SetUserTextValuesForCompoundList(sampleInformation, compInfo.MolFile, index);
                                        }
                                        if (compVal == CompoundList.PUBCHEMID)
                                        {
                                            SetUserTextValuesForCompoundList(sampleInformation, compInfo.PubChemId, index);
                                        }
                                        if (compVal == CompoundList.RTRANGE)
                                        {
                                            SetUserTextValuesForCompoundList(sampleInformation, compInfo.RtRange, index);
                                        }
                                        if (compVal == CompoundList.TAG)
                                        {
                                            SetUserTextValuesForCompoundList(sampleInformation, compInfo.Tag, index);
                                        }

                                    }
                                   
                                }
                            }
                        }
                        
                        sampleList.Add(sampleInformation);
                    }

                    foreach (var sampleInfo in sampleList)
                    {
                        sequenceFileWriter.Samples.Add(sampleInfo);
                    }
                    sequenceFileWriter.Save();
                }
            }
        }
        /// <summary>
        /// Names empty sequence label slots 0 to 4 after the mapped field, using the enum member
        /// name such as "CASID". Slots that already have a label, or that map to NONE, keep their
        /// text. Does nothing without sequence info or a mapping.
        /// </summary>
        private void CreateUserLabelsIfNotexits(ISequenceFileWriter seqWriter)
        {
            if(seqWriter.Info != null && mapUserLabelstoCompoundList.Count >0)
            {
                
                for (int i = 0; i < 5; i++)
                {
                    if (string.IsNullOrWhiteSpace(seqWriter.Info.UserLabel[i]))
                    {
                        if (mapUserLabelstoCompoundList["User Text " + (i + 1)] != CompoundList.NONE)
                        {
                            var compVal = mapUserLabelstoCompoundList["User Text " + (i + 1)];
                            seqWriter.Info.UserLabel[i] = compVal.ToString();
                        }
                    }
                    
                }
            }
        }
        /// <summary>
        /// Writes a value into UserText slot 0 to 4, chosen by the keys "User Text 0" to "User Text
        /// 4"; any other key is ignored.
        /// </summary>
        private void SetUserTextValuesForCompoundList(SampleInformation sampleInformation, string compoundInfoValue, string userText)
        {
            switch (userText)
            {
                case "User Text 0":
                    sampleInformation.UserText[0] = compoundInfoValue;
                    break;

                case "User Text 1":
                    sampleInformation.UserText[1] = compoundInfoValue;
                    break;

                case "User Text 2":
                    sampleInformation.UserText[2] = compoundInfoValue;
                    break;

                case "User Text 3":
                    sampleInformation.UserText[3] = compoundInfoValue;
                    break;

                case "User Text 4":
                    sampleInformation.UserText[4] = compoundInfoValue;
                    break;

                default:
                    break;
            }
        }
        #endregion Private Methods
    }
}

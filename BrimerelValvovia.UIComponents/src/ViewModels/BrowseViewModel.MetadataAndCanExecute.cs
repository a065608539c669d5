/*
 * Unlocks a password-restricted spectral library, builds plot data and title text for a stored
 * spectrum, and fills empty spectrum metadata from each spectrum's scan filter. Filling starts in
 * FillSpectrumMetaDataFeilds, which asks for confirmation and calls
 * UpdateMetadataInformationFromScanFilter; that method walks the chosen compounds and spectra,
 * writes the changed compounds to the library, adds a maintenance record, refreshes the grid and
 * reports a summary. The Can*Execute predicates read ReadOnly, IsLibraryUnLocked, DataBaseFile and
 * the DatabaseSecurity flags. ApplyPassword changes those flags and then raises CanExecuteChanged,
 * so bound commands re-query these predicates after an unlock.
 */
using System;
using BrimerelValvovia.UIComponents.BaseClasses;
using BrimerelValvovia.UIComponents.Interface;
using BrimerelValvovia.UIComponents.Views;
using System.Data;
using System.IO;
using Prism.Commands;
using System.Windows;
using BrimerelValvovia.UIComponents.Classes;
using System.Windows.Threading;
using BrimerelValvovia.LibrarySearch.SearchAlgorithms;
using System.Reflection;
using BrimerelValvovia.CommonCore.PeakDetect;
using BrimerelValvovia.CommonCore.PlotCore;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Data.SQLite;
using Prism.Events;
using BrimerelValvovia.UIComponents.Events;
using System.ComponentModel;
using BrimerelValvovia.CommonCore.Data.Interfaces;
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.CommonCore.Data.FilterEnums;
using BrimerelValvovia.SpectralCuration;
using System.Web.Script.Serialization;
using BrimerelValvovia.CommonCore.WpfMOLFileIO;
using BrimerelValvovia.CommonCore.Element;
using BrimerelValvovia.CommonCore.RawFileReader;
using TextBlock = BrimerelValvovia.CommonCore.PlotCore.TextBlock;

namespace BrimerelValvovia.UIComponents.ViewModels
{
    public partial class BrowseViewModel : BaseViewModel, IBrowseViewModel, IDataErrorInfo
    {
        #region Instance Members
        /// <summary>
        /// Bound flag for a check box in the password dialog; AccessRestrictedLibrary sets it to
        /// false before showing the dialog, and SetProperty raises the change notification so the
        /// binding updates.
        /// </summary>
        public bool EnableCheckBox
        {
            get { return enableCheckBox; }
            set { SetProperty(ref enableCheckBox, value, nameof(EnableCheckBox)); }
        }

        //for validation
        public string Error
        {
            // Holds the message from the most recent indexer lookup; the indexer overwrites it on
            // every call.
            get;set;
        }
        /// <summary>
        /// IDataErrorInfo indexer that WPF bindings query by property name. Only
        /// IntensityTresholdForLibrarySpectrums is checked: 100 passes and 101 gets the message.
        /// Every other name returns null, which the binding treats as valid.
        /// </summary>
        public string this[string propertyName]
        {
            get
            {
                // Cleared first so an error left by an earlier lookup is not returned for a
                // different property.
                Error = null;

                if (propertyName == "IntensityTresholdForLibrarySpectrums")
                {
                    if (IntensityTresholdForLibrarySpectrums > 100)
                    {
                        Error = "Value must be less than or equal to 100 ";
                    }
                }
                return Error;
            }
        }
        #endregion

        /// <summary>
        /// Compares the text typed in the dialog with the decrypted stored password. On a mismatch
        /// it shows the error label and returns with the dialog still open. On a match it clears
        /// the lock flags, closes the dialog and refreshes command availability.
        /// </summary>
        private void ApplyPassword()
        {
            if (dbPassword.PasswordTxt.Password != DatabaseSecurity.Decrypt(DatabaseSecurity.Password, "<encryption-key>"))
            {
                dbPassword.PasswordErrorLbl.Content = Properties.Resources.PasswordIncorrectValidationMsg;
                return;
            }
            // These three flags are what the Can*Execute predicates read, so they must be set
            // before any RaiseCanExecuteChanged call below, or the commands would keep their
            // locked state.
            DatabaseSecurity.IsDBLocked = false;
            ReadOnly = false;
            IsLibraryUnLocked = true;
            dbPassword.Close();

            // IsDBLocked and IsLibraryUnLocked were just set, so in effect this branch runs only
            // when the library is not partially editable and DatabaseSecurity.ReadOnly is true. It
            // marks the database dirty and re-queries the three editing commands.
            if (!DatabaseSecurity.IsPartialEdit && DatabaseSecurity.ReadOnly && !DatabaseSecurity.IsDBLocked && IsLibraryUnLocked)
            {
                IsDatabaseDirty = true;
                IsPartialEdits = false;
                FillEmptyFieldsCommand.RaiseCanExecuteChanged();
                FillCompoundMetadataCommand.RaiseCanExecuteChanged();
                RemoveDuplicatesCommand.RaiseCanExecuteChanged();
            }
            // Export and SaveAs are refreshed on every successful unlock, whichever branch above
            // ran.
            ExportCommand.RaiseCanExecuteChanged();
            SaveAsCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Runs from the Cancel button that AccessRestrictedLibrary wires to ClosePasswordCommand.
        /// It closes the dialog without unlocking anything. When the dbSearch field is set, it
        /// first restores IsPartialEdits from the library's partial-edit setting.
        /// </summary>
        private void ClosePassword()
        {
            if (dbSearch != null)
            {
                IsPartialEdits = !dbSearch.GetSpectralLibrary().GetIsPartialEditable();
            }

            dbPassword.Close();
        }

        /// <summary>
        /// GraphicsScan instance of the selected spectrum from the GridControl.
        /// </summary>
        private GraphicsScan CreateGraphicsScanFromSpectrum(HmaSpectrumData spectrum, bool isCentroid)
        {
            double maxMass = 0;
            double maxIntensity = 0;
            // An empty mass array gives null, so callers must handle a missing scan. blobIntensity
            // must have at least as many elements as blobMass, because the loop indexes both
            // arrays with the same i.
            if (spectrum.blobMass.Length != 0)
            {

                PeaksPoint[] peaksArray = new PeaksPoint[spectrum.blobMass.Length];

                for (int i = 0; i < spectrum.blobMass.Length; i++)
                {
                    peaksArray[i].Position = spectrum.blobMass[i];
                    peaksArray[i].Intensity = spectrum.blobIntensity[i];
                }
                // The two maxima are taken separately. For peaks (100, 50) and (200, 10),
                // BasePeakIntensity is 50 and BasePeakMass is 200.
                maxIntensity = spectrum.blobIntensity.Max();
                maxMass = spectrum.blobMass.Max();

                PeaksPointArray peaksPointArray = new PeaksPointArray();
                peaksPointArray.PointsArray(peaksArray);

                GraphicsScan graphicscan;
                graphicscan = new GraphicsScan(1);
                graphicscan.BasePeakMass = maxMass;
                graphicscan.BasePeakIntensity = maxIntensity;
                graphicscan.IsCentroid = isCentroid;
                graphicscan.ScanNumber = spectrum.Scannumber;

                // The range comes from the scan filter text. When the filter defines no range, the
                // observed min..max of the masses is used, so the block below always has a range
                // to index.
                var definition = ScanDefinition.FromString(spectrum.ScanFilter);
                if (spectrum != null)
                {
                    if (spectrum.blobMass != null && spectrum.blobMass.Length != 0)
                    {
                        if (definition.Ranges == null || definition.Ranges.Length == 0)
                        {
                            definition.Ranges = new[] { new Range
                            {
                                Low = spectrum.blobMass.Min(),
                                High = spectrum.blobMass.Max()
                            }};
                        }
                    }
                }
                // The display axis is padded by 10 on each side and floored at 0, while the
                // segment keeps the unpadded bounds. A range of 50–500 gives an axis of 40–510; a
                // range of 8–300 gives 0–310.
                if (definition.Ranges.Length != 0)
                {
                    graphicscan.LowMass = definition.Ranges[0].Low > 10 ? definition.Ranges[0].Low - 10 : 0;
                    graphicscan.HighMass = definition.Ranges[0].High + 10;
                    graphicscan.SetSegmentMassRange(definition.Ranges[0].Low, definition.Ranges[0].High, 0);
                }
                // Readings are attached last, after the mass limits and segment range are set on
                // the scan.
                graphicscan.SetReadings(peaksPointArray, peaksPointArray.Length, 0);
                return graphicscan;
            }
            return null;
        }

        private TextBlock CreatePlotTitles(HmaSpectrumData spectrum)
        {
            if (spectrum != null)
            {
                TextBlock tb = new TextBlock
                      (10, 2, new PlotFont("Arial", 6));

                if (!String.IsNullOrEmpty(spectrum.RawFileURL))
                {
                    // Only the text after the last backslash is kept as the file name.
                    // CleanFileName then strips characters that are invalid in file names,
                    // replacing them with nothing.
                    var rawfilename = spectrum.RawFileURL.Split('\\');

                    // Only the first intensity is tested. An empty intensity array makes
                    // FirstOrDefault return 0, which takes the branch without NL, so Max is never
                    // called on an empty array. With RT 3.14159 and max intensity 1234567, the
                    // header reads "RT: 3.14   NL: 1.23e06".
                    if (spectrum.blobIntensity.FirstOrDefault() > 0)
                    {
                        var header = string.Format("{0} \tScan: {1}   RT: {2:F2}   NL: {3:0.##e00}", 
                            CleanFileName(rawfilename[rawfilename.Length - 1], string.Empty), 
                            spectrum.Scannumber, spectrum.RT, spectrum.blobIntensity.Max());

                        tb.Add(header, 0, 0, PlotColor.Blue, true);
                    }
                    else
                    {
                        var header = string.Format("{0} \tScan: {1}   RT: {2:F2}",
                            CleanFileName(rawfilename[rawfilename.Length - 1], string.Empty),
                            spectrum.Scannumber, spectrum.RT);
                        tb.Add(header, 0, 0, PlotColor.Blue, true);
                    }

                    var footText = string.Format("{0}", spectrum.ScanFilter);
                    tb.Add(footText, 0, 1, PlotColor.Red, true);
                    return tb;
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces each character the platform reports as invalid in file names with replaceWith.
        /// With the default, "a:b" becomes "a-b"; with an empty string it becomes "ab". Characters
        /// that are valid are kept as they are.
        /// </summary>
        private string CleanFileName(string toCleanPath, string replaceWith = "-")
        {
            //http://stackoverflow.com/questions/18577501/converting-any-string-into-a-safe-filename-in-c-sharp
            string resultstring = toCleanPath;
            foreach (char c in System.IO.Path.GetInvalidFileNameChars())
            {
                resultstring = resultstring.Replace(c.ToString(), replaceWith);
            }
            return resultstring;
        }

        /// <summary>
        /// Publishes AddWorkSpaceEvent with payload 4, and the subscriber chooses the workspace
        /// from that value. Any exception thrown while publishing is shown in the communicator
        /// instead of propagating to the command.
        /// </summary>
        private void OpenCompoundListView()
        {
            try
            {
                if (eventAggregator != null)
                {
                    eventAggregator.GetEvent<AddWorkSpaceEvent>().Publish(4);
                }
            }
            catch (Exception ex)
            {
                DisplayErrorMsgInCommunicator(ex.Message);
            }
        }

        /// <summary>
        /// This predicate and the two that follow always return true, so their commands are never
        /// disabled.
        /// </summary>
        private bool CanExecuteNewCompoundList()
        {
            return true;
        }

        private bool CanExecuteOpenCompoundList()
        {
            return true;
        }

        private bool CanExecuteOpenSldCompoundList()
        {
            return true;
        }

        /// <summary>
        /// Same as OpenCompoundListView, but publishes payload 3.
        /// </summary>
        private void NewCompoundListView()
        {
            try
            {
                if (eventAggregator != null)
                {
                    eventAggregator.GetEvent<AddWorkSpaceEvent>().Publish(3);
                }
            }
            catch (Exception ex)
            {
                DisplayErrorMsgInCommunicator(ex.Message);
            }
        }

        /// <summary>
        /// Builds the modal password dialog with this view model as its DataContext, so the
        /// dialog's bindings resolve against these properties and commands. ShowDialog blocks until
        /// ApplyPassword or ClosePassword closes the window. Any exception during setup is reported
        /// in the communicator.
        /// </summary>
        private void AccessRestrictedLibrary()
        {
            try
            {
                dbPassword = new DBPassword();
                dbPassword.Title = Properties.Resources.PasswordRestrictedAccessTitle;
                dbPassword.PasswordGroupBox.Header = Properties.Resources.PasswordWriteAccessHeader;
                dbPassword.PasswordMinLengthLbl.Visibility = Visibility.Hidden;
                dbPassword.DataContext = this;
                // IsPartialEdits is seeded from the library's security setting so the dialog opens
                // showing the current partial-edit state.
                EnableCheckBox = false;
                IsPartialEdits = DatabaseSecurity.IsPartialEdit;
                dbPassword.PasswordTxt.Focusable = true;
                dbPassword.PasswordTxt.Focus();
                // FindName must return a Button named CancelButton. Otherwise the assignment that
                // follows throws, and the catch reports it before the dialog is shown.
                var button = dbPassword.FindName("CancelButton") as Button;
                button.Command = ClosePasswordCommand;
                dbPassword.ShowDialog();
            }
            catch (Exception ex)
            {
                DisplayErrorMsgInCommunicator(ex.Message);
            }
        }

        /// <summary>
        /// Cancel in the confirmation box does nothing. On OK, the wait cursor stays on for the
        /// whole update, and the finally block turns it off on both success and failure.
        /// DataBaseFile is passed on as the file that RawFileReaderAdapter opens.
        /// </summary>
        private void FillSpectrumMetaDataFeilds()
        {
            if (MessageBox.Show(Properties.Resources.FillEmptyFields_PopUp_Label, Properties.Resources.FillEmptyFields_PopUp_header, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {

                try
                {
                    IsWaitCursor = true;
                    UpdateMetadataInformationFromScanFilter(DataBaseFile);
                }
                catch (Exception ex)
                {
                    IsWaitCursor = false;

                    DisplayErrorMsgInCommunicator(ex.Message);
                }
                finally
                {
                    IsWaitCursor = false;
                }



            }
        }

        /// <summary>
        /// Fills empty or placeholder metadata on MS2 through MS10 spectra from their scan filters
        /// and writes the changed compounds back to the library. A non-null listToUse replaces the
        /// default selection, which is the checked compounds if any exist and otherwise every
        /// database entry. isUpdating tracks a change per compound and isUpdating1 a change per
        /// spectrum. The summary text always goes into messageToDisplay; a pop-up appears only when
        /// showPopUpMessage is true.
        /// </summary>
        private void UpdateMetadataInformationFromScanFilter(string databaseName, List<HmaDatabaseRecord> listToUse = null, bool showPopUpMessage = true)
        {
            // Scan filters are parsed through the object returned for databaseName. When the
            // factory returns null, no spectrum passes the check below, and the method ends on the
            // "No spectra updated" path.
            IRawDataExtended file = RawFileReaderAdapter.FileFactory(databaseName);
            int count = 0;
            List<HmaDatabaseRecord> entriesFromDataBase = GetEntriesFromDataBase();

            // entriesFromDataBase is loaded even when it is not iterated, because its count is
            // used in the summary message when no compounds are checked.
            List<HmaDatabaseRecord> lstToUse = this.CheckedRecords.Count > 0 ? this.CheckedRecords : entriesFromDataBase;
            LibrarySearchDB dbSearch = new LibrarySearchDB(this.DataBaseFile);


            foreach (HmaDatabaseRecord entry in (listToUse != null ? listToUse : lstToUse))
            {
                bool isUpdating = false;
                bool isUpdating1 = false;
                // When any compound is checked, only spectra marked IsSelected are processed. This
                // also applies to the spectra of a caller-supplied listToUse.
                IEnumerable<HmaSpectrumData> specRecords = (this.CheckedRecords.Count > 0) ? entry.SpectrumData.Where(x => x.IsSelected == true) : entry.SpectrumData;
                foreach (HmaSpectrumData spectrum in specRecords)
                {
                    isUpdating1 = false;
                    if (!String.IsNullOrEmpty(spectrum.ScanFilter) && file != null)
                    {
                        // Two parses of the same text: the reader's filter supplies reaction,
                        // polarity, ionization and analyzer values, and ScanDefinition supplies
                        // the MS order.
                        IScanFilter scanfilter = file.GetFilterFromString(spectrum.ScanFilter);
                        var definition = ScanDefinition.FromString(spectrum.ScanFilter);
                        // MS order 1 and orders above 10 are skipped, so their spectra are neither
                        // changed nor counted.
                        if (definition.MsOrder >= 2 && definition.MsOrder <= 10)
                        {
                            // Null or empty, "N/A", "0.0" and "0.00" count as missing, but "0"
                            // does not. The fill value is the first reaction's energy in F0
                            // format, so 35.4 becomes "35".
                            if ((String.IsNullOrEmpty(spectrum.CollisionEnergy)) || (spectrum.CollisionEnergy.Equals("N/A")) || (spectrum.CollisionEnergy.Equals("0.0")) || (spectrum.CollisionEnergy.Equals("0.00")))
                            {
                                spectrum.CollisionEnergy = scanfilter.GetReaction(0).CollisionEnergy.ToString("F0");
                                isUpdating = true;
                                isUpdating1 = true;
                            }
                            // Unlike the other fields, the neutral mass is recomputed whenever a
                            // formula exists. Spaces are removed from the formula and written back
                            // to the entry before simulation, and the stored mass is replaced
                            // whenever it differs from the simulated one.
                            if (!String.IsNullOrEmpty(entry.Formula))
                            {
                                entry.Formula = entry.Formula.Replace(" ", "");
                                Simulation simulation = new Simulation
                                {
                                    CentroidAlgorithm = CentroidAlgorithm.Orbitrap,
                                    MergeWidth = 3,
                                    AddWater = false,
                                    Adduct = "",
                                    AdductConcentration = Simulation.Concentration.Low,
                                    Charge = 0,
                                    FastCentroidMode = true,
                                    FormulaToSimulate = entry.Formula,
                                    IsPeptide = false,
                                    Style = Simulation.OutputStyle.AveragedCentroided,
                                    ResolvingPower = 100000 // Providing default Resolution value to get constant centroid mass across the multiple charge spectrum

                                };

                                var result = simulation.Simulate();

                                double mass = 0;
                                if (result != null)
                                {
                                    // A non-null result must contain at least one element; the
                                    // first element's mass is used. A null result leaves mass at
                                    // 0.
                                    mass = result[0].Mass;
                                }
                                if (spectrum.Neutralmass != mass)
                                {
                                    spectrum.Neutralmass = mass;
                                    isUpdating = true;
                                    isUpdating1 = true;
                                }
                            }
                            // The precursor mass is filled only when it is exactly 0; any other
                            // stored value is kept.
                            if (spectrum.Precusormass == 0)
                            {
                                spectrum.Precusormass = scanfilter.GetReaction(0).PrecursorMass;
                                isUpdating = true;
                                isUpdating1 = true;
                            }

                            // An empty polarity is taken from the filter: "Positive" becomes "+"
                            // and any other value becomes "-". An existing sign that disagrees
                            // with a positive or negative filter is overwritten to match it.
                            if (string.IsNullOrEmpty(spectrum.Polarity))
                            {
                                spectrum.Polarity = scanfilter.Polarity.ToString();
                                spectrum.Polarity = spectrum.Polarity == "Positive" ? "+" : "-";
                                isUpdating = true;
                                isUpdating1 = true;
                            }
                            else if (scanfilter.Polarity == PolarityType.Positive && spectrum.Polarity == "-")
                            {
                                spectrum.Polarity = "+";
                                isUpdating = true;
                                isUpdating1 = true;

                            }
                            else if (scanfilter.Polarity == PolarityType.Negative && spectrum.Polarity == "+")
                            {
                                spectrum.Polarity = "-";
                                isUpdating = true;
                                isUpdating1 = true;
                            }

                            // Six activation types map to short codes. The update flags are set
                            // whenever the field was empty, even if no branch matched.
                            if (string.IsNullOrEmpty(spectrum.FragmentationMode))
                            {
                                if (scanfilter.GetReaction(0).ActivationType == ActivationType.CollisionInducedDissociation)
                                {
                                    spectrum.FragmentationMode = "CID";
                                }
                                else if (scanfilter.GetReaction(0).ActivationType == ActivationType.ElectronCaptureDissociation)
                                {
                                    spectrum.FragmentationMode = "ECD";
                                }
                                else if (scanfilter.GetReaction(0).ActivationType == ActivationType.ElectronTransferDissociation)
                                {
                                    spectrum.FragmentationMode = "ETD";
                                }
                                else if (scanfilter.GetReaction(0).ActivationType == ActivationType.HigherEnergyCollisionalDissociation)
                                {
                                    spectrum.FragmentationMode = "HCD";
                                }
                                else if (scanfilter.GetReaction(0).ActivationType == ActivationType.MultiPhotonDissociation)
                                {
                                    spectrum.FragmentationMode = "MPD";
                                }
                                else if (scanfilter.GetReaction(0).ActivationType == ActivationType.UltraVioletPhotoDissociation)
                                {
                                    spectrum.FragmentationMode = "UVPD";
                                }
                                isUpdating = true;
                                isUpdating1 = true;

                            }
                            // "0" is treated as an empty ionization mode. ElectroSpray, NanoSpray,
                            // APCI and ChemicalIonization map to ESI, NSI, APCI and CI.
                            if (string.IsNullOrEmpty(spectrum.IonizationMode) || spectrum.IonizationMode == "0")
                            {
                                if (scanfilter.IonizationMode == IonizationModeType.ElectroSpray)
                                {
                                    spectrum.IonizationMode = "ESI";
                                }
                                else if (scanfilter.IonizationMode == IonizationModeType.NanoSpray)
                                {
                                    spectrum.IonizationMode = "NSI";
                                }
                                else if (scanfilter.IonizationMode == IonizationModeType.AtmosphericPressureChemicalIonization)
                                {
                                    spectrum.IonizationMode = "APCI";
                                }
                                else if (scanfilter.IonizationMode == IonizationModeType.ChemicalIonization)
                                {
                                    spectrum.IonizationMode = "CI";
                                }
                                isUpdating = true;
                                isUpdating1 = true;

                            }
                            // Four analyzer types are mapped; TQMS is written as "TSQ" and SQMS as
                            // "SSQ".
                            if (string.IsNullOrEmpty(spectrum.MassAnalyzer))
                            {
                                if (scanfilter.MassAnalyzer == MassAnalyzerType.MassAnalyzerFTMS)
                                {
                                    spectrum.MassAnalyzer = "FTMS";
                                }
                                else if (scanfilter.MassAnalyzer == MassAnalyzerType.MassAnalyzerITMS)
                                {
                                    spectrum.MassAnalyzer = "ITMS";
                                }
                                else if (scanfilter.MassAnalyzer == MassAnalyzerType.MassAnalyzerTQMS)
                                {
                                    spectrum.MassAnalyzer = "TSQ";
                                }
                                else if (scanfilter.MassAnalyzer == MassAnalyzerType.MassAnalyzerSQMS)
                                {
                                    spectrum.MassAnalyzer = "SSQ";
                                }
                                isUpdating = true;
                                isUpdating1 = true;

                            }
                            // count goes up for every spectrum that passes the MS-order check,
                            // whether or not any field changed. This count is the number reported
                            // in the messages and the maintenance record.
                            count = count + 1;
                        }
                    }
                    // A spectrum is added once for each pass in which at least one of its fields
                    // changed.
                    if (isUpdating1)
                    {
                        modifiedSpectrumCollection.Add(spectrum);
                    }
                }
                if (isUpdating)
                {
                    // The Contains check keeps each compound in the shared collection only once.
                    if (!modifiedCompoundCollection.Contains(entry))
                    {
                        modifiedCompoundCollection.Add(entry);
                    }

                }
            }
            // All changed compounds are written in one UpdateCompoundEntry call through the local
            // LibrarySearchDB. A maintenance record is then added, dated with today's date in
            // "yyyy MM dd" format and carrying count. The grid is then reloaded and the database
            // marked dirty.
            if (modifiedCompoundCollection.Any())
            {
                if (dbSearch != null)
                {
                    dbSearch.GetSpectralLibrary().UpdateCompoundEntry(DataBaseFile, modifiedCompoundCollection);
                }

                HmaDataBaseMaintenanceRecord dh = new HmaDataBaseMaintenanceRecord();
                dh.Description = BrimerelValvovia.UIComponents.Properties.Resources.SpectrumMetadataUpdated;
                dh.Date = DateTime.Now.Date.ToString("yyyy MM dd");
                dh.NoofCompoundsModified = count;
                dbSearch.GetSpectralLibrary().AddMaintainanceEntry(dh);
                // Refresh the Grid with the new values which might be shown for the modified entity like spectrum added or deleted.
                DisplayAllEntriesInDatabase(true);
                IsDatabaseDirty = true;
                // The wording depends on whether every checked compound changed. With 5 checked, 3
                // changed and count 7, the message reads "7  spectrum updated for 3 compound(s) of
                // 5 selected compound(s)."
                if (CheckedRecords.Count > 0)
                {
                    if (CheckedRecords.Count == modifiedCompoundCollection.Count)
                    {
                        messageToDisplay = count + " spectrum updated for " + modifiedCompoundCollection.Count + " selected compound(s).";
                        if (showPopUpMessage)
                        {
                            MessageBox.Show(count + " spectrum updated for " + modifiedCompoundCollection.Count + " selected compound(s).", BrimerelValvovia.UIComponents.Properties.Resources.FillEmptyFields_PopUp_header);
                        }
                        
                    }
                    else
                    {
                        messageToDisplay = count + "  spectrum updated for " + modifiedCompoundCollection.Count + " compound(s) of " + CheckedRecords.Count + " selected compound(s).";
                        if (showPopUpMessage)
                        {
                            MessageBox.Show(count + "  spectrum updated for " + modifiedCompoundCollection.Count + " compound(s) of " + CheckedRecords.Count + " selected compound(s).", BrimerelValvovia.UIComponents.Properties.Resources.FillEmptyFields_PopUp_header);
                        }
                        
                    }
                }
                else
                {
                    if (entriesFromDataBase.Count == modifiedCompoundCollection.Count)
                    {
                        messageToDisplay = count + " spectra updated for " + modifiedCompoundCollection.Count + " total compound(s).";
                        if (showPopUpMessage)
                        {
                            MessageBox.Show(count + " spectrum updated for " + modifiedCompoundCollection.Count + " total compound(s).", BrimerelValvovia.UIComponents.Properties.Resources.FillEmptyFields_PopUp_header);
                        }
                        
                    }
                    else
                    {
                        messageToDisplay = count + " spectra updated for " + modifiedCompoundCollection.Count + " compound(s) of " + entriesFromDataBase.Count + " total compound(s).";
                        if (showPopUpMessage)
                        {
                            MessageBox.Show(count + " spectrum updated for " + modifiedCompoundCollection.Count + " compound(s) of " + entriesFromDataBase.Count + " total compound(s).", BrimerelValvovia.UIComponents.Properties.Resources.FillEmptyFields_PopUp_header);
                        }
                        
                    }
                }
                // The collection is a field shared across runs; clearing it here means the next
                // run starts empty, and the other branch is reached only when it is already empty.
                modifiedCompoundCollection.Clear();
            }
            else
            {
                // Nothing changed, so nothing is written or logged; only the "No spectra updated"
                // message is produced.
                if (CheckedRecords.Count > 0)
                {
                    messageToDisplay = "No spectra updated for " + CheckedRecords.Count + " selected compound(s).";
                    if (showPopUpMessage)
                    {
                        MessageBox.Show("No spectra updated for " + CheckedRecords.Count + " selected compound(s).", BrimerelValvovia.UIComponents.Properties.Resources.FillEmptyFields_PopUp_header);
                    }
                        
                }
                else
                {
                    messageToDisplay = "No spectra updated for " + entriesFromDataBase.Count + " total compound(s).";
                    if (showPopUpMessage)
                    {
                        MessageBox.Show("No spectra updated for " + entriesFromDataBase.Count + " total compound(s).", BrimerelValvovia.UIComponents.Properties.Resources.FillEmptyFields_PopUp_header);
                    }
                        
                }
            }
        }

        /// <summary>
        /// Sorts a semicolon-separated class list in place using the default culture-aware string
        /// order. "b;a;c" becomes "a;b;c", and "b;;a" becomes ";a;b" because the empty piece sorts
        /// first. A value with no semicolon is left unchanged. CompoundClass must not be null.
        /// </summary>
        private void SortCompoundClass(HmaDatabaseRecord entry)
        {
            if (entry.CompoundClass.Contains(";"))
            {
                var splitvalues = entry.CompoundClass.Split(';');
                Array.Sort(splitvalues);
                entry.CompoundClass = String.Join(";", splitvalues);
            }
        }

        /// <summary>
        /// With a file open that is neither read-only nor password-protected, the result is true.
        /// Otherwise, it is true only when a file is set, the view model is not ReadOnly, the
        /// library is unlocked and the database is not locked. An empty DataBaseFile always gives
        /// false. For a protected library, the result is false until ApplyPassword sets the flags
        /// and then true.
        /// </summary>
        public bool CanFillEmptyFieldsExecute()
        {
            if (string.IsNullOrEmpty(DataBaseFile) || DatabaseSecurity.ReadOnly || DatabaseSecurity.IsPasswordProtected)
            {
                if (!string.IsNullOrEmpty(DataBaseFile) && !ReadOnly && IsLibraryUnLocked && !DatabaseSecurity.IsDBLocked)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same rule as CanFillEmptyFieldsExecute.
        /// </summary>
        public bool CanRemoveDuplicateSpectrumsExecute()
        {
            if (string.IsNullOrEmpty(DataBaseFile) || DatabaseSecurity.ReadOnly || DatabaseSecurity.IsPasswordProtected)
            {
                if (!string.IsNullOrEmpty(DataBaseFile) && !ReadOnly && IsLibraryUnLocked && !DatabaseSecurity.IsDBLocked)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same rule as CanFillEmptyFieldsExecute; RemoveDuplicatesCommand is one of the commands
        /// ApplyPassword re-queries.
        /// </summary>
        public bool CanRemoveDuplicatesExecute()
        {
            if (string.IsNullOrEmpty(DataBaseFile) || DatabaseSecurity.ReadOnly || DatabaseSecurity.IsPasswordProtected)
            {
                if (!string.IsNullOrEmpty(DataBaseFile) && !ReadOnly && IsLibraryUnLocked && !DatabaseSecurity.IsDBLocked)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same rule as CanFillEmptyFieldsExecute, but each evaluation also sets
        /// IsSpecturalCurationEnabled to match the result. Every CanExecute query therefore updates
        /// that bound property as a side effect.
        /// </summary>
        public bool CanThresholdCommandExecuted()
        {
            if (string.IsNullOrEmpty(DataBaseFile) || DatabaseSecurity.ReadOnly || DatabaseSecurity.IsPasswordProtected)
            {
                if (!string.IsNullOrEmpty(DataBaseFile) && !ReadOnly && IsLibraryUnLocked && !DatabaseSecurity.IsDBLocked)
                {
                    IsSpecturalCurationEnabled = true;
                    return true;
                }
                else
                {
                    IsSpecturalCurationEnabled = false;
                    return false;
                }
            }
            else
            {
                IsSpecturalCurationEnabled = true;
                return true;
            }
        }

        /// <summary>
        /// Same rule as CanFillEmptyFieldsExecute.
        /// </summary>
        public bool OpenRawFileCanExecute()
        {
            if (string.IsNullOrEmpty(DataBaseFile) || DatabaseSecurity.ReadOnly || DatabaseSecurity.IsPasswordProtected)
            {
                if (!string.IsNullOrEmpty(DataBaseFile) && !ReadOnly && IsLibraryUnLocked && !DatabaseSecurity.IsDBLocked)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same rule as CanFillEmptyFieldsExecute.
        /// </summary>
        private bool CanRecalibrateCommandExecuted()
        {
            if (string.IsNullOrEmpty(DataBaseFile) || DatabaseSecurity.ReadOnly || DatabaseSecurity.IsPasswordProtected)
            {
                if (!string.IsNullOrEmpty(DataBaseFile) && !ReadOnly && IsLibraryUnLocked && !DatabaseSecurity.IsDBLocked)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same rule as CanFillEmptyFieldsExecute.
        /// </summary>
        public bool CanNeutralMassExecute()
        {
            if (string.IsNullOrEmpty(DataBaseFile) || DatabaseSecurity.ReadOnly || DatabaseSecurity.IsPasswordProtected)
            {
                if (!string.IsNullOrEmpty(DataBaseFile) && !ReadOnly && IsLibraryUnLocked && !DatabaseSecurity.IsDBLocked)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }
    }
}

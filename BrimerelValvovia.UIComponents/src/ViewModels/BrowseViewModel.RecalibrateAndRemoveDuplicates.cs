/*
 * Recalibrates library MS2 spectra against each compound's formula and adduct, and removes
 * duplicate compounds or spectra from the spectral library database. ApplyRecalibrate turns each
 * stored spectrum into a Scan through SetScanObject, which also sets the noise cutoff that the
 * curation step reads. It then strips noise and satellite peaks, fits lock masses, recalibrates,
 * writes the peak arrays back, and saves all changed compounds in one update. The
 * duplicate-spectrum path asks for confirmation, loads the matching options, refreshes metadata
 * from scan filters, then runs averaging or matching per compound in parallel, reading results
 * back from SpectrumToDelete, CompoundList and the modified collections. Recalibration and
 * spectrum removal act on the checked records when there are any, and otherwise on every entry in
 * the database.
 */
namespace BrimerelValvovia.UIComponents.ViewModels
{
using BrimerelValvovia.UIComponents.BaseClasses;
using BrimerelValvovia.UIComponents.Classes;
using BrimerelValvovia.UIComponents.Interface;
using BrimerelValvovia.UIComponents.Properties;
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.CommonCore.Data.FilterEnums;
using BrimerelValvovia.SpectralCuration;
using BrimerelValvovia.SpectralCuration.Interface;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Serialization;
using BrimerelValvovia.LibrarySearch.SearchAlgorithms;
using BrimerelValvovia.ElementalComposition;
using BrimerelValvovia.ElementalComposition.Interfaces;
using LabelPeak = BrimerelValvovia.CommonCore.Data.Business.LabelPeak;

/// <summary>
    /// browse Library view model class which contains all the method
    /// for binding controller
    /// </summary>
    public partial class BrowseViewModel : BaseViewModel, IBrowseViewModel, IDataErrorInfo
    {
        /// <summary>
        /// Apply Recalibrate
        /// </summary>
        private void ApplyRecalibrate()
        {
            // An adduct is needed to build the element list from the formula; with none set, the
            // error is shown and the method returns before the wait cursor or any collection is
            // touched.
            if (string.IsNullOrEmpty(SelectedAdduct) || string.IsNullOrWhiteSpace(SelectedAdduct))
            {
                DisplayErrorMsgInCommunicator(Properties.AppErrorStrings.Error_NoAdduct);
                return;
            }

            List<HmaDatabaseRecord> databaseRecords = GetEntriesFromDataBase();
            // Checked records take priority; with nothing checked, every entry returned by
            // GetEntriesFromDataBase is processed.
            List<HmaDatabaseRecord> selectedCompounds = this.CheckedRecords.Count > 0 ? CheckedRecords : databaseRecords;
            // Cleared first so the final update writes only the compounds changed in this run.
            this.modifiedCompoundCollection.Clear();
            this.IsWaitCursor = true;
            // Counts spectra actually written back; the number goes into the maintenance log entry
            // at the end.
            var spectralfilecount = 0;
            foreach (HmaDatabaseRecord compoundEntry in selectedCompounds)
            {
                // Compounds without a formula are skipped, since no element list can be derived
                // for them.
                if (compoundEntry != null && !string.IsNullOrEmpty(compoundEntry.Formula))
                {
                    bool isModifiedRecordAdded = false;
                    IEnumerable<HmaSpectrumData> spectrumDatas = null;
                    // With records checked, only spectra flagged IsSelected are taken. In both
                    // branches a spectrum whose CurationType already contains "Recalibrated" is
                    // skipped, so a repeated run leaves those spectra alone.
                    if (CheckedRecords.Count > 0)
                    {
                        spectrumDatas = this.CheckedRecords.Count > 0 ? compoundEntry.SpectrumData.Where(x => x.IsSelected && (string.IsNullOrEmpty(x.CurationType) ||
                                                           !x.CurationType.Contains("Recalibrated")))
                                                      : compoundEntry.SpectrumData.Where(x => string.IsNullOrEmpty(x.CurationType));
                    }
                    else
                    {
                        spectrumDatas = compoundEntry.SpectrumData.Where(x => string.IsNullOrEmpty(x.CurationType) ||
                                                           !x.CurationType.Contains("Recalibrated"));
                    }
                    foreach (HmaSpectrumData spectrumentry in spectrumDatas)
                    {
                        // Only spectra whose scan filter contains "ms2" are recalibrated; all
                        // others keep their stored peaks.
                        if (!spectrumentry.ScanFilter.IsNullOrEmpty() && spectrumentry.ScanFilter.Contains("ms2"))
                        {
                            // SetScanObject also sets baseIntensity, which RemoveNoisePeaks reads
                            // two steps later, so it has to run first.
                            Scan thresholdedScan = this.SetScanObject(spectrumentry);
                            this.CuratedScan = thresholdedScan.DeepClone();
                            ICurateSpectrum curateSpectrum = new CurateSpectrum();
                            // The same dictionary is passed to noise removal, satellite removal
                            // and segment building, so all three share whatever range data the
                            // first call fills in.
                            Dictionary<double, int> graphicBaseRange = new Dictionary<double, int>();
                            this.IsSpecturalAutomaticThresholdChecked = true;
                            // Copy of the scan before peak removal, handed to
                            // CreateLabelPeakSettingsAndGraphicScans later as the earlier scan.
                            Scan prevScan = this.CuratedScan.DeepClone();
                            this.CuratedScan = curateSpectrum.RemoveNoisePeaks(this.CuratedScan, this.baseIntensity, graphicBaseRange);
                            this.CuratedScan = curateSpectrum.RemoveSatellitePeaks(this.CuratedScan, graphicBaseRange);
                            this.CurrentCuratedHeader = this.CreatePlotHeader(this.CuratedScan);
                            this.CurrentGraphicScan = this.CreateGraphicsScan(this.CuratedScan);
                            IElementalCompositionParams elementalCompositionParams = new ElementalCompositionParams();
                            // Elemental composition options are reloaded from the user's profile
                            // folder for every spectrum, and the shared searchOptions field is
                            // replaced each time before the view model's Charge is applied.
                            string path = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Brimerel Scientific", "mzVault"), "UserDefinedElementCompOptions.xml");
                            IElementalCompDataManager elementalCompDataManager = new ElementalCompDataManager();
                            searchOptions = elementalCompDataManager.CreateDefaultElementalCompositionParams();
                            searchOptions.LoadElementalComposition(path);
                            searchOptions.Charge = this.Charge;
                            ISpectrumDataSegments spectrumDataSegment = new Model.SpectrumDataSegments();
                            // The element list comes from the compound formula combined with
                            // SelectedAdduct; a null or empty result means the formula could not
                            // be used.
                            ObservableCollection<ElementData> elementDatas = curateSpectrum.GetElementsFromFormula(compoundEntry.Formula, SelectedAdduct, 1, 1);
                            if (elementDatas == null || elementDatas.Count == 0)
                            {
                                this.DisplayErrorMsgInCommunicator(Resources.UnKnownFormula);
                                // This leaves the spectra of this compound; the remaining compounds
                                // are still processed and the collected ones are written.
                                break;
                            }

                            if (this.CuratedScan != null)
                            {
                                // Segments are built for an FTMS analyzer; a null result skips
                                // composition and calibration, and the scan is written with its
                                // peaks removed but masses uncorrected.
                                List<ISpectrumData> spectrumDatasSegments = spectrumDataSegment.GetSpectrumDataSegments(this.CuratedScan, MassAnalyzerType.MassAnalyzerFTMS, graphicBaseRange);

                                if (spectrumDatasSegments != null)
                                {
                                    curateSpectrum.CalculateElementalComposition(elementalCompositionParams, searchOptions, CuratedScan, elementDatas, spectrumDatasSegments);
                                    List<double> peaks = new List<double>();
                                    List<double> theoreticalMasses = new List<double>();
                                    curateSpectrum.GetLockMasses(spectrumDatasSegments, peaks, theoreticalMasses);
                                    // Calibration needs matched pairs: for example 3 observed lock
                                    // peaks and 3 theoretical masses calibrate, while 3 against 2,
                                    // or none found, leave the masses as they are.
                                    if (peaks.Count > 0 && peaks.Count == theoreticalMasses.Count)
                                    {
                                        curateSpectrum.CalibrateSpectrum(this.CuratedScan, theoreticalMasses, peaks);
                                    }

                                    this.CurrentGraphicScan = this.CreateGraphicsScan(this.CuratedScan);
                                    this.CreateLabelPeakSettingsAndGraphicScans(this.CuratedScan, prevScan, searchOptions);
                                }
                            }

                            // A header containing "Threshold" gets ", Recalibrated" appended, an
                            // empty header gets the default text, and any other non-empty header
                            // is left unchanged.
                            if (!string.IsNullOrEmpty(this.CuratedSpectrumHeader))
                            {
                                if (this.CuratedSpectrumHeader.Contains("Threshold"))
                                {
                                    this.CuratedSpectrumHeader = this.CuratedSpectrumHeader + ", Recalibrated";
                                }
                            }
                            else
                            {
                                this.CuratedSpectrumHeader = "Curated Spectrum - Recalibrated";
                            }

                            // Changes are written back only for database version 5 or higher; on
                            // older versions the spectrum is curated and displayed but never
                            // marked modified, so nothing is saved and the count stays at zero.
                            if (LibrarySearchDB.Version >= 5)
                            {
                                // A Thresholded type becomes "Thresholded, " plus the recalibrated
                                // text; a null or empty type becomes just that text; any other
                                // non-empty type is kept unchanged.
                                if (!string.IsNullOrEmpty(spectrumentry.CurationType))
                                {
                                    if (spectrumentry.CurationType.Contains("Thresholded"))
                                    {
                                        spectrumentry.CurationType = spectrumentry.CurationType + ", " + Resources.RecalibratedType;
                                    }
                                }
                                else
                                {
                                    spectrumentry.CurationType += Resources.RecalibratedType;
                                }

                                // The stored peak arrays are replaced with the curated scan's
                                // preferred arrays, and the top ten peaks are recomputed from
                                // them.
                                spectrumentry.blobIntensity = this.CuratedScan.PreferredIntensities;
                                spectrumentry.blobMass = this.CuratedScan.PreferredMasses;
                                spectrumentry.blobResolution = this.CuratedScan.PreferredResolutions;
                                HmaMiscUtilities.SetTopHighestPeaksInSpectrumData(spectrumentry, 10);
                                isModifiedRecordAdded = true;
                                spectralfilecount++;
                                // Cleared after each write so the next spectrum starts without the
                                // previous curated scan.
                                this.CuratedScan = null;
                                this.CurrentGraphicScan = null;
                            }
                        }
                    }

                    // A compound is added once however many of its spectra changed.
                    if (isModifiedRecordAdded)
                    {
                        modifiedCompoundCollection.Add(compoundEntry);
                    }
                }
            }

            // When nothing changed, no database write or maintenance entry happens, but reset is
            // still enabled and the wait cursor is turned off below.
            if (this.modifiedCompoundCollection.Any())
            {
                BrimerelValvovia.UIComponents.Classes.LibrarySearchDB librarySeachRecords = new LibrarySearchDB(this.DataBaseFile);
                if (librarySeachRecords != null)
                {
                    // All changed compounds go to the database in a single UpdateCompoundEntry
                    // call.
                    librarySeachRecords.GetSpectralLibrary().UpdateCompoundEntry(this.DataBaseFile, modifiedCompoundCollection);
                }

                AddMaintenceEntry(spectralfilecount, librarySeachRecords, Resources.SpectraRecalibrated);
                this.DisplayAllEntriesInDatabase(true);
                // Checks are cleared only when records were checked, after which the selection
                // statistics and header checkbox are updated to match.
                if (this.modifiedCompoundCollection.Count() > 0 && this.CheckedRecords.Count() > 0)
                {
                    this.CheckedRecords.Clear();
                    UpdateSelectedRecordsStatistics();
                    OnHeaderUnChecked();
                    this.modifiedCompoundCollection.Clear();
                }
                this.modifiedCompoundCollection.Clear();
                this.IsDatabaseDirty = true;
            }

            // Runs whether or not anything was saved, including after an unknown formula.
            this.IsResetEnabled = true;
            this.IsWaitCursor = false;
        }

        /// <summary>
        /// Set Scan Object
        /// </summary>
        /// <param name="spectrumdata">spectrumdata as parameter</param>
        /// <returns> Scan object as return</returns>
        private Scan SetScanObject(HmaSpectrumData spectrumdata)
        {
            // The parsed scan filter supplies the mass range; only its first range is used for
            // LowMass and HighMass.
            ScanDefinition scanDefinition = ScanDefinition.FromString(spectrumdata.ScanFilter);
            // The peak count comes from the mass array; label peaks are built by index over this
            // count, reading the intensity array at the same positions.
            int totalPeaks = spectrumdata.blobMass.Length;
            Scan thresholdedScan = new Scan();
            thresholdedScan.CentroidScan = new CentroidStream();
            thresholdedScan.PreferCentroids = true;
            thresholdedScan.CentroidScan.Masses = new double[totalPeaks];
            thresholdedScan.CentroidScan.Intensities = new double[totalPeaks];
            thresholdedScan.CentroidScan.Baselines = new double[totalPeaks];
            thresholdedScan.CentroidScan.Charges = new double[totalPeaks];
            thresholdedScan.CentroidScan.Noises = new double[totalPeaks];
            thresholdedScan.CentroidScan.Flags = new PeakOptions[totalPeaks];
            thresholdedScan.CentroidScan.Resolutions = new double[totalPeaks];
            var peakList = new LabelPeak[totalPeaks];
            thresholdedScan.CentroidScan.Length = totalPeaks;
            // Masses, intensities, resolutions and noises are taken from the stored spectrum,
            // while baselines, charges and flags keep the newly allocated arrays of length
            // totalPeaks.
            thresholdedScan.CentroidScan.Masses = spectrumdata.blobMass;
            thresholdedScan.CentroidScan.Intensities = spectrumdata.blobIntensity;
            thresholdedScan.CentroidScan.Resolutions = spectrumdata.blobResolution;
            thresholdedScan.CentroidScan.Noises = spectrumdata.blobNoises;
            if (totalPeaks > 0)
            {
                for (var i = 0; i < totalPeaks; i++)
                {
                    if (peakList[i] == null)
                    {
                        peakList[i] = new LabelPeak();
                    }

                    peakList[i].Mass = thresholdedScan.CentroidScan.Masses[i];
                    // Label peaks hold intensity as float, so very large intensities lose
                    // precision here.
                    peakList[i].Intensity = (float)thresholdedScan.CentroidScan.Intensities[i];
                }
            }

            thresholdedScan.CentroidScan.SetLabelPeaks(peakList);
            // Non-positive scan numbers are stored as 0, both here and in the statistics.
            thresholdedScan.CentroidScan.ScanNumber = spectrumdata.Scannumber > 0 ? spectrumdata.Scannumber : 0;
            // Base peak values are refreshed before being read into the statistics below, so they
            // reflect the arrays just assigned.
            thresholdedScan.CentroidScan.RefreshBaseDetails();
            ScanStatistics scanStatistics = new ScanStatistics();
            scanStatistics.ScanNumber = spectrumdata.Scannumber > 0 ? spectrumdata.Scannumber : 0;
            scanStatistics.PacketCount = totalPeaks;
            scanStatistics.IsCentroidScan = true;
            scanStatistics.LowMass = scanDefinition.Ranges[0].Low;
            scanStatistics.HighMass = scanDefinition.Ranges[0].High;
            scanStatistics.BasePeakIntensity = thresholdedScan.CentroidScan.BasePeakIntensity;
            scanStatistics.BasePeakMass = thresholdedScan.CentroidScan.BasePeakMass;
            thresholdedScan.ScanType = spectrumdata.ScanFilter;
            thresholdedScan.ScanStatistics = scanStatistics;
            thresholdedScan.SegmentedScan = thresholdedScan.CentroidScan.ToSegmentedScan();
            // With manual entry enabled the percentage is applied to the base peak: a base peak of
            // 2,000,000 at 5 percent gives a baseIntensity of 100,000.
            if (this.IsSpecturalThresholdEntryEnabled)
            {
                this.highestIntensity = thresholdedScan.CentroidScan.BasePeakIntensity;
                this.baseIntensity = this.highestIntensity * this.IntensityTresholdForLibrarySpectrums / 100;
            }
            else
            {
                // Without more than one accuracy value no threshold is computed; baseIntensity is
                // 0, so no peak is removed as noise.
                if (spectrumdata.blobAccuracy != null && spectrumdata.blobAccuracy.Length > 1)
                {
                    // The returned fraction is turned into a percentage rounded to two decimals
                    // and stored back into IntensityTresholdForLibrarySpectrums: 0.01234 gives
                    // "1.23", so a base peak of 500,000 yields a baseIntensity of 6,150.
                    this.dbSearch.IntensityThreshold = this.dbSearch.GetRenriNorIntensityThreshold(thresholdedScan, spectrumdata.blobAccuracy.ToArray());
                    this.IntensityTresholdForLibrarySpectrums = double.Parse((100 * this.dbSearch.IntensityThreshold).ToString("0.##"));
                    this.baseIntensity = thresholdedScan.CentroidScan.BasePeakIntensity * this.IntensityTresholdForLibrarySpectrums / 100;
                }
                else
                {
                    this.baseIntensity = 0;
                }
            }

            return thresholdedScan;
        }

        /// <summary>
        /// Remove Duplicate Records
        /// </summary>
        private void RemoveDuplicateRecords()
        {
            // The loaded parameters always get FillCompoundMetadata forced on, whatever the stored
            // value was.
            this.GetRemoveDuplicatesCompoundsParameters();
            this.duplicateCompoundsparams.FillCompoundMetadata = true;
            // DiscardMetadata alone selects which removal routine runs.
            if (!this.duplicateCompoundsparams.DiscardMetadata)
            {
                this.RemoveDuplicateRecordsWithoutDiscard();
            }
            else
            {
                this.RemoveDuplicateRecordsWithDiscard();
            }
        }

        /// <summary>
        /// Get Remove dublicate Spectrum Parameters
        /// </summary>
        private void GetDefaultDeleteSpectrumSearchParameters()
        {
            // Starting from a new instance keeps the field non-null; if deserializing throws, the
            // field still holds this instance, on which GetDefaultMapOptionsValues has not been
            // called.
            this.duplicateSpectrumFieldsMapParams = new Classes.DuplicateSpectra();
            string path = this.duplicateSpectrumFieldsMapParams.GetDefaultMapOptionsFilePath();
            if (System.IO.File.Exists(path))
            {
                FileInfo fileInfo = new FileInfo(path);
                using (FileStream fileStream = fileInfo.Open(FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(BrimerelValvovia.UIComponents.Classes.DuplicateSpectra));
                    // Values saved in the options file replace the defaults completely.
                    Classes.DuplicateSpectra duplicateSpectrumFieldsMapParams = (Classes.DuplicateSpectra)xmlSerializer.Deserialize(fileStream);
                    this.duplicateSpectrumFieldsMapParams = duplicateSpectrumFieldsMapParams;
                }
            }
            else
            {
                // Without a saved file the defaults are filled into the new instance.
                this.duplicateSpectrumFieldsMapParams.GetDefaultMapOptionsValues();
            }
        }

        /// <summary>
        /// Remove Duplicate Spectrums
        /// </summary>
        private void RemoveDuplicateSpectrums()
        {
            // Only OK proceeds; Cancel leaves the database and all collections untouched.
            if (MessageBox.Show(Properties.Resources.RemoveDuplicateSpectrum_PopUp_Label, Properties.Resources.RemoveDuplicateSpectra_Label, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // Options are loaded first because AverageSpectrumSelected decides below which
                // removal path runs.
                this.GetDefaultDeleteSpectrumSearchParameters();
                List<HmaDatabaseRecord> databaseRecords = GetEntriesFromDataBase();
                List<HmaDatabaseRecord> selectedCompounds = this.CheckedRecords.Count > 0 ? CheckedRecords : databaseRecords;
                try
                {
                    this.IsWaitCursor = true;
                    // Metadata is refreshed from scan filters before matching; if this throws, the
                    // message is shown and matching still runs on whatever metadata is present.
                    this.UpdateMetadataInformationFromScanFilter(DataBaseFile, selectedCompounds, false);
                }
                catch (Exception ex)
                {
                    this.IsWaitCursor = false;
                    this.DisplayErrorMsgInCommunicator(ex.Message);
                }
                finally
                {
                    // The wait cursor is turned off whether the refresh succeeded or failed.
                    this.IsWaitCursor = false;;
                }

                if (this.duplicateSpectrumFieldsMapParams.AverageSpectrumSelected)
                {
                    // Both lists collect results during matching, so they are emptied before
                    // either path runs to keep earlier counts out of the message.
                    this.SpectrumToDelete.Clear();
                    this.CompoundList.Clear();
                    this.RemoveDupSpectrumAverageSpectrum(selectedCompounds);
                }
                else
                {
                    this.SpectrumToDelete.Clear();
                    this.CompoundList.Clear();
                    this.RemoveDupSpectrumFromSelectedCompounds(selectedCompounds);
                }
            }
        }

        /// <summary>
        /// Remove Duplicate Spectra With Average Spectrum
        /// </summary>
        /// <param name="databaseRecords"> database Records</param>
        private void RemoveDupSpectrumAverageSpectrum(List<HmaDatabaseRecord> databaseRecords)
        {
            // Compounds are processed in parallel and Parallel.ForEach returns only when all are
            // done, so the update below sees every result. Selected spectra are used when a
            // compound has any, otherwise all its spectra; compounds with null SpectrumData are
            // skipped.
            Parallel.ForEach(databaseRecords, (databaseRecord) =>
            {
                if (databaseRecord.SpectrumData != null)
                {
                    if (databaseRecord.SpectrumData.Where(x => x.IsSelected).Count() > 0)
                    {
                        this.MatchSpectrasForAveraging(databaseRecord.SpectrumData.Where(x => x.IsSelected).ToArray());
                    }
                    else
                    {
                        this.MatchSpectrasForAveraging(databaseRecord.SpectrumData.ToArray());
                    }
                }
            });
            string msg = null;
            // Modified compounds and spectra are written first; deletion runs only if this update
            // returns true and is called even when the list is empty.
            bool isUpdated = this.dbSearch.GetSpectralLibrary().UpdateCompoundEntry(this.DataBaseFile, this.modifiedCompoundCollection, this.modifiedSpectrumCollection);
            // If the update or the deletion returns false, the view is not refreshed and no
            // message appears.
            if (isUpdated && this.dbSearch.SpectrumListForDeletion(this.SpectrumToDelete.ToArray()))
            {
                this.ClearBuffer();
                this.UpdateCurrentPage(this.CurrentPageNumber);
                this.IsDatabaseDirty = true;
                // For example 4 spectra removed over 2 compounds gives "4", label 1, "2", label 2;
                // a maintenance entry is logged only when something was deleted.
                if (this.SpectrumToDelete.Count > 0)
                {
                    msg = this.SpectrumToDelete.Count + " " + Properties.Resources.DupSpectraLabel1 + " " + this.CompoundList.Count + " " + Properties.Resources.DupSpectraLabel2;

                    BrimerelValvovia.UIComponents.Classes.LibrarySearchDB librarySeachRecords = new LibrarySearchDB(DataBaseFile);
                    HmaDataBaseMaintenanceRecord dataBaseMaintenanceRecord = new HmaDataBaseMaintenanceRecord();
                    dataBaseMaintenanceRecord.Description = this.SpectrumToDelete.Count + " " + Properties.Resources.DupSpectraLabel4 + " " + this.CompoundList.Count + " " + Properties.Resources.DupSpectraLabel5;
                    // Only the date part of the current time is logged, in year, month, day order
                    // separated by spaces.
                    dataBaseMaintenanceRecord.Date = DateTime.Now.Date.ToString("yyyy MM dd");
                    dataBaseMaintenanceRecord.NoofCompoundsModified = null;
                    librarySeachRecords.GetSpectralLibrary().AddMaintainanceEntry(dataBaseMaintenanceRecord);
                }
                else
                {
                    msg = Properties.Resources.DupSpectraLabel3;
                }

                this.DisplayAllEntriesInDatabase(true);
                // The text built during matching in messageToDisplay comes first, followed by the
                // summary line.
                MessageBox.Show(this.messageToDisplay + "\n" + msg, Properties.Resources.DupSpectraCaption);
            }
        }

        /// <summary>
        /// Remove Duplicate Spectra From Selected Compounds
        /// </summary>
        /// <param name="databaseRecords"> database Records</param>
        private void RemoveDupSpectrumFromSelectedCompounds(List<HmaDatabaseRecord> databaseRecords)
        {
            // Same per-compound selection as the averaging path: selected spectra if any,
            // otherwise all, with null SpectrumData skipped.
            Parallel.ForEach(databaseRecords, (databaseRecord) =>
            {
                if (databaseRecord.SpectrumData != null)
                {
                    if (databaseRecord.SpectrumData.Where(x => x.IsSelected).Count() > 0)
                    {
                        this.MatchSpectras(databaseRecord.SpectrumData.Where(x => x.IsSelected).ToArray());
                    }
                    else
                    {
                        this.MatchSpectras(databaseRecord.SpectrumData.ToArray());
                    }
                }
            });

            string msg = null;
            bool isUpdated = this.dbSearch.GetSpectralLibrary().UpdateCompoundEntry(this.DataBaseFile, this.modifiedCompoundCollection, this.modifiedSpectrumCollection);
            // Unlike the averaging path, deletion is not called when nothing is queued, and a
            // failed update, an empty list or a failed deletion all lead to the same label 3
            // message.
            if (isUpdated && this.SpectrumToDelete.Count > 0 && this.dbSearch.SpectrumListForDeletion(this.SpectrumToDelete.ToArray()))
            {
                this.ClearBuffer();
                this.UpdateCurrentPage(this.CurrentPageNumber);
                this.IsDatabaseDirty = true;
                // The message counts deleted spectra and affected compounds in the same form as
                // the maintenance description below.
                msg = this.SpectrumToDelete.Count + " " + Properties.Resources.DupSpectraLabel1 + " " + this.CompoundList.Count + " " + Properties.Resources.DupSpectraLabel2; ;
                BrimerelValvovia.UIComponents.Classes.LibrarySearchDB librarySeachRecords = new LibrarySearchDB(DataBaseFile);
                HmaDataBaseMaintenanceRecord dataBaseMaintenanceRecord = new HmaDataBaseMaintenanceRecord();
                dataBaseMaintenanceRecord.Description = this.SpectrumToDelete.Count + " " + Properties.Resources.DupSpectraLabel4 + " " + this.CompoundList.Count + " " + Properties.Resources.DupSpectraLabel5;
                dataBaseMaintenanceRecord.Date = DateTime.Now.Date.ToString("yyyy MM dd");
                dataBaseMaintenanceRecord.NoofCompoundsModified = null;
                librarySeachRecords.GetSpectralLibrary().AddMaintainanceEntry(dataBaseMaintenanceRecord);
                this.DisplayAllEntriesInDatabase(true);
            }
            else
            {
                msg = Properties.Resources.DupSpectraLabel3;
            }


            // Shown in every case, so the user always gets a result here, unlike the averaging
            // path.
            MessageBox.Show(this.messageToDisplay + "\n" + msg, Properties.Resources.DupSpectraCaption);
        }
    }
}

/*
 * Provides the curation side of the browse tab. It opens a RAW file, draws its chromatogram and
 * the scan at the current scan number, and removes low-intensity peaks from that scan or from
 * spectra stored in the open library. It also creates and copies compounds, imports MOL files and
 * reopens recent libraries. Opening a RAW file runs Update, which fills the filter control and
 * then calls GenerateChromatogram, UpdateRetentionTime and UpdateScan; UpdateScan deep-clones the
 * selected scan into CuratedScan. Thresholding shares the baseIntensity field, so the cut-off must
 * be in place before RemoveNoisePeaks or GetPeaksInCurrentCuratingScan read it.
 */
namespace BrimerelValvovia.UIComponents.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;


    using Classes;

    using Events;

    using EventArguments;




    using Prism.Commands;

    using BrimerelValvovia.CommonCore.Data.Business;
    using BrimerelValvovia.CommonCore.Element;
    using BrimerelValvovia.CommonCore.PlotCore;
    using BrimerelValvovia.ElementalComposition;
    using BrimerelValvovia.ElementalComposition.Enumerations;
    using BrimerelValvovia.ElementalComposition.Interfaces;
    using BrimerelValvovia.LibrarySearch.SearchAlgorithms;
    using BrimerelValvovia.SpectralCuration;
    using BrimerelValvovia.SpectralCuration.Interface;
    using BrimerelValvovia.UIComponents.BaseClasses;
    using BrimerelValvovia.UIComponents.Interface;
    using BrimerelValvovia.UIComponents.Properties;

    using Colors = System.Windows.Media.Colors;
    using Forms = System.Windows.Forms;
    using Scan = CommonCore.Data.Business.Scan;

    /// <summary>
    /// The database entry tab that allows browsing and editing a raw file.
    /// </summary>
    public partial class BrowseViewModel : BaseViewModel, IBrowseViewModel, IDataErrorInfo
    {
        /// <summary>
        /// Applies label settings and scan graphics
        /// </summary>
        /// <param name="curatedScanObject">The curated scan.</param>
        /// <param name="selectedScan">The selected scan.</param>
        /// <param name="compParams">Instance of <see cref="IElementalCompositionParams"/> </param>
        private void CreateLabelPeakSettingsAndGraphicScans(
            Scan curatedScanObject,
            Scan selectedScan,
            IElementalCompositionParams compParams)
        {
            // Label settings are fixed here rather than taken from user options: labels show m/z,
            // flags, the composition column and delta mass in ppm to four decimals, with one
            // formula per peak.
            var labelSettings = new WpfPeakLabelBuilder
            {
                MassToCharge = true,
                LabelWidth = false,
                LabelResolution = false,
                LabelNoise = false,
                LabelFlags = true,
                LabelCharge = false,
                LabelBaseline = false,
                DisplayComposition = true,
                RdbEquivalents = false,
                DeltaMass = true,
                Mass = false,
                ToleranceUnits = DataBrowserToleranceMode.PPM,
                DecimalPlaces = 4,
                NumberOfFormulasToDisplay = 1
            };
            // The display unit is derived from ToleranceUnits, so the label text stays consistent
            // with the chosen tolerance mode.
            labelSettings.DisplayUnit = EnumExtensions.GetDescription(labelSettings.ToleranceUnits);
            // Every label below is registered under scan slot 0, so all peaks belong to one
            // labelled scan.
            var curatedScanIndex = 0;

            ///// Now for the label data build the list which we will pass to the paint control.
            labelSettings.ClearLabels();
            // With no centroid masses, no labels are added and PeakLabels receives an empty
            // builder.
            if (curatedScanObject.CentroidScan.Masses != null)
            {
                // The centroid Charges, Resolutions, Noises and Baselines arrays are read with the
                // same index i, so each must be at least as long as Masses.
                for (int i = 0; i < curatedScanObject.CentroidScan.Masses.Length; i++)
                {
                    var mass = curatedScanObject.CentroidScan.Masses[i];

                    var peakIndex = i;
                    // Intensity is taken from the selected scan, not the curated one, at the same
                    // index. The selected scan's centroid intensities and preferred masses
                    // therefore have to line up peak for peak with the curated centroid masses.
                    labelSettings.AddStates(
                        curatedScanIndex,
                        (int)curatedScanObject.CentroidScan.Charges[i],
                        curatedScanObject.CentroidScan.Resolutions[i],
                        curatedScanObject.CentroidScan.Noises[i],
                        curatedScanObject.CentroidScan.Baselines[i],
                        0d,
                        1d,
                        mass,
                        mass,
                        selectedScan.CentroidScan.Intensities[i],
                        peakIndex);

                    // A fresh one-item list is built per peak because AddFormulaLabels takes a
                    // list of candidates; the only candidate here has no composition and carries
                    // just the mass and its deviation.
                    var utilityList = new List<ElementalCompositionDetails>();
                    // The tolerance settings from the composition parameters pick the mode that
                    // ConvertValue uses to express the mass difference.
                    var testMass = GetMassToleranceMode(compParams.MassTolerance, compParams.MassToleranceUnit);
                    // DeltaMass compares the selected scan's preferred mass at this index with the
                    // curated centroid mass, so the label shows how far the curated mass lies from
                    // it.
                    var details = new ElementalCompositionDetails
                    {
                        Composition = null,
                        RDB = 0,
                        TMass = mass,
                        DeltaMass = ConvertValue(selectedScan.PreferredMasses[peakIndex], mass, testMass.Mode)
                    };
                    utilityList.Add(details);
                    labelSettings.AddFormulaLabels(curatedScanIndex, utilityList, mass);
                }
            }

            // The builder is assigned only after all peaks are added, so the property never holds
            // a half-filled label set.
            PeakLabels = labelSettings;
        }

        /// <summary>
        /// Initialize threshold related properties 
        /// </summary>
        private void InitializeThresholdingProperties()
        {
            // Both the raw scan and library spectra start in automatic mode, so the manual entry
            // boxes stay disabled until the user switches.
            IsAutomaticThresholdChecked = true;
            IsSpecturalAutomaticThresholdChecked = true;
            IsThresholdEntryEnabled = false;
            IsSpecturalThresholdEntryEnabled = false;
            IntensityTreshold = 0.0;
            // NaN marks that no manual percentage has been entered for library spectra.
            // ApplyManualThresholdForSpectrum writes computed percentages here in automatic mode
            // and puts NaN back afterwards.
            IntensityTresholdForLibrarySpectrums = Double.NaN;

        // ObservesProperty makes Prism re-query CanRemoveNoisePeaksExecute whenever RawFileName
        // changes, so the command enables once a RAW file is opened.
        RemoveNoisePeaksCommand = new DelegateCommand(
                RemoveNoisePeaks,
                CanRemoveNoisePeaksExecute).ObservesProperty(() => RawFileName);

            // The reset command has no CanExecute check; IsResetEnabled starts false here and is
            // set true once thresholding has run.
            ResetCuratedSpectrumCommand = new DelegateCommand(ResetThresholding);
            IsResetEnabled = false;
        }

        /// <summary>
        /// To determine if RemoveNoisePeaksCommand is enabled or not.
        /// </summary>
        /// <returns>True if a RAW file is opened</returns>
        private bool CanRemoveNoisePeaksExecute()
        {
            // An empty string counts the same as null, so a cleared file name disables the
            // command.
            return !(string.IsNullOrEmpty(RawFileName));
        }

        /// <summary>
        /// This method will  apply manual threshold on selected records in the data grid
        /// </summary>
        private void ApplyManualThresholdForSpectrum()
        {
            // All entries are read from the database first; when nothing is checked, every record
            // in it is processed.
            List<HmaDatabaseRecord> allRecords = GetEntriesFromDataBase();
            List<HmaDatabaseRecord> filteredRecords = CheckedRecords.Count > 0 ? CheckedRecords : allRecords;
            // modifiedCompoundCollection collects only records with at least one changed spectrum,
            // so it is cleared before the loop to drop leftovers from a previous run.
            modifiedCompoundCollection.Clear();
            // The wait cursor is set for the whole pass and cleared at the end, whether or not
            // anything was updated.
            IsWaitCursor = true;
            var compoundsUpdated = 0;
            foreach (var hmaDatabaseRecord in filteredRecords)
            {
                // Tracks whether any spectrum of this record was rewritten, which decides if the
                // record is sent to the database.
                bool isRecordModified = false;
                IEnumerable<HmaSpectrumData> hmaSpectrums = null;
                // With checked records, only spectra the user ticked are taken; with none checked,
                // every spectrum is taken. In both cases a spectrum whose CurationType already
                // contains Thresholded is skipped, so it is not processed again.
                if(CheckedRecords.Count > 0) {
                    hmaSpectrums = CheckedRecords.Count > 0
                        ?   hmaDatabaseRecord.SpectrumData.Where(
                            x => x.IsSelected && (string.IsNullOrEmpty(x.CurationType) || !x.CurationType.Contains("Thresholded")))
                        : hmaDatabaseRecord.SpectrumData.Where(
                            x => string.IsNullOrEmpty(x.CurationType));
                }
                else {
                    hmaSpectrums =  hmaDatabaseRecord.SpectrumData.Where(
                                x => string.IsNullOrEmpty(x.CurationType) || !x.CurationType.Contains("Thresholded"));
                }
                // Records without a matching spectrum fall through unchanged and are not written
                // back.
                if (hmaSpectrums != null && hmaSpectrums != null && hmaSpectrums.Count() > 0)
                {
                    
                    foreach (var hmaSpectrumData in hmaSpectrums)
                    {
                        // Only spectra whose scan filter contains FTMS are thresholded; all others
                        // are left as they are.
                        if (!hmaSpectrumData.ScanFilter.IsNullOrEmpty() && hmaSpectrumData.ScanFilter.Contains("FTMS"))
                        {
                            // The stored spectrum is turned into a Scan so that the same curation
                            // code used for RAW scans can run on it.
                            var scan = SetScanObject(hmaSpectrumData);
                            // Manual mode applies the user's percentage to each spectrum's own
                            // base peak; for example, a base peak of 2,000,000 and a percentage of
                            // 5 give a cut-off of 100,000.
                            if (IsSpecturalThresholdEntryEnabled)
                            {
                                highestIntensity = scan.CentroidScan.BasePeakIntensity;
                                baseIntensity = highestIntensity * IntensityTresholdForLibrarySpectrums / 100;
                            }
                            else
                            {
                                // When the spectrum has no accuracy blob of more than one element,
                                // no threshold can be computed for it and the spectrum is skipped.
                                if ((hmaSpectrumData.blobAccuracy != null) && (hmaSpectrumData.blobAccuracy.Length > 1))
                                {
                                    // Automatic mode derives a threshold fraction from the scan
                                    // and its stored accuracy values; the fraction is kept on
                                    // dbSearch and then turned into a percentage.
                                    dbSearch.IntensityThreshold = dbSearch.GetRenriNorIntensityThreshold(scan,hmaSpectrumData.blobAccuracy.ToArray());
                                    // The fraction is scaled to a percentage and rounded to two
                                    // decimals by formatting with 0.## and parsing back. For
                                    // example, 0.01234 becomes 1.234 and then 1.23, and this
                                    // rounded value sets the cut-off.
                                    IntensityTresholdForLibrarySpectrums = double.Parse((100.0 * dbSearch.IntensityThreshold).ToString("0.##"));
                                    // The rounded percentage is applied to this spectrum's base
                                    // peak intensity, so each spectrum gets its own cut-off.
                                    baseIntensity = scan.CentroidScan.BasePeakIntensity * IntensityTresholdForLibrarySpectrums / 100;
                                }
                                else
                                {
                                    continue;
                                }
                            }

                            // Spectra whose scan has no preferred intensities are not curated,
                            // even though a threshold was computed for them.
                            if (scan != null && scan.PreferredIntensities != null)
                            {
                                ICurateSpectrum browseSpectrum = new CurateSpectrum();
                                CuratedScan = null;
                                CurrentGraphicScan = null;
                                // The scan built from the stored spectrum is curated with the
                                // cut-off in baseIntensity, and the result becomes CuratedScan,
                                // which the following steps read.
                                CuratedScan = browseSpectrum.RemoveNoisePeaks(scan, baseIntensity, null);
                                if (CuratedScan != null)
                                {
                                    // baseIntensity must already hold this spectrum's cut-off
                                    // here, since the peak list colours peaks against it.
                                    GetPeaksInCurrentCuratingScan();
                                    if (!IsAverageScan)
                                    {
                                        // Average scans keep their existing header.
                                        CurrentCuratedHeader = CreatePlotHeaderForManualThreshold(CuratedScan); ;
                                    }

                                    // CurrentGraphicScan is rebuilt from the curated result,
                                    // replacing what was drawn before.
                                    CurrentGraphicScan = CreateGraphicsScan(CuratedScan);

                                    // The net effect of the nested checks is that ", Thresholded"
                                    // is appended once, unless the header already contains it.
                                    if (!CuratedSpectrumHeader.Contains("Thresholded")
                                        || !CuratedSpectrumHeader.Contains("Recalibrated"))
                                    {
                                        if (CuratedSpectrumHeader.Contains("Recalibrated"))
                                        {
                                            CuratedSpectrumHeader = CuratedSpectrumHeader + ", " + "Thresholded";
                                        }
                                        else if (!CuratedSpectrumHeader.Contains("Thresholded"))
                                        {
                                            CuratedSpectrumHeader += ", " + "Thresholded";
                                        }
                                    }

                                    // Stored spectra are changed only for libraries of version 5
                                    // or later. For older libraries the spectrum is curated and
                                    // shown, but the record is neither counted nor saved.
                                    if (LibrarySearchDB.Version >= 5)
                                    {
                                        // After a recalibration the thresholded tag is added after
                                        // a comma; otherwise the resource text is appended with no
                                        // separator, and a null CurationType simply becomes that
                                        // text.
                                        if (!string.IsNullOrEmpty(hmaSpectrumData.CurationType) && hmaSpectrumData.CurationType.Contains("Recalibrated"))
                                        {
                                            hmaSpectrumData.CurationType = hmaSpectrumData.CurationType + ", " + Resources.ThresholdedType;
                                        }
                                        else
                                        {
                                            hmaSpectrumData.CurationType += Resources.ThresholdedType;
                                        }

                                        // The curated arrays replace the stored blobs, so the
                                        // thresholding reaches the library when the record is
                                        // saved below.
                                        hmaSpectrumData.blobIntensity = CuratedScan.PreferredIntensities;
                                        hmaSpectrumData.blobMass = CuratedScan.PreferredMasses;
                                        hmaSpectrumData.blobResolution = CuratedScan.PreferredResolutions;
                                        isRecordModified = true;
                                        // Incremented once per rewritten spectrum; this count is
                                        // what goes into the maintenance entry.
                                        compoundsUpdated++;
                                         //set boolean to update database compounds using UpdateCompoundEntry
                                    }
                                }
                            }
                        }
                    }
                }

                if (isRecordModified)
                {
                    modifiedCompoundCollection.Add(hmaDatabaseRecord);
                }
            }

            // In automatic mode the percentage field holds only the last spectrum's value, so it
            // is reset to NaN to show that no single manual percentage applies.
            if (!IsSpecturalThresholdEntryEnabled)
            {
                IntensityTresholdForLibrarySpectrums = double.NaN;
            }

            // Nothing is written and no maintenance entry is added when no record changed.
            if (modifiedCompoundCollection.Any())
            {
                // A new LibrarySearchDB is opened on the current database file so that all changed
                // records are written in one UpdateCompoundEntry call.
                var searchDB1 = new LibrarySearchDB(DataBaseFile);

                if (searchDB1 != null)
                {
                    searchDB1.GetSpectralLibrary().UpdateCompoundEntry(DataBaseFile, modifiedCompoundCollection);
                }

                // The maintenance history records how many spectra were thresholded, together with
                // the thresholding resource text.
                AddMaintenceEntry(compoundsUpdated, searchDB1, Resources.SpectrumThresholded);
                
                // The record list is reloaded and the database is flagged dirty, so the changes
                // show and can be saved.
                DisplayAllEntriesInDatabase(true);
                IsDatabaseDirty = true;
                IsWaitCursor = false;
            }

            // After an update the checked records are cleared, so no unwanted record stays selected.
            if (modifiedCompoundCollection.Count() > 0 && CheckedRecords.Count() > 0)
            {
                CheckedRecords.Clear();
                // Once the checks are cleared, the selection statistics and the header checkbox
                // are updated to match.
                UpdateSelectedRecordsStatistics();
                OnHeaderUnChecked();
                modifiedCompoundCollection.Clear();
            }

            IsWaitCursor = false;
            // Reset is enabled whether or not any spectrum was changed.
            IsResetEnabled = true;
        }

        /// <summary>
        /// This method removes noise peaks
        /// </summary>
        private void RemoveNoisePeaks()
        {
            try
            {
                // Works on the current CuratedScan, not a fresh copy of the selected scan, so each
                // run starts from the already curated result; ResetThresholding reloads the
                // original.
                if (CuratedScan != null && CuratedScan.PreferredIntensities != null)
                {
                    ICurateSpectrum browseSpectrum = new CurateSpectrum();
                    // The cut-off is whatever baseIntensity currently holds; this method does not
                    // compute it.
                    CuratedScan = browseSpectrum.RemoveNoisePeaks(CuratedScan, baseIntensity, null);
                    if (CuratedScan != null)
                    {
                        // The peak list is refreshed before the header and graphics, so all of
                        // them reflect the same curated scan.
                        GetPeaksInCurrentCuratingScan();
                        if (!IsAverageScan)
                        {
                            CurrentCuratedHeader = CreatePlotHeader(CuratedScan); ;
                        }

                        // Unlike the library path, the result goes to CuratedGraphicsScan, the
                        // plot of the curated RAW scan.
                        CuratedGraphicsScan = CreateGraphicsScan(CuratedScan);
                        // A recalibrated scan gets its peak labels rebuilt, so the delta-mass
                        // labels match the remaining peaks.
                        if (CuratedSpectrumHeader.Contains("Recalibrated"))
                        {
                            CreateLabelPeakSettingsAndGraphicScans(CuratedScan, SelectedScan, searchOptions);
                        }

                        // The same rule as in library thresholding applies: ", Thresholded" is
                        // added once unless it is already present.
                        if (!CuratedSpectrumHeader.Contains("Thresholded")
                            || !CuratedSpectrumHeader.Contains("Recalibrated"))
                        {
                            if (CuratedSpectrumHeader.Contains("Recalibrated"))
                            {
                                CuratedSpectrumHeader = CuratedSpectrumHeader + ", " + "Thresholded";
                            }
                            else if (!CuratedSpectrumHeader.Contains("Thresholded"))
                            {
                                CuratedSpectrumHeader += ", " + "Thresholded";
                            }
                        }

                        IsResetEnabled = true;
                    }
                }
            }
            catch (Exception exp)
            {
                // If the curation call itself throws, the assignment never happens and CuratedScan
                // stays as it was; the message is shown instead.
                DisplayErrorMsgInCommunicator(exp.Message);
            }
        }

        /// <summary>
        /// This method resets thresholding
        /// </summary>
        private void ResetThresholding()
        {
            try
            {
                // Reloading the current scan number deep-clones a fresh CuratedScan, resets the
                // header to Curated Spectrum and disables reset again.
                UpdateScan(CurrentScan);
                // Automatic thresholding is selected again after the reload.
                IsAutomaticThresholdChecked = true;
            }
            catch (Exception exp)
            {
                DisplayErrorMsgInCommunicator(exp.Message);
            }
        }

        /// <summary>
        /// This method filters the peaks from curated scan
        /// </summary>
        private void GetPeaksInCurrentCuratingScan()
        {
            // Without preferred intensities or masses, PeaksInScan keeps its previous contents.
            if (CuratedScan != null && CuratedScan.PreferredIntensities != null && CuratedScan.PreferredMasses != null)
            {
                var peaksInCuratedScan = new ObservableCollection<PeakInfo>();
                // Masses are read with the intensity index, so the preferred masses array must be
                // at least as long as the preferred intensities array.
                for (int i = 0; i < CuratedScan.PreferredIntensities.Length; i++)
                {
                    // Peaks at or below the cut-off are blue and peaks above it are red; with
                    // baseIntensity 100,000, a peak of exactly 100,000 is blue and one of 100,001
                    // is red.
                    if (CuratedScan.PreferredIntensities[i] <= baseIntensity)
                    {
                        peaksInCuratedScan.Add(
                            new PeakInfo
                            {
                                Mass = CuratedScan.PreferredMasses[i],
                                Intensity = CuratedScan.PreferredIntensities[i],
                                PeakColor = Colors.Blue
                            });
                    }
                    else
                    {
                        peaksInCuratedScan.Add(
                                new PeakInfo
                                {
                                    Mass = CuratedScan.PreferredMasses[i],
                                    Intensity = CuratedScan.PreferredIntensities[i],
                                    PeakColor = Colors.Red
                                });
                    }
                }

                // A new collection replaces the old one in a single assignment rather than being
                // edited in place.
                PeaksInScan = peaksInCuratedScan;
            }
        }

        /// <summary>
        /// To determine if the add MOL structure command is enabled or not.
        /// </summary>
        /// <returns>True if the library is editable and a compound is selected</returns>
        private bool CanAddMOlExecute()
        {
            // Requires at least one selected compound and a library that is not read-only.
            return !(ReadOnly) && TotalSelectedCompound > 0;
        }

        /// <summary>
        /// Adds molstructure to database.
        /// </summary>
        private void AddMolStructure()
        {
            try
            {
                // Only existing .mol files can be chosen, one at a time.
                var openFileDialog = new Forms.OpenFileDialog
                {
                    CheckFileExists = true,
                    Multiselect = false,
                    Filter = "MOL file (*.mol)|*.mol",
                    RestoreDirectory = true
                };

                // Cancelling the dialog does nothing.
                if (openFileDialog.ShowDialog() == Forms.DialogResult.OK)
                {
                    AddMolFileToDb(openFileDialog.FileName);
                }
            }
            catch (Exception)
            {
                // Any failure, whether from the dialog or from adding the file, shows the same MOL
                // error message rather than the exception text.
                MessageBox.Show(AppErrorStrings.Error_MolFile);
            }
        }

        /// <summary>
        /// Determines if the add spectrum command is enabled or not.
        /// </summary>
        /// <returns>True if a RAW file is open and an editable compound is selected.</returns>
        private bool CanExecuteAddSpectrumCommand()
        {
            // A RAW file supplies the spectrum and a selected compound receives it, so both are
            // required, and read-only libraries are excluded.
            if (string.IsNullOrEmpty(RawFileName) || TotalSelectedCompound == 0 || ReadOnly)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines if the Copy command is enabled or not.
        /// </summary>
        /// <returns>True if exactly one compound is selected in an editable database.</returns>
        private bool CanCopyExecute()
        {
            // Exactly one selected compound is required, since only one record is copied.
            if (string.IsNullOrEmpty(DataBaseFile) || TotalSelectedCompound != 1 || ReadOnly)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copy existing compound.
        /// </summary>
        private void CopyCompound()
        {
            try
            {
                // Pending edits go through SaveConfirm before the database changes.
                SaveConfirm(true);
                // The first checked record that is also selected supplies the id; when there is
                // none, FirstOrDefault returns 0 and nothing is copied.
                var recordId = CheckedRecords.Where(x => x.IsSelected).Select(x => x.CompoundId).FirstOrDefault();

                // A copy is made only for a positive id, and the page refresh runs only if the
                // copy succeeded.
                if (recordId > 0 && dbSearch.CreateCopyOfRecord(recordId, DataBaseFile))
                {
                    // Move to last page to make the new record visible.
                    TotalCompound = LibrarySearchDB.TotalCompound;
                    // Both totals are read back from LibrarySearchDB after the copy, so TotalPage
                    // can include the new record before the page check.
                    TotalSpectra = LibrarySearchDB.TotalSpectra;
                    // On another page, the view jumps to the last page; if it is already on the
                    // last page, that page is reloaded so the new record appears.
                    if (CurrentPageNumber != TotalPage)
                    {
                        MoveLastPage();
                    }
                    else
                    {
                        UpdateCurrentPage(CurrentPageNumber);
                    }

                    // The new record is taken to be the last one on the last page.
                    SelectedLibraryRecord = LibraryCollection.LastOrDefault();
                    IsDatabaseDirty = true;
                }
            }
            catch (Exception exp)
            {
                DisplayErrorMsgInCommunicator(exp.Message);
            }
        }

        /// <summary>
        /// Determines if Add command is enabled or not.
        /// </summary>
        /// <returns>True if an editable database is opened.</returns>
        private bool CanExecuteCreateNewCompound()
        {
            // An open database that is not read-only is the only requirement; no RAW file or
            // selection is needed.
            if (string.IsNullOrEmpty(DataBaseFile))
            {
                return false;
            }

            return !(ReadOnly);
        }

        /// <summary>
        /// Create new compound in database.
        /// </summary>
        private void CreateNewCompound()
        {
            try
            {
                // Pending edits go through SaveConfirm first, as in CopyCompound.
                SaveConfirm(true);

                int compoundId;
                // AddBlankRecord reports success and returns the new id through out; the id itself
                // is not used further here.
                if (dbSearch.AddBlankRecord(string.Empty, -1, DataBaseFile, out compoundId))
                {
                    // Move to last page to make the new record visible.
                    TotalCompound = LibrarySearchDB.TotalCompound;
                    // Paging follows the same steps as CopyCompound, so the blank record ends up
                    // on screen.
                    TotalSpectra = LibrarySearchDB.TotalSpectra;
                    if (CurrentPageNumber != TotalPage)
                    {
                        MoveLastPage();
                    }
                    else
                    {
                        UpdateCurrentPage(CurrentPageNumber);
                    }

                    SelectedLibraryRecord = LibraryCollection.LastOrDefault();

                    // Mark the newly added compound as checked.
                    SelectedRecord = LibraryCollection.LastOrDefault();
                    // The new record is checked together with all its spectra, so later bulk
                    // operations include it.
                    if (SelectedRecord != null)
                    {
                        SelectedRecord.IsSelected = true;
                        foreach (var spectrum in SelectedRecord.SpectrumData)
                        {
                            spectrum.IsSelected = true;
                        }

                        // Contains keeps CheckedRecords free of duplicates if the record was
                        // already checked.
                        if (!CheckedRecords.Contains(SelectedRecord))
                        {
                            CheckedRecords.Add(SelectedRecord);
                        }
                    }

                    // Selection statistics are refreshed whether or not a record was found to
                    // check.
                    UpdateSelectedRecordsStatistics();
                    IsDatabaseDirty = true;
                }
            }
            catch (Exception)
            {
                // Any failure shows a fixed new-compound error rather than the exception text.
                DisplayErrorMsgInCommunicator(AppErrorStrings.Error_NewCompound);
            }
        }

        /// <summary>
        /// This method opens recent database from the recent database list
        /// in the maintain visualize Tab.
        /// </summary>
        /// <param name="param">Library to be opened.</param>
        private void OpenRecentLibrary(object param)
        {
            try
            {
                // A param of another type throws here and is reported through the catch; a null
                // param skips everything.
                var recentFile = (IRecentFileEntry)param;
                // Nothing happens when the chosen library's name already equals the tab header,
                // which is treated as meaning the library is already open.
                if (recentFile != null && TabHeader != Path.GetFileNameWithoutExtension(recentFile.FileName))
                {
                    // The tab header changes and the workspace event is published only when an
                    // event aggregator exists; the library is loaded either way.
                    if (eventAggregator != null)
                    {
                        TabHeader = Path.GetFileNameWithoutExtension(recentFile.FileName);
                        eventAggregator.GetEvent<AddWorkSpaceEvent>().Publish((int)WorkSpace.MaintainVisualize);
                    }

                    IsLibraryStaticsticsVisible = true;
                    IsMaintenanceHistoryVisible = false;
                    IsExportHistoryEnabled = false;
                    // Paging restarts with the first page size before the library loads.
                    SelectedPageSize = PageSizes[0];
                    LibraryLoadPageInitialization();
                    LoadSelectedLibrary(recentFile.Directory);

                    // Compound classes, fragmentation types and curated spectrum values are cached
                    // only when loading produced a database file.
                    if (!string.IsNullOrEmpty(DataBaseFile))
                    {
                        tempCompoundCollection = GetCompoundClasses();
                        tempfragmentationType = GetFragmentationType();
                        tempCuratedSpectrum = GetCuratedSpectrum();
                    }

                    // Move to first page if the opened database has entry else set the current page number.
                    int currentPage = TotalPage != 0 ? 1 : CurrentPageNumber;
                    // A library with pages opens on page 1; an empty one keeps the current page
                    // number.
                    CurrentPageNumber = currentPage;
                    SetPageNumber();
                    // The recent entry is rebuilt from recentFile.Directory, with its file-name
                    // part used as FileName.
                    UpdateRecentDbFiles(new RecentFileEntry
                    {
                        FileName = Path.GetFileName(recentFile.Directory),
                        Directory = recentFile.Directory
                    });
                    // Edit rights are set last, from the partial-edit flag that the opened library
                    // reports.
                    SetIsEditableandIsPartialEdit(dbSearch.GetSpectralLibrary().GetIsPartialEditable());
                }
            }
            catch (Exception exp)
            {
                DisplayErrorMsgInCommunicator(exp.Message);
            }
        }

        /// <summary>
        /// This method set IsEditable and IsPartialEdits properties as per
        /// security requirement
        /// </summary>
        /// <param name="arePartialEditsAllowed">
        /// This is an optional parameter that can be
        /// used only when used with BuildTab.
        /// </param>
        private void SetIsEditableandIsPartialEdit(bool? arePartialEditsAllowed = default)
        {
            // Partial-edit, read-only and locked: the browse tab is editable, with partial edits
            // defaulting to true. Any other tab is editable, takes the inverse of the given flag
            // for partial edits, and is dirty only for a new library.
            if ((DatabaseSecurity.IsPartialEdit && DatabaseSecurity.ReadOnly &&
                DatabaseSecurity.IsDBLocked))
            {
                if (IsBrowseTab)
                {
                    IsEditable = true;
                    IsPartialEdits = arePartialEditsAllowed ?? true;
                }
                else
                {
                    IsDatabaseDirty = IsNewLibrary;
                    SaveAsCommand.RaiseCanExecuteChanged();
                    IsEditable = true;
                    IsPartialEdits = !arePartialEditsAllowed.Value;
                }
                return;
            }

            // Read-only and locked without partial edit: the view is editable, partial edits take
            // the inverse of the given flag, it is never dirty, and the save and fill commands
            // re-query whether they can run.
            if ((!DatabaseSecurity.IsPartialEdit && DatabaseSecurity.ReadOnly &&
                DatabaseSecurity.IsDBLocked))
            {
                IsEditable = true;
                IsPartialEdits = !arePartialEditsAllowed.Value;
                IsDatabaseDirty = false;
                SaveAsCommand.RaiseCanExecuteChanged();
                FillEmptyFieldsCommand.RaiseCanExecuteChanged();
                FillCompoundMetadataCommand.RaiseCanExecuteChanged();
                RemoveDuplicatesCommand.RaiseCanExecuteChanged();
                return;
            }

            // None of the three security flags set: with the build tab open, the view is not
            // editable, partial edits default to false and dirtiness follows IsNewLibrary;
            // otherwise only the dirty flag is cleared.
            if ((!DatabaseSecurity.IsPartialEdit && !DatabaseSecurity.ReadOnly &&
                !DatabaseSecurity.IsDBLocked))
            {
                if (DatabaseSecurity.IsBuildTabOpen)
                {
                    IsEditable = false;
                    IsPartialEdits = arePartialEditsAllowed ?? false;
                    IsDatabaseDirty = IsNewLibrary;
                    SaveAsCommand.RaiseCanExecuteChanged();
                }
                else
                {
                    IsDatabaseDirty = false;
                }

                return;
            }

            // Read-only but unlocked, and this view is read-only: the view is not dirty and
            // partial edits default to true.
            if ((!DatabaseSecurity.IsPartialEdit && DatabaseSecurity.ReadOnly &&
                !DatabaseSecurity.IsDBLocked && ReadOnly))
            {
                IsDatabaseDirty = false;
                IsPartialEdits = arePartialEditsAllowed ?? true;
                return;
            }
            // Read-only but unlocked, with the library unlocked here: partial edits default to
            // false and the view is dirty only for a new library. Each case returns, so the first
            // matching case wins.
            if ((!DatabaseSecurity.IsPartialEdit && DatabaseSecurity.ReadOnly &&
                !DatabaseSecurity.IsDBLocked && IsLibraryUnLocked))
            {
                IsPartialEdits = arePartialEditsAllowed ?? false;
                IsDatabaseDirty = IsNewLibrary;
                return;
            }
            // Any other flag combination only sets partial edits to the inverse of the given
            // value.
            IsPartialEdits = !arePartialEditsAllowed.Value;
        }

        /// <summary>
        /// This method will open a RAW file for curation.
        /// </summary>
        private void OpenRawFile()
        {
            try
            {
                // CheckFileExists is off, so a typed name reaches Update, where OpenDataFile
                // decides whether it can be read.
                var openFileDialog = new Forms.OpenFileDialog
                {
                    CheckFileExists = false,
                    Multiselect = false
                };
                openFileDialog.Filter = "RAW file (*.raw)|*.raw";
                if (openFileDialog.ShowDialog() == Forms.DialogResult.OK)
                {
                    // RawFileName is set before Update, because UpdateScan reads it for the scan
                    // header; its change also re-queries the remove-noise command.
                    RawFileName = openFileDialog.FileName;
                    Update(RawFileName);
                    // Pin states and curation are set even when Update could not open the file.
                    IsLibrarySpectrumPinned = false;
                    IsChromatogramFilterPinned = true;
                    IsQuerySpectrumPinned = true;
                    IsCurationEnabled = true;
                }
            }
            catch (Exception exp)
            {
                DisplayErrorMsgInCommunicator(exp.Message);
            }
        }

        /// <summary>
        /// Updates the view with the given raw file.
        /// </summary>
        /// <param name="filename">The name of the raw file in question.</param>
        private void Update(string filename)
        {
            // On failure, the previous times, filters and chromatogram stay as they were.
            if (!OpenDataFile(filename))
            {
                DisplayErrorMsgInCommunicator("Unable to open the RAW file, this is most likely due to the file not containing MS data!");
                return;
            }

            // StartTime and EndTime are set before GenerateChromatogram, which uses them as the
            // time range.
            StartTime = rawDataService.StartTime;
            EndTime = rawDataService.EndTime;

            // The filter control must be filled first, since GenerateChromatogram reads
            // SelectedFilter and SelectedTraceType.
            InitFilterControl();
        
            GenerateChromatogram();
        }

        /// <summary>
        /// Initializes the filter control.
        /// </summary>
        private void InitFilterControl()
        {
            IsAverageEnabled = false;
            AverageEndTime = 0;
            AverageStartTime = 0;
            // isCodeTriggered stays true while the filter properties below are set from code, and
            // it is cleared at the end.
            isCodeTriggered = true;
            // The service's filters are copied into the list one by one after the old entries are
            // removed.
            AutoFilters.Clear();
            foreach (var filter in rawDataService.AutoFilters.ToList())
            {
                AutoFilters.Add(filter);
            }

            if (AutoFilters == null)
            {
                IsFilterOptionsEnabled = false;
                return;
            }

            // An empty entry is inserted first and selected by default.
            AutoFilters.Insert(0, string.Empty);
            IsFilterOptionsEnabled = true;
            IsTimeRangeEnabled = true;
            SelectedFilter = AutoFilters[0];
            // The first trace type, which GenerateChromatogram maps to TIC, and the second window
            // unit are the defaults.
            SelectedTraceType = TraceTypes[0];
            SelectedWindowUnit = WindowUnits[1];

            FilterMass = 0;
            // Mass filtering starts at mass 0 with a tolerance of 5.
            MassTolerance = 5;
            isCodeTriggered = false;
        }

        /// <summary>
        /// Handles the generation of a particular chromatogram based on the given settings.
        /// </summary>
        private void GenerateChromatogram()
        {
            DoubleRange timeRange;
            // The view's times are used only when start is non-negative and end is positive;
            // otherwise the full RAW file range is taken. For example, StartTime 0 with EndTime 0
            // falls back to the file's own times.
            if (StartTime >= 0 && EndTime > 0)
            {
                timeRange = new DoubleRange(StartTime, EndTime);
            }
            else
            {
                timeRange = new DoubleRange(rawDataService.StartTime, rawDataService.EndTime);
            }

            // The trace type follows the position of SelectedTraceType in TraceTypes: index 0
            // gives TIC, index 1 gives base peak, and anything else gives a mass range.
            var chromSettings = new PeakChromatogramSettings
            {
                ChroSettings = { Trace = SelectedTraceType == TraceTypes[0] ? TraceType.TIC : (
                                    SelectedTraceType == TraceTypes[1] ? TraceType.BasePeak : TraceType.MassRange) },
                Filter = SelectedFilter,             
            };
            // Only the third trace type sets a single mass range, from LowMass to HighMass.
            if (SelectedTraceType == TraceTypes[2])
            {
                chromSettings.ChroSettings.MassRangeCount = 1;
                chromSettings.ChroSettings.SetMassRange(0, new Range(LowMass, HighMass));
            }

            var chromReader = rawDataService.GetChromatogramReader(chromSettings);
            // Without a reader or a signal the method returns early, leaving ChromatogramData, the
            // filters and the scan as they were.
            if (chromReader == null)
            {
                return;
            }

            var signal = chromReader.ReadData(timeRange.Low, timeRange.High, false);
            if (signal == null)
            {
                return;
            }

            var chromatogramPlotRange = new DoubleRange();
            XYGraphBase.Style chromatogramPlotStyle = XYGraphBase.Style.Line;
            try
            {

              // A signal with a single time point would give a zero-width axis, so the range is
              // widened by 0.0001 on each side and drawn as one centred point; for example, 2.5
              // becomes 2.4999 to 2.5001. Otherwise the plot range stays at its default.
              if (signal.StartTime.Equals(signal.EndTime))
               {
                   chromatogramPlotRange = new DoubleRange(signal.StartTime - 0.0001, signal.EndTime + 0.0001);
                   chromatogramPlotStyle = XYGraphBase.Style.OneCenteredPoint;
               }
               else
               {
                   chromatogramPlotStyle = XYGraphBase.Style.Line;
               }
           }
             catch (Exception)
              {
                // A failure here is reported, but the chromatogram is still published with the
                // default range and line style.
                DisplayErrorMsgInCommunicator(Resources.RawFileDrawer_Invalid_Signal);
              }
            var arguments = new ChromatogramGenerationArgs
            {
                ArraySignal = signal,
                TimeRange = timeRange,
                FileName = rawDataService.Filename,
                Settings = chromSettings,
                Range = chromatogramPlotRange,
                ChromatogramPlotStyle = chromatogramPlotStyle
            };

            // ChromatogramData is set before the scan filters and retention time are refreshed.
            ChromatogramData = arguments;
            // Scans matching the selected filter are loaded before the current scan is drawn.
            InitializeFilters(rawDataService.GetFilteredScans(SelectedFilter));
            UpdateRetentionTime();
        }

        /// <summary>
        /// This method works out the current scan number and then updates the Rt scan
        /// and also calls UpdateScan to filter the scan and send the information to the CurateSpectrumView to draw the scan.
        /// </summary>
        private void UpdateRetentionTime()
        {
            // The chromatogram retention time follows CurrentScan, and then that same scan number
            // is drawn.
            ChromatogramRetentionTime = rawDataService.RetentionTimeFromScanNumber(CurrentScan);
            UpdateScan(CurrentScan);
        }

        /// <summary>
        /// Updates the scanning and baseline in the bar graph.
        /// </summary>
        /// <param name="scanNo">The current scan number.</param>
        private void UpdateScan(int scanNo)
        {
            // The header is the RAW file name without extension, and it is set even if no scan is
            // found.
            ScanHeader = Path.GetFileNameWithoutExtension(RawFileName);
            CurrentScan = scanNo;
            // The scan is fetched through the retention time of scanNo, so the scan shown is
            // whichever one the service returns for that time.
            var time = rawDataService.RetentionTimeFromScanNumber(scanNo);
            Scan scan = rawDataService.GetScanAtRetentionTime(time);

            // When no scan exists at that time, the previous scan and curated state remain.
            if (scan != null)
            {
                ScanDefinition sdef = ScanDefinition.FromString(scan.ScanStatistics.ScanType);
                // The automatic threshold fraction is computed from this scan and the RAW file's
                // accuracy values, and it is kept on dbSearch.
                dbSearch.IntensityThreshold = dbSearch.GetRenriNorIntensityThreshold(scan, rawDataService.Accuracy.ToArray());
                // The mass limits come from the first range of the scan definition.
                lowMass = sdef.Ranges[0].Low;
                highMass = sdef.Ranges[0].High;

                SelectedScan = scan;
                // CuratedScan is a deep copy, so curation edits the copy while SelectedScan keeps
                // the original peaks, which label building reads.
                CuratedScan = SelectedScan.DeepClone();

                // highestIntensity is taken from the preferred base peak of the untouched copy.
                highestIntensity = CuratedScan.PreferredBasePeakIntensity;

                CurrentCuratedHeader = CreatePlotHeader(CuratedScan);
                CuratedGraphicsScan = CreateGraphicsScan(CuratedScan);
                // The fraction becomes a percentage rounded to two decimals, as in library
                // thresholding.
                IntensityTreshold = double.Parse((100.0 * dbSearch.IntensityThreshold).ToString("0.##"));
                // The header, reset, average and recalibration flags return to their uncurated
                // state.
                CuratedSpectrumHeader = "Curated Spectrum";
                IsResetEnabled = false;
                IsAverageScan = false;
                IsCuratedScanRecalibrated = false;
                TurnOnAverage();
            }
        }
    }
}

/*
 * Turns the grid's selected filter rows into a library search Filters object, tracks inline edits
 * to compound and spectrum records and writes them back to the library, and drives spectrum
 * averaging and lock-mass recalibration of the curated scan. The edit handlers add changed records
 * to modifiedCompoundCollection and modifiedSpectrumCollection and set IsDatabaseDirty.
 * SaveConfirm and SaveInlineEditedChanges later validate those lists, write them and clear them.
 * Averaging runs through AverageSpectrum, which picks a scan range and scan type, and then through
 * SetAverageScan, SetAverageMarker and CreateAveragePlotHeader, which build what is displayed. The
 * instance fields lowMass and highMass are written both by the precursor filter branch and by
 * SetAverageScan.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using CommonServiceLocator;
using Prism.Events;
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.CommonCore.Data.FilterEnums;
using BrimerelValvovia.CommonCore.PlotCore;
using System.Data;
using System.Security.Cryptography.X509Certificates;
using BrimerelValvovia.ElementalComposition;
using BrimerelValvovia.ElementalComposition.Interfaces;
using BrimerelValvovia.UIComponents.Properties;
using BrimerelValvovia.LibrarySearch.SearchAlgorithms;
using BrimerelValvovia.SpectralCuration;
using BrimerelValvovia.SpectralCuration.Interface;
using BrimerelValvovia.UIComponents.BaseClasses;
using BrimerelValvovia.UIComponents.Classes;
using BrimerelValvovia.UIComponents.Events;
using BrimerelValvovia.UIComponents.Interface;
using BrimerelValvovia.UIComponents.Model;

using BrimerelValvovia.CommonCore.Data;
using BrimerelValvovia.UXLibrary.Common;
using System.Net.Http;
using Prism.Commands;
using System.Web.Script.Serialization;
using BrimerelValvovia.UIComponents.ViewModels;

namespace BrimerelValvovia.UIComponents.ViewModels
{
	public partial class BrowseViewModel : BaseViewModel, Interface.IBrowseViewModel, IDataErrorInfo
	{
        /// <summary>
        /// Builds the search filter from the filter rows. Only rows with SelectedFilter set count.
        /// Each row's category is matched by exact string equality against localized resource
        /// strings, and the first matching branch wins. A row whose category matches none of them
        /// is ignored without any error.
        /// </summary>
        private BrimerelValvovia.LibrarySearch.SearchCore.Filters PopulateFilters(List<MultiFilterClass> multiFilterClassList)
        {
            var filter = new BrimerelValvovia.LibrarySearch.SearchCore.Filters();
            // Reassigning the parameter only narrows the local list; the caller's list is left as
            // it was.
            multiFilterClassList = multiFilterClassList.Where(x => x.SelectedFilter == true).ToList();
            foreach (var multiFilter in multiFilterClassList)
            {
                if (multiFilter.SelectedFilterCategory == Resources.MaintDraw_RecordGrid_Compound)
                {
                    // Text categories such as compound, formula, sequence and scan filter use
                    // FilterValue1, while the list categories (compound class, fragmentation mode,
                    // curation type) use the combobox selection.
                    filter.CompoundList.Add(multiFilter.FilterValue1);
                }
                else if (multiFilter.SelectedFilterCategory == Resources.MaintDraw_RecordGrid_CompoundClass)
                {
                    filter.CompoundClassList.Add(multiFilter.SelectedComboboxItem);
                }
                else if (multiFilter.SelectedFilterCategory == Resources.MaintDraw_RecordGrid_Formula)
                {
                    filter.FormulaList.Add(multiFilter.FilterValue1);
                }
                else if (multiFilter.SelectedFilterCategory == Resources.MaintDraw_RecordGrid_FragmentationMode)
                {
                    filter.FragmentationModeList.Add(multiFilter.SelectedComboboxItem);
                }
                else if (multiFilter.SelectedFilterCategory == Resources.MaintDraw_RecordGrid_PeptideSequence)
                {
                    filter.SequenceList.Add(multiFilter.FilterValue1);
                }
                else if (multiFilter.SelectedFilterCategory == Resources.MaintDraw_RecordGrid_Filter)
                {
                    filter.ScanFilterList.Add(multiFilter.FilterValue1);
                }
                else if (multiFilter.SelectedFilterCategory == Resources.MaintDraw_RecordGrid_CurationType)
                {
                    filter.CuratedSpectrumList.Add(multiFilter.SelectedComboboxItem);
                }
                else if (multiFilter.SelectedFilterCategory == Resources.MaintDraw_RecordGrid_Precursormz)
                {
                    // Text that is not a number throws here and is not caught in this method. An
                    // unparsable tolerance makes TryParse leave the tolerance at 0 instead.
                    var mass = Convert.ToDouble(multiFilter.FilterValue1);
                    double tolerance = 0;
                    double.TryParse(multiFilter.FilterValue2, out tolerance);
                    // The out arguments write the lowMass and highMass fields, not locals, so they
                    // keep these values after the method returns.
                    GetPrecursorMassForToleranceType(mass, tolerance, multiFilter.SelectedPrecursorToleranceUnit, out lowMass, out highMass);
                    // When the bounds come back equal (for example, both 500), the range is
                    // widened to 499.99–500.01 so that it is not a single point. A low bound of
                    // exactly 0 is not lowered below zero.
                    if (lowMass == highMass)
                    {
                        lowMass = (lowMass == 0.0) ? lowMass : lowMass - 0.01;
                        highMass = highMass + 0.01;
                    }
                    filter.PrecursorRange.Add(lowMass, highMass);
                }
                else if (multiFilter.SelectedFilterCategory == Resources.MaintDraw_RecordGrid_CollisionEnergy)
                {
                    // Collision energy is a symmetric window with no widening. For example, 30
                    // with tolerance 5 gives 25–35, and tolerance 0 gives the point range 30–30.
                    var maxCE = 0.0;
                    var minCE = 0.0;
                    var mass = Convert.ToDouble(multiFilter.FilterValue1);
                    double tolerance = 0;
                    double.TryParse(multiFilter.FilterValue2, out tolerance);
                    maxCE = mass + tolerance;
                    minCE = mass - tolerance;
                    filter.CollisionEnergyRange.Add(minCE, maxCE);
                }
                else if (multiFilter.SelectedFilterCategory == Resources.MaintDraw_RecordGrid_RetentionTime)
                {
                    var maxTime = 0.0;
                    var minTime = 0.0;
                    var time = Convert.ToDouble(multiFilter.FilterValue1);
                    double tolerance = 0;
                    double.TryParse(multiFilter.FilterValue2, out tolerance);
                    // For example, time 12.5 with tolerance 0.2 gives 12.3–12.7. Tolerance 0 gives
                    // equal bounds, which the next step widens to 12.49–12.51. Time 0 with
                    // tolerance 0 becomes 0–0.01.
                    maxTime = time + tolerance;
                    minTime = time - tolerance;
                    if (minTime == maxTime)
                    {
                        minTime = (minTime == 0.0) ? minTime : minTime - 0.01;
                        maxTime = maxTime + 0.01;
                    }
                    filter.RetentionTimeRange.Add(minTime, maxTime);
                }
                else if (multiFilter.SelectedFilterCategory == Resources.RetentionTimeRange)
                {
                    // The explicit range categories take both bounds as typed, with no tolerance
                    // and no widening. Their order is not checked here.
                    var minTime = Convert.ToDouble(multiFilter.FilterValue1);
                    var maxTime = Convert.ToDouble(multiFilter.FilterValue2);
                    filter.RetentionTimeRange.Add(minTime, maxTime);
                }
                else if (multiFilter.SelectedFilterCategory == Resources.PrecursorMassRange)
                {
                    var minMass = Convert.ToDouble(multiFilter.FilterValue1);
                    var maxMass = Convert.ToDouble(multiFilter.FilterValue2);
                    filter.PrecursorRange.Add(minMass, maxMass);
                }
            }
            // The filter passes through the database-version check before it is returned, so
            // callers never see filters the open library cannot serve.
            return ClearFiltersNotCompatibleWithDBVersion(filter);
        }

        /// <summary>
        /// Clears the filters Not compatible with the current Database version.
        /// </summary>
        /// <param name="f">The filter.</param>
        /// <returns>Filters Object.</returns>
        private BrimerelValvovia.LibrarySearch.SearchCore.Filters ClearFiltersNotCompatibleWithDBVersion(BrimerelValvovia.LibrarySearch.SearchCore.Filters f)
        {
            // Libraries below version 5 get no curation-type filtering: any curated-spectrum
            // selections are dropped and the other lists are kept.
            if (LibrarySearchDB.Version < 5)
            {
                f.CuratedSpectrumList.Clear();
            }

            return f;
        }

        /// <summary>
        /// Raised when database is modified from MzVault main application.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void OnDataBaseModification(int obj)
        {
            // The old count must be read before TotalSpectra is refreshed, because the message
            // reports the difference. For example, 120 before and 135 after reports 15 new
            // spectra.
            var preSpectraCount = TotalSpectra;
            TotalCompound = dbSearch.GetTotalCompoundCount(DataBaseFile);
            TotalSpectra = dbSearch.GetTotalSpectraCount(DataBaseFile);
            var newlyAddedSpectra = TotalSpectra - preSpectraCount;
            // Moves to the last page, and marks the view dirty, before the modal message box
            // blocks.
            MoveLastPage();
            IsDatabaseDirty = true;
            MessageBox.Show(newlyAddedSpectra + " New spectra have been added to the opened library.", "Brimerel Scientific", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Raised when database security permission modified from MzVault main application.
        /// </summary>
        /// <param name="dbSecurity">The database security.</param>
        private void OnDataBaseSecurityModification(DatabaseSecurity dbSecurity)
        {
            // The restrict-access ribbon button is shown only when the library is both read-only
            // and password protected. The values are read from the DatabaseSecurity property.
            IsAccessRestrictLibraryRibbonButtonVisible = DatabaseSecurity.ReadOnly && DatabaseSecurity.IsPasswordProtected;
            IsLibraryLocked = DatabaseSecurity.IsDBLocked;
            IsLibraryUnLocked = !IsLibraryLocked;
            // dbSearch is created on demand so that the partial-edit query below has an instance
            // to use.
            if (dbSearch == null)
            {
                dbSearch = new LibrarySearchDB(DataBaseFile);
            }

            ReadOnly = DatabaseSecurity.ReadOnly;
            // ReadOnly is set before the editability flags are recomputed from the library's
            // partial-edit state.
            SetIsEditableandIsPartialEdit(dbSearch.GetSpectralLibrary().GetIsPartialEditable());
        }

        /// <summary>
        /// Saves the database security.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// user click on save button of database security.
        public void SaveDBSecurity(int parameter)
        {
            // Only a value of 1 acts. The handler then unsubscribes itself from
            // DatabaseSecuritySaveEvent, so later publications of that event no longer reach it.
            // Any other value does nothing.
            if (parameter == 1)
            {
                // The aggregator is resolved through the service locator and stored in the
                // eventAggregator field.
                eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
                if (eventAggregator != null)
                {
                    eventAggregator.GetEvent<DatabaseSecuritySaveEvent>().Unsubscribe(SaveDBSecurity);
                }
            }
        }

        /// <summary>
        /// Sets the average scan.
        /// </summary>
        /// <param name="averageScan">The average scan.</param>
        /// <param name="startScanNumber">The start scan number.</param>
        /// <param name="endScanNumber">The end scan number.</param>
        private void SetAverageScan(Scan averageScan, int startScanNumber, int endScanNumber)
        {
            // The averaged scan becomes the curated scan. Its header and plot are built before the
            // peak list is refreshed at the end.
            CuratedScan = averageScan.DeepClone();
            CurrentCuratedHeader = CreateAveragePlotHeader(startScanNumber, endScanNumber, averageScan);
            CuratedGraphicsScan = CreateGraphicsScan(averageScan);
            // The scan-type string is parsed to get the mass range. Only the first range is used
            // for lowMass and highMass, and a definition with no ranges would throw here.
            var scanDefinition = ScanDefinition.FromString(averageScan.ScanStatistics.ScanType);
            lowMass = scanDefinition.Ranges[0].Low;
            highMass = scanDefinition.Ranges[0].High;
            highestIntensity = averageScan.PreferredBasePeakIntensity;
         
            // Averaging resets the intensity threshold to 0 and disables reset. IsAverageScan
            // makes CanRecalibrateExecute return false for this scan.
            IntensityTreshold = 0;
            IsResetEnabled = false;

            IsAverageScan = true;
            GetPeaksInCurrentCuratingScan();
        }

        /// <summary>
        /// Averages the spectrum.
        /// </summary>
        private void AverageSpectrum()
        {
            try
            {
                // Averaging needs an ordered time window and an open raw file. A reversed window
                // shows the StartTimeGreater message. With no raw file the method does nothing
                // visible.
                if (AverageStartTime <= AverageEndTime && rawDataService != null)
                {
                    // Times outside the raw file are clamped to its run. For example, asking for
                    // 0–99 min on a 1–30 min run averages 1–30.
                    if (AverageStartTime < rawDataService.StartTime)
                    {
                        AverageStartTime = rawDataService.StartTime;
                    }

                    if (AverageEndTime > rawDataService.EndTime)
                    {
                        AverageEndTime = rawDataService.EndTime;
                    }

                    var startScan = rawDataService.GetScanAtRetentionTime(AverageStartTime);
                    var endScan = rawDataService.GetScanAtRetentionTime(AverageEndTime);
                    // Nothing happens if either time has no scan.
                    if (startScan != null && endScan != null)
                    {
                        //Getting scan type which as maximum TIC
                        string scanType = string.Empty;
                        // A filter the user chose wins. Otherwise the scan type is taken from the
                        // scan with the highest TIC between the start scan and the scan just
                        // before the end scan. On a tie, the first scan seen is kept.
                        if (!String.IsNullOrEmpty(SelectedFilter) && !String.IsNullOrWhiteSpace(SelectedFilter))
                        {
                            scanType = SelectedFilter;
                        }
                        else
                        {
                            var tic = 0.0;
                            for (int i = startScan.ScanStatistics.ScanNumber; i < endScan.ScanStatistics.ScanNumber; i++)
                            {
                                var scan = rawDataService.GetScanAtScanNumber(i);
                                if (scan.ScanStatistics.TIC > tic)
                                {
                                    tic = scan.ScanStatistics.TIC;
                                    scanType = scan.ScanType;
                                }
                            }
                        }

                        // Set before averaging; the finally block turns it back off on every path,
                        // including exceptions.
                        IsWaitCursor = true;
                        var averageScan = rawDataService.GetAverageSpectrum(startScan.ScanStatistics.ScanNumber, endScan.ScanStatistics.ScanNumber, scanType);
                        if (averageScan != null)
                        {
                            // The window snaps to the actual start times of the boundary scans, so
                            // the displayed times match the averaged scans.
                            AverageStartTime = startScan.ScanStatistics.StartTime;
                            AverageEndTime = endScan.ScanStatistics.StartTime;
                            SetAverageScan(averageScan, startScan.ScanStatistics.ScanNumber, endScan.ScanStatistics.ScanNumber);
                            SetAverageMarker(startScan.ScanStatistics.StartTime, endScan.ScanStatistics.StartTime, averageScan);
                            // Keeps the "Averaged" suffix from being appended more than once after
                            // repeated averaging.
                            if (!CuratedSpectrumHeader.Contains("Averaged"))
                            {
                                CuratedSpectrumHeader = CuratedSpectrumHeader + ", " + "Averaged";
                            }
                        }
                    }

                }
                else
                {
                    DisplayErrorMsgInCommunicator(Resources.StartTimeGreater);
                }
            }
            catch (Exception e)
            {
                // Any failure is reported in the communicator instead of propagating to the
                // caller.
                DisplayErrorMsgInCommunicator(e.Message);
            }
            finally
            {
                IsWaitCursor = false;
            }
        }

        /// <summary>
        /// Sets the average marker when averaging a spectrum.
        /// </summary>
        /// <param name="startScanRetentionTime">The start scan retention time.</param>
        /// <param name="endScanRetentionTime">The end scan retention time.</param>
        /// <param name="averageScan">The average scan.</param>
        private void SetAverageMarker(double startScanRetentionTime, double endScanRetentionTime, Scan averageScan)
        {
            var style = GraphicMarker.Style.Solid;
            // A horizontal band at the averaged base-peak intensity, spanning the averaged
            // retention-time window on trace 0. The group name lets the plot identify this marker.
            var marker = new GraphicMarker
            {
                MarkerStyle = style,
                IntensityScale = GraphicMarker.ScaleType.Absolute,
                StartIntensity = averageScan.PreferredBasePeakIntensity,
                EndIntensity = averageScan.PreferredBasePeakIntensity,
                StartPosition = startScanRetentionTime,
                EndPosition = endScanRetentionTime,
                TraceMarkerDrawnOn = 0,
                Outline = true,
                Fill = true,
                LineColor = PlotColor.Red,
                FillColor = PlotColor.Black,
                SymbolAtMarkerEnds = new Symbol((Symbol.SymbolType)7),
                GroupName = "AveragingMarker"
            };
            AverageMarker = marker;
        }

        /// <summary>
        /// Creates the average plot header.
        /// </summary>
        /// <param name="startAverageScan">The start average scan.</param>
        /// <param name="endAverageScan">The end average scan.</param>
        /// <param name="averageScan">The average scan.</param>
        /// <returns>TextBlock.</returns>
        private TextBlock CreateAveragePlotHeader(int startAverageScan, int endAverageScan, Scan averageScan)
        {
            // Two-line header. The first line gives the raw file name, the scan range, the
            // retention times, the number of scans combined and the base peak. It reads like "run
            // Scan: 10-25  RT: 1.23-1.56 AV:16 NL:4.56E+005". The second line gives the scan
            // filter.
            var block = new TextBlock(10f, 2f, new PlotFont("Arial", 6.0));
            string line = string.Format("{0} Scan: {1}-{2}  RT: {3:F2}-{4:F2} AV:{5} NL:{6:E2}",
                System.IO.Path.GetFileNameWithoutExtension(rawDataService.Filename),
                startAverageScan,
                endAverageScan,
                rawDataService.GetScanAtScanNumber(startAverageScan).ScanStatistics.StartTime,
                rawDataService.GetScanAtScanNumber(endAverageScan).ScanStatistics.StartTime,
                averageScan.ScansCombined,
                averageScan.PreferredBasePeakIntensity);

            // The y offsets 0.0 and 1.0 put the summary line above the filter line.
            block.Add(line, 0.0, 0.0, PlotColor.Blue, true);

            string scanType = string.Format("F: {0}", averageScan.ScanType);
            block.Add(scanType, 0.0, 1.0, PlotColor.Red, true);

            return block;
        }

        /// <summary>
        /// Records the property changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void RecordPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Selection changes are not edits, so they are ignored. Changes are also ignored while
            // isDisplayAllEntriesInDatabaseCalled is set.
            if (e.PropertyName != "IsSelected" && modifiedCompoundCollection != null && !isDisplayAllEntriesInDatabaseCalled)
            {
                // Any earlier entry for the same CompoundId is removed before the sender is added,
                // so each compound is pending once, with its latest object at the end.
                var existingRecord = modifiedCompoundCollection.Where(s => s.CompoundId == (sender as HmaDatabaseRecord).CompoundId).FirstOrDefault();
                if (existingRecord != null)
                {
                    modifiedCompoundCollection.Remove(existingRecord);
                }
              
                modifiedCompoundCollection.Add(sender as HmaDatabaseRecord);

                for (int i = 0; i < modifiedCompoundCollection.Count; i++)
                {
                    if (modifiedCompoundCollection[i].Tag != null && !string.IsNullOrEmpty(modifiedCompoundCollection[i].Tag))
                    {
                        // Strips the "Consistent" or "consistent" token from every pending tag.
                        // For example, "Reviewed;Consistent;Final" becomes "Reviewed;;Final", then
                        // "Reviewed;Final" after the double separator collapses. Trim removes a
                        // leftover separator at either end.
                        if (modifiedCompoundCollection[i].Tag.Split(new[] { ';' }).Contains("Consistent") || modifiedCompoundCollection[i].Tag.Split(new[] { ';' }).Contains("Consistent".ToLower()))
                        {
                            string tag = modifiedCompoundCollection[i].Tag.Replace("Consistent", "").Replace(";;", ";").Trim(';');
                            tag = tag.Replace("Consistent".ToLower(), "").Replace(";;", ";").Trim(';');
                            modifiedCompoundCollection[i].Tag = tag;
                        }
                    }
                }
                // The flag is true when any pending record has an empty tag or a tag not
                // containing "Consistent". It is evaluated after the stripping above.
                IsCompoundsHasResolveConflicts = !(modifiedCompoundCollection.Where(x => string.IsNullOrEmpty(x.Tag) || !x.Tag.Contains("Consistent"))
                        .Count() <= 0);
                IsDatabaseDirty = true;
            }
        }

        /// <summary>
        /// Handle event when spectra record in grid is changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void SpectraPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "IsSelected" && modifiedSpectrumCollection != null)
            {
                // Locks the pending spectrum list while it is updated, which keeps the
                // remove-then-add pair together for other code that locks the same list.
                lock (this.modifiedSpectrumCollection)
                {
                    // Entries are keyed by SpectrumID, so repeated edits of one spectrum leave a
                    // single pending entry.
                    var existingRecord = modifiedSpectrumCollection.Where(s => s.SpectrumID == (sender as HmaSpectrumData).SpectrumID).FirstOrDefault();
                    if (existingRecord != null)
                    {
                        modifiedSpectrumCollection.Remove(existingRecord);
                    }

                    modifiedSpectrumCollection.Add(sender as HmaSpectrumData);
                    IsDatabaseDirty = true;
                }
            }
        }

        /// <summary>
        /// Method used to save the modified library entries.
        /// </summary>
        private void SaveConfirm(bool automaticallySave = false)
        {
            // An automatic save skips the prompt entirely.
            bool saveChanges = automaticallySave;
            if (!saveChanges)
            {
                // && binds tighter than ||, so this tests whether either pending list is non-null
                // and non-empty.
                if (modifiedCompoundCollection != null && modifiedCompoundCollection.Count > 0 || modifiedSpectrumCollection != null && modifiedSpectrumCollection.Count > 0)
                {
                    if (IsDatabaseDirty)
                    {
                        // The user is asked only when something is pending and the view is marked
                        // dirty.
                        var result = MessageBox.Show(Resources.DbModified_WarningLabel, Resources.Confirmation_Header, MessageBoxButton.YesNo);
                        if (result == MessageBoxResult.Yes)
                        {
                            saveChanges = true;
                        }
                        else
                        {
                            // Declining discards every pending edit and clears the dirty flag, so
                            // they will not be offered again.
                            modifiedCompoundCollection.Clear();
                            modifiedSpectrumCollection.Clear();
                            IsDatabaseDirty = false;
                        }
                    }
                }
            }
            if (saveChanges)
            {
                // SaveData is bracketed by the wait cursor. No finally block is used here, so an
                // exception would leave the cursor on.
                IsWaitCursor = true;
                SaveData();
                IsWaitCursor = false;
            }
        }

		/// <summary>
        /// Saves all the inline edited changes to MS side Database.
        /// </summary>
        public bool SaveInlineEditedChanges()
        {
            // Returns true when nothing is pending or the write succeeded. It returns false when
            // validation fails or the library reports an error.
            if (modifiedCompoundCollection != null && modifiedCompoundCollection.Count > 0 || modifiedSpectrumCollection != null && modifiedSpectrumCollection.Count > 0)
            {
                //Validating Compounds collection
                if (ValidateModifiedCompoundCollection())
                {
                    var success = string.Empty;
                    // When spectra are pending, compounds and spectra go to the library in a
                    // single update call. Otherwise only compounds are written.
                    if (modifiedSpectrumCollection != null && modifiedSpectrumCollection.Count > 0)
                    {
                        if (!dbSearch.GetSpectralLibrary().UpdateCompoundEntry(DataBaseFile, modifiedCompoundCollection, modifiedSpectrumCollection))
                        {
                            // On failure the library's error text is collected, and the pending
                            // lists keep their edits.
                            success += dbSearch.ErrorString;
                        }
                        else
                        {
                            // The pending lists are cleared only when the update succeeds, so
                            // failed edits stay pending for the next save.
                            modifiedCompoundCollection.Clear();
                            modifiedSpectrumCollection.Clear();
                        }
                    }
                    else
                    {
                        if (!dbSearch.GetSpectralLibrary().UpdateCompoundEntry(DataBaseFile, modifiedCompoundCollection))
                        {
                            success += dbSearch.ErrorString;
                        }
                        else
                        {
                            modifiedCompoundCollection.Clear();
                        }
                    }

                    // Any collected error is shown and stops the save before the library
                    // conversion.
                    if (!string.IsNullOrEmpty(success))
                    {
                        DisplayErrorMsgInCommunicator(success);
                        return false;
                    }
                    else
                    {
                        bool isConverted, isException;
                        // DatabaseHelper.ConvertLibrary runs on the library file only after a
                        // successful write.
                        DatabaseHelper.ConvertLibrary(DataBaseFile, out isConverted, out isException, false, true);
                    }
                }
                else
                {
                    // Nothing is written when any pending compound lacks a name. The message lists
                    // the offending entry numbers.
                    string invalidRecordIds = GetInvalidRecordIds();
                    MessageBox.Show("Records with Entry No : \n " + invalidRecordIds + "\n are missing \"Compound\" field information. \n" + AppErrorStrings.Error_NoChangesSaved, AppErrorStrings.Error_MissingData, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }
            }

            return true;
            
        }

        /// <summary>
        /// Validates the modified compound collection.
        /// </summary>
        /// <returns>returns validation result as boolean</returns>
        private bool ValidateModifiedCompoundCollection()
        {
            // True when no pending record has a null or empty Compound. An empty list passes.
            return modifiedCompoundCollection.Where(x => String.IsNullOrEmpty(x.Compound)).ToList().Count() > 0 ? false : true;
        }

        /// <summary>
        /// Gets the invalid record ids.
        /// </summary>
        /// <returns>string.</returns>
        private string GetInvalidRecordIds()
        {
            // Joins the CompoundIds of records with no compound name, separated by ", ". For
            // example, ids 3, 7 and 12 give "3, 7, 12", and no invalid records give an empty
            // string.
            string recordIds = string.Empty;
            List<int> invalidIds = new List<int>();
            if (modifiedCompoundCollection.Where(x => String.IsNullOrEmpty(x.Compound)).ToList().Count() > 0)
            {
                List<HmaDatabaseRecord> records = modifiedCompoundCollection.Where(x => String.IsNullOrEmpty(x.Compound)).ToList();
                invalidIds.AddRange(records.Select(record => record.CompoundId));
            }

            for (int i = 0; i < invalidIds.Count; i++)
            {
                if (i != invalidIds.Count - 1)
                {
                    recordIds += invalidIds[i] + ", ";
                }
                else
                {
                    recordIds += invalidIds[i];
                }
            }
            return recordIds;
        }

        /// <summary>
        /// Sets the flag value that determines whether the re-calibration can be performed or not.
        /// </summary>
        /// <returns></returns>
        private bool CanRecalibrateExecute()
        {
            // Recalibration is offered once per curated scan. It is refused for averaged scans and
            // when no raw file is named. It is allowed only when the selected scan is MSn, meaning
            // MS order above 1.
            if (!IsCuratedScanRecalibrated)
            {
                if (IsAverageScan)
                {
                    return false;
                }

                if (!string.IsNullOrEmpty(RawFileName))
                {
                    // SelectedScan must not be null when a raw file is named, or this line throws.
                    if (rawDataService.GetScanDefinitionAtScanNumber(SelectedScan.ScanStatistics.ScanNumber).MsOrder > 1)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Recalibrates the spectrum.
        /// </summary>
        private void RecalibrateSpectrum()
        {
            try
            {
                // The formula comes from the last checked grid record. With none checked, or no
                // formula, the method returns without a message after the checks.
                HmaDatabaseRecord record = CheckedRecords.LastOrDefault();

                // Checks the adduct first, then the scan's centroid stream. Each failure shows its
                // message and returns before any state changes.
                if (String.IsNullOrEmpty(SelectedAdduct) || string.IsNullOrWhiteSpace(SelectedAdduct))
                {
                    DisplayErrorMsgInCommunicator(AppErrorStrings.Error_NoAdduct);
                    return;
                }

                if (SelectedScan != null && !SelectedScan.HasCentroidStream)
                {
                    DisplayErrorMsgInCommunicator(Resources.RecalNotForCentroidScan);
                    return;
                }

                if (record != null && !String.IsNullOrEmpty(record.Formula) && SelectedScan != null)
                {
                    CuratedScan = SelectedScan.DeepClone();
                    ICurateSpectrum curateSpectrum = new CurateSpectrum();
                    Dictionary<double, int> peaksRemoved = new Dictionary<double, int>();
                    // Curation runs before calibration: noise peaks, then satellite peaks, are
                    // removed. Their m/z values are collected in peaksRemoved, which later feeds
                    // the data segments.
                    IsAutomaticThresholdChecked = true;

                    // tmpScan keeps the scan as it was before noise removal, for the peak labels
                    // built at the end.
                    Scan tmpScan = CuratedScan.DeepClone();
                    CuratedScan = curateSpectrum.RemoveNoisePeaks(CuratedScan, baseIntensity, peaksRemoved);
                    CuratedScan = curateSpectrum.RemoveSatellitePeaks(CuratedScan, peaksRemoved);
                    CurrentCuratedHeader = CreatePlotHeader(CuratedScan);
                    CuratedGraphicsScan = CreateGraphicsScan(CuratedScan);

                    IElementalCompositionParams elementalParams = new ElementalCompositionParams();
                    // The element settings are read from UserDefinedElementCompOptions.xml in the
                    // user profile's "Brimerel Scientific\mzVault" folder. They are loaded over
                    // the defaults, and the charge is applied after that.
                    string elementalCompConfigFilename = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Brimerel Scientific", "mzVault"), "UserDefinedElementCompOptions.xml");
                    var elementalCompDataManager = new ElementalCompDataManager();
                    this.searchOptions = elementalCompDataManager.CreateDefaultElementalCompositionParams();
                    this.searchOptions.LoadElementalComposition(elementalCompConfigFilename);
                    this.searchOptions.Charge = this.Charge;
                    ISpectrumDataSegments spectrumDataSegments = new SpectrumDataSegments();
                    // The elements are derived from the record's formula together with the adduct.
                    // An empty or null result means the formula is unknown, and the method stops.
                    ObservableCollection<ElementData> elements = curateSpectrum.GetElementsFromFormula(record.Formula, SelectedAdduct, 1, 1);
                    if (elements == null || elements.Count == 0)
                    {
                        DisplayErrorMsgInCommunicator(Resources.UnKnownFormula);
                        return;
                    }

                    if (CuratedScan != null)
                    {
                        // The mass analyzer type of the scan decides how the scan is split into
                        // data segments.
                        MassAnalyzerType massAnalyzerType = rawDataService.GetMassAnalyzerType(CuratedScan.ScanStatistics.ScanNumber);
                        List<BrimerelValvovia.ElementalComposition.Interfaces.ISpectrumData> dataSegmentList =
                            spectrumDataSegments.GetSpectrumDataSegments(CuratedScan, massAnalyzerType, peaksRemoved);
                        if (dataSegmentList != null)
                        {
                            curateSpectrum.CalculateElementalComposition(elementalParams, searchOptions, CuratedScan, elements, dataSegmentList);
                            List<double> observedLockMassList = new List<double>();
                            List<double> expectedLockMassList = new List<double>();
                            curateSpectrum.GetLockMasses(dataSegmentList, observedLockMassList, expectedLockMassList);
                            // With no lock masses found, an error is shown and UpdateScan reloads
                            // the scan by number, so the recalibrated state flags below are never
                            // set.
                            if (observedLockMassList.Count == 0)
                            {
                                DisplayErrorMsgInCommunicator(Resources.NoLockMasses);
                                UpdateScan(CuratedScan.ScanStatistics.ScanNumber);
                                return;
                            }
                            // Calibration runs only when the observed and expected lock masses
                            // pair up one to one. Otherwise the scan is shown without calibration.
                            if ((observedLockMassList.Count > 0) && (observedLockMassList.Count == expectedLockMassList.Count))
                            {
                                curateSpectrum.CalibrateSpectrum(CuratedScan, expectedLockMassList, observedLockMassList);
                            }

                            CuratedGraphicsScan = CreateGraphicsScan(CuratedScan);
                            CreateLabelPeakSettingsAndGraphicScans(CuratedScan, tmpScan, searchOptions);
                        }
                    }

                    // Appends to an existing threshold header; otherwise the header is replaced.
                    if (CuratedSpectrumHeader.Contains("Threshold"))
                    {
                        CuratedSpectrumHeader += ", " + "Recalibrated";
                    }
                    else
                    {
                        CuratedSpectrumHeader = "Curated Spectrum - Recalibrated";
                    }

                    // Marks the scan recalibrated, which disables further recalibration, switches
                    // averaging off and enables reset.
                    IsCuratedScanRecalibrated = true;
                    IsAverageEnabled = false;
                    IsAverageOn = false;
                    IsResetEnabled = true;
                }
            }
            catch (Exception e)
            {
                DisplayErrorMsgInCommunicator(e.Message);
            }

        }

        /// <summary>
        /// Converts the specified measured mass to mda or ppm based on mode.
        /// </summary>
        /// <param name="observedMass">The measured mass.</param>
        /// <param name="expectedMass">The expected Mass.</param>
        /// <param name="mode">The mode.</param>
        /// <returns>Returns converted double value.</returns>
        private double ConvertValue(double observedMass, double expectedMass, ToleranceMode mode)
        {
            // A zero observed or expected mass gives NaN instead of a number, which also avoids
            // dividing by zero in the ppm case.
            if (Math.Abs(observedMass - 0) < 1e-15 || Math.Abs(expectedMass - 0) < 1e-15)
            {
                return double.NaN;
            }
            switch (mode)
            {
                // For example, observed 500.0025 and expected 500.0 give 0.0025 amu, 2.5 mmu and
                // 5.0 ppm.
                case ToleranceMode.Amu:
                    return (observedMass - expectedMass);
                case ToleranceMode.Mmu:
                    return (observedMass - expectedMass) * 1000;
                case ToleranceMode.Ppm:
                    return ((observedMass - expectedMass) * 1000000) / expectedMass;
                // Modes not listed here give 0.0.
                default:
                    return 0.0;
            }
        }

        /// <summary>
        /// Gets the mass tolerance mode based on the selected index.
        /// </summary>
        /// <param name="massToleranceValue">The mass tolerance value.</param>
        /// <param name="massToleranceUnit">The mass tolerance unit.</param>
        /// <returns>returns selected MassTolerace object</returns>
        private MassTolerance GetMassToleranceMode(double massToleranceValue, int massToleranceUnit)
        {
            var massTolerance = new MassTolerance { Value = massToleranceValue };
            // Maps the unit index to a mode: 0 is mmu, 1 is ppm and 2 is amu. Any other index
            // falls back to mmu.
            switch (massToleranceUnit)
            {
                case 0:
                    massTolerance.Mode = ToleranceMode.Mmu;
                    break;
                case 1:
                    massTolerance.Mode = ToleranceMode.Ppm;
                    break;
                case 2:
                    massTolerance.Mode = ToleranceMode.Amu;
                    break;
                default:
                    massTolerance.Mode = ToleranceMode.Mmu;
                    break;

            }

            return massTolerance;
        }
    }
}

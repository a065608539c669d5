/*
 * Reruns a spectral library search for the current raw file over each path in searchingLibraries
 * and shows the outcome. It builds one SearchParameters object from the UI settings and picks a
 * sort score from the chosen algorithm. It then opens a LibrarySearchDB per library and keeps each
 * library's top hits both in resultsDictionary and in one merged list, which is trimmed across
 * libraries when there are several. From the best hit it picks one spectrum, loads it for the
 * library, difference and query plots, and fills compound and spectra counts from
 * statisticsDictionary; with no usable hit it clears the display and queues a message box. It ends
 * by updating the summary, pin and export flags and publishing a tab-change event.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using System.Windows;
using System.IO;

using Prism.Events;

using BrimerelValvovia.UIComponents.BaseClasses;
using BrimerelValvovia.UIComponents.Interface;
using BrimerelValvovia.UIComponents.Classes;
using BrimerelValvovia.UIComponents.Events;

using BrimerelValvovia.LibrarySearch.SearchCore;
using BrimerelValvovia.LibrarySearch.SearchAlgorithms;
using BrimerelValvovia.CommonCore.Data.Business;

using MvvmDialogs;
using BrimerelValvovia.UIComponents.Properties;

namespace BrimerelValvovia.UIComponents.ViewModels
{
    public partial class SearchViewModel : BaseViewModel, ISearchViewModel, IModalDialogViewModel
    {
        /// <summary>
        /// Does the search again on the selected libraries when search criteria is changed.
        /// </summary>
        public void SearchSelectedLibraries()
        {
            // Only a checked forward option gives a forward search; any other state searches in
            // reverse.
            var searchDirection = IsForwardSearchChecked ? SearchDirection.ForwardSearch : SearchDirection.ReverseSearch;

            // Stays 0 when the threshold is off; otherwise the percent becomes a fraction, e.g.
            // IntensityTreshold 5 gives 0.05.
            double intensityThreshold = 0;
            if (IsIntensityTresholdOn)
            {
                intensityThreshold = Convert.ToDouble(IntensityTreshold) / 100.00;
            }

            // Clearing the results and plots first means that with no raw file the method still
            // runs to the end with an empty list and takes the no-result branch below.
            SearchResults = new ObservableCollection<HmaDatabaseRecord>();
            DisplayMolecularStructure(string.Empty);
            SelectedGrapicScan = null;
            DifferenceSpectrumScan = null;

            if (!string.IsNullOrEmpty(RawFileName))
            {
                // Automatic tolerance is fixed at 10.0, manual uses FragmentTolerance, and with
                // neither option checked it stays 0.0.
                var searchTolerance = 0.0;
                if (IsAutomaticFragmentToleranceChecked)
                {
                    searchTolerance = 10.0;
                }
                else if (IsManualFragmentToleranceChecked)
                {
                    searchTolerance = FragmentTolerance;
                }
                // With no algorithm chosen, HighResSearch is used, so sortType below always gets
                // one of its three values.
                if (this.defaultSearchAlgorithm == SearchAlgorithm.NoSelection)
                {
                    // This writes the field, so the fallback also holds for later calls.
                    this.defaultSearchAlgorithm = SearchAlgorithm.HighResSearch;
                }
                ToleranceMode toleranceMode = GetToleranceMode(SelectedFragmentToleranceUnit);

                // If the algorithm matches none of the branches, sortType keeps whatever value it
                // had from before.
                if (this.defaultSearchAlgorithm == SearchAlgorithm.HighResFullSearch
                    || this.defaultSearchAlgorithm == SearchAlgorithm.HighResSearch
                    || this.defaultSearchAlgorithm == SearchAlgorithm.OptimalFullSearch
                    || this.defaultSearchAlgorithm == SearchAlgorithm.ExhaustiveSeach)
                {
                    this.sortType = SortType.SortByHighresScore;
                }
                else if (this.defaultSearchAlgorithm == SearchAlgorithm.OptimalSearch
                    || this.defaultSearchAlgorithm == SearchAlgorithm.ALL)
                {
                    this.sortType = SortType.SortByOptDspScore;
                }
                else if (this.defaultSearchAlgorithm == SearchAlgorithm.NistSearch)
                {
                    this.sortType = SortType.SortByNistScore;
                }

                // One parameter object is shared by every library searched below, with the peak
                // count fixed at 10.
                var searchParams = new SearchParameters
                {
                    Filename = RawFileName,
                    ForwardSearch = IsForwardSearchChecked,
                    NumberOfPeaksToUse = 10,
                    PrecursorMass = this.precursorMass,
                    RemovePrecursorIon = IsIgnorePrecursorChecked,
                    RetentionTime = ChromatogramRetentionTime,
                    SearchTolerance = searchTolerance,
                    SearchToleranceMode = toleranceMode,
                    IntensityThreshold = intensityThreshold,
                    UseAutomaticIntensityThresholdFilter = IsIntensityTresholdOn,
                    UseAutomaticFragmentTolerance = IsAutomaticFragmentToleranceChecked,
                    SelectedAlgorithm = this.defaultSearchAlgorithm,
                    SortTypeValue = this.sortType,
                };
                // The merged list collects hits in library order; resultsDictionary is rebuilt on
                // each call and keyed by full library path.
                var clusteredResults = new ObservableCollection<HmaDatabaseRecord>();
                this.resultsDictionary = new Dictionary<string, ObservableCollection<HmaDatabaseRecord>>();
                if (this.searchingLibraries != null && this.searchingLibraries.Count > 0)
                {
                    foreach (var singleLibrary in searchingLibraries)
                    {
                        // searchDb is replaced for each library, so after the loop it points at
                        // the last one; writable databases get their columns brought up to date
                        // before searching.
                        this.searchDb = new LibrarySearchDB(singleLibrary);
                        if (!this.searchDb.ReadOnly)
                        {
                            DatabaseHelper.AddMissingColumnsIfNotPresent(singleLibrary);
                        }
                        //// We need single library search results for scan processing and library statistics so keep
                        //// them separately in a list and a dictionary.
                        var singleLibrarySearchResults = new ObservableCollection<HmaDatabaseRecord>();
                        string searchCommand;
                        // The command is rebuilt for each library and passed straight to DoSearch
                        // together with the shared parameters.
                        this.GetKeyValueAndConstructSearchCommand(out searchCommand);
                        this.searchDb.DoSearch(searchParams, searchCommand, searchDirection, this.rawDataService);
                        var hierarchicaldata = this.searchDb.GetHierarchicalDataBasedOnScore(this.ScoreCutOff, this.sortType);
                        if (hierarchicaldata != null)
                        {
                            // Keeps at most SearchHits hits from this library in the order
                            // returned, e.g. SearchHits 5 with 12 hits keeps the first 5, with 3
                            // hits keeps all 3.
                            var resultsCountToReport = this.SearchHits < hierarchicaldata.Count ? this.SearchHits : hierarchicaldata.Count;
                            for (int i = 0; i < resultsCountToReport; i++)
                            {
                                // The library name without its extension is stored on each hit. It
                                // is used later as the statisticsDictionary key and to find the
                                // full path again by comparing file names.
                                hierarchicaldata[i].LibraryFile = Path.GetFileNameWithoutExtension(singleLibrary);
                                clusteredResults.Add(hierarchicaldata[i]);
                                singleLibrarySearchResults.Add(hierarchicaldata[i]);
                            }
                        }
                        // Every library gets an entry, even with no hits; Dictionary.Add throws if
                        // the same path appears twice in searchingLibraries.
                        this.resultsDictionary.Add(singleLibrary, singleLibrarySearchResults);
                    }
                }
                // With no libraries to search, this leaves an empty collection.
                SearchResults = clusteredResults;
            }

            var scanNumber = -1;
            if (SearchResults != null && SearchResults.Count > 0)
            {
                this.HasData = true;
                // Truncates every spectrum's retention time to two decimals in place, e.g. 12.3456
                // becomes 12.34.
                SearchResults.ToList().ForEach(x => x.SpectrumData.ToList().ForEach(l => { l.RT = Math.Truncate(l.RT * 100) * 0.01; }));
                // The three flags choose which score columns are shown; HighResFullSearch turns on
                // all three.
                this.IsOptDbScoreVisible = (this.defaultSearchAlgorithm == SearchAlgorithm.OptimalSearch
                        || this.defaultSearchAlgorithm == SearchAlgorithm.HighResFullSearch
                        || this.defaultSearchAlgorithm == SearchAlgorithm.OptimalFullSearch
                        || this.defaultSearchAlgorithm == SearchAlgorithm.ALL);

                this.IsNistScoreVisible = (this.defaultSearchAlgorithm == SearchAlgorithm.NistSearch
                        || this.defaultSearchAlgorithm == SearchAlgorithm.HighResFullSearch
                        || this.defaultSearchAlgorithm == SearchAlgorithm.ExhaustiveSeach
                        || this.defaultSearchAlgorithm == SearchAlgorithm.ALL);

                this.IsHighResScoreVisible = (this.defaultSearchAlgorithm == SearchAlgorithm.HighResFullSearch
                        || this.defaultSearchAlgorithm == SearchAlgorithm.HighResSearch
                        || this.defaultSearchAlgorithm == SearchAlgorithm.OptimalFullSearch
                        || this.defaultSearchAlgorithm == SearchAlgorithm.ExhaustiveSeach);

                HmaDatabaseRecord bestHit = null;
                // Each library added up to SearchHits hits, so three libraries with SearchHits 10
                // can give 30; this cuts the merged list back to the overall top 10 by the sort
                // score. With one library the list was already cut at the per-library step.
                if (searchingLibraries.Count > 1)
                {
                    var topCount = SearchHits < SearchResults.Count ? SearchHits : SearchResults.Count;
                    ObservableCollection<HmaDatabaseRecord> finalResults = new ObservableCollection<HmaDatabaseRecord>();
                    IEnumerable<HmaDatabaseRecord> sortedResults = new ObservableCollection<HmaDatabaseRecord>();

                    if (this.sortType == SortType.SortByHighresScore)
                    {
                        sortedResults = SearchResults.OrderByDescending(x => x.HighResScore);
                    }
                    else if (this.sortType == SortType.SortByNistScore)
                    {
                        sortedResults = SearchResults.OrderByDescending(x => x.NistScore);
                    }
                    else if (this.sortType == SortType.SortByOptDspScore)
                    {
                        sortedResults = SearchResults.OrderByDescending(x => x.OptDpScore);
                    }

                    // sortedResults is a deferred query, so it is sorted once here rather than on
                    // every pass of the loop.
                    List<HmaDatabaseRecord> sortedList = sortedResults.ToList();
                    for (int i = 0; i < topCount; i++)
                    {
                        finalResults.Add(sortedList[i]);
                    }
                    SearchResults = new ObservableCollection<HmaDatabaseRecord>();
                    SearchResults = finalResults;
                }

                // OrderByDescending is a stable sort, so on equal scores the earlier record in
                // SearchResults becomes the best hit.
                if (this.sortType == SortType.SortByHighresScore)
                {
                    bestHit = SearchResults.OrderByDescending(x => x.HighResScore).FirstOrDefault();
                }
                else if (this.sortType == SortType.SortByNistScore)
                {
                    bestHit = SearchResults.OrderByDescending(x => x.NistScore).FirstOrDefault();
                }
                else if (this.sortType == SortType.SortByOptDspScore)
                {
                    bestHit = SearchResults.OrderByDescending(x => x.OptDpScore).FirstOrDefault();
                }

                if (bestHit != null && bestHit.SpectrumData != null && bestHit.SpectrumData.Any())
                {
                    // Each query joins the hit's spectra by CompoundID, keeps pairs where c scores
                    // at least dc, and orders by score descending then SpectrumID ascending. The
                    // first ID is the top-scoring spectrum, lowest ID on ties: spectra (7, 80),
                    // (3, 90), (5, 90) give 3.
                    IEnumerable<int> selectedScanNos = null;
                    if (this.sortType == SortType.SortByHighresScore)
                    {
                        selectedScanNos = (from c in bestHit.SpectrumData
                                           join dc in bestHit.SpectrumData on c.CompoundID equals dc.CompoundID
                                           where c.HighResScore >= dc.HighResScore
                                           orderby c.HighResScore descending, c.SpectrumID ascending
                                           select c.SpectrumID);
                    }
                    else if (this.sortType == SortType.SortByNistScore)
                    {
                        selectedScanNos = (from c in bestHit.SpectrumData
                                           join dc in bestHit.SpectrumData on c.CompoundID equals dc.CompoundID
                                           where c.NistScore >= dc.NistScore
                                           orderby c.NistScore descending, c.SpectrumID ascending
                                           select c.SpectrumID);
                    }
                    else if (this.sortType == SortType.SortByOptDspScore)
                    {
                        selectedScanNos = (from c in bestHit.SpectrumData
                                           join dc in bestHit.SpectrumData on c.CompoundID equals dc.CompoundID
                                           where c.OptDpScore >= dc.OptDpScore
                                           orderby c.OptDpScore descending, c.SpectrumID ascending
                                           select c.SpectrumID);
                    }

                    // FirstOrDefault on an int sequence yields 0 when nothing matches, which fails
                    // the scanNumber > 0 check below just like the initial -1.
                    scanNumber = selectedScanNos.FirstOrDefault();
                    DisplayMolecularStructure(bestHit.Structure);
                    this.DbFileSummary = bestHit.LibraryFile;
                    List<int> statisticsInfo;
                    // The statistics list is read as compound count at index 0 and spectra count
                    // at index 1; a library name with no entry leaves both counts at 0.
                    this.statisticsDictionary.TryGetValue(bestHit.LibraryFile, out statisticsInfo);
                    this.CompoundCount = statisticsInfo != null ? statisticsInfo[0] : 0;
                    this.SpectraCount = statisticsInfo != null ? statisticsInfo[1] : 0;
                }
            }
            // scanNumber stays -1 when there were no results or the best hit had no spectrum data.
            if (scanNumber > 0)
            {
                // Starting both bounds at 0 means the Min and Max below give a range that always
                // includes 0, e.g. a scan of 50 to 800 gives 0 to 800.
                this.lowMass = 0;
                this.highMass = 0;

                // SearchResults has not changed since bestHit was chosen, so the same ordering
                // picks the same record here.
                HmaDatabaseRecord highestRecord = null;
                if (this.sortType == SortType.SortByHighresScore)
                {
                    highestRecord = SearchResults.OrderByDescending(x => x.HighResScore).FirstOrDefault();
                }
                else if (this.sortType == SortType.SortByNistScore)
                {
                    highestRecord = SearchResults.OrderByDescending(x => x.NistScore).FirstOrDefault();
                }
                else if (this.sortType == SortType.SortByOptDspScore)
                {
                    highestRecord = SearchResults.OrderByDescending(x => x.OptDpScore).FirstOrDefault();
                }

                // Finds the full library path again from the stored file name. The first path
                // whose file name without extension equals it wins.
                string libraryForHighestMatched = searchingLibraries.FirstOrDefault(x => Path.GetFileNameWithoutExtension(x) == highestRecord.LibraryFile);

                this.searchDb = new LibrarySearchDB(libraryForHighestMatched);
                if (!this.searchDb.ReadOnly)
                {
                    DatabaseHelper.AddMissingColumnsIfNotPresent(libraryForHighestMatched);
                }
                // Loads the record for the chosen spectrum ID and uses only its first spectrum for
                // the plots.
                var librarySpectrumData = this.searchDb.GetRecord(scanNumber, true).SpectrumData[0];
                // The input scan is set on the same searchDb before CreateDifferenceScan is called
                // on it below.
                searchDb.InputScan = SelectedScan;

                // Create the library spectrum label
                this.LibrarySpectrumHeader = this.CreatePlotTitles(librarySpectrumData);

                this.SelectedGrapicScan = this.CreateGraphicsScanFromSpectrum(librarySpectrumData, true);
                if (this.SelectedGrapicScan != null)
                {
                    this.lowMass = Math.Min(this.lowMass, this.SelectedGrapicScan.LowMass);
                    this.highMass = Math.Max(this.highMass, this.SelectedGrapicScan.HighMass);
                }
                // The difference scan uses FragmentTolerance directly, not the searchTolerance
                // chosen above.
                this.DifferenceSpectrumScan = this.searchDb.CreateDifferenceScan(librarySpectrumData, this.FragmentTolerance);
                // All three plots get the same mass range, so they line up on one axis.
                this.MassRangeValuesLibrarySpectrum = new MassRange() { LowMass = this.lowMass, HighMass = this.highMass };
                this.MassRangeValuesDifferenceSpectrum = new MassRange() { LowMass = this.lowMass, HighMass = this.highMass };
                this.MassRangeValuesQuerySpectrum = new MassRange() { LowMass = this.lowMass, HighMass = this.highMass };
                // Overwrite asking is on only when a library spectrum was loaded.
                this.AskforOverWriteResults = true;
            }
            else
            {
                // Clears the display again because bestHit may have been set even though no
                // spectrum ID was found.
                this.HasData = false;
                this.AskforOverWriteResults = false;
                this.DisplayMolecularStructure(string.Empty);
                this.SelectedGrapicScan = null;
                this.DifferenceSpectrumScan = null;
                try
                {
                    // The message box is queued at background priority, so it shows after the
                    // current work on the UI thread; any exception while queuing, e.g. with no
                    // current Application, is swallowed.
                    Application.Current.Dispatcher.BeginInvoke(
                    DispatcherPriority.Background,
                    new Action(() => this._dialogService.ShowMessageBox(
                                   this,
                                   Resources.SearchMessage,
                                   Resources.Title,
                                   MessageBoxButton.OK,
                                    MessageBoxImage.Information,
                                  MessageBoxResult.None)));
                }
                catch (Exception)
                {
                }
            }

            if (SearchResults != null && SearchResults.Count > 0)
            {
                // With several libraries this is the top-scoring hit; with one it is the first hit
                // in the order the database returned.
                this.SelectedLibraryRecord = SearchResults[0];
            }
            this.PrepareSearchSummary();
            // SearchResults cannot be null here because it was assigned at the start; the
            // chromatogram filter is pinned only when there are no results.
            IsChromatogramFilterPinned = SearchResults.Count > 0 ? false : true;
            // After every search the query spectrum ends up pinned.
            if (this.IsQuerySpectrumPinned == false)
            {
                IsQuerySpectrumPinned = true;
            }

            try
            {
                // The queued action reads CustomMessage when it runs, not when it is queued, so it
                // publishes whatever the property holds at that moment.
                CustomMessage = InfobarMessage;
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                 new Action(() => eventAggregator.GetEvent<WorkAreaSelectedTabChangeEvent>().Publish(CustomMessage)));
            }
            catch (Exception)
            {
            }
            // Export is enabled only when the search produced at least one result.
            IsExportEnabled = SearchResults.Count > 0;
        }
    }
}

/*
 * Builds and runs the library-search part of the view model: it draws a chromatogram from the raw
 * data service, moves to scans by retention time, chooses and checks library database files, keeps
 * a list of recent libraries in XML, opens the nested filter dialog, and runs a search on a
 * background task. GenerateChromatogram ends by calling InitializeFilters and UpdateRetentionTime,
 * and both lead to UpdateScan, which sets the precursor, mass range and intensity threshold
 * values. SelectLibrary and OpenRecentLibrary fill CurrentLibraries and then call
 * InitializeDatabases, which drops libraries below version 4 and gathers their classes, curated
 * spectra and counts. DoSearchOnDatabase and CancelTask share the CancellationTokenSource and the
 * worker-thread field, so CancelTask can stop a running search and clear its summaries.
 */
using MvvmDialogs.FrameworkDialogs.OpenFile;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using System.Xml.Serialization;

using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.CommonCore.PeakDetect;
using BrimerelValvovia.CommonCore.PlotCore;
using BrimerelValvovia.LibrarySearch.SearchCore;
using BrimerelValvovia.UIComponents.BaseClasses;
using BrimerelValvovia.UIComponents.Classes;
using BrimerelValvovia.UIComponents.Controls;
using BrimerelValvovia.UIComponents.EventArguments;
using BrimerelValvovia.UIComponents.Events;
using BrimerelValvovia.UIComponents.Interface;
using BrimerelValvovia.UIComponents.Properties;
using BrimerelValvovia.UIComponents.Views;

namespace BrimerelValvovia.UIComponents.ViewModels
{
    public partial class SearchViewModel : BaseViewModel, ISearchViewModel
    {
        /// <summary>
        /// Reads a chromatogram for the selected trace and filter and publishes it as
        /// ChromatogramData, then moves the scan position to the first scan that passes the filter.
        /// It stops without changing ChromatogramData when the reader or the signal comes back
        /// null.
        /// </summary>
        private void GenerateChromatogram()
        {
            DoubleRange scanTimeRange;
            // The user's StartTime and EndTime are used only when both are valid: a non-negative
            // start and a positive end. Otherwise the full time span of the raw file is read.
            if (StartTime >= 0 && EndTime > 0)
                scanTimeRange = new DoubleRange(StartTime, EndTime);
            else
                scanTimeRange = new DoubleRange(rawDataService.StartTime, rawDataService.EndTime);

            // TraceTypes[0] maps to TIC, TraceTypes[1] to base peak, and any other selection to a
            // mass-range trace.
            PeakChromatogramSettings settings = new PeakChromatogramSettings
            {
                ChroSettings =
                {
                    Trace = (SelectedTraceType == TraceTypes[0] ? TraceType.TIC : (SelectedTraceType == TraceTypes[1] ? TraceType.BasePeak : TraceType.MassRange)),
                },
                Filter = SelectedFilter
            };



            // A mass-range trace needs an explicit range. Exactly one range, LowMass to HighMass,
            // is set at index 0, and MassRangeCount must be set before SetMassRange fills that
            // slot.
            if (SelectedTraceType == TraceTypes[2])
            {
                settings.ChroSettings.MassRangeCount = 1;
                settings.ChroSettings.SetMassRange(0, new Range(LowMass, HighMass));
            }

            ChromatogramReader chromatogramReader = rawDataService.GetChromatogramReader(settings);
            if (chromatogramReader == null)
                return;

            // The third argument is passed as false.
            Signal chromatogram = chromatogramReader.ReadData(scanTimeRange.Low, scanTimeRange.High, false);
            if (chromatogram == null)
                return;

            // TimeRange stays at its default unless the signal is a single point, so the plot gets
            // an explicit axis range only in that case.
            DoubleRange TimeRange = new DoubleRange();
            XYGraphBase.Style ChromatogramPlotStyle = XYGraphBase.Style.STYLE_LINE;
            try
            {
                // When start and end times are equal, a line cannot be drawn and the axis would
                // have zero width. The range is widened by 0.0001 on each side and points are
                // drawn instead, so a signal at 2.5 gets the range 2.4999 to 2.5001.
                if (chromatogram.StartTime.Equals(chromatogram.EndTime))
                {
                    TimeRange = new DoubleRange(chromatogram.StartTime - 0.0001, chromatogram.EndTime + 0.0001);
                    ChromatogramPlotStyle = XYGraphBase.Style.STYLE_POINT;
                }
                else
                {
                    ChromatogramPlotStyle = XYGraphBase.Style.STYLE_LINE;
                }
            }
            catch (Exception)
            {
                // A failure here only posts an error message. ChromatogramData is still built
                // below with whatever range and style were set up to that point.
                DisplayErrorMsgInCommunicator(Resources.RawFileDrawer_Invalid_Signal);
            }

            ChromatogramData = new ChromatogramGenerationArgs
            {
                ArraySignal = chromatogram,
                TimeRange = scanTimeRange,
                FileName = rawDataService.Filename,
                Settings = settings,
                Range = TimeRange,
                ChromatogramPlotStyle = ChromatogramPlotStyle
            };

            // The filtered scan list is rebuilt for the selected filter, which may move
            // CurrentScan to the first matching scan before UpdateRetentionTime reads it.
            InitializeFilters(rawDataService.GetFilteredScans(SelectedFilter));
            UpdateRetentionTime();
        }
        /// <summary>
        /// Shows a message in the communicator area by replacing the bound Message with a new
        /// error-typed message.
        /// </summary>
        private void DisplayErrorMsgInCommunicator(string message)
        {
            Message = new CommunicatorMessage
            {
                MessageText = message,
                MessageType = CommunicatorMessageType.Error
            };
        }

        /// <summary>
        /// Builds the "Selected Library" or "Selected Libraries" text from CurrentLibraries. The
        /// argument is used only for its count, to choose between the one-library and many-library
        /// forms.
        /// </summary>
        public string LibraryDetailsMessage(List<string> libraryDetails)
        {
            // With more than one library, the names are folded pairwise with
            // Path.GetFileNameWithoutExtension and joined with " , ".
            if (libraryDetails.Count > 1)
            {
                libDetails = CurrentLibraries.Aggregate((i, j) => Path.GetFileNameWithoutExtension(i) + " , " + Path.GetFileNameWithoutExtension(j));
                libDetails = "Selected Libraries : " + libDetails;
            }
            else if (CurrentLibraries != null)
            {
                // With one or no library, FirstOrDefault gives null on an empty list.
                // Path.GetFileNameWithoutExtension then returns null, so the text becomes just the
                // label. If CurrentLibraries is null, libDetails keeps its earlier value.
                libDetails = Path.GetFileNameWithoutExtension(CurrentLibraries.FirstOrDefault());
                libDetails = "Selected Library : " + libDetails;
            }

            return libDetails;
        }
        /// <summary>
        /// Handles a retention time chosen on the chromatogram: it keeps the raw argument, then
        /// moves to the scan nearest that time. Any exception is shown as a communicator error.
        /// </summary>
        private void OnRetentionTimeSelected(object retentionTimeArgs)
        {
            try
            {
                // The raw argument is kept even when it does not parse, and GetNewSearchFilter
                // later reads RetentionTimeArgs.
                RetentionTimeArgs1 = retentionTimeArgs;
              
                if (double.TryParse(retentionTimeArgs.ToString(), out double retentionTime))
                {
                    ChromatogramRetentionTime = retentionTime;

                    int scanNumber = rawDataService.ScanNumberFromRetentionTime(retentionTime);
                    // A scan number of -1 from the service is replaced by scan 1, so the view
                    // always shows a real scan.
                    if (scanNumber == -1) scanNumber = 1;
                    UpdateScan(scanNumber);
                }
            }
            catch (Exception ex)
            {
                DisplayErrorMsgInCommunicator(ex.Message);
            }
        }
        /// <summary>
        /// Syncs the retention time to CurrentScan, then reloads that scan's details through
        /// UpdateScan.
        /// </summary>
        private void UpdateRetentionTime()
        {
            ChromatogramRetentionTime = rawDataService.RetentionTimeFromScanNumber(CurrentScan);
            UpdateScan(CurrentScan);
        }
        /// <summary>
        /// Loads scan scanNo from the raw file and copies its precursor, mass range, intensity and
        /// collision energy into the bound properties. CurrentScan and FragmentationType are set
        /// even when the scan is null; the rest is skipped in that case.
        /// </summary>
        private void UpdateScan(int scanNo)
        {
            ScanHeader = Path.GetFileNameWithoutExtension(RawFileName);
            CurrentScan = scanNo;
            Scan scan = rawDataService.GetScanAtScanNumber(scanNo);
            FragmentationType = rawDataService.GetFragmentationMode(scanNo);
            if (scan != null)
            {
                ScanDefinition scanDefinition = ScanDefinition.FromString(scan.ScanStatistics.ScanType);
                // The search database's threshold is recalculated for this scan using the raw
                // file's accuracy values. The displayed percent below is derived from it.
                searchDb.IntensityThreshold = searchDb.GetRenriNorIntensityThreshold(scan, rawDataService.Accuracy.ToArray());
                // The precursor mass is looked up by the scan's start time and rounded to 4
                // decimals, for example 523.123456 becomes 523.1235.
                PrecursorMass = Math.Round(rawDataService.GetPrecursorMass(scan.ScanStatistics.StartTime), 4);
               
                // Only the first range of the scan definition is used for the low and high mass,
                // so the scan type is expected to define at least one range.
                lowMass = scanDefinition.Ranges[0].Low;
                
                highMass = scanDefinition.Ranges[0].High;
                
                SelectedScan = scan;
                highestIntensity = SelectedScan.PreferredBasePeakIntensity;
                // Unless the user entered a manual threshold, the fraction is shown as a percent
                // with up to two decimals. For example, 0.012345 becomes 1.23.
                if (!IsManualIntensityChecked)
                    IntensityTreshold = double.Parse((100 * searchDb.IntensityThreshold).ToString("0.##"));
                // The return value is discarded, and CollisionEnergy is read from the service
                // right after this call, so the two calls must stay in this order.
                rawDataService.GetScanDefinitionAtScanNumber(scanNo);
                CollisionEnergy = rawDataService.CollisionEnergy;
                
                // A manual threshold lets Apply be enabled again after a search had disabled it.
                if (IsManualIntensityChecked && IsApplyDisabledAfterSearch)
                {
                    IsApplyEnabled = true;
                    IsApplyDisabledAfterSearch = false;
                }
            }
        }

        /// <summary>
        /// Stores the filtered scan list and sets its position. A null list leaves everything
        /// unchanged, including IsTimeRangeEnabled.
        /// </summary>
        private void InitializeFilters(FilteredScans filteredScans)
        {
            if (filteredScans == null) return;
            IsTimeRangeEnabled = true;
            filteredscans = filteredScans;

            // MoveFirst gives the first scan that passes the filter. A positive number becomes the
            // current scan; otherwise the list is positioned at the existing CurrentScan.
            startScan = filteredscans.MoveFirst();
            if (startScan > 0)
            {
                CurrentScan = startScan;
                filteredscans.SpectrumPosition = startScan;
            }
            else
            {
                filteredscans.SpectrumPosition = CurrentScan;
            }


        }
        /// <summary>
        /// Reopens one library from the recent list: CurrentLibraries is replaced by that single
        /// path, which is stored in the entry's Directory, before the databases and default query
        /// parameters are set up.
        /// </summary>
        private void OpenRecentLibrary(object param)
        {
            try
            {
                IRecentFileEntry recentDbFile = (IRecentFileEntry)param;
                if (recentDbFile != null)
                {
                    CurrentLibraries = new List<string>();
                    CurrentLibraries.Add(recentDbFile.Directory);
                    InitializeDatabases();
                    InitializeDefaultQuerySpectrumParameters();
                }
            }
            catch (Exception ex)
            {
                DisplayErrorMsgInCommunicator(ex.Message);
            }
        }
        /// <summary>
        /// Records a library in the recent-libraries XML file, most recent first, with at most five
        /// entries. A new path goes to the top, dropping the last entry when five are already
        /// listed; a path already listed is moved to the top.
        /// </summary>
        private void UpdateRecentDbFiles(IRecentFileEntry recentDbFile)
        {
            if (recentDbFile != null)
            {
                XmlDocument doc = new XmlDocument();
                // When the file does not exist yet, an empty MostRecentDbFiles root is created in
                // memory. The file is written only by the Save calls below.
                if (!File.Exists(recentlyUsedDBFilePath))
                {
                    XmlElement ele = doc.CreateElement("MostRecentDbFiles");
                    doc.AppendChild(ele);
                }
                else
                {
                    doc.Load(recentlyUsedDBFilePath);
                }
                var nodeMostRecentFiles = doc.SelectSingleNode("//MostRecentDbFiles");

                var nodes = doc.SelectNodes("//MostRecentDbFiles//MostRecentFileEntry");
                // Entries are matched on the Directory attribute, which holds the full library
                // path, so two files with the same name in different folders are separate entries.
                if (nodes.Cast<XmlNode>().Where(s => s.Attributes["Directory"].Value == recentDbFile.Directory).Count() == 0)
                {
                    // With five entries, the last node, which is the oldest because new ones are
                    // prepended, is removed before the new entry is added.
                    if (nodes.Count == 5)
                    {
                        nodeMostRecentFiles.RemoveChild(nodes.Item(nodes.Count - 1));
                    }
                    XmlElement element = doc.CreateElement("MostRecentFileEntry");
                    element.SetAttribute("FileName", recentDbFile.FileName);
                    element.SetAttribute("Directory", recentDbFile.Directory);

                    nodeMostRecentFiles.PrependChild(element);
                    doc.Save(recentlyUsedDBFilePath);
                }
                else
                {
                   var node= nodes.Cast<XmlNode>().Where(s => s.Attributes["Directory"].Value == recentDbFile.Directory).FirstOrDefault();
                    if (node != null)
                    {
                        // The existing node is detached and prepended, moving it to the first
                        // position without creating a copy.
                        nodeMostRecentFiles.RemoveChild(node);
                        nodeMostRecentFiles.PrependChild(node);
                        doc.Save(recentlyUsedDBFilePath);
                    }

                }

            }
        }

        /// <summary>
        /// Shows an open-file dialog for one or more .db files and loads them as the current
        /// libraries. Picking more than five shows a warning and clears both lists, so nothing is
        /// loaded.
        /// </summary>
        private void SelectLibrary()
        {
            try
            {
                // RevokeDialogueEvent is published before the dialog opens. InitializeDatabases
                // publishes the same event again after loading.
                eventAggregator.GetEvent<RevokeDialogueEvent>().Publish(true);
               
                var settings = new OpenFileDialogSettings
                {
                    CheckFileExists = true,
                    Multiselect = true,
                    Filter = "DB file (*.db)|*.db"
                };
              
              
                bool? success = _dialogService.ShowOpenFileDialog(this, settings);
               
                if (success == true)
                {
                    SelectedLibraries = new List<string>();

                    SelectedLibraries = settings.FileNames.ToList();

                    CurrentLibraries = new List<string>();
                    CurrentLibraries = settings.FileNames.ToList();
                    IsWaitCursor = true;

                    // invalidFiles is recreated for each selection because InitializeDatabases
                    // adds old-version libraries to it and removes them from CurrentLibraries.
                    invalidFiles = new ObservableCollection<string>();
                    SelectedLibrariesSummary = string.Empty;
                    SelectedLibrariesHeader = Resources.SelectedLibraries_Label;

                    if (CurrentLibraries.Count > 5)
                    {
                        MessageBox.Show(Resources.LibraryCountExceeded_Message, Resources.LibraryCountExceeded_Label, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        SelectedLibraries = new List<string>();
                       
                        CurrentLibraries = new List<string>();
                        IsWaitCursor = false;
                        return;
                    }
                    
                    // After loading, the filter grid and selected filter items are cleared, so the
                    // next FilterLibrary call rebuilds the six default rows.
                    InitializeDatabases();
                    GridData = null;
                    SelectedFilterItem = null;
                    IsWaitCursor = false;
                    DefaultSearchViewTabHeader = true;
                }
            }
            catch (Exception ex)
            {
                IsWaitCursor = false;
                DisplayErrorMsgInCommunicator(ex.Message);
            }
        }

        /// <summary>
        /// Opens each path in CurrentLibraries, removes those below version 4 with a message, then
        /// sets the view state according to whether any libraries remain. For each remaining
        /// library it collects distinct compound classes and curated spectra, stores compound and
        /// spectra counts by file name, and records the library in the recent list.
        /// </summary>
        public void InitializeDatabases()
        {
            // The instance created here is only a placeholder; the loop replaces it for each
            // library.
            LibrarySearchDB searchDB = new LibrarySearchDB();
            isLibraryLatestVersion = false;

            foreach (var library in CurrentLibraries)
            {
                searchDB = new LibrarySearchDB(library);
                // Version is read from the LibrarySearchDB type after each instance is created. A
                // value below 4 sets the flag and marks the library as invalid.
                if (LibrarySearchDB.Version < 4)
                {
                    isLibraryLatestVersion = true;
                    invalidFiles.Add(library);
                   
                }


                // Missing columns are added only to databases that are not read-only.
                if (!searchDB.ReadOnly) DatabaseHelper.AddMissingColumnsIfNotPresent(library);
            }

            if (isLibraryLatestVersion && invalidFiles.Count > 0)
            {
                string str = string.Empty;
                
                foreach (var invalidFile in invalidFiles)
                {
                    // Invalid libraries are removed only after the loop, because removing them
                    // from CurrentLibraries during the foreach would change the list it is
                    // iterating.
                    CurrentLibraries.Remove(invalidFile);

                }

                str += Resources.V2LibrariesPresent_Message;
                string files = FormatSelectedLibraries(invalidFiles.ToList());
                
                str += files + "\n";
                str += Resources.SearchConvert_Message;
                _dialogService.ShowMessageBox(this, str, Resources.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None);
            }

            if (CurrentLibraries.Count > 0)
            {
                if (eventAggregator != null)
                {
                    
                    // The libraries summary is sent as the new tab text, and AddWorkSpaceEvent is
                    // published with 0. This block runs only when an event aggregator is present.
                    string message = LibraryDetailsMessage(CurrentLibraries);
                    CustomMessage = message;
                    eventAggregator.GetEvent<WorkAreaSelectedTabChangeEvent>().Publish(CustomMessage);
                    eventAggregator.GetEvent<RevokeDialogueEvent>().Publish(true);
                    eventAggregator.GetEvent<AddWorkSpaceEvent>().Publish(0);
                   
                    IsNewSearchEnabled = true;
                }

                // statisticsDictionary is cleared first because Dictionary.Add throws on a
                // duplicate key. Two libraries with the same file name in different folders would
                // still clash in the loop below.
                statisticsDictionary.Clear();

                IsFindButtonEnabled = true;
                IsSearchParametersEnabled = true;

                // Apply and the query-spectrum options are enabled only when a raw file is loaded,
                // because a search needs a query scan.
                if (!string.IsNullOrEmpty(RawFileName))
                {
                    IsApplyEnabled = true;
                    IsApplyDisabledAfterSearch = false;
                    IsQuerySpectrumOptionsEnabled = true;
                }
                else
                {
                    IsApplyEnabled = false;
                    IsApplyDisabledAfterSearch = true;
                    IsQuerySpectrumOptionsEnabled = false;
                }

                CompoundClasses = new ObservableCollection<string>();

                CuratedSpectrum = new ObservableCollection<string>();
                //To add all compound classes and curated spectrum
                foreach (var library in CurrentLibraries)
                {
                    searchDB = new LibrarySearchDB(library);
                    if (!searchDB.ReadOnly)
                        DatabaseHelper.AddMissingColumnsIfNotPresent(library);

                    //compound classes
                    tempCompoundCollection = searchDB.GetCompoundClasses(library);
                    // Contains keeps each class once even when several libraries list it; for
                    // example, classes A,B and B,C give A,B,C.
                    foreach (var element in tempCompoundCollection) //adding only distinct values
                    {
                        if (!CompoundClasses.Contains(element))
                        {
                            CompoundClasses.Add(element);
                        }
                    }
                    //curated spectrum
                    tempCuratedSpectrum = searchDB.GetCuratedSpectrum(library);
                   
                    foreach (var element in tempCuratedSpectrum)
                    {
                        if (!CuratedSpectrum.Contains(element))
                        {
                            CuratedSpectrum.Add(element);
                        }
                    }
                    //count
                    int compCount = searchDB.GetCompoundCount(library);
                    int specCount = searchDB.GetSpectraCount(library);
                    List<int> val = new List<int>();
                    val.Add(compCount);
                    val.Add(specCount);
                    // Statistics are stored as a two-item list: index 0 is the compound count and
                    // index 1 is the spectra count.
                    statisticsDictionary.Add(Path.GetFileNameWithoutExtension(library), val);
                    UpdateRecentDbFiles(new RecentFileEntry
                    {
                        FileName = Path.GetFileName(library),
                        Directory = library
                    });
                }
                SelectedCompoundClasses = new ObservableCollection<object>();

                DbCount = CurrentLibraries.Count;
                SelectedLibrariesSummary = FormatSelectedLibraries(CurrentLibraries);
                // A trailing asterisk is added to the header once, to mark that the library
                // selection has changed since the last search. DoSearchOnDatabase resets the
                // header after a search.
                if (!SelectedLibrariesHeader.Contains("*"))
                    SelectedLibrariesHeader += "*";
            }
            else
            {
                // With no usable library, searchDb gets an empty database and search options are
                // turned off. The tab title falls back to "Library Search" only when no title is
                // set.
                searchDb = new LibrarySearchDB();
                if (string.IsNullOrEmpty(TabHeader)) TabHeader = "Library Search";

                DatabaseFile = string.Empty;
                IsSearchParametersEnabled = false;
                IsApplyEnabled = false;
                IsApplyDisabledAfterSearch = true;
                IsQuerySpectrumOptionsEnabled = false;

            }

           

        }

        /// <summary>
        /// Stops a running search and returns the view to its idle state. The results panes stay
        /// populated only when SearchResults still holds items; otherwise the structure, scan and
        /// difference-spectrum displays are cleared.
        /// </summary>
        private void CancelTask()
        {
            // source is created in DoSearchOnDatabase. Cancel sets its token, which the worker
            // checks once near its start.
            if (source != null)
                source.Cancel();

            IsApplyEnabled = true;
            IsApplyDisabledAfterSearch = false;
            AskforOverWriteResults = false;
            IsProgressVisible = false;
            IsSpectrumsEnabled = true;
            BusyIndicatorText = string.Empty;
            IsExportEnabled = SearchResults.Count > 0;
            if (SearchResults.Count <= 0)
            {
                HasData = false;
                DisplayMolecularStructure(string.Empty);
                SelectedGrapicScan = null;
                DifferenceSpectrumScan = null;
            }

            IsChromatogramFilterPinned = SearchResults.Count <= 0;
            if (!IsQuerySpectrumPinned) IsQuerySpectrumPinned = true;
            IsRibbonEnabled = true;
            ResultCompoundCount = null;
            ResultSpectraCount = null;
            RawFileSummary = string.Empty;
            DbFileSummary = string.Empty;
            CompoundCount = null;
            SpectraCount = null;
            QueryScanNo = null;
            DbMultipleLibraries = string.Empty;
            DbMultipleLibrariesHeight = "0";
            FilterSummary = string.Empty;

            PrecursorSummary = string.Empty;
            PrecursorToleranceSummary = string.Empty;
            FilterTextSummary = string.Empty;
            FragmentSummary = string.Empty;
            IntensitySummary = string.Empty;
            PrecursorStateSummary = string.Empty;
            SearchTypeSummary = string.Empty;
            HitsSummary = null;
            ScoreCutoffSummary = null;
            // Setting the wait handle releases any code waiting for a reply, so it does not stay
            // blocked after cancelling.
            if (awaitReplyOnRequestEvent != null)
                awaitReplyOnRequestEvent.Set();

            // runningTaskThread is the worker thread saved in DoSearchOnDatabase. Aborting it
            // raises an exception whose message DoSearchOnDatabase filters with
            // Resources.ThreadAborted so it is not shown as an error.
            if (runningTaskThread != null)
                runningTaskThread.Abort();
        }

        #region Filter

        /// <summary>
        /// Opens the nested filter dialog bound to this view model, with one row per filter type
        /// (six types). Rows are created once and then refreshed from the current scan values each
        /// time the dialog opens.
        /// </summary>
        private void FilterLibrary()
        {
            try
            {
                CloseTrigger = false;
                NestedFilterSearchView view = new NestedFilterSearchView();
                int filterType = 6;
                if (GridData == null)
                {
                    // New rows have ID 1 to 6, are disabled, and are seeded with the current
                    // precursor mass, collision energy, retention time and time range.
                    GridData = new List<NestedFilter>();
                    for (int i = 1; i <= filterType; i++)
                    {
                        GridData.Add(new NestedFilter() { ID = i, EnableFilterType = false, PrecursorMass = PrecursorMass, CollisionEnergy = CollisionEnergy,
                            RetentionTime = ChromatogramRetentionTime, MinRT = StartTime, MaxRT = EndTime });
                    }
                }
                else
                {
                    GridData.ToList().ForEach(x =>
                    {
                        // A counter of 2 or less is taken to mean the user has not fixed that
                        // value, so it is refreshed from the current scan and the counter is reset
                        // to 0. A value whose counter is above 2 is kept.
                        if (x.PrecursorCounter <= 2)
                        {
                            x.PrecursorMass = PrecursorMass;
                            x.PrecursorCounter = 0;
                        }
                        if (x.MinRtCounter <= 2)
                        {
                            x.MinRT = StartTime;
                            x.MinRtCounter = 0;
                        }
                        if (x.MaxRtCounter <= 2)
                        {
                            x.MaxRT = EndTime;
                            x.MaxRtCounter = 0;
                        }
                        if (x.RetentionTimeCounter <= 2)
                        {
                            x.RetentionTime = ChromatogramRetentionTime;
                            x.RetentionTimeCounter = 0;
                        }
                        if (x.CollisionEnergyCounter <= 2)
                        {
                            x.CollisionEnergy = CollisionEnergy;
                            x.CollisionEnergyCounter = 0;
                        }
                        x.IsValueChanged = false;
                        // The Temp copies are always refreshed, whatever the counters are, so they
                        // hold the current scan values when the dialog opens.
                        x.PrecursorMassTemp = PrecursorMass;
                        x.MinRTTemp = StartTime;
                        x.MaxRTTemp = EndTime;
                        x.RetentionTimeTemp = ChromatogramRetentionTime;
                        x.CollisionEnergyTemp = CollisionEnergy;
                        // NoOfFiltersSelected does not depend on the row, so every pass of the
                        // loop sets it to the same value.
                        if (SelectedFilterItem != null)
                            NoOfFiltersSelected = SelectedFilterItem.Count();
                        else
                            NoOfFiltersSelected = 0;
                    });
                }
                view.DataContext = this;
                view.ShowDialog();
            }
            catch (Exception ex)
            {
                DisplayErrorMsgInCommunicator(ex.Message);
            }

        }

        #endregion

        #region Algorithms

        /// <summary>
        /// Reads the default search algorithm from the saved search-options XML file, or from
        /// built-in defaults when the file does not exist. If reading fails, an error is shown and
        /// the algorithm of the object in hand at that point is returned.
        /// </summary>
        private SearchAlgorithm GetDefaultSearchAlgorithm()
        {
            IDefaultSearchParameters defaultSearchParam = new DefaultSearchParameters();
            try
            {
                string optimaFilePath = defaultSearchParam.GetSearchOptionsFilePath();
                if (File.Exists(optimaFilePath))
                {
                    FileInfo fileInfo = new FileInfo(optimaFilePath);
                    using (Stream stream = fileInfo.Open(FileMode.Open, FileAccess.Read))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(DefaultSearchParameters));
                        // XmlSerializer is built for the concrete DefaultSearchParameters type, so
                        // the file must match that class's XML layout.
                        defaultSearchParam = (IDefaultSearchParameters)serializer.Deserialize(stream);
                    }
                }
                else
                {
                    defaultSearchParam.GetDefaultValues();
                }
            }
            catch (Exception ex)
            {
                DisplayErrorMsgInCommunicator(ex.Message);
            }
            return defaultSearchParam.SearchAlgorithm;
        }
        #endregion

        #region search

        /// <summary>
        /// Runs a library search on a worker task while the ribbon, spectra and export are
        /// disabled, then restores them in finally. If overwrite confirmation is required, the user
        /// is asked first: Yes overwrites the current results, Cancel stops, and No opens a new
        /// search view instead.
        /// </summary>
        private async void DoSearchOnDatabase()
        {
            try
            {
                IsApplyEnabled = false;
                IsApplyDisabledAfterSearch = true;
                IsProgressVisible = true;
                IsSpectrumsEnabled = false;
                IsExportEnabled = false;
                IsRibbonEnabled = false;
                IsNistScoreVisible = false;
                IsHighResScoreVisible = false;
                IsOptDbScoreVisible = false;
                
                // The default algorithm is read again on every search, so changes to the options
                // file take effect on the next run.
                defaultSearchAlgorithm = GetDefaultSearchAlgorithm();

                BusyIndicatorText = Resources.Message_Searching;
                // A new token source is made for each search. CancelTask cancels this one, and the
                // worker disposes it in its finally block.
                source = new CancellationTokenSource();
                MessageBoxResult continueToSearch = MessageBoxResult.Yes;
                CancellationToken token = source.Token;
                bool isSuccess = false;
                await Task.Run(() =>
                    {
                        try
                        {
                            IsNewSearchView = false;

                            token.ThrowIfCancellationRequested();
                            // The worker thread is saved so CancelTask can abort it while
                            // SearchSelectedLibraries is running.
                            runningTaskThread = Thread.CurrentThread;

                            searchingLibraries = new List<string>();

                            if (AskforOverWriteResults)      //To check need of user's confirmation
                            {

                                IsProgressVisible = false;
                                MessageBoxResult result = MessageBox.Show(Resources.Search_overwritemessage, Resources.SearchRibbonHeader_Label, MessageBoxButton.YesNoCancel, MessageBoxImage.Asterisk);

                                if (result == MessageBoxResult.Yes)
                                    continueToSearch = MessageBoxResult.Yes;
                                else if (result == MessageBoxResult.Cancel)
                                {
                                    IsApplyEnabled = true;
                                    IsApplyDisabledAfterSearch = false;
                                    continueToSearch = MessageBoxResult.Cancel;

                                }
                                else
                                {
                                    // The No branch copies the libraries into searchingLibraries
                                    // and publishes the previous filter set. It also publishes
                                    // AddWorkSpaceEvent with 2, both through the UI dispatcher,
                                    // and skips the search in this view.
                                    if (CurrentLibraries != null)
                                    {
                                        if (CurrentLibraries.Count > 0)
                                        {
                                            foreach (var currentLibraryItem in CurrentLibraries)
                                                searchingLibraries.Add(currentLibraryItem);

                                        }
                                    }

                                    IsNewSearchView = true;

                                    // GetNewSearchFilter captures the current filter values and
                                    // then queues a restore of the previous ones, so the new view
                                    // receives the values the user just set.
                                    var newSearchFilterDic = GetNewSearchFilter();
                                    System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                    {
                                        eventAggregator.GetEvent<SearchViewFilterChangeEvent>().Publish(newSearchFilterDic);
                                    }));

                                    System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                    {
                                        eventAggregator.GetEvent<AddWorkSpaceEvent>().Publish(2);
                                    }));

                                   continueToSearch = MessageBoxResult.No;
                                }
                            }

                            // continueToSearch starts as Yes, so without the overwrite prompt the
                            // search always runs.
                            if (continueToSearch == MessageBoxResult.Yes)
                            {
                                if (CurrentLibraries != null)
                                {
                                    if (CurrentLibraries.Count > 0)
                                    {
                                        foreach (var currentLibraryItem in CurrentLibraries)
                                            searchingLibraries.Add(currentLibraryItem);

                                    }
                                }

                                IsProgressVisible = true;
                                SearchSelectedLibraries(); //Search overwrites the old results
                                SelectedLibrariesHeader = Resources.SelectedLibraries_Label;

                            }
                           
                            
                            // With more than one library, the names are listed one per line and
                            // the trailing line break is removed, so a.db and b.db give "a\r\nb".
                            // With one library, the name goes to DbFileSummary instead.
                            if (CurrentLibraries.Count > 1)
                            {
                                DbMultipleLibrariesHeight = "Auto";
                                DbMultipleLibraries = string.Empty;
                                CurrentLibraries.ForEach(dbFiles =>
                                {
                                    
                                    DbMultipleLibraries += Path.GetFileNameWithoutExtension(dbFiles) + "\r\n";
                                });
                                DbMultipleLibraries = DbMultipleLibraries.Remove(DbMultipleLibraries.LastIndexOf("\r\n"));
                                
                            }
                            else
                            {
                                DbMultipleLibraries = string.Empty;
                                DbFileSummary = Path.GetFileNameWithoutExtension(CurrentLibraries.FirstOrDefault());
                                DbMultipleLibrariesHeight = "0";
                            }
                            isSuccess = true;
                            IsExportEnabled = SearchResults.Count > 0;

                        }
                        catch (Exception ex)
                        {
                            // Exceptions whose message contains the thread-aborted text come from
                            // CancelTask and are ignored. In that case isSuccess stays false, so
                            // the header updates below are skipped.
                            if (!ex.Message.Contains(Resources.ThreadAborted))
                            {
                               
                                DisplayErrorMsgInCommunicator(ex.Message);
                               
                                isSuccess = false;
                            }
                        }
                        finally
                        {
                            source.Dispose();
                        }

                    }, token);
                    // Runs back on the calling context after the await. FilterChanged is called
                    // only when this search is not being handed to a new view, and the tab title
                    // is reset only when the search actually ran.
                    if (eventAggregator != null && isSuccess)
                    {
                     
                        DefaultSearchViewTabHeader = false;
                    if (!IsNewSearchView)
                    {
                        FilterChanged();
                    }
                        if (continueToSearch == MessageBoxResult.Yes)
                        {
                            TabHeader = OriginalTabHeader = SetHeaderTitle();
                            eventAggregator.GetEvent<SearchViewTabHeaderEvent>().Publish(this);
                          
                        }
                    }
                    
            }
            catch (Exception ex)
            {
                if (!ex.Message.Contains(Resources.ThreadAborted))
                    DisplayErrorMsgInCommunicator(ex.Message);
            }
            finally
            {
                // Progress and ribbon state are restored even on failure or cancellation. Apply is
                // not re-enabled here; CancelTask and the overwrite-prompt Cancel path enable it.
                BusyIndicatorText = string.Empty;
                IsProgressVisible = false;
                IsSpectrumsEnabled = true;
                IsRibbonEnabled = true;

            }
        }

        /// <summary>
        /// Builds the filter values handed to a new search view: the IsNewSearchView flag first,
        /// then the current value of every property named in PreviousFilterList. Each of those
        /// properties is then queued to be set back to its previous value on the UI thread.
        /// </summary>
        private List<KeyValuePair<string, object>> GetNewSearchFilter()
        {
            var newSearchFilter = new List<KeyValuePair<string, object>>();

            newSearchFilter.Insert(0, new KeyValuePair<string, object>("IsNewSearchView", IsNewSearchView));

            Type t = this.GetType();
            object value;
            foreach (var filter in PreviousFilterList)
            {
                // Property names are looked up by reflection, so each key in PreviousFilterList
                // must be a public property of this class.
                PropertyInfo propertyInfo = t.GetProperty(filter.Key);
                value = propertyInfo.GetValue(this);
                newSearchFilter.Add(new KeyValuePair<string, object>(filter.Key, value));

                // The restore is queued with BeginInvoke, so the value read just above is captured
                // before the property is changed. Convert.ChangeType turns the stored value into
                // the property's type.
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                propertyInfo.SetValue(this, Convert.ChangeType(filter.Value, propertyInfo.PropertyType));
                }));
            }

            // Any RetentionTimeArgs entry is replaced with the current RetentionTimeArgs, and the
            // new entry is placed last. If there is no such key, Find returns a default pair,
            // Remove does nothing, and the entry is simply added.
            var rtFilter = newSearchFilter.Find(l => l.Key == "RetentionTimeArgs");
            newSearchFilter.Remove(rtFilter);
            newSearchFilter.Add(new KeyValuePair<string, object>("RetentionTimeArgs", RetentionTimeArgs));
            return newSearchFilter;

        }



        #endregion
    }
}

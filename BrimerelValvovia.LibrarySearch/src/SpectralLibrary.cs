/*
 * Wraps one spectral library database, reached through an IHmaDbSearchInterface that both
 * constructors create as HmaDbLibrarySearch, and adds record writing, batched import of raw-file
 * scans, SQL filter-text building, forward and reverse spectral searches with rescoring, and peak
 * mass-accuracy estimation. The search object's result set is the shared hub. Searches fill it and
 * the scoring methods replace it with refined, sorted records. Every write path first clears it,
 * buffers records with AddRecordToResults, then has CreateDatabaseFromResultSet hand them out one
 * per AvailableToWriteRecord event, using the _resultSetIndex and _resultSetSize cursor. Imports
 * must pass ValidateEntries first, and accuracy estimation needs GetFillOrDwellTime to set ionTime
 * before CompareMAToTables reads it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.CommonCore.Data.Interfaces;
using BrimerelValvovia.CorrelationAlgorithm;
using BrimerelValvovia.CommonCore.Element;
using BrimerelValvovia.RenriNorAlgorithm;
using BrimerelValvovia.LibrarySearch.SearchAlgorithms;
using BrimerelValvovia.LibrarySearch.SearchCore;
using BrimerelValvovia.SharedServices;
using BrimerelValvovia.SharedServices.Interfaces;
using BrimerelValvovia.SharedServices.Services;

namespace BrimerelValvovia.LibrarySearch
{
    /// <summary>
    /// Describes a spectral library. This is a list of mass spectra which can be used as a reference database
    /// for spectral library searching.
    /// </summary>
    public class SpectralLibrary
    {
        #region Fields
        /// <summary>
        /// Half-width, in m/z units, of the window zeroed around the precursor when
        /// RemovePrecursorIon is set. With a precursor of 300 every peak from 297.8 to 302.2
        /// inclusive is cleared, in both the query and the library spectra.
        /// </summary>
        private const double PrecursorTolerance = 2.2;

        /// <summary>
        /// GetDataBaseVersionForSelectedDbFile reports a library file as compatible only when its
        /// version equals this value exactly.
        /// </summary>
        private const int DefaultDatabaseVersion = 5;

        /// <summary>
        /// Shared by every search call. Each DoSearch and DoReverseSearch sets its tolerance value
        /// and type before scoring, so a call always scores with its own tolerance and never with
        /// the one left by an earlier call. It is used only in the sequential part of
        /// CalculateScores.
        /// </summary>
        private readonly CorrelationScoreAlgorithm _correlationAlgorithm;

        /// <summary>
        /// Used only by the intensity-threshold methods. The parallel scoring in CalculateScores
        /// builds a separate instance for each candidate instead.
        /// </summary>
        private readonly RenriNorScoreAlgorithm _renriNorAlgorithm;

        /// <summary>
        /// One argument object is reused for every progress report: Entry is overwritten and the
        /// same instance is raised again. ValidateEntries sets it up for validating, and
        /// ImportListOfEntries replaces it for importing.
        /// </summary>
        private ProgressBarEvents _progressEvents;

        /// <summary>
        /// Positions, in the list given to ValidateEntries, of entries that will not be imported.
        /// They are added in ascending order, which ImportListOfEntries relies on when it removes
        /// them from the back.
        /// </summary>
        private List<int> _invalidEntryIndexes;

        /// <summary>
        /// Invalid entries exposed by GetInvalidImportEntries. It is null until ValidateEntries has
        /// run once, and it ends up empty unless the ignore-with-log mode was chosen.
        /// </summary>
        private List<ImportEntry> _invalidEntries;

        /// <summary>
        /// Set by GetFillOrDwellTime and read by CalculateAccuracy and CompareMAToTables. For
        /// Orbitrap and IonTrap it holds the injection time in seconds, and for TQMS it holds
        /// elapsed scan time divided by the scanned mass span. It keeps its previous value when no
        /// matching trailer heading is found.
        /// </summary>
        private double ionTime;

        /// <summary>
        /// Running number given as Entry in import progress reports. It grows by one for each
        /// imported record, is not reset between batches or calls, and starts at 1 only with the
        /// parameterless constructor.
        /// </summary>
        private int _importEntriesCount;

        /// <summary>
        /// Number of top peaks used when building query and import records and when running key
        /// searches. The parameterless constructor sets it to 10, and every spectral search
        /// overwrites it with the caller's NumberOfPeaksToUse.
        /// </summary>
        private int _numberOfPeaksToCorrelate;

        /// <summary>
        /// Position of the next buffered result to hand to the writer. CreateDatabaseFromResultSet
        /// sets it to 0 and AvailableToWriteEventHandler advances it.
        /// </summary>
        private int _resultSetIndex;

        /// <summary>
        /// Number of buffered results captured when a write starts. When the cursor reaches it, the
        /// handler signals that writing is complete.
        /// </summary>
        private int _resultSetSize;

        /// <summary>
        /// Set once a missing-file handler chooses IgnoreAllandCreatelist. After that, later
        /// invalid entries are skipped without raising the event but are still collected into
        /// _invalidEntries. Nothing in this class resets it.
        /// </summary>
        private bool _ignoreMissingFilesWithLog;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SpectralLibrary"/> class.
        /// </summary>
        public SpectralLibrary()
        {
            // No library file is bound here, so Filename is empty and ReadAllEntriesInDatabase
            // returns 0 until a file name is set.
            InputScan = null;
            CasId = string.Empty;
            Comment = string.Empty;
            Compound = string.Empty;
            ErrorMessage = string.Empty;
            Filename = string.Empty;
            Formula = string.Empty;
            Operator = string.Empty;
            Sequence = string.Empty;
            Species = string.Empty;
            Mass = 0;
            _ignoreMissingFilesWithLog = false;
            // Starting at 1 makes the first import progress report show entry 1 rather than 0.
            _importEntriesCount = 1;
            // Ten top peaks apply to key searches and imports until a spectral search sets another
            // count.
            _numberOfPeaksToCorrelate = 10;
            _resultSetIndex = 0;
            _resultSetSize = 0;
            UseIntensities = false;
            LibrarySearchObject = new HmaDbLibrarySearch();
            _correlationAlgorithm = new CorrelationScoreAlgorithm();
            _renriNorAlgorithm = new RenriNorScoreAlgorithm();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SpectralLibrary"/> class.
        /// </summary>
        /// <param name="filename">
        /// the library filename
        /// </param>
        public SpectralLibrary(string filename)
        {
            // Unlike the parameterless constructor, this one leaves the other string properties
            // null and the counters at 0. The database file is bound right away.
            Filename = filename;
            Operator = string.Empty;
            UseIntensities = false;
            LibrarySearchObject = new HmaDbLibrarySearch();
            LibrarySearchObject.SetDatabaseToUse(Filename);
            // The version number is not kept. ErrorMessage on the next line takes whatever error
            // text the search object holds after binding the file and reading its version.
            LibrarySearchObject.GetDatabaseVersion();
            ErrorMessage = LibrarySearchObject.GetLastErrorString();
            _correlationAlgorithm = new CorrelationScoreAlgorithm();
            _renriNorAlgorithm = new RenriNorScoreAlgorithm();
        }

        /// <summary>
        /// read/write CAS ID property
        /// </summary>
        public string CasId { get; set; }

        /// <summary>
        /// read/write comment property
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// read/write compound property
        /// </summary>
        public string Compound { get; set; }

        /// <summary>
        /// read/write filename property
        /// </summary>
        public string Filename { get; set; }

        /// <summary>
        /// read/write formula property
        /// </summary>
        public string Formula { get; set; }

        /// <summary>
        /// When true, ValidateEntries marks missing or invalid entries as skipped without raising
        /// MissingRawFileOnImport. A handler choosing IgnoreAll also sets it, and the setting lasts
        /// for later validations on this instance.
        /// </summary>
        public bool IgnoreAllMissingFiles { get; set; }

        /// <summary>
        /// read input scan details.
        /// </summary>
        public Scan InputScan { get; private set; }

        /// <summary>
        /// read LibrarySearch object.
        /// </summary>
        public IHmaDbSearchInterface LibrarySearchObject { get; }

        /// <summary>
        /// read/write Mass
        /// </summary>
        public double Mass { get; set; }

        /// <summary>
        /// read/write Operator property
        /// </summary>
        public string Operator { get; set; }

        /// <summary>
        /// read/write Sequence property
        /// </summary>
        public string Sequence { get; set; }

        /// <summary>
        /// read/write Species property
        /// </summary>
        public string Species { get; set; }

        /// <summary>
        /// Error Message.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// read/write Use Intensities
        /// </summary>
        public bool UseIntensities { get; set; }

        #endregion

        #region Events

        /// <summary>
        /// Event raised during import
        /// </summary>
        public event EventHandler<RawFileMissingEventArgs> MissingRawFileOnImport = delegate { };

        /// <summary>
        /// Event raised while library importing to notify that particular file is being validated/imported
        /// </summary>
        public event EventHandler<ProgressBarEvents> ProgressOnImport = delegate { };

        #endregion

        #region Public Methods

        /// <summary>
        /// Key is Numeric or Not
        /// </summary>
        /// <param name="searchKey">
        /// Search Key
        /// </param>
        /// <returns>
        /// Boolean, if search key numeric or not
        /// </returns>
        public static bool KeyIsNumeric(SearchKey searchKey)
        {
            // DoSearch(SearchKey, string) parses the search text as a number only for the keys
            // listed here. Every other key is searched as text.
            switch (searchKey)
            {
                case SearchKey.MassZ:
                case SearchKey.PrecursorMassZ:
                case SearchKey.RetentionTime:
                case SearchKey.ScanNumber:
                case SearchKey.SpectrumID:
                case SearchKey.CompoundId:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Set all search results to one
        /// </summary>
        /// <param name="list">
        /// list of hma database records
        /// </param>
        public static void SetAllResultsToOne(List<HmaDatabaseRecord> list)
        {
            // Key searches have no similarity score, so every hit gets a Result of 1. An empty
            // list is left as it is.
            for (int i = 0; i < list.Count; i++)
            {
                list[i].Result = 1;
            }
        }

        /// <summary>
        ///  Function to add a new compound/mass spectrum.
        /// this() defaults to compoundID -1(default parameter)
        /// </summary>
        /// <param name="record">
        /// HmaDatabaseRecord to be input according to Search Key
        /// </param>
        /// <param name="compoundId">
        /// Compound ID to be use to add the record
        /// </param>
        /// <returns>
        /// Status if entry added or not
        /// </returns>
        public bool AddEntry(HmaDatabaseRecord record, int compoundId = -1)
        {
            // A call with only a record binds to the one-parameter overload below, because C#
            // prefers the overload that needs no default argument. This overload runs only when
            // compoundId is given explicitly. The status code from the write is discarded and only
            // the boolean is returned.
            var status = 0;
            return LibrarySearchObject.WriteSingleRecord(record, out status, compoundId);
        }

        /// <summary>
        ///  Function to add a new compound/mass spectrum.
        ///  Addition to existing compoundID(first check for existing compound and add into existing compound)
        /// </summary>
        /// <param name="record">
        /// HmaDatabaseRecord to be input according to Search Key
        /// </param>
        /// <returns>
        /// Status if entry added or not
        /// </returns>
        public bool AddEntry(HmaDatabaseRecord record)
        {
            // Looks up the compound by name first. If a match exists, the first result's
            // CompoundId is used, so the new spectrum joins that compound. Otherwise -1 is passed
            // on, as in the overload above.
            int compoundId = -1;
            if (LibrarySearchObject.DoSearchWithSearchKey(SearchKey.Compound, record.Compound, false))
            {
                compoundId = LibrarySearchObject.GetAllResults()[0].CompoundId;
            }

            var status = 0;
            return LibrarySearchObject.WriteSingleRecord(record, out status, compoundId);
        }

        /// <summary>
        /// Add a maintenance record in the Library file
        /// </summary>
        /// <param name="record">
        /// refers to HmaDataBaseMaintenanceRecord
        /// </param>
        /// <returns>
        /// status of insertion
        /// </returns>
        public bool AddMaintainanceEntry(HmaDataBaseMaintenanceRecord record)
        {
            // A null record returns false without any database call.
            return record != null && LibrarySearchObject.WriteSingleMaintenaceRecord(record);
        }

        /// <summary>
        /// Add passed list of entries into library.
        /// </summary>
        /// <param name="listEntries">
        /// List of entries to be added to database.
        /// </param>
        /// <param name="isRestrictWrite">
        /// status if database is read only or not.
        /// </param>
        /// <param name="addDuplicatesRecords">
        /// is Duplicate Records feature included.
        /// </param>
        /// <returns>
        /// Status of records insertion
        /// </returns>
        public InsertRecordsStatus AddEntriesToLibrary(List<HmaDatabaseRecord> listEntries, bool isRestrictWrite = true, bool addDuplicatesRecords = true)
        {
            // Returns one of three shapes. Null or empty input gives a status with no per-record
            // details and nothing written. A read-only library, when the check is on, gives every
            // record counted as failed. Otherwise the status is filled by AddRecordsToDataBase.
            InsertRecordsStatus recordsInsertionStatus = null;
            try
            {
                if (listEntries != null && listEntries.Count > 0)
                {
                    var count = listEntries.Count;
                    // Passing isRestrictWrite as false skips the read-only check, so the write is
                    // attempted on a read-only library as well.
                    if (isRestrictWrite)
                    {
                        if (LibrarySearchObject.GetDatabaseReadOnly())
                        {
                            return new InsertRecordsStatus
                            {
                                Status = InsertStatus.ReadOnlyLibrary,
                                FailedRecordsCount = listEntries.Count,
                                TotalRecords = listEntries.Count,
                                InsertedRecordsCount = 0,
                                RecordsInsertionStatus = null
                            };
                        }
                    }

                    // Records are buffered and written first; the header table is added only after
                    // that write has returned.
                    recordsInsertionStatus = new InsertRecordsStatus();
                    this.AddRecordsToDataBase(listEntries, recordsInsertionStatus, addDuplicatesRecords);
                    LibrarySearchObject.AddHeaderTable();
                }
                else
                {
                    // A null list is reported as NoRecords and an empty list as EmptyRecrodsCount,
                    // so callers can tell the two apart.
                    var status = listEntries == null ? InsertStatus.NoRecords : InsertStatus.EmptyRecrodsCount;
                    return new InsertRecordsStatus
                    {
                        Status = status,
                        FailedRecordsCount = 0,
                        InsertedRecordsCount = 0,
                        TotalRecords = 0,
                        RecordsInsertionStatus = null
                    };
                }
            }
            catch
            {
                throw;
            }

            return recordsInsertionStatus;
        }

        /// <summary>
        /// Add passed list of Spectra Scans into library.
        /// </summary>
        /// <param name="listEntries">
        /// List of entries to be added to database.
        /// </param>
        /// <param name="rawDataService">
        /// Raw file Data Access object.
        /// </param>
        /// <returns>
        /// Returns Add Record Status.
        /// </returns>
        public InsertRecordsStatus AddSpectraScansToLibrary(List<ImportEntry> listEntries, IRawDataService rawDataService)
        {
            // Same three-way result as AddEntriesToLibrary, but the read-only check always runs.
            // The scans come from the entries themselves.
            InsertRecordsStatus recordsInsertionStatus = null;
            try
            {
                if (listEntries != null && listEntries.Count > 0)
                {
                    if (LibrarySearchObject.GetDatabaseReadOnly())
                    {
                        return new InsertRecordsStatus
                        {
                            Status = InsertStatus.ReadOnlyLibrary,
                            FailedRecordsCount = listEntries.Count,
                            TotalRecords = listEntries.Count,
                            InsertedRecordsCount = 0,
                            RecordsInsertionStatus = null
                        };
                    }

                    recordsInsertionStatus = new InsertRecordsStatus();
                    // Each valid entry becomes a record, is buffered, and is written in one pass
                    // before the header table is added below.
                    this.AddSpectraScanToDataBase( listEntries, recordsInsertionStatus, rawDataService);
                    LibrarySearchObject.AddHeaderTable();
                }
                else
                {
                    var status = listEntries == null ? InsertStatus.NoRecords : InsertStatus.EmptyRecrodsCount;
                    return new InsertRecordsStatus
                    {
                        Status = status,
                        FailedRecordsCount = 0,
                        InsertedRecordsCount = 0,
                        TotalRecords = 0,
                        RecordsInsertionStatus = null
                    };
                }
            }
            catch
            {
                throw;
            }

            return recordsInsertionStatus;
        }

        /// <summary>
        /// Estimates one absolute mass accuracy per preferred peak. PreferredIntensities and
        /// PreferredResolutions must be at least as long as PreferredMasses. Returns null when
        /// there are no trailer values or no preferred masses.
        /// </summary>
        public List<double> CalculateAccuracy(AccuracyCalculationParameters accuracyCalculationParamters)
        {
            var returnValue = new List<double>();

            // GetFillOrDwellTime fails only when there are no trailer values. For analyzer types
            // it does not handle it still succeeds, and ionTime keeps its previous value.
            if (this.GetFillOrDwellTime(accuracyCalculationParamters))
            {
                for (var i = 0; i < accuracyCalculationParamters.PreferredMasses.Count; i++)
                {
                    var mz = accuracyCalculationParamters.PreferredMasses[i];
                    var intensity = accuracyCalculationParamters.PreferredIntensities[i];
                    var time = ionTime;
                    var resolution = accuracyCalculationParamters.PreferredResolutions[i];
                    // The ion count is intensity times time, raised to at least 1 so the square
                    // root below never makes the error larger. For example, intensity 0.5 and time
                    // 0.01 give 0.005, which becomes 1.
                    var prodAS = intensity * time;
                    if (prodAS < 1)
                    {
                        prodAS = 1;
                    }

                    // Accuracy is mz / (2 · R · √(I·t)). Example: mz 500, resolution 1000, I·t 1
                    // give 500 / 2000 = 0.25, so 250 mmu and 500 ppm. A resolution of 0 gives
                    // positive infinity.
                    double massAccy = mz / (2 * resolution * Math.Sqrt(prodAS));
                    var massAccyMMU = massAccy * 1000;
                    var massAccyPPM = massAccy * 1e6 / mz;
                    // The table comparison can only replace the mmu figure with an instrument
                    // minimum. Continuing the example on a TQMS with I·t of 1, the floor is 300,
                    // so 250 becomes 300.
                    massAccyMMU = this.CompareMAToTables(massAccyMMU, massAccyPPM, accuracyCalculationParamters.PreferredMasses[i], accuracyCalculationParamters.PreferredIntensities[i], accuracyCalculationParamters);
                    // The stored value is mass × mmu × 0.001. For the example this is 500 × 300 ×
                    // 0.001 = 150.
                    returnValue.Add(accuracyCalculationParamters.PreferredMasses[i] * massAccyMMU * 0.001);
                }
            }

            // The list is never null at this point, so this only turns an empty list into null.
            // Callers get null both when trailer data is missing and when there are no preferred
            // masses.
            if (returnValue != null && returnValue.Count > 0)
            {
                return returnValue;
            }

            return null;
        }

        /// <summary>
        /// Moves every loaded record into the current table layout. The flat per-peak arrays are
        /// rebuilt from the spectral data points. The old tables are removed afterwards, so
        /// conversion must finish for every record first.
        /// </summary>
        public void ConvertLibrary()
        {
            // The count and the result list come from the same query, so index i stays within the
            // results.
            var count = this.ReadAllEntriesInDatabase();
            var matchResults = LibrarySearchObject.GetAllResults();
            for (var i = 0; i < count; i++)
            {
                HmaDatabaseRecord record = matchResults[i];
                if (record != null)
                {
                    // A record with no spectral data points keeps the arrays it already has, but
                    // it is still passed to ConvertEntry.
                    if (record.SpectralDataPoints.Length > 0)
                    {
                        // The three flat arrays are rebuilt together with one length, so index j
                        // means the same peak in each of them.
                        record.Masses = new double[record.SpectralDataPoints.Length];
                        record.Intensities = new double[record.SpectralDataPoints.Length];
                        record.Flags = new byte[record.SpectralDataPoints.Length];
                        for (var j = 0; j < record.SpectralDataPoints.Length; j++)
                        {
                            record.Masses[j] = record.SpectralDataPoints[j].MassZ;
                            record.Intensities[j] = record.SpectralDataPoints[j].Intensity;
                            record.Flags[j] = record.SpectralDataPoints[j].Flags;
                        }
                    }

                    LibrarySearchObject.ConvertEntry(record);
                }
            }

            LibrarySearchObject.RemoveOldTables();
        }

        /// <summary>
        /// Builds the condition text of a SQL WHERE clause. Each filter group is joined with " and
        /// ", and the values inside a group are joined with " or " as LIKE substring tests. The
        /// polarity clause is always added when parameters are given. Null parameters return an
        /// empty string. Example: analyzers Orbitrap and IonTrap with positive polarity give
        /// "(MassAnalyzer LIKE '%Orbitrap%' or MassAnalyzer LIKE '%IonTrap%' ) and Polarity LIKE
        /// '%+%'".
        /// </summary>
        public string ConstructSearchCommand(SearchFilterParameter filterParameters)
        {
            bool firstInvoked = false;
            string searchKey = string.Empty;
            if (filterParameters != null)
            {
                ////Analyzers filter
                if (filterParameters.AnalyzerTypes != null && filterParameters.AnalyzerTypes.Count > 0)
                {
                    var analyzerTypes = "(";
                    foreach (MassAnalyserType type in filterParameters.AnalyzerTypes)
                    {
                        // The enum member's name is placed between % wildcards, so any stored
                        // value that contains that name matches.
                        analyzerTypes += "MassAnalyzer LIKE " + "'%" + type + "%'" + " or ";
                    }

                    // The loop leaves a trailing " or ". Cutting at the last "or" removes it and
                    // leaves a single space before the closing parenthesis is added.
                    var index = analyzerTypes.LastIndexOf("or");
                    analyzerTypes = string.IsNullOrEmpty(analyzerTypes) ? "MassAnalyzer LIKE '%%' " : analyzerTypes.Remove(index);
                    analyzerTypes += ")";

                    searchKey += analyzerTypes;
                    firstInvoked = true;
                }

                ////IonActivation filter
                if (filterParameters.IonActivations != null && filterParameters.IonActivations.Count > 0)
                {
                    // firstInvoked records whether any clause has been written yet, so " and "
                    // goes only between clauses and never at the start.
                    if (firstInvoked)
                    {
                        searchKey += " and ";
                    }

                    var ionActivationTypes = "(";
                    foreach (IonActivation type in filterParameters.IonActivations)
                    {
                        ionActivationTypes += "FragmentationMode LIKE " + "'%" + type + "%'" + " or ";
                    }

                    var index = ionActivationTypes.LastIndexOf("or");
                    ionActivationTypes = string.IsNullOrEmpty(ionActivationTypes) ? "FragmentationMode LIKE '%%' " : ionActivationTypes.Remove(index);
                    ionActivationTypes += ")";

                    searchKey += ionActivationTypes;
                    firstInvoked = true;
                }

                ////IonizationMode filter
                if (filterParameters.IonisationMethods != null && filterParameters.IonisationMethods.Count > 0)
                {
                    if (firstInvoked)
                    {
                        searchKey += " and ";
                    }

                    var ionizationModeTypes = "(";
                    foreach (IonisationMethod type in filterParameters.IonisationMethods)
                    {
                        ionizationModeTypes += "IonizationMode LIKE " + "'%" + type + "%'" + " or ";
                    }

                    var index = ionizationModeTypes.LastIndexOf("or");
                    ionizationModeTypes = string.IsNullOrEmpty(ionizationModeTypes) ? "IonizationMode LIKE '%%' " : ionizationModeTypes.Remove(index);
                    ionizationModeTypes += ")";

                    searchKey += ionizationModeTypes;
                    firstInvoked = true;
                }

                // A bound of -1 or less on either side turns the range filter off. The bounds are
                // put in with the invariant number format, so SQL reads them the same under any culture.
                if (filterParameters.MassRange != null && filterParameters.MassRange.LowMass > -1 && filterParameters.MassRange.HighMass > -1)
                {
                    if (firstInvoked)
                    {
                        searchKey += " and ";
                    }

                    // BETWEEN includes both bounds. A range of 100 to 500 keeps precursors of
                    // exactly 100 and exactly 500.
                    searchKey += "PrecursorMass" + " BETWEEN " + filterParameters.MassRange.LowMass.ToString(CultureInfo.InvariantCulture) + " AND " + filterParameters.MassRange.HighMass.ToString(CultureInfo.InvariantCulture);
                    firstInvoked = true;
                }

                // The retention-time window follows the same rule as the mass window: both bounds
                // must be above -1, and both ends are included.
                if (filterParameters.TimeRange != null && filterParameters.TimeRange.StartTime > -1 && filterParameters.TimeRange.EndTime > -1)
                {
                    if (firstInvoked)
                    {
                        searchKey += " and ";
                    }

                    searchKey += "RetentionTime BETWEEN " + filterParameters.TimeRange.StartTime.ToString(CultureInfo.InvariantCulture) + " AND " + filterParameters.TimeRange.EndTime.ToString(CultureInfo.InvariantCulture);
                    firstInvoked = true;
                }

                var polarity = filterParameters.Polarity;

                // This join and the polarity clause below run whatever other filters were set.
                // Because firstInvoked is then always true, every later clause gets an " and "
                // prefix.
                if (firstInvoked)
                {
                    searchKey += " and ";
                }

                // Only Positive maps to '+'. Every other polarity value, including an unset one,
                // filters for '-'.
                if (filterParameters.Polarity == PolarityType.Positive)
                {
                    searchKey += "Polarity LIKE " + "'%+%'";
                }
                else
                {
                    searchKey += "Polarity LIKE " + "'%-%'";
                }
                
                firstInvoked = true;

                // The energy filter applies only when the energy is above 0. The stored
                // CollisionEnergy is cast to an integer before comparing. With tolerance 0 or less
                // the match is exact; otherwise energy 30 with tolerance 5 gives BETWEEN 25 AND
                // 35.
                if (filterParameters.IonActivationEnergy > 0)
                {
                    if (firstInvoked)
                    {
                        searchKey += " and ";
                    }

                    if (filterParameters.IonActivationTolerance <= 0)
                    {
                        searchKey += "CAST (CollisionEnergy as integer) = " + filterParameters.IonActivationEnergy.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        double lowerValue = filterParameters.IonActivationEnergy - filterParameters.IonActivationTolerance;
                        double upperValue = filterParameters.IonActivationEnergy + filterParameters.IonActivationTolerance;
                        searchKey += "CAST (CollisionEnergy as integer) BETWEEN " + lowerValue.ToString(CultureInfo.InvariantCulture) + " AND " + upperValue.ToString(CultureInfo.InvariantCulture);                        
                    }

                    firstInvoked = true;
                }               

                if (filterParameters.CompoundClasses != null && filterParameters.CompoundClasses.Count > 0)
                {
                    if (firstInvoked)
                    {
                        searchKey += " and ";
                    }

                    var compoundClasses = "(";
                    foreach (var str in filterParameters.CompoundClasses)
                    {
                        // A null or empty class matches only records whose class is exactly empty.
                        // Any other class is a substring match with single quotes doubled, so
                        // "a'b" becomes 'a''b' in the SQL text.
                        if (string.IsNullOrEmpty(str))
                        {
                            compoundClasses += "c.CompoundClass = " + "''" + " or ";
                        }
                        else
                        {
                            // The column is reached through the table alias c, unlike the other
                            // columns in this text, which are written without an alias.
                            compoundClasses = compoundClasses + "c.CompoundClass LIKE " + "'%" + str.Replace("'", "''") + "%'" + " or ";
                        }
                    }

                    var index = compoundClasses.LastIndexOf("or");
                    compoundClasses = string.IsNullOrEmpty(compoundClasses) ? "c.CompoundClass LIKE '%%' " : compoundClasses.Remove(index);
                    compoundClasses += ")";

                    searchKey += compoundClasses;
                    firstInvoked = true;
                }
            }

            return searchKey;
        }

        /// <summary>
        /// Create Database From ResultSet
        /// </summary>
        /// <param name="filename">
        /// HMA database file name
        /// </param>
        /// <param name="addDuplicates">
        /// Duplicate Records feature is included or not.
        /// </param>
        public void CreateDatabaseFromResultSet(string filename, bool addDuplicates = true)
        {
            // The cursor is reset and the size taken from the buffered results. The completion
            // flag is cleared only when there is something to write.
            this._resultSetIndex = 0;
            this._resultSetSize = LibrarySearchObject.GetAllResults().Count;
            if (this._resultSetSize > 0)
            {
                LibrarySearchObject.WriteIsCompleted(false);
            }

            // The handler is attached only for this write and removed once the connect call
            // returns, so repeated calls never stack handlers. With addDuplicates true,
            // ConnectAndWriteToDatabase is called; with false,
            // ConnectAndWriteToDatabaseWithDuplicateRecords is called.
            LibrarySearchObject.AvailableToWriteRecord += AvailableToWriteEventHandler;
            if (addDuplicates)
            {
                LibrarySearchObject.ConnectAndWriteToDatabase(false);
            }
            else
            {
                LibrarySearchObject.ConnectAndWriteToDatabaseWithDuplicateRecords(false);
            }

            LibrarySearchObject.AvailableToWriteRecord -= AvailableToWriteEventHandler;
        }

        /// <summary>
        /// Turns one stored spectrum into a centroid Scan for scoring. Masses are used as stored
        /// and intensities are optionally scaled to percent of maxIntensity. Noise and resolution
        /// arrays are all zero. A spectrum with no masses gives null, which the scoring loops treat
        /// as a spectrum to skip.
        /// </summary>
        public Scan CreateScanFromRecord(HmaDatabaseRecord record, HmaSpectrumData spectrumData, double maxIntensity, bool normalizeData = false)
        {
            if (spectrumData.blobMass.Length == 0)
            {
                return null;
            }

            var count = spectrumData.blobMass.Length;
            var scan = new Scan();
            scan.CentroidScan = new CentroidStream();
            scan.PreferCentroids = true;
            scan.ScanType = record.ScanFilter;
            scan.CentroidScan.Noises = new double[count];
            scan.CentroidScan.Resolutions = new double[count];
            double[] normalizedIntensities = null;
            if (normalizeData)
            {
                // With normalizing, a peak of 5000 against a maximum of 20000 becomes 25, and the
                // scan gets a new intensity array.
                normalizedIntensities = NormalizeIntensities(spectrumData.blobIntensity, maxIntensity);
            }

            // Top peaks are filled in on the passed spectrum itself (ten of them) when it has at
            // most one, so the spectrum changes as a side effect.
            if (spectrumData.blobTopPeak.Length <= 1)
            {
                HmaMiscUtilities.SetTopHighestPeaksInSpectrumData(spectrumData, 10);
            }

            // The scan uses the spectrum's own mass array, and also its intensity array when not
            // normalizing. Zeroing NaN masses below therefore writes into the spectrum data.
            // CalculateScores restores those arrays from its backup afterwards.
            scan.CentroidScan.Masses = spectrumData.blobMass;
            scan.CentroidScan.Intensities = normalizeData ? normalizedIntensities : spectrumData.blobIntensity;
            scan.CentroidScan.Length = count;
            for (var i = 0; i < count; i++)
            {
                if (double.IsNaN(scan.CentroidScan.Masses[i]))
                {
                    scan.CentroidScan.Masses[i] = 0;
                    scan.CentroidScan.Intensities[i] = 0;
                }
            }

            return scan;
        }

        /// <summary>
        /// Delete Entry from database
        /// </summary>
        /// <param name="entryNumber">
        /// refers to entry number (primary key).
        /// </param>
        /// <returns>
        /// status after deletion
        /// </returns>
        public bool DeleteEntry(int entryNumber)
        {
            // Marks the spectrum with this primary key through the search object's deletion call.
            // How the mark is stored is up to the search object.
            return LibrarySearchObject.MarkRecordForDeletion(DeleteOperation.ByID, entryNumber);
        }

        /// <summary>
        /// Delete record from database
        /// </summary>
        /// <param name="hmaDatabaseRecords">
        /// List of hmaDatabase Records
        /// </param>
        /// <returns>
        /// status of deletion
        /// </returns>
        public bool DeleteSelectedRecords(IList<HmaDatabaseRecord> hmaDatabaseRecords)
        {
            return LibrarySearchObject.MarkRecordForDeletion(hmaDatabaseRecords);
        }

        /// <summary>
        /// Builds the query record from a raw file and runs the reverse search. With UseInputScan
        /// the file must exist and a separate reader is opened and closed here. Otherwise
        /// rawDataService must be supplied, because it is used directly even though it defaults to
        /// null. The session-user impersonation comes first.
        /// </summary>
        public bool DoReverseSearch(SearchParameters parameters, string searchCommand, IRawDataService rawDataService = null)
        {
            new SessionUserHelper().ImpersonateAsSessionUser();

            HmaDatabaseRecord queryRecord = null;
            if (parameters.UseInputScan)
            {
                if (string.IsNullOrEmpty(parameters.Filename) || !File.Exists(parameters.Filename))
                {
                    return false;
                }

                _numberOfPeaksToCorrelate = parameters.NumberOfPeaksToUse;
                this.InputScan = parameters.InputScan;
                IRawDataService rawDataRead = new RawDataService();
                rawDataRead.OpenFile(parameters.Filename);
                // The scan this call returns is not used. Only the Accuracy read from this reader
                // afterwards goes into the query record.
                rawDataRead.GetScanAtRetentionTime(parameters.InputScan.ScanStatistics.StartTime);
                queryRecord = this.GetSpectrumAsRecord(this.InputScan, parameters.Filename, parameters.NumberOfPeaksToUse, rawDataRead.Accuracy, rawDataRead, 4, false, null, false);
                rawDataRead.CloseFile();
            }
            else
            {
                _numberOfPeaksToCorrelate = parameters.NumberOfPeaksToUse;
                InputScan = rawDataService.GetScanAtRetentionTime(parameters.RetentionTime);
                queryRecord = GetSpectrumAsRecord(InputScan, parameters.Filename, parameters.NumberOfPeaksToUse, rawDataService.Accuracy,
                                                rawDataService, 4, false, null, false);
            }

            // The scan overload below does the database query and the rescoring. InputScan keeps
            // the query scan for later reads.
            return DoReverseSearch(InputScan, queryRecord, parameters, searchCommand);
        }

        /// <summary>
        /// Tolerance goes to both the search object and the correlation algorithm, so the database
        /// prefilter and the rescoring use the same window. On success the result set is replaced
        /// by the rescored, sorted records. On failure it is left as the search object left it, and
        /// false is returned.
        /// </summary>
        public bool DoReverseSearch(Scan searchScan, HmaDatabaseRecord searchRecord, SearchParameters parameters, string searchCommand)
        {
            this._numberOfPeaksToCorrelate = parameters.NumberOfPeaksToUse;
            LibrarySearchObject.SetTolerance(parameters.SearchTolerance, parameters.SearchToleranceMode);
            _correlationAlgorithm.MassToleranceValue = parameters.SearchTolerance;
            _correlationAlgorithm.MassToleranceType = parameters.SearchToleranceMode;

            LibrarySearchObject.GetSearchParameters().SearchKey = SearchKey.SpectralMatch;
            if (LibrarySearchObject.DoSearchWithSearchKey(searchCommand, searchRecord, true, SearchDirection.Reverse, parameters.NumberOfPeaksToUse))
            {
                List<HmaDatabaseRecord> refinedRecords = CalculateScores(searchScan, searchRecord, parameters, SearchDirection.Reverse, LibrarySearchObject.GetAllResults());
                LibrarySearchObject.SetAllResults(refinedRecords);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same flow as the scan overload, but the settings come from SearchFilterParameter.
        /// Scoring uses the record-only CalculateScores, which takes the query polarity from the
        /// parameters rather than from a scan filter.
        /// </summary>
        public bool DoReverseSearch(LibrarySearchParameter librarySearchParameter, HmaDatabaseRecord searchRecord, string searchCommand)
        {
            this._numberOfPeaksToCorrelate = librarySearchParameter.SearchFilterParameter.NumberOfPeaksToUse;
            LibrarySearchObject.SetTolerance(librarySearchParameter.SearchFilterParameter.SearchTolerance, librarySearchParameter.SearchFilterParameter.SearchToleranceMode);
            _correlationAlgorithm.MassToleranceValue = librarySearchParameter.SearchFilterParameter.SearchTolerance;
            _correlationAlgorithm.MassToleranceType = librarySearchParameter.SearchFilterParameter.SearchToleranceMode;

            LibrarySearchObject.GetSearchParameters().SearchKey = SearchKey.SpectralMatch;
            if (LibrarySearchObject.DoSearchWithSearchKey(searchCommand, searchRecord, true, SearchDirection.Reverse, librarySearchParameter.SearchFilterParameter.NumberOfPeaksToUse))
            {
                List<HmaDatabaseRecord> refinedRecords = CalculateScores(searchRecord, librarySearchParameter.SearchFilterParameter, SearchDirection.Reverse, LibrarySearchObject.GetAllResults());
                LibrarySearchObject.SetAllResults(refinedRecords);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Forward / Reverse Search
        /// </summary>
        /// <param name="searchScan">
        /// Scan to be search
        /// </param>
        /// <param name="searchRecord">
        /// Search Record details
        /// </param>
        /// <param name="parameters">
        /// Filter Parameters to be use.
        /// </param>
        /// <param name="searchCommand">
        /// Search keys in the form of string.
        /// </param>
        /// <returns>
        /// status if search result are available or not
        /// </returns>
        public bool DoSearch(Scan searchScan, HmaDatabaseRecord searchRecord, SearchParameters parameters, string searchCommand)
        {
            // Forward counterpart of the reverse scan overload. The only difference is that
            // SearchDirection.Forward is passed to both the database query and the scoring.
            this._numberOfPeaksToCorrelate = parameters.NumberOfPeaksToUse;
            LibrarySearchObject.SetTolerance(parameters.SearchTolerance, parameters.SearchToleranceMode);
            _correlationAlgorithm.MassToleranceValue = parameters.SearchTolerance;
            _correlationAlgorithm.MassToleranceType = parameters.SearchToleranceMode;

            LibrarySearchObject.GetSearchParameters().SearchKey = SearchKey.SpectralMatch;
            if (LibrarySearchObject.DoSearchWithSearchKey(searchCommand, searchRecord, true, SearchDirection.Forward, parameters.NumberOfPeaksToUse))
            {
                List<HmaDatabaseRecord> refinedRecords = CalculateScores(searchScan, searchRecord, parameters, SearchDirection.Forward, LibrarySearchObject.GetAllResults());
                LibrarySearchObject.SetAllResults(refinedRecords);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Plain key search with no spectral scoring. Numeric keys are parsed with the current
        /// culture. Text that does not parse leaves 0, and the search still runs with 0. Any
        /// exception becomes false. On success every hit's Result is set to 1.
        /// </summary>
        public bool DoSearch(SearchKey key, string field)
        {
            bool status;
            try
            {
                if (KeyIsNumeric(key))
                {
                    double numericField;
                    double.TryParse(field, out numericField);
                    status = LibrarySearchObject.DoSearchWithSearchKey(key, numericField, true, SearchDirection.Forward, _numberOfPeaksToCorrelate);
                }
                else
                {
                    status = LibrarySearchObject.DoSearchWithSearchKey(key, field, true, SearchDirection.Forward, _numberOfPeaksToCorrelate);
                }

                if (status)
                {
                    SetAllResultsToOne(LibrarySearchObject.GetAllResults());
                }
            }
            catch (Exception)
            {
                return false;
            }

            return status;
        }

        /// <summary>
        /// Forward search driven by a LibrarySearchParameter. LibrarySpectralSearch calls it with a
        /// query record it built without reading any file.
        /// </summary>
        public bool DoSearch(LibrarySearchParameter librarySearchParameter, HmaDatabaseRecord searchRecord, string searchCommand)
        {
            this._numberOfPeaksToCorrelate = librarySearchParameter.SearchFilterParameter.NumberOfPeaksToUse;
            LibrarySearchObject.SetTolerance(librarySearchParameter.SearchFilterParameter.SearchTolerance, librarySearchParameter.SearchFilterParameter.SearchToleranceMode);
            _correlationAlgorithm.MassToleranceValue = librarySearchParameter.SearchFilterParameter.SearchTolerance;
            _correlationAlgorithm.MassToleranceType = librarySearchParameter.SearchFilterParameter.SearchToleranceMode;

            LibrarySearchObject.GetSearchParameters().SearchKey = SearchKey.SpectralMatch;
            if (LibrarySearchObject.DoSearchWithSearchKey(searchCommand, searchRecord, true, SearchDirection.Forward, librarySearchParameter.SearchFilterParameter.NumberOfPeaksToUse))
            {
                List<HmaDatabaseRecord> refinedRecords = CalculateScores(searchRecord, librarySearchParameter.SearchFilterParameter, SearchDirection.Forward, LibrarySearchObject.GetAllResults());
                LibrarySearchObject.SetAllResults(refinedRecords);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same query-building flow as the reverse overload, but on the rawDataService path a query
        /// record without spectra ends the search with false before any database query.
        /// </summary>
        public bool DoSearch(SearchParameters parameters, string searchCommand, IRawDataService rawDataService = null)
        {
            new SessionUserHelper().ImpersonateAsSessionUser();

            HmaDatabaseRecord queryRecord = null;
            if (parameters.UseInputScan)
            {
                if (string.IsNullOrEmpty(parameters.Filename) || !File.Exists(parameters.Filename))
                {
                    return false;
                }

                _numberOfPeaksToCorrelate = parameters.NumberOfPeaksToUse;
                this.InputScan = parameters.InputScan;
                IRawDataService rawDataRead = new RawDataService();
                rawDataRead.OpenFile(parameters.Filename);
                rawDataRead.GetScanAtRetentionTime(parameters.InputScan.ScanStatistics.StartTime);
                queryRecord = this.GetSpectrumAsRecord(this.InputScan, parameters.Filename, parameters.NumberOfPeaksToUse, rawDataRead.Accuracy, rawDataRead, 4, false, null, false);
                rawDataRead.CloseFile();
            }
            else
            {
                _numberOfPeaksToCorrelate = parameters.NumberOfPeaksToUse;
                InputScan = rawDataService.GetScanAtRetentionTime(parameters.RetentionTime);
                queryRecord = GetSpectrumAsRecord(InputScan, parameters.Filename, parameters.NumberOfPeaksToUse, rawDataService.Accuracy,
                                                rawDataService, 4, false, null, false);
                if (queryRecord.SpectrumData.Count() == 0)
                {
                    return false;
                }
            }

            return DoSearch(InputScan, queryRecord, parameters, searchCommand);
        }

        /// <summary>
        /// Zeroes the intensity of every query peak that lies outside all library windows of mass ±
        /// tolerance. It returns true when at least one library peak has a query peak in its
        /// window. Both mass arrays must be sorted ascending, because one pointer walks the query
        /// once. Example: library [100, 200], query [99.9995, 150, 200.0005], tolerance 0.001: only
        /// 150 is zeroed, and the result is true.
        /// </summary>
        public bool FilterLibraryDataFromInputSpectra(Scan tempQueryData, Scan libraryScan, double massTolerance)
        {
            var unmacthedQueryPeaksCount = 0;
            var tempQueryIndex = 0;
            var isPeakMatched = false;
            for (var searchPeakIndex = 0; searchPeakIndex < libraryScan.PreferredMasses.Length; searchPeakIndex++)
            {
                isPeakMatched = false;
                var lowerLimit = libraryScan.PreferredMasses[searchPeakIndex] - massTolerance;
                var upperLimit = libraryScan.PreferredMasses[searchPeakIndex] + massTolerance;

                // Query peaks below the current window cannot match this library peak or any
                // later, higher one, so they are zeroed and passed over.
                while (tempQueryIndex < tempQueryData.PreferredMasses.Length && tempQueryData.PreferredMasses[tempQueryIndex] < lowerLimit)
                {
                    tempQueryData.PreferredIntensities[tempQueryIndex] = 0;
                    tempQueryIndex++;
                }

                // Query peaks inside the window are kept. Since the pointer moves past them, each
                // query peak counts for at most one library peak.
                while (tempQueryIndex < tempQueryData.PreferredMasses.Length && tempQueryData.PreferredMasses[tempQueryIndex] <= upperLimit)
                {
                    isPeakMatched = true;
                    tempQueryIndex++;
                }

                if (isPeakMatched)
                {
                    unmacthedQueryPeaksCount++;
                }

                // Once the query is used up there is nothing left to zero, so the remaining
                // library peaks are not visited.
                if (tempQueryIndex >= tempQueryData.PreferredMasses.Length)
                {
                    break;
                }
            }

            // Query peaks above the last library window are zeroed as well.
            while (tempQueryIndex < tempQueryData.PreferredMasses.Length)
            {
                tempQueryData.PreferredIntensities[tempQueryIndex] = 0;
                tempQueryIndex++;
            }

            return unmacthedQueryPeaksCount > 0;
        }

        /// <summary>
        /// Lists every distinct compound class in the given file, sorted with the default string
        /// comparer. A stored value holding several classes separated by CRLF contributes each
        /// non-empty part, so "A\r\nB" and "B" give [A, B]. The cast cannot fail, since both
        /// constructors create HmaDbLibrarySearch.
        /// </summary>
        public ObservableCollection<string> GetCompoundClasses(string dbFileName)
        {
            if (LibrarySearchObject != null)
            {
                List<string> compoundClasses = new List<string>();
                var listClass = (LibrarySearchObject as HmaDbLibrarySearch).GetCompoundClasses(dbFileName);
                var compoundResult = new ObservableCollection<string>();
                const string split = "\r\n";
                foreach (var tempClass in listClass)
                {
                    bool multiclasses = tempClass.Contains(split);
                    if (!multiclasses)
                    {
                        if (!compoundClasses.Contains(tempClass))
                        {
                            compoundClasses.Add(tempClass);
                        }
                    }
                    else
                    {
                        var tempclasses = tempClass.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        if (tempclasses.Count > 0)
                        {
                            foreach (var str in tempclasses)
                            {
                                if (!compoundClasses.Contains(str))
                                {
                                    compoundClasses.Add(str);
                                }
                            }
                        }
                    }
                }

                compoundClasses = compoundClasses.OrderBy(x => x).ToList();

                foreach (var str in compoundClasses)
                {
                    compoundResult.Add(str);
                }

                return compoundResult;
            }

            return null;
        }

        /// <summary>
        /// To Check if database is read only or not
        /// </summary>
        /// <returns>
        /// status of database is read only or not
        /// </returns>
        public bool GetDatabaseReadOnly()
        {
            return LibrarySearchObject.GetDatabaseReadOnly();
        }

        public string GetUserAccess()
        {
            return LibrarySearchObject.GetUserAccess();
        }

        public bool GetIsPartialEditable()
        {
            return LibrarySearchObject.GetIsPartialEditable();
        }

        /// <summary>
        /// Get Database Version
        /// </summary>
        /// <returns>
        /// Version of database
        /// </returns>
        public int GetDatabaseVersion()
        {
            return LibrarySearchObject.GetDatabaseVersion();
        }

        public DataBaseFileInfo GetDataBaseVersionForSelectedDbFile()
        {
            try
            {
                if (LibrarySearchObject != null)
                {
                    int dbVersion = LibrarySearchObject.GetDatabaseVersion();
                    // Only an exact version match counts as compatible. A version 4 file is
                    // reported as incompatible, with version 5 as the current one.
                    return new DataBaseFileInfo
                    {
                        IsCompatible = dbVersion == DefaultDatabaseVersion ? true : false,
                        SelectedDbFileVersion = dbVersion,
                        CurrentCompatibleDbVersion = DefaultDatabaseVersion
                    };
                }

                return null;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// A negative number returns null without a query. Otherwise the key range from entryNumber
        /// to entryNumber + 1 is queried, and the first result is returned, or null when there is
        /// none.
        /// </summary>
        public HmaDatabaseRecord GetEntry(int entryNumber)
        {
            if (entryNumber >= 0)
            {
                ulong firstId = (ulong)entryNumber;
                ulong lastId = (ulong)entryNumber + 1;
                this.LibrarySearchObject.QueryDatabaseWithPrimaryKeyRange(SearchKey.SpectrumID, firstId, lastId);
                if (LibrarySearchObject.GetNumberOfRecordsInResults() > 0)
                {
                    return LibrarySearchObject.GetAllResults()[0];
                }
            }

            return null;
        }

        /// <summary>
        /// Get RenriNor Intensity Threshold on passing the scan and accuracy details.
        /// </summary>
        /// <param name="scan">
        /// input scan details
        /// </param>
        /// <param name="arrayAccuracies">
        /// input accuracy details
        /// </param>
        /// <returns>
        /// calculated renrinor intensity threshold value.
        /// </returns>
        public double GetRenriNorIntensityThreshold(Scan scan, double[] arrayAccuracies)
        {
            // Uses the shared algorithm instance and reads its threshold right after the spectrum
            // is set. Calls on the same object therefore must not overlap.
            _renriNorAlgorithm.SetInputSpectrum(scan, arrayAccuracies, true);
            return _renriNorAlgorithm.IntensityThreshold;
        }

        /// <summary>
        /// Returns one threshold per parameter, in input order, all computed on the shared
        /// algorithm instance. Null or empty input gives null.
        /// </summary>
        public List<double> GetRenriNorIntensityThresholds(List<RenriNorIntensityParameter> renriNorIntensityParameters)
        {
            if(renriNorIntensityParameters == null || renriNorIntensityParameters.Count == 0)
            {
                return null;
            }
            List<double> renriNorIntensityThresholds = new List<double>();

            foreach (var renriNorIntensityParameter in renriNorIntensityParameters)
            {
                _renriNorAlgorithm.SetInputSpectrum(renriNorIntensityParameter);
                renriNorIntensityThresholds.Add(_renriNorAlgorithm.IntensityThreshold);
            }
            return renriNorIntensityThresholds;
        }

        /// <summary>
        /// Returns the list object itself, which is null before ValidateEntries first runs and is
        /// replaced on each validation.
        /// </summary>
        public List<ImportEntry> GetInvalidImportEntries()
        {
            return _invalidEntries;
        }

        /// <summary>
        /// Returns the search object's current result set, which the latest search or write
        /// buffering left there.
        /// </summary>
        public List<HmaDatabaseRecord> GetMatches()
        {
            return LibrarySearchObject.GetAllResults();
        }


        public List<HmaDataBaseMaintenanceRecord> GetAllMaintenanceRecords(string fileName)
        {
            return LibrarySearchObject.GetAllMaintenaceRecords(fileName);
        }

        /// <summary>
        /// Get no of compounds from the library
        /// </summary>
        /// <param name="filename">
        /// filename to be read
        /// </param>
        /// <returns>
        /// status compounds count
        /// </returns>
        public int GetNoOfCompoundsFromDatabase(string filename)
        {
            // The count comes from GetNumberOfRecords for the named file, which may differ from
            // the file this instance is bound to.
            return LibrarySearchObject.GetNumberOfRecords(filename);
        }

        /// <summary>
        /// Get no of spectra from the library
        /// </summary>
        /// <param name="filename">
        /// filename to be read
        /// </param>
        /// <returns>
        /// status spectra count
        /// </returns>
        public int GetNoOfSpectraFromDatabase(string filename)
        {
            return LibrarySearchObject.GetNumberOfSpectra(filename);
        }

        /// <summary>
        /// Wraps a scan as a database record. The compound is the file name up to its first dot
        /// plus the scan number, so "run01.raw" with scan 215 gives "run01-215". Versions below 4
        /// fill the legacy SpectrumHeader. Later versions fill the first spectrum and ask
        /// rawDataService for the precursor. Any exception returns the record as built so far and
        /// skips refinement.
        /// </summary>
        public HmaDatabaseRecord GetSpectrumAsRecord(Scan scan, string filename, int peaksToUse, List<double> listAccuracy,
                                      IRawDataService rawDataService, int version = 4, bool isCuratedScanRecalibrated = false, double[] preferredIntensities = null, bool callRefineRoutine = false)
        {
            // Create HmaDatabaseRecord with Topmass count is equal to the peaksToUse
            var record = new HmaDatabaseRecord(peaksToUse);
            try
            {
                // The comment text is used only in the legacy layout.
                string comment = filename + " - Scan:" + scan.ScanStatistics.ScanNumber;
                string temp1 = Path.GetFileName(filename);
                string name = Path.GetFileName(filename).Split('.')[0];
                record.Compound = name + "-" + scan.ScanStatistics.ScanNumber;

                ConstructSpectrumRecord(ref record, scan, listAccuracy, peaksToUse, false, isCuratedScanRecalibrated);

                if (version < 4)
                {
                    record.Rt = scan.ScanStatistics.StartTime;
                    record.ScanFilter = scan.ScanType;
                    record.SpectrumHeader.Comment = comment;
                    record.SpectrumHeader.NumberOfMassZPeaks = scan.CentroidScan.Length;
                    record.SpectrumHeader.IntensityThreshold = 0;
                    record.SpectrumHeader.MaxIntensity = scan.PreferredBasePeakIntensity;
                    record.SpectrumHeader.MassResolution = scan.MassResolution;
                    record.SpectrumHeader.BasePeakNoise = scan.PreferredBasePeakNoise;
                    record.SpectrumHeader.BasePeakResolution = scan.PreferredBasePeakResolution;
                    record.SpectrumHeader.LowMass = scan.ScanStatistics.LowMass;
                    record.SpectrumHeader.HighMass = scan.ScanStatistics.HighMass;
                    record.SpectrumHeader.Polarity = GetPolarityFromString(scan.ScanType);
                    record.SpectrumHeader.ScanNumber = scan.ScanStatistics.ScanNumber;
                    record.SpectrumHeader.SourceName = temp1;
                }
                else
                {
                    // The spectrum is read into a local, changed, and stored back at index 0. The
                    // write-back keeps the changes in the list even if HmaSpectrumData is a value
                    // type.
                    var newSpectrum = record.SpectrumData[0];
                    newSpectrum.RT = scan.ScanStatistics.StartTime;
                    newSpectrum.ScanFilter = scan.ScanType;
                    newSpectrum.MaxIntensity = scan.PreferredBasePeakIntensity;
                    newSpectrum.Polarity = GetPolarityFromString(scan.ScanType);
                    newSpectrum.Scannumber = scan.ScanStatistics.ScanNumber;
                    newSpectrum.RawFileURL = temp1;
                    newSpectrum.Version = version;
                    // The data file is opened on the given service before the precursor mass is
                    // looked up at the scan's retention time.
                    rawDataService.OpenFile(filename);
                    newSpectrum.Precusormass = rawDataService.GetPrecursorMass(newSpectrum.RT);
                    record.SpectrumData[0] = newSpectrum;
                }
            }
            catch
            {
                return record;
            }

            if (callRefineRoutine)
            {
                // Refinement drops zero-intensity peaks, or replaces intensities with curated ones
                // when isCuratedScanRecalibrated is set.
                record = this.RefineDatabaseRecord(record, isCuratedScanRecalibrated, preferredIntensities);
            }

            return record;
        }

        /// <summary>
        /// Import entries into database by calling import entries progressively.
        /// Maximum entries are 100 per call.
        /// </summary>
        /// <param name="listEntries">
        /// List of entries to be imported.
        /// </param>
        /// <param name="rawDataService">
        /// Raw file Data Access object.
        /// </param>
        public void ImportListOfEntries(List<ImportEntry> listEntries, IRawDataService rawDataService)
        {
            // Validation runs first and may ask the user through MissingRawFileOnImport. If it
            // aborts, nothing is imported. The caller's list is changed: invalid entries are
            // removed, and each imported batch is removed, so the list ends up empty.
            if (ValidateEntries(listEntries))
            {
                var count = listEntries.Count;
                if (_invalidEntryIndexes.Count > 0)
                {
                    // Indexes are removed from last to first so earlier positions stay correct.
                    // With invalid positions [1, 3] in five entries, removing 3 first keeps entry
                    // 1 in place.
                    for (int i = _invalidEntryIndexes.Count - 1; i >= 0; i--)
                    {
                        listEntries.RemoveAt(_invalidEntryIndexes[i]);
                    }
                }

                count = listEntries.Count;
                // MaximumEntries counts only valid entries. Entry numbers come from
                // _importEntriesCount, which carries on from earlier imports.
                _progressEvents = new ProgressBarEvents
                {
                    Action = ImportAction.Importing,
                    MaximumEntries = listEntries.Count,
                };
                while (count > 0)
                {
                    // Each batch of at most 100 entries is written by one ImportEntriesToDataBase
                    // call. For 250 entries the batches are 100, 100 and 50.
                    if (count > 100)
                    {
                        ImportEntriesToDataBase(listEntries.GetRange(0, 100), rawDataService);
                        listEntries.RemoveRange(0, 100);
                    }
                    else
                    {
                        ImportEntriesToDataBase(listEntries, rawDataService);
                        listEntries.Clear();
                    }

                    count = listEntries.Count;
                }

                // The header table is added once, after all batches are written.
                LibrarySearchObject.AddHeaderTable();
            }
        }

        /// <summary>
        /// Multiple Library Spectral Search.
        /// </summary>
        /// <param name="librarySearchParameters">
        /// List of Library search Parameters which contains SearchFilterParameters and Query Scan.
        /// </param>
        /// <returns>
        /// list of search results.
        /// </returns>
        public LibrarySearchStatus LibrarySpectralSearch(List<LibrarySearchParameter> librarySearchParameters)
        {
            // Runs one search per parameter and returns a status for each, in input order, along
            // with totals. A null or empty list gives null. A search counted as successful may
            // still have null results, because the cutoff step returns null for an empty result
            // set or a sort type it does not handle.
            LibrarySearchStatus librarySearchStatus = new LibrarySearchStatus();
            if (librarySearchParameters == null || librarySearchParameters.Count <= 0)
            {
                return null;
            }

            librarySearchStatus.SearchStatus = new List<SearchStatus>();

            foreach (var librarySearchParameter in librarySearchParameters)
            {
                SearchStatus spectralSearchStatus = new SearchStatus();
                librarySearchStatus.TotalSearchs++;

                // The checks run in this order and only the first failing one is reported.
                // Availability flags not tied to that check keep the value a new SearchStatus
                // gives them.
                if (librarySearchParameter.QueryScan == null)
                {
                    librarySearchStatus.FailedSearchCount++;
                    spectralSearchStatus.SearchResults = null;
                    spectralSearchStatus.Status = false;
                    spectralSearchStatus.IsIntensitiesAreAvailable = false;
                    spectralSearchStatus.IsMassAndIntensityCountIsSame = false;
                    spectralSearchStatus.IsMassesAreAvailable = false;
                    spectralSearchStatus.ErrorMessage = "Query scan details are empty";
                    librarySearchStatus.SearchStatus.Add(spectralSearchStatus);
                }
                else if (librarySearchParameter.QueryScan.PreferredIntensities == null)
                {
                    librarySearchStatus.FailedSearchCount++;
                    spectralSearchStatus.SearchResults = null;
                    spectralSearchStatus.Status = false;
                    spectralSearchStatus.IsIntensitiesAreAvailable = false;
                    spectralSearchStatus.ErrorMessage = "Query scan intensities are empty";
                    librarySearchStatus.SearchStatus.Add(spectralSearchStatus);
                }
                else if (librarySearchParameter.QueryScan.PreferredMasses == null)
                {
                    librarySearchStatus.FailedSearchCount++;
                    spectralSearchStatus.SearchResults = null;
                    spectralSearchStatus.Status = false;
                    spectralSearchStatus.IsMassesAreAvailable = false;
                    spectralSearchStatus.ErrorMessage = "Query scan masses are empty";
                    librarySearchStatus.SearchStatus.Add(spectralSearchStatus);
                }
                else if (librarySearchParameter.QueryScan.PreferredIntensities.Count != librarySearchParameter.QueryScan.PreferredMasses.Count)
                {
                    librarySearchStatus.FailedSearchCount++;
                    spectralSearchStatus.SearchResults = null;
                    spectralSearchStatus.Status = false;
                    spectralSearchStatus.IsMassAndIntensityCountIsSame = false;
                    spectralSearchStatus.ErrorMessage = "Count of masses and intensities are not same.";
                    librarySearchStatus.SearchStatus.Add(spectralSearchStatus);
                }
                else if (librarySearchParameter.SearchFilterParameter == null)
                {
                    librarySearchStatus.FailedSearchCount++;
                    spectralSearchStatus.SearchResults = null;
                    spectralSearchStatus.Status = false;
                    spectralSearchStatus.IsSearchFilterParametersAvailable = false;
                    spectralSearchStatus.ErrorMessage = "Search parameters are empty.";
                    librarySearchStatus.SearchStatus.Add(spectralSearchStatus);
                }
                else if (librarySearchParameter.SearchFilterParameter.Accuracy == null || librarySearchParameter.SearchFilterParameter.Accuracy.Count < 1)
                {
                    librarySearchStatus.FailedSearchCount++;
                    spectralSearchStatus.SearchResults = null;
                    spectralSearchStatus.Status = false;
                    spectralSearchStatus.IsAccuracyAvailable = false;
                    spectralSearchStatus.ErrorMessage = "Accuracy parameter is empty.";
                    librarySearchStatus.SearchStatus.Add(spectralSearchStatus);
                }
                else if (librarySearchParameter.SearchFilterParameter.NumberOfPeaksToUse <= 0)
                {
                    librarySearchStatus.FailedSearchCount++;
                    spectralSearchStatus.SearchResults = null;
                    spectralSearchStatus.Status = false;
                    spectralSearchStatus.IsNumberOfPeaksToUseAvailable = false;
                    spectralSearchStatus.ErrorMessage = "NumberOfPeaksToUse value should be greater then zero.";
                    librarySearchStatus.SearchStatus.Add(spectralSearchStatus);
                }
                else
                {
                    HmaDatabaseRecord queryRecord = null;

                    // The peak count is set before the query record is built, and the DoSearch
                    // overloads set it again.
                    _numberOfPeaksToCorrelate = librarySearchParameter.SearchFilterParameter.NumberOfPeaksToUse;
                    queryRecord = GetSpectrumAsRecord(librarySearchParameter, 4);
                    string searchCommand = ConstructSearchCommand(librarySearchParameter.SearchFilterParameter);

                    if (librarySearchParameter.SearchFilterParameter.ForwardSearch)
                    {
                        this.DoSearch(librarySearchParameter, queryRecord, searchCommand);
                    }
                    else
                    {
                        this.DoReverseSearch(librarySearchParameter, queryRecord, searchCommand);
                    }

                    // The cutoff and sort come from the same filter parameters. Sort types other
                    // than HighFreq, NIST, OpenSearch, Compound and MasslistMatch, including
                    // Score, yield null here.
                    List<HmaDatabaseRecord> searhcResultRecords = this.GetHierarchicalDataBasedOnScore(librarySearchParameter.SearchFilterParameter.MatchFactorThreshold, librarySearchParameter.SearchFilterParameter.SortTypeValue);
                    // TopNResults of 0 or less keeps every result. TopN 5 over 12 sorted results
                    // keeps the first five.
                    if (librarySearchParameter.SearchFilterParameter.TopNResults > 0 && searhcResultRecords != null && searhcResultRecords.Count > 0)
                    {
                        searhcResultRecords = searhcResultRecords.Take(librarySearchParameter.SearchFilterParameter.TopNResults).ToList();
                    }

                    spectralSearchStatus.SearchResults = searhcResultRecords;
                    spectralSearchStatus.Status = true;
                    librarySearchStatus.SearchStatus.Add(spectralSearchStatus);
                    librarySearchStatus.SuccessSearchCount++;
                }
            }

            return librarySearchStatus;
        }

        /// <summary>
        /// Opens the entry's raw file, reads the scan by number, and reports its precursor and
        /// polarity. A null entry or a missing scan gives null with precursor 0 and empty polarity.
        /// </summary>
        public Scan OpenDataFileAndGetScan(ImportEntry entry, List<double> listAccuracy, IRawDataService rawDataService,
                                            out double precursorMass, out string polarity)
        {
            listAccuracy = new List<double>();
            precursorMass = 0d;
            polarity = string.Empty;
            if (entry == null)
            {
                return null;
            }

            rawDataService.OpenFile(entry.RawFilename);
            Scan returnScan = rawDataService.GetScanAtScanNumber(entry.ScanNumber);
            if (returnScan == null)
            {
                return null;
            }

            var scanDefinition = rawDataService.GetScanDefinitionAtScanNumber(entry.ScanNumber);
            // Only scans of MS order 2 or higher have a precursor, and the first precursor's mass
            // is used.
            if (scanDefinition.MsOrder >= 2)
            {
                Precursor precursor = scanDefinition.Precursors[0];
                precursorMass = precursor.Mass;
            }

            // Polarity is "+" or "-" and stays empty for any other value in the scan definition.
            if (scanDefinition.Polarity == BrimerelValvovia.CommonCore.Data.Business.Polarity.Positive)
            {
                polarity = "+";
            }
            else if (scanDefinition.Polarity == BrimerelValvovia.CommonCore.Data.Business.Polarity.Negative)
            {
                polarity = "-";
            }

            return returnScan;
        }

        /// <summary>
        /// Loads every spectrum ID from 1 up into the result set and returns how many were found. A
        /// library without a file name reports 0.
        /// </summary>
        public int ReadAllEntriesInDatabase()
        {
            if (string.IsNullOrEmpty(Filename))
            {
                return 0;
            }

            // Using long.MaxValue as the upper bound leaves the range open, so every spectrum ID
            // from 1 up is loaded.
            LibrarySearchObject.QueryDatabaseWithPrimaryKeyRange(SearchKey.SpectrumID, 1, long.MaxValue);
            return LibrarySearchObject.GetNumberOfRecordsInResults();
        }

        /// <summary>
        /// Compacts the first spectrum's parallel arrays. Normally only non-zero intensity peaks
        /// are kept: intensities [0, 50, 0, 20] at masses [100, 200, 300, 400] become [50, 20] at
        /// [200, 400]. In curated mode the arrays are sized to preferredIntensities, which must be
        /// non-null and at least as long as blobMass, and its values replace the intensities.
        /// </summary>
        public HmaDatabaseRecord RefineDatabaseRecord(HmaDatabaseRecord record, bool isCuratedScanRecalibrated = false, double[] preferredIntensities = null)
        {
            var spectrum = record.SpectrumData[0];
            var index = 0;
            int peakCount = 0;

            // The first pass counts non-zero peaks to size the new arrays. With none, the record
            // is returned unchanged in both modes.
            for (; index < spectrum.blobMass.Length; index++)
            {
                if (spectrum.blobIntensity[index] != 0)
                {
                    peakCount++;
                }
            }

            if (peakCount > 0)
            {
                double[] tempIntensity;
                double[] tempMass;
                double[] tempResolution;
                double[] tempNoises;
                byte[] tempFlags;
                double[] tempAccuracy;

                if (!isCuratedScanRecalibrated)
                {
                    tempIntensity = new double[peakCount];
                    tempMass = new double[peakCount];
                    tempResolution = new double[peakCount];
                    tempNoises = new double[peakCount];
                    tempFlags = new byte[peakCount];
                    tempAccuracy = new double[peakCount];
                }
                else
                {
                    tempIntensity = new double[preferredIntensities.Length];
                    tempMass = new double[preferredIntensities.Length];
                    tempResolution = new double[preferredIntensities.Length];
                    tempNoises = new double[preferredIntensities.Length];
                    tempFlags = new byte[preferredIntensities.Length];
                    tempAccuracy = new double[preferredIntensities.Length];
                }

                index = 0;
                peakCount = 0;
                for (; index < spectrum.blobMass.Length; index++)
                {
                    if (!isCuratedScanRecalibrated)
                    {
                        if (spectrum.blobIntensity[index] != 0)
                        {
                            tempIntensity[peakCount] = spectrum.blobIntensity[index];
                            tempMass[peakCount] = spectrum.blobMass[index];
                            tempResolution[peakCount] = spectrum.blobResolution[index];
                            tempNoises[peakCount] = spectrum.blobNoises[index];
                            tempFlags[peakCount] = spectrum.blobFlags[index];
                            peakCount++;
                        }
                    }
                    else
                    {
                        tempIntensity[index] = preferredIntensities[index];
                        tempMass[index] = spectrum.blobMass[index];
                        tempResolution[index] = spectrum.blobResolution[index];
                        tempNoises[index] = spectrum.blobNoises[index];
                        tempFlags[index] = spectrum.blobFlags[index];
                    }
                }

                index = 0;
                peakCount = 0;
                // Accuracy entries are kept or dropped by the intensity at the same index, so the
                // accuracy array is treated as aligned with the peaks.
                for (; index < spectrum.blobAccuracy.Length; index++)
                {
                    if (!isCuratedScanRecalibrated)
                    {
                        if (spectrum.blobIntensity[index] != 0)
                        {
                            tempAccuracy[peakCount] = spectrum.blobAccuracy[index];
                            peakCount++;
                        }
                    }
                    else
                    {
                        tempAccuracy[index] = spectrum.blobAccuracy[index];
                    }
                }

                // All six arrays are replaced together so every index keeps pointing to the same
                // peak.
                spectrum.blobFlags = tempFlags;
                spectrum.blobIntensity = tempIntensity;
                spectrum.blobMass = tempMass;
                spectrum.blobNoises = tempNoises;
                spectrum.blobResolution = tempResolution;
                spectrum.blobAccuracy = tempAccuracy;
                record.SpectrumData[0] = spectrum;
            }

            return record;
        }

        /// <summary>
        /// Remove the precursor ion from the given scan.
        /// </summary>
        /// <param name="scan">spectrum from which the precursor ion is removed</param>
        /// <param name="precursorMass">precursor mass</param>
        /// <param name="tolerance">mass tolerance around the precursor mass</param>
        public void RemovePrecursorIonFromScan(HmaSpectrumData scan, double precursorMass, double tolerance)
        {
            // Both ends of the window are included. A removed peak stays in the arrays with mass
            // and intensity 0, so array lengths do not change. The spectrum passed in is changed
            // in place.
            for (int i = 0; i < scan.blobMass.Length; i++)
            {
                if (scan.blobMass[i] >= precursorMass - tolerance && scan.blobMass[i] <= precursorMass + tolerance)
                {
                    scan.blobMass[i] = 0;
                    scan.blobIntensity[i] = 0;
                }
            }
        }

        /// <summary>
        /// Set the Read Only Attribute on library.
        /// </summary>
        /// <param name="readOnly">
        /// database readOnly value to set in database.
        /// </param>
        public void SetReadOnly(bool readOnly)
        {
            LibrarySearchObject.SetDatabaseReadOnly(readOnly);
        }

        public void SetUserAccess(string userAccess, bool isReadOnly, bool isPartialEditable)
        {
            LibrarySearchObject.SetUserAccess(userAccess, isReadOnly, isPartialEditable);
        }

        /// <summary>
        /// Also added for setting the record for deletion. This does not remove the record from the library.
        /// Jus updates a flag in the library
        /// </summary>
        /// <param name="hmaDatabaseRecords">record to mark for deletion</param>
        /// <returns>status of the marking</returns>
        public bool SpectrumForDeletion(HmaDatabaseRecord hmaDatabaseRecords)
        {
            return LibrarySearchObject.SpectrumForDeletion(hmaDatabaseRecords);
        }

        public bool SpectrumListForDeletion(int[] listToDelete)
        {
            return LibrarySearchObject.SpectrumListForDeletion(listToDelete);
        }

        public bool UpdateChemicalStructure(string structure, int entryNumber)
        {
            return LibrarySearchObject.UpdateChemicalStructure(structure, entryNumber);
        }

        /// <summary>
        /// Update the database record based upon the passed string
        /// </summary>
        /// <param name="metaData">
        /// Meta Data fo the database record in the form of string
        /// </param>
        /// <param name="entryNumber">
        /// database record entry key number
        /// </param>
        /// <returns>
        /// refers to HmaDatabaseRecord
        /// </returns>
        public bool UpdateCompoundEntry(string metaData, int entryNumber)
        {
            // The update is keyed on the CompoundId parsed from metaData. Text that does not parse
            // returns false without writing.
            HmaDatabaseRecord record = LibrarySearchObject.ParseStringToDatabaseRecord(metaData);
            if (record == null)
            {
                return false;
            }

            return LibrarySearchObject.UpdateRecord(WriteOperation.Update, record, record.CompoundId);
        }

        /// <summary>
        /// Update the database record based upon the passed record and the match details.
        /// </summary>
        /// <param name="record">
        /// Database record which needs to be updated based upon the search string
        /// </param>
        /// <param name="dataKey">
        /// Match Criteria on which the records has to be updated
        /// </param>
        /// <returns>
        /// This describes whether the database record is updated and returns the Database record
        /// </returns>
        public bool UpdateCompoundEntry(HmaDatabaseRecord record, SearchKey dataKey)
        {
            // Runs the search object's update with the Insert operation, matching records by the
            // given key.
            return LibrarySearchObject.UpdateRecord(WriteOperation.Insert, record, dataKey);
        }

        /// <summary>
        /// Update Passed Database with the list of records
        /// </summary>
        /// <param name="fileName">absolute file name</param>
        /// <param name="records">list of records to update</param>
        /// <returns>status of database update.</returns>
        public bool UpdateCompoundEntry(string fileName, List<HmaDatabaseRecord> records)
        {
            // Only a null list is refused here. An empty list is passed on to the search object.
            if (records == null)
            {
                return false;
            }

            return LibrarySearchObject.UpdateDatabaseRecord(fileName, records);
        }


        /// <summary>
        /// Update Passed Database with the list of records
        /// </summary>
        /// <param name="fileName">absolute file name</param>
        /// <param name="records">list of records to update</param>
        /// <param name="spectra">list of spectra to update</param>
        /// <returns>status of database update.</returns>
        public bool UpdateCompoundEntry(string fileName, List<HmaDatabaseRecord> records, List<HmaSpectrumData> spectra)
        {
            // Returns false only when both lists are null. If only one is null, the call still
            // goes ahead.
            if ( records == null && spectra == null)
            {
                return false;
            }

            return LibrarySearchObject.UpdateDatabaseRecord(fileName, records, spectra);
        }

        /// <summary>
        /// Update the spectrum based upon the input in string form
        /// </summary>
        /// <param name="metaData">
        /// input in the form of string which will use to update the database
        /// </param>
        /// <param name="entryNumber">
        /// Primary Key of spectrum record that needs to be updated
        /// </param>
        /// <returns>
        /// This describes whether the database record is updated and returns the Database record
        /// </returns>
        public bool UpdateSpectrumEntry(string metaData, int entryNumber)
        {
            HmaDatabaseRecord record = LibrarySearchObject.ParseStringToDatabaseRecord(metaData);
            if (record == null)
            {
                return false;
            }

            // The update is keyed on the first parsed spectrum's SpectrumID, written as text.
            return LibrarySearchObject.UpdateRecord(WriteOperation.Insert, record, record.SpectrumData[0].SpectrumID.ToString());
        }

        /// <summary>
        /// Checks each entry's raw file and fields, reporting progress per entry. For each invalid
        /// entry it either skips it quietly or asks the MissingRawFileOnImport handlers. The result
        /// is _invalidEntryIndexes for ImportListOfEntries and, in log mode, _invalidEntries.
        /// Returns false only when a handler leaves Abort.
        /// </summary>
        public bool ValidateEntries(List<ImportEntry> listEntries)
        {
            this._invalidEntryIndexes = new List<int>();
            this._invalidEntries = new List<ImportEntry>();
            _progressEvents = new ProgressBarEvents
            {
                Action = ImportAction.Validating,
                MaximumEntries = listEntries.Count,
            };
            for (int i = 0; i < listEntries.Count; i++)
            {
                _progressEvents.Entry = i;
                ImportEntry entry = listEntries[i];
                ProgressOnImport(this, _progressEvents);
                // Check if raw file exists                
                if (!File.Exists(entry.RawFilename) || !entry.IsValid())
                {

                    // Skip the entry if missing files are ignored
                    if (IgnoreAllMissingFiles || _ignoreMissingFilesWithLog)
                    {
                        _invalidEntryIndexes.Add(i);
                        _invalidEntries.Add(entry);
                        continue;
                    }

                    // Action always starts as Abort here, because the log flag is false whenever
                    // this point is reached. If no handler changes it, validation aborts.
                    var invokeEventArgs = new RawFileMissingEventArgs
                    {
                        RawFileName = entry.RawFilename,
                        Entry = entry,
                        Action = _ignoreMissingFilesWithLog ? MissingFileAction.IgnoreAllandCreatelist : MissingFileAction.Abort
                    };

                    // Handlers run one at a time, and any of them can stop the rest by setting
                    // StopEventProcessing. The empty default handler is always in the list and
                    // changes nothing.
                    foreach (EventHandler<RawFileMissingEventArgs> func in this.MissingRawFileOnImport.GetInvocationList())
                    {
                        if (invokeEventArgs.StopEventProcessing)
                        {
                            break;
                        }

                        func(this, invokeEventArgs);
                    }

                    switch (invokeEventArgs.Action)
                    {
                        case MissingFileAction.Abort:
                            // Aborting clears the collected invalid entries. The partial index
                            // list is left, but ImportListOfEntries does not use it when
                            // validation returns false.
                            _invalidEntries.Clear();
                            return false;

                        case MissingFileAction.Ignore:
                            _invalidEntryIndexes.Add(i);
                            _invalidEntries.Add(entry);
                            break;

                        // IgnoreAll records the position but not the entry, and makes the rest of
                        // this and later validations skip quietly.
                        case MissingFileAction.IgnoreAll:
                            _invalidEntryIndexes.Add(i);
                            this.IgnoreAllMissingFiles = true;
                            break;

                        // This choice records the entry and turns on log mode, so later invalid
                        // entries are skipped quietly but still collected.
                        case MissingFileAction.IgnoreAllandCreatelist:
                            _invalidEntryIndexes.Add(i);
                            _invalidEntries.Add(entry);
                            _ignoreMissingFilesWithLog = true;
                            break;
                    }
                }
            }

            // Without log mode the collected entries are dropped, so GetInvalidImportEntries
            // returns a non-empty list only in log mode.
            if (!_ignoreMissingFilesWithLog)
            {
                _invalidEntries.Clear();
            }

            return true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// HighFreq, NIST and OpenSearch keep records whose HighResScore, NistScore or OptDpScore
        /// is at least the cutoff and sort them in descending order. Cutoff 70 on scores [90, 65,
        /// 75] gives [90, 75]. Compound and MasslistMatch return the list unfiltered and in its
        /// current order. Any other type gives null.
        /// </summary>
        private static List<HmaDatabaseRecord> ApplyScoreCutoffBasedOnScoreSelection(List<HmaDatabaseRecord> dataBaseRecordList, double cutOff, SortType sortType)
        {
            if (sortType == SortType.HighFreq)
            {
                return dataBaseRecordList.Where(c => c.HighResScore >= cutOff)
                                          .OrderByDescending(c => c.HighResScore).ToList();
            }

            if (sortType == SortType.NIST)
            {
                return dataBaseRecordList.Where(c => c.NistScore >= cutOff)
                                         .OrderByDescending(c => c.NistScore).ToList();
            }
            if (sortType == SortType.OpenSearch)
            {
                return dataBaseRecordList.Where(c => c.OptDpScore >= cutOff)
                                        .OrderByDescending(c => c.OptDpScore).ToList();
            }

            if (sortType == SortType.Compound || sortType == SortType.MasslistMatch)
            {
                return dataBaseRecordList;
            }

            return null;
        }

        /// <summary>
        /// When the measured precursor is a whole number, it is replaced by the neutral mass, or by
        /// that mass plus or minus 1.007276452, whichever rounds to the same integer. Neutral
        /// 180.0634 with precursor 181 gives 181.0707. A precursor of 181.07 is not whole and comes
        /// back unchanged. A precursor of 0 gives 0 % 0, which is NaN, so 0 is returned.
        /// </summary>
        private static double CheckPrecursorMass(double neutralMass, double precursorMass)
        {
            double addMass = neutralMass + 1.007276452;
            double subMass = neutralMass - 1.007276452;
            double roundVal = Math.Floor(precursorMass + 0.5);
            bool isInt = precursorMass % roundVal == 0;
            if (isInt)
            {
                if (roundVal == Math.Floor(neutralMass + 0.5))
                {
                    return neutralMass;
                }

                if (roundVal == Math.Floor(addMass + 0.5))
                {
                    return addMass;
                }

                if (roundVal == Math.Floor(subMass + 0.5))
                {
                    return subMass;
                }
            }

            return precursorMass;
        }

        /// <summary>
        /// Builds a spectrum from plain mass and intensity lists. Intensities must be at least as
        /// long as masses. A null mass list yields an empty spectrum through the catch, but a null
        /// accuracy list throws. Flags, resolutions and noises are all zero. The spectrum is
        /// appended to the record, and its top peaks are then set.
        /// </summary>
        private static void ConstructSpectrumRecord(ref HmaDatabaseRecord record, List<double> preferredMasses, List<double> preferredIntensities, List<double> listAccuracy, int peaksToUse)
        {
            var newSpectrum = new HmaSpectrumData(string.Empty);
            var length = 0;
            try
            {
                length = preferredMasses.Count;
            }
            catch
            {
                length = 0;
            }

            newSpectrum.blobAccuracy = new double[listAccuracy.Count];
            newSpectrum.blobFlags = new byte[length];
            newSpectrum.blobIntensity = new double[length];
            newSpectrum.blobMass = new double[length];
            newSpectrum.blobResolution = new double[length];
            newSpectrum.blobNoises = new double[length];

            for (var i = 0; i < length; i++)
            {
                newSpectrum.blobMass[i] = preferredMasses[i];
                newSpectrum.blobIntensity[i] = preferredIntensities[i];
            }

            if (listAccuracy.Count > 0)
            {
                for (int i = 0; i < listAccuracy.Count; i++)
                {
                    newSpectrum.blobAccuracy[i] = listAccuracy[i];
                }
            }

            record.SpectrumData.Add(newSpectrum);

            // Set TopPeaks.
            HmaMiscUtilities.SetTopHighestPeaksInSpectrum(record, peaksToUse);
        }

        /// <summary>
        /// Builds a spectrum from a scan's preferred peak arrays. Resolutions and noises are copied
        /// only when the scan has them, otherwise they stay 0. In curated mode masses come from the
        /// centroid stream instead. A scan whose preferred masses cannot be read gives an empty
        /// spectrum.
        /// </summary>
        private static void ConstructSpectrumRecord(ref HmaDatabaseRecord record, Scan scan, List<double> listAccuray, int peaksToUse,
                                               bool normalizeData = false, bool isCuratedScanRecalibrated = false)
        {
            var newSpectrum = new HmaSpectrumData(string.Empty);
            newSpectrum.MaxIntensity = scan.ScanStatistics.BasePeakIntensity;
            var length = 0;
            try
            {
                length = scan.PreferredMasses.Length;
            }
            catch
            {
                length = 0;
            }

            newSpectrum.blobAccuracy = new double[listAccuray.Count];
            newSpectrum.blobFlags = new byte[length];
            newSpectrum.blobIntensity = new double[length];
            newSpectrum.blobMass = new double[length];
            newSpectrum.blobResolution = new double[length];
            newSpectrum.blobNoises = new double[length];

            for (var i = 0; i < length; i++)
            {
                // Flags are narrowed to a byte.
                newSpectrum.blobFlags[i] = (byte)scan.PreferredFlags[i];
                if (isCuratedScanRecalibrated)
                {
                    newSpectrum.blobMass[i] = scan.CentroidScan.Masses[i];
                }
                else
                {
                    newSpectrum.blobMass[i] = scan.PreferredMasses[i];
                }

                newSpectrum.blobIntensity[i] = scan.PreferredIntensities[i];
                if (scan.PreferredResolutions != null && scan.PreferredResolutions.Length != 0)
                {
                    newSpectrum.blobResolution[i] = scan.PreferredResolutions[i];
                }

                if (scan.PreferredNoises != null && scan.PreferredNoises.Length != 0)
                {
                    newSpectrum.blobNoises[i] = scan.PreferredNoises[i];
                }

            }

            if (listAccuray.Count > 0)
            {
                for (int i = 0; i < listAccuray.Count; i++)
                {
                    newSpectrum.blobAccuracy[i] = listAccuray[i];
                }
            }

            record.SpectrumData.Add(newSpectrum);

            // Set TopPeaks.
            HmaMiscUtilities.SetTopHighestPeaksInSpectrum(record, peaksToUse);
        }

        /// <summary>
        /// Only Positive maps to "+". Every other value, including an unset one, maps to "-".
        /// </summary>
        private static string GetPolarity(PolarityType polarityType)
        {
            switch (polarityType)
            {
                case PolarityType.Positive:
                    return "+";
                default:
                    return "-";
            }
        }

        /// <summary>
        /// Get Polarity From string
        /// </summary>
        /// <param name="filter">
        /// scan filter
        /// </param>
        /// <param name="field">
        /// field, can be polarity string
        /// </param>
        /// <returns>
        /// status if positive sign is present.
        /// </returns>
        private static string GetPolarityFromString(string filter, string field = "")
        {
            // The result stays a single space when no sign is found, and scoring compares these
            // strings exactly. A spectrum with no detectable polarity therefore never matches a
            // "+" or "-" query. In the filter a sign counts only when a space follows it.
            string polarity = " ";
            if (!string.IsNullOrEmpty(filter))
            {
                if (filter.Contains("+ "))
                {
                    polarity = "+";
                }
                else if (filter.Contains("- "))
                {
                    polarity = "-";
                }
            }

            // A sign in field overrides the one found in the filter.
            if (!string.IsNullOrEmpty(field))
            {
                if (field.Contains("+"))
                {
                    polarity = "+";
                }
                else if (field.Contains("-"))
                {
                    polarity = "-";
                }
            }

            return polarity;
        }

        private static double[] NormalizeIntensities(double[] arrayIntensities, double maxIntensity)
        {
            // Each value becomes a percent of maxIntensity. 5000 against 20000 gives 25, and a
            // value above the maximum gives more than 100.
            double[] normalIntensities = new double[arrayIntensities.Length];
            for (var i = 0; i < arrayIntensities.Length; i++)
            {
                normalIntensities[i] = (100 * (arrayIntensities[i] / maxIntensity));
            }

            return normalIntensities;
        }

        /// <summary>
        /// Buffers the valid records as results and writes them all in one pass. Invalid records
        /// are counted as failed, with flags saying which required field was missing; a record
        /// without spectra has no valid precursor.
        /// </summary>
        private void AddRecordsToDataBase(List<HmaDatabaseRecord> listEntries, InsertRecordsStatus records, bool addDuplicates = true)
        {
            records.RecordsInsertionStatus = new List<RecordStatus>();
            records.TotalRecords = listEntries.Count;
            // Clearing first makes the buffer hold only this call's records, so the write below
            // sends nothing left over from an earlier search.
            LibrarySearchObject.ClearResults();
            foreach (var record in listEntries)
            {
                RecordStatus status = new RecordStatus();
                // A valid record gets a RecordStatus with default flags and is buffered. The
                // status list stays in input order for valid and invalid records alike.
                if (IsValidImportEntry(record))
                {
                    records.RecordsInsertionStatus.Add(status);
                    LibrarySearchObject.AddRecordToResults(record);
                }
                else
                {
                    records.FailedRecordsCount++;
                    records.Status = InsertStatus.Failed;
                    status.IsCompoundNameAvailable = !string.IsNullOrEmpty(record.Compound);
                    status.IsFormulaAvailable = !string.IsNullOrEmpty(record.Formula);
                    status.IsAccuracyAvailable = record.Accuracy == null ? false : true;
                    status.IsInputScanAvailable = (record.Masses == null) ? false : true;
                    status.IsPrecursorMassValid = (record.SpectrumData.Count == 0 || record.SpectrumData[0].Precusormass < 1) ? false : true;
                    records.RecordsInsertionStatus.Add(status);
                }
            }

            // Nothing is written when every record failed validation.
            if (LibrarySearchObject.GetAllResults().Count > 0)
            {
                this.CreateDatabaseFromResultSet(Filename, addDuplicates);
            }
        }

        /// <summary>
        /// Builds records from the scans, accuracies and precursors already held by the entries,
        /// and keeps a status per entry in input order. InsertedRecordsCount is raised when an
        /// entry is buffered, before the write runs.
        /// </summary>
        private void AddSpectraScanToDataBase(List<ImportEntry> listEntries, InsertRecordsStatus records, IRawDataService rawDataService)
        {
            records.RecordsInsertionStatus = new List<RecordStatus>();
            records.TotalRecords = listEntries.Count;
            LibrarySearchObject.ClearResults();

            foreach (var entry in listEntries)
            {

                RecordStatus status = new RecordStatus();
                if (this.IsValidImportEntry(entry))
                {
                    records.InsertedRecordsCount++;
                    var returnScan = entry.InputScan;
                    var listAccuracy = entry.Accuracy;
                    var precursorMass = entry.PrecursorMass;
                    int dataBaseVersion = GetDatabaseVersion();
                    // For newer database versions this call also opens the raw file and looks up a
                    // precursor. That value is overwritten below by the entry's own PrecursorMass.
                    var record = GetSpectrumAsRecord(returnScan, entry.RawFilename, _numberOfPeaksToCorrelate, listAccuracy, rawDataService, dataBaseVersion, false, null, false);
                    double mass = ComputeMass(entry.Formula);
                    var newSpectrum = record.SpectrumData[0];
                    record.CasId = entry.CASId;
                    record.Compound = entry.CompoundName;
                    record.CompoundClass = entry.CompoundClass;
                    record.Formula = entry.Formula;
                    record.KEGGId = entry.KeggId;
                    record.PubChemId = entry.PubChemId;
                    record.PeptideSequence = string.Empty;
                    record.InChiKey = entry.InChiKey;
                    record.SmilesDescription = entry.SmilesDescription;
                    record.Curator = entry.Curator;
                    record.CurationType = entry.CurationType;

                    newSpectrum.RawFileURL = entry.RawFilename;
                    newSpectrum.Neutralmass = mass;
                    newSpectrum.InstrumentOperator = Operator;
                    newSpectrum.Precusormass = precursorMass;
                    newSpectrum.ScanFilter = returnScan.ScanType;
                    newSpectrum.RT = entry.RT;
                    // "F1" formats with the current culture, so 35 becomes "35.0", or "35,0" where
                    // the comma is the decimal separator.
                    newSpectrum.CollisionEnergy = entry.CollisionEnergy.ToString("F1");
                    newSpectrum.Polarity = entry.Polarity;
                    newSpectrum.FragmentationMode = entry.FragmentationMode;
                    newSpectrum.IonizationMode = entry.IonizationMode;
                    newSpectrum.MassAnalyzer = entry.MassAnalyzer;
                    newSpectrum.InstrumentName = entry.InstrumentName;
                    newSpectrum.Accession = entry.Accession;
                    newSpectrum.Curator = entry.Curator;
                    newSpectrum.CurationType = entry.CurationType;
                    newSpectrum.PrecursorIonType = entry.PrecursorIonType;
                    record.SpectrumData[0] = newSpectrum;
                    records.RecordsInsertionStatus.Add(status);
                    LibrarySearchObject.AddRecordToResults(record);
                }
                else
                {
                    records.FailedRecordsCount++;
                    records.Status = InsertStatus.Failed;
                    status.IsCompoundNameAvailable = !string.IsNullOrEmpty(entry.CompoundName);
                    status.IsFormulaAvailable = !string.IsNullOrEmpty(entry.Formula);
                    status.IsAccuracyAvailable = entry.Accuracy == null ? false : true;
                    status.IsInputScanAvailable = entry.InputScan == null ? false : true;
                    status.IsPrecursorMassValid = (entry.PrecursorMass < 1) ? false : true;
                    records.RecordsInsertionStatus.Add(status);
                }               
            }


            // Check if records are empty

            if (LibrarySearchObject.GetAllResults().Count > 0)
            {
                // Spectra-scan imports always write through the duplicate-allowing path, whatever
                // the caller wants.
                CreateDatabaseFromResultSet(Filename, true);
            }
        }

        /// <summary>
        /// Supplies the next buffered record as the scratch record each time the writer is ready,
        /// then advances the cursor. After the last one it signals that writing is complete. With
        /// three records, events take indexes 0, 1 and 2, and after the third the cursor equals 3,
        /// the size, so completion is set.
        /// </summary>
        private void AvailableToWriteEventHandler(object sender, AvailableToWriteRecordEventArgs eventArgs)
        {
            if (sender is HmaDbLibrarySearch)
            {
                HmaDbLibrarySearch searchObject = (HmaDbLibrarySearch)sender;
                HmaDatabaseRecord newRecord = null;
                if (LibrarySearchObject.GetAllResults().Count >= this._resultSetIndex)
                {
                    newRecord = LibrarySearchObject.GetAllResults()[this._resultSetIndex];
                }

                LibrarySearchObject.SetScratchRecord(newRecord);
                _resultSetIndex++;
                if (this._resultSetIndex == this._resultSetSize)
                {
                    searchObject.WriteIsCompleted(true);
                }
            }
        }

        /// <summary>
        /// Turns the search tolerance into an absolute m/z width. Five ppm at a precursor of 500
        /// gives 0.0025, and 5 mmu gives 0.005. Other modes pass the tolerance through unchanged,
        /// and a ppm tolerance with precursor 0 gives 0.
        /// </summary>
        private double CalculateRenriNorAccuracyFactor(SearchFilterParameter parameters)
        {
            if (parameters.SearchToleranceMode == ToleranceMode.Ppm)
            {
                return (parameters.SearchTolerance * parameters.PrecursorPeak) * 1e-6;
            }
            else if (parameters.SearchToleranceMode == ToleranceMode.Mmu)
            {
                return parameters.SearchTolerance * 1e-3;
            }

            return parameters.SearchTolerance;
        }

        /// <summary>
        /// Same conversion as above, using PrecursorMass as the reference mass for ppm.
        /// </summary>
        private double CalculateRenriNorAccuracyFactor(SearchParameters parameters)
        {
            if(parameters.SearchToleranceMode == ToleranceMode.Ppm)
            {
                return (parameters.SearchTolerance * parameters.PrecursorMass) * 1e-6;
            }
            else if (parameters.SearchToleranceMode == ToleranceMode.Mmu)
            {
                return parameters.SearchTolerance * 1e-3;
            }

            return parameters.SearchTolerance;
        }


        /// <summary>
        /// Rescores database candidates against the query in two passes. A sequential pass sets
        /// each spectrum's Result from the correlation score, scaled so the query against itself
        /// scores 100. A parallel pass sets the high-resolution scores and keeps only spectra with
        /// a positive score. Each compound then takes the highest score of its kept spectra, and
        /// the stored masses and intensities are restored. The query spectrum must have at least
        /// one peak, since Max throws on an empty sequence.
        /// </summary>
        private List<HmaDatabaseRecord> CalculateScores(HmaDatabaseRecord queryRecord, SearchFilterParameter parameters, SearchDirection direction, List<HmaDatabaseRecord> listCandidates)
        {
            var matchRecords = new ConcurrentBag<HmaDatabaseRecord>();
            var backupMassAndIntensities = new Dictionary<int, object>();

            var tempQueryScanPolarity = GetPolarity(parameters.Polarity);
            var inputData = queryRecord.SpectrumData[0];
            var maximumIntensity = inputData.blobIntensity.Max();

            // Precursor removal zeroes entries in the query record's own arrays, so queryRecord is
            // changed by this call.
            if (parameters.RemovePrecursorIon && parameters.PrecursorPeak > 0)
            {
                this.RemovePrecursorIonFromScan(inputData, parameters.PrecursorPeak, PrecursorTolerance);
            }

            var tempQueryData = this.CreateScanFromRecord(queryRecord, inputData, maximumIntensity, true);
            // The normalized query intensities are saved so reverse scoring can reset the query
            // scan before each library spectrum.
            var scanData = new double[inputData.blobIntensity.Length];
            tempQueryData.CentroidScan.Intensities.CopyTo(scanData, 0);
            // Scoring the query against itself gives the full-match score used to scale every
            // result to 100.
            var maximumScore = _correlationAlgorithm.CalculateScore(tempQueryData, tempQueryData, queryRecord.PeakMassZ, null, parameters.ForwardSearch);
            for (var recordIndex = 0; recordIndex < listCandidates.Count; recordIndex++)
            {
                var tempQueryScan = this.CreateScanFromRecord(queryRecord, inputData, maximumIntensity, true);
                var tempLibraryRecord = listCandidates[recordIndex];

                for (var spectrumIndex = 0; spectrumIndex < tempLibraryRecord.SpectrumData.Count; spectrumIndex++)
                {
                    var library = tempLibraryRecord.SpectrumData[spectrumIndex];
                    var blobMass = new double[library.blobMass.Length];
                    library.blobMass.CopyTo(blobMass, 0);
                    var blobIntensity = new double[library.blobIntensity.Length];
                    library.blobIntensity.CopyTo(blobIntensity, 0);
                    var massAndIntensites = new List<object>();
                    massAndIntensites.Add(blobMass);
                    massAndIntensites.Add(blobIntensity);
                    // The arrays are copied before any precursor removal or NaN zeroing, so their
                    // original values can be written back at the end. Dictionary.Add throws if two
                    // candidate spectra share a SpectrumID.
                    backupMassAndIntensities.Add(library.SpectrumID, massAndIntensites);
                    // The library spectrum's own maximum is used here. An empty spectrum
                    // gets 0, and CreateScanFromRecord then returns null for it, so it is skipped.
                    var libraryMaximumIntensity = library.blobIntensity.Any() ? library.blobIntensity.Max() : 0;
                    if (parameters.RemovePrecursorIon && parameters.PrecursorPeak > 0)
                    {
                        RemovePrecursorIonFromScan(library, parameters.PrecursorPeak, PrecursorTolerance);
                    }

                    var libraryScan = CreateScanFromRecord(tempLibraryRecord, library, libraryMaximumIntensity, true);
                    string tempLibraryScanPolarity = GetPolarityFromString(library.ScanFilter, library.Polarity);
                    if (libraryScan == null || tempQueryScanPolarity != tempLibraryScanPolarity)
                    {
                        continue;
                    }

                    // CorrelationScore, WeightedDotProductScore, PearsonCorrelationScore and
                    // SpearmanCorrelationScore count only when they are the exact selection. The
                    // four bit tests count when that flag is set among others.
                    if (parameters.SelectedAlgorithm == SearchAlgorithm.CorrelationScore ||
                        (parameters.SelectedAlgorithm & SearchAlgorithm.EuclideanDistanceScore) == SearchAlgorithm.EuclideanDistanceScore ||
                        (parameters.SelectedAlgorithm & SearchAlgorithm.CosineCorrelationScore) == SearchAlgorithm.CosineCorrelationScore ||
                        (parameters.SelectedAlgorithm & SearchAlgorithm.WeightedCosineCorrelationScore) == SearchAlgorithm.WeightedCosineCorrelationScore ||
                        (parameters.SelectedAlgorithm & SearchAlgorithm.CosineCorrelationScoreWithDelta) == SearchAlgorithm.CosineCorrelationScoreWithDelta ||
                        parameters.SelectedAlgorithm == SearchAlgorithm.WeightedDotProductScore ||
                        parameters.SelectedAlgorithm == SearchAlgorithm.PearsonCorrelationScore ||
                        parameters.SelectedAlgorithm == SearchAlgorithm.SpearmanCorrelationScore)
                    {
                        bool[] matchFlags = new bool[parameters.NumberOfPeaksToUse];
                        if (direction == SearchDirection.Forward)
                        {
                            // Forward scoring follows the query's top peaks. Reverse scoring first
                            // resets the query intensities and then follows the library spectrum's
                            // top peaks.
                            library.Result = _correlationAlgorithm.CalculateScore(tempQueryScan, libraryScan, queryRecord.PeakMassZ, matchFlags, parameters.ForwardSearch);
                        }
                        else
                        {
                            scanData.CopyTo(tempQueryScan.CentroidScan.Intensities, 0);
                            library.Result = _correlationAlgorithm.CalculateScore(tempQueryScan, libraryScan, library.blobTopPeak, matchFlags, parameters.ForwardSearch);
                        }

                        // Scaling example: raw 0.6 against a full-match score of 0.8 gives 75. The
                        // cap keeps any result at or below 100.
                        if (maximumScore > 0)
                        {
                            library.Result = (100 * library.Result) / maximumScore;
                        }
                        library.Result = Math.Min(library.Result, 100);
                    }
                }

            }

            // The high-resolution pass runs each candidate on its own thread, each with its own
            // RenriNorScoreAlgorithm. The shared _renriNorAlgorithm field is not touched here.
            Parallel.For(0, listCandidates.Count, i =>
            {
                var scan = CreateScanFromRecord(queryRecord, inputData, maximumIntensity, true);
                RenriNorScoreAlgorithm renriNorAlgorithm = new RenriNorScoreAlgorithm();
                renriNorAlgorithm.SetInputSpectrum(scan, inputData.blobAccuracy, false);
                renriNorAlgorithm.IntensityThreshold = parameters.IntensityThreshold;
                renriNorAlgorithm.UseAutomaticIntensityThresholdFilter = parameters.UseAutomaticIntensityThresholdFilter;
                renriNorAlgorithm.UseAutomaticFragmentTolerance = parameters.UseAutomaticFragmentTolerance;
                renriNorAlgorithm.AccuracyFactor = CalculateRenriNorAccuracyFactor(parameters);
                renriNorAlgorithm.SelectedAlgorithm = parameters.SelectedAlgorithm;
                // Half of 10 ppm of the precursor, or of the last preferred query mass when there
                // is no precursor: 500 gives 0.0025. Reverse mode uses it as the matching window.
                var accuracyFactor = (parameters.PrecursorPeak > 0 ? parameters.PrecursorPeak : scan.PreferredMasses[scan.PreferredMasses.Length - 1]) * 10.0 * 1e-6 / 2.0;

                var libraryRecord = listCandidates[i];
                // Matching spectra go into a new record that carries only identifiers and
                // descriptive fields, so the candidate records themselves are not collected into
                // the results.
                var outLibraryRecord = new HmaDatabaseRecord();
                outLibraryRecord.CompoundId = libraryRecord.CompoundId;
                outLibraryRecord.Compound = libraryRecord.Compound;
                outLibraryRecord.Structure = libraryRecord.Structure;
                outLibraryRecord.CompoundClass = libraryRecord.CompoundClass;
                outLibraryRecord.Formula = libraryRecord.Formula;
                outLibraryRecord.CasId = libraryRecord.CasId;
                outLibraryRecord.PeptideSequence = libraryRecord.PeptideSequence;
                outLibraryRecord.ChemSpiderId = libraryRecord.ChemSpiderId;
                outLibraryRecord.KEGGId = libraryRecord.KEGGId;
                outLibraryRecord.PubChemId = libraryRecord.PubChemId;
                outLibraryRecord.mzCloudId = libraryRecord.mzCloudId;
                for (var spectrumIndex = 0; spectrumIndex < libraryRecord.SpectrumData.Count; spectrumIndex++)
                {
                    var spectrum = libraryRecord.SpectrumData[spectrumIndex];
                    var spectrumMaximumIntensity = spectrum.blobIntensity.Any() ? spectrum.blobIntensity.Max() : 0;
                    if (parameters.RemovePrecursorIon && parameters.PrecursorPeak > 0)
                    {
                        this.RemovePrecursorIonFromScan(spectrum, parameters.PrecursorPeak, PrecursorTolerance);
                    }

                    var libraryScan = this.CreateScanFromRecord(libraryRecord, spectrum, spectrumMaximumIntensity, true);
                    string tempLibraryScanPolarity = GetPolarityFromString(spectrum.ScanFilter, spectrum.Polarity);
                    if (libraryScan == null || tempQueryScanPolarity != tempLibraryScanPolarity)
                    {
                        continue;
                    }

                    if (parameters.SelectedAlgorithm == SearchAlgorithm.CorrelationScore ||
                        (parameters.SelectedAlgorithm & SearchAlgorithm.EuclideanDistanceScore) == SearchAlgorithm.EuclideanDistanceScore ||
                        (parameters.SelectedAlgorithm & SearchAlgorithm.CosineCorrelationScore) == SearchAlgorithm.CosineCorrelationScore ||
                        (parameters.SelectedAlgorithm & SearchAlgorithm.WeightedCosineCorrelationScore) == SearchAlgorithm.WeightedCosineCorrelationScore ||
                        (parameters.SelectedAlgorithm & SearchAlgorithm.CosineCorrelationScoreWithDelta) == SearchAlgorithm.CosineCorrelationScoreWithDelta ||
                        parameters.SelectedAlgorithm == SearchAlgorithm.WeightedDotProductScore ||
                        parameters.SelectedAlgorithm == SearchAlgorithm.PearsonCorrelationScore ||
                        parameters.SelectedAlgorithm == SearchAlgorithm.SpearmanCorrelationScore)
                    {
                        // In reverse mode the query is reset, query peaks absent from the library
                        // spectrum are zeroed, and a library spectrum with no shared peak is
                        // skipped. The filtered query is then set as the algorithm's input.
                        if (direction != SearchDirection.Forward)
                        {
                            scanData.CopyTo(scan.CentroidScan.Intensities, 0);
                            if (!FilterLibraryDataFromInputSpectra(scan, libraryScan, accuracyFactor))
                            {
                                continue;
                            }

                            renriNorAlgorithm.SetInputSpectrum(scan, inputData.blobAccuracy, true);
                        }
                    }

                    var renriNorScore = renriNorAlgorithm.CalculateScore(libraryScan, spectrum.blobAccuracy);
                    spectrum.HighResScore = renriNorScore.HighResScore;
                    spectrum.NistScore = renriNorScore.NistScore;
                    spectrum.OptDpScore = renriNorScore.OptDpScore;
                    if (queryRecord.SpectrumData.Any() && spectrum.Precusormass != 0 && queryRecord.SpectrumData[0].Precusormass != 0)
                    {
                        // Relative precursor difference in ppm. A library precursor of 500.0025
                        // against a query precursor of 500 gives 5. It is set only when both
                        // precursors are non-zero.
                        spectrum.DeltaMass = ((spectrum.Precusormass - queryRecord.SpectrumData[0].Precusormass) / queryRecord.SpectrumData[0].Precusormass) * 1000000;
                    }

                    // A spectrum stays in the results if any of its four scores is positive,
                    // including a correlation Result from the first pass.
                    if (spectrum.HighResScore > 0 || spectrum.NistScore > 0 || spectrum.OptDpScore > 0 || spectrum.Result > 0)
                    {
                        outLibraryRecord.SpectrumData.Add(spectrum);
                    }
                }

                if (outLibraryRecord.SpectrumData.Count > 0)
                {
                    matchRecords.Add(outLibraryRecord);
                }
            });

            Parallel.ForEach(matchRecords, compound =>
            {
                // Compound-level scores are the best of its kept spectra. Spectra scoring NIST 60
                // and 80 give the compound 80.
                compound.NistScore = compound.SpectrumData.Select(c => c.NistScore).Max();
                compound.HighResScore = compound.SpectrumData.Select(c => c.HighResScore).Max();
                compound.OptDpScore = compound.SpectrumData.Select(c => c.OptDpScore).Max();
                compound.Result = compound.SpectrumData.Select(c => c.Result).Max();
                Parallel.ForEach(compound.SpectrumData, spectrum =>
                {
                    if (backupMassAndIntensities.ContainsKey(spectrum.SpectrumID))
                    {
                        var value = backupMassAndIntensities[spectrum.SpectrumID] as List<object>;
                        double[] blobMass = value[0] as double[];
                        double[] blobIntensity = value[1] as double[];
                        // Copying into the existing arrays undoes precursor removal and NaN
                        // zeroing on the spectra the candidates still reference.
                        blobMass.CopyTo(spectrum.blobMass, 0);
                        blobIntensity.CopyTo(spectrum.blobIntensity, 0);
                    }
                });
            });

            // Score sorts by Result, OpenSearch by OptDpScore and NIST by NistScore. Compound and
            // MasslistMatch sort by name and formula in descending order. Every other type,
            // including HighFreq, sorts by HighResScore, all from highest to lowest.
            if (parameters.SortTypeValue == SortType.Score)
            {
                return matchRecords.ToList().OrderByDescending(item => item.Result).ToList();
            }
            else if (parameters.SortTypeValue == SortType.OpenSearch)
            {
                return matchRecords.ToList().OrderByDescending(item => item.OptDpScore).ToList();
            }
            else if (parameters.SortTypeValue == SortType.NIST)
            {
                return matchRecords.ToList().OrderByDescending(item => item.NistScore).ToList();
            }
            else if (parameters.SortTypeValue == SortType.Compound)
            {
                return matchRecords.ToList().OrderByDescending(item => item.Compound).ToList();
            }
            else if (parameters.SortTypeValue == SortType.MasslistMatch)
            {
                return matchRecords.ToList().OrderByDescending(item => item.Formula).ToList();
            }
            else
            {
                return matchRecords.ToList().OrderByDescending(item => item.HighResScore).ToList();
            }
        }

        /// <summary>
        /// Same two-pass scoring as the record overload, with two differences. A query scan not
        /// marked as preferring centroids gives an empty list, and the query polarity is read from
        /// the scan's filter text. Output records carry only the compound id, name, structure,
        /// class, formula, CAS id and peptide sequence.
        /// </summary>
        private List<HmaDatabaseRecord> CalculateScores(Scan queryScan, HmaDatabaseRecord queryRecord, SearchParameters parameters, SearchDirection direction, List<HmaDatabaseRecord> listCandidates)
        {
            var matchRecords = new ConcurrentBag<HmaDatabaseRecord>();

            var backupMassAndIntensities = new Dictionary<int, object>();

            if (!queryScan.PreferCentroids)
            {
                return new List<HmaDatabaseRecord>();
            }

            // A filter without a "+ " or "- " gives a single space, and then only library spectra
            // with no detectable polarity can match.
            var tempQueryScanPolarity = GetPolarityFromString(queryScan.ScanStatistics.ScanType);
            var inputData = queryRecord.SpectrumData[0];
            var maximumIntensity = inputData.blobIntensity.Max();

            if (parameters.RemovePrecursorIon && parameters.PrecursorMass > 0)
            {
                this.RemovePrecursorIonFromScan(inputData, parameters.PrecursorMass, PrecursorTolerance);
            }

            var tempQueryData = this.CreateScanFromRecord(queryRecord, inputData, maximumIntensity, true);
            var scanData = new double[inputData.blobIntensity.Length];
            tempQueryData.CentroidScan.Intensities.CopyTo(scanData, 0);
            var maximumScore = _correlationAlgorithm.CalculateScore(tempQueryData, tempQueryData, queryRecord.PeakMassZ, null, parameters.ForwardSearch);
            for (var recordIndex = 0; recordIndex < listCandidates.Count; recordIndex++)
            {
                var tempQueryScan = this.CreateScanFromRecord(queryRecord, inputData, maximumIntensity, true);
                var tempLibraryRecord = listCandidates[recordIndex];

                for (var spectrumIndex = 0; spectrumIndex < tempLibraryRecord.SpectrumData.Count; spectrumIndex++)
                {
                    var library = tempLibraryRecord.SpectrumData[spectrumIndex];
                    var blobMass = new double[library.blobMass.Length];
                    library.blobMass.CopyTo(blobMass, 0);
                    var blobIntensity = new double[library.blobIntensity.Length];
                    library.blobIntensity.CopyTo(blobIntensity, 0);
                    var massAndIntensites = new List<object>();
                    massAndIntensites.Add(blobMass);
                    massAndIntensites.Add(blobIntensity);
                    // Backed up before any change to the spectrum. A repeated SpectrumID among the
                    // candidates makes Add throw.
                    backupMassAndIntensities.Add(library.SpectrumID, massAndIntensites);
                    var libraryMaximumIntensity = library.blobIntensity.Any() ? library.blobIntensity.Max() : 0;
                    if (parameters.RemovePrecursorIon && parameters.PrecursorMass > 0)
                    {
                        RemovePrecursorIonFromScan(library, parameters.PrecursorMass, PrecursorTolerance);
                    }

                    var libraryScan = CreateScanFromRecord(tempLibraryRecord, library, libraryMaximumIntensity, true);
                    string tempLibraryScanPolarity = GetPolarityFromString(library.ScanFilter, library.Polarity);
                    if (libraryScan == null || tempQueryScanPolarity != tempLibraryScanPolarity)
                    {
                        continue;
                    }

                    if (parameters.SelectedAlgorithm == SearchAlgorithm.CorrelationScore ||
                        (parameters.SelectedAlgorithm & SearchAlgorithm.EuclideanDistanceScore) == SearchAlgorithm.EuclideanDistanceScore ||
                        (parameters.SelectedAlgorithm & SearchAlgorithm.CosineCorrelationScore) == SearchAlgorithm.CosineCorrelationScore ||
                        (parameters.SelectedAlgorithm & SearchAlgorithm.WeightedCosineCorrelationScore) == SearchAlgorithm.WeightedCosineCorrelationScore ||
                        (parameters.SelectedAlgorithm & SearchAlgorithm.CosineCorrelationScoreWithDelta) == SearchAlgorithm.CosineCorrelationScoreWithDelta ||
                        parameters.SelectedAlgorithm == SearchAlgorithm.WeightedDotProductScore ||
                        parameters.SelectedAlgorithm == SearchAlgorithm.PearsonCorrelationScore ||
                        parameters.SelectedAlgorithm == SearchAlgorithm.SpearmanCorrelationScore)
                    {
                        bool[] matchFlags = new bool[parameters.NumberOfPeaksToUse];
                        if (direction == SearchDirection.Forward)
                        {
                            library.Result = _correlationAlgorithm.CalculateScore(tempQueryScan, libraryScan, queryRecord.PeakMassZ, matchFlags, parameters.ForwardSearch);
                        }
                        else
                        {
                            scanData.CopyTo(tempQueryScan.CentroidScan.Intensities, 0);
                            library.Result = _correlationAlgorithm.CalculateScore(tempQueryScan, libraryScan, library.blobTopPeak, matchFlags, parameters.ForwardSearch);
                        }

                        if (maximumScore > 0)
                        {
                            library.Result = (100 * library.Result) / maximumScore;
                        }
                        // Results are scaled to the query's full-match score and capped at 100, as
                        // in the record overload.
                        library.Result = Math.Min(library.Result, 100);
                    }
                }
            }

            // Each candidate is scored in parallel with a private RenriNorScoreAlgorithm and a
            // private query scan, because the reverse path rewrites the scan intensities.
            Parallel.For(0, listCandidates.Count, i =>
            {
                var scan = CreateScanFromRecord(queryRecord, inputData, maximumIntensity, true);
                RenriNorScoreAlgorithm renriNorAlgorithm = new RenriNorScoreAlgorithm();
                renriNorAlgorithm.SetInputSpectrum(scan, inputData.blobAccuracy, false);
                renriNorAlgorithm.IntensityThreshold = parameters.IntensityThreshold;
                renriNorAlgorithm.UseAutomaticIntensityThresholdFilter = parameters.UseAutomaticIntensityThresholdFilter;
                renriNorAlgorithm.UseAutomaticFragmentTolerance = parameters.UseAutomaticFragmentTolerance;
                renriNorAlgorithm.AccuracyFactor = this.CalculateRenriNorAccuracyFactor(parameters);
                renriNorAlgorithm.SelectedAlgorithm = parameters.SelectedAlgorithm;
                // The matching window is half of 10 ppm of PrecursorMass, or of the last preferred
                // query mass when PrecursorMass is not positive.
                var accuracyFactor = (parameters.PrecursorMass > 0 ? parameters.PrecursorMass : scan.PreferredMasses[scan.PreferredMasses.Length - 1]) * 10.0 * 1e-6 / 2.0;

                var libraryRecord = listCandidates[i];
                var outLibraryRecord = new HmaDatabaseRecord();
                outLibraryRecord.CompoundId = libraryRecord.CompoundId;
                outLibraryRecord.Compound = libraryRecord.Compound;
                outLibraryRecord.Structure = libraryRecord.Structure;
                outLibraryRecord.CompoundClass = libraryRecord.CompoundClass;
                outLibraryRecord.Formula = libraryRecord.Formula;
                outLibraryRecord.CasId = libraryRecord.CasId;
                outLibraryRecord.PeptideSequence = libraryRecord.PeptideSequence;
                for (var spectrumIndex = 0; spectrumIndex < libraryRecord.SpectrumData.Count; spectrumIndex++)
                {
                    var spectrum = libraryRecord.SpectrumData[spectrumIndex];
                    var spectrumMaximumIntensity = spectrum.blobIntensity.Any() ? spectrum.blobIntensity.Max() : 0;
                    if (parameters.RemovePrecursorIon && parameters.PrecursorMass > 0)
                    {
                        this.RemovePrecursorIonFromScan(spectrum, parameters.PrecursorMass, PrecursorTolerance);
                    }

                    var libraryScan = this.CreateScanFromRecord(libraryRecord, spectrum, spectrumMaximumIntensity, true);
                    string tempLibraryScanPolarity = GetPolarityFromString(spectrum.ScanFilter, spectrum.Polarity);
                    if (libraryScan == null || tempQueryScanPolarity != tempLibraryScanPolarity)
                    {
                        continue;
                    }

                    if (parameters.SelectedAlgorithm == SearchAlgorithm.CorrelationScore ||
                        (parameters.SelectedAlgorithm & SearchAlgorithm.EuclideanDistanceScore) == SearchAlgorithm.EuclideanDistanceScore ||
                        (parameters.SelectedAlgorithm & SearchAlgorithm.CosineCorrelationScore) == SearchAlgorithm.CosineCorrelationScore ||
                        (parameters.SelectedAlgorithm & SearchAlgorithm.WeightedCosineCorrelationScore) == SearchAlgorithm.WeightedCosineCorrelationScore ||
                        (parameters.SelectedAlgorithm & SearchAlgorithm.CosineCorrelationScoreWithDelta) == SearchAlgorithm.CosineCorrelationScoreWithDelta ||
                        parameters.SelectedAlgorithm == SearchAlgorithm.WeightedDotProductScore ||
                        parameters.SelectedAlgorithm == SearchAlgorithm.PearsonCorrelationScore ||
                        parameters.SelectedAlgorithm == SearchAlgorithm.SpearmanCorrelationScore)
                    {
                        if (direction != SearchDirection.Forward)
                        {
                            scanData.CopyTo(scan.CentroidScan.Intensities, 0);
                            if (!FilterLibraryDataFromInputSpectra(scan, libraryScan, accuracyFactor))
                            {
                                continue;
                            }

                            renriNorAlgorithm.SetInputSpectrum(scan, inputData.blobAccuracy, true);
                        }
                    }

                    var renriNorScore = renriNorAlgorithm.CalculateScore(libraryScan, spectrum.blobAccuracy);
                    spectrum.HighResScore = renriNorScore.HighResScore;
                    spectrum.NistScore = renriNorScore.NistScore;
                    spectrum.OptDpScore = renriNorScore.OptDpScore;
                    if (queryRecord.SpectrumData.Any() && spectrum.Precusormass != 0 && queryRecord.SpectrumData[0].Precusormass != 0)
                    {
                        spectrum.DeltaMass = ((spectrum.Precusormass - queryRecord.SpectrumData[0].Precusormass) / queryRecord.SpectrumData[0].Precusormass) * 1000000;
                    }

                    if (spectrum.HighResScore > 0 || spectrum.NistScore > 0 || spectrum.OptDpScore > 0 || spectrum.Result > 0)
                    {
                        outLibraryRecord.SpectrumData.Add(spectrum);
                    }
                }

                if (outLibraryRecord.SpectrumData.Count > 0)
                {
                    matchRecords.Add(outLibraryRecord);
                }
            });

            Parallel.ForEach(matchRecords, compound =>
            {
                compound.NistScore = compound.SpectrumData.Select(c => c.NistScore).Max();
                compound.HighResScore = compound.SpectrumData.Select(c => c.HighResScore).Max();
                compound.OptDpScore = compound.SpectrumData.Select(c => c.OptDpScore).Max();
                compound.Result = compound.SpectrumData.Select(c => c.Result).Max();
                Parallel.ForEach(compound.SpectrumData, spectrum =>
                {
                    if (backupMassAndIntensities.ContainsKey(spectrum.SpectrumID))
                    {
                        var value = backupMassAndIntensities[spectrum.SpectrumID] as List<object>;
                        double[] blobMass = value[0] as double[];
                        double[] blobIntensity = value[1] as double[];
                        blobMass.CopyTo(spectrum.blobMass, 0);
                        blobIntensity.CopyTo(spectrum.blobIntensity, 0);
                    }
                });
            });

            if (parameters.SortTypeValue == SortType.Score)
            {
                return matchRecords.ToList().OrderByDescending(item => item.Result).ToList();
            }
            else if (parameters.SortTypeValue == SortType.OpenSearch)
            {
                return matchRecords.ToList().OrderByDescending(item => item.OptDpScore).ToList();
            }
            else if (parameters.SortTypeValue == SortType.NIST)
            {
                return matchRecords.ToList().OrderByDescending(item => item.NistScore).ToList();
            }
            else if (parameters.SortTypeValue == SortType.Compound)
            {
                return matchRecords.ToList().OrderByDescending(item => item.Compound).ToList();
            }
            else if (parameters.SortTypeValue == SortType.MasslistMatch)
            {
                return matchRecords.ToList().OrderByDescending(item => item.Formula).ToList();
            }
            else
            {
                return matchRecords.ToList().OrderByDescending(item => item.HighResScore).ToList();
            }
        }

        /// <summary>
        /// Applies a per-instrument minimum to the computed mmu accuracy. Analyzer types other than
        /// Orbitrap, TQMS and IonTrap come back unchanged. Each branch first works out the ion
        /// count as intensity times ionTime, raised to at least 1.
        /// </summary>
        private double CompareMAToTables(double massAccyMMU, double massAccyPPM, double preferredMass, double preferredIntensity,
                                              AccuracyCalculationParameters accuracyCalculationParamters)
        {
            var massAccyCalculated = massAccyMMU;
            if (accuracyCalculationParamters.InstrumentAnalyzerType == MassAnalyserType.Orbitrap)
            {
                double minMMU = 0;
                double peakMass = preferredMass;
                double peakIntensity = preferredIntensity;
                double accyMMU = massAccyMMU;
                double accyPPM = massAccyPPM;
                double prodAS = peakIntensity * this.ionTime;
                if (prodAS < 1)
                {
                    prodAS = 1;
                }

                // For Orbitrap, the minimum starts at 5 for masses below 125.1. It then gains 5, 4
                // or 3 as the ion count falls below 11, below 101, or is higher.
                if (peakMass < 125.1)
                {
                    minMMU += 5;
                }

                if (prodAS < 11)
                {
                    minMMU += 5;
                }
                else if (prodAS < 101)
                {
                    minMMU += 4;
                }
                else
                {
                    minMMU += 3;
                }

                var minPPM = minMMU * peakMass / 1000;
                if (accyPPM < minMMU)
                {
                    massAccyMMU = minPPM;
                }
            }

            if (accuracyCalculationParamters.InstrumentAnalyzerType == MassAnalyserType.TQMS)
            {
                double minMMU = 0;
                double peakMass = preferredMass;
                double peakIntensity = preferredIntensity;
                double accyMMU = massAccyMMU;
                double prodAS = peakIntensity * this.ionTime;
                if (prodAS < 1)
                {
                    prodAS = 1;
                }

                // The TQMS floor is 100 mmu for counts of 100 or more, 200 above 10, and 300 at 10
                // or less. A computed 40 mmu with a count of 50 becomes 200.
                if (prodAS >= 100)
                {
                    minMMU = 100;
                }
                else if (prodAS > 10 && prodAS < 100)
                {
                    minMMU = 200;
                }
                else if (prodAS <= 10)
                {
                    minMMU = 300;
                }

                var minPPM = (minMMU * 1000) / peakMass;
                if (accyMMU < minMMU)
                {
                    massAccyMMU = minMMU;
                }
            }

            if (accuracyCalculationParamters.InstrumentAnalyzerType == MassAnalyserType.IonTrap)
            {
                double minMMU = 0;
                double peakMass = preferredMass;
                double peakIntensity = preferredIntensity;
                double accyMMU = massAccyMMU;
                double prodAS = peakIntensity * this.ionTime;
                if (prodAS < 1)
                {
                    prodAS = 1;
                }

                // Ion-trap floors depend on both the count band and the scan type read from the
                // filter text. Zoom and UltraZoom scans get lower floors than Normal and Enhanced
                // ones. Unknown types use the Normal values.
                var scanType = this.GetIonTrapScanType(accuracyCalculationParamters);
                if (prodAS >= 100)
                {
                    switch (scanType)
                    {
                        case TrapScanType.Normal:
                            minMMU = 100;
                            break;
                        case TrapScanType.Enhanced:
                            minMMU = 100;
                            break;
                        case TrapScanType.Zoom:
                            minMMU = 50;
                            break;
                        case TrapScanType.UltraZoom:
                            minMMU = 50;
                            break;
                        default:
                            minMMU = 100;
                            break;
                    }
                }
                else if (prodAS > 10 && prodAS < 100)
                {
                    switch (scanType)
                    {
                        case TrapScanType.Normal:
                            minMMU = 300;
                            break;
                        case TrapScanType.Enhanced:
                            minMMU = 150;
                            break;
                        case TrapScanType.Zoom:
                            minMMU = 87;
                            break;
                        case TrapScanType.UltraZoom:
                            minMMU = 60;
                            break;
                        default:
                            minMMU = 300;
                            break;
                    }
                }
                else if (prodAS <= 10)
                {
                    switch (scanType)
                    {
                        case TrapScanType.Normal:
                            minMMU = 500;
                            break;
                        case TrapScanType.Enhanced:
                            minMMU = 200;
                            break;
                        case TrapScanType.Zoom:
                            minMMU = 125;
                            break;
                        case TrapScanType.UltraZoom:
                            minMMU = 70;
                            break;
                        default:
                            minMMU = 500;
                            break;
                    }
                }

                var minPPM = (minMMU * 1000) / peakMass;
                if (accyMMU < minMMU)
                {
                    massAccyMMU = minMMU;
                }
            }

            return massAccyMMU;
        }

        private double ComputeMass(string formula)
        {
            // An empty formula gives mass 0 without running a simulation. A null formula throws.
            if (formula.Length == 0)
            {
                return 0;
            }

            // Simulates the isotope pattern of the neutral formula at charge 0 with Gaussian-fit
            // centroiding and returns the simulation's LargestIsotopeMass.
            var simulation = new Simulation();
            simulation.CentroidAlgorithm = CentroidAlgorithm.GaussianFit;
            simulation.Charge = 0;
            simulation.FormulaToSimulate = formula;
            simulation.Simulate();
            return simulation.LargestIsotopeMass;
        }

        private bool GetFillOrDwellTime(AccuracyCalculationParameters accuracyCalculationParamters)
        {
            // Returns false only when there are no trailer values. Headings are matched to values
            // by index, so the headings list must be at least as long as the values list.
            if (accuracyCalculationParamters.TrailerValues.Count < 1)
            {
                return false;
            }

            if (accuracyCalculationParamters.InstrumentAnalyzerType == MassAnalyserType.Orbitrap ||
                accuracyCalculationParamters.InstrumentAnalyzerType == MassAnalyserType.IonTrap)
            {
                for (var i = 0; i < accuracyCalculationParamters.TrailerValues.Count; i++)
                {
                    string heading = accuracyCalculationParamters.TrailerHeadings[i];
                    string value = accuracyCalculationParamters.TrailerValues[i];
                    // The first heading containing this text, in any letter case, is used. Its
                    // value is parsed with the current culture and converted from milliseconds, so
                    // "25" becomes 0.025 seconds.
                    if (heading.ToLower().Contains("ion injection time"))
                    {
                        this.ionTime = Convert.ToDouble(value) / 1000d; // milliseconds to seconds
                        break;
                    }
                }            
            }
            else if (accuracyCalculationParamters.InstrumentAnalyzerType == MassAnalyserType.TQMS)
            {
                double lowMass = accuracyCalculationParamters.LowMass;
                double highMass = accuracyCalculationParamters.HighMass;
                double elapsedScanTime = 0;
                for (var i = 0; i < accuracyCalculationParamters.TrailerValues.Count; i++)
                {
                    string heading = accuracyCalculationParamters.TrailerHeadings[i];
                    string value = accuracyCalculationParamters.TrailerValues[i];
                    if (heading.ToLower().Contains("elapsed scan time"))
                    {
                        elapsedScanTime = Convert.ToDouble(value);
                        break;
                    }
                }

                // An elapsed time below 0.00001 is replaced by 1. The time is then spread over the
                // mass span: 0.5 over 100 to 600 gives 0.001.
                if (elapsedScanTime < 0.00001)
                {
                    elapsedScanTime = 1;
                }
                this.ionTime = elapsedScanTime / (highMass - lowMass);
            }

            return true;
        }

        private List<HmaDatabaseRecord> GetHierarchicalDataBasedOnScore(double cutOff, SortType sortType)
        {
            // Works on whatever results the last search left. An empty result set gives null
            // before any cutoff is applied.
            var dataBaseRecordList = this.GetMatches();
            if (dataBaseRecordList.Count > 0)
            {
                return ApplyScoreCutoffBasedOnScoreSelection(dataBaseRecordList, cutOff, sortType);
            }

            return null;
        }

        private TrapScanType GetIonTrapScanType(AccuracyCalculationParameters accuracyCalculationParamters)
        {
            if (accuracyCalculationParamters.InstrumentAnalyzerType != MassAnalyserType.IonTrap)
            {
                return TrapScanType.NotIonTrap;
            }

            var filter = accuracyCalculationParamters.ScanFilter;
            // The letters must stand alone between spaces, and the checks run in order. A filter
            // with both " e " and " z " is treated as Enhanced. " z " counts as UltraZoom only
            // when " u " is also present.
            if (filter.ToLower().Contains(" e "))
            {
                return TrapScanType.Enhanced;
            }
            else if (filter.ToLower().Contains(" z ") && filter.ToLower().Contains(" u "))
            {
                return TrapScanType.UltraZoom;
            }
            else if (filter.ToLower().Contains(" z "))
            {
                return TrapScanType.Zoom;
            }
            else
            {
                return TrapScanType.Normal;
            }
        }

        /// <summary>
        /// Builds the query record from plain peak lists, without opening any file. Polarity comes
        /// from the filter parameters and the precursor from PrecursorPeak. Any exception returns
        /// the record as built so far.
        /// </summary>
        private HmaDatabaseRecord GetSpectrumAsRecord(LibrarySearchParameter librarySearchParameter, int verison = 4)
        {
            // Create HmaDatabaseRecord with Topmass count is equal to the peaksToUse
            var record = new HmaDatabaseRecord(librarySearchParameter.SearchFilterParameter.NumberOfPeaksToUse);
            try
            {
                ConstructSpectrumRecord(ref record, librarySearchParameter.QueryScan.PreferredMasses,
                                               librarySearchParameter.QueryScan.PreferredIntensities,
                                               librarySearchParameter.SearchFilterParameter.Accuracy, librarySearchParameter.SearchFilterParameter.NumberOfPeaksToUse);
                var newSpectrum = record.SpectrumData[0];
                newSpectrum.Polarity = GetPolarity(librarySearchParameter.SearchFilterParameter.Polarity);
                newSpectrum.Version = verison;
                newSpectrum.Precusormass = librarySearchParameter.SearchFilterParameter.PrecursorPeak;
                record.SpectrumData[0] = newSpectrum;
            }
            catch (Exception)
            {
                return record;
            }

            return record;
        }

        /// <summary>
        /// Writes one batch. Entries that fail IsValid, or whose scan cannot be read, are skipped
        /// without a progress report or a status. Each remaining entry is reported, turned into a
        /// record with a computed neutral mass and adjusted precursor, buffered, and written with
        /// duplicates allowed.
        /// </summary>
        private void ImportEntriesToDataBase(List<ImportEntry> listEntries, IRawDataService rawDataService)
        {            
            LibrarySearchObject.ClearResults();
            foreach (var entry in listEntries)
            {
                if (!entry.IsValid())
                {
                    continue;
                }

                List<double> listAccuracy = new List<double>();
                double precursorMass;
                string polarity;
                var returnScan = OpenDataFileAndGetScan(entry, listAccuracy, rawDataService, out precursorMass, out polarity);
                if (returnScan == null)
                {
                    continue;
                }

                if (_progressEvents != null)
                {
                    _progressEvents.Entry = _importEntriesCount;
                    ProgressOnImport(this, _progressEvents);
                }

                var dataBaseVersion = GetDatabaseVersion();
                var record = GetSpectrumAsRecord(returnScan, entry.RawFilename, _numberOfPeaksToCorrelate, listAccuracy, rawDataService, dataBaseVersion, false, null, false);
                double mass = this.ComputeMass(entry.Formula);
                // A whole-number precursor is snapped to the neutral mass, or to that mass plus or
                // minus the fixed offset, when one of them rounds to it.
                precursorMass = CheckPrecursorMass(mass, precursorMass);
                // The legacy layout takes polarity from the scan definition, while the newer
                // layout takes it from the entry.
                if (dataBaseVersion < 4)
                {
                    record.SpectrumHeader.SourceName = entry.RawFilename;
                    record.CasId = entry.CASId;
                    record.Compound = entry.CompoundName;
                    record.Formula = entry.Formula;
                    record.NeutralMass = mass;
                    record.SpectrumHeader.Comment = string.Empty;
                    record.SpectrumHeader.OperatorName = this.Operator;
                    record.PeptideSequence = string.Empty;
                    record.PrecursorMassZ = precursorMass;
                    record.ScanFilter = returnScan.ScanType;
                    record.SpectrumHeader.Species = string.Empty;
                    record.SpectrumHeader.Polarity = polarity;
                }
                else
                {
                    var newSpectrum = record.SpectrumData[0];
                    record.CasId = entry.CASId;
                    record.Compound = entry.CompoundName;
                    record.CompoundClass = entry.CompoundClass;
                    record.Formula = entry.Formula;
                    record.KEGGId = entry.KeggId;
                    record.PubChemId = entry.PubChemId;
                    record.PeptideSequence = string.Empty;
                    record.InChiKey = entry.InChiKey;
                    record.SmilesDescription = entry.SmilesDescription;
                    record.Curator = entry.Curator;
                    record.CurationType = entry.CurationType;

                    newSpectrum.RawFileURL = entry.RawFilename;
                    newSpectrum.Neutralmass = mass;
                    newSpectrum.InstrumentOperator = this.Operator;
                    newSpectrum.Precusormass = precursorMass;
                    newSpectrum.ScanFilter = returnScan.ScanType;
                    newSpectrum.RT = entry.RT;
                    newSpectrum.CollisionEnergy = entry.CollisionEnergy.ToString("F1");
                    newSpectrum.Polarity = entry.Polarity;
                    newSpectrum.FragmentationMode = entry.FragmentationMode;
                    newSpectrum.IonizationMode = entry.IonizationMode;
                    newSpectrum.MassAnalyzer = entry.MassAnalyzer;
                    newSpectrum.InstrumentName = entry.InstrumentName;
                    newSpectrum.Accession = entry.Accession;
                    newSpectrum.Curator = entry.Curator;
                    newSpectrum.CurationType = entry.CurationType;
                    newSpectrum.PrecursorIonType = entry.PrecursorIonType;
                    record.SpectrumData[0] = newSpectrum;
                }

                LibrarySearchObject.AddRecordToResults(record);
                _importEntriesCount++;

            }

            // Check if records are empty
            if (LibrarySearchObject.GetAllResults().Count > 0)
            {
                CreateDatabaseFromResultSet(Filename);
                // A full collection, waiting for it to finish, runs after each batch that wrote
                // records.
                GC.Collect();
                GC.GetTotalMemory(true);
            }
        }

        /// <summary>
        /// An entry needs a compound name, a formula, accuracy values and an input scan. Precursor
        /// mass is not checked here, though failure statuses report it.
        /// </summary>
        private bool IsValidImportEntry(ImportEntry entry)
        {
            if ((string.IsNullOrEmpty(entry.CompoundName) ||
                string.IsNullOrEmpty(entry.Formula) ||
                entry.Accuracy == null) ||
                (entry.InputScan == null))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A record needs a compound name, accuracy values and masses. Formula is not required
        /// here, though failure statuses report whether it is present.
        /// </summary>
        private bool IsValidImportEntry(HmaDatabaseRecord record)
        {
            if ((string.IsNullOrEmpty(record.Compound)) ||
                 record.Accuracy == null || 
                 record.Masses == null)
            {
                return false;
            }
            return true;
        }

        #endregion
    }
}

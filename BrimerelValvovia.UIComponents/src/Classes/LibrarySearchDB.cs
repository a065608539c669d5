using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.CommonCore.PlotCore;
using BrimerelValvovia.LibrarySearch;
using BrimerelValvovia.LibrarySearch.SearchAlgorithms;
using BrimerelValvovia.LibrarySearch.SearchCore;
using BrimerelValvovia.SharedServices.Interfaces;
using BrimerelValvovia.UIComponents.Properties;

namespace BrimerelValvovia.UIComponents.Classes
{
    /// <summary>
    /// Wraps one SpectralLibrary for the curation views. Paging (Limit, Offset), the library totals
    /// and Version are static, so every instance shares them and the last search or open sets them
    /// for all.
    /// </summary>
    public class LibrarySearchDB
    {
        private SpectralLibrary _spectralLibrary;

        ///<summary>
        /// Constant value "None".
        ///</summary>
        private const string None = "None";

        ///<summary>
        /// Constant value "H".
        ///</summary>
        private const string H = "H";

        ///<summary>
        /// Constant value "NH4".
        ///</summary>
        private const string NH4 = "NH4";

        ///<summary>
        /// Constant value "Na".
        ///</summary>
        private const string Na = "Na";

        ///<summary>
        /// Constant value "K".
        ///</summary>
        private const string K = "K";

        ///<summary>
        /// Constant value "CH3COO".
        ///</summary>
        private const string CH3COO = "CH3COO";

        ///<summary>
        /// Constant value "HCOO".
        ///</summary>
        private const string HCOO = "HCOO";

        /// <summary>
        /// Constant for Formula column
        /// </summary>
        internal const string FormulaColumn = "Formula";

        /// <summary>
        /// Constant for Precursor column
        /// </summary>
        internal const string PrecursorColumn = "Precursor m/z";

        /// <summary>
        /// Constant for Compound
        /// </summary>
        internal const string Compound = "Compound";

        /// <summary>
        /// Constant for Compound Class column
        /// </summary>
        internal const string CompoundClass = "Compound Class";

        /// <summary>
        /// Constant for Da
        /// </summary>
        internal const string Dalton = "Da";

        /// <summary>
        /// Constant for amu
        /// </summary>
        internal const string AMU = "amu";

        /// <summary>
        /// Constant for mmu
        /// </summary>
        internal const string MMU = "mmu";

        /// <summary>
        /// Constant for ppm
        /// </summary>
        internal const string PPM = "ppm";

        /// <summary>
        /// Constant for Precursor Mass Range
        /// </summary>
        internal const string PrecursorMassRange = "Precursor mass range";

        /// <summary>
        /// Constant for ScanFilter
        /// </summary>
        internal const string FilterColumn = "Scan Filter";

        /// <summary>
        /// Constant value "Peptide Sequence".
        /// </summary>
        internal const string SequenceColumn = "Peptide Sequence";

        /// <summary>
        /// Constant for Retention Time
        /// </summary>
        internal const string RetentionTime = "Retention Time";

        /// <summary>
        /// Constant for Retention Time Range
        /// </summary>
        internal const string RetentionTimeRange = "Retention time range";

        /// <summary>
        /// Constant for Fragmentation Mode
        /// </summary>
        internal const string FragmentationMode = "Fragmentation Mode";

        /// <summary>
        /// Constant for Curated Spectra
        /// </summary>
        internal const string CuratedSpectra = "Curation Type";

        /// <summary>
        /// Constant for Collision Energy
        /// </summary>
        internal const string CollisionEnergy = "Collision Energy";

        /// <summary>
        /// Gets or sets the number of records to fetch.
        /// </summary>
        public static int Limit { get; set; }

        /// <summary>
        /// Gets offset for the current page.
        /// </summary>
        public static int Offset { get; set; }

        /// <summary>
        /// Total Compound count from library file
        /// </summary>
        public static int TotalCompound { get; set; }

        /// <summary>
        /// Total Spectra count from library file
        /// </summary>
        public static int TotalSpectra { get; set; }

        /// <summary>
        /// Gets name of maintenance fields.
        /// </summary>
        public static string[] MaintenanceFields
        {
            get
            {
                List<string> fields = new List<string>()
                                      {
                                          CollisionEnergy,
                                          Compound,
                                          CompoundClass,
                                          CuratedSpectra,
                                          FormulaColumn,
                                          FragmentationMode,
                                          SequenceColumn,
                                          PrecursorColumn,
                                          PrecursorMassRange,
                                          RetentionTime,
                                          RetentionTimeRange,
                                          FilterColumn
                                      };

                return fields.ToArray();
            }
        }

        /// <summary>
        /// Gets search parameter related to adduct fields.
        /// </summary>
        public static string[] AdductFields
        {
            get
            {
                return new[]
                           {
                               H,
                               NH4,
                               Na,
                               K,
                               CH3COO,
                               HCOO,
                               None
                           };
            }
        }

        /// <summary>
        /// Gets liist of tolerance types.
        /// </summary>
        public static IList<string> ToleranceTypeValues
        {
            get
            {
                return new List<string> { AMU, MMU, PPM };
            }
        }

        /// <summary>
        /// Gets fields on which search can be done.
        /// </summary>
        public static string[] SearchFields
        {
            get
            {
                return new[]
                           {
                               CollisionEnergy,
                               Compound,
                               CompoundClass,
                               CuratedSpectra,
                               FormulaColumn,
                               FragmentationMode,
                               SequenceColumn,
                               PrecursorColumn,
                               PrecursorMassRange,
                               RetentionTime,
                               RetentionTimeRange,
                               FilterColumn
                           };

            }
        }

        /// <summary>
        /// Gets or sets database version.
        /// </summary>
        public static int Version { get; set; }

        /// <summary>
        /// Gets or sets database entries count.
        /// </summary>
        public int DatabaseEntriesCount { get; set; }

        /// <summary>
        /// Gets or sets input scan.
        /// </summary>
        public Scan InputScan { get; set; }

        /// <summary>
        /// Gets a value indicating whether database is read only or editable.
        /// </summary>
        public bool ReadOnly { get; private set; }

        /// <summary>
        /// Gets error string pertaining to database
        /// </summary>
        public string ErrorString
        {
            get
            {
                return _spectralLibrary.LibrarySearchObject.GetLastErrorString();
            }
        }

        /// <summary>
        /// Gets or sets decision parameter considered while putting threholded spectra.
        /// </summary>
        public HmaDatabaseRecord ScratchRecord { get; set; }

        /// <summary>
        /// Gets or sets intensity threshold related to RenriNorIntensity.
        /// </summary>
        public double IntensityThreshold { get; set; }

        /// <summary>
        /// Gets database user access.
        /// </summary>
        public string UserAccess { get; private set; }
        #region SearchInternal
        public LibrarySearchDB()
        {
            _spectralLibrary = new SpectralLibrary();
        }

        /// <summary>
        /// Initializes a new instance of the LibrarySearchDB class for the given library file.
        /// </summary>
        /// <param name="libraryFile">Spectral Library Filename</param>
        public LibrarySearchDB(string libraryFile)
            : this()
        {
            _spectralLibrary = new SpectralLibrary(libraryFile);
            _spectralLibrary.UseIntensities = true;
            Version = _spectralLibrary.GetDatabaseVersion();
            ReadOnly = _spectralLibrary.GetDatabaseReadOnly();
            UserAccess = _spectralLibrary.GetUserAccess();
        }
        #endregion
        #region Private methods
        /// <summary>
        /// The cut-off is inclusive, and the results are ordered from best to worst score.
        /// </summary>
        private static List<HmaDatabaseRecord> ApplyScoreCutoff(List<HmaDatabaseRecord> dataBaseRecordList, int cutOff)
        {
            return (from c in dataBaseRecordList
                    where c.HighResScore >= cutOff
                    orderby c.HighResScore descending
                    select c).ToList();
        }

        /// <summary>
        /// Filters and orders by the score matching sortType, keeping the cut-off inclusive. An
        /// unlisted sort type returns null rather than an empty list.
        /// </summary>
        private static List<HmaDatabaseRecord> ApplyScoreCutoffBasedOnScoreSelection(List<HmaDatabaseRecord> dataBaseRecordList, int cutOff, SortType sortType)
        {
            switch (sortType)
            {
                case SortType.Optdp:
                    return (from c in dataBaseRecordList
                            where c.HighResScore >= cutOff
                            orderby c.HighResScore descending
                            select c).ToList();
                case SortType.Nist:
                    return (from c in dataBaseRecordList
                            where c.NistScore >= cutOff
                            orderby c.NistScore descending
                            select c).ToList();
                case SortType.Frag:
                    return (from c in dataBaseRecordList
                            where c.OptDpScore >= cutOff
                            orderby c.OptDpScore descending
                            select c).ToList();
                default:
                    return null;

            }
        }

        /// <summary>
        /// Function to convert MSPeaks to scaled MSPeaks using max intensity in the scan.
        /// </summary>
        /// <param name="inputMass">Input mass values.</param>
        /// <param name="inputIntensity">Input intensity values.</param>
        /// <param name="scaleTo100">Input intensity value to scale to.</param>
        /// <returns>Returns scaled peaks.</returns>
        private static List<BrimerelValvovia.LibrarySearch.MSPeak> ConvertToScaledMsPeaks(double[] inputMass, double[] inputIntensity, double scaleTo100)
        {
            // Scales intensities so the base peak becomes 100. For example, a base peak of 2000
            // gives a factor of 0.05, so a peak of 500 becomes 25. A zero base peak leaves the
            // intensities unscaled. inputMass and inputIntensity must have the same length, or
            // indexing throws.
            double scaleFactor = scaleTo100 == 0 ? 1.0F : 100.0F / scaleTo100;
            List<BrimerelValvovia.LibrarySearch.MSPeak> newPeakList = new List<BrimerelValvovia.LibrarySearch.MSPeak>();
            for (int i = 0; i < inputMass.Length; i++)
            {
                BrimerelValvovia.LibrarySearch.MSPeak peak = new BrimerelValvovia.LibrarySearch.MSPeak
                                                         {
                                                             Mass = inputMass[i],
                                                             Intensity = inputIntensity[i] * scaleFactor
                                                         };
                newPeakList.Add(peak);
            }

            return newPeakList;
        }

        /// <summary>
        /// Does the sequential search with the search key
        /// </summary>
        /// <param name="searcher">Search Interface with which to search</param>
        /// <returns>True if it worked</returns>
        private static bool DoSequentialSearchWithSearchKey(IHmaDbSearchInterface searcher)
        {
            // Version 4 and later libraries are walked by index, and older ones by record. The
            // walk starts at key 0 and uses 10 peaks.
            var key = Version >= 4 ? SearchKey.SequentialIndex : SearchKey.SequentialRecord;
            return DoSearchWithSearchKey(searcher, key, 0, SearchDirection.Forward, 10);
        }

        ///<summary>
        ///</summary>
        ///<param name="searcher">Search Interface with which to search</param>
        ///<param name="key">The key on which to serch</param>
        ///<param name="numericKey">The value of key on which to search</param>
        ///<param name="direction">The direction forwards or backwards</param>
        ///<param name="peaksToUse">The number of peaks to use</param>
        ///<returns>true if no problem</returns>
        private static bool DoSearchWithSearchKey(IHmaDbSearchInterface searcher, SearchKey key,
            double numericKey, SearchDirection direction, int peaksToUse)
        {
            HmaSearchParameters searchParameters = searcher.GetSearchParameters();
            searchParameters.SearchKey = key;
            searchParameters.Direction = direction;
            searchParameters.NumberOfPeaksToUse = peaksToUse;
            if (key == SearchKey.SequentialRecord || key == SearchKey.SequentialIndex)
            {
                // Sequential keys are searched as a primary-key range from numericKey up to
                // 10,000,000. Keys beyond that upper bound are not returned.
                searchParameters.PrimaryKeyStart = (ulong)numericKey;
                searchParameters.PrimaryKeyEnd = 10000000ul;
            }
            else
            {
                searchParameters.SearchValue = numericKey;
            }

            // For version 4 and later, every keyed search refreshes the shared totals from the
            // database.
            if (Version >= 4)
            {
                // Spectrum number
                TotalSpectra = (searcher as HmaDbLibrarySearch).MaxSpectrumNumber(searchParameters.DatabaseName);
                TotalCompound = (searcher as HmaDbLibrarySearch).MaxCompoundNumber(searchParameters.DatabaseName);
            }

            return DoSearchWithParameters(searcher, searchParameters);
        }

        /// <summary>
        /// Does search in H Optimized code
        /// </summary>
        /// <param name="searcher">Search Interface with which to search</param>
        /// <param name="searchParameters">search parameter containing field and commands</param>
        /// <returns>The search results are stored in the Search Interface</returns>
        public static bool DoSearchWithParameters(IHmaDbSearchInterface searcher, HmaSearchParameters searchParameters)
        {
            HmaDbLibrarySearch search = searcher as HmaDbLibrarySearch;
            if (search == null)
            {
                return false;
            }

            // Paging comes from the static Limit and Offset, so callers must set them before
            // searching.
            searchParameters.Offset = Offset;
            searchParameters.Limit = Limit;

            return search.ConstructKeyAndSearchDatabase(searchParameters);
        }

        /// <summary>
        /// Does search in H Optimized code
        /// </summary>
        /// <param name="dataBaseName">Name of hmadatabase on which search should be done</param>
        /// <param name="searcher">Search Interface with which to search</param>
        /// <param name="numberOfPeaksToUse">Number of peaks to use for score calculation</param>
        /// <param name="filters">Filters which need to apply to get records</param>
        /// <returns>The search results are stored in the Search Interface</returns>
        public static bool DoSearchWithParameters(string dataBaseName,IHmaDbSearchInterface searcher, int numberOfPeaksToUse, Filters filters)
        {
            HmaDbLibrarySearch search = searcher as HmaDbLibrarySearch;
            if (search == null)
            {
                return false;
            }
            // This overload passes paging straight through instead of writing it into the search
            // parameters.
            return search.SearchDataBaseWithParameters(dataBaseName, numberOfPeaksToUse, filters,Limit,Offset);
        }

        /// <summary>
        /// Performs the secondary search procedure.
        /// </summary>
        /// <returns>The state of the search operation.</returns>
        private bool DoSearchSequential()
        {
            IHmaDbSearchInterface searcher = _spectralLibrary.LibrarySearchObject;
            bool result = DoSequentialSearchWithSearchKey(searcher);
            if (result)
            {
                SpectralLibrary.SetAllResultsToOne(searcher.GetAllResults());
            }
            return result;
        }

        /// <summary>
        /// finds record count matching with provided search criteria.
        /// </summary>
        /// <param name="databaseName">library fileName</param>
        /// <param name="type">criteria type i.e, max,min or non</param>
        /// <param name="parameter">parameter for database</param>
        /// <param name="table">table of library to search</param>
        /// <param name="lowMass">lowMass value of Precursor Mass Range</param>
        /// <param name="highMass">High Value of Precursor Mass Range </param>
        /// <param name="selectedCompoundClasses">Selected compound class of library</param>
        /// <param name="selectedFragmentationMode">selected fragmentation mode of library</param>
        /// <param name="minVal">minimum value of Precursor Mass Range</param>
        /// <param name="maxVal">maximum value of Precursor Mass Range</param>
        /// <param name="selectedCuratedSpectrum">selected curated spectrum of library</param>
        /// <returns></returns>
        public int FindRecordCount(string databaseName, string type, string parameter, string table, double lowMass = 0,
            double highMass = 0, object selectedCompoundClasses = null, object selectedFragmentationMode = null,
            double minVal = 0, double maxVal = 0, object selectedCuratedSpectrum = null)
        {
            return (_spectralLibrary.LibrarySearchObject as HmaDbLibrarySearch).FindRecordCount(databaseName, type,
                parameter, table, lowMass, highMass, selectedCompoundClasses, selectedFragmentationMode, minVal,
                maxVal, selectedCuratedSpectrum);
        }

        /// <summary>
        /// finds spectrum count matching with provided search criteria.
        /// </summary>
        /// <param name="databaseName">library fileName</param>
        /// <param name="type">criteria type i.e, max,min or non</param>
        /// <param name="parameter">parameter for database</param>
        /// <param name="table">table of library to search</param>
        /// <param name="lowMass">lowMass value of Precursor Mass Range</param>
        /// <param name="highMass">High Value of Precursor Mass Range </param>
        /// <param name="selectedCompoundClasses">Selected compound class of library</param>
        /// <param name="selectedFragmentationMode">selected fragmentation mode of library</param>
        /// <param name="minVal">minimum value of Precursor Mass Range</param>
        /// <param name="maxVal">maximum value of Precursor Mass Range</param>
        /// <param name="selectedCuratedSpectrum">selected curated spectrum of library</param>
        /// <returns>Spectrum count existing in library</returns>
        public int FindSpectrumCount(string databaseName, string type, string parameter, string table, double lowMass = 0,
            double highMass = 0, object selectedCompoundClasses = null, object selectedFragmentationMode = null,
            double minVal = 0, double maxVal = 0, object selectedCuratedSpectrum = null)
        {
            return (_spectralLibrary.LibrarySearchObject as HmaDbLibrarySearch).FindSpectraCount(databaseName, type,
                parameter, table, lowMass, highMass, selectedCompoundClasses, selectedFragmentationMode, minVal,
                maxVal, selectedCuratedSpectrum);
        }

        /// <summary>
        /// finds spectrum count matching with provided search criteria.
        /// </summary>
        /// <param name="database">library fileName</param>
        /// <param name="isCompoundCount">is compound count</param>
        /// <param name="isCompoundTable">weather the table is compound table of not</param>
        /// <param name="filters">filters to apply during search</param>
        /// <returns>Spectrum count existing in library</returns>
        public int FindCompoundSpectraCount(string database, bool isCompoundCount,bool isCompoundTable, Filters filters)
        {
            return (_spectralLibrary.LibrarySearchObject as HmaDbLibrarySearch).FindCompoundSpectraCountWithParameters(database,
                isCompoundCount, isCompoundTable, filters);
        }

        /// <summary>
        /// Copy spectrum record from selected spectra.
        /// </summary>
        /// <param name="recordToSave">record to save</param>
        /// <param name="selectedSpectrum">selected spectrum</param>
        /// <param name="keepOriginalValues">parameter to decide weather to keep orignal value or not </param>
        private HmaDatabaseRecord CopySpectrum(HmaDatabaseRecord recordToSave, HmaDatabaseRecord selectedSpectrum, bool keepOriginalValues)
        {
            // Below version 4 the peaks live in flat fields on the record. From version 4 they
            // live in the first SpectrumData entry, which must exist on both records. Peak arrays
            // are copied element by element into new arrays, so the two records do not share them.
            if (Version < 4)
            {
                recordToSave.PeakMassZ = selectedSpectrum.PeakMassZ;
                recordToSave.Rt = selectedSpectrum.Rt;
                recordToSave.ScanFilter = selectedSpectrum.ScanFilter;
                recordToSave.SpectralDataPoints = selectedSpectrum.SpectralDataPoints;
                recordToSave.SpectrumHeader.NumberOfMassZPeaks = selectedSpectrum.SpectralDataPoints.Length;
                recordToSave.SpectrumHeader.IntensityThreshold = selectedSpectrum.SpectrumHeader.IntensityThreshold;
                recordToSave.SpectrumHeader.ScanNumber = selectedSpectrum.SpectrumHeader.ScanNumber;
                recordToSave.SpectrumHeader.MaxIntensity = selectedSpectrum.SpectrumHeader.MaxIntensity;
                recordToSave.SpectrumHeader.MassResolution = selectedSpectrum.SpectrumHeader.MassResolution;
                recordToSave.SpectrumHeader.BasePeakNoise = selectedSpectrum.SpectrumHeader.BasePeakNoise;
                recordToSave.SpectrumHeader.BasePeakResolution = selectedSpectrum.SpectrumHeader.BasePeakResolution;
                recordToSave.SpectrumHeader.LowMass = selectedSpectrum.SpectrumHeader.LowMass;
                recordToSave.SpectrumHeader.HighMass = selectedSpectrum.SpectrumHeader.HighMass;
                recordToSave.SpectrumHeader.Polarity = selectedSpectrum.SpectrumHeader.Polarity;

                int numberOfMasses = selectedSpectrum.Masses.Length;
                recordToSave.Flags = new byte[numberOfMasses];
                recordToSave.Masses = new double[numberOfMasses];
                recordToSave.Intensities = new double[numberOfMasses];
                for (int i = 0; i < numberOfMasses; i++)
                {
                    recordToSave.Flags[i] = selectedSpectrum.Flags[i];
                    recordToSave.Masses[i] = selectedSpectrum.Masses[i];
                    recordToSave.Intensities[i] = selectedSpectrum.Intensities[i];
                }
                if (keepOriginalValues)
                {
                    recordToSave.CasId = selectedSpectrum.CasId;
                    recordToSave.Compound = Resources.DefaultCompoundName;
                    recordToSave.Formula = selectedSpectrum.Formula;
                    recordToSave.SpectrumHeader.Comment = selectedSpectrum.SpectrumHeader.Comment;
                    recordToSave.PeptideSequence = selectedSpectrum.PeptideSequence;
                    recordToSave.SpectrumHeader.Species = selectedSpectrum.SpectrumHeader.Species;
                }
            }
            else
            {
                HmaSpectrumData savedData = recordToSave.SpectrumData[0];
                HmaSpectrumData data = selectedSpectrum.SpectrumData[0];
                savedData.RT = data.RT;
                savedData.ScanFilter = data.ScanFilter;
                savedData.Scannumber = data.Scannumber;
                savedData.MaxIntensity = data.MaxIntensity;
                savedData.Polarity = data.Polarity;

                int numberOfMasses = data.blobMass.Length;
                savedData.blobAccuracy = new double[data.blobAccuracy.Length];
                savedData.blobFlags = new byte[numberOfMasses];
                savedData.blobMass = new double[numberOfMasses];
                savedData.blobIntensity = new double[numberOfMasses];
                savedData.blobResolution = new double[numberOfMasses];
                savedData.blobNoises = new double[numberOfMasses];
                for (int i = 0; i < numberOfMasses; i++)
                {
                    savedData.blobFlags[i] = data.blobFlags[i];
                    savedData.blobFlags[i] = data.blobFlags[i];
                    savedData.blobMass[i] = data.blobMass[i];
                    savedData.blobIntensity[i] = data.blobIntensity[i];
                    savedData.blobResolution[i] = data.blobResolution[i];
                    savedData.blobNoises[i] = data.blobNoises[i];
                }
                savedData.blobAccuracy = data.blobAccuracy;
                // The top peaks are replaced only when the source has any. Otherwise the target
                // keeps the top peaks it already had.
                if (selectedSpectrum.PeakMassZ.Length != 0)
                {
                    savedData.blobTopPeak = new double[selectedSpectrum.PeakMassZ.Length];
                    for (int i = 0; i < selectedSpectrum.PeakMassZ.Length; i++)
                    {
                        savedData.blobTopPeak[i] = selectedSpectrum.PeakMassZ[i];
                    }
                }

                if (keepOriginalValues)
                {
                    recordToSave.CasId = selectedSpectrum.CasId;
                    recordToSave.Compound = Resources.DefaultCompoundName;
                    recordToSave.Formula = selectedSpectrum.Formula;
                    recordToSave.PeptideSequence = selectedSpectrum.PeptideSequence;
                }
                // The spectrum data is assigned back to the list, so the write also holds if
                // HmaSpectrumData is a value type.
                recordToSave.SpectrumData[0] = savedData;
            }
            return recordToSave;
        }

        private Scan CreateScanFromLibraryRecord(HmaSpectrumData spectrum)
        {
            // Returns null for a spectrum without masses. CreateDifferenceScan relies on this null
            // to skip empty library spectra.
            if (spectrum.blobMass.Length == 0)
            {
                return null;
            }

            Scan retScan = new Scan();
            retScan.CentroidScan = new CentroidStream();
            retScan.SegmentedScan = new SegmentedScan();

            if (spectrum.blobMass.Length != 0)
            {
                int total = spectrum.blobMass.Length;
                retScan.CentroidScan.Length = total;
                retScan.CentroidScan.Intensities = new double[total];
                retScan.CentroidScan.Masses = new double[total];
                retScan.CentroidScan.Noises = new double[total];
                retScan.CentroidScan.Resolutions = new double[total];

                for (int j = 0; j < total; j++)
                {
                    retScan.CentroidScan.Intensities[j] = spectrum.blobIntensity[j];
                    retScan.CentroidScan.Masses[j] = spectrum.blobMass[j];
                    // Library spectra store no noise or resolution, so both are zeroed for each
                    // centroid.
                    retScan.CentroidScan.Noises[j] = 0;
                    retScan.CentroidScan.Resolutions[j] = 0;
                }
            }

            return retScan;
        }

        /// <summary>
        /// Get spectral library.
        /// </summary>
        /// <returns>Spectral Library.</returns>
        public SpectralLibrary GetSpectralLibrary()
        {
            return _spectralLibrary;
        }

        /// <summary>
        /// Converts a library entry from one version of the file format to another.
        /// </summary>
        public void ConvertLibrary()
        {
            _spectralLibrary.ConvertLibrary();
        }

        /// <summary>
        /// Get database records.
        /// </summary>
        /// <param name="filename">file name of library.</param>
        /// <param name="limit">number of records to fetch</param>
        /// <param name="offset">offset from which records to fetch</param>
        /// <returns>Observable collection of database records.</returns>
        public ObservableCollection<HmaDatabaseRecord> FetchAllEntriesFromDatabase(string filename, int limit, int offset)
        {
            Limit = limit;
            Offset = offset;

            ScratchRecord = null;

            if (_spectralLibrary == null)
            {
                _spectralLibrary = new SpectralLibrary(filename);
            }

            // ReadSpectrum is turned on only when the sequential walk succeeded.
            _spectralLibrary.LibrarySearchObject.GetSearchParameters().ReadSpectrum = DoSearchSequential();

            // The matches are copied into a new collection before ClearResults, so the returned
            // entries remain after the library's list is cleared.
            ObservableCollection<HmaDatabaseRecord> databaseEntries = new ObservableCollection<HmaDatabaseRecord>(_spectralLibrary.GetMatches());

            // DatabaseEntriesCount is only updated for a non-empty page. An empty page leaves the
            // previous count in place.
            if (databaseEntries != null && databaseEntries.Count > 0)
            {
                DatabaseEntriesCount = databaseEntries.Count;
            }

            _spectralLibrary.LibrarySearchObject.ClearResults();
            // Forces a full collection after large result pages so memory is released before the
            // next page is read.
            GC.Collect();
            GC.GetTotalMemory(true);
            return databaseEntries;
        }

        /// <summary>
        /// Gets the maintenance entries from database.
        /// </summary>
        /// <param name="filename">File name of database.</param>
        /// <returns>returns maintenance entries.</returns>
        public ObservableCollection<HmaDataBaseMaintenanceRecord> FetchAllMaintenanceEntriesFromDatabase(string filename)
        {
            // Opens a new SpectralLibrary for filename, which replaces the one this instance used
            // before.
            _spectralLibrary = new SpectralLibrary(filename);
            ObservableCollection<HmaDataBaseMaintenanceRecord> databaseEntries = null;
            List<HmaDataBaseMaintenanceRecord> results = _spectralLibrary.GetAllMaintenanceRecords(filename);

            // Returns null, not an empty collection, when the file has no maintenance records.
            if (results != null && results.Count > 0)
            {
                databaseEntries = new ObservableCollection<HmaDataBaseMaintenanceRecord>(results);
            }
            GC.Collect();
            GC.GetTotalMemory(true);
            return databaseEntries;
        }

        ///<summary>
        /// Function to do Search.
        ///</summary>
        ///<param name="key">Key On Which search should be done.</param>
        ///<param name="field">Value of key on which search should be done.</param>
        ///<param name="command">Command line search condition.</param>
        ///<param name="lowMass">Low mass.</param>
        ///<param name="highMass">High mass.</param>
        ///<param name="selectedCompoundClasses">Selected compound classes.</param>
        ///<param name="selectedFragmentationMode">Selected fragmentation mode.</param>
        ///<param name="minValue">Min value of precursor mass.</param>
        ///<param name="maxValue">Max value of precursor mass.</param>
        ///<param name="selectedCuratedSpectra">Curated spectra.</param>
        ///<returns>Returns true if search is succesful.</returns>
        private bool DoSearchInternal(SearchKey key, string field, string command, double lowMass = 0, double highMass = 0,
            object selectedCompoundClasses = null, object selectedFragmentationMode = null, double minValue = 0, double maxValue = 0,
            object selectedCuratedSpectra = null)
        {
            IHmaDbSearchInterface searcher = _spectralLibrary.LibrarySearchObject;
            bool result;

            try
            {
                // A keyword search passes the command string. Every other key passes the field
                // value together with the range and list filters.
                if (key == SearchKey.KeywordSearch)
                {
                    result = DoSearchWithSearchKey(searcher, key, command, SearchDirection.Forward, 10);
                }
                else
                {
                    result = DoSearchWithSearchKey(searcher, key, field, SearchDirection.Forward, 10, lowMass, highMass,
                        selectedCompoundClasses, selectedFragmentationMode, minValue, maxValue, selectedCuratedSpectra);
                }

                if (result)
                {
                    SpectralLibrary.SetAllResultsToOne(searcher.GetAllResults());
                }
            }
            catch (Exception)
            {
                return false;
            }

            return result;
        }

        /// <summary>
        /// Function to do search.
        /// </summary>
        /// <param name="dataBaseName">Name of hmadatabase on which search should be done</param>
        /// <param name="numberOfPeaksToUse">Number of peaks to use for score calculation</param>
        /// <param name="limit">number of records to fetch</param>
        /// <param name="offset">offset from which records to fetch</param>
        /// <param name="filters">filter to use for searching</param>
        /// <returns>Returns true if successful.</returns>
        public bool DoSearch(string dataBaseName, int numberOfPeaksToUse, int limit,int offset,Filters filters)
        {
            IHmaDbSearchInterface searcher = _spectralLibrary.LibrarySearchObject;
            bool result;

            try
            {
                Limit = limit;
                Offset = offset;

                result = DoSearchWithParameters(dataBaseName, searcher, numberOfPeaksToUse, filters);

                if (result)
                {
                    SpectralLibrary.SetAllResultsToOne(searcher.GetAllResults());
                }
            }
            catch (Exception)
            {
                return false;
            }
            // Memory is reclaimed only on the path that did not throw.
            GC.Collect();
            GC.GetTotalMemory(true);
            return result;
        }

        /// <summary>
        /// Does the previously-defined search procedure using the search key argument.
        /// </summary>
        ///<param name="searcher">Search Interface with which to search</param>
        /// <param name="searchKey">The key on which to search.</param>
        /// <param name="searchItem">The search string with which to search</param>
        /// <param name="direction">The direction in which to search.</param>
        /// <param name="peaksToUse">The number of peaks to use in the search.</param>
        /// <param name="lowMass">Low Mass</param>
        /// <param name="highMass">High Mass</param>
        /// <param name="selectedCompoundClasses"> selected compound classes.</param>
        /// <param name="selectedFragmentationMode">Selected fragmentation mode</param>
        /// <param name="minValue">Min value for search</param>
        /// <param name="maxValue">Max value for search</param>
        /// <param name="selectedCuratedSpectra">Selected curated spectra</param>
        /// <returns>The state of the search operation.</returns>
        public bool DoSearchWithSearchKey(IHmaDbSearchInterface searcher, SearchKey searchKey,
            string searchItem, SearchDirection direction, int peaksToUse, double lowMass = 0,
            double highMass = 0, object selectedCompoundClasses = null, object selectedFragmentationMode = null,
            double minValue = 0, double maxValue = 0, object selectedCuratedSpectra = null)
        {
            HmaSearchParameters searchParameters = searcher.GetSearchParameters();
            searchParameters.SearchKey = searchKey;
            searchParameters.SearchString = searchItem;
            searchParameters.Direction = direction;
            searchParameters.NumberOfPeaksToUse = peaksToUse;
            searchParameters.LowMass = lowMass;
            searchParameters.HighMass = highMass;
            searchParameters.SelectedCompoundClasses = selectedCompoundClasses;
            searchParameters.SelectedFrgamentationMode = selectedFragmentationMode;
            searchParameters.MinValue = minValue;
            searchParameters.MaxValue = maxValue;
            searchParameters.SelectedCuratedSpectrum = selectedCuratedSpectra;

            return DoSearchWithParameters(searcher, searchParameters);
        }

        /// <summary>
        /// Gets the costum record list based on score.
        /// </summary>
        /// <param name="cutOff">cut off for score.</param>
        /// <param name="sortType">soty type ie Nist,Optdp,Frag</param>
        /// <returns>returns list of records satsifying the score conditions.</returns>
        public List<HmaDatabaseRecord> GetHierarchicalDataBasedOnScore(int cutOff, SortType sortType)
        {
            List<HmaDatabaseRecord> hmaLibrarySearchList = _spectralLibrary.GetMatches();
            
            // Returns null when there are no matches. A list is returned only when at least one
            // match exists, even if the cut-off then leaves it empty.
            if (hmaLibrarySearchList.Count > 0)
            {
                return ApplyScoreCutoffBasedOnScoreSelection(hmaLibrarySearchList, cutOff, sortType);
            }

            return null;
        }

        /// <summary>
        /// Gets the custom list based on cutoff.
        /// </summary>
        /// <param name="cutOff">Cut Off for score.</param>
        /// <returns>Returns list of entries based on cutoff.</returns>
        public List<HmaDatabaseRecord> GetHierarchicalData(int cutOff)
        {
            List<HmaDatabaseRecord> hmaLibrarySearchList = _spectralLibrary.GetMatches();

            if (hmaLibrarySearchList.Count > 0)
            {
                return ApplyScoreCutoff(hmaLibrarySearchList, cutOff);
            }

            return null;
        }

        /// <summary>
        /// Fetches the library results.
        /// </summary>
        /// <returns>Library search results stored in observable collection.</returns>
        public ObservableCollection<HmaDatabaseRecord> FetchFindXamGrid()
        {
            ObservableCollection<HmaDatabaseRecord> hmaLibrarySearchCollection = new ObservableCollection<HmaDatabaseRecord>(_spectralLibrary.GetMatches());
            // The library's match list is cleared after it is copied, so a second call returns an
            // empty collection.
            _spectralLibrary.GetMatches().Clear();
            return hmaLibrarySearchCollection;
        }

        /// <summary>
        /// Creates the scan of difference between library.
        /// </summary>
        /// <param name="spectrum">Target spectrum</param>
        /// <param name="massTolerance">tolerance</param>
        /// <returns>returns difference between library spectra and current scan.</returns>
        public GraphicsScan CreateDifferenceScan(HmaSpectrumData spectrum, double massTolerance)
        {
            // A difference is possible only after a search has set InputScan.
            if (InputScan == null)
            {
                return null;
            }

            // Centroid data is preferred, so the measured scan is compared peak against peak.
            InputScan.PreferCentroids = true;
            Scan scan = CreateScanFromLibraryRecord(spectrum);
            if (scan == null)
            {
                return null;
            }
            CentroidStream centroidScan = scan.CentroidScan;

            // Both peak lists are scaled to a base peak of 100 before subtracting. The difference
            // therefore compares relative intensities, not raw counts from two instruments.
            var orgPeakList = ConvertToScaledMsPeaks(InputScan.PreferredMasses, InputScan.PreferredIntensities, InputScan.PreferredBasePeakIntensity);
            var libPeakList = ConvertToScaledMsPeaks(centroidScan.Masses, centroidScan.Intensities, centroidScan.BasePeakIntensity);

            Difference retDifference = new Difference();
            retDifference.MassTolerance = massTolerance;
            List<BrimerelValvovia.LibrarySearch.MSPeak> diffPeakList = retDifference.SubtractScans(orgPeakList, libPeakList);

            int numberOfPeaks = diffPeakList.Count;

            double[] dMasses = new double[numberOfPeaks];
            double[] dIntensities = new double[numberOfPeaks];

            double highInt = 0;
            for (int i = 0; i < numberOfPeaks; i++)
            {
                dMasses[i] = diffPeakList[i].Mass;
                dIntensities[i] = diffPeakList[i].Intensity;
                double absValue = Math.Abs(dIntensities[i]);
                if (absValue > highInt)
                {
                    highInt = absValue;
                }
            }

            // At version 4 the plotted scan number is 0. Any other version keeps the library
            // spectrum's number.
            int newScanNumber = Version == 4 ? 0 : spectrum.Scannumber;

            PeaksPoint[] pointsArray = new PeaksPoint[dMasses.Length];
            for (int j = 0; j < dMasses.Length; j++)
            {
                pointsArray[j].Position = dMasses[j];
                pointsArray[j].Intensity = dIntensities[j];
            }

            // Max() throws on an empty array. That cannot happen here, because
            // CreateScanFromLibraryRecord returned null for a spectrum with no masses.
            var maxIntensity = spectrum.blobIntensity.Max();
            var maxMass = spectrum.blobMass.Max();

            PeaksPointArray data = new PeaksPointArray();
            data.PointsArray(pointsArray);
            GraphicsScan retScan = new GraphicsScan(1);
            retScan.BasePeakMass = maxMass;
            retScan.BasePeakIntensity = maxIntensity;
            retScan.IsCentroid = true;
            retScan.ScanNumber = newScanNumber;
            ScanDefinition filter = ScanDefinition.FromString(spectrum.ScanFilter);
            if (spectrum.blobMass.Length != 0)
            {
                // When the scan filter carries no mass range, the range is taken from the smallest
                // and largest library masses. For example, masses 50.1 to 812.4 give the range
                // 50.1–812.4.
                if (filter.Ranges == null || filter.Ranges.Length == 0)
                {
                    filter.Ranges = new[]
                                    {
                                        new Range
                                        {
                                            Low = spectrum.blobMass.Min(),
                                            High = spectrum.blobMass.Max()
                                        }
                                    };
                }
            }

            // The plot mass range and its segment come only from the first filter range.
            if (filter.Ranges.Length != 0)
            {
                retScan.LowMass = filter.Ranges[0].Low;
                retScan.HighMass = filter.Ranges[0].High;
                retScan.SetSegmentMassRange(filter.Ranges[0].Low, filter.Ranges[0].High, 0);
            }

            retScan.SetReadings(data, data.Length, 0);

            return retScan;
        }

        /// <summary>
        /// Adds a blank record to the library.
        /// </summary>
        /// <param name="metaData">The metadata to save to library.</param>
        /// <param name="compoundId">compound id to which blank record is going to be added.</param>
        /// <param name="databaseName"></param>
        /// <param name="record">Database Key for the Inserted Record</param>
        /// <returns>True if succesfully created.</returns>

        public bool AddBlankRecord(string metaData, int compoundId, string databaseName, out int record)
        {
            // The metadata string is parsed into a record. The record is then marked as having no
            // scan and given the default compound name.
            HmaDatabaseRecord parsedRecord = _spectralLibrary.LibrarySearchObject.ParseStringToDatabaseRecord(metaData);

            parsedRecord.SpectrumHeader.Comment = Resources.NoScan;
            parsedRecord.SpectrumHeader.OperatorName = string.Empty;
            parsedRecord.Compound = Resources.DefaultCompoundName;

            // From version 4 a record needs at least one spectrum entry, so an empty spectrum is
            // added to hold the place.
            if (Version >= 4 && parsedRecord.SpectrumData.Count == 0)
            {
                parsedRecord.SpectrumData.Add(new HmaSpectrumData(string.Empty));
            }

            int rec;
            bool state = _spectralLibrary.LibrarySearchObject.WriteSingleRecord(parsedRecord, out rec,compoundId);
            record = rec;
            // The shared totals are refreshed only when the write succeeded and returned a
            // positive key.
            if (state && rec > 0)
            {
                GetTotalCompoundCount(databaseName);
                GetTotalSpectraCount(databaseName);
            }
            return state;
        }

        /// <summary>
        /// Adds a blank record to the library.
        /// </summary>
        /// <param name="recordToSave">The record to be saved to library.</param>
        /// <param name="compoundId">The compound id of record to be saved to library.</param>
        /// <param name="record">Database Key for the Inserted Record</param>
        /// <returns>True if succesfully created.</returns>
        public bool AddRecordToLibrary(HmaDatabaseRecord recordToSave, int compoundId, out int record)
        {
            int rec;
            bool state = _spectralLibrary.LibrarySearchObject.WriteSingleRecord(recordToSave, out rec, compoundId);
            // The out value is the compound id of the inserted record, which is read back with
            // force. It is not the spectrum key that the write returned.
            HmaDatabaseRecord insertedRecord = GetRecord(rec, true);
            record = insertedRecord != null ? insertedRecord.CompoundId : 0;
            return state && insertedRecord != null;
        }

        /// <summary>
        /// Creates copy of a record of the given entry.
        /// </summary>
        /// <param name="entryNumber">Database key.</param>
        /// <param name="databaseName">name of database.</param>
        /// <returns>returns true if successful.</returns>
        public bool CreateCopyOfRecord(int entryNumber,string databaseName)
        {
            HmaDatabaseRecord record = GetCompoundForCompoundId(entryNumber);
            // " Copy" is added only once. A name that already contains "Copy" anywhere is left
            // unchanged.
            if (!record.Compound.Contains("Copy"))
            {
                record.Compound += Resources.CopyConcat_String;
            }

            int rec;
            // A compound id of -1 writes the copy as a record of its own rather than under an
            // existing compound.
            if (_spectralLibrary.LibrarySearchObject.WriteSingleRecord(record, out rec,-1))
            {
                if (rec != 0)
                {
                    GetTotalCompoundCount(databaseName);
                    GetTotalSpectraCount(databaseName);
                }
                return true;
            }             
            return false;
        }

        /// <summary>
        /// Creates copy of a record of the given entry.
        /// </summary>
        /// <param name="CompoundEntryID">Database key.</param>
        /// <param name="databaseName">name of database.</param>
        /// <returns>returns true if successful.</returns>
        public bool CreateCopyOfSelectedRecordRecord(int CompoundEntryID, string databaseName)
        {
            HmaDatabaseRecord record = GetCompoundForCompoundId(CompoundEntryID);
            if (!record.Compound.Contains("Copy"))
            {
                record.Compound += Resources.CopyConcat_String;
            }
            int rec;
            if (_spectralLibrary.LibrarySearchObject.WriteSingleRecord(record, out rec, -1))
            {
                if (rec != 0)
                {
                    GetTotalCompoundCount(databaseName);
                    GetTotalSpectraCount(databaseName);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets number of records in the library/database
        /// </summary>
        /// <param name="databaseName">database name</param>
        /// <returns>total number of compounds</returns>
        public int GetTotalCompoundCount(string databaseName)
        {
            // MaxCompoundNumber also overwrites the shared total, so the getter changes state.
            TotalCompound = (_spectralLibrary.LibrarySearchObject as HmaDbLibrarySearch).MaxCompoundNumber(databaseName);
            return TotalCompound;
        }

        /// <summary>
        /// Gets number of spectra in the library/database
        /// </summary>
        /// <param name="databaseName">database name</param>
        /// <returns>total number of spectra</returns>
        public int GetTotalSpectraCount(string databaseName)
        {
            TotalSpectra = (_spectralLibrary.LibrarySearchObject as HmaDbLibrarySearch).MaxSpectrumNumber(databaseName);
            return TotalSpectra;
        }

        /// <summary>
        /// Gets a particular spectrum from library/database
        /// </summary>
        /// <param name="entryNumber">index of record</param>
        /// <param name="force">Bool whether force fetching of data or not</param>
        /// <returns>HmaDatabaseRecord containing only spectral data</returns>
        public HmaDatabaseRecord GetRecord(int entryNumber, bool force)
        {
            // Returns the cached ScratchRecord unless force is set or the cache holds another
            // entry. Below version 4 the entry is matched by DbKey, and from version 4 by the
            // SpectrumID of the first SpectrumData. Convert.ChangeType throws OverflowException
            // for a negative entryNumber when Version is below 4.
            if (ScratchRecord == null || force || (Version < 4 && ScratchRecord.DbKey != (ulong)Convert.ChangeType(entryNumber, typeof(ulong)) || (Version >= 4 && (ScratchRecord.SpectrumData == null || !ScratchRecord.SpectrumData.Any() || ScratchRecord.SpectrumData[0].SpectrumID != entryNumber))))
            {
                IHmaDbSearchInterface searcher = _spectralLibrary.LibrarySearchObject;
                // A single read must include the spectrum so the data points can be rebuilt below.
                searcher.GetSearchParameters().ReadSpectrum = true;

                ScratchRecord = searcher.GetSingleResult(entryNumber);

                if (ScratchRecord == null)
                {
                    return null;
                }

                if (Version < 4)
                {
                    // A record of this format that holds several masses but a single data point
                    // gets its data points rebuilt from the parallel Masses and Intensities
                    // arrays. Flags are copied only as far as the Flags array reaches.
                    if (ScratchRecord.Masses.Length > 1 && ScratchRecord.SpectralDataPoints.Length == 1)
                    {
                        ScratchRecord.SpectralDataPoints = new HmaSpectralDataPoint[ScratchRecord.Masses.Length];
                        for (int i = 0; i < ScratchRecord.Masses.Length; i++)
                        {
                            ScratchRecord.SpectralDataPoints[i] = new HmaSpectralDataPoint
                            {
                                MassZ = ScratchRecord.Masses[i],
                                Intensity = ScratchRecord.Intensities[i],
                            };
                            if (i < ScratchRecord.Flags.Length)
                            {
                                ScratchRecord.SpectralDataPoints[i].Flags = ScratchRecord.Flags[i];
                            }
                        }
                    }
                }
                else if (ScratchRecord.SpectrumData.Count > 0)
                {
                    // From version 4 the data points are rebuilt from the first spectrum's blob
                    // arrays. A record with no SpectrumData keeps its existing data points.
                    HmaSpectrumData temp = ScratchRecord.SpectrumData[0];
                    ScratchRecord.SpectralDataPoints = new HmaSpectralDataPoint[temp.blobMass.Length];

                    for (int i = 0; i < temp.blobMass.Length; i++)
                    {
                        ScratchRecord.SpectralDataPoints[i] = new HmaSpectralDataPoint
                        {
                            MassZ = temp.blobMass[i],
                            Intensity = temp.blobIntensity[i]
                        };
                        if (i < temp.blobFlags.Length)
                        {
                            ScratchRecord.SpectralDataPoints[i].Flags = temp.blobFlags[i];
                        }
                    }
                }

                searcher.GetSearchParameters().ReadSpectrum = true;
            }

            return ScratchRecord;
        }

        /// <summary>
        /// Gets a particular record from library/database with structure
        /// </summary>
        /// <param name="compoundId">index of record</param>
        /// <returns>HmaDatabaseRecord containing only compound data</returns>
        public HmaDatabaseRecord GetCompoundForCompoundId(int compoundId)
        {
            IHmaDbSearchInterface searcher = _spectralLibrary.LibrarySearchObject;
            if (searcher != null)
            {
                return searcher.GetCompoundForCompoundId(compoundId);
            }

            return null;
        }

        /// <summary>
        /// Adds record from thresholded spectra to library.
        /// </summary>
        /// <param name="rawFilename">file name of scan.</param>
        /// <param name="retentionTime">retention time of thresholded spectra.</param>
        /// <param name="selectedRecord">Selected  library spectra.</param>
        /// <param name="databaseName">database name</param>
        /// <param name="rawDataService">raw data service</param>
        /// <param name="scan">scan</param>
        /// <param name="record">destination record number</param>
        /// <param name="isScanAveraged">parameter to determine weather scan is averaged or not</param>
        /// <param name="isScanThresholded">parameter to determine weather scan is thresholded or not</param>
        /// <param name="isScanRecalibrated">parameter to determine weather scan is recalibrated or not</param>
        /// <param name="preferredIntensities">preferred intensities</param>
        /// <returns>returns true if successful.</returns>
        public bool AddThresholdedSpectra(string rawFilename, double retentionTime, HmaDatabaseRecord selectedRecord, string databaseName,
            IRawDataService rawDataService, Scan scan, out int record, bool isScanAveraged = false, bool isScanThresholded = false, bool isScanRecalibrated = false, double[] preferredIntensities = null)
        {
            bool state;
            int createdRecord = 0;

            ScanDefinition filter = rawDataService.GetScanDefinitionAtScanNumber(scan.ScanStatistics.ScanNumber);
            double precursorMass = 0;
            string collisionEnergy = String.Empty;
            if (filter.MsOrder >= 2)
            {
                // Only scans of MS order 2 or higher carry a precursor. Below that, the precursor
                // mass stays 0 and the collision energy stays empty.
                Precursor precursor = filter.Precursors[0];

                precursorMass = rawDataService.GetPrecursorMass(rawDataService.RetentionTimeFromScanNumber(scan.ScanStatistics.ScanNumber));

                string collisionEnergies = rawDataService.SteppedCollisionEnergies;
                collisionEnergies = collisionEnergies.Trim(' ');
                int precision = 2;
                if (!string.IsNullOrEmpty(collisionEnergies))
                {
                    // Precision is the number of characters after the last '.' in the stepped
                    // energies. For example, "25.5,35.50" gives "50", which is 2 characters, so
                    // the format is "F2". A string without '.' counts its whole length. An empty
                    // string keeps the precision at 2.
                    precision = collisionEnergies.Split('.').Last().Count();
                }

                string formatString = "F" + precision;
                collisionEnergy = precursor.ActivationEnergy.ToString(formatString);
            }

            // A selected record with exactly one spectrum and no peaks is a blank placeholder. Its
            // spectrum is filled in and updated in place instead of a new spectrum being created.
            if (selectedRecord.SpectrumData.Count == 1 && selectedRecord.SpectrumData[0].blobMass.Length == 0 && selectedRecord.SpectrumData[0].blobIntensity.Length == 0)
            {
                #region Update Record
                HmaDatabaseRecord recordToSaveResult = GetRecord(selectedRecord.SpectrumData[0].SpectrumID, true);
                HmaSpectrumData tempSpectrumData = recordToSaveResult.SpectrumData[0];

                tempSpectrumData.Precusormass = precursorMass;
                tempSpectrumData.RawFileURL = rawFilename;
                string instrumentName = rawDataService.GetInstrumentName();
                tempSpectrumData.InstrumentName = instrumentName != null ? instrumentName : string.Empty;
                tempSpectrumData.InstrumentOperator = Environment.UserName;
                tempSpectrumData.Date = rawDataService.CreationDate.ToString(CultureInfo.InvariantCulture);
                tempSpectrumData.Polarity = filter.Polarity == Polarity.Positive ? "+" : "-";
                tempSpectrumData.CollisionEnergy = collisionEnergy;
                tempSpectrumData.FragmentationMode = rawDataService.GetFragmentationMode(scan.ScanStatistics.ScanNumber);
                tempSpectrumData.IonizationMode = rawDataService.GetIonizationMode(scan.ScanStatistics.ScanNumber);
                tempSpectrumData.MassAnalyzer = rawDataService.GetMassAnalyzer(scan.ScanStatistics.ScanNumber);

                recordToSaveResult.SpectrumData[0] = tempSpectrumData;
                HmaDatabaseRecord record1 = _spectralLibrary.GetSpectrumAsRecord(scan, rawFilename, 10, rawDataService.Accuracy, rawDataService, Version, isScanRecalibrated, preferredIntensities, true);
                // Curation types are only recorded at version 5. Each tag is added with a ", "
                // separator when text is already present, for example "Averaged, Thresholded".
                // This branch appends in the order averaged, thresholded, recalibrated. The tag is
                // written to both the record and its spectrum so that both carry the same text.
                if (Version == 5 & isScanAveraged)
                {
                    if (!string.IsNullOrEmpty(recordToSaveResult.CurationType))
                    {
                        recordToSaveResult.CurationType += ", ";
                        tempSpectrumData.CurationType += ", ";
                    }

                    recordToSaveResult.CurationType += Resources.AveragedType;
                    tempSpectrumData.CurationType += Resources.AveragedType;
                }

                if (Version == 5 & isScanThresholded)
                {
                    if (!string.IsNullOrEmpty(recordToSaveResult.CurationType))
                    {
                        recordToSaveResult.CurationType += ", ";
                        tempSpectrumData.CurationType += ", ";
                    }

                    recordToSaveResult.CurationType += Resources.ThresholdedType;
                    tempSpectrumData.CurationType += Resources.ThresholdedType;
                }

                if (Version == 5 & isScanRecalibrated)
                {
                    if (!string.IsNullOrEmpty(recordToSaveResult.CurationType))
                    {
                        recordToSaveResult.CurationType += ", ";
                        tempSpectrumData.CurationType += ", ";
                    }

                    recordToSaveResult.CurationType += Resources.RecalibratedType;
                    tempSpectrumData.CurationType += Resources.RecalibratedType;
                }
                // keepOriginalValues is false here, so the placeholder keeps its own compound,
                // formula and identifiers and takes only the peak data.
                CopySpectrum(recordToSaveResult, record1, false);
                state = UpdateRecord(databaseName, recordToSaveResult);
                // For an update, the reported record is the placeholder's SpectrumID rather than a
                // newly assigned key.
                createdRecord = selectedRecord.SpectrumData[0].SpectrumID;
                #endregion
            }
            else
            {
                #region Create Record
                HmaDatabaseRecord recordToSave = new HmaDatabaseRecord();

                string collisionEnergies = rawDataService.SteppedCollisionEnergies;
                collisionEnergies = collisionEnergies.Trim(' ');
                // When the raw file reports stepped energies other than "N/A", the whole stepped
                // string replaces the single formatted activation energy.
                if (!string.IsNullOrEmpty(collisionEnergies) && collisionEnergies != "N/A")
                {
                    collisionEnergy = rawDataService.SteppedCollisionEnergies;
                }

                HmaDatabaseRecord scanRecord = _spectralLibrary.GetSpectrumAsRecord(scan, rawFilename, 10, rawDataService.Accuracy, rawDataService, Version, isScanRecalibrated, preferredIntensities, true);
                if (Version < 4)
                {
                    recordToSave.PrecursorMassZ = precursorMass;
                    recordToSave.SpectrumHeader.SourceName = rawFilename;
                    recordToSave.SpectrumHeader.InstrumentType = rawDataService.SelectedInstrument != null ? rawDataService.SelectedInstrument.ToString() : string.Empty;
                    recordToSave.SpectrumHeader.OperatorName = Environment.UserName;
                    recordToSave.SpectrumHeader.DateAndTime = rawDataService.CreationDate.ToString(CultureInfo.InvariantCulture);
                    recordToSave.SpectrumHeader.Polarity = filter.Polarity == Polarity.Positive ? "+" : "-"; 
                }
                else
                {
                    if (!recordToSave.SpectrumData.Any())
                    {
                        recordToSave.SpectrumData.Add(new HmaSpectrumData(string.Empty));
                    }

                    HmaSpectrumData temp = recordToSave.SpectrumData[0];
                    temp.Precusormass = precursorMass;
                    temp.RawFileURL = rawFilename;
                    string instrumentName = rawDataService.GetInstrumentName();
                    temp.InstrumentName = instrumentName != null ? instrumentName : string.Empty;
                    temp.InstrumentOperator = Environment.UserName;
                    temp.Date = rawDataService.CreationDate.ToString(CultureInfo.InvariantCulture);
                    temp.Polarity = filter.Polarity == Polarity.Positive ? "+" : "-";
                    temp.CollisionEnergy = collisionEnergy;
                    temp.FragmentationMode = rawDataService.GetFragmentationMode(scan.ScanStatistics.ScanNumber);
                    temp.IonizationMode = rawDataService.GetIonizationMode(scan.ScanStatistics.ScanNumber);
                    temp.MassAnalyzer = rawDataService.GetMassAnalyzer(scan.ScanStatistics.ScanNumber);

                    // In the create branch the tags are appended in the order thresholded,
                    // recalibrated, averaged. The resulting text can therefore list the same tags
                    // in a different order than an updated record.
                    if (Version == 5 & isScanThresholded)
                    {
                        if (!string.IsNullOrEmpty(recordToSave.CurationType))
                        {
                            recordToSave.CurationType += ", ";
                            temp.CurationType += ", ";
                        }

                        recordToSave.CurationType += Resources.ThresholdedType;
                        temp.CurationType += Resources.ThresholdedType;
                    }

                    if (Version == 5 & isScanRecalibrated)
                    {
                        if (!string.IsNullOrEmpty(recordToSave.CurationType))
                        {
                            recordToSave.CurationType += ", ";
                            temp.CurationType += ", ";
                        }

                        recordToSave.CurationType += Resources.RecalibratedType;
                        temp.CurationType += Resources.RecalibratedType;
                    }

                    if (Version == 5 & isScanAveraged)
                    {
                        if (!string.IsNullOrEmpty(recordToSave.CurationType))
                        {
                            recordToSave.CurationType += ", ";
                            temp.CurationType += ", ";
                        }

                        recordToSave.CurationType += Resources.AveragedType;
                        temp.CurationType += Resources.AveragedType;
                    }

                    recordToSave.SpectrumData[0] = temp;
                }
                // keepOriginalValues is true for a new record. It copies CAS id, formula and
                // sequence from the scan record, but the compound name is always set to the
                // default name.
                recordToSave = CopySpectrum(recordToSave, scanRecord, true);
                // The new spectrum is written under the selected record's compound, so it joins
                // that compound rather than starting a new one.
                state = _spectralLibrary.LibrarySearchObject.WriteSingleRecord(recordToSave, out createdRecord, selectedRecord.CompoundId);
                if (state && createdRecord > 0)
                {
                    GetTotalCompoundCount(databaseName);
                    GetTotalSpectraCount(databaseName);
                }
                #endregion
            }
            record = createdRecord;
            return state;
        }

        /// <summary>
        /// Save Compound structure to compound.
        /// </summary>
        /// <param name="structure">Compound structure to save.</param>
        /// <param name="compoundId">Compound Id to save.</param>
        /// <returns>Returns true if saved successfully.</returns>
        public bool SaveStructureToDatabase(string structure, int compoundId)
        {
            return _spectralLibrary.UpdateChemicalStructure(structure, compoundId);
        }

        /// <summary>
        /// Deletes the selected records
        /// </summary>
        /// <param name="hmaDatabaseRecords">Records To Delete.</param>
        /// <returns>Returns true if deleted successfully.</returns>
        public bool DeleteSelectedRecords(IList<HmaDatabaseRecord> hmaDatabaseRecords)
        {
            return _spectralLibrary.DeleteSelectedRecords(hmaDatabaseRecords);
        }

        /// <summary>
        /// determines if spectore is suitable for deletion from library.
        /// </summary>
        /// <param name="hmaDatabaseRecords">record which needs to be deleted.</param>
        /// <returns>returns true if the record can be deleted.</returns>
        public bool SpectrumForDeletion(HmaDatabaseRecord hmaDatabaseRecords)
        {
            return _spectralLibrary.SpectrumForDeletion(hmaDatabaseRecords);
        }

        /// <summary>
        /// determines if spectore is suitable for deletion from library.
        /// </summary>
        /// <param name="listToDelete">list of ids which needs s to be deleted.</param>
        /// <returns>returns true if the records can be deleted.</returns>
        public bool SpectrumListForDeletion(int[] listToDelete)
        {
            return _spectralLibrary.SpectrumListForDeletion(listToDelete);
        }
        #endregion

        /// <summary>
        /// Does a search against the library with given key.
        /// </summary>
        /// <param name="key">key proerty on which search needs to perform</param>
        /// <param name="field">input for key proerty on which search needs to perform</param>
        /// <param name="limit">Search result record count</param>
        /// <param name="offset">Starting index from which records to fetch</param>
        /// <param name="lowMass">Precursor Mass operator low value to consider during search</param>
        /// <param name="highMass">Precursor Mass operator high value to consider during search</param>
        /// <param name="selectedCompoundClasses">selected compound classes filter to apply during search</param>
        /// <param name="selectedFragmentationMode"> selected fragmentation modes to apply during search</param>
        /// <param name="minValue">Precursor Mass Range left value to consider during search</param>
        /// <param name="maxValue">Precursor Mass Range right value to consider during search</param>
        /// <param name="selectedCuratedSpectra">Curation types filter to apply during search</param>
        /// <returns>returns true if the search completed successfully.</returns>
        public bool DoSearch(SearchKey key, string field, int limit, int offset, double lowMass = 0, double highMass = 0,
            object selectedCompoundClasses = null, object selectedFragmentationMode = null, double minValue = 0,
            double maxValue = 0, object selectedCuratedSpectra = null)
        {
            Limit = limit;
            Offset = offset;
            return DoSearchInternal(key, field, string.Empty, lowMass, highMass, selectedCompoundClasses,
                selectedFragmentationMode, minValue, maxValue, selectedCuratedSpectra);
        }

        /// <summary>
        /// Does a search against the library with given key.
        /// </summary>
        /// <param name="field">filter to apply during search</param>
        /// <param name="fileName">library file name</param>
        /// <returns>returns true if the search completed successfully.</returns>
        public bool DoFilterSearch(Filters field,string fileName)
        {
            return _spectralLibrary.LibrarySearchObject.DoFilterWithFilters(field,fileName);
        }
        
        ///<summary>
        /// Save selected recordst as a new library.
        ///</summary>
        ///<param name="fileName">New file name to which records will be saved.</param>
        ///<param name="selectedRecords">Selected records.</param>
        public void SaveCheckedRecordsAsNewLibrary(string fileName, List<HmaDatabaseRecord> selectedRecords)
        {
            _spectralLibrary.LibrarySearchObject.WriteToDataBase(fileName, selectedRecords);
        }

        /// <summary>
        ///  Updates a record into the database.
        /// </summary>
        /// <param name="name">file name of database in which record needs to be updated.</param>
        /// <param name="record">updated record.</param>
        /// <returns>returns true if update occured successfully.</returns>
        public bool UpdateRecord(string name, HmaDatabaseRecord record)
        {
            // ScratchRecord holds the record even when the update fails, so the next GetRecord
            // without force can return unsaved values.
            ScratchRecord = @record;
            if (_spectralLibrary.LibrarySearchObject.UpdateRecord(WriteOperation.Updating, record, record.DbKey))
            {
                ScratchRecord = record;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Call this method to do a compound search.
        /// </summary>
        /// <param name="parameters">A populated SearchParameters object</param>
        /// <param name="searchCommand">The command string to use here.</param>
        /// <param name="direction">Searches forward or backwards</param>
        /// <param name="rawDataService">Raw Data Service</param>
        /// <returns>True if it's all good</returns>
        public bool DoSearch(SearchParameters parameters, string searchCommand, SearchDirection direction, IRawDataService rawDataService)
        {
            // The scan at the search retention time becomes InputScan and is the basis for later
            // difference spectra.
            InputScan = rawDataService.GetScanAtRetentionTime(parameters.RetentionTime);
            if (direction == SearchDirection.Forward)
            {
                return _spectralLibrary.DoSearch(parameters, searchCommand, rawDataService);
            }
            return _spectralLibrary.DoReverseSearch(parameters, searchCommand, rawDataService);
        }

        /// <summary>
        /// Merges two databases and saves to new library file.
        /// </summary>
        /// <param name="sourceLibrary1">library1 which needs to be merged.</param>
        /// <param name="sourceLibrary2">library2 which needs to be merged.</param>
        /// <param name="destlibrary">destination file name on which library files should be merged.</param>
        /// <returns>returns empty string if merging occured successfully otherwise returns an error.</returns>
        public string MergeDataBases(string sourceLibrary1, string sourceLibrary2, string destlibrary)
        {
            SpectralLibrary library = new SpectralLibrary();
            // The sources are appended into the destination in turn, and duplicates are kept. The
            // first failure returns its error, and the second source is then not appended. An
            // empty source name is skipped.
            if (!string.IsNullOrEmpty(sourceLibrary1))
            {
                IHmaDbSearchInterface interf = library.LibrarySearchObject;
                interf.SetDatabaseToUse(sourceLibrary1);
                interf.GetDatabaseVersion();
                if (!interf.AppendDatabasesWithDuplicates(destlibrary))
                {
                    return interf.GetLastErrorString();
                }
            }

            if (!string.IsNullOrEmpty(sourceLibrary2))
            {
                IHmaDbSearchInterface interf = library.LibrarySearchObject;
                interf.SetDatabaseToUse(sourceLibrary2);
                interf.GetDatabaseVersion();
                if (!interf.AppendDatabasesWithDuplicates(destlibrary))
                {
                    return interf.GetLastErrorString();
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// gets list of all the records from the DB file
        /// </summary>
        /// <param name="fileName">library filename</param>
        /// <param name="recordsLimit">total results count</param>
        /// <param name="offset">starting index from which records are to be fetched</param>
        /// <returns>Hma Database Records</returns>
        public List<HmaDatabaseRecord> GetAllRecords(string fileName, int recordsLimit = 25, int offset = -1)
        {
            Limit = recordsLimit;
            // An offset of -1 keeps the shared Offset from the previous page.
            if (offset > -1)
            {
                Offset = offset;
            }
            // Replaces the current library with a new one opened on fileName.
            _spectralLibrary = new SpectralLibrary(fileName);
            _spectralLibrary.LibrarySearchObject.GetSearchParameters().ReadSpectrum = true;
            DoSearchSequential();
            return _spectralLibrary.GetMatches();
        }

        /// <summary>
        /// Gets the analyzer type.
        /// </summary>
        /// <param name="filterString">Scan filter stgring.</param>
        /// <returns>returns analyzer Type.</returns>
        public static string GetAnalyzerTypeFromScanFilter(string filterString)
        {
            // Returns the text before the first '+', trimmed. For example, "FTMS + p ESI" gives
            // "FTMS". An empty filter, a filter without '+', or one that starts with '+' gives an
            // empty string.
            if (string.IsNullOrEmpty(filterString) || !filterString.Contains('+'))
            {
                return string.Empty;
            }

            string[] splitString = filterString.Split('+');

            if (string.IsNullOrEmpty(splitString[0]))
            {
                return string.Empty;
            }

            return splitString[0].Trim();
        }

        /// <summary>
        /// Gets the renrinor intensity.
        /// </summary>
        /// <param name="scan">Scan.</param>
        /// <param name="arrayAccuracies">Array accuracies</param>
        /// <returns>returns renrinor intensity.</returns>
        public double GetRenriNorIntensityThreshold(Scan scan, double[] arrayAccuracies)
        {
            return _spectralLibrary.GetRenriNorIntensityThreshold(scan, arrayAccuracies);
        }

        /// <summary>
        /// Gets compound count for given database.
        /// </summary>
        /// <param name="filename">database file name.</param>
        /// <returns>returns count number.</returns>
        public int GetCompoundCount(string filename)
        {
            return _spectralLibrary.GetNoOfCompoundsFromDatabase(filename);
        }

        /// <summary>
        /// Gets spectra count for given database.
        /// </summary>
        /// <param name="filename">database file name.</param>
        /// <returns>returns count number.</returns>
        public int GetSpectraCount(string filename)
        {
            return _spectralLibrary.GetNoOfSpectraFromDatabase(filename);
        }

        /// <summary>
        /// Determines weather provided database is having latest schema as it is needed for new features.
        /// </summary>
        /// <param name="database">file name of database.</param>
        /// <returns>returns true if database has latest schema.</returns>
        public bool IsDatabaseFormatCurrent(string database)
        {
            var resultAccession = DatabaseHelper.IsAccessionColumnPresent(database);
            var resultBlobNoises = DatabaseHelper.IsBlobNoisesColumnPresent(database);
            var resultCompoundClass = DatabaseHelper.IsCompoundClassColumnPresent(database);
            var resultCreationDate = DatabaseHelper.IsCreationDateColumnPresent(database);
            var resultCurationType = DatabaseHelper.IsCurationTypeColumnPresent(database);
            var resultDescription = DatabaseHelper.IsDescriptionColumnPresent(database);
            var resultInChIKey = DatabaseHelper.IsInChiKeyColumnPresent(database);
            var resultNumberOfCompoundsModified = DatabaseHelper.IsNumberOfCompoundsModifiedColumnPresent(database);
            var resultPartialEdits = DatabaseHelper.IsPartialEditsColumnPresent(database);
            var resultPrecursorIonType = DatabaseHelper.IsPrecursorIonTypeColumnPresent(database);
            var resultSmilesDescription = DatabaseHelper.IsSmilesDescriptionColumnPresent(database);

            // The format counts as current only when every one of these columns is present.
            return resultAccession && resultBlobNoises && resultCompoundClass && resultCreationDate && resultCurationType && resultDescription && resultInChIKey && resultNumberOfCompoundsModified && resultPartialEdits && resultPrecursorIonType && resultSmilesDescription;
        }

        /// <summary>
        /// Get the compound classes.
        /// </summary>
        /// <param name="filename">file name</param>
        /// <returns>returns compound classes</returns>
        internal ObservableCollection<string> GetCompoundClasses(string filename)
        {
            IHmaDbSearchInterface searcher = _spectralLibrary.LibrarySearchObject;
            if (searcher != null)
            {
                List<string> compoundList = new List<string>();
                ObservableCollection<string> compoundString = (searcher as HmaDbLibrarySearch).GetCompoundClasses(filename);
                ObservableCollection<string> compoundClassList = new ObservableCollection<string>();
                string substring = "\r\n";
                // A class value may hold several classes separated by CRLF. They are split apart,
                // blank pieces are dropped, and each class is kept only once before sorting.
                foreach (string str in compoundString)
                {
                    if (str.Contains(substring))
                    {
                        List<string> results = (str.Split(new[]
                                                 {
                                                     "\r\n"
                                                 },
                                                 StringSplitOptions.RemoveEmptyEntries)).ToList();
                        if (results.Count > 0)
                        {
                            foreach (string res in results)
                            {
                                if (!compoundList.Contains(res))
                                {
                                    compoundList.Add(res);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (!compoundList.Contains(str))
                        {
                            compoundList.Add(str);
                        }
                    }
                }

                compoundList =
                    (from x in compoundList
                     orderby x
                     select x).ToList();

                foreach (string res in compoundList)
                {
                    compoundClassList.Add(res);
                }

                // An empty library yields one empty entry, so bound lists always have an item. The
                // same applies to the other lists below.
                if (compoundClassList.Count == 0)
                    compoundClassList.Add(string.Empty);

                return compoundClassList;
            }
            return null;
        }

        /// <summary>
        /// Get the fragmentation mode.
        /// </summary>
        /// <param name="fileName">File name.</param>
        /// <returns>returns fragmentation mode.</returns>
        internal ObservableCollection<string> GetFragmentationType(string fileName)
        {
            IHmaDbSearchInterface searcher = _spectralLibrary.LibrarySearchObject;
            if (searcher != null)
            {
                // Fragmentation modes are sorted but not de-duplicated.
                ObservableCollection<string> fragmentationModeString = (searcher as HmaDbLibrarySearch).GetFragmentationType(fileName);
                List<string> fragmentModeList = new List<string>();
                ObservableCollection<string> fragModeList = new ObservableCollection<string>();
                foreach (string str in fragmentationModeString)
                {
                    fragmentModeList.Add(str);
                }

                fragmentModeList =
                    (from x in fragmentModeList
                     orderby x
                     select x).ToList();
                foreach (string res in fragmentModeList)
                {
                    fragModeList.Add(res);
                }

                if (fragModeList.Count == 0)
                    fragModeList.Add(string.Empty);

                return fragModeList;
            }
            return null;
        }

        /// <summary>
        /// Gets the curated spectrum.
        /// </summary>
        /// <param name="fileName">File Name.</param>
        /// <returns>Returns curated spectrum.</returns>
        internal ObservableCollection<string> GetCuratedSpectrum(string fileName)
        {
            IHmaDbSearchInterface searcher = _spectralLibrary.LibrarySearchObject;

            if (searcher != null)
            {
                // Curation types are sorted but not de-duplicated. Combined values such as
                // "Averaged, Thresholded" stay as one entry.
                ObservableCollection<string> curatedSpectrumString = (searcher as HmaDbLibrarySearch).GetCuratedSpectrum(fileName);
                List<string> curatedSpectrumList = new List<string>();
                ObservableCollection<string> curatedList = new ObservableCollection<string>();
                foreach (string str in curatedSpectrumString)
                {
                    curatedSpectrumList.Add(str);
                }

                curatedSpectrumList =
                    (from x in curatedSpectrumList
                     orderby x
                     select x).ToList();
                foreach (string res in curatedSpectrumList)
                {
                    curatedList.Add(res);
                }

                if (curatedList.Count == 0)
                    curatedList.Add(string.Empty);

                return curatedList;
            }
            return null;
        }
    }
}

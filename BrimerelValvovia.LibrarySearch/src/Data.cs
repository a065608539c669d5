using System;
using System.Collections.Generic;
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.LibrarySearch.SearchCore;

namespace BrimerelValvovia.LibrarySearch
{
    /// <summary>
    /// Contains all the accuracy calculation parameters
    /// </summary>
    public class AccuracyCalculationParameters
    {
        /// <summary>
        /// Gets or sets the TrailerHeadings
        /// </summary>
        public List<String> TrailerHeadings { get; set; }

        /// <summary>
        /// Gets or sets the TrailerValues
        /// </summary>
        public List<String> TrailerValues { get; set; }

        /// <summary>
        /// Low Mass for a scan.
        /// </summary>
        public double LowMass { get; set; }

        /// <summary>
        /// high Mass for a scan.
        /// </summary>
        public double HighMass { get; set; }

        /// <summary>
        /// Gets or sets the ScanFilter
        /// </summary>
        public string ScanFilter { get; set; }

        /// <summary>
        /// Type of instrument used to get the scan
        /// </summary>
        public MassAnalyserType InstrumentAnalyzerType { get; set; }

        /// <summary>
        /// Preferred resolutions
        /// </summary>
        public double[] PreferredResolutions { get; set; }

        /// <summary>
        /// Preferred peak masses from the list
        /// </summary>
        public List<double> PreferredMasses { get; set; }

        /// <summary>
        /// Preferred peak intensities from the list
        /// </summary>
        public List<double> PreferredIntensities { get; set; }
    }

    /// <summary>
    /// Contains the file information
    /// </summary>
    public class DataBaseFileInfo
    {
        /// <summary>
        /// Contains the version of the file with which it is compatible
        /// </summary>        
        public int CurrentCompatibleDbVersion { get; set; }

        /// <summary>
        /// Tells whether the file is copatible or not
        /// </summary>
        public bool IsCompatible { get; set; }

        /// <summary>
        /// Gets the version of the selected file
        /// </summary>
        public int SelectedDbFileVersion { get; set; }
    }

    /// <summary>
    /// Difference class
    /// </summary>
    public class Difference
    {
        /// <summary>
        /// difference peaks
        /// </summary>
        private MSPeak[] difference_;

        /// <summary>
        /// result count.
        /// </summary>
        private int resultCount_;

        /// <summary>
        /// Gets or sets the MassTolerance
        /// </summary>
        public double MassTolerance { get; set; }

        /// <summary>
        /// Converts the mass tolerance that is in ppm into mass value.
        /// </summary>
        /// <param name="mass">The mass of peak</param>
        /// <param name="tolerance">The tolerance from which we need to calculate the mass tolerance</param>
        /// <returns>Returns the actual tolerance</returns>
        private static double ConvertTolerance(double mass, double tolerance)
        {
            // The tolerance is given in parts per million of the mass. For example, 5 ppm at mass
            // 500 gives 500 × 1e-6 × 5 = 0.0025.
            return (mass * 1e-06 * tolerance);
        }

        /// <summary>
        /// Initializes a new instance of the Difference class.
        /// </summary>
        public Difference()
        {
            // The default tolerance is 5 ppm, because ConvertTolerance treats MassTolerance as
            // ppm.
            MassTolerance = 5;
        }

        /// <summary>
        /// Subtracts the scans
        /// </summary>
        /// <param name="leftSegment">Left Segment from which the subtraction needs to be done</param>
        /// <param name="rightSegment">Right Segment to which the left Segment should be subtracted</param>
        /// <returns>Returns the difference of the scans</returns>
        public List<MSPeak> SubtractScans(List<MSPeak> leftSegment, List<MSPeak> rightSegment)
        {
            // Both lists are walked as a merge, so each must already be sorted by ascending mass.
            // A null list throws here, before any state changes.
            int leftSegmentCount = leftSegment.Count;
            int rightSegmentCount = rightSegment.Count;
            // Each loop pass fills at most one slot, and merging only reuses slots, so the
            // combined count is enough room for the result array.
            int count = leftSegmentCount + rightSegmentCount;

            /* Various input counters. */
            int lcounter = 0;
            int rcounter = 0;

            /* Number of peaks in resultany. */
            resultCount_ = 0;

            /* The result goes here. */
            difference_ = new MSPeak[count];

            while (leftSegmentCount > 0 || rightSegmentCount > 0)
            {
                /* Initialize massfuzz for this iteration. */
                double massFuzz = 0;

                /* The mass fuzz is calculated relative to the
                   current peak in the left segment. */
                if (leftSegment.Count > 0)
                {
                    /* Make sure we do not read past the end of the array. */
                    int i = Math.Min(lcounter, (leftSegment.Count - 1));
                    // The tolerance follows the current left peak. Once the left list is used up,
                    // the index is held on its last peak, so the remaining right peaks are judged
                    // against that mass. When the left list is empty from the start, the tolerance
                    // stays 0 and no two right peaks can ever be combined.
                    massFuzz = ConvertTolerance(leftSegment[i].Mass, MassTolerance);
                }

                // Peaks remain in both lists, so the two current masses are compared against the
                // tolerance window.
                if (leftSegmentCount > 0 && rightSegmentCount > 0)
                {
                    /* We have peaks in both input streams. */
                    double difference = leftSegment[lcounter].Mass - rightSegment[rcounter].Mass;

                    // The left peak lies lower than the right peak by more than the tolerance, so
                    // it goes through unchanged and only the left counter moves on.
                    if (difference < -massFuzz)
                    {
                        /* The peak in the source stream has no
                           corresponding peak in the substract stream. */
                        PutPeak(leftSegment, lcounter, massFuzz);
                        // Counter and remaining count move together, so lcounter always indexes
                        // the next unread left peak.
                        lcounter++;
                        leftSegmentCount--;
                    }
                    else if (difference > massFuzz)
                    {
                        /* The peak in the subtract stream has no
                           corresponding peak in the source stream. */
                        SubPeak(rightSegment, rcounter, massFuzz);
                        // Only the right side advances here, and the same left peak is compared
                        // again on the next pass.
                        rcounter++;
                        rightSegmentCount--;
                    }
                    else
                    {
                        /* The peaks are equal, remove subtractware
                           from the peak intensity and output. */
                        PutPeak(leftSegment, lcounter, massFuzz);
                        // When two matched peaks are combined, the mass of the stronger one is
                        // kept. A right peak of intensity 300 therefore moves the record to its
                        // mass if the left record holds less than 300.
                        if (Math.Abs((difference_[resultCount_].Intensity)) < Math.Abs(rightSegment[rcounter].Intensity))
                        {
                            difference_[resultCount_].Mass = rightSegment[rcounter].Mass;
                        }

                        // The subtraction can give a negative intensity when the right peak is the
                        // stronger one. Such peaks are kept, and only an exact zero is removed
                        // later.
                        difference_[resultCount_].Intensity -= rightSegment[rcounter].Intensity;

                        // A matched pair uses up one peak from each list.
                        lcounter++;
                        rcounter++;
                        leftSegmentCount--;
                        rightSegmentCount--;
                    }
                }
                else if (rightSegmentCount > 0)
                {
                    /* Subtract it from the previous result or
                       write out to a result stream. */
                    SubPeak(rightSegment, rcounter, massFuzz);
                    // The left list is used up, so every remaining right peak is subtracted on its
                    // own or merged into the last record.
                    rcounter++;
                    rightSegmentCount--;
                }
                else if (leftSegmentCount > 0)
                {
                    /* Write out the peak to the result stream. */
                    PutPeak(leftSegment, lcounter, massFuzz);
                    // The right list is used up, so the remaining left peaks are copied or merged
                    // as they come.
                    lcounter++;
                    leftSegmentCount--;
                }

                // PutPeak and SubPeak step resultCount_ back by one when they merge into the
                // previous record. This increment then lands on that same record again, so a merge
                // never leaves a gap in the array.
                resultCount_++;
            }

            /* Remove those peaks with 0.0 intensities. */
            List<MSPeak> resultAtlas = new List<MSPeak>();
            // Slots past the last filled record stay null, so the scan stops at the first null
            // one. Peaks whose intensity cancelled to exactly zero are dropped. For example, a
            // left peak of intensity 100 matched by a right peak of intensity 100 leaves nothing.
            foreach (MSPeak peak in difference_)
            {
                /* Stop at the first NULL peak */
                if (peak == null)
                {
                    break;
                }

                if (peak.Mass != 0 && peak.Intensity != 0)
                {
                    resultAtlas.Add(peak);
                }
            }

            return resultAtlas;
        }

        /// <summary>
        /// Puts a peak from an input stream to an output stream.
        /// </summary>
        /// <param name="inPut">Input List</param>
        /// <param name="position">Position of the peak</param>
        /// <param name="massFuzz">mass fuzz</param>
        private void PutPeak(List<MSPeak> inPut, int position, double massFuzz)
        {
            /* Only combine peaks if it is possible that we have
               a previous difference record. */
            if (resultCount_ > 0 && (inPut[position].Mass - difference_[resultCount_ - 1].Mass) < massFuzz)
            {
                // This steps back onto the previous record so the new peak is added into it
                // instead of starting a new one.
                resultCount_--;

                // As in the matched case, the combined record takes the mass of whichever peak has
                // the larger absolute intensity.
                if (Math.Abs(difference_[resultCount_].Intensity) < Math.Abs(inPut[position].Intensity))
                {
                    difference_[resultCount_].Mass = inPut[position].Mass;
                }

                difference_[resultCount_].Intensity += inPut[position].Intensity;
            }
            else
            {
                // A new MSPeak is created so the caller's input peaks are never changed by the
                // later intensity updates.
                difference_[resultCount_] = new MSPeak()
                {
                    Mass = inPut[position].Mass,
                    Intensity = inPut[position].Intensity,
                };
            }
        }

        /// <summary>
        /// Subtract a peak from an input stream to an output stream.
        /// </summary>
        /// <param name="inPut">Input List</param>
        /// <param name="inputCounter">position of the peak</param>
        /// <param name="massFuzz">mass fuzz</param>
        private void SubPeak(List<MSPeak> inPut, int inputCounter, double massFuzz)
        {
            /* Only combine peaks if it is possible that we have
               a previous difference record. */
            if (resultCount_ > 0 && Math.Abs(inPut[inputCounter].Mass - difference_[resultCount_ - 1].Mass) < massFuzz)
            {
                /* There may already be a non-NULL result_[resultCounter]
                   but which will be too far down the array of peaks to
                   properly take account of massFuzz. */
                resultCount_--;

                // The stronger of the two peaks again decides the mass of the combined record.
                if (Math.Abs(difference_[resultCount_].Intensity) < Math.Abs(inPut[inputCounter].Intensity))
                {
                    difference_[resultCount_].Mass = inPut[inputCounter].Mass;
                }

                // A merged right peak is always subtracted, never added.
                difference_[resultCount_].Intensity -= inPut[inputCounter].Intensity;
            }
            else
            {
                /* Otherwise create a new difference record. */
                difference_[resultCount_] = new MSPeak()
                {
                     Mass = inPut[inputCounter].Mass,
                     Intensity = -inPut[inputCounter].Intensity,
                };
            }
        }
    }

    /// <summary>
    /// Contains all the filtered parameters
    /// </summary>
    public class FilterParameters
    {
        /// <summary>
        /// Initializes a new instance of the FilterParameters class.
        /// </summary>
        public FilterParameters()
        {
            // By default the filter selects the MS device, a TIC trace and a 5 ppm tolerance, with
            // all mass and time bounds at 0.
            TypeOfDevice        = Device.MS;
            TypeOfTolerance     = ToleranceMode.Ppm;
            TypeOfTrace         = TraceType.TIC;
            Filter              = string.Empty;
            EndTime             = 0.0;
            FilterMass          = 0.0;     
            HighMass            = 0.0;     
            LowMass             = 0.0;     
            // This value is read according to TypeOfTolerance, so changing the mode changes what
            // 5.0 means.
            MassTolerance       = 5.0;     
            StartTime           = 0.0;
        }

        /// <summary>
        /// Gets or sets the TypeOfDevice
        /// </summary>
        public Device            TypeOfDevice { get; set; }

        /// <summary>
        /// Gets or sets the TypeOfTrace
        /// </summary>
        public TraceType         TypeOfTrace { get; set; }

        /// <summary>
        /// Gets or sets the TypeOfTolerance
        /// </summary>
        public ToleranceMode     TypeOfTolerance { get; set; }

        /// <summary>
        /// Gets or sets the Filter
        /// </summary>
        public string            Filter { get; set; }

        /// <summary>
        /// Gets or sets the EndTime
        /// </summary>
        public double            EndTime { get; set; }

        /// <summary>
        /// Gets or sets the FilterMass
        /// </summary>
        public double            FilterMass { get; set; }

        /// <summary>
        /// Gets or sets the HighMass
        /// </summary>
        public double            HighMass { get; set; }

        /// <summary>
        /// Gets or sets the LowMass
        /// </summary>
        public double            LowMass { get; set; }

        /// <summary>
        /// Gets or sets the StartTime
        /// </summary>
        public double            StartTime { get; set; }

        /// <summary>
        /// Gets or sets the MassTolerance
        /// </summary>                
        public double            MassTolerance { get; set; }

        /// <summary>
        /// Determines the actual tolerance for a mass.
        /// </summary>                
        /// <param name="mass">mass value</param>
        /// <returns>returns the actual tolerance</returns>
        public double ActualTolerance(double mass)
        {
            double result;
            if (this.TypeOfTolerance == ToleranceMode.Ppm)
            {
                // In ppm mode the window grows with mass. 5 ppm at mass 1000 gives 0.005.
                result = this.MassTolerance * 1e-06 * mass;
            }
            else if (this.TypeOfTolerance == ToleranceMode.Mmu)
            {
                // In mmu mode the value is in thousandths of a mass unit, so 5 gives a fixed 0.005
                // at any mass.
                result = this.MassTolerance * 0.001;
            }
            else
            {
                // Any other mode uses MassTolerance directly as an absolute mass window.
                result = this.MassTolerance;
            }

            return result;
        }
    }

    /// <summary>
    /// Contains the Import Entry file info. This will mainly have file information from which we can get the scan and other related information
    /// </summary>
    public class ImportEntry
    {
        /// <summary>
        /// Initializes a new instance of the ImportEntry class.
        /// </summary>
        public ImportEntry()
        {
            // The strings start empty rather than null, so a new entry fails IsValid until
            // RawFilename, CompoundName and Formula are set. Accuracy is not set here and stays
            // null.
            Accession          = string.Empty;
            CASId              = string.Empty;
            CollisionEnergy    = 0.0;
            CompoundClass      = string.Empty;
            CompoundName       = string.Empty;
            Curator            = string.Empty;
            CurationType       = string.Empty;
            Formula            = string.Empty;
            FragmentationMode  = string.Empty;
            InChiKey           = string.Empty;
            IonizationMode     = string.Empty;
            InputScan          = null;
            InstrumentName     = string.Empty;
            KeggId             = string.Empty;
            MassAnalyzer       = string.Empty;
            MolFilename        = string.Empty;
            Polarity           = string.Empty;
            PubChemId          = string.Empty;
            PrecursorMass      = 0.0;
            PrecursorIonType   = string.Empty;
            RawFilename        = string.Empty;
            RT                 = 0.0;
            // A scan number of 0 also makes the entry invalid, because IsValid requires at least
            // 1.
            ScanNumber         = 0;
            SmilesDescription  = string.Empty;
        }

        /// <summary>
        /// Gets or sets the CollisionEnergy
        /// </summary>
        public double CollisionEnergy { get; set; }

        /// <summary>
        /// Gets or sets the PrecursorMass
        /// </summary>
        public double PrecursorMass { get; set; }

        /// <summary>
        /// Gets or sets the RT
        /// </summary>
        public double RT { get; set; }

        /// <summary>
        /// Gets or sets the ScanNumber
        /// </summary>
        public int ScanNumber { get; set; }

        /// <summary>
        /// Gets or sets the Accession
        /// </summary>
        public string Accession { get; set; }

        /// <summary>
        /// Gets or sets the CASId
        /// </summary>
        public string CASId { get; set; }

        /// <summary>
        /// Gets or sets the CompoundClass
        /// </summary>
        public string CompoundClass { get; set; }

        /// <summary>
        /// Gets or sets the CompoundName
        /// </summary>
        public string CompoundName { get; set; }

        /// <summary>
        /// Gets or sets the Curator
        /// </summary>
        public string Curator { get; set; }

        /// <summary>
        /// Gets or sets the CurationType
        /// </summary>
        public string CurationType { get; set; }

        /// <summary>
        /// Gets or sets the Formula
        /// </summary>
        public string Formula { get; set; }

        /// <summary>
        /// Gets or sets the FragmentationMode
        /// </summary>
        public string FragmentationMode { get; set; }

        /// <summary>
        /// Gets or sets the InChiKey
        /// </summary>
        public string InChiKey { get; set; }

        /// <summary>
        /// Gets or sets the InstrumentName
        /// </summary>
        public string InstrumentName { get; set; }

        /// <summary>
        /// Gets or sets the IonizationMode
        /// </summary>
        public string IonizationMode { get; set; }

        /// <summary>
        /// Gets or sets the KeggId
        /// </summary>
        public string KeggId { get; set; }

        /// <summary>
        /// Gets or sets the MassAnalyzer
        /// </summary>
        public string MassAnalyzer { get; set; }

        /// <summary>
        /// Gets or sets the MolFilename
        /// </summary>
        public string MolFilename { get; set; }

        /// <summary>
        /// Gets or sets the Polarity
        /// </summary>
        public string Polarity { get; set; }

        /// <summary>
        /// Gets or sets the PubChemId
        /// </summary>
        public string PubChemId { get; set; }

        /// <summary>
        /// Gets or sets the PrecursorIonType
        /// </summary>
        public string PrecursorIonType { get; set; }

        /// <summary>
        /// Gets or sets the RawFilename
        /// </summary>
        public string RawFilename { get; set; }

        /// <summary>
        /// Gets or sets the SmilesDescription
        /// </summary>
        public string SmilesDescription { get; set; }

        /// <summary>
        /// Gets or sets the InputScan
        /// </summary>
        public Scan InputScan { get; set; }

        /// <summary>
        /// Gets or sets the Accuracy
        /// </summary>
        public List<double> Accuracy { get; set; }

        /// <summary>
        /// Checks whether the record is valid.Required values are Raw Filename, Compound Name, Formula and Scan number
        /// </summary>
        /// <returns>Returns true if the record is valid else false.</returns>
        public bool IsValid()
        {
            bool isValid = true;

            // A null or empty required string fails validation, and so does any scan number below
            // 1, including 0 and negative values.
            if (string.IsNullOrEmpty(this.RawFilename)      ||
                string.IsNullOrEmpty(this.CompoundName)     ||
                string.IsNullOrEmpty(this.Formula)          ||
                this.ScanNumber < 1)
            {
                isValid = false;
            }

            return isValid;
        }
    }

    /// <summary>
    /// Represents insertion status of records.
    /// </summary>
    public class InsertRecordsStatus
    {
        /// <summary>
        /// Insert status
        /// </summary>
        private InsertStatus status_;

        /// <summary>
        /// Gets or sets the Status
        /// </summary>
        public InsertStatus Status
        {
            get
            {
                return this.status_;
            }

            set
            {
                this.status_ = value;
            }
        }

        /// <summary>
        /// Gets or sets the total Records
        /// </summary>
        public int TotalRecords { get; set; }

        /// <summary>
        /// Gets or sets the FailedRecordsCount
        /// </summary>
        public int FailedRecordsCount { get; set; }

        /// <summary>
        /// Gets or sets the InsertedRecordsCount
        /// </summary>
        public int InsertedRecordsCount { get; set; }

        /// <summary>
        /// Gets or sets the RecordCreationStatus
        /// </summary>
        public List<RecordStatus> RecordsInsertionStatus { get; set; }
    }

    /// <summary>
    /// Represents the status of Library search.
    /// </summary>
    public class LibrarySearchStatus
    {
        /// <summary>
        /// Gets or sets the TotalSearchs
        /// </summary>
        public int TotalSearchs { get; set; }

        /// <summary>
        /// Gets or sets the FailedSearchCount
        /// </summary>
        public int FailedSearchCount { get; set; }
              
        /// <summary>
        /// Gets or sets the SuccessSearchCount
        /// </summary>
        public int SuccessSearchCount { get; set; }

        /// <summary>
        /// Gets or sets the SearchStatus
        /// </summary>
        public List<SearchStatus> SearchStatus { get; set; }
    }

    /// <summary>
    /// Contains Mass list values
    /// </summary>
    public class MSPeak : IComparable
    {
        /// <summary>
        /// Initializes a new instance of the MsPeak class.
        /// </summary>
        public MSPeak()
        {
            // A new peak has zero mass and zero intensity. SubtractScans drops such peaks from its
            // result.
            this.Mass = 0;
            this.Intensity = 0;
        }

        /// <summary>
        /// Gets or sets the Mass
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public double Mass { get; set; }

        /// <summary>
        /// Gets or sets the Intensity
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public double Intensity { get; set; }

        /// <summary>
        /// Compares two mass list objects for sorting
        /// </summary>
        /// <param name="obj">MassList Object</param>
        /// <returns>Returns the comparison of the masses</returns>
        public int CompareTo(object obj)
        {
            if (obj is MSPeak)
            {
                return this.Mass.CompareTo(((MSPeak)obj).Mass);
            }
            else
            {
                throw new ArgumentException("Object is not an MSPeak object");
            }
        }
    }

    /// <summary>
    /// Represents the status of individual records being inserted.
    /// </summary>
    public class RecordStatus
    {
        /// <summary>
        /// Compoudn name available
        /// </summary>
        private bool isCompoundNameAvailable = true;

        /// <summary>
        /// Formula Available
        /// </summary>
        private bool isFormulaAvailable = true;

        /// <summary>
        /// Accuracy Available
        /// </summary>
        private bool isAccuracyAvailable = true;

        /// <summary>
        /// if Input Scan Available
        /// </summary>
        private bool isInputScanAvailable = true;

        /// <summary>
        /// Is Precursor Mass Valid
        /// </summary>
        private bool isPrecursorMassValid = true;

        /// <summary>
        /// Gets or sets a value indicating whether the Compound name is available
        /// </summary>
        public bool IsCompoundNameAvailable
        {
            get
            {
                // Every flag in this class starts as true, so a record counts as passing each
                // check until a check sets it to false.
                return this.isCompoundNameAvailable;
            }
            set
            {
                this.isCompoundNameAvailable = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the formula is available
        /// </summary>
        public bool IsFormulaAvailable
        {
            get
            {
                return this.isFormulaAvailable;
            }
            set
            {
                this.isFormulaAvailable = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the accuracy is available
        /// </summary>
        public bool IsAccuracyAvailable
        {
            get
            {
                return this.isAccuracyAvailable;
            }
            set
            {
                this.isAccuracyAvailable = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Input Scan is available
        /// </summary>
        public bool IsInputScanAvailable
        {
            get
            {
                return this.isInputScanAvailable;
            }
            set
            {
                this.isInputScanAvailable = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Precusor mass is valid
        /// </summary>
        public bool IsPrecursorMassValid
        {
            get
            {
                return this.isPrecursorMassValid;
            }
            set
            {
                this.isPrecursorMassValid = value;
            }
        }
    }

    /// <summary>
    /// Contains the search status.
    /// </summary>
    public class SearchStatus
    {
        /// <summary>
        /// status of search
        /// </summary>
        private bool status = true;

        /// <summary>
        /// Are search filter parameters available.
        /// </summary>
        private bool isSearchFilterParametersAvailable = true;

        /// <summary>
        /// Is accuracy available?
        /// </summary>
        private bool isAccuracyAvailable = true;

        /// <summary>
        /// Are masses available
        /// </summary>
        private bool isMassesAreAvailable = true;

        /// <summary>
        /// Are intensities available.
        /// </summary>
        private bool isIntensitiesAreAvailable = true;

        /// <summary>
        /// Are masses and intensity count is same
        /// </summary>
        private bool isMassAndIntensityCountIsSame = true;

        /// <summary>
        /// number of peaks to use available
        /// </summary>
        private bool isNumberOfPeaksToUseAvailable = true;

        /// <summary>
        /// Gets or sets a value indicating whether the Number of Peaks to use is available
        /// </summary>
        public bool IsNumberOfPeaksToUseAvailable
        {
            get
            {
                return this.isNumberOfPeaksToUseAvailable;
            }
            set
            {
                this.isNumberOfPeaksToUseAvailable = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Status 
        /// </summary>
        public bool Status
        {
            get
            {
                // The search status and all its check flags start as true. A search is reported as
                // failing only when something sets a flag to false.
                return this.status;
            }
            set
            {
                this.status = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Masses are available
        /// </summary>
        public bool IsMassesAreAvailable
        {
            get
            {
                return this.isMassesAreAvailable;
            }
            set
            {
                this.isMassesAreAvailable = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Intensites are available
        /// </summary>
        public bool IsIntensitiesAreAvailable
        {
            get
            {
                return this.isIntensitiesAreAvailable;
            }
            set
            {
                this.isIntensitiesAreAvailable = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Masses and Intensity count are same.
        /// </summary>
        public bool IsMassAndIntensityCountIsSame
        {
            get
            {
                return this.isMassAndIntensityCountIsSame;
            }
            set
            {
                this.isMassAndIntensityCountIsSame = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Search filter parameters are available.
        /// </summary>
        public bool IsSearchFilterParametersAvailable
        {
            get
            {
                return this.isSearchFilterParametersAvailable;
            }

            set
            {
                this.isSearchFilterParametersAvailable = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Accuracy is available
        /// </summary>
        public bool IsAccuracyAvailable
        {
            get
            {
                return this.isAccuracyAvailable;
            }

            set
            {
                this.isAccuracyAvailable = value;
            }
        }

        /// <summary>
        /// Gets or sets the SearchResults
        /// </summary>
        public List<BrimerelValvovia.LibrarySearch.SearchAlgorithms.HmaDatabaseRecord> SearchResults { get; set; }

        /// <summary>
        /// Gets or sets the ErrorMessage
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}

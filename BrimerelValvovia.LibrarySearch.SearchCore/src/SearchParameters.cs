/*
 * Holds one search request: the query scan, or the file and times to take it from, plus
 * tolerances, peak limits and the algorithm and sort choice. The constructor gives every value
 * type a starting value, while InputScan is left null.
 */
using System;
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.CommonCore.Data.FilterEnums;

namespace BrimerelValvovia.LibrarySearch.SearchCore
{
    public class SearchParameters
    {
        /// <summary>
        /// With these defaults, fragments match within 5 ppm and only 10 peaks are used.
        /// ForwardSearch is on, and the automatic intensity and fragment tolerance options are on.
        /// The algorithm is HighResAlgorithm (0x04, the same value as HighResolutionDp), and
        /// results sort by HighResScore. UseInputScan starts false, which fits InputScan being
        /// null. Resolution, masses and times start at 0, not the -1 that MassRange and TimeRange
        /// use.
        /// </summary>
        public SearchParameters()
        {
            AnalyzerType = MassAnalyzerType.Any;
            Filename = string.Empty;
            IonTime = 0;
            ForwardSearch = true;
            IntensityThreshold = 0;
            NumberOfPeaksToUse = 10;
            PrecursorMass = 0;
            RemovePrecursorIon = false;
            Resolution = 0;
            RetentionTime = 0;
            SelectedAlgorithm = SearchAlgorithm.HighResAlgorithm;
            SearchTolerance = 5;
            SearchToleranceMode = ToleranceMode.Ppm;
            UseInputScan = false;
            UseAutomaticIntensityThresholdFilter = true;
            UseAutomaticFragmentTolerance = true;
            SortTypeValue = SortType.HighResScore;
        }

        public SortType SortTypeValue { get; set; }

        public Scan InputScan { get; set; }

        public MassAnalyzerType AnalyzerType { get; set; }

        public Double IonTime { get; set; }

        public Double PrecursorMass { get; set; }

        public Double Resolution { get; set; }

        public Double RetentionTime { get; set; }

        public Double SearchTolerance { get; set; }

        public Double IntensityThreshold { get; set; }

        public ToleranceMode SearchToleranceMode { get; set; }

        public Int32 NumberOfPeaksToUse { get; set; }

        public Boolean ForwardSearch { get; set; }

        public Boolean RemovePrecursorIon { get; set; }

        public Boolean UseInputScan { get; set; }

        public Boolean UseAutomaticIntensityThresholdFilter { get; set; }

        public Boolean UseAutomaticFragmentTolerance { get; set; }

        public String Filename { get; set; }

        public SearchAlgorithm SelectedAlgorithm { get; set; }
    }
}

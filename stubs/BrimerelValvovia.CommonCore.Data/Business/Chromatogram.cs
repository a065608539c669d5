// Stand-in for the vendor's chromatogram and scan-navigation classes (PeakChromatogramSettings,
// Signal, FilteredScans, Peak), written from the callers in this repository. They work on
// the scans they are given: a scan belongs to a filter when its filter text contains the filter (any case).
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrimerelValvovia.CommonCore.Data.Business
{
    public class ChromatogramTraceSettings
    {
        private Range[] massRanges = new Range[0];

        public TraceType Trace { get; set; }

        public int MassRangeCount
        {
            get { return massRanges.Length; }
            set { Array.Resize(ref massRanges, value); }
        }

        public void SetMassRange(int index, Range range)
        {
            massRanges[index] = range;
        }

        public Range GetMassRange(int index)
        {
            return massRanges[index];
        }
    }

    public class PeakChromatogramSettings
    {
        public PeakChromatogramSettings()
        {
            ChroSettings = new ChromatogramTraceSettings();
            Filter = string.Empty;
        }

        public ChromatogramTraceSettings ChroSettings { get; set; }

        public string Filter { get; set; }

        /// <summary>True when the filter text of the scan contains Filter, ignoring case; an empty Filter takes every scan.</summary>
        public static bool Matches(string scanFilter, string filter)
        {
            return string.IsNullOrEmpty(filter) || (scanFilter ?? string.Empty).IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }

    /// <summary>A chromatogram: one time and intensity per scan.</summary>
    public class Signal
    {
        public Signal()
        {
            Times = new List<double>();
            Intensities = new List<double>();
            Scans = new List<int>();
        }

        public List<double> Times { get; set; }

        public List<double> Intensities { get; set; }

        public List<int> Scans { get; set; }

        public double StartTime => Times.Count > 0 ? Times[0] : 0;

        public double EndTime => Times.Count > 0 ? Times[Times.Count - 1] : 0;
    }

    /// <summary>Steps through the scan numbers that passed a filter.</summary>
    public class FilteredScans
    {
        private readonly List<int> scanNumbers;

        public FilteredScans(IEnumerable<int> scanNumbers)
        {
            this.scanNumbers = scanNumbers.OrderBy(n => n).ToList();
        }

        /// <summary>The current scan number.</summary>
        public int SpectrumPosition { get; set; }

        /// <summary>Moves to the first scan and returns its number, or 0 when there is none.</summary>
        public int MoveFirst()
        {
            SpectrumPosition = scanNumbers.Count > 0 ? scanNumbers[0] : 0;
            return SpectrumPosition;
        }

        public bool HasNextSpectrum => scanNumbers.Any(n => n > SpectrumPosition);

        public bool HasPreviousSpectrum => scanNumbers.Any(n => n < SpectrumPosition);

        public int NextSpectrumNumber => HasNextSpectrum ? scanNumbers.First(n => n > SpectrumPosition) : SpectrumPosition;

        public int PreviousSpectrumNumber => HasPreviousSpectrum ? scanNumbers.Last(n => n < SpectrumPosition) : SpectrumPosition;
    }

    /// <summary>A chromatographic peak; only its apex is read by the callers.</summary>
    public class Peak
    {
        public DataPeak Apex { get; set; }
    }

    public class DataPeak
    {
        public double RetentionTime { get; set; }
    }
}

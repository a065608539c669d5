/*
 * Declares enumerations for spectrum options: abundance units, threshold methods, peak
 * compression, peak direction, sort order, precursor matching and scan type.
 */
using System;

namespace RenriNor.MassFrontier.MSSpectra.Generic
{

    public enum AbundanceUnit {
        /// <summary>
        /// Numbering starts at 1, so a default AbundanceUnit value of 0 matches no named member.
        /// </summary>
        Absolute = 1,
        Normalized = 2,
    }

    public enum MSThresholdMethod {
        Manual = 0,
        Median = 1,
        LinearFit = 2,
        Histogram = 3,
        Combined = 4,
    }

    public enum PeakCompressionMethod {
        None = 0,
        GZip = 1
    }

    public enum PeakDirection {
        Down = 0,
        Up = 1,
    }

    public enum PeakSortType {
        Unsorted = 0,
        MZSorted = 1,
        AbundIncreaseSorted = 2,
        AbundDecreaseSorted = 3,
    }

    [Flags]
    public enum PrecursorsMatch {
        /// <summary>
        /// Flags member values combine bitwise, so both matching modes can be set together and
        /// Ignore means no bits set.
        /// </summary>
        Ignore = 0,
        CenterIsolationWidth = 1,
        PeaksPattern = 2
    }

    public enum ScanType {
        Unknown = 0,
        Full = 1,
        Zoom = 2,
        SIM = 3,
        SRM = 4,
        CRM = 5,
        Q1MS = 6,
        Q3MS = 7,
    }
}

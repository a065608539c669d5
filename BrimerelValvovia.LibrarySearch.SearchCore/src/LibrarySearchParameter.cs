/*
 * Defines the vocabulary for a library search: the algorithm and sort choices, the instrument and
 * ionisation enums, and the small holders for a query spectrum and its filters.
 * LibrarySearchParameter pairs a MassSpectrum with a SearchFilterParameter, and that parameter
 * carries MassRange, TimeRange, the enum lists and the chosen SearchAlgorithm and SortType. None
 * of these classes checks its values or fills its reference properties, so every list and range
 * starts as null.
 */
using System;
using System.Collections.Generic;
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.CommonCore.Data.FilterEnums;

namespace BrimerelValvovia.LibrarySearch.SearchCore
{
    /// <summary>
    /// The first nine members each take one bit (0x00 to 0x80), so they can be tested with a
    /// bitwise AND. In the combinations, HighResolutionDp is 0x04, OptDp 0x02 and Nist 0x08.
    /// HighOpt is therefore 0x06, HighNist 0x0C, OptNist 0x0A and All 0x0E. These numbers differ
    /// from AllAlgorithms (0x10) and HighResLowResAlgorithms (0x20), so code that tests one form
    /// will not match the other.
    /// </summary>
    public enum SearchAlgorithm
    {
        NoAlgorithms = 0x00,
        HmaAlgorithm = 0x01,
        LowResAlgorithm = 0x02,
        HighResAlgorithm = 0x04,
        NistAlgorithm = 0x08,
        AllAlgorithms = 0x10,
        HighResLowResAlgorithms = 0x20,
        HighResNistAlgorithms = 0x40,
        LowResNistAlgorithms = 0x80,
        // The score names the callers use. HighResolutionDp, OptDp and Nist are the three RenriNor
        // scores (tested bit by bit); the combinations are the OR of the scores they compute.
        None = NoAlgorithms,
        NoSelection = NoAlgorithms,
        HighResolutionDp = HighResAlgorithm,
        High = HighResolutionDp,
        HighRes = HighResolutionDp,
        HighResSearch = HighResolutionDp,
        OptDp = LowResAlgorithm,
        Opt = OptDp,
        Optdp = OptDp,
        OptimalSearch = OptDp,
        Nist = NistAlgorithm,
        NistSearch = Nist,
        NistMsms = Nist,
        HighOpt = HighResolutionDp | OptDp,
        OptimalFullSearch = HighOpt,
        HighNist = HighResolutionDp | Nist,
        HighResAndNistOnly = HighNist,
        ExhaustiveSeach = HighNist,
        LowRes = HighNist,
        OptNist = OptDp | Nist,
        LowResAndNistOnly = OptNist,
        ALL = OptNist,
        Microbio = OptNist,
        All = HighResolutionDp | OptDp | Nist,
        HighResLowResDpAndNist = All,
        HighResFullSearch = All,
        Abio = All,
        // The correlation scores (014); the flag-style ones are tested with a bitwise AND.
        CorrelationScore = HmaAlgorithm,
        EuclideanDistanceScore = 0x100,
        CosineCorrelationScore = 0x200,
        WeightedCosineCorrelationScore = 0x400,
        CosineCorrelationScoreWithDelta = 0x800,
        WeightedDotProductScore = 0x1000,
        PearsonCorrelationScore = 0x2000,
        SpearmanCorrelationScore = 0x4000
    }

    /// <summary>
    /// Only six distinct values exist (0 to 5), and every alias maps onto one of them. Optdp sorts
    /// by HighResScore (0), and MasslistMatch is 5, the same value as Formula. Enum.ToString on an
    /// aliased value can return any of its names, so compare values, not names.
    /// </summary>
    public enum SortType
    {
        HighResScore = 0,
        ClassicScore = 1,
        OptDpScore = 2,
        NistScore = 3,
        CompoundName = 4,
        Formula = 5,
        // The names the callers use, each joined to the score it sorts by.
        SortByHighresScore = HighResScore,
        Hrms = HighResScore,
        HighFreq = HighResScore,
        Optdp = HighResScore,
        Score = ClassicScore,
        OptdpScore = OptDpScore,
        SortByOptDspScore = OptDpScore,
        DotProduct = OptDpScore,
        OpenSearch = OptDpScore,
        Frag = OptDpScore,
        SortByNistScore = NistScore,
        Nist = NistScore,
        NIST = NistScore,
        Compound = CompoundName,
        MasslistMatch = 5
    }

    /// <summary>
    /// Both properties are null until set, because there is no constructor.
    /// </summary>
    public class LibrarySearchParameter
    {
        public MassSpectrum QueryScan { get; set; }

        public SearchFilterParameter SearchFilterParameter { get; set; }
    }

    public class TimeRange
    {
        /// <summary>
        /// Both bounds start at -1 rather than 0, so a range left at its defaults can be told apart
        /// from one set to begin at zero. Nothing checks that StartTime is at most EndTime.
        /// </summary>
        public TimeRange()
        {
            StartTime = -1;
            EndTime = -1;
        }

        public Double StartTime { get; set; }
        public Double EndTime { get; set; }
    }

    public class MassRange
    {
        /// <summary>
        /// Like TimeRange, both bounds start at -1, and LowMass is not checked against HighMass.
        /// </summary>
        public MassRange()
        {
            LowMass = -1;
            HighMass = -1;
        }

        public Double LowMass { get; set; }

        public Double HighMass { get; set; }
    }

    /// <summary>
    /// The two lists are read as pairs by index, but nothing makes them the same length, and both
    /// are null until assigned.
    /// </summary>
    public class MassSpectrum
    {
        public List<Double> PreferredMasses { get; set; }

        public List<Double> PreferredIntensities { get; set; }
    }

    /// <summary>
    /// Orbitrap, IonTrap and TQMS are aliases of FT, IT and Q, so only seven distinct values (0 to
    /// 6) exist.
    /// </summary>
    public enum MassAnalyserType { FT, IT, Q, SECTOR, TOF, THEORETICAL, UNKNOWN, Orbitrap = FT, IonTrap = IT, TQMS = Q }


    public enum IonActivation { CID, HCD, EIEIO, PID, ECD, SID, AIMR, IRMPD, SORI, PSD, UNKNOWN }

    public enum IonisationMethod
    {
        ESI,
        APCI,
        EI,
        CI,
        MALDI,
        NSI,
        FI,
        TSP,
        PI,
        FAB,
        SALDI,
        THI,
        SIMS,
        PDMS,
        IRLD,
        SPS,
        FD,
        MPI,
        MIMS,
        GD,
        UNKNOWN
    }

    /// <summary>
    /// Positive is 0, so any unset PolarityType field defaults to Positive.
    /// </summary>
    public enum PolarityType { Positive, Negative }


    /// <summary>
    /// With no constructor, every list and range is null and every number is 0. ForwardSearch is
    /// false, SelectedAlgorithm is NoAlgorithms (0) and SortTypeValue is HighResScore (0). These
    /// defaults differ from those SearchParameters sets.
    /// </summary>
    public class SearchFilterParameter
    {
        public List<MassAnalyserType> AnalyzerTypes { get; set; }

        public List<IonActivation> IonActivations { get; set; }

        public List<IonisationMethod> IonisationMethods { get; set; }

        public List<String> CompoundClasses { get; set; }

        public MassRange MassRange { get; set; }

        public TimeRange TimeRange { get; set; }

        public PolarityType Polarity { get; set; }

        public Double PrecursorPeak { get; set; }

        public Double IonActivationEnergy { get; set; }

        public Double IonActivationTolerance { get; set; }

        public List<Double> Accuracy { get; set; }

        public Double MatchFactorThreshold { get; set; }

        public SortType SortTypeValue { get; set; }

        public Double SearchTolerance { get; set; }

        public Double IntensityThreshold { get; set; }

        public ToleranceMode SearchToleranceMode { get; set; }

        public Boolean ForwardSearch { get; set; }

        public Boolean RemovePrecursorIon { get; set; }

        public Boolean UseAutomaticIntensityThresholdFilter { get; set; }

        public Boolean UseAutomaticFragmentTolerance { get; set; }

        public SearchAlgorithm SelectedAlgorithm { get; set; }

        public Int32 NumberOfPeaksToUse { get; set; }

        public Int32 TopNResults { get; set; }

    }
}

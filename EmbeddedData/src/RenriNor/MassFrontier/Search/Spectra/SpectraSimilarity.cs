/*
 * Extension methods that score how similar an unknown mass spectrum is to a library spectrum,
 * returning a nullable double. The MSSpectrum and ShortMSSpectrum overloads fix the peak and
 * peak-list types and forward to the generic forms. Those taking SpectrumSearchParameters unpack
 * its fields. All of them end in one private method that builds a ComparisonState, and Compare
 * then picks a scorer by SpectraCompareType. Some scorer inputs come from fixed offsets in
 * EmbeddedResourceReader's decoded data rather than from the caller.
 */
using System;
using EmbeddedData;
using RenriNor.MassFrontier.MSSpectra;
using RenriNor.MassFrontier.MSSpectra.Generic;

namespace RenriNor.MassFrontier.Search.Spectra
{
    public static class SpectraSimilarity
    {
        /// <summary>
        /// Binds TPeak to ExMSPeak and TPeakList to NotificationHugePeakArray, then calls the
        /// generic parameters overload.
        /// </summary>
        public static double? Similarity(this MSSpectrum unknown, MSSpectrum library, SpectraCompareType compareType, SpectrumSearchParameters parms)
        {
            return unknown.Similarity<MSSpectrum, ExMSPeak, NotificationHugePeakArray<ExMSPeak>>(
                library, compareType, parms);
        }

        /// <summary>
        /// Binds TPeak to MSPeak and TPeakList to HugePeakArray for short spectra.
        /// </summary>
        public static double? Similarity(this ShortMSSpectrum unknown, ShortMSSpectrum library, SpectraCompareType compareType, SpectrumSearchParameters parms)
        {
            return unknown.Similarity<ShortMSSpectrum, MSPeak, HugePeakArray<MSPeak>>(library, compareType, parms);
        }

        public static double? Similarity<TSpectrum, TPeak, TPeakList>(this TSpectrum unknown, TSpectrum library,
            SpectraCompareType compareType, SpectrumSearchParameters parms)
            where TSpectrum : ShortMSSpectrum<TPeak, TPeakList>
            where TPeak : MSPeak, new()
            where TPeakList : class, IPeakArray<TPeak>, new()
        {
            // parms must not be null, because its fields are read directly. The normalized score
            // from the private overload is discarded, and only the nullable result reaches the
            // caller.
            double c;
            return Similarity<TSpectrum, TPeak, TPeakList>(unknown, library, out c, compareType, parms.IdentitySearch, parms.AlignSpectra, 
                parms.Threshold, parms.NHighestPeaks, parms.AccuracyFactor);
        }

        /// <summary>
        /// The optional defaults match SpectrumSearchParameters.SetDefaultValues: no alignment,
        /// threshold 0, NHighestPeaks 0, accuracy factor 1.
        /// </summary>
        public static double? Similarity(this MSSpectrum unknown, MSSpectrum library, SpectraCompareType compareType, bool identitySearch, 
            bool alignSpectra = false, double threshold = 0, int NHighestPeaks = 0, double accuracyFactor = 1)
        {
            return unknown.Similarity<MSSpectrum, ExMSPeak, NotificationHugePeakArray<ExMSPeak>>(
                library, compareType, identitySearch, alignSpectra, threshold, NHighestPeaks, accuracyFactor);
        }

        public static double? Similarity(this ShortMSSpectrum unknown, ShortMSSpectrum library, SpectraCompareType compareType, bool identitySearch, 
            bool alignSpectra = false, double threshold = 0, int NHighestPeaks = 0, double accuracyFactor = 1)
        {
            return unknown.Similarity<ShortMSSpectrum, MSPeak, HugePeakArray<MSPeak>>(library, compareType, identitySearch, alignSpectra, threshold, NHighestPeaks, accuracyFactor);
        }

        public static double? Similarity<TSpectrum, TPeak, TPeakList>(this TSpectrum unknown, TSpectrum library, SpectraCompareType compareType,
            bool identitySearch, bool alignSpectra = false, double threshold = 0, int NHighestPeaks = 0, double accuracyFactor = 1)
            where TSpectrum : ShortMSSpectrum<TPeak, TPeakList>
            where TPeak : MSPeak, new()
            where TPeakList : class, IPeakArray<TPeak>, new()
        {
            double c;
            return Similarity<TSpectrum, TPeak, TPeakList>(unknown, library, out c, compareType, identitySearch, alignSpectra, threshold, NHighestPeaks, accuracyFactor);
        }

        /// <summary>
        /// Every public overload ends here, so any change to how the state is prepared affects all
        /// callers.
        /// </summary>
        private static double? Similarity<TSpectrum, TPeak, TPeakList>(this TSpectrum unknown, TSpectrum library, out double normalized_score, 
            SpectraCompareType compareType, bool identitySearch, bool alignSpectra = false, double threshold = 0, int NHighestPeaks = 0, 
            double accuracyFactor = 1) 
            where TSpectrum : ShortMSSpectrum<TPeak, TPeakList>
            where TPeak : MSPeak, new()
            where TPeakList : class, IPeakArray<TPeak>, new()
        {
            ComparisonState state = default(ComparisonState);

            normalized_score = EmbeddedResourceReader.ReadDouble(2068);

            // Version and the extended-mode switch are read from the decoded resource at fixed
            // offsets. Any nonzero Int32 at offset 2080 turns extendedMode on.
            state.Version = EmbeddedResourceReader.ReadInt32(2076);
            state.UnknownPeaks = null;
            state.LibraryPeaks = null;
            state.MatchedPeaks = null;
            state.UnknownWeights = null;
            state.LibraryWeights = null;

            return Compare<TSpectrum, TPeak, TPeakList>(compareType, unknown, library, state, threshold, NHighestPeaks, accuracyFactor,
                identitySearch, EmbeddedResourceReader.ReadInt32(2080) != 0, alignSpectra, out normalized_score);
        }

        /// <summary>
        /// All arguments are passed unchanged to the chosen scorer, and normalized_score is
        /// whatever that scorer writes out.
        /// </summary>
        private static double? Compare<TSpectrum, TPeak, TPeakList>(SpectraCompareType compareType, TSpectrum unknown, TSpectrum library,
            ComparisonState state, double threshold, int NHighestPeaks, double accuracyFactor, bool identitySearch, bool extendedMode,
            bool alignSpectra, out double normalized_score)
            where TSpectrum : ShortMSSpectrum<TPeak, TPeakList>
            where TPeak : MSPeak, new()
            where TPeakList : class, IPeakArray<TPeak>, new()
        {
            // RenriNor, NIST and WDist each map to a separate scorer class that is created fresh
            // on every call. Any other compareType throws NotImplementedException.
            switch (compareType)
            {
                case SpectraCompareType.RenriNor:
                    return new SpectralSimilarityScorer<TSpectrum, TPeak, TPeakList>().CalculateSimilarity(unknown, library, state,
                        threshold, NHighestPeaks, accuracyFactor, identitySearch, extendedMode, alignSpectra, out normalized_score);
                case SpectraCompareType.NIST:
                    return new SpectrumSimilarityCalculator<TSpectrum, TPeak, TPeakList>().CalculateSimilarity(unknown, library, state,
                        threshold, NHighestPeaks, accuracyFactor, identitySearch, extendedMode, alignSpectra, out normalized_score);
                case SpectraCompareType.WDist:
                    return new SpectrumDistanceCalculator<TSpectrum, TPeak, TPeakList>().CalculateSimilarity(unknown, library, state,
                        threshold, NHighestPeaks, accuracyFactor, identitySearch, extendedMode, alignSpectra, out normalized_score);
                default:
                    throw new NotImplementedException();
            }
        }
    }
}

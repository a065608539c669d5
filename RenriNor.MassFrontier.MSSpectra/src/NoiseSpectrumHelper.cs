/*
 * Extension methods that combine a sequence of NoiseMSSpectrum objects into one new spectrum.
 * Shorter overloads fill in Tolerance's default accuracy and quantile and an uncancelable token,
 * then fall through to the full overload. The full overload builds an empty spectrum, merges the
 * inputs' properties into it, and hands it to AverageSpectra.AverageInternal. The result is
 * returned only if that call reports success. Averaging and merging differ only in the
 * abundance-cumulation flag.
 */
using System;
using System.Collections.Generic;
using RenriNor.Interfaces;
using RenriNor.MassFrontier.MSSpectra.Generic;
using RenriNor.MassFrontier.Tolerance;

namespace RenriNor.MassFrontier.MSSpectra
{
    public static class NoiseSpectrumHelper
    {
        /// <summary>
        /// Each overload in this chain adds one default and calls the next longer one.
        /// </summary>
        public static NoiseMSSpectrum AverageSpectrum(this IEnumerable<NoiseMSSpectrum> list, bool normalizeAbundance)
        {
            return AverageSpectrum(list, normalizeAbundance, Tolerance.Tolerance.DefaultAccuracy);
        }


        public static NoiseMSSpectrum AverageSpectrum(this IEnumerable<NoiseMSSpectrum> list, bool normalizeAbundance,
            double accuracyFactor)
        {
            return AverageSpectrum(list, normalizeAbundance, accuracyFactor, Tolerance.Tolerance.DefaultQuantile);
        }


        public static NoiseMSSpectrum AverageSpectrum(this IEnumerable<NoiseMSSpectrum> list, bool normalizeAbundance,
            double accuracyFactor, double quantile)
        {
            // Runs without cancellation instead of asking the caller for a token.
            return AverageSpectrum(list, normalizeAbundance, accuracyFactor, quantile, System.Threading.CancellationToken.None);
        }

        public static NoiseMSSpectrum AverageSpectrum(this IEnumerable<NoiseMSSpectrum> list, bool normalizeAbundance,
            double accuracyFactor, double quantile, System.Threading.CancellationToken token, IProgress<ProgressValue> progress = null)
        {
            var avgSpec = new NoiseMSSpectrum();
            // Properties are merged into the target before any peaks are combined.
            avgSpec.MergeProperties(list);

            // Averaging always passes true for the flag that MergeSpectrum takes from its caller
            // as cummulateAbundances.
            if (AverageSpectra.AverageInternal(avgSpec, list, accuracyFactor, true, normalizeAbundance, quantile, token, progress))
                return avgSpec;

            // A false result from AverageInternal comes back as null rather than as a partly
            // filled spectrum.
            return null;
        }


        /// <summary>
        /// Same chain of defaults as AverageSpectrum, with the extra cummulateAbundances flag
        /// passed through at each step.
        /// </summary>
        public static NoiseMSSpectrum MergeSpectrum(this IEnumerable<NoiseMSSpectrum> list, bool cummulateAbundances,
            bool normalizeAbundance)
        {
            return MergeSpectrum(list, cummulateAbundances, normalizeAbundance, Tolerance.Tolerance.DefaultAccuracy);
        }


        public static NoiseMSSpectrum MergeSpectrum(this IEnumerable<NoiseMSSpectrum> list, bool cummulateAbundances,
            bool normalizeAbundance, double accuracyFactor)
        {
            return MergeSpectrum(list, cummulateAbundances, normalizeAbundance, accuracyFactor, Tolerance.Tolerance.DefaultQuantile);
        }


        public static NoiseMSSpectrum MergeSpectrum(this IEnumerable<NoiseMSSpectrum> list, bool cummulateAbundances,
            bool normalizeAbundance, double accuracyFactor, double quantile)
        {
            return MergeSpectrum(list, cummulateAbundances, normalizeAbundance, accuracyFactor, quantile, System.Threading.CancellationToken.None);
        }

        public static NoiseMSSpectrum MergeSpectrum(this IEnumerable<NoiseMSSpectrum> list, bool cummulateAbundances,
            bool normalizeAbundance, double accuracyFactor, double quantile, System.Threading.CancellationToken token, IProgress<ProgressValue> progress = null)
        {
            var avgSpec = new NoiseMSSpectrum();
            avgSpec.MergeProperties(list);

            // Unlike AverageSpectrum, the caller's cummulateAbundances value goes to
            // AverageInternal here.
            if (AverageSpectra.AverageInternal(avgSpec, list, accuracyFactor, cummulateAbundances, normalizeAbundance, quantile, token, progress))
                return avgSpec;

            return null;
        }
    }
}

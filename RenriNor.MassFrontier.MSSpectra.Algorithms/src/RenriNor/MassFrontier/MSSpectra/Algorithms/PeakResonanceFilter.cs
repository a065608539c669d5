/*
 * Finds peaks whose ±Delta m/z window holds far more peaks of similar abundance than the
 * spectrum's average density, and can strip the similar neighbours around them. FindResonacePeaks
 * does the detection. IsSpectrumValid reports whether detection found nothing. ClearResonance
 * either takes the caller's peak list or runs detection itself before removing peaks. The generic
 * methods hold all the logic, while the MSSpectrum and ShortMSSpectrum overloads fix the peak and
 * peak-array types and pass the call on.
 */
namespace RenriNor.MassFrontier.MSSpectra.Algorithms
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using MassFrontier.MSSpectra;
    using MassFrontier.MSSpectra.Generic;

    public static class PeakResonanceFilter
    {
        /// <summary>
        /// Uses PeakResonanceFilterParameters.Default for the thresholds.
        /// </summary>
        public static void ClearResonance<TPeak, TPeakList>(BaseMSSpectrum<TPeak, TPeakList> spectrum, IEnumerable<TPeak> resonancePeaks = null) where TPeak : BaseMSPeak, new() where TPeakList : class, IPeakArray<TPeak>, new()
        {
            ClearResonance(spectrum, PeakResonanceFilterParameters.Default, resonancePeaks);
        }

        public static void ClearResonance<TPeak, TPeakList>(BaseMSSpectrum<TPeak, TPeakList> spectrum, PeakResonanceFilterParameters parameters, IEnumerable<TPeak> resonancePeaks = null) where TPeak : BaseMSPeak, new() where TPeakList : class, IPeakArray<TPeak>, new()
        {
            // Passing a list skips detection, so a list obtained from IsSpectrumValid can be
            // reused without a second scan.
            if (resonancePeaks == null)
                resonancePeaks = FindResonacePeaks(spectrum, parameters);
            var filtredPeaks = new List<TPeak>();
            foreach (var peak in resonancePeaks)
            {
                var cp = peak;
                // Selects a peak only if it is not in the resonance list, lies within cp.Mass ±
                // Delta, and its abundance differs from cp's by at most RelativeIntensityTreshhold
                // times cp's. So resonance peaks survive and only their look-alike neighbours are
                // removed. The query is lazy, but AddRange enumerates it at once, before any
                // removal changes the spectrum.
                var isolationIons = spectrum.Where(c => !(resonancePeaks.Contains(c) || (c.Mass > cp.Mass + parameters.Delta || c.Mass < cp.Mass - parameters.Delta) || Math.Abs(c.Abund - cp.Abund) > parameters.RelativeIntensityTreshhold * cp.Abund));
                // A neighbour near several resonance peaks is added once for each of them.
                filtredPeaks.AddRange(isolationIons);
            }
            // Removal happens once, after neighbours for every resonance peak are collected.
            spectrum.RemovePeaks(filtredPeaks);
        }

        public static bool IsSpectrumValid<TPeak, TPeakList>(BaseMSSpectrum<TPeak, TPeakList> spectrum, out List<TPeak> resonancePeaks) where TPeak : BaseMSPeak, new() where TPeakList : class, IPeakArray<TPeak>, new()
        {
            resonancePeaks = FindResonacePeaks(spectrum, PeakResonanceFilterParameters.Default);
            // A null spectrum makes detection return null, which counts as valid.
            return resonancePeaks != null ? resonancePeaks.Count == 0 : true;
        }

        public static bool IsSpectrumValid<TPeak, TPeakList>(BaseMSSpectrum<TPeak, TPeakList> spectrum, PeakResonanceFilterParameters parameters, out List<TPeak> resonancePeaks) where TPeak : BaseMSPeak, new() where TPeakList : class, IPeakArray<TPeak>, new()
        {
            resonancePeaks = FindResonacePeaks(spectrum, parameters);
            return resonancePeaks != null ? resonancePeaks.Count == 0 : true;
        }

        public static List<TPeak> FindResonacePeaks<TPeak, TPeakList>(BaseMSSpectrum<TPeak, TPeakList> spectrum, PeakResonanceFilterParameters parameters) where TPeak : BaseMSPeak, new() where TPeakList : class, IPeakArray<TPeak>, new()
        {
            if (spectrum == null)
                return null;
            var originalSort = spectrum.SortMode;
            var resonacePeaks = new List<TPeak>();
            try
            {
                // Read before re-sorting; the relative intensities below are percentages of this
                // maximum.
                var maxAbundance = spectrum.FindMaxAbund();
                // The finally block restores the caller's sort mode even if detection throws.
                spectrum.SortMode = PeakSortType.MZSorted;
                double maxMZDist = spectrum.FindMaxMZValue() - spectrum.FindMinMZValue();
                // Expected number of peaks per window of width 2·Delta across the whole m/z span.
                // For example, 100 peaks over 500 m/z with Delta 5 gives 500/10 = 50 windows, so
                // density is 2. A zero span makes this infinite, so no peak can pass the density
                // test.
                double density = spectrum.Count / (maxMZDist / (parameters.Delta * 2));
                int idx = 0;
                while (idx < spectrum.Count)
                {
                    var mp = spectrum[idx];
                    // Only peaks above MinEvaluatedRelativeIntesity percent of the maximum are
                    // examined, so weaker ones are never flagged.
                    if (100.0 * mp.Abund / maxAbundance > parameters.MinEvaluatedRelativeIntesity)
                    {
                        // Counts peaks within ±Delta m/z whose abundance is strictly within
                        // RelativeIntensityTreshhold·mp.Abund of mp's, including mp itself.
                        var Ni = spectrum.Count(c => Math.Abs(c.Abund - mp.Abund) < parameters.RelativeIntensityTreshhold * mp.Abund && c.Mass <= mp.Mass + parameters.Delta && c.Mass >= mp.Mass - parameters.Delta);
                        // Both limits are strict: with density 2 and DensityRationTreshold 3, Ni
                        // must be at least 7 and also exceed MinNumberOfPeaksInRange.
                        if (Ni > density * parameters.DensityRationTreshold && Ni > parameters.MinNumberOfPeaksInRange)
                            resonacePeaks.Add(mp);
                     }
                     ++idx;
                }
            }
            finally
            {
                spectrum.SortMode = originalSort;
            }
            return resonacePeaks;
        }

        
        public static void ClearResonance(MSSpectrum spectrum, IEnumerable<ExMSPeak> resonancePeaks = null)
        {
            ClearResonance(spectrum, PeakResonanceFilterParameters.Default, resonancePeaks);
        }

        
        public static void ClearResonance(MSSpectrum spectrum, PeakResonanceFilterParameters parameters, IEnumerable<ExMSPeak> resonancePeaks = null)
        {
            // The count read before filtering is written back to spectrum.Count in finally,
            // whether or not removal succeeds.
            var peakCount = spectrum.Peaks.Count;
            try
            {
                ClearResonance<ExMSPeak, NotificationHugePeakArray<ExMSPeak>>(spectrum, parameters, resonancePeaks);
            }
            finally
            {
                spectrum.Count = peakCount;
            }
        }

        /// <summary>
        /// Uses the default parameters and discards the found peaks.
        /// </summary>
        public static bool IsSpectrumValid(MSSpectrum spectrum)
        {
            List<ExMSPeak> resonacePeaks;
            return IsSpectrumValid(spectrum, out resonacePeaks);
        }

        public static bool IsSpectrumValid(MSSpectrum spectrum, out List<ExMSPeak> resonancePeaks)
        {
            return IsSpectrumValid<ExMSPeak, NotificationHugePeakArray<ExMSPeak>>(spectrum, out resonancePeaks);
        }

        public static bool IsSpectrumValid(MSSpectrum spectrum, PeakResonanceFilterParameters parameters, out List<ExMSPeak> resonancePeaks)
        {
            return IsSpectrumValid<ExMSPeak, NotificationHugePeakArray<ExMSPeak>>(spectrum, parameters, out resonancePeaks);
        }

        public static List<ExMSPeak> FindResonacePeaks(MSSpectrum spectrum, PeakResonanceFilterParameters parameters)
        {
            return FindResonacePeaks<ExMSPeak, NotificationHugePeakArray<ExMSPeak>>(spectrum, parameters);
        }


        /// <summary>
        /// Forwards with MSPeak and HugePeakArray as the type arguments.
        /// </summary>
        public static bool IsSpectrumValid(ShortMSSpectrum spectrum, out List<MSPeak> resonancePeaks)
        {
            return IsSpectrumValid<MSPeak, HugePeakArray<MSPeak>>(spectrum, out resonancePeaks);
        }

        public static bool IsSpectrumValid(ShortMSSpectrum spectrum, PeakResonanceFilterParameters parameters, out List<MSPeak> resonancePeaks)
        {
            return IsSpectrumValid<MSPeak, HugePeakArray<MSPeak>>(spectrum, parameters, out resonancePeaks);
        }

        public static List<MSPeak> FindResonacePeaks(ShortMSSpectrum spectrum, PeakResonanceFilterParameters parameters)
        {
            return FindResonacePeaks<MSPeak, HugePeakArray<MSPeak>>(spectrum, parameters);
        }

        
    }
}

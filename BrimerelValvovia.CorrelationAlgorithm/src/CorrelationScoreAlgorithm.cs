/*
 * Scores a query scan against a library scan. CalculateScore writes the configured tolerance unit
 * and value onto both scans. It then passes them, in an order set by the search direction, to a
 * new SpectrumPeakMath, which reads the first argument's preferred peaks and the second argument's
 * centroid scan.
 */
using BrimerelValvovia.CommonCore.Data.Business;

namespace BrimerelValvovia.CorrelationAlgorithm
{
    public class CorrelationScoreAlgorithm
    {
        /// <summary>
        /// Defaults are a 5 ppm tolerance, ten peaks to correlate and intensity weighting.
        /// </summary>
        public CorrelationScoreAlgorithm()
        {
            MassToleranceType = ToleranceMode.Ppm;
            MassToleranceValue = 5;
            NumberOfPeaksToCorrelate = 10;
            UseIntensities = true;
        }

        public ToleranceMode MassToleranceType { get; set; }
        public double MassToleranceValue { get; set; }
        public int NumberOfPeaksToCorrelate { get; set; }
        public bool UseIntensities { get; set; }

        public double CalculateScore(Scan queryScan, Scan libraryScan, double[] arrayMasses, bool[] arrayMatches, bool isForwardSearch)
        {
            // Both scans get the same unit and value, so the coarser-unit choice in
            // SpectrumPeakMath sees matching settings.
            libraryScan.ToleranceUnit = queryScan.ToleranceUnit = MassToleranceType;
            libraryScan.MassResolution = queryScan.MassResolution = MassToleranceValue;

            // A reverse search swaps the roles, so the library's preferred peaks are compared
            // against the query's centroid scan.
            if (isForwardSearch)
                return SubtractAndUpdateCorrelations(queryScan, libraryScan, NumberOfPeaksToCorrelate, UseIntensities, arrayMasses, arrayMatches);
            return SubtractAndUpdateCorrelations(libraryScan, queryScan, NumberOfPeaksToCorrelate, UseIntensities, arrayMasses, arrayMatches);
        }

        private static double SubtractAndUpdateCorrelations(Scan queryScan, Scan libraryScan, int peaksToUse, bool useIntensities, double[] masses, bool[] matchedMasses)
        {
            var spectrumPeakMath = new SpectrumPeakMath();
            return spectrumPeakMath.GetCorrelation(queryScan, libraryScan, masses, matchedMasses, peaksToUse, useIntensities);
        }
    }
}

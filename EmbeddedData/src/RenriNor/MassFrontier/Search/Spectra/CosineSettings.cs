using RenriNor.MassFrontier.MSSpectra;
using RenriNor.MassFrontier.MSSpectra.Generic;

namespace RenriNor.MassFrontier.Search.Spectra
{
    /// <summary>
    /// Specifies weight of factors used in the Cosine similarity calculation
    /// </summary>
    public static class CosineSettings
    {
        /// <summary>
        /// Single shared calculator instance for the full MSSpectrum peak type; it is static, so
        /// every caller in the process uses the same object.
        /// </summary>
        internal static EmbeddedData.SpectrumSimilarity<MSSpectrum, ExMSPeak, NotificationHugePeakArray<ExMSPeak>> Calculator =
            new EmbeddedData.SpectrumSimilarity<MSSpectrum, ExMSPeak, NotificationHugePeakArray<ExMSPeak>>();

        /// <summary>
        /// Property specifies weight of the peak Intensity 
        /// </summary>
        public static double IntensityWeight
        {
            // Reads go to the scorer's static weight each time, so the value is never cached here and a
            // change made through the setter shows on the next read.
            get { return EmbeddedData.SpectrumSimilarity<MSSpectrum, ExMSPeak, NotificationHugePeakArray<ExMSPeak>>.IntensityWeight; }
            set { EmbeddedData.SpectrumSimilarity<MSSpectrum, ExMSPeak, NotificationHugePeakArray<ExMSPeak>>.IntensityWeight = value; }
        }

        /// <summary>
        /// Property specifies weight of the peak Unit mass
        /// </summary>
        public static double MassWeight
        {
            get { return EmbeddedData.SpectrumSimilarity<MSSpectrum, ExMSPeak, NotificationHugePeakArray<ExMSPeak>>.MassWeight; }
            set { EmbeddedData.SpectrumSimilarity<MSSpectrum, ExMSPeak, NotificationHugePeakArray<ExMSPeak>>.MassWeight = value; }
        }

        /// <summary>
        /// Property specifies whether to use the intensity penalty for the peaks without match
        /// </summary>
        public static bool UsePenalty
        {
            // Like the weights, this is a process-wide setting that affects every similarity
            // calculation that reads it.
            get { return EmbeddedData.SpectrumSimilarity<MSSpectrum, ExMSPeak, NotificationHugePeakArray<ExMSPeak>>.UsePenalty; }
            set { EmbeddedData.SpectrumSimilarity<MSSpectrum, ExMSPeak, NotificationHugePeakArray<ExMSPeak>>.UsePenalty = value; }
        }
    }
}

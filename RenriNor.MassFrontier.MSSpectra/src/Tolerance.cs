using Singletons;

namespace RenriNor.MassFrontier.Tolerance
{
    /// <summary>
    /// Peak tolerance rules of the spectra code. It lives in the spectra assembly because it takes
    /// BaseMSPeak. The default accuracy factor and quantile are entries of the hidden embedded
    /// table, the same ones MSSpectraHelper reads.
    /// </summary>
    public static class Tolerance
    {
        public static double DefaultAccuracy
        {
            get { return SpectrumTable.ReadDouble(2892); }
        }

        public static double DefaultQuantile
        {
            get { return SpectrumTable.ReadDouble(2900); }
        }

        public static int calcPrecision(double mass, double accuracy, AccuracyUnit accuracyUnit)
        {
            return MSTolerance.GetPrecision(mass, accuracy, accuracyUnit);
        }

        /// <summary>
        /// The wider of the peak's accuracy and resolution.
        /// </summary>
        public static double GetAccuracy(double accuracy, double resolution)
        {
            return System.Math.Max(accuracy, resolution);
        }

        public static bool IsSimilarByAccuracy(double mass1, double accuracy1, double mass2, double accuracy2)
        {
            return MSTolerance.CompareMM(mass1, accuracy1, mass2, accuracy2);
        }

        /// <summary>
        /// True when mass lies inside the peak's accuracy window scaled by accuracyFactor.
        /// </summary>
        public static bool IsSimilarByAccuracy(MSSpectra.BaseMSPeak peak, double mass, double accuracyFactor)
        {
            return MSTolerance.CompareMM(peak.Mass, accuracyFactor * peak.Accuracy, mass, 0.0);
        }
    }
}

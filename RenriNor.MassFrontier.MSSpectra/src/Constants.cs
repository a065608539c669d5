namespace RenriNor.MassFrontier.MSSpectra
{
    /// <summary>
    /// Numbers of the peak and distance code. DEF_LARGEST_MASS_DIFF is the 3.1 search window
    /// that both ShortMSSpectrum.DistanceFactor.cs and ShortMSSpectrum.IdenticalPeaks.cs use.
    /// Where ShortMSSpectrum.DistanceFactor.cs does the same work with plain numbers, the value
    /// is taken from there: DEF_DIST_FACTOR is its factor 2 on neighbour gaps, DEF_ZERO_PEAK_INT
    /// its norm of 100 and DISTANCE_FACTOR_POW its 100 in the final blend. tiny follows
    /// NoiseMSPeak.Merge, which only guards against a zero sum; DOUBLE_EPS is the smallest
    /// positive double.
    /// </summary>
    internal static class Constants
    {
        internal const double tiny = 0.0;
        internal const double DOUBLE_EPS = double.Epsilon;
        internal const double DEF_LARGEST_MASS_DIFF = 3.1;
        internal const double DEF_DIST_FACTOR = 2.0;
        internal const double DEF_ZERO_PEAK_INT = 100.0;
        internal const double DISTANCE_FACTOR_POW = 100.0;
    }
}

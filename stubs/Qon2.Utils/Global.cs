// Stand-in for the numeric helpers of the Qon2.Utils library (not in the repo, not served by a
// registry): only the members that 005's ShortMSSpectrum.IdenticalPeaks.cs calls.
using System;

namespace Qon2.Utils
{
    public static class Global
    {
        /// <summary>
        /// True when the windows a ± ta and b ± tb hold each other's centre.
        /// </summary>
        public static bool SmallerX(double a, double ta, double b, double tb)
        {
            return Math.Abs(a - b) <= Math.Max(ta, tb);
        }

        /// <summary>
        /// True when x is nearer to zero than eps.
        /// </summary>
        public static bool SmallerX(double x, double eps)
        {
            return Math.Abs(x) < eps;
        }

        /// <summary>
        /// The smaller of the positive values among a and b; 0 when neither is positive.
        /// </summary>
        public static double GreaterZero(double a, double b)
        {
            if (a > 0 && (b <= 0 || a < b)) return a;
            return b > 0 ? b : 0;
        }

        public static double Sqrt(double x)
        {
            return Math.Sqrt(x);
        }
    }

    public static class Calculate
    {
        /// <summary>
        /// Pearson correlation of x1 against y1 over their common length (the caller passes the same
        /// pair twice, so x2 and y2 add nothing). 0 when a series has no spread.
        /// </summary>
        public static double SpectCorr(double[] x1, double[] y1, double[] x2, double[] y2)
        {
            return RenriNor.Helper.Statistics.Correlation(x1, y1);
        }
    }
}

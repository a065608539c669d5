/*
 * Wraps one peak together with a mass window [Left, Right) and its own relative and absolute
 * abundances, while mass, accuracy and resolution are forwarded to the wrapped peak. Two merge
 * peaks count as similar when either one's mass lies inside the other's window. Static comparers
 * order peaks by window width, then by relative abundance, or by an abundance alone.
 */
namespace RenriNor.MassFrontier.MSSpectra.Generic {
    public class MergePeak<TPeak> where TPeak : BaseMSPeak, new() {
        /// <summary>
        /// Stored as float, so doubles assigned through the properties keep only about seven
        /// significant digits.
        /// </summary>
        private float _relAbund;
        private float _absAbund;

        public MergePeak() {
        }

        public TPeak Peak { get; set; }
        public double Left { get; set; }
        public double Right { get; set; }
        public double Width { get { return Right - Left; } }

        /// <summary>
        /// Peak is null after construction and must be set before Mass, Accuracy or Resolution is
        /// used.
        /// </summary>
        public double Mass {
            get { return Peak.Mass; }
            set { Peak.Mass = value; }
        }

        public double Accuracy {
            get { return Peak.Accuracy; }
            set { Peak.Accuracy = value; }
        }

        public double Resolution {
            get { return Peak.Resolution; }
            set { Peak.Resolution = value; }
        }

        public double RelAbund {
            get { return _relAbund; }
            set { _relAbund = (float)value; }
        }

        public double AbsAbund {
            get { return _absAbund; }
            set { _absAbund = (float)value; }
        }

        public bool IsSimilarAs(MergePeak<TPeak> peak) {
            // Example: mass 100.0 with window [99.9, 100.1) is similar to a peak of mass 100.05,
            // but not to one of exactly 100.1, since the right edge is excluded.
            return (Mass >= peak.Left && Mass < peak.Right) || (peak.Mass >= Left && peak.Mass < Right);
        }

        private static int CompareAccuracy(double w1, double w2) {
            // A wider window yields -1, so in an ascending sort wider windows come first and the
            // narrowest last.
            if (!AreSameAccuracy(w1, w2)) return w1 > w2 ? -1 : 1;
            return 0;
        }

        public static bool AreSameAccuracy(double w1, double w2) {
            // Two zero widths would give 0/0 below, which fails the test, so they are matched
            // here.
            if ((w1 == 0 && w2 == 0) || (w1 == double.MaxValue && w2 == double.MaxValue))
                return true;
            if (w1 == double.MaxValue || w2 == double.MaxValue)
                return false;
            // Example: widths 0.002 and 0.0020000001 differ by 1e-10; divided by 0.0020000001 that
            // is 5e-8, below 1e-6, so they count as equal.
            return System.Math.Abs(w1 - w2) / System.Math.Max(w1, w2) < 1E-6;
        }

        public static int ComparePeakByAccuracyAndIntensity(MergePeak<TPeak> x, MergePeak<TPeak> y) {
            double w1 = x.Right - x.Left;
            double w2 = y.Right - y.Left;
            int deffAccuracy = CompareAccuracy(w1, w2);
            if (deffAccuracy != 0) return deffAccuracy;
            // For equal widths, lower relative abundance sorts first.
            if (x.RelAbund < y.RelAbund) return -1;
            if (x.RelAbund > y.RelAbund) return 1;
            return 0;
        }

        public static int ComparePeakByIntensityIncreased(MergePeak<TPeak> x, MergePeak<TPeak> y) {
            return x.RelAbund.CompareTo(y.RelAbund);
        }

        public static int ComparePeakByAbsIntensityDecreased(MergePeak<TPeak> x, MergePeak<TPeak> y) {
            // Arguments are swapped so the larger absolute abundance sorts first.
            return y.AbsAbund.CompareTo(x.AbsAbund);
        }
    }
}

/*
 * Extends the base precursor description with a mass accuracy and an asymmetric isolation window,
 * given as separate left and right widths around the precursor mass. The constructors pass the
 * mass and energy data to the base class and store only the three extra values. No setters exist,
 * so these values are fixed after construction. Equality builds on the base comparison and adds
 * the two widths. Three static helpers compare two precursors either by window overlap or by how
 * close their masses and widths are within tolerances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenriNor.Helper;

namespace RenriNor.MassFrontier.MSSpectra.Generic
{
    public partial class FullPrecursorInfo : SimplePrecursorInfo
    {
        /// <summary>
        /// Left and right widths are distances from Mass, not absolute bounds, so the window runs
        /// from Mass - left up to Mass + right.
        /// </summary>
        double _isoWL;
        double _isoWR;
        double _accuracy;

        public FullPrecursorInfo(double precursorMZ, double accuracy, double isoWidthLeft, double isoWidthRight, IEnumerable<IonActivation> energyTypes, IEnumerable<double> relEnergies)
            : base(precursorMZ, energyTypes, relEnergies)
        {
            _accuracy = accuracy;
            _isoWL = isoWidthLeft;
            _isoWR = isoWidthRight;
        }
        public FullPrecursorInfo(double precursorMZ, double accuracy, double isoWidthLeft, double isoWidthRight, IEnumerable<IonActivation> energyTypes, IEnumerable<double> relEnergies, IEnumerable<double> absEnergies)
            : base(precursorMZ, energyTypes, relEnergies, absEnergies)
        {
            _accuracy = accuracy;
            _isoWL = isoWidthLeft;
            _isoWR = isoWidthRight;
        }

        public FullPrecursorInfo(double precursorMZ, double accuracy, double isoWidthLeft, double isoWidthRight, IonActivation energyType, double relEnergy)
            : base(precursorMZ, energyType, relEnergy)
        {
            _accuracy = accuracy;
            _isoWL = isoWidthLeft;
            _isoWR = isoWidthRight;
        }
        /// <summary>
        /// Precursor Mass Accuracy
        /// </summary>
        public double Accuracy
        {
            get { return _accuracy; }
        }
        /// <summary>
        /// Isolation Width in Thompsons from left of precursor
        /// </summary>
        public double IsolationWidthLeft
        {
            get { return _isoWL; }
        }

        /// <summary>
        /// Provides the right offset of the isolationwidth, this means how many thompsons right of the precursor mass is still considered an isolated precursor
        /// </summary>
        public double IsolationWidthRight
        {
            get { return _isoWR; }
        }

        /// <summary>
        /// Accuracy takes no part in equality, so two instances that differ only in accuracy
        /// compare equal; base.Equals covers the mass, the activation types and both energy lists.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is FullPrecursorInfo))
                return false;
            
            FullPrecursorInfo fupi = (FullPrecursorInfo)obj;
            if (base.Equals(obj))
                if (this.IsolationWidthLeft == fupi.IsolationWidthLeft)
                    if (this.IsolationWidthRight == fupi.IsolationWidthRight)
                        return true;
            return false;
        }

        public override string ToString()
        {
            // For mass 500.2, accuracy 0.01 and widths 1 and 1.5 this gives "500.2 +- 0.01 (1 -
            // 1.5)".
            var result = "{0} +- {1} ({2} - {3})";
            var resultArray = new object[] {Mass, Accuracy, IsolationWidthLeft, IsolationWidthRight };
            return String.Format(result, resultArray);
        }

        /// <summary>
        /// The windows are closed intervals, so windows that only touch count as overlapping: mass
        /// 500 with widths 1/1 spans 499 to 501, and mass 502 with widths 1/1 spans 501 to 503; 499
        /// &lt;= 503 and 501 &lt;= 501, so the result is true.
        /// </summary>
        public static bool OverlappingIsolationWidths(FullPrecursorInfo x, FullPrecursorInfo y)
        {
            // The windows run from Mass - IsolationWidthLeft to Mass + IsolationWidthRight.
            return x.Mass - x.IsolationWidthLeft <= y.Mass + y.IsolationWidthRight && y.Mass - y.IsolationWidthLeft <= x.Mass + x.IsolationWidthRight;
        }

        public static bool NearPrecursors(FullPrecursorInfo x, FullPrecursorInfo y, double allowedDistance = 0.2)
        {
            // The tolerance is inclusive and applies to Mass alone; Accuracy and the widths are
            // ignored.
            return Math.Abs(x.Mass - y.Mass) <= allowedDistance;
        }

        public static bool NearPrecursorsAndWidths(FullPrecursorInfo x, FullPrecursorInfo y, double allowedPrecursorDistance = 0.2, double allowedWidthDistance = 0.2)
        {
            // Each width is compared on its own against the same tolerance, so left widths of 1.0
            // and 1.15 pass at the default 0.2; energies are not compared.
            if (Math.Abs(x.Mass - y.Mass) <= allowedPrecursorDistance)
                if (Math.Abs(x.IsolationWidthLeft - y.IsolationWidthLeft) <= allowedWidthDistance)
                    if (Math.Abs(x.IsolationWidthRight - y.IsolationWidthRight) <= allowedWidthDistance)
                        return true;
            return false;
        }
    }
}

/*
 * Holds a breakdown curve for one m/z, activation type and analyzer as a list of points kept in
 * ascending energy order. Add merges an intensity recorded at an energy already present into that
 * point instead of creating a second one. Copy takes the source's metadata plus deep clones of its
 * points. InsertInterpolatedPoints pads the curve ends with zero-intensity points at neighbouring
 * energies taken from a shared energy list, then trims redundant zero points from both ends.
 */
using RenriNor.Helper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenriNor.MassFrontier.MSSpectra.Algorithms
{
    public class BreakDownCurve
    {
        #region Dependencies

        private double _mz;
        private List<BreakDownPoint> _points = new List<BreakDownPoint>();
        private IonActivation _ia;
        private Analyzer _analyzer;

        #endregion

        #region Constructor

        public BreakDownCurve()
        {
            // MZ starts as NaN and both enumerations start as Unknown until a caller sets them.
            MZ = double.NaN;
            IonActivation = IonActivation.Unknown;
            Analyzer = Analyzer.Unknown;
        }

        #endregion

        #region Properties

        public double MZ
        {
            get { return _mz; }
            set { _mz = value; }
        }

        public IonActivation IonActivation
        {
            get { return _ia; }
            set { _ia = value; }
        }

        public Analyzer Analyzer
        {
            get { return _analyzer; }
            set { _analyzer = value; }
        }

        public BreakDownPoint Add(double energy, double intensity)
        {
            // Energies match only on exact double equality, so 10.0 and 10.0000001 become two
            // separate points.
            BreakDownPoint bdPoint = _points.FirstOrDefault(P => energy == P.Energy);
            if (bdPoint == null)
            {
                _points.Add(new BreakDownPoint(energy, intensity));
                // Sorting after each insert keeps index 0 as the lowest energy and the last index
                // as the highest, which InsertInterpolatedPoints depends on.
                _points.Sort((P1, P2) => P1.Energy.CompareTo(P2.Energy));
            }
            else
            {
                bdPoint.AddIntensity(intensity);
            }
            // Returns the existing point that received the intensity; for a new energy bdPoint was
            // never assigned, so the result is null.
            return bdPoint;
        }

        public IReadOnlyList<BreakDownPoint> Points
        {
            get { return _points; }
        }

        public int Count
        {
            get { return _points.Count; }
        }

        public virtual void Copy(BreakDownCurve src)
        {
            this.MZ = src.MZ;
            this.IonActivation = src.IonActivation;
            this.Analyzer = src.Analyzer;

            // Cloned points are appended to any points this curve already holds.
            foreach (BreakDownPoint point in src.Points)
                _points.Add(point.DeepClone() as BreakDownPoint);
        }

        #endregion

        #region Interpolation/Extrapolation

        internal void InsertInterpolatedPoints(double extrapolation_threshold, double overlap_threshold, List<double> maximum_energies)
        {
            if (Count == 0) return; //nothing to do

            // The low end is padded only when the first point has a positive replicate and lies
            // above extrapolation_threshold. Example: energies [10,20,30], first point 20 with
            // intensity 5, threshold 15, so a zero point at 10 is added and sorted in front.
            if (_points[0].Intensities.Any(E => E > 0))
            {
                if (_points[0].Energy > extrapolation_threshold)
                {
                    int idx = maximum_energies.FindIndex(E => E == _points[0].Energy);
                    double energy = maximum_energies[idx - 1];
                    BreakDownPoint bdPoint = Add(energy, 0);
                }
            }

            // This is read after the possible low-end insertion, so it indexes the current
            // highest-energy point.
            int last_index = Count - 1;

            if (_points[last_index].Intensities.Any(E => E > 0) && _points[last_index].Energy < overlap_threshold)
            {
                int idx = maximum_energies.FindIndex(E => E == _points[last_index].Energy);
                double energy = maximum_energies[idx + 1];
                BreakDownPoint bdPoint = Add(energy, 0);
            }

            // Leading points are dropped while both the first and second points are all zero. For
            // intensities 0,0,0,4 the result is 0,4, which keeps one zero point before the signal.
            while (Count > 1)
            {
                if (!_points[0].Intensities.All(E => E == 0) || !_points[1].Intensities.All(E => E == 0))
                    break;
                _points.RemoveAt(0);
            }

            // This mirrors the leading trim at the top end, walking downward until a point or its
            // lower neighbour has a non-zero intensity.
            for (int V = Count - 1; V > 0; V -= 1)
            {
                if (!_points[V].Intensities.All(E => E == 0))
                    break;

                if (!_points[V - 1].Intensities.All(E => E == 0))
                    break;
                _points.RemoveAt(V);
            }
        }

        #endregion
    }
}

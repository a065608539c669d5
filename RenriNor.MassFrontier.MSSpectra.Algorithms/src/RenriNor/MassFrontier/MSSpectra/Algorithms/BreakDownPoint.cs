/*
 * Stores one energy together with a growing array of replicate intensities. Each added intensity
 * extends the array by one element. Average and median summarize the replicates and return 0 when
 * there are none. DeepClone builds an empty point and fills it through Copy, giving it its own
 * intensity array.
 */
using RenriNor.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenriNor.MassFrontier.MSSpectra.Algorithms
{
    public class BreakDownPoint : IDeepCloneable
    {
        #region Dependencies

        private double[] _intensities;
        private double _energy;

        #endregion

        #region Constructor

        /// <summary>
        /// Intensities stays null until AddIntensity or Copy fills it.
        /// </summary>
        public BreakDownPoint()
        {
        }

        public BreakDownPoint(double energy, double intensity)
        {
            Energy = energy;
            AddIntensity(intensity);
        }

        #endregion

        #region Properties

        public double Energy
        {
            get { return _energy; }
            set { _energy = value; }
        }

        public void Copy(BreakDownPoint src)
        {
            Energy = src.Energy;
            if (src.Intensities == null)
            {
                _intensities = null;
                return;
            }
            // Copying into this point's own array means the clone never shares storage with the
            // source.
            Array.Resize(ref _intensities, src.Intensities.Length);
            Array.ConstrainedCopy(src.Intensities, 0, _intensities, 0, src.Intensities.Length);
        }

        public object DeepClone()
        {
            BreakDownPoint newPoint = new BreakDownPoint();
            newPoint.Copy(this);
            return newPoint;
        }

        /// <summary>
        /// The live array is returned, so writes through it change this point.
        /// </summary>
        public double[] Intensities
        {
            get { return _intensities; }
        }

        public double AverageIntensity
        {
            get
            {
                // Example: [2,4,9] gives 15/3 = 5.
                if (_intensities != null && _intensities.Length != 0)
                    return _intensities.Sum() / _intensities.Length;
                else
                    return 0;
            }
        }



        public double MedianIntensity
        {
            get
            {
                if (_intensities == null || _intensities.Length == 0)
                    return 0;

                // The values are sorted in a copy so the stored replicate order is untouched.
                // Example: [9,2,4,7] sorts to [2,4,7,9] with half_index 2, giving 0.5*(4+7) = 5.5.
                List<double> list = _intensities.ToList();
                list.Sort();
                int half_index = list.Count() / 2;
                if ((list.Count() % 2) == 1) //list.Count Modulus 2 = 1, meaning list.Count is odd
                {
                    return list[half_index];
                }
                else //list is even, no middle value, return interpolated double midvalue
                {
                    return 0.5 * (list[half_index] + list[half_index - 1]);
                }
            }
        }

        #endregion

        #region Functions

        public void AddIntensity(double intensity)
        {
            // A null array becomes length 1. Each call reallocates and copies, so n additions copy
            // on the order of n² elements in total.
            Array.Resize(ref _intensities, _intensities == null ? 0 + 1 : (_intensities.Length) + 1);
            _intensities[_intensities.Length - 1] = intensity;
        }

        #endregion
    }
}

/*
 * Records one detected peak with its flags, position, intensity, noise and label mass.
 * ElementalCalculator reads Intensity and LabelPeak to decide whether to search the peak, then
 * appends each composition hit to ElementalResults.
 */
using System;
using System.Collections.Generic;

namespace BrimerelValvovia.ElementalComposition
{
    public class PeakData
    {
        public double Relative
        {
            get;
            set;
        }

        public bool LockPeak
        {
            get;
            set;
        }

        public bool Modified
        {
            get;
            set;
        }

        public bool Reference
        {
            get;
            set;
        }

        public bool Exception
        {
            get;
            set;
        }

        public bool Merged
        {
            get;
            set;
        }

        public bool Fragmented
        {
            get;
            set;
        }

        public bool Saturated
        {
            get;
            set;
        }

        public int Scan
        {
            get;
            set;
        }

        /// <summary>
        /// the height of the basepeak in the scan
        /// </summary>
        public float BasePeak
        {
            get;
            set;
        }

        public double Position
        {
            get;
            set;
        }

        /// <summary>
        /// Must be above zero for the calculator to search this peak.
        /// </summary>
        public double Intensity
        {
            get;
            set;
        }

        public double Noise
        {
            get;
            set;
        }

        public double Baseline
        {
            get;
            set;
        }

        /// <summary>
        /// Null until the first hit; the calculator then creates the list and appends to it without
        /// clearing it.
        /// </summary>
        public List<CompositionResult> ElementalResults
        {
            get;
            set;
        }

        public double Charge
        {
            get;
            set;
        }

        public double Resolution
        {
            get;
            set;
        }

        public double Width
        {
            get;
            set;
        }

        /// <summary>
        /// Used as the search mass; a NaN, zero or negative value makes the calculator skip the
        /// peak.
        /// </summary>
        public double LabelPeak
        {
            get;
            set;
        }

        public double LabelPeakIntensity
        {
            get;
            set;
        }     
    }
}

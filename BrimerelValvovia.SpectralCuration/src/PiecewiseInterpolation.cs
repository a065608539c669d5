/*
 * Recalibrates a scan's centroid masses by mapping observed masses onto target masses along
 * straight-line segments between consecutive calibration pairs. The public overload stores the
 * lists and the endpoint option in properties. The private method then walks the centroid masses
 * with a cursor over the pairs and writes each corrected mass back in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrimerelValvovia.CommonCore.Data.Business;

namespace BrimerelValvovia.SpectralCuration
{
    public class PiecewiseInterpolation
    {
        #region Getter and Setters
        public List<double> ObservedMzList { get; set; }
        public List<double> TargetMzList { get; set; }
        public bool DoFixedEndpoints { get; set; }
        public int InterpolationType { get; set; }
        #endregion

        public PiecewiseInterpolation()
        {
            TargetMzList = new List<double>();
            ObservedMzList = new List<double>();
            DoFixedEndpoints = false;
            InterpolationType = 0;
        }

        #region Interface Methods
        public void LinearInterpolation(List<double> observedMzList, List<double> targetMzList, ref Scan scan, bool doFixedEndpoints = false)
        {
            TargetMzList = targetMzList;
            ObservedMzList = observedMzList;
            DoFixedEndpoints = doFixedEndpoints;
            LinearInterpolation(ref scan);
        }
        #endregion
        /// <summary>
        /// Piecewise interpolation.
        /// </summary>
        /// <param name="scan">Scan whose centroid masses are adjusted.</param>
        private void LinearInterpolation(ref Scan scan)
        {
            // Extra entries in the longer list are ignored, and with no pairs the scan is left
            // unchanged.
            int countMatchingPairs = Math.Min(ObservedMzList.Count, TargetMzList.Count);
            if (countMatchingPairs == 0)
                return;

            int c = 0;
            // With fixed endpoints, a lowest scan mass below the first pair anchors to itself, so
            // masses below the first pair are interpolated between it and that pair. Otherwise NaN
            // makes those masses shift by the first pair's offset.
            bool anchorLow = DoFixedEndpoints && scan.CentroidScan.Masses[0] < ObservedMzList[0];
            double baseTest = anchorLow ? scan.CentroidScan.Masses[0] : double.NaN;
            double baseTarget = anchorLow ? scan.CentroidScan.Masses[0] : double.NaN;
            double testMatch = ObservedMzList[c];
            double targetMatch = TargetMzList[c];

            for (int i = 0, L = scan.CentroidScan.Length; i < L; i++)
            {
                double testMass = scan.CentroidScan.Masses[i];
                // Passing the current pair makes it the lower bound of the segment; the cursor
                // moves by at most one pair per scan mass.
                if (testMass > testMatch)
                {
                    c++;
                    baseTest = testMatch;
                    baseTarget = targetMatch;

                    if (c < countMatchingPairs)
                    {
                        testMatch = ObservedMzList[c];
                        targetMatch = TargetMzList[c];
                    }
                    else if (DoFixedEndpoints)
                    {
                        // With fixed endpoints, the last scan mass anchors to itself, so masses
                        // above the last pair are interpolated toward no shift at the top.
                        testMatch = scan.CentroidScan.Masses[L - 1];
                        targetMatch = scan.CentroidScan.Masses[L - 1];
                    }
                    else
                    {
                        testMatch = double.NaN;
                        targetMatch = double.NaN;
                    }
                }

                // Example with pairs 100→100.1 and 200→200.3: for mass 150 the factor is 100.2 /
                // 100 = 1.002, giving 1.002 × 50 + 100.1 = 150.2.
                double factor = (targetMatch - baseTarget) / (testMatch - baseTest);
                if (!(double.IsNaN(baseTest)) && !(double.IsNaN(testMatch)))
                {
                    testMass = factor * (testMass - baseTest) + baseTarget;
                }
                else if (double.IsNaN(baseTest))
                {
                    // Below the first pair without fixed endpoints, a mass of 50 is shifted by the
                    // first pair's offset of 0.1 to 50.1.
                    testMass = testMass + targetMatch - testMatch;
                }
                else if (double.IsNaN(testMatch))
                {
                    // Past the last pair, a mass of 250 is shifted by the last pair's offset of
                    // 0.3 to 250.3.
                    testMass = testMass + baseTarget - baseTest;
                }

                // Any NaN result is stored as 0.
                scan.CentroidScan.Masses[i] = double.IsNaN(testMass) ? 0 : testMass;

            }
        }
    }
}

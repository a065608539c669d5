/*
 * Compares two peak lists and returns a similarity score. It also returns, through an out
 * parameter, an abundance-weighted tolerance figure in ppm. DistanceFactor2 can first estimate a
 * mass shift between the spectra. It then pairs each peak of this spectrum with peaks of the
 * other, using tolerances narrowed by neighbouring peaks. The paired normalized abundances go into
 * two parallel buffers, with zero where a peak has no partner, and CheckLen grows those buffers.
 * The score blends a mass-error term, the fraction of abundance that was matched, and the
 * correlation of the buffers. DistanceFactorTest can keep only the N most abundant peaks of deep
 * clones before passing them to DistanceFactor2Test.
 */
using System;
using System.Collections;
using System.Linq;
using RenriNor.Helper;
using RenriNor.MassFrontier.Tolerance;

namespace RenriNor.MassFrontier.MSSpectra.Generic
{
    public partial class ShortMSSpectrum<TPeak, TPeakList> : BaseMSSpectrum<TPeak, TPeakList> where TPeak : MSPeak, new()
    where TPeakList : class, IPeakArray<TPeak>, new()
    {
        /// <summary>
        /// Grows both buffers once the fill count comes within 10 of their length. Callers raise q
        /// by one at a time and call this after each step. Example: n = 200 on length 210 resizes
        /// to 220.
        /// </summary>
        private void CheckLen(int n, ref double[] a, ref double[] b)
        {
            // After a resize the length is at least n + 10, so the writes at q - 1 stay in range
            // until the next check fires.
            if (n >= a.Length - 10)
            {
                Array.Resize(ref a, n + Math.Max(10, n / 10));
                Array.Resize(ref b, n + Math.Max(10, n / 10));
            }
        }

        /// <summary>
        /// Returns 1.0 when no peak passes the threshold. Otherwise it returns the blended score:
        /// the product of the two parts for identity search, or their geometric mean otherwise.
        /// </summary>
        private double DistanceFactor2(ShortMSSpectrum<TPeak, TPeakList> spec, bool identitySearch, bool applyAlignment,
                                        double abundTreshold, double accuracyFactor, out double absAvgDist)
        {
            absAvgDist = 0;
            var as2 = 0.0;
            var bs2 = 0.0;
            var dirPerc = 0.0;
            // Both spectra are left m/z-sorted. The early breaks in the inner loops depend on
            // ascending mass.
            SortMode = PeakSortType.MZSorted;
            spec.SortMode = PeakSortType.MZSorted;

            var maxab1 = FindMaxAbund();
            var maxab2 = spec.FindMaxAbund();

            var q = 0;
            var as1 = 0.0;
            var bs1 = 0.0;
            var directFit = 0.0;
            // Marks peaks of spec whose abundance is already in directFit, so a peak matched
            // several times is counted once. The final loop uses it to find spec peaks that were
            // never matched.
            var id = new BitArray(spec.Count, false);

            var d = 0.0;

            double[] u1, u2;
            u1 = new double[Count + spec.Count];
            u2 = new double[Count + spec.Count];

            // dirPerc becomes the mean mass difference, weighted by the pair's mean normalized
            // abundance. Example: 100.02 against 100.00 with abundances 1.0 and 0.5 gives 0.02 *
            // 0.75 / 0.75 = 0.02. That shift is then subtracted from every mass of this spectrum.
            if (applyAlignment)
            {
                var w2 = 0.0;
                for (var i = 0; i < Count; i++)
                {
                    var p1 = this[i];
                    var n1 = p1.Abund / maxab1;

                    if (n1 < abundTreshold)
                        continue;

                    var m11 = p1.Mass;
                    var a1 = p1.Accuracy * accuracyFactor;
                    var index = spec.GetIndexForMass(0, m11, a1, false, Constants.DEF_LARGEST_MASS_DIFF * accuracyFactor);
                    if (index < 0)
                        continue;

                    for (var j = index; j < spec.Count; j++)
                    {
                        var p2 = spec[j];
                        var m21 = p2.Mass;
                        // The other spectrum's tolerance is widened 1.5 times only while
                        // estimating the shift.
                        var a2 = p2.Accuracy * accuracyFactor * 1.5;

                        var n2 = p2.Abund / maxab2;

                        if (n2 < abundTreshold)
                            continue;

                        if (!MSTolerance.CompareMM(m11, a1, m21, a2))
                            break;

                        dirPerc += (m11 - m21) * (n1 + n2) / 2;
                        w2 += (n1 + n2) / 2;
                    }
                }

                // With no pair found, dirPerc stays 0 and no shift is applied.
                if (!ExMath.AreIdentical(w2, 0.0))
                    dirPerc /= w2;
            }

            for (var i = 0; i < Count; i++)
            {
                var p1 = this[i];

                var m11 = p1.Mass - dirPerc;
                var a11 = 0.0;
                
                // The tolerance is capped at twice the gap to the nearest neighbour. Example:
                // accuracy 0.01 with a neighbour 0.003 away gives a11 = 0.006.
                if (i == 0)
                {
                    if (Count > i + 1)
                        a11 = Math.Min(p1.Accuracy * accuracyFactor, 2 * (MZ[i + 1] - dirPerc - m11));
                    else
                        a11 = p1.Accuracy * accuracyFactor;
                }
                else if (i == Count - 1)
                {
                    if (i > 0)
                        a11 = Math.Min(p1.Accuracy * accuracyFactor, 2 * (m11 - (MZ[i - 1] - dirPerc)));
                    else
                        a11 = p1.Accuracy * accuracyFactor;
                }
                else if ((i > 0) && (i < Count - 1))
                    a11 = Math.Min(p1.Accuracy * accuracyFactor, 2 * Math.Min(m11 - (MZ[i - 1] - dirPerc), MZ[i + 1] - dirPerc - m11));
                else
                    a11 = p1.Accuracy * accuracyFactor;

                var n1 = p1.GetNormAbund(maxab1);

                if (n1 < abundTreshold)
                    continue;

                // as1 sums this spectrum's normalized abundances above the threshold. It later
                // forms part of the altDirFit denominator.
                as1 += n1;

                var unmatched = true;

                var index = spec.GetIndexForMass(0, m11, a11, false, accuracyFactor);
                if (index >= 0)
                {
                    for (var j = index; j < spec.Count; j++)
                    {
                        var p2 = spec[j];
                        var m21 = p2.Mass;
                        var a22 = 0.0;

                        if (j == 0)
                        {
                            if (spec.Count > j + 1)
                                a22 = Math.Min(p2.Accuracy * accuracyFactor, 2 * (spec.MZ[j + 1] - m21));
                            else
                                a22 = p2.Accuracy * accuracyFactor;
                        }
                        else if (j == spec.Count - 1)
                        {
                            if (j > 0)
                                a22 = Math.Min(p2.Accuracy * accuracyFactor, 2 * (m21 - spec.MZ[j - 1]));
                            else
                                a22 = p2.Accuracy * accuracyFactor;
                        }
                        else if ((j > 0) && (j < spec.Count - 1))
                            a22 = Math.Min(p2.Accuracy * accuracyFactor, 2 * Math.Min(m21 - spec.MZ[j - 1], spec.MZ[j + 1] - m21));
                        else
                            a22 = p2.Accuracy * accuracyFactor;

                        var n2 = p2.GetNormAbund(maxab2);

                        if (n2 < abundTreshold)
                            continue;

                        // Each pair within tolerance adds one row to u1 and u2. A peak can pair
                        // with several peaks, so q can exceed the initial buffer size.
                        if (MSTolerance.CompareMM(m11, a11, m21, a22))
                        {
                            q++;
                            CheckLen(q, ref u1, ref u2);
                            u1[q - 1] = n1;
                            u2[q - 1] = n2;

                            if (unmatched)
                            {
                                directFit += n1;
                                unmatched = false;
                            }

                            if (!id[j])
                            {
                                id[j] = true;
                                directFit += n2;
                            }

                            var dd = 0.0;
                            // Identity search weights each pair by the product of its masses, so
                            // heavier peaks count more.
                            if (identitySearch)
                                dd = n1 * n2 * m11 * m21;
                            else
                                dd = n1 * n2;

                            // Adds the summed tolerance as ppm of the summed mass. Example: 0.005
                            // + 0.005 over 500 + 500 gives 10.
                            absAvgDist += dd * Math.Abs(1e6 * (a11 + a22) / (m11 + m21));
                            d += dd;

                            var maxAcc = Math.Max(a11, a22);
                            // The error is the mass difference relative to the larger tolerance.
                            // When both tolerances are zero, any nonzero difference counts as an
                            // error of 1.
                            if (ExMath.AreIdentical(maxAcc, 0.0))
                            {
                                if (!ExMath.AreIdentical(m11 - m21, 0.0))
                                    as2 += dd;
                            }
                            else
                                as2 += dd * Math.Abs((m11 - m21) / maxAcc);

                            bs2 += dd;
                        }
                        else if (m21 > m11 + a11)
                            break;
                    }
                }

                // An unmatched peak adds its full weight to both sums, which counts as an error of
                // 1. It also adds the row (n1, 0).
                if (unmatched)
                {
                    var dd = 0.0;
                    if (identitySearch)
                        dd = n1 * n1 * m11 * m11;
                    else
                        dd = n1 * n1;

                    as2 += dd;
                    bs2 += dd;

                    q++;
                    CheckLen(q, ref u1, ref u2);

                    u1[q - 1] = n1;
                    u2[q - 1] = 0.0;
                }
            }

            // Peaks of spec never matched are penalised the same way, with the row (0, n2).
            for (var i = 0; i < spec.Count; i++)
            {
                if (id[i])
                    continue;

                var m21 = spec.Mass[i];
                var n2 = spec.GetNormAbund(i, maxab2);

                if (n2 < abundTreshold)
                    continue;

                var dd = 0.0;
                if (identitySearch)
                    dd = n2 * n2 * m21 * m21;
                else
                    dd = n2 * n2;

                as2 += dd;
                bs2 += dd;

                q++;
                CheckLen(q, ref u1, ref u2);

                u1[q - 1] = 0.0;
                u2[q - 1] = n2;
            }

            // Nothing passed the threshold, so 1.0 is returned before bs2 could divide by
            // zero.
            if (q == 0)
                return 1.0;

            // Square root of the weighted mean error, clamped to 0..1 and inverted to a
            // percentage. Example: 0.25 / 1 gives 0.5, which becomes 50.
            as2 = Math.Sqrt(as2 / bs2);
            if (d > 0.0)
                absAvgDist = 100.0 * Math.Sqrt(absAvgDist / d);

            if (as2 < 0.0)
                as2 = 0.0;
            if (as2 > 1.0)
                as2 = 1.0;

            as2 = 100.0 * (1.0 - as2);

            as2 = Statistics.Round(as2, 2); //use 2 decimal precision   

            // bs1 is the matching sum for spec, so altDirFit below stays between 0 and 1.
            for (var i = 0; i < spec.Count; i++)
            {
                if (spec.Abund[i] / maxab2 >= abundTreshold)
                    bs1 += spec.GetNormAbund(i, maxab2);
            }

            // The fraction of total above-threshold abundance lying in matched peaks. Example:
            // directFit 3 over 2 + 2 gives 0.75; the square root for non-identity search gives
            // about 0.866.
            var altDirFit = directFit / (bs1 + as1);

            if (!identitySearch)
                altDirFit = Math.Sqrt(altDirFit);

            // Trims the buffers to the filled rows, so only those rows reach the correlation.
            Array.Resize(ref u1, q);
            Array.Resize(ref u2, q);

            var altDirFit2 = Statistics.Correlation(u1, u2);

            // Maps the correlation from -1..1 onto 50..100, with every non-positive correlation
            // giving 50. Example: 0.6 gives 80.
            altDirFit2 = Math.Max(50, 50 + 50 * altDirFit2);

            // Blends the two scores. Example: altDirFit 0.8 and altDirFit2 80 give 20 + 80 * 80 /
            // 100 = 84.
            altDirFit2 = 25 * altDirFit + (100 - 25 * altDirFit) * altDirFit2 / 100.0;

            if (!identitySearch) //no sqrt for comparing with specific result
                altDirFit2 = Math.Sqrt(altDirFit2);

            // Example for non-identity search: altDirFit2 81 becomes 9 above, and with as2 81 the
            // result is sqrt(729) = 27.
            if (identitySearch)
                return altDirFit2 * as2;
            else
                return Math.Sqrt(altDirFit2 * as2);
        }

        /// <summary>
        /// When usedNHighestPeaks is 0 or less, every peak is used and the spectra are passed on
        /// without cloning.
        /// </summary>
        public double  DistanceFactorTest(ShortMSSpectrum<TPeak, TPeakList> spec,
            bool identitySearch, 
            out double absAvgDist, 
            bool applyMZAlignment = false, 
            double abundTreshold = 0.0, 
            int usedNHighestPeaks = -1, 
            double accuracyFactor = 1.0)
        {
            if (usedNHighestPeaks > 0)
            {
                // The clones keep the trimming from changing the caller's spectra.
                var c1 = (ShortMSSpectrum<TPeak, TPeakList>)DeepClone();
                var c2 = (ShortMSSpectrum<TPeak, TPeakList>)spec.DeepClone();
                if (c1.Count > usedNHighestPeaks)
                {
                    // Sorting by decreasing abundance first means that lowering Count keeps the
                    // most abundant peaks.
                    c1.SortMode = PeakSortType.AbundDecreaseSorted;
                    c1.Count = usedNHighestPeaks;
                }
                if (c2.Count > usedNHighestPeaks)
                {
                    c2.SortMode = PeakSortType.AbundDecreaseSorted;
                    c2.Count = usedNHighestPeaks;
                }
                return c1.DistanceFactor2Test(c2, identitySearch, applyMZAlignment, abundTreshold, accuracyFactor, out absAvgDist);
            }
            return DistanceFactor2Test(spec, identitySearch, applyMZAlignment, abundTreshold, accuracyFactor, out absAvgDist);
        }
    }
}

/*
 * Estimates noise thresholds for a spectrum and filters, scales and sums its peaks, working in
 * place on the parallel Mass, Abund, Accuracy and PeakFlags arrays indexed from 0 to Count - 1.
 * The three private estimators (sliding median, iterative linear fit, histogram) each turn a
 * strength into a threshold relative to the maximum abundance. The RemoveShortPeaks overloads
 * multiply such a relative threshold by FindMaxAbund, compact the surviving peaks with CopyPeak
 * and then shrink Count. Other members drop peaks by m/z range or isotopic neighbour, scale
 * abundances, and sum or look up abundances (TIC, XIC). Constants come from SpectrumTable reads,
 * and several methods set SortMode first, which may reorder peaks as a side effect.
 */
using RenriNor.Helper;
using Singletons;
using System;
using System.Collections;
namespace RenriNor.MassFrontier.MSSpectra.Generic
{
    public partial class ShortMSSpectrum<TPeak, TPeakList> : BaseMSSpectrum<TPeak, TPeakList> where TPeak : MSPeak, new() where TPeakList : class, IPeakArray<TPeak>, new()
    {
        /// <summary>
        /// The window size comes from BaselineTable applied to a strength-dependent value. If the
        /// whole spectrum fits in one window, the result is the median of all abundances. Otherwise
        /// the window slides one peak at a time, and the largest median seen is kept, so the
        /// estimate follows the noisiest stretch of the spectrum.
        /// </summary>
        private double CalcMedianThreshold(double strength)
        {
            int width;
            int windowSize;
            double threshold;
            int position;
            int k;
                threshold = 0;
                width = (int)BaselineTable.Invoke((SpectrumTable.ReadDouble(7320) - strength) * SpectrumTable.ReadDouble(7328));
                windowSize = SpectrumTable.ReadInt32(7336) * width + SpectrumTable.ReadInt32(7340);

                if (Count <= windowSize)
                {
                    double[] values = new double[Count];
                    for (int i = 0; i < Count; i += 1)
                    {
                        values[i] = Abund[i];
                    }
                    threshold = Statistics.Median(values, SpectrumTable.ReadInt32(7352));
                }
                else
                {
                    double[] window = new double[windowSize];
                    position = 0;
                    for (k = 0; k < windowSize; k += 1)
                    {
                        window[k] = Abund[k];
                    }
                    threshold = Statistics.Median(window, SpectrumTable.ReadInt32(7368));
                    for (int j = windowSize; j < Count; j++)
                    {
                        window[position] = Abund[j];
                        // The write slot wraps from windowSize - 1 back to 0, so the oldest value
                        // is always the one overwritten and the buffer holds the last windowSize
                        // abundances. With windowSize 3, indices 3, 4 and 5 fill slots 0, 1 and 2,
                        // and index 6 wraps back to slot 0.
                        position = (position == windowSize - 1) ? 0 : (position + 1);
                        threshold = System.Math.Max(threshold, Statistics.Median(window, SpectrumTable.ReadInt32(7384)));
                    }
                }
                // Median threshold is relative to maximum abundance
                return threshold / FindMaxAbund();
        }

        /// <summary>
        /// Fits a least-squares line of abundance against mass over the peaks not yet marked as
        /// background. Peaks whose residual exceeds a mass-dependent limit are marked, and the
        /// largest surviving abundance becomes the new relative estimate. This repeats until the
        /// estimate changes by less than a table tolerance, the iteration bound runs out, or too
        /// few foreground peaks remain. The background mask only grows, so a peak once marked never
        /// returns to the foreground.
        /// </summary>
        private double CalcLinearFitThreshold(double strength)
        {
            // Variables
            double threshold = SpectrumTable.ReadDouble(7392);
            // internalThreshold carries the previous pass's estimate and is copied into threshold
            // at the start of each pass. A break for too few peaks therefore returns the last
            // completed estimate. If the loop simply runs out, it returns the value from the start
            // of the final pass, not that pass's newest one.
            double internalThreshold = SpectrumTable.ReadDouble(7400);
            double alpha;
            BitArray indexBackgroundMask;
            int peakCount;
            int matchCount;

            double maxAbund;
            double meanMass, meanAbund;
            double sumMass, sumAbund;
            double sumMassSq, sumMassAbund;
            double sumMassDevSq;
            double abundVariance;
            double slope, intercept;
            double limit;
            double foregroundMax;
            int i;

            // too few peaks for a linear fit
            if (Count < SpectrumTable.ReadInt32(7408))
            {
                // This early result is returned as read from the table and is not multiplied by
                // strength.
                return SpectrumTable.ReadDouble(7412);
            }

            alpha = SpectrumTable.ReadDouble(7420);

            // peaks marked as background
            indexBackgroundMask = new BitArray(Count);

            peakCount = Count;

            // get maximum abundance
            maxAbund = Abund[0];
            // The maximum is taken over every peak, background ones included, so each relative
            // estimate is measured against the whole spectrum's largest abundance.
            for (i = 1; i < peakCount; i += 1)
            {
                maxAbund = System.Math.Max(maxAbund, Abund[i]);
            }

            // iterate for background
            for (int iterCount = SpectrumTable.ReadInt32(7440); iterCount <= SpectrumTable.ReadInt32(7584); iterCount += SpectrumTable.ReadInt32(7580))
            {
                // we proceed with previous threshold
                threshold = internalThreshold;

                // calculate sums over foreground peaks
                sumMass = 0;
                sumAbund = 0;
                sumMassSq = 0;
                sumMassAbund = 0;
                matchCount = 0;
                for (i = 0; i < peakCount; i += 1)
                {
                    if (!indexBackgroundMask[i])
                    {
                        // accumulate values
                        sumMass += Mass[i];
                        sumAbund += Abund[i];
                        sumMassSq += ExMath.Sqr(Mass[i]);
                        sumMassAbund += Mass[i] * Abund[i];
                        matchCount += 1;
                    }
                }

                // too few foreground peaks left
                if (matchCount < SpectrumTable.ReadInt32(7492))
                {
                    break;
                }

                // linear fit parameters
                intercept = (sumMassSq * sumAbund - sumMass * sumMassAbund) / (matchCount * sumMassSq - sumMass * sumMass);
                slope = (matchCount * sumMassAbund - sumMass * sumAbund) / (matchCount * sumMassSq - sumMass * sumMass);
                sumMassDevSq = 0.0;

                // normalize mean
                meanMass = sumMass / matchCount;
                meanAbund = sumAbund / matchCount;

                // variance of abundances
                abundVariance = 0.0;
                for (i = 0; i < peakCount; i += 1)
                {
                    if (!indexBackgroundMask[i])
                    {
                        abundVariance += ExMath.Sqr(Abund[i] - meanAbund);
                    }
                }
                // This is the spread of abundances about their mean, not about the fitted line. It
                // is divided by matchCount less a count read from SpectrumTable rather than by
                // matchCount itself.
                abundVariance /= matchCount - SpectrumTable.ReadInt32(7520);

                // sum of squared mass deviations
                for (i = 0; i < peakCount; i += 1)
                {
                    if (!indexBackgroundMask[i])
                    {
                        sumMassDevSq += ExMath.Sqr(Mass[i] - meanMass);
                    }
                }

                foregroundMax = SpectrumTable.ReadDouble(7532);
                for (i = 0; i < peakCount; i += 1)
                {
                    if (!indexBackgroundMask[i])
                    {
                        // allowed distance dependent on mass
                        limit = abundVariance * (SpectrumTable.ReadDouble(7544) / peakCount + ExMath.Sqr(Mass[i] - meanMass) / sumMassDevSq);
                        // The band widens with the squared distance of a peak's mass from the mean
                        // mass, so peaks at the ends of the mass range are allowed larger
                        // residuals. It is then scaled by SingletonHolder096 of a table value
                        // minus alpha and a count based on peakCount (all peaks, not only the
                        // foreground), times SingletonHolder1172 of the variance term.
                        limit = SingletonHolder096.Invoke(SpectrumTable.ReadDouble(7552) - alpha, peakCount - SpectrumTable.ReadInt32(7560)) * SingletonHolder1172.Invoke(limit);

                        // peak is probably background
                        if (System.Math.Abs(Abund[i] - (intercept + slope * Mass[i])) > limit)
                        {
                            // The mark persists across passes, so later fits use fewer peaks.
                            indexBackgroundMask[i] = true;
                        }
                        else // if not background then foreground
                        {
                            // foregroundMax restarts from a table value each pass, so it reflects
                            // only peaks that survived the current pass.
                            foregroundMax = System.Math.Max(foregroundMax, Abund[i]);
                        }
                    }
                }

                // new threshold relative to maximum abundance
                internalThreshold = foregroundMax / maxAbund;

                // stop when the threshold has converged
                if (System.Math.Abs(threshold - internalThreshold) < SpectrumTable.ReadDouble(7572))
                {
                    // On convergence the newest estimate is returned, not the previous one.
                    threshold = internalThreshold;
                    break;
                }
            }

            // return threshold relative to strength
            return threshold * strength;
        }

        /// <summary>
        /// Splits the range from zero to the maximum into equal-width bins and counts the
        /// abundances in each. The counts are transformed by MathHelper.DiffDiscInt, and the method
        /// then finds the bin with the largest value among the leading bins. From there it returns
        /// the first zero bin, or failing that the smallest bin. For example, with a maximum of
        /// 1000 and a table divisor of 100, bins are 10 wide, and a threshold bin of 23 yields
        /// strength*230/1000, that is 0.23*strength.
        /// </summary>
        private double CalcHistogramThreshold(double strength)
        {
            int i;
            int threshold, thresMax;

            int[] histogram = new int[SpectrumTable.ReadInt32(7588)];
            int subscript;
            double maxFirstDifference, fIntensity, counterDouble, minCount;
            int intervalWide;

            double baseMaxAbund = FindMaxAbund();

            for (i = 0; i < SpectrumTable.ReadInt32(7604); i += 1)
            {
                histogram[i] = 0;
            }

            fIntensity = baseMaxAbund;
            counterDouble = fIntensity / SpectrumTable.ReadDouble(7608);

            // fill the histogram
            i = 0;
            while (i < Count)
            {
                // An abundance equal to the maximum divides to exactly the table divisor, so the
                // clamp caps the index at a value read from SpectrumTable instead of letting it
                // run past it.
                subscript = System.Math.Min(SpectrumTable.ReadInt32(7620), (int)(Abund[i] / counterDouble));
                histogram[subscript] = histogram[subscript] + 1;
                i += 1;
            }
            // The array is changed in place, and every later search reads these transformed
            // values, not the raw counts.
            MathHelper.DiffDiscInt(histogram, SpectrumTable.ReadInt32(7632));

            thresMax = 0;
            // The strict comparison keeps the earliest bin when several share the largest value.
            maxFirstDifference = histogram[0];
            for (i = 1; i < SpectrumTable.ReadInt32(7652); i += 1)
            {
                if (maxFirstDifference < histogram[i])
                {
                    maxFirstDifference = histogram[i];
                    thresMax = i;
                }
            }

            // first empty bin at or above the maximum
            for (intervalWide = thresMax; intervalWide < SpectrumTable.ReadInt32(7660); intervalWide += 1)
            {
                // An empty bin at or above the peak ends the search at once, and its lower edge
                // becomes the threshold.
                if (histogram[intervalWide] == 0) return strength * (counterDouble * intervalWide) / baseMaxAbund;
            }

            minCount = maxFirstDifference;
            threshold = thresMax;

            // This fallback runs only when no empty bin was found. Because the comparison is
            // strict, the lowest bin wins among equal minima, and thresMax stays the answer if
            // nothing lower is found.
            for (intervalWide = thresMax; intervalWide < SpectrumTable.ReadInt32(7668); intervalWide += 1)
            {
                if (minCount > histogram[intervalWide])
                {
                    threshold = intervalWide;
                    minCount = histogram[intervalWide];
                }
            }
            return strength * (counterDouble * threshold) / baseMaxAbund;
        }


        /// <summary>
        /// Keeps only peaks strictly above FindMaxAbund times the relative threshold. With onlyMark
        /// the arrays stay intact and only flags change. Otherwise each kept peak moves down by the
        /// number of peaks dropped before it, so order is preserved. For Abund [10,2,8,1] and
        /// threshold 0.3 the cutoff is 3, the peak at index 2 is copied to 1, and Count drops from
        /// 4 to 2.
        /// </summary>
        public void RemoveShortPeaks(double threshold, bool onlyMark = false)
        {
            double maxAbundThreshold = FindMaxAbund() * threshold;

            if (onlyMark)
            {
                ClearAllPeaksFlags((PeakFlag)SpectrumTable.ReadInt32(7672));
                PeakFlag flag = (PeakFlag)SpectrumTable.ReadInt32(7676);
                // The assignment replaces the peak's whole flag value rather than adding this flag
                // to the existing ones.
                for (int i = 0; i < Count; i += 1)
                    if (Abund[i] > maxAbundThreshold)
                        PeakFlags[i] = flag;
                return;
            }

            int Shift = 0;
            int numLarger = 0;
                for (int i = 0; i < Count; i++)
                    if (Abund[i] > maxAbundThreshold)
                        numLarger++;
            // When every peak passes, compaction and the Count change are skipped entirely.
            if (numLarger < Count)
            {
                Shift = 0;
                // Count is read once into count, because it is reduced only after the loop. While
                // nothing has been dropped yet, CopyPeak copies a peak onto itself.
                for (int i = 0, count = Count; i < count; i++)
                    if (Abund[i] > maxAbundThreshold)
                    {
                        CopyPeak(i, i - Shift);
                    }
                    else
                    {
                        Shift++;
                    }

                Count -= Shift;
            }
        }

        public void RemoveShortPeaks(int minPeakCount)
        {
            if (Count > minPeakCount)
            {
                // The peaks are re-sorted by the table-chosen mode, and the truncation keeps the
                // first minPeakCount peaks in that order. Nothing changes when Count is at most
                // minPeakCount.
                SortMode = (PeakSortType)SpectrumTable.ReadInt32(7720);
                Count = minPeakCount;
            }
        }

        /// <summary>
        /// Lowers the relative threshold when it would keep fewer than minPeakCount peaks, then
        /// filters with it and hands the corrected value back through ref. For example, with
        /// abundances in the order [100,60,40,30], threshold 0.5 and minPeakCount 3: Abund[2] is
        /// 40, below the cutoff of 50, so threshold becomes (40+30)/200=0.35, and the cutoff of 35
        /// keeps three peaks.
        /// </summary>
        public void RemoveShortPeaks(ref double threshold, int minPeakCount, bool onlyMark)
        {
            // maximum intensity
            if (minPeakCount < Count)
            {
                double maxAbund = FindMaxAbund();
                // intensity threshold
                double maxAbundThreshold = maxAbund * threshold;
                SortMode = (PeakSortType)SpectrumTable.ReadInt32(7724);

                // threshold correction
                if (Abund[minPeakCount - 1] < maxAbundThreshold)
                {
                    threshold = (Abund[minPeakCount - 1] + Abund[minPeakCount]) / (2 * maxAbund);
                }

                // remove peaks according to strength
                RemoveShortPeaks(threshold, onlyMark);
            }
            else
            {
                // With no more peaks than minPeakCount, nothing is removed and the caller's
                // threshold is replaced by a table value.
                threshold = SpectrumTable.ReadDouble(7744);
            }
        }


        /// <summary>
        /// Works like the relative filter but compares magnitudes, so a strongly negative abundance
        /// counts as large. The maximum is found here starting from 0 rather than by FindMaxAbund,
        /// so an empty spectrum leaves everything unchanged.
        /// </summary>
        public void RemoveShortPeaksAbs(double threshold)
        {

            // maximum intensity
            double maxAbund = 0;
            double maxAbundThreshold;
            int numPeaks;
            int i, shift;
                for (i = 0; i < Count; i++)
                    if (System.Math.Abs(Abund[i]) > maxAbund)
                        maxAbund = System.Math.Abs(Abund[i]);

                // intensity threshold
                maxAbundThreshold = maxAbund * threshold;

                // count all larger peaks
                numPeaks = 0;
                for (i = 0; i < Count; i++)
                    if (System.Math.Abs(Abund[i]) > maxAbundThreshold)
                        numPeaks++;

                if (numPeaks < Count)
                {
                    shift = 0;

                    for (i = 0; i < Count; i++)
                        if (System.Math.Abs(Abund[i]) > maxAbundThreshold)
                        {
                            CopyPeak(i, i - shift);
                        }
                        else
                        {
                            shift++;
                        }

                    Count -= shift;
                }

        }

        /// <summary>
        /// Keeps peaks whose mass lies in the closed range from minMZ to maxMZ and drops the rest.
        /// Copying starts only after the first dropped peak, and the surviving peaks keep their
        /// order.
        /// </summary>
        public void RemovePeaks(double minMZ, double maxMZ)
        {
            int Shift = 0;

                for (int i = 0, count = Count; i < count; i++)
                {
                    double temp = Mass[i];
                    if (!(temp >= minMZ && temp <= maxMZ))
                    {
                        Shift++;
                    }
                    else if (Shift > 0)
                    {
                        CopyPeak(i, i - Shift);
                    }
                }
                // shift over non-copied peaks
                if (Shift > 0)
                {
                    Count -= Shift;
                }
            
        }

        /// <summary>
        /// Runs only for unit-accuracy spectra and otherwise returns false without changes. For
        /// each peak it looks for a partner at a table mass offset within that peak's accuracy and
        /// deletes the smaller of the pair; on a tie the current peak is deleted. The index does
        /// not advance after a deletion, so whichever peak now sits at i is checked again.
        /// </summary>
        public bool RemoveIsotopicPeaks()
        {
            if (IsUnitAccuracy)
                {
                    int i = 0;
                    while (i < Count)
                    {
                        int subscript = GetIndexForMass(Mass[i] + SpectrumTable.ReadDouble(7828), Accuracy[i]);
                        if (subscript > SpectrumTable.ReadInt32(7836) && subscript != i)
                        {
                            if (Abund[i] > Abund[subscript])
                            {
                                DeletePeak(subscript);
                            }
                            else
                            {
                                DeletePeak(i);
                            }
                        }
                        else
                        {
                            i++;
                        }
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            
        }

        /// <summary>
        /// The finally block restores the caller's SortMode even if a step throws.
        /// </summary>
        public void Scale(double f)
        {
            PeakSortType oldSortType = SortMode;
            try
            {
                SortMode = (PeakSortType)SpectrumTable.ReadInt32(7852);
                for (int i = 0, count = Count; i < count; i++)
                {
                    Abund[i] = Abund[i] * f;
                }
            }
            finally
            {
                SortMode = oldSortType;
            }
        }

        /// <summary>
        /// Sums all abundances and returns 0 for an empty spectrum.
        /// </summary>
        public double CalcTIC()
        {
            double result = 0;
                for (int i = 0, count = Count; i < count; i++)
                {
                    result += Abund[i];
                }
                return result;
        }

        /// <summary>
        /// Both range limits are inclusive.
        /// </summary>
        public double CalcTIC(double minMZN, double maxMZ)
        {
            double result = 0;
                for (int i = 0, count = Count; i < count; i++)
                {
                    double temp = Mass[i];
                    if (temp >= minMZN && temp <= maxMZ)
                    {
                        result += Abund[i];
                    }
                }
                return result;
        }

        /// <summary>
        /// Returns the abundance of the peak nearest mz within eps. The strict comparison keeps the
        /// first of several equally close peaks, and when none is in tolerance the initial table
        /// value is returned.
        /// </summary>
        public double CalcXIC(double mz, double eps)
        {
            if (mz <= SpectrumTable.ReadDouble(7896))
            {
                return SpectrumTable.ReadDouble(7904);
            }

            double result = SpectrumTable.ReadDouble(7912);
            double minDistance = SpectrumTable.ReadDouble(7920);
                for (int i = 0, count = Count; i < count; i++)
                {
                    double temp = System.Math.Abs(Mass[i] - mz);
                    if (temp <= eps && minDistance > temp)
                    {
                        result = Abund[i];
                        minDistance = temp;
                    }
                }
                return result;
        }

        /// <summary>
        /// Same nearest-peak search, but each peak's own Accuracy entry serves as the tolerance.
        /// </summary>
        public double CalcXIC(double mz)
        {
            if (mz <= SpectrumTable.ReadDouble(7936))
            {
                return SpectrumTable.ReadDouble(7944);
            }

            double result = SpectrumTable.ReadDouble(7952);
            double minDistance = SpectrumTable.ReadDouble(7960);
                for (int i = 0, count = Count; i < count; i++)
                {
                    double temp = System.Math.Abs(Mass[i] - mz);
                    if (temp <= Accuracy[i] && minDistance > temp)
                    {
                        result = Abund[i];
                        minDistance = temp;
                    }
                }
                return result;
        }

        public void MergeSimilarPeaks(double accuracyFactor, bool cummulateAbundances = true, bool averageMZ = true)
        {
            // All merging is done by MergeSimilarMasses, with the arguments passed through
            // unchanged.
            MergeSimilarMasses(accuracyFactor, cummulateAbundances, averageMZ);
        }
    }
}

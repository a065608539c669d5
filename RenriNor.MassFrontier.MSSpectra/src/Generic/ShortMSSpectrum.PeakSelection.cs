using System;
using System.Collections.Generic;
using System.Linq;
using RenriNor.Helper;
using RenriNor.MassFrontier.CommonInfo;
using RenriNor.MassFrontier.Tolerance;

namespace RenriNor.MassFrontier.MSSpectra.Generic
{
    public partial class ShortMSSpectrum<TPeak, TPeakList> : BaseMSSpectrum<TPeak, TPeakList>
        where TPeak : MSPeak, new()
        where TPeakList : class, IPeakArray<TPeak>, new()
    {
        public void MergeSimilarMasses(double accuracyFactor = 1.0, bool cummulateAbundances = true, bool averageMZ = true)
        {
            var tmpSortMode = SortMode;
            try
            {
                int i;
                int D1;
                double mz;

                int del = 0;

                //Sorting according to masses; spekRef gives the order of intensities (descending)
                SortMode = PeakSortType.MZSorted;
                LockSortMode();

                try
                {
                    var spekRef = new HugeArray<PeakElement>(Count, false);
                    for (i = 0; i < Count; i += 1)
                        spekRef[i] = new PeakElement(Abund[i], i);

                    spekRef.Sort((x, y) => x.X.CompareTo(y.X));

                    var dAvg = new Dictionary<int, AveragedPeak>();

                    //Everyone tries to SUM with otheres in spectrum (descendig abundaces)

                    for (i = spekRef.Count - 1; i >= 0; i--)
                    {
                        D1 = spekRef[i].Index;
                        if (Mass[D1] <= 0) continue;
                        mz = Mass[D1];
                        var acc = accuracyFactor * Accuracy[D1];

                        var current = new AveragedPeak(mz, Abund[D1]);
                        dAvg.Add(D1, current);

                        for (var j = D1 + 1; j < Count; j++)
                        {
                            double mz2 = Mass[j];
                            if (mz2 <= 0) continue;

                            if (!MSTolerance.CompareMM(mz, acc, mz2, accuracyFactor * Accuracy[j]))
                                break;

                            current.Add(mz2, Abund[j], cummulateAbundances, averageMZ);
                            Mass[j] = -1;
                        }

                        for (var j = D1 - 1; j >= 0; j--)
                        {
                            double mz2 = Mass[j];
                            if (mz2 <= 0) break;

                            if (!MSTolerance.CompareMM(mz, acc, mz2, accuracyFactor * Accuracy[j]))
                                break;

                            current.Add(mz2, Abund[j], cummulateAbundances, averageMZ);
                            Mass[j] = -1;
                        }

                        Mass[D1] = -Mass[D1];
                    }

                    for (i = 0; i < Count; i++)
                    {
                        if (Mass[i] == -1)
                        {
                            del++;
                            // Removed peaks sort last by mass, so the Count cut below drops them.
                            Mass[i] = double.MaxValue;
                        }
                        else if (Mass[i] < 0)
                        {
                            Mass[i] = dAvg[i].X;
                            if (cummulateAbundances)
                                Abund[i] = dAvg[i].Intensity;
                        }
                    }
                }
                finally
                {
                    UnlockSortMode();
                }

                SortMode = PeakSortType.MZSorted;

                if (del> 0)
                {
                    Count = Count - del;
                }
            }
            finally
            {
                SortMode = tmpSortMode;
            }
        }
        public void MergeSimilarMasses(Tolerance.AccuracyUnit accuracyUnit, double accuracyVal, bool cummulateAbundances = true, bool averageMZ = true)
        {
            SetCumulativeAccuracy(accuracyUnit, accuracyVal);
            MergeSimilarMasses(1.0, cummulateAbundances, averageMZ);
        }

        public int GetMaxPeaks(double minMZ, double maxMZ, double minA, int n, out HugeArray<TPeak> peaks)
        {

            peaks = null;
            if (Count <= 0) return 0;

            int OutCount = 0;

            var tmpSortMode = SortMode;

            try
            {
                SortMode = PeakSortType.MZSorted;

                var isIncreasingMZ = SortMode == PeakSortType.MZSorted;
                var minimalAbundace = -Double.MaxValue;



                if (minA > 0)
                {
                    for (int i = 0; i < Count; i++)
                    {
                        if (isIncreasingMZ && Mass[i] > maxMZ)
                            break;

                        if (Mass[i] >= minMZ && Mass[i] <= maxMZ)
                        {
                            if (minimalAbundace < Abund[i])
                                minimalAbundace = Abund[i];
                        }
                    }
                    minimalAbundace *= minA;
                }


                if (n > 0)
                    peaks = new HugeArray<TPeak>((int)Math.Min(n, (long)Count));
                else
                    peaks = new HugeArray<TPeak>(Count);
                SortMode = PeakSortType.AbundDecreaseSorted;
                if (SortMode != PeakSortType.AbundDecreaseSorted)
                    throw new Exception("Spectrum has locked sort mode.");
                for (int i = 0; i < Count; i++)
                {
                    if (n > 0 && OutCount >= n)
                        break;
                    if (Mass[i] < minMZ || Mass[i] > maxMZ)
                        continue;

                    if (minA <= 0 || Abund[i] >= minimalAbundace)
                        peaks[OutCount++] = this[i];
                }

                if (OutCount == 0)
                    peaks = null;
                else
                    peaks.Count = OutCount;


            }
            finally
            {
                if (SortMode != tmpSortMode)
                    SortMode = tmpSortMode;
            }

            return OutCount;


        }

        public ShortMSSpectrum<TPeak, TPeakList> GetMaxPeaks(double minMZ, double maxMZ, double treshold, int n)
        {
            var spec = this.DeepClone() as ShortMSSpectrum<TPeak, TPeakList>;
            spec.Count = 0;
            HugeArray<TPeak> peaks;
            int count = GetMaxPeaks(minMZ, maxMZ, treshold, n, out peaks);

            if (count > 0)
            {
                spec.Count = count;
                for (int i = 0; i < peaks.Count; i++)
                    spec[i].Copy(peaks[i]);
            }
            return spec;
        }

        public TPeak GetHighestPeak(double minMZ, double maxMZ)
        {
            HugeArray<TPeak> spec;
            GetMaxPeaks(minMZ, maxMZ, 0, 1, out spec);
            if (spec == null || spec.Count != 1)
                return default(TPeak);
            else
                return spec[0];
        }

        public int GetMZRangePeaks(double minMZ, double maxMZ, out HugeArray<TPeak> peaks)
        {
            return GetMaxPeaks(minMZ, maxMZ, 0, Int32.MaxValue, out peaks);
        }

        public ShortMSSpectrum<TPeak, TPeakList> GetMZRangePeaks(double minMZ, double maxMZ)
        {
            return GetMaxPeaks(minMZ, maxMZ, 0, Int32.MaxValue);
        }

        public int GetMaxPeakIndex(double minMZ, double maxMZ, double treshold)
        {
            int D1 = 0;

            SortMode = PeakSortType.MZSorted;
            int i2 = GetIndexForMass(minMZ, maxMZ - minMZ);
            int i1 = i2;
            if (i1 >= 0)
            {
                D1 = i1;
                for (; i1 > 0 && Mass[i1] > minMZ; i1--) ;
                if (Mass[i1] < minMZ) i1++;
                int count = Count;
                if (i1 < count)
                {
                    D1 = i1;
                    double maxAbund = Abund[i1];
                    for (; i1 < count && Mass[i1] <= maxMZ; i1++)
                    {
                        if (Abund[i1] > maxAbund)
                        {
                            maxAbund = Abund[i1];
                            D1 = i1;
                        }
                    }
                }
                if ((Mass[D1] < minMZ || Mass[D1] > maxMZ)) D1 = i2;
            }
            return D1;
        }

        public int FindIsotopicPeaks(ShortMSSpectrum<TPeak, TPeakList> isoProfil, out int[] indexes)
        {
            IndexMatcher matcher = new IndexMatcher();
            indexes = null;
            int checkedCount = 0;
            double minRatio = 1.0;
            if (isoProfil.Count == 0) return 0;
            double maxAbund = isoProfil.FindMaxAbund();
            isoProfil.SortMode = PeakSortType.MZSorted;

            double firstAccuracy = isoProfil.Accuracy[0];
            isoProfil.SortMode = PeakSortType.AbundDecreaseSorted;
            double maxAbund2 = FindMaxAbund();
            double minAbund = FindMinAbund(true) / maxAbund2;
            matcher.TargetIndex = GetIndexForMass(isoProfil.MZ[0], firstAccuracy);
            if (matcher.TargetIndex >= 0 && Abund[matcher.TargetIndex] > 0.0)
            {
                indexes = new int[1]; indexes[0] = matcher.TargetIndex;
                double baseAbund = Abund[matcher.TargetIndex];
                double Diff = baseAbund / maxAbund2;
                int numFoundIndexes = 1;
                for (int k = 0; k < isoProfil.Count; k++)
                {
                    double relAbund = isoProfil.Abund[k] / maxAbund;
                    bool strict = relAbund * Diff * minRatio < isoProfil.MZ[k] * minAbund && checkedCount < 1;
                    matcher.TargetIndex = GetIndexForMass(isoProfil.MZ[k], firstAccuracy);
                    if (matcher.TargetIndex >= 0)
                    {
                        if (Array.FindIndex(indexes, matcher.Matches) == -1)
                        {
                            checkedCount++;
                            double ratio = Abund[matcher.TargetIndex] / baseAbund;
                            if (ratio / relAbund < minRatio) minRatio = ratio / relAbund;
                            if (Abund[matcher.TargetIndex] > 0)
                            {
                                if (ratio < Diff)
                                {
                                    System.Array.Resize(ref indexes, 1 + numFoundIndexes);
                                    indexes[numFoundIndexes++] = matcher.TargetIndex;
                                }
                                else if (strict && Abund[matcher.TargetIndex] > 0) indexes = null;
                            }
                        }
                    }
                    else if (strict && matcher.TargetIndex < 0)
                        indexes = null;
                    if (indexes == null)
                        break;
                }
            }
            return indexes != null ? indexes.Count() : 0;
        }

        public virtual void DifferenceOfTwoSpectra(ShortMSSpectrum<TPeak, TPeakList> spec1, ShortMSSpectrum<TPeak, TPeakList> spec2, double accuracyFactor = 1.0)
        {

            DifferenceOfSpectra(spec1, spec2, this, accuracyFactor);
        }


        private static void DifferenceOfSpectra(ShortMSSpectrum<TPeak, TPeakList> spec1, ShortMSSpectrum<TPeak, TPeakList> spec2, ShortMSSpectrum<TPeak, TPeakList> result, double accuracyFactor = 1.0)
        {
            if (spec1 == null || spec2 == null || result == null)
                throw new Exception("Spectra cannot be null.");

            PeakSortType actual1 = spec1.SortMode;
            PeakSortType actual2 = spec2.SortMode;

            try
            {
                result.Clear();
                if (spec1 == spec2)
                    return;

                var peaks1 = new LinkedList<MergePeak<TPeak>>();
                var peaks2 = new LinkedList<MergePeak<TPeak>>();

                spec1.SortMode = PeakSortType.MZSorted;
                spec2.SortMode = PeakSortType.MZSorted;


                AverageSpectra.PreparePeaks<TPeak, TPeakList>(spec1, peaks1, accuracyFactor, true);
                AverageSpectra.PreparePeaks<TPeak, TPeakList>(spec2, peaks2, accuracyFactor, true);


         
                result.Count = spec1.Count + spec2.Count;

                int i = 0;
                MergePeak<TPeak> highestPek;
                LinkedList<MergePeak<TPeak>> opposite;
                while (GetNextPeak(peaks1, peaks2, out highestPek, out opposite))
                {
                    AddAveragePeak(highestPek, opposite, opposite == peaks1, result, ref i);
                }
                result.Count = i;
            }
            finally
            {
                spec1.SortMode = actual1;
                spec2.SortMode = actual2;
            }
        }

        private static void AddAveragePeak(MergePeak<TPeak> highestPeak, LinkedList<MergePeak<TPeak>> oppositeSpectrum,
                                          bool highestIs1, ShortMSSpectrum<TPeak, TPeakList> result, ref int pos)
        {
            var count = 1;
            var averageMass = highestPeak.Mass * highestPeak.RelAbund;
            var difference = highestIs1 ? highestPeak.RelAbund : -highestPeak.RelAbund;
            var totalIntensity = highestPeak.RelAbund;
            var totalResolution = highestPeak.Resolution * highestPeak.Resolution;
            var minMass = highestPeak.Mass - highestPeak.Accuracy;
            var maxMass = highestPeak.Mass + highestPeak.Accuracy;

            var peakNode = oppositeSpectrum.First;

            while (peakNode != null)
            {
                var peak = peakNode.Value;

                if (!highestPeak.IsSimilarAs(peak))
                {
                    peakNode = peakNode.Next;
                    continue;
                }

                var currentNode = peakNode;

                peakNode = peakNode.Next;
                oppositeSpectrum.Remove(currentNode);

                count++;
                averageMass += peak.Mass * peak.RelAbund;
                totalIntensity += peak.RelAbund;
                difference += highestIs1 ? -peak.RelAbund : peak.RelAbund;
                totalResolution += peak.Resolution * peak.Resolution; // the resolution is summing up as the squared root of square sum
                if (minMass > peak.Mass - peak.Accuracy)
                    minMass = peak.Mass - peak.Accuracy;
                if (maxMass < peak.Mass + peak.Accuracy)
                    maxMass = peak.Mass + peak.Accuracy;
            }

       

            if (Math.Abs(difference) > 0)
            {
                averageMass /= totalIntensity;

                var newPeak = new TPeak();
                newPeak.Set(averageMass, new AccuracyRange(averageMass - minMass, maxMass - averageMass), Math.Sqrt(totalResolution / count), Math.Abs(difference), count == 1 ? (highestIs1 ? PeakFlag.Mark1 : PeakFlag.Mark2) : (PeakFlag.Mark1 | PeakFlag.Mark2));
                result[pos++] = newPeak;
            }
        }

        private static bool GetNextPeak(LinkedList<MergePeak<TPeak>> peaks1, LinkedList<MergePeak<TPeak>> peaks2, out MergePeak<TPeak> highestPeak, out LinkedList<MergePeak<TPeak>> opositeSpectrum)
        {
            LinkedListNode<MergePeak<TPeak>> currentNode1 = peaks1.First;
            LinkedListNode<MergePeak<TPeak>> currentNode2 = peaks2.First;

            var peak1 = currentNode1 == null ? null : currentNode1.Value;
            var peak2 = currentNode2 == null ? null : currentNode2.Value;

            if (peak1 == null && peak2 == null)
            {
                highestPeak = null;
                opositeSpectrum = null;
                return false;
            }


            if (peak1 != null && peak2 == null || (peak1 != null && (MergePeak<TPeak>.AreSameAccuracy(peak1.Width, peak2.Width) && peak1.RelAbund > peak2.RelAbund || peak1.Width > peak2.Width)))
            {
                highestPeak = peak1;
                opositeSpectrum = peaks2;
                peaks1.Remove(currentNode1);
            }
            else
            {
                highestPeak = peak2;
                opositeSpectrum = peaks1;
                peaks2.Remove(currentNode2);
            }

            return true;
        }

        public double DistanceFactor(ShortMSSpectrum<TPeak, TPeakList> spec, bool identitySearch, out double absAvgDist, bool applyMZAlignment = false, double abundTreshold = 0.0d, int usedNHighestPeaks = -1, double accuracyFactor = 1.0)
        {

            if (usedNHighestPeaks > 0)
            {
                var spec1est = (ShortMSSpectrum<TPeak, TPeakList>)(this.DeepClone());
                var spec2est = (ShortMSSpectrum<TPeak, TPeakList>)(spec.DeepClone());

                if (spec1est.Count > usedNHighestPeaks)
                {
                    spec1est.SortMode = PeakSortType.AbundDecreaseSorted;
                    spec1est.Count = usedNHighestPeaks;
                }
                if (spec2est.Count > usedNHighestPeaks)
                {
                    spec2est.SortMode = PeakSortType.AbundDecreaseSorted;
                    spec2est.Count = usedNHighestPeaks;
                }
                return spec1est.DistanceFactor2(spec2est, identitySearch, applyMZAlignment, abundTreshold, accuracyFactor, out absAvgDist);
            }
            else
                return DistanceFactor2(spec, identitySearch, applyMZAlignment, abundTreshold, accuracyFactor, out absAvgDist);
        }
    }
}

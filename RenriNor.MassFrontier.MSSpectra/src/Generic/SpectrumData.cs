/*
 * Holds one spectrum's peaks while it is merged with another spectrum. The data sits in a tuple:
 * the maximum abundance, a priority-ordered linked list, the source spectrum, and a mass-ordered
 * list of peak/node pairs. Callers add peaks through AddPeak and then call SortPeaks once;
 * SortPeaks fills both lists and discards the staging buffer, so every AddPeak call must come
 * before it. NextPeak and RemoveNextPeak then consume peaks from the front of the priority list.
 * Each mass-sorted entry carries its linked-list node, which ties the two lists to the same peak.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenriNor.MassFrontier.MSSpectra.Generic
{
    /// <summary>
    /// Helper class containing all data members and methods for combining two spectra
    /// </summary>
    public class SpectrumData<TPeak, TPeakList> : Tuple<double, LinkedList<MergePeak<TPeak>>, BaseMSSpectrum<TPeak, TPeakList>, List<Tuple<TPeak, LinkedListNode<MergePeak<TPeak>>>>>
        where TPeak : BaseMSPeak, new()
        where TPeakList : class, IPeakArray<TPeak>, new()
    {
        /// <summary>
        /// temporary comparer for the element of PrioritySortedSpectra
        /// </summary>
        public Comparison<MergePeak<TPeak>> Comparer = MergePeak<TPeak>.ComparePeakByAccuracyAndIntensity;

        /// <summary>
        /// Staging buffer that AddPeak fills and SortPeaks sets to null.
        /// </summary>
        private List<MergePeak<TPeak>> _tmpPrioritySortedPeaks;

        public SpectrumData(double maxA, BaseMSSpectrum<TPeak, TPeakList> spectrum)
            : base(maxA, new LinkedList<MergePeak<TPeak>>(), spectrum, new List<Tuple<TPeak, LinkedListNode<MergePeak<TPeak>>>>(spectrum.Count))
        {
            _tmpPrioritySortedPeaks = new List<MergePeak<TPeak>>(spectrum.Count);
        }
        
        public double MaxAbund
        {
            get { return Item1; }
        }

        public LinkedList<MergePeak<TPeak>> PrioritySortedPeaks
        {
            get { return Item2; }
        }

        public BaseMSSpectrum<TPeak, TPeakList> SpecRef
        {
            get { return Item3; }
        }

        public List<Tuple<TPeak, LinkedListNode<MergePeak<TPeak>>>> MassSortedPeaks
        {
            get { return Item4; }
        }

        public MergePeak<TPeak> NextPeak
        {
            get
            {
                // Returns null when no peaks remain.
                if (PrioritySortedPeaks.First == null)
                {
                    return null;
                }

                MergePeak<TPeak> peak = PrioritySortedPeaks.First.Value;

                // Leading entries whose Peak is null are removed for good, so reading this
                // property can shrink PrioritySortedPeaks.
                while (peak.Peak == null)
                {
                    PrioritySortedPeaks.RemoveFirst();

                    if (PrioritySortedPeaks.First == null)
                    {
                        return null;
                    }

                    peak = PrioritySortedPeaks.First.Value;
                }

                return peak;
            }
        }

        /// <summary>
        /// Adds the peak.
        /// </summary>
        /// <param name="peak">The peak.</param>
        public void AddPeak(TPeak peak, TPeak leftPeak, TPeak rightPeak, double accuracyFactorm, bool useNormAbund)
        {
            MergePeak<TPeak> p = new MergePeak<TPeak>() { Peak = peak };
            // The left edge is the accuracy window below the mass, e.g. factor 2, Accuracy 0.1 and
            // mass 100 give 99.8. With a lower neighbour, the edge is raised to at least the
            // neighbour's mass plus their gap divided by a table value.
            p.Left = (leftPeak != null)
                ? Math.Max(p.Mass - accuracyFactorm * p.Accuracy, leftPeak.Mass + (peak.Mass - leftPeak.Mass) / Singletons.SpectrumTable.ReadDouble(3388))
                : p.Mass - accuracyFactorm * p.Accuracy;
            // Mirrors the left edge: the upper window is capped at this peak's mass plus the gap
            // to the right neighbour divided by a table value.
            p.Right = (rightPeak == null)
                ? p.Mass + accuracyFactorm * p.Accuracy
                : Math.Min(p.Mass + accuracyFactorm * p.Accuracy, peak.Mass + (rightPeak.Mass - peak.Mass) / Singletons.SpectrumTable.ReadDouble(3396));
            // With normalisation, MaxAbund maps to 100, e.g. Abund 50 with MaxAbund 200 gives
            // RelAbund 25.
            p.RelAbund = useNormAbund ? 100 * peak.Abund / MaxAbund : peak.Abund;
            p.AbsAbund = peak.Abund;

            _tmpPrioritySortedPeaks.Add(p);
        }

        /// <summary>
        /// Sorts the peaks into the priority sorted list and the mass sorted list
        /// </summary>
        public void SortPeaks()
        {
            // Comparer is read only here, so changing it matters only before this call.
            _tmpPrioritySortedPeaks.Sort(Comparer);

            foreach (MergePeak<TPeak> p in _tmpPrioritySortedPeaks)
            {
                LinkedListNode<MergePeak<TPeak>> node = PrioritySortedPeaks.AddLast(p);
                MassSortedPeaks.Add(new Tuple<TPeak, LinkedListNode<MergePeak<TPeak>>>(p.Peak, node));
            }
            _tmpPrioritySortedPeaks.Clear();
            _tmpPrioritySortedPeaks = null;
            // The mass sort comes after linking, so each pair keeps its priority-list node.
            // Entries with equal mass have no guaranteed order because List.Sort is unstable.
            MassSortedPeaks.Sort((x, y) => x.Item1.Mass.CompareTo(y.Item1.Mass));
        }

        /// <summary>
        /// Removes the next (most intense) peak from the spectrum (both the priority and mass sorted spectra)
        /// </summary>
        public bool RemoveNextPeak()
        {
            // Returns false on an empty list. Unlike NextPeak, this does not skip entries with a
            // null Peak.
            LinkedListNode<MergePeak<TPeak>> node = PrioritySortedPeaks.First;

            if (node == null)
            {
                return false;
            }

            Tuple<TPeak, LinkedListNode<MergePeak<TPeak>>> pair = new Tuple<TPeak, LinkedListNode<MergePeak<TPeak>>>(node.Value.Peak, node);
            // The search lands on some entry of equal mass. The loops below step back to the first
            // entry of that mass, then scan forward to the entry holding this exact peak object.
            int pos = MassSortedPeaks.BinarySearch(pair, ComparePeaksByMass<TPeak>.Default);

            while (pos > 0 && MassSortedPeaks[pos].Item1.Mass.CompareTo(MassSortedPeaks[pos - 1].Item1.Mass) == 0) pos--;
            while (pos < MassSortedPeaks.Count && MassSortedPeaks[pos].Item1 != node.Value.Peak) pos++;

            MassSortedPeaks.RemoveAt(pos);
            // Removing the peak from both lists keeps them holding the same set of peaks.
            PrioritySortedPeaks.Remove(node);

            return true;
        }
    }
}

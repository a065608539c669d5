/*
 * Orders tuples of a peak and a merge-peak list node by the peak's mass alone, ignoring the node.
 * One lazily created instance serves as the default.
 */
using System.Collections.Generic;

namespace RenriNor.MassFrontier.MSSpectra.Generic {
    internal class ComparePeaksByMass<TPeak> : Comparer<System.Tuple<TPeak, LinkedListNode<MergePeak<TPeak>>>> where TPeak : BaseMSPeak, new() {
        private static ComparePeaksByMass<TPeak> _default;

        public override int Compare(System.Tuple<TPeak, LinkedListNode<MergePeak<TPeak>>> x, System.Tuple<TPeak, LinkedListNode<MergePeak<TPeak>>> y) {
            return x.Item1.Mass.CompareTo(y.Item1.Mass);
        }

        public static ComparePeaksByMass<TPeak> Default {
            get {
                // Created on first use without locking; racing threads may build separate
                // instances, which all behave alike since the comparer has no fields.
                if (_default == null) _default = new ComparePeaksByMass<TPeak>();
                return _default;
            }
        }
    }
}

using RenriNor.Helper;
using RenriNor.Interfaces;

namespace RenriNor.MassFrontier.MSSpectra.Generic
{
    /// <summary>
    /// Every constructor has the base HugeArray create a peak for each new slot, because the
    /// spectra write into the slots right after growing Count.
    /// </summary>
    public class HugePeakArray<T> : HugeArray<T>, IPeakArray<T> where T : BaseMSPeak, new()
    {
        #region Constructors

        public HugePeakArray()
            : base(true)
        {
        }

        public HugePeakArray(int size)
            : base(size, true)
        {
        }

        public HugePeakArray(int segSize, int size)
            : base(segSize, size, true)
        {
        }

        #endregion
        #region IRawArray interface
        /// <summary>
        /// IPeakArray exposes a settable Count; this forwards to the inherited Count so callers can
        /// resize through the interface.
        /// </summary>
        int IPeakArray<T>.Count
        {
            get
            {
                return Count;
            }
            set
            {
                Count = value;
            }
        }

        #endregion
    }
}

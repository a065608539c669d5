using RenriNor.Helper;
using RenriNor.Interfaces;

namespace RenriNor.MassFrontier.MSSpectra.Generic
{
    /// <summary>
    /// Every constructor passes false to the base HugeArray; what that flag controls lives in
    /// HugeArray.
    /// </summary>
    public class HugePeakArray<T> : HugeArray<T>, IPeakArray<T> where T : BaseMSPeak, new()
    {
        #region Constructors

        public HugePeakArray()
            : base(false)
        {
        }

        public HugePeakArray(int size)
            : base(size, false)
        {
        }

        public HugePeakArray(int segSize, int size)
            : base(segSize, size, false)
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

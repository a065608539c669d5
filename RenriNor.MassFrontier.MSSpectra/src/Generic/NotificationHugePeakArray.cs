/*
 * A peak array that raises change notifications through the base NotificationHugeArray, with two
 * switches checked by every notification override. SuppressEvents drops every set, insert, remove
 * and clear notification. SortedIndex, when not -1, replaces the index reported for single-item
 * set, insert and remove events. Bulk insert and clear notifications pass their item arrays
 * through unchanged. New instances start with SortedIndex -1, so they report real indexes until a
 * caller sets it.
 */
using RenriNor.Helper;
using RenriNor.Interfaces;

namespace RenriNor.MassFrontier.MSSpectra.Generic
{
    public class NotificationHugePeakArray<T> : NotificationHugeArray<T>, IPeakArray<T> where T : BaseMSPeak, new()
    {

        public NotificationHugePeakArray()
            : this(false)
        {
        }

        public NotificationHugePeakArray(bool suppressEvents)
        {
            SuppressEvents = suppressEvents;
            SortedIndex = -1;
        }

        /// <summary>
        /// Instances created by the base through this override always raise events, because the
        /// parameterless constructor passes false.
        /// </summary>
        protected override NotificationHugeArray<T> Allocate()
        {
            return new NotificationHugePeakArray<T>();
        }

        protected NotificationHugeArray<T> Allocate(bool suppressEvents)
        {
            return new NotificationHugePeakArray<T>(suppressEvents);
        }

        /// <summary>
        /// The clone keeps SuppressEvents but starts with SortedIndex -1. Its data is replaced by a
        /// deep clone of the inner list rather than shared with this array.
        /// </summary>
        public override object DeepClone()
        {
            var tempRet = (NotificationHugePeakArray<T>)Allocate(this.SuppressEvents);
            tempRet._data = (HugeArray<T>)this.InnerList.DeepClone();
            return tempRet;
        }

        public bool SuppressEvents { get; internal set; }

        internal int SortedIndex { get; set; }
        #region IRawArray region

        protected override void OnSetComplete(int index, T oldValue, T newValue)
        {
            if (this.SuppressEvents)
            {
                return;
            }

            
            base.OnSetComplete(this.SortedIndex == -1 ? index : this.SortedIndex, oldValue, newValue);
        }

        protected override void OnInsertComplete(T item, int index)
        {
            if (this.SuppressEvents)
            {
                return;
            }
            base.OnInsertComplete(item, this.SortedIndex == -1 ? index : this.SortedIndex);
        }

        protected override void OnInsertComplete(T[] itemsAdded)
        {
            if (this.SuppressEvents)
            {
                return;
            }
            base.OnInsertComplete(itemsAdded);
        }

        protected override void OnClearComplete(T[] itemsRemoved)
        {
            if (this.SuppressEvents)
            {
                return;
            }
            base.OnClearComplete(itemsRemoved);
        }
        protected override void OnRemoveComplete(T item, int index)
        {
            if (this.SuppressEvents)
            {
                return;
            }
            base.OnRemoveComplete(item, this.SortedIndex == -1 ? index : this.SortedIndex);
        }
        #endregion
        #region IRawArray interface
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

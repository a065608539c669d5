/*
 * Stores a growable list of T in a chain of fixed-length arrays (segments), so no single
 * allocation has to hold every element, and exposes it through the standard list and collection
 * interfaces. The Count setter is the one place that adds or drops segments. Add, Insert, RemoveAt
 * and Clear change Count first and then move elements through the indexer, which maps an index to
 * a segment and an offset. DeepClone, ToArray and both CopyTo overloads pass every element through
 * CloneElement, so they need elements that are value types or implement IDeepCloneable.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace RenriNor.Helper
{
    /// <summary>
    /// Limitless size array
    /// </summary>
    public class HugeArray<T> : IList<T>, ICollection<T>, IEnumerable<T>, IEnumerable,
        IReadOnlyList<T>, IReadOnlyCollection<T>, ICollection, RenriNor.Interfaces.IDeepCloneable
        where T : new()
    {
        public const int DefaultSegmentSize = 256;
        /// <summary>
        /// Length of every segment array, fixed for the life of the instance.
        /// </summary>
        private int segmentSize;
        /// <summary>
        /// Number of used slots in the last segment. Count adds this to the full segments before
        /// it.
        /// </summary>
        private int nextIndex = 0;
        private List<T[]> data;


        public HugeArray(bool allocateNewItem = true) : this(DefaultSegmentSize, 0, allocateNewItem) { }

        public HugeArray(int size, bool allocateNewItem = true) : this(DefaultSegmentSize, size, allocateNewItem) { }

        public HugeArray(int segSize, int size, bool allocateNewItem = true)
        {
            AllocateNewItem = allocateNewItem;
            segmentSize = segSize;
            data = new List<T[]>();
            nextIndex = segmentSize;
            // Count is set last so the starting size goes through the same growth path as later
            // changes.
            Count = size;
        }

        protected virtual HugeArray<T> Allocate()
        {
            // Clones start with allocateNewItem off so Copy does not build fresh items only to
            // overwrite them with clones. The clone gets DefaultSegmentSize whatever this instance
            // uses, and Copy works by index, so layouts may differ. Subclasses override this to
            // return their own type.
            return new HugeArray<T>(false);
        }

        public bool AllocateNewItem { get; set; }

        public virtual void Clear()
        {
            Count = 0;
        }

        private void Copy(HugeArray<T> array)
        {
            Count = array.Count;
            // Recomputes the fill of the last segment from this instance's own segment count,
            // since the source may use another segment size.
            nextIndex = array.Count - segmentSize * (data.Count - 1);
            for (int i = 0; i < Count; i++)
                this[i] = CloneElement(array[i]);
        }

        protected T CloneElement(T y)
        {
            // Elements implementing IDeepCloneable are cloned that way first, even structs. Other
            // value types are returned as their copy. Any other reference, including null, throws
            // NotSupportedException.
            if (y is RenriNor.Interfaces.IDeepCloneable)
                return (T)(y as RenriNor.Interfaces.IDeepCloneable).DeepClone();
            if (y is ValueType)
                return y;
            throw new NotSupportedException("Object is not cloneable!");
        }

        public virtual object DeepClone()
        {
            HugeArray<T> newArray = Allocate();
            newArray.Copy(this);
            return newArray;
        }

        public int Count
        {
            get
            {
                if (data.Count == 0)
                    return 0;
                // With segmentSize 256, three segments and nextIndex 44 give 256 * 2 + 44 = 556.
                return segmentSize * (data.Count - 1) + nextIndex;
            }
            set
            {
                int oldCount = Count;
                if (value < oldCount) // remove items
                {
                    // Keeps segments 0 through value / segmentSize; for example, value 300 with
                    // size 256 keeps two segments and nextIndex 44. Slots past the new end inside
                    // kept segments are not reset.
                    int i = 1 + value / segmentSize;
                    for (int j = data.Count - 1; j >= i; j--)
                        data.RemoveAt(j);
                    nextIndex = value % segmentSize;
                }
                else
                if (value > oldCount) // add items
                {
                    // Grows to 1 + value / segmentSize segments, so an exact multiple ends with an
                    // empty segment: value 256 gives two segments and nextIndex 0, still a Count
                    // of 256.
                    int i = 1 + value / segmentSize;
                    for (int j = data.Count; j < i; j++)
                        data.Add(new T[segmentSize]);
                    nextIndex = value % segmentSize;

                    // Only slots from oldCount up to the new Count get new T(). With
                    // AllocateNewItem off, they keep whatever the segment array already holds.
                    if (AllocateNewItem)
                        for (int j = oldCount; j < Count; j++)
                            data[j / segmentSize][j % segmentSize] = new T();
                }
            }
        }

        public T this[int index]
        {
            get
            {
                // The index is checked only against allocated segments, not against Count. Index
                // 300 with segment size 256 maps to segment 1, offset 44.
                return data[index / segmentSize][index % segmentSize];
            }
            set
            {
                data[index / segmentSize][index % segmentSize] = value;
            }
        }

        private void QuickSort(int left, int right, Comparison<T> comparison)
        {
            int i = left, j = right;
            // In-place quicksort with the middle element as pivot and a Hoare-style partition.
            // Equal elements may swap places, so the order is not stable.
            T pivot = this[(left + right) / 2];

            while (i <= j)
            {
                while (comparison(this[i], pivot) < 0)
                {
                    i++;
                }

                while (comparison(this[j], pivot) > 0)
                {
                    j--;
                }

                if (i <= j)
                {
                    // Swap
                    T tmp = this[i];
                    this[i] = this[j];
                    this[j] = tmp;

                    i++;
                    j--;
                }
            }

            // Recursive calls
            if (left < j)
            {
                QuickSort(left, j, comparison);
            }

            if (i < right)
            {
                QuickSort(i, right, comparison);
            }
        }

        public void Sort(Comparison<T> comparison)
        {
            if (Count > 1)
                QuickSort(0, Count - 1, comparison);
        }

        #region IList<T> Members

        public bool IsFixedSize
        {
            get { return false; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public T[] ToArray()
        {
            T[] array = new T[Count];
            for (int i = 0; i < Count; i++)
                array[i] = CloneElement(this[i]);
            return array;
        }

        public int IndexOf(T item)
        {
            for (int i = 0; i < Count; i++)
            {
                // Value types are matched with Equals and everything else by reference identity,
                // so a null item matches the first null slot.
                if (item is ValueType)
                {
                    if (this[i].Equals(item))
                        return i;
                }
                else
                if (ReferenceEquals(this[i], item))
                    return i;
            }
            return -1;
        }

        public void Insert(int index, T item)
        {
            int count = Count;
            // Count grows first, which may create a throwaway new T() at the end, and then
            // elements shift up one. Example: with count 3 and index 1, slot 2 moves to 3 and slot
            // 1 to 2, and then slot 1 is written.
            Count++;
            // Move the old value(s) up to make room for the element we want to insert.
            for (int i = count; i > index && i > 0; i--)
                this[i] = this[i - 1];

            this[index] = item;
        }

        public void RemoveAt(int index)
        {
            for (int i = index + 1; i < Count; i++)
                this[i - 1] = this[i];
            Count--;
        }

        #endregion

        #region ICollection<T> Members

        public void Add(T item)
        {
            int count = Count;
            // Extending Count first makes the slot at count exist before it is written.
            Count++;
            this[count] = item;
        }

        public bool Contains(T item)
        {
            return IndexOf(item) >= 0;
        }

        public bool Remove(T item)
        {
            int index = IndexOf(item);
            if (index >= 0)
            {
                RemoveAt(index);
                return true;
            }
            return false;
        }

        #endregion

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            // Count is reread on each step, so changes made during enumeration change what is
            // yielded.
            for (int i = 0; i < Count; i++)
                yield return this[i];
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
                yield return this[i];
        }

        #endregion

        #region ICollection Members

        public void CopyTo(T[] array, int index)
        {
            for (int i = 0; i < Count; i++)
                array[i + index] = CloneElement(this[i]);
        }

        public void CopyTo(Array array, int index)
        {
            for (int i = 0; i < Count; i++)
                array.SetValue(CloneElement(this[i]), i + index);
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        object syncRoot;
        public object SyncRoot
        {
            get
            {
                // CompareExchange installs the object only if none is set yet, so concurrent first
                // callers all get the same instance.
                if (syncRoot == null)
                    System.Threading.Interlocked.CompareExchange<object>(ref syncRoot, new object(), null);
                return syncRoot;
            }
        }

        #endregion

    }
}

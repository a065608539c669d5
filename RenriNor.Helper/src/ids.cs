/*
 * Holds a set of distinct positive integer ids on a HashSet<int> and offers adding, removal, set
 * comparisons, content-based equality and hashing, deep cloning and a sorted text form. The Add
 * overloads reject zero and negative values through Check, while the constructor from a sequence,
 * and therefore DeepClone, takes values without Check. Enumeration and Items go straight to the
 * underlying set, so their order is not defined.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RenriNor.Helper
{
    public class Ids : RenriNor.Interfaces.IDeepCloneable, IEnumerable<int>
    {
        private HashSet<int> _data;

        public Ids()
        {
            _data = new HashSet<int>();
        }

        public Ids(int id) : this()
        {
            Add(id);
        }

        public Ids(IEnumerable<int> items)
        {
            // Duplicates in items collapse into one entry.
            _data = new HashSet<int>(items);
        }

        public IEnumerable<int> Items
        {
            get
            {
                return _data;
            }
        }

        public int Count
        {
            get
            {
                return _data.Count;
            }
        }

        public void Clear()
        {
            _data.Clear();
        }

        public void Add(int id)
        {
            Check(id);
            if (!_data.Contains(id))
                _data.Add(id);
        }

        public void Add(IEnumerable<int> ids)
        {
            // Each id is checked as it is reached, so ids before a non-positive one stay added
            // when the exception is thrown.
            foreach(var id in ids)
            {
                Check(id);
                if (!_data.Contains(id))
                    _data.Add(id);
            }
        }

        public void Add(Ids ids)
        {
            Add(ids.Items);
        }

        public bool Remove(int id)
        {
            return _data.Remove(id);
        }

        public void Remove(IEnumerable<int> ids)
        {
            // Ids that are not present are ignored.
            foreach(var id in ids)
                _data.Remove(id);
        }

        public bool Contains(int id)
        {
            return _data.Contains(id);
        }

        public bool ContainsAny(IEnumerable<int> ids)
        {
            // A null sequence counts as no match, and the scan stops at the first id found.
            if (ids != null)
                return ids.Any(x => _data.Contains(x));
            else
                return false;
        }

        public void IntersectWith(IEnumerable<int> items)
        {
            _data.IntersectWith(items);
        }

        public void IntersectWith(Ids other)
        {
            _data.IntersectWith(other.Items);
        }

        public bool IsSubsetOf(IEnumerable<int> other)
        {
            return _data.IsSubsetOf(other);
        }

        public bool IsSubsetOf(Ids other)
        {
            return _data.IsSubsetOf(other.Items);
        }

        public bool Overlaps(IEnumerable<int> other)
        {
            return _data.Overlaps(other);
        }

        public bool Overlaps(Ids other)
        {
            return _data.Overlaps(other.Items);
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is Ids))
                return false;
            return Equals(((Ids)obj).Items);
        }

        public bool Equals(IEnumerable<int> ids)
        {
            // The sequence is materialized once. Equality holds when the counts match and every
            // element is in this set. A null sequence makes ToList throw ArgumentNullException.
            var items = ids as List<int> ?? ids.ToList();
            if (this.Count != items.Count)
            {
                return false;
            }
            return items.All(id => this.Items.Contains(id));
        }

        public override int GetHashCode()
        {
            if (_data == null)
                return 0;
            // XOR ignores order, so sets with equal contents hash alike. For example, {1, 2, 3}
            // gives 1 ^ 2 ^ 3 = 0, the same as an empty set.
            return _data.Aggregate(0, (h, id) => h ^ id.GetHashCode());
        }

        public object DeepClone()
        {
            // A new HashSet is filled from the ids, so the clone shares no storage with this set.
            return new Ids(this.Items);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            var flag = true;
            var items = this.Items.Select(x => x).ToList();
            // Ids are sorted ascending before joining, so {3, 1, 2} prints as "1, 2, 3" whatever
            // the set order.
            items.Sort();
            foreach(var item in items)
            {
                if (flag)
                {
                    sb.Append(item);
                    flag = false;
                } else
                {
                    sb.Append(", ");
                    sb.Append(item);
                }
            }
            return sb.ToString();
        }

        public static bool Equals(Ids x, Ids y)
        {
            // Two nulls are equal and exactly one null is not. Otherwise contents are compared.
            if (ReferenceEquals(x, null))
            {
                if (ReferenceEquals(y, null))
                    return true;
            }

            if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
                return false;

            return x.Equals(y);
        }

        #region IEnumerable<T> Members

        public IEnumerator<int> GetEnumerator()
        {
            return this.Items.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region private method

        private void Check(int id)
        {
            if (id <= 0)
                throw new System.ArgumentOutOfRangeException("id must be nonzero positive number");
        }

        #endregion
    }
}

/*
 * Wraps a HugeArray<T> as an IList<T> that raises PropertyChanged for "Count" and "Item[]" and
 * CollectionChanged after each change. Add, Insert, Remove, RemoveAt, Clear and the indexer setter
 * follow one order: a virtual pre-hook (OnInsert, OnRemove, OnSet, OnClear), the change to the
 * inner list, then a Complete hook that raises the events. Subclasses override these hooks. While
 * CollectionChanged handlers run, a SimpleMonitor counter is raised, so CheckReentrancy can refuse
 * a nested change. Reads go straight to the inner list.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using RenriNor.Interfaces;

namespace RenriNor.Helper
{
    public class NotificationHugeArray<T> : IList<T>, System.Collections.ICollection, INotifyCollectionChanged, INotifyPropertyChanged, IDeepCloneable where T : new()
    {
        /// <summary>
        /// Counts event dispatches in progress; shared by BlockReentrancy and CheckReentrancy.
        /// </summary>
        private readonly SimpleMonitor _monitor;
        /// <summary>
        /// Protected and replaced wholesale by DeepClone.
        /// </summary>
        protected HugeArray<T> _data;

        public NotificationHugeArray()
        {
            _data = new HugeArray<T>();
            _monitor = new SimpleMonitor();
        }
        /// <summary>
        /// Returns the monitor itself, so disposing the result, as the using in OnCollectionChanged
        /// does, lowers the counter that Enter raised.
        /// </summary>
        protected IDisposable BlockReentrancy()
        {
            _monitor.Enter();
            return _monitor;
        }
        protected void CheckReentrancy()
        {
            // Only the Count setter and OnSet call this, so Add, Insert, Remove and Clear are not
            // checked. A change made from inside a handler is allowed when exactly one handler is
            // subscribed and rejected when there are several.
            if (_monitor.Busy)
            {
                if (CollectionChanged != null)
                {
                    if (CollectionChanged.GetInvocationList().Length > 1)
                        throw new InvalidOperationException("Collection Reentrancy Not Allowed");
                }
            }
        }
        /// <summary>
        /// DeepClone creates its copy through this, so a subclass overrides it to get clones of its
        /// own type.
        /// </summary>
        protected virtual NotificationHugeArray<T> Allocate()
        {
            return new NotificationHugeArray<T>();
        }


        protected HugeArray<T> InnerList
        {
            get { return _data; }
        }
        public bool IsEmpty
        {
            get { return !(Count > 0); }
        }

        public int Count
        {
            get { return InnerList.Count; }
            set
            {
                CheckReentrancy();
                T[] removed = null;
                int oldCount = Count;
                // Captures the dropped tail before shrinking, because those items are gone once
                // InnerList.Count is lowered; e.g. going from 5 to 3 copies items 3 and 4.
                if (InnerList.Count > value)
                {
                    removed = new T[InnerList.Count - value];
                    for (int index = value; index < InnerList.Count; index += 1)
                    {
                        removed[index - value] = this[index];
                    }
                }
                InnerList.Count = value;

                if (oldCount < value)
                {
                    // handle add range
                    // new range is at the end
                    if (oldCount == 0)
                    {
                        // Growing from empty is reported as Reset instead of Add.
                        OnReset();
                    }
                    else
                    {
                        // Reads the new tail after resizing, so it holds whatever the inner list
                        // placed in the new slots.
                        var addedItems = new T[value - oldCount];

                        for (var i = oldCount; i < value; i += 1)
                        {
                            addedItems[i - oldCount] = this[i];
                        }


                        OnInsertComplete(addedItems);
                    }


                }
                else
                {
                    // Shrinking is reported as Reset. An unchanged count leaves removed null and
                    // raises nothing.
                    if (removed != null)
                    {
                        OnClearComplete(removed);
                    }
                }


            }
        }
        public void Add(T item)
        {
            // Count is read before adding, so OnInsert sees the index the item will take, and
            // OnInsertComplete gets Count - 1, the same index.
            OnInsert(item, Count);
            InnerList.Add(item);
            OnInsertComplete(item, Count - 1);
        }
        public bool Contains(T item)
        {
            return InnerList.Contains(item);
        }
        public int IndexOf(T item)
        {
            return InnerList.IndexOf(item);
        }
        public void Clear()
        {
            T[] removed = ToArray();
            OnClear(removed);
            InnerList.Clear();
            OnClearComplete(removed);
        }

        public bool Remove(T item)
        {
            var index = IndexOf(item);
            // A missing item returns false without running any hook or raising any event.
            if (index < 0) return false;

            OnRemove(item, index);
            // The inner list removes by value, while the hooks and the event report the index
            // found by IndexOf.
            InnerList.Remove(item);
            OnRemoveComplete(item, index);
            return true;
        }
        public void RemoveAt(int index)
        {
            // An out-of-range index is ignored silently instead of throwing.
            if (index < 0 || index >= Count) return;

            T item = InnerList[index];
            OnRemove(item, index);
            InnerList.RemoveAt(index);
            OnRemoveComplete(item, index);
        }

        public void Insert(int index, T item)
        {
            OnInsert(item, index);
            InnerList.Insert(index, item);
            OnInsertComplete(item, index);
        }
        public T this[int index]
        {
            get
            {
                return InnerList[index];
            }
            set
            {
                // The old value is read first so both hooks and the Replace event can report it.
                T oldValue = InnerList[index];
                OnSet(index, oldValue, value);
                InnerList[index] = value;
                OnSetComplete(index, oldValue, value);
            }
        }
        public T[] ToArray()
        {
            return InnerList.ToArray();
        }
        public void CopyTo(T[] array, int arrayIndex)
        {
            InnerList.CopyTo(array, arrayIndex);
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        void System.Collections.ICollection.CopyTo(Array array, int index)
        {
            ((System.Collections.ICollection)InnerList).CopyTo(array, index);
        }

        bool System.Collections.ICollection.IsSynchronized
        {
            get { return false; }
        }

        private object _syncRoot;
        object System.Collections.ICollection.SyncRoot
        {
            get
            {
                if (_syncRoot == null)
                {
                    // Only the first thread to install an object wins; the others read the stored
                    // one, so every caller gets the same root.
                    System.Threading.Interlocked.CompareExchange<object>(ref _syncRoot, new object(), null);
                }
                return _syncRoot;
            }
        }

        #region IEnumerable Members

        public System.Collections.Generic.IEnumerator<T> GetEnumerator()
        {
            return InnerList.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return InnerList.GetEnumerator();
        }

        #endregion

        #region INotifyCollectionChanged and INotifyPropertyChanged Members

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Copying the delegate to a local means an unsubscribe between the null check and the
            // call cannot leave it null.
            var collectionChanged = CollectionChanged;
            if (collectionChanged != null)
            {
                // The monitor stays busy for the whole dispatch, including any changes that
                // handlers make.
                using (BlockReentrancy())
                {
                    collectionChanged(this, e);
                }
            }
        }
        #endregion

        #region OnChange, OnChangeComplete
        protected virtual void OnSet(int index, T oldValue, T newValue)
        {
            CheckReentrancy();
        }
        protected virtual void OnSetComplete(int index, T oldValue, T newValue)
        {
            OnPropertyChanged("Item[]");
            // Raises Reset instead of Replace when the old slot held null. For non-nullable value
            // types this comparison is always false, so Replace is raised.
            if (oldValue == null)
            {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
            else
            {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, newValue, oldValue, index));
            }
        }
        protected virtual void OnReset()
        {
            OnPropertyChanged("Count");
            OnPropertyChanged("Item[]");
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
        protected virtual void OnClear(T[] itemsRemoved)
        {
        }
        protected virtual void OnClearComplete(T[] itemsRemoved)
        {
            OnPropertyChanged("Count");
            OnPropertyChanged("Item[]");

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
        protected virtual void OnInsert(T item, int index)
        {
        }
        protected virtual void OnInsertComplete(T item, int index)
        {
            OnPropertyChanged("Count");
            OnPropertyChanged("Item[]");
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }
        protected virtual void OnInsertComplete(T[] itemsAdded)
        {
            OnPropertyChanged("Count");
            OnPropertyChanged("Item[]");


            // The list-only Add constructor leaves the event's starting index at -1, so listeners
            // get the items but no position.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, itemsAdded));

        }
        protected virtual void OnRemove(T item, int index)
        {
        }
        protected virtual void OnRemoveComplete(T item, int index)
        {
            OnPropertyChanged("Count");
            OnPropertyChanged("Item[]");
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }


        #endregion

        #region SimpleMonitor
        [Serializable]
        private class SimpleMonitor : IDisposable
        {
            /// <summary>
            /// Changed only under lockHandler; Busy reads it without taking the lock.
            /// </summary>
            private int busyCount;
            private object lockHandler = new object();

            public SimpleMonitor()
            {
            }

            public bool Busy { get { return busyCount > 0; } }
            public void Enter()
            {
                lock (lockHandler) ++busyCount;
            }
            public void Dispose()
            {
                lock (lockHandler) --busyCount;
            }
        }
        #endregion

        /// <summary>
        /// The clone gets a fresh monitor and no event subscribers. Only the inner list is
        /// deep-cloned, replacing the empty one that Allocate created.
        /// </summary>
        public virtual object DeepClone()
        {
            var notificationHugeArray = Allocate();
            notificationHugeArray._data = (HugeArray<T>) InnerList.DeepClone();
            return notificationHugeArray;
        }
    }
}

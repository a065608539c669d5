/*
 * Raises one collection-level event, carrying the item, whenever any contained item reports a
 * property change. Subscriptions follow membership. The sequence-taking constructors hook the
 * initial items, and OnCollectionChanged hooks added items and unhooks removed or replaced ones.
 * ClearItems unhooks everything before the base empties the list. Each item notification passes
 * through ItemPropertyChanged, which wraps it and raises it via OnCollectionItemPropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace RenriNor.Helper
{
    public class ObservableCollectionWithItemNotify<T> : ObservableCollection<T>
        where T : INotifyPropertyChanged
    {
        public delegate void CollectionItemPropertyChangedHandler(
            object sender,
            CollectionItemPropertyChangedEventArgs args);

        public event CollectionItemPropertyChangedHandler CollectionItemPropertyChanged;

        public ObservableCollectionWithItemNotify(IEnumerable<T> collection)
            : base(collection)
        {
            // The base constructor copies the items without raising CollectionChanged, so they are
            // hooked here.
            RegisterExistingItems();
        }

        public ObservableCollectionWithItemNotify()
        {
        }

        public ObservableCollectionWithItemNotify(List<T> list)
            : base(list)
        {
            RegisterExistingItems();
        }

        void RegisterExistingItems()
        {
            foreach (var item in Items)
                item.PropertyChanged += ItemPropertyChanged;
        }

        public void OnCollectionItemPropertyChanged(CollectionItemPropertyChangedEventArgs args)
        {
            // Copying the delegate first keeps a concurrent unsubscribe from nulling it between
            // the check and the call.
            var eh = CollectionItemPropertyChanged;
            if (eh != null)
                eh(this, args);
        }


        /// <summary>
        /// Add, Remove and Replace adjust subscriptions here; Clear detaches handlers in
        /// ClearItems before the items are dropped.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Move falls through every branch, leaving the moved item's single subscription in
            // place.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (INotifyPropertyChanged newItem in e.NewItems)
                {
                    newItem.PropertyChanged += ItemPropertyChanged;
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (INotifyPropertyChanged oldItem in e.OldItems)
                {
                    oldItem.PropertyChanged -= ItemPropertyChanged;
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Replace)
            {
                // Unhooking before hooking means that replacing an item with the same instance
                // still ends with exactly one subscription.
                foreach (INotifyPropertyChanged oldItem in e.OldItems)
                {
                    oldItem.PropertyChanged -= ItemPropertyChanged;
                }
                foreach (INotifyPropertyChanged newItem in e.NewItems)
                {
                    newItem.PropertyChanged += ItemPropertyChanged;
                }
            }
            base.OnCollectionChanged(e);
        }

        protected override void ClearItems()
        {
            // The base reports Clear as a Reset with no OldItems, so handlers must be detached
            // here while the items are still reachable.
            foreach (var item in Items)
                item.PropertyChanged -= ItemPropertyChanged;
            base.ClearItems();
        }

        void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnCollectionItemPropertyChanged(new CollectionItemPropertyChangedEventArgs(sender, e.PropertyName));
        }
    }
}

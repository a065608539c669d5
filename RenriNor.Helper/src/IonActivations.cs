using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using RenriNor.Interfaces;

namespace RenriNor.Helper
{
    /// <summary>
    /// IonActivation model.
    /// </summary>
    public class IonActivations : IEnumerable<IonActivationItem>, IDeepCloneable, INotifyPropertyChanged, IComparable<IonActivations>
    {
        /// <summary>
        /// Item storage.
        /// </summary>
        private List<IonActivationItem> _data = new List<IonActivationItem>();

        /// <summary>
        /// Creates new instance.
        /// </summary>
        public IonActivations()
        {
        }

        /// <summary>
        /// Gets number of ionActivations.
        /// </summary>
        public int Count
        {
            get
            {
                return _data.Count;
            }
        }

        /// <summary>
        /// Gets underlying data.
        /// </summary>
        public IReadOnlyList<IonActivationItem> Items
        {
            get
            {
                return _data;
            }
        }

        /// <summary>
        /// Returns collection of IonActivations.
        /// </summary>
        public IEnumerable<IonActivation> IonActivation
        {
            get
            {
                // This is a lazy projection over the live list, so it reflects later changes and
                // must not be enumerated while the list is being modified.
                return Items.Select(item => item.IonActivation);
            }
        }

        /// <summary>
        /// Gets relative energy level.
        /// </summary>
        public IEnumerable<double> RelativeEnergy
        {
            get
            {
                return Items.Select(item => item.RelativeValue);
            }
        }

        /// <summary>
        /// Gets absolute energy level. Returnes -1 when not set.
        /// </summary>
        public IEnumerable<double> AbsoluteEnergy
        {
            get
            {
                return Items.Select(item => item.AbsoluteValue);
            }
        }

        /// <summary>
        /// Defines whether all Item are set to dependent activation.
        /// </summary>
        public bool HasIonActivation
        {
            get
            {
                // False for an empty collection, and false if any single item lacks an activation.
                return _data.Count > 0 && _data.All(x => x.IsIonActivation);
            }
        }

        /// <summary>
        /// Defines whether collection is empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return HasIonActivation ? false : true;
            }
        }

        /// <summary>
        /// Defines whether collection hold just one value.
        /// </summary>
        public bool HasSingleValue
        {
            get
            {
                // A single item counts only if its own HasIonActivation is true.
                if (_data.Count == 1)
                {
                    return _data[0].IsIonActivation;
                }
                return false;
            }
        }

        public IonActivationItem SingleValue
        {
            get
            {
                if (HasSingleValue)
                {
                    return _data[0];
                }
                // Callers must check HasSingleValue first, because any other state throws.
                throw new Exception("SingleValue is defined only for IonActivations with one item.");
            }
        }

        /// <summary>
        /// Defines whether collection holds multistep energy.
        /// </summary>
        public bool HasMultistepEnergy
        {
            get
            {
                if (_data.Count > 1)
                {
                    // True only when more than one item is held and exactly three distinct
                    // activation types occur among them; any other number of distinct types gives
                    // false.
                    return _data.Select(x => x.IonActivation).Distinct().Count() == 3;
                }
                return false;
            }
        }

        /// <summary>
        /// Clears list.
        /// </summary>
        public void Clear()
        {
            foreach (var item in _data)
            {
                item.PropertyChanged -= ElmOnPropertyChanged;
            }
            _data.Clear();
            // An empty property name signals to listeners that all properties may have changed.
            OnPropertyChanged("");
        }

        /// <summary>
        /// Copies data.
        /// </summary>
        /// <param name="src"></param>
        public void Copy(IonActivations src)
        {
            // Each source item is rebuilt from its three values, so the copy and the source never
            // share an item and later edits to one are not seen in the other.
            _data = src.Items.Select(x => new IonActivationItem(x.IonActivation, x.RelativeValue, x.AbsoluteValue)).ToList();
            // Handlers are attached only to the new items. Handlers on items held before the call
            // are left attached.
            foreach (var item in _data)
            {
                item.PropertyChanged += ElmOnPropertyChanged;
            }
            OnPropertyChanged("");
        }

        /// <summary>
        /// Deep clones collection.
        /// </summary>
        public object DeepClone()
        {
            var ia = new IonActivations();
            ia.Copy(this);
            return ia;
        }

        /// <summary>
        /// Adds IonEnergy item.
        /// </summary>
        /// <param name="item"></param>
        public void Add(IonActivationItem item)
        {
            item.PropertyChanged += ElmOnPropertyChanged;
            _data.Add(item);
            OnPropertyChanged("");
        }

        /// <summary>
        /// Adds IonEnergy item.
        /// </summary>
        public void Add(IonActivation ionActivation, double relativeEnergy)
        {
            // The two-value overload marks absolute energy as not set by storing -1.
            var item = new IonActivationItem
                                {
                                    IonActivation = ionActivation,
                                    AbsoluteValue = -1,
                                    RelativeValue = relativeEnergy
                                };
            Add(item);
        }

        /// <summary>
        /// Adds energy item.
        /// </summary>
        public void Add(IonActivation ionActivation, double relativeEnergy, double absoluteEnergy)
        {
            var item = new IonActivationItem(ionActivation, relativeEnergy, absoluteEnergy);
            Add(item);
        }

        /// <summary>
        /// Removes ion energy item.
        /// </summary>
        /// <param name="item"></param>
        public void Remove(IonActivationItem item)
        {
            // Removal is checked first so that an item that is not held raises ArgumentException
            // and no change event is raised.
            if (_data.Contains(item))
            {
                item.PropertyChanged -= ElmOnPropertyChanged;
                bool status = _data.Remove(item);
                OnPropertyChanged("");
            }
            else
            {
                throw new ArgumentException("item is not in collection.");
            }
        }

        /// <summary>
        /// Adds another set of ions.
        /// </summary>
        /// <param name="ionActivations"></param>
        private void Add(IonActivations ionActivations)
        {
            // Items are copied rather than shared, and duplicates are kept, unlike in Union.
            foreach (var ia in ionActivations.Items)
            {
                var item = new IonActivationItem(ia.IonActivation, ia.RelativeValue, ia.AbsoluteValue);
                item.PropertyChanged += ElmOnPropertyChanged;
                _data.Add(item);
            }
            OnPropertyChanged("");
        }

        /// <summary>
        /// Sets relative energy value.
        /// </summary>
        /// <param name="idx">Index.</param>
        /// <param name="value">Value.</param>
        public void SetRelativeEnergy(int idx, double value)
        {
            // The item is written back to its slot after the change. No collection-level event is
            // raised here; any notification comes from the item itself.
            IonActivationItem item = _data[idx];
            item.RelativeValue = value;
            _data[idx] = item;
        }

        /// <summary>
        /// Sets absolute energy value.
        /// </summary>
        /// <param name="idx">Index.</param>
        /// <param name="value">Value.</param>
        public void SetAbsoluteEnergy(int idx, double value)
        {
            IonActivationItem item = _data[idx];
            item.AbsoluteValue = value;
            _data[idx] = item;
        }

        /// <summary>
        /// Sets IonActivation value.
        /// </summary>
        /// <param name="idx">Index.</param>
        /// <param name="value">Value.</param>
        public void SetIonActivation(int idx, IonActivation value)
        {
            IonActivationItem item = _data[idx];
            item.IonActivation = value;
            _data[idx] = item;
        }

        /// <summary>
        /// Forwards child item proprty change event.
        /// </summary>
        private void ElmOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Item events are passed on unchanged, so listeners see the item's property name,
            // while this collection is the sender.
            OnPropertyChanged(propertyChangedEventArgs);
        }

        /// <summary>
        /// Merges a set of items. Does not allow for duplicates.
        /// </summary>
        /// <param name="items"></param>
        public void Union(IonActivations items)
        {
            Union(items.Items);
        }

        /// <summary>
        /// Merges a set of items. Does not allow for duplicates.
        /// </summary>
        /// <param name="items"></param>
        public void Union(IEnumerable<IonActivationItem> items)
        {
            // Enumerable.Union keeps the items already held first, in their order, and then adds
            // incoming items that IonActivationItemComparer does not match to any earlier one. Incoming items
            // are taken in as they are, not copied, so they end up shared with the source.
            var data2 = _data.Union(items, new IonActivationItemComparer()).ToList();
            // Handlers are detached from every old item and attached to every merged one, so each
            // kept item ends up with exactly one subscription.
            foreach (var item in _data)
            {
                item.PropertyChanged -= ElmOnPropertyChanged;
            }
            _data.Clear();
            foreach (var item in data2)
            {
                item.PropertyChanged += ElmOnPropertyChanged;
            }
            _data = data2;
            OnPropertyChanged("");
        }

        /// <summary>
        /// Merges a set of items in a static method.
        /// </summary>
        public static IonActivations Merge(IonActivations x, IonActivations y)
        {
            // The left operand is deep-cloned, so neither x nor y is modified. Items from y are
            // added to the result without being copied.
            var res = (IonActivations)x.DeepClone();
            res.Union(y);
            return res;
        }

        /// <summary>
        /// Merges a set of items via + operator. Does not allow for duplicates.
        /// </summary>
        public static RenriNor.Helper.IonActivations operator +(RenriNor.Helper.IonActivations x, RenriNor.Helper.IonActivations y)
        {
            return Merge(x, y);
        }

        /// <summary>
        /// INotifyPropertyChanged implementation.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">Property name.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs arg)
        {
            // The handler is read into a local once, so a handler that unsubscribes between the
            // null check and the call cannot cause a null invocation.
            var changed = PropertyChanged;
            if (changed != null)
            {
                changed(this, arg);
            }
        }

        /// <summary>
        /// Saves to BinaryWriter.
        /// </summary>
        /// <param name="writer">BinaryWriter.</param>
        public void SaveToStream100(BinaryWriter writer)
        {
            // Layout: an Int32 count followed by each item in list order. LoadFromStream100 reads
            // the same layout back.
            writer.Write(Count);
            foreach (IonActivationItem item in this)
            {
                item.SaveToStream100(writer);
            }
        }

        /// <summary>
        /// Loads from BinaryReader.
        /// </summary>
        /// <param name="reader">BinaryReader.</param>
        public void LoadFromStream100(BinaryReader reader)
        {
            // Loading replaces the current contents, and the old items are unsubscribed first.
            Clear();
            int n = reader.ReadInt32();
            IonActivationItem item = new IonActivationItem();
            for (int i = 0; i < n; i++)
            {
                // The activation is reset before each read, so a field that LoadFromStream100 does
                // not set does not keep the value from the previous iteration.
                item.IonActivation = RenriNor.Helper.IonActivation.Unknown;
                item.LoadFromStream100(reader);
                Add(item);
            }
        }

        /// <summary>
        /// Performs generic comparison.
        /// </summary>
        /// <param name="other">IonActivations.</param>
        /// <returns>int.</returns>
        public int CompareTo(IonActivations other)
        {
            // A non-null instance sorts before null.
            if (other == null)
            {
                return -1;
            }

            // ionActivations are equal only if they have identical ionactivations.
            var uniqionActivations_this = IonActivation.Select(x => x).Distinct().ToList();
            var uniqionActivations_other = other.IonActivation.Select(x => x).Distinct().ToList();
            // First key is the number of distinct activation types, so a collection with fewer
            // distinct types sorts first whatever its energies are.
            var res = uniqionActivations_this.Count.CompareTo(uniqionActivations_other.Count);
            if (res != 0)
            {
                return res;
            }

            // Both lists are sorted by their EnergyTypes value, so the pairwise comparison does
            // not depend on item order.
            uniqionActivations_this.Sort(
                delegate (IonActivation x, IonActivation y)
                {
                    return IonActivationItem.EnergyTypes[x].CompareTo(IonActivationItem.EnergyTypes[y]);
                });
            uniqionActivations_other.Sort(
                delegate (IonActivation x, IonActivation y)
                {
                    return IonActivationItem.EnergyTypes[x].CompareTo(IonActivationItem.EnergyTypes[y]);
                });
            // Zip stops at the shorter list. Since the counts are already equal here, every type
            // is compared.
            var seq = uniqionActivations_this.Zip(uniqionActivations_other, (x, y) => IonActivationItem.EnergyTypes[x].CompareTo(IonActivationItem.EnergyTypes[y]));

            foreach (var item in seq)
            {
                if (item != 0)
                {
                    return item;
                }
            }

            // If two arrays are of different length, but contain similar values,
            // they'll be treated as equal.
            var re_this = RelativeEnergy.Select(x => x).Distinct().ToList();
            var re_other = other.RelativeEnergy.Select(x => x).Distinct().ToList();
            re_this.Sort();
            re_other.Sort();
            seq = re_this.Zip(re_other, (x, y) => x.CompareTo(y));

            foreach (var item in seq)
            {
                if (item != 0)
                {
                    return item;
                }
            }

            // Absolute energies are compared last, in the same way. Items added without an
            // absolute energy hold -1, which sorts below any positive value.
            var ae_this = AbsoluteEnergy.Select(x => x).Distinct().ToList();
            var ae_other = other.AbsoluteEnergy.Select(x => x).Distinct().ToList();
            ae_this.Sort();
            ae_other.Sort();
            seq = ae_this.Zip(ae_other, (x, y) => x.CompareTo(y));

            foreach (var item in seq)
            {
                if (item != 0)
                {
                    return item;
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns enumerator.
        /// </summary>
        /// <returns>IEnumerator.</returns>
        public IEnumerator<IonActivationItem> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        public override string ToString()
        {
            var ionActivations = Items.ToList();
            // Items are sorted by activation so that entries with the same type come next to each
            // other. The output order differs from the stored order.
            ionActivations.Sort((x, y) => x.IonActivation.CompareTo(y.IonActivation));
            StringBuilder res = new StringBuilder();
            bool first = true;
            IonActivation last = RenriNor.Helper.IonActivation.Unknown;
            foreach (IonActivationItem item in ionActivations)
            {
                if (first)
                {
                    first = false;
                    last = item.IonActivation;
                    // The first entry is formatted with an extra flag that the later entries never
                    // get.
                    res.Append(item.ToString(true, true, false, false));
                }
                else
                {
                    // The activation type is written again only when it changes from the previous
                    // entry, so a group of one type shows its label once and later values follow
                    // after "; ".
                    if (last != item.IonActivation)
                    {
                        last = item.IonActivation;
                        res.Append(string.Format("; {0}", item.ToString(true, false, false, false)));
                    }
                    else
                    {
                        res.Append(string.Format("; {0}", item.ToString(false, false, false, false)));
                    }
                }
            }
            return res.ToString();
        }

        /// <summary>
        /// Returns enumerator.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}

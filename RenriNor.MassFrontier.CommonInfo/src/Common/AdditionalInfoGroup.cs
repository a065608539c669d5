/*
 * Holds a list of free-form key/value items as one CommonInfoGroup and streams it in a versioned
 * format. The list is an item-notifying observable collection, so edits inside an item as well as
 * additions and removals reach the subscribed handlers. Saving writes the version header, the item
 * count and then each item. Loading clears the list, checks the header and reads the items back
 * only for the 1.0.0 layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using RenriNor.Helper;
using RenriNor.Interfaces;
using RenriNor.MassFrontier.CommonInfo.Base;

namespace RenriNor.MassFrontier.CommonInfo.Common
{
    public class AdditionalInfoGroup : CommonInfoGroup
    {
        public IList<AdditionalInfoGroupItem> Values { get; private set; }

        public AdditionalInfoGroup()
        {
            // you have to implement such behaviour at all child objects. 
            var _values_ = new ObservableCollectionWithItemNotify<AdditionalInfoGroupItem>();
            // Subscribing before assigning Values means every later edit is reported, including
            // the additions made while loading.
            _values_.CollectionItemPropertyChanged += CollectionPropertyItemsValueChanged;
            _values_.CollectionChanged += this.CollectionPropertyCountChanged;
            Values = _values_;
        }

        protected override void CreateVersion()
        {
            Version = new CaptionedStreamableVersion(1, 0, 0, "AdditionalInfoGroup");
        }

        public override void MergeInfo(CommonInfoGroup info)
        {
            var castedSource = this.CheckArgumentTypeAndCast<AdditionalInfoGroup>(info);

            // Keeps an item when some source item shares its key or its value, and removes the
            // rest; nothing is added from the source. Example: this holds (a,1) and (b,2), and the
            // source holds (a,9): (a,1) stays because the key matches, while (b,2) is removed.
            var tmp = Values.Where(item => castedSource.Values.All(infoItem => infoItem.Key != item.Key && infoItem.Value != item.Value)).ToList();
            
            // Removal runs over a separate list because Values cannot change while the query above
            // is being enumerated.
            foreach(var el in tmp)
            {
                this.Values.Remove(el);
            }
        }

        public override bool IsEmpty
        {
            get 
            {
                // An empty list counts as empty; otherwise every item must lack a key or a value.
                return this.Values.Any() ? this.Values.All(item => item.IsEmpty()) : true;
            }
        }

        public override void Copy(CommonInfoGroup source)
        {
            var castedSource = this.CheckArgumentTypeAndCast<AdditionalInfoGroup>(source);

            // Fresh items are created and filled from the source, so this group never shares item
            // objects with the source.
            this.Values.Clear();
            foreach (var item in castedSource.Values)
            {
                var newItem = new AdditionalInfoGroupItem();
                newItem.Copy(item);
                this.Values.Add(newItem);
            }
        }

        public override void Clear()
        {
            this.Values.Clear();
        }

        public override void SaveToStream(BinaryWriter writer)
        {
            Version.SaveToStream(writer);
            using (var pc = new PositionChecker(writer))
            {
                writer.Write(this.Values.Count);
                foreach (var r in this.Values)
                {
                    r.SaveToStream(writer);
                }
            }
        }

        public override void SaveToStream(BinaryWriter writer, StreamableVersion requiredVersion)
        {
            if (Version.Equals(requiredVersion))
            {
                this.SaveToStream(writer);
            }
            else
            {
                throw new ArgumentException(string.Format("Streaming to version {0} is not supported.", requiredVersion));
            }
        }

        public override void LoadFromStream(BinaryReader reader)
        {
            this.Clear();

            CaptionedStreamableVersion lVersion;
            // A version number other than 0 loads nothing, leaving the list cleared.
            var versionNumber = Version.CheckStreamVersion(reader, out lVersion);
            if (versionNumber == 0)
            {
                LoadFromStream_1_0_0(reader);
            }
        }

        /// <summary>
        /// Actual implementation for loading data in Structure version 1.0.0
        /// </summary>
        private void LoadFromStream_1_0_0(BinaryReader reader)
        {
            using (new PositionChecker(reader, true))
            {
                var recordcount = reader.ReadInt32();
                for (var i = 0; i < recordcount; i++)
                {
                    var item = new AdditionalInfoGroupItem();
                    item.LoadFromStream(reader);
                    this.Values.Add(item);
                }
            }
        }
    }
}

/*
 * Keeps an observable list of compound class entries for one info group and forwards list and item
 * changes to the base group's handlers. Copy rebuilds the list from another group with fresh
 * items, and MergeInfo narrows it to the classes the other group also has. The stream form is a
 * version header, an Int32 count, then each item's own versioned record. Loading reads the count
 * and creates that many items, each reading its own header and value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RenriNor.Helper;
using RenriNor.MassFrontier.CommonInfo.Base;

namespace RenriNor.MassFrontier.CommonInfo.Compound
{
    public class CompoundClassesGroup : CommonInfoGroup
    {
        public IList<CompoundClassInfoItem> Values { get; private set; }

        public CompoundClassesGroup()
        {
            // Both events are wired before the list is exposed, so each add, remove or item
            // property change made through Values reaches CollectionPropertyCountChanged or
            // CollectionPropertyItemsValueChanged.
            ObservableCollectionWithItemNotify<CompoundClassInfoItem> observableCollectionWithItemNotify =
                new ObservableCollectionWithItemNotify<CompoundClassInfoItem>();
            observableCollectionWithItemNotify.CollectionChanged += CollectionPropertyCountChanged;
            observableCollectionWithItemNotify.CollectionItemPropertyChanged += CollectionPropertyItemsValueChanged;

            Values = observableCollectionWithItemNotify;

        }
        protected override void CreateVersion()
        {
            Version = new CaptionedStreamableVersion(1, 0, 0, "CompoundClassesGroup");
        }

        public override void MergeInfo(CommonInfoGroup info)
        {
            // The plain cast throws InvalidCastException when info is not a CompoundClassesGroup.
            CompoundClassesGroup source = (CompoundClassesGroup)info;

            // Keeps only classes found in both groups: with this {A, B, C} and source {B, D}, A
            // and C are removed and B stays. ToList snapshots the matches, so removing from Values
            // does not change the sequence being enumerated, and each removal raises
            // CollectionChanged.
            foreach (CompoundClassInfoItem item in Values.Where(item => source.Values.All(infoItem => infoItem.CompoundClass != item.CompoundClass)).ToList())
            {
                Values.Remove(item);
            }
        }

        public override bool IsEmpty
        {
            get
            {
                // An empty list also counts as empty, because All returns true for no items.
                return Values.All(item => item.IsEmpty());
            }
        }

        public override void Copy(CommonInfoGroup source)
        {
            var castedSource = CheckArgumentTypeAndCast<CompoundClassesGroup>(source);

            // Clearing first makes Copy replace the list rather than extend it, and new items are
            // created so the two groups share no entries.
            Clear();

            foreach (var item in castedSource.Values)
            {
                var newItem = new CompoundClassInfoItem();
                newItem.Copy(item);

                Values.Add(newItem);
            }
        }

        public override void Clear()
        {
            Values.Clear();
        }

        public override void SaveToStream(System.IO.BinaryWriter writer)
        {
            Version.SaveToStream(writer);

            using (new PositionChecker(writer))
            {
                // The count precedes the items so LoadFromStream_1_0_0 knows how many item records
                // to read; a count of 0 yields an empty list.
                writer.Write(Values.Count);

                foreach (var value in Values)
                {
                    value.SaveToStream(writer);
                }
            }
        }

        public override void SaveToStream(System.IO.BinaryWriter writer, Interfaces.StreamableVersion requiredVersion)
        {
            if (Version.Equals(requiredVersion))
            {
                SaveToStream(writer);
            }
            else
            {
                throw new ArgumentException(string.Format("Streaming to version {0} is not supported.", requiredVersion.ToString()));
            }
        }

        public override void LoadFromStream(System.IO.BinaryReader reader)
        {
            CaptionedStreamableVersion objectLoadedVersion;

            int streamVersion = Version.CheckStreamVersion(reader, out objectLoadedVersion);

            switch (streamVersion)
            {
                case 0:
                    LoadFromStream_1_0_0(reader);
                    break;
                default:
                    break;
            }
        }

        private void LoadFromStream_1_0_0(System.IO.BinaryReader reader)
        {
            using (new PositionChecker(reader, true))
            {
                int count = reader.ReadInt32();
                // The list is cleared first so the loaded items replace the contents instead of
                // appending to them.
                Clear();
                for (int i = 0; i < count; i++)
                {
                    var item = new CompoundClassInfoItem();
                    item.LoadFromStream(reader);
                    Values.Add(item);
                }
            }
        }
    }
}

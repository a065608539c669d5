/*
 * Keeps an observable list of synonym entries for one info group and forwards list and item
 * changes to the base group's handlers. Copy replaces the list with new copies of another group's
 * entries, and MergeInfo keeps only the synonyms the other group also has. The stream form is a
 * version header, an Int32 count, then each entry's own versioned record.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RenriNor.Helper;
using RenriNor.MassFrontier.CommonInfo.Base;

namespace RenriNor.MassFrontier.CommonInfo.Compound
{
    public class SynonymsGroup : CommonInfoGroup
    {
        public IList<SynonymInfoItem> Values { get; private set; }
        
        public SynonymsGroup()
        {
            var observableCollectionWithItemNotify = new ObservableCollectionWithItemNotify<SynonymInfoItem>();
            observableCollectionWithItemNotify.CollectionItemPropertyChanged +=
                CollectionPropertyItemsValueChanged;

            observableCollectionWithItemNotify.CollectionChanged += CollectionPropertyCountChanged;

            Values = observableCollectionWithItemNotify;

        }
        protected override void CreateVersion()
        {
            Version = new CaptionedStreamableVersion(1, 0, 0, "SynonymsGroup");
        }

        public override bool IsEmpty
        {
            get
            {
                // With no items the result is true; otherwise it is true only when every synonym
                // is null, empty or whitespace, so a list of two blank entries is empty.
                return Values.Any() ? Values.All(item => item.IsEmpty()) : true;
            }
        }

        public override void Copy(CommonInfoGroup source)
        {
            var castedSource = CheckArgumentTypeAndCast<SynonymsGroup>(source);

            // Clearing first makes the copy replace the list rather than extend it, and new items
            // keep the two groups from sharing entries.
            Clear();

            foreach (var item in castedSource.Values)
            {
                var newItem = new SynonymInfoItem();
                newItem.Copy(item);

                Values.Add(newItem);
            }
        }

        public override void Clear()
        {
            Values.Clear();
        }

        public override void MergeInfo(CommonInfoGroup info)
        {
            // The plain cast throws InvalidCastException if info is not a SynonymsGroup.
            var source = (SynonymsGroup)info;

            // Matching is exact, case-sensitive string equality: with this {"a", "B"} and source
            // {"b"}, both are removed. ToList snapshots the matches before Values is changed.
            foreach (var target in Values.Where(target => source.Values.All(
                sourceItem => target.Synonym != sourceItem.Synonym)).ToList())
            {
                Values.Remove(target);
            }
        }

        public override void SaveToStream(System.IO.BinaryWriter writer)
        {
            Version.SaveToStream(writer);

            using (new PositionChecker(writer))
            {
                // The Int32 count comes first so the reader knows how many entry records follow.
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
                for (int i = 0; i < count; i++)
                {
                    var item = new SynonymInfoItem();
                    item.LoadFromStream(reader);
                    Values.Add(item);
                }
            }
        }
    }
}

/*
 * Keeps an observable list of organism entries for one info group, passing list and item changes
 * on to the base group's handlers. Copy rebuilds the list with new items copied from another
 * group, and MergeInfo removes entries whose organism number the other group lacks. Streams carry
 * a version header, an Int32 count and one versioned record per item.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RenriNor.Helper;
using RenriNor.MassFrontier.CommonInfo.Base;

namespace RenriNor.MassFrontier.CommonInfo.Compound
{
    public class CompoundOrganismsGroup : CommonInfoGroup
    {
        public IList<OrganismsInfoItem> Values { get; private set; }

        public CompoundOrganismsGroup()
        {
            // Both events are wired before the list is assigned to Values, so changes made through
            // Values, including those from Copy, Clear and loading, reach the base handlers.
            var observableCollectionWithItemNotify = new ObservableCollectionWithItemNotify<OrganismsInfoItem>();
            observableCollectionWithItemNotify.CollectionChanged += CollectionPropertyCountChanged;
            observableCollectionWithItemNotify.CollectionItemPropertyChanged +=
                CollectionPropertyItemsValueChanged;

            Values = observableCollectionWithItemNotify;
        }

        protected override void CreateVersion()
        {
            Version = new CaptionedStreamableVersion(1, 0, 0, "CompoundOrganismsGroup");
        }

        public override bool IsEmpty
        {
            get
            {
                // An entry with organism 0 or less counts as empty; a list made only of such
                // entries, or with no entries, makes the group empty.
                return Values.All(item => item.IsEmpty());
            }
        }

        public override void Copy(CommonInfoGroup source)
        {
            var castedSource = CheckArgumentTypeAndCast<CompoundOrganismsGroup>(source);

            // Clear runs before copying so the result mirrors the source, and each entry is a new
            // OrganismsInfoItem rather than a shared one.
            Clear();

            foreach (var item in castedSource.Values)
            {
                var newItem = new OrganismsInfoItem();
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
            var castedSource = CheckArgumentTypeAndCast<CompoundOrganismsGroup>(info);

            // With this {3, 7, 9} and source {7}, the result is {7}, and duplicate 7s here are all
            // kept. ToList fixes the matches before removal, so Values is not changed while it is
            // being enumerated.
            foreach (var item in Values.Where(item => castedSource.Values.All(infoItem => infoItem.Organism != item.Organism)).ToList())
            {
                Values.Remove(item);
            }
        }

        public override void SaveToStream(System.IO.BinaryWriter writer)
        {
            Version.SaveToStream(writer);

            using (new PositionChecker(writer))
            {
                // The count is written before the items so the reader knows how many records
                // follow.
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
                    var item = new OrganismsInfoItem();
                    item.LoadFromStream(reader);
                    Values.Add(item);
                }
            }
        }
    }
}

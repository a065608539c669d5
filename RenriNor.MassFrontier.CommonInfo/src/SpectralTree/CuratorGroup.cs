/*
 * Holds a list of CuratorInfoItem entries as a CommonInfoGroup. The list is built once in the
 * constructor with its change handlers attached, and the private setter keeps that instance, so
 * Copy, Clear, MergeInfo and loading all edit it in place. The stream holds the version header, an
 * item count, then each item's own versioned record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

using RenriNor.Helper;
using RenriNor.Interfaces;
using RenriNor.MassFrontier.CommonInfo.Base;

namespace RenriNor.MassFrontier.CommonInfo.SpectralTree
{
    public class CuratorGroup : CommonInfoGroup
    {
        public IList<CuratorInfoItem> Values { get; private set; }

        /// <summary>
        /// Both handlers are attached before Values is set, so every later add, remove or item
        /// property change reaches them.
        /// </summary>
        public CuratorGroup()
        {
			ObservableCollectionWithItemNotify<CuratorInfoItem> valueList = new ObservableCollectionWithItemNotify<CuratorInfoItem>();
			valueList.CollectionItemPropertyChanged += CollectionPropertyItemsValueChanged;
			valueList.CollectionChanged += CollectionPropertyCountChanged;

            Values = valueList;
        }

        protected override void CreateVersion()
        {
            Version = new CaptionedStreamableVersion(1, 0, 0, "CuratorGroup");
        }

        public override bool IsEmpty
        {
            get
            {
                // Empty when the list has no items or every item has a blank Caption and a blank
                // Link.
                return Values.Any() == false || Values.All(p => p.IsEmpty() == true);
            }
        }

        public override void Copy(CommonInfoGroup source)
        {
            // Clears first, then adds a fresh CuratorInfoItem for each source item, so this group
            // holds its own item objects rather than those of source.
            CuratorGroup sourceValues = CheckArgumentTypeAndCast<CuratorGroup>(source);
            Clear();

            foreach (var sourceValue in sourceValues.Values)
            {
                var copyValue = new CuratorInfoItem();
                copyValue.Copy(sourceValue);
                Values.Add(copyValue);
            }
        }

        public override void Clear()
        {
            Values.Clear();
        }

        public override void MergeInfo(CommonInfoGroup info)
        {
            // Removes each item that differs from every incoming item in both Caption and Link; a
            // shared Caption or a shared Link keeps it. Example: ("A", "x") stays against incoming
            // ("B", "x") but is removed against ("B", "y"), and an empty incoming list removes all
            // items. ToList collects the matches first so Values is not changed while being
            // enumerated.
            CuratorGroup incomingGroup = (CuratorGroup)info;
            foreach (CuratorInfoItem curatorInfo in Values.Where(item => incomingGroup.Values.All(infoItem => infoItem.Caption != item.Caption && infoItem.Link != item.Link)).ToList())
            {
                Values.Remove(curatorInfo);
            }
        }

        public override void SaveToStream(BinaryWriter writer)
        {
            Version.SaveToStream(writer);
            using (new PositionChecker(writer)) 
            {
                writer.Write(Values.Count);
                foreach (var value in Values) value.SaveToStream(writer);
            }
        }

        public override void SaveToStream(BinaryWriter writer, StreamableVersion requiredVersion)
        {
            if (Version.Equals(requiredVersion))
            {
                SaveToStream(writer);
            }
            else
            {
                throw new ArgumentException(string.Format("Streaming to version {0} is not supported.", requiredVersion));
            }
        }

        public override void LoadFromStream(BinaryReader reader)
        {
            CaptionedStreamableVersion rVersion;
            var versionReturnCode = Version.CheckStreamVersion(reader, out rVersion);

            if (versionReturnCode == 0)
            {
                LoadFromStream_1_0_0(reader);
                return;
            }
        }

        /// <summary>
        /// Items are appended to whatever Values already holds; a count of zero or less adds none.
        /// </summary>
        private void LoadFromStream_1_0_0(BinaryReader reader)
        {
            using (new PositionChecker(reader, true))
            {
                var count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    var item = new CuratorInfoItem();
                    item.LoadFromStream(reader);
                    Values.Add(item);
                }
            }
        }
    }

}

/*
 * One curator entry, a Link and a Caption, each with a change-notifying setter. It uses the same
 * versioned binary form as the groups: a version header, then Link, then Caption. CuratorGroup
 * copies, tests and streams its list through these members.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using RenriNor.Helper;
using RenriNor.Interfaces;
using RenriNor.MassFrontier.CommonInfo.Base;

namespace RenriNor.MassFrontier.CommonInfo.SpectralTree
{
    public class CuratorInfoItem : InfoReferenceValueBase
    {
        private string _link;
        private string _caption;

        public string Link
        {
            get { return _link; }
            set
            {
                if (value == _link) return;
                _link = value;
                OnPropertyChanged("Link");
            }
        }

        public string Caption
        {
            get { return _caption; }
            set
            {
                if (value == _caption) return;
                _caption = value;
                OnPropertyChanged("Caption");
            }
        }

        /// <summary>
        /// Copies both values through the setters, so only the values that differ raise
        /// notifications.
        /// </summary>
        public void Copy(CuratorInfoItem sourceItem)
        {
            Caption = sourceItem.Caption;
            Link = sourceItem.Link;
        }

        /// <summary>
        /// A method rather than a property; true when both values are null, empty or whitespace,
        /// and CuratorGroup.IsEmpty applies it to each item.
        /// </summary>
        public bool IsEmpty()
        {
            return string.IsNullOrWhiteSpace(Caption) && string.IsNullOrWhiteSpace(Link);
        }

        protected override void CreateVersion()
        {
            Version = new CaptionedStreamableVersion(1, 0, 0, "CuratorInfoItem");
        }

        public override void SaveToStream(BinaryWriter writer)
        {
            Version.SaveToStream(writer);
            using (new PositionChecker(writer)) 
            {
                // Link is written before Caption, and LoadFromStream_1_0_0 reads them in that same
                // order.
                WriteNullable(Link, writer);
                WriteNullable(Caption, writer);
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

        /// <summary>
        /// Only return code 0 from CheckStreamVersion leads to reading Link and Caption; any other
        /// code leaves both unchanged.
        /// </summary>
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

        private void LoadFromStream_1_0_0(BinaryReader reader)
        {
            using (new PositionChecker(reader, true))
            {
                Link = ReadStringNullable(reader);
                Caption = ReadStringNullable(reader);
            }
        }
    }

}

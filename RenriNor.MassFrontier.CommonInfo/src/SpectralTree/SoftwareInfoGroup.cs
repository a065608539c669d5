/*
 * Holds two strings, Acquisition and Processing, as a CommonInfoGroup with change-notifying
 * setters. Copy and Clear assign through those setters. MergeInfo keeps a value only when the
 * other group has the same one. The binary form is a 1.0.0 version header followed by Acquisition,
 * then Processing.
 */
using System;
using System.IO;
using RenriNor.Helper;
using RenriNor.Interfaces;
using RenriNor.MassFrontier.CommonInfo.Base;

namespace RenriNor.MassFrontier.CommonInfo.SpectralTree
{
    public class SoftwareInfoGroup : CommonInfoGroup
    {
        private string _acquisition;
        private string _processing;

        public string Acquisition
        {
            get { return _acquisition; }
            set
            {
                if (value == _acquisition) return;
                _acquisition = value;
                OnPropertyChanged("Acquisition");
            }
        }

        public string Processing
        {
            get { return _processing; }
            set
            {
                if (value == _processing) return;
                _processing = value;
                OnPropertyChanged("Processing");
            }
        }

        protected override void CreateVersion()
        {
            Version = new CaptionedStreamableVersion(1, 0, 0, "SoftwareInfoGroup");
        }

        public override bool IsEmpty
        {
            get
            {
                // Empty only when both values are null, empty or whitespace; one non-blank value
                // is enough to make the group non-empty.
                return
                    string.IsNullOrWhiteSpace(Acquisition) &&
                    string.IsNullOrWhiteSpace(Processing);
            }
        }

        public override void Copy(CommonInfoGroup source)
        {
            SoftwareInfoGroup incomingGroup = CheckArgumentTypeAndCast<SoftwareInfoGroup>(source);

            Processing = incomingGroup.Processing;
            Acquisition = incomingGroup.Acquisition;
        }

        public override void Clear()
        {
            Processing = null;
            Acquisition = null;
        }

        /// <summary>
        /// Example: Acquisition "A" against "A" stays "A", while Processing "P" against null
        /// becomes null.
        /// </summary>
        public override void MergeInfo(CommonInfoGroup info)
        {
            SoftwareInfoGroup incomingGroup = CheckArgumentTypeAndCast<SoftwareInfoGroup>(info);

            if (Acquisition != incomingGroup.Acquisition) Acquisition = null;
            if (Processing != incomingGroup.Processing) Processing = null;
        }

        /// <summary>
        /// Acquisition is written before Processing, and LoadFromStream_1_0_0 reads them in that
        /// same order.
        /// </summary>
        public override void SaveToStream(BinaryWriter writer)
        {
            Version.SaveToStream(writer);
            using (new PositionChecker(writer)) 
            {
                WriteNullable(Acquisition, writer);
                WriteNullable(Processing, writer);
            }
        }

        /// <summary>
        /// Writes only when requiredVersion equals this group's version; any other version throws
        /// ArgumentException.
        /// </summary>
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
        /// Only return code 0 leads to reading the two strings; any other code leaves both
        /// unchanged.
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
                Acquisition = ReadStringNullable(reader);
                Processing = ReadStringNullable(reader);
            }
        }
    }

}

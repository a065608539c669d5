using System;
using System.Collections.Generic;
using System.IO;
using RenriNor.Helper;
using RenriNor.Interfaces;
using RenriNor.MassFrontier.CommonInfo.Base;

namespace RenriNor.MassFrontier.CommonInfo.MSSpectrum
{
    /// <summary>
    /// The raw file a spectrum comes from: its name, method, creator, version and dates.
    /// </summary>
    public class SpectrumFileInfoGroup : CommonInfoGroup
    {
        private DateTime? _acquisitionDate;
        private DateTime? _creationDate;
        private string _creatorId;
        private string _instrumentMethodFileName;
        private string _rawFileName;
        private int? _versionNumber;

        public DateTime? AcquisitionDate { get { return _acquisitionDate; } set { Set(ref _acquisitionDate, value, "AcquisitionDate"); } }
        public DateTime? CreationDate { get { return _creationDate; } set { Set(ref _creationDate, value, "CreationDate"); } }
        public string CreatorId { get { return _creatorId; } set { Set(ref _creatorId, value, "CreatorId"); } }
        public string InstrumentMethodFileName { get { return _instrumentMethodFileName; } set { Set(ref _instrumentMethodFileName, value, "InstrumentMethodFileName"); } }
        public string RawFileName { get { return _rawFileName; } set { Set(ref _rawFileName, value, "RawFileName"); } }
        public int? VersionNumber { get { return _versionNumber; } set { Set(ref _versionNumber, value, "VersionNumber"); } }

        private void Set<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            OnPropertyChanged(propertyName);
        }

        protected override void CreateVersion()
        {
            Version = new CaptionedStreamableVersion(1, 0, 0, "SpectrumFileInfoGroup");
        }

        public override bool IsEmpty
        {
            get
            {
                return !AcquisitionDate.HasValue && !CreationDate.HasValue && !VersionNumber.HasValue &&
                    string.IsNullOrWhiteSpace(CreatorId) &&
                    string.IsNullOrWhiteSpace(InstrumentMethodFileName) &&
                    string.IsNullOrWhiteSpace(RawFileName);
            }
        }

        public override void Copy(CommonInfoGroup source)
        {
            var incomingGroup = CheckArgumentTypeAndCast<SpectrumFileInfoGroup>(source);
            AcquisitionDate = incomingGroup.AcquisitionDate;
            CreationDate = incomingGroup.CreationDate;
            CreatorId = incomingGroup.CreatorId;
            InstrumentMethodFileName = incomingGroup.InstrumentMethodFileName;
            RawFileName = incomingGroup.RawFileName;
            VersionNumber = incomingGroup.VersionNumber;
        }

        public override void Clear()
        {
            AcquisitionDate = null;
            CreationDate = null;
            CreatorId = null;
            InstrumentMethodFileName = null;
            RawFileName = null;
            VersionNumber = null;
        }

        /// <summary>
        /// A value survives only when both groups carry the same value; otherwise it becomes null.
        /// </summary>
        public override void MergeInfo(CommonInfoGroup info)
        {
            var incomingGroup = CheckArgumentTypeAndCast<SpectrumFileInfoGroup>(info);
            if (AcquisitionDate != incomingGroup.AcquisitionDate) AcquisitionDate = null;
            if (CreationDate != incomingGroup.CreationDate) CreationDate = null;
            if (CreatorId != incomingGroup.CreatorId) CreatorId = null;
            if (InstrumentMethodFileName != incomingGroup.InstrumentMethodFileName) InstrumentMethodFileName = null;
            if (RawFileName != incomingGroup.RawFileName) RawFileName = null;
            if (VersionNumber != incomingGroup.VersionNumber) VersionNumber = null;
        }

        public override void SaveToStream(BinaryWriter writer)
        {
            Version.SaveToStream(writer);
            using (new PositionChecker(writer))
            {
                WriteNullable(AcquisitionDate, writer);
                WriteNullable(CreationDate, writer);
                WriteNullable(CreatorId, writer);
                WriteNullable(InstrumentMethodFileName, writer);
                WriteNullable(RawFileName, writer);
                WriteNullable(VersionNumber, writer);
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
            if (Version.CheckStreamVersion(reader, out rVersion) != 0) return;
            using (new PositionChecker(reader, true))
            {
                AcquisitionDate = ReadDateTimeNullable(reader);
                CreationDate = ReadDateTimeNullable(reader);
                CreatorId = ReadStringNullable(reader);
                InstrumentMethodFileName = ReadStringNullable(reader);
                RawFileName = ReadStringNullable(reader);
                VersionNumber = ReadIntNullable(reader);
            }
        }
    }
}

/*
 * Holds a compound's common name and systematic name as change-notifying properties for one info
 * group. Copy takes both from another group, Clear sets them to String.Empty, and MergeInfo keeps
 * a name only when the other group has the same one. The stream form is a version header followed
 * by the two names as nullable strings, read back in the same order by LoadFromStream_1_0_0.
 */
using System;

using RenriNor.Helper;
using RenriNor.MassFrontier.CommonInfo.Base;

namespace RenriNor.MassFrontier.CommonInfo.Compound
{
    public class CompoundNamesGroup : CommonInfoGroup
    {
        private string _compoundName;
        public string CompoundName
        {
            get
            {
                return _compoundName;
            }
            set
            {
                if (value == _compoundName) return;

                _compoundName = value;
                OnPropertyChanged("CompoundName");
            }
        }

        private string _systematicName;
        public string SystematicName
        {
            get
            {
                return _systematicName;
            }
            set
            {
                if (value == _systematicName) return;

                _systematicName = value;
                OnPropertyChanged("SystematicName");
            }
        }

        protected override void CreateVersion()
        {
            Version = new CaptionedStreamableVersion(1, 0, 0, "CompoundNamesGroup");
        }

        public override bool IsEmpty
        {
            get
            {
                // Whitespace-only names count as missing, so a group holding just " " in both
                // names is empty.
                return  String.IsNullOrWhiteSpace(CompoundName) &&
                        String.IsNullOrWhiteSpace(SystematicName);
            }
        }

        public override void Copy(CommonInfoGroup source)
        {
            var castedSource = CheckArgumentTypeAndCast<CompoundNamesGroup>(source);

            this.CompoundName = castedSource.CompoundName;
            this.SystematicName = castedSource.SystematicName;
        }

        public override void Clear()
        {
            // String.Empty, not null, is stored; IsEmpty treats the two alike, but the !=
            // comparison in MergeInfo does not.
            this.CompoundName = this.SystematicName = String.Empty;
        }

        public override void MergeInfo(CommonInfoGroup info)
        {
            var castedSource = CheckArgumentTypeAndCast<CompoundNamesGroup>(info);

            // With CompoundName "A" here and "A" in the source the name is kept; with "A" against
            // "B", or "A" against null, it is set to null, raising its notification through the
            // setter.
            if (this.CompoundName != castedSource.CompoundName)
            {
                this.CompoundName = null;
            }

            if (this.SystematicName != castedSource.SystematicName)
            {
                this.SystematicName = null;
            }
        }

        public override void SaveToStream(System.IO.BinaryWriter writer)
        {
            Version.SaveToStream(writer);

            using (new PositionChecker(writer))
            {
                // CompoundName is written before SystematicName; LoadFromStream_1_0_0 reads them
                // in that order, so both sides must change together.
                WriteNullable(this.CompoundName, writer);
                WriteNullable(this.SystematicName, writer);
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

            // Only a check result of 0 reads the names; other results leave both properties
            // unchanged.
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
                this.CompoundName = ReadStringNullable(reader);
                this.SystematicName = ReadStringNullable(reader);
            }
        }
    }
}

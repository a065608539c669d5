/*
 * Holds a compound's InChI, InChIKey, SMILES and CAS values as change-notifying properties. Copy
 * takes all four from another group, Clear blanks them, and MergeInfo keeps only the values both
 * groups agree on. Saving writes a version header and then the four values as nullable fields in a
 * fixed order, which LoadFromStream_1_0_0 reads back in the same order.
 */
using System;

using RenriNor.Helper;
using RenriNor.MassFrontier.CommonInfo.Base;

namespace RenriNor.MassFrontier.CommonInfo.Compound
{
    public class CompoundIdentifiersGroup : CommonInfoGroup
    {
        private long? _cas;
        public long? CAS
        {
            get
            {
                return _cas;
            }
            set
            {
                // Comparing nullables with == treats two nulls as equal, so assigning null to an
                // unset CAS raises no notification.
                if (value == _cas) return;

                _cas = value;
                OnPropertyChanged("CAS");
            }
        }

        private string _smiles;
        public string SMILES
        {
            get
            {
                return _smiles;
            }
            set
            {
                if (value == _smiles) return;

                _smiles = value;
                OnPropertyChanged("SMILES");
            }
        }

        private string _inChI;
        public string InChI
        {
            get
            {
                return _inChI;
            }
            set
            {
                if (value == _inChI) return;

                _inChI = value;
                OnPropertyChanged("InChI");
            }
        }

        private string _inChIKey;
        public string InChIKey
        {
            get
            {
                return _inChIKey;
            }
            set
            {
                if (value == _inChIKey) return;

                _inChIKey = value;
                OnPropertyChanged("InChIKey");
            }
        }

        protected override void CreateVersion()
        {
            Version = new CaptionedStreamableVersion(1, 0, 0, "CompoundIdentifiersGroup");
        }

        public override bool IsEmpty
        {
            get
            {
                // The group is empty only when all three strings are null, empty or whitespace and
                // CAS has no value, so a SMILES of a single space still counts as empty.
                return String.IsNullOrWhiteSpace(SMILES) && 
                           String.IsNullOrWhiteSpace(InChI) &&
                           String.IsNullOrWhiteSpace(InChIKey) && 
                           !CAS.HasValue;
            }
        }

        public override void Copy(CommonInfoGroup source)
        {
            var castedSource = CheckArgumentTypeAndCast<CompoundIdentifiersGroup>(source);

            // Each assignment goes through its setter, so only properties whose value differs from
            // the source raise a notification.
            this.InChI = castedSource.InChI;
            this.InChIKey = castedSource.InChIKey;
            this.SMILES = castedSource.SMILES;
            this.CAS = castedSource.CAS;
        }

        public override void Clear()
        {
            // Strings become String.Empty rather than null, and CAS becomes null; either way
            // IsEmpty then returns true.
            this.InChI = this.InChIKey = this.SMILES = String.Empty;
            this.CAS = null;
        }

        public override void MergeInfo(CommonInfoGroup info)
        {
            var castedSource = CheckArgumentTypeAndCast<CompoundIdentifiersGroup>(info);

            // A value that differs from the source is reset to null and an equal one is kept: "X"
            // against "X" stays, while "X" against "Y" becomes null. Null and String.Empty count
            // as different, so a cleared field merged with an unset one also becomes null.
            if (this.InChI != castedSource.InChI)
            {
                this.InChI = null;
            }

            if (this.InChIKey != castedSource.InChIKey)
            {
                this.InChIKey = null;
            }

            if (this.SMILES != castedSource.SMILES)
            {
                this.SMILES = null;
            }

            // CAS 123 against null, or against 456, becomes null; only equal values or two nulls
            // are kept.
            if (this.CAS != castedSource.CAS)
            {
                this.CAS = null;
            }
        }

        public override void SaveToStream(System.IO.BinaryWriter writer)
        {
            Version.SaveToStream(writer);

            using (new PositionChecker(writer))
            {
                // The order InChI, InChIKey, SMILES, CAS is the layout LoadFromStream_1_0_0
                // expects; reordering one side without the other would assign values to the wrong
                // properties.
                WriteNullable(this.InChI, writer);
                WriteNullable(this.InChIKey, writer);
                WriteNullable(this.SMILES, writer);
                WriteNullable(this.CAS, writer);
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

            // Only a check result of 0 reads the fields; any other result leaves all four
            // properties as they were.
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
                this.InChI = ReadStringNullable(reader);
                this.InChIKey = ReadStringNullable(reader);
                this.SMILES = ReadStringNullable(reader);
                this.CAS = ReadLongNullable(reader);
            }
        }
    }
}

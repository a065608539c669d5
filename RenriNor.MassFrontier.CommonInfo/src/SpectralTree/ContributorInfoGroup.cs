/*
 * Keeps a set of contributor details, six strings and three nullable dates, as a CommonInfoGroup
 * whose setters report each real change through OnPropertyChanged. Copy and Clear assign through
 * those setters, so they raise the same notifications a caller would. MergeInfo keeps only the
 * values that match another group and nulls the rest. SaveToStream writes a 1.0.0 version header
 * and then the nine fields in one fixed order, and LoadFromStream_1_0_0 reads them back in that
 * order, so adding or moving a field means changing both methods together.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using RenriNor.Helper;
using RenriNor.Interfaces;
using RenriNor.MassFrontier.CommonInfo.Base;

namespace RenriNor.MassFrontier.CommonInfo.SpectralTree
{
    public class ContributorInfoGroup : CommonInfoGroup
    {
        private string _shortCut;
        private string _operator;
        private string _institute;
        private string _address;
        private string _email;
        private string _url;
        private DateTime? _acquisitionDate;
        private DateTime? _recordCreated;
        private DateTime? _recordModified;

        public string ShortCut
        {
            get { return _shortCut; }
            set
            {
                // Returns early on an equal value, so assigning the current value raises no
                // PropertyChanged; string == compares contents, not references.
                if (value == _shortCut) return;
                _shortCut = value;
                OnPropertyChanged("ShortCut");
            }
        }

        public string Operator
        {
            get { return _operator; }
            set
            {
                if (value == _operator) return;
                _operator = value;
                OnPropertyChanged("Operator");
            }
        }

        public string Institute
        {
            get { return _institute; }
            set
            {
                if (value == _institute) return;
                _institute = value;
                OnPropertyChanged("Institute");
            }
        }

        public string Address
        {
            get { return _address; }
            set
            {
                if (value == _address) return;
                _address = value;
                OnPropertyChanged("Address");
            }
        }

        public string Email
        {
            get { return _email; }
            set
            {
                if (value == _email) return;
                _email = value;
                OnPropertyChanged("Email");
            }
        }

        public string Url
        {
            get { return _url; }
            set
            {
                if (value == _url) return;
                _url = value;
                OnPropertyChanged("Url");
            }
        }

        public DateTime? AcquisitionDate
        {
            get { return _acquisitionDate; }
            set
            {
                // Lifted DateTime? equality treats two nulls as equal and a null against a date as
                // different, so clearing a set date does raise the event.
                if (value == _acquisitionDate) return;
                _acquisitionDate = value;
                OnPropertyChanged("AcquisitionDate");
            }
        }

        /// <summary>
        /// XmlIgnore leaves this out of XML serialization only; the binary stream, IsEmpty, Copy
        /// and MergeInfo still include it.
        /// </summary>
        [XmlIgnore]
        public DateTime? RecordCreated
        {
            get { return _recordCreated; }
            set
            {
                if (value == _recordCreated) return;
                _recordCreated = value;
                OnPropertyChanged("RecordCreated");
            }
        }

        [XmlIgnore]
        public DateTime? RecordModified
        {
            get { return _recordModified; }
            set
            {
                if (value == _recordModified) return;
                _recordModified = value;
                OnPropertyChanged("RecordModified");
            }
        }

        protected override void CreateVersion()
        {
            Version = new CaptionedStreamableVersion(1, 0, 0, "ContributorInfoGroup");
        }

        /// <summary>
        /// True only when every string is null, empty or whitespace and no date is set; a ShortCut
        /// of three spaces still counts as empty, but any one date makes the group non-empty.
        /// </summary>
        public override bool IsEmpty
        {
            get
            {
                return string.IsNullOrWhiteSpace(ShortCut) &&
                       string.IsNullOrWhiteSpace(Operator) &&
                       string.IsNullOrWhiteSpace(Institute) &&
                       string.IsNullOrWhiteSpace(Address) &&
                       string.IsNullOrWhiteSpace(Email) &&
                       string.IsNullOrWhiteSpace(Url) &&
                       !AcquisitionDate.HasValue &&
                       !RecordCreated.HasValue &&
                       !RecordModified.HasValue;
            }
        }

        /// <summary>
        /// Assigns all nine values from source through the setters, the two XML-ignored record
        /// dates included, so only values that differ raise notifications.
        /// </summary>
        public override void Copy(CommonInfoGroup source)
        {
            ContributorInfoGroup incomingInfo = CheckArgumentTypeAndCast<ContributorInfoGroup>(source);

            AcquisitionDate = incomingInfo.AcquisitionDate;
            Address = incomingInfo.Address;
            Email = incomingInfo.Email;
            Institute = incomingInfo.Institute;
            Operator = incomingInfo.Operator;
            ShortCut = incomingInfo.ShortCut;
            Url = incomingInfo.Url;
            RecordModified = incomingInfo.RecordModified;
            RecordCreated = incomingInfo.RecordCreated;
        }

        public override void Clear()
        {
            AcquisitionDate = null;
            Address = null;
            Email = null;
            Institute = null;
            Operator = null;
            ShortCut = null;
            Url = null;

            RecordModified = null;
            RecordCreated = null;
        }

        /// <summary>
        /// Keeps a field only if it equals the incoming one and sets it to null otherwise. Example:
        /// Email "a" against "a" stays "a", while Institute "X" against null becomes null. Applied
        /// to several groups in turn, only the values common to all of them remain.
        /// </summary>
        public override void MergeInfo(CommonInfoGroup info)
        {
            ContributorInfoGroup incomingGroup = CheckArgumentTypeAndCast<ContributorInfoGroup>(info);

            if (AcquisitionDate != incomingGroup.AcquisitionDate) AcquisitionDate = null;
            if (Address != incomingGroup.Address) Address = null;
            if (Email != incomingGroup.Email) Email = null;
            if (Institute != incomingGroup.Institute) Institute = null;
            if (Operator != incomingGroup.Operator) Operator = null;
            if (ShortCut != incomingGroup.ShortCut) ShortCut = null;
            if (Url != incomingGroup.Url) Url = null;

            if (RecordCreated != incomingGroup.RecordCreated) RecordCreated = null;
            if (RecordModified != incomingGroup.RecordModified) RecordModified = null;
        }

        /// <summary>
        /// Writes the version header, then the nine fields in this order, which is not declaration
        /// order; LoadFromStream_1_0_0 reads the same sequence, so the two must change together.
        /// </summary>
        public override void SaveToStream(BinaryWriter writer)
        {
            Version.SaveToStream(writer);
            using (new PositionChecker(writer)) 
            {
                WriteNullable(AcquisitionDate, writer);
                WriteNullable(Address, writer);
                WriteNullable(Email, writer);
                WriteNullable(Institute, writer);
                WriteNullable(Operator, writer);
                WriteNullable(ShortCut, writer);
                WriteNullable(Url, writer);
                WriteNullable(RecordCreated, writer);
                WriteNullable(RecordModified, writer);
            }
        }

        /// <summary>
        /// Writes only when requiredVersion equals this group's own version; any other version
        /// throws ArgumentException naming the requested one.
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
        /// CheckStreamVersion checks the stream's version through reader; only return code 0 goes
        /// on to read the fields, and any other code leaves every property as it was.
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


        /// <summary>
        /// Each value is assigned through its setter, so loading raises PropertyChanged for every
        /// field that differs from its current value.
        /// </summary>
        private void LoadFromStream_1_0_0(BinaryReader reader)
        {
            using (new PositionChecker(reader, true))
            {
                AcquisitionDate = ReadDateTimeNullable(reader);
                Address = ReadStringNullable(reader);
                Email = ReadStringNullable(reader);
                Institute = ReadStringNullable(reader);
                Operator = ReadStringNullable(reader);
                ShortCut = ReadStringNullable(reader);
                Url= ReadStringNullable(reader);
                RecordCreated = ReadDateTimeNullable(reader);
                RecordModified = ReadDateTimeNullable(reader);
            }
        }
    }
}

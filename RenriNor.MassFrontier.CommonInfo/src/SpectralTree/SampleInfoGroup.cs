/*
 * Holds sample details, five strings and two nullable doubles (PH and ConcentrationAmout), as a
 * CommonInfoGroup whose setters report only real changes. IsEmpty, Copy, Clear and MergeInfo treat
 * all seven fields alike. The binary form is a 1.0.0 version header followed by the fields in the
 * order SaveToStream writes them, and LoadFromStream_1_0_0 must read them back in that same order.
 */
using System;
using System.IO;
using RenriNor.Helper;
using RenriNor.Interfaces;
using RenriNor.MassFrontier.CommonInfo.Base;

namespace RenriNor.MassFrontier.CommonInfo.SpectralTree
{
    public class SampleInfoGroup : CommonInfoGroup
    {
        private string _compoundSource;
        private double? _ph;
        private string _buffer;
        private string _solvent;
        private double? _concentrationAmout;
        private string _concentrationUnit;
        private string _geographicOriginDesc;

        public string CompoundSource
        {
            get { return _compoundSource; }
            set
            {
                if (value == _compoundSource) return;
                _compoundSource = value;
                OnPropertyChanged("CompoundSource");
            }
        }

        public double? PH
        {
            get { return _ph; }
            set
            {
                // Lifted double? equality: null equals null and a value differs from null, but NaN
                // never equals itself, so assigning NaN again still raises PropertyChanged.
                if (value == _ph) return;
                _ph = value;
                OnPropertyChanged("PH");
            }
        }

        public string Buffer
        {
            get { return _buffer; }
            set
            {
                if (value == _buffer) return;
                _buffer = value;
                OnPropertyChanged("Buffer");
            }
        }

        public string Solvent
        {
            get { return _solvent; }
            set
            {
                if (value == _solvent) return;
                _solvent = value;
                OnPropertyChanged("Solvent");
            }
        }

        public double? ConcentrationAmout
        {
            get { return _concentrationAmout; }
            set
            {
                if (value == _concentrationAmout) return;
                _concentrationAmout = value;
                OnPropertyChanged("ConcentrationAmout");
            }
        }

        public string ConcentrationUnit
        {
            get { return _concentrationUnit; }
            set
            {
                if (value == _concentrationUnit) return;
                _concentrationUnit = value;
                OnPropertyChanged("ConcentrationUnit");
            }
        }

        public string GeographicOriginDesc
        {
            get { return _geographicOriginDesc; }
            set
            {
                if (value == _geographicOriginDesc) return;
                _geographicOriginDesc = value;
                OnPropertyChanged("GeographicOriginDesc");
            }
        }

        protected override void CreateVersion()
        {
            Version = new CaptionedStreamableVersion(1, 0, 0, "SampleInfoGroup");
        }

        public override bool IsEmpty
        {
            get
            {
                // True only when neither number is set and all five strings are null, empty or
                // whitespace; a PH of 0 is a value and makes the group non-empty.
                return !PH.HasValue &&
                       !ConcentrationAmout.HasValue &&
                       string.IsNullOrWhiteSpace(CompoundSource) &&
                       string.IsNullOrWhiteSpace(Buffer) &&
                       string.IsNullOrWhiteSpace(Solvent) &&
                       string.IsNullOrWhiteSpace(ConcentrationUnit) &&
                       string.IsNullOrWhiteSpace(GeographicOriginDesc);
            }
        }

        public override void Copy(CommonInfoGroup source)
        {
            // Assigns all seven values from source through the setters, so only the values that
            // differ raise notifications.
            SampleInfoGroup incomingInfo = CheckArgumentTypeAndCast<SampleInfoGroup>(source);

            PH = incomingInfo.PH;
            ConcentrationAmout = incomingInfo.ConcentrationAmout;
            CompoundSource = incomingInfo.CompoundSource;
            Buffer = incomingInfo.Buffer;
            Solvent = incomingInfo.Solvent;
            ConcentrationUnit = incomingInfo.ConcentrationUnit;
            GeographicOriginDesc = incomingInfo.GeographicOriginDesc;
        }

        public override void Clear()
        {
            PH = null;
            ConcentrationAmout = null;
            CompoundSource = null;
            Buffer = null;
            Solvent = null;
            ConcentrationUnit = null;
            GeographicOriginDesc = null;
        }

        /// <summary>
        /// Keeps a value only when both groups hold the same one and nulls it otherwise: PH 7.0
        /// against 7.0 stays 7.0, but 7.0 against 6.5 or null becomes null. Because the test uses
        /// ==, a NaN PH in both groups is still nulled.
        /// </summary>
        public override void MergeInfo(CommonInfoGroup info)
        {
            SampleInfoGroup incomingGroup = CheckArgumentTypeAndCast<SampleInfoGroup>(info);

            if (Buffer != incomingGroup.Buffer) Buffer = null;
            if (CompoundSource != incomingGroup.CompoundSource) CompoundSource = null;
            if (ConcentrationAmout != incomingGroup.ConcentrationAmout) ConcentrationAmout = null;
            if (ConcentrationUnit != incomingGroup.ConcentrationUnit) ConcentrationUnit = null;
            if (GeographicOriginDesc != incomingGroup.GeographicOriginDesc) GeographicOriginDesc = null;
            if (Solvent != incomingGroup.Solvent) Solvent = null;
            if (PH != incomingGroup.PH) PH = null;
        }

        /// <summary>
        /// This field sequence, Buffer through PH, is the stream layout and differs from
        /// declaration order; LoadFromStream_1_0_0 reads the same sequence, so the two must change
        /// together.
        /// </summary>
        public override void SaveToStream(BinaryWriter writer)
        {
            Version.SaveToStream(writer);
            using (new PositionChecker(writer)) 
            {
                WriteNullable(Buffer, writer);
                WriteNullable(CompoundSource, writer);
                WriteNullable(ConcentrationAmout, writer);
                WriteNullable(ConcentrationUnit, writer);
                WriteNullable(GeographicOriginDesc, writer);
                WriteNullable(Solvent, writer);
                WriteNullable(PH, writer);
            }
        }

        /// <summary>
        /// Writes only when requiredVersion equals this group's version and otherwise throws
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
        /// Only return code 0 leads to reading the fields; any other code leaves every property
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

        /// <summary>
        /// The strings use ReadStringNullable and the two doubles use ReadDoubleNullable, each at
        /// the position SaveToStream wrote it; the reader is sequential, so a field read out of
        /// place shifts every later read.
        /// </summary>
        private void LoadFromStream_1_0_0(BinaryReader reader)
        {
            using (new PositionChecker(reader, true))
            {
                Buffer = ReadStringNullable(reader);
                CompoundSource = ReadStringNullable(reader);
                ConcentrationAmout = ReadDoubleNullable(reader);
                ConcentrationUnit = ReadStringNullable(reader);
                GeographicOriginDesc = ReadStringNullable(reader);
                Solvent = ReadStringNullable(reader);
                PH = ReadDoubleNullable(reader);
            }
        }
    }
}

using System;
using System.IO;
using RenriNor.Helper;
using RenriNor.Interfaces;
using RenriNor.MassFrontier.CommonInfo.Base;
using RenriNor.MassFrontier.XmlMetaData;
using System.Xml.Serialization;

namespace RenriNor.MassFrontier.CommonInfo.SpectralTree
{
    /// <summary>
    /// InfoGroup for MS-tree specifications
    /// </summary>
    public class InstrumentInfoGroup : CommonInfoGroup
    {
        /// <summary>
        /// Name of instrument
        /// </summary>
        private string _instrumentName;

        /// <summary>
        /// Inlet
        /// </summary>
        private int? _inlet;

        /// <summary>
        /// Ionization method
        /// </summary>
        private IonizationMethod? _ionizationMethod;


        /// <summary>
        /// Name of instrument
        /// </summary>
        [XmlValue]
        [XmlMeta("Instrument")]
        public string InstrumentName
        {
            get { return _instrumentName; }

            set
            {
                // Skipping equal values keeps PropertyChanged from firing when nothing changed, so
                // repeated Copy or load calls raise no spurious notifications.
                if (Equals(value, _instrumentName)) return;

                _instrumentName = value;
                OnPropertyChanged("InstrumentName");
            }

        }



        /// <summary>
        /// Inlet
        /// </summary>
        [XmlValue]
        [XmlMeta("Inlet")]
        public int? Inlet
        {
            get { return _inlet; }

            set
            {
                if (Equals(value, _inlet)) return;

                _inlet = value;
                OnPropertyChanged("Inlet");
            }

        }



        /// <summary>
        /// Ionization method
        /// </summary>
        [XmlValue("IonizationMethod")]
        [XmlMeta("Ionization method")]
        public IonizationMethod? IonizationMethod
        {
            get { return _ionizationMethod; }

            set
            {
                if (Equals(value, _ionizationMethod)) return;

                _ionizationMethod = value;
                OnPropertyChanged("IonizationMethod");
            }

        }



        /// <summary>
        /// Checks that group is empty
        /// </summary>
        [XmlIgnore]
        public override bool IsEmpty
        {
            get
            {
                // Whitespace-only names count as empty, and an inlet of 0 still counts as set
                // because only HasValue is tested.
                return String.IsNullOrWhiteSpace(InstrumentName) && !Inlet.HasValue && !IonizationMethod.HasValue;
            }
        }

        /// <summary>
        /// Create version
        /// </summary>
        protected override void CreateVersion()
        {
            Version = new CaptionedStreamableVersion(1, 0, 0, "InstrumentInfoGroup");
        }

        /// <summary>
        /// Copy info from another item
        /// </summary>
        /// <param name="source">Copy source</param>
        public override void Copy(CommonInfoGroup source)
        {
            var src = CheckArgumentTypeAndCast<InstrumentInfoGroup>(source);

            Inlet = src.Inlet;
            IonizationMethod = src.IonizationMethod;
            InstrumentName = src.InstrumentName;
        }

        /// <summary>
        /// Clear
        /// </summary>
        public override void Clear()
        {
            Inlet = null;
            IonizationMethod = null;
            InstrumentName = null;
        }

        /// <summary>
        /// Merge info from another group
        /// </summary>
        /// <param name="info"></param>
        public override void MergeInfo(CommonInfoGroup info)
        {
            var src = CheckArgumentTypeAndCast<InstrumentInfoGroup>(info);


            // Merge keeps a value only where both groups agree; for example, inlets 3 and 3 stay
            // 3, while 3 and 5 become null.
            if (Inlet != src.Inlet)
            {
                Inlet = null;
            }

            if (InstrumentName != src.InstrumentName)
            {
                InstrumentName = null;
            }

            // Unlike the other two fields, a null ionization method is left as is, so merging
            // never turns it into the source's value.
            if (IonizationMethod != null)
            {
                if (IonizationMethod != src.IonizationMethod)
                {
                    IonizationMethod = null;
                }
            }
        }

        /// <summary>
        /// Write info to binary stream
        /// </summary>
        /// <param name="writer">BinaryWriter</param>
        /// <exception cref="ArgumentException">Unsupported version required</exception>
        public override void SaveToStream(BinaryWriter writer)
        {
            Version.SaveToStream(writer);

            // The three fields are written in the same order that LoadFromStream_1_0_0 reads them;
            // reordering either side corrupts every saved record.
            using (new PositionChecker(writer))
            {
                WriteNullable(Inlet, writer);
                WriteNullable(InstrumentName, writer);
                // The enum is stored as its underlying int, so renumbering IonizationMethod
                // members changes how existing files are read.
                WriteNullable((int?) IonizationMethod, writer);
            }
        }

        /// <summary>
        /// Write info to binary stream
        /// </summary>
        /// <param name="writer">BinaryWriter</param>
        /// <param name="requiredVersion">Required version</param>
        /// <exception cref="ArgumentException">Unsupported version required</exception>
        public override void SaveToStream(BinaryWriter writer, StreamableVersion requiredVersion)
        {
            // Only the group's own version can be written; any other requested version throws
            // rather than falling back.
            if (Version.Equals(requiredVersion))
                SaveToStream(writer);
            else
            {
                throw new ArgumentException($"Streaming to version {requiredVersion.ToString()} is not supported.");
            }
        }

        /// <summary>
        /// Read info from binary stream
        /// </summary>
        /// <param name="reader">BinaryReader</param>
        /// <exception cref="InvalidDataException">Wrong data format</exception>
        public override void LoadFromStream(BinaryReader reader)
        {
            CaptionedStreamableVersion readerVersion;
            var position = Version.CheckStreamVersion(reader, out readerVersion);

            // Only position 0 is handled; any other position returned by CheckStreamVersion leaves
            // the fields unchanged without an error.
            switch (position)
            {
                case 0:
                    LoadFromStream_1_0_0(reader);
                    break;
            }
        }


        /// <summary>
        /// Read info from binary stream with version 1.0.0 reader method
        /// </summary>
        /// <param name="reader">BinaryReader</param>
        /// <exception cref="InvalidDataException">Wrong data format</exception>
        private void LoadFromStream_1_0_0(BinaryReader reader)
        {
            using (new PositionChecker(reader, true))
            {
                Inlet = ReadIntNullable(reader);
                InstrumentName = ReadStringNullable(reader);
                var ionMethod = ReadIntNullable(reader);
                // A stored int is cast straight to the enum without a range check, so an undefined
                // number loads as an unnamed enum value.
                IonizationMethod = ionMethod.HasValue ? (IonizationMethod?) ionMethod.Value : null;
            }
        }
    }
}

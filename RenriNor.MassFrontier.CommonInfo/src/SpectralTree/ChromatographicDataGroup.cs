/*
 * Holds chromatographic run details for a spectrum: retention time and index with a description,
 * source file name, maximum integrated intensity, column parameters, mobile phase, temperature and
 * flow with their units, flow rate gradient and two solvents, all nullable so that null means
 * unknown. Setters raise a change notification only on real changes, and Copy, Clear, MergeInfo
 * and loading all assign through them. MergeInfo keeps only the values that match in both groups
 * and clears the others to null. SaveToStream writes a version header and then the fields in a
 * fixed sequence, which LoadFromStream_1_0_0 reads back in that same sequence.
 */
namespace RenriNor.MassFrontier.CommonInfo.SpectralTree
{
    using System;
    using System.IO;

    using RenriNor.Helper;
    using RenriNor.Interfaces;
    using RenriNor.MassFrontier.CommonInfo.Base;

    public class ChromatographicDataGroup : CommonInfoGroup
    {
        #region Private members

        /// <summary>
        /// Each backing field is nullable, and IsEmpty, Clear and MergeInfo all treat null as the
        /// no-value state.
        /// </summary>
        private double? _rt;
        private double? _ri;
        private string _riDescription;
        private string _fileName;
        /// <summary>
        /// Held as a whole number and passed as long? when saved, unlike the other numeric values,
        /// which are doubles.
        /// </summary>
        private long? _maxIntegratedIntensity;
        private string _columnParameters;
        private string _mobilePhase;
        private double? _temperatureAmout;
        private string _temperatureUnit;
        private double? _flowAmout;
        private string _flowUnit;
        private string _flowRateGradient;
        private string _solventA;
        private string _solventB;

        #endregion

        public double? Rt
        {
            get
            {
                return _rt;
            }
            set
            {
                // The equality guard suppresses notifications for unchanged values; NaN never
                // equals itself, so assigning NaN to any double? property here always notifies.
                if (value == _rt)
                {
                    return;
                }
                _rt = value;
                OnPropertyChanged("Rt");
            }
        }

        public double? Ri
        {
            get
            {
                return _ri;
            }
            set
            {
                if (value == _ri)
                {
                    return;
                }
                _ri = value;
                OnPropertyChanged("Ri");
            }
        }

        public string RiDescription
        {
            get
            {
                return _riDescription;
            }
            set
            {
                if (value == _riDescription)
                {
                    return;
                }
                _riDescription = value;
                OnPropertyChanged("RiDescription");
            }
        }

        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                if (value == _fileName)
                {
                    return;
                }
                _fileName = value;
                OnPropertyChanged("FileName");
            }
        }

        public long? MaxIntegratedIntensity
        {
            get
            {
                return _maxIntegratedIntensity;
            }
            set
            {
                // Long values compare exactly, so any difference in the count counts as a change
                // and raises the notification.
                if (value == _maxIntegratedIntensity)
                {
                    return;
                }
                _maxIntegratedIntensity = value;
                OnPropertyChanged("MaxIntegratedIntensity");
            }
        }

        public string ColumnParameters
        {
            get
            {
                return _columnParameters;
            }
            set
            {
                if (value == _columnParameters)
                {
                    return;
                }
                _columnParameters = value;
                OnPropertyChanged("ColumnParameters");
            }
        }

        public string MobilePhase
        {
            get
            {
                return _mobilePhase;
            }
            set
            {
                if (value == _mobilePhase)
                {
                    return;
                }
                _mobilePhase = value;
                OnPropertyChanged("MobilePhase");
            }
        }

        public double? TemperatureAmout
        {
            get
            {
                return _temperatureAmout;
            }
            set
            {
                if (value == _temperatureAmout)
                {
                    return;
                }
                _temperatureAmout = value;
                OnPropertyChanged("TemperatureAmout");
            }
        }

        public string TemperatureUnit
        {
            get
            {
                return _temperatureUnit;
            }
            set
            {
                if (value == _temperatureUnit)
                {
                    return;
                }
                _temperatureUnit = value;
                OnPropertyChanged("TemperatureUnit");
            }
        }

        public double? FlowAmout
        {
            get
            {
                return _flowAmout;
            }
            set
            {
                if (value == _flowAmout)
                {
                    return;
                }
                _flowAmout = value;
                OnPropertyChanged("FlowAmout");
            }
        }

        public string FlowUnit
        {
            get
            {
                return _flowUnit;
            }
            set
            {
                if (value == _flowUnit)
                {
                    return;
                }
                _flowUnit = value;
                OnPropertyChanged("FlowUnit");
            }
        }

        public string FlowRateGradient
        {
            get
            {
                return _flowRateGradient;
            }
            set
            {
                if (value == _flowRateGradient)
                {
                    return;
                }
                _flowRateGradient = value;
                OnPropertyChanged("FlowRateGradient");
            }
        }

        public string SolventA
        {
            get
            {
                return _solventA;
            }
            set
            {
                if (value == _solventA)
                {
                    return;
                }
                _solventA = value;
                OnPropertyChanged("SolventA");
            }
        }

        public string SolventB
        {
            get
            {
                return _solventB;
            }
            set
            {
                if (value == _solventB)
                {
                    return;
                }
                _solventB = value;
                OnPropertyChanged("SolventB");
            }
        }

        protected override void CreateVersion()
        {
            // Version 1.0.0 is the header SaveToStream writes first and the object LoadFromStream
            // checks incoming streams with.
            Version = new CaptionedStreamableVersion(1, 0, 0, nameof(ChromatographicDataGroup));
        }

        /// <summary>
        /// Gets a value indicating whether IsEmpty
        /// </summary>
        public override bool IsEmpty
        {
            get
            {
                // Whitespace-only strings count as empty, so the group is empty only when all five
                // numbers are null and all nine text fields are null, empty or blank.
                return Rt == null && Ri == null
                    && string.IsNullOrWhiteSpace(RiDescription)
                    && string.IsNullOrWhiteSpace(FileName)
                    && MaxIntegratedIntensity == null
                    && string.IsNullOrWhiteSpace(ColumnParameters)
                    && string.IsNullOrWhiteSpace(MobilePhase)
                    && TemperatureAmout == null
                    && string.IsNullOrWhiteSpace(TemperatureUnit)
                    && FlowAmout == null
                    && string.IsNullOrWhiteSpace(FlowUnit)
                    && string.IsNullOrWhiteSpace(FlowRateGradient)
                    && string.IsNullOrWhiteSpace(SolventA)
                    && string.IsNullOrWhiteSpace(SolventB);
            }
        }

        /// <summary>
        /// The Copy
        /// </summary>
        /// <param name="source">The <see cref="CommonInfoGroup"/></param>
        public override void Copy(CommonInfoGroup source)
        {
            // All fourteen properties are copied through their setters, so only fields that differ
            // from the source raise notifications.
            var scgroup = CheckArgumentTypeAndCast<ChromatographicDataGroup>(source);

            Rt = scgroup.Rt;
            Ri = scgroup.Ri;
            RiDescription = scgroup.RiDescription;
            FileName = scgroup.FileName;
            MaxIntegratedIntensity = scgroup.MaxIntegratedIntensity;
            ColumnParameters = scgroup.ColumnParameters;
            MobilePhase = scgroup.MobilePhase;
            TemperatureAmout = scgroup.TemperatureAmout;
            TemperatureUnit = scgroup.TemperatureUnit;
            FlowAmout = scgroup.FlowAmout;
            FlowUnit = scgroup.FlowUnit;
            FlowRateGradient = scgroup.FlowRateGradient;
            SolventA = scgroup.SolventA;
            SolventB = scgroup.SolventB;
        }

        /// <summary>
        /// The Clear
        /// </summary>
        public override void Clear()
        {
            // Clearing through the setters leaves IsEmpty true and notifies only for fields that
            // held a value.
            Rt = null;
            Ri = null;
            RiDescription = null;
            FileName = null;
            MaxIntegratedIntensity = null;
            ColumnParameters = null;
            MobilePhase = null;
            TemperatureAmout = null;
            TemperatureUnit = null;
            FlowAmout = null;
            FlowUnit = null;
            FlowRateGradient = null;
            SolventA = null;
            SolventB = null;
        }


        public override void MergeInfo(CommonInfoGroup info)
        {
            // A plain cast is used, so an info of another group type throws InvalidCastException,
            // and a null info throws NullReferenceException at the first comparison.
            var cdgi = (ChromatographicDataGroup)info;

            // Each comparison is exact: strings by content and case, numbers by value. A retention
            // time of 5.0 against 5.001 clears Rt, a value against null also clears it, and
            // matching values stay as they are.
            if (ColumnParameters != cdgi.ColumnParameters)
            {
                ColumnParameters = null;
            }
            if (FileName != cdgi.FileName)
            {
                FileName = null;
            }
            if (FlowRateGradient != cdgi.FlowRateGradient)
            {
                FlowRateGradient = null;
            }
            if (FlowUnit != cdgi.FlowUnit)
            {
                FlowUnit = null;
            }
            if (MobilePhase != cdgi.MobilePhase)
            {
                MobilePhase = null;
            }
            if (RiDescription != cdgi.RiDescription)
            {
                RiDescription = null;
            }
            if (SolventA != cdgi.SolventA)
            {
                SolventA = null;
            }
            if (SolventB != cdgi.SolventB)
            {
                SolventB = null;
            }
            if (TemperatureUnit != cdgi.TemperatureUnit)
            {
                TemperatureUnit = null;
            }
            if (FlowAmout != cdgi.FlowAmout)
            {
                FlowAmout = null;
            }
            if (MaxIntegratedIntensity != cdgi.MaxIntegratedIntensity)
            {
                MaxIntegratedIntensity = null;
            }
            if (MobilePhase != cdgi.MobilePhase)
            {
                MobilePhase = null;
            }
            if (Ri != cdgi.Ri)
            {
                Ri = null;
            }
            if (Rt != cdgi.Rt)
            {
                Rt = null;
            }
            if (TemperatureAmout != cdgi.TemperatureAmout)
            {
                TemperatureAmout = null;
            }
        }


        public override void SaveToStream(BinaryWriter writer)
        {
            // The header goes first. The field sequence that follows is the stream layout and must
            // stay in step with LoadFromStream_1_0_0 one call at a time, including the value type
            // at each position (string, double or long).
            Version.SaveToStream(writer);
            using (new PositionChecker(writer))
            {
                WriteNullable(ColumnParameters, writer);
                WriteNullable(FileName, writer);
                WriteNullable(FlowRateGradient, writer);
                WriteNullable(FlowUnit, writer);
                WriteNullable(MobilePhase, writer);
                WriteNullable(RiDescription, writer);
                WriteNullable(SolventA, writer);
                WriteNullable(SolventB, writer);
                WriteNullable(TemperatureUnit, writer);
                WriteNullable(FlowAmout, writer);
                // The long? value at this position must be read back with ReadLongNullable, not
                // the double reader.
                WriteNullable(MaxIntegratedIntensity, writer);
                WriteNullable(MobilePhase, writer);
                WriteNullable(Ri, writer);
                WriteNullable(Rt, writer);
                WriteNullable(TemperatureAmout, writer);
            }
        }

        public override void SaveToStream(BinaryWriter writer, StreamableVersion requiredVersion)
        {
            // Only the group's own version can be written; a different requested version throws
            // before the writer is touched.
            if (!Version.Equals(requiredVersion))
            {
                throw new ArgumentException($"Streaming to version {requiredVersion} is not supported.");
            }

            SaveToStream(writer);
        }

        /// <summary>
        /// The LoadFromStream
        /// </summary>
        /// <param name="reader">The <see cref="BinaryReader"/></param>
        public override void LoadFromStream(BinaryReader reader)
        {
            CaptionedStreamableVersion streamVersion;
            // A result of 0 selects the 1.0.0 reader; any other result returns without reading, so
            // every property keeps its current value.
            var ver = Version.CheckStreamVersion(reader, out streamVersion);
            switch (ver)
            {
                case 0:
                    LoadFromStream_1_0_0(reader);
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// The LoadFromStream_1_0_0
        /// </summary>
        /// <param name="reader">The <see cref="BinaryReader"/></param>
        private void LoadFromStream_1_0_0(BinaryReader reader)
        {
            using (new PositionChecker(reader, true))
            {
                // Reads in exactly the order SaveToStream writes, so reordering either side shifts
                // every later value onto the wrong property.
                ColumnParameters = ReadStringNullable(reader);
                FileName = ReadStringNullable(reader);
                FlowRateGradient = ReadStringNullable(reader);
                FlowUnit = ReadStringNullable(reader);
                MobilePhase = ReadStringNullable(reader);
                RiDescription = ReadStringNullable(reader);
                SolventA = ReadStringNullable(reader);
                SolventB = ReadStringNullable(reader);
                TemperatureUnit = ReadStringNullable(reader);
                FlowAmout = ReadDoubleNullable(reader);
                // ReadLongNullable matches the long? written at this position; the reads before
                // and after it are strings and doubles in the same places as in SaveToStream.
                MaxIntegratedIntensity = ReadLongNullable(reader);
                MobilePhase = ReadStringNullable(reader);
                Ri = ReadDoubleNullable(reader);
                Rt = ReadDoubleNullable(reader);
                TemperatureAmout = ReadDoubleNullable(reader);
            }
        }

    }
}

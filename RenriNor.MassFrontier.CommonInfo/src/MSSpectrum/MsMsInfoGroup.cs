/*
 * Holds the collision gas name, its pressure amount and unit, and a wideband activation flag for
 * an MS/MS spectrum, each nullable so that null means unknown. Setters raise a change notification
 * only when the value really changes, and Copy, Clear, MergeInfo and LoadFromStream all assign
 * through those setters. MergeInfo keeps a value only where both groups agree and nulls the rest.
 * Saving writes the version header and then the four fields in a fixed order, which
 * LoadFromStream_1_0_0 reads back in the same order once the version check has picked that layout.
 */
namespace RenriNor.MassFrontier.CommonInfo.MSSpectrum
{
    using System;
    using System.IO;

    using RenriNor.Helper;
    using RenriNor.Interfaces;
    using RenriNor.MassFrontier.CommonInfo.Base;

    /// <summary>
    /// Defines the <see cref="MsMsInfoGroup" />
    /// </summary>
    public class MsMsInfoGroup : CommonInfoGroup
    {
        #region Private members

        /// <summary>
        /// Defines the _colisionGas
        /// </summary>
        private string _colisionGas;

        /// <summary>
        /// Defines the _colisionGasPressureAmout
        /// </summary>
        private double? _colisionGasPressureAmout;

        /// <summary>
        /// Defines the _colisionGasPressureUnits
        /// </summary>
        private string _colisionGasPressureUnits;

        /// <summary>
        /// Defines the _widebandActivation
        /// </summary>
        private bool? _widebandActivation;

        #endregion

        /// <summary>
        /// Gets or sets the ColisionGas
        /// </summary>
        public string ColisionGas
        {
            get
            {
                return _colisionGas;
            }
            set
            {
                // Equal values return early so that a no-op assignment raises no PropertyChanged;
                // string == compares contents, so assigning an equal but separate string instance
                // is also skipped.
                if (value == _colisionGas)
                {
                    return;
                }
                _colisionGas = value;
                OnPropertyChanged("ColisionGas");
            }
        }

        /// <summary>
        /// Gets or sets the ColisionGasPressureAmout
        /// </summary>
        public double? ColisionGasPressureAmout
        {
            get
            {
                return _colisionGasPressureAmout;
            }
            set
            {
                // Lifted == on double? is true for two nulls and for equal numbers, and false for
                // null against a number; NaN never equals itself, so assigning NaN always raises
                // the notification.
                if (value == _colisionGasPressureAmout)
                {
                    return;
                }
                _colisionGasPressureAmout = value;
                OnPropertyChanged("ColisionGasPressureAmout");
            }
        }

        /// <summary>
        /// Gets or sets the ColisionGasPressureUnits
        /// </summary>
        public string ColisionGasPressureUnits
        {
            get
            {
                return _colisionGasPressureUnits;
            }
            set
            {
                if (value == _colisionGasPressureUnits)
                {
                    return;
                }
                _colisionGasPressureUnits = value;
                OnPropertyChanged("ColisionGasPressureUnits");
            }
        }

        /// <summary>
        /// Gets or sets the WidebandActivation
        /// </summary>
        public bool? WidebandActivation
        {
            get
            {
                return _widebandActivation;
            }
            set
            {
                if (value == _widebandActivation)
                {
                    return;
                }
                _widebandActivation = value;
                OnPropertyChanged("WidebandActivation");
            }
        }

        /// <summary>
        /// The CreateVersion
        /// </summary>
        protected override void CreateVersion()
        {
            // Version 1.0.0 is the header SaveToStream writes first and the version object
            // LoadFromStream runs its stream check on, so changing it changes the persisted
            // header.
            Version = new CaptionedStreamableVersion(1, 0, 0, nameof(MsMsInfoGroup));
        }

        /// <summary>
        /// Gets a value indicating whether IsEmpty
        /// </summary>
        public override bool IsEmpty
        {
            get
            {
                // Whitespace-only strings count as empty, so a group whose gas is " " and whose
                // other three fields are null reports IsEmpty true.
                return string.IsNullOrWhiteSpace(ColisionGas) 
                    && string.IsNullOrWhiteSpace(ColisionGasPressureUnits) 
                    && WidebandActivation == null 
                    && ColisionGasPressureAmout == null;
            }
        }

        /// <summary>
        /// The Copy
        /// </summary>
        /// <param name="source">The <see cref="CommonInfoGroup"/></param>
        public override void Copy(CommonInfoGroup source)
        {
            // Values pass through the property setters, so each field that differs from the source
            // raises its own change notification.
            var msmsgroup = CheckArgumentTypeAndCast<MsMsInfoGroup>(source);

            ColisionGas = msmsgroup.ColisionGas;
            ColisionGasPressureAmout = msmsgroup.ColisionGasPressureAmout;
            ColisionGasPressureUnits = msmsgroup.ColisionGasPressureUnits;
            WidebandActivation = msmsgroup.WidebandActivation;
        }

        /// <summary>
        /// The Clear
        /// </summary>
        public override void Clear()
        {
            // Clearing through the setters makes IsEmpty true afterwards and raises notifications
            // only for fields that were not already null.
            ColisionGas = null;
            ColisionGasPressureAmout = null;
            ColisionGasPressureUnits = null;
            WidebandActivation = null;
        }

        /// <summary>
        /// The MergeInfo
        /// </summary>
        /// <param name="info">The <see cref="CommonInfoGroup"/></param>
        public override void MergeInfo(CommonInfoGroup info)
        {
            var msMsInfoGroup = CheckArgumentTypeAndCast<MsMsInfoGroup>(info);

            // Each field survives only when both groups hold the same value: a pressure of 2.0
            // here against 2.5 in info becomes null, and a value against null also becomes null,
            // while two nulls stay null.
            if (ColisionGas != msMsInfoGroup.ColisionGas)
            {
                ColisionGas = null;
            }
            if (ColisionGasPressureAmout != msMsInfoGroup.ColisionGasPressureAmout)
            {
                ColisionGasPressureAmout = null;
            }
            if (ColisionGasPressureUnits != msMsInfoGroup.ColisionGasPressureUnits)
            {
                ColisionGasPressureUnits = null;
            }
            if (WidebandActivation != msMsInfoGroup.WidebandActivation)
            {
                WidebandActivation = null;
            }
        }

        /// <summary>
        /// The SaveToStream
        /// </summary>
        /// <param name="writer">The <see cref="BinaryWriter"/></param>
        public override void SaveToStream(BinaryWriter writer)
        {
            // The version header goes first, outside the PositionChecker block, and the four
            // fields follow; their order must match LoadFromStream_1_0_0 exactly, or every field
            // after a mismatch would be read with the wrong type.
            Version.SaveToStream(writer);
            using (new PositionChecker(writer))
            {
                WriteNullable(ColisionGas, writer);
                WriteNullable(ColisionGasPressureAmout, writer);
                WriteNullable(ColisionGasPressureUnits, writer);
                WriteNullable(WidebandActivation, writer);
            }
        }

        /// <summary>
        /// The SaveToStream
        /// </summary>
        /// <param name="writer">The <see cref="BinaryWriter"/></param>
        /// <param name="requiredVersion">The <see cref="StreamableVersion"/></param>
        public override void SaveToStream(BinaryWriter writer, StreamableVersion requiredVersion)
        {
            // Only the group's own version can be written; any other requested version throws
            // before anything reaches the writer.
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
            // A result of 0 selects the 1.0.0 layout; any other result returns without reading any
            // fields, leaving the current property values as they were.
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
                // Reads the four values in the order SaveToStream wrote them: gas, pressure
                // amount, pressure unit, then the wideband flag.
                ColisionGas = ReadStringNullable(reader);
                ColisionGasPressureAmout = ReadDoubleNullable(reader);
                ColisionGasPressureUnits = ReadStringNullable(reader);
                WidebandActivation = ReadBoolNullable(reader);
            }
        }

    }
}

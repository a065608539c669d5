/*
 * Rebuilds a spectrum from a BinaryReader, with one method for each fixed binary field layout and
 * a few shared helpers. Every loader first calls Clear, then reads header ints, an optional
 * precursor block, activation-energy data, postprocessing and finally the peaks. The peak count
 * always goes through ReadPeakCount, and each peak then reads its own bytes. The older energy
 * fields pass through ReadOldEnergyType, ReadOldEnergyUnit and CheckOldEnergy before they reach
 * IonActivations. The reads must follow the writer's byte order exactly, because any skipped or
 * extra read shifts every later field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RenriNor.Helper;
using RenriNor.MassFrontier.Tolerance;
using Singletons;

namespace RenriNor.MassFrontier.MSSpectra.Generic
{
    public partial class ShortMSSpectrum<TPeak, TPeakList>
        : BaseMSSpectrum<TPeak, TPeakList>
        where TPeak : MSPeak, new()
        where TPeakList : class, IPeakArray<TPeak>, new()
    {
        /// <summary>
        /// Unlike the 3.x loaders, this layout reads activations through
        /// IonActivations.LoadFromStream100 and adds a mass range. After postprocessing it also
        /// reads a parent-scan array that can replace the single parent scan read earlier.
        /// </summary>
        protected void LoadFromStream4_0_0(BinaryReader reader)
        {
            // Clear runs before any field is assigned, so fields that this layout does not contain
            // keep whatever Clear leaves in them.
            Clear();
            this.DbId = reader.ReadInt32();
            this.SpectrumKind = (MSSpectrumKind)reader.ReadInt32();
            this.ScanNo = reader.ReadInt32();
            var iParentScanNo = reader.ReadInt32();
            // A parent scan of zero or less means none. For example, 57 gives Ids holding [57],
            // while 0 gives an empty Ids.
            ParentScansNo = iParentScanNo > 0 ? new Ids(new List<int>(new[] { iParentScanNo })) : new Ids();
            this.Polarity = (Polarity)reader.ReadInt32();
            this.Analyzer = (Analyzer)reader.ReadInt32();

            // Only the exact value 1 means a precursor block follows. Any other value, such as 2,
            // leaves the reader where it is and sets Precursor to null.
            var isPrecursor = reader.ReadInt32();
            if (isPrecursor == 1)
            {
                XPositionInfo pi = new XPositionInfo();
                pi.LoadFromStream(reader);
                this.Precursor = pi;

            }
            else
            {
                this.Precursor = null;
            }

            // ce
            IonActivations.LoadFromStream100(reader);
            this.MassRange = MassRange.LoadFromStream100(reader);
            this.Postprocessing = (Postprocessing)reader.ReadInt32();
            // parent scan no array
            var countIn = reader.ReadInt32();
            // A count of zero or less reads no further ints and keeps the single parent scan read
            // above.
            if (countIn > 0)
            {
                var arrParentScanNo = new List<int>();
                for (var k = 0; k < countIn; k += 1)
                {
                    arrParentScanNo.Add(reader.ReadInt32());
                }
                // For example, countIn 2 followed by 10 and 11 gives Ids [10, 11], which discards
                // the single parent scan read from the header.
                this.ParentScansNo = new Ids(arrParentScanNo);
            }

            // Count is set before the loop, and then each indexed peak reads its own fields from
            // the reader in sequence.
            this.Count = ReadPeakCount(reader);
            for (int i = 0; i < this.Count; i += 1)
            {
                this[i].LoadPeaksFromStream(reader);
            }
        }
        /// <summary>
        /// This loader reads one activation energy as a double, followed by a type int and a unit
        /// int. It adds the activation even when the type is Unknown, and it reads no mass range or
        /// parent-scan array.
        /// </summary>
        protected void LoadFromStream3_3_0(BinaryReader reader)
        {
            Clear();
            this.DbId = reader.ReadInt32();
            this.SpectrumKind = (MSSpectrumKind)reader.ReadInt32();
            this.ScanNo = reader.ReadInt32();
            var iParentScanNo = reader.ReadInt32();
            ParentScansNo = iParentScanNo > 0 ? new Ids(new List<int>(new[] { iParentScanNo })) : new Ids();
            this.Polarity = (Polarity)reader.ReadInt32();
            this.Analyzer = (Analyzer)reader.ReadInt32();

            var isPrecursor = reader.ReadInt32();
            if (isPrecursor == 1)
            {
                XPositionInfo pi = new XPositionInfo();
                pi.LoadFromStream(reader);
                this.Precursor = pi;
                
            }
            else
            {
                this.Precursor = null;
            }

            // The energy value comes before its type and unit ints, so all three reads must stay
            // in this order.
            var ce = reader.ReadDouble();

            var energyType = ReadOldEnergyType(reader);
            var energyUnit = ReadOldEnergyUnit(reader);

            // CheckOldEnergy may replace ce with a default before it is stored, but only when the
            // type is Unknown.
            CheckOldEnergy(energyType, ref ce);

            // Nothing guards this call, so an Unknown type is stored here too, together with the
            // energy after CheckOldEnergy.
            IonActivations.Add(energyType, ce);

            this.Postprocessing = (Postprocessing)reader.ReadInt32();

            this.Count = ReadPeakCount(reader);
            for (int i = 0; i < this.Count; i += 1)
            {
                this[i].LoadPeaksFromStream(reader);
            }
        }

        /// <summary>
        /// The byte layout matches LoadFromStream3_3_0. The only difference is that an Unknown
        /// energy type adds no activation.
        /// </summary>
        protected void LoadFromStream3_2_0(BinaryReader reader)
        {
            Clear();
            this.DbId = reader.ReadInt32();
            this.SpectrumKind = (MSSpectrumKind)reader.ReadInt32();
            this.ScanNo = reader.ReadInt32();
            var iParentScanNo = reader.ReadInt32();
            ParentScansNo = iParentScanNo > 0 ? new Ids(new List<int>(new[] { iParentScanNo })) : new Ids();
            this.Polarity = (Polarity)reader.ReadInt32();
            this.Analyzer = (Analyzer)reader.ReadInt32();

            var isPrecursor = reader.ReadInt32();
            if (isPrecursor == 1)
            {
                XPositionInfo pi = new XPositionInfo();
                pi.LoadFromStream(reader);
                this.Precursor = pi;

            }
            else
            {
                this.Precursor = null;
            }

            var ce = reader.ReadDouble();

            var energyType = ReadOldEnergyType(reader);
            var energyUnit = ReadOldEnergyUnit(reader);

            CheckOldEnergy(energyType, ref ce);

            if (energyType != IonActivation.Unknown)
            {
                IonActivations.Add(energyType, ce);
            }

            this.Postprocessing = (Postprocessing)reader.ReadInt32();

            this.Count = ReadPeakCount(reader);
            for (int i = 0; i < this.Count; i += 1)
            {
                this[i].LoadPeaksFromStream(reader);
            }
        }

        /// <summary>
        /// The count is read as a 64-bit value and rejected if it is negative or above
        /// int.MaxValue. On a seekable stream it must also not exceed the bytes left. For example,
        /// with Length 1000, Position 900 and count 150, 150 &gt; 100 throws. A non-seekable stream
        /// skips that second check.
        /// </summary>
        private static int ReadPeakCount(BinaryReader reader)
        {
            var count = reader.ReadInt64();
            if (count < 0 || count > int.MaxValue)
            {
                throw new ApplicationException("Error in data, Count is invalid.");
            }
            var stream = reader.BaseStream;
            if (stream.CanSeek && count > stream.Length - stream.Position)
            {
                throw new ApplicationException("Error in data, Count is invalid.");
            }
            return (int)count;
        }

        /// <summary>
        /// The energy changes only when the type is Unknown and the energy is at or below the first
        /// table value; it is then replaced by the second table value. Every other combination
        /// leaves the energy unchanged.
        /// </summary>
        void CheckOldEnergy(IonActivation energyType, ref double energy)
        {
            // patch for old datasets, 0 IonActivation is Unknown,
            // but energy not set, so we use the default instead
            if ((energyType == IonActivation.Unknown)
                && (energy <= SpectrumTable.ReadDouble(10176)))
            {
                energy = SpectrumTable.ReadDouble(10184);
            }

        }

        /// <summary>
        /// The mapping is 0 to Unknown and 1 to HCD. Any other int, such as 2 or -1, becomes CID
        /// without an error.
        /// </summary>
        private IonActivation ReadOldEnergyType(BinaryReader reader)
        {
            var energyType = reader.ReadInt32();
            switch (energyType)
            {
                case 0:
                    return IonActivation.Unknown;
                case 1:
                    return IonActivation.HCD;
                default: //Possibly an incorrect value
                    return IonActivation.CID;
            }
        }

        /// <summary>
        /// The mapping is 0 to Unknown and 1 to Normalized. Any other int becomes Absolute, and the
        /// call always consumes four bytes.
        /// </summary>
        private EnergyUnit ReadOldEnergyUnit(BinaryReader reader)
        {
            var energyType = reader.ReadInt32();
            switch (energyType)
            {
                case 0:
                    return EnergyUnit.Unknown;
                case 1:
                    return EnergyUnit.Normalized;
                default: //Possibly an incorrect value
                    return EnergyUnit.Absolute;
            }
        }

        /// <summary>
        /// The byte layout and handling match LoadFromStream3_3_0, including storing Unknown
        /// activations. Being public virtual, it lets derived classes override how this layout is
        /// read.
        /// </summary>
        public virtual void LoadFromStream3_1_0(BinaryReader reader)
        {
            Clear();
            this.DbId = reader.ReadInt32();
            this.SpectrumKind = (MSSpectrumKind)reader.ReadInt32();
            this.ScanNo = reader.ReadInt32();
            var iParentScanNo = reader.ReadInt32();
            ParentScansNo = iParentScanNo > 0 ? new Ids(new List<int>(new[] { iParentScanNo })) : new Ids();
            this.Polarity = (Polarity)reader.ReadInt32();
            this.Analyzer = (Analyzer)reader.ReadInt32();

            var isPrecursor = reader.ReadInt32();
            if (isPrecursor == 1)
            {
                XPositionInfo pi = new XPositionInfo();
                pi.LoadFromStream(reader);
                this.Precursor = pi;

            }
            else
            {
                this.Precursor = null;
            }

            var ce = reader.ReadDouble();

            var energyType = ReadOldEnergyType(reader);
            var energyUnit = ReadOldEnergyUnit(reader);

            CheckOldEnergy(energyType, ref ce);

            IonActivations.Add(energyType, ce);

            this.Postprocessing = (Postprocessing)reader.ReadInt32();

            this.Count = ReadPeakCount(reader);
            for (int i = 0; i < this.Count; i += 1)
            {
                this[i].LoadPeaksFromStream(reader);
            }
        }

        /// <summary>
        /// This layout has no Analyzer int, so the precursor flag comes straight after Polarity. An
        /// Unknown energy type is skipped, and postprocessing is checked against the enum.
        /// </summary>
        public virtual void LoadFromStream3_0_0(BinaryReader reader)
        {
            Clear();
            this.DbId = reader.ReadInt32();
            this.SpectrumKind = (MSSpectrumKind)reader.ReadInt32();
            this.ScanNo = reader.ReadInt32();
            var iParentScanNo = reader.ReadInt32();
            ParentScansNo = iParentScanNo > 0 ? new Ids(new List<int>(new[] { iParentScanNo })) : new Ids();
            this.Polarity = (Polarity)reader.ReadInt32();
            // CheckPrecursor
            var isPrecursor = reader.ReadInt32();
            if (isPrecursor == 1)
            {
                XPositionInfo pi = new XPositionInfo();
                pi.LoadFromStream(reader);
                this.Precursor = pi;
            }
            else
            {
                this.Precursor = null;
            }


            // Activation Energy Info
            var ce = reader.ReadDouble();
            var energyType = ReadOldEnergyType(reader);
            var energyUnit = ReadOldEnergyUnit(reader);

            CheckOldEnergy(energyType, ref ce);

            if (energyType != IonActivation.Unknown)
            {
                IonActivations.Add(energyType, ce);
            }

            // ms processing types (FastCentroid, etc)
            this.Postprocessing = (Postprocessing)reader.ReadInt32();
            // A Postprocessing value with no matching named enum member stops the load before any
            // peak is read.
            if (!Enum.IsDefined(typeof(Postprocessing), Postprocessing))
            {
                throw new ApplicationException("Error in data, Postprocessing is invalid.");
            }

            // Count
            var count = ReadPeakCount(reader);
            this.Count = count;

            for (var i = 0; i < this.Count; i += 1)
            {
                this[i].LoadPeaksFromStream(reader);
            }
        }

        /// <summary>
        /// This smallest layout reads only the header ints and the peaks, with no polarity,
        /// precursor, energy or postprocessing. ParentScansNo becomes null here instead of an empty
        /// Ids.
        /// </summary>
        public virtual void LoadFromStream2_0_0(BinaryReader reader)
        {
            Clear();
            this.DbId = reader.ReadInt32();
            this.SpectrumKind = (MSSpectrumKind)reader.ReadInt32();
            this.ScanNo = reader.ReadInt32();
            // ParentScanNo ignored
            ParentScansNo = null;
            // The parent scan int is still read so that the peak count starts at the right offset,
            // but its value is dropped.
            var parentScanNo = reader.ReadInt32();

            this.Count = ReadPeakCount(reader);
            for (var i = 0; i < this.Count; i += 1)
            {
                this[i].LoadPeaksFromStream(reader);
            }

        }

    }

}

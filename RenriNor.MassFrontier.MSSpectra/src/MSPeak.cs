/*
 * Models a mass-spectrum peak that adds an ion type and a set of PeakFlag markers to the base
 * peak. A peak is filled by Set, Copy or a stream loader, and Merge can fold a second peak into it
 * by pooling mass and abundance, widening the accuracy window and keeping only the flags both
 * peaks share. The text methods format mass, abundance, accuracy and resolution from a digit
 * count, the base Precision or a tolerance setting. SavePeakToStream pairs with
 * LoadPeaksFromStream, and SaveToStreamEx with LoadFromStreamEx. Each loader clears the flags
 * first, so the Ex loaders rebuild the flags only from the stored flag word.
 */
using System;
using System.IO;
using System.Linq;
using RenriNor.MassFrontier.Tolerance;

namespace RenriNor.MassFrontier.MSSpectra 
{
    public class MSPeak : BaseMSPeak
    {
        #region Members

        private ushort					ionType;
        private PeakFlag				peakFlags;

        /// <summary>
        /// Bit values of the flag word in the Ex stream format. They are kept apart from the
        /// PeakFlag enum values and translated in both directions by SaveToStreamEx and the Ex
        /// loaders. Changing them makes existing streams decode to the wrong flags.
        /// </summary>
        private const int FlagMarkedPeak		=	0x00000001;
        private const int FlagBasePeak			=	0x00000002;
        private const int FlagMassShifted		=	0x00000004;
        private const int FlagIsotopicPeak		=	0x00000008;
        private const int FlagUnexplainedPeak	=	0x00000010;
        private const int FlagNeutralLossPeak   =   0x00000020;

        #endregion 

        #region Construction
        public MSPeak()
            : base()
        {
            // The constructor resets only the fields declared here; the base constructor handles
            // the rest.
            ClearPeak();
        }

        private void ClearPeak()
        {
            ionType         = 0x0000;
            peakFlags       = 0x00;
        }

        #endregion

        #region Properties
        public virtual UInt16 IonType
        {
            get { return ionType; }
            set { ionType = value; }
        }

        public virtual PeakFlag PeakFlags
        {
            get { return peakFlags; }
            set { peakFlags = value; }
        }

        //these deal with the peak flags bit-array
        public virtual void ClearPeakFlags()
        {
            PeakFlags = PeakFlag.None;
        }

        public void ClearPeakFlags(PeakFlag peakFlagsToRemove = PeakFlag.None)
        {
            if (peakFlagsToRemove == PeakFlag.None)
                ClearPeakFlags();
            else
            {
                // Only the bits set in peakFlagsToRemove are cleared and all other flags stay.
                // Passing None clears everything instead of removing nothing.
                PeakFlags = PeakFlags & (~peakFlagsToRemove);
            }
        }

        #endregion

        /// <summary>
        /// Sets the peak from a mass window: the accuracy is the wider side of the range.
        /// </summary>
        public void Set(double mass, Generic.AccuracyRange accuracy, double resolution, double abund, PeakFlag peakFlags)
        {
            Mass = mass;
            // For example, Left 0.002 and Right 0.005 store an accuracy of 0.005.
            Accuracy = Math.Max(accuracy.Left, accuracy.Right);
            Resolution = resolution;
            Abund = abund;
            PeakFlags = peakFlags;
        }

        #region General virtualtual Procedures

        public override BaseMSPeak Alloc()
        {
            // The constructor runs ClearPeak, so the returned peak has ion type 0 and no flags.
            return new MSPeak();
        }

        public override void Dealloc()
        {
        }

        public override void Clear() 
        {
            base.Clear();
		    ClearPeak();
	    }

        public override void Copy(BaseMSPeak x)
        {
            base.Copy(x);

            // The cast throws InvalidCastException when x is a BaseMSPeak that is not an MSPeak.
            // By that point base.Copy has already overwritten the base fields.
            MSPeak peak = (MSPeak)x;

            this.IonType	= peak.IonType;
            this.PeakFlags	= peak.PeakFlags;
        }

        public virtual void Merge(MSPeak x, bool cumulateAbundances = true)
        {
            // medium1 and medium2 are the outer edges of the union of both mass windows (mass ±
            // accuracy). They are taken before Mass changes so the new accuracy can cover both
            // windows.
            double medium1 = Math.Min(this.Mass - this.Accuracy, x.Mass - x.Accuracy);
            double medium2 = Math.Max(this.Mass + this.Accuracy, x.Mass + x.Accuracy);
            double newAbundance = this.Abund + x.Abund;

            if (cumulateAbundances)
            {
                // Mass becomes the abundance-weighted mean. For example, 100.0 at abundance 30 and
                // 100.4 at abundance 10 give (3000 + 1004) / 40 = 100.1. When the total abundance
                // is not above Constants.tiny, the mass is left unchanged to avoid dividing by
                // nearly zero.
                if (newAbundance > Constants.tiny)
                    this.Mass = (this.Mass * this.Abund + x.Mass * x.Abund) / newAbundance;
            }
            else
            {
                if (x.Abund > this.Abund)
                    this.Abund = x.Abund;
            }

            if (cumulateAbundances)
                this.Abund = newAbundance;
            else
                this.Abund = Math.Max(this.Abund, x.Abund);

            // The new accuracy is the distance from the merged mass to the farther edge.
            // Continuing the example, windows 99.9–100.1 and 100.2–100.6 around 100.1 give
            // max(0.2, 0.5) = 0.5.
            this.Accuracy = Math.Max(Math.Abs(this.Mass - medium1), Math.Abs(medium2 - this.Mass));

            // The absolute resolutions are added and rounded to a whole number by Convert.ToInt32.
            this.Resolution = Convert.ToInt32(Math.Abs(this.Resolution) + Math.Abs(x.Resolution));
            // The AND keeps only the flags set on both peaks.
            this.PeakFlags = this.PeakFlags & x.PeakFlags;
        }

        public static double MergeMasses(double mz1, double a1, double mz2, double a2)
        {
            // This is the same weighted mean as Merge, but with no guard, so a1 + a2 of zero
            // divides by zero.
            return (mz1 * a1 + mz2 * a2) / (a1 + a2);
        }

        #endregion

        #region Number to string conversion

        public virtual string MassToString(int Digits = -1)
        {
            // Digits only raises the precision: the result never shows fewer decimals than
            // Precision gives for this peak.
            return Mass.ToString("F" + Math.Max(Digits, Precision));
        }

        public virtual string MassToString(MSToleranceSetting tolerance)
        {
            // Without a user-defined accuracy, the peak's own accuracy is passed so the setting
            // can format against it.
            if (!tolerance.UserDefinedAccuracy)
                return tolerance.MassToString(Mass, Accuracy);
            else
                return tolerance.MassToString(Mass);
        }

        public virtual string AbundToString(int digits = -1)
        {
            return AbundToString(Abund, digits);
        }

        public static string AbundToString(double abund, int digits = -1)
        {
            if (digits >= 0) return abund.ToString("F" + Math.Max(0, digits));

            // When digits is negative, the precision comes from the abundance value itself in AMU,
            // clamped at zero so the format never has a negative digit count.
            int prec = MSTolerance.GetPrecision(abund, AccuracyUnit.AMU);
            return abund.ToString("F" + Math.Max(0, prec));
        }

        public virtual string AccuracyToString(int digits = -1)
        {
            return (Accuracy).ToString("F" + Math.Max(digits, Precision));
        }

        public virtual string AccuracyToString(AccuracyUnit accuracyUnit)
        {
            // Unknown falls back to MMU. The absolute accuracy is then converted to the chosen
            // relative unit before formatting.
            AccuracyUnit unit = accuracyUnit == AccuracyUnit.Unknown ? AccuracyUnit.MMU : accuracyUnit;
            Double c = MSTolerance.GetRelativeAccuracy(this.Mass, this.Accuracy, unit);

            return MSTolerance.AccuracyToString(c, unit);
        }

        public virtual string AccuracyToString(MSToleranceSetting msTolerances)
        {
            return msTolerances.AccuracyToString(Accuracy);
        }

        public virtual string ResolutionToString(int digits = -1)
        {
            return Resolution.ToString("F" + Math.Max(digits, Precision));
        }

        public virtual string ResolutionToString(AccuracyUnit accuracyUnit)
        {
            AccuracyUnit unit = accuracyUnit == AccuracyUnit.Unknown ? AccuracyUnit.MMU : accuracyUnit;
            // Resolution goes through the same relative conversion as accuracy, as a width around
            // Mass.
            Double c = MSTolerance.GetRelativeAccuracy(this.Mass, this.Resolution, unit);

            return MSTolerance.AccuracyToString(c, unit);
        }

        public virtual string ResolutionToString(MSToleranceSetting tolerance)
        {
            return tolerance.AccuracyToString(Resolution);
        }

        #endregion

        public virtual void SavePeakToStream(BinaryWriter writer)
        {
            // The record layout is a double mass, then float accuracy, resolution and abundance,
            // then a UInt16 ion type. That makes 22 bytes, and the three floats lose double
            // precision.
            writer.Write(this.Mass);

            writer.Write((float)this.Accuracy);
            writer.Write((float)this.Resolution);
            writer.Write((float)this.Abund);
            writer.Write(this.IonType);
        }

        public virtual void LoadPeaksFromStream_Delphi(BinaryReader reader)
        {
            // Reads four doubles before the ion type, 34 bytes in all, so this does not read
            // records written by SavePeakToStream.
            this.Mass = reader.ReadDouble();

            this.Accuracy = reader.ReadDouble();
            this.Resolution = reader.ReadDouble();
            this.Abund = reader.ReadDouble();
            this.IonType = reader.ReadUInt16();

            // Stored records carry no flags here. Clearing them also means the Ex loaders start
            // from an empty set before ORing in bits.
            ClearPeakFlags();
        }

        public virtual void LoadPeaksFromStream(BinaryReader reader)
        {
            this.Mass = reader.ReadDouble();

            // This is the exact counterpart of SavePeakToStream, reading three floats widened to
            // double.
            this.Accuracy = (float)reader.ReadSingle();
            this.Resolution = (float)reader.ReadSingle();
            this.Abund = (float)reader.ReadSingle();
            this.IonType = reader.ReadUInt16();

            ClearPeakFlags();
        }

        public virtual void LoadPeaksFromStreamResOnly(BinaryReader reader)
        {
            this.Mass = reader.ReadDouble();

            this.Accuracy = reader.ReadDouble();
            // Only one width is stored in this layout, so it serves as both accuracy and
            // resolution.
            this.Resolution = this.Accuracy;
            this.Abund = reader.ReadDouble();
            this.IonType = reader.ReadUInt16();

            ClearPeakFlags();
        }

        public virtual void SaveToStreamEx(BinaryWriter writer)
        {
            int flag = 0;

            SavePeakToStream(writer);
            // After the peak record come a version Int32 of 1, an Int16 of 0 and the flag word.
            // The Ex loaders read the version and the Int16 but do not check them.
            writer.Write((Int32)1);
            writer.Write((Int16)0);

            // Each PeakFlag is mapped to its own stream bit. ExplainedPeak is stored under
            // FlagMarkedPeak, and PeakFlag bits not listed here are not saved.
            if ((this.PeakFlags & PeakFlag.ExplainedPeak) != PeakFlag.None)
                flag |= FlagMarkedPeak;
            if ((this.PeakFlags & PeakFlag.BasePeak) != PeakFlag.None)
                flag |= FlagBasePeak;
            if ((this.PeakFlags & PeakFlag.MassShiftedPeak) != PeakFlag.None)
                flag |= FlagMassShifted;
            if ((this.PeakFlags & PeakFlag.IsotopicPeak) != PeakFlag.None)
                flag |= FlagIsotopicPeak;
            if ((this.PeakFlags & PeakFlag.UnexplainedPeak) != PeakFlag.None)
                flag |= FlagUnexplainedPeak;
            if ((this.PeakFlags & PeakFlag.NeutralLossPeak)!= PeakFlag.None)
                flag |= FlagNeutralLossPeak;

            writer.Write(flag);
        }

        public virtual void LoadFromStreamEx_Delphi(BinaryReader reader)
        {
            // This reads the doubles-only peak layout, then the same version, spare Int16 and flag
            // word that SaveToStreamEx writes.
            LoadPeaksFromStream_Delphi(reader);
            var ver = reader.ReadInt32();
            var notUsed = reader.ReadInt16();

            var flag = reader.ReadInt32();

            // Each stream bit is ORed onto the flags, which the peak loader has just cleared. Bits
            // outside the six constants are ignored.
            if ((FlagMarkedPeak & flag) != 0)
                this.PeakFlags = this.PeakFlags | PeakFlag.ExplainedPeak;
            if ((FlagBasePeak & flag) != 0)
                this.PeakFlags = this.PeakFlags | PeakFlag.BasePeak;
            if ((FlagMassShifted & flag) != 0)
                this.PeakFlags = this.PeakFlags | PeakFlag.MassShiftedPeak;
            if ((FlagIsotopicPeak & flag) != 0)
                this.PeakFlags = this.PeakFlags | PeakFlag.IsotopicPeak;
            if ((FlagUnexplainedPeak & flag) != 0)
                this.PeakFlags = this.PeakFlags | PeakFlag.UnexplainedPeak;
            if ((FlagNeutralLossPeak & flag) != 0)
                this.PeakFlags = this.PeakFlags | PeakFlag.NeutralLossPeak;
        }

        public virtual void LoadFromStreamEx(BinaryReader reader)
        {
            // This reads the float layout written by SavePeakToStream, so it is the counterpart of
            // SaveToStreamEx.
            LoadPeaksFromStream(reader);
            var ver = reader.ReadInt32();
            var notUsed = reader.ReadInt16();

            var flag = reader.ReadInt32();

            if ((FlagMarkedPeak & flag) != 0)
                this.PeakFlags = this.PeakFlags | PeakFlag.ExplainedPeak;
            if ((FlagBasePeak & flag) != 0)
                this.PeakFlags = this.PeakFlags | PeakFlag.BasePeak;
            if ((FlagMassShifted & flag) != 0)
                this.PeakFlags = this.PeakFlags | PeakFlag.MassShiftedPeak;
            if ((FlagIsotopicPeak & flag) != 0)
                this.PeakFlags = this.PeakFlags | PeakFlag.IsotopicPeak;
            if ((FlagUnexplainedPeak & flag) != 0)
                this.PeakFlags = this.PeakFlags | PeakFlag.UnexplainedPeak;
            if ((FlagNeutralLossPeak & flag) != 0)
                this.PeakFlags = this.PeakFlags | PeakFlag.NeutralLossPeak;
        }

        public override long GetOccupiedMemory()
        {
            // The count adds 2 bytes for the ion type and 4 for the flags on top of the base
            // estimate.
            return base.GetOccupiedMemory() + 2 + 4; //sizeof(UInt16) + sizeof(PeakFlag)
        }
    }
}

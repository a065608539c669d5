/*
 * Holds the mass-spectrometry display and tolerance options and turns masses, mass deltas and
 * accuracies into text. Formatting picks its decimal count in one of two ways: with DigitsAuto set
 * it asks MSTolerance.GetPrecision, using the accuracy in AMU, and otherwise it uses the fixed
 * Digits. SetDefault fills the values for a new instance. DeepClone and Copy duplicate them.
 * SaveToStream and LoadFromStream store a subset of them as a binary record that starts with its
 * own length, so a reader can skip a record it cannot parse.
 */
using System;
using System.Linq;
using System.IO;

using RenriNor.Interfaces;
using RenriNor.Settings;

namespace RenriNor.MassFrontier.Tolerance
{
    /// <summary>
    /// Implements IDeepCloneable through Copy, so a clone carries every property that Copy assigns.
    /// </summary>
    public class MSToleranceSetting : SettingElement<MSToleranceSetting>, IDeepCloneable
    {
        private const double DefaultIsoHalfWidth = 1.5;

        public MSToleranceSetting()
        {
            // Runs before any caller can set properties, so every new instance, including the one
            // DeepClone builds, starts from these defaults.
            SetDefault();
        }

        /// <summary>
        /// Fixed number of decimals for masses. It is used only when DigitsAuto is false.
        /// </summary>
        public int Digits { get; set; }
        /// <summary>
        /// Decimal count used only by ExcatMassToString, independent of DigitsAuto.
        /// </summary>
        public int ExactDigits { get; set; }
        public Boolean DigitsAuto { get; set; }
        public AccuracyUnit AccuracyUnit { get; set; }
        public double Accuracy { get; set; }
        /// <summary>
        /// Unit used by the three-argument DeltaMassToString overload. The other overloads use
        /// AccuracyUnit.
        /// </summary>
        public AccuracyUnit DeltaMassUnit { get; set; }

        public Boolean UserDefinedAccuracy { get; set; }

        public Boolean ThresholdSpectra { get; set; }
        public double ThresholdSpectraValue { get; set; }

        public double IsoWidthThresholdValue { get; set; }
        public double DefaultIsoWidth { get; set; }
        public double TreeIsoWidth { get; set; }

        public Boolean ShowAccuracy { get; set; }
        public Boolean ShowResolution { get; set; }

        public Boolean MinIsotopicPeakHeightMeasured { get; set; }
        public IsotopicPeakHeightMemoryPrecision MinIsotopicPeakHeightMemoryPrecision { get; set; }

        protected override MSToleranceSetting SetDefault()
        {
            Digits = 2;
            ExactDigits = 5;
            DigitsAuto = true;
            AccuracyUnit = AccuracyUnit.PPM;
            Accuracy = 10.0;
            DeltaMassUnit = AccuracyUnit.PPM;
            UserDefinedAccuracy = false;
            ThresholdSpectra = false;
            // 10e6 is 10,000,000, not one million.
            ThresholdSpectraValue = 10e6;

            //define threshold value and width for iso for small spectra
            IsoWidthThresholdValue = 1000;
            TreeIsoWidth = 1;

            //Iso Width here rather than in vm to avoid recreating libs
            DefaultIsoWidth = 2 * DefaultIsoHalfWidth;

            //Show Off by default
            ShowAccuracy = false;
            ShowResolution = false;

            // Returns the instance so the base SettingElement can chain the call.
            return this;
        }

        public object DeepClone()
        {
            MSToleranceSetting ret = new MSToleranceSetting();
            // Overwrites the constructor defaults with the source values.
            ret.Copy(this);
            return ret;
        }

        public void Copy(MSToleranceSetting source)
        {
            Digits = source.Digits;
            ExactDigits = source.ExactDigits;
            DigitsAuto = source.DigitsAuto;
            AccuracyUnit = source.AccuracyUnit;
            Accuracy = source.Accuracy;
            UserDefinedAccuracy = source.UserDefinedAccuracy;
            ThresholdSpectra = source.ThresholdSpectra;
            ThresholdSpectraValue = source.ThresholdSpectraValue;
            IsoWidthThresholdValue = source.IsoWidthThresholdValue;
            DefaultIsoWidth = source.DefaultIsoWidth;
            TreeIsoWidth = source.TreeIsoWidth;
            DeltaMassUnit = source.DeltaMassUnit;
            ShowAccuracy = source.ShowAccuracy;
            ShowResolution = source.ShowResolution;
            MinIsotopicPeakHeightMeasured = source.MinIsotopicPeakHeightMeasured;
            MinIsotopicPeakHeightMemoryPrecision = source.MinIsotopicPeakHeightMemoryPrecision;
        }

        #region ToString

        public string MassToString(double mass)
        {
            var p = 0;
            if (DigitsAuto)
            {
                // Converts the configured accuracy to an absolute AMU value at this mass first, so
                // that GetPrecision always works in AMU whatever AccuracyUnit is.
                p = MSTolerance.GetPrecision(mass, GetAccuracy(mass), AccuracyUnit.AMU);
            }
            else
            {
                p = Digits;
            }
            // Math.Max stops a negative precision from building an invalid format such as "F-1".
            // With p = 4, 123.456789 gives "123.4568".
            return mass.ToString("F" + Math.Max(0, p));
        }

        public string MassToString(double mass, double amuAccuracy)
        {
            var p = 0;
            if (DigitsAuto)
            {
                // Same as the other overload, but the caller supplies the AMU accuracy instead of
                // it being derived from Accuracy and AccuracyUnit.
                p = MSTolerance.GetPrecision(mass, amuAccuracy, AccuracyUnit.AMU);
            }
            else
            {
                p = Digits;
            }
            return mass.ToString("F" + Math.Max(0, p));
        }

        public string DeltaMassToString(double mass, double delta)
        {
            var p = 0;
            if (DigitsAuto)
            {
                p = MSTolerance.GetPrecision(mass, GetAccuracy(mass), AccuracyUnit.AMU);
            }
            else
            {
                p = Digits;
            }
            // With Digits = 2 and DigitsAuto off, the delta is written as "F4", so 0.012345
            // becomes "0.0123".
            p += 2;     //delta mass resolution by 2 digits more
            return delta.ToString("F" + Math.Max(0, p));
        }

        public string ExcatMassToString(double mass)
        {
            return mass.ToString("F" + Math.Max(0, ExactDigits));
        }

        public string AccuracyToString(double accuracy)
        {
            return MSTolerance.AccuracyToString(accuracy, AccuracyUnit);
        }

        public string AccuracyToString(double accuracy, double mz, bool useUnit = true)
        {
            // Uses AccuracyUnit for the unit, unlike the overload below, which uses DeltaMassUnit.
            return MSTolerance.AccuracyToStringWithUnit(accuracy, mz, AccuracyUnit, useUnit);
        }

        public string DeltaMassToString(double accuracy, double mz, bool useUnit = true)
        {
            return MSTolerance.AccuracyToStringWithUnit(accuracy, mz, DeltaMassUnit, useUnit);
        }

        public string DeltaMassToString(double mass, double delta, double amuAccuracy)
        {
            var p = 0;
            if (DigitsAuto)
            {
                p = MSTolerance.GetPrecision(mass, amuAccuracy, AccuracyUnit.AMU);
            }
            else
            {
                p = Digits;
            }
            p += 2;
            return delta.ToString("F" + Math.Max(0, p));
        }

        #endregion

        public double GetAccuracy(double mass)
        {
            return MSTolerance.GetAccuracy(mass, Accuracy, AccuracyUnit);
        }

        /// <summary>
        /// Unlike MassToString, this passes AccuracyUnit rather than AMU, so the accuracy argument
        /// is read in the configured unit.
        /// </summary>
        public int GetPrecision(double accuracy)
        {
            if (DigitsAuto)
            {
                return MSTolerance.GetPrecision(accuracy, AccuracyUnit);
            }
            return Digits;
        }

        public string FormatAccuracy(string s)
        {
            var str = s;

            // Strings without ":tol}" are returned unchanged.
            if (s.IndexOf(":tol}") >= 0)
            {
                // The unit label chosen below is supplied as argument 0 to string.Format on this
                // rewritten string.
                var f = s.Replace("%tol}", ":s}");
                var p = "";
                switch (AccuracyUnit)
                {
                    // Unit and AMU share the label "Th".
                    case AccuracyUnit.Unit:
                    case AccuracyUnit.AMU:
                        p = "Th";
                        break;
                    case AccuracyUnit.MMU:
                        p = "mmu";
                        break;
                    case AccuracyUnit.ResPower:
                        p = "res. pow.";
                        break;
                    case AccuracyUnit.PPM:
                        p = "ppm";
                        break;
                    default:
                        p = "";
                        break;
                }

                str = string.Format(f, p);
            }

            return str;
        }

        public void SaveToStream(BinaryWriter writer)
        {
            // The record starts with an 8-byte length slot. It is written as 0 here and patched
            // once the field bytes are known.
            var start = writer.BaseStream.Position;
            var sz = (long)0;

            writer.Write(sz);

            writer.Write(Digits);
            writer.Write(DigitsAuto);
            writer.Write((byte)AccuracyUnit);
            writer.Write(Accuracy);
            writer.Write(UserDefinedAccuracy);
            writer.Write(ThresholdSpectra);
            writer.Write(ThresholdSpectraValue);
            writer.Write(IsoWidthThresholdValue);
            writer.Write(DefaultIsoWidth);
            writer.Write(TreeIsoWidth);
            writer.Write(ShowAccuracy);
            writer.Write(ShowResolution);

            // fin is the negative record size, header included. The 8-byte header plus the 50
            // field bytes give fin = -58.
            var fin = (int)(start - writer.BaseStream.Position);

            sz = -fin;
            // Seeking fin bytes back from the end lands on the length slot only if this record
            // ends the stream, so it must be the last thing written.
            var p = writer.Seek(fin, SeekOrigin.End);
            // Stores the total size, 58 in the example, which LoadFromStream adds to the start
            // position to find the record end.
            writer.Write(sz);

            // Moves forward over the remaining size minus the 8 header bytes just rewritten, which
            // leaves the writer at the end of the record.
            var c = writer.Seek(-fin - 8, SeekOrigin.Current);
        }

        public Boolean LoadFromStream(BinaryReader reader)
        {
            var ret = false;
            var error = false;

            var start = reader.BaseStream.Position;
            // The stored length counts its own 8 bytes, so start + sz is the end of the record.
            var sz = reader.ReadInt64();

            try
            {
                Digits = reader.ReadInt32();
                DigitsAuto = reader.ReadBoolean();
                // Reads the byte that SaveToStream wrote from the enum.
                AccuracyUnit = (AccuracyUnit)Enum.ToObject(typeof(AccuracyUnit), reader.ReadByte());
                Accuracy = reader.ReadDouble();
                UserDefinedAccuracy = reader.ReadBoolean();
                ThresholdSpectra = reader.ReadBoolean();
                ThresholdSpectraValue = reader.ReadDouble();
                IsoWidthThresholdValue = reader.ReadDouble();
                DefaultIsoWidth = reader.ReadDouble();
                TreeIsoWidth = reader.ReadDouble();
                ShowAccuracy = reader.ReadBoolean();
                ShowResolution = reader.ReadBoolean();

                // ExactDigits, DeltaMassUnit and the two MinIsotopicPeakHeight properties are not
                // in the record, so a successful load leaves them at their current values.
                var fin = start + sz;
                ret = true;

                // A size mismatch means the record layout differs from this reader. The values are
                // reset to defaults and the reader skips to the record end so later records stay
                // aligned.
                if (reader.BaseStream.Position != fin)
                {
                    SetDefault();
                    reader.BaseStream.Position = fin;
                    ret = false;
                }
            }
            catch (Exception ex)
            {
                // A failed read, for example a truncated stream, also resets to defaults and jumps
                // past the record by its stated length, then returns false.
                SetDefault();
                var fin = start + sz;
                reader.BaseStream.Position = fin;
                ret = false;
            }

            return ret;
        }

    }
}

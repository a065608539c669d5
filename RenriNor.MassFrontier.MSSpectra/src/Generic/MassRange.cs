/*
 * Represents a mass interval by two double bounds, treated as defined only when neither is NaN and
 * Min is strictly below Max. Membership tests, similarity checks and string output all consult
 * that definedness, while equality compares the raw bounds exactly. Ranges combine by union, and
 * persist as Min then Max, which loading reads back in the same order.
 */
using System;
using System.IO;

namespace RenriNor.MassFrontier.MSSpectra.Generic
{
    public struct MassRange
    {
        #region Constructors
        public MassRange(double min, double max)
            : this()
        {
            Min = min;
            Max = max;
        }
        #endregion

        #region Accessors
        public double Min { get; set; }
        public double Max { get; set; }
        /// <summary>
        /// Equal bounds, such as the default (0,0), count as undefined.
        /// </summary>
        public bool IsDefined { get { return !Double.IsNaN(Min) && !Double.IsNaN(Max) && (Min < Max); } }
        #endregion

        public void Clear()
        {
            Min = Max = Double.NaN;
        }

        /// <summary>
        /// Compares two mass ranges to see they are simmilar
        /// </summary>
        /// <param name="second">Second mass range</param>
        /// <param name="tolerance">Tolerance when comparing the boundaries</param>
        /// <returns>True when ranges are simmilar</returns>
        public bool Simmilar(MassRange second, double tolerance = 0.1)
        {
            if(IsDefined && second.IsDefined)
            {
                // Inclusive on both bounds: [100,200] and [100.05,199.95] are similar at tolerance
                // 0.1.
                if((Math.Abs(Min - second.Min) <= tolerance) && (Math.Abs(Max - second.Max) <= tolerance))
                    return true;

                return false;
            }

            // Reached when either range is undefined: true only if both are undefined.
            return IsDefined == second.IsDefined;
        }

        public override string ToString()
        {
            return IsDefined ? String.Format("[{0:F2}-{1:F2}]", Min, Max) : "{Empty}";
        }
        public override bool Equals(object obj)
        {
            if (obj is MassRange)
            {
                MassRange a = (MassRange)obj;
                // Exact comparison; since NaN never equals NaN, two cleared ranges are not equal
                // here.
                return (Min == a.Min) && (Max == a.Max);
            }
            else
                return false;
        }
        public bool InRange(double value)
        {
            return ((value >= Min) && (value <= Max)) && IsDefined;
        }

        public bool InRange(double value, double tolerance)
        {
            // Tolerance widens both ends: with Min 100, value 99.5 and tolerance 1, 100.5 >= 100
            // passes.
            return ((value + tolerance >= Min) && (value - tolerance <= Max)) && IsDefined;
        }
        public override int GetHashCode()
        {
            return Min.GetHashCode() ^ Max.GetHashCode();
        }
        public static MassRange Union(MassRange x, MassRange y)
        {
            // Math.Min and Math.Max return NaN if either input is NaN, so a union with a cleared
            // range is undefined.
            return new MassRange(Math.Min(x.Min, y.Min), Math.Max(x.Max, y.Max));
        }
        public static bool operator ==(MassRange x, MassRange y)
        {
            return x.Equals(y);
        }
        public static bool operator !=(MassRange x, MassRange y)
        {
            return !x.Equals(y);
        }
        public static MassRange operator +(MassRange x, MassRange y)
        {
            return Union(x, y);
        }

        #region Save & Load
        internal void SaveToStream100(BinaryWriter writer)
        {
            // Order must match LoadFromStream100.
            writer.Write(Min);
            writer.Write(Max);
        }
        internal static MassRange LoadFromStream100(BinaryReader reader)
        {
            MassRange ret = new MassRange();
            ret.Min = reader.ReadDouble();
            ret.Max = reader.ReadDouble();
            return ret;
        }
        #endregion
    }
}

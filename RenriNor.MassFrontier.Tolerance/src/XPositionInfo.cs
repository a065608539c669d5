/*
 * Describes an x position with an inclusive range [XMin, XMax] around it, measured in points. It
 * provides hit tests against a value or another position, exact field-wise equality, and a fixed
 * three-double binary layout of XPos, XMin, XMax.
 */
using System;

using System.IO;

namespace RenriNor.MassFrontier.Tolerance
{
    public struct XPositionInfo
    {
        //values in points
        public double XPos { get; set; }
        public double XMin { get; set; }
        public double XMax { get; set; }

        /// <summary>
        /// True when either position falls inside the other's range. Two ranges that overlap
        /// without containing either position give false, for example {pos 1, 0..2} and {pos 5,
        /// 1.5..6}.
        /// </summary>
        public bool Cross( XPositionInfo value )
        {
            if (value.XMin <= XPos && value.XMax >= XPos || XMin <= value.XPos && XMax >= value.XPos)
                return true;

            return false;
        }

        public bool Cross(double value)
        {
            // Both bounds are inclusive, so a value equal to XMin or XMax counts.
            if (XMin <= value && XMax >= value)
                return true;

            return false;
        }

        public void SaveToStream(BinaryWriter writer)
        {
            writer.Write(XPos);
            writer.Write(XMin);
            writer.Write(XMax);
        }

        /// <summary>
        /// Reads in the same order SaveToStream writes. On a struct this changes only the copy it
        /// is called on.
        /// </summary>
        public void LoadFromStream(BinaryReader reader)
        {
            XPos = reader.ReadDouble();
            XMin = reader.ReadDouble();
            XMax = reader.ReadDouble();
        }

        #region Object override

        public override bool Equals(object obj)
        {
            if (!(obj is XPositionInfo))
                return false;

            return Equals((XPositionInfo)obj);
        }

        public bool Equals(XPositionInfo obj)
        {
            // Uses exact double comparison, so values that differ by rounding are unequal.
            if (XPos == obj.XPos)
                if (XMax == obj.XMax)
                    if (XMin == obj.XMin)
                        return true;

            return false;
        }

        public override int GetHashCode()
        {
            // XOR of the three hashes keeps equal values giving equal hashes, but permuted fields
            // with the same values collide.
            return XPos.GetHashCode() ^ XMax.GetHashCode() ^ XMin.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("<{0}; ({1}); {2}>", XMin, XPos, XMax);
        }

        #endregion
    }
    public static class XPositionInfoExtensions
    {
        /// <summary>
        /// True for a set position with 0 &lt; XMin &lt;= XPos &lt;= XMax, the precursor rule of
        /// ShortMSSpectrum.Check.
        /// </summary>
        public static bool IsValidPosition(this XPositionInfo? position)
        {
            return position.HasValue && position.Value.XMin > 0.0 &&
                position.Value.XMin <= position.Value.XPos && position.Value.XPos <= position.Value.XMax;
        }
    }
}

// Stands in for the vendor's array helpers Nearest and MaxIndex, written from their callers in 016
// (ElementalCalculator) and 023 (CompoundListViewmodel).
using System;

namespace BrimerelValvovia.CommonCore.Element
{
    public static class ArrayExtensions
    {
        /// <summary>Index of the value closest to value, the first one on a tie; -1 for an empty or null array.</summary>
        public static int Nearest(this double[] values, double value)
        {
            var index = -1;
            for (var i = 0; values != null && i < values.Length; i++)
            {
                if (index < 0 || Math.Abs(values[i] - value) < Math.Abs(values[index] - value))
                {
                    index = i;
                }
            }
            return index;
        }

        /// <summary>Index of the largest value, the first one on a tie; -1 for an empty or null array.</summary>
        public static int MaxIndex(this double[] values)
        {
            var index = -1;
            for (var i = 0; values != null && i < values.Length; i++)
            {
                if (index < 0 || values[i] > values[index])
                {
                    index = i;
                }
            }
            return index;
        }
    }
}

// Stands in for the vendor's array helper Nearest, written from its caller in 016 (ElementalCalculator).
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
    }
}

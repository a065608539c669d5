// Stand-in for the vendor's array helper used on peak masses (016 ElementalCalculator).
using System;

namespace BrimerelValvovia.CommonCore.Data.Business
{
    public static class ArrayExtensions
    {
        /// <summary>Index of the value closest to the given one; -1 for a null or empty array.</summary>
        public static int Nearest(this double[] values, double value)
        {
            int best = -1;
            for (int i = 0; values != null && i < values.Length; i++)
            {
                if (best < 0 || Math.Abs(values[i] - value) < Math.Abs(values[best] - value))
                {
                    best = i;
                }
            }
            return best;
        }
    }
}

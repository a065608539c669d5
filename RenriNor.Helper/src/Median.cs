/*
 * Returns the median of the first len values, or of all values when len is out of range; zero
 * values give NaN.
 */
namespace RenriNor.Helper
{
    using System;
    using System.Collections.Generic;
    using System.Linq;


    public class Median : ICalculator1D
    {
        public double Process(IList<double> source, int len = -1)
        {
            int count = (len < 0 || len > source.Count) ? source.Count : len;

            if (count == 0)
                return double.NaN;

            double[] sorted = source.Take(count).ToArray();
            Array.Sort(sorted);

            int mid = count / 2;

            // Count 4 averages sorted[1] and sorted[2].
            return count % 2 == 1 ? sorted[mid] : (sorted[mid - 1] + sorted[mid]) / 2.0;
        }
    }
}

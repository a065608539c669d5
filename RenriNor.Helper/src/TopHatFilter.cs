/*
 * Takes a sliding minimum of the input over half-width MinLen, then a sliding maximum of that
 * result over half-width MaxLen, a morphological opening that removes narrow peaks. Positions too
 * near either end for a full window copy the nearest computed value. Inputs no longer than the
 * larger half-width return null.
 */
namespace RenriNor.Helper
{
    using System;
    using System.Collections.Generic;
    using System.Linq;


    public class TopHatFilter : IFilter1D
    {
        private readonly int MaxLen;
        private readonly int MinLen;

        public TopHatFilter(int maxLen, int minLen)
        {
            this.MaxLen = maxLen;
            this.MinLen = minLen;
        }

        private double MyMax(double[] x, int pos, int len)
        {
            int start = pos - len;
            double max = x[start];

            // Scans pos-len through pos+len, 2*len+1 points; pos 5, len 2 covers indices 3 to 7.
            for (int i = start + 1; i <= pos + len; i++)
                max = Math.Max(max, x[i]);

            return max;
        }

        private double MyMin(IList<double> x, int pos, int len)
        {
            int start = pos - len;
            double min = x[start];

            for (int i = start + 1; i <= pos + len; i++)
                min = Math.Min(min, x[i]);

            return min;
        }

        public double[] Process(IList<double> source)
        {
            int count = source.Count();
            double[] output = new double[count];

            for (int i = 0; i < count; i++)
                output[i] = 0.0;

            if (count <= Math.Max(MaxLen, MinLen))
                return null;

            double[] x = new double[count];
            int c;

            for (c = MinLen; c < count - MinLen; c++)
                x[c] = this.MyMin(source, c, this.MinLen);

            // With MinLen 2 and count 10, minima fill x[2..7], so x[0..1] copy x[2] and x[8..9]
            // copy x[7].
            for (c = 0; c < MinLen; c++)
                x[c] = x[MinLen];

            for (c = count - MinLen; c < count; c++)
                x[c] = x[count - MinLen - 1];

            for (c = MaxLen; c < count - MaxLen; c++)
                output[c] = this.MyMax(x, c, this.MaxLen);

            for (c = 0; c < MaxLen; c++)
                output[c] = output[MaxLen];

            for (c = count - MaxLen; c < count; c++)
                output[c] = output[count - MaxLen - 1];

            return output;
        }
    }
}

/*
 * Smooths a series with a fixed weighted window: FillPad extends the input by repeating its first
 * value FNL times and its last value FNR times, and ApplyCoeffs sets each output to the
 * FCN-weighted sum of the FNL+FNR+1 padded values around it. The constructor sizes FCN and calls
 * CalcCoefficients before any smoothing. Process returns a new array; DirectSmooth overwrites the
 * caller's array in place.
 */
namespace RenriNor.Helper
{
    using System.Collections.Generic;
    using System.Linq;


    public partial class SavGolSmooth : IFilter1D
    {
        private readonly int FNL;
        private readonly int FNR;
        private readonly int FM;
        private readonly int FLD;

        private double[] FCN;

        public SavGolSmooth(int NL, int NR, int M, int LD)
        {
            FNL = NL;
            FNR = NR;
            FM = M;
            FLD = LD;
            FCN = new double[FNL + FNR + 1];
            this.CalcCoefficients();
        }

        private double[] FillPad(int np, IList<double> x)
        {
            double[] pad = new double[FNL + np + FNR];

            for (int i = 0; i <= FNL - 1; i++)
            {
                pad[i] = x[0];
            }

            for (int i = FNL; i <= np + FNL - 1; i++)
            {
                pad[i] = x[i - FNL];
            }

            for (int i = np + FNL; i <= FNL + np + FNR - 1; i++)
            {
                pad[i] = x[np - 1];
            }

            return pad;
        }

        private void ApplyCoeffs(int np, double[] pad, ref double[] x)
        {
            for (int j = 0; j < np; j++)
            {
                x[j] = 0.0;

                // With FNL=FNR=2, j=0 reads pad[0..4] = x0,x0,x0,x1,x2.
                for (int k = 0; k <= this.FNL + this.FNR; k++)
                    x[j] += this.FCN[k] * pad[j + k];
            }
        }

        public double[] Process(IList<double> source)
        {
            int count = source.Count();
            double[] pad = this.FillPad(count, source);

            double[] x = new double[count];

            this.ApplyCoeffs(count, pad, ref x);

            return x;
        }

        public void DirectSmooth(ref double[] source)
        {
            int count = source.Count();
            double[] pad = this.FillPad(count, source);

            // Overwriting source works because ApplyCoeffs reads only from the separate pad copy.
            this.ApplyCoeffs(count, pad, ref source);
        }
    }
}

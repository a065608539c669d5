using System;

namespace RenriNor.Helper
{
    public partial class SavGolSmooth
    {
        /// <summary>
        /// Savitzky-Golay coefficients for NL samples left, NR right, polynomial order M and
        /// derivative LD; FCN[k] weights the sample at offset k - NL.
        /// </summary>
        private void CalcCoefficients()
        {
            int n = FM + 1;
            var a = new double[n, n + 1];
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    double sum = 0.0;
                    for (int k = -FNL; k <= FNR; k++)
                        sum += Math.Pow(k, i + j);
                    a[i, j] = sum;
                }
                a[i, n] = i == FLD ? 1.0 : 0.0;
            }

            for (int c = 0; c < n; c++)
            {
                int p = c;
                for (int r = c + 1; r < n; r++)
                    if (Math.Abs(a[r, c]) > Math.Abs(a[p, c])) p = r;
                for (int j = c; j <= n; j++)
                {
                    double t = a[c, j]; a[c, j] = a[p, j]; a[p, j] = t;
                }
                for (int r = 0; r < n; r++)
                {
                    if (r == c) continue;
                    double f = a[r, c] / a[c, c];
                    for (int j = c; j <= n; j++)
                        a[r, j] -= f * a[c, j];
                }
            }

            for (int k = -FNL; k <= FNR; k++)
            {
                double sum = 0.0;
                for (int m = 0; m < n; m++)
                    sum += a[m, n] / a[m, m] * Math.Pow(k, m);
                FCN[k + FNL] = sum;
            }
        }
    }
}

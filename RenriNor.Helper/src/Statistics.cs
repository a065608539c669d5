/*
 * Numeric helpers for interpolation, medians, rank and product-moment correlation, normal and
 * Student t quantiles, smoothing and least-squares regression, all static with no shared state, so
 * calls can come in any order. The two WSpearman overloads share one pipeline: a heapsort that
 * reorders companion arrays along with a key array, then CRank, which turns a sorted array into
 * 1-based ranks with averaged ties. TStudent uses FInv for a normal quantile, and FInv refines its
 * starting guess with the tail probability and density from Norm. The outlier-aware regression
 * overloads call the plain regressions once on all points, once per left-out point, and once more
 * on the kept points.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenriNor.Helper
{
    /// <summary>
    /// Holds no fields; LinearSmooth, the sort helpers and CRank write back into the arrays passed
    /// in, and the outlier overloads refill the outliers list they receive.
    /// </summary>
    public static class Statistics
    {
        /// <summary>
        /// Evaluates at x the cubic Lagrange polynomial through the four points; each term is yk
        /// times a basis product that is 1 at xk and 0 at the other three nodes. An x outside the
        /// nodes extrapolates. Two equal node x values give a zero denominator and a non-finite
        /// result rather than an exception.
        /// </summary>
        public static double Lagrange4(double x, double x1, double y1, double x2, double y2, double x3, double y3, double x4, double y4)
        {
            return y1 * (x - x2) * (x - x3) * (x - x4) / ((x1 - x2) * (x1 - x3) * (x1 - x4)) + y2 * (x - x1) * (x - x3) * (x - x4) / ((x2 - x1) * (x2 - x3) * (x2 - x4)) + y3 * (x - x1) * (x - x2) * (x - x4) / ((x3 - x1) * (x3 - x2) * (x3 - x4)) + y4 * (x - x1) * (x - x2) * (x - x3) / ((x4 - x1) * (x4 - x2) * (x4 - x3));
        }
        /// <summary>
        /// Straight line through (x1,y1) and (x2,y2) evaluated at x, extrapolating outside the
        /// interval; x1=0, y1=10, x2=2, y2=20 and x=1 give 10 + 1·10/2 = 15. Equal x1 and x2 divide
        /// by zero.
        /// </summary>
        public static double Lagrange2(double x, double x1, double y1, double x2, double y2)
        {
            return y1 + (x - x1) * (y2 - y1) / (x2 - x1);
        }
        /// <summary>
        /// Median of the first len values of source, or of all values when len is -1; a len larger
        /// than the count is capped. Source is enumerated twice, once to count and once to read, so
        /// both passes need to yield the same items.
        /// </summary>
        public static double Median(IEnumerable<double> source, int len = -1)
        {
            int largeur = len == -1 ? source.Count() : Math.Min(len, source.Count());
            // An empty selection returns 0.0 instead of throwing.
            if (largeur == 0) return 0.0;
            if (largeur == 1) return source.First();
            var item = new double[largeur];

            var i = 0;
            foreach (var d in source)
            {
                // Copying stops after largeur items, so only a prefix of source takes part.
                if (i >= largeur) break;
                item[i++] = d;
            }

            //Algorithmus:
            //https://de.wikipedia.org/wiki/Quantil#cite_note-1
            Array.Sort(item);
            // An odd count takes the middle element, an even count averages the two middle ones:
            // {3,1,2} sorts to {1,2,3} and m=1 gives 2; {4,1,3,2} sorts to {1,2,3,4} and m=2 gives
            // (2+3)/2 = 2.5.
            var m = largeur / 2;
            if (largeur % 2 == 1) return item[m];
            return (item[m - 1] + item[m]) / 2.0;
        }

        /// <summary>
        /// Rank correlation of x and y in which each pair is weighted by the product of its x rank
        /// and y rank, so pairs with high ranks count more. Unequal lengths give 0, a single pair
        /// gives 1, and a zero weighted variance of either rank set also gives 0. The inputs are
        /// copied first, so x and y stay untouched.
        /// </summary>
        public static double WSpearman(double[] x, double[] y)
        {
            //Korrelation zweier Vektoren

            //Korrelationsanalyse: http://de.wikipedia.org/wiki/Korrelationsanalyse
            if (x.Length == 0 && y.Length == 0) return 0.0;
            if (x.Length != y.Length) return 0.0;
            if (x.Length == 1) return 1.0;

            var len = x.Length;
            var xs = new double[len];
            var ys = new double[len];

            for (var i = 0; i < len; i += 1)
            {
                xs[i] = x[i];
                ys[i] = y[i];
            }
            // Sorting by x while carrying y keeps pairs aligned; CRank then turns the sorted x
            // values into ranks. The second sort orders by y and carries the x ranks, so
            // afterwards xs[i] and ys[i] are still the two ranks of one original pair, only in y
            // order.
            Sort2(ref xs, ref ys);
            CRank(ref xs);
            Sort2(ref ys, ref xs);
            CRank(ref ys);

            var vx = 0.0;
            var vy = 0.0;
            var w = 0.0;
            var p2 = 0.0;
            var p3 = 0.0;
            var p4 = 0.0;
            var p5 = 0.0;
            var z = 0.0;

            for (var i = 0; i < len; i += 1)
            {
                // The weight is the product of the two ranks; w, p2 and p5 all collect the same
                // weight total, and vx, vy become weighted mean ranks. Example: x={1,2,3},
                // y={10,20,30} give ranks {1,2,3} on both sides, weights 1, 4, 9 summing to 14,
                // and vx = vy = (1+8+27)/14 ≈ 2.571.
                var z1 = xs[i] * ys[i];
                w += z1;
                p2 += z1;
                p5 += z1;
                vx += z1 * xs[i];
                vy += z1 * ys[i];
            }

            vx = vx / w;
            vy = vy / p2;

            for (var i = 0; i < len; i += 1)
            {
                var z1 = xs[i] * ys[i];
                // Weighted variances of the two rank sets (p3, p4) and their weighted covariance
                // z, each divided by the weight total below.
                p3 += z1 * (xs[i] - vx) * (xs[i] - vx);
                p4 += z1 * (ys[i] - vy) * (ys[i] - vy);
                z += z1 * (xs[i] - vx) * (ys[i] - vy);
            }

            p3 = p3 / w;
            p4 = p4 / p2;
            z = z / p5;

            // Covariance over the root of the variance product; any exactly linear rank relation
            // gives ±1, e.g. y={3,2,1} against x={1,2,3} has weights 3, 4, 3, means 2, p3 = p4 =
            // 0.6, z = −0.6 and a result of −1.
            return (p3 * p4 == 0.0) ? 0.0 : z / Math.Sqrt(p3 * p4);
        }
        /// <summary>
        /// Same weighted rank correlation, but each pair's weight is the square of wx[i] + wy[i]
        /// instead of a rank product. wx and wy are indexed up to x.Length, so they need at least
        /// that many entries, and Sort4 keeps them with their pairs through both sorts.
        /// </summary>
        public static double WSpearman(double[] x, double[] y, double[] wx, double[] wy)
        {
            //Korrelation zweier Vektoren, basierend auf der
            //Korrelation der Ränge und dem Gewicht der Datenpunkte
            //Korrelationsanalyse: http://de.wikipedia.org/wiki/Korrelationsanalyse
            if (x.Length == 0 && y.Length == 0) return 0.0;
            if (x.Length != y.Length) return 0.0;
            if (x.Length == 1) return 1.0;

            var len = x.Length;
            var xs = new double[len];
            var ys = new double[len];
            var wxs = new double[len];
            var wys = new double[len];

            for (var i = 0; i < len; i += 1)
            {
                xs[i] = x[i];
                ys[i] = y[i];
                wxs[i] = wx[i];
                wys[i] = wy[i];
            }
            Sort4(ref xs, ref ys, ref wxs, ref wys);
            CRank(ref xs);
            Sort4(ref ys, ref xs, ref wxs, ref wys);
            CRank(ref ys);

            var vx = 0.0;
            var vy = 0.0;
            var wxp = 0.0;
            var wyp = 0.0;
            var w = 0.0;
            var p3 = 0.0;
            var p4 = 0.0;
            var z = 0.0;

            for (var i = 0; i < len; i += 1)
            {
                // Example: wx[i]=1 and wy[i]=2 give a weight of 9; the same weight for every pair
                // reduces the result to an ordinary Spearman correlation on averaged ranks.
                var z1 = (wxs[i] + wys[i]) * (wxs[i] + wys[i]);
                wxp += z1;
                wyp += z1;
                w += z1;
                vx += z1 * xs[i];
                vy += z1 * ys[i];
            }

            vx = vx / wxp;
            vy = vy / wyp;

            for (var i = 0; i < len; i += 1)
            {
                var z1 = (wxs[i] + wys[i]) * (wxs[i] + wys[i]);
                p3 += z1 * (xs[i] - vx) * (xs[i] - vx);
                p4 += z1 * (ys[i] - vy) * (ys[i] - vy);
                z += z1 * (xs[i] - vx) * (ys[i] - vy);
            }

            // wxp, wyp and w hold the same weight sum, so the three divisions share one
            // denominator; all-zero weights make the means and the result NaN.
            p3 /= wxp;
            p4 /= wyp;
            z /= w;

            return (p3 * p4 == 0.0) ? 0.0 : z / Math.Sqrt(p3 * p4);
        }
        /// <summary>
        /// Smooths x in place with a moving least-squares line: for each inner index i a line is
        /// fitted to the 2·halfLen+1 values centred on i, and x[i] becomes that line's rounded
        /// value at i. The first halfLen+1 and last halfLen outputs reuse the lines of the first
        /// and last full windows, so the ends are extrapolated rather than fitted on shorter
        /// windows. x must hold at least 2·halfLen+1 values, or the first loop reads past its end.
        /// </summary>
        public static void LinearSmooth(int[] x, int halfLen)
        {
            int i, j, k, len, j2;
            double a1, a2, a3, a4;
            len = x.Count();
            // j2 is the window width; a1..a4 hold Σi, Σx[i], Σi² and Σi·x[i] over the current
            // window, the sums a straight-line fit needs.
            j2 = (1 + (halfLen << 1));
            a1 = 0;
            a2 = 0;
            a3 = 0;
            a4 = 0;
            // Results go to a separate buffer because the sliding sums still need the unsmoothed x
            // values while the window moves; they are copied back at the end.
            var y = new int[len];

            //Anfang
            for (i = 0; i <= j2 - 1; i++)
            {
                a1 += i;
                a2 += x[i];
                a3 += i * i;
                a4 += i * x[i];
            }
            // Normal-equation solution for intercept a and slope h of the line in absolute index
            // units. Example: halfLen=1 and x starting {1,3,2} give a1=3, a2=6, a3=5, a4=7, d=6,
            // a=(30−21)/6=1.5 and h=(21−18)/6=0.5, so y[0]=Math.Round(1.5)=2 under to-even
            // rounding and y[1]=2.
            var d = (j2 * a3 - a1 * a1);
            var a = (a3 * a2 - a1 * a4) / d;
            var h = (j2 * a4 - a1 * a2) / d;

            for (i = 0; i <= halfLen; i++)
            {
                y[i] = (int)Math.Round(a + h * i);
            }

            //bis
            for (i = halfLen + 1; i <= len - halfLen - 1; i++)
            {
                // Sliding one step drops index j and adds index k, updating the four sums in
                // constant time instead of re-summing; the window then spans i−halfLen to
                // i+halfLen.
                j = i - halfLen - 1;
                k = i + halfLen;
                a1 += -j + k;
                a2 += -x[j] + x[k];
                a3 += -j * j + k * k;
                a4 += -j * x[j] + k * x[k];

                d = (j2 * a3 - a1 * a1);
                a = (a3 * a2 - a1 * a4) / d;
                h = (j2 * a4 - a1 * a2) / d;
                y[i] = (int)Math.Round(a + h * i);
            }

            //Ende
            for (i = len - halfLen; i <= len - 1; i++)
            {
                y[i] = (int)Math.Round(a + h * i);
            }

            //Kopieren
            for (i = 0; i < len; i++)
            {
                x[i] = y[i];
            }

        }
        /// <summary>
        /// Computes the standard normal density at X into G and a tail probability into F: with
        /// Kind true F is P(Z &gt; X), with Kind false P(Z ≤ X). X = 0 gives F = 0.5 and leaves G
        /// at its starting value, the density at zero.
        /// </summary>
        public static void Norm(double X, bool Kind, out double F, out double G)
        {
            G = 0.398942280401433;
            if (X == 0.0)
            {
                F = 0.5;
                return;
            }

            // SpW is true when the wanted probability is the smaller tail beyond |X|, i.e. the
            // upper tail of a positive X or the lower tail of a negative one.
            var SpW = X > 0.0;
            SpW = Kind ? SpW : !SpW;
            var DQa = Math.Abs(X);

            var Xu = X * X;
            G = G * Math.Exp(-0.5 * Xu);

            var Temp = G / DQa;
            // If the density over |X| underflows to zero, X is so far out that the small tail is
            // returned as 0 and the large one as 1.
            if (Temp <= 0.0)
            {
                F = SpW ? 0.0 : 1.0;
                return;
            }

            // A power series is used near zero and a continued fraction further out; the switch is
            // at |X| of 2.32 for the small tail and 3.5 for the large one.
            Temp = SpW ? 2.32 : 3.5;
            double x;
            if (DQa - Temp <= 0.0)
            {
                // Series for the area between 0 and |X|, with terms G·|X|·X^(2k)/(3·5·…·(2k+1)),
                // summed until a term no longer raises F in floating point, then turned into the
                // requested tail around 0.5.
                x = G * DQa;
                F = x;
                var D2 = x;
                Temp = 3.0;
                do
                {
                    x = x * Xu / Temp;
                    F += x;
                    if (!(F - D2 > 0.0)) break;
                    D2 = F;
                    Temp += 2.0;
                } while (true);
                if (SpW)
                {
                    F = 0.5 - F;
                }
                else
                {
                    F += 0.5;
                }
            }
            else
            {
                // Continued fraction for the small tail beyond |X|, evaluated through convergents
                // N1/D1 built by three-term recurrences; Temp and F start as the first two
                // convergents.
                double N0, D0, N1, D1, A2, B2, C2, Prev;
                B2 = 2.0;
                C2 = 0.0;
                A2 = Xu + 3.0;
                N0 = G;
                D0 = DQa;

                N1 = (A2 - 1.0) * G;
                D1 = A2 * DQa;

                Temp = N0 / D0;
                F = N1 / D1;

                if (!SpW)
                {
                    Temp = 1 - Temp;
                    F = 1 - F;
                }

                do
                {
                    A2 += 4.0;
                    B2 -= 8.0;
                    C2 = B2 + C2;
                    Prev = C2 * N0 + A2 * N1;
                    N0 = N1;
                    N1 = Prev;
                    Prev = C2 * D0 + A2 * D1;
                    D0 = D1;
                    D1 = Prev;
                    // Numerators and denominators are scaled by the same factor once D1 passes
                    // 1e100, which stops the recurrence from overflowing without changing N1/D1.
                    if (D1 > 1e100)
                    {
                        D0 *= 1.0 / 1e100;
                        D1 *= 1.0 / 1e100;
                        N0 *= 1.0 / 1e100;
                        N1 *= 1.0 / 1e100;
                    }
                    // Prev, Temp and F hold the last three approximations; the loop ends only when
                    // all three are equal, that is when the fraction no longer changes in double
                    // precision.
                    Prev = Temp;
                    Temp = F;
                    F = N1 / D1;
                    if (!SpW)
                    {
                        F = 1 - F;
                    }
                }
                while (Temp != F || Prev != F);
            }
        }
        /// <summary>
        /// Returns the standard normal value whose upper-tail probability is alpha, positive for
        /// alpha up to 0.5 and negative above; alpha 0.025 gives about 1.96. Alpha within 1e-6 of 0
        /// or 1 returns 0 instead of a large magnitude.
        /// </summary>
        public static double FInv(double alpha)
        {
            const double Eps = 1e-6;
            double T, Z, Q, Ret_Val;
            Ret_Val = 1.0;
            if (alpha <= Eps || alpha >= 1.0 - Eps)
            {
                return 0.0;
            }

            Q = alpha;
            // Works on the smaller tail Q and restores the sign at the end by symmetry.
            if (Q > 0.5)
            {
                Q = 1.0 - Q;
            }

            T = System.Math.Sqrt(-2.0 * Math.Log(Q));
            // A rational approximation in T = sqrt(−2·ln Q) gives a starting quantile; for Q =
            // 0.025, T is about 2.716 before the subtraction.
            T = T - (((0.010328 * T + 0.802853) * T) + 2.515517) / (((0.001308 * T + 0.189269) * T + 1.432788) * T + 1.0);
            double F, DF;
            Statistics.Norm(T, true, out F, out DF);
            // One correction step: Z is the tail error at T over the density from Norm, which
            // alone would be a Newton step, and the polynomial in Z and T adds higher-order terms
            // to it.
            Z = (F - Q) / DF;
            Ret_Val = (((((0.75 * T * T + 0.875) * Z + T) * T + 0.5) * Z / 3.0 + 0.5 * T) * Z + 1.0) * Z + T;
            if (alpha <= 0.5)
            {
                return Ret_Val;
            }
            else
            {
                return -Ret_Val;
            }
        }
        /// <summary>
        /// Two-sided critical value of Student's t with n degrees of freedom, the t for which P(|T|
        /// &gt; t) = alpha. n below 1 or alpha within 1e-10 of 0 or 1 returns 0.
        /// </summary>
        public static double TStudent(double alpha, int n)
        {
            const double eps = 1e-10;
            if (n < 1 || alpha <= eps || alpha >= 1 - eps)
            {
                return 0;
            }
            else if (n == 1)
            {
                // One degree of freedom has the closed form cot(π·alpha/2); alpha = 0.05 gives
                // about 12.706.
                var q = 3.1415926535898 * alpha * 0.5;
                return Math.Cos(q) / Math.Sin(q);
            }
            else if (n == 2)
            {
                // Two degrees of freedom also have a closed form; alpha = 0.05 gives
                // sqrt(2/(0.05·1.95) − 2) = sqrt(18.51) ≈ 4.303.
                return Math.Sqrt(2 / (alpha * (2 - alpha)) - 2);
            }

            double b, Xx, a, c, nf;
            nf = n;
            // For n of 3 or more, a, b, c and Xx are expansion coefficients computed from n, and X
            // = c·alpha yields a first estimate p.
            a = 1 / (nf - 0.5);
            b = 48 / (a * a);
            Xx = ((20700 * a / b - 98) * a - 16) * a + 96.36;
            c = ((94.5 / (b + Xx) - 3) / b + 1) * Math.Sqrt(1.5707963268 * a) * nf;
            var X = c * alpha;

            var p = Math.Pow(X, 2.0 / nf);
            // A small p is handled by a direct expansion in p and returns without a normal
            // quantile.
            if (p <= a + 0.05)
            {
                p = ((1.0 / (((nf + 6.0) / (nf * p) - 0.089 * c - 0.822) * (nf + 2.0) * 3.0) + 0.5 / (nf + 4.0)) * p - 1.0) * (nf + 1.0) / (nf + 2.0) + 1.0 / p;
                return Math.Sqrt(nf * p);
            }

            // Otherwise the normal quantile for alpha/2 is the starting point and is corrected by
            // a polynomial in it that depends on n; n below 5 gets an extra adjustment of Xx.
            var P1 = 0.5 * alpha;
            double Y = Statistics.FInv(P1);
            double Z = Y * Y;
            if (n < 5)
            {
                Xx += 0.3 * (nf - 4.5) * (Y + 0.6);
            }
            Xx = (((0.05 * c * Y - 5) * Y - 7) * Y - 2) * Y + b + Xx;
            Z = (((((0.4 * Z + 6.3) * Z + 36) * Z + 94.5) / Xx - Z - 3) / b + 1) * Y;
            Z = a * Z * Z;
            // 0.5·Z²+Z is the start of the series for exp(Z)−1, used for small Z where subtracting
            // 1 from exp(Z) would lose digits.
            if (Z <= 0.002)
            {
                Z = 0.5 * Z * Z + Z;
            }
            else
            {
                Z = Math.Exp(Z) - 1;
            }
            return Math.Sqrt(nf * Z);
        }
        /// <summary>
        /// Heapsort on 1-based positions (hence every −1), ordering ra ascending and repeating each
        /// move of ra on rb so pairs stay together; arrays shorter than 2 are left alone. It is not
        /// stable, which is harmless for CRank because equal keys get one shared rank.
        /// </summary>
        private static void Sort2(ref double[] ra, ref double[] rb)
        {
            var rra = 0.0;
            var rrb = 0.0;

            var n = ra.Length;
            if (n < 2) return;
            var l = 1 + n / 2;
            var ir = n;

            while (true)
            {
                // While l > 1 the heap is built by sifting down the element at l; after that the
                // root, the largest value, is swapped to position ir and the heap shrinks by one
                // until only the root remains.
                if (l > 1)
                {
                    l -= 1;
                    rra = ra[l - 1];
                    rrb = rb[l - 1];
                }
                else
                {
                    rra = ra[ir - 1];
                    rrb = rb[ir - 1];
                    ra[ir - 1] = ra[1 - 1];
                    rb[ir - 1] = rb[1 - 1];
                    ir -= 1;
                    if (ir == 1)
                    {
                        ra[1 - 1] = rra;
                        rb[1 - 1] = rrb;
                        return;
                    }
                }

                var i = l;
                var j = l + l;

                // Sift-down: the held value rra, with rrb, moves down past the larger child each
                // step until it is no smaller than both children; setting j past ir ends the loop.
                while (j <= ir)
                {
                    if (j < ir && ra[j - 1] < ra[j])
                    {
                        j += 1;
                    }
                    if (rra < ra[j - 1])
                    {
                        ra[i - 1] = ra[j - 1];
                        rb[i - 1] = rb[j - 1];
                        i = j;
                        j += j;
                    }
                    else
                    {
                        j = ir + 1;
                    }
                }

                ra[i - 1] = rra;
                rb[i - 1] = rrb;
            }
        }
        /// <summary>
        /// Same heapsort as Sort2, keyed on ra and carrying three companion arrays, which must be
        /// at least as long as ra.
        /// </summary>
        static private void Sort4(ref double[] ra, ref double[] rb, ref double[] rc, ref double[] rd)
        {
            var rra = 0.0;
            var rrb = 0.0;
            var rrc = 0.0;
            var rrd = 0.0;

            var n = ra.Count();
            if (n < 2) return;
            var l = 1 + n / 2;
            var ir = n;

            while (true)
            {
                if (l > 1)
                {
                    l = l - 1;
                    rra = ra[l - 1];
                    rrb = rb[l - 1];
                    rrc = rc[l - 1];
                    rrd = rd[l - 1];
                }
                else
                {
                    rra = ra[ir - 1];
                    rrb = rb[ir - 1];
                    rrc = rc[ir - 1];
                    rrd = rd[ir - 1];
                    ra[ir - 1] = ra[1 - 1];
                    rb[ir - 1] = rb[1 - 1];
                    rc[ir - 1] = rc[1 - 1];
                    rd[ir - 1] = rd[1 - 1];
                    ir -= 1;
                    if (ir == 1)
                    {
                        ra[1 - 1] = rra;
                        rb[1 - 1] = rrb;
                        rc[1 - 1] = rrc;
                        rd[1 - 1] = rrd;
                        return;
                    }
                }

                var i = l;
                var j = l + l;

                while (j <= ir)
                {
                    if (j < ir && ra[j - 1] < ra[j])
                    {
                        j += 1;
                    }
                    if (rra < ra[j - 1])
                    {
                        ra[i - 1] = ra[j - 1];
                        rb[i - 1] = rb[j - 1];
                        rc[i - 1] = rc[j - 1];
                        rd[i - 1] = rd[j - 1];
                        i = j;
                        j += j;
                    }
                    else
                    {
                        j = ir + 1;
                    }
                }
                ra[i - 1] = rra;
                rb[i - 1] = rrb;
                rc[i - 1] = rrc;
                rd[i - 1] = rrd;
            }
        }
        /// <summary>
        /// Replaces the values of an ascending array by 1-based ranks, giving each run of equal
        /// values the mean of the positions it covers. Example: {5,7,7,9} becomes {1,2.5,2.5,4},
        /// since the 7s cover positions 2 and 3 and rank = 0.5·(2+4−1) = 2.5. The array must
        /// already be sorted, as Sort2 and Sort4 leave it; otherwise equal values that are not
        /// adjacent get different ranks.
        /// </summary>
        private static void CRank(ref double[] W)
        {
            var n = W.Length;
            var i = 1;
            while (i < n)
            {
                // i is the 1-based position of W[i−1]; a value that differs from its successor is
                // not part of a run and gets its own position as rank.
                if (W[i] != W[i - 1])
                {
                    W[i - 1] = i;
                    i += 1;
                }
                else
                {
                    int j;
                    // j stops one past the run of values equal to W[i−1], so the run covers
                    // positions i to j−1.
                    for (j = i + 1; j <= n; j++)
                    {
                        if (W[j - 1] != W[i - 1]) break;
                    }
                    var rank = 0.5 * (i + j - 1);
                    for (var k = i; k < j; k++)
                    {
                        W[k - 1] = rank;
                    }
                    i = j;
                }
            }
            // An element is only ranked when its successor is compared, so a final unique element
            // is ranked here; when a run of ties reached the end, i is n+1 and this is skipped.
            if (i == n) W[n - 1] = n;
        }

        /// <summary>
        /// Math.Round rounds midpoints to the even neighbour by default, so Round(2.5, 0) is 2 and
        /// Round(3.5, 0) is 4.
        /// </summary>
        public static double Round(double value, int digits)
        {
            return Math.Round(value, digits);
        }

        /// <summary>
        /// Pearson correlation of the common length of x and y; 0 when fewer than two pairs or a
        /// variance is zero.
        /// </summary>
        public static double Correlation(double[] x, double[] y)
        {
            // Only the first n pairs are used. Example: x={1,2,3}, y={2,4,7} give means 2 and
            // 13/3, sxy = 5, sxx = 2, syy ≈ 12.667 and a result of 5/√25.33 ≈ 0.993.
            int n = Math.Min(x.Length, y.Length);
            if (n < 2) return 0.0;
            double mx = 0.0, my = 0.0;
            for (int i = 0; i < n; i++) { mx += x[i]; my += y[i]; }
            mx /= n;
            my /= n;
            double sxy = 0.0, sxx = 0.0, syy = 0.0;
            for (int i = 0; i < n; i++)
            {
                sxy += (x[i] - mx) * (y[i] - my);
                sxx += (x[i] - mx) * (x[i] - mx);
                syy += (y[i] - my) * (y[i] - my);
            }
            return sxx == 0.0 || syy == 0.0 ? 0.0 : sxy / Math.Sqrt(sxx * syy);
        }

        /// <summary>
        /// Least squares linear regression for y=a+bx
        /// </summary>
        public static void SimpleLinearRegression(IEnumerable<double> vectorX, IEnumerable<double> vectorY, out double a, out double b, out double sa2, out double sb2, out double r)
        {
            // Vector length
            var n = 0;
            // Summe xi
            var avgY = 0.0;
            // Quadratische Summe yi*yi
            var sqrY = 0.0;
            // Summe yi
            var sqrX = 0.0;
            // Summe xi*yi
            var cov = 0.0;
            // Quadratische Summe xi*xi
            var se = 0.0;

            // Zip stops at the shorter input. Going by the code, avgY sums x, sqrX sums y, sqrY
            // sums y², se sums x² and cov sums x·y.
            foreach (var d in vectorX.Zip(vectorY, (x, y) => new { x, y }))
            {
                n += 1;
                avgY += d.x;
                sqrY += d.y * d.y;
                sqrX += d.y;
                se += d.x * d.x;
                cov += d.y * d.x;
            }

            // With exactly two pairs n·(n−2) below is zero, so s, sa2 and sb2 are not finite.
            if (n < 2)
            {
                throw new ArgumentException("Dimension of data set have to be 2 or more.");
            }

            // y=b*x+a: 
            b = (n * cov - avgY * sqrX) / (n * se - avgY * avgY);
            // Example: x={0,1,2}, y={1,3,5} give Σx=3, Σy=9, Σx²=5, Σxy=13, so b=(39−27)/(15−9)=2
            // and a=(9−2·3)/3=1; all x equal makes n·Σx²−(Σx)² zero.
            a = (sqrX - b * avgY) / n;

            // Reststandardabweichung
            var s = (n * sqrY - sqrX * sqrX - b * b * (n * se - avgY * avgY)) / (n * (n - 2));

            // --> Errechnen der Varianzen (Quadrat der Standardabweichung) des Anstiegs b und des Y-Achsenabschnitts a
            sb2 = (n * s) / (n * se - avgY * avgY);
            // s is the residual sum of squares over n−2; sb2 = s/Σ(x−x̄)² and sa2 = sb2·Σx²/n are
            // the squared standard errors of slope and intercept.
            sa2 = (sb2 * se) / n;

            // Produkt-Moment-Korrelationskoeffizient r nach Pearson: Sxy / Sx * Sy
            r = (n * cov - avgY * sqrX) / Math.Sqrt((n * se - avgY * avgY) *
                                                              (n * sqrY - sqrX * sqrX));
        }

        /// <summary>
        /// Least squares polynomial (2° order) regression for y=a+bx+cx2
        /// </summary>
        public static void SimpleParabolicRegression(IEnumerable<double> vectorX, IEnumerable<double> vectorY, out double a, out double b, out double c, out double r)
        {
            //Einfache polynomische 2. Ordnung

            //Anzahl
            var n = 0;
            //Technische Summe S(1xi) 
            var txi = 0.0;
            //Technische Summe S(2xi) 
            var t2xi = 0.0;
            //Technische Summe S(3xi) 
            var t3xi = 0.0;
            //Technische Summe S(4xi) 
            var t4xi = 0.0;
            //Technische Summe S(1yi) 
            var tyi = 0.0;
            //Technische Summe S(1xiyi)
            var txiyi = 0.0;
            //Technische Summe S(2xiyi)
            var t2xiyi = 0.0;

            // Accumulates the power sums of x up to x⁴ and of y, x·y and x²·y that form the 3×3
            // normal equations solved below by Cramer's rule; Zip stops at the shorter input.
            foreach (var d in vectorX.Zip(vectorY, (x, y) => new { x, y }))
            {
                n += 1;
                txi += d.x;
                t2xi += d.x * d.x;
                t3xi += d.x * d.x * d.x;
                t4xi += d.x * d.x * d.x * d.x;
                tyi += d.y;
                txiyi += d.x * d.y;
                t2xiyi += d.x * d.x * d.y;
            }

            // Three or more points with fewer than three distinct x values make the system
            // singular, so d4 is zero or near zero and the coefficients are unusable.
            if (n < 3)
            {
                throw new ArgumentException("Dimension of data set have to be 3 or more.");
            }

            //Det(C)
            var d4 = t4xi * (t2xi * n - txi * txi) - t3xi * (t3xi * n - txi * t2xi) + t2xi * (t3xi * txi - t2xi * t2xi);

            //c = Det(C0)/Det(C)
            c = (t2xiyi * (t2xi * n - txi * txi) - txiyi * (t3xi * n - txi * t2xi) + tyi * (t3xi * txi - t2xi * t2xi)) / d4;
            //b = Det(C1)/Det(C)
            b = (t4xi * (txiyi * n - tyi * txi) - t3xi * (t2xiyi * n - tyi * t2xi) + t2xi * (t2xiyi * txi - txiyi * t2xi)) / d4;
            //a = Det(C2)/Det(C)
            a = (t4xi * (t2xi * tyi - txi * txiyi) - t3xi * (t3xi * tyi - txi * t2xiyi) + t2xi * (t3xi * txiyi - t2xi * t2xiyi)) / d4;

            //Residuenquadratsumme
            var y0 = 0.0;
            //Gesamtquadratsumme
            var sr = 0.0;
            //Mittlerer Y-Wert
            var ym = tyi / n;

            // The inputs are enumerated again to get residuals against the fitted curve; r is the
            // root of 1 − SSE/SST, and constant y makes sr zero and r non-finite. Example:
            // x={0,1,2}, y={1,2,5} solve to a=1, b=0, c=1, every residual is zero and r = 1.
            foreach (var d in vectorX.Zip(vectorY, (x, y) => new { x, y }))
            {
                var zr = d.y - (a + b * d.x + c * d.x * d.x);
                y0 += zr * zr;
                var yy = d.y - ym;
                sr += yy * yy;
            }

            //Bestimmtheitsmaß aus Residuenquadratsumme und Gesamtquadratsumme
            r = Math.Sqrt(1 - y0 / sr);
        }

        /// <summary>
        /// Least squares linear regression for y=a+bx with outliers exclusion
        /// via CooksD based on  datagardens!
        /// www.datagardens.com/datagardens/weblog/archives/2009/11/multiple-linear-regression.cfm
        /// </summary>
        public static bool SimpleLinearRegression(IEnumerable<double> vectorX, IEnumerable<double> vectorY, double cooksFactor, out double a, out double b, out double sa2, out double sb2, out double r, List<int> outliers)
        {
            // A supplied list is emptied first; a null argument is replaced by a local list, so
            // the flagged indices are then not visible to the caller.
            if (outliers != null) outliers.Clear(); else outliers = new List<int>();
            double _;
            double fa, fb, s;
            // Full fit on all points; only fa and fb are kept, and s serves later as a scratch
            // output.
            SimpleLinearRegression(vectorX, vectorY, out fa, out fb, out _, out _, out s);

            // fill X & Y arrays
            var X = vectorX.ToList();
            var Y = vectorY.ToList();
            if (X.Count != Y.Count)
            {
                throw new ArgumentException("Different length of arrays.");
            }

            // compute Cook's distance for each point
            var sE2 = 0.0;
            var n = 0;
            var p = 2;
            for (var i = 0; i < X.Count; i++)
            {
                // sE2 becomes the mean squared residual of the full fit, divided by n rather than
                // n − p.
                var r1 = fa + fb * X[i] - Y[i];
                sE2 += r1 * r1;
                n += 1;
            }

            sE2 /= n;

            for (var k = 0; k < n; k++)
            {
                // Leave-one-out: point k is dropped and the line refitted, which needs at least
                // three points in total or the inner fit throws.
                var Zx = Enumerable.Concat(Enumerable.Take(X, k), Enumerable.Skip(X, 1 + k)).ToList();
                var Zy = Enumerable.Concat(Enumerable.Take(Y, k), Enumerable.Skip(Y, 1 + k)).ToList();
                double Za;
                double Zb;
                double t1, t2;
                SimpleLinearRegression(Zx, Zy, out Za, out Zb, out t1, out t2, out s);

                var ss = 0.0;
                for (int j = 0; j < X.Count; j++)
                {
                    // Cook's distance of point k: the squared shift of all fitted values between
                    // the full and reduced lines, over p·sE2 with p = 2 coefficients. It is
                    // flagged when cooksFactor·D exceeds 4/n, so with n = 10 and cooksFactor 1 the
                    // cut is D > 0.4, and cooksFactor 2 lowers it to D > 0.2.
                    var r2 = fa + fb * X[j] - (Za + Zb * X[j]);
                    ss += r2 * r2;
                }
                ss /= (sE2 * p);
                if (cooksFactor * ss > 4.0 / n)
                {
                    outliers.Add(k);
                }
            }

            var stable = true;
            // Points are removed only if at least one is flagged and at least two remain; going
            // from the highest index down keeps lower indices valid, and the list stays sorted
            // descending. If all points, or all but one, are flagged, nothing is removed, the list
            // is cleared and false is returned; true means no outliers or a completed removal.
            if (outliers.Count >= 1 && outliers.Count + 1 < n)
            {
                outliers.Sort((i, j) => j.CompareTo(i));
                foreach (var i in outliers)
                {
                    X.RemoveAt(i);
                    Y.RemoveAt(i);
                }
            }
            else
            {
                stable = outliers.Count == 0;
                outliers.Clear();
            }

            SimpleLinearRegression(X, Y, out a, out b, out sa2, out sb2, out r);
            return stable;
        }

        /// <summary>
        /// Least squares parabolic regression for y=a+bx+cx2 with outliers exclusion
        /// via CooksD based on datagardens!
        /// www.datagardens.com/datagardens/weblog/archives/2009/11/multiple-linear-regression.cfm
        /// </summary>
        public static bool SimpleParabolicRegression(IEnumerable<double> vectorX, IEnumerable<double> vectorY, double cooksFactor, out double a, out double b, out double c, out double r, List<int> outliers)
        {
            // Same Cook's distance procedure as the linear overload, with p = 3 coefficients and a
            // parabola refitted per left-out point, which needs at least four points.
            if (outliers != null) outliers.Clear(); else outliers = new List<int>();
            double fa, fb, fc, s;
            SimpleParabolicRegression(vectorX, vectorY, out fa, out fb, out fc, out s);

            // fill X & Y arrays
            var X = vectorX.ToList();
            var Y = vectorY.ToList();

            // compute Cook's distance for each point
            var sE2 = 0.0;
            var n = 0;
            var p = 3;
            for (var i = 0; i < X.Count; i++)
            {
                var xi = X[i];
                var r1 = fa + fb * xi + fc * xi * xi - Y[i];
                sE2 += r1 * r1;
                n += 1;
            }

            sE2 /= n;

            for (var k = 0; k < n; k++)
            {
                var Zx = Enumerable.Concat(Enumerable.Take(X, k), Enumerable.Skip(X, 1 + k)).ToList();
                var Zy = Enumerable.Concat(Enumerable.Take(Y, k), Enumerable.Skip(Y, 1 + k)).ToList();
                double Za;
                double Zb;
                double Zc;
                SimpleParabolicRegression(Zx, Zy, out Za, out Zb, out Zc, out s);

                var ss = 0.0;
                for (var j = 0; j < X.Count; j++)
                {
                    var xj = X[j];
                    var r2 = fa + fb * xj + fc * xj * xj - (Za + Zb * xj + Zc * xj * xj);
                    ss += r2 * r2;
                }
                ss /= (sE2 * p);
                if (cooksFactor * ss > 4.0 / n)
                {
                    outliers.Add(k);
                }
            }

            var stable = true;
            // Removal needs at least three points left for the final parabola; otherwise the list
            // is cleared and false is returned if anything was flagged.
            if (outliers.Count >= 1 && outliers.Count + 2 < n)
            {
                outliers.Sort((i, j) => j.CompareTo(i));
                foreach (var i in outliers)
                {
                    X.RemoveAt(i);
                    Y.RemoveAt(i);
                }
            }
            else
            {
                stable = outliers.Count == 0;
                outliers.Clear();
            }

            SimpleParabolicRegression(X, Y, out a, out b, out c, out r);
            return stable;
        }

        //Monotone kubische Hermite-Interpolation: http://de.wikipedia.org/wiki/Monotone_kubische_Hermite-Interpolation
        public static double MonotoneCubicHermite(
          double x,
          double y1,
          double y2,
          double y3
          )
        {
            // Interpolates three samples taken at x = 0, 1 and 2 with a piecewise cubic Hermite
            // curve whose tangents are limited so monotone data stay monotone; x outside 0..2 is
            // clamped to the end values.
            if (x < 0) return y1;
            if (x > 2) return y3;

            // Secant slopes of the two unit intervals; the end tangents m1 and m2 start as these
            // secants and the middle tangent t as their average.
            var sy1 = y2 - y1;
            var sy2 = y3 - y2;
            var m1 = sy1;
            var t = 0.5 * (m1 + sy2);
            var m2 = sy2;

            // Each tangent over its interval's secant gives a pair (alpha, beta); outside the
            // circle of radius 3 the pair is scaled back onto it, shrinking that interval's
            // tangents, and the second check may overwrite t again. Example: y = 0, 1, 10 give
            // secants 1 and 9 and t = 5, so 1 + 25 > 9, tau = 3/√26 ≈ 0.588, m1 ≈ 0.588 and t ≈
            // 2.94.
            var rAlpha1 = 1.0;
            var rBeta1 = t / sy1;
            var rAlpha2 = t / sy2;
            var rBeta2 = 1.0;
            if ((rAlpha1 * rAlpha1 + rBeta1 * rBeta1) > 9.0)
            {
                var rTau = 3.0 / Math.Sqrt(rAlpha1 * rAlpha1 + rBeta1 * rBeta1);
                m1 = rTau * rAlpha1 * sy1;
                t = rTau * rBeta1 * sy1;
            }

            if ((rAlpha2 * rAlpha2 + rBeta2 * rBeta2) > 9.0)
            {
                var rTau = 3.0 / Math.Sqrt(rAlpha2 * rAlpha2 + rBeta2 * rBeta2);
                t = rTau * rAlpha2 * sy2;
                m2 = rTau * rBeta2 * sy2;
            }

            double z1;
            double z2;
            double ftz1;
            double ftz2;
            double ftz1p;
            double ftz2p;
            // x below 1 uses the left interval with ends y1, y2, otherwise the right one with y2,
            // y3; both have width h = 1 and tt runs from 0 to 1 within them.
            if (x < 1)
            {
                z1 = 0;
                z2 = 1;
                ftz1 = y1;
                ftz2 = y2;
                ftz1p = m1;
                ftz2p = t;
            }
            else
            {
                z1 = 1;
                z2 = 2;
                ftz1 = y2;
                ftz2 = y3;
                ftz1p = t;
                ftz2p = m2;
            }

            var h = z2 - z1;
            var tt = (x - z1) / h;

            // Hermite basis: value weights (1+2t)(1−t)² and t²(3−2t), tangent weights t(1−t)² and
            // t²(t−1). Example: y = 0, 1, 2 keep every tangent at 1, and x = 0.5 gives 0 + 0.125 +
            // 0.5 − 0.125 = 0.5, reproducing the straight line.
            var ftx = ftz1 * (1 + 2 * tt) * (1 - tt) * (1 - tt) +
              h * ftz1p * tt * (1 - tt) * (1 - tt) +
              ftz2 * tt * tt * (3 - 2 * tt) +
              h * ftz2p * tt * tt * (tt - 1);
            return ftx;
        }
    }
}

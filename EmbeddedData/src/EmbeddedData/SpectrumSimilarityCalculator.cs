/*
 * Scores how alike two centroided mass spectra are by walking both peak lists in ascending mass
 * order at once. Peaks from either spectrum whose masses fall inside a moving window are merged
 * into one group, and each spectrum's abundance, abundance-weighted mass and range-weighted
 * intensity are summed for that group. Groups holding peaks from both spectra add to a shared
 * intensity sum. Groups also add to a ratio term comparing each group with the one before it. The
 * final score is a normalised product of these sums and can be written back into each spectrum's
 * BestSimilarity.
 */
using System;
using RenriNor.MassFrontier.MSSpectra;
using RenriNor.MassFrontier.MSSpectra.Generic;
using RenriNor.Helper;
using RenriNor.MassFrontier.Tolerance;

namespace EmbeddedData
{
    internal class SpectrumSimilarityCalculator<TSpectrum, TPeak, TPeakArray> : SpectrumSimilarityBase<TSpectrum, TPeak, TPeakArray>
        where TSpectrum : ShortMSSpectrum<TPeak, TPeakArray>
        where TPeak : MSPeak, new()
        where TPeakArray : class, IPeakArray<TPeak>, new()
    {
        /// <summary>
        /// Returns null when either spectrum is empty, when a group comparison would divide by a
        /// non-positive value, or when either spectrum's total weight is not positive enough.
        /// Otherwise it returns the blended score.
        /// </summary>
        public override double? CalculateSimilarity(TSpectrum spc1, TSpectrum spc2, ComparisonState mtol, double threshold, int M, double maxMass, bool useIntensity, bool complete,
            bool calcReversMatch, out double maxSimilarity)
        {
            maxSimilarity = EmbeddedResourceReader.ReadDouble(768);

            // Both spectra must be sorted by mass, because the merge loop below assumes ascending
            // masses in each list.
            spc1.SortMode = PeakSortType.MZSorted;
            spc2.SortMode = PeakSortType.MZSorted;

            if ((spc1.Count == 0) || (spc2.Count == 0)) return null;

            // i1 and i2 are the read positions in each spectrum. They only move forward.
            int i1;
            int i2;
            int count = EmbeddedResourceReader.ReadInt32(784);
            int countAll = EmbeddedResourceReader.ReadInt32(788);

            // a, m and int hold one spectrum's abundance sum, abundance-weighted mass sum and
            // range-weighted intensity for the current group. They are reset each time a group
            // closes.
            double a1, a2;
            double m1, m2;
            double int1, int2;
            // Intensities of the group closed just before, kept so that consecutive groups can be
            // compared as a ratio.
            double int1Last = EmbeddedResourceReader.ReadDouble(792);
            double int2Last = EmbeddedResourceReader.ReadDouble(800);
            double intSum = EmbeddedResourceReader.ReadDouble(808);
            double ratioSum = EmbeddedResourceReader.ReadDouble(816);
            double ratioWeight = EmbeddedResourceReader.ReadDouble(824);
            // s1 and s2 are each spectrum's total weight over all groups, used as the normalising
            // denominator.
            double s1, s2;
            double intBase;
            double ratio;
            double k;
            double sim;

            s1 = EmbeddedResourceReader.ReadDouble(832);
            s2 = EmbeddedResourceReader.ReadDouble(840);
            m1 = EmbeddedResourceReader.ReadDouble(848);
            m2 = EmbeddedResourceReader.ReadDouble(856);
            a1 = EmbeddedResourceReader.ReadDouble(864);
            a2 = EmbeddedResourceReader.ReadDouble(872);
            int1 = EmbeddedResourceReader.ReadDouble(880);
            int2 = EmbeddedResourceReader.ReadDouble(888);

            double res = EmbeddedResourceReader.ReadDouble(896);
            // mid is the upper mass edge of the current group window. Taking a peak can push it
            // higher.
            double mid = EmbeddedResourceReader.ReadDouble(904);

            i1 = EmbeddedResourceReader.ReadInt32(912);
            i2 = EmbeddedResourceReader.ReadInt32(916);

            // Each pass either takes one more peak into the open group (and continues), or closes
            // the group, scores it and picks the next window start.
            while (true)
            {
                // Spectrum 1 is drained first: its next peak joins the group if it lies below mid
                // or passes the tolerance check against mid.
                if ((i1 <= spc1.Count - EmbeddedResourceReader.ReadInt32(920)) &&
                    ((spc1.Mass[i1] < mid) || MSTolerance.CompareMM(spc1.Mass[i1], spc1.Accuracy[i1], mid, EmbeddedResourceReader.ReadDouble(924))))
                {
                    // The window grows to this peak's mass plus the larger of its accuracy and a
                    // fixed margin, so chains of close peaks merge into one group.
                    mid = Math.Max(mid, spc1.Mass[i1] + Math.Max(EmbeddedResourceReader.ReadDouble(932), spc1.Accuracy[i1]));

                    a1 += spc1.Abund[i1];
                    m1 += spc1.Abund[i1] * spc1.Mass[i1];
                    intBase = EmbeddedResourceReader.ReadDouble(940);
                    // Each mass range containing the peak multiplies its weight. For example, mass
                    // 150 inside ranges 100–200 with weight 0.5 and 140–160 with weight 2 is
                    // scaled by 0.5 × 2 = 1.
                    for (int j = EmbeddedResourceReader.ReadInt32(948); j < CountValues(mtol.MassRangeStarts); j += EmbeddedResourceReader.ReadInt32(952))
                    {
                        if ((spc1.Mass[i1] >= mtol.MassRangeStarts[j]) && (spc1.Mass[i1] <= mtol.MassRangeEnds[j]))
                            intBase *= mtol.MassRangeWeights[j];
                    }
                    int1 += spc1.Abund[i1] * intBase;

                    i1 += EmbeddedResourceReader.ReadInt32(956);
                    continue;
                }

                // Same absorption step for spectrum 2. It runs only once spectrum 1 has no more
                // peaks inside the window.
                if ((i2 <= spc2.Count - EmbeddedResourceReader.ReadInt32(960)) &&
                    ((spc2.Mass[i2] < mid) || MSTolerance.CompareMM(spc2.Mass[i2], spc2.Accuracy[i2], mid, EmbeddedResourceReader.ReadDouble(964))))
                {
                    mid = Math.Max(mid, spc2.Mass[i2] + Math.Max(EmbeddedResourceReader.ReadDouble(972), spc2.Accuracy[i2]));

                    a2 += spc2.Abund[i2];
                    m2 += spc2.Abund[i2] * spc2.Mass[i2];
                    intBase = EmbeddedResourceReader.ReadDouble(980);
                    for (int j = EmbeddedResourceReader.ReadInt32(988); j < CountValues(mtol.MassRangeStarts); j += EmbeddedResourceReader.ReadInt32(992))
                    {
                        if ((spc2.Mass[i2] >= mtol.MassRangeStarts[j]) && (spc2.Mass[i2] <= mtol.MassRangeEnds[j]))
                            intBase *= mtol.MassRangeWeights[j];
                    }
                    int2 += spc2.Abund[i2] * intBase;

                    i2 += EmbeddedResourceReader.ReadInt32(996);
                    continue;
                }

                // Closing the group: m1 becomes the abundance-weighted mean mass. In intensity
                // mode the group then adds mass × abundance to the spectrum's total, otherwise
                // just its abundance.
                if (a1 > EmbeddedResourceReader.ReadDouble(1000))
                {
                    m1 /= a1;
                    if (useIntensity)
                        s1 += m1 * a1;
                    else
                        s1 += a1;
                }

                if (a2 > EmbeddedResourceReader.ReadDouble(1008))
                {
                    m2 /= a2;
                    if (useIntensity)
                        s2 += m2 * a2;
                    else
                        s2 += a2;
                }

                // Only groups with abundance on both sides count as matches and add to intSum.
                if ((a1 > EmbeddedResourceReader.ReadDouble(1016)) && (a2 > EmbeddedResourceReader.ReadDouble(1024)))
                {
                    if (useIntensity)
                    {
                        count += EmbeddedResourceReader.ReadInt32(1032);
                        // The geometric mean of the two intensities is weighted by the group's
                        // mean masses, so heavier matched peaks count more.
                        intSum += Math.Sqrt(int1 * int2) * (m1 + m2) / EmbeddedResourceReader.ReadDouble(1036);

                        // The ratio term compares this group with the previous one, which may have
                        // been an unmatched group.
                        if ((int1Last > EmbeddedResourceReader.ReadDouble(1044)) && (int2Last > EmbeddedResourceReader.ReadDouble(1052)))
                        {
                            if (int2 * int1Last <= EmbeddedResourceReader.ReadDouble(1060)) return null;

                            // For example, int1 4, int2 2, int1Last 2, int2Last 2 gives 4×2/(2×2)
                            // = 2.
                            ratio = int1 * int2Last / (int2 * int1Last);
                            // Ratios above the limit are inverted, so a rise and a fall in
                            // relative intensity score alike.
                            if (ratio > EmbeddedResourceReader.ReadDouble(1068))
                                ratio = EmbeddedResourceReader.ReadDouble(1076) / ratio;

                            ratioSum += Math.Sqrt(ratio) * (m1 + m2) / EmbeddedResourceReader.ReadDouble(1084);
                            ratioWeight += (m1 + m2) / EmbeddedResourceReader.ReadDouble(1092);
                            countAll += EmbeddedResourceReader.ReadInt32(1100);
                        }
                    }
                    else
                        intSum += Math.Sqrt(int1 * int2);
                }

                // The group's intensities become the previous-group values before all accumulators
                // are cleared for the next group.
                int1Last = int1;
                int2Last = int2;
                int1 = EmbeddedResourceReader.ReadDouble(1104);
                int2 = EmbeddedResourceReader.ReadDouble(1112);
                a1 = EmbeddedResourceReader.ReadDouble(1120);
                a2 = EmbeddedResourceReader.ReadDouble(1128);
                m1 = EmbeddedResourceReader.ReadDouble(1136);
                m2 = EmbeddedResourceReader.ReadDouble(1144);

                // The next window starts at whichever spectrum's unread peak has the lower mass.
                // The second check overrides the first when spectrum 2's peak is lighter or
                // spectrum 1 is exhausted.
                if (i1 <= spc1.Count - EmbeddedResourceReader.ReadInt32(1152))
                    if ((i2 > spc2.Count - EmbeddedResourceReader.ReadInt32(1156)) || (spc1.Mass[i1] <= spc2.Mass[i2]))
                        mid = spc1.Mass[i1] + Math.Max(EmbeddedResourceReader.ReadDouble(1160), spc1.Accuracy[i1]);

                if (i2 <= spc2.Count - EmbeddedResourceReader.ReadInt32(1168))
                    if ((i1 > spc1.Count - EmbeddedResourceReader.ReadInt32(1172)) || (spc1.Mass[i1] > spc2.Mass[i2]))
                        mid = spc2.Mass[i2] + Math.Max(EmbeddedResourceReader.ReadDouble(1176), spc2.Accuracy[i2]);

                // The loop ends only after both indexes have passed their ends, so the last open
                // group is scored before the exit.
                if ((i1 > spc1.Count - EmbeddedResourceReader.ReadInt32(1184)) && (i2 > spc2.Count - EmbeddedResourceReader.ReadInt32(1188))) break;
            }

            // A non-positive total on either side would make the normalised score meaningless, so
            // null is returned.
            if ((s1 <= EmbeddedResourceReader.ReadDouble(1192)) || (s2 <= EmbeddedResourceReader.ReadDouble(1200))) return null;

            if (useIntensity)
            {
                // For example, intSum 6 with s1 4 and s2 9 gives 36/36 = 1.
                sim = intSum * intSum / (s1 * s2);

                // The averaged ratio is used only when its weight is positive and not below the
                // raw sum. Otherwise the ratio term falls back to sim.
                if ((ratioWeight >= ratioSum) && (ratioWeight > 0))
                    ratioSum /= ratioWeight;
                else
                    ratioSum = sim;

                // k is the share of ratio comparisons among all counted events. For example, count
                // 3 and countAll 1 give k = 1/(1+3) = 0.25.
                if ((count > EmbeddedResourceReader.ReadInt32(1208)) || (countAll > EmbeddedResourceReader.ReadInt32(1212)))
                    k = countAll / ((double) countAll + count);
                else
                    k = EmbeddedResourceReader.ReadDouble(1216);

                // The score blends the overlap score and the averaged ratio, with k setting the
                // weight of the ratio part.
                res = (EmbeddedResourceReader.ReadDouble(1224) - k) * sim + k * ratioSum;
            }
            else
                res = intSum * intSum / (s1 * s2);

            // In complete mode each spectrum keeps the best-scoring partner seen so far.
            // EnsureBestSimilarity runs first so that Match can be read and set.
            if (complete)
            {
                EnsureBestSimilarity(spc1);
                EnsureBestSimilarity(spc2);

                if (res > spc1.BestSimilarity.Match)
                {
                    spc1.BestSimilarity.Spectrum = spc2;
                    spc1.BestSimilarity.Match = res;
                }

                if (res > spc2.BestSimilarity.Match)
                {
                    spc2.BestSimilarity.Spectrum = spc1;
                    spc2.BestSimilarity.Match = res;
                }
            }
            else
            {
                // Outside complete mode any stored best match is cleared from both spectra.
                spc1.BestSimilarity = null;
                spc2.BestSimilarity = null;
            }

            return res;
        }
    }
}

/*
 * Scores how alike a query and a library mass spectrum are, as a value or null.
 * CalculateSimilarity walks normalised copies of both peak lists side by side and merges peaks
 * into shared mass windows. Each window's summed intensities are weighted by the static
 * IntensityWeight and MassWeight exponents and by mass-range weights from ComparisonState, and the
 * results are combined into a normalised product score. When UsePenalty is set, CalculatePenalty
 * lowers that score using the dominant peaks that GetMassAndAbund selects and that
 * GetIntensityConvolution compares. The result is also recorded as BestSimilarity on both input
 * spectra.
 */
using System;
using System.Linq;
using RenriNor.MassFrontier.MSSpectra;
using RenriNor.MassFrontier.MSSpectra.Generic;
using RenriNor.Helper;
using RenriNor.MassFrontier.Tolerance;

namespace EmbeddedData
{
    internal class SpectrumSimilarity<TSpectrum, TPeak, TPArray> : SpectrumSimilarityBase<TSpectrum, TPeak, TPArray>
        where TSpectrum : ShortMSSpectrum<TPeak, TPArray>
        where TPeak : MSPeak, new()
        where TPArray : class, IPeakArray<TPeak>, new()
    {
        private const double MaximumIntensityWeight = 1;
        private const double MaximumMassWeight = 3;

        /// <summary>
        /// Static fields in a generic class exist once per closed type, so each
        /// TSpectrum/TPeak/TPArray combination keeps its own weights and penalty flag, and setting
        /// one has no effect on another.
        /// </summary>
        private static double mPW_IntensityWeight;
        public static double IntensityWeight
        {
            get
            {
                return SpectrumSimilarity<TSpectrum, TPeak, TPArray>.mPW_IntensityWeight;
            }
            set
            {
                SpectrumSimilarity<TSpectrum, TPeak, TPArray>.mPW_IntensityWeight = value;
            }
        }

        private static double mPW_MassWeight;
        public static double MassWeight
        {
            get
            {
                return SpectrumSimilarity<TSpectrum, TPeak, TPArray>.mPW_MassWeight;
            }
            set
            {
                SpectrumSimilarity<TSpectrum, TPeak, TPArray>.mPW_MassWeight = value;
            }
        }

        private static bool mPW_UsePenalty;
        public static bool UsePenalty
        {
            get
            {
                return SpectrumSimilarity<TSpectrum, TPeak, TPArray>.mPW_UsePenalty;
            }
            set
            {
                SpectrumSimilarity<TSpectrum, TPeak, TPArray>.mPW_UsePenalty = value;
            }
        }

        /// <summary>
        /// Runs once per closed generic type before its first use and seeds all three settings from
        /// the embedded resource; the public setters can replace them afterwards for every later
        /// call on that type.
        /// </summary>
        static SpectrumSimilarity()
        {
            SpectrumSimilarity<TSpectrum, TPeak, TPArray>.mPW_IntensityWeight = EmbeddedResourceReader.ReadDouble(2020);
            SpectrumSimilarity<TSpectrum, TPeak, TPArray>.mPW_MassWeight = EmbeddedResourceReader.ReadDouble(2028);
            SpectrumSimilarity<TSpectrum, TPeak, TPArray>.mPW_UsePenalty = EmbeddedResourceReader.ReadInt32(2036) != 0;
        }

        /// <summary>
        /// Raises an abundance to IntensityWeight; for example, abundance 100 with weight 0.5 gives
        /// 10, and any value with weight 0 gives 1.
        /// </summary>
        private static double ApplyIntensityWeight(double InValue)
        {
            return System.Math.Pow(InValue, SpectrumSimilarity<TSpectrum, TPeak, TPArray>.IntensityWeight);
        }

        /// <summary>
        /// Raises a mass to MassWeight; for example, mass 50 with weight 2 gives 2500, so with
        /// exponents above 1 heavier peaks dominate the group sums.
        /// </summary>
        private static double ApplyMassWeight(double InValue)
        {
            return System.Math.Pow(InValue, SpectrumSimilarity<TSpectrum, TPeak, TPArray>.MassWeight);
        }

        /// <summary>
        /// Builds parallel mass, accuracy and abundance arrays of dominant peaks, adding one entry
        /// per pass. Each pass appends a slot, scans every peak for the most abundant one not near
        /// a mass already kept, and stops when the new slot stays below the thresholds.
        /// </summary>
        private void GetMassAndAbund(TSpectrum ASpectrum, out double[] oMass, out double[] oAccuracy, out double[] oAbund)
        {
            oMass = null;
            oAccuracy = null;
            oAbund = null;
            // Pass bounds and step come from the embedded resource, so they cap how many entries
            // can be collected; each pass rescans the whole spectrum.
            for (int pass = EmbeddedResourceReader.ReadInt32(1248); pass <= EmbeddedResourceReader.ReadInt32(1424); pass += EmbeddedResourceReader.ReadInt32(1420))
            {
                int growBy = EmbeddedResourceReader.ReadInt32(1252);
                int currentLength;
                if (oMass != null)
                {
                    currentLength = oMass.Length;
                }
                else
                    currentLength = EmbeddedResourceReader.ReadInt32(1256);
                int peakIndex;
                int newLength = growBy + currentLength;

                // Array.Resize on a null reference creates a new array, so the first pass works
                // without a separate allocation.
                Array.Resize(ref oMass, newLength);
                Array.Resize(ref oAccuracy, newLength);
                Array.Resize(ref oAbund, newLength);
                // Seeds the new last slot so that the abundance comparison below has a starting
                // value to beat.
                oMass[newLength - EmbeddedResourceReader.ReadInt32(1260)] = EmbeddedResourceReader.ReadDouble(1264);
                oAccuracy[newLength - EmbeddedResourceReader.ReadInt32(1272)] = EmbeddedResourceReader.ReadDouble(1276);
                oAbund[newLength - EmbeddedResourceReader.ReadInt32(1284)] = EmbeddedResourceReader.ReadDouble(1288);
                peakIndex = EmbeddedResourceReader.ReadInt32(1296);
                while (peakIndex < ASpectrum.Count)
                {
                    // Peaks whose scaled abundance does not exceed the resource threshold are
                    // never candidates.
                    if (ASpectrum.Abund[peakIndex] * EmbeddedResourceReader.ReadDouble(1300) / EmbeddedResourceReader.ReadDouble(1308) > EmbeddedResourceReader.ReadDouble(1316))
                    {
                        // A peak only replaces the current candidate if it is more abundant, so
                        // after the scan the last slot holds the strongest admissible peak.
                        if (ASpectrum.Abund[peakIndex] > oAbund[newLength - EmbeddedResourceReader.ReadInt32(1324)])
                        {
                            bool found = EmbeddedResourceReader.ReadInt32(1328) != 0;
                            int existingIndex = EmbeddedResourceReader.ReadInt32(1332);
                            // Checks the peak's mass against earlier kept entries within a fixed
                            // tolerance; the scan stops as soon as found becomes true.
                            while (existingIndex < newLength - EmbeddedResourceReader.ReadInt32(1364) && !found)
                            {
                                existingIndex += EmbeddedResourceReader.ReadInt32(1336);
                                if (ASpectrum.Mass[peakIndex] >= oMass[existingIndex] - EmbeddedResourceReader.ReadDouble(1340))
                                    found = (!(ASpectrum.Mass[peakIndex] <= oMass[existingIndex] + EmbeddedResourceReader.ReadDouble(1348)) ? 1 : 0) == EmbeddedResourceReader.ReadInt32(1356);
                                else
                                    found = EmbeddedResourceReader.ReadInt32(1360) != 0;
                            }
                            // Only a peak that matched no earlier entry is written, together with
                            // its accuracy and abundance, into the last slot.
                            if (!found)
                            {
                                oMass[newLength - EmbeddedResourceReader.ReadInt32(1368)] = ASpectrum.Mass[peakIndex];
                                oAccuracy[newLength - EmbeddedResourceReader.ReadInt32(1372)] = ASpectrum.Accuracy[peakIndex];
                                oAbund[newLength - EmbeddedResourceReader.ReadInt32(1376)] = ASpectrum.Abund[peakIndex];
                            }
                        }
                    }
                    peakIndex += EmbeddedResourceReader.ReadInt32(1380);
                }
                // If the new slot's mass and abundance both reached the thresholds, the loop goes
                // on to the next pass; otherwise the unfilled slot is dropped.
                if (!(oMass[newLength - EmbeddedResourceReader.ReadInt32(1384)] < EmbeddedResourceReader.ReadDouble(1388)) && !(oAbund[newLength - EmbeddedResourceReader.ReadInt32(1396)] < EmbeddedResourceReader.ReadDouble(1400)))
                    continue;
                // Shrinking all three arrays by the same amount keeps them the same length, which
                // CalculatePenalty relies on when indexing them together.
                Array.Resize(ref oMass, newLength - EmbeddedResourceReader.ReadInt32(1408));
                Array.Resize(ref oAccuracy, newLength - EmbeddedResourceReader.ReadInt32(1412));
                Array.Resize(ref oAbund, newLength - EmbeddedResourceReader.ReadInt32(1416));
                return;
            }
        }

        private int GetIndexForMass(double mass, double accuracy, TSpectrum ASpectrum)
        {
            return ASpectrum.GetIndexForMass(mass, accuracy);
        }

        /// <summary>
        /// Turns the gap between two matched intensities into a penalty term. iX is their absolute
        /// difference, iY the smaller and iMaxY the larger intensity.
        /// </summary>
        private double GetIntensityConvolution(double iX, double iY, double iMaxY)
        {
            // Returns a fixed value when the difference is no larger than the smaller intensity,
            // when both are below a floor, or when iX equals a resource value; this exit also
            // shields the iY / iX division below.
            if (iX <= iY || Math.Max(iX, iY) < EmbeddedResourceReader.ReadDouble(1428) || ExMath.AreIdentical(iX, EmbeddedResourceReader.ReadDouble(1436)))
            {
                return EmbeddedResourceReader.ReadDouble(1444);
            }
            // Product of three factors: one from the ratio of smaller intensity to difference, one
            // from the smaller intensity alone, and one that scales linearly with the larger
            // intensity.
            return (EmbeddedResourceReader.ReadDouble(1452) - iY / iX) * (EmbeddedResourceReader.ReadDouble(1460) / (iY / EmbeddedResourceReader.ReadDouble(1468) + EmbeddedResourceReader.ReadDouble(1476))) * (iMaxY / EmbeddedResourceReader.ReadDouble(1484));
        }

        /// <summary>
        /// Computes a one-sided worst discrepancy for each spectrum against the other, then
        /// combines the two into a capped total. Both arguments are the normalised copies made in
        /// CalculateSimilarity.
        /// </summary>
        private double CalculatePenalty(TSpectrum AQuerySpectrum, TSpectrum ALibSpectrum)
        {
            int index;
            int matchIndex;
            double queryPenalty;
            double libPenalty;
            double queryPenaltyMass;
            double libPenaltyMass;
            double convolution;
            double[] masses;
            double[] accuracies;
            double[] abunds;
            double penalty = EmbeddedResourceReader.ReadDouble(1492);
            // Query side: each dominant query peak is looked up in the library spectrum by its own
            // mass and accuracy.
            GetMassAndAbund(AQuerySpectrum, out masses, out accuracies, out abunds);
            queryPenalty = EmbeddedResourceReader.ReadDouble(1500);
            queryPenaltyMass = EmbeddedResourceReader.ReadDouble(1508);
            index = EmbeddedResourceReader.ReadInt32(1516);
            while (index < CountValues(masses))
            {
                matchIndex = GetIndexForMass(masses[index], accuracies[index], ALibSpectrum);
                // Indexes above the resource threshold count as a match; the running maximum and
                // the mass where it last rose are tracked.
                if (matchIndex > EmbeddedResourceReader.ReadInt32(1520))
                {
                    convolution = GetIntensityConvolution(Math.Abs(abunds[index] - ALibSpectrum.Abund[matchIndex]), Math.Min(abunds[index], ALibSpectrum.Abund[matchIndex]), Math.Max(abunds[index], ALibSpectrum.Abund[matchIndex]));
                    if (convolution > queryPenalty)
                        queryPenaltyMass = masses[index];
                    queryPenalty = Math.Max(queryPenalty, convolution);
                }
                else
                {
                    // An unmatched peak contributes a scaled share of its own abundance, and its
                    // penalty mass is set to a fixed value instead of the peak's mass.
                    if (abunds[index] / EmbeddedResourceReader.ReadDouble(1524) > queryPenalty)
                        queryPenaltyMass = EmbeddedResourceReader.ReadDouble(1532);
                    queryPenalty = Math.Max(queryPenalty, abunds[index] / EmbeddedResourceReader.ReadDouble(1540));
                }
                index += EmbeddedResourceReader.ReadInt32(1548);
            }
            // Mirror of the query pass with the roles swapped, reusing the same local arrays.
            GetMassAndAbund(ALibSpectrum, out masses, out accuracies, out abunds);
            libPenalty = EmbeddedResourceReader.ReadDouble(1552);
            libPenaltyMass = EmbeddedResourceReader.ReadDouble(1560);
            index = EmbeddedResourceReader.ReadInt32(1568);
            while (index < CountValues(masses))
            {
                matchIndex = GetIndexForMass(masses[index], accuracies[index], AQuerySpectrum);
                if (matchIndex > EmbeddedResourceReader.ReadInt32(1572))
                {
                    convolution = GetIntensityConvolution(Math.Abs(abunds[index] - AQuerySpectrum.Abund[matchIndex]), Math.Min(abunds[index], AQuerySpectrum.Abund[matchIndex]), Math.Max(abunds[index], AQuerySpectrum.Abund[matchIndex]));
                    if (convolution > libPenalty)
                        libPenaltyMass = masses[index];
                    libPenalty = Math.Max(libPenalty, convolution);
                }
                else
                {
                    if (abunds[index] / EmbeddedResourceReader.ReadDouble(1576) > libPenalty)
                        libPenaltyMass = EmbeddedResourceReader.ReadDouble(1584);
                    libPenalty = Math.Max(libPenalty, abunds[index] / EmbeddedResourceReader.ReadDouble(1592));
                }
                index += EmbeddedResourceReader.ReadInt32(1600);
            }
            // When both worst discrepancies sit at nearly the same mass, both sides take the
            // smaller of the two, so the sum becomes twice that value instead of the two different
            // maxima.
            if (queryPenaltyMass > EmbeddedResourceReader.ReadDouble(1604) && libPenaltyMass > EmbeddedResourceReader.ReadDouble(1612) && Math.Abs(queryPenaltyMass - libPenaltyMass) < EmbeddedResourceReader.ReadDouble(1620))
            {
                queryPenalty = Math.Min(queryPenalty, libPenalty);
                libPenalty = queryPenalty;
            }
            penalty = queryPenalty + libPenalty;
            // Caps the combined penalty at a fixed ceiling.
            if (penalty > EmbeddedResourceReader.ReadDouble(1628))
                penalty = EmbeddedResourceReader.ReadDouble(1636);
            return penalty;
        }

        /// <summary>
        /// Returns null for an empty spectrum or a zero-weight result; otherwise returns the
        /// penalised score and, depending on ReturnBestSimilarity, updates or clears BestSimilarity
        /// on both original arguments.
        /// </summary>
        public override double? CalculateSimilarity(TSpectrum AQuerySpectrum, TSpectrum ALibSpectrum, ComparisonState AState, double AMinAbundance, int AMinMatches, double AMinIntensity,
         bool UseMass, bool ReturnBestSimilarity, bool UseAbund, out double ASumAbsIntensityDiff)
        {
            ASumAbsIntensityDiff = EmbeddedResourceReader.ReadDouble(1644);
            // Checked before any cloning, so empty input returns null without touching
            // BestSimilarity.
            if (AQuerySpectrum.Count == 0 || ALibSpectrum.Count == 0)
            {
                return null;
            }
            // The walk and the penalty work only on the spectra returned by DeepCloneNormalised;
            // the original arguments are used only for the BestSimilarity bookkeeping.
            TSpectrum queryCopy = (TSpectrum)AQuerySpectrum.DeepCloneNormalised(EmbeddedResourceReader.ReadDouble(1652));
            TSpectrum libCopy = (TSpectrum)ALibSpectrum.DeepCloneNormalised(EmbeddedResourceReader.ReadDouble(1660));
            queryCopy.SortMode = (PeakSortType)EmbeddedResourceReader.ReadInt32(1668);
            libCopy.SortMode = (PeakSortType)EmbeddedResourceReader.ReadInt32(1672);

            double querySquareSum = EmbeddedResourceReader.ReadDouble(1676);
            double libSquareSum = EmbeddedResourceReader.ReadDouble(1684);
            double queryGroupIntensity = EmbeddedResourceReader.ReadDouble(1692);
            double libGroupIntensity = EmbeddedResourceReader.ReadDouble(1700);
            double queryGroupWeighted = EmbeddedResourceReader.ReadDouble(1708);
            double libGroupWeighted = EmbeddedResourceReader.ReadDouble(1716);
            double factor = EmbeddedResourceReader.ReadDouble(1724);
            double similarity = EmbeddedResourceReader.ReadDouble(1732);
            double windowEnd = EmbeddedResourceReader.ReadDouble(1740);
            int queryIndex = EmbeddedResourceReader.ReadInt32(1748);
            int libIndex = EmbeddedResourceReader.ReadInt32(1752);

            // Merge loop: it drains every query peak that fits the current window, then every
            // library peak that fits it, then closes the window and opens the next one at the
            // lower of the two next masses.
            while (true)
            {
                if (queryIndex <= queryCopy.Count - EmbeddedResourceReader.ReadInt32(1756))
                {
                    // A peak joins the window if its mass is below windowEnd or
                    // MSTolerance.CompareMM judges it equal to windowEnd within its accuracy.
                    if (queryCopy.Mass[queryIndex] < windowEnd || MSTolerance.CompareMM(queryCopy.Mass[queryIndex], queryCopy.Accuracy[queryIndex], windowEnd, EmbeddedResourceReader.ReadDouble(1760)))
                    {
                        // Extends the window by the larger of a minimum width and the peak's
                        // accuracy; mass 100.0 with accuracy 0.3 pushes windowEnd to at least
                        // 100.3.
                        windowEnd = Math.Max(windowEnd, queryCopy.Mass[queryIndex] + Math.Max(EmbeddedResourceReader.ReadDouble(1768), queryCopy.Accuracy[queryIndex]));
                        // The unscaled group sum feeds only the norm, so mass-range weights affect
                        // the numerator but not the denominator.
                        queryGroupIntensity += SpectrumSimilarity<TSpectrum, TPeak, TPArray>.ApplyIntensityWeight(queryCopy.Abund[queryIndex]) * SpectrumSimilarity<TSpectrum, TPeak, TPArray>.ApplyMassWeight(queryCopy.Mass[queryIndex]);
                        // Resets the range factor per peak; the first range that contains the mass
                        // replaces the sentinel value, then Math.Max keeps the highest weight, so
                        // with overlapping ranges the larger weight wins.
                        factor = EmbeddedResourceReader.ReadDouble(1776);
                        int rangeIndex = EmbeddedResourceReader.ReadInt32(1784);
                        while (rangeIndex < CountValues(AState.MassRangeStarts))
                        {
                            if (queryCopy.Mass[queryIndex] >= AState.MassRangeStarts[rangeIndex] && queryCopy.Mass[queryIndex] <= AState.MassRangeEnds[rangeIndex])
                            {
                                if (factor == EmbeddedResourceReader.ReadDouble(1788))
                                {
                                    factor = EmbeddedResourceReader.ReadDouble(1796);
                                }
                                factor = Math.Max(factor, AState.MassRangeWeights[rangeIndex]);
                            }
                            rangeIndex += EmbeddedResourceReader.ReadInt32(1804);
                        }
                        // A factor still equal to the reset value means the weighted sum gets the
                        // plain term without range scaling.
                        if (factor != EmbeddedResourceReader.ReadDouble(1808))
                        {
                            queryGroupWeighted += SpectrumSimilarity<TSpectrum, TPeak, TPArray>.ApplyIntensityWeight(queryCopy.Abund[queryIndex]) * factor * SpectrumSimilarity<TSpectrum, TPeak, TPArray>.ApplyMassWeight(queryCopy.Mass[queryIndex]);
                        }
                        else
                        {
                            queryGroupWeighted += SpectrumSimilarity<TSpectrum, TPeak, TPArray>.ApplyIntensityWeight(queryCopy.Abund[queryIndex]) * SpectrumSimilarity<TSpectrum, TPeak, TPArray>.ApplyMassWeight(queryCopy.Mass[queryIndex]);
                        }
                        queryIndex += EmbeddedResourceReader.ReadInt32(1816);
                        // The continue makes the query side take precedence, so library peaks are
                        // only considered once no further query peak fits the window.
                        continue;
                    }
                }
                // Same admission, window extension and range weighting for the library side.
                if (libIndex <= libCopy.Count - EmbeddedResourceReader.ReadInt32(1820))
                {
                    if (libCopy.Mass[libIndex] < windowEnd || MSTolerance.CompareMM(libCopy.Mass[libIndex], libCopy.Accuracy[libIndex], windowEnd, EmbeddedResourceReader.ReadDouble(1824)))
                    {
                        windowEnd = Math.Max(windowEnd, libCopy.Mass[libIndex] + Math.Max(EmbeddedResourceReader.ReadDouble(1832), libCopy.Accuracy[libIndex]));
                        libGroupIntensity += SpectrumSimilarity<TSpectrum, TPeak, TPArray>.ApplyIntensityWeight(libCopy.Abund[libIndex]) * SpectrumSimilarity<TSpectrum, TPeak, TPArray>.ApplyMassWeight(libCopy.Mass[libIndex]);
                        factor = EmbeddedResourceReader.ReadDouble(1840);
                        int rangeIndex = EmbeddedResourceReader.ReadInt32(1848);
                        while (rangeIndex < CountValues(AState.MassRangeStarts))
                        {
                            if (libCopy.Mass[libIndex] >= AState.MassRangeStarts[rangeIndex] && libCopy.Mass[libIndex] <= AState.MassRangeEnds[rangeIndex])
                            {
                                if (factor == EmbeddedResourceReader.ReadDouble(1852))
                                {
                                    factor = EmbeddedResourceReader.ReadDouble(1860);
                                }
                                factor = Math.Max(factor, AState.MassRangeWeights[rangeIndex]);
                            }
                            rangeIndex += EmbeddedResourceReader.ReadInt32(1868);
                        }
                        if (factor != EmbeddedResourceReader.ReadDouble(1872))
                        {
                            libGroupWeighted += SpectrumSimilarity<TSpectrum, TPeak, TPArray>.ApplyIntensityWeight(libCopy.Abund[libIndex]) * factor * SpectrumSimilarity<TSpectrum, TPeak, TPArray>.ApplyMassWeight(libCopy.Mass[libIndex]);
                        }
                        else
                        {
                            libGroupWeighted += SpectrumSimilarity<TSpectrum, TPeak, TPArray>.ApplyIntensityWeight(libCopy.Abund[libIndex]) * SpectrumSimilarity<TSpectrum, TPeak, TPArray>.ApplyMassWeight(libCopy.Mass[libIndex]);
                        }
                        libIndex += EmbeddedResourceReader.ReadInt32(1880);
                        continue;
                    }
                }
                // Closing a window: each side's group sum adds its square to that side's norm when
                // positive.
                if (queryGroupIntensity > EmbeddedResourceReader.ReadDouble(1884))
                {
                    querySquareSum += queryGroupIntensity * queryGroupIntensity;
                }
                if (libGroupIntensity > EmbeddedResourceReader.ReadDouble(1892))
                {
                    libSquareSum += libGroupIntensity * libGroupIntensity;
                }
                // Only windows that hold peaks from both spectra add to the numerator; peaks
                // present on one side only just enlarge the norms.
                if (queryGroupIntensity > EmbeddedResourceReader.ReadDouble(1900) && libGroupIntensity > EmbeddedResourceReader.ReadDouble(1908))
                {
                    similarity += queryGroupWeighted * libGroupWeighted;
                }
                // Group accumulators must be cleared before the next window opens, or sums would
                // carry over.
                queryGroupWeighted = EmbeddedResourceReader.ReadDouble(1916);
                libGroupWeighted = EmbeddedResourceReader.ReadDouble(1924);
                queryGroupIntensity = EmbeddedResourceReader.ReadDouble(1932);
                libGroupIntensity = EmbeddedResourceReader.ReadDouble(1940);
                // The next window starts at whichever next peak has the lower mass; on equal
                // masses the query peak decides, and an exhausted side defers to the other.
                if (queryIndex <= queryCopy.Count - EmbeddedResourceReader.ReadInt32(1948) && (libIndex > libCopy.Count - EmbeddedResourceReader.ReadInt32(1952) || queryCopy.Mass[queryIndex] <= libCopy.Mass[libIndex]))
                {
                    windowEnd = queryCopy.Mass[queryIndex] + Math.Max(EmbeddedResourceReader.ReadDouble(1956), queryCopy.Accuracy[queryIndex]);
                }
                if (libIndex <= libCopy.Count - EmbeddedResourceReader.ReadInt32(1964) && (queryIndex > queryCopy.Count - EmbeddedResourceReader.ReadInt32(1968) || queryCopy.Mass[queryIndex] > libCopy.Mass[libIndex]))
                {
                    windowEnd = libCopy.Mass[libIndex] + Math.Max(EmbeddedResourceReader.ReadDouble(1972), libCopy.Accuracy[libIndex]);
                }
                // Leaves only when both lists are fully consumed; a window left open at that point
                // was already closed above.
                if (queryIndex > queryCopy.Count - EmbeddedResourceReader.ReadInt32(1980) && libIndex > libCopy.Count - EmbeddedResourceReader.ReadInt32(1984))
                {
                    break;
                }
            }

            // Guards the square root and division below; for example, a spectrum whose groups
            // never became positive yields null.
            if (querySquareSum <= EmbeddedResourceReader.ReadDouble(1988) || libSquareSum <= EmbeddedResourceReader.ReadDouble(1996))
            {
                return null;
            }

            // Cosine-style normalisation: an accumulated 12 with square sums 9 and 16 gives 12 /
            // sqrt(144) = 1.
            similarity /= Math.Sqrt(querySquareSum * libSquareSum);
            // With UsePenalty off, factor gets a fixed resource value instead of a computed
            // penalty.
            factor = SpectrumSimilarity<TSpectrum, TPeak, TPArray>.UsePenalty ? CalculatePenalty(queryCopy, libCopy) : EmbeddedResourceReader.ReadDouble(2004);

            // The penalty is subtracted only when it is smaller than the score; otherwise the
            // score is scaled by a fixed value.
            if (factor < similarity)
            {
                similarity -= factor;
            }
            else
            {
                similarity *= EmbeddedResourceReader.ReadDouble(2012);
            }
            // Each spectrum keeps a pointer to the best-scoring partner seen so far, replacing it
            // only on a strictly higher score.
            if (ReturnBestSimilarity)
            {
                EnsureBestSimilarity(AQuerySpectrum);
                EnsureBestSimilarity(ALibSpectrum);
                if (similarity > AQuerySpectrum.BestSimilarity.Match)
                {
                    BestSpectrumSimilarity queryBest = new BestSpectrumSimilarity();
                    queryBest.Spectrum = ALibSpectrum;
                    queryBest.Match = similarity;
                    AQuerySpectrum.BestSimilarity = queryBest;
                }
                if (similarity > ALibSpectrum.BestSimilarity.Match)
                {
                    BestSpectrumSimilarity libBest = new BestSpectrumSimilarity();
                    libBest.Spectrum = AQuerySpectrum;
                    libBest.Match = similarity;
                    ALibSpectrum.BestSimilarity = libBest;
                }
            }
            else
            {
                // Without ReturnBestSimilarity, any earlier best-match record on both inputs is
                // discarded.
                AQuerySpectrum.BestSimilarity = null;
                ALibSpectrum.BestSimilarity = null;
            }
            return similarity;
        }
    }
}

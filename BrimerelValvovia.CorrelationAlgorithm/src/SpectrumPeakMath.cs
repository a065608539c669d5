/*
 * Scores how well two centroided spectra agree. GetCorrelation resets the per-call state and picks
 * the coarser of the two tolerance units. GetCorrelationMethod then walks both mass lists
 * together, records peaks that fall within tolerance as Similarity pairs, and writes every peak
 * plus padding masses to output buffers. The pairs are sorted by library intensity, highest first.
 * CalculateMiCorrelation tries twenty small mass offsets, sums a capped closeness score for pairs
 * whose mass is in the caller's list, and returns the best sum. The fields carry state between
 * these steps, so the steps must run in this order.
 */
using System;
using System.Collections;
using BrimerelValvovia.CommonCore.Data.Business;

namespace BrimerelValvovia.CorrelationAlgorithm
{
    public class SpectrumPeakMath
    {
        /// <summary>
        /// Number of padding masses that each padding method writes on one side of a peak.
        /// </summary>
        private const int _halfWidthOfSmoothing = 3;
        /// <summary>
        /// Serves two roles: it caps each pair's resolution before dividing by it, which limits one
        /// pair's contribution to at most 1. It is also the next-mass value used when a peak list
        /// has no further peak.
        /// </summary>
        private const double _requiredResolution = 10000;
        /// <summary>
        /// Offset added after each slide step. Starting at -0.0005 with 20 steps, the offsets run
        /// -0.0005, -0.00045, and so on up to 0.00045.
        /// </summary>
        private const double _slideValue = 0.00005;
        private const int _totalSlideSteps = 20;
        /// <summary>
        /// Write cursor into the centroid arrays. Only WriteOutputPoint advances it, and
        /// GetCorrelation resets it to zero.
        /// </summary>
        private int _indexOfCentroidValue;
        /// <summary>
        /// Matched peak pairs of the current call. They are rebuilt in GetCorrelation and sorted
        /// before scoring.
        /// </summary>
        private ArrayList _similarities;
        private double[] resultCentroidIntensities;
        private double[] resultCentroidMasses;

        /// <summary>
        /// Returns 0 when either scan does not prefer centroids, because no pairs are collected
        /// then. The query's preferred masses and the library's centroid scan are read, so the two
        /// arguments are not interchangeable.
        /// </summary>
        public double GetCorrelation(Scan queryScan, Scan libraryScan, double[] masses, bool[] matchedMasses, int numberOfPeaksToCorrelate, bool useIntensities)
        {
            _similarities = new ArrayList();
            var queryToleranceMode = queryScan.ToleranceUnit;
            var libraryToleranceMode = libraryScan.ToleranceUnit;
            double tolerance;
            var largestToleranceMode = GetLargestToleranceMode(queryToleranceMode, queryScan.MassResolution, libraryToleranceMode,
                libraryScan.MassResolution, out tolerance);
            // Each merge step consumes at least one peak and writes at most seven entries: three
            // front pads, the peak and three back pads. This size leaves room for every step.
            var resultMasses = new double[(queryScan.PreferredMasses.Length + libraryScan.CentroidScan.Length) * 11];
            var resultIntensities = new double[(queryScan.PreferredMasses.Length + libraryScan.CentroidScan.Length) * 11];
            // One slot per input peak is enough. WriteOutputPoint runs at most once per consumed
            // peak, and a matched pair consumes two peaks for a single write.
            resultCentroidMasses = new double[queryScan.PreferredMasses.Length + libraryScan.CentroidScan.Length];
            resultCentroidIntensities = new double[queryScan.PreferredMasses.Length + libraryScan.CentroidScan.Length];
            _indexOfCentroidValue = 0;
            GetCorrelationMethod(queryScan, libraryScan, resultIntensities, tolerance, resultMasses, largestToleranceMode);
            IComparer mySorter = new MySortSimsByIntensityDescending();
            // ArrayList.Sort is not stable. Pairs with equal library intensity may come out in any
            // order, which can change which pairs fall inside the peak limit.
            _similarities.Sort(mySorter);
            return CalculateMiCorrelation(numberOfPeaksToCorrelate, masses, matchedMasses, useIntensities);
        }

        /// <summary>
        /// Tries each of the 20 offsets, sums per-pair scores over the strongest matched pairs, and
        /// returns the largest sum. It returns 0 when there are no pairs, when no pair's mass is
        /// found in masses, or when every sum is 0.
        /// </summary>
        private double CalculateMiCorrelation(int limit, double[] masses, bool[] matchedMasses, bool useIntensities)
        {
            double[] probabilities = new double[_totalSlideSteps];
            double maxProb = 0;
            double returnValue = 0;
            int indexMax = -1;
            // A limit of zero or less means every pair counts.
            if (limit <= 0)
            {
                limit = _similarities.Count;
            }
            if (_similarities.Count > 0)
            {
                double massAdjust = -0.0005;
                for (int i = 0, steps = _totalSlideSteps; i < steps; i++)
                {
                    int matchCount = 0;
                    foreach (Similarity similarity in _similarities)
                    {
                        // Only pairs whose query mass lies within 5 ppm of an entry in masses
                        // contribute. A null masses list makes every lookup fail.
                        int matchIndex = ListContains(masses, similarity.Mass);
                        if (matchIndex != -1)
                        {
                            // Flags are set again on every slide step. matchedMasses must be at
                            // least as long as masses.
                            if (matchedMasses != null)
                            {
                                matchedMasses[matchIndex] = true;
                            }
                            double sigFigDif = Math.Abs(similarity.MassDifference + massAdjust);
                            // Scales the shifted mass error to its equivalent at mass 200.
                            // Example: mass 500, MassDifference 0.001 and offset -0.0005 give
                            // 0.0005 * 0.4 = 0.0002.
                            sigFigDif *= 200 / similarity.Mass;
                            if (sigFigDif > 0)
                            {
                                if (useIntensities)
                                {
                                    // A zero intensity difference is raised to 1e-7 so the
                                    // division stays finite. Identical intensities then give a
                                    // huge resolution, which the cap cuts to a contribution of 1.
                                    double intensityDif = similarity.IntensityDifference <= 0 ? 0.0000001 : similarity.IntensityDifference;
                                    // Equals GreaterIntensity / (error * intensity difference), so
                                    // small mass errors and similar intensities score higher.
                                    double resolution = 1 / (sigFigDif * intensityDif / similarity.GreaterIntensity);
                                    double outValue = Math.Min(_requiredResolution, resolution);
                                    probabilities[i] += outValue / _requiredResolution;
                                }
                                else
                                {
                                    // Continuing the example without intensities: 1 / 0.0002 =
                                    // 5000, which is under the 10000 cap, so this pair adds 0.5 to
                                    // the step.
                                    double resolution = 1 / sigFigDif;
                                    double outValue = Math.Min(_requiredResolution, resolution);
                                    probabilities[i] += outValue / _requiredResolution;
                                }
                            }
                            else
                            {
                                returnValue++;
                            }
                            matchCount++;
                            // The limit counts only matched pairs, taken in descending library
                            // intensity.
                            if (matchCount >= limit)
                            {
                                break;
                            }
                        }
                    }
                    // A strictly greater comparison keeps the earliest step when sums tie.
                    if (probabilities[i] > maxProb)
                    {
                        maxProb = probabilities[i];
                        indexMax = i;
                    }
                    massAdjust += _slideValue;
                }
            }
            returnValue = indexMax >= 0 ? probabilities[indexMax] : 0;
            return returnValue;
        }

        /// <summary>
        /// Runs only when both scans prefer centroids, and relies on both mass lists ascending.
        /// Each pass consumes the query peak, the library peak or both. The consumed peak is
        /// written with query intensities positive and library intensities negated.
        /// </summary>
        private void GetCorrelationMethod(Scan queryScan, Scan libraryScan, double[] resultIntensities, double tolerance,
            double[] resultMasses, ToleranceMode largestToleranceMode)
        {
            int resultMassIntensityIndex = 0;
            if (queryScan.PreferCentroids && libraryScan.PreferCentroids)
            {
                int queryPeakIndex = 0;
                int libraryPeakIndex = 0;
                while (queryPeakIndex < queryScan.PreferredMasses.Length && libraryPeakIndex < libraryScan.CentroidScan.Length)
                {
                    double queryPeakMass = queryScan.PreferredMasses[queryPeakIndex];
                    double libraryPeakMass = libraryScan.CentroidScan.Masses[libraryPeakIndex];
                    // Tolerance comes from the query mass, so in ppm mode it grows with mass: 5
                    // ppm at 500 gives 0.0025.
                    double massTolerance = GetMassTolerance(queryPeakMass, tolerance, largestToleranceMode);
                    // Last mass written so far, whether a pad or a peak. Front padding and
                    // recording a pair only happen above it.
                    double previousMass = 0;
                    if (resultMassIntensityIndex != 0)
                    {
                        previousMass = resultMasses[resultMassIntensityIndex - 1];
                    }
                    // When a list has no next peak, 10000 is used, so the back-padding bound falls
                    // to the other list's next mass or to 10000.
                    double nextQueryMass = _requiredResolution;
                    if (queryPeakIndex < queryScan.PreferredMasses.Length - 1)
                    {
                        nextQueryMass = queryScan.PreferredMasses[queryPeakIndex + 1];
                    }
                    double nextLibraryMass = _requiredResolution;
                    if (libraryPeakIndex < libraryScan.CentroidScan.Length - 1)
                    {
                        nextLibraryMass = libraryScan.CentroidScan.Masses[libraryPeakIndex + 1];
                    }
                    double nextMass = nextQueryMass < nextLibraryMass ? nextQueryMass : nextLibraryMass;
                    double queryIntensity = queryScan.PreferredIntensities[queryPeakIndex];
                    double libraryIntensity = libraryScan.CentroidScan.Intensities[libraryPeakIndex];
                    // The library peak is written alone when even the following library mass lies
                    // below the current query mass, so the library list catches up before any
                    // pairing is tried.
                    if (queryPeakMass > nextLibraryMass)
                    {
                        resultMassIntensityIndex = WriteOutputPoint(libraryPeakMass, -libraryIntensity, resultMasses, resultIntensities,
                            resultMassIntensityIndex);
                        libraryPeakIndex++;
                    }
                    else if (Math.Abs(queryPeakMass - libraryPeakMass) < massTolerance)
                    {
                        // Peaks within tolerance form a pair, and the written point carries the
                        // intensity difference. Example: query 500.001 at 80 and library 500.000
                        // at 100 give MassDifference 0.001, IntensityDifference 20 and
                        // GreaterIntensity 100.
                        resultMassIntensityIndex = PadOutputStreamInFrontOfNewMass(queryPeakMass, previousMass, _halfWidthOfSmoothing, massTolerance,
                            resultMasses, resultMassIntensityIndex);
                        if (queryPeakMass > previousMass)
                        {
                            resultMassIntensityIndex = WriteOutputPoint(queryPeakMass, queryIntensity - libraryIntensity,
                                resultMasses, resultIntensities, resultMassIntensityIndex);
                            var similarity = new Similarity
                            {
                                MassDifference = queryPeakMass - libraryPeakMass,
                                IntensityDifference = Math.Abs(queryIntensity - libraryIntensity),
                                GreaterIntensity =
                                    queryIntensity > libraryIntensity ? queryIntensity : libraryIntensity,
                                LibraryIntensity = libraryIntensity,
                                Mass = queryPeakMass
                            };
                            _similarities.Add(similarity);
                        }
                        // Both indices advance even when no Similarity was recorded, so each peak
                        // pairs at most once.
                        queryPeakIndex++;
                        libraryPeakIndex++;
                        resultMassIntensityIndex = PadOutputStreamInBackOfNewMass(queryPeakMass, nextMass, _halfWidthOfSmoothing, massTolerance,
                            resultMasses, resultMassIntensityIndex);
                    }
                    else if (queryPeakMass < libraryPeakMass)
                    {
                        resultMassIntensityIndex = PadOutputStreamInFrontOfNewMass(queryPeakMass, previousMass, _halfWidthOfSmoothing, massTolerance,
                            resultMasses, resultMassIntensityIndex);
                        if (queryPeakMass > previousMass)
                        {
                            resultMassIntensityIndex = WriteOutputPoint(queryPeakMass, queryIntensity, resultMasses, resultIntensities,
                                resultMassIntensityIndex);
                        }
                        queryPeakIndex++;
                        // Back padding after a lone query peak stops before the pending library
                        // peak as well as before the next peak.
                        double pad = nextMass < libraryPeakMass ? nextMass : libraryPeakMass;
                        resultMassIntensityIndex = PadOutputStreamInBackOfNewMass(queryPeakMass, pad, _halfWidthOfSmoothing, massTolerance,
                            resultMasses, resultMassIntensityIndex);
                    }
                    else
                    {
                        // Remaining case: the library peak is lower and outside tolerance, so it
                        // is written with its intensity negated.
                        resultMassIntensityIndex = PadOutputStreamInFrontOfNewMass(libraryPeakMass, previousMass, _halfWidthOfSmoothing,
                            massTolerance, resultMasses, resultMassIntensityIndex);
                        if (libraryPeakMass > previousMass)
                        {
                            resultMassIntensityIndex = WriteOutputPoint(libraryPeakMass, -libraryIntensity, resultMasses,
                                resultIntensities, resultMassIntensityIndex);
                        }
                        else
                        {
                            resultMassIntensityIndex = WriteOutputPoint(libraryPeakMass, -libraryIntensity, resultMasses,
                                resultIntensities, resultMassIntensityIndex);
                        }
                        libraryPeakIndex++;
                        resultMassIntensityIndex = PadOutputStreamInBackOfNewMass(libraryPeakMass, nextMass, _halfWidthOfSmoothing,
                            massTolerance, resultMasses, resultMassIntensityIndex);
                    }
                }
                // Leftover peaks of either list are written without any padding.
                if (queryPeakIndex < queryScan.PreferredMasses.Length)
                {
                    for (; queryPeakIndex < queryScan.PreferredMasses.Length; queryPeakIndex++)
                    {
                        resultMassIntensityIndex = WriteOutputPoint(queryScan.PreferredMasses[queryPeakIndex],
                            queryScan.PreferredIntensities[queryPeakIndex], resultMasses, resultIntensities, resultMassIntensityIndex);
                    }
                }
                if (libraryPeakIndex < libraryScan.CentroidScan.Length)
                {
                    for (; libraryPeakIndex < libraryScan.CentroidScan.Length; libraryPeakIndex++)
                    {
                        resultMassIntensityIndex = WriteOutputPoint(libraryScan.CentroidScan.Masses[libraryPeakIndex],
                            -libraryScan.CentroidScan.Intensities[libraryPeakIndex], resultMasses, resultIntensities,
                            resultMassIntensityIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Picks the coarser unit of the two, ranked Amu over Mmu over Ppm, together with its
        /// value. A first unit outside these three is kept as it is. Example: Ppm 5 and Mmu 2 give
        /// Mmu 2.
        /// </summary>
        private ToleranceMode GetLargestToleranceMode(ToleranceMode tm1, double res1, ToleranceMode tm2, double res2, out double tolerance)
        {
            ToleranceMode outMode = tm1;
            tolerance = res1;
            if (tm1 == ToleranceMode.Amu)
            {
            }
            else if (tm1 == ToleranceMode.Mmu)
            {
                if (tm2 == ToleranceMode.Amu)
                {
                    outMode = tm2;
                    tolerance = res2;
                }
            }
            else if (tm1 == ToleranceMode.Ppm)
            {
                if ((tm2 == ToleranceMode.Mmu) || (tm2 == ToleranceMode.Amu))
                {
                    outMode = tm2;
                    tolerance = res2;
                }
            }
            return outMode;
        }

        private double GetMassTolerance(double mass, double tolerance, ToleranceMode toleranceMode)
        {
            // 0.001 is returned for any unit other than the three handled. Example: Mmu 5 gives
            // 0.005, and Ppm 5 at mass 400 gives 0.002.
            double toleranceOut = 0.001;
            if (toleranceMode == ToleranceMode.Amu)
            {
                toleranceOut = tolerance;
            }
            else if (toleranceMode == ToleranceMode.Mmu)
            {
                toleranceOut = 0.001 * tolerance;
            }
            else if (toleranceMode == ToleranceMode.Ppm)
            {
                toleranceOut = mass * 0.000001 * tolerance;
            }
            return toleranceOut;
        }

        private int ListContains(double[] masses, double mass)
        {
            if (masses != null)
            {
                // The window is fixed at 5 ppm of the searched mass, regardless of the configured
                // tolerance, and the first index inside it wins.
                double tolerance = 0.000005 * mass;
                for (int index = 0; index < masses.Length; index++)
                {
                    double masse = masses[index];
                    if (Math.Abs(mass - masse) < tolerance)
                        return index;
                }
            }
            return -1;
        }

        /// <summary>
        /// Writes up to three masses after the peak, at peak + 2d, + 3d and + 4d, where d is the
        /// tolerance scaled by mass/200. It stops at the first mass past nextMass. Example: mass
        /// 500 with tolerance 0.0025 gives d 0.00625 and pads 500.0125, 500.01875 and 500.025. Only
        /// masses are written, so their intensity slots keep the default 0.
        /// </summary>
        private int PadOutputStreamInBackOfNewMass(double queryPeakMass, double nextMass, int halfWidthOfSmoothing, double massDelta,
            double[] resultMasses, int resultMassIntensityIndex)
        {
            massDelta *= queryPeakMass / 200;
            double toPad = queryPeakMass + massDelta;
            for (int index = 1; index < (1 + halfWidthOfSmoothing); index++)
            {
                double padMass = toPad + (index * massDelta);
                if (padMass > nextMass)
                {
                    break;
                }
                resultMasses[resultMassIntensityIndex] = padMass;
                resultMassIntensityIndex++;
            }
            return resultMassIntensityIndex;
        }

        /// <summary>
        /// Writes the masses peak - 3d, - 2d and - d, using the same d. A mass below previousMass
        /// is skipped rather than ending the loop, so no pad falls below what is already written.
        /// For mass 500 and d 0.00625 the pads are 499.98125, 499.9875 and 499.99375.
        /// </summary>
        private int PadOutputStreamInFrontOfNewMass(double queryPeakMass, double previousMass, int halfWidthOfSmoothing, double massDelta,
            double[] resultMasses, int resultMassIntensityIndex)
        {
            massDelta *= queryPeakMass / 200;
            double toPad = queryPeakMass - (halfWidthOfSmoothing * massDelta);
            for (int index = 0; index < halfWidthOfSmoothing; index++)
            {
                double padMass = toPad + (index * massDelta);
                if ((padMass < previousMass))
                {
                    continue;
                }
                resultMasses[resultMassIntensityIndex] = padMass;
                resultMassIntensityIndex++;
            }
            return resultMassIntensityIndex;
        }

        /// <summary>
        /// Writes the point to the centroid arrays at the shared cursor and to the padded arrays at
        /// the passed index, then returns that index plus one.
        /// </summary>
        private int WriteOutputPoint(double queryPeakMass, double queryIntensity, double[] resultMasses, double[] resultIntensities, int resultMassIntensityIndex)
        {
            resultCentroidMasses[_indexOfCentroidValue] = queryPeakMass;
            resultCentroidIntensities[_indexOfCentroidValue++] = queryIntensity;
            resultMasses[resultMassIntensityIndex] = queryPeakMass;
            resultIntensities[resultMassIntensityIndex] = queryIntensity;
            resultMassIntensityIndex = resultMassIntensityIndex + 1;
            return resultMassIntensityIndex;
        }

        /// <summary>
        /// One matched pair: the query mass, the signed query-minus-library mass difference, the
        /// absolute intensity difference, the larger intensity, and the library intensity used for
        /// sorting.
        /// </summary>
        public class Similarity
        {
            public double GreaterIntensity;
            public double IntensityDifference;
            public double LibraryIntensity;
            public double Mass;
            public double MassDifference;
        }

        /// <summary>
        /// Orders Peak objects by apex retention time, earliest first, and returns 0 when the times
        /// are equal.
        /// </summary>
        private class MySortByMassAscending : IComparer
        {
            int IComparer.Compare(object x, object y)
            {
                var first = (Peak)x;
                var second = (Peak)y;
                var compare = 0;
                const int Larger = 1;
                const int Smaller = -1;
                if (first.Apex.RetentionTime > second.Apex.RetentionTime)
                {
                    compare = Larger;
                }
                else if (first.Apex.RetentionTime < second.Apex.RetentionTime)
                {
                    compare = Smaller;
                }
                return compare;
            }
        }

        /// <summary>
        /// Orders Similarity records by library intensity, largest first, so the peak limit keeps
        /// the strongest library peaks.
        /// </summary>
        private class MySortSimsByIntensityDescending : IComparer
        {
            int IComparer.Compare(object x, object y)
            {
                var first = (Similarity)x;
                var second = (Similarity)y;
                var compare = 0;
                const int Larger = -1;
                const int Smaller = 1;
                if (first.LibraryIntensity > second.LibraryIntensity)
                {
                    compare = Larger;
                }
                else if (first.LibraryIntensity < second.LibraryIntensity)
                {
                    compare = Smaller;
                }
                return compare;
            }
        }
    }
}

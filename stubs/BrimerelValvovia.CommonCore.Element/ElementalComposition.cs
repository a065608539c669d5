// Stands in for the vendor's elemental-composition search (BrimerelValvovia.CommonCore.Element), written
// from the caller in 016 (ElementalCalculator). Candidate formulas are enumerated from the element ranges
// within the mass tolerance, filtered by ring and double bond count and the nitrogen rule, and ranked by the
// spectral distance between their simulated isotope pattern and the peaks of the scan.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BrimerelValvovia.CommonCore.Data.Business;

namespace BrimerelValvovia.CommonCore.Element
{
    public enum NitrogenRule
    {
        DoNotUse = 0,
        EvenElectronIons = 1,
        OddElectronIons = 2
    }

    /// <summary>Penalty, in standard deviations, for a theoretical peak missing from the scan.</summary>
    public enum MissingPacketPenaltyMode
    {
        Penalty1StdDevMode = 0,
        Penalty4StdDevMode = 1,
        Penalty16StdDevMode = 2,
        PenaltyClosestMatchMode = 3,
        PenaltyAutomaticMode = 4
    }

    public enum PatternNormalizationMode
    {
        NormModeBasePeak = 0,
        NormModeLinear = 1,
        NormModeQuadratic = 2
    }

    /// <summary>The allowed count range of one element.</summary>
    public class ElementSubset
    {
        public string Sign { get; set; }

        public double Mass { get; set; }

        public int NominalMass { get; set; }

        public int Minimum { get; set; }

        public int Maximum { get; set; }

        public bool InUse { get; set; }
    }

    /// <summary>The element ranges of a search, one per sign.</summary>
    public class ElementSubsetList : IEnumerable<ElementSubset>
    {
        private readonly List<ElementSubset> elements = new List<ElementSubset>();

        /// <summary>Adds an element, replacing one with the same sign.</summary>
        public void AddElement(ElementSubset element)
        {
            elements.RemoveAll(e => e.Sign == element.Sign);
            elements.Add(element);
        }

        public IEnumerator<ElementSubset> GetEnumerator() => elements.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Settings of an elemental-composition search.</summary>
    public class ElementalCompositionParameters
    {
        public ElementalCompositionParameters()
        {
            foreach (var e in new[] { Tuple.Create("C", 12.0, 100), Tuple.Create("H", 1.007825037, 200), Tuple.Create("N", 14.003074008, 10), Tuple.Create("O", 15.99491464, 20) })
            {
                ElementsSubset.AddElement(new ElementSubset { Sign = e.Item1, Mass = e.Item2, NominalMass = (int)Math.Round(e.Item2), Maximum = e.Item3, InUse = true });
            }
        }

        public ElementSubsetList ElementsSubset { get; } = new ElementSubsetList();

        public int Charge { get; set; } = 1;

        /// <summary>Expected mass error, ppm.</summary>
        public double ExpectedMassError { get; set; } = 2;

        /// <summary>Expected intensity error, percent of the base peak.</summary>
        public double ExpectedIntensityError { get; set; } = 10;

        public double HundredFitExpectedError { get; set; }

        public double ZeroFitExpectedError { get; set; }

        /// <summary>Theoretical peaks below this percent of the largest are not compared.</summary>
        public double IntensityThresholdPercentTheory { get; set; } = 1;

        public int KeepBest { get; set; } = 10;

        public ToleranceMode MassToleranceMode { get; set; } = ToleranceMode.Ppm;

        public string MassToleranceModeAsString { get; set; }

        public double MassToleranceValue { get; set; } = 5;

        public double MinRdbLimit { get; set; } = -1;

        public double MaxRdbLimit { get; set; } = 100;

        public MissingPacketPenaltyMode MissingPacketPenaltyMode { get; set; }

        public NitrogenRule NitrogenRule { get; set; }

        public string NitrogenRuleForBinding { get; set; }

        public PatternNormalizationMode NormalizationMode { get; set; }

        public int Resolution { get; set; }
    }

    /// <summary>One candidate formula.</summary>
    public class ElementalCompositionResult
    {
        public string Formula { get; set; }

        /// <summary>Theoretical m/z of the formula at the search charge.</summary>
        public double Mass { get; set; }

        public double RdbEquivalents { get; set; }

        /// <summary>Distance between simulated and measured pattern, in standard deviations.</summary>
        public double SpectralDistance { get; set; }

        public double Score { get; set; }
    }

    /// <summary>Converts spectral distances to fit percentages.</summary>
    public class Composition
    {
        /// <summary>Distance that gives a fit of 0 %.</summary>
        public double Sd0PercentFitInStddev { get; set; }

        /// <summary>Distance that gives a fit of 100 %.</summary>
        public double Sd100PercentFitInStddev { get; set; }

        /// <summary>100 % up to Sd100PercentFitInStddev, 0 % from Sd0PercentFitInStddev, linear between.</summary>
        public double SdConvertDistanceToFit(double distance)
        {
            if (distance <= Sd100PercentFitInStddev)
            {
                return 100;
            }
            if (distance >= Sd0PercentFitInStddev)
            {
                return 0;
            }
            return 100 * (Sd0PercentFitInStddev - distance) / (Sd0PercentFitInStddev - Sd100PercentFitInStddev);
        }
    }

    /// <summary>Searches the formulas that explain a measured mass and its isotope pattern.</summary>
    public class SpectralDistance
    {
        private readonly ElementTableBase table = new RepresentativeElements();

        /// <summary>
        /// Candidates for the m/z mass, best (smallest spectral distance) first, at most KeepBest.
        /// Noise is the noise at the peak; measured peaks below it are not matched.
        /// </summary>
        public List<ElementalCompositionResult> GetElementalComposition(ElementalCompositionParameters parameters, double mass, double noise, Scan scan)
        {
            var elements = parameters.ElementsSubset.Where(e => e.InUse && e.Maximum >= e.Minimum && e.Maximum > 0)
                .OrderByDescending(e => e.Mass).ToList();
            var charge = parameters.Charge;
            var neutral = charge == 0 ? mass : mass * Math.Abs(charge) + charge * Simulation.ElectronMass;
            var tolerance = ToDa(parameters.MassToleranceMode, parameters.MassToleranceValue, mass) * Math.Max(1, Math.Abs(charge));
            var results = new List<ElementalCompositionResult>();
            if (elements.Count == 0 || tolerance <= 0)
            {
                return results;
            }

            // The most mass the elements from index i on can still add.
            var maxRest = new double[elements.Count + 1];
            for (var i = elements.Count - 1; i >= 0; i--)
            {
                maxRest[i] = maxRest[i + 1] + elements[i].Maximum * elements[i].Mass;
            }
            var counts = new int[elements.Count];
            Enumerate(0, 0.0);

            void Enumerate(int index, double sum)
            {
                if (index == elements.Count)
                {
                    if (Math.Abs(sum - neutral) <= tolerance)
                    {
                        AddCandidate(elements, counts, parameters, noise, scan, results);
                    }
                    return;
                }
                var element = elements[index];
                for (var n = element.Minimum; n <= element.Maximum; n++)
                {
                    var partial = sum + n * element.Mass;
                    if (partial > neutral + tolerance)
                    {
                        break;
                    }
                    if (partial + maxRest[index + 1] < neutral - tolerance)
                    {
                        continue;
                    }
                    counts[index] = n;
                    Enumerate(index + 1, partial);
                }
                counts[index] = 0;
            }

            return results.OrderBy(r => r.SpectralDistance).ThenBy(r => Math.Abs(r.Mass - mass))
                .Take(Math.Max(1, parameters.KeepBest)).ToList();
        }

        private static double ToDa(ToleranceMode mode, double value, double mass)
        {
            switch (mode)
            {
                case ToleranceMode.Amu:
                    return value;
                case ToleranceMode.Mmu:
                    return value / 1000;
                case ToleranceMode.Ppm:
                    return mass * value / 1e6;
                default:
                    return 0;
            }
        }

        private void AddCandidate(List<ElementSubset> elements, int[] counts, ElementalCompositionParameters parameters, double noise, Scan scan, List<ElementalCompositionResult> results)
        {
            var pairs = new List<KeyValuePair<string, int>>();
            var rdb = 1.0;
            for (var i = 0; i < elements.Count; i++)
            {
                if (counts[i] == 0)
                {
                    continue;
                }
                var isotopes = table.FindIsotopes(elements[i].Sign);
                if (isotopes == null)
                {
                    return;
                }
                rdb += counts[i] * isotopes.Valence;
                pairs.Add(new KeyValuePair<string, int>(elements[i].Sign, counts[i]));
            }
            if (rdb < parameters.MinRdbLimit || rdb > parameters.MaxRdbLimit)
            {
                return;
            }
            // Even-electron ions have a half-integer ring and double bond count, odd-electron ions an
            // integer one.
            var isInteger = Math.Abs(rdb - Math.Round(rdb)) < 1e-6;
            if ((parameters.NitrogenRule == NitrogenRule.EvenElectronIons && isInteger)
                || (parameters.NitrogenRule == NitrogenRule.OddElectronIons && !isInteger))
            {
                return;
            }

            var formula = FormulaParser.ToFormula(pairs);
            var simulation = new Simulation { AbundanceData = table, FormulaToSimulate = formula, Charge = parameters.Charge };
            var pattern = simulation.Simulate();
            if (pattern == null)
            {
                return;
            }
            results.Add(new ElementalCompositionResult
            {
                Formula = formula,
                Mass = simulation.MonoisotopicMass,
                RdbEquivalents = rdb,
                SpectralDistance = Distance(pattern, simulation.MonoisotopicMass, parameters, noise, scan)
            });
        }

        /// <summary>
        /// Root mean square of the mass deviations (in units of ExpectedMassError) and intensity
        /// deviations (in units of ExpectedIntensityError) of the theoretical peaks above the
        /// threshold. Measured intensities are scaled so that the measured peak at the
        /// monoisotopic mass matches the theory. A theoretical peak with no measured peak above the
        /// noise within the tolerance counts as the penalty of MissingPacketPenaltyMode.
        /// </summary>
        private static double Distance(SimulationResult[] pattern, double monoisotopic, ElementalCompositionParameters parameters, double noise, Scan scan)
        {
            var masses = scan?.PreferredMasses ?? new double[0];
            var intensities = scan?.PreferredIntensities ?? new double[0];
            var tolerance = ToDa(parameters.MassToleranceMode, parameters.MassToleranceValue, monoisotopic);
            var expectedMass = Math.Max(1e-9, parameters.ExpectedMassError * monoisotopic / 1e6);
            var expectedIntensity = Math.Max(1e-9, parameters.ExpectedIntensityError);
            var penalty = parameters.MissingPacketPenaltyMode == MissingPacketPenaltyMode.Penalty1StdDevMode ? 1.0
                : parameters.MissingPacketPenaltyMode == MissingPacketPenaltyMode.Penalty16StdDevMode ? 16.0 : 4.0;

            int Match(double mz)
            {
                var best = -1;
                for (var i = 0; i < masses.Length && i < intensities.Length; i++)
                {
                    if (intensities[i] > noise && Math.Abs(masses[i] - mz) <= tolerance && (best < 0 || intensities[i] > intensities[best]))
                    {
                        best = i;
                    }
                }
                return best;
            }

            var mono = pattern.OrderBy(p => Math.Abs(p.Mass - monoisotopic)).First();
            var monoMatch = Match(mono.Mass);
            var scale = monoMatch >= 0 ? mono.Intensity / intensities[monoMatch] : 0;
            var sum = 0.0;
            var n = 0;
            foreach (var peak in pattern.Where(p => p.Intensity >= parameters.IntensityThresholdPercentTheory))
            {
                var match = Match(peak.Mass);
                if (match < 0)
                {
                    sum += 2 * penalty * penalty;
                }
                else
                {
                    var dm = (masses[match] - peak.Mass) / expectedMass;
                    var di = (intensities[match] * scale - peak.Intensity) / expectedIntensity;
                    sum += dm * dm + di * di;
                }
                n += 2;
            }
            return n == 0 ? 0 : Math.Sqrt(sum / n);
        }
    }
}

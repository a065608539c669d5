// Stands in for the vendor's isotope-pattern simulation (BrimerelValvovia.CommonCore.Element), written from
// the callers in 010, 016, 018 and 023. The pattern is computed by convolving the isotope distributions of
// the elements; peaks of the same nominal mass are merged into one at their abundance-weighted mass, as a
// centroid at the resolving powers the callers use. Centroid algorithm, resolving power, merge width, fast
// mode, charge width, adduct concentration and the peptide flag are kept but do not change the result.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace BrimerelValvovia.CommonCore.Element
{
    public enum CentroidAlgorithm
    {
        Gaussian,
        GaussianFit,
        ExactAllPeaks,
        Orbitrap,
        FastCentroid
    }

    /// <summary>One simulated peak.</summary>
    public class SimulationResult
    {
        public double Mass { get; set; }

        public double Intensity { get; set; }
    }

    /// <summary>Figures of a simulated formula.</summary>
    public class FormulaStatistics
    {
        public double LargestIsotopeMass { get; set; }
    }

    /// <summary>Simulates the isotope pattern of a formula.</summary>
    public class Simulation
    {
        public enum Concentration
        {
            None,
            Low
        }

        public enum OutputStyle
        {
            /// <summary>Intensities as abundance fractions summing to 1.</summary>
            Absolute,
            /// <summary>Neutral masses whatever the charge; intensities in percent of the largest peak.</summary>
            Neutral,
            /// <summary>Masses of the charged ion; intensities in percent of the largest peak.</summary>
            AveragedCentroided
        }

        /// <summary>Mass of the electron, taken off per positive charge.</summary>
        internal const double ElectronMass = 0.000548579909;

        /// <summary>Peaks below this share of the largest one are dropped while convolving.</summary>
        private const double Cutoff = 1e-12;

        private static readonly ConcurrentDictionary<string, Distribution> Cache = new ConcurrentDictionary<string, Distribution>();

        private ElementTableBase abundanceData;

        /// <summary>The element table; RepresentativeElements unless set.</summary>
        public ElementTableBase AbundanceData
        {
            get { return abundanceData ?? (abundanceData = new RepresentativeElements()); }
            set { abundanceData = value; }
        }

        public string FormulaToSimulate { get; set; }

        public int Charge { get; set; } = 1;

        public int ChargeWidth { get; set; }

        public bool IsPeptide { get; set; }

        /// <summary>Adds H2O to the formula.</summary>
        public bool AddWater { get; set; }

        public string Adduct { get; set; }

        public Concentration AdductConcentration { get; set; }

        public double MergeWidth { get; set; }

        public bool FastCentroidMode { get; set; }

        public OutputStyle Style { get; set; } = OutputStyle.AveragedCentroided;

        public double ResolvingPower { get; set; }

        public CentroidAlgorithm CentroidAlgorithm { get; set; }

        /// <summary>Mass of the most intense peak of the last simulation; 0 when it failed.</summary>
        public double LargestIsotopeMass { get; private set; }

        /// <summary>Mass of the peak made of the most abundant isotope of each element, from the last simulation.</summary>
        public double MonoisotopicMass { get; private set; }

        /// <summary>Empties the cache of element distributions.</summary>
        public static void ClearCaches()
        {
            Cache.Clear();
        }

        /// <summary>Simulates and returns the figures of the formula.</summary>
        public FormulaStatistics Analyze()
        {
            Simulate();
            return new FormulaStatistics { LargestIsotopeMass = LargestIsotopeMass };
        }

        /// <summary>
        /// Returns the peaks in mass order, or null when the formula is empty or cannot be parsed.
        /// </summary>
        public SimulationResult[] Simulate()
        {
            LargestIsotopeMass = 0;
            MonoisotopicMass = 0;
            List<KeyValuePair<string, int>> counts;
            try
            {
                counts = new FormulaParser(AbundanceData).Parse((FormulaToSimulate ?? string.Empty) + (AddWater ? "H2O" : string.Empty));
            }
            catch (FormatException)
            {
                return null;
            }
            if (counts.Count == 0)
            {
                return null;
            }

            var pattern = new Distribution(new[] { 1.0 }, new[] { 0.0 });
            foreach (var pair in counts)
            {
                var isotopes = AbundanceData.FindIsotopes(pair.Key);
                MonoisotopicMass += isotopes.MassArray()[0] * pair.Value;
                pattern = pattern.Convolve(Power(isotopes, pair.Value));
            }

            var charge = Style == OutputStyle.Neutral ? 0 : Charge;
            var largest = pattern.Abundances.Max();
            var results = new List<SimulationResult>();
            for (var i = 0; i < pattern.Abundances.Length; i++)
            {
                if (pattern.Abundances[i] <= 0)
                {
                    continue;
                }
                results.Add(new SimulationResult
                {
                    Mass = ToMz(pattern.Masses[i], charge),
                    Intensity = Style == OutputStyle.Absolute ? pattern.Abundances[i] : pattern.Abundances[i] * 100 / largest
                });
            }
            MonoisotopicMass = ToMz(MonoisotopicMass, charge);
            LargestIsotopeMass = results.OrderByDescending(r => r.Intensity).First().Mass;
            return results.ToArray();
        }

        internal static double ToMz(double mass, int charge) => charge == 0 ? mass : (mass - charge * ElectronMass) / Math.Abs(charge);

        /// <summary>Distribution of count atoms of one element, cached by isotopes and count.</summary>
        private static Distribution Power(ElementIsotopes isotopes, int count)
        {
            var masses = isotopes.MassArray();
            var abundances = isotopes.AbundanceArray();
            var key = isotopes.Symbol + "|" + string.Join(",", abundances) + "|" + count;
            return Cache.GetOrAdd(key, k =>
            {
                var nominal = masses.Select(m => (int)Math.Round(m)).ToArray();
                var low = nominal.Min();
                var single = new Distribution(new double[nominal.Max() - low + 1], new double[nominal.Max() - low + 1]);
                for (var i = 0; i < masses.Length; i++)
                {
                    single.Abundances[nominal[i] - low] += abundances[i];
                    single.Masses[nominal[i] - low] = masses[i];
                }
                var result = new Distribution(new[] { 1.0 }, new[] { 0.0 });
                for (var n = count; n > 0; n >>= 1)
                {
                    if ((n & 1) == 1)
                    {
                        result = result.Convolve(single);
                    }
                    if (n > 1)
                    {
                        single = single.Convolve(single);
                    }
                }
                return result;
            });
        }

        /// <summary>Abundances and mean masses by nominal mass.</summary>
        private class Distribution
        {
            public Distribution(double[] abundances, double[] masses)
            {
                Abundances = abundances;
                Masses = masses;
            }

            public double[] Abundances { get; }

            public double[] Masses { get; }

            public Distribution Convolve(Distribution other)
            {
                var length = Abundances.Length + other.Abundances.Length - 1;
                var abundances = new double[length];
                var weighted = new double[length];
                for (var i = 0; i < Abundances.Length; i++)
                {
                    for (var j = 0; j < other.Abundances.Length; j++)
                    {
                        var p = Abundances[i] * other.Abundances[j];
                        abundances[i + j] += p;
                        weighted[i + j] += p * (Masses[i] + other.Masses[j]);
                    }
                }
                var max = abundances.Max();
                var first = Array.FindIndex(abundances, a => a >= max * Cutoff);
                var last = Array.FindLastIndex(abundances, a => a >= max * Cutoff);
                var kept = last - first + 1;
                var masses = new double[kept];
                for (var k = 0; k < kept; k++)
                {
                    var a = abundances[first + k];
                    masses[k] = a > 0 ? weighted[first + k] / a : 0;
                }
                return new Distribution(abundances.Skip(first).Take(kept).ToArray(), masses);
            }
        }
    }
}

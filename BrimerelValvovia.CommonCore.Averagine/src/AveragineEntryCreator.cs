using System.Linq;
using BrimerelValvovia.CommonCore.Element;

namespace BrimerelValvovia.CommonCore.Averagine
{
    /// <summary>
    /// Simulates one averagine table entry: the isotope distribution of Formula, keeping the peaks
    /// that at least one of Isotopes simulated molecules falls into.
    /// </summary>
    public class AveragineEntryCreator : ISmallTask
    {
        public ElementTableBase ElementTable { get; set; }

        public string Formula { get; set; }

        public double Mass { get; set; }

        public AveraginePerformanceOptions Options { get; set; }

        public long Isotopes { get; set; }

        public bool SimulateUseParallel { get; set; }

        public int DefaultResolution { get; set; }

        /// <summary>Gets the simulated entry, at Mass.</summary>
        public AveragineEntry Entry { get; private set; }

        /// <summary>
        /// Gets the mass of the first kept peak minus the monoisotopic mass; about 0 unless the
        /// monoisotopic peak was dropped for too few simulated molecules.
        /// </summary>
        public double MassError { get; private set; }

        public void Run()
        {
            var simulation = new Simulation
            {
                AbundanceData = ElementTable,
                FormulaToSimulate = Formula,
                Charge = 0,
                ResolvingPower = DefaultResolution,
                Style = Simulation.OutputStyle.Absolute
            };
            var peaks = simulation.Simulate();
            var minimum = Isotopes > 0 ? 1.0 / Isotopes : 0.0;
            var kept = peaks == null ? new SimulationResult[0] : peaks.Where(p => p.Intensity >= minimum).ToArray();
            Entry = new AveragineEntry(kept.Length, Mass);
            if (kept.Length == 0)
            {
                MassError = double.MaxValue;
                return;
            }
            var largest = kept.Max(p => p.Intensity);
            for (var i = 0; i < kept.Length; i++)
            {
                Entry.SetIntensity(kept[i].Intensity * 100 / largest, i);
            }
            MassError = kept[0].Mass - simulation.MonoisotopicMass;
        }
    }
}

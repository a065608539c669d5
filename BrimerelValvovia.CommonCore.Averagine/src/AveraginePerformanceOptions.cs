using System;

namespace BrimerelValvovia.CommonCore.Averagine
{
    /// <summary>
    /// Settings for building an averagine table: how many isotopic molecules are simulated per
    /// entry, the carbon 13 share and how the work is spread over threads.
    /// </summary>
    public class AveraginePerformanceOptions : ICloneable
    {
        /// <summary>Gets or sets whether the options are estimated per entry mass.</summary>
        public bool AutoEstimate { get; set; }

        /// <summary>Gets or sets the simulated isotopic molecules, in millions; peaks with a smaller share are dropped.</summary>
        public int MillionsOfIsotopes { get; set; } = 1;

        /// <summary>Gets or sets whether lower masses get fewer simulated molecules.</summary>
        public bool ReduceIsotopesForLowerMasses { get; set; }

        /// <summary>Gets or sets the mass step below the largest mass that halves the simulated molecules.</summary>
        public double HalfIsotopesMassStep { get; set; } = 5000;

        /// <summary>Gets or sets whether the carbon 13 share is Carbon13Percent instead of the natural one.</summary>
        public bool UseCustomCarbonRatio { get; set; }

        /// <summary>Gets or sets the carbon 13 share, percent.</summary>
        public double Carbon13Percent { get; set; } = 1.1;

        /// <summary>Gets or sets whether entries are simulated on several threads.</summary>
        public bool UseParallelCode { get; set; } = true;

        /// <summary>Gets or sets the number of threads.</summary>
        public int WorkersToQueue { get; set; } = Environment.ProcessorCount;

        /// <summary>
        /// Sets the simulated molecules for a mass: one million per started 10000 Da, reduced for
        /// lower masses, and one thread per processor.
        /// </summary>
        public void EstimateOptionsAtMass(double mass)
        {
            MillionsOfIsotopes = Math.Max(1, (int)Math.Ceiling(mass / 10000));
            ReduceIsotopesForLowerMasses = true;
            WorkersToQueue = Environment.ProcessorCount;
        }

        /// <summary>Returns a copy of the options.</summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}

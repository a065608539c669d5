using System;
using System.Collections.Generic;

using BrimerelValvovia.ElementalComposition.Enumerations;

namespace BrimerelValvovia.ElementalComposition
{
    /// <summary>
    /// Structure for Label peaks
    /// </summary>
    public class LabelPeak
    {
        /// <summary>
        /// Gets or sets the Baseline
        /// </summary>
        public double Baseline { get; set; }
        /// <summary>
        /// Gets or sets the Charge
        /// </summary>
        public double Charge { get; set; }
        /// <summary>
        /// Gets or sets the List of Label peak options
        /// </summary>
        public List<LabelOptions> Flags { get; set; }
        /// <summary>
        /// Gets or sets the Intensity
        /// </summary>
        public double Intensity { get; set; }
        /// <summary>
        /// Gets or sets the Mass
        /// </summary>
        public double Mass { get; set; }
        /// <summary>
        /// Gets or sets the Noise
        /// </summary>
        public double Noise { get; set; }
        /// <summary>
        /// Gets or sets the Resolution
        /// </summary>
        public double Resolution { get; set; }
    }
}

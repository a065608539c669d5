/*
 * Carries four parallel lists of doubles: accuracies, resolutions, masses and intensities. All are
 * null until set, and no lengths are checked.
 */
using System;
using System.Collections.Generic;

namespace BrimerelValvovia.LibrarySearch.SearchCore
{
    public class RenriNorIntensityParameter
    {
        public List<Double> ArrayAccuracies { get; set; }

        public List<Double> PreferredResolutions { get; set; }

        public List<Double> PreferredMasses { get; set; }

        public List<Double> PreferredIntensities { get; set; }
    }
}

/*
 * Represents one spectrum segment passed to ElementalCalculator, which walks its Peaks and stores
 * the search parameter object in ElementalSearchOptions.
 */
using BrimerelValvovia.CommonCore.Data.FilterEnums;
using BrimerelValvovia.ElementalComposition.Interfaces;

namespace BrimerelValvovia.ElementalComposition
{
    public class SpectrumData : ISpectrumData
    {
        /// <summary>
        /// A null array makes the calculator skip this segment, though its options are still set.
        /// </summary>
        public PeakData[] Peaks
        {
            get;
            set;
        }


        public double LowMass
        {
            get;
            set;
        }

        public double HighMass
        {
            get;
            set;
        }

        public MassAnalyzerType AnalyzerType
        {
            get;
            set;
        }

        public bool IsCentroid
        {
            get;
            set;
        }

        public int ScanNumber
        {
            get;
            set;
        }

        public double RetentionTime
        {
            get;
            set;
        }

        public string Filter
        {
            get;
            set;
        }

        /// <summary>
        /// Set by the calculator to the caller's shared parameter object, not to a copy.
        /// </summary>
        public IElementalCompositionParams ElementalSearchOptions
        {
            get;
            set;
        }
    }
}

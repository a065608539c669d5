using System.Linq;

namespace BrimerelValvovia.ElementalComposition
{
    /// <summary>
    /// One candidate formula proposed for a labelled peak, built by ElementalCalculator and
    /// appended to PeakData.ElementalResults.
    /// </summary>
    public class CompositionResult
    {
        public string Formula
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a Ring and double bond equivalent value for the formula.
        /// </summary>
        public double RDB { get; set; }

        /// <summary>
        /// parts per million value of difference from search mass.
        /// </summary>
        public double DeltaPPM
        {
            // Difference of peak label mass minus theoretical mass, in the unit of the search
            // tolerance mode (Da, mDa or ppm), so it is not always ppm; NaN when either mass is
            // zero.
            get;
            set;
        }

        /// <summary>
        /// Gets the formula formatted using FormulaFormat.ToStringWithSubscripts extension
        /// </summary>
        public string DisplayFormula { get; set; }

        /// <summary>
        /// Gets and sets Threotical Mass of the formula
        /// </summary>
        public double TheroticalMass
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the the percentage that the formula matches the Experimental data
        /// </summary>
        public double CombinedFit
        {
            // Fit score converted from SpectralDistance using the zero-fit and hundred-fit
            // expected errors of the search.
            get;
            set;
        }

        /// <summary>
        /// Gets Spectral Distance
        /// </summary>
        public double SpectralDistance
        {
            get;
            set;
        }

        /// <summary>
        /// Always set to an empty array by the calculator.
        /// </summary>
        public string[] TopTitles
        {
            get;
            set;
        }
    }
}

using BrimerelValvovia.ElementalComposition.Interfaces;

namespace BrimerelValvovia.ElementalComposition
{
    /// <summary>
    /// Class to manage the synchronization between the Element History Panel, Spectrum Panel and the Element in Formula Panel
    /// </summary>
    public class ElementalCompDataManager : IElementalCompDataManager
    {
        #region Public methods

        /// <summary>
        /// Creates the default Element Parameters to be used as Default values in the components 
        /// </summary>
        /// <returns>The Element parameters with their default values </returns>
        public IElementalCompositionParams CreateDefaultElementalCompositionParams()
        {
            // Starting settings for a new search; unit 1 with tolerance 20 means 20 ppm.
            IElementalCompositionParams parameters;

            parameters = new ElementalCompositionParams();

            // One candidate per peak by default; KeepBest is left at zero and is raised to
            // MaxResults when the parameters are passed to the search.
            parameters.MaxResults = 1;
            // An RDB range from -0.5 to 100.
            parameters.RDBMin = -0.5;
            parameters.RDBMax = 100;
            parameters.MassTolerance = 20;
            parameters.MassToleranceUnit = 1;
            parameters.Charge = 1;
            parameters.NitrogenRuleToUse = 0;
            parameters.UseRepresentativeElements = true;
            // Distance-to-fit bounds: 1 standard deviation maps to 0 percent fit and 0.2 to 100
            // percent.
            parameters.ZeroFitExpectedError = 1;
            parameters.HundredFitExpectedError = 0.2;
            parameters.AbsoluteIntensityError = true;
            parameters.WeightIntensityErrorByAbundance = true;
            parameters.WeightMassErrorByAbundance = true;
            parameters.AutomaticIntensityThreshold = false;
            parameters.ExpectedIntensityError = 10;
            parameters.ExpectedMassError = 10;
            // These integer codes are cast to library enums by the calculator, so they must stay
            // valid values there.
            parameters.CentroidAlgorithm = 3;
            parameters.IntensityThresholdPercentTheory = 0.1;
            parameters.MissingPacketPenaltyMode = 3;
            parameters.NormalizationMode = 2;

            return parameters;
        }
        #endregion
    }
}

using System;

namespace BrimerelValvovia.ElementalComposition.Interfaces
{
    /// <summary>
    /// Cloneable so a search can work on its own copy of the settings.
    /// </summary>
    public interface IElementalCompositionParams : ICloneable
    {
        int ScanNumber { get; set; }

        double Mass { get; set; }

        int ResolvingPower { get; set; }

        int KeepBest { get; set; }

        double RDBMax { get; set; }
        double RDBMin { get; set; }

        double MassTolerance { get; set; }

        int Charge { get; set; }

        /// <summary>
        /// Stored as an int; it is assumed to hold a DataBrowserToleranceMode value.
        /// </summary>
        int MassToleranceUnit { get; set; }

        /// <summary>
        /// Stored as an int; it is assumed to hold a NitrogenRule value.
        /// </summary>
        int NitrogenRuleToUse { get; set; }

        int MaxResults { get; set; }

        /// <summary>
        /// Save all the parameters of the elemental composition using a specific name
        /// </summary>
        /// <param name="fileName">Name of the file to save</param>
        void SaveElementalComposition(string fileName);

        /// <summary>
        /// Load all the parameters of the elemental composition using a specific name
        /// </summary>
        /// <param name="fileName">Name of the file to load</param>
        void LoadElementalComposition(string fileName);

        /// <summary>
        /// Use the Automatic mode and uses the 'mmu' for fit grading
        /// False - Use '%(mass)'
        /// True - Use 'mmu' only
        /// </summary>
        bool UseRepresentativeElements { get; set; }

        /// <summary>
        /// Fit percent estimate percent error for 0% fit
        /// </summary>
        double ZeroFitExpectedError { get; set; }

        /// <summary>
        /// Fit percent estimate percent error for 100% fit
        /// </summary>
        double HundredFitExpectedError { get; set; }

        /// <summary>
        /// Use absolute intensity value instead of relative
        /// </summary>
        bool AbsoluteIntensityError { get; set; }

        /// <summary>
        /// Weight fit by isotope probability
        /// </summary>
        bool WeightIntensityErrorByAbundance { get; set; }

        /// <summary>
        /// Weight fit by isotope probability
        /// </summary>
        bool WeightMassErrorByAbundance { get; set; }

        /// <summary>
        /// Set threshold and noise assumptions to 0% signal/noise
        /// </summary>
        bool AutomaticIntensityThreshold { get; set; }

        /// <summary>
        /// Weight fit by an expected intensity percent error
        /// </summary>
        double ExpectedIntensityError { get; set; }

        /// <summary>
        /// Weight fit by an expected mass percent error
        /// </summary>
        double ExpectedMassError { get; set; }

        /// <summary>
        /// Intensity threshold
        /// </summary>
        double IntensityThresholdPercentTheory { get; set; }
        /// <summary>
        /// Centroid algorithm mode ( TSQ, GCQ, MAT, FTOrbitrap)
        /// </summary>
        int CentroidAlgorithm { get; set; }

        /// <summary>
        /// Enum of Missing Packet Mode in Advance Option
        /// </summary>
        int MissingPacketPenaltyMode { get; set; }

        /// <summary>
        /// Enum of Normalization Mode in Advance Option
        /// </summary>
        int NormalizationMode { get; set; }
    }
}

/*
 * For every segment and every peak with positive intensity and a positive label mass, this builds
 * a search parameter set, runs a SpectralDistance elemental-composition search at that mass, and
 * appends the best hits to the peak as CompositionResult entries. CopyElementalParameters merges
 * the caller's parameters with the defaults and the element table. The scan's preferred noise,
 * resolution and intensity arrays, found through the nearest preferred-mass index, supply per-peak
 * values, and UpdateElementalResults scores and converts each hit. The caller's elementParams
 * object is mutated throughout and shared by all segments, and the input segment list is changed
 * in place and returned.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.CommonCore.Data.FilterEnums;
using BrimerelValvovia.CommonCore.Element;
using BrimerelValvovia.ElementalComposition.Interfaces;

namespace BrimerelValvovia.ElementalComposition
{
    public class ElementalCalculator : IElementalCalculator
    {
        #region Constants and Fields

        /// <summary>
        ///  Epsilon used to compare double numbers
        /// </summary>
        private const double Epsilon = 1E-15;

        #endregion

        #region Properties

        /// <summary>
        ///  The mass Analyzer Type
        /// </summary>
        public MassAnalyzerType AnalyzerType { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Calculates the Elemental Composition for the peak in the specified segments 
        /// </summary>
        /// <param name="elementParams">
        /// The Elemental composition parameter
        /// </param>
        /// <param name="defaultElementParams">
        /// The default Elemental composition parameter
        /// </param>
        /// <param name="scanObject">
        /// The current scan
        /// </param>
        /// <param name="elementsInFormula">
        /// The Elements in formula
        /// </param>
        /// <param name="dataSegments">
        /// The data segments
        /// </param>
        /// <returns>
        /// Returns the List of segments that includes Elemental composition result
        /// </returns>
        public List<ISpectrumData> CalculateElementalComposition(
            IElementalCompositionParams elementParams,
            IElementalCompositionParams defaultElementParams,
            Scan scanObject,
            ObservableCollection<ElementData> elementsInFormula,
            List<ISpectrumData> dataSegments)
        {         
            // Returns null when the scan, its preferred masses, the parameters or the segment list
            // are missing. defaultElementParams is not checked here but is read for every valid
            // peak, so callers must supply it.
            if (scanObject == null || scanObject.PreferredMasses == null || elementParams == null || dataSegments == null)
            { 
                return null;
            }

            // Stored once so that each peak can reset ScanNumber on the shared parameters before
            // its search.
            var scanNumber = scanObject.ScanStatistics.ScanNumber;
            elementParams.ScanNumber = scanObject.ScanStatistics.ScanNumber;

            foreach (var segment in dataSegments)
            {
                // Every segment receives the same parameter object, even a segment with no peaks,
                // so after the loop each segment's options show the Mass of the last peak
                // searched.
                segment.ElementalSearchOptions = elementParams;

                if (segment.Peaks == null)
                {
                    continue;
                }

                foreach (var peak in segment.Peaks)
                {
                    // Null peaks and peaks with zero or negative intensity are skipped and get no
                    // results.
                    if (peak == null || peak.Intensity <= 0)
                    {
                        continue;
                    }

                    var isValid = false;
                    // Double.Equals treats NaN as equal to NaN, so this rejects a NaN label mass;
                    // zero and negative values fail the second test.
                    if (!peak.LabelPeak.Equals(Double.NaN) && peak.LabelPeak > 0)
                    {
                        isValid = true;
                    }

                    if (!isValid)
                    {
                        continue;
                    }

                    elementParams.Mass = peak.LabelPeak;
                    elementParams.ScanNumber = scanNumber;

                    // One nearest-mass index serves the noise, resolution and intensity arrays.
                    // Each lookup is range-checked on its own, so an index of -1 or past the end
                    // of an array gives 0 for that value.
                    var index = scanObject.PreferredMasses.Nearest(elementParams.Mass);
                    var spectralDistance = new SpectralDistance();
       
                    var commonCoreElementParams = CopyElementalParameters(
                                                    elementParams,
                                                    defaultElementParams,
                                                    elementsInFormula);

                    var noise = index > -1 && index < scanObject.PreferredNoises.Count()
                        ? scanObject.PreferredNoises[index]
                        : 0;

                    var profileResolution = commonCoreElementParams.Resolution;
                    // The scan's resolution at the index, truncated to int, is used when it is
                    // positive; for example, 45000.8 gives 45000. A value of 0, a negative value
                    // or a bad index falls back to ResolvingPower from the parameters.
                    var resolutionToElement = index > -1 && index < scanObject.PreferredResolutions.Count() && (int)scanObject.PreferredResolutions[index] > 0 ? (int)scanObject.PreferredResolutions[index] : profileResolution;
                    commonCoreElementParams.Resolution = resolutionToElement;

                    var intensity = index > -1 && index < scanObject.PreferredIntensities.Count()
                        ? scanObject.PreferredIntensities[index]
                        : 0;

                    // The search receives the label mass, the matched noise and the whole scan.
                    var compositions = spectralDistance.GetElementalComposition(
                                                                   commonCoreElementParams,
                                                                   elementParams.Mass,
                                                                   noise,
                                                                   scanObject);

                    if (compositions != null &&
                         compositions.Any())
                    {
                        // MaxResults was just overwritten from the defaults, so the default's
                        // value caps the count. With MaxResults 1 only the first composition
                        // returned is kept, and 0 or less keeps none.
                        compositions.Take(elementParams.MaxResults).ToList().
                            ForEach(result =>
                            UpdateElementalResults(peak, result, elementParams, commonCoreElementParams, profileResolution, noise, intensity));
                    }
                }
            }

            return dataSegments;
        }

        /// <summary>
        /// Turns one search hit into a CompositionResult and appends it to the peak, first
        /// overwriting result.Score with the fit derived from the hit's spectral distance.
        /// </summary>
        private void UpdateElementalResults(PeakData peak, ElementalCompositionResult result, IElementalCompositionParams elementParams,
            ElementalCompositionParameters commonCoreElementParams, double profileResolution, double noise, double intensity)
        {
            // The fit conversion uses the zero-fit and hundred-fit expected errors, which
            // CopyElementalParameters copied from the defaults.
            var compare = new Composition
            {
                Sd0PercentFitInStddev = elementParams.ZeroFitExpectedError,
                Sd100PercentFitInStddev = elementParams.HundredFitExpectedError
            };

            result.Score = compare.SdConvertDistanceToFit(result.SpectralDistance);
            // DeltaPPM holds observed minus theoretical mass in whatever unit the tolerance mode
            // selects, so it is in ppm only when the default MassToleranceUnit is 1. TopTitles
            // starts as an empty array.
            CompositionResult compositionResult = new CompositionResult
            {
                CombinedFit = result.Score,
                DeltaPPM =
                            this.ConvertValue(elementParams.Mass, result.Mass, commonCoreElementParams.MassToleranceMode),
                DisplayFormula = result.Formula.ToStringWithSubscripts(),
                Formula = result.Formula,
                TheroticalMass = result.Mass,
                RDB = result.RdbEquivalents,
                SpectralDistance = result.SpectralDistance,
                TopTitles = (new List<string>()).ToArray()
            };

            // The list is created on the first hit and never cleared, so running the calculation
            // again on the same peaks appends a second set of results.
            if (peak.ElementalResults == null)
            {
                peak.ElementalResults = new List<CompositionResult>();
            }

            peak.ElementalResults.Add(compositionResult);
        }


        /// <summary>
        /// Returns observed minus expected mass in the unit of the mode. For 500.001 and 500.000,
        /// Amu gives 0.001, Mmu gives 1, and Ppm gives 0.001 × 1e6 / 500 = 2.
        /// </summary>
        private double ConvertValue(double observedMass, double expectedMass, ToleranceMode mode)
        {
            // A mass within Epsilon of zero yields NaN, which also keeps the Ppm branch from
            // dividing by zero.
            if (Math.Abs(observedMass - 0.0) < Epsilon || Math.Abs(expectedMass - 0.0) < Epsilon)
            {
                return Double.NaN;
            }

            switch (mode)
            {
                case ToleranceMode.Amu:
                    return observedMass - expectedMass;

                case ToleranceMode.Mmu:
                    return (observedMass - expectedMass) * 1000;

                case ToleranceMode.Ppm:
                    return (observedMass - expectedMass) * 1e6 / expectedMass;

                default:
                    // Any other mode yields 0.0 rather than NaN.
                    return 0.0;
            }
        }

        /// <summary>
        /// Transfers the Elemental composition parameter to the Element table Input parameters
        /// </summary>
        /// <param name="originalParameters">
        /// The original parameters.
        /// </param>
        /// <param name="defaultParameters">
        /// The  default parameters.
        /// </param>
        /// <param name="elementsInFormula">
        /// The elements in formula.
        /// </param>
        /// <returns>
        /// Returns the Element table parameter
        /// </returns>
        private ElementalCompositionParameters CopyElementalParameters(
            IElementalCompositionParams originalParameters,
            IElementalCompositionParams defaultParameters,
            ObservableCollection<ElementData> elementsInFormula)
        {
            // These eighteen assignments overwrite the caller's parameter object with default
            // values, so after the call elementParams carries the defaults for these settings.
            // Mass, ScanNumber, ResolvingPower, MassTolerance, MassToleranceUnit and Charge keep
            // their current values.
            originalParameters.KeepBest = defaultParameters.KeepBest;
            originalParameters.UseRepresentativeElements = defaultParameters.UseRepresentativeElements;
            originalParameters.ZeroFitExpectedError = defaultParameters.ZeroFitExpectedError;
            originalParameters.HundredFitExpectedError = defaultParameters.HundredFitExpectedError;
            originalParameters.AbsoluteIntensityError = defaultParameters.AbsoluteIntensityError;
            originalParameters.WeightIntensityErrorByAbundance = defaultParameters.WeightIntensityErrorByAbundance;
            originalParameters.WeightMassErrorByAbundance = defaultParameters.WeightMassErrorByAbundance;
            originalParameters.AutomaticIntensityThreshold = defaultParameters.AutomaticIntensityThreshold;
            originalParameters.ExpectedIntensityError = defaultParameters.ExpectedIntensityError;
            originalParameters.ExpectedMassError = defaultParameters.ExpectedMassError;
            originalParameters.CentroidAlgorithm = defaultParameters.CentroidAlgorithm;
            originalParameters.IntensityThresholdPercentTheory = defaultParameters.IntensityThresholdPercentTheory;
            originalParameters.MissingPacketPenaltyMode = defaultParameters.MissingPacketPenaltyMode;
            originalParameters.NormalizationMode = defaultParameters.NormalizationMode;
            originalParameters.NitrogenRuleToUse = defaultParameters.NitrogenRuleToUse;
            originalParameters.RDBMax = defaultParameters.RDBMax;
            originalParameters.RDBMin = defaultParameters.RDBMin;
            originalParameters.MaxResults = defaultParameters.MaxResults;

            // The tolerance value and unit come from the defaults, not from elementParams.
            MassTolerance massTols = GetMassToleranceMode(defaultParameters.MassTolerance, defaultParameters.MassToleranceUnit);

            var commonCoreParameters = new ElementalCompositionParameters
            {
                Charge = defaultParameters.Charge,
                ExpectedIntensityError = originalParameters.ExpectedIntensityError,
                ExpectedMassError = originalParameters.ExpectedMassError,
                HundredFitExpectedError = originalParameters.HundredFitExpectedError,
                ZeroFitExpectedError = originalParameters.ZeroFitExpectedError,
                IntensityThresholdPercentTheory = originalParameters.IntensityThresholdPercentTheory,
                KeepBest = originalParameters.KeepBest < originalParameters.MaxResults ? originalParameters.MaxResults : originalParameters.KeepBest,
                MassToleranceMode = massTols.Mode,
                MassToleranceModeAsString = massTols.Mode.ToString(),
                MassToleranceValue = massTols.Value,
                MinRdbLimit = originalParameters.RDBMin,
                MaxRdbLimit = originalParameters.RDBMax,
                MissingPacketPenaltyMode = (MissingPacketPenaltyMode)originalParameters.MissingPacketPenaltyMode,
                NitrogenRule = (NitrogenRule)originalParameters.NitrogenRuleToUse,
                NitrogenRuleForBinding = ((NitrogenRule)originalParameters.NitrogenRuleToUse).ToString(),
                NormalizationMode = (PatternNormalizationMode)originalParameters.NormalizationMode,
                Resolution = originalParameters.ResolvingPower
            };

            // With no element table, ElementsSubset keeps whatever ElementalCompositionParameters
            // starts with.
            if (elementsInFormula != null)
            {
                ProteinElements proteinElements = new ProteinElements();

                foreach (var element in elementsInFormula)
                {
                    // Each row is added as in use with its minimum and maximum counts. NominalMass
                    // is truncated, so 12.9 becomes 12.
                    ElementSubset subset = new ElementSubset
                                               {
                                                   Mass = element.Mass,
                                                   Maximum = element.MaxQuantity,
                                                   Minimum = element.MinQuantity,
                                                   NominalMass = (int)element.NominalMass,
                                                   Sign = element.Sign,
                                                   InUse = true
                                               };

                    commonCoreParameters.ElementsSubset.AddElement(subset);
                }
            }

            return commonCoreParameters;
        }

        /// <summary>
        /// Unit codes 0, 1 and 2 map to Mmu, Ppm and Amu; for example, unit 1 with value 20 gives
        /// 20 ppm. Any other code keeps the value but leaves Mode at the MassTolerance default.
        /// </summary>
        private MassTolerance GetMassToleranceMode(double massToleranceValue, int massToleranceUnit)
        {
            MassTolerance massTols = new MassTolerance { Value = massToleranceValue };

            switch (massToleranceUnit)
            {
                case 0:
                    massTols.Mode = ToleranceMode.Mmu;
                    break;

                case 1:
                    massTols.Mode = ToleranceMode.Ppm;
                    break;

                case 2:
                    massTols.Mode = ToleranceMode.Amu;
                    break;

                default:
                    break;
            }

            return massTols;
        }
        #endregion

    }
}

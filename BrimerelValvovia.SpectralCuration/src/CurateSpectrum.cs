/*
 * Curates a Scan and its annotated peaks: it zeroes low-intensity noise, suppresses weak satellite
 * peaks near stronger ones, collects lock-mass pairs from elemental matches, and recalibrates
 * centroid masses by piecewise interpolation. Formula parsing and elemental composition are handed
 * to the parser and calculator built in the constructor. Both removal methods change the scan's
 * PreferredIntensities in place, and they can share one dictionary that records each removed
 * intensity with its array index. GetLockMasses fills the observed and target lists that
 * CalibrateSpectrum then reads pair by pair, so the two lists must stay aligned by index.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.ElementalComposition;
using BrimerelValvovia.ElementalComposition.Interfaces;
using BrimerelValvovia.SpectralCuration.Interface;

namespace BrimerelValvovia.SpectralCuration
{
    public class CurateSpectrum : ICurateSpectrum
    {
        #region Private Fields
        /// <summary>
        /// Mass distance, in the units of PreferredMasses, within which the following peaks are
        /// grouped with peak i in RemoveSatellitePeaks.
        /// </summary>
        private const double SatPeakWindow = 0.5;
        private readonly BrimerelValvovia.ElementalComposition.Interfaces.IElementalCalculator _elementalCalculator;
        private readonly ElementalFormulaParser _formulaParser;
        #endregion

        #region Constructor
        public CurateSpectrum()
        {
            _elementalCalculator = new ElementalCalculator();
            _formulaParser = new ElementalFormulaParser();
        }
        #endregion

        #region Interface Methods
        /// <summary>
        /// Each call builds a fresh interpolator with fixed endpoints off, so masses outside the
        /// first and last pair are shifted by that pair's offset rather than pinned. The scan's
        /// centroid masses are overwritten in place.
        /// </summary>
        public void CalibrateSpectrum(Scan scan, List<double> observedMasses, List<double> targetMasses)
        {
            var piecewiseInterpolation = new PiecewiseInterpolation();
            piecewiseInterpolation.LinearInterpolation(observedMasses, targetMasses, ref scan);
        }

        /// <summary>
        /// If any of the five arguments is null, this returns null without calling the calculator;
        /// otherwise it passes the calculator's result through unchanged.
        /// </summary>
        public List<ISpectrumData> CalculateElementalComposition(IElementalCompositionParams elementParams, IElementalCompositionParams defaultElementParams, Scan scanObject, ObservableCollection<ElementData> elementsInFormula, List<ISpectrumData> dataSegments)
       => elementParams == null || defaultElementParams == null || scanObject == null || elementsInFormula == null || dataSegments == null
                ? null : _elementalCalculator.CalculateElementalComposition(elementParams, defaultElementParams, scanObject, elementsInFormula, dataSegments);

        /// <summary>
        /// A null or empty formula gives null, while a formula that parses to no elements gives an
        /// empty collection, so callers must handle both.
        /// </summary>
        public ObservableCollection<ElementData> GetElementsFromFormula(string formula, string adduct, int numberOfAdducts = 1, int adductLimit = 1)
        => string.IsNullOrEmpty(formula) ? null : _formulaParser.GetElementsFromFormula(formula, adduct, numberOfAdducts, adductLimit);


        /// <summary>
        /// Both output lists must be non-null; they are appended to, not cleared. A peak counts
        /// only if it has at least one elemental result, and the formula of its first result is the
        /// key, so each distinct formula adds one index-aligned pair.
        /// </summary>
        public void GetLockMasses(List<ISpectrumData> spectrumDataSegments, List<double> targetMasses, List<double> observedMasses)
        {
            // Maps each formula to the label mass and intensity of the strongest peak seen so far,
            // so a later peak of that formula can find and replace the pair already written.
            Dictionary<string, KeyValuePair<double, double>> lockMassPairs = new Dictionary<string, KeyValuePair<double, double>>();
            if (spectrumDataSegments != null)
            {
                foreach (var dataSegment in spectrumDataSegments)
                {
                    foreach (var peak in dataSegment.Peaks)
                    {
                        if (peak != null && peak.ElementalResults != null && peak.ElementalResults.Count > 0)
                        {
                            // The first occurrence of a formula appends a new pair; later
                            // occurrences can only replace it.
                            if (!lockMassPairs.ContainsKey(peak.ElementalResults[0].Formula))
                            {
                                // Lock Mass pair gets added only for the first time
                                observedMasses.Add(peak.LabelPeak);
                                targetMasses.Add(peak.ElementalResults[0].TheroticalMass);

                                // Keeping track of the peak with the maximum intensity
                                KeyValuePair<double, double> getMaximumIntensity = new KeyValuePair<double, double>(peak.LabelPeak, peak.Intensity);
                                lockMassPairs.Add(peak.ElementalResults[0].Formula, getMaximumIntensity);
                            }
                            else if (lockMassPairs.ContainsKey(peak.ElementalResults[0].Formula))
                            {
                                // comparing the current peak's intensity with the peak having the maximum intensity
                                var tempPeak = lockMassPairs[peak.ElementalResults[0].Formula];
                                // The comparison is strict, so on equal intensity the earlier peak
                                // is kept. For example, peaks of one formula at 100.01 (intensity
                                // 50) and then 100.02 (intensity 80) leave 100.02 as the observed
                                // mass.
                                if (peak.Intensity > tempPeak.Value)
                                {
                                    // Getting the index and replacing it with the current peak having the maximum intensity
                                    var indexOfPeak = observedMasses.IndexOf(tempPeak.Key);
                                    observedMasses[indexOfPeak] = peak.LabelPeak;
                                    targetMasses[indexOfPeak] = peak.ElementalResults[0].TheroticalMass;

                                    // Storing the current peak as the max intensity
                                    KeyValuePair<double, double> getMaximumIntensity = new KeyValuePair<double, double>(peak.LabelPeak, peak.Intensity);
                                    lockMassPairs[peak.ElementalResults[0].Formula] = getMaximumIntensity;
                                }
                            }
                        }
                    }

                }
            }
        }
        #endregion


        #region Interface Methods
        /// <summary>
        /// Converts Intensities at or below the threshold to zero
        /// </summary>
        /// <param name="scanForProcessing"></param>
        /// <param name="intensityThreshold"></param>
        /// <param name="noiseAndSatellitePeaks"></param>
        /// <returns></returns>
        public Scan RemoveNoisePeaks(Scan scanForProcessing, double intensityThreshold, Dictionary<double, int> noiseAndSatellitePeaks = null)
        {
            // A null scan returns null, and a scan missing its intensity, noise or resolution
            // array is returned untouched.
            if (scanForProcessing == null)
            {
                return null;
            }
            if (scanForProcessing.PreferredIntensities == null || scanForProcessing.PreferredNoises == null || scanForProcessing.PreferredResolutions == null)
            {
                return scanForProcessing;
            }
            else
            {
                for (int i = 0; i < scanForProcessing.PreferredIntensities.Length; i++)
                {
                    // The comparison is inclusive: with a threshold of 100, an intensity of
                    // exactly 100 is zeroed. Intensities that are already zero are also caught
                    // whenever the threshold is zero or higher.
                    if (scanForProcessing.PreferredIntensities[i] <= intensityThreshold)
                    {
                        if (noiseAndSatellitePeaks != null)
                        {
                            // Entries are keyed by intensity value, so when several removed peaks
                            // share an intensity, only the first index is recorded.
                            if (!noiseAndSatellitePeaks.ContainsKey(scanForProcessing.PreferredIntensities[i]))
                                noiseAndSatellitePeaks.Add(scanForProcessing.PreferredIntensities[i], i);
                        }
                        scanForProcessing.PreferredIntensities[i] = 0;
                    }
                }
                return scanForProcessing;
            }

        }

        /// <summary>
        /// Masses having the distance within 0.5 to the previous Mass are considered to be Satellite peaks
        /// </summary>
        /// <param name="inputSpectrum"></param>
        /// <param name="noiseAndSatellitePeaks"></param>
        /// <returns></returns>
        public Scan RemoveSatellitePeaks(Scan inputSpectrum, Dictionary<double, int> noiseAndSatellitePeaks)
        {
            // Fraction of the group's highest intensity below which a peak in that group is
            // zeroed.
            const double SaetellitePeakCutOff = 0.05;

            try
            {
                //Storing the number of Masses in a variable
                if ((inputSpectrum == null) || ((inputSpectrum.PreferredMasses.Length == 0) || (inputSpectrum.PreferredMasses.Length != inputSpectrum.PreferredIntensities.Length)))
                    throw new Exception();
                var countSrrayEntries = inputSpectrum.PreferredMasses.Length;

                //The following code removes all the satellite and noise peaks from the inputSpectrum
                for (int i = 0; i < countSrrayEntries - 1; i++)
                {
                    bool hasSatellitePeaks = false;
                    int j = i + 1;
                    // Advances j while masses stay within SatPeakWindow of mass i, giving the
                    // half-open group [i, j); the break stops j at the array end. A group forms
                    // only if at least the next mass is in range.
                    while (Math.Abs(inputSpectrum.PreferredMasses[i] - inputSpectrum.PreferredMasses[j]) <= SatPeakWindow)
                    {
                        j++;
                        hasSatellitePeaks = true;
                        if (j >= countSrrayEntries)
                            break;
                    }

                    if (hasSatellitePeaks)
                    {
                        // Finds intensity maximum 
                        double iMax = inputSpectrum.PreferredIntensities[i];
                        // The maximum is taken over current intensities, which earlier groups or
                        // RemoveNoisePeaks may already have zeroed; groups starting at successive
                        // i overlap.
                        for (int k = i; k < j; k++)
                        {
                            iMax = inputSpectrum.PreferredIntensities[k] > iMax ? inputSpectrum.PreferredIntensities[k] : iMax;
                        }

                        // 5% cuttoff for satellite peaks.
                        double satelliteCutOff = iMax * SaetellitePeakCutOff;

                        // remove all entries that are less than the 5% cut off.
                        for (int k = i; k < j; k++)
                        {
                            // Example: a group with intensities 1000, 40 and 60 has a cutoff of
                            // 50, so only 40 is zeroed and recorded with its index.
                            if (inputSpectrum.PreferredIntensities[k] >= satelliteCutOff)
                            {
                                inputSpectrum.PreferredIntensities[k] = inputSpectrum.PreferredIntensities[k];
                            }
                            else
                            {
                                // Adding the removed Intensities to the dictionary with key as the intensity and value as the index of the Mass in Masses array.
                                if (!noiseAndSatellitePeaks.ContainsKey(inputSpectrum.PreferredIntensities[k]))
                                    noiseAndSatellitePeaks.Add(inputSpectrum.PreferredIntensities[k], k);
                                inputSpectrum.PreferredIntensities[k] = 0;
                            }

                        }
                    }
                }
                // The same instance is returned, with its intensities changed in place.
                return inputSpectrum;
            }
            catch (Exception)
            {
                // Any exception makes the method return null. This includes the empty or
                // mismatched-array check above and a null dictionary once a peak needs removing.
                // Intensities zeroed before the exception stay zeroed.
                return null;
            }
        }

        #endregion


    }
}

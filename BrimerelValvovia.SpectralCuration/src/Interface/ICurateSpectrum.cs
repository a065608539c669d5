using System.Collections.Generic;
using BrimerelValvovia.ElementalComposition;
using System.Collections.ObjectModel;
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.ElementalComposition.Interfaces;

namespace BrimerelValvovia.SpectralCuration.Interface
{
    /// <summary>
    /// Spectrum curation steps; implemented by CurateSpectrum.
    /// </summary>
    public interface ICurateSpectrum
    {
        /// <summary>
        /// Will Calibrate the Spectrum
        /// </summary>
        /// <param name="scan"></param>
        /// <param name="observedMasses"></param>
        /// <param name="targetMasses"></param>
        void CalibrateSpectrum(Scan scan, List<double> observedMasses, List<double> targetMasses);

        /// <summary>
        /// Calculates the Elemental Composition
        /// </summary>
        /// <param name="elementParams"></param>
        /// <param name="defaultElementParams"></param>
        /// <param name="scanObject"></param>
        /// <param name="elementsInFormula"></param>
        /// <param name="dataSegments"></param>
        /// <returns></returns>
        List<ISpectrumData> CalculateElementalComposition(IElementalCompositionParams elementParams, IElementalCompositionParams defaultElementParams, Scan scanObject, ObservableCollection<ElementData> elementsInFormula, List<ISpectrumData> dataSegments);

        /// <summary>
        /// Gets the elements present in the formula
        /// </summary>
        /// <param name="formula"></param>
        /// <param name="adduct"></param>
        /// <param name="numberOfAdducts"></param>
        /// <param name="adductLimit"></param>
        /// <returns></returns>
        ObservableCollection<ElementData> GetElementsFromFormula(string formula, string adduct, int numberOfAdducts = 1, int adductLimit = 1);

        /// <summary>
        /// Gets the lock mass pairs
        /// </summary>
        /// <param name="spectrumDataSegments"></param>
        /// <param name="targetMasses"></param>
        /// <param name="observedMasses"></param>
        void GetLockMasses(List<ISpectrumData> spectrumDataSegments, List<double> targetMasses, List<double> observedMasses);

        /// <summary>
        /// Removes the noise peaks from the Scan
        /// </summary>
        /// <param name="scanForProcessing"></param>
        /// <param name="intensityThreshold"></param>
        /// <param name="noiseAndSatellitePeaks"></param>
        /// <returns></returns>
        Scan RemoveNoisePeaks(Scan scanForProcessing, double intensityThreshold, Dictionary<double, int> noiseAndSatellitePeaks = null);

        /// <summary>
        /// Removes the satellite peaks from the Scan
        /// </summary>
        /// <param name="scanForProcessing"></param>
        /// <param name="noiseAndSatellitePeaks"></param>
        /// <returns></returns>
        Scan RemoveSatellitePeaks(Scan scanForProcessing, Dictionary<double, int> noiseAndSatellitePeaks);
    }
}

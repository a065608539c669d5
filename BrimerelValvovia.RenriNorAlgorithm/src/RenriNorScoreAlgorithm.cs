/*
 * Compares a stored query spectrum with library scans and returns up to three similarity scores,
 * each multiplied by 100. A caller first loads the query through one of the SetInputSpectrum
 * overloads. These build the peak list, overwrite accuracies from a supplied array and may compute
 * an intensity threshold. Each CalculateScore call then builds a library spectrum and passes both
 * spectra to Compare. Compare edits the stored query in place: it clears resonance peaks,
 * optionally drops low peaks and widens accuracies once per query object. It then scores filtered
 * outputs of both spectra for each algorithm that SelectedAlgorithm enables.
 */
using RenriNor.Helper;
using RenriNor.MassFrontier.MSSpectra;
using RenriNor.MassFrontier.MSSpectra.Algorithms;
using RenriNor.MassFrontier.Tolerance;
using RenriNor.MassFrontier.Search.Spectra;
using System;
using System.Linq;
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.LibrarySearch.SearchCore;

namespace BrimerelValvovia.RenriNorAlgorithm
{
    public class RenriNorScoreAlgorithm
    {
        private const double DefaultAccuracyValue = 0.001;
        private const double DefaultResolutionValue = 1.0;

        private const double FtMaxAccuracyPpm = 20.0;
        private const double ItdMaxAccuracyAmu = 0.4;

        /// <summary>
        /// Replaced by each SetInputSpectrum call and modified in place by every Compare call.
        /// </summary>
        private MSSpectrum _inputSpectrum; // query

        /// <summary>
        /// The query whose accuracies have already been widened, so they are widened only once.
        /// </summary>
        private MSSpectrum _widenedSpectrum;

        /// <summary>
        /// The query starts as an empty spectrum, so calling CalculateScore before SetInputSpectrum
        /// compares the library against no peaks.
        /// </summary>
        public RenriNorScoreAlgorithm()
        {
            _inputSpectrum = new MSSpectrum();

            AccuracyFactor = 1;
            AccuracyMultiplier = 4;
            AlignSpectra = false;
            IntensityThreshold = 0;
            IdentitySearch = true;
            NumberOfPeaks = 300;
            SelectedAlgorithm = SearchAlgorithm.All;
            UseAutomaticIntensityThresholdFilter = true;
            UseAutomaticFragmentTolerance = true;
        }

        /// <summary>
        /// Used only when UseAutomaticFragmentTolerance is false; a value of zero or less is
        /// replaced by 500 before it is multiplied by AccuracyMultiplier.
        /// </summary>
        public double AccuracyFactor { get; set; }

        /// <summary>
        /// With automatic fragment tolerance it widens each query peak accuracy; otherwise it
        /// multiplies the search AccuracyFactor.
        /// </summary>
        public double AccuracyMultiplier { get; set; }

        /// <summary>
        /// Compared against each peak's abundance normalized to the maximum; it is capped at 0.25
        /// when used, and SetInputSpectrum may overwrite it.
        /// </summary>
        public double IntensityThreshold { get; set; }

        /// <summary>
        /// Passed as NHighestPeaks to every similarity call.
        /// </summary>
        public int NumberOfPeaks { get; set; }

        public bool AlignSpectra { get; set; }

        public bool IdentitySearch { get; set; }

        /// <summary>
        /// Compare tests this both by equality and by flag bits.
        /// </summary>
        public SearchAlgorithm SelectedAlgorithm { get; set; }

        public bool UseAutomaticIntensityThresholdFilter { get; set; }

        public bool UseAutomaticFragmentTolerance { get; set; }

        /// <summary>
        /// Non-positive library resolutions become 1.0, and every accuracy starts at 0.001.
        /// </summary>
        public RenriNorScores CalculateScore(Scan libraryScan, double[] arrayAccuracies)
        {
            MSSpectrum librarySourceSpectrum = new MSSpectrum(true);
            librarySourceSpectrum.Count = libraryScan.CentroidScan.Length;
            for (int i = 0; i < libraryScan.CentroidScan.Length; i++)
            {
                librarySourceSpectrum.Mass[i] = libraryScan.CentroidScan.Masses[i];
                librarySourceSpectrum.Abund[i] = libraryScan.CentroidScan.Intensities[i];
                librarySourceSpectrum.Resolution[i] = libraryScan.CentroidScan.Resolutions[i] > 0.0 ? libraryScan.CentroidScan.Resolutions[i] : DefaultResolutionValue;
                librarySourceSpectrum.Accuracy[i] = DefaultAccuracyValue;
            }

            // We only use Accuracy from metaData
            for (int i = 0; i < arrayAccuracies.Length; i++)
            {
                // Accuracies are copied by position, so entry i applies to the i-th centroid.
                librarySourceSpectrum.Accuracy[i] = arrayAccuracies[i];
            }

            // The stored query is passed as the same object each time, so changes made by Compare
            // carry over to later calls.
            return Compare(_inputSpectrum, librarySourceSpectrum);
        }

        private RenriNorScores Compare(MSSpectrum querySourceSpectrum, MSSpectrum librarySourceSpectrum)
        {
            // Resonances are cleared first, so the maximum abundance used for noise filtering is
            // read from the cleared spectrum.
            RemoveResonances(querySourceSpectrum);
            if (UseAutomaticIntensityThresholdFilter)
            {
                RemoveNoisePeaks(querySourceSpectrum);
            }

            // Calc search spectra
            if (UseAutomaticFragmentTolerance && !ReferenceEquals(_widenedSpectrum, querySourceSpectrum))
            {
                // The reference check stops repeated CalculateScore calls on one query from
                // multiplying accuracies again; a new SetInputSpectrum call creates a new object,
                // which gets widened once.
                foreach (ExMSPeak peak in querySourceSpectrum)
                {
                    peak.Accuracy = MultiplyAccuracy(querySourceSpectrum.Analyzer, peak.Accuracy, peak.Mass, AccuracyMultiplier);
                }
                _widenedSpectrum = querySourceSpectrum;
            }

            MSSpectrum filteredQuerySpectrum = null;
            MSSpectrum filteredLibrarySpectrum = null;
            // Scoring below uses only the filtered outputs, not the source spectra.
            MassRangeFilter.FilterWithoutEditingOriginal(querySourceSpectrum, librarySourceSpectrum, out filteredQuerySpectrum, out filteredLibrarySpectrum);

            RenriNorScores results = new RenriNorScores();
            // Runs for All, any value carrying the HighResolutionDp bit, or either of two combined
            // selections; a null similarity counts as 0, and for example 0.87 becomes 87.
            if ((SelectedAlgorithm == SearchAlgorithm.All) || (SelectedAlgorithm & SearchAlgorithm.HighResolutionDp) == SearchAlgorithm.HighResolutionDp ||
                SelectedAlgorithm == SearchAlgorithm.HighResLowResDpAndNist || SelectedAlgorithm == SearchAlgorithm.HighResAndNistOnly)
            {
                results.HighResScore = 100 * (SpectraSimilarity.Similarity(filteredQuerySpectrum, filteredLibrarySpectrum, SpectraCompareType.WDist, CreateSpectrumSearchParameters()) ?? 0);
            }

            // Same pattern as above, keyed on the OptDp bit or the combined selections that
            // include low resolution.
            if ((SelectedAlgorithm == SearchAlgorithm.All) || (SelectedAlgorithm & SearchAlgorithm.OptDp) == SearchAlgorithm.OptDp ||
                SelectedAlgorithm == SearchAlgorithm.HighResLowResDpAndNist || SelectedAlgorithm == SearchAlgorithm.LowResAndNistOnly)
            {
                // Each algorithm gets freshly built search parameters.
                results.OptDpScore = 100 * (SpectraSimilarity.Similarity(filteredQuerySpectrum, filteredLibrarySpectrum, SpectraCompareType.RenriNor, CreateSpectrumSearchParameters()) ?? 0);
            }

            // Same pattern, keyed on the Nist bit or either of the two selections that pair one
            // resolution with NIST.
            if ((SelectedAlgorithm == SearchAlgorithm.All) || (SelectedAlgorithm & SearchAlgorithm.Nist) == SearchAlgorithm.Nist ||
                SelectedAlgorithm == SearchAlgorithm.HighResAndNistOnly || SelectedAlgorithm == SearchAlgorithm.LowResAndNistOnly)
            {
                results.NistScore = 100 * (SpectraSimilarity.Similarity(filteredQuerySpectrum, filteredLibrarySpectrum, SpectraCompareType.NIST, CreateSpectrumSearchParameters()) ?? 0);
            }

            return results;
        }

        /// <summary>
        /// Threshold is 0 because noise peaks were already removed from the query in Compare.
        /// AccuracyFactor stays 1 under automatic tolerance, since peak accuracies were widened
        /// directly.
        /// </summary>
        private SpectrumSearchParameters CreateSpectrumSearchParameters()
        {
            SpectrumSearchParameters parameters = new SpectrumSearchParameters
            {
                NHighestPeaks = NumberOfPeaks,
                AlignSpectra = AlignSpectra,
                Threshold = 0, //already done before
                AccuracyFactor = 1,
                IdentitySearch = IdentitySearch
            };
            if (!UseAutomaticFragmentTolerance)
            {
                // For example, the defaults of factor 1 and multiplier 4 give 4, while a factor of
                // 0 with multiplier 4 gives 500 × 4 = 2000.
                parameters.AccuracyFactor = (AccuracyFactor > 0 ? AccuracyFactor : 500) * AccuracyMultiplier;
            }
            return parameters;
        }

        /// <summary>
        /// A multiplier of exactly 1 leaves accuracy unchanged; otherwise the widened value is
        /// capped, at 20 ppm of the peak mass for FT and at 0.4 amu for other analyzers.
        /// </summary>
        private double MultiplyAccuracy(Analyzer analyzer, double accuracy, double mass, double accuracyMultiplier)
        {
            if (accuracyMultiplier != 1.0)
            {
                if (analyzer == Analyzer.FT)
                {
                    accuracy = Math.Min(MSTolerance.GetAccuracy(mass, FtMaxAccuracyPpm, AccuracyUnit.PPM), accuracy * accuracyMultiplier);
                    // A zero or negative result falls back to the cap, using mass 300 for FT.
                    if (accuracy <= 0)
                    {
                        accuracy = MSTolerance.GetAccuracy(300, FtMaxAccuracyPpm, AccuracyUnit.PPM);
                    }
                }
                else
                {
                    // For example, 0.001 × 4 = 0.004 stays below the cap and is kept, while 0.2 ×
                    // 4 = 0.8 is capped to 0.4.
                    accuracy = Math.Min(ItdMaxAccuracyAmu, accuracy * accuracyMultiplier);
                    // A zero or negative product falls back to the 0.4 cap.
                    if (accuracy <= 0)
                    {
                        accuracy = ItdMaxAccuracyAmu;
                    }
                }
            }

            return accuracy;
        }

        private void RemoveNoisePeaks(MSSpectrum querySpectrum)
        {
            // Spectra of 10 peaks or fewer are never filtered.
            if (querySpectrum.Count > 10)
            {
                double noiseLevel = this.IntensityThreshold;
                // A threshold above 0.25 is used as 0.25; for example, 0.4 becomes 0.25.
                noiseLevel = Math.Min(noiseLevel, 0.25);
                double maxAbundanance = querySpectrum.FindMaxAbund();
                // Peaks are collected into a list first and removed afterwards, so the spectrum is
                // not changed while it is being enumerated.
                var ionsToRemove = querySpectrum.Where(peak => peak.GetNormAbund(maxAbundanance) < noiseLevel).ToList();
                querySpectrum.RemovePeaks(ionsToRemove);
            }
        }

        private void RemoveResonances(MSSpectrum querySpectrum)
        {
            // Clearing happens only when the filter reports the spectrum invalid, and only the
            // peaks it returned are passed on.
            if (!PeakResonanceFilter.IsSpectrumValid(querySpectrum, out System.Collections.Generic.List<ExMSPeak> resonancePeaks))
            {
                PeakResonanceFilter.ClearResonance(querySpectrum, resonancePeaks);
            }
        }

        /// <summary>
        /// Centroid data takes priority over the preferred arrays; with neither, the query stays
        /// empty.
        /// </summary>
        public void SetInputSpectrum(Scan inputScan, double[] arrayAccuracies, bool calculateIntensityThreshold = false)
        {
            _inputSpectrum = new MSSpectrum();
            if (inputScan.HasCentroidStream)
            {
                _inputSpectrum.Count = inputScan.CentroidScan.Length;
                for (int i = 0; i < inputScan.CentroidScan.Length; i++)
                {
                    _inputSpectrum.Mass[i] = inputScan.CentroidScan.Masses[i];
                    _inputSpectrum.Abund[i] = inputScan.CentroidScan.Intensities[i];
                    _inputSpectrum.Resolution[i] = inputScan.CentroidScan.Resolutions[i] > 0.0 ? inputScan.CentroidScan.Resolutions[i] : DefaultResolutionValue;
                    _inputSpectrum.Accuracy[i] = DefaultAccuracyValue;
                }
            }
            else if (inputScan.PreferredMasses != null)
            {
                _inputSpectrum.Count = inputScan.PreferredMasses.Length;
                for (int i = 0; i < inputScan.PreferredMasses.Length; i++)
                {
                    _inputSpectrum.Mass[i] = inputScan.PreferredMasses[i];
                    _inputSpectrum.Abund[i] = inputScan.PreferredIntensities[i];
                    _inputSpectrum.Resolution[i] = DefaultResolutionValue;
                    _inputSpectrum.Accuracy[i] = DefaultAccuracyValue;

                    // Resolutions are read only when that array is non-empty; non-positive entries
                    // fall back to 1.0.
                    if (inputScan.PreferredResolutions != null && inputScan.PreferredResolutions.Length > 0)
                    {
                        _inputSpectrum.Resolution[i] = inputScan.PreferredResolutions[i] > 0.0 ? inputScan.PreferredResolutions[i] : DefaultResolutionValue;
                    }
                }
            }

            for (int i = 0; i < arrayAccuracies.Length; i++)
            {
                // Accuracy entries beyond the peak count are ignored.
                if (_inputSpectrum.Count > i)
                {
                    _inputSpectrum.Accuracy[i] = arrayAccuracies[i];
                }
            }

            if (calculateIntensityThreshold)
            {
                // If the threshold calculation throws, IntensityThreshold becomes 0, so noise
                // filtering removes no peaks.
                try
                {
                    IntensityThreshold = _inputSpectrum.CalcCombinatedThresholdValue();
                }
                catch(Exception)
                {
                    IntensityThreshold = 0.0f;
                }
            }
        }

        /// <summary>
        /// Unlike the Scan overload, this always recalculates IntensityThreshold and does not catch
        /// a failure.
        /// </summary>
        public void SetInputSpectrum(RenriNorIntensityParameter renriNorIntensityParameter)
        {
            _inputSpectrum = new MSSpectrum();
            _inputSpectrum.Count = renriNorIntensityParameter.PreferredMasses.Count;
            for (int i = 0; i < renriNorIntensityParameter.PreferredMasses.Count; i++)
            {
                _inputSpectrum.Mass[i] = renriNorIntensityParameter.PreferredMasses[i];
                _inputSpectrum.Abund[i] = renriNorIntensityParameter.PreferredIntensities[i];
                _inputSpectrum.Resolution[i] = DefaultResolutionValue;
                _inputSpectrum.Accuracy[i] = DefaultAccuracyValue;

                // As in the Scan overload, resolutions apply only when the list is non-empty, and
                // non-positive values become 1.0.
                if (renriNorIntensityParameter.PreferredResolutions != null && renriNorIntensityParameter.PreferredResolutions.Count > 0)
                {
                    _inputSpectrum.Resolution[i] = renriNorIntensityParameter.PreferredResolutions[i] > 0.0 ? renriNorIntensityParameter.PreferredResolutions[i] : DefaultResolutionValue;
                }
            }

            // We only use Accuracy from metaData
            for (int i = 0; i < renriNorIntensityParameter.ArrayAccuracies.Count; i++)
            {
                if (_inputSpectrum.Count > i)
                {
                    _inputSpectrum.Accuracy[i] = renriNorIntensityParameter.ArrayAccuracies[i];
                }
            }

            IntensityThreshold = _inputSpectrum.CalcCombinatedThresholdValue();
        }
    }
}

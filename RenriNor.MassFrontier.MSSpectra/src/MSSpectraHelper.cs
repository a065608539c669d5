using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Linq;
using RenriNor.MassFrontier.MSSpectra.Generic;
using RenriNor.Helper;
using System.Runtime.Serialization;
using Singletons;

namespace RenriNor.MassFrontier.MSSpectra
{
    public static class MSSpectraHelper
    {
        /// <summary>
        /// Static fields initialise in text order, so these three must stay above the version
        /// field; otherwise it would be built from zeros.
        /// </summary>
        private static int SpectraCurMainVer = SpectrumTable.ReadInt32(2936);
        private static int SpectraCurSecVer = SpectrumTable.ReadInt32(2940);
        private static int SpectraCurPatch = SpectrumTable.ReadInt32(2944);
        private static string SpectraMagicHeader = "RenriNor Spectra";

        /// <summary>
        /// This version is written into every saved header and is the current version that loaded
        /// headers are compared against.
        /// </summary>
        private static CaptionedStreamableVersion version =
            new CaptionedStreamableVersion(SpectraCurMainVer, SpectraCurSecVer, SpectraCurPatch);
        public static CaptionedStreamableVersion Version { get { return version; } }

        /// <summary>
        /// Appends a new empty spectrum and returns it, so the caller can fill it in place.
        /// </summary>
        public static MSSpectrum AddSpectrum(this IList<MSSpectrum> list)
        {
            var s = new MSSpectrum();
            list.Add(s);
            return s;
        }

        /// <summary>
        /// True if any spectrum's info set reports a change; an empty sequence gives false.
        /// </summary>
        public static bool CommonInfoWasModified(this IEnumerable<MSSpectrum> list)
        {
            return list.Any(spec => spec.Infos.WasModified());
        }

        #region Dirty flag

        /// <summary>
        /// Each dirty check stops at the first modified spectrum and gives false for an empty
        /// sequence.
        /// </summary>
        public static bool PeakWasModified(this IEnumerable<MSSpectrum> list)
        {
            return list.Any(spec => spec.PeakWasModified());
        }

        public static bool PropertyWasModified(this IEnumerable<MSSpectrum> list)
        {
            return list.Any(spec => spec.PropertyWasModified());
        }

        public static bool IonActivationsWereModified(this IEnumerable<MSSpectrum> list)
        {
            return list.Any(spec => spec.IonActivationsWereModified());
        }
        #endregion Dirty flag

        #region Serialization
        /// <summary>
        /// Layout is the header, then the spectrum count as a uint, then each spectrum in list
        /// order. LoadFromStream reads the same order.
        /// </summary>
        public static void SaveToStream(this IReadOnlyList<MSSpectrum> list, BinaryWriter writer)
        {
            CaptionedStreamableVersion ver = version;
            Helper.Helpers.WriteHeader(ref ver, writer, SpectraMagicHeader);
            writer.Write((uint) list.Count);
            foreach (var item in list)
                item.SaveToStream(writer);
        }

        /// <summary>
        /// Replaces the list contents with the spectra read from the stream.
        /// </summary>
        public static void LoadFromStream(this IList<MSSpectrum> list, BinaryReader reader)
        {
            CaptionedStreamableVersion dataVer = default(CaptionedStreamableVersion);
            CaptionedStreamableVersion curVer = version;
            // A result of zero, or a version below the supported minimum, is rejected before the
            // list is touched, so a bad header leaves the caller's list unchanged.
            int ver = Helpers.ReadHeader(ref curVer, reader, SpectraMagicHeader, ref dataVer);
            if (ver == 0
                || ver < SpectrumTable.ReadInt32(2880))
                throw new InvalidDataContractException($"Unsupported data version: {dataVer}");

            // Cleared only after the header passes. If a spectrum fails to load later, the list
            // keeps the spectra read so far.
            list.Clear();
            // The count written by SaveToStream; one spectrum is read per entry.
            uint count = reader.ReadUInt32();
            for (int i = 0; i < count; i++)
            {
                MSSpectrum spec = new MSSpectrum();
                spec.LoadFromStream(reader);
                list.Add(spec);
            }
        }
        #endregion Serialization

        #region Average spectra

        ///<summary>Averages list of spectra.</summary>
        ///<param name="normalizeAbundance">Normalise abundances before averaging?</param>
        ///<returns>Average of given list. Null if averaging was not completed.</returns>
        public static MSSpectrum AverageSpectra(this IReadOnlyList<MSSpectrum> list, bool normalizeAbundance)
        {
            return list.AverageSpectra(normalizeAbundance, SpectrumTable.ReadDouble(2892));
        }

        ///<summary>Averages list of spectra.</summary>
        ///<param name="normalizeAbundance">Normalise abundances before averaging?</param>
        ///<param name="accuracyFactor">Value is added to mass difference of tolerance(mmu)/mass/10^6 equal to 0.</param>
        ///<returns>Average of given list. Null if averaging was not completed.</returns>
        public static MSSpectrum AverageSpectra(this IReadOnlyList<MSSpectrum> list, bool normalizeAbundance, double accuracyFactor)
        {
            return list.AverageSpectra(normalizeAbundance, accuracyFactor, SpectrumTable.ReadDouble(2900), CancellationToken.None);
        }

        ///<summary>Averages list of spectra.</summary>
        ///<param name="normalizeAbundance">Normalise abundances before averaging?</param>
        ///<param name="accuracyFactor">Value is added to mass difference of tolerance(mmu)/mass/10^6 equal to 0.</param>
        ///<param name="quantile">Quantile over which peak should stay. Default is 0.5.</param>
        ///<returns>Average of given list. Null if averaging was not completed.</returns>
        public static MSSpectrum AverageSpectra(this IReadOnlyList<MSSpectrum> list, bool normalizeAbundance, double accuracyFactor, double quantile)
        {
            return list.AverageSpectra(normalizeAbundance, accuracyFactor, quantile, CancellationToken.None);
        }

        ///<summary>Averages list of spectra.</summary>
        ///<param name="normalizeAbundance">Normalise abundances before averaging?</param>
        ///<param name="accuracyFactor">Value is added to mass difference of tolerance(mmu)/mass/10^6 equal to 0.</param>
        ///<param name="quantile">Quantile over which peak should stay. Default is 0.5.</param>
        ///<param name="token">Cancellation token used to cancel averaging.</param>
        ///<param name="progress">Progress report.</param>
        ///<returns>Average of given list. Null if averaging was not completed.</returns>
        public static MSSpectrum AverageSpectra(this IReadOnlyList<MSSpectrum> list, bool normalizeAbundance, double accuracyFactor, double quantile, CancellationToken token, IProgress<RenriNor.Interfaces.ProgressValue> progress = null)
        {
            // The list must hold at least one spectrum, because list[0] is read below.
            MSSpectrum result = new MSSpectrum();
            // Properties and infos are merged first so the result carries them before the peaks
            // are averaged.
            result.MergeProperties(list);
            Generic.AverageSpectra.MergeProperties<ExMSPeak, NotificationHugePeakArray<ExMSPeak>>(result, list);
            MergeInfos(result, list);
            // Activations come only from the first spectrum, copied into a new list so the result
            // does not share that list.
            result.ActivationArr = new List<double>(list[0].ActivationArr);
            // Passes true for cumulation, so averaging always sums abundances. A false return,
            // such as on cancellation, yields null rather than a partial result.
            if (!Generic.AverageSpectra.AverageInternal<ExMSPeak, NotificationHugePeakArray<ExMSPeak>>(result, list, accuracyFactor, true, normalizeAbundance, quantile, token, progress))
                return null;
            return result;
        }
        #endregion Average spectra

        #region Merge spectra

        ///<summary>Merges list of spectra.</summary>
        ///<param name="cummulateAbundances">Cummulate abundances of peaks read from the spectra? Default mode is 'TakeMaxAbundance'.</param>
        ///<param name="normalizeAbundance">Normalise abundances before averaging?</param>
        ///<returns>Merge of given list. Null if merging was not completed.</returns>
        public static MSSpectrum MergeSpectra(this IReadOnlyList<MSSpectrum> list, bool cummulateAbundances, bool normalizeAbundance)
        {
            return list.MergeSpectra(cummulateAbundances, normalizeAbundance, SpectrumTable.ReadDouble(2912));
        }

        ///<summary>Merges list of spectra.</summary>
        ///<param name="cummulateAbundances">Cummulate abundances of peaks read from the spectra? Default mode is 'TakeMaxAbundance'.</param>
        ///<param name="normalizeAbundance">Normalise abundances before averaging?</param>
        ///<param name="accuracyFactor">Value is added to mass difference of tolerance(mmu)/mass/10^6 equal to 0.</param>
        ///<returns>Merge of given list. Null if merging was not completed.</returns>
        public static MSSpectrum MergeSpectra(this IReadOnlyList<MSSpectrum> list, bool cummulateAbundances, bool normalizeAbundance, double accuracyFactor)
        {
            return list.MergeSpectra(cummulateAbundances, normalizeAbundance, accuracyFactor, 0.5d);
        }

        ///<summary>Merges list of spectra.</summary>
        ///<param name="cummulateAbundances">Cummulate abundances of peaks read from the spectra? Default mode is 'TakeMaxAbundance'.</param>
        ///<param name="normalizeAbundance">Normalise abundances before averaging?</param>
        ///<param name="accuracyFactor">Value is added to mass difference of tolerance(mmu)/mass/10^6 equal to 0.</param>
        ///<param name="quantile">Quantile over which peak should stay.</param>
        ///<returns>Merge of given list. Null if merging was not completed.</returns>
        public static MSSpectrum MergeSpectra(this IReadOnlyList<MSSpectrum> list, bool cummulateAbundances, bool normalizeAbundance, double accuracyFactor, double quantile)
        {
            return list.MergeSpectra(cummulateAbundances, normalizeAbundance, accuracyFactor, quantile, CancellationToken.None);
        }

        ///<summary>Merges list of spectra.</summary>
        ///<param name="cummulateAbundances">Cummulate abundances of peaks read from the spectra? Default mode is 'TakeMaxAbundance'.</param>
        ///<param name="normalizeAbundance">Normalise abundances before averaging?</param>
        ///<param name="accuracyFactor">Value is added to mass difference of tolerance(mmu)/mass/10^6 equal to 0.</param>
        ///<param name="quantile">Quantile over which peak should stay.</param>
        ///<param name="token">Cancellation token used to cancel averaging.</param>
        ///<param name="progress">Progress report.</param>
        ///<returns>Merge of given list. Null if merging was not completed.</returns>
        public static MSSpectrum MergeSpectra(this IReadOnlyList<MSSpectrum> list, bool cummulateAbundances, bool normalizeAbundance, double accuracyFactor, double quantile, CancellationToken token, IProgress<RenriNor.Interfaces.ProgressValue> progress = null)
        {
            // Unlike averaging, no activations are copied into the merged result.
            MSSpectrum result = new MSSpectrum();
            Generic.AverageSpectra.MergeProperties<ExMSPeak, NotificationHugePeakArray<ExMSPeak>>(result, list);
            result.MergeProperties(list);
            MergeInfos(result, list);
            // cummulateAbundances chooses between summing abundances and keeping the larger one
            // for matched peaks.
            if (!Generic.AverageSpectra.AverageInternal<ExMSPeak, NotificationHugePeakArray<ExMSPeak>>(result, list, accuracyFactor, cummulateAbundances, normalizeAbundance, quantile, token, progress))
                return null;
            return result;
        }
        #endregion Merge spectra

        #region Helper methods

        /// <summary>
        /// Null spectra are skipped. The first non-null spectrum's infos are added as they are, and
        /// later ones are joined by union, so duplicates are not repeated.
        /// </summary>
        private static void MergeInfos(MSSpectrum result, IEnumerable<MSSpectrum> list)
        {
            bool firstFound = true;
            foreach (MSSpectrum spec in list)
            {
                if (spec == null)
                    continue;
                if (firstFound)
                {
                    result.Infos.AddRange(spec.Infos);
                    firstFound = false;
                }
                else
                    result.Infos.UnionWith(spec.Infos);
            }
        }
        #endregion Helper methods
    }
}

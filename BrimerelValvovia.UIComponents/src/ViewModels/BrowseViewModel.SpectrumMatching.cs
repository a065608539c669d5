/*
 * Finds duplicate spectra in an array by comparing each spectrum with every later one on the
 * metadata fields enabled in duplicateSpectrumFieldsMapParams. It then either averages each
 * duplicate group into its first member or keeps only the more intense spectrum of each matching
 * pair. Both matching methods use the same field tests and record results in the shared
 * SpectrumToDelete and CompoundList, plus modifiedSpectrumCollection when averaging, taking a lock
 * on each collection before writing to it. MatchSpectrasForAveraging passes each group to
 * AverageSpectra, which builds centroid scans from the stored peak arrays, averages them, writes
 * the result into the group's first spectrum and then calls CompareMetadataFields to reconcile its
 * descriptive fields. GetToleranceValue turns the precursor tolerance setting into an absolute
 * mass window for both matchers.
 */
#region using
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using BrimerelValvovia.CommonCore.Data;
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.CommonCore.RawFileReader;
using BrimerelValvovia.LibrarySearch.SearchAlgorithms;
using BrimerelValvovia.UIComponents.BaseClasses;
using BrimerelValvovia.UIComponents.Classes;
using BrimerelValvovia.UIComponents.Interface;
using BrimerelValvovia.UIComponents.Properties;
using Infragistics.Windows.DataPresenter.Events;
using Prism.Commands;
using BrimerelValvovia.CommonCore.Element;

#endregion

namespace BrimerelValvovia.UIComponents.ViewModels
{ /// <summary>
  /// ViewModel for SpectrumBrowse screen and other dialogs.
  /// </summary>
    public partial class BrowseViewModel : BaseViewModel, IBrowseViewModel, IDataErrorInfo
    {
        /// <summary>
        /// Groups each spectrum not yet in SpectrumToDelete (the anchor) with every later spectrum
        /// that passes all enabled field tests. Each matched candidate is queued in
        /// SpectrumToDelete and its compound ID recorded. Every group of two or more is averaged
        /// into the anchor, which is then added to modifiedSpectrumCollection. Candidates are
        /// compared only with the anchor, never with each other, so B and C can both join A's group
        /// while being up to twice the tolerance apart from each other.
        /// </summary>
        private void MatchSpectrasForAveraging(HmaSpectrumData[] SpectrumList)
        {
            // Reused for every anchor and cleared at the start of each, so it holds only the
            // current anchor and its matches.
            List<HmaSpectrumData> duplucateSpectraoverraging = new List<HmaSpectrumData>();
            for (int index = 0; index < SpectrumList.Length; index++)
            {
                // Spectra already queued in SpectrumToDelete are skipped as anchors, so a spectrum
                // absorbed into an earlier group is not averaged a second time.
                if (!SpectrumToDelete.Contains(SpectrumList[index].SpectrumID))
                {
                    duplucateSpectraoverraging.Clear();
                    duplucateSpectraoverraging.Add(SpectrumList[index]);
                    // Only later positions are compared, so each pair is tested once, from the
                    // earlier spectrum's side.
                    for (int index_next = index + 1; index_next < SpectrumList.Length; index_next++)
                    {
                        // Ends this anchor's comparisons once its own ID is in SpectrumToDelete.
                        // This loop queues only candidates, so here that can happen only if the
                        // anchor's ID is added to the set outside this loop.
                        if (SpectrumToDelete.Contains(SpectrumList[index].SpectrumID)) { break; }

                        // Each enabled test rejects the candidate with continue, so a candidate
                        // joins only if it passes every checked field; unchecked fields are
                        // ignored.
                        if (duplicateSpectrumFieldsMapParams.Precursor_mz_Checked)
                        {
                            // The window is derived from the anchor's precursor mass, so in ppm
                            // mode it scales with the anchor, not the candidate. A difference
                            // exactly equal to the window still matches.
                            double toleranceValue = GetToleranceValue(SpectrumList[index].Precusormass);
                            if (Math.Abs(SpectrumList[index].Precusormass - SpectrumList[index_next].Precusormass) > toleranceValue)
                                continue;
                        }

                        // Text fields follow one rule: two null or empty values match, an empty
                        // value never matches a non-empty one, and two non-empty values must be
                        // equal by ordinal, case-sensitive comparison, so "Positive" and
                        // "positive" do not match.
                        if (duplicateSpectrumFieldsMapParams.Polarity_Checked)
                        {
                            if (string.IsNullOrEmpty(SpectrumList[index].Polarity))
                            {
                                if (!string.IsNullOrEmpty(SpectrumList[index_next].Polarity))
                                    continue;
                            }
                            else if (string.IsNullOrEmpty(SpectrumList[index_next].Polarity) || !SpectrumList[index].Polarity.Equals(SpectrumList[index_next].Polarity))
                                continue;
                        }

                        if (duplicateSpectrumFieldsMapParams.Ionization_Mode_Checked)
                        {
                            if (string.IsNullOrEmpty(SpectrumList[index].IonizationMode))
                            {
                                if (!string.IsNullOrEmpty(SpectrumList[index_next].IonizationMode))
                                    continue;
                            }
                            else if (string.IsNullOrEmpty(SpectrumList[index_next].IonizationMode) || !SpectrumList[index].IonizationMode.Equals(SpectrumList[index_next].IonizationMode))
                                continue;
                        }

                        // Profile or centroid is read from the scan filter text. Two empty filters
                        // match, and a candidate without a filter fails against an anchor that has
                        // one. Otherwise the lower-cased anchor filter decides: if it contains " p
                        // " the candidate must too; else if it contains " c " the candidate must
                        // too. An anchor filter with neither token accepts any non-empty candidate
                        // filter, and " p " is checked first when both appear.
                        if (duplicateSpectrumFieldsMapParams.Profile_Centroid_Checked)
                        {
                            if (string.IsNullOrEmpty(SpectrumList[index].ScanFilter))
                            {
                                if (!string.IsNullOrEmpty(SpectrumList[index_next].ScanFilter))
                                    continue;
                            }
                            else if (string.IsNullOrEmpty(SpectrumList[index_next].ScanFilter)) { continue; }
                            else if (SpectrumList[index].ScanFilter.ToLower().Contains(" p "))
                            {
                                if (!SpectrumList[index_next].ScanFilter.ToLower().Contains(" p "))
                                    continue;
                            }
                            else if (SpectrumList[index].ScanFilter.ToLower().Contains(" c "))
                            {
                                if (!SpectrumList[index_next].ScanFilter.ToLower().Contains(" c "))
                                    continue;
                            }
                        }

                        if (duplicateSpectrumFieldsMapParams.Mass_Analyzer_Checked)
                        {
                            if (string.IsNullOrEmpty(SpectrumList[index].MassAnalyzer))
                            {
                                if (!string.IsNullOrEmpty(SpectrumList[index_next].MassAnalyzer))
                                    continue;
                            }
                            else if (string.IsNullOrEmpty(SpectrumList[index_next].MassAnalyzer) || !SpectrumList[index].MassAnalyzer.Equals(SpectrumList[index_next].MassAnalyzer))
                                continue;
                        }

                        if (duplicateSpectrumFieldsMapParams.Fragmentation_Mode_Checked)
                        {
                            if (string.IsNullOrEmpty(SpectrumList[index].FragmentationMode))
                            {
                                if (!string.IsNullOrEmpty(SpectrumList[index_next].FragmentationMode))
                                    continue;
                            }
                            else if (string.IsNullOrEmpty(SpectrumList[index_next].FragmentationMode) || !SpectrumList[index].FragmentationMode.Equals(SpectrumList[index_next].FragmentationMode))
                                continue;
                        }

                        if (duplicateSpectrumFieldsMapParams.Collision_Energy_Checked)
                        {
                            if (string.IsNullOrEmpty(SpectrumList[index].CollisionEnergy))
                            {
                                if (!string.IsNullOrEmpty(SpectrumList[index_next].CollisionEnergy))
                                    continue;
                            }
                            else if (string.IsNullOrEmpty(SpectrumList[index_next].CollisionEnergy) || !SpectrumList[index].CollisionEnergy.Equals(SpectrumList[index_next].CollisionEnergy))
                                continue;
                        }

                        // Retention times match when their absolute difference is at most
                        // Retention_Time_Tolerance; for example 5.20 and 5.35 with tolerance 0.1
                        // differ by 0.15 and are rejected.
                        if (duplicateSpectrumFieldsMapParams.Retention_Time_Checked && Math.Abs(SpectrumList[index].RT - SpectrumList[index_next].RT) > duplicateSpectrumFieldsMapParams.Retention_Time_Tolerance)
                            continue;

                        // Scan numbers must be exactly equal.
                        if (duplicateSpectrumFieldsMapParams.Scan_Number_Checked && !SpectrumList[index].Scannumber.Equals(SpectrumList[index_next].Scannumber))
                            continue;

                        // The raw file location is compared as an exact string, so the same file
                        // reached through differently written paths counts as different.
                        if (duplicateSpectrumFieldsMapParams.Raw_file_name_Checked)
                        {
                            if (string.IsNullOrEmpty(SpectrumList[index].RawFileURL))
                            {
                                if (!string.IsNullOrEmpty(SpectrumList[index_next].RawFileURL))
                                    continue;
                            }
                            else if (string.IsNullOrEmpty(SpectrumList[index_next].RawFileURL) || !SpectrumList[index].RawFileURL.Equals(SpectrumList[index_next].RawFileURL))
                                continue;
                        }

                        // Dates are compared as stored text, not parsed, so the same moment
                        // written in two formats does not match.
                        if (duplicateSpectrumFieldsMapParams.Creation_date_Checked)
                        {
                            if (string.IsNullOrEmpty(SpectrumList[index].Date))
                            {
                                if (!string.IsNullOrEmpty(SpectrumList[index_next].Date))
                                    continue;
                            }
                            else if (string.IsNullOrEmpty(SpectrumList[index_next].Date) || !SpectrumList[index].Date.Equals(SpectrumList[index_next].Date))
                                continue;
                        }

                        // The check and the add run under one lock, so no other code locking the
                        // same set can queue this candidate between them.
                        lock (SpectrumToDelete)
                        {
                            // Candidates already queued are skipped at their own outer iteration.
                            // A spectrum belongs to at most one group per call, so a candidate
                            // that is already queued is not taken into this group.
                            if (SpectrumToDelete.Contains(SpectrumList[index_next].SpectrumID))
                                continue;
                            // The candidate is queued for deletion because its peaks are merged
                            // into the anchor.
                            SpectrumToDelete.Add(SpectrumList[index_next].SpectrumID);
                            duplucateSpectraoverraging.Add(SpectrumList[index_next]);
                        }
                        // Records the candidate's compound ID once; the anchor's compound ID is
                        // not added here.
                        lock (CompoundList)
                        {
                            if (!CompoundList.Contains(SpectrumList[index_next].CompoundID))
                                CompoundList.Add(SpectrumList[index_next].CompoundID);
                        }
                    }
                    // A group of one means no duplicate was found, so the anchor is left unchanged
                    // and is not reported as modified.
                    if (duplucateSpectraoverraging.Count > 1)
                    {
                        // The averaged peaks and reconciled metadata are written into the group's
                        // first entry, the anchor.
                        AverageSpectra(duplucateSpectraoverraging.ToArray());
                        lock (modifiedSpectrumCollection)
                        {
                            // Only the anchor is reported as modified; the other group members are
                            // already queued for deletion.
                            modifiedSpectrumCollection.Add(duplucateSpectraoverraging[0]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reconciles the first spectrum's descriptive metadata against the rest. Each text field
        /// keeps its value only if every other spectrum has the same non-empty value; otherwise it
        /// becomes null and stays null, because a cleared field is no longer compared. Neutral mass
        /// and version are reset to 0 on any difference, and an empty scan filter is filled from
        /// another spectrum. Index 0 is read unconditionally, and with a single element nothing
        /// changes.
        /// </summary>
        private void CompareMetadataFields(HmaSpectrumData[] spectrumToCompare)
        {
            HmaSpectrumData mainSpectrum = spectrumToCompare[0];
            for (int index = 1; index < spectrumToCompare.Length; index++)
            {
                if (!string.IsNullOrEmpty(mainSpectrum.Accession))
                {
                    if (string.IsNullOrEmpty(spectrumToCompare[index].Accession) || !mainSpectrum.Accession.Equals(spectrumToCompare[index].Accession))
                    {
                        mainSpectrum.Accession = null;
                    }
                }

                if (!string.IsNullOrEmpty(mainSpectrum.InstrumentOperator))
                {
                    if (string.IsNullOrEmpty(spectrumToCompare[index].InstrumentOperator) || !mainSpectrum.InstrumentOperator.Equals(spectrumToCompare[index].InstrumentOperator))
                    {
                        mainSpectrum.InstrumentOperator = null;
                    }
                }

                if (!string.IsNullOrEmpty(mainSpectrum.CurationType))
                {
                    if (string.IsNullOrEmpty(spectrumToCompare[index].CurationType) || !mainSpectrum.CurationType.Equals(spectrumToCompare[index].CurationType))
                    {
                        mainSpectrum.CurationType = null;
                    }
                }

                if (!string.IsNullOrEmpty(mainSpectrum.Curator))
                {
                    if (string.IsNullOrEmpty(spectrumToCompare[index].Curator) || !mainSpectrum.Curator.Equals(spectrumToCompare[index].Curator))
                    {
                        mainSpectrum.Curator = null;
                    }
                }

                if (!string.IsNullOrEmpty(mainSpectrum.InstrumentName))
                {
                    if (string.IsNullOrEmpty(spectrumToCompare[index].InstrumentName) || !mainSpectrum.InstrumentName.Equals(spectrumToCompare[index].InstrumentName))
                    {
                        mainSpectrum.InstrumentName = null;
                    }
                }

                if (!string.IsNullOrEmpty(mainSpectrum.mzCloudspectrumURL))
                {
                    if (string.IsNullOrEmpty(spectrumToCompare[index].mzCloudspectrumURL) || !mainSpectrum.mzCloudspectrumURL.Equals(spectrumToCompare[index].mzCloudspectrumURL))
                    {
                        mainSpectrum.mzCloudspectrumURL = null;
                    }
                }

                // double.Epsilon is the smallest positive double, so this is in effect an exact
                // equality test. A main mass of 0 counts as already cleared and is not compared
                // again.
                if (Math.Abs(mainSpectrum.Neutralmass) > double.Epsilon && Math.Abs(mainSpectrum.Neutralmass - spectrumToCompare[index].Neutralmass) > double.Epsilon)
                {
                    mainSpectrum.Neutralmass = 0;
                }

                // Version 0 counts as unset, so once reset it stays 0 for the remaining spectra.
                if (mainSpectrum.Version != 0 && mainSpectrum.Version != spectrumToCompare[index].Version)
                {
                    mainSpectrum.Version = 0;
                }

                // Unlike the other fields, the scan filter is filled rather than cleared. The
                // first later spectrum with a non-empty filter wins, because the condition is
                // false once the filter is set.
                if (string.IsNullOrEmpty(mainSpectrum.ScanFilter) && !string.IsNullOrEmpty(spectrumToCompare[index].ScanFilter))
                {
                    mainSpectrum.ScanFilter = spectrumToCompare[index].ScanFilter;
                }
            }
        }

        /// <summary>
        /// It will Average the duplicate spectra which are considered based on the given fields
        /// </summary>
        /// <param name="spectrumToAverage"> Set of Spectra that needs to be averaged</param>
        private void AverageSpectra(HmaSpectrumData[] spectrumToAverage)
        {
            // Retention time and precursor mass are plain arithmetic means over the group; for
            // example RT 10.0, 10.4 and 10.2 average to 10.2.
            double meanRetentionTime = 0;
            double meanPrecMass = 0;
            foreach (HmaSpectrumData spectrum in spectrumToAverage)
            {
                meanRetentionTime += spectrum.RT;
                meanPrecMass += spectrum.Precusormass;
            }
            meanRetentionTime = meanRetentionTime / spectrumToAverage.Length;
            meanPrecMass = meanPrecMass / spectrumToAverage.Length;
            // The means overwrite only the first spectrum's values; the other members keep theirs.
            spectrumToAverage[0].RT = meanRetentionTime;
            spectrumToAverage[0].Precusormass = meanPrecMass;

            // Each spectrum is rebuilt as a centroid Scan so the Scan addition and division
            // operators can average the peak lists.
            Scan[] spectrumScan = new Scan[spectrumToAverage.Length];
            Scan averageScan = new Scan();
            for (int i = 0; i < spectrumToAverage.Length; i++)
            {
                // Parsed only to take the scan's mass range for the statistics below.
                ScanDefinition scanDef1 = ScanDefinition.FromString(spectrumToAverage[i].ScanFilter);
                int length = spectrumToAverage[i].blobMass.Length;
                spectrumScan[i] = new Scan()
                {
                    CentroidScan = new CentroidStream(),
                    PreferCentroids = true
                };
                // Buffers are sized to the peak count. Masses, intensities, resolutions and noises
                // are then replaced by the spectrum's own stored arrays, while baselines, charges
                // and flags keep these default-filled arrays.
                spectrumScan[i].CentroidScan.Masses = new double[length];
                spectrumScan[i].CentroidScan.Intensities = new double[length];
                spectrumScan[i].CentroidScan.Baselines = new double[length];
                spectrumScan[i].CentroidScan.Charges = new double[length];
                spectrumScan[i].CentroidScan.Noises = new double[length];
                spectrumScan[i].CentroidScan.Flags = new PeakOptions[length];
                spectrumScan[i].CentroidScan.Resolutions = new double[length];
                // One label per peak carries its mass and its intensity narrowed to float, and is
                // handed to the stream through SetLabelPeaks.
                LabelPeak[] labelsArr = new LabelPeak[length];
                spectrumScan[i].CentroidScan.Length = length;
                spectrumScan[i].CentroidScan.Masses = spectrumToAverage[i].blobMass;
                spectrumScan[i].CentroidScan.Intensities = spectrumToAverage[i].blobIntensity;
                spectrumScan[i].CentroidScan.Resolutions = spectrumToAverage[i].blobResolution;
                spectrumScan[i].CentroidScan.Noises = spectrumToAverage[i].blobNoises;
                // With no peaks the label array is empty and the fill loop is skipped.
                if (length > 0)
                {
                    for (int j = 0; j < length; j++)
                    {
                        if (labelsArr[j] == null)
                            labelsArr[j] = new LabelPeak();

                        labelsArr[j].Mass = spectrumScan[i].CentroidScan.Masses[j];
                        labelsArr[j].Intensity = (float)spectrumScan[i].CentroidScan.Intensities[j];
                    }
                }
                spectrumScan[i].CentroidScan.SetLabelPeaks(labelsArr);
                // Negative scan numbers are stored as 0; the statistics below use the same rule.
                spectrumScan[i].CentroidScan.ScanNumber = spectrumToAverage[i].Scannumber > 0 ? spectrumToAverage[i].Scannumber : 0;
                // The base-peak intensity and mass copied into the statistics below are read from
                // the stream after this call.
                spectrumScan[i].CentroidScan.RefreshBaseDetails();

                ScanStatistics stats = new ScanStatistics();
                stats.ScanNumber = spectrumToAverage[i].Scannumber > 0 ? spectrumToAverage[i].Scannumber : 0;
                stats.PacketCount = length;
                stats.IsCentroidScan = true;
                // Without ranges in the parsed filter, low and high mass keep the ScanStatistics
                // defaults.
                if (scanDef1.Ranges.Length > 0)
                {
                    stats.LowMass = scanDef1.Ranges[0].Low;
                    stats.HighMass = scanDef1.Ranges[0].High;
                }
                stats.BasePeakIntensity = spectrumScan[i].CentroidScan.BasePeakIntensity;
                stats.BasePeakMass = spectrumScan[i].CentroidScan.BasePeakMass;
                spectrumScan[i].ScanType = spectrumToAverage[i].ScanFilter;
                spectrumScan[i].ScanStatistics = stats;
                // The segmented form is derived from the centroid stream, so the Scan carries both
                // representations before being summed.
                spectrumScan[i].SegmentedScan = spectrumScan[i].CentroidScan.ToSegmentedScan();
                // The first scan seeds the running sum, and later scans are added with the Scan +
                // operator. After the loop the sum is divided by the count, so three scans are
                // summed and then divided by 3.
                if (i == 0)
                {
                    averageScan = spectrumScan[i];
                }
                else
                {
                    averageScan += spectrumScan[i];
                }
            }
            averageScan /= spectrumScan.Length;
            // The averaged arrays replace the anchor's stored peak data, and its scan number is
            // taken from the averaged stream.
            spectrumToAverage[0].blobMass = averageScan.CentroidScan.Masses;
            spectrumToAverage[0].blobIntensity = averageScan.CentroidScan.Intensities;
            spectrumToAverage[0].blobResolution = averageScan.CentroidScan.Resolutions;
            spectrumToAverage[0].blobNoises = averageScan.CentroidScan.Noises;
            spectrumToAverage[0].Scannumber = averageScan.CentroidScan.ScanNumber;

            // Runs after averaging, with element 0 as the reference whose metadata fields are kept
            // or cleared against the whole group.
            CompareMetadataFields(spectrumToAverage);

            // On database version 5 or later, the Resources.AveragedType marker is appended to the
            // curation type once: an empty value becomes the marker alone, a value without it gets
            // ", " plus the marker, and a value already containing it is left as is. Because
            // CompareMetadataFields clears a curation type that differs within the group, "Manual"
            // and "Auto" end up as the marker alone, while a shared "Manual" becomes "Manual, "
            // plus the marker.
            if (LibrarySearchDB.Version >= 5)
            {
                if (string.IsNullOrEmpty(spectrumToAverage[0].CurationType))
                {
                    // Appending to a null or empty value yields the marker alone.
                    spectrumToAverage[0].CurationType += Resources.AveragedType;
                }
                else if (!spectrumToAverage[0].CurationType.Contains(Resources.AveragedType))
                {
                    spectrumToAverage[0].CurationType += ", " + Resources.AveragedType;
                }
            }
        }

        /// <summary>
        /// Prunes duplicates pairwise without averaging: for each anchor not yet queued, every
        /// later spectrum that passes the field tests is compared by highest intensity, and the
        /// lower one is queued in SpectrumToDelete. On a tie the later spectrum is queued. For
        /// example, an anchor with maximum 800 against a candidate with 1200 queues the anchor and
        /// ends its comparisons; the candidate is later compared as an anchor itself. If either
        /// spectrum has no intensity values, nothing is queued.
        /// </summary>
        private void MatchSpectras(HmaSpectrumData[] SpectrumList)
        {
            for (int index = 0; index < SpectrumList.Length; index++)
            {
                if (!SpectrumToDelete.Contains(SpectrumList[index].SpectrumID))
                {
                    for (int index_next = index + 1; index_next < SpectrumList.Length; index_next++)
                    {
                        // Here this loop can queue the anchor itself when a candidate outranks it,
                        // and this break then stops a queued anchor from causing further spectra
                        // to be queued.
                        if (SpectrumToDelete.Contains(SpectrumList[index].SpectrumID)) { break; }

                        // The field tests and their empty-value rules are the same as in
                        // MatchSpectrasForAveraging.
                        if (duplicateSpectrumFieldsMapParams.Precursor_mz_Checked)
                        {
                            double toleranceValue = GetToleranceValue(SpectrumList[index].Precusormass);

                            if (Math.Abs(SpectrumList[index].Precusormass - SpectrumList[index_next].Precusormass) > toleranceValue)
                                continue;
                        }


                        if (duplicateSpectrumFieldsMapParams.Polarity_Checked)
                        {
                            if (string.IsNullOrEmpty(SpectrumList[index].Polarity))
                            {
                                if (!string.IsNullOrEmpty(SpectrumList[index_next].Polarity))
                                    continue;
                            }
                            else if (string.IsNullOrEmpty(SpectrumList[index_next].Polarity) || !SpectrumList[index].Polarity.Equals(SpectrumList[index_next].Polarity))
                                continue;
                        }


                        if (duplicateSpectrumFieldsMapParams.Ionization_Mode_Checked)
                        {
                            if (string.IsNullOrEmpty(SpectrumList[index].IonizationMode))
                            {
                                if (!string.IsNullOrEmpty(SpectrumList[index_next].IonizationMode))
                                    continue;
                            }
                            else if (string.IsNullOrEmpty(SpectrumList[index_next].IonizationMode) || !SpectrumList[index].IonizationMode.Equals(SpectrumList[index_next].IonizationMode))
                                continue;
                        }


                        if (duplicateSpectrumFieldsMapParams.Profile_Centroid_Checked)
                        {
                            if (string.IsNullOrEmpty(SpectrumList[index].ScanFilter))
                            {
                                if (!string.IsNullOrEmpty(SpectrumList[index_next].ScanFilter))
                                    continue;
                            }
                            else if (string.IsNullOrEmpty(SpectrumList[index_next].ScanFilter)) { continue; }
                            else if (SpectrumList[index].ScanFilter.ToLower().Contains(" p "))
                            {
                                if (!SpectrumList[index_next].ScanFilter.ToLower().Contains(" p "))
                                    continue;
                            }
                            else if (SpectrumList[index].ScanFilter.ToLower().Contains(" c "))
                            {
                                if (!SpectrumList[index_next].ScanFilter.ToLower().Contains(" c "))
                                    continue;
                            }

                        }


                        if (duplicateSpectrumFieldsMapParams.Mass_Analyzer_Checked)
                        {
                            if (string.IsNullOrEmpty(SpectrumList[index].MassAnalyzer))
                            {
                                if (!string.IsNullOrEmpty(SpectrumList[index_next].MassAnalyzer))
                                    continue;
                            }
                            else if (string.IsNullOrEmpty(SpectrumList[index_next].MassAnalyzer) || !SpectrumList[index].MassAnalyzer.Equals(SpectrumList[index_next].MassAnalyzer))
                                continue;
                        }



                        if (duplicateSpectrumFieldsMapParams.Fragmentation_Mode_Checked)
                        {
                            if (string.IsNullOrEmpty(SpectrumList[index].FragmentationMode))
                            {
                                if (!string.IsNullOrEmpty(SpectrumList[index_next].FragmentationMode))
                                    continue;
                            }
                            else if (string.IsNullOrEmpty(SpectrumList[index_next].FragmentationMode) || !SpectrumList[index].FragmentationMode.Equals(SpectrumList[index_next].FragmentationMode))
                                continue;
                        }


                        if (duplicateSpectrumFieldsMapParams.Collision_Energy_Checked)
                        {
                            if (string.IsNullOrEmpty(SpectrumList[index].CollisionEnergy))
                            {
                                if (!string.IsNullOrEmpty(SpectrumList[index_next].CollisionEnergy))
                                    continue;
                            }
                            else if (string.IsNullOrEmpty(SpectrumList[index_next].CollisionEnergy) || !SpectrumList[index].CollisionEnergy.Equals(SpectrumList[index_next].CollisionEnergy))
                                continue;
                        }


                        if (duplicateSpectrumFieldsMapParams.Retention_Time_Checked && Math.Abs(SpectrumList[index].RT - SpectrumList[index_next].RT) > duplicateSpectrumFieldsMapParams.Retention_Time_Tolerance)
                            continue;

                        if (duplicateSpectrumFieldsMapParams.Scan_Number_Checked && !SpectrumList[index].Scannumber.Equals(SpectrumList[index_next].Scannumber))
                            continue;

                        if (duplicateSpectrumFieldsMapParams.Raw_file_name_Checked)
                        {

                            if (string.IsNullOrEmpty(SpectrumList[index].RawFileURL))
                            {
                                if (!string.IsNullOrEmpty(SpectrumList[index_next].RawFileURL))
                                    continue;
                            }
                            else if (string.IsNullOrEmpty(SpectrumList[index_next].RawFileURL) || !SpectrumList[index].RawFileURL.Equals(SpectrumList[index_next].RawFileURL))
                                continue;

                        }

                        if (duplicateSpectrumFieldsMapParams.Creation_date_Checked)
                        {
                            if (string.IsNullOrEmpty(SpectrumList[index].Date))
                            {
                                if (!string.IsNullOrEmpty(SpectrumList[index_next].Date))
                                    continue;
                            }
                            else if (string.IsNullOrEmpty(SpectrumList[index_next].Date) || !SpectrumList[index].Date.Equals(SpectrumList[index_next].Date))
                                continue;
                        }

                        lock (SpectrumToDelete)
                        {
                            // A candidate already queued by an earlier anchor is not compared again.
                            if (SpectrumToDelete.Contains(SpectrumList[index_next].SpectrumID))
                                continue;
                            // Both intensity arrays must hold values; otherwise neither spectrum
                            // of the pair is queued.
                            if (SpectrumList[index_next].blobIntensity.Any() && SpectrumList[index].blobIntensity.Any())
                            {
                                // The strict comparison means equal maxima keep the anchor and
                                // queue the candidate.
                                if (SpectrumList[index_next].blobIntensity.Max() > SpectrumList[index].blobIntensity.Max())
                                {
                                    SpectrumToDelete.Add(SpectrumList[index].SpectrumID);
                                }
                                else
                                    SpectrumToDelete.Add(SpectrumList[index_next].SpectrumID);
                            }
                        }
                        // Recorded whenever the candidate passes the field tests and was not
                        // already queued, even when neither spectrum was queued above.
                        lock (CompoundList)
                        {
                            if (!CompoundList.Contains(SpectrumList[index_next].CompoundID))
                                CompoundList.Add(SpectrumList[index_next].CompoundID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// To Get Tolerance Value for the unit Ppm, Mmu and Amu
        /// </summary>
        /// <param name="precursorMass">Precursor Mass double value</param>
        /// <returns>Value of computed tolerance value</returns>
        private double GetToleranceValue(double precursorMass)
        {
            //get tolerance based on unit
            if (duplicateSpectrumFieldsMapParams.Precursor_Tolerance_Unit.ToLower().Equals("amu"))
            {
                // "amu" returns the tolerance unchanged; for example 0.5 gives a window of 0.5
                // mass units. Unit names are compared case-insensitively through ToLower.
                return duplicateSpectrumFieldsMapParams.Precursor_Tolerance;
            }
            if (duplicateSpectrumFieldsMapParams.Precursor_Tolerance_Unit.ToLower().Equals("mmu"))
            {
                // Millimass units are divided by 1000, so 5 mmu gives a window of 0.005.
                return duplicateSpectrumFieldsMapParams.Precursor_Tolerance / 1000;
            }
            // Any other unit is treated as ppm of the given mass, so 10 ppm at mass 500 gives 10 ×
            // 500 / 1,000,000 = 0.005.
            return (duplicateSpectrumFieldsMapParams.Precursor_Tolerance * precursorMass) / 1000000;
        }
    }
}

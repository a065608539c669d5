/*
 * Checks and applies the filter rows the user chose, and reports rows that failed validation in a
 * numbered message box. It also saves the search view's current settings as name and value pairs,
 * refreshes the chosen scan and its retention time, and builds plot scans and two-line titles from
 * spectrum data. The rest builds OpenXml spreadsheet columns and cells. FiltersSelected and
 * UpdateScanAndRT share the IsApplyEnabled and IsApplyDisabledAfterSearch pair: the first turns
 * Apply back on when the filters change, and the second turns it off once after a search.
 */
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.CommonCore.PlotCore;
using BrimerelValvovia.LibrarySearch.SearchAlgorithms;
using BrimerelValvovia.UIComponents.BaseClasses;
using BrimerelValvovia.UIComponents.Classes;
using BrimerelValvovia.UIComponents.Interface;
using BrimerelValvovia.UIComponents.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Row = DocumentFormat.OpenXml.Spreadsheet.Row;
using SpreadSheet = DocumentFormat.OpenXml.Spreadsheet;

namespace BrimerelValvovia.UIComponents.ViewModels
{
    /// <summary>
    /// Class denoting the view module for the Search and Filter.
    /// </summary>
    public partial class SearchViewModel : BaseViewModel, ISearchViewModel
    {
        #region Events

        /// <summary>
        /// Method triggered on Filter Apply click.
        /// </summary>
        public void FiltersSelected()
        {
            // tempList is a deferred query, so each later ToList or Where on it re-reads GridData
            // and the current IsFilterChecked flags.
            var tempList = GridData.Where(x => x.IsFilterChecked);
            var errorsList = tempList.Where(x => x.Criterion1Error || x.Criterion2Error).ToList();

            // Any checked row with an error in either criterion blocks the whole apply; no filter
            // is stored in that case.
            if (errorsList.ToList().Count == 0)
            {
                // Every checked row becomes the selection, not only the rows whose values changed.
                SelectedFilterItem = tempList.ToList();

                // Allow apply button again.
                if (tempList.Where(x => x.IsValueChanged).ToList().Count > 0 || NoOfFiltersSelected > SelectedFilterItem.Count)
                {
                    // Without a raw file name, Apply stays as it was, even when the filters
                    // changed.
                    if (!string.IsNullOrEmpty(RawFileName))
                    {
                        IsApplyEnabled = true;
                        IsApplyDisabledAfterSearch = false;
                    }
                }

                // CloseTrigger is true only on success and false on a validation failure, so
                // callers can tell the two outcomes apart.
                CloseTrigger = true;
            }
            else
            {
                CloseTrigger = false;

                // Create failure list string.
                // Message box to display failed filters - Error while parsing selected filter values [FilterName]...
                var strBldr = new StringBuilder(Resources.Filter_Select_Err_message);
                strBldr.AppendLine();
                strBldr.AppendLine();
                // Errors are numbered from 1 in the order they appear in the grid.
                int i = 0;
                foreach (var nestedFilter in errorsList)
                {
                    ++i;
                    // A row with no filter type gets the generic missing-selection text, and its
                    // validation message is not read.
                    if (string.IsNullOrWhiteSpace(nestedFilter.FilterType))
                    {
                        strBldr.AppendLine(string.Format("{0}. {1}", i, Resources.MultiFilter_MissingSelection));
                        continue;
                    }
                    // A typed row with a blank validation message is reported as an empty field
                    // instead of showing a blank reason.
                    if (string.IsNullOrWhiteSpace(nestedFilter.ValidationMsg))
                    {
                        strBldr.AppendLine(string.Format("{0}. {1}: {2}", i, nestedFilter.FilterType, Resources.MultiFilter_EmptyField));
                        continue;
                    }

                    // Range filters get a closing period, so a range row that is second in the
                    // list reads like "2. Mass Range: message."; a non-range row gets no period.
                    if (nestedFilter.FilterType.ToLower().Contains("range"))
                    {
                        strBldr.AppendLine(string.Format("{0}. {1}: {2}.", i, nestedFilter.FilterType, nestedFilter.ValidationMsg));
                    }
                    else
                    {
                        strBldr.AppendLine(string.Format("{0}. {1}: {2}", i, nestedFilter.FilterType, nestedFilter.ValidationMsg));
                    }
                }


                MessageBox.Show(strBldr.ToString(), Resources.MultiFilter_ValidationMsgBoxTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        #endregion

        #region Utility Methods
        /// <summary>
        /// Method used to record the filter values in the beginning of filter process.
        /// </summary>
        private void FilterChanged()
        {
            // The list is created once on first use and then cleared and refilled, so the same
            // instance holds only the latest snapshot.
            if (PreviousFilterList == null)
            {
                PreviousFilterList = new List<KeyValuePair<string, object>>();
            }

            PreviousFilterList.Clear();
            PreviousFilterList.Add(new KeyValuePair<string, object>("CurrentLibraries", CurrentLibraries));
            PreviousFilterList.Add(new KeyValuePair<string, object>("IsAutomaticIntensityChecked", IsAutomaticIntensityChecked));
            PreviousFilterList.Add(new KeyValuePair<string, object>("IsManualIntensityChecked", IsManualIntensityChecked));
            PreviousFilterList.Add(new KeyValuePair<string, object>("IntensityTreshold", IntensityTreshold));
            PreviousFilterList.Add(new KeyValuePair<string, object>("IsIntensityTresholdOn", IsIntensityTresholdOn));
            PreviousFilterList.Add(new KeyValuePair<string, object>("IsAutomaticFragmentToleranceChecked", IsAutomaticFragmentToleranceChecked));
            PreviousFilterList.Add(new KeyValuePair<string, object>("IsManualFragmentToleranceChecked", IsManualFragmentToleranceChecked));
            PreviousFilterList.Add(new KeyValuePair<string, object>("FragmentTolerance", FragmentTolerance));
            PreviousFilterList.Add(new KeyValuePair<string, object>("SelectedFragmentToleranceUnit", SelectedFragmentToleranceUnit));
            PreviousFilterList.Add(new KeyValuePair<string, object>("IsForwardSearchChecked", IsForwardSearchChecked));
            PreviousFilterList.Add(new KeyValuePair<string, object>("IsReverseSearchChecked", IsReverseSearchChecked));
            PreviousFilterList.Add(new KeyValuePair<string, object>("ScoreCutOff", ScoreCutOff));
            PreviousFilterList.Add(new KeyValuePair<string, object>("SearchHits", SearchHits));
            PreviousFilterList.Add(new KeyValuePair<string, object>("RawFileName", RawFileName));
            PreviousFilterList.Add(new KeyValuePair<string, object>("IsApplyEnabled", IsApplyEnabled));
            PreviousFilterList.Add(new KeyValuePair<string, object>("IsApplyDisabledAfterSearch", IsApplyDisabledAfterSearch));
            PreviousFilterList.Add(new KeyValuePair<string, object>("IsHighResScoreVisible", IsHighResScoreVisible));
            PreviousFilterList.Add(new KeyValuePair<string, object>("IsNistScoreVisible", IsNistScoreVisible));
            PreviousFilterList.Add(new KeyValuePair<string, object>("IsOptDbScoreVisible", IsOptDbScoreVisible));
            // A zero PrecursorMass adds no entry at all, so code that reads the snapshot must cope
            // with this key being absent.
            if (PrecursorMass != 0)
            {
                PreviousFilterList.Add(new KeyValuePair<string, object>("PrecursorMass", PrecursorMass));
            }
            PreviousFilterList.Add(new KeyValuePair<string, object>("IsIgnorePrecursorChecked", IsIgnorePrecursorChecked));
            PreviousFilterList.Add(new KeyValuePair<string, object>("IsSearchParametersEnabled", IsSearchParametersEnabled));
            PreviousFilterList.Add(new KeyValuePair<string, object>("IsFindButtonEnabled", IsFindButtonEnabled));
            // GridData and SelectedScan are stored through DeepCopy, while every other entry
            // stores the property value as it is.
            PreviousFilterList.Add(new KeyValuePair<string, object>("GridData", GridData.DeepCopy()));
            PreviousFilterList.Add(new KeyValuePair<string, object>("SelectedScan", SelectedScan.DeepCopy()));
            PreviousFilterList.Add(new KeyValuePair<string, object>("CompoundClasses", CompoundClasses));
            PreviousFilterList.Add(new KeyValuePair<string, object>("SelectedFilter", SelectedFilter));
            PreviousFilterList.Add(new KeyValuePair<string, object>("IsTimeRangeEnabled", IsTimeRangeEnabled));
            PreviousFilterList.Add(new KeyValuePair<string, object>("FilterMass", FilterMass));
            PreviousFilterList.Add(new KeyValuePair<string, object>("IsTargetMass", IsTargetMass));
            PreviousFilterList.Add(new KeyValuePair<string, object>("MassTolerance", MassTolerance));
            PreviousFilterList.Add(new KeyValuePair<string, object>("SelectedWindowUnit", SelectedWindowUnit));
            PreviousFilterList.Add(new KeyValuePair<string, object>("RetentionTimeArgs", RetentionTimeArgs));
            PreviousFilterList.Add(new KeyValuePair<string, object>("DbFileSummary", DbFileSummary));
            PreviousFilterList.Add(new KeyValuePair<string, object>("DbMultipleLibraries", DbMultipleLibraries));
            PreviousFilterList.Add(new KeyValuePair<string, object>("DbMultipleLibrariesHeight", DbMultipleLibrariesHeight));
            // The three pin flags are set to true before they are saved, so the snapshot records
            // them as true whatever they were before.
            IsLibrarySpectrumPinned = IsQuerySpectrumPinned = IsChromatogramFilterPinned = true;
            PreviousFilterList.Add(new KeyValuePair<string, object>("IsChromatogramFilterPinned", IsChromatogramFilterPinned));
            PreviousFilterList.Add(new KeyValuePair<string, object>("IsQuerySpectrumPinned", IsQuerySpectrumPinned));
            PreviousFilterList.Add(new KeyValuePair<string, object>("IsLibrarySpectrumPinned", IsLibrarySpectrumPinned));
        }

        /// <summary>
        /// Method used to Update the scan number and related RT
        /// </summary>
        public void UpdateScanAndRT()
        {
            // With no scan chosen, nothing changes, not even the Apply state.
            if (SelectedScan == null)
            {
                return;
            }

            UpdateScan(SelectedScan.ScanStatistics.ScanNumber);
            // The retention time is looked up from the same scan number that UpdateScan received,
            // so the chromatogram marker and the scan stay in step.
            ChromatogramRetentionTime = rawDataService.RetentionTimeFromScanNumber(SelectedScan.ScanStatistics.ScanNumber);
            // IsApplyDisabledAfterSearch makes this a one-time switch: Apply is turned off only on
            // the first update after a search, until FiltersSelected clears the flag again.
            if (!IsApplyDisabledAfterSearch)
            {
                IsApplyEnabled = false;
                IsApplyDisabledAfterSearch = true;
            }

            if (IsManualIntensityChecked)
            {
                // manual will not auto update the intensity threshold, so we update it manually
                var tmp = IntensityTreshold;
                // Assigning the property its own value runs its setter again without changing the
                // threshold.
                IntensityTreshold = tmp;

                if (!IsApplyDisabledAfterSearch)
                {
                    IsApplyEnabled = false;
                    IsApplyDisabledAfterSearch = true;
                }
            }
        }

        /// <summary>
        /// Method used to create Graphics scan from Hma Spectrum.
        /// </summary>
        /// <param name="spectrum">Spectrum from Hma Algorithm</param>
        /// <param name="isCentroid">To decide if spectrum can be centroided.</param>
        /// <returns></returns>
        private GraphicsScan CreateGraphicsScanFromSpectrum(HmaSpectrumData spectrum, bool isCentroid)
        {
            // Both stay 0 only on the empty path, which returns null anyway.
            double maxMass = 0, bpInt = 0;
            if (spectrum.blobMass.Length > 0)
            {
                // Masses and intensities are paired by index, so blobIntensity must be at least as
                // long as blobMass.
                var points = new PeaksPoint[spectrum.blobMass.Length];
                for (int i = 0; i < spectrum.blobMass.Length; ++i)
                {
                    points[i].Position = spectrum.blobMass[i];
                    points[i].Intensity = spectrum.blobIntensity[i];
                }
                // The largest intensity and the largest mass are taken separately, so they need
                // not come from the same peak.
                bpInt = spectrum.blobIntensity.Max();
                maxMass = spectrum.blobMass.Max();

                PeaksPointArray peaksArray = new PeaksPointArray();
                peaksArray.PointsArray(points);
                var graphicsScan = new GraphicsScan(1)
                {
                    BasePeakMass = maxMass,
                    BasePeakIntensity = bpInt,
                    IsCentroid = isCentroid,
                    ScanNumber = spectrum.Scannumber
                };

                // The scan filter string supplies the scanned mass range when it has one.
                var lowHigh = ScanDefinition.FromString(spectrum.ScanFilter);
                if (spectrum != null && spectrum.blobMass != null && spectrum.blobMass.Length > 0)
                {
                    // When the filter gives no range, the range falls back to the smallest and
                    // largest mass in the data, for example 50.2 to 912.7.
                    if (lowHigh.Ranges == null || lowHigh.Ranges.Length == 0)
                    {
                        lowHigh.Ranges = new[] { new BrimerelValvovia.CommonCore.Data.Business.Range()
                                        {
                                            Low = spectrum.blobMass.Min(),
                                            High = spectrum.blobMass.Max()
                                        }};
                    }
                }
                if (lowHigh.Ranges.Length > 0)
                {
                    // The plot axis is padded by 10 on each side, with the low end held at 0 or
                    // above. For example Low 50 gives 40, Low 8 gives 0, and High 900 gives 910.
                    graphicsScan.LowMass = lowHigh.Ranges[0].Low > 10 ? lowHigh.Ranges[0].Low - 10 : 0;
                    graphicsScan.HighMass = lowHigh.Ranges[0].High + 10;
                    // The segment range keeps the unpadded limits, so only the axis gets the
                    // padding.
                    graphicsScan.SetSegmentMassRange(lowHigh.Ranges[0].Low, lowHigh.Ranges[0].High, 0);
                }
                graphicsScan.SetReadings(peaksArray, peaksArray.Length, 0);

                return graphicsScan;
            }

            return null;
        }

        /// <summary>
        /// Method used to create the header title of the search view.
        /// </summary>
        public string SetHeaderTitle()
        {
            // With more than one library the title is "Multi-Search - #7". Otherwise it is the
            // first library's file name without extension, so "C:\libs\abc.db" with ID 3 gives
            // "abc - #3". An empty list yields " - #3", because FirstOrDefault gives null and the
            // path call then returns null.
            return CurrentLibraries.Count > 1 ? "Multi-Search" + " - #" + SearchViewID :
               System.IO.Path.GetFileNameWithoutExtension(CurrentLibraries.FirstOrDefault()) + " - #" + SearchViewID;
        }

        /// <summary>
        /// Method used to create Plot title for Spectrum.
        /// </summary>
        /// <param name="spectrum">Hma Spectrum object</param>
        private TextBlock CreatePlotTitles(HmaSpectrumData spectrum)
        {
            if (spectrum != null)
            {
                // The title block is placed at position 10, 2 in a 6-point Arial font.
                var tb = new TextBlock(10, 2, new PlotFont("Arial", 6));
                // The first line shows the raw file name, the scan number, RT to two decimals and
                // the largest intensity in exponent form, so 1234567 shows as "1.23e06".
                var upperTitleTxt = string.Format("{0} \tScan: {1}   RT: {2:F2}   NL: {3:0.##e00}", Path.GetFileName(spectrum.RawFileURL), spectrum.Scannumber, spectrum.RT, spectrum.blobIntensity.Max());
                tb.Add(upperTitleTxt, 0, 0, PlotColor.Blue, true);
                var lowerTitleTxt = string.Format("{0}", spectrum.ScanFilter);
                // The scan filter string goes on the second row in red, under the blue first row.
                tb.Add(lowerTitleTxt, 0, 1, PlotColor.Red, true);
                return tb;
            }
            // A null spectrum gives no title rather than an empty block.
            return null;
        }

        /// <summary>
        /// Method used to create Column data in excel.
        /// </summary>
        /// <param name="startColumnIndex">Starting ascii value.</param>
        /// <param name="endColumnIndex">Ending ascii value.</param>
        /// <param name="columnWidth">Width of the column</param>
        private static SpreadSheet.Column CreateColumnData(UInt32 startColumnIndex, UInt32 endColumnIndex, double columnWidth)
        {
            // Min and Max are OpenXml column numbers counted from 1, and the settings cover every
            // column from Min to Max.
            SpreadSheet.Column column = new SpreadSheet.Column();
            column.Min = startColumnIndex;
            column.Max = endColumnIndex;
            column.Width = columnWidth;
            // CustomWidth marks the width as set by hand, not a default.
            column.CustomWidth = true;

            return column;
        }

        /// <summary>
        /// Method to create cell data for Search Result sheet.
        /// </summary>
        /// <param name="Column">Starting column Ascii value</param>
        /// <param name="r">Row</param>
        /// <param name="key">key value to be inputted</param>
        /// <param name="value">corresponding value to be inputted</param>
        private static void CreateRowAndColumn(char Column, Row r, string key, string value)
        {
            if (r == null)
            {
                r = new Row();
            }

            var c = new SpreadSheet.Cell();
            // The reference is the column letter followed by the row index, so column 'B' in row 4
            // gives "B4".
            c.CellReference = Column.ToString() + r.RowIndex;
            c.DataType = SpreadSheet.CellValues.String;
            c.CellValue = new SpreadSheet.CellValue(key);
            r.Append(c);

            // The value goes in the next column letter, so starting at 'A' puts the key in A and
            // the value in B. A single char only names columns A to Z.
            Column += (char)1;
            c = new SpreadSheet.Cell();
            c.CellReference = Column.ToString() + r.RowIndex;
            c.DataType = SpreadSheet.CellValues.String;
            c.CellValue = new SpreadSheet.CellValue(value);
            r.Append(c);
        }

        /// <summary>
        /// Method used to create new cell in existing excel row.
        /// </summary>
        /// <param name="charVal">Column name</param>
        /// <param name="r">Excel row</param>
        /// <param name="value">Value to be stored</param>
        /// <param name="cs">Datatype of the value</param>
        private static void Createcells(char charVal, Row r, string value, SpreadSheet.CellValues cs = SpreadSheet.CellValues.String)
        {
            // The cell type defaults to String, and a caller passes a different CellValues type
            // for numbers or other kinds.
            var c = new SpreadSheet.Cell();
            c.CellReference = charVal.ToString() + r.RowIndex;
            c.DataType = cs;
            c.CellValue = new SpreadSheet.CellValue(value);
            // Cells are appended in call order, so callers add them left to right.
            r.Append(c);
        }
        #endregion Utility Methods
    }
}

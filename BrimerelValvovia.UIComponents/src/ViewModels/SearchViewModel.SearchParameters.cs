/*
 * Builds readable summaries of the active search filters and loads library database files into the
 * search view model. UpdateSearchParameters walks SelectedFilterItem, hands each item to a
 * per-type helper that adds its values to ref strings and clears a "first" flag, then joins the
 * groups that were seen into FilterSummary and FilterTextSummary in a fixed order. Reset puts
 * search settings back to their defaults and clears the summaries.
 * PopulateSearchParametersToNewWorkSpace asks for up to five .db files when no default files are
 * set and passes them to ReadDbFileAndInitialize. That method drops libraries that fail the
 * version check, then collects compound classes, curated types and counts from the rest and turns
 * on the search controls.
 */
using DocumentFormat.OpenXml.Spreadsheet;
using Prism.Events;
using CommonServiceLocator;
using MvvmDialogs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Documents.Serialization;
using BrimerelValvovia.CommonCore.Data;
using BrimerelValvovia.ElementalComposition;
using BrimerelValvovia.LibrarySearch.SearchAlgorithms;
using BrimerelValvovia.UIComponents.Classes;
using BrimerelValvovia.UIComponents.Events;
using BrimerelValvovia.UIComponents.Interface;
using BrimerelValvovia.UIComponents.BaseClasses;
using System.IO.Packaging;
using Infragistics.Windows.DockManager.Events;
using Microsoft.Win32;
using Infragistics.Windows.Ribbon;
using BrimerelValvovia.UIComponents.Properties;
using BrimerelValvovia.LibrarySearch.SearchCore;

namespace BrimerelValvovia.UIComponents.ViewModels
{
  /// <summary>
  /// SearchViewModel class
  /// </summary>
  public partial class SearchViewModel : BaseViewModel, ISearchViewModel, IModalDialogViewModel
  {
    /// <summary>
    /// Rebuilds four display strings from SelectedFilterItem: FilterSummary (type labels, one per
    /// line), FilterTextSummary (their values), PrecursorSummary and PrecursorToleranceSummary.
    /// FilterType is matched against exact strings, case included, so an item whose type matches no
    /// case is skipped.
    /// </summary>
    private void UpdateSearchParameters()
    {
      // With no filter items at all, the else branch shows "None" for the filter types and "NA"
      // for the other three summaries.
      if (SelectedFilterItem != null && SelectedFilterItem.Count > 0)
      {
        // filterType* variables receive the type label that each helper returns, and filtertext*
        // variables collect that type's values, one line per item.
        string filterTypeCc = string.Empty;
        string filterTypeComp = string.Empty;
        string filterTypePrec = string.Empty;
        string filterTypeFormula = string.Empty;
        string filterTypeFragMode = string.Empty;
        string filterTypeScanFilter = string.Empty;
        string filterTypeCurSpectra = string.Empty;
        string filterTypePS = string.Empty;
        string filterTypeCE = string.Empty;
        string filterTypePmRange = string.Empty;
        string filterTypeRT = string.Empty;
        string filterTypeRTRange = string.Empty;
        string filtertextCc = string.Empty;
        string filtertextComp = string.Empty;
        string filtertextpmz = string.Empty;
        string filtertextFormula = string.Empty;
        string filtertextFragMode = string.Empty;
        string filtertextScanFilter = string.Empty;
        string filtertextCurSpectra = string.Empty;
        string filtertextPS = string.Empty;
        string filtertextpmzRange = string.Empty;
        string filtertextTolerance = string.Empty;
        string filtertextCE = string.Empty;
        string filtertextRT = string.Empty;
        string filtertextRTRange = string.Empty;
        // Each first* flag starts true and is cleared by its helper on the first item of that
        // type. It decides whether the next value gets a newline before it, and after the loop it
        // decides whether the group goes into the summaries at all.
        bool firstCC = true;
        bool firstComp = true;
        bool firstPrec = true;
        bool firstFormula = true;
        bool firstFragMode = true;
        bool firstScanFilter = true;
        bool firstCurSpectra = true;
        bool firstPepSeq = true;
        bool firstPmRange = true;
        bool firstCE = true;
        bool firstRT = true;
        bool firstRTRange = true;

        // A type can occur several times, and each further value is added on a new line. For
        // example, Formula items "C6H12O6" and "C2H6O" give filtertextFormula "C6H12O6\nC2H6O" and
        // filterTypeFormula "Formula".
        foreach (var item in SelectedFilterItem)
        {
          if (item.FilterType == "Compound Class")
          {
            filterTypeCc = CompoundClassParam(ref filtertextCc, ref firstCC, item);
          }

          if (item.FilterType == "Compound")
          {
            filterTypeComp = CompoundParam(ref filtertextComp, ref firstComp, item);
          }

          if (item.FilterType == "Formula")
          {
            filterTypeFormula = FormulaParam(ref filtertextFormula, ref firstFormula, item);
          }

          // FragParam writes through out parameters instead of appending, so any number of
          // Fragmentation Mode items gives a single "Match" entry.
          if (item.FilterType == "Fragmentation Mode")
          {
            FragParam(out filterTypeFragMode, out filtertextFragMode, out firstFragMode, item);
          }

          if (item.FilterType == "Scan Filter")
          {
            filterTypeScanFilter = ScanFilterParam(ref filtertextScanFilter, ref firstScanFilter, item);
          }

          if (item.FilterType == "Curation Type")
          {
            filterTypeCurSpectra = CuratedParam(ref filtertextCurSpectra, ref firstCurSpectra, item);
          }

          if (item.FilterType == "Peptide Sequence")
          {
            filterTypePS = PeptideParam(ref filtertextPS, ref firstPepSeq, item);
          }

          if (item.FilterType == "Collision Energy")
          {
            filterTypeCE = CollisionEnergyParam(ref filtertextCE, ref firstCE, item);
          }

          if (item.FilterType == "Retention Time")
          {
            filterTypeRT = RetentionParam(ref filtertextRT, ref firstRT, item);
          }

          if (item.FilterType == "Retention time range")
          {
            filterTypeRTRange = RetentionrangeParam(ref filtertextRTRange, ref firstRTRange, item);
          }

          // Precursor m/z values and tolerances go into two parallel strings, which later become
          // PrecursorSummary and PrecursorToleranceSummary and are kept out of FilterTextSummary.
          if (item.FilterType == "Precursor m/z")
          {
            filterTypePrec = PrecursorSearchParam(ref filtertextpmz, ref filtertextTolerance, ref firstPrec, item);
          }

          if (item.FilterType == "Precursor mass range")
          {
            filterTypePmRange = PrecursorRangeParam(ref filtertextpmzRange, ref firstPmRange, item);
          }
        }

        // Compound Class assigns both summaries outright, which discards text left from an earlier
        // call, and every later group is appended to them. The order of these blocks sets the
        // display order: compound class, compound, precursor, formula, fragmentation, scan filter,
        // peptide, curation, collision energy, retention time, retention range, precursor range.
        this.FilterSummary = !firstCC ? filterTypeCc : string.Empty;
        this.FilterTextSummary = !firstCC ? filtertextCc : string.Empty;

        if (!firstComp)
        {
          // A newline is added only when the summary already holds text, so the result never
          // starts with a blank line.
          this.FilterSummary = string.IsNullOrEmpty(this.FilterSummary) ? this.FilterSummary + filterTypeComp : this.FilterSummary + Environment.NewLine + filterTypeComp;
          this.FilterTextSummary = string.IsNullOrEmpty(this.FilterTextSummary)
            ? this.FilterTextSummary + filtertextComp
            : this.FilterTextSummary + Environment.NewLine + filtertextComp;
        }

        if (!firstPrec)
        {
          // Only the type label is added here, because the precursor values are written to their
          // own properties below.
          this.FilterSummary = string.IsNullOrEmpty(this.FilterSummary) ? this.FilterSummary + filterTypePrec : this.FilterSummary + Environment.NewLine + filterTypePrec;
        }

        if (!firstFormula)
        {
          this.FilterSummary = string.IsNullOrEmpty(this.FilterSummary) ? this.FilterSummary + filterTypeFormula : this.FilterSummary + Environment.NewLine +
                         filterTypeFormula;
          this.FilterTextSummary = string.IsNullOrEmpty(this.FilterTextSummary)
            ? this.FilterTextSummary + filtertextFormula
            : this.FilterTextSummary + Environment.NewLine + filtertextFormula;
        }

        if (!firstFragMode)
        {
          this.FilterSummary = string.IsNullOrEmpty(this.FilterSummary) ? this.FilterSummary + filterTypeFragMode : this.FilterSummary + Environment.NewLine +
                         filterTypeFragMode;
          this.FilterTextSummary = string.IsNullOrEmpty(this.FilterTextSummary)
                ? this.FilterTextSummary + filtertextFragMode
                : this.FilterTextSummary + Environment.NewLine + filtertextFragMode;
        }

        if (!firstScanFilter)
        {
          this.FilterSummary = string.IsNullOrEmpty(this.FilterSummary) ? this.FilterSummary + filterTypeScanFilter : this.FilterSummary + Environment.NewLine +
                         filterTypeScanFilter;
          this.FilterTextSummary = string.IsNullOrEmpty(this.FilterTextSummary)
                ? this.FilterTextSummary + filtertextScanFilter
                : this.FilterTextSummary + Environment.NewLine + filtertextScanFilter;
        }

        if (!firstPepSeq)
        {
          this.FilterSummary = string.IsNullOrEmpty(this.FilterSummary) ? this.FilterSummary + filterTypePS : this.FilterSummary + Environment.NewLine +
                         filterTypePS;
          this.FilterTextSummary = string.IsNullOrEmpty(this.FilterTextSummary)
                ? this.FilterTextSummary + filtertextPS
                : this.FilterTextSummary + Environment.NewLine + filtertextPS;
        }

        if (!firstCurSpectra)
        {
          this.FilterSummary = string.IsNullOrEmpty(this.FilterSummary) ? this.FilterSummary + filterTypeCurSpectra : this.FilterSummary + Environment.NewLine +
                         filterTypeCurSpectra;
          this.FilterTextSummary = string.IsNullOrEmpty(this.FilterTextSummary)
                ? this.FilterTextSummary + filtertextCurSpectra
                : this.FilterTextSummary + Environment.NewLine + filtertextCurSpectra;
        }

        if (!firstCE)
        {
          this.FilterSummary = string.IsNullOrEmpty(this.FilterSummary) ? this.FilterSummary + filterTypeCE : this.FilterSummary + Environment.NewLine + filterTypeCE;
          this.FilterTextSummary = string.IsNullOrEmpty(this.FilterTextSummary)
                ? this.FilterTextSummary + filtertextCE
                : this.FilterTextSummary + Environment.NewLine + filtertextCE;
        }

        if (!firstRT)
        {
          this.FilterSummary = string.IsNullOrEmpty(this.FilterSummary) ? this.FilterSummary + filterTypeRT : this.FilterSummary + Environment.NewLine + filterTypeRT;
          this.FilterTextSummary = string.IsNullOrEmpty(this.FilterTextSummary)
                ? this.FilterTextSummary + filtertextRT
                : this.FilterTextSummary + Environment.NewLine + filtertextRT;
        }

        if (!firstRTRange)
        {
          this.FilterSummary = string.IsNullOrEmpty(this.FilterSummary) ? this.FilterSummary + filterTypeRTRange : this.FilterSummary + Environment.NewLine +
                         filterTypeRTRange;
          this.FilterTextSummary = string.IsNullOrEmpty(this.FilterTextSummary)
                ? this.FilterTextSummary + filtertextRTRange
                : this.FilterTextSummary + Environment.NewLine + filtertextRTRange;
        }

        if (!firstPmRange)
        {
          this.FilterSummary = string.IsNullOrEmpty(this.FilterSummary) ? this.FilterSummary + filterTypePmRange : this.FilterSummary + Environment.NewLine +
                         filterTypePmRange;
          this.FilterTextSummary = string.IsNullOrEmpty(this.FilterTextSummary)
                ? this.FilterTextSummary + filtertextpmzRange
                : this.FilterTextSummary + Environment.NewLine + filtertextpmzRange;
        }


        // These two are assigned on every call, so a precursor filter left over from an earlier
        // call does not stay in them.
        this.PrecursorSummary = !firstPrec ? filtertextpmz : string.Empty;
        this.PrecursorToleranceSummary = !firstPrec ? filtertextTolerance : string.Empty;

        // A summary that is still empty shows "NA". For example, with only a Precursor m/z filter,
        // FilterTextSummary is empty and becomes "NA", while FilterSummary reads "Precursor m/z".
        if (string.IsNullOrEmpty(this.FilterTextSummary))
        {
          this.FilterTextSummary = "NA";
        }

        if (string.IsNullOrEmpty(this.PrecursorSummary))
        {
          this.PrecursorSummary = "NA";
        }

        if (string.IsNullOrEmpty(this.PrecursorToleranceSummary))
        {
          this.PrecursorToleranceSummary = "NA";
        }
      }
      else
      {
        this.FilterSummary = "None";
        this.FilterTextSummary = "NA";
        this.PrecursorSummary = "NA";
        this.PrecursorToleranceSummary = "NA";
      }
    }

    /// <summary>
    /// The caller passes filterTypeFragMode first, so it receives the item's type label, and the
    /// second out value receives the fixed text "Match". Clearing the flag makes the group appear
    /// in the summaries.
    /// </summary>
    private void FragParam(out string filtertextFragMode, out string filtertextFragMode1, out bool firstFragMode, NestedFilter item)
    {
      filtertextFragMode = item.FilterType;
      filtertextFragMode1 = "Match";
      firstFragMode = false;
    }

    /// <summary>
    /// Adds one "FilterValue1-FilterValue2" line, for example "100-500", and returns the type label
    /// that becomes the summary heading.
    /// </summary>
    private static string PrecursorRangeParam(ref string filtertextpmzRange, ref bool firstPmRange, NestedFilter item)
    {
      string filtertextPmzRange = item.FilterType;
      filtertextpmzRange = firstPmRange ? item.FilterValue1 + "-" + item.FilterValue2 : filtertextpmzRange + Environment.NewLine + item.FilterValue1 + "-" + item.FilterValue2;
      firstPmRange = false;
      return filtertextPmzRange;
    }

    private static string RetentionrangeParam(ref string filtertextRTRange, ref bool firstRTRange, NestedFilter item)
    {
      string filtertextRtRange = item.FilterType;
      filtertextRTRange = firstRTRange ? Math.Truncate(Convert.ToDouble(item.FilterValue1) * 100) * 0.01 + "-" + Math.Truncate(Convert.ToDouble(item.FilterValue2) * 100) * 0.01 : filtertextRTRange + Environment.NewLine +
                                           Math.Truncate(Convert.ToDouble(item.FilterValue1) * 100) * 0.01 + "-" +
                                           Math.Truncate(Convert.ToDouble(item.FilterValue2) * 100) * 0.01;
      firstRTRange = false;
      return filtertextRtRange;
    }

    /// <summary>
    /// The retention value is cut to two decimals as in the range helper, while the tolerance is
    /// added as typed. For example, "2.7189" with "0.5" gives "2.71 Tol:0.5".
    /// </summary>
    private static string RetentionParam(ref string filtertextRT, ref bool firstRT, NestedFilter item)
    {
      string filtertextRt = item.FilterType;
      filtertextRT = firstRT ? Math.Truncate(Convert.ToDouble(item.FilterValue1) * 100) * 0.01 + " Tol:" + item.FilterValue2 : filtertextRT + Environment.NewLine +
                                         Math.Truncate(Convert.ToDouble(item.FilterValue1) * 100) * 0.01 + " Tol:" +
                                         item.FilterValue2;
      firstRT = false;
      return filtertextRt;
    }

    /// <summary>
    /// Both values are used as typed, without parsing. For example, "35" and "5" give "35 Tol:5".
    /// </summary>
    private static string CollisionEnergyParam(ref string filtertextCE, ref bool firstCE, NestedFilter item)
    {
      string filtertextCe = item.FilterType;

      filtertextCE = firstCE ? item.FilterValue1 + " Tol:" + item.FilterValue2 : filtertextCE + Environment.NewLine + item.FilterValue1 + " Tol:" + item.FilterValue2;
      firstCE = false;
      return filtertextCe;
    }

    /// <summary>
    /// Adds FilterValue1 as typed, one sequence per line, and returns the type label.
    /// </summary>
    private static string PeptideParam(ref string filtertextPS, ref bool firstPepSeq, NestedFilter item)
    {
      string filtertextPs = item.FilterType;
      filtertextPS = firstPepSeq ? item.FilterValue1 : filtertextPS + Environment.NewLine + item.FilterValue1;
      firstPepSeq = false;
      return filtertextPs;
    }

    /// <summary>
    /// A null or empty curation value is shown as "NA", so the item still has a line of its own.
    /// </summary>
    private static string CuratedParam(ref string filtertextCurSpectra, ref bool firstCurSpectra, NestedFilter item)
    {
      string filtertextCurSpec = item.FilterType;
      string val = item.FilterValue1;
      if (string.IsNullOrEmpty(val))
        val = "NA";
      filtertextCurSpectra = firstCurSpectra ? val : filtertextCurSpectra + Environment.NewLine + val;
      firstCurSpectra = false;
      return filtertextCurSpec;
    }

    /// <summary>
    /// Same add-a-line pattern as the formula and compound helpers, using FilterValue1 only.
    /// </summary>
    private static string ScanFilterParam(ref string filtertextScanFilter, ref bool firstScanFilter, NestedFilter item)
    {
      string filtertextScanFilt = item.FilterType;
      filtertextScanFilter = firstScanFilter ? item.FilterValue1 : filtertextScanFilter + Environment.NewLine + item.FilterValue1;
      firstScanFilter = false;
      return filtertextScanFilt;
    }

    /// <summary>
    /// Adds FilterValue1 unchanged. A null value turns into an empty line through string
    /// concatenation.
    /// </summary>
    private static string FormulaParam(ref string filtertextFormula, ref bool firstFormula, NestedFilter item)
    {
      string filtertextForm = item.FilterType;
      filtertextFormula = firstFormula ? item.FilterValue1 : filtertextFormula + Environment.NewLine + item.FilterValue1;
      firstFormula = false;
      return filtertextForm;
    }

    /// <summary>
    /// The returned label is the item's FilterType, which the caller stores as filterTypeComp.
    /// </summary>
    private static string CompoundParam(ref string filtertextComp, ref bool firstComp, NestedFilter item)
    {
      string filtertextComp1 = item.FilterType;
      filtertextComp = firstComp ? item.FilterValue1 : filtertextComp + Environment.NewLine + item.FilterValue1;
      firstComp = false;
      return filtertextComp1;
    }

    /// <summary>
    /// Like CuratedParam, this shows a missing class value as "NA" instead of leaving the line
    /// blank.
    /// </summary>
    private static string CompoundClassParam(ref string filtertextCC, ref bool firstCC, NestedFilter item)
    {
      string filtertextComp = item.FilterType;
      string val = item.FilterValue1;
      if (string.IsNullOrEmpty(val))
        val = "NA";
      filtertextCC = firstCC ? val : filtertextCC + Environment.NewLine + val;
      firstCC = false;
      return filtertextComp;
    }

    /// <summary>
    /// This method appends the precursor m/z filter values
    /// </summary>
    /// <param name="filtertextpmz">Precursor m/z text</param>
    /// <param name="filtertextTolerance">Tolerance</param>
    /// <param name="firstPrec">First time precursor query</param>
    /// <param name="item">Filter item</param>
    /// <returns>Filter type</returns>
    private string PrecursorSearchParam(ref string filtertextpmz, ref string filtertextTolerance, ref bool firstPrec, NestedFilter item)
    {
      // Values and tolerances are added in step, so line n of each string belongs to the same
      // filter item. Each tolerance carries its unit, for example "0.05 amu".
      string filtertextPre = item.FilterType;
      filtertextpmz = firstPrec ? item.FilterValue1 : filtertextpmz + Environment.NewLine + item.FilterValue1;
      filtertextTolerance = firstPrec
                                ? item.FilterValue2 + " " + item.SelectedPrecursorToleranceUnit
                                : filtertextTolerance + Environment.NewLine + item.FilterValue2 + " " + item.SelectedPrecursorToleranceUnit;
      firstPrec = false;
      return filtertextPre;
    }

    /// <summary>
    /// Formats the selected libraries collection to a formatted string
    /// </summary>
    /// <param name="libraries">
    /// List of strings representing full names of library files.
    /// </param>
    /// <returns>Formatted string with list of libraries</returns>
    private string FormatSelectedLibraries(List<string> libraries)
    {
      // Entries are numbered from 1 and show the file name without its folder or extension, with
      // "\n" between entries but not after the last. For example,
      // ["C:\a\lipids.db","C:\b\drugs.db"] gives "1. lipids\n2. drugs". A null or empty list gives
      // an empty string.
      string returnString = string.Empty;
      if (libraries != null && libraries.Count > 0)
      {
        for (int i = 0; i < libraries.Count; i++)
        {
          if (i == libraries.Count - 1)
          {
            returnString = returnString + (i + 1) + ". " + Path.GetFileNameWithoutExtension(libraries[i]);
          }
          else
          {
            returnString = returnString + (i + 1) + ". " + Path.GetFileNameWithoutExtension(libraries[i]) +
                           "\n";
          }
        }
      }

      return returnString;
    }

    /// <summary>
    /// Resets the controls to the original configuration
    /// </summary>
    public void Reset(List<string> libraryList)
    {
      // InitializeProperties runs first, and the lines after it then set the specific defaults, so
      // those values take precedence. searchResults is assigned directly to its field.
      InitializeProperties();
      searchResults = new ObservableCollection<HmaDatabaseRecord>();
      HasData = false;
      IsNegativePlotAllowed = true;
      IsCompoundClassVisible = false;
      IsFilterFieldVisible = true;
      IsExportEnabled = false;
      DatabaseFile = string.Empty;
      RawFileName = string.Empty;
      // Default search settings: 100 hits, score cutoff 0, precursor tolerance 0.05 amu, fragment
      // tolerance 10 ppm, and forward search with automatic intensity and fragment tolerance.
      SearchHits = 100;
      ScoreCutOff = 0;
      SelectedFilterCategory = "None";
      FilterQueryText = string.Empty;
      PrecursorMass = 0;
      SelectedPrecursorToleranceUnit = "amu";
      PrecursorTolerance = 0.05;
      IsForwardSearchChecked = true;
      IsIntensityTresholdOn = true;
      IntensityTreshold = 0;
      IsAutomaticIntensityChecked = true;
      IsIgnorePrecursorChecked = true;
      IsAutomaticFragmentToleranceChecked = true;
      SelectedFragmentToleranceUnit = "ppm";
      FragmentTolerance = 10;
      CompoundClasses = new ObservableCollection<string>();
      SelectedCompoundClasses = new ObservableCollection<object>();
      this.DbCount = 0;

      // A new search is offered only when the caller passes a non-empty library list.
      if (libraryList == null || libraryList.Count == 0)
      {
        this.IsNewSearchEnabled = false;
      }
      else
      {
        this.IsNewSearchEnabled = true;
      }
      // Counts are reset to null and text summaries to empty strings, unlike the "None"/"NA" text
      // that UpdateSearchParameters writes.
      this.ResultCompoundCount = null;
      this.ResultSpectraCount = null;
      this.RawFileSummary = string.Empty;
      this.DbFileSummary = string.Empty;
      this.CompoundCount = null;
      this.SpectraCount = null;
      this.QueryScanNo = null;
      this.FilterSummary = string.Empty;
      this.DbMultipleLibraries = string.Empty;
      this.DbMultipleLibrariesHeight = "0";
      this.PrecursorSummary = string.Empty;
      this.PrecursorToleranceSummary = string.Empty;
      this.FilterTextSummary = string.Empty;
      this.PrecursorSummary = string.Empty;
      this.PrecursorToleranceSummary = string.Empty;
      this.FilterTextSummary = string.Empty;
      this.FragmentSummary = string.Empty;
      this.IntensitySummary = string.Empty;
      this.PrecursorStateSummary = string.Empty;
      this.SearchTypeSummary = string.Empty;
      this.HitsSummary = null;
      this.ScoreCutoffSummary = null;
    }

    /// <summary>
    /// Returns false when the file dialog is cancelled, when more than five files are picked, or
    /// when ReadDbFileAndInitialize keeps no library. When defaultSearchParams already lists files,
    /// no dialog opens and the method returns true.
    /// </summary>
    public bool PopulateSearchParametersToNewWorkSpace()
    {
      bool returnValue = true;
      if (defaultSearchParams == null || defaultSearchParams.SelectedFiles == null ||
          defaultSearchParams.SelectedFiles.Count == 0)
      {
        // The dialog accepts several existing .db files and restores the working directory when it
        // closes.
        System.Windows.Forms.OpenFileDialog openFileModal = new System.Windows.Forms.OpenFileDialog();
        openFileModal.CheckFileExists = true;
        openFileModal.Multiselect = true;
        openFileModal.Filter = "DB file (*.db)|*.db";
        openFileModal.RestoreDirectory = true;
        if (openFileModal.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
          // At most five libraries can be opened together, so picking six shows a warning and
          // loads none of them.
          if (openFileModal.FileNames.ToList().Count <= 5)
          {
            returnValue = ReadDbFileAndInitialize(openFileModal.FileNames.ToList());
          }
          else
          {
            MessageBox.Show(Properties.Resources.LibraryCountExceeded_Message, Properties.Resources.LibraryCountExceeded_Label, MessageBoxButton.OK, MessageBoxImage.Warning);
            returnValue = false;
          }
        }
        else
        {
          returnValue = false;
        }
      }
      // Runs whether or not the dialog was shown. A single default file names the tab after that
      // file, and otherwise several current libraries bring back OriginalTabHeader.
      if (defaultSearchParams != null && defaultSearchParams.SelectedFiles != null && defaultSearchParams.SelectedFiles.Count == 1)
      {
        this.TabHeader = Path.GetFileNameWithoutExtension(defaultSearchParams.SelectedFiles.FirstOrDefault());
      }
      else if (!string.IsNullOrEmpty(OriginalTabHeader) && this.CurrentLibraries.Count > 1)
      {
        this.TabHeader = OriginalTabHeader;
      }
      return returnValue;
    }

    /// <summary>
    /// Sets the library file to search database
    /// </summary>
    /// <returns>True if at least one library was loaded</returns>
    private bool ReadDbFileAndInitialize(List<string> selectedDb)
    {
      // CurrentLibraries is set to the very list passed in, so the removals below also shrink
      // selectedDb. This is why the summary at the end lists only the libraries that were kept.
      bool returnValue = false;
      
      LibrarySearchDB libraryDb = new LibrarySearchDB();
      this.isLibraryLatestVersion = false;
      var latestLibaries = new List<string>();
      this.CurrentLibraries = selectedDb;
      foreach (var library in this.CurrentLibraries)
      {
        // The static LibrarySearchDB.Version is read right after building the instance for this
        // file. Files for which it is below 4 are collected in latestLibaries and set
        // isLibraryLatestVersion.
        libraryDb = new LibrarySearchDB(library);
        if (LibrarySearchDB.Version < 4)
        {
          this.isLibraryLatestVersion = true;
          latestLibaries.Add(library);
        }

        // Writable libraries get any missing columns added before use. The second pass below does
        // this again for the libraries that remain.
        if (!libraryDb.ReadOnly)
        {
          DatabaseHelper.AddMissingColumnsIfNotPresent(library);
        }
      }

      // Every rejected library is removed and named in one information message. The message is the
      // resource text, then a numbered list from FormatSelectedLibraries, then the conversion
      // text.
      if (this.isLibraryLatestVersion && latestLibaries.Count > 0)
      {
        string messageToUser = string.Empty;
        foreach (var library in latestLibaries)
        {
          this.CurrentLibraries.Remove(library);
        }

        messageToUser = messageToUser + Properties.Resources.V2LibrariesPresent_Message;
        var libraryNames = FormatSelectedLibraries(latestLibaries);
        messageToUser = messageToUser + libraryNames + "\n";
        messageToUser += Properties.Resources.SearchConvert_Message;
        MessageBox.Show(
          messageToUser,
          Properties.Resources.Title,
          MessageBoxButton.OK,
          MessageBoxImage.Information);
      }

      // continue only if any library remains
      if (this.CurrentLibraries.Count > 0)
      {
        // The tab header is set and AddWorkSpaceEvent is published only when an event aggregator
        // exists. The header becomes "Multi-Search" unless it contains "__", and is then
        // overwritten by the single library's name or by OriginalTabHeader.
        if (this.eventAggregator != null)
        {
          if (!this.TabHeader.Contains("__"))
          {
            this.TabHeader = "Multi-Search";
          }
          if (this.CurrentLibraries.Count == 1)
          {
            this.TabHeader = Path.GetFileNameWithoutExtension(this.CurrentLibraries.FirstOrDefault());
          }
          else if (!string.IsNullOrEmpty(OriginalTabHeader) && this.CurrentLibraries.Count > 1)
          {
            this.TabHeader = OriginalTabHeader;
          }
          this.eventAggregator.GetEvent<AddWorkSpaceEvent>().Publish(0);
          this.IsNewSearchEnabled = true;
        }

        this.IsSearchParametersEnabled = true;
        this.IsFindButtonEnabled = true;
        // The apply and query-spectrum controls depend on RawFileName: they are enabled only when
        // a raw file is already set.
        this.InitializeDefaultQuerySpectrumParameters();

        if (!string.IsNullOrEmpty(this.RawFileName))
        {
          this.IsApplyEnabled = true;
          this.IsApplyDisabledAfterSearch = false;
          this.IsQuerySpectrumOptionsEnabled = true;
        }
        else
        {
          this.IsApplyEnabled = false;
          this.IsApplyDisabledAfterSearch = true;
          this.IsQuerySpectrumOptionsEnabled = false;
        }

        // Retrieving compound classes from the database
        this.CompoundClasses = new ObservableCollection<string>();
        this.CuratedSpectrum = new ObservableCollection<string>();
        // Statistics are rebuilt from scratch. Each entry is keyed by the file name without
        // extension and holds [compound count, spectra count].
        this.statisticsDictionary.Clear();
        foreach (var library in this.CurrentLibraries)
        {
          libraryDb = new LibrarySearchDB(library);
          if (!libraryDb.ReadOnly)
          {
            DatabaseHelper.AddMissingColumnsIfNotPresent(library);
          }

          this.tempCompoundCollection = libraryDb.GetCompoundClasses(library);
          foreach (var compoundClass in this.tempCompoundCollection)
          {
            if (!CompoundClasses.Contains(compoundClass))
            {
              CompoundClasses.Add(compoundClass);
            }
          }

          this.tempCuratedSpectrum = libraryDb.GetCuratedSpectrum(library);

          foreach (var curatedType in this.tempCuratedSpectrum)
          {
            if (!CuratedSpectrum.Contains(curatedType))
            {
              CuratedSpectrum.Add(curatedType);
            }
          }

          var compoundDbCount = libraryDb.GetCompoundCount(library);
          var spectraDbCount = libraryDb.GetSpectraCount(library);
          List<int> dbCount = new List<int>();
          dbCount.Add(compoundDbCount);
          dbCount.Add(spectraDbCount);
          this.statisticsDictionary.Add(System.IO.Path.GetFileNameWithoutExtension(library), dbCount);
          // Each loaded library is recorded in the recent files, with FileName set to the name
          // with extension and Directory set to the full path.
          this.UpdateRecentDbFiles(new RecentFileEntry() { FileName = System.IO.Path.GetFileName(library), Directory = library });
        }

        this.SelectedCompoundClasses = new ObservableCollection<object>();
        this.DbCount = this.CurrentLibraries.Count;
        returnValue = true;

        // selectedDb is the same list as CurrentLibraries, so the summary lists only the libraries
        // that passed the version check.
        this.SelectedLibrariesSummary = FormatSelectedLibraries(selectedDb);

        // The asterisk is added to the header only once, however many times libraries are loaded.
        if (!this.SelectedLibrariesHeader.Contains("*"))
        {
          this.SelectedLibrariesHeader += "*";
        }
      }
      else
      {
        // With no library left, searchDb is replaced by an empty LibrarySearchDB and the search
        // controls are turned off. The header becomes "Library Search" unless it contains "__",
        // and the method returns false.
        this.searchDb = new LibrarySearchDB();
        if (!this.TabHeader.Contains("__"))
        {
          this.TabHeader = "Library Search";
        }

        this.DatabaseFile = string.Empty;
        this.IsSearchParametersEnabled = false;
        this.IsApplyEnabled = false;
        this.IsApplyDisabledAfterSearch = true;
        this.IsQuerySpectrumOptionsEnabled = false;
      }

      return returnValue;
    }
  }
}

/*
 * Exports the current search results to an Excel workbook at a path the user picks in a save
 * dialog. ExportData builds a copy of the result records sorted by the score chosen in sortType,
 * and replaces each record's spectrum collection with a copy sorted the same way. It then builds
 * two sheets with the Open XML SDK. The first summarizes the searched libraries and the search
 * settings. The second has one visible row per compound, followed by a hidden, outline-grouped
 * block of that compound's spectrum matches. Which score columns appear depends on
 * defaultSearchAlgorithm, and failures are reported through the communicator and a message box.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using MvvmDialogs;
using MvvmDialogs.FrameworkDialogs.SaveFile;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using BrimerelValvovia.LibrarySearch.SearchAlgorithms;
using BrimerelValvovia.LibrarySearch.SearchCore;
using BrimerelValvovia.UIComponents.BaseClasses;
using BrimerelValvovia.UIComponents.Interface;
using BrimerelValvovia.UIComponents.Properties;
namespace BrimerelValvovia.UIComponents.ViewModels
{
    /// <summary>
    /// ViewModel for Search results UI
    /// </summary>
    public partial class SearchViewModel : BaseViewModel, ISearchViewModel, IModalDialogViewModel
    {
        #region public members

        /// <summary>
        ///     Export data to Excel(xlsx)
        /// </summary>
        public void ExportData()
        {
            // The default name is the localized results label, an underscore, and the current time
            // as year-month-day_hour-minute-second-AM/PM. Because hh is a 12-hour hour, only the
            // tt designator tells a morning export from an afternoon one.
            var defaultFilename = Resources.SearchResults_Label + "_" +
                                      string.Format("{0:yyyy-MM-dd_hh-mm-ss-tt}", DateTime.Now) + ".xlsx";

            // Only .xlsx is offered, and the dialog asks before replacing an existing file. The
            // dialog does not check whether the path or folder exists, so a bad folder only fails
            // when the file is created inside the try block.
            SaveFileDialogSettings settings = new SaveFileDialogSettings();
            settings.Filter = "Excel file (*.xlsx)|*.xlsx";
            settings.OverwritePrompt = true;
            settings.CreatePrompt = false;
            settings.CheckFileExists = false;
            settings.CheckPathExists = false;
            settings.FileName = defaultFilename;
            // MvvmDialogs shows the dialog owned by this view model and writes the chosen path
            // back into settings.FileName. That is why settings.FileName, not defaultFilename, is
            // used below. Only a true result exports; false or null (cancel) does nothing.
            bool? reports = _dialogService.ShowSaveFileDialog(this, settings);
            if (reports == true)
            {
                try
                {
                    // The wait cursor is cleared both after the using block and in the catch, so
                    // either way out of the try resets it.
                    IsWaitCursor = true;

                    using (SpreadsheetDocument document = SpreadsheetDocument.Create(settings.FileName,
                        DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
                    {
                        // The folder of this export is remembered in lastSavedPath as soon as the
                        // file is created, before any content is built.
                        this.lastSavedPath = Path.GetDirectoryName(settings.FileName);
                        // The workbook part and its Workbook root must exist before
                        // document.WorkbookPart.Workbook is used on the next line to hold the
                        // Sheets collection.
                        WorkbookPart wbp = document.AddWorkbookPart();
                        wbp.Workbook = new DocumentFormat.OpenXml.Spreadsheet.Workbook();
                        // Add Sheets to the Workbook.
                        Sheets sheets = document.WorkbookPart.Workbook.AppendChild<Sheets>(new Sheets());
                        // First worksheet, registered further down as 'Search Summary' with
                        // SheetId 1.
                        WorksheetPart wsp = wbp.AddNewPart<WorksheetPart>();
                        Worksheet w = new Worksheet();
                        SheetData sd = new SheetData();
                        var columns = new DocumentFormat.OpenXml.Spreadsheet.Columns();
                        // CreateColumnData gets 1, 4 and 25 here and 1, 13 and 25 for the results
                        // sheet. Columns is appended to the worksheet before SheetData, the
                        // element order the SpreadsheetML schema requires.
                        columns.Append(CreateColumnData(1, 4, 25));
                        w.Append(columns);
                        Row row = null;
                         // dataSource is a sorted copy of SearchResults, highest score first for
                         // the score named by sortType. It is assigned only for the three sort
                         // types tested here, and both the spectrum sort below and the results
                         // sheet iterate it.
                         List<HmaDatabaseRecord> dataSource = null;
                        if (this.sortType == SortType.HighResScore)
                        {
                            dataSource = this.SearchResults.OrderByDescending(x => x.HighResScore).ToList();
                        }
                        else if (this.sortType == SortType.NistScore)
                        {
                            dataSource = this.SearchResults.OrderByDescending(x => x.NistScore).ToList();
                        }
                        else if (this.sortType == SortType.OptdpScore)
                        {
                            dataSource = this.SearchResults.OrderByDescending(x => x.OptDpScore).ToList();
                        }

                        // ToList copies references, so each record here is the same object held in
                        // SearchResults. Replacing its SpectrumData therefore changes the records
                        // in SearchResults as well, not just the export.
                        foreach (HmaDatabaseRecord record in dataSource)
                        {
                            List<HmaSpectrumData> list = null;
                            // Each record's spectra are ordered by the same score as the records,
                            // descending, so the hidden detail rows on the results sheet list the
                            // best match first.
                            if (this.sortType == SortType.HighResScore)
                            {
                                list = record.SpectrumData.OrderByDescending(x => x.HighResScore).ToList();
                            }
                            else if (this.sortType == SortType.NistScore)
                            {
                                list = record.SpectrumData.OrderByDescending(x => x.NistScore).ToList();
                            }
                            else if (this.sortType == SortType.OptdpScore)
                            {
                                list = record.SpectrumData.OrderByDescending(x => x.OptDpScore).ToList();
                            }

                            // The sorted spectra are copied one by one into a new
                            // ObservableCollection, which replaces the record's previous
                            // collection instance instead of reordering it.
                            ObservableCollection<HmaSpectrumData> Hmadata = new ObservableCollection<HmaSpectrumData>();
                            for (int i = 0; i < list.Count; i++)
                            {
                                Hmadata.Add(list[i]);
                            }
                            record.SpectrumData = Hmadata;
                        }

                        //Adding Header row.
                        row = new Row();
                        // Rows carry explicit RowIndex values and are appended in ascending order,
                        // which SpreadsheetML requires within SheetData. Row 1 holds the headings
                        // for the per-library statistics.
                        row.RowIndex = 1;
                        Cell cell = new Cell();
                        Createcells('A', row, BrimerelValvovia.UIComponents.Properties.Resources.DbFile_Label, CellValues.String);
                        Createcells('B', row, BrimerelValvovia.UIComponents.Properties.Resources.CompoundCount_Label, CellValues.String);
                        Createcells('C', row, BrimerelValvovia.UIComponents.Properties.Resources.SpectrumCount_Label, CellValues.String);
                        sd.Append(row);

                        // Library rows start at row 2, one per entry in searchingLibraries. With
                        // two libraries they occupy rows 2 and 3, and index ends at 4.
                        uint index = 2;
                        foreach (string filename in this.searchingLibraries)
                        {
                            //Adding Statistic row.
                            row = new Row();
                            row.RowIndex = index;
                            char columnIndext = 'A';
                            Createcells(columnIndext, row, System.IO.Path.GetFileNameWithoutExtension(filename), CellValues.String);

                            List<int> data;
                            // statisticsDictionary is keyed by the library file name without
                            // folder or extension. TryGetValue leaves data null for a missing key,
                            // and then the row holds only the name in column A.
                            this.statisticsDictionary.TryGetValue(System.IO.Path.GetFileNameWithoutExtension(filename), out data);
                            if (data != null)
                            {
                                // Adding (char)1 moves the letter from A to B and then to C.
                                // data[0] goes under the compound-count heading and data[1] under
                                // the spectrum-count heading, so the list needs at least two
                                // entries.
                                columnIndext += (char)1;
                            Createcells(columnIndext, row, data[0].ToString(), CellValues.String);
                                columnIndext += (char)1;
                                Createcells(columnIndext, row, data[1].ToString(), CellValues.String);
                            }

                            sd.Append(row);
                            index++;
                        }

                        // Skipping one index leaves an empty row between the library list and the
                        // summary block. With two libraries, row 4 is blank, the 'Search Summary'
                        // heading is row 5 and the first summary row is 6.
                        index++;
                        //Adding Search Summary Header row.
                        row = new Row();
                        row.RowIndex = index;
                        // This heading text is a literal rather than a resource, as are the sheet
                        // names and all results-sheet headings.
                        Createcells('A', row, "Search Summary", CellValues.String);
                        sd.Append(row);
                        index++;

                        //Adding Search Summary row.
                        row = new Row();
                        row.RowIndex = index;
                        // Each summary row passes column B, a localized label and the matching
                        // summary property as text to CreateRowAndColumn. Numeric properties are
                        // converted with ToString first.
                        CreateRowAndColumn('B', row, BrimerelValvovia.UIComponents.Properties.Resources.RawFile_Label, this.RawFileSummary);
                        sd.Append(row);
                        index++;

                        //Adding Search Summary row.
                        row = new Row();
                        row.RowIndex = index;
                        CreateRowAndColumn('B', row, BrimerelValvovia.UIComponents.Properties.Resources.QuerySpectrumSummary_Label, this.QueryScanNo.ToString());
                        sd.Append(row);
                        index++;

                        //Adding Search Summary row.
                        row = new Row();
                        row.RowIndex = index;
                        CreateRowAndColumn('B', row, BrimerelValvovia.UIComponents.Properties.Resources.IntensityTresholdSummary_Label, this.IntensitySummary);
                        sd.Append(row);
                        index++;

                        //Adding Search Summary row.
                        row = new Row();
                        row.RowIndex = index;
                        CreateRowAndColumn('B', row, BrimerelValvovia.UIComponents.Properties.Resources.FragmentToleranceSummary_Label, this.FragmentSummary);
                        sd.Append(row);
                        index++;

                        //Adding Search Summary row.
                        row = new Row();
                        row.RowIndex = index;
                        CreateRowAndColumn('B', row, BrimerelValvovia.UIComponents.Properties.Resources.PrecursorState_Label, this.PrecursorStateSummary);
                        sd.Append(row);
                        index++;

                        //Adding Search Summary row.
                        row = new Row();
                        row.RowIndex = index;
                        CreateRowAndColumn('B', row, BrimerelValvovia.UIComponents.Properties.Resources.FilterSelected_Label, this.FilterSummary);
                        sd.Append(row);
                        index++;

                        //Adding Search Summary row.
                        row = new Row();
                        row.RowIndex = index;
                        CreateRowAndColumn('B', row, BrimerelValvovia.UIComponents.Properties.Resources.FilterText_Label, this.FilterTextSummary);
                        sd.Append(row);
                        index++;

                        //Adding Search Summary row.
                        row = new Row();
                        row.RowIndex = index;
                        CreateRowAndColumn('B', row, BrimerelValvovia.UIComponents.Properties.Resources.Precursor_Label, this.PrecursorSummary);
                        sd.Append(row);
                        index++;

                        //Adding Search Summary row.
                        row = new Row();
                        row.RowIndex = index;
                        CreateRowAndColumn('B', row, BrimerelValvovia.UIComponents.Properties.Resources.PrecursorToleranceSummary_Label, this.PrecursorToleranceSummary);
                        sd.Append(row);
                        index++;

                        //Adding Search Summary row.
                        row = new Row();
                        row.RowIndex = index;
                        CreateRowAndColumn('B', row, BrimerelValvovia.UIComponents.Properties.Resources.SearchType_Label, this.SearchTypeSummary);
                        sd.Append(row);
                        index++;

                        //Adding Search Summary row.
                        row = new Row();
                        row.RowIndex = index;
                        CreateRowAndColumn('B', row, BrimerelValvovia.UIComponents.Properties.Resources.HitsSummary_Label, this.HitsSummary.ToString());
                        sd.Append(row);
                        index++;

                        //Adding Search Summary row.
                        row = new Row();
                        row.RowIndex = index;
                        CreateRowAndColumn('B', row, BrimerelValvovia.UIComponents.Properties.Resources.ScoreCutoffSummary_Label, this.ScoreCutoffSummary.ToString());
                        sd.Append(row);
                        index++;

                        //Adding Search Summary row.
                        row = new Row();
                        row.RowIndex = index;
                        CreateRowAndColumn('B', row, BrimerelValvovia.UIComponents.Properties.Resources.CompoundMatches_Label, this.ResultCompoundCount.ToString());
                        sd.Append(row);
                        index++;

                        //Adding Search Summary row.
                        row = new Row();
                        // Post-increment: this last row takes the current index, and index is
                        // bumped afterwards but not read again. In the two-library example the
                        // fourteen summary rows run from 6 to 19.
                        row.RowIndex = index++;
                        CreateRowAndColumn('B', row, BrimerelValvovia.UIComponents.Properties.Resources.SpectrumMatches_Label, this.ResultSpectraCount.ToString());
                        sd.Append(row);

                        w.AppendChild(sd);
                        wsp.Worksheet = w;
                        // The Sheet entry links the workbook's sheet list to the worksheet part
                        // through the relationship id returned by GetIdOfPart. SheetId values must
                        // differ between sheets, hence 1 here and 2 for the results sheet.
                        Sheet Ssheet = new Sheet()
                        {
                            Id = document.WorkbookPart.GetIdOfPart(wsp),
                            SheetId = 1,
                            Name = "Search Summary"
                        };
                        sheets.Append(Ssheet);
                        // Second worksheet, registered as 'Search Results' with SheetId 2. It gets
                        // its own Columns and SheetData, built the same way as the first sheet.
                        WorksheetPart wsp1 = wbp.AddNewPart<WorksheetPart>();
                        Worksheet w1 = new Worksheet();
                        SheetData sd1 = new SheetData();
                        var columns1 = new DocumentFormat.OpenXml.Spreadsheet.Columns();
                        columns1.Append(CreateColumnData(1, 13, 25));
                        w1.Append(columns1);
                        //Adding Header row.
                        row = new Row();
                        // Row 1 of the results sheet holds the compound-level headings.
                        row.RowIndex = 1;
                        cell = new Cell();
                        Createcells('A', row, "Compound ID", CellValues.String);
                        Createcells('B', row, "Compound", CellValues.String);
                        Createcells('C', row, "Formula", CellValues.String);
                        Createcells('D', row, "CAS ID", CellValues.String);
                        Createcells('E', row, "Compound Class", CellValues.String);
                        if (this.defaultSearchAlgorithm == SearchAlgorithm.Abio || this.defaultSearchAlgorithm == SearchAlgorithm.HighRes || this.defaultSearchAlgorithm == SearchAlgorithm.All || this.defaultSearchAlgorithm == SearchAlgorithm.LowRes)
                        {
                            Createcells('F', row, "HighRes Score", CellValues.String);
                        }

                        if (this.defaultSearchAlgorithm == SearchAlgorithm.Abio || this.defaultSearchAlgorithm == SearchAlgorithm.Optdp || this.defaultSearchAlgorithm == SearchAlgorithm.All || this.defaultSearchAlgorithm == SearchAlgorithm.Microbio)
                        {
                            Createcells('G', row, "OptDp Score", CellValues.String);
                        }

                        if (this.defaultSearchAlgorithm == SearchAlgorithm.Abio || this.defaultSearchAlgorithm == SearchAlgorithm.Optdp || this.defaultSearchAlgorithm == SearchAlgorithm.All || this.defaultSearchAlgorithm == SearchAlgorithm.Microbio)
                        {
                            Createcells('H', row, "NIST Score", CellValues.String);
                        }

                        Createcells('I', row, "Classic Score", CellValues.String);
                        Createcells('J', row, "Peptide Sequence", CellValues.String);
                        // The library heading is added only when more than one library was
                        // searched; the data rows apply the same test.
                        if (this.searchingLibraries.Count > 1)
                        {
                            Createcells('K', row, "LibraryFile", CellValues.String);
                        }

                        sd1.Append(row);
                        // Each record takes one visible row, then a hidden heading row, one hidden
                        // row per spectrum, and a blank row before the next record.
                        uint rowIndex = 2;
                        foreach (HmaDatabaseRecord record in dataSource)
                        {
                            char columnIndex = 'A';
                            row = new Row();
                            row.RowIndex = rowIndex;
                            // columnIndex starts at A and is advanced before each later cell, so
                            // every cell goes to the letter after the last one written. Optional
                            // score columns advance it only when they are written.
                            Createcells(columnIndex, row, record.CompoundId.ToString(), CellValues.Number);
                            columnIndex++;
                            Createcells(columnIndex, row, record.Compound, CellValues.String);
                            columnIndex++;
                            Createcells(columnIndex, row, record.Formula, CellValues.String);
                            columnIndex++;
                            Createcells(columnIndex, row, record.CasId, CellValues.Number);
                            columnIndex++;
                            Createcells(columnIndex, row, record.CompoundClass, CellValues.String);
                            if (this.defaultSearchAlgorithm == SearchAlgorithm.Abio || this.defaultSearchAlgorithm == SearchAlgorithm.HighRes || this.defaultSearchAlgorithm == SearchAlgorithm.All || this.defaultSearchAlgorithm == SearchAlgorithm.LowRes)
                            {
                                columnIndex++;
                                // HighRes scores are formatted with up to two decimals and no
                                // trailing zeros and stored as numbers. For example, 87.456
                                // becomes 87.46 and 90 stays 90.
                                Createcells(columnIndex, row, record.HighResScore.ToString("0.##"), CellValues.Number);
                            }

                            if (this.defaultSearchAlgorithm == SearchAlgorithm.Abio || this.defaultSearchAlgorithm == SearchAlgorithm.Optdp || this.defaultSearchAlgorithm == SearchAlgorithm.All || this.defaultSearchAlgorithm == SearchAlgorithm.Microbio)
                            {
                                columnIndex++;
                                // The 'N' format uses the current culture's group separator and,
                                // by default, two decimals, so 1234.5 becomes 1,234.50 in an
                                // English culture. These scores are therefore stored as text
                                // rather than numbers.
                                Createcells(columnIndex, row, record.OptDpScore.ToString("N"), CellValues.String);
                            }

                            if (this.defaultSearchAlgorithm == SearchAlgorithm.Abio || this.defaultSearchAlgorithm == SearchAlgorithm.NistMsms || this.defaultSearchAlgorithm == SearchAlgorithm.LowRes || this.defaultSearchAlgorithm == SearchAlgorithm.Microbio)
                            {
                                columnIndex++;
                                Createcells(columnIndex, row, record.NistScore.ToString("N"), CellValues.String);
                            }

                            columnIndex++;
                            // Result is written under the classic-score heading, also in 'N'
                            // format as text.
                            Createcells(columnIndex, row, record.Result.ToString("N"), CellValues.String);
                            columnIndex++;
                            Createcells(columnIndex, row, record.PeptideSequence, CellValues.String);
                            if (this.searchingLibraries.Count > 1)
                            {
                                columnIndex++;
                                Createcells(columnIndex, row, record.LibraryFile, CellValues.String);
                            }

                            sd1.Append(row);
                            // The detail block is indented one column: its heading and spectrum
                            // rows start at B, below the record's compound ID in A.
                            columnIndex = 'B';
                            // The heading row, like each spectrum row, is built with OutlineLevel
                            // 1 and Hidden set, so Excel shows the block collapsed under the
                            // record row until the user expands the outline group. Spans 1:3 and
                            // DyDescent 0.25 are optional row attributes repeated on each such
                            // row.
                            rowIndex++;
                            //Adding Children Header row.
                            row = new Row()
                                     {
                                         RowIndex = rowIndex,
                                         Spans = new ListValue<StringValue> { InnerText = "1:3" },
                                         DyDescent = 0.25,
                                         OutlineLevel = 1,
                                         Hidden = true
                                     };
                            Createcells(columnIndex, row, "Spectrum ID", CellValues.String);
                            columnIndex++;
                            Createcells(columnIndex, row, "Filter", CellValues.String);
                            columnIndex++;
                            Createcells(columnIndex, row, "Retention Time", CellValues.String);
                            columnIndex++;
                            Createcells(columnIndex, row, "Scan No", CellValues.String);
                            columnIndex++;
                            Createcells(columnIndex, row, "Precursor m/z", CellValues.String);
                            columnIndex++;
                            Createcells(columnIndex, row, "Neutral Mass", CellValues.String);
                            columnIndex++;
                            Createcells(columnIndex, row, "Delta Mass", CellValues.String);
                            // Score headings in the detail block use the same algorithm tests as
                            // the spectrum cells below and follow the moving columnIndex, so
                            // headings and values stay in the same columns.
                            if (this.defaultSearchAlgorithm == SearchAlgorithm.Abio || this.defaultSearchAlgorithm == SearchAlgorithm.HighRes || this.defaultSearchAlgorithm == SearchAlgorithm.All || this.defaultSearchAlgorithm == SearchAlgorithm.LowRes)
                            {
                                columnIndex++;
                                Createcells(columnIndex, row, "HighRes Score", CellValues.String);
                            }

                            if (this.defaultSearchAlgorithm == SearchAlgorithm.Abio || this.defaultSearchAlgorithm == SearchAlgorithm.Optdp || this.defaultSearchAlgorithm == SearchAlgorithm.All || this.defaultSearchAlgorithm == SearchAlgorithm.Microbio)
                            {
                                columnIndex++;
                                Createcells(columnIndex, row, "OptDp Score", CellValues.String);
                            }

                            if (this.defaultSearchAlgorithm == SearchAlgorithm.Abio || this.defaultSearchAlgorithm == SearchAlgorithm.NistMsms || this.defaultSearchAlgorithm == SearchAlgorithm.LowRes || this.defaultSearchAlgorithm == SearchAlgorithm.Microbio)
                            {
                                columnIndex++;
                                Createcells(columnIndex, row, "NIST Score", CellValues.String);
                            }

                            columnIndex++;
                            Createcells(columnIndex, row, "Classic Score", CellValues.String);
                            columnIndex++;
                            Createcells(columnIndex, row, "RAW File URL", CellValues.String);
                            sd1.Append(row);
                            // Spectra are written in the order set by the sort at the top of the
                            // method, one hidden row each, and each row starts again at column B.
                            foreach (HmaSpectrumData child in record.SpectrumData)
                            {
                                columnIndex = 'B';
                                rowIndex++;
                                //Adding content based on the column type
                                row = new Row()
                                {
                                    RowIndex = rowIndex,
                                    Spans = new ListValue<StringValue> { InnerText = "1:3" },
                                    DyDescent = 0.25,
                                    OutlineLevel = 1,
                                    Hidden = true
                                };
                                Createcells(columnIndex, row, child.SpectrumID.ToString(), CellValues.Number);
                                columnIndex++;
                                Createcells(columnIndex, row, child.ScanFilter, CellValues.String);
                                columnIndex++;
                                // Retention time and the masses use the same up-to-two-decimal
                                // format as the HighRes score and are stored as numbers.
                                Createcells(columnIndex, row, child.RT.ToString("0.##"), CellValues.Number);
                                columnIndex++;
                                Createcells(columnIndex, row, child.Scannumber.ToString(), CellValues.Number);
                                columnIndex++;
                                Createcells(columnIndex, row, child.Precusormass.ToString("0.##"), CellValues.Number);
                                columnIndex++;
                                Createcells(columnIndex, row, child.Neutralmass.ToString("0.##"), CellValues.Number);
                                columnIndex++;
                                Createcells(columnIndex, row, child.DeltaMass.ToString("0.##"), CellValues.Number);
                                if (this.defaultSearchAlgorithm == SearchAlgorithm.Abio || this.defaultSearchAlgorithm == SearchAlgorithm.HighRes || this.defaultSearchAlgorithm == SearchAlgorithm.All || this.defaultSearchAlgorithm == SearchAlgorithm.LowRes)
                                {
                                    columnIndex++;
                                    Createcells(columnIndex, row, child.HighResScore.ToString("0.##"), CellValues.Number);
                                }

                                if (this.defaultSearchAlgorithm == SearchAlgorithm.Abio || this.defaultSearchAlgorithm == SearchAlgorithm.Optdp || this.defaultSearchAlgorithm == SearchAlgorithm.All || this.defaultSearchAlgorithm == SearchAlgorithm.Microbio)
                                {
                                    columnIndex++;
                                    Createcells(columnIndex, row, child.OptDpScore.ToString("N"), CellValues.String);
                                }

                                if (this.defaultSearchAlgorithm == SearchAlgorithm.Abio || this.defaultSearchAlgorithm == SearchAlgorithm.NistMsms || this.defaultSearchAlgorithm == SearchAlgorithm.LowRes || this.defaultSearchAlgorithm == SearchAlgorithm.Microbio)
                                {
                                    columnIndex++;
                                    Createcells(columnIndex, row, child.NistScore.ToString("N"), CellValues.String);
                                }

                                columnIndex++;
                                Createcells(columnIndex, row, child.Result.ToString("N"), CellValues.String);
                                columnIndex++;
                                // The raw file URL is the last cell of each spectrum row, under
                                // the 'RAW File URL' heading.
                                Createcells(columnIndex, row, child.RawFileURL, CellValues.String);
                                sd1.Append(row);
                            }

                            // rowIndex still points at the last row written, so adding 2 leaves
                            // one empty row. A record at row 2 with two spectra has its heading at
                            // 3 and spectra at 4 and 5, and the next record starts at 7. With no
                            // spectra the heading sits at 3 and the next record starts at 5.
                            rowIndex = rowIndex + 2;
                        }

                        w1.AppendChild(sd1);
                        wsp1.Worksheet = w1;
                        // The results sheet is appended second, so it follows 'Search Summary' in
                        // the workbook's tab order.
                        Sheet sheet = new Sheet()
                        {
                            Id = document.WorkbookPart.GetIdOfPart(wsp1),
                            SheetId = 2,
                            Name = "Search Results"
                        };
                        sheets.Append(sheet);
                        // Close the document.
                        document.Close();
                    }

                    // This line is reached only when the whole document was built without an
                    // exception.
                    IsWaitCursor = false;
                }
                catch (Exception ex)
                {
                    IsWaitCursor = false;
                    // On any failure the exception text goes to the communicator, and a fixed
                    // localized message is shown with the 'Library Search' caption. The exception
                    // is not rethrown, so callers of ExportData never see it.
                    DisplayErrorMsgInCommunicator(ex.Message);
                    System.Windows.MessageBox.Show(
                        Resources.Export_Excel_message,
                        "Library Search",
                        MessageBoxButton.OK,
                        MessageBoxImage.Asterisk);
                }
            }
        }

        #endregion
    }
}

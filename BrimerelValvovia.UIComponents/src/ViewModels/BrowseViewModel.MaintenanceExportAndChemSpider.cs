/*
 * Partial view-model code that handles library database upkeep for the browse view. It fills
 * missing compound metadata from ChemSpider and writes the changes back to the library, logging
 * each change as a maintenance record. That maintenance history can be exported to an .xlsx
 * workbook with OpenXml. It also builds library spectrum plots and their headers, resets the
 * view's paging and filter state, and stores mol structures. The ChemSpider fill step hands its
 * changed records to the confirmation flow through the shared modifiedCompoundCollection field,
 * and that flow clears the field when it finishes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Forms;
using BrimerelValvovia.UIComponents.BaseClasses;
using LibrarySearchDatabase = BrimerelValvovia.UIComponents.Classes.LibrarySearchDB;
using BrimerelValvovia.UIComponents.Interface;
using BrimerelValvovia.LibrarySearch.SearchAlgorithms;
using System.Windows;
using BrimerelValvovia.UIComponents.Events;
using System.Windows.Documents;
using Prism.Commands;
using System.IO;
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.CommonCore.PlotCore;
using BrimerelValvovia.UIComponents.Classes;
using BrimerelValvovia.CommonCore.WpfMOLFileIO;
using BrimerelValvovia.UIComponents.ChemSpider;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Linq;

namespace BrimerelValvovia.UIComponents.ViewModels
{
    using global::BrimerelValvovia.LibrarySearch.SearchAlgorithms;

    public partial class BrowseViewModel : BaseViewModel, IBrowseViewModel, IDataErrorInfo
    {

        #region Public Methods

        /// <summary>
        /// Checks whether the missing compound metadata can be filled for the current database.
        /// </summary>
        /// <returns></returns>
        public bool CanCheckForMissingDataExecute()
        {
            // When a database is open and it is neither read-only nor password protected, the
            // outer test fails and the method returns true directly; any other state falls through
            // to the stricter test below.
            if (string.IsNullOrEmpty(DataBaseFile) || 
                DatabaseSecurity.ReadOnly || DatabaseSecurity.IsPasswordProtected)
            {
                // A database that is read-only or password protected can still be filled if the
                // view itself is not ReadOnly, the library is unlocked and the database is not
                // locked. For example, with DatabaseSecurity.ReadOnly true but ReadOnly false,
                // IsLibraryUnLocked true and IsDBLocked false, the method returns true.
                if (!string.IsNullOrEmpty(DataBaseFile) && !ReadOnly && IsLibraryUnLocked && !DatabaseSecurity.IsDBLocked)
                {
                    return true;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Unsubscribe to DatabaseModified event.
        /// </summary>
        public void UnsubscribeEvents()
        {
            // With no aggregator there was never a subscription, so nothing is done.
            if (eventAggregator != null)
            {
                eventAggregator.GetEvent<DataBaseModifiedEvent>().Unsubscribe(OnDataBaseModification);
            }
        }

        /// <summary>
        /// Reset the properties
        /// </summary>
        public void Reset()
        {
            // Paging restarts at page 0 with 25 rows per page, and the static
            // LibrarySearchDatabase.Limit is kept equal to the view's Limit so queries fetch one
            // page at a time.
            CurrentPageNumber = 0;
            TotalPage = 0;
            PageSize = 25;
            Limit = pageSize;
            LibrarySearchDatabase.Limit=Limit;
            PageNumber = "/0";
            IsFindButtonEnabled = false;
            TabHeader = "Title";
            IsNoRecordsLabelVisible = false;
            IsNoSpectrumLabelVisible = false;
            IsCompoundClassVisible = false;
            IsFilterFieldVisible = true;
            IsNumeric = true;
            SelectedPageSize = PageSizes[0];
            // With CurrentPageNumber 0 and PageSize 25 this evaluates to (0 - 1) * 25 = -25.
            OffSet = (CurrentPageNumber - 1) * PageSize;
            TotalCompound = 0;
            TotalSelectedCompound = 0;
            paginationIsActive = false;
            // Clearing both the working and the original file path puts the view back into its
            // no-database state, and the later fields return the filter, mass and history flags to
            // their defaults.
            DataBaseFile = string.Empty;
            OriginalDataBaseFilePath = string.Empty;
            IsFieldsEnabled = false;
            IsLibrarySpectrumPinned = true;
            IsChromatogramFilterPinned = false;
            IsQuerySpectrumPinned = false;
            rawFileName = string.Empty;
            // A fresh raw data service replaces the old one, so any previously opened raw file is
            // no longer referenced by this view model.
            rawDataService = new SharedServices.Services.RawDataService();
            autoFilters= new ObservableCollection<string>();
            lowMass = 0;
            highMass = 0;
            IsFilterOptionsEnabled = false;
            IsTimeRangeEnabled = false;
            MassTolerance = 0;
            IsDatabaseDirty = false;
            IsExportHistoryEnabled = false;
            IsCompoundsHasResolveConflicts = false;
        }
        /// <summary>
        /// Method to used to update the compound classes which are displayed in the multiselect combobox
        /// </summary>
        /// <param name="selectedCompoundClasses"></param>
        public void SetSelectedCompoundClasses(ObservableCollection<object> selectedCompoundClasses)
        {
            SelectedCompoundClasses = selectedCompoundClasses;
        }


        /// <summary>
        /// Method to used to update the acquisition types which are displayed in the multiselect combobox
        /// </summary>
        /// <param name="selectedFragmentationType"></param>
        public void SetSelectedFragmentationType(ObservableCollection<object> selectedFragmentationType)
        {
            SelectedFragmentationType = selectedFragmentationType;
        }

        /// <summary>
        /// Method to used to update the curated status which are displayed in the multiselect combobox
        /// </summary>
        /// <param name="selectedCuratedSpectrum"></param>
        public void SetSelectedCuratedSpectrum(ObservableCollection<object> selectedCuratedSpectrum)
        {
            SelectedCuratedSpectrum = selectedCuratedSpectrum;
        }
        /// <summary>
        /// To add mol file to database
        /// </summary>
        /// <param name="path">mol file path</param>
        public void AddMolFileToDb(string path)
        {
            // The file is read before the try block, so a failure while reading it is not reported
            // through the communicator.
            string Structure = File.ReadAllText(path);

            try
            {
                // A file that is empty or whitespace only is ignored without any message.
                if (!string.IsNullOrWhiteSpace(Structure))
                {
                    // The structure is attached to the most recently checked record. The mol file
                    // must parse and the database save must succeed before the in-memory record
                    // and the displayed structure are updated.
                    var record = CheckedRecords.LastOrDefault();
                    using (MolFileLibrary MolLibrary = new MolFileLibrary())
                    {
                        if (MolLibrary.ReadMolFile(path) &&
                            dbSearch.SaveStructureToDatabase(Structure, record.CompoundId))
                        {
                            record.Structure = Structure;
                            DisplayMolecularStructure(Structure);
                            IsDatabaseDirty = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayErrorMsgInCommunicator(ex.Message);
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Method to Create GraphicScan to display the library spectrum when Manual Scan Threshold is selected.
        /// </summary>
        /// <param name="input"> Gets the result scan.</param>
        /// <returns>Returns the graphics scan</returns>
        private GraphicsScan CreateGraphicsScan(BrimerelValvovia.CommonCore.Data.Business.Scan input)
        {
            // The first pass counts peaks with positive intensity so that the point, mass and
            // intensity arrays can be sized exactly before the second pass fills them.
            int numDataPoints = 0;
            double basePeakMass = 0.0;
            double basePeakIntensity = 0.0;
            double[] masses, intensites;

            for (int i = 0; i < input.PreferredMasses.Length; ++i)
            {
                if (input.PreferredIntensities[i] > 0)
                {
                    ++numDataPoints;
                }
            }
            PeaksPoint[] points = new PeaksPoint[numDataPoints];
            masses = new double[numDataPoints];
            intensites = new double[numDataPoints];

            // The index n advances only when a peak is copied, so the kept peaks are packed to the
            // front in their original order.
            for (int i = 0, n = 0; i < input.PreferredMasses.Length; ++i)
            {
                if (input.PreferredIntensities[i] != 0)
                {
                    points[n].Intensity = input.PreferredIntensities[i];
                    intensites[n] = input.PreferredIntensities[i];
                    points[n].Position = input.PreferredMasses[i];
                    masses[n] = input.PreferredMasses[i];
                    ++n;
                }
            }

            // DefaultIfEmpty makes both values 0 for a scan with no masses instead of throwing
            // from Max.
            basePeakMass = input.PreferredMasses.DefaultIfEmpty().Max();
            basePeakIntensity = input.PreferredIntensities.DefaultIfEmpty().Max();
            var graphics = new PeaksPointArray();
            graphics.PointsArray(points);

            GraphicsScan result = new GraphicsScan(1)
            {
                BasePeakMass = basePeakMass,
                BasePeakIntensity = basePeakIntensity,
                IsCentroid = true,
                ScanNumber = input.SegmentedScan.ScanNumber
            };
            // The mass range comes from the kept peaks when there are any. Otherwise it falls back
            // to the full mass list, and if that is empty too, the ranges are left as parsed from
            // the scan type text.
            var scanDefinition = ScanDefinition.FromString(input.ScanType);
            if (masses.Length != 0)
            {
                scanDefinition.Ranges = new BrimerelValvovia.CommonCore.Data.Business.Range[]
                {
                                new BrimerelValvovia.CommonCore.Data.Business.Range()
                                {
                                Low = masses.Min(),
                                High = masses.Max()
                                }
                };
            }
            else if (input.PreferredMasses.Length != 0)
            {
                scanDefinition.Ranges = new BrimerelValvovia.CommonCore.Data.Business.Range[]
                {
                                new BrimerelValvovia.CommonCore.Data.Business.Range()
                                {
                                    Low = input.PreferredMasses.Min(),
                                    High = input.PreferredMasses.Max()
                                }
                };
            }

            if (scanDefinition.Ranges.Length != 0)
            {

                // The plotted mass axis is padded by 10 on each side but never goes below 0. For
                // example, a low mass of 50 gives 40, while a low mass of 8 gives 0.
                result.LowMass = input.ScanStatistics.LowMass > 10 ? input.ScanStatistics.LowMass - 10.0 : 0.0;
                result.HighMass = input.ScanStatistics.HighMass + 10.0;
                result.SetSegmentMassRange(input.ScanStatistics.LowMass, input.ScanStatistics.HighMass, 0);
            }

            // The readings come from the filtered peak array, so zero-intensity points never reach
            // the plot.
            result.SetReadings(graphics, graphics.Length, 0);

            return result;
        }

        /// <summary>
        /// Creates the plot header for the given scan.
        /// </summary>
        /// <param name="input">The scan.</param>
        /// <returns>Returns the header text block</returns>
        private BrimerelValvovia.CommonCore.PlotCore.TextBlock CreatePlotHeader(BrimerelValvovia.CommonCore.Data.Business.Scan input)
        {
            var header = new BrimerelValvovia.CommonCore.PlotCore.TextBlock(10f, 2f, new PlotFont("Arial", 6.0));
            // The first header line shows the raw file name without extension, the scan number,
            // the retention time to two decimals and the base peak intensity in exponent form with
            // two decimals.
            string scanLine = string.Format("{0} Scan: {1}  RT: {2:F2}  NL:{3:E2}",
                System.IO.Path.GetFileNameWithoutExtension(rawDataService.Filename),
                input.ScanStatistics.ScanNumber,
                input.ScanStatistics.StartTime,
                input.PreferredBasePeakIntensity);
            header.Add(scanLine, 0.0, 0.0, PlotColor.Blue, true);
            string filterLine = string.Format("F: {0}", input.ScanType);
            // The second header line, drawn one line below in red, shows the scan filter text.
            header.Add(filterLine, 0.0, 1.0, PlotColor.Red, true);
            return header;
        }

        /// <summary>
        /// Creates the plot header for the given scan when Manual Scan Threshold is selected.
        /// </summary>
        /// <param name="input">The scan.</param>
        /// <returns>Returns the header text block</returns>
        private BrimerelValvovia.CommonCore.PlotCore.TextBlock CreatePlotHeaderForManualThreshold(BrimerelValvovia.CommonCore.Data.Business.Scan input)
        {
            var header = new BrimerelValvovia.CommonCore.PlotCore.TextBlock(10f, 2f, new PlotFont("Arial", 6.0));
            string scanLine = string.Format("{0} Scan: {1}  RT: {2:F2}  NL:{3:E2}",
                System.IO.Path.GetFileNameWithoutExtension(rawDataService.Filename),
                input.ScanStatistics.ScanNumber,
                input.ScanStatistics.StartTime,
                input.CentroidScan.Intensities.DefaultIfEmpty().Max());
            header.Add(scanLine, 0.0, 0.0, PlotColor.Blue, true);
            string filterLine = string.Format("F: {0}", input.ScanType);
            header.Add(filterLine, 0.0, 1.0, PlotColor.Red, true);
            return header;
        }

        public DelegateCommand FillCompoundMetadataCommand { get; set; }
        /// <summary>
        /// <see cref="{ISearchViewModel.RemoveConflictsCommand}"/>
        /// </summary>
        public DelegateCommand RemoveConflictsCommand { get; set; }
        /// <summary>
        /// <see cref="{IBrowseViewModel.ExportMaintenanceHistoryDataCommand}" />
        /// </summary>
        public DelegateCommand ExportMaintenanceHistoryDataCommand { get; set; }
        /// <summary>
        /// <see cref="{ISearchViewModel.FillComoundEditUsingChemspiderCommand.FillComoundEditUsingChemspiderCommand}"/>
        /// </summary>
        public DelegateCommand FillComoundEditUsingChemspiderCommand { get; set; }

        /// <summary>
        /// Property to check whether "Remove Duplicates" is selected
        /// </summary>
        public bool IsRemoveDuplicatesSelected { get ; private set; }

        public void FillEmptyCompoundMetaDataFields()
        {
            // Nothing happens unless the user confirms the dialog with OK.
            if (System.Windows.MessageBox.Show(Properties.Resources.FillEmptyCompoundMetaData_PopUp_Label,
                       Properties.Resources.FillEmptyCompoundMetadata_PopUp_Header,
                       MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                try
                {
                    IsWaitCursor = true;

                    // The metadata fill runs only when a database file is open; with no file, only
                    // the cleanup below takes place.
                    if (!string.IsNullOrEmpty(DataBaseFile))
                    {
                        FillCompoundMetadata();
                    }


                    // Once records have been modified, the current check-box selection is dropped,
                    // the selection statistics are recomputed and the header check box is cleared,
                    // so stale selections do not point at rewritten records.
                    if (modifiedCompoundCollection.Count() > 0 && CheckedRecords.Count() > 0)
                    {
                        CheckedRecords.Clear();
                        UpdateSelectedRecordsStatistics();
                        OnHeaderUnChecked();

                    }
                }
                catch (Exception ex)
                {
                    // A failure is shown in the communicator and the in-memory maintenance list is
                    // cleared.
                    DisplayErrorMsgInCommunicator(ex.Message);
                    IsDatabaseDirty = false;
                    MaintenanceRecords.Clear();
                }
                finally
                {
                    // Whatever the outcome, the database is marked dirty, the wait cursor is
                    // removed and the shared modified-compound list is emptied ready for the next
                    // run.
                    IsDatabaseDirty = true;
                    IsWaitCursor = false;
                    modifiedCompoundCollection.Clear();
                }
            }
        }
        /// <summary>
        /// Method to export Maintance history as xlsx
        /// </summary>
        public void ExportMaintenanceHistoryData()
        {
            string databasename = System.IO.Path.GetFileNameWithoutExtension(OriginalDataBaseFilePath);
            // The default file name combines the database name, a localized label and the current
            // time in a 12-hour format with an AM/PM suffix. The hyphen and underscore separators
            // keep the name valid for the file system.
            string fileName = databasename + "_" + Properties.Resources.MaintenanceRecords_Label + "_" + string.Format("{0:yyyy-MM-dd_hh-mm-ss-tt}", DateTime.Now)+ ".xlsx";
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "Excel file (*.xlsx)|*.xlsx",
                OverwritePrompt = true,
                CreatePrompt = false,
                CheckFileExists = false,
                CheckPathExists = false,
                FileName = fileName
            };
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {

                    IsWaitCursor =true;
                    // The workbook is created at the chosen path, and disposing it at the end of
                    // the using block saves the package.
                    using (SpreadsheetDocument document = SpreadsheetDocument.Create(saveFileDialog.FileName, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
                    {
                        WorkbookPart workbookPart = document.AddWorkbookPart();
                        workbookPart.Workbook = new DocumentFormat.OpenXml.Spreadsheet.Workbook();

                        Sheets sheets = document.WorkbookPart.Workbook.AppendChild<Sheets>(new Sheets());

                        WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();

                        Worksheet worksheet = new Worksheet();

                        Columns columns = new Columns();
                        // Columns 1 to 4 (A to D) get a fixed custom width of 25.
                        columns.Append(CreateColumnData(1, 4, 25));
                        worksheet.Append(columns);
                        SheetData sheetData = new SheetData();
                        Row rw = new Row();
                        rw.RowIndex = 1;
                        Cell cell = new Cell();
                        // Row 1 holds the three column captions in A to C, and row 2 holds the
                        // database name, compound count and spectrum count under them.
                        Createcells('A', rw, Properties.Resources.DbFile_Label);
                        Createcells('B', rw, Properties.Resources.CompoundCount_Label);
                        Createcells('C', rw, Properties.Resources.SpectrumCount_Label);
                        sheetData.Append(rw);
                        uint rwIndex = 2;
                        rw = new Row();
                        rw.RowIndex = rwIndex;
                        Createcells('A', rw, databasename);
                        char col = 'A';
                        Createcells(++col, rw, TotalCompound.ToString());
                        Createcells(++col, rw, TotalSpectra.ToString());
                        sheetData.Append(rw);
                        // Row 3 is left blank, and the section title goes in A4.
                        rwIndex += 2;
                        rw = new Row();
                        rw.RowIndex = rwIndex;
                        Createcells('A', rw, "Maintenance History");
                        sheetData.Append(rw);
                        rwIndex += 1;
                        rw = new Row();
                        rw.RowIndex = rwIndex;
                        // Each maintenance record gets its own row, starting at row 5. Its date,
                        // compound count and description go into columns B, C and D.
                        foreach (var record in this.MaintenanceRecords)
                        {
                            col = 'B';
                            Row r = new Row();
                            r.RowIndex = rwIndex;
                            CreateRowAndColumn(col, r, record.Date, record.Description, record.NoofCompoundsModified);
                            rwIndex++;
                            sheetData.Append(r);
                        }

                        worksheet.AppendChild(sheetData);

                        worksheetPart.Worksheet = worksheet;

                        // The sheet entry links to the worksheet part through its relationship id,
                        // which is what makes the worksheet appear in the workbook.
                        Sheet sheet = new Sheet() { Id = document.WorkbookPart.GetIdOfPart(worksheetPart), SheetId = 1, Name = "Maintenance History" };
                        sheets.Append(sheet);
                        IsWaitCursor = false;
                    }
                }
                catch(Exception ex)
                {
                    DisplayErrorMsgInCommunicator(ex.Message);
                }
            }
        }
        /// <summary>
        /// Writes three string cells from the given column letter onward, in the order date, count,
        /// description. Incrementing the char moves to the next column, so 'B' fills B, C and D.
        /// </summary>
        private static void CreateRowAndColumn(char Column, Row r,string date,string description,int? noofCompounds)
        {
            if (r == null)
            {
                r = new Row();
            }
            Cell cell = new Cell();
            cell.CellReference = Column.ToString() + r.RowIndex;
            cell.DataType = CellValues.String;
            cell.CellValue = new CellValue(date);
            r.Append(cell);
            Column++;

            cell = new Cell();
            cell.CellReference = Column.ToString() + r.RowIndex;
            cell.DataType = CellValues.String;
            // A null count yields an empty string, so the cell is written blank.
            cell.CellValue = new CellValue(noofCompounds.ToString());
            r.Append(cell);
            Column++;
            cell = new Cell();
            cell.CellReference = Column.ToString() + r.RowIndex;
            cell.DataType = CellValues.String;
            cell.CellValue = new CellValue(description);
            r.Append(cell);
        }

        /// <summary>
        /// Builds one column-width entry that covers the inclusive column range from the start
        /// index to the end index.
        /// </summary>
        private static Column CreateColumnData(UInt32 StartColumnIndex, UInt32 EndColumnIndex, double ColumnWidth)
        {
            Column column;
            column = new Column();
            column.Min = StartColumnIndex;
            column.Max = EndColumnIndex;
            column.Width = ColumnWidth;
            column.CustomWidth = true;
            return column;
        }

        private static void Createcells(char charVal, Row r, string value, CellValues cs= CellValues.String)
        {
            var cell = new Cell();
            // The cell reference joins the column letter with the row's index; for example, 'C'
            // with row index 2 gives "C2".
            cell.CellReference = charVal.ToString() + r.RowIndex;
            cell.DataType = cs;
            cell.CellValue = new CellValue(value);
            r.Append(cell);
        }
        /// <summary>
        /// To get Data from chemSpider
        /// </summary>
        /// <param name="hmaDatabaseRecords">HmaDatabaseRecords</param>
        /// <param name="noOfRecords">No of Records</param>
        /// <param name="overWriteDataConsistent">Overwrite selection from UI</param>
        private void GetDataFromChemSpiderService(List<HmaDatabaseRecord> hmaDatabaseRecords, int? noOfRecords = null,bool overWriteDataConsistent=false)
        {
            // Each record is looked up with one query whose key follows a fixed priority:
            // InChIKey, then SMILES, then compound name, then formula. A record with none of these
            // is skipped, and only the first result of a query is used.
            IChemSpiderService chemSpiderService = new ChemSpiderService();
            LibrarySearchDatabase libraryDataBase = new LibrarySearchDatabase(DataBaseFile);
            List<HmaDatabaseRecord> hmaDatabaseRecord = new List<HmaDatabaseRecord>();
            List<ChemSpiderResult> chemSpiderResultCollection = new List<ChemSpiderResult>();
            foreach (var row in hmaDatabaseRecords)
            {
                if (!string.IsNullOrEmpty(row.InChiKey))
                {
                    chemSpiderResultCollection = chemSpiderService.StartSimpleSearchAsyncByInchiorSmilesKeyHttpClient(row.InChiKey, null, null, null, 1, false);
                }
                else if (!string.IsNullOrEmpty(row.SmilesDescription))
                {
                    chemSpiderResultCollection = chemSpiderService.StartSimpleSearchAsyncByInchiorSmilesKeyHttpClient(null, row.SmilesDescription, null, null, 1, false);
                }
                else if (!string.IsNullOrEmpty(row.Compound))
                {
                    chemSpiderResultCollection = chemSpiderService.StartSimpleSearchAsyncByInchiorSmilesKeyHttpClient(null, null, row.Compound, null, 1, false);
                }
                else if (!string.IsNullOrEmpty(row.Formula))
                {
                    chemSpiderResultCollection = chemSpiderService.StartSimpleSearchAsyncByInchiorSmilesKeyHttpClient(null, null, null, row.Formula, 1, false);
                }
                else
                {
                    continue;
                }

                // Records whose query returns null or no results are not added to the update list
                // and are left unchanged.
                if (chemSpiderResultCollection != null && chemSpiderResultCollection.Count > 0)
                {
                    // Overwrite mode replaces every structural field with the service's values. A
                    // different old compound name is kept as a synonym: it becomes the synonym
                    // when none exist, otherwise it is appended after a comma.
                    if (overWriteDataConsistent)
                    {
                        if (row.Compound != chemSpiderResultCollection[0].CommonName)
                        {
                            if (string.IsNullOrEmpty(row.Synonyms))
                            {
                                row.Synonyms = row.Compound;
                                row.Compound = chemSpiderResultCollection[0].CommonName;
                            }
                            else
                            {
                                row.Synonyms = row.Synonyms + "," + row.Compound;
                            }
                        }
                        row.Compound = chemSpiderResultCollection[0].CommonName;
                        row.Formula = chemSpiderResultCollection[0].Formula;
                        row.InChiKey = chemSpiderResultCollection[0].InChIKey;
                        row.SmilesDescription =  chemSpiderResultCollection[0].Smiles;
                        row.Structure = chemSpiderResultCollection[0].Mol2D;
                        row.ChemSpiderId = $"http://www.chemspider.com/Chemical-Structure.{chemSpiderResultCollection[0].ChemSpiderID}.html";

                        if (row.Compound != chemSpiderResultCollection[0].CommonName)
                        {
                            if (string.IsNullOrEmpty(row.Synonyms))
                            {
                                row.Synonyms = row.Compound;
                            }
                            else
                            {
                                row.Synonyms = row.Synonyms + "," + row.Compound;
                            }
                        }

                        foreach (var row1 in row.SpectrumData)
                        {
                            // Every spectrum of the compound takes the neutral mass from the first
                            // result's monoisotopic mass.
                            row1.Neutralmass = chemSpiderResultCollection.Select(x => x.MonoisotopicMass).FirstOrDefault();
                        }                       
                    }
                    else
                    {
                        // In fill mode, a different service name is stored as a synonym only
                        // when the record has no synonyms yet.
                        if (chemSpiderResultCollection[0].CommonName != row.Compound && string.IsNullOrEmpty(row.Synonyms))
                        {
                            row.Synonyms = chemSpiderResultCollection[0].CommonName;
                        }
                        // In fill mode only empty fields are written, and existing values are
                        // never changed.
                        if (string.IsNullOrEmpty(row.Compound))
                        {
                            row.Compound = chemSpiderResultCollection[0].CommonName;
                        }
                        if (string.IsNullOrEmpty(row.Formula))
                        {
                            row.Formula = chemSpiderResultCollection[0].Formula;
                            // Neutral masses are updated only when the formula was empty, so the
                            // mass stays consistent with the formula the record keeps.
                            foreach (var row1 in row.SpectrumData)
                            {
                                row1.Neutralmass =
                                    chemSpiderResultCollection.Select(x => x.MonoisotopicMass).FirstOrDefault();
                            }
                        }
                        if (string.IsNullOrEmpty(row.SmilesDescription))
                        {
                            row.SmilesDescription = chemSpiderResultCollection[0].Smiles;
                        }
                        if (string.IsNullOrEmpty(row.Structure))
                        {                            
                            row.Structure = chemSpiderResultCollection[0].Mol2D;
                        }
                        if (string.IsNullOrEmpty(row.InChiKey))
                        {
                            row.InChiKey = chemSpiderResultCollection[0].InChIKey;
                        }
                        if (string.IsNullOrEmpty(row.ChemSpiderId))
                        {
                            row.ChemSpiderId = $"http://www.chemspider.com/Chemical-Structure.{chemSpiderResultCollection[0].ChemSpiderID}.html";
                        }
                    }
                    // The same record object is added, so the edits above are already reflected in
                    // the caller's list.
                    hmaDatabaseRecord.Add(row);
                }
            }

            if (hmaDatabaseRecord.Count > 0 && hmaDatabaseRecord != null)
            {               
                if (overWriteDataConsistent)
                {
                    foreach (var item in hmaDatabaseRecord)
                    {
                        // Overwrite mode tags each updated compound as Consistent. An empty tag
                        // becomes "Consistent", and an existing tag without it gets ";Consistent"
                        // appended, so running the method again does not add the tag twice.
                        if (string.IsNullOrEmpty(item.Tag))
                        {
                            item.Tag = "Consistent";
                        }
                        else if (!string.IsNullOrEmpty(item.Tag) && !item.Tag.Contains("Consistent"))
                        {
                            item.Tag += ";Consistent";
                        }
                    }
                   
                }


                // All updated records are written in one call, one maintenance entry records how
                // many there were, and the list is shared through modifiedCompoundCollection
                // before the grid is reloaded.
                libraryDataBase.GetSpectralLibrary().UpdateCompoundEntry(DataBaseFile, hmaDatabaseRecord);
                AddMaintenceEntry(hmaDatabaseRecord.Count, libraryDataBase, Properties.Resources.CompoundMetadataUpdated);
                modifiedCompoundCollection = hmaDatabaseRecord;
                DisplayAllEntriesInDatabase(true);
                if (overWriteDataConsistent)
                {
                    // In overwrite mode a conflict flag is raised if any modified record still
                    // lacks the Consistent tag.
                    var inconsistentCompounds = modifiedCompoundCollection.Where(x=> string.IsNullOrEmpty(x.Tag) || !x.Tag.Contains("Consistent") );
                    IsCompoundsHasResolveConflicts=inconsistentCompounds.Count() > 0 ? true : false;
                }
                IsExportHistoryEnabled = true;
                // The summary pop-up is skipped during duplicate removal, and after a successful
                // update it is shown only when a record count was passed in.
                if (noOfRecords != null && !IsRemoveDuplicatesSelected)
                {
                    PopUpForFillCompoundMetadata(hmaDatabaseRecords, modifiedCompoundCollection, true, noOfRecords);
                }
            }
            else
            {
                // When nothing was updated, the pop-up reports the failure with the false flag and
                // passes on whatever modifiedCompoundCollection held before this call.
                if (!IsRemoveDuplicatesSelected)
                {
                    PopUpForFillCompoundMetadata(hmaDatabaseRecords, modifiedCompoundCollection, false, noOfRecords);
                }
            }
        }

        /// <summary>
        /// Adds Maintenance record for filling Compound metadata when there is any modifications.
        /// </summary>
        /// <param name="collection">No. of modified Compounds</param>
        private void AddMaintenceEntry(int? collection, LibrarySearchDatabase librarySearch, string resource)
        {
            // The entry stores only the current date, formatted as year, month and day separated
            // by spaces, together with the caller's description and the modified-compound count,
            // which may be null.
            HmaDataBaseMaintenanceRecord record = new HmaDataBaseMaintenanceRecord()
            {
                Description = resource,
                Date = DateTime.Now.Date.ToString("yyyy MM dd"),
                NoofCompoundsModified = collection
            };
            librarySearch.GetSpectralLibrary().AddMaintainanceEntry(record);

        }

        #endregion

    }
}

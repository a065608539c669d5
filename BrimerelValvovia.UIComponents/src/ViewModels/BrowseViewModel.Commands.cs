using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using Prism.Commands;
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.CommonCore.PlotCore;
using BrimerelValvovia.CommonCore.WpfMOLFileIO;
using BrimerelValvovia.LibrarySearch.SearchAlgorithms;
using BrimerelValvovia.LibrarySearch.SearchCore;
using BrimerelValvovia.UIComponents.BaseClasses;
using BrimerelValvovia.UIComponents.Classes;
using BrimerelValvovia.UIComponents.Controls;
using BrimerelValvovia.UIComponents.EventArguments;
using BrimerelValvovia.UIComponents.Interface;

namespace BrimerelValvovia.UIComponents.ViewModels
{
    /// <summary>
    /// BrowseViewModel
    /// </summary>
    public partial class BrowseViewModel : BaseViewModel, IBrowseViewModel, IDataErrorInfo
    {
        #region Private Members

        private ObservableCollection<object> SelectedCompoundClasses
        {
            get => selectedCompoundClasses;
            set
            {
                selectedCompoundClasses = value;
                // Count is read directly, so the assigned collection must be non-null. An empty
                // selection sets IsFindClicked to true, and any selection sets it to false.
                if (value.Count == 0)
                {
                    this.IsFindClicked = true;
                }
                else
                {
                    this.IsFindClicked = false;
                }

                this.OnPropertyChanged("SelectedCompoundClasses");
            }
        }

        private ObservableCollection<object> SelectedFragmentationType
        {
            get => selectedFragmentationType;
            set
            {
                selectedFragmentationType = value;
                // Same rule as SelectedCompoundClasses: empty sets IsFindClicked to true, and a
                // non-empty selection sets it to false.
                if (value.Count == 0)
                {
                    this.IsFindClicked = true;
                }
                else
                {
                    this.IsFindClicked = false;
                }

                this.OnPropertyChanged("SelectedFragmentationType");
            }
        }

        private ObservableCollection<object> SelectedCuratedSpectrum
        {
            get => selectedCuratedSpectrum;
            set
            {
                selectedCuratedSpectrum = value;
                // Same rule as the other selection sets: an empty collection sets IsFindClicked to
                // true.
                if (value.Count == 0)
                {
                    this.IsFindClicked = true;
                }
                else
                {
                    this.IsFindClicked = false;
                }

                this.OnPropertyChanged("SelectedCuratedSpectrum");
            }
        }

        #endregion

        #region Public Members
        /// <summary>
        /// Command holding the method for the Check and Uncheck of Header
        /// </summary>
        public DelegateCommand<object> CheckboxSelectionCommand { get; set; }

        #endregion

        #region Commands

        /// <summary>
        /// Gets or sets the Command holds the close command
        /// </summary>
        public DelegateCommand HandleCloseCommand { get; set; }

        /// <summary>
        /// Get the recalibrate spectrum from data base Browse view 
        /// </summary>
        public DelegateCommand RecalibrateSpectrumCommand { get; set; }

        /// <summary>
        /// Gets or sets the add mol structure command.
        /// </summary>
        public DelegateCommand AddMolStructureCommand { get; set; }

        /// <summary>
        /// creates clone of the selected commandand saves as new
        /// </summary>
        public DelegateCommand CopyCompoundCommand { get; set; }

        /// <summary>
        /// Delegate Command for New Compound
        /// </summary>
        public DelegateCommand NewCompoundCommand { get; set; }

        /// <summary>
        /// Delegate Command for Deleting the Library contents
        /// </summary>
        public DelegateCommand DeleteLibraryContentCommand { get; private set; }

        /// <summary>
        /// Delegate Command for Delete Spectrum
        /// </summary>
        public DelegateCommand DeleteSpectrumCommand { get; private set; }

        /// <summary>
        /// Gets or sets New ib
        /// </summary>
        public DelegateCommand NewLibraryCommand { get; set; }

        /// <summary>
        /// Gets or sets the Open Recent Librrary Command
        /// </summary>
        public DelegateCommand<object> OpenRecentLibraryCommand { get; set; }

        /// <summary>
        /// Gets or sets a command to apply a page size change.
        /// </summary>
        public DelegateCommand<object> PageSizeChangedCommand { get; set; }

        /// <summary>
        /// Gets or sets the Command to Handle the selection changed of a Single Record
        /// </summary>
        public DelegateCommand<object> SelectionChangedCommand { get; set; }

        /// <summary>
        /// Gets or sets the command for Header selected All records
        /// </summary>
        public DelegateCommand HeaderCheckedCommand { get; set; }

        /// <summary>
        /// Gets or sets the command for Header DeSelected All Records
        /// </summary>
        public DelegateCommand HeaderUnCheckedCommand { get; set; }

        /// <summary>
        /// Command for Record Selected
        /// </summary>
        public DelegateCommand<object> RecordChecked { get; set; }

        /// <summary>
        /// Command for Record Deselected
        /// </summary>
        public DelegateCommand<object> RecordUnChecked { get; set; }

        /// <summary>
        /// Gets or sets the Open Library Command.
        /// </summary>
        public DelegateCommand OpenLibraryCommand { get; set; }

        /// <summary>
        /// Gets or sets the command for pagination first page.
        /// </summary>
        public DelegateCommand FirstPageControl { get; set; }

        /// <summary>
        /// Gets or sets the commfand for pagination previous page.
        /// </summary>
        public DelegateCommand PreviousPageControl { get; set; }

        /// <summary>
        /// Gets or sets the command for pagination next page.
        /// </summary>
        public DelegateCommand NextPageControl { get; set; }

        /// <summary>
        /// Gets or sets the command for pagination last page.
        /// </summary>
        public DelegateCommand LastPageControl { get; set; }

        /// <summary>
        /// Gets or sets the DelegateCommand to get the Current page
        /// </summary>
        public DelegateCommand<object> UpdateCurrentPageCommand { get; set; }

        /// <summary>
        /// Gets or sets the Add Average Spectrum creation command.
        /// </summary>
        public DelegateCommand AverageSpectrumCommand { get; set; }

        /// <summary>
        /// Gets or sets the command to find the comopunds .
        /// </summary>
        public DelegateCommand<object> Find { get; set; }

        /// <summary>
        /// Gets or sets the command to FIlter the comopunds .
        /// </summary>
        public DelegateCommand<ObservableCollection<MultiFilterClass>> FindFilterCommand { get; set; }

        /// <summary>
        /// Gets or sets the command to FIlter the spectrum based on set filters.
        /// </summary>
        public DelegateCommand FilterCommand { get; set; }

        /// <summary>
        /// Gets or sets import
        /// </summary>
        public DelegateCommand ImportCommand { get; set; }

        /// <summary>
        /// Gets or sets the Merge Command.
        /// </summary>
        public DelegateCommand MergeCommand { get; set; }

        /// <summary>
        /// Gets or sets the export library command.
        /// </summary>
        public DelegateCommand ExportCommand { get; set; }

        /// <summary>
        /// Gets or sets the Save ass command.
        /// </summary>
        public DelegateCommand SaveAsCommand { get; set; }

        /// <summary>
        /// Gets or sets the save command.
        /// </summary>
        public DelegateCommand SaveCommand { get; set; }

        /// <summary>
        /// Command method for the Raw File Button
        /// </summary>
        public DelegateCommand OpenRawFileCommand { get; set; }

        /// <summary>
        /// Command for Start Time 
        /// </summary>
        public DelegateCommand<object> PreviewKeyDownCommand { get; private set; }

        /// <summary>
        /// Delegate command for the StartTimeUpdated Command
        /// </summary>
        public DelegateCommand StartTimeUpdatedCommand { get; set; }

        /// <summary>
        /// Delegate command for end the EndTimeUpdated Command
        /// </summary>
        public DelegateCommand EndTimeUpdatedCommand { get; set; }

        /// <summary>
        /// Delegate command for the FilterParamsUpdated Command
        /// </summary>
        public DelegateCommand FilterParamsUpdatedCommand { get; private set; }

        /// <summary>
        /// Delegate command for the TraceTypeChange Command
        /// </summary>
        public DelegateCommand TraceTypeChangedCommand { get; private set; }

        /// <summary>
        /// Delegate command Window unit Change Command
        /// </summary>
        public DelegateCommand WindowUnitChangedCommand { get; private set; }

        /// <summary>
        /// Delegate command for the ChromatogramCommand
        /// </summary>
        public DelegateCommand<object> RetentionTimeSelectedCommand { get; private set; }

        /// <summary>
        /// Delegate command for Filter Change
        /// </summary>
        public DelegateCommand FilterChangedCommand { get; private set; }

        /// <summary>
        /// Delegate command for Add Spectrum
        /// </summary>
        public DelegateCommand AddSpectrumCommand { get; set; }

        public DelegateCommand RemoveNoisePeaksCommand { get; set; }

        public DelegateCommand ResetCuratedSpectrumCommand { get; set; }

        public DelegateCommand OpenCompoundListViewCommand { get; set; }

        public DelegateCommand NewCompoundListViewCommand { get; set; }

        public DelegateCommand AccessRestrictedLibraryCommand { get; set; }

        public DelegateCommand ApplyPasswordCommand { get; set; }

        public DelegateCommand ClosePasswordCommand { get; set; }

        public DelegateCommand AccessRestrictedLockCommand { get; }

        /// <summary>
        /// Fill Empty Field command.
        /// </summary>
        public DelegateCommand FillEmptyFieldsCommand { get; set; }

        /// <summary>
        /// Check For Missing Data Command.
        /// </summary>
        public DelegateCommand CheckForMissingDataCommand { get; set; }

        /// <summary>
        /// Remove Duplicates Command.
        /// </summary>
        public DelegateCommand RemoveDuplicatesCommand { get; set; }

        /// <summary>
        /// Remove duplicate spectra Command.
        /// </summary>
        public DelegateCommand RemoveDuplicateSpectraCommand { get; }

        /// <summary>
        /// Command for the Apply Button
        /// </summary>
        public DelegateCommand ApplyThresholdCommand { get; }

        /// <summary>
        /// Command for apply recalibration
        /// </summary>
        public DelegateCommand ApplyRecalibrateCommand { get; }

        /// <summary>
        /// Command for Open Xcalibur Sequence
        /// </summary>
        public DelegateCommand OpenXcaliburSequenceCommand { get; set; }

        /// <summary>
        /// Command for the Neutral Mass field
        /// </summary>
        public DelegateCommand NeutralMassFieldCommand { get; private set; }

        #endregion Commands

        #region Public Properties

        public bool IsBuildTabOpen { get; set; }

        public bool IsNewLibrary { get; set; }

        /// <summary>
        /// Gets or sets the Tab Header String
        /// </summary>
        public override string TabHeader
        {
            get
            {
                return this.tabHeader;
            }

            set
            {
                this.tabHeader = value;
                this.OnPropertyChanged("TabHeader");
            }
        }

        /// <summary>
        /// Gets or sets the Message
        /// </summary>
        public CommunicatorMessage Message
        {
            get => this.errorMessage;
            set
            {
                _ = this.SetProperty(ref this.errorMessage, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the cursor icon is in the waitCursor state.
        /// </summary>
        public bool IsWaitCursor
        {
            get
            {
                return this.isWaitCursor;
            }

            set
            {
                this.isWaitCursor = value;
                this.OnPropertyChanged("IsWaitCursor");
            }
        }

        /// <summary>
        /// Gets or sets the Molecular Structure of the Record
        /// </summary>
        public MoleculeStructureBuilder MoleculeStructure
        {
            get
            {
                return this.molecularStructure;
            }

            set
            {
                this.molecularStructure = value;
                this.OnPropertyChanged("MoleculeStructure");
            }
        }

        /// <summary>
        /// Gets or sets the Current Header
        /// </summary>
        public TextBlock CurrentHeader
        {
            get
            {
                return this._currentHeader;
            }

            set
            {
                this._currentHeader = value;
                this.OnPropertyChanged("CurrentHeader");
            }
        }

        /// <summary>
        /// Gets or sets the Current Curated Header
        /// </summary>
        public TextBlock CurrentCuratedHeader
        {
            get
            {
                return this.currentCuratedHeader;
            }

            set
            {
                this.currentCuratedHeader = value;
                this.OnPropertyChanged("CurrentCuratedHeader");
            }
        }

        /// <summary>
        /// Gets or sets the Curated Spectrum Header
        /// </summary>
        public string CuratedSpectrumHeader
        {
            get
            {
                return this.curatedSpectrumHeader;
            }

            set
            {
                this.curatedSpectrumHeader = value;
                this.OnPropertyChanged("CuratedSpectrumHeader");
            }
        }

        /// <summary>
        /// Gets or sets the Current Graphic Scan
        /// </summary>
        public GraphicsScan CurrentGraphicScan
        {
            get
            {
                return this._currentScan;
            }

            set
            {
                this._currentScan = value;
                this.OnPropertyChanged("CurrentGraphicScan");
            }
        }

        /// <summary>
        /// Get or Sets the IsNoSpectrumLabelVisible
        /// </summary>
        public bool IsNoSpectrumLabelVisible
        {
            get
            {
                return this.isNoSpectrumLabelVisible;
            }

            set
            {
                this.isNoSpectrumLabelVisible = value;
                this.OnPropertyChanged("IsNoSpectrumLabelVisible");
            }
        }

        /// <summary>
        /// Get or Set IsNoRecordsLabelVisible
        /// </summary>
        public bool IsNoRecordsLabelVisible
        {
            get
            {
                return this.isNoRecordsLabelVisible;
            }

            set
            {
                this.isNoRecordsLabelVisible = value;
                this.OnPropertyChanged("IsNoRecordsLabelVisible");
            }
        }

        /// <summary>
        /// Get or Sets HasData
        /// </summary>
        public bool HasData
        {
            get
            {
                return this.hasData;
            }

            set
            {
                this.hasData = value;
                this.OnPropertyChanged("HasData");
            }
        }

        /// <summary>
        /// Gets or sets Partical Edits
        /// </summary>
        public bool IsPartialEdits
        {
            get
            {
                return this.isPartialEdits;
            }

            set
            {
                this.isPartialEdits = value;
                this.OnPropertyChanged("IsPartialEdits");
            }
        }

        /// <summary>
        /// Gets or sets the TotalPage 
        /// </summary>
        public int TotalPage
        {
            get
            {
                return this.totalPage;
            }

            set
            {
                this.totalPage = value;
                // The notification is raised before IsPageSizeEnabled is updated, so TotalPage
                // listeners can briefly see the old enabled state.
                this.OnPropertyChanged("TotalPage");

                // Enable the PageSize Combobox
                this.IsPageSizeEnabled = this.TotalPage > 0 ? true : false;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the compound class line , compound class LibraryFilter should be visible.
        /// </summary>
        public bool IsCompoundClassVisible
        {
            get
            {
                return this.isCompoundClassVisible;
            }

            set
            {
                this.isCompoundClassVisible = value;
                this.OnPropertyChanged("IsCompoundClassVisible");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the fragmentation type line , fragmentation type LibraryFilter or the filter fields  should be visible.
        /// </summary>
        public bool IsFilterFieldVisible
        {
            get
            {
                return this.isFilterFieldVisible;
            }

            set
            {
                this.isFilterFieldVisible = value;
                this.OnPropertyChanged("IsFilterFieldVisible");
            }
        }

        /// <summary>
        /// fields for total Compound
        /// </summary>
        public int TotalCompound
        {
            get
            {
                return this.totalCompound;
            }

            set
            {
                // The page count is recalculated with the current PageSize on every assignment,
                // even when the value is unchanged.
                _ = this.SetProperty(ref this.totalCompound, value);

                // On setting the Total compound the pages need to be re-calculated
                this.CalculatePageSize(this.PageSize);
            }
        }

        /// <summary>
        /// fields for total Compound selected
        /// </summary>
        public int TotalSelectedCompound
        {
            get
            {
                return this.totalSelectedCompound;
            }

            set
            {
                _ = this.SetProperty(ref this.totalSelectedCompound, value);
            }
        }

        /// <summary>
        /// Gets or sets the page.size to get the number of records required to display in the grid.
        /// </summary>
        public int PageSize
        {
            get
            {
                return this.pageSize;
            }

            // No property-changed notification is raised here. CalculatePageSize alone reacts to
            // the new size.
            set
            {
                this.pageSize = value;
                this.CalculatePageSize(value);
            }
        }

        /// <summary>
        /// Gets or sets the limit to get the number of records to display in the grid.
        /// </summary>
        public int Limit { get; set; }

        /// <summary>
        /// Gets or sets the offset of the records to display in the grid.
        /// </summary>
        public int OffSet
        {
            get
            {
                return this.offset;
            }

            set
            {
                this.offset = value;
                // The offset is also pushed into the static LibrarySearchDB.Offset. Every user of
                // that static therefore sees the same paging position.
                LibrarySearchDB.Offset = this.offset;
            }
        }

        /// <summary>
        /// Gets or sets the Library datagrid items collection.
        /// </summary>
        public ObservableCollection<HmaDatabaseRecord> LibraryCollection
        {
            get
            {
                return this.libraryCollection;
            }

            set
            {
                // PropertyChanged handlers are attached only to the records, and their spectra,
                // that are present at the moment of assignment. Items added to the collection
                // later get no handlers from this setter.
                this.libraryCollection = value;
                // A null collection is stored and announced without attaching any handlers.
                if (value != null)
                {
                    foreach (HmaDatabaseRecord record in value)
                    {
                        // Add events handlers to Individual LibrarySearch records changed
                        record.PropertyChanged += this.RecordPropertyChanged;

                        // A record with null SpectrumData is skipped. Its spectra then raise
                        // nothing into SpectraPropertyChanged.
                        if (record.SpectrumData != null)
                        {
                            foreach (HmaSpectrumData spectra in record.SpectrumData)
                            {
                                spectra.PropertyChanged += this.SpectraPropertyChanged;
                            }
                        }
                    }
                }

                this.OnPropertyChanged("LibraryCollection");
            }
        }

        /// <summary>
        /// Gets or sets current page number
        /// </summary>
        public int CurrentPageNumber
        {
            get
            {
                return this.currentPageNumber;
            }

            set
            {
                this.currentPageNumber = value;
                this.OnPropertyChanged("CurrentPageNumber");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsNumeric
        /// </summary>
        public bool IsNumeric
        {
            get
            {
                return this.isNumeric;
            }

            set
            {
                this.isNumeric = value;
                this.OnPropertyChanged("IsNumeric");
            }
        }

        /// <summary>
        /// Gets or sets the database of the library to be opened.
        /// </summary>
        public string DataBaseFile
        {
            get
            {
                return this.dataBasefile;
            }

            set
            {
                this.dataBasefile = value;
                this.OnPropertyChanged("DataBaseFile");
            }
        }

        /// <summary>
        /// Gets or sets the Database File Path
        /// </summary>
        public string OriginalDataBaseFilePath
        {
            get
            {
                return this.originalDataBaseFilePath;
            }

            set
            {
                this.originalDataBaseFilePath = value;
                this.OnPropertyChanged("OriginalDataBaseFilePath");
            }
        }

        /// <summary>
        /// Get or sets the IsFindClicked 
        /// </summary>
        public bool IsFindClicked
        {
            get
            {
                return this.isFindClicked;
            }

            set
            {
                this.isFindClicked = value;

                this.OnPropertyChanged("IsFindClicked");
            }
        }

        /// <summary>
        /// Get or sets the LimitText 
        /// </summary>
        public string LimitText
        {
            get
            {
                return this.limitText;
            }

            set
            {
                this.limitText = value;

                // Null, empty and whitespace-only text all count as empty, which sets
                // IsFindClicked to true. Any other text sets it to false.
                if (string.IsNullOrEmpty(value) == true || string.IsNullOrWhiteSpace(value) == true)
                {
                    this.IsFindClicked = true;
                }
                else
                {
                    this.IsFindClicked = false;
                }

                this.OnPropertyChanged("LimitText");
            }
        }

        /// <summary>
        /// Get or sets the CompoundClasses 
        /// </summary>
        public ObservableCollection<string> CompoundClasses
        {
            get
            {
                return this.compoundClasses;
            }

            set
            {
                this.compoundClasses = value;

                this.OnPropertyChanged("CompoundClasses");
            }
        }

        /// <summary>
        /// Get or sets the FragmentationType 
        /// </summary>
        public ObservableCollection<string> FragmentationType
        {
            get
            {
                return this.fragmentationType;
            }

            set
            {
                this.fragmentationType = value;

                this.OnPropertyChanged("FragmentationType");
            }
        }

        /// <summary>
        /// Get or sets the IsFragmentationTypeVisible 
        /// </summary>
        public bool IsFragmentationTypeVisible
        {
            get
            {
                return this.isFragmentationTypeVisible;
            }

            set
            {
                this.isFragmentationTypeVisible = value;

                this.OnPropertyChanged("IsFragmentationTypeVisible");
            }
        }

        /// <summary>
        /// Gets or sets the Curated Spectrum
        /// </summary>
        public ObservableCollection<string> CuratedSpectrum
        {
            get
            {
                return this.curatedSpectrum;
            }

            set
            {
                this.curatedSpectrum = value;

                this.OnPropertyChanged("CuratedSpectrum");
            }
        }

        /// <summary>
        /// Gets or sets the Curated Spectrum Visible
        /// </summary>
        public bool IsCuratedSpectrumVisible
        {
            get
            {
                return this.isCuratedSpectrumVisible;
            }

            set
            {
                this.isCuratedSpectrumVisible = value;

                this.OnPropertyChanged("IsCuratedSpectrumVisible");
            }
        }

        /// <summary>
        /// Gets or sets the Selected Field on Find
        /// </summary>
        public string SelectedField
        {
            get
            {
                return this.selectedField;
            }

            set
            {
                this.selectedField = value;

                this.OnPropertyChanged("SelectedField");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Find button is enabled
        /// </summary>
        public bool IsFindButtonEnabled
        {
            get
            {
                return this.isFindButtonEnabled;
            }

            set
            {
                this.isFindButtonEnabled = value;

                this.OnPropertyChanged("IsFindButtonEnabled");
            }
        }

        /// <summary>
        /// Gets or sets the SelectedPageSize 
        /// </summary>
        public string SelectedPageSize
        {
            get
            {
                return this.selectedPageSize;
            }

            set
            {
                this.selectedPageSize = value;

                this.OnPropertyChanged("SelectedPageSize");
            }
        }

        /// <summary>
        /// Get or sets the PageSizes 
        /// </summary>
        public List<string> PageSizes
        {
            get
            {
                return this.pageSizes;
            }

            set
            {
                this.pageSizes = value;
            }
        }

        /// <summary>
        /// Get or sets the FilterFields 
        /// </summary>
        public List<string> FilterFields
        {
            get
            {
                return this.filterFields;
            }

            set
            {

                this.filterFields = value;

                this.OnPropertyChanged("FilterFields");

            }
        }

        /// <summary>
        /// Gets or sets the IsPageSizeEnabled Property
        /// </summary>
        public bool IsPageSizeEnabled
        {
            get
            {
                return this.isPageSizeEnabled;
            }

            set
            {
                this.isPageSizeEnabled = value;

                this.OnPropertyChanged("IsPageSizeEnabled");
            }
        }

        /// <summary>
        /// Gets or sets the PageNumber Property
        /// </summary>
        public string PageNumber
        {
            get
            {
                return this.pageNumber;
            }

            set
            {
                this.pageNumber = value;

                this.OnPropertyChanged("PageNumber");
            }
        }

        /// <summary>
        /// Gets or sets the IsFindFieldsEnabled
        /// </summary>
        public bool IsFieldsEnabled
        {
            get
            {
                return this.isFieldsEnabled;
            }

            set
            {
                this.isFieldsEnabled = value;
                this.OnPropertyChanged("IsFieldsEnabled");
            }
        }

        /// <summary>
        ///  Gets or sets the selected library record.
        /// </summary>
        public object SelectedLibraryRecord
        {
            get
            {
                return this.selectedLibraryRecord;
            }

            set
            {
                this.selectedLibraryRecord = value;
                this.OnPropertyChanged("SelectedLibraryRecord");
            }
        }

        /// <summary>
        ///  Gets or sets the selected library record.
        /// </summary>
        public HmaDatabaseRecord SelectedRecord
        {
            get
            {
                return this.selectedRecord;
            }

            set
            {
                this.selectedRecord = value;
                this.OnPropertyChanged("SelectedRecord");
            }
        }

        /// <summary>
        /// Gets or sets the Raw File Name
        /// </summary>
        public string RawFileName
        {
            get
            {
                return this.rawFileName;
            }

            set
            {
                this.rawFileName = value;
                this.OnPropertyChanged("RawFileName");
            }
        }

        /// <summary>
        /// Gets or Pin button state for the Filter view.
        /// </summary>
        public bool IsChromatogramFilterPinned
        {
            get { return this.isChromatogramFilterPinned; }
            set
            {
                _ = this.SetProperty(ref this.isChromatogramFilterPinned, value);
            }
        }

        /// <summary>
        /// Gets or sets the Pin controls for the Library Spectrum Window.
        /// </summary>
        public bool IsLibrarySpectrumPinned
        {
            get { return this.isLibrarySpectrumPinned; }
            set
            {
                _ = this.SetProperty(ref this.isLibrarySpectrumPinned, value);
            }
        }

        /// <summary>
        /// Gets or sets the ChromatogramGenerationArgs
        /// </summary>
        public ChromatogramGenerationArgs ChromatogramData
        {
            get
            {
                return this.chromatogramData;
            }

            set
            {
                this.chromatogramData = value;
                this.OnPropertyChanged("ChromatogramData");
            }
        }

        /// <summary>
        /// Gets or sets the Chromatogram Retention Time
        /// </summary>
        public double ChromatogramRetentionTime
        {
            get
            {
                return this.retentionTime;
            }

            set
            {
                this.retentionTime = value;
                this.OnPropertyChanged("ChromatogramRetentionTime");
            }
        }

        /// <summary>
        /// Gets or sets the Pin controls for the Query Spectrum View.
        /// </summary>
        public bool IsQuerySpectrumPinned
        {
            get { return this.isQuerySpectrumPinned; }
            set
            {
                _ = this.SetProperty(ref this.isQuerySpectrumPinned, value);
            }
        }

        /// <summary>
        /// Gets or sets the SellectedScan
        /// </summary>
        public Scan SelectedScan
        {
            get
            {
                return this.scan;
            }

            set
            {
                this.scan = value;
                this.OnPropertyChanged("SelectedScan");
            }
        }

        /// <summary>
        /// Gets or sets the CuratedScan
        /// </summary>
        public Scan CuratedScan
        {
            get
            {
                return this.curatedScan;
            }

            set
            {
                this.curatedScan = value;
                this.OnPropertyChanged("CuratedScan");
            }
        }

        /// <summary>
        /// Gets or sets the curated graphics scan.
        /// </summary>
        public GraphicsScan CuratedGraphicsScan
        {
            get
            {
                return this.curatedGraphicsScan;
            }

            set
            {
                this.curatedGraphicsScan = value;
                this.OnPropertyChanged("CuratedGraphicsScan");
            }
        }

        /// <summary>
        /// Gets the Spectrum Marker
        /// </summary>
        public GraphicMarker SpectrumMarker
        {
            get
            {
                return this.graphicMarker;
            }

            private set
            {
                _ = this.SetProperty(ref this.graphicMarker, value);
            }
        }

        /// <summary>
        /// Gets the Average Spectrum Marker
        /// </summary>
        public GraphicMarker AverageMarker
        {
            get
            {
                return this.averageMarker;
            }

            private set
            {
                _ = this.SetProperty(ref this.averageMarker, value);
            }
        }

        /// <summary>
        /// Gets the Peaks in the Spectrum
        /// </summary>
        public ObservableCollection<PeakInfo> PeaksInScan
        {
            get
            {
                return this.peaksInScan;
            }

            private set
            {
                _ = this.SetProperty(ref this.peaksInScan, value);
            }
        }

        /// <summary>
        /// Gets or sets the Intensity Treshold
        /// </summary>
        public double IntensityTreshold
        {
            get
            {
                return this.intensityTreshold;
            }

            set
            {
                // Only the upper bound is clamped, to 100. Values at or below 100, including
                // negatives, are stored as given.
                if (value > 100)
                {
                    value = 100;
                }

                // The stored threshold is a percentage of the highest intensity. For example, with
                // highestIntensity 2000 and a threshold of 25, baseIntensity becomes 2000 × 25 /
                // 100 = 500.
                _ = this.SetProperty(ref this.intensityTreshold, value);

                // Calculate the Base Intensity
                this.baseIntensity = (this.highestIntensity * this.IntensityTreshold) / 100;

                // Nees a check to Curated Scan , as this is invoked even on Intial upload and throws an unwanted Exception
                if (this.CuratedScan != null)
                {
                    // The marker is a horizontal red line drawn at baseIntensity. It runs from
                    // position 0 to 25 past the larger of HighMass and the curated scan's high
                    // mass. For example, with highMass 400 and a scan high mass of 350, the line
                    // ends at 425.
                    this.SpectrumMarker = new GraphicMarker
                    {
                        LineColor = PlotColor.Red,
                        Scale = default(GraphicMarker.ScaleType),
                        IntensityScale = default(GraphicMarker.ScaleType),
                        Thickness = 1,
                        MarkerStyle = GraphicMarker.Style.Solid,
                        StartIntensity = this.baseIntensity,
                        EndIntensity = this.baseIntensity,
                        StartPosition = 0,
                        EndPosition = (this.highMass > this.CuratedScan.ScanStatistics.HighMass ? this.highMass : this.CuratedScan.ScanStatistics.HighMass) + 25,
                        ClipIntensityToTrace = true,
                        Behind = false
                    };

                    // A change to the Thresold also means , we need to recalculate the Noise Peaks
                    this.GetPeaksInCurrentCuratingScan();
                }
            }
        }

        /// <summary>
        /// Gets or sets the IntensityTresholdfor LibrarySpectrums
        /// </summary>
        public double IntensityTresholdForLibrarySpectrums
        {
            get
            {
                return this.intensityTresholdForLibrarySpectrums;
            }

            set
            {
                // Like IntensityTreshold, this only clamps to 100 at the top. Unlike that
                // property, it does not recompute a marker or any peaks.
                if (value > 100)
                {
                    value = 100;
                }

                // SetProperty already notifies when the value changes. The explicit call after it
                // raises the notification again, even when the value is unchanged.
                this.SetProperty(ref this.intensityTresholdForLibrarySpectrums, value);
                this.OnPropertyChanged("IntensityTresholdForLibrarySpectrums");
            }
        }

        /// <summary>
        /// Gets or sets the ScanHeader
        /// </summary>
        public string ScanHeader
        {
            get
            {
                return this.scanHeader;
            }

            set
            {
                this.scanHeader = value;
                this.OnPropertyChanged("ScanHeader");
            }
        }

        /// <summary>
        /// Gets or sets StartTime
        /// </summary>
        public double StartTime
        {
            get
            {
                return this.startTime;
            }

            set
            {
                this.startTime = value;
                this.OnPropertyChanged("StartTime");
            }
        }

        /// <summary>
        /// Gets or sets start time range is enabled or not
        /// </summary>
        public bool IsTimeRangeEnabled
        {
            get
            {
                return this.isTimeRangeEnabled;
            }

            set
            {
                this.isTimeRangeEnabled = value;
                this.OnPropertyChanged("IsTimeRangeEnabled");
            }
        }

        /// <summary>
        /// Gets or sets CurrentScan
        /// </summary>
        public int CurrentScan
        {
            get
            {
                return this.currentScan;
            }

            set
            {
                this.currentScan = value;
                // Keeps filteredscans.SpectrumPosition in step with CurrentScan. The filteredscans
                // field must therefore be assigned before this setter runs.
                this.filteredscans.SpectrumPosition = this.currentScan = value;
                this.OnPropertyChanged("CurrentScan");
            }
        }

        /// <summary>
        /// Gets or sets WindowUnits
        /// </summary>
        public ObservableCollection<string> WindowUnits
        {
            get
            {
                return this.windowUnits;
            }

            set
            {
                this.windowUnits = value;
                this.OnPropertyChanged("WindowUnits");
            }
        }

        /// <summary>
        /// Gets or sets SelectedWindowUnit
        /// </summary>
        public string SelectedWindowUnit
        {
            get
            {
                return this.selectedWindowUnit;
            }

            set
            {
                this.selectedWindowUnit = value;
                this.OnPropertyChanged("SelectedWindowUnit");
            }
        }

        /// <summary>
        /// Gets or sets SelectedFilter
        /// </summary>
        public string SelectedFilter
        {
            get
            {
                return this.selectedFilter;
            }

            set
            {
                this.selectedFilter = value;
                this.OnPropertyChanged("SelectedFilter");
            }
        }

        /// <summary>
        /// Gets and sets TraceTypes
        /// </summary>
        public ObservableCollection<string> TraceTypes
        {
            get
            {
                return this.traceTypes;
            }

            set
            {
                this.traceTypes = value;
                this.OnPropertyChanged("TraceTypes");
            }
        }

        /// <summary>
        /// Gets and sets SelectedTraceType
        /// </summary>
        public string SelectedTraceType
        {
            get
            {
                return this.selectedTraceType;
            }

            set
            {
                this.selectedTraceType = value;
                // The comparison is exact and case-sensitive. Only the literal "Target Mass" turns
                // IsTargetMass on.
                if (value == "Target Mass")
                {
                    this.IsTargetMass = true;
                }
                else
                {
                    this.IsTargetMass = false;
                }

                this.OnPropertyChanged("SelectedTraceType");
            }
        }

        /// <summary>
        /// Gets or sets EndTime
        /// </summary>
        public double EndTime
        {
            get
            {
                return this.endTime;
            }

            set
            {
                this.endTime = value;
                this.OnPropertyChanged("EndTime");
            }
        }

        /// <summary>
        /// Gets or sets FilterMass
        /// </summary>
        public double FilterMass
        {
            get
            {
                return this.filterMass;
            }

            set
            {
                this.filterMass = value;
                this.OnPropertyChanged("FilterMass");
            }
        }

        /// <summary>
        /// Gets or sets IsTargetMass
        /// </summary>
        public bool IsTargetMass
        {
            get
            {
                return this.isTargetMass;
            }

            set
            {
                this.isTargetMass = value;
                this.OnPropertyChanged("IsTargetMass");
            }
        }

        /// <summary>
        /// Gets or sets MassTolerance
        /// </summary>
        public double MassTolerance
        {
            get
            {
                return this.massTolerance;
            }

            set
            {
                this.massTolerance = value;
                this.OnPropertyChanged("MassTolerance");
            }
        }

        /// <summary>
        /// Gets or sets HighMass
        /// </summary>
        public double HighMass
        {
            get
            {
                return this.highMass;
            }

            set
            {
                this.highMass = value;
                this.OnPropertyChanged("HighMass");
            }
        }

        /// <summary>
        /// Gets or sets LowMass
        /// </summary>
        public double LowMass
        {
            get
            {
                return this.lowMass;
            }

            set
            {
                this.lowMass = value;
                this.OnPropertyChanged("LowMass");
            }
        }

        /// <summary>
        /// Gets or sets AutoFilters
        /// </summary>
        public ObservableCollection<string> AutoFilters
        {
            get
            {
                return this.autoFilters;
            }

            set
            {
                this.autoFilters = value;
                this.OnPropertyChanged("AutoFilters");
            }
        }

        /// <summary>
        /// Gets or sets IsFilterOptionsEnabled
        /// </summary>
        public bool IsFilterOptionsEnabled
        {
            get
            {
                return this.isFilterOptionsEnabled;
            }

            set
            {
                this.isFilterOptionsEnabled = value;
                this.OnPropertyChanged("IsFilterOptionsEnabled");
            }
        }

        /// <summary>
        /// Flage for IsQuerySpectrumVisible
        /// </summary>
        public bool IsQuerySpectrumVisible
        {
            get
            {
                return this.isQuerySpectrumVisible;
            }

            set
            {
                _ = this.SetProperty(ref this.isQuerySpectrumVisible, value);
            }
        }

        /// <summary>
        /// Flage for MaintenanceHistory
        /// </summary>
        public bool IsMaintenanceHistoryVisible
        {
            get
            {
                return this.ismaintenanceHistoryVisible;
            }

            set
            {
                this.ismaintenanceHistoryVisible = value;
                this.OnPropertyChanged("IsMaintenanceHistoryVisible");
            }
        }

        /// <summary>
        /// Flag for Library Statistics
        /// </summary>
        public bool IsLibraryStaticsticsVisible
        {
            get
            {
                return this.isLibraryStaticsticsVisible;
            }

            set
            {
                this.isLibraryStaticsticsVisible = value;
                this.OnPropertyChanged("IsLibraryStaticsticsVisible");
            }
        }

        /// <summary>
        /// Flag for Chromatogram View
        /// </summary>
        public bool IsChromatogramVisible
        {
            get
            {
                return this.isChromatogramVisible;
            }

            set
            {
                _ = this.SetProperty(ref this.isChromatogramVisible, value);
            }
        }

        /// <summary>
        /// Gets Reference to instance of LibrarySearchDB
        /// </summary>
        public LibrarySearchDB DbSearch
        {
            // There is no setter. The LibrarySearchDB instance is fixed by the field this property
            // reads.
            get
            {
                return this.dbSearch;
            }
        }

        /// <summary>
        /// Gets or sets raw number
        /// </summary>
        public int? RawNumber
        {
            // Null means no raw number is set. SetProperty raises a notification only when the
            // value actually changes.
            get => this.rawNumber;
            set
            {
                _ = this.SetProperty(ref this.rawNumber, value);
            }
        }

        public bool IsResetEnabled
        {
            get => this.isResetEnabled;
            set
            {
                _ = this.SetProperty(ref this.isResetEnabled, value);
            }
        }

        /// <summary>
        /// Gets or sets AccessRestrictLibrary Ribbon Button Visibility
        /// </summary>
        public bool IsAccessRestrictLibraryRibbonButtonVisible
        {
            get { return this.isAccessRestrictLibraryRibbonButtonVisible; }
            set
            {
                this.isAccessRestrictLibraryRibbonButtonVisible = value;
                this.OnPropertyChanged("IsAccessRestrictLibraryRibbonButtonVisible");
            }
        }

        /// <summary>
        /// Gets or sets the instance for Compound List Viewmodel
        /// </summary>
        public CompoundListViewmodel CompoundListViewModel
        {
            get { return this.compoundListViewmodel; }
            set
            {
                this.compoundListViewmodel = value;
                this.OnPropertyChanged("CompoundListViewModel");
            }
        }

        #endregion Public Properties

        #region Public Functions

        /// <summary>
        /// Locks the library as read only.
        /// </summary>
        private void LockLibrary()
        {
            // Locked and unlocked are always set as a pair, so the two flags never agree.
            this.IsLibraryLocked = true;
            this.IsLibraryUnLocked = false;
            // The read-only state is copied from DatabaseSecurity before the lock flag is raised
            // there.
            this.ReadOnly = DatabaseSecurity.ReadOnly;
            DatabaseSecurity.IsDBLocked = true;
            // Locking clears the dirty flag, so a locked library is not treated as having unsaved
            // edits.
            this.IsDatabaseDirty = false;

            this.dbSearch.GetSpectralLibrary().GetIsPartialEditable();
            // Editability after locking is taken from the spectral library's partial-editable
            // setting.
            this.SetIsEditableandIsPartialEdit(this.dbSearch.GetSpectralLibrary().GetIsPartialEditable());
        }

        #endregion Public Functions

        /// <summary>
        /// Runs a multi-filter search. Every checked row is validated first, and any error stops
        /// the search before the database is queried. With no errors, paging and totals are reset,
        /// the compound and spectrum counts are recomputed for the active filters, and the results
        /// are shown.
        /// </summary>
        private void FindFilterData(ObservableCollection<MultiFilterClass> obj)
        {
            try
            {
                // Only rows that are checked and have an error on either criterion block the
                // search. Unchecked rows with errors are ignored, so they never reach the message
                // box.
                var validationMsgs = obj.Where(x => x.SelectedFilter == true).Where(x => (x.Criterion1Error || x.Criterion2Error));
                if (validationMsgs.ToList().Count != 0)
                {
                    // Set before the message box appears. The early return below skips ClosePopup,
                    // so the filter pane stays available for correction.
                    this.CloseTrigger = false;

                    StringBuilder errorBuilder = new StringBuilder(BrimerelValvovia.UIComponents.Properties.Resources.Filter_Select_Err_message);
                    errorBuilder.AppendLine();
                    errorBuilder.AppendLine();
                    // Error lines are numbered from 1 in the order of the invalid rows, for
                    // example "1. ..." and "2. ...".
                    int count = 0;
                    foreach (MultiFilterClass err in validationMsgs)
                    {
                        ++count;
                        // A row with no category gets the generic missing-selection text. The
                        // category name is only used once it is known to be non-blank.
                        if (String.IsNullOrWhiteSpace(err.SelectedFilterCategory) == true)
                        {
                            errorBuilder.AppendLine($"{count}. {Properties.Resources.MultiFilter_MissingSelection}");
                        }
                        else
                        {
                            // A blank validation message means the criterion field itself is
                            // empty, so the empty-field text stands in for it.
                            if (String.IsNullOrWhiteSpace(err.ValidationMsg) == true)
                            {
                                errorBuilder.AppendLine($"{count}. {err.SelectedFilterCategory}: {Properties.Resources.MultiFilter_EmptyField}");
                            }
                            else
                            {
                                // Range categories get a trailing period after their validation
                                // message. The match is case-insensitive because of ToLower.
                                if (err.SelectedFilterCategory.ToLower().Contains("range") == true)
                                {
                                    errorBuilder.AppendLine($"{count}. {err.SelectedFilterCategory}: {err.ValidationMsg}.");
                                }
                                else
                                {
                                    errorBuilder.AppendLine($"{count}. {err.SelectedFilterCategory}: {err.ValidationMsg}");
                                }
                            }
                        }
                    }
                    // The message box is modal and uses the Hand icon. The return after it leaves
                    // the counts, offset and collection exactly as they were before Find.
                    MessageBox.Show(errorBuilder.ToString(), Properties.Resources.MultiFilter_ValidationMsgBoxTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                else
                {

                    // The list holds every row, checked or not. Whether any filter applies is
                    // decided below by SelectedFilter, not by the list being non-empty.
                    var anyFilterChecked = obj.ToList();
                    if (anyFilterChecked != null)
                    {
                        // The buffer and offset are cleared before the totals change. Setting
                        // TotalCompound recalculates the pages, and those pages must start from
                        // offset 0 rather than a stale position.
                        this.ClearBuffer();
                        // Through the OffSet setter, this also writes the static
                        // LibrarySearchDB.Offset, so the next database read starts at the first
                        // record.
                        this.OffSet = 0;
                        // Zeroing both totals first means that, if a count call below throws, the
                        // UI is left with zero totals instead of the previous search's numbers.
                        this.TotalSpectra = 0;
                        this.TotalCompound = 0;

                        // Check if Filter Criteria is Selected
                        if (anyFilterChecked.Any(x => x.SelectedFilter == true) == true)
                        {
                            // Both counts below use the same Filters instance, so the compound and
                            // spectrum totals always describe the same filtered set.
                            Filters filters = this.PopulateFilters(anyFilterChecked);

                            // Update the First Label to reflect the current Number of filtered Compounds.
                            this.TotalCompound = this.dbSearch.FindCompoundSpectraCount(this.DataBaseFile, true, true, filters);

                            // Update the Spectra to the Toatal number of Spectra before Filtering is done
                            this.TotalSpectra = this.dbSearch.FindCompoundSpectraCount(this.DataBaseFile, false, true, filters);

                        }
                        else
                        {
                            // No Filter is applied - Update the First Label with the existing number of compounds in the library
                            this.TotalCompound = LibrarySearchDB.TotalCompound;
                            // With no filter checked, the totals come from the static library-wide
                            // counts and no database query runs.
                            this.TotalSpectra = LibrarySearchDB.TotalSpectra;
                        }

                        // Based on the Filtered Records, set the Current Page Number
                        this.CurrentPageNumber = this.TotalCompound == 0 ? 0 : 1;
                        // The page number depends on TotalCompound. An empty result shows page 0,
                        // and any match starts at page 1.
                        this.IsFindClicked = true;
                    }

                    // Display the Filtered Data
                    this.DisplayMutiFilterData(anyFilterChecked, false);

                    // Once Find is clicked, close the Filter pane and update the library UI.
                    this.ClosePopup();
                }
            }
            catch (Exception e)
            {
                // The wait cursor is cleared so a failure does not leave the UI looking busy. The
                // exception text goes to the communicator, and no message box appears on this
                // path.
                this.IsWaitCursor = false;
                this.DisplayErrorMsgInCommunicator(e.Message);
            }
        }
    }
}

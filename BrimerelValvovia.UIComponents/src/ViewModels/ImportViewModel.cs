using MvvmDialogs;
using MvvmDialogs.FrameworkDialogs.OpenFile;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.ComponentModel;
using System.Data.SQLite;
using System.IO;
using System.Windows;
using BrimerelValvovia.LibrarySearch;
using BrimerelValvovia.LibrarySearch.SearchAlgorithms;
using BrimerelValvovia.UIComponents.Classes;
using BrimerelValvovia.UIComponents.Controls;
using BrimerelValvovia.UIComponents.Properties;

namespace BrimerelValvovia.UIComponents.ViewModels
{
    /// <summary>
    /// Inherit the models from Bindable base to set the property changed events.   
    /// </summary>
    public class ImportViewModel : BindableBase, IModalDialogViewModel, INotifyPropertyChanged
    {
        #region Private Fields
        /// <summary>
        /// A Dialog service object to use for invoking modal dialogs from the view-model.
        /// </summary>
        private IDialogService _dialogService;

        /// <summary>
        /// Field to hold the import library.
        /// </summary>
        private string[] _importLibraries;

        /// <summary>
        /// DestinationLiabray Path.
        /// </summary>
        private string _destinationLibrary;

        /// <summary>
        /// To set focus on yhe import library.
        /// </summary>
        private bool _setFocusOnImportLibrary;

        /// <summary>
        /// To set focus on the destination library.
        /// </summary>
        private bool _setFocusOnDestLibrary;

        /// <summary>
        /// To enable the wait cursor at the time of operation in progess
        /// </summary>
        private bool _isWaitCursor;

        /// <summary>
        /// To close windows
        /// </summary>
        private bool _closeTrigger;

        /// <summary>
        /// Import store the status of import
        /// </summary>
        private bool _isImportCompleted;

        /// <summary>
        /// Progress indicator used to show import progress.
        /// </summary>
        private ProgressIndicator _indicator;

        /// <summary>
        /// Window hosting the progress indicator.
        /// </summary>
        private Window _progressIndicatorWindow;
        #endregion

        #region Public parameters

        /// <summary>
        /// Command Set for Import window
        /// </summary>
        public DelegateCommand ImportLibrarySelectionCommand { get; set; }

        /// <summary>
        /// Command Set for Import window
        /// </summary>
        public DelegateCommand DestinationLibrarySelectionCommand { get; set; }

        /// <summary>
        /// Command Set for Import window
        /// </summary>
        public DelegateCommand ImportCommand { get; set; }

        /// <summary>
        /// Command Set for Import window
        /// </summary>
        public DelegateCommand CloseCommand { get; set; }

        /// <summary>
        /// ImportLiabraries should be loaded and based on the event new libraries will be opened.
        /// </summary>
        public string[] ImportLibraries
        {
            get
            {
                return this._importLibraries;
            }

            set
            {
                this.SetProperty(ref this._importLibraries, value, "ImportLibraries");
            }
        }

        /// <summary>
        /// DestinationLiabray should be loaded based on the PrimaryLibrary we have opened in library search.
        /// </summary>
        public string DestinationLibrary
        {
            get
            {
                return this._destinationLibrary;
            }

            set
            {
                this.SetProperty(ref this._destinationLibrary, value, "DestinationLibrary");
            }
        }

        /// <summary>
        /// To show the import completion status
        /// </summary>
        public bool IsImportCompleted
        {
            get
            {
                return this._isImportCompleted;
            }

            set
            {
                this.SetProperty(ref this._isImportCompleted, value, "IsImportCompleted");
            }
        }

        /// <summary>
        /// To set focus on ImportLibraries
        /// </summary>
        public bool SetFocusOnImportLibrary
        {
            get
            {
                return this._setFocusOnImportLibrary;
            }

            set
            {
                this.SetProperty(ref this._setFocusOnImportLibrary, value, "SetFocusOnImportLibrary");
            }
        }

        /// <summary>
        /// Get the library name of imported file
        /// </summary>
        public string ImportedLibrary { get; set; }

        /// <summary>
        /// To set focus on DestinationLibrary
        /// </summary>
        public bool SetFocusOnDestLibrary
        {
            get
            {
                return this._setFocusOnDestLibrary;
            }

            set
            {
                this.SetProperty(ref this._setFocusOnDestLibrary, value, "SetFocusOnDestLibrary");
            }
        }
        #endregion


        #region Constructor

        /// <summary>
        /// Initializes a new instance of the ImportViewModel class.
        /// </summary>
        /// <param name="dialogService">A dialog service for display dialogs from the view-model.</param>
        public ImportViewModel(IDialogService dialogService)
        {
            // Start with an empty array rather than null so the length check in the import handler
            // never meets a null selection.
            this.ImportLibraries = new string[0];
            // Start empty rather than null because the import handler calls Trim on the backing
            // field before any other check.
            this.DestinationLibrary = string.Empty;
            this.IsImportCompleted = false;

            this.ImportLibrarySelectionCommand = new DelegateCommand(this.HandleImportLibrarySelectionCommand);
            this.DestinationLibrarySelectionCommand = new DelegateCommand(this.HandleDestinationLibrarySelectionCommand);
            this.ImportCommand = new DelegateCommand(this.HandleImportCommand);
            this.CloseCommand = new DelegateCommand(this.HandleCloseCommand);

            this._dialogService = dialogService;
        }

        #endregion

        /// <summary>
        /// Raised when the bound UI element needs to busy.
        /// </summary>        
        public event System.EventHandler<ProgressBarEvents> ProcessOnReading = delegate
        {
        };

        /// <summary>
        /// Property Handler to close the window
        /// </summary>
        public bool CloseTrigger
        {
            get
            {
                return this._closeTrigger;
            }
            set
            {
                this.SetProperty(ref this._closeTrigger, value, "CloseTrigger");
            }
        }

        /// <summary>
        /// Gets or sets when the modal dialog is ready to close, the view-model should set the DialogResult
        /// property, which tells the view & view model if the operation successfully completed
        /// </summary>
        public bool? DialogResult { get; set; }

        /// <summary>
        /// Gets or sets whether the wait cursor is shown.
        /// </summary>
        public bool IsWaitCursor
        {
            get
            {
                return this._isWaitCursor;
            }
            set
            {
                this.SetProperty(ref this._isWaitCursor, value, "IsWaitCursor");
            }
        }

        /// <summary>
        /// Create a dummy library 
        /// </summary>
        /// <param name="fileName">destination file path</param>
        private static void CreateNewLibrary(string fileName)
        {
            // Building a SpectralLibrary on a path that does not exist and running one search is
            // the only step here that makes the database file; nothing else in this method writes
            // to disk.
            SpectralLibrary spectralLibraryData = new SpectralLibrary(fileName);
            // Spectrum reading is switched off so the search that creates the file does not also
            // load spectra it would discard.
            spectralLibraryData.LibrarySearchObject.GetSearchParameters().ReadSpectrum = false;
            string errorString = string.Empty;
            // The error string is passed by value, so anything the search reports is not seen
            // here.
            spectralLibraryData.DoSearch(SearchKey.LowToHighAccurateMass, errorString);
            // Results from the creating search are cleared so the empty library does not keep
            // them.
            spectralLibraryData.LibrarySearchObject.ClearResults();
        }

        /// <summary>
        /// Open the library to add to HMA Tree
        /// </summary>
        /// <returns>selected path</returns>
        private string[] OpenLibrary()
        {
            OpenFileDialogSettings settings = new OpenFileDialogSettings
            {
                CheckFileExists = true,
                Multiselect = true,
                Filter = "TXT file (*.txt)|*.txt|MSP file (*.msp)|*.msp|MB file (*.mb)|*.mb"
            };

            bool? result = this._dialogService.ShowOpenFileDialog(this, settings);

            // A cancelled or closed dialog gives null or false, and both return an empty array,
            // which the import handler treats as no selection.
            if (result == true)
            {
                return settings.FileNames;
            }
            else
            {
                return new string[0];
            }
        }

        /// <summary>
        /// Open the path to save.
        /// </summary>
        /// <param name="initialDirectory">Initailly directory to open.</param>
        /// <param name="checkDatabase">Check the selected file is having correct database format.</param>
        /// <returns>selected path</returns>
        private string OpenDBLibrary(string initialDirectory, bool checkDatabase)
        {
            OpenFileDialogSettings settings = new OpenFileDialogSettings
            {
                CheckFileExists = false,
                Multiselect = false,
                Filter = "Database file (*.db)|*.db"
            };

            if (!string.IsNullOrEmpty(initialDirectory))
            {
                settings.InitialDirectory = initialDirectory;
            }

            bool? result = this._dialogService.ShowOpenFileDialog(this, settings);

            if (result == true)
            {
                if (checkDatabase)
                {
                    // Only a file that is already present can report being read-only here; a new
                    // name passes through this check.
                    var libraryDB = new LibrarySearchDB(settings.FileName);
                    if (libraryDB.ReadOnly)
                    {
                        MessageBox.Show("The selected database doesn't allow modifications, please select another database.");
                        // On a read-only pick the caller's previous value is returned, so the
                        // destination field keeps its old path instead of taking the rejected one.
                        return initialDirectory;
                    }
                }

                return settings.FileName;
            }

            // On cancel the same previous value comes back, so a cancel never clears the field.
            return initialDirectory;
        }

        /// <summary>
        /// Message box to show error message.
        /// </summary>
        /// <param name="message">Input message</param>
        /// <param name="image">image</param>
        private void ShowMesage(string message, MessageBoxImage image)
        {
            _dialogService.ShowMessageBox(
                this,
                message,
                Resources.Title,
                MessageBoxButton.OK,
                image,
                MessageBoxResult.None);
        }

        /// <summary>
        /// To check if the file exists.
        /// </summary>
        /// <param name="fileName">FilePath</param>
        /// <param name="canCreateFile">Flag to create file.</param>
        /// <param name="skipConversion"> Flag to skip conversion.</param>
        /// <returns>returns true if file exists or false</returns>
        private bool CheckFileExists(string fileName, bool canCreateFile, bool skipConversion = false)
        {
            // An empty name is reported as success so that emptiness is decided by the caller; the
            // import handler has already rejected an empty destination before it calls this.
            if (!string.IsNullOrEmpty(fileName))
            {
                if (File.Exists(fileName))
                {
                    // An existing file is accepted only when its extension is .db, compared
                    // without regard to case, so an existing text or spectrum file can never be
                    // used as the destination.
                    if (string.Compare(".db", Path.GetExtension(fileName), true, System.Globalization.CultureInfo.CurrentCulture) != 0)
                    {
                        _error = AppErrorStrings.Error_FileShouldBeALibrary;
                        return false;
                    }

                    // The conversion result and its other output are dropped; only the return
                    // value decides whether the library version is accepted.
                    if (!DatabaseHelper.ConvertLibrary(fileName, out bool isConverted, out _, skipConversion, false))
                    {
                        _error = AppErrorStrings.Error_InCompatibleLibraryVersion;
                        return false;
                    }
                }
                else if (canCreateFile)
                {
                    // This adds .db to the local copy only. The caller's path is not changed, so
                    // the caller has to add the same extension on its own or the file made here
                    // and the file opened later will differ.
                    if (string.IsNullOrEmpty(Path.GetExtension(fileName)))
                    {
                        fileName = fileName + ".db";
                    }

                    try
                    {
                        // Other exception types are not caught here and pass up to the caller's
                        // general handler.
                        CreateNewLibrary(fileName);
                    }
                    catch (DirectoryNotFoundException exception)
                    {
                        _error = string.Format(AppErrorStrings.Error_Exception, exception.Message, AppErrorStrings.Error_InvalidFilePath);
                        return false;
                    }
                    catch (NotSupportedException exception)
                    {
                        _error = string.Format(AppErrorStrings.Error_Exception, exception.Message, AppErrorStrings.Error_InvalidFilePath);
                        return false;
                    }
                    catch (UnauthorizedAccessException exception)
                    {
                        _error = string.Format(AppErrorStrings.Error_Exception, exception.Message, AppErrorStrings.Error_AccessException);
                        return false;
                    }
                }
                else
                {
                    // A missing file is an error only when creation is not allowed.
                    _error = AppErrorStrings.Error_FileNotExist;
                    return false;
                }
            }
            else
            {
                return true;
            }

            return true;
        }
   
        /// <summary>
        /// Error string to be set when file check fails.
        /// </summary>
        private string _error = string.Empty;

        /// <summary>
        /// Handling button selection to get Imported Libraries.
        /// </summary>
        private void HandleImportLibrarySelectionCommand()
        {
            try
            {
                this.ImportLibraries = this.OpenLibrary();
            }
            catch (Exception exception)
            {
                this.ShowMesage(exception.ToString(), MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Handle destination path selection click evnet.
        /// </summary>
        private void HandleDestinationLibrarySelectionCommand()
        {
            try
            {
                this.DestinationLibrary = this.OpenDBLibrary(this.DestinationLibrary, true);
            }
            catch (Exception exception)
            {
                this.ShowMesage(exception.ToString(), MessageBoxImage.Error);
            }

            return;
        }

        /// <summary>
        /// Closing the window.
        /// </summary>
        private void HandleCloseCommand()
        {
            this.CloseTrigger = true;
        }

        /// <summary>
        /// Importing initiation.
        /// </summary>
        private void HandleImportCommand()
        {
            try
            {
                this.IsWaitCursor = true;
                // The backing field is written directly, so the trimmed path and the added
                // extension below raise no change notification and the bound view keeps showing
                // the text as typed.
                _destinationLibrary = _destinationLibrary.Trim();
                // if destination library not present asking to select destination path
                if (String.IsNullOrEmpty(this._destinationLibrary))
                {
                    this.IsWaitCursor = false;
                    this.ShowMesage(AppErrorStrings.Error_DestLibraryRequired, MessageBoxImage.Information);
                    this.SetFocusOnDestLibrary = true;

                    return;
                }

                // if destination is without extension then adding .db extension to destination path
                if (string.IsNullOrEmpty(Path.GetExtension(this._destinationLibrary)))
                {
                    // This must happen before CheckFileExists so the file that check creates has
                    // the same name that LibrarySearchDB opens below, for example "lib" becomes
                    // "lib.db".
                    this._destinationLibrary = this._destinationLibrary + ".db";
                }

                // asking to create file if already not exist
                if (!CheckFileExists(this._destinationLibrary, true))
                {
                    this.IsWaitCursor = false;
                    // The error text is used as a format string with the destination label as its
                    // first argument.
                    this.ShowMesage(String.Format(_error, Resources.Merge_DestLibrary_ALabel), MessageBoxImage.Error);
                    this.SetFocusOnDestLibrary = true;

                    return;
                }

                // Adding two extra columns at the time of import library
                DatabaseHelper.AddMissingColumnsIfNotPresent(this._destinationLibrary);

                // if import library not is not selected from view then showing message for it
                if (this._importLibraries.Length == 0)
                {
                    this.IsWaitCursor = false;
                    this.ShowMesage(AppErrorStrings.Error_FirstLibraryRequired, MessageBoxImage.Information);
                    this.SetFocusOnImportLibrary = true;

                    return;
                }

                // Import Started here
                var importedErrorMessage = string.Empty;                
                // The handler is attached only for the length of this import and removed after the
                // loop, so progress events raised at other times do not touch the indicator.
                ProcessOnReading += this.ProgressOnImport;
                // The indicator starts collapsed so the first progress event makes and shows its
                // hosting window.
                this._indicator = new ProgressIndicator { Maximum = 0, Minimum = 0, Visibility = Visibility.Collapsed };
                var file = 0;
                var numImport = new ProgressBarEvents
                {
                    Action = ImportAction.Import,
                    MaximumEntries = this._importLibraries.Length
                };

                var importExport = new ImportExport();
                importExport.ProgressIndicatorControl = this._indicator;
                int duplicated = 0;
                LibrarySearchDB libraryDB = new LibrarySearchDB(this._destinationLibrary);
                foreach (string importLibrary in this._importLibraries)
                {                    
                    // Empty entries are skipped and not counted, so the file counter can end lower
                    // than MaximumEntries.
                    if (!string.IsNullOrEmpty(importLibrary))
                    {
                        // A zero count is sent before each file so that the first event makes the
                        // progress window, and the status shows "0 of N" while the file is read.
                        numImport.Entry = 0;
                        this.ProcessOnReading.Invoke(this, numImport);
                        importExport.ImportFile(libraryDB, importLibrary, ref duplicated);
                        // This is overwritten on every file, so only the error from the last file
                        // imported is shown afterwards.
                        importedErrorMessage = importExport.ErrorMessage;
                        file++;
                        numImport.Entry = file;
                        this.ProcessOnReading.Invoke(this, numImport);
                    }
                }

                // If an exception is thrown during the loop, these lines are skipped and the
                // catch block closes the progress window and detaches the handler instead.
                if (this._progressIndicatorWindow != null)
                {
                    _progressIndicatorWindow.Close();
                    this._indicator.Visibility = Visibility.Collapsed;
                }

                ProcessOnReading -= this.ProgressOnImport;
                // The duplicate count is shared by reference across all files, so one notice
                // covers the whole batch.
                if(duplicated > 0)
                {
                    _dialogService.ShowMessageBox(this, Resources.ImportInfo_SpectrasWithSameCompound, "mzVault", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None);
                }
                if (!string.IsNullOrEmpty(importedErrorMessage))
                {
                    _dialogService.ShowMessageBox(this, importedErrorMessage, "mzVault", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None);
                }
                // Set only on success; the catch block clears it, so callers can read an empty
                // value as a failed import.
                this.ImportedLibrary = this._destinationLibrary;
                this.IsWaitCursor = false;
                this.DialogResult = true;
                this.IsImportCompleted = true;
                this.CloseTrigger = true;               
            }
            catch (Exception exception)
            {
                if (this._progressIndicatorWindow != null)
                {
                    _progressIndicatorWindow.Close();
                    this._progressIndicatorWindow = null;
                    this._indicator.Visibility = Visibility.Collapsed;
                }

                ProcessOnReading -= this.ProgressOnImport;
                this.ImportedLibrary = string.Empty;
                this.IsWaitCursor = false;
                this.ShowMesage(exception.ToString(), MessageBoxImage.Error);
                return;
            }
            finally
            {
                this.IsWaitCursor = false;
            }
        }

        /// <summary>
        /// Fires when the progress indicator window "needs" to update because any local progress event
        /// </summary>
        /// <param name="sender">sender object.</param>
        /// <param name="progressEvent">delegate raised by library search.</param>
        private void ProgressOnImport(object sender, ProgressBarEvents progressEvent)
        {
            // Any state other than Visible, including Hidden, makes a new window, so the indicator
            // must be collapsed again after its window is closed.
            if (this._indicator.Visibility != Visibility.Visible)
            {
                this._progressIndicatorWindow = new Window
                {
                    Title = Resources.ProgressIndicator,
                    Topmost = true,
                    WindowState = WindowState.Normal,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    ShowInTaskbar = false,
                    ResizeMode = ResizeMode.NoResize,
                    WindowStyle = WindowStyle.None,
                    Content = this._indicator,
                    Width = 350,
                    Height = 100,
                };
                this._indicator.Visibility = Visibility.Visible;
                // Show is used rather than ShowDialog so the import loop on the same thread can go
                // on while the window is open.
                this._progressIndicatorWindow.Show();
            }
            
            // Maximum is set on every event because each event carries its own total.
            this._indicator.Maximum = progressEvent.MaximumEntries;
            switch (progressEvent.Action)
            {
                case ImportAction.Validate:
                    this._indicator.Process(string.Format(Resources.ValidateEntries, progressEvent.Entry, progressEvent.MaximumEntries), progressEvent.Entry);
                    break;
                case ImportAction.Read:
                    this._indicator.Process(string.Format(Resources.ReadEntries, progressEvent.Entry, progressEvent.MaximumEntries), progressEvent.Entry);
                    break;
                case ImportAction.Import:
                    this._indicator.Process(string.Format(Resources.ImportEntries, progressEvent.Entry, progressEvent.MaximumEntries), progressEvent.Entry);
                    break;
            }
        }
    }
}

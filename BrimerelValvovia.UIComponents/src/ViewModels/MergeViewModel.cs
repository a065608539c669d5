/*
 * Runs a modal dialog that merges two library database files into a destination database. The
 * three selection commands open a file dialog through the injected dialog service and store the
 * chosen path in FirstLibrary, SecondLibrary or DestinationLibrary. The merge command trims and
 * checks the destination first, creating it if it is missing, then checks each source. It updates
 * each file's columns before calling LibrarySearchDB.MergeDataBases. CheckFileExists and the merge
 * call leave error text in the shared _error field for HandleMergeCommand to show, and the focus
 * flags point the view at the field that failed.
 */
using System;
using System.IO;
using System.Globalization;
using System.ComponentModel;
using System.Windows;
using Prism.Commands;
using Prism.Mvvm;
using MvvmDialogs;
using MvvmDialogs.FrameworkDialogs.OpenFile;
using BrimerelValvovia.LibrarySearch;
using BrimerelValvovia.LibrarySearch.SearchAlgorithms;
using BrimerelValvovia.UIComponents.Classes;
using BrimerelValvovia.UIComponents.Properties;

namespace BrimerelValvovia.UIComponents.ViewModels
{
    /// <summary>
    /// Merge Dialog ViewModel class
    /// </summary>
    public class MergeViewModel : BindableBase, IModalDialogViewModel
    {
        #region Implement Modal Dialog

        /// <summary>
        /// Backing field for CloseTrigger. It becomes true after Close or after a successful merge.
        /// </summary>
        private bool _closeTrigger;
        /// <summary>
        /// Gets/Sets the local DialogService
        /// </summary>
        private MvvmDialogs.IDialogService _dialogService;

        /// <summary>
        /// Gets/Sets Boolean property for closing the search window
        /// </summary>
        public bool CloseTrigger
        {
            get
            {
                return this._closeTrigger;
            }
            set
            {
                // SetProperty raises PropertyChanged only when the value actually changes, so
                // setting true while it is already true raises nothing.
                this.SetProperty(ref this._closeTrigger, value);
            }
        }

        /// <summary>
        /// Gets/Sets the dialog result for ok button
        /// </summary>
        public bool? DialogResult { get; set; }

        /// <summary>
        /// IsWaitCursor is set true when a merge starts. Each early return clears it before showing
        /// its message, and the finally block clears it again.
        /// </summary>
        private bool _isWaitCursor;
        /// <summary>
        /// Gets/Sets IsWaitCursor property
        /// </summary>
        public bool IsWaitCursor
        {
            get
            {
                return this._isWaitCursor;
            }
            set
            {
                this.SetProperty(ref this._isWaitCursor, value);
            }
        }

        /// <summary>
        /// Gets/Sets MergedLibrary property
        /// </summary>
        public string MergedLibrary { get; set; }

        /// <summary>
        /// Gets/Sets IsMergeCompleted property
        /// </summary>
        public bool IsMergeCompleted { get; set; }

        /// <summary>
        /// Gets/Sets Password property
        /// </summary>
        public string Password { private get; set; }

        /// <summary>
        /// Gets/Sets FirstLibrarySelectionCommand 
        /// </summary>
        public DelegateCommand FirstLibrarySelectionCommand { get; set; }

	    /// <summary>
	    /// Gets/Sets SecondLibrarySelectionCommand
	    /// </summary>
	    public DelegateCommand SecondLibrarySelectionCommand { get; set; }

	    /// <summary>
	    /// Gets/Sets DestinationLibrarySelectionCommand
	    /// </summary>
	    public DelegateCommand DestinationLibrarySelectionCommand { get; set; }

	    /// <summary>
	    /// Gets/Sets MergeCommand
	    /// </summary>
	    public DelegateCommand MergeCommand { get; set; }

        /// <summary>
	    /// Gets/Sets CloseCommand
	    /// </summary>
	    public DelegateCommand CloseCommand { get; set; }

        #endregion

        #region Library details

        /// <summary>
        /// HandleMergeCommand writes the trimmed path straight into this field rather than through
        /// the property, so no change notification is raised for the trimmed text.
        /// </summary>
        private string _firstLibrary;

        /// <summary>
        /// Gets/Sets FirstLibrary
        /// </summary>
        public string FirstLibrary
        {
            get { return _firstLibrary; }
            set { this.SetProperty(ref this._firstLibrary, value); }
        }

        private string _secondLibrary;

        /// <summary>
        /// Gets/Sets SecondLibrary
        /// </summary>
        public string SecondLibrary
        {
            get { return _secondLibrary; }
            set { this.SetProperty(ref this._secondLibrary, value); }
        }

        private string _destinationLibrary;

        /// <summary>
        /// Gets/Sets DestinationLibrary
        /// </summary>
        public string DestinationLibrary
        {
            get { return _destinationLibrary; }
            set { this.SetProperty(ref this._destinationLibrary, value); }
        }

        private bool _setFocusOnFirstLibrary;
        /// <summary>
        /// Gets/Sets SetFocusOnFirstLibrary
        /// </summary>
        public bool SetFocusOnFirstLibrary
        {
            get { return this._setFocusOnFirstLibrary; }
            set { SetProperty(ref this._setFocusOnFirstLibrary, value); }
        }

        private bool _setFocusOnSecondLibrary;
        /// <summary>
        /// Gets/Sets SetFocusOnSecondLibrary
        /// </summary>
        public bool SetFocusOnSecondLibrary
        {
            get { return this._setFocusOnSecondLibrary; }
            set { SetProperty(ref this._setFocusOnSecondLibrary, value); }
        }

        private bool _setFocusOnDestLibrary;
        /// <summary>
        /// Gets/Sets SetFocusOnDestLibrary
        /// </summary>
        public bool SetFocusOnDestLibrary
        {
            get { return this._setFocusOnDestLibrary; }
            set { SetProperty(ref this._setFocusOnDestLibrary, value); }
        }

        /// <summary>
        /// Shared result slot. CheckFileExists stores a validation message here. HandleMergeCommand
        /// later overwrites it with the text returned by MergeDataBases, where an empty value means
        /// success.
        /// </summary>
        private string _error = string.Empty;
        #endregion


        /// <summary>
        /// Constructor for the ViewModel class
        /// </summary>
        public MergeViewModel(MvvmDialogs.IDialogService dialogService)
        {
            // The paths start as empty strings so that the Trim calls in HandleMergeCommand have a
            // non-null value until the view sets them.
            _firstLibrary = string.Empty;
            _secondLibrary = string.Empty;
            _destinationLibrary = string.Empty;
            IsMergeCompleted = false;

            FirstLibrarySelectionCommand = new DelegateCommand(HandleFirstLibrarySelectionCommand);
	        SecondLibrarySelectionCommand = new DelegateCommand(HandleSecondLibrarySelectionCommand);
	        DestinationLibrarySelectionCommand = new DelegateCommand(HandleDestinationLibrarySelectionCommand);
            MergeCommand = new DelegateCommand(HandleMergeCommand);
            CloseCommand = new DelegateCommand(HandleCloseCommand);

            // The service shows both the file dialogs and the message boxes, with this view model
            // passed as the owner.
            this._dialogService = dialogService;
        }

        /// <summary>
        /// Create new library
        /// </summary>
        /// <param name="fileName">DB file name to be created</param>
        private static void CreateNewLibrary(string fileName)
        {
            // Exceptions are not caught here. CheckFileExists maps the directory, unsupported-path
            // and access exceptions that come out of this construction and search to error text.
            SpectralLibrary library = new SpectralLibrary(fileName);
            library.LibrarySearchObject.GetSearchParameters().ReadSpectrum = false;
            library.DoSearch(SearchKey.Curate, String.Empty);
            // This will create the database if it doesn't yet exist.
            library.LibrarySearchObject.ClearResults();
        }

        /// <summary>
        /// Open library selection dialog box. 
        /// </summary>
        /// <returns>Selected library file name</returns>
        private string OpenLibrary(string initialDirectory, bool checkDatabase, bool checkFileExists)
        {
            // Only the .db filter is offered and only one file can be picked. The destination
            // picker passes checkFileExists false so that a new file name can be typed.
            OpenFileDialogSettings settings = new OpenFileDialogSettings
            {
                CheckFileExists = checkFileExists,
                Multiselect = false,
                Filter = "Database file (*.db)|*.db"
            };

            // The current field value, which may be a full file path, becomes the starting
            // location when it is not empty.
            if (!String.IsNullOrEmpty(initialDirectory))
            {
                settings.InitialDirectory = initialDirectory;
            }

            // Only an explicit confirm gives true. Cancel, false or null fall through and return
            // the previous value, so the field is left unchanged.
            bool? result = this._dialogService.ShowOpenFileDialog(this, settings);

            if (result == true)
            {
                // Check if selected Library is read only or not.
                if (checkDatabase)
                {
                    // The chosen file is opened here only to read its ReadOnly flag.
                    LibrarySearchDB db = new LibrarySearchDB(settings.FileName);
                    if (db.ReadOnly)
                    {
                        // The read-only database is rejected unless the static DatabaseSecurity
                        // flags show password protection and no lock. For example, ReadOnly true,
                        // IsPasswordProtected true and IsDBLocked false accepts the file. These
                        // flags belong to DatabaseSecurity, not to db.
                        if (DatabaseSecurity.IsPasswordProtected == false || DatabaseSecurity.IsDBLocked == true)
                        {
                            MessageBox.Show("The selected database doesn't allow modifications, please select another database.");
                            // Returning the old value means a rejected pick keeps the previously
                            // chosen path.
                            return initialDirectory;
                        }
                    }
                }

                return settings.FileName;
            }

            return initialDirectory;
        }

        /// <summary>
        /// Show message box.
        /// </summary>
        /// <param name="message">Message</param>
        /// <param name="image">Image</param>
        private void ShowMesage(string message, MessageBoxImage image)
        {
            // Every message uses Resources.Title and a single OK button. The read-only warning in
            // OpenLibrary is the only message that does not go through here.
            this._dialogService.ShowMessageBox(
                this,
                message,
                Resources.Title,
                MessageBoxButton.OK,
                image);
        }

        /// <summary>
        /// Check whether db file exists and any errors while using the db
        /// </summary>
        /// <param name="fileName">DB file name</param>
        /// <param name="canCreateFile">Whether can create file if it doesn't exist</param>
        /// <param name="skipConversion">Skip version convertion</param>
        /// <returns></returns>
        private bool CheckFileExists(string fileName, bool canCreateFile, bool skipConversion = false)
        {
            // A null or empty name skips all checks and returns true. HandleMergeCommand only
            // calls this after rejecting empty trimmed paths.
            if (!String.IsNullOrEmpty(fileName))
            {
                // Check whether file exists.
                if (File.Exists(fileName))
                {
                    // Check whether it is a library file.
                    if (String.Compare(".db", Path.GetExtension(fileName), true, CultureInfo.CurrentCulture) != 0)
                    {
                        // The extension check ignores case, so "lib.DB" passes and "lib.txt"
                        // fails.
                        _error = AppErrorStrings.Error_FileShouldBeALibrary;
                        return false;
                    }

                    // Check whether loaded db compatible.
                    bool dbChanged, conversionFailed;
                    // A false return from ConvertLibrary is treated as an incompatible version.
                    // The dbChanged and conversionFailed outputs are not used. The sources pass
                    // skipConversion true and the destination passes false.
                    if (!DatabaseHelper.ConvertLibrary(fileName, out dbChanged, out conversionFailed, skipConversion))
                    {
                        _error = AppErrorStrings.Error_InCompatibleLibraryVersion;
                        return false;
                    }
                }
                else
                {
                    // Check whether can create file on non-existance
                    if (canCreateFile)
                    {
                        // The appended extension changes only the local copy of the name.
                        // HandleMergeCommand has already added ".db" to its own path before
                        // calling.
                        if (String.IsNullOrEmpty(Path.GetExtension(fileName)))
                        {
                            fileName += ".db";
                        }

                        // Only these three exception types become error text. Any other exception
                        // from creating the library goes up to the catch in HandleMergeCommand,
                        // which shows the full exception.
                        try
                        {
                            CreateNewLibrary(fileName);
                        }
                        catch (DirectoryNotFoundException ex)
                        {
                            // Error_Exception is filled with the exception message and a hint
                            // string about the path or about access.
                            _error = String.Format(AppErrorStrings.Error_Exception, ex.Message, AppErrorStrings.Error_InvalidFilePath);
                            return false;
                        }
                        catch (NotSupportedException ex)
                        {
                            _error = String.Format(AppErrorStrings.Error_Exception, ex.Message, AppErrorStrings.Error_InvalidFilePath);
                            return false;
                        }
                        catch (UnauthorizedAccessException ex)
                        {
                            _error = String.Format(AppErrorStrings.Error_Exception, ex.Message, AppErrorStrings.Error_AccessException);
                            return false;
                        }
                    }
                    else
                    {
                        // A missing file is an error only when creating it is not allowed, which
                        // is the case for both source libraries.
                        _error = AppErrorStrings.Error_FileNotExist;
                        return false;
                    }
                }
            }

            // True covers three cases: an empty name, an existing compatible .db file, or a
            // library that was just created.
            return true;
        }

        #region DelegateCommand event methods
        /// <summary>
        /// Open library selection dialog and handle the result.
        /// </summary>
        private void HandleFirstLibrarySelectionCommand()
        {
            try
            {
                // The source must be an existing file that passes the read-only check. The current
                // value seeds the dialog's starting location.
                FirstLibrary = OpenLibrary(FirstLibrary, true, true);
            }
            catch (Exception exception)
            {
                // Any failure, including one from opening the selected database, is shown as the
                // full exception text.
                ShowMesage(exception.ToString(), MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Open library selection dialog and handle the result.
        /// </summary>
        private void HandleSecondLibrarySelectionCommand()
        {
            try
            {
                SecondLibrary = OpenLibrary(SecondLibrary, true, true);
            }
            catch (Exception exception)
            {
                ShowMesage(exception.ToString(), MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Open library selection dialog and handle the result.
        /// </summary>
        private void HandleDestinationLibrarySelectionCommand()
        {
            try
            {
                // The destination may be a file that does not exist yet, because checkFileExists
                // is false here.
                DestinationLibrary = OpenLibrary(DestinationLibrary, true, false);
            }
            catch (Exception exception)
            {
                ShowMesage(exception.ToString(), MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Method to handle the close command click event
        /// </summary>
        private void HandleCloseCommand()
        {
            // Close only raises CloseTrigger. DialogResult keeps whatever value it already had.
            CloseTrigger = true;
        }

        /// <summary>
        /// Method to handle the merge command click event
        /// </summary>
        private void HandleMergeCommand()
        {
            try
            {
                // The wait cursor is cleared before each message below, so it does not stay busy
                // while a message box is open.
                IsWaitCursor = true;

                // Check destination library.
                _destinationLibrary = _destinationLibrary.Trim();
                // A blank destination stops the merge with an information message and moves focus
                // to the destination field.
                if (string.IsNullOrEmpty(_destinationLibrary))
                {
                    IsWaitCursor = false;
                    ShowMesage(AppErrorStrings.Error_DestLibraryRequired, MessageBoxImage.Information);
                    SetFocusOnDestLibrary = true;
                    return;
                }

                // if the file exists, tRying to create library but will show message to select Library. This check for add extension.
                if (String.IsNullOrEmpty(Path.GetExtension(_destinationLibrary)))
                {
                    // For example, "merged" becomes "merged.db" here, so the file that gets
                    // created and the merge target have the same name.
                    _destinationLibrary += ".db";
                }

                // The destination is checked, and possibly created and updated, before either
                // source is looked at. A destination can therefore be created even when a later
                // source check stops the merge.
                if (!CheckFileExists(_destinationLibrary, true))
                {
                    IsWaitCursor = false;
                    // _error is used as a format string here, with the destination label as its
                    // argument.
                    ShowMesage(string.Format(_error, Resources.Merge_DestLibrary_ALabel), MessageBoxImage.Error);
                    SetFocusOnDestLibrary = true;
                    return;
                }

                //making the database version upto date
                DatabaseHelper.AddMissingColumnsIfNotPresent(_destinationLibrary);

                // Check first library.
                _firstLibrary = _firstLibrary.Trim();
                // The first source is checked only after the destination has passed.
                if (string.IsNullOrEmpty(_firstLibrary))
                {
                    IsWaitCursor = false;
                    ShowMesage(AppErrorStrings.Error_FirstLibraryRequired, MessageBoxImage.Information);
                    SetFocusOnFirstLibrary = true;
                    return;
                }

                // Sources must already exist and skip version conversion, because they pass
                // canCreateFile false and skipConversion true.
                if (CheckFileExists(_firstLibrary, false, true))
                {
                    // The comparison is a case-insensitive string compare, so "A.db" and "a.DB"
                    // count as the same file. Two different spellings of one path do not match.
                    if (String.Compare(_firstLibrary, _destinationLibrary, true, CultureInfo.CurrentCulture) == 0)
                    {
                        IsWaitCursor = false;
                        ShowMesage(AppErrorStrings.Error_SourceandDestCannotbeSame, MessageBoxImage.Error);
                        SetFocusOnFirstLibrary = true;
                        return;
                    }

                    //making the database version upto date
                    DatabaseHelper.AddMissingColumnsIfNotPresent(_firstLibrary);
                }
                else
                {
                    // No message is shown on this path. The reason CheckFileExists stored in
                    // _error is not displayed, and only the focus moves.
                    IsWaitCursor = false;
                    SetFocusOnFirstLibrary = true;
                    return;
                }

                _secondLibrary = _secondLibrary.Trim();
                // The second source goes through the same checks as the first. The two sources are
                // never compared with each other.
                if (string.IsNullOrEmpty(_secondLibrary))
                {
                    IsWaitCursor = false;
                    ShowMesage(AppErrorStrings.Error_SecondLibraryRequired, MessageBoxImage.Information);
                    SetFocusOnSecondLibrary = true;
                    return;
                }

                // The same existence and conversion rules apply as for the first source.
                if (CheckFileExists(_secondLibrary, false, true))
                {
                    // The second source is compared only against the destination, with the same
                    // case-insensitive compare.
                    if (String.Compare(_secondLibrary, _destinationLibrary, true, CultureInfo.CurrentCulture) == 0)
                    {
                        IsWaitCursor = false;
                        ShowMesage(AppErrorStrings.Error_SourceandDestCannotbeSame, MessageBoxImage.Error);
                        SetFocusOnSecondLibrary = true;
                        return;
                    }

                    //making the database version upto date
                    DatabaseHelper.AddMissingColumnsIfNotPresent(_secondLibrary);
                }
                else
                {
                    // As with the first source, a failed check only moves the focus and shows no
                    // message.
                    IsWaitCursor = false;
                    SetFocusOnSecondLibrary = true;
                    return;
                }

                // Merge both Databases.
                LibrarySearchDB DB = new LibrarySearchDB();
                // MergeDataBases returns error text, which replaces any earlier validation
                // message. Null or empty means the merge succeeded.
                _error = DB.MergeDataBases(this._firstLibrary, this._secondLibrary, this._destinationLibrary);

                // Check For Errors.
                if (string.IsNullOrEmpty(_error))
                {
                    // Success
                    MergedLibrary = this._destinationLibrary;
                    // The cursor is cleared before the success message so it does not stay busy
                    // while the box is open.
                    IsWaitCursor = false;
                    ShowMesage(Resources.SuccessfullyMerged, MessageBoxImage.Information);

                    // DialogResult and IsMergeCompleted are set before CloseTrigger, so both are
                    // already in place when the close is raised.
                    DialogResult = true;
                    IsMergeCompleted = true;
                    CloseTrigger = true;
                }
                else
                {
                    // Failure
                    MergedLibrary = string.Empty;
                    // On failure the dialog stays open and MergedLibrary is cleared, so the user
                    // can change the paths and try again.
                    IsWaitCursor = false;
                    ShowMesage(_error, MessageBoxImage.Error);
                }
            }
            catch (Exception exception)
            {
                // This catches anything not handled above, such as failures from
                // AddMissingColumnsIfNotPresent, MergeDataBases or creating the library, and shows
                // the full exception text.
                ShowMesage(exception.ToString(), MessageBoxImage.Error);
            }
            finally
            {
                // The finally block makes sure the cursor is reset even when an exception ends the
                // merge.
                IsWaitCursor = false;
            }
        }
        #endregion
    }
}

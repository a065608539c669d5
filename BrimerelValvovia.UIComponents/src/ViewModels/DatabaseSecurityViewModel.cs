/*
 * Drives the dialogs that set, change or clear a spectral library's password, then applies the
 * result to the library file. RestrictAccess (new protection) or ManageAccess (change or clear)
 * opens a password window bound to this object. ApplyPassword checks that entry and either
 * finishes at once or opens a second window, where ConfirmPassword checks that the two entries
 * match. Success is recorded in isConfirmed and the two password properties, and nothing is
 * written until a DatabaseSecuritySaveEvent arrives; SaveDBSecurity then updates the access
 * settings in the cached temporary copy and copies it over the selected library. The cancel
 * commands clear isConfirmed, so a later save does nothing.
 */
using MvvmDialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using BrimerelValvovia.UIComponents.Classes;
using BrimerelValvovia.UIComponents.Constants;
using BrimerelValvovia.UIComponents.Events;
using BrimerelValvovia.UIComponents.Properties;
using BrimerelValvovia.UIComponents.Views;

namespace BrimerelValvovia.UIComponents.ViewModels
{
    /// <summary>
    /// The view model for setting, changing and clearing the password protection of a spectral library.
    /// </summary>
    public class DatabaseSecurityViewModel : BindableBase
    {
        private IDialogService dialogService;
        private string libraryPassword1;
        private string libraryPassword2;
        private IEventAggregator eventAggregator;
        private bool closeTrigger;
        /// <summary>
        /// The first password window, created anew by RestrictAccess or ManageAccess; ApplyPassword
        /// and ConfirmPassword read its password box, so it stays open until the entry is confirmed
        /// or cancelled.
        /// </summary>
        private DBPassword dbPassword;
        /// <summary>
        /// The confirmation window opened by ApplyPassword on top of the first one; only
        /// ConfirmPassword, ValidatePassword and the confirm cancel handler use it.
        /// </summary>
        private DBPassword dbConfirmPassword;
        private string passwordErrorMsg;
        private bool isRestrictAccessVisible;
        /// <summary>
        /// Chooses the validation rules in ApplyPassword: true after RestrictAccess, where a
        /// password is required, and false after ManageAccess, where a blank entry means clearing
        /// the password.
        /// </summary>
        private bool isRestrictPasswordClicked;
        /// <summary>
        /// Set when a password change has been accepted and cleared by either cancel command;
        /// SaveDBSecurity writes nothing unless it is true.
        /// </summary>
        public bool isConfirmed;
        /// <summary>
        /// Backing field of IsPartialEdits; SaveDBSecurity passes it to SetUserAccess when
        /// protecting the library.
        /// </summary>
        private bool isPartialEditable;

        public DelegateCommand RestrictAccessCommand { get; set; }

        public DelegateCommand ApplyPasswordCommand { get; set; }

        public DelegateCommand ConfirmPasswordCommand { get; set; }

        public DelegateCommand CloseApplyCommand { get; set; }

        public DelegateCommand CloseConfirmCommand { get; set; }

        public DelegateCommand ManageAccessCommand { get; set; }

        /// <summary>
        /// Reset to false whenever a dialog is opened or an entry is rejected, and set to true only
        /// by the first window's cancel command.
        /// </summary>
        public bool CloseTrigger
        {
            get { return closeTrigger; }
            set { SetProperty(ref closeTrigger, value); }
        }

        public bool IsPartialEdits
        {
            get { return isPartialEditable; }
            set { SetProperty(ref isPartialEditable, value); }
        }

        private string selectedLibrary = DatabaseSecurity.DatabaseSelected;

        /// <summary>
        /// Path of the library file that SaveDBSecurity overwrites; it is emptied after a save, so
        /// the same view model cannot write again.
        /// </summary>
        public string SelectedLibrary
        {
            get { return selectedLibrary; }
            set
            {
                selectedLibrary = value;
                OnPropertyChanged("SelectedLibrary");
            }
        }

        /// <summary>
        /// True when the library is not yet password protected; refreshed whenever a
        /// DataBaseSecurityEvent is published.
        /// </summary>
        public bool IsRestrictAccessVisible
        {
            get { return isRestrictAccessVisible; }
            set
            {
                isRestrictAccessVisible = value;
                OnPropertyChanged("IsRestrictAccessVisible");
            }
        }

        public string PasswordErrorMsg
        {
            get
            { return passwordErrorMsg; }
            set
            {
                passwordErrorMsg = value;
                OnPropertyChanged("PasswordErrorMsg");
            }
        }

        public string LibraryPassword1
        {
            get { return libraryPassword1; }
            set
            {
                libraryPassword1 = value;
                OnPropertyChanged("LibraryPassword1");
            }
        }

        public string LibraryPassword2
        {
            get { return libraryPassword2; }
            set
            {
                libraryPassword2 = value;
                OnPropertyChanged("LibraryPassword2");
            }
        }

        public IEventAggregator GetEventAggregator
        {
            get
            { return eventAggregator; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dialogService">Reference to the dialog service</param>
        public DatabaseSecurityViewModel(IDialogService dialogService)
        {
            this.dialogService = dialogService;
            SelectedLibrary = DatabaseSecurity.DatabaseSelected;
            RestrictAccessCommand = new DelegateCommand(RestrictAccess);
            ApplyPasswordCommand = new DelegateCommand(ApplyPassword);
            ConfirmPasswordCommand = new DelegateCommand(ConfirmPassword);
            ManageAccessCommand = new DelegateCommand(ManageAccess);
            CloseApplyCommand = new DelegateCommand(HandleApplyCloseCommand);
            CloseConfirmCommand = new DelegateCommand(HandleConfirmCloseCommand);
            // The event aggregator comes from the global service locator; when none is available,
            // the view model never reacts to security changes or save requests.
            eventAggregator = CommonServiceLocator.ServiceLocator.Current.GetInstance<IEventAggregator>();
            if (eventAggregator != null)
            {
                eventAggregator.GetEvent<DataBaseSecurityEvent>().Subscribe(OnDataBaseSecurityModification);
                eventAggregator.GetEvent<DatabaseSecuritySaveEvent>().Subscribe(SaveDBSecurity);
            }
            IsRestrictAccessVisible = !DatabaseSecurity.IsPasswordProtected;
        }

        /// <summary>
        /// Ignores the event payload and rereads the static protection flag.
        /// </summary>
        private void OnDataBaseSecurityModification(DatabaseSecurity dbSecurity)
        {
            IsRestrictAccessVisible = !DatabaseSecurity.IsPasswordProtected;
        }

        /// <summary>
        /// Begins protecting an unprotected library, with the partial-edit option taken from the
        /// current static setting; ShowDialog blocks until the window is closed by ApplyPassword,
        /// ConfirmPassword or cancel.
        /// </summary>
        private void RestrictAccess()
        {
            try
            {
                isRestrictPasswordClicked = true;
                dbPassword = new DBPassword();
                dbPassword.DataContext = this;
                IsPartialEdits = DatabaseSecurity.IsPartialEdit;
                CloseTrigger = false;
                dbPassword.PasswordTxt.Focusable = true;
                dbPassword.PasswordTxt.Focus();
                dbPassword.ShowDialog();
            }
            catch (Exception ex)
            {
                ShowMessage(ex.ToString(), MessageBoxImage.Error);
            }
        }

        private void ApplyPassword()
        {
            try
            {
                // The password box contents are read directly here rather than through the bound
                // property.
                LibraryPassword1 = dbPassword.PasswordTxt.Password;
                // For a new protection, a blank or shorter-than-five-character entry is rejected
                // and the window stays open; for example "abc" shows the minimum-length message,
                // while "abcde" falls through to the confirmation window.
                if (isRestrictPasswordClicked)
                {
                    if (string.IsNullOrWhiteSpace(LibraryPassword1))
                    {
                        dbPassword.PasswordErrorLbl.Content = Resources.PasswordEmptyValidationMsg;
                        CloseTrigger = false;
                        return;
                    }
                    else if (LibraryPassword1.Length < 5)
                    {
                        dbPassword.PasswordErrorLbl.Content = Resources.PasswordMinLengthValidationMsg;
                        CloseTrigger = false;
                        return;
                    }
                }
                else
                {
                    // In change mode a non-blank entry still needs five characters; re-entering
                    // the current stored password is accepted at once without confirmation, and a
                    // blank entry asks whether to remove the password.
                    if (!string.IsNullOrWhiteSpace(LibraryPassword1) && LibraryPassword1.Length < 5)
                    {
                        dbPassword.PasswordErrorLbl.Content = Resources.PasswordMinLengthValidationMsg;
                        CloseTrigger = false;
                        return;
                    }
                    else if (!string.IsNullOrWhiteSpace(LibraryPassword1) && LibraryPassword1 == DatabaseSecurity.Decrypt(DatabaseSecurity.Password, "<encryption-key>"))
                    {
                        // Reusing the current password counts as confirmed, so a save rewrites the
                        // protection with the same password and the current IsPartialEdits value.
                        isConfirmed = true;
                        LibraryPassword2 = LibraryPassword1;
                        dbPassword.Close();
                        dbPassword.PasswordErrorLbl.Content = string.Empty;
                        return;
                    }
                    else if (string.IsNullOrWhiteSpace(LibraryPassword1))
                    {
                        // Answering No leaves the window open with isConfirmed unchanged; Yes
                        // records an empty confirmed password, which SaveDBSecurity treats as
                        // removing protection.
                        if (MessageBox.Show(Resources.PasswordClearConfirmMsg, "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        { isConfirmed = true; LibraryPassword2 = string.Empty; dbPassword.Close(); }
                        else
                            CloseTrigger = false;
                        dbPassword.PasswordErrorLbl.Content = string.Empty;
                        return;
                    }
                }
                // Any other accepted entry, meaning a new password of at least five characters in
                // either mode, needs a second entry; the confirmation window reuses the DBPassword
                // view with its title, label and button commands replaced so that OK and Cancel
                // reach the confirm handlers.
                dbConfirmPassword = new DBPassword();
                dbConfirmPassword.Title = Resources.ConfirmPasswordTitle;
                dbConfirmPassword.PasswordLabel.Content = "Confirm Password:";
                ((Button)dbConfirmPassword.FindName("CancelButton")).Command = CloseConfirmCommand;
                ((Button)dbConfirmPassword.FindName("OkBtn")).Command = ConfirmPasswordCommand;
                dbConfirmPassword.PasswordMinLengthLbl.Content = "";
                dbConfirmPassword.DataContext = this;
                CloseTrigger = false;
                dbConfirmPassword.PasswordTxt.Focusable = true;
                dbConfirmPassword.PasswordTxt.Focus();
                dbConfirmPassword.ShowDialog();
            }
            catch (Exception ex)
            {
                ShowMessage(ex.ToString(), MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Rereads both windows' password boxes, so the first entry is compared as it currently
        /// stands; on success both windows close, while a mismatch keeps the confirmation window
        /// open with an error.
        /// </summary>
        private void ConfirmPassword()
        {
            try
            {
                LibraryPassword1 = dbPassword.PasswordTxt.Password;
                LibraryPassword2 = dbConfirmPassword.PasswordTxt.Password;
                isConfirmed = ValidatePassword();
                if (!isConfirmed)
                {
                    CloseTrigger = false;
                    return;
                }
                dbPassword.Close();
                dbConfirmPassword.Close();
            }
            catch (Exception ex)
            {
                ShowMessage(ex.ToString(), MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Handles DatabaseSecuritySaveEvent; it acts only when the parameter is 1, a change has
        /// been confirmed and a library is still selected.
        /// </summary>
        public void SaveDBSecurity(int parameter)
        {
            if (isConfirmed && parameter == 1 && !string.IsNullOrWhiteSpace(SelectedLibrary))
            {
                eventAggregator = CommonServiceLocator.ServiceLocator.Current.GetInstance<IEventAggregator>();
                if (eventAggregator != null)
                {
                    // Unsubscribing first means this instance applies at most one save, and the
                    // later SelectedLibrary reset also blocks a direct second call.
                    eventAggregator.GetEvent<DatabaseSecuritySaveEvent>().Unsubscribe(SaveDBSecurity);
                }
                // Access settings are written into the cached temporary library file, not into the
                // selected file itself.
                LibrarySearch.SpectralLibrary sl = new LibrarySearch.SpectralLibrary(ApplicationCache.TempFile);
                // Both entries blank means removal: the stored password is cleared, the library is
                // unlocked and partial editing is turned off.
                if (string.IsNullOrWhiteSpace(LibraryPassword1) && string.IsNullOrWhiteSpace(LibraryPassword2))
                {
                    DatabaseSecurity.Password = string.Empty;
                    sl.SetUserAccess(string.Empty, false, false);
                    DatabaseSecurity.IsPasswordProtected = false;
                    DatabaseSecurity.IsDBLocked = false;
                    DatabaseSecurity.ReadOnly = sl.GetDatabaseReadOnly();

                }
                else
                {
                    // The confirmed second entry is encrypted and stored both statically and in
                    // the library; the partial-edit and read-only states are then read back from
                    // the library rather than taken from input.
                    DatabaseSecurity.Password = DatabaseSecurity.Encrypt(LibraryPassword2, "<encryption-key>");
                    sl.SetUserAccess(DatabaseSecurity.Password, true, isPartialEditable);
                    DatabaseSecurity.IsPasswordProtected = true;
                    DatabaseSecurity.IsDBLocked = true;
                    DatabaseSecurity.IsPartialEdit = sl.GetIsPartialEditable();
                    DatabaseSecurity.ReadOnly = sl.GetDatabaseReadOnly();
                }
                // The updated temporary copy overwrites the selected library file.
                File.Copy(ApplicationCache.TempFile, SelectedLibrary, true);
                SelectedLibrary = string.Empty;
            }
        }

        /// <summary>
        /// Passes when both entries are blank, or when they are equal and at least five characters
        /// long; for example "abcde"/"abcde" passes, while "abcde"/"abcdf" and "abcd"/"abcd" fail
        /// and put an error on the confirmation window.
        /// </summary>
        private bool ValidatePassword()
        {
            bool isPasswordConfirmed = (((string.IsNullOrWhiteSpace(LibraryPassword1)) && (string.IsNullOrWhiteSpace(LibraryPassword2)))
                                        || (
                                            LibraryPassword1 == LibraryPassword2
                                            && LibraryPassword1.Length >= 5
                                            && !(LibraryPassword2.Length < 5)
                                           )
                                        );
            if (!isPasswordConfirmed)
            {
                dbConfirmPassword.PasswordErrorLbl.Content = Resources.PasswordConfirmValidationMsg;
            }
            return isPasswordConfirmed;
        }

        /// <summary>
        /// Opens the change window prefilled with the decrypted stored password, or left empty when
        /// none is stored, and with the partial-edit checkbox set from the flag read from the
        /// cached temporary library file.
        /// </summary>
        private void ManageAccess()
        {
            try
            {
                isRestrictPasswordClicked = false;
                dbPassword = new DBPassword();
                dbPassword.Title = Resources.PasswordChangeHeader;
                dbPassword.DataContext = this;
                CloseTrigger = false;
                dbPassword.PasswordTxt.Password = string.IsNullOrWhiteSpace(DatabaseSecurity.Password) ? string.Empty : DatabaseSecurity.Decrypt(DatabaseSecurity.Password, "<encryption-key>");
                LibrarySearch.SpectralLibrary sp = new LibrarySearch.SpectralLibrary(ApplicationCache.TempFile);
                IsPartialEdits = sp.GetIsPartialEditable();
                dbPassword.CheckBoxRTEditable.IsChecked = IsPartialEdits;
                dbPassword.ShowDialog();
            }
            catch (Exception ex)
            {
                ShowMessage(ex.ToString(), MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Every command handler sends caught exceptions here, and the full exception text is shown
        /// as an error box owned by this view model.
        /// </summary>
        private void ShowMessage(string message, MessageBoxImage image)
        {
            dialogService.ShowMessageBox(this, message, string.Empty, MessageBoxButton.OK, image, MessageBoxResult.None);
        }

        /// <summary>
        /// Cancelling the first window discards any accepted change.
        /// </summary>
        private void HandleApplyCloseCommand()
        {
            CloseTrigger = true;
            isConfirmed = false;
            dbPassword.Close();
        }

        /// <summary>
        /// Closes only the confirmation window and leaves the first window open for another entry.
        /// </summary>
        private void HandleConfirmCloseCommand()
        {
            isConfirmed = false;
            dbConfirmPassword.Close();
        }
    }
}

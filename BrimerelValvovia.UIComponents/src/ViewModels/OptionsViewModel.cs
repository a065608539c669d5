/*
 * Runs the Options dialog. At construction it decides whether the database security tab is shown.
 * Save, Cancel and Restore all are turned into events published through the Prism event aggregator
 * from the service locator, so the saving itself happens in the event subscribers. Save looks at
 * the selected tab of OptionsTabControl. On the "dbSecurity" tab it publishes a security save and
 * closes. On any other tab it publishes SaveOptionsEvent and closes only if the args object
 * reports IsSuccess after publishing.
 */
using MvvmDialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.ComponentModel;
using System.Windows.Controls;
using CommonServiceLocator;
using BrimerelValvovia.UIComponents.EventArguments;
using BrimerelValvovia.UIComponents.Events;
using BrimerelValvovia.UIComponents.Properties;
using System.Windows;
using BrimerelValvovia.UIComponents.Classes;

namespace BrimerelValvovia.UIComponents.ViewModels
{
    /// <summary>
    /// Class for the View Model of the Options dialog
    /// </summary>
    public class OptionsViewModel : BindableBase,IModalDialogViewModel
    {
        #region Private Variables
        private bool closeTrigger;
        private bool? dialogResult;
        private IDialogService dialogService;
        private bool isDbSecurityVisible;
        /// <summary>
        /// The view has to supply this tab control reference before Save runs. If it is null, Save
        /// throws and the exception is shown as a message.
        /// </summary>
        private TabControl optionsTabControl;
        #endregion
        
        #region Public Properties

        /// <summary>
        /// Gets or sets the OptionsTabControl
        /// </summary>
        public TabControl OptionsTabControl
        {
            get { return optionsTabControl; }
            set { this.optionsTabControl = value; }
        }

        /// <summary>
        /// Gets or sets IsDialogResult
        /// </summary>
        public bool? DialogResult
        {
            get { return this.dialogResult; }
            // DialogResult is a plain field that raises no change notification. Only CloseTrigger
            // notifies the view.
            set { this.dialogResult = value; }
        }

        /// <summary>
        /// Gets/Sets Boolean property for closing the search window
        /// </summary>
        public bool CloseTrigger
        {
            get
            {
                return this.closeTrigger;
            }
            set
            {
                this.SetProperty(ref this.closeTrigger, value);
            }
        }
        /// <summary>
        /// Gets or sets IsDbSecurityVisible
        /// </summary>
        public bool IsDbSecurityVisible
        {
            get { return isDbSecurityVisible; }
            set { this.SetProperty(ref this.isDbSecurityVisible, value); }
        }
        #endregion

        #region Commands
        public DelegateCommand SaveSearchSettingsCommand { get; set; }
        public DelegateCommand CancelSearchSettingsCommand { get; set; }
        public DelegateCommand RestoreAllSettingsCommand { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor for OptionsViewModel
        /// </summary>
        public OptionsViewModel(IDialogService dialogService)
        {
            this.dialogService = dialogService;
            // The security tab is shown only when the build tab is open, the database version is 5
            // or more, and the database is not read-only in either unprotected or locked form. For
            // example, read-only, password protected and not locked gives a visible tab.
            if (DatabaseSecurity.IsBuildTabOpen && DatabaseSecurity.DatabaseVersion >= 5)
            {
            if (DatabaseSecurity.ReadOnly && !DatabaseSecurity.IsPasswordProtected)
            {
                IsDbSecurityVisible = false;
            }
            else if (DatabaseSecurity.ReadOnly && DatabaseSecurity.IsPasswordProtected && DatabaseSecurity.IsDBLocked == true)
            {
                IsDbSecurityVisible = false;
            }
            else {
                    IsDbSecurityVisible = true;
                }
            }
            else {
                IsDbSecurityVisible = false;
            }

            SaveSearchSettingsCommand = new DelegateCommand(SaveSearchSettings);
            RestoreAllSettingsCommand = new DelegateCommand(this.RestoreAllSettings);
            CancelSearchSettingsCommand = new DelegateCommand(CancelOptions);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Messages are shown with the resource title and a single OK button through the injected
        /// dialog service.
        /// </summary>
        private void ShowMesage(string message, MessageBoxImage image)
        {

            dialogService.ShowMessageBox(
                this,
                message,
                Properties.Resources.Title,
                MessageBoxButton.OK,
                image);

        }

        /// <summary>
        /// Handler for CancelCommand
        /// </summary>
        private void CancelOptions()
        {
            // Cancel publishes no event. It sets the same DialogResult as a successful save and
            // then closes.
            this.DialogResult = true;
            this.CloseTrigger = true;
        }

        /// <summary>
        /// Handler for SaveSearchSettingsCommand
        /// </summary>
        private void SaveSearchSettings()
        {
            try
            {
                // If the aggregator resolves to null, nothing is published and the dialog stays
                // open.
                IEventAggregator ea = ServiceLocator.Current.GetInstance<IEventAggregator>();
                if (ea != null)
                {
                    TabItem tabItemDbSecurity = OptionsTabControl.SelectedItem as TabItem;
                    // The tab is matched by its Name "dbSecurity". A selected item that is not a
                    // TabItem falls through to the general save.
                    if (tabItemDbSecurity != null && tabItemDbSecurity.Name == "dbSecurity")
                    {
                        // The dialog closes right after publishing, without checking any result
                        // from the security save.
                        ea.GetEvent<DatabaseSecuritySaveEvent>().Publish(DatabaseSecurityArgType.SaveFromOptions);
                        this.DialogResult = true;
                        this.CloseTrigger = true;
                    }
                    else
                    {
                        SaveDefaultValuesArgs args = new SaveDefaultValuesArgs();
                        // IsSuccess is read from the same args object once Publish returns, so it
                        // depends on the subscribers having set it by then.
                        ea.GetEvent<SaveOptionsEvent>().Publish(args);
                        //If the Save Options were complete
                        if (args.IsSuccess)
                        {
                            //To save the default precursor and fragment mass error options
                            ea.GetEvent<SaveDefaultRecalOptionsEvent>().Publish(SaveDefaultStatus.None);
                            this.DialogResult = true;
                            this.CloseTrigger = true;
                        }
                        else
                        {
                            // On failure the dialog stays open, so the user can correct the values
                            // and save again.
                            this.DialogResult = false;
                            this.CloseTrigger = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ShowMesage(ex.ToString(), MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Method to handle the restore all settings 
        /// </summary>
        private void RestoreAllSettings()
        {
            // The confirmation uses MessageBox.Show directly rather than the dialog service, and
            // nothing is published unless the user answers Yes.
            try
            {
                //If user clicks yes to confirmation to restore all setting then it proceeds
                if (MessageBox.Show(Resources.RestoreAll_WarningMessage, Resources.Confirmation_Header, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    IEventAggregator ea = ServiceLocator.Current.GetInstance<IEventAggregator>();
                    if (ea != null)
                    {
                        ea.GetEvent<RestoreDefaultOptionsEvent>().Publish(0);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowMesage(ex.ToString(), MessageBoxImage.Error);
            }
        }
        #endregion

    }
    
}

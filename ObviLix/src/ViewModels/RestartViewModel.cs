/*
 * Backs the final restart prompt: both commands shut down the bootstrapper's dispatcher, and only
 * the restart-now command first sets the flag asking for a reboot.
 */
using GalaSoft.MvvmLight.Command;


namespace ObviLix.ViewModels
{
    public sealed class RestartViewModel: ProcessViewModel
    {
        #region Commands

        public RelayCommand TriggerRestartNowCommand
        {
            get
            {
                return new RelayCommand(OnRestartNowClick);
            }
        }

        public RelayCommand TriggerRestartLaterCommand
        {
            get
            {
                return new RelayCommand(OnRestartLaterClick);
            }
        }

        #endregion

        #region Constructor

        public RestartViewModel()
        {
            // The enum value's name fills the placeholder, so an Install action gives "Install
            // Operation Complete. Restart Required."
            ScreenTitle = string.Format("{0} Operation Complete. Restart Required.", BootstrapperApp.RequestedActionCommand);

            // Next, Back and Close are disabled, so the flow ends through the restart commands.
            CanGoNext = false;
            CanGoBack = false;
            CanClose = false;
        }

        #endregion

        #region Methods

        private void OnRestartNowClick()
        {
            BootstrapperApp.UserTriggerReboot = true; // Forward reboot flag to upper caller
            BootstrapperApp.CurrentDispatcher.InvokeShutdown();
        }

        private void OnRestartLaterClick()
        {
            // Ends without setting the reboot flag.
            BootstrapperApp.CurrentDispatcher.InvokeShutdown();
        }

        #endregion
    }
}

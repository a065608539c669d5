/*
 * Backs the license-agreement screen: it gives the path of the agreement document next to the
 * bootstrapper, two visibility flags for the view, and the user's acceptance flag. Next stays
 * disabled until the check command runs with UserAcceptedEula set, because the acceptance setter
 * itself never touches CanGoNext.
 */
using GalaSoft.MvvmLight.Command;
using System.IO;

namespace ObviLix.ViewModels
{
    public sealed class EulaViewModel : ProcessViewModel
    {
        private bool _showEulaLink;
        private bool _eulaTxtBoxVisible;
        private bool _userAcceptedEula;

        #region Getters/Setters

        /// <summary>
        /// Always the fixed file name Eula_en.rtf inside the bootstrapper's current directory;
        /// nothing here checks that the file exists.
        /// </summary>
        public string EulaFilePath
        {
            get
            {
                return Path.Combine(BootstrapperApp.CurrentBootstrapperDirPath, "Eula_en.rtf");
            }
        }

        public bool ShowEulaLink
        {
            get
            {
                return _showEulaLink;
            }
            set
            {
                _showEulaLink = value;
                RaisePropertyChanged(() => ShowEulaLink);
            }
        }

        public bool EulaTxtBoxVisible
        {
            get
            {
                return _eulaTxtBoxVisible;
            }
            set
            {
                _eulaTxtBoxVisible = value;
                RaisePropertyChanged(() => EulaTxtBoxVisible);
            }
        }

        public bool UserAcceptedEula
        {
            get
            {
                return _userAcceptedEula;
            }

            set
            {
                _userAcceptedEula = value;
                RaisePropertyChanged(() => UserAcceptedEula);
            }
        }

        #endregion Getters/Setters

        #region Commands

        /// <summary>
        /// A new command is created on each read; it only re-evaluates CanGoNext, so the view must
        /// invoke it after the acceptance flag changes.
        /// </summary>
        public RelayCommand EulaCheckCommand
        {
            get
            {
                return new RelayCommand(EulaCheckAction);
            }
        }

        #endregion Commands

        public EulaViewModel()
        {
            ScreenTitle = "End User License Agreement";

            // The agreement screen offers no way back.
            CanGoBack = false;
            // Acceptance starts false, so this call leaves Next disabled until the user accepts.
            EulaCheckAction();
        }

        #region Methods

        /// <summary>
        /// Copies acceptance straight into CanGoNext, so unchecking the box disables Next again.
        /// </summary>
        private void EulaCheckAction()
        {
            CanGoNext = UserAcceptedEula;
        }

        #endregion Methods
    }
}

/*
 * Backs the uninstall screen: its constructor marks every package and every feature in the bundle
 * as requested absent and sets the Next button text to Uninstall. It also records whether the
 * bootstrapper's launch command carried an action other than Uninstall.
 */
using GalaSoft.MvvmLight;
using ObviLix.Models;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace ObviLix.ViewModels
{
    public sealed class UninstallViewModel: ProcessViewModel
    {
        private bool _isSourceInstaller;
        private bool _isNotRunningFromArpPanel;

        #region Getters/Setters

        public bool IsSourceInstaller
        {
            get
            {
                return _isSourceInstaller;
            }
            set
            {
                _isSourceInstaller = value;
                RaisePropertyChanged(() => IsSourceInstaller);
            }
        }

        public bool IsNotRunningFromArpPanel
        {
            get
            {
                return _isNotRunningFromArpPanel;
            }
            set
            {
                _isNotRunningFromArpPanel = value;
                RaisePropertyChanged(() => IsNotRunningFromArpPanel);
            }
        }

        #endregion

        #region Constructor

        public UninstallViewModel()
        {
            ScreenTitle = "Uninstall All Components";
            CanGoBack = false;
            BtnNextText = "Uninstall";

            // Reads the action the bootstrapper was launched with, not RequestedActionCommand, so
            // the two can differ.
            IsNotRunningFromArpPanel = !(BootstrapperApp.Command.Action == LaunchAction.Uninstall);

            SetUninstallOnAllComponents();
        }

        // Order shoudn't matter since msi already calculate operation flow for us.
        private void SetUninstallOnAllComponents()
        {
            // Runs at construction, so the absent states are requested as soon as the screen is
            // queued, before the user presses Uninstall.
            BootstrapperApp.MsiBundle.AllMsiPackages.ForEach(package =>
            {
                package.RequestedState = RequestState.Absent;
            });

            BootstrapperApp.MsiBundle.AllMsiFeatures.ForEach(feature =>
            {
                feature.RequestedState = FeatureState.Absent;
            });
        }

        #endregion
    }
}

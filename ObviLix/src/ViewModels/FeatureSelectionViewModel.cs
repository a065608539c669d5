/*
 * Drives the package selection screen: it loads the bundle's packages, the all-disabled warning
 * and the source-installer flag at construction, and recomputes Next and the warning whenever the
 * view reports a package change. Configuring a package opens a nested controller holding a single
 * configuration screen. That nested controller is handed to the owning controller by a message on
 * the owning controller's Id token.
 */
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using ObviLix.Models;

namespace ObviLix.ViewModels
{
    public sealed class FeatureSelectionViewModel : ProcessViewModel
    {
        private List<MsiPackage> _msiPackages = new List<MsiPackage>();
        private bool _isSourceInstaller;
        private bool _warningMessageEnabled;

        #region Getters/Setters

        public List<MsiPackage> MsiPackages
        {
            get
            {
                return _msiPackages;
            }
            set
            {
                _msiPackages = value;
                RaisePropertyChanged(() => MsiPackages);
            }
        }
        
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

        public bool WarningMessageEnabled
        {
            get
            {
                return _warningMessageEnabled;
            }
            set
            {
                // Skips the change notification when the value is unchanged, for example when
                // MsiPackagesChanged recomputes the same warning state.
                if (_warningMessageEnabled == value)
                {
                    return;
                }
                _warningMessageEnabled = value;
                RaisePropertyChanged(() => WarningMessageEnabled);
            }
        }

        #endregion

        #region Commands
        
        public RelayCommand<string> ConfigurePackageCommand
        {
            get
            {
                return new RelayCommand<string>(ConfigurePackage);
            }
        }

        /// <summary>
        /// The view must invoke this after each selection change; nothing else here refreshes Next
        /// or the warning.
        /// </summary>
        public RelayCommand MsiPackagesChangedCommand
        {
            get
            {
                return new RelayCommand(MsiPackagesChanged);
            }
        }

        #endregion

        public FeatureSelectionViewModel()
        {
            ScreenTitle = "Package Selection & Configuration";

            MsiPackages = BootstrapperApp.MsiBundle.MsiPackages;
            // Only the warning is set here; CanGoNext is left as it was until MsiPackagesChanged
            // runs.
            WarningMessageEnabled = BootstrapperApp.MsiBundle.AllPackagesDisabled;

            IsSourceInstaller = BootstrapperApp.IsSourceInstaller;
        }

        private void MsiPackagesChanged()
        {
            // Next and the warning are always opposite: if every package is disabled, Next is off
            // and the warning shows.
            CanGoNext = !BootstrapperApp.MsiBundle.AllPackagesDisabled;
            WarningMessageEnabled = BootstrapperApp.MsiBundle.AllPackagesDisabled;
        }

        /// <summary>
        /// packageId is matched against every package in the bundle, not only the ones listed on
        /// this screen.
        /// </summary>
        private void ConfigurePackage(string packageId)
        {
            var selectedMsiPackage = BootstrapperApp.MsiBundle.AllMsiPackages.First(p => p.PackageId == packageId);

            if (selectedMsiPackage == null)
            {
                return;
            }

            var packageConfigurationVm = new PackageConfigurationViewModel(selectedMsiPackage);

            // The nested controller gets this screen's owner Id, so when its navigation runs past
            // either end it messages that owner to hide it again.
            var subProcessVm = new ProcessControllerViewModel(new List<ProcessViewModel> { packageConfigurationVm }, OwnerProcessControllerId);
            // The token is the owner's Id plus the suffix, so only the controller that owns this
            // screen receives it and shows the nested controller.
            Messenger.Default.Send(subProcessVm, OwnerProcessControllerId + ".Activate.SubProcess");
        }
    }
}

using System;
using System.Diagnostics;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace ObviLix.ViewModels
{
    /// <summary>
    /// Shown when the action is complete. Back and Next are turned off, so Finish is the only way
    /// on.
    /// </summary>
    public sealed class SuccessViewModel : ProcessViewModel
    {
        private string _mainPackageIqReportPath;
        public string MainPackageIqReportPath
        {
            get { return _mainPackageIqReportPath; }
            set
            {
                _mainPackageIqReportPath = value;
                RaisePropertyChanged(nameof(MainPackageIqReportPath));
            }
        }

        private bool _currentlyActive;
        public override bool CurrentlyActive
        {
            get { return _currentlyActive; }
            set
            {
                _currentlyActive = value;
                if (value)
                {
                    IsBusy = true;
                    BootstrapperApp.MsiBundle.SetIqReportPaths();
                    // Takes the first main package that has a non-empty report path. If there is
                    // none, the path is null.
                    MainPackageIqReportPath =
                          BootstrapperApp.MsiBundle.MsiPackages.FirstOrDefault(x => x.IsMainPackage && !string.IsNullOrEmpty(x.IqReportPath))?.IqReportPath;

                    // After an uninstall the path is set to empty, so no report link is offered
                    // even if the package has one.
                    if (BootstrapperApp.RequestedActionCommand == LaunchAction.Uninstall)
                        MainPackageIqReportPath = "";
                    // Busy only while the report path is looked up; the Finish button is usable
                    // again once it is off.
                    IsBusy = false;
                }
            }
        }

        public string SetupLog => BootstrapperApp.WixBundleLog;

        private string _successMessage;
        public string SuccessMessage
        {
            get { return _successMessage; }
            set
            {
                _successMessage = value;
                RaisePropertyChanged(nameof(SuccessMessage));
            }
        }

        public SuccessViewModel()
        {
            var resultOfAction = OperationTextFormatter(BootstrapperApp.RequestedActionCommand.ToString());
            ScreenTitle = resultOfAction + " Complete.";
            CanGoNext = false;
            CanGoBack = false;
            BtnCloseText = "Finish";

            var mainPackage = BootstrapperApp.MsiBundle.MsiPackages.FirstOrDefault(x => x.IsMainPackage);

            if (mainPackage != null)
            {
                var cleanProductName = GetCleanProductName(mainPackage.DisplayName);
                var version = new Version(mainPackage.Version);
                SuccessMessage = $"{resultOfAction} of {cleanProductName} {version.Major}.{version.Minor} {BootstrapperApp.Engine.StringVariables["SERVICEPACKLEVEL"]} was successful.";
            }
            else
            {
                // This fallback uses the raw action name, such as "Install", not the
                // "Installation" form.
                SuccessMessage = $"{BootstrapperApp.RequestedActionCommand} was successful.";
            }
        }

        public RelayCommand<string> ViewSelectedReportCommand => new RelayCommand<string>(ViewSelectedReport);

        void ViewSelectedReport(string value)
        {
            Process.Start(value);
        }

        /// <summary>
        /// The match ignores case, but the suffix is added to the text as given: "Install" gives
        /// "Installation", "Uninstall" gives "Uninstallation", and "Repair" stays "Repair".
        /// </summary>
        private static string OperationTextFormatter(string operation)
        {
            if (operation.ToUpper() == "INSTALL" || operation.ToUpper() == "UNINSTALL")
                return operation += "ation";
            return operation;
        }

        /// <summary>
        /// Each listed word is removed wherever it appears, even inside longer words. Only the ends
        /// are trimmed, so double spaces left in the middle stay.
        /// </summary>
        private static string GetCleanProductName(string productName)
        {
            var stringsToRemove = new[] { "Brimerel", "Instruments", "Group" };
            stringsToRemove.ToList().ForEach(s =>
            {
                productName = productName.Replace(s, string.Empty);
            });

            return productName.Trim();
        }
    }
}

/*
 * Backs the requirement report screen: it takes the launch conditions of the bundle's main
 * package, keeps those with a non-blank type other than "0", and wraps each one as a
 * PackageRequirement. Next is enabled only if every kept requirement has status "1". Each
 * requirement maps its status and reason to a PASS, WARN or FAIL label for display.
 */
using System.Collections.Generic;
using System.Linq;
using ObviLix.Models;

namespace ObviLix.ViewModels
{
    public sealed class RequirementReportViewModel : ProcessViewModel
    {
        private List<PackageRequirement> _msiPackageRequirement = new List<PackageRequirement>();
        public List<PackageRequirement> MsiPackageRequirement
        {
            get
            {
                return _msiPackageRequirement;
            }
            set
            {
                _msiPackageRequirement = value;
                RaisePropertyChanged(() => MsiPackageRequirement);
            }
        }

        public RequirementReportViewModel()
        {
            ScreenTitle = "Minimum Product Requirements";
            ParsePackageRequirements();
            // Back is disabled; when this screen is queued it is the first screen of an install
            // flow.
            CanGoBack = false;
        }

        private void ParsePackageRequirements()
        {
            var requirements = new List<PackageRequirement>();

            // Any package can have ProductRequirements but since only one (wixproduct) msi installer is executed
            // we need the proper MsiPackage reference to deal with i.e.: MsiPackages.First(x => x.IsMainPackage)
            foreach (var launchCondition in BootstrapperApp.MsiBundle.MsiPackages.First(x => x.IsMainPackage).LaunchConditions)
            {
                // Conditions of type "0" or a whitespace-only type are left out of the report.
                if (!launchCondition.Type.Equals("0") && !string.IsNullOrWhiteSpace(launchCondition.Type))
                {
                    var packageRequirement = PackageRequirement.GetPackageRequirement(launchCondition);
                    requirements.Add(packageRequirement);
                }
            }

            MsiPackageRequirement = requirements;
            // With no kept requirements TrueForAll returns true, so Next is enabled; statuses "1",
            // "1", "" give false.
            CanGoNext = MsiPackageRequirement.TrueForAll(x => x.Status == "1");
        }

        public class PackageRequirement : MsiLaunchCondition
        {
            #region Factory

            public static PackageRequirement GetPackageRequirement(MsiLaunchCondition msiPackageRequirement)
            {
                return new PackageRequirement
                {
                    Type = msiPackageRequirement.Type,
                    System = msiPackageRequirement.System,
                    Requirement = msiPackageRequirement.Requirement,
                    Status = msiPackageRequirement.Status,
                    Reason = msiPackageRequirement.Reason
                };
            }

            #endregion

            /// <summary>
            /// An empty status gives FAIL; status "1" with a non-blank reason gives WARN and with a
            /// blank reason PASS; any other status, such as "0", gives an empty label.
            /// </summary>
            public string StatusDisplay
            {
                get
                {
                    var reportStatus = string.Empty;

                    if (string.IsNullOrEmpty(Status))
                    {
                        reportStatus = "FAIL";
                    }
                    else if (Status.Equals("1") && Reason.Trim().Length > 0)
                    {
                        reportStatus = "WARN";
                    }
                    else if (Status.Equals("1"))
                    {
                        reportStatus = "PASS";
                    }

                    return reportStatus;
                }
            }
        }
    }
}

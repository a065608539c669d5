/*
 * Defines the repair screen, whose constructor marks every package currently present for repair
 * and leaves all other packages untouched; this happens when the screen is created, not when it is
 * shown.
 */
using System.Linq;
using ObviLix.Models;

namespace ObviLix.ViewModels
{
    public sealed class RepairViewModel: ProcessViewModel
    {
        public RepairViewModel()
        {
            ScreenTitle = "Repair Installed Components";
            CanGoBack = false;

            SetRepairOnAllComponents();
        }

        private void SetRepairOnAllComponents()
        {
            BootstrapperApp.MsiBundle.AllMsiPackages
                .Where(package => package.CurrentState == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Present)
                .ToList()
                .ForEach(p => {p.RequestedState = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RequestState.Repair;});
        }
    }
}

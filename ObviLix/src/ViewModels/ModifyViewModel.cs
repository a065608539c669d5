/*
 * Defines the modify screen, which only sets its title and disables Back.
 */
namespace ObviLix.ViewModels
{
    public sealed class ModifyViewModel : ProcessViewModel
    {
        public ModifyViewModel()
        {
            ScreenTitle = "Modify Installed Components";
            CanGoBack = false;
        }
    }
}

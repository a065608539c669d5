/*
 * Abstract Prism bindable view model requiring a tab header and infobar message; by default
 * closing is allowed and floating-only is off.
 */
using Prism.Mvvm;

namespace BrimerelValvovia.UIComponents.BaseClasses
{
    public abstract class BaseViewModel : BindableBase
    {
        public abstract string TabHeader { get; set; }
        public abstract string InfobarMessage { get; }
        public virtual bool AllowClose { get { return true; } set { } }
        public virtual bool AllowFloatingOnly { get { return false; } }
    }
}

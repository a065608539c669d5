/*
 * Loads the search options markup and binds it to a fresh view model that is given a dialog
 * service.
 */
namespace BrimerelValvovia.UIComponents.Views
{
    using System.Windows.Controls;
    using MvvmDialogs;
    using ViewModels;

    /// <summary>
    ///     The search options user control.
    /// </summary>
    public partial class DefaultSearchOptions : UserControl
    {
        public DefaultSearchOptions()
        {
            this.InitializeComponent();
            // The dialog service is created here rather than passed in, so each control builds its
            // own.
            this.DataContext = new DefaultSearchOptionsViewModel(new DialogService(null, null));
        }
    }
}

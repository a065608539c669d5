/*
 * Loads the control's markup, then makes a new elemental composition options view model its
 * binding source.
 */
namespace BrimerelValvovia.UIComponents.Views
{
    using System.Windows.Controls;
    using ViewModels;

    /// <summary>
    ///     The elemental composition options user control.
    /// </summary>
    public partial class DefaultElementalCompositionOptionsView : UserControl
    {
        public DefaultElementalCompositionOptionsView()
        {
            this.InitializeComponent();

            var viewModel = new DefaultElementalCompositionOptionsViewModel();

            // Each control instance builds its own view model, so none is shared between
            // instances.
            this.DataContext = viewModel;
        }
    }
}

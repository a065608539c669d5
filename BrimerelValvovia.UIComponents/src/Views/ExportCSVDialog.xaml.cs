/*
 * Window that loads its markup and binds it to a new export view model.
 */
namespace BrimerelValvovia.UIComponents.Views
{
    using System.Windows;
    using ViewModels;

    /// <summary>
    ///     Interaction logic for ExportCSVDialog.xaml
    /// </summary>
    public partial class ExportCSVDialog : Window
    {
        public ExportCSVDialog()
        {
            this.InitializeComponent();
            // This is set after InitializeComponent, so the markup's elements exist before they
            // bind to it.
            this.DataContext = new ExportCSVDialogViewModel();
        }
    }
}

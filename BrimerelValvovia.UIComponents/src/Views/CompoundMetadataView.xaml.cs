/*
 * User control that loads its XAML and then binds it to a CompoundMetaDataViewModel that it
 * creates itself.
 */
using System.Windows.Controls;
using BrimerelValvovia.UIComponents.ViewModels;

namespace BrimerelValvovia.UIComponents.Views
{
    /// <summary>
    /// Interaction logic for CompoundMetadataView.xaml
    /// </summary>
    public partial class CompoundMetadataView : UserControl
    {
        public CompoundMetadataView()
        {
            InitializeComponent();

            // Each instance gets a fresh view model, so no state is shared between views.
            CompoundMetaDataViewModel viewModel = new CompoundMetaDataViewModel();
            DataContext = viewModel;
        }
    }
}

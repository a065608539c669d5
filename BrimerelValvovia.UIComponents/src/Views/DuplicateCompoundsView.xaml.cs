/*
 * Code-behind for a user control that loads its XAML and gives each new instance its own
 * DuplicateCompoundsViewModel as data context.
 */
using BrimerelValvovia.UIComponents.ViewModels;
using System.Windows.Controls;

namespace BrimerelValvovia.UIComponents.Views
{
    /// <summary>
    /// Interaction logic for DuplicateCompoundsView.xaml
    /// </summary>
    public partial class DuplicateCompoundsView : UserControl
    {
        public DuplicateCompoundsView()
        {
            InitializeComponent();
            // Set after InitializeComponent, so the XAML bindings resolve against this view model.
            DataContext = new DuplicateCompoundsViewModel();
        }
    }
}

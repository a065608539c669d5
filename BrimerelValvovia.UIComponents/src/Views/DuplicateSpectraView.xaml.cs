/*
 * Code-behind for a user control that loads its XAML and gives each new instance its own
 * DuplicateSpectraViewModel as data context.
 */
using BrimerelValvovia.UIComponents.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace BrimerelValvovia.UIComponents.Views
{
    /// <summary>
    /// Interaction logic for DuplicateSpectraView.xaml
    /// </summary>
    public partial class DuplicateSpectraView : UserControl
    {
        public DuplicateSpectraView()
        {
            InitializeComponent();
            // Set after InitializeComponent, so the XAML bindings resolve against this view model.
            DataContext = new DuplicateSpectraViewModel();
        }
    }
}

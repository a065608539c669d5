/*
 * Code-behind for a WPF window that only loads its XAML, so its layout and bindings come wholly
 * from the markup.
 */
using System.Windows;
using System.Windows.Controls;
using BrimerelValvovia.UIComponents.ViewModels;

namespace BrimerelValvovia.UIComponents.Views
{
    /// <summary>
    /// Interaction logic for CompoundEditChemspiderResults.xaml
    /// </summary>
    public partial class CompoundEditChemspiderResults : Window
    {
        public CompoundEditChemspiderResults()
        {
            InitializeComponent();
        }
    }
}

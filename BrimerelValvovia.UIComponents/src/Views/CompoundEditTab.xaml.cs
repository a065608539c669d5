/*
 * Code-behind for a partial view class that only loads its XAML; its base type and data context
 * come from the markup.
 */
using System.Windows;
using System.Windows.Controls;
using BrimerelValvovia.UIComponents.Classes;
using BrimerelValvovia.UIComponents.ViewModels;

namespace BrimerelValvovia.UIComponents.Views
{
    /// <summary>
    /// Interaction logic for CompoundEditTab.xaml
    /// </summary>
    public partial class CompoundEditTab
    {
        public CompoundEditTab()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for a ribbon tab whose only logic is building its XAML-defined content on
 * construction.
 */
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Ribbon;

namespace BrimerelValvovia.UIComponents.Views
{
    /// <summary>
    /// Interaction logic for BuildRibbonTabView.xaml
    /// </summary>
    public partial class BuildRibbonTabView : RibbonTabItem
    {
        public BuildRibbonTabView()
        {
            // Without this call the tab shows none of its markup-declared controls.
            InitializeComponent();
        }
    }
}

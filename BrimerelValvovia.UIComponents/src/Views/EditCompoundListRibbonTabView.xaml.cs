/*
 * Code-behind for a ribbon tab item that only loads its XAML and assigns no data context in code.
 */
using System.Windows;
using Infragistics.Windows.Ribbon;

namespace BrimerelValvovia.UIComponents.Views
{
    /// <summary>
    /// Interaction logic for EditCompoundListRibbonTabView.xaml
    /// </summary>
    public partial class EditCompoundListRibbonTabView : RibbonTabItem
    {
        public EditCompoundListRibbonTabView()
        {
            InitializeComponent();
        }
    }
}

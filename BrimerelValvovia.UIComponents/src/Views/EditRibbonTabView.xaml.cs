/*
 * Code-behind for a contextual ribbon tab group that only loads its XAML and sets nothing else.
 */
using System.Windows;
using Infragistics.Windows.Ribbon;

namespace BrimerelValvovia.UIComponents.Views
{
    /// <summary>
    /// Interaction logic for EditRibbonTabView.xaml
    /// </summary>
    public partial class EditRibbonTabView : ContextualTabGroup
    {
        public EditRibbonTabView()
        {
            InitializeComponent();
        }
    }
}

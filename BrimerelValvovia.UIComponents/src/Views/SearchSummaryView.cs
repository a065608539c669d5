/*
 * Code-behind for the search summary view; its constructor only loads the XAML-defined layout
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace BrimerelValvovia.UIComponents.Views
{
    /// <summary>
    /// Interaction logic for SearchSummaryView.xaml
    /// </summary>
    public partial class SearchSummaryView
    {
        public SearchSummaryView()
        {
            InitializeComponent();
        }
    }
}

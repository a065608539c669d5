/*
 * Code-behind for a WPF window that loads its XAML layout and has one selection handler with an
 * empty body.
 */
using System.Windows;
using Infragistics.Controls.Editors;

namespace BrimerelValvovia.UIComponents.Views
{
    /// <summary>
    /// Interaction logic for NestedFilterBrowseView.xaml
    /// </summary>
    public partial class NestedFilterBrowseView : Window
    {
        public NestedFilterBrowseView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The event args type here is the Infragistics editors one, because that namespace is
        /// imported and System.Windows.Controls is not.
        /// </summary>
        private void CompoundClassSelectorSe_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }
    }
}

/*
 * Code-behind for a ribbon tab whose combo-box selection handlers pass each editor's current
 * selected items to the ISearchViewModel found in that editor's DataContext.
 */
using System.Collections.ObjectModel;
using System.Windows;
using Infragistics.Controls.Editors;
using BrimerelValvovia.UIComponents.Interface;

namespace BrimerelValvovia.UIComponents.Views
{
    public partial class SearchRibbonTabView : Infragistics.Windows.Ribbon.RibbonTabItem
    {
        public SearchRibbonTabView()
        {
            // This must run first so that the XAML-defined combo editors exist and their selection
            // events reach the handlers below.
            this.InitializeComponent();
        }

        private void CompClasses_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Events from any other sender type, or from an editor whose DataContext is not an
            // ISearchViewModel, are ignored.
            if (sender is XamComboEditor xamComboEditor)
            {
                if (xamComboEditor.DataContext is ISearchViewModel vm)
                {
                    // The direct cast throws InvalidCastException if SelectedItems is not an
                    // ObservableCollection<object>. The whole current selection is passed each
                    // time, not the added or removed items in e.
                    vm.SetSelectedCompoundClasses((ObservableCollection<object>)xamComboEditor.SelectedItems);
                }
            }
        }

        private void FragmentationType_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is XamComboEditor xamComboEditor)
            {
                if (xamComboEditor.DataContext is ISearchViewModel vm)
                {
                    // This uses the same guard and cast as above and also calls
                    // SetSelectedCompoundClasses with the full selection.
                    vm.SetSelectedCompoundClasses((ObservableCollection<object>)xamComboEditor.SelectedItems);
                }
            }
        }

        private void CuratedSpectrumSe_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
    }
}

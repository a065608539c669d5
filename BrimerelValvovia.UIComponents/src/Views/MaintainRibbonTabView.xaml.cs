/*
 * Code-behind for a ribbon tab whose button click switches the bound BrowseViewModel to the
 * maintenance history view, hiding library statistics.
 */
using System.Windows;
using BrimerelValvovia.UIComponents.ViewModels;

namespace BrimerelValvovia.UIComponents.Views
{
    /// <summary>
    /// Interaction logic for MaintainRibbonTabView.xaml
    /// </summary>
    public partial class MaintainRibbonTabView : Infragistics.Windows.Ribbon.RibbonTabItem
    {
        public MaintainRibbonTabView()
        {
            InitializeComponent();
        }

        private void MaintenanceButtonBr_Click(object sender, RoutedEventArgs e)
        {

          // When DataContext is not a BrowseViewModel, including null, the click does nothing.
          if (DataContext is BrowseViewModel viewModel)
          {

                viewModel.IsMaintenanceHistoryEnabled = false;
                viewModel.IsLibraryStaticsticsVisible = false;
                viewModel.IsMaintenanceHistoryVisible = true;
          }
        }
    }
}

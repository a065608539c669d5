/*
 * Code-behind for a WPF user control that only loads its XAML layout.
 */
using System.Windows.Controls;


namespace BrimerelValvovia.UIComponents.Views
{
   
    public partial class LibraryMaintenaceHistoryView : UserControl
    {
        public LibraryMaintenaceHistoryView()
        {
            InitializeComponent();
        }

    }
}

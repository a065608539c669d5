/*
 * User control that creates a DatabaseSecurityViewModel with a new MvvmDialogs DialogService and
 * uses it as the DataContext.
 */
using System.Windows.Controls;
using BrimerelValvovia.UIComponents.ViewModels;
using MvvmDialogs;
using System.Windows;

namespace BrimerelValvovia.UIComponents.Views
{
    /// <summary>
    /// Interaction logic for DatabaseSecurityView.xaml
    /// </summary>
    public partial class DatabaseSecurityView : UserControl
    {
        public DatabaseSecurityView()
        {
            InitializeComponent();

            // Each view instance gets its own view model and its own dialog service.
            DataContext = new DatabaseSecurityViewModel(new DialogService());

        }
    }
}

/*
 * User control that loads its XAML and then uses a DatabaseFieldsMapViewModel, which it creates
 * itself, as the DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using BrimerelValvovia.UIComponents.ViewModels;

namespace BrimerelValvovia.UIComponents.Views
{
    /// <summary>
    /// Interaction logic for DatabaseFieldsMap.xaml
    /// </summary>
    public partial class DatabaseFieldsMap : UserControl
    {
        public DatabaseFieldsMap()
        {
            InitializeComponent();

            DatabaseFieldsMapViewModel viewModel = new DatabaseFieldsMapViewModel();

            // This runs after InitializeComponent, so it replaces any DataContext that the markup
            // set.
            DataContext = viewModel;
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        

    }
}

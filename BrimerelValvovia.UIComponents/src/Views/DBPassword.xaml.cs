using System.Windows;

namespace BrimerelValvovia.UIComponents.Views
{
    /// <summary>
    /// Interaction logic for DBPassword.xaml
    /// </summary>
    public partial class DBPassword : Window
    {
        /// <summary>
        /// This only loads the XAML. No DataContext is assigned in this file.
        /// </summary>
        public DBPassword()
        {
            InitializeComponent();
        }
    }
}

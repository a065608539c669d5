using System.Windows;

namespace BrimerelValvovia.UIComponents.Views
{
    /// <summary>
    /// Interaction logic for LibraryRecordsDeletion.xaml
    /// </summary>
    public partial class LibraryRecordsDeletion : Window
    {
        /// <summary>
        /// Only loads the XAML; what is listed for deletion comes from its bindings.
        /// </summary>
        public LibraryRecordsDeletion()
        {
            InitializeComponent();
        }

    }
}

using System.Windows.Controls;

namespace BrimerelValvovia.UIComponents.Views
{
    /// <summary>
    /// Interaction logic for StartupView.xaml
    /// </summary>
    public partial class StartupView : UserControl
    {
        /// <summary>
        /// Empty placeholder view; InitializeComponent loads its markup.
        /// </summary>
        public StartupView()
        {
            InitializeComponent();
        }
    }
}

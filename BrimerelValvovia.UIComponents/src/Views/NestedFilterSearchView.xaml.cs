using System.Windows;

namespace BrimerelValvovia.UIComponents.Views
{
    /// <summary>
    /// Interaction logic for NestedFilterSearchView.xaml
    /// </summary>
    public partial class NestedFilterSearchView : Window
    {
        /// <summary>
        /// Only loads the XAML; the nested search filters are defined in markup and bindings.
        /// </summary>
        public NestedFilterSearchView()
        {
            InitializeComponent();
        }
    }
}

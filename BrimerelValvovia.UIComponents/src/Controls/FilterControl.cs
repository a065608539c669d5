using System.Windows.Controls;

namespace BrimerelValvovia.UIComponents.Controls
{
    /// <summary>
    /// Interaction logic for FilterControl.xaml
    /// </summary>
    public partial class FilterControl : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public FilterControl()
        {
            // This only loads the XAML layout. The editors and combo boxes have no code-behind
            // logic.
            InitializeComponent();
        }
    }
}

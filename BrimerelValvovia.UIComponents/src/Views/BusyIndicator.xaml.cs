/*
 * WPF user control whose code only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace BrimerelValvovia.UIComponents.Views
{
    public partial class BusyIndicator : UserControl
    {
        public BusyIndicator()
        {
            // Loads the XAML content; without this call the control shows nothing.
            InitializeComponent();
        }
    }
}

namespace BrimerelValvovia.UIComponents.Views
{
    /// <summary>
    /// Interaction logic for SpectrumSelectionParameter.xaml
    /// </summary>
    public partial class SpectrumSelectionParameter
    {
        /// <summary>
        /// Dialog window built only from its markup; the selection options are set in the markup
        /// alone.
        /// </summary>
        public SpectrumSelectionParameter()
        {
            InitializeComponent();
        }
    }
}

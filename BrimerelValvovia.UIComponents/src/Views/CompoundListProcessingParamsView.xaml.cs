/*
 * Code-behind for a WPF window that only loads its XAML; every region block is empty, so its
 * fields, handlers and bindings live in the markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrimerelValvovia.UIComponents.Views
{
    /// <summary>
    /// Interaction logic for CompoundListProcessingParamsView.xaml
    /// </summary>
    public partial class CompoundListProcessingParamsView : Window
    {

        #region Properties
        #endregion

        #region Constructors
        public CompoundListProcessingParamsView()
        {
            // This call builds the elements declared in the XAML, and nothing named there exists
            // until it runs.
            InitializeComponent();            
        }
        #endregion

        #region Event Handlers        
        #endregion

        #region Public Methods
        #endregion

        #region Private Methods
        #endregion

    }
}

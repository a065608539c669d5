/*
 * Code-behind for an options window that creates an OptionsViewModel with a new DialogService,
 * binds it as DataContext and hands it the window's tab control.
 */
using MvvmDialogs;
using BrimerelValvovia.UIComponents.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace BrimerelValvovia.UIComponents.Views
{
    /// <summary>
    /// Interaction logic for Options.xaml
    /// </summary>
    public partial class Options : Window
    {

        public Options()
        {
            InitializeComponent();

            var viewModel = new OptionsViewModel(new DialogService());
            DataContext = viewModel;
            
            // Must follow InitializeComponent, which assigns the named OptionsTabControl field.
            viewModel.OptionsTabControl = this.OptionsTabControl;
        }

     
    }
}

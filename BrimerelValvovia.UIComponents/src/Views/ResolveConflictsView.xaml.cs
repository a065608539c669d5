using System.Windows;

namespace BrimerelValvovia.UIComponents.Views
{
    /// <summary>
    /// Interaction logic for ResolveConflictsView.xaml
    /// </summary>
    public partial class ResolveConflictsView : Window
    {
        public ResolveConflictsView()
        {
            InitializeComponent();
        }

        #region Close the Details window
        //Event handlers for the Close button
        private void CloseList_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult only works when the window was opened with ShowDialog, and it
            // makes ShowDialog return true.
            this.DialogResult = true;
            // Close is still called so the window shuts even when it was not shown as a dialog.
            this.Close();
        }
        #endregion
    }
}

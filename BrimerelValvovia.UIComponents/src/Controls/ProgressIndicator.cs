using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace BrimerelValvovia.UIComponents.Controls
{
    /// <summary>
    /// Interaction logic for ProgressIndicator.xaml
    /// </summary>
    public partial class ProgressIndicator : UserControl
    {
        /// <summary>
        /// The signature matches DependencyObject.SetValue, so one delegate type serves both the
        /// label and the bar.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, object value);

        /// <summary>
        /// Constructor
        /// </summary>
        public ProgressIndicator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set minimum value of progress bar
        /// </summary>
        public double Minimum
        {
            set { this.ProgressBar1.Minimum = value; }
        }

        /// <summary>
        /// Set maximum value of progress bar
        /// </summary>
        public double Maximum
        {
            set { this.ProgressBar1.Maximum = value; }
        }

        /// <summary>
        /// Processes the value of the progress bar
        /// </summary>
        /// <param name="message">message</param>
        /// <param name="value">value</param>
        public void Process(string message, double value)
        {
            // Invoke blocks until each update has run at Background priority, after the
            // dispatcher's higher-priority work such as layout and rendering. The label is set
            // before the bar value.
            UpdateProgressBarDelegate updatePbDelegate = new UpdateProgressBarDelegate(this.textLabel.SetValue);
            Dispatcher.Invoke(updatePbDelegate, DispatcherPriority.Background, new object[] { TextBox.TextProperty, message });
            updatePbDelegate = new UpdateProgressBarDelegate(this.ProgressBar1.SetValue);
            Dispatcher.Invoke(updatePbDelegate, DispatcherPriority.Background, new object[] { ProgressBar.ValueProperty, value });
        }
    }
}

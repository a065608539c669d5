using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace ObviLix.Views
{
    /// <summary>
    /// The one window of the installer; each screen is drawn by the DataTemplate of its view model.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void OnTitleBarMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        // The licence box carries the RTF file path in its Tag.
        private void OnEulaBoxLoaded(object sender, RoutedEventArgs e)
        {
            var eulaBox = (RichTextBox)sender;
            using (var eulaFile = File.OpenRead((string)eulaBox.Tag))
                new TextRange(eulaBox.Document.ContentStart, eulaBox.Document.ContentEnd).Load(eulaFile, DataFormats.Rtf);
        }
    }
}

// Stand-in for the MvvmDialogs library: a dialog service that shows the standard message box and
// file dialogs on behalf of a view model, owned by the window whose DataContext is that view model.
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using MvvmDialogs.FrameworkDialogs.OpenFile;
using MvvmDialogs.FrameworkDialogs.SaveFile;

namespace MvvmDialogs
{
    public interface IModalDialogViewModel : INotifyPropertyChanged
    {
        bool? DialogResult { get; }
    }

    public interface IDialogService
    {
        MessageBoxResult ShowMessageBox(INotifyPropertyChanged ownerViewModel, string messageBoxText, string caption = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None, MessageBoxResult defaultResult = MessageBoxResult.None);

        bool? ShowOpenFileDialog(INotifyPropertyChanged ownerViewModel, OpenFileDialogSettings settings);

        bool? ShowSaveFileDialog(INotifyPropertyChanged ownerViewModel, SaveFileDialogSettings settings);
    }

    public class DialogService : IDialogService
    {
        public DialogService(object frameworkDialogFactory = null, object dialogTypeLocator = null)
        {
        }

        public MessageBoxResult ShowMessageBox(INotifyPropertyChanged ownerViewModel, string messageBoxText, string caption = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None, MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            var owner = FindOwner(ownerViewModel);
            return owner != null
                ? MessageBox.Show(owner, messageBoxText, caption, button, icon, defaultResult)
                : MessageBox.Show(messageBoxText, caption, button, icon, defaultResult);
        }

        public bool? ShowOpenFileDialog(INotifyPropertyChanged ownerViewModel, OpenFileDialogSettings settings)
        {
            var dialog = new OpenFileDialog
            {
                CheckFileExists = settings.CheckFileExists,
                Multiselect = settings.Multiselect,
                Filter = settings.Filter ?? string.Empty,
                InitialDirectory = settings.InitialDirectory ?? string.Empty,
                FileName = settings.FileName ?? string.Empty
            };
            var result = dialog.ShowDialog(FindOwner(ownerViewModel));
            settings.FileName = dialog.FileName;
            settings.FileNames = dialog.FileNames;
            return result;
        }

        public bool? ShowSaveFileDialog(INotifyPropertyChanged ownerViewModel, SaveFileDialogSettings settings)
        {
            var dialog = new SaveFileDialog
            {
                Filter = settings.Filter ?? string.Empty,
                OverwritePrompt = settings.OverwritePrompt,
                CreatePrompt = settings.CreatePrompt,
                CheckFileExists = settings.CheckFileExists,
                CheckPathExists = settings.CheckPathExists,
                FileName = settings.FileName ?? string.Empty
            };
            var result = dialog.ShowDialog(FindOwner(ownerViewModel));
            settings.FileName = dialog.FileName;
            return result;
        }

        private static Window FindOwner(INotifyPropertyChanged ownerViewModel)
        {
            var windows = Application.Current?.Windows.OfType<Window>();
            return windows?.FirstOrDefault(w => w.DataContext == ownerViewModel) ?? windows?.FirstOrDefault(w => w.IsActive);
        }
    }
}

namespace MvvmDialogs.FrameworkDialogs.OpenFile
{
    public class OpenFileDialogSettings
    {
        public bool CheckFileExists { get; set; } = true;

        public bool Multiselect { get; set; }

        public string Filter { get; set; } = string.Empty;

        public string InitialDirectory { get; set; } = string.Empty;

        public string FileName { get; set; } = string.Empty;

        public string[] FileNames { get; set; } = new string[0];
    }
}

namespace MvvmDialogs.FrameworkDialogs.SaveFile
{
    public class SaveFileDialogSettings
    {
        public string Filter { get; set; } = string.Empty;

        public bool OverwritePrompt { get; set; } = true;

        public bool CreatePrompt { get; set; }

        public bool CheckFileExists { get; set; }

        public bool CheckPathExists { get; set; } = true;

        public string FileName { get; set; } = string.Empty;
    }
}

// Stand-in for the vendor's UX library (BrimerelValvovia.UXLibrary.Common, .Controls): a modal
// dialog service, the exception dialog it shows, and the tab id the sequence editor is opened with.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BrimerelValvovia.UXLibrary.Controls;

namespace BrimerelValvovia.UXLibrary.Common
{
    public static class App
    {
        public static class EnumTabId
        {
            /// <summary>Workspace id published on AddWorkSpaceEvent to open the sequence editor (0 to 5 are taken).</summary>
            public const int XcaliburSequenceEditor = 6;
        }
    }
}

namespace BrimerelValvovia.UXLibrary.Common.Services
{
    public class WindowOptions
    {
        public bool IsUserClosable { get; set; } = true;

        public bool IsUserSizable { get; set; } = true;
    }

    public interface IModalDialogService
    {
        bool? ShowModalDialog(object viewModel, WindowOptions options);
    }

    public class ModalDialogService : IModalDialogService
    {
        public bool? ShowModalDialog(object viewModel, WindowOptions options)
        {
            // A call from another thread is shown on the application's UI thread.
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                return dispatcher.Invoke(() => ShowModalDialog(viewModel, options));
            }
            var window = new Window
            {
                DataContext = viewModel,
                Content = viewModel,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = options.IsUserSizable ? ResizeMode.CanResize : ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive)
            };
            var exceptionDialog = viewModel as ExceptionDialogViewModel;
            if (exceptionDialog != null)
            {
                window.Title = exceptionDialog.Title;
                window.Content = exceptionDialog.CreateView(result => window.DialogResult = result);
            }
            if (!options.IsUserClosable)
            {
                // Only the dialog's own buttons, which set a result, can close it.
                window.Closing += (sender, e) => e.Cancel = window.DialogResult == null;
            }
            return window.ShowDialog();
        }
    }
}

namespace BrimerelValvovia.UXLibrary.Controls
{
    /// <summary>
    /// Shows an exception; Continue gives the result true and, when allowed, Exit gives false.
    /// </summary>
    public class ExceptionDialogViewModel
    {
        public ExceptionDialogViewModel(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }

        public bool IsExitAllowed { get; set; }

        public string Title => "Error";

        internal FrameworkElement CreateView(Action<bool?> close)
        {
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            AddButton(buttons, "Continue", () => close(true));
            if (IsExitAllowed)
            {
                AddButton(buttons, "Exit", () => close(false));
            }
            var panel = new DockPanel { Margin = new Thickness(8) };
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(buttons);
            panel.Children.Add(new TextBox
            {
                Text = Exception?.ToString() ?? "An unknown error occurred.",
                IsReadOnly = true,
                TextWrapping = TextWrapping.Wrap,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                MaxWidth = 600,
                MaxHeight = 400
            });
            return panel;
        }

        private static void AddButton(Panel panel, string text, Action click)
        {
            var button = new Button { Content = text, MinWidth = 75, Margin = new Thickness(4) };
            button.Click += (sender, e) => click();
            panel.Children.Add(button);
        }
    }
}

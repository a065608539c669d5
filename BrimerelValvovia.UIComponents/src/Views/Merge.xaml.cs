/*
 * Code-behind for a merge window: the constructor creates a MergeViewModel with a new
 * DialogService and sets it as DataContext, while a registered nullable-bool dependency property
 * drives the application-wide mouse cursor.
 */
using MvvmDialogs;
using System.Windows;
using System.Windows.Input;
using BrimerelValvovia.UIComponents.ViewModels;

namespace BrimerelValvovia.UIComponents.Views
{
    public partial class Merge : Window
    {

        /// <summary>
        /// Attached-style property: true shows the wait cursor, anything else, including null,
        /// clears the override.
        /// </summary>
        public static readonly DependencyProperty CurrentCursorProperty = DependencyProperty.Register(
           "CurrentCursor",
           typeof(bool?),
           typeof(Merge),
           new PropertyMetadata(CurrentCursorPropertyChanged));

        public static void SetCurrentCursor(UIElement element, bool? value)
        {
            element.SetValue(CurrentCursorProperty, value);
        }

        public static bool? GetCurrentCursor(UIElement element)
        {
            return (bool?)element.GetValue(CurrentCursorProperty);
        }

        /// <summary>
        /// Mouse.OverrideCursor applies to the whole application, so a true value on any element
        /// shows the wait cursor everywhere until false or null clears it; the callback fires only
        /// when the value actually changes.
        /// </summary>
        private static void CurrentCursorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            bool? value = e.NewValue as bool?;
            if (value == true)
                Mouse.OverrideCursor = Cursors.Wait;
            else
                Mouse.OverrideCursor = null;
        }

        public Merge()
        {
            InitializeComponent();


            // Each window instance gets its own view model and dialog service.
            var viewModel = new MergeViewModel(new DialogService());
            DataContext = viewModel;
        }
    }
}

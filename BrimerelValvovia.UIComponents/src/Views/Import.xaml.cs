/*
 * Import window code-behind that creates its view model with a dialog service and defines a
 * nullable-bool dependency property. Changing that property on any element sets or clears the
 * application-wide mouse cursor override, which shows a wait cursor while the value is true.
 */
using System.Windows;
using System.Windows.Input;
using BrimerelValvovia.UIComponents.ViewModels;

namespace BrimerelValvovia.UIComponents.Views
{
    /// <summary>
    /// Interaction logic for Import.xaml
    /// </summary>

    
    public partial class Import : Window
    {
        /// <summary>
        /// The change callback is static and ignores which element changed, so the most recent
        /// change on any element decides the cursor.
        /// </summary>
        public static readonly DependencyProperty CurrentCursorProperty = DependencyProperty.Register("CurrentCursor", typeof(bool?), typeof(Import), new PropertyMetadata(CurrentCursorPropertyChanged));



        public Import()
        {
            InitializeComponent();
            // Each window gets a new dialog service instance passed into its view model.
            DataContext = new ImportViewModel(new MvvmDialogs.DialogService());
        }

        /// <summary>
        /// Static accessor pair that lets the property be set or read on any UIElement.
        /// </summary>
        public static void SetCurrentCursor(UIElement element, bool? value)
        {
            element.SetValue(CurrentCursorProperty, value);
        }
        public static bool? GetCurrentCursor(UIElement element)
        {
            return (bool?)element.GetValue(CurrentCursorProperty);
        }

        private static void CurrentCursorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

            bool? _currentCursor = e.NewValue as bool?;

            // False and null both clear the override.
            if (_currentCursor == true)
            {
                // Mouse.OverrideCursor applies to the whole application, not only this window.
                Mouse.OverrideCursor = Cursors.Wait;
            }
            else
            {
                Mouse.OverrideCursor = null;
            }
        }

    }
}

/*
 * Code-behind for a search view whose constructors load the XAML layout, and one also builds a
 * SearchViewModel as the DataContext. Two dependency properties with static Get/Set accessors turn
 * bound values into side effects. A nullable bool switches the application-wide wait cursor, and a
 * CommunicatorMessage is copied into the message text and type of the Communicator found above the
 * control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrimerelValvovia.UIComponents.Classes;
using BrimerelValvovia.UIComponents.Controls;
using BrimerelValvovia.UIComponents.Interface;
using BrimerelValvovia.UIComponents.ViewModels;

namespace BrimerelValvovia.UIComponents.Views 
{
    /// <summary>
    /// Interaction logic for Search.xaml
    /// </summary>
    public partial class Search
    {
        /// <summary>
        /// Without a view model here, the DataContext comes from the parent or from XAML.
        /// </summary>
        public Search()
        {
            InitializeComponent();
        }

        public Search(IDefaultSearchParameters defaultOptions)
        {
            InitializeComponent();
            
            DataContext = new SearchViewModel(new MvvmDialogs.DialogService(), defaultOptions);
        }

        /// <summary>
        /// Registered on Search, but the static accessors accept any UIElement, so any element can
        /// carry it.
        /// </summary>
        public static readonly DependencyProperty CurrentCursorProperty = DependencyProperty.Register(
          "CurrentCursor", typeof(bool?), typeof(Search),
          new PropertyMetadata(CurrentCursorPropertyChanged));

        public static readonly DependencyProperty CommunicatorMessageProperty = DependencyProperty.Register(
          "CommunicatorMessage", typeof(CommunicatorMessage), typeof(Search),
          new PropertyMetadata(CommunicatorMessagePropertyChanged));

        public static void SetCurrentCursor(UIElement element, bool? value)
        {
            element.SetValue(CurrentCursorProperty, value);
        }

        public static bool? GetCurrentCursor(UIElement element)
        {
            return (bool?)element.GetValue(CurrentCursorProperty);
        }

        public static void SetCommunicatorMessage(UIElement element, CommunicatorMessage value)
        {
            element.SetValue(CommunicatorMessageProperty, value);
        }

        public static CommunicatorMessage GetCommunicatorMessage(UIElement element)
        {
            return (CommunicatorMessage)element.GetValue(CommunicatorMessageProperty);
        }

        /// <summary>
        /// Acts only when the target is a UserControl with a Communicator above it. A null or
        /// non-message value leaves the previous message showing.
        /// </summary>
        private static void CommunicatorMessagePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var uc = d as UserControl;
            if (uc == null) return;
            var communicator = uc.FindAncestor<Communicator>();
            if (communicator == null) return;

            if (!(e.NewValue is CommunicatorMessage m))
            {
                return;
            }

            communicator.MessageCommunicator.Message = m.MessageText;
            communicator.MessageCommunicator.MessageType = m.MessageType;
        }

        /// <summary>
        /// Mouse.OverrideCursor is global, so true shows the wait cursor across the whole
        /// application, whichever element set it.
        /// </summary>
        private static void CurrentCursorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            
            // Null and false both clear the override, so controls show their own cursors again.
            if (e.NewValue is bool value && value)
                Mouse.OverrideCursor = Cursors.Wait;
            else
                Mouse.OverrideCursor = null;
        }

    }
}

/*
 * Attaches to a Window and closes it when the bound CloseTrigger dependency property changes to
 * true, so a view model can close its view through a binding.
 */
using System.Windows;
using System.Windows.Interactivity;

namespace BrimerelValvovia.UIComponents.Behaviors
{
    // An interactive class that
    // closes the parent Window when the CloseTrigger is set to true

    public class CloseWindowBehavior : Behavior<Window>
    {
        #region Dependency Properties

        public static readonly DependencyProperty CloseTriggerProperty =
            DependencyProperty.Register("CloseTrigger", typeof (bool), typeof (CloseWindowBehavior),
                                        new PropertyMetadata(false, OnCloseTriggerChanged));

        public bool CloseTrigger
        {
            get { return (bool) GetValue(CloseTriggerProperty); }
            set { SetValue(CloseTriggerProperty, value); }
        }

        /// <summary>
        /// Static change callback registered in the property metadata; it passes the change to the
        /// instance handler only when the changed object is a CloseWindowBehavior.
        /// </summary>
        private static void OnCloseTriggerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CloseWindowBehavior source = d as CloseWindowBehavior;
            if (source != null)
                source.OnCloseTriggerChanged();
        }

        private void OnCloseTriggerChanged()
        {
            // Only a change to true closes the window, and a change back to false does nothing.
            if (CloseTrigger)
                AssociatedObject.Close();
        }

        #endregion
    }
}

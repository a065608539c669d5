using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System;

namespace BrimerelValvovia.UIComponents.Behaviors
{
    /// <summary>
    /// This class gives a control some ways to take action for different count presses by binding an ICommand
    /// This class was created to respond to multiple mouse clicks.
    /// EXAMPLE:
    /// <Button Content="Click Me!"
    ///             behaviors:MultiClickBehavior.SingleClickCommand="{Binding TogglePublisherFilterCommand}" 
    ///              behaviors:MultiClickBehavior.DoubleClickCommand="{Binding InterceptParentTreeControlClickCommand}"  />
    /// This affords the designer the ability to have a single control respond to an arbitrary number of commands.  
    /// For example, a single click may select an item, a double click may expand that item.
    /// </summary>
    public class MultiClickBehavior
    {
        #region Dependency Properties

        /// <summary>
        /// One timer per element; it holds off the single-click command until a second click can no
        /// longer arrive.
        /// </summary>
        public static readonly DependencyProperty ClickWaitTimer =
            DependencyProperty.RegisterAttached("Timer", typeof (DispatcherTimer), typeof (MultiClickBehavior));

        public static readonly DependencyProperty SingleClickCommand =
            DependencyProperty.RegisterAttached("SingleClickCommand", typeof (ICommand), typeof (MultiClickBehavior),
                                                new UIPropertyMetadata(null, CommandChanged));
        public static readonly DependencyProperty SingleClickCommandParameter =
            DependencyProperty.RegisterAttached("SingleClickCommandParameter", typeof(object), 
                                                typeof(MultiClickBehavior));

        public static readonly DependencyProperty DoubleClickCommand =
            DependencyProperty.RegisterAttached("DoubleClickCommand", typeof (ICommand),
                                                typeof (MultiClickBehavior),
                                                new UIPropertyMetadata(null, CommandChanged));
        public static readonly DependencyProperty DoubleClickCommandParameter =
            DependencyProperty.RegisterAttached("DoubleClickCommandParameter", typeof(object),
                                                typeof(MultiClickBehavior));

        /// <summary>
        /// Returns null until CommandChanged has created the timer for this element.
        /// </summary>
        private static DispatcherTimer GetClickWaitTimer(DependencyObject obj)
        {
            return (DispatcherTimer) obj.GetValue(ClickWaitTimer);
        }

        private static void SetClickWaitTimer(DependencyObject obj, DispatcherTimer timer)
        {
            obj.SetValue(ClickWaitTimer, timer);
        }

        public static ICommand GetSingleClickCommand(DependencyObject obj)
        {
            return (ICommand) obj.GetValue(SingleClickCommand);
        }

        public static void SetSingleClickCommand(DependencyObject obj, ICommand command)
        {
            obj.SetValue(SingleClickCommand, command);
        }
        public static object GetSingleClickCommandParameter(DependencyObject obj)
        {
            return obj.GetValue(SingleClickCommandParameter);
        }

        /// <summary>
        /// Accepts an ICommand although the property is typed object, so any command object is
        /// stored as the parameter.
        /// </summary>
        public static void SetSingleClickCommandParameter(DependencyObject obj, ICommand command)
        {
            obj.SetValue(SingleClickCommandParameter, command);
        }

        public static ICommand GetDoubleClickCommand(DependencyObject obj)
        {
            return (ICommand) obj.GetValue(DoubleClickCommand);
        }

        public static void SetDoubleClickCommand(DependencyObject obj, ICommand command)
        {
            obj.SetValue(DoubleClickCommand, command);
        }
        public static object GetDoubleClickCommandParameter(DependencyObject obj)
        {
            return obj.GetValue(DoubleClickCommandParameter);
        }

        /// <summary>
        /// Like the single-click setter, this takes an ICommand for an object-typed property.
        /// </summary>
        public static void SetDoubleClickCommandParameter(DependencyObject obj, ICommand command)
        {
            obj.SetValue(DoubleClickCommandParameter, command);
        }

        #endregion

        #region Helper Functions

        /// <summary>
        /// Depth-first search returning the first visual descendant of type T, or null if none or
        /// parent is null.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {
            // Confirm parent is valid. 
            if (parent == null) return null;

            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                // If the child is not of the request child type child
                if (!(child is T))
                {
                    // recursively drill down the tree
                    foundChild = FindChild<T>(child);
                    // Stops at the first match found in any subtree, so earlier siblings'
                    // descendants win over later siblings.
                    if (null != foundChild) break;
                }
                else
                {
                    foundChild = (T) child;
                    break;
                }
            }

            return foundChild;
        }

        /// <summary>
        /// Runs whenever either command changes, so the handler and timer setup must tolerate
        /// repeated calls.
        /// </summary>
        private static void CommandChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var targetElement = sender as UIElement;
            if (targetElement != null)
            {
                // Removing before adding keeps one handler even when both commands are set on the
                // same element.
                targetElement.RemoveHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(MouseLeftButtonDown));
                // Passing true also receives clicks that the control itself already marked
                // handled.
                targetElement.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(MouseLeftButtonDown), true);

                DispatcherTimer timer = GetClickWaitTimer(targetElement);
                // Reusing the stored timer avoids stacking several Tick handlers on one element.
                if (timer == null)
                {
                    timer = new DispatcherTimer {IsEnabled = false};
                    //This uses the default Windows setting. The double click interval is the maximum elapsed 
                    // time allowed between two consecutive clicks for a double click to be detected.
                    timer.Interval = new TimeSpan(0, 0, 0, 0, SystemInformation.DoubleClickTime);
                    // The lambda captures targetElement, so the timer and element keep each other
                    // alive.
                    timer.Tick += (s, args) =>
                                    {
                                        timer.Stop();
                                        // Commands are read at tick time, so a later rebinding is
                                        // picked up without recreating the timer.
                                        var command = targetElement.GetValue(SingleClickCommand) as ICommand;
                                        object commandParameter = targetElement.GetValue(SingleClickCommandParameter);
                                        // CanExecute receives the same command parameter that
                                        // Execute gets.
                                        if (command != null && command.CanExecute(commandParameter))
                                        {
                                            command.Execute(commandParameter);
                                        }
                                    };
                    SetClickWaitTimer(targetElement, timer);
                }
            }
        }

        /// <summary>
        /// The first click only starts the timer; a second within the interval runs the
        /// double-click command and cancels the pending single click.
        /// </summary>
        private static void MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // This is often triggered on a single click because WPF controls handle double-clicks differently
            // give an interval in the code that defines two clicks as either a single or double click
            var senderElement = sender as UIElement;
            if (senderElement != null)
            {
                DispatcherTimer timer = GetClickWaitTimer(senderElement);
                // Assumes CommandChanged already created the timer; a null timer here would throw.
                if (timer.IsEnabled)
                {
                    //The timer is started when a single control is clicked.
                    // If another click is triggered while the timer is started, it's a double click.
                    timer.Stop();
                    var command = senderElement.GetValue(DoubleClickCommand) as ICommand;
                    object commandParameter = senderElement.GetValue(DoubleClickCommandParameter);
                    // CanExecute and Execute both get the bound parameter.
                    if (command != null && command.CanExecute(commandParameter))
                    {
                        command.Execute(commandParameter);
                    }
                }
                else
                {
                    //If the timer was not already started, start it.
                    timer.Start();
                }
            }
        }

        #endregion
    }
}

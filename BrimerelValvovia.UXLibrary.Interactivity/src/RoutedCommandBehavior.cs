using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace BrimerelValvovia.UXLibrary.Interactivity
{
    /// <summary>
    /// Behavior that allows a Routed Command to be bound to an ICommand.
    /// </summary>
    public class RoutedCommandBehavior : Behavior<FrameworkElement>, ICommandSource
    {
        public static readonly DependencyProperty RoutedCommandProperty =
            DependencyProperty.Register("RoutedCommand", typeof(RoutedCommand), typeof(RoutedCommandBehavior));
        /// <summary>
        /// The command to bind to when the behavior is attached.
        /// </summary>
        public RoutedCommand RoutedCommand
        {
            get { return (RoutedCommand)GetValue(RoutedCommandProperty); }
            set { SetValue(RoutedCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets the command whose execute logic is invoked when the behavior associated with the command executes its own logic.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(RoutedCommandBehavior));
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }


        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(RoutedCommandBehavior));
        /// <summary>
        /// Gets or sets a user defined parameter that is passed to the command when the Command property is invoked.
        /// </summary>
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }


        public static readonly DependencyProperty CommandTargetProperty =
            DependencyProperty.Register("CommandTarget", typeof(IInputElement), typeof(RoutedCommandBehavior));
        /// <summary>
        /// Gets or sets the element on which to raise the specified command.
        /// </summary>
        public IInputElement CommandTarget
        {
            get { return (IInputElement)GetValue(CommandTargetProperty); }
            set { SetValue(CommandTargetProperty, value); }
        }

        private CommandBinding _commandBinding;

        protected override void OnAttached()
        {
            if (AssociatedObject != null && !AssociatedObject.CommandBindings.Contains(_commandBinding))
            {
                // Captures RoutedCommand as it is at attach time. Later changes to the property do
                // not rebind until the behavior is detached and attached again.
                _commandBinding = new CommandBinding(RoutedCommand, HandleExecuted, HandleCanExecute);
                AssociatedObject.CommandBindings.Add(_commandBinding);
            }
        }

        protected override void OnDetaching()
        {
            if (AssociatedObject != null && _commandBinding != null && AssociatedObject.CommandBindings.Contains(_commandBinding))
            {
                AssociatedObject.CommandBindings.Remove(_commandBinding);
            }
            // Cleared so that the next attach builds a new binding.
            _commandBinding = null;
        }

        private void HandleCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // With no Command bound, the routed command stays disabled on this element.
            if (Command == null)
            {
                e.CanExecute = false;
                return;
            }

            // A set CommandParameter overrides the parameter sent with the routed command, which
            // is used only when CommandParameter is null.
            object commandParameter = CommandParameter ?? e.Parameter;

            // A RoutedCommand is queried against CommandTarget so that it routes from there; any
            // other ICommand is called directly.
            RoutedCommand routedCommand = Command as RoutedCommand;
            e.CanExecute = routedCommand != null
                ? routedCommand.CanExecute(commandParameter, CommandTarget)
                : Command.CanExecute(commandParameter);
        }

        private void HandleExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (Command == null)
            {
                return;
            }

            object commandParameter = CommandParameter ?? e.Parameter;
            RoutedCommand routedCommand = Command as RoutedCommand;

            if (routedCommand != null)
            {
                routedCommand.Execute(commandParameter, CommandTarget);
            }
            else
            {
                Command.Execute(commandParameter);
            }

            // Marks the event handled so the routed command stops bubbling once it is forwarded,
            // including when the forwarded command is a RoutedCommand.
            e.Handled = true;
        }
    }
}

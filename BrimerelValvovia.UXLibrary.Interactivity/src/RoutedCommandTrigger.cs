/*
 * Turns a RoutedCommand into an interactivity trigger. When attached to a FrameworkElement, it
 * adds a CommandBinding for RoutedCommand to that element, so this trigger answers the command's
 * CanExecute and Executed routed events when they reach the element. On execution it runs the
 * optional inner Command first, then the trigger's actions, and then marks the event handled. The
 * binding is kept in _commandBinding from attach to detach so that the same instance can be
 * removed.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace BrimerelValvovia.UXLibrary.Interactivity
{
	public class RoutedCommandTrigger : TriggerBase<FrameworkElement>, ICommandSource
	{
		/// <summary>
		/// Holds the binding added in OnAttached so that OnDetaching can remove that exact
		/// instance.
		/// </summary>
		private CommandBinding _commandBinding;
		public static readonly DependencyProperty         RoutedCommandProperty = DependencyProperty.Register("RoutedCommand", typeof(RoutedCommand), typeof(RoutedCommandTrigger), new FrameworkPropertyMetadata(null));
		/// <summary>
		/// Defaults to true, so with no Command set the routed command stays enabled unless this
		/// flag is cleared.
		/// </summary>
		public static readonly DependencyProperty         CanExecuteProperty    = DependencyProperty.Register("CanExecute",    typeof(bool),           typeof(RoutedCommandTrigger), new PropertyMetadata(true));
		public static readonly DependencyProperty         CommandProperty       = DependencyProperty.Register("Command",       typeof(ICommand),       typeof(RoutedCommandTrigger), new PropertyMetadata(null));
		public static readonly DependencyProperty         CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(RoutedCommandTrigger), new PropertyMetadata(null));
		public static readonly DependencyProperty CommandTargetProperty = DependencyProperty.Register("CommandTarget", typeof(IInputElement), typeof(RoutedCommandTrigger), new PropertyMetadata(null));
		public RoutedCommand RoutedCommand { get { return (RoutedCommand)GetValue(RoutedCommandProperty); } set { SetValue(RoutedCommandProperty, value); } }
		public bool          CanExecute    { get { return (bool)       GetValue(CanExecuteProperty   );    } set { SetValue(CanExecuteProperty,    value); } }
		public ICommand      Command       { get { return (ICommand)   GetValue(CommandProperty      );    } set { SetValue(CommandProperty,       value); } }
		public object CommandParameter { get { return GetValue(CommandParameterProperty); } set { SetValue(CommandParameterProperty, value); } }
		public IInputElement CommandTarget { get { return (IInputElement)GetValue(CommandTargetProperty); } set { SetValue(CommandTargetProperty, value); } }
		protected override Freezable CreateInstanceCore() { return new RoutedCommandTrigger(); }
		protected override void OnAttached()
		{
			if (AssociatedObject != null && !AssociatedObject.CommandBindings.Contains(_commandBinding))
			{
				// HandleExecuted and HandleCanExecute run whenever RoutedCommand's Executed or
				// CanExecute routed events reach this element.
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
			_commandBinding = null;
		}
		private bool InvokeCommandCanExecute(CanExecuteRoutedEventArgs args)
		{
			if (Command == null) return true;
			// A CommandParameter set on the trigger wins over the routed one; for example, with
			// CommandParameter null and the command sent with parameter 5, the inner command gets
			// 5.
			object               param  = (CommandParameter ?? args.Parameter);
			RoutedCommand        routed = (Command as RoutedCommand);
			// A routed inner command is queried against CommandTarget rather than with the
			// parameter alone.
			if (routed != null) return routed.CanExecute(param, CommandTarget);
			return Command.CanExecute(param);
		}
		private void InvokeCommandExecute(ExecutedRoutedEventArgs args)
		{
			if (Command == null) return;
			object        param  = (CommandParameter ?? args.Parameter);
			RoutedCommand routed = (Command as RoutedCommand);
			if (routed == null) Command.Execute(param);
			else                routed.Execute(param, CommandTarget);
		}
		private void HandleCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Both the CanExecute flag and the inner Command must allow execution. With no
			// Command, only the CanExecute flag decides.
			e.CanExecute = CanExecute && InvokeCommandCanExecute(e);
		}
		private void HandleExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			InvokeCommandExecute(e);
			InvokeActions(e);
			// Stops the Executed event from routing on to bindings on ancestor elements once this
			// trigger has acted.
			e.Handled = true;
		}
	}
}

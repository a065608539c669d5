/*
 * Fires the trigger's actions when a given routed event reaches the associated UIElement, by
 * adding a handler for RoutedEvent on attach and removing it on detach.
 */
using System;
using System.Windows;
using System.Windows.Interactivity;

namespace BrimerelValvovia.UXLibrary.Interactivity
{
	public class RoutedEventTrigger : EventTriggerBase<UIElement>
	{
		public RoutedEvent RoutedEvent { get; set; }
		private readonly RoutedEventHandler _handler;
		/// <summary>
		/// One delegate is made per instance so that RemoveHandler receives the same handler
		/// AddHandler was given.
		/// </summary>
		public RoutedEventTrigger() { _handler = new RoutedEventHandler((sender, args) => OnEvent(args)); }
		protected override void OnAttached()
		{
			// With no RoutedEvent set, nothing is attached.
			if (RoutedEvent == null) return;
			UIElement item = (AssociatedObject as UIElement);
			if (item == null) throw new ArgumentException("Routed Event trigger can only be associated to UIElements.");
			                item.AddHandler(RoutedEvent, _handler);
		}
		protected override void OnDetaching()
		{
			if (RoutedEvent == null) return;
			UIElement item = (AssociatedObject as UIElement);
			if (item != null) item.RemoveHandler(RoutedEvent, _handler);
		}
		protected override Freezable CreateInstanceCore() { return new RoutedEventTrigger(); }
		protected override string GetEventName() { return RoutedEvent.Name; }
	}
}

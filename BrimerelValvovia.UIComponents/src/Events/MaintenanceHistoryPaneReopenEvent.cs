/*
 * Prism event carrying a WPF Visibility value to its subscribers.
 */
using Prism.Events;
using System.Windows;

namespace BrimerelValvovia.UIComponents.Events
{
    public class MaintenanceHistoryPaneReopenEvent : PubSubEvent<Visibility>
    {

    }
}

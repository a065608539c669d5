/*
 * Prism event carrying a WPF Visibility value from publisher to subscribers.
 */
using Prism.Events;
using System.Windows;
using System.Diagnostics.CodeAnalysis;


namespace BrimerelValvovia.UIComponents.Events
{
    [ExcludeFromCodeCoverage]
    public class MolPaneReopenEvent:PubSubEvent<Visibility>
    {
    }
}

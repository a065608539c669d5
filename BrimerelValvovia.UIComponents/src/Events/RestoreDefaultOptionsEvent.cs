/*
 * Prism event with an int payload, delivered to subscribers through the event aggregator.
 */
using Prism.Events;
using System.Diagnostics.CodeAnalysis;

namespace BrimerelValvovia.UIComponents.Events
{
    [ExcludeFromCodeCoverage]
    /// <summary>
    /// Defines RestoreDefaultOptionsEvent class
    /// </summary>
    public class RestoreDefaultOptionsEvent : PubSubEvent<int>
    { }
}

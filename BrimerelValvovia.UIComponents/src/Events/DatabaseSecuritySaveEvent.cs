/*
 * Prism event with an int payload, published and subscribed through the event aggregator.
 */
using Prism.Events;
using System.Diagnostics.CodeAnalysis;


namespace BrimerelValvovia.UIComponents.Events
{
    [ExcludeFromCodeCoverage]
    /// <summary>
    /// Defines DatabaseSecuritySaveEvent class
    /// </summary>
    public class DatabaseSecuritySaveEvent : PubSubEvent<int>
    { }
}

/*
 * Prism event carrying an int payload, which publishers and subscribers share through the event
 * aggregator.
 */
using Prism.Events;
using System.Diagnostics.CodeAnalysis;

namespace BrimerelValvovia.UIComponents.Events
{
    [ExcludeFromCodeCoverage]
    /// <summary>
    /// Defines DataBaseModifiedEvent class
    /// </summary>
    public class DataBaseModifiedEvent : PubSubEvent<int>
    { }
}

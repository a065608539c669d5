/*
 * Prism event with an int payload that subscribers receive when it is published.
 */
using Prism.Events;
using System.Diagnostics.CodeAnalysis;

namespace BrimerelValvovia.UIComponents.Events
{
    [ExcludeFromCodeCoverage]
    /// <summary>
    /// Defines SaveDefaultRecalOptionsEvent class
    /// </summary>
    public class SaveDefaultRecalOptionsEvent : PubSubEvent<int>
    { }
}

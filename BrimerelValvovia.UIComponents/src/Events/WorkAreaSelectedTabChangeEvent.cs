/*
 * Prism event carrying a string payload, which subscribers receive through the event aggregator.
 */
using Prism.Events;
using System.Diagnostics.CodeAnalysis;

namespace BrimerelValvovia.UIComponents.Events
{
    [ExcludeFromCodeCoverage]
    /// <summary>
    /// Defines WorkAreaSelectedTabChangeEvent class
    /// </summary>
    public class WorkAreaSelectedTabChangeEvent:PubSubEvent<string>
    {
    }
}

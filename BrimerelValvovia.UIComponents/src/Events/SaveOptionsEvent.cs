/*
 * Prism event whose payload is a SaveDefaultValuesArgs instance, handed to each subscriber when it
 * is published.
 */
using Prism.Events;
using BrimerelValvovia.UIComponents.EventArguments;
using System.Diagnostics.CodeAnalysis;

namespace BrimerelValvovia.UIComponents.Events
{
    [ExcludeFromCodeCoverage]
    /// <summary>
    /// Defines SaveOptionsEvent class
    /// </summary>
    public class SaveOptionsEvent: PubSubEvent<SaveDefaultValuesArgs>
    {
    }
}

/*
 * Prism event whose payload is a list of string-keyed object pairs, so subscribers receive the
 * list instance the publisher sends.
 */
using System.Collections.Generic;
using Prism.Events;
using System.Diagnostics.CodeAnalysis;

namespace BrimerelValvovia.UIComponents.Events
{
    [ExcludeFromCodeCoverage]
    /// <summary>
    /// Defines the class SearchViewFilterChangeEvent
    /// </summary>
    public class SearchViewFilterChangeEvent : PubSubEvent<List<KeyValuePair<string,object>>>
    { }
}

/*
 * Prism event carrying a Boolean payload, delivered through the event aggregator to its
 * subscribers.
 */
using System;
using Prism.Events;
using System.Diagnostics.CodeAnalysis;

namespace BrimerelValvovia.UIComponents.Events
{
    [ExcludeFromCodeCoverage]
    /// <summary>
    /// Defines SetEditTabVisibilityEvent class
    /// </summary>
    public class SetEditTabVisibilityEvent:PubSubEvent<Boolean>
    { }
}

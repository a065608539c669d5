/*
 * Prism event whose payload is a DatabaseSecurity instance, delivered through the event aggregator
 * to its subscribers.
 */
using Prism.Events;
using BrimerelValvovia.UIComponents.Classes;
using System.Diagnostics.CodeAnalysis;


namespace BrimerelValvovia.UIComponents.Events
{
    [ExcludeFromCodeCoverage]
    /// <summary>
    /// Defines DataBaseSecurityEvent class
    /// </summary>
    public class DataBaseSecurityEvent:PubSubEvent<DatabaseSecurity>
    { }
}

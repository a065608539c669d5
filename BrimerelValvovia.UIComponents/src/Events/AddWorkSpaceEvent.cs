/*
 * Prism event carrying an int payload between publishers and subscribers.
 */
using Prism.Events;
using System.Diagnostics.CodeAnalysis;

namespace BrimerelValvovia.UIComponents.Events
{
    [ExcludeFromCodeCoverage]
    public class AddWorkSpaceEvent : PubSubEvent<int>
    {
    }
}

/*
 * Prism event carrying a Boolean flag from publisher to subscribers.
 */
using System;
using Prism.Events;
using System.Diagnostics.CodeAnalysis;

namespace BrimerelValvovia.UIComponents.Events
{
    [ExcludeFromCodeCoverage]
    public class RevokeDialogueEvent:PubSubEvent<Boolean>
    { }
}

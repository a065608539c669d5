/*
 * Prism event whose payload is a SearchViewModel, so subscribers get the view model object the
 * publisher passes.
 */
using Prism.Events;
using BrimerelValvovia.UIComponents.ViewModels;
using System.Diagnostics.CodeAnalysis;

namespace BrimerelValvovia.UIComponents.Events
{
    [ExcludeFromCodeCoverage]
    /// <summary>
    /// Defines the class SearchViewTabHeaderEvent
    /// </summary>
    public class SearchViewTabHeaderEvent:PubSubEvent<SearchViewModel>
    {
    }
}

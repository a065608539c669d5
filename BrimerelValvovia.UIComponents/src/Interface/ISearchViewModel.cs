/*
 * Lets callers push a compound class selection into a search view model.
 */
using System.Collections.ObjectModel;

namespace BrimerelValvovia.UIComponents.Interface
{
    public interface ISearchViewModel
    {
        void SetSelectedCompoundClasses(ObservableCollection<object> selectedCompoundClasses);
    }
}

/*
 * Lets other components push selections of compound classes, fragmentation types and curated
 * spectra into a browse view model, and turn retention-time averaging on over a range or off.
 */
using System.Collections.ObjectModel;

namespace BrimerelValvovia.UIComponents.Interface
{
    public interface IBrowseViewModel
    {
        void SetSelectedCompoundClasses(ObservableCollection<object> selectedCompoundClasses);
        void SetSelectedFragmentationType(ObservableCollection<object> selectedFragmentationType);
        void SetSelectedCuratedSpectrum(ObservableCollection<object> selectedCuratedSpectrum);
        void PerformAveraging(double startRetentionTime, double endRetentionTime);
        void DisableAveragingMode(double retentionTime);
    }
}

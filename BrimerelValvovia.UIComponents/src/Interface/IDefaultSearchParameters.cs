/*
 * Search settings: tolerances with their units, precursor mass, filters, score cut-off, intensity
 * threshold, chosen files, compound classes, search algorithm and hit count, together with
 * GetDefaultValues and GetSearchOptionsFilePath.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BrimerelValvovia.LibrarySearch.SearchCore;

namespace BrimerelValvovia.UIComponents.Interface
{
    /// <summary>
    /// Defines all the methods and properties that an IO class fetches for default search parameters.
    /// </summary>
    public interface IDefaultSearchParameters
    {
        double FragmentTolerance { get; set; }

        double PrecursorTolerance { get; set; }

        double PrecursorMass { get; set; }

        ObservableCollection<string> CompoundClasses { get; set; }

        string FilterText { get; set; }

        string SelectedFilterCategory { get; set; }

        /// <summary>
        /// Tolerance units are free text, not an enum, so producers and consumers of these values
        /// must agree on the same spellings.
        /// </summary>
        string SelectedFragmentToleranceUnit { get; set; }

        string PrecursorToleranceUnit { get; set; }

        int ScoreCutOff { get; set; }

        bool IsIntensityTresholdOn { get; set; }

        ObservableCollection<string> CuratedSpectrum { get; set; }

        bool IsAutomaticFragmentToleranceChecked { get; set; }

        bool IsAutomaticIntensityChecked { get; set; }

        bool IsIgnorePrecursorChecked { get; set; }

        List<string> SelectedFiles { get; set; }

        /// <summary>
        /// Items are typed object, unlike the string CompoundClasses, which matches the object
        /// collections that SetSelectedCompoundClasses takes on the browse and search view models.
        /// </summary>
        ObservableCollection<object> SelectedCompoundClasses { get; set; }

        SearchAlgorithm SearchAlgorithm { get; set; }

        void GetDefaultValues();

        string SearchMethod { get; set; }

        string DataBaseName { get; set; }

        string GetSearchOptionsFilePath();

        int SearchHits { get; set; }
        
        double IntensityTreshold { get; set; }
    }
}

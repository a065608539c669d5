namespace BrimerelValvovia.UIComponents.Classes {
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using BrimerelValvovia.LibrarySearch.SearchCore;
    using BrimerelValvovia.UIComponents.Constants;
    using BrimerelValvovia.UIComponents.Interface;

    /// <summary>
    /// Default library-search options of the options screen; saved with XmlSerializer.
    /// </summary>
    public class DefaultSearchParameters : IDefaultSearchParameters {
        public double FragmentTolerance { get; set; }

        public double PrecursorTolerance { get; set; }

        public double PrecursorMass { get; set; }

        public ObservableCollection<string> CompoundClasses { get; set; }

        public string FilterText { get; set; }

        public string SelectedFilterCategory { get; set; }

        public string SelectedFragmentToleranceUnit { get; set; }

        public string PrecursorToleranceUnit { get; set; }

        public int ScoreCutOff { get; set; }

        public bool IsIntensityTresholdOn { get; set; }

        public ObservableCollection<string> CuratedSpectrum { get; set; }

        public bool IsAutomaticFragmentToleranceChecked { get; set; }

        public bool IsAutomaticIntensityChecked { get; set; }

        public bool IsIgnorePrecursorChecked { get; set; }

        public List<string> SelectedFiles { get; set; }

        public ObservableCollection<object> SelectedCompoundClasses { get; set; }

        public SearchAlgorithm SearchAlgorithm { get; set; }

        public string SearchMethod { get; set; }

        public string DataBaseName { get; set; }

        public int SearchHits { get; set; }

        public double IntensityTreshold { get; set; }

        /// <summary>
        /// Overwrites every option with its factory value.
        /// </summary>
        public void GetDefaultValues() {
            this.FragmentTolerance = 10;
            this.SelectedFragmentToleranceUnit = LibrarySearchDB.PPM;
            this.PrecursorTolerance = 0.05;
            this.PrecursorToleranceUnit = LibrarySearchDB.AMU;
            this.PrecursorMass = 0;
            this.CompoundClasses = new ObservableCollection<string>();
            this.CuratedSpectrum = new ObservableCollection<string>();
            this.SelectedCompoundClasses = new ObservableCollection<object>();
            this.FilterText = string.Empty;
            this.SelectedFilterCategory = "None";
            this.ScoreCutOff = 50;
            this.SearchHits = 10;
            this.IsIntensityTresholdOn = false;
            this.IntensityTreshold = 0;
            this.IsAutomaticFragmentToleranceChecked = true;
            this.IsAutomaticIntensityChecked = true;
            this.IsIgnorePrecursorChecked = false;
            this.SelectedFiles = new List<string>();
            this.SearchAlgorithm = SearchAlgorithm.High;
            this.SearchMethod = "Forward Search";
            this.DataBaseName = string.Empty;
        }

        public string GetSearchOptionsFilePath() {
            return Path.Combine(ApplicationConstants.GetSettingsFolder(), "DefaultSearchParams.xml");
        }
    }
}

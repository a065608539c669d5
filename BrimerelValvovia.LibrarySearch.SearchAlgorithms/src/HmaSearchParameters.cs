using System;

namespace BrimerelValvovia.LibrarySearch.SearchAlgorithms
{
    /// <summary>
    /// Settings of a keyed search (ConstructKeyAndSearchDatabase). The store owns one live instance.
    /// Limit or Offset of 0 or less means no paging.
    /// </summary>
    [Serializable]
    public class HmaSearchParameters
    {
        public SearchKey SearchKey { get; set; } = SearchKey.All;
        public SearchDirection Direction { get; set; }
        public int NumberOfPeaksToUse { get; set; } = 10;
        public ulong PrimaryKeyStart { get; set; }
        public ulong PrimaryKeyEnd { get; set; }
        public string SearchString { get; set; } = string.Empty;
        public double SearchValue { get; set; }
        public double LowMass { get; set; }
        public double HighMass { get; set; }
        public double MinValue { get; set; }
        public double MaxValue { get; set; }
        public object SelectedCompoundClasses { get; set; }
        public object SelectedFrgamentationMode { get; set; }
        public object SelectedCuratedSpectrum { get; set; }
        public int Limit { get; set; }
        public int Offset { get; set; }
        /// <summary>
        /// Whether searches load the peak arrays of the spectra.
        /// </summary>
        public bool ReadSpectrum { get; set; } = true;
        public string DatabaseName { get; set; } = string.Empty;
    }
}

namespace RenriNor.MassFrontier.Search.Spectra
{
    /// <summary>
    /// Specifies parameters used in the spectral docking search 
    /// </summary>
    public class SpectrumSearchParameters
    {
        /// <summary>
        /// Specifies whether search is based on the nominal (identity search) or accurate masses.
        /// </summary>
        public bool IdentitySearch;
        /// <summary>
        /// Specifies whether to align the spectra before comparisor
        /// </summary>
        public bool AlignSpectra;
        /// <summary>
        /// Specifies simmilarity trashhold. If similarity value is belw the threashold, this search result is ignored
        /// </summary>
        public double Threshold;
        /// <summary>
        /// Specifies only N highest peaks that will be taken into account
        /// </summary>
        public int NHighestPeaks;
        /// <summary>
        /// Specifies how strongly the peaks within the range are matching
        /// </summary>
        public double AccuracyFactor;
        ///  <summary>
        /// Initializes an instance of SpectrumSearchParameters class
        ///  </summary>
        public SpectrumSearchParameters()
        {
            // Fields are reset through one private helper so the constructor and SetDefault always
            // agree on the defaults.
            SetDefaultValues();
        }

        /// <summary>
        /// Sets the docking search parameters
        /// </summary>
        public virtual void SetDefault()
        {
            // Virtual so derived parameter sets can reset their own fields; the base defaults are
            // still applied through the private helper.
            SetDefaultValues();
        }

        private void SetDefaultValues()
        {
            // Defaults mean accurate-mass search, no alignment, no threshold, every peak counted
            // (zero disables the top-N cut) and an accuracy factor of one.
            IdentitySearch = false;
            AlignSpectra = false;
            Threshold = 0;
            NHighestPeaks = 0;
            AccuracyFactor = 1;
        }
    }
}

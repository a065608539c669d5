namespace BrimerelValvovia.UIComponents.Interface
{
    /// <summary>
    /// Defines all necessary methods and properties that
    /// will be used to make the spectra duplicates removal
    /// These will probably be needed per database file
    /// </summary>
    public interface IDuplicateSpectra
    {
        /// <summary>
        /// Average and best spectrum look like alternative ways to merge duplicates.
        /// </summary>
        bool AverageSpectrumSelected { get; set; }
        bool BestSpectrumSelected { get; set; }
        /// <summary>
        /// Each checked flag adds one field to the duplicate-spectrum comparison.
        /// </summary>
        bool Precursor_mz_Checked { get; set; }
        bool Polarity_Checked { get; set; }
        bool Ionization_Mode_Checked { get; set; }
        bool Profile_Centroid_Checked { get; set; }
        bool Mass_Analyzer_Checked { get; set; }
        bool Fragmentation_Mode_Checked { get; set; }
        bool Collision_Energy_Checked { get; set; }
        bool Retention_Time_Checked { get; set; }
        bool Scan_Number_Checked { get; set; }
        bool Raw_file_name_Checked { get; set; }
        bool Creation_date_Checked { get; set; }

        /// <summary>
        /// Read with Precursor_Tolerance_Unit.
        /// </summary>
        double Precursor_Tolerance { get; set; }
        double Retention_Time_Tolerance { get; set; }
        string Precursor_Tolerance_Unit { get; set; }

        /// <summary>
        /// Open parameter from user's selection of DefaultMapOptions.xml 
        /// </summary>
        string GetDefaultMapOptionsFilePath();

        /// <summary>
        /// Loads the stored defaults into these properties.
        /// </summary>
        void GetDefaultMapOptionsValues();
    }
}

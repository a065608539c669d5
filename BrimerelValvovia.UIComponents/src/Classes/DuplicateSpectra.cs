/*
 * Holds yes/no switches, two numeric tolerances and a unit string that describe how duplicate
 * entries are treated, plus two helpers. One helper resets every setting to a fixed default and
 * the other builds a settings file path, creating folders as needed. Neither reads nor writes that
 * file, so loading and saving are left to callers.
 */
namespace BrimerelValvovia.UIComponents.Classes {
    using System;
    using BrimerelValvovia.UIComponents.Interface;

    public class DuplicateSpectra : IDuplicateSpectra {
        #region PUBLIC PROPS

        /// <summary>
        /// The defaults make this and BestSpectrumSelected opposites, but nothing here keeps them
        /// exclusive, so a caller can set both true.
        /// </summary>
        public bool AverageSpectrumSelected { get; set; }

        public bool BestSpectrumSelected { get; set; }

        public bool Precursor_mz_Checked { get; set; }

        public bool Polarity_Checked { get; set; }

        public bool Ionization_Mode_Checked { get; set; }

        public bool Profile_Centroid_Checked { get; set; }

        public bool Mass_Analyzer_Checked { get; set; }

        public bool Fragmentation_Mode_Checked { get; set; }

        public bool Collision_Energy_Checked { get; set; }

        public bool Retention_Time_Checked { get; set; }

        public bool Scan_Number_Checked { get; set; }

        public bool Raw_file_name_Checked { get; set; }

        public bool Creation_date_Checked { get; set; }

        /// <summary>
        /// Read in the unit named by Precursor_Tolerance_Unit; the defaults pair 0.05 with "amu".
        /// </summary>
        public double Precursor_Tolerance { get; set; }

        public double Retention_Time_Tolerance { get; set; }

        public string Precursor_Tolerance_Unit { get; set; }

        #endregion PUBLIC PROPS

        #region METHODS

        /// <summary>
        /// Each missing folder level is created in turn, so the returned file's directory exists on
        /// return and a caller can write there directly. CreateDirectory throws if the profile
        /// folder can't be written.
        /// </summary>
        public string GetDefaultMapOptionsFilePath() {
            string mdaasSettingsDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
            mdaasSettingsDir = System.IO.Path.Combine(mdaasSettingsDir, "Brimerel Scientific");
            if (!System.IO.Directory.Exists(mdaasSettingsDir)) {
                System.IO.Directory.CreateDirectory(mdaasSettingsDir);
            }
            mdaasSettingsDir = System.IO.Path.Combine(mdaasSettingsDir, "mzVault");
            if (!System.IO.Directory.Exists(mdaasSettingsDir)) {
                System.IO.Directory.CreateDirectory(mdaasSettingsDir);
            }
            return System.IO.Path.Combine(mdaasSettingsDir, "DuplicateSpectraParams.xml");
        }

        /// <summary>
        /// Overwrites every property, so calling it after loading saved values discards them. It
        /// returns nothing despite its name.
        /// </summary>
        public void GetDefaultMapOptionsValues() {
            this.AverageSpectrumSelected = true;
            this.BestSpectrumSelected = false;

            this.Precursor_mz_Checked = true;
            this.Polarity_Checked = true;
            this.Ionization_Mode_Checked = true;
            this.Profile_Centroid_Checked = true;
            this.Mass_Analyzer_Checked = true;
            this.Fragmentation_Mode_Checked = true;
            this.Collision_Energy_Checked = true;
            this.Retention_Time_Checked = false;
            this.Scan_Number_Checked = false;
            this.Raw_file_name_Checked = false;
            this.Creation_date_Checked = false;
            this.Precursor_Tolerance_Unit = "amu";
            this.Precursor_Tolerance = 0.05;
            this.Retention_Time_Tolerance = 0.05;
        }
        #endregion METHODS
    }
}

namespace BrimerelValvovia.UIComponents.Classes {
    using System.IO;
    using BrimerelValvovia.UIComponents.Constants;
    using BrimerelValvovia.UIComponents.Interface;

    /// <summary>
    /// Adduct, polarity, charge and the compound-list columns used when a compound database is
    /// mapped; saved with XmlSerializer.
    /// </summary>
    public class DatabaseFieldsMapParams : IDatabaseFieldsMapParams {
        public int AdductToUse { get; set; }

        public int PolarityToUse { get; set; }

        public int? Charge { get; set; }

        /// <summary>
        /// Five entries, each a CompoundList value.
        /// </summary>
        public int[] CompoundListToUse { get; set; } = new int[5];

        public string GetDefaultMapOptionsFilePath() {
            return Path.Combine(ApplicationConstants.GetSettingsFolder(), "DatabaseFieldsMapParams.xml");
        }

        public void GetDefaultMapOptionsValues() {
            this.AdductToUse = 0;
            this.PolarityToUse = 0;
            this.Charge = 1;
            this.CompoundListToUse = new int[5];
        }
    }
}

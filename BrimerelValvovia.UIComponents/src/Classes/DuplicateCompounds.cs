namespace BrimerelValvovia.UIComponents.Classes {
    using System.IO;
    using BrimerelValvovia.UIComponents.Constants;
    using BrimerelValvovia.UIComponents.Interface;

    /// <summary>
    /// Fields compared when duplicate compounds are removed; saved with XmlSerializer.
    /// </summary>
    public class DuplicateCompounds : IDuplicateCompounds {
        public bool CompoundClass { get; set; }

        public bool CompoundName { get; set; }

        public bool Formula { get; set; }

        public bool NeutralMass { get; set; }

        public bool InChiString { get; set; }

        public bool Smiles { get; set; }

        public bool molFile { get; set; }

        /// <summary>
        /// Number of ticked fields.
        /// </summary>
        public int Count { get; set; }

        public bool DiscardMetadata { get; set; }

        public bool FillCompoundMetadata { get; set; }

        public string GetDefaultMapOptionsFilePath() {
            return Path.Combine(ApplicationConstants.GetSettingsFolder(), "DuplicateCompoundsParams.xml");
        }

        public void GetDefaultMapOptionsValues() {
            this.CompoundClass = false;
            this.CompoundName = true;
            this.Formula = true;
            this.NeutralMass = false;
            this.InChiString = false;
            this.Smiles = false;
            this.molFile = false;
            this.Count = 2;
            this.DiscardMetadata = false;
            this.FillCompoundMetadata = false;
        }
    }
}

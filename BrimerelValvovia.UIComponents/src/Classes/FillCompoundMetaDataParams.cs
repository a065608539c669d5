namespace BrimerelValvovia.UIComponents.Classes {
    using System.IO;
    using BrimerelValvovia.UIComponents.Constants;

    /// <summary>
    /// Options for filling empty compound fields; saved with XmlSerializer. Entry 4 of the list means
    /// no field.
    /// </summary>
    public class FillCompoundMetaDataParams {
        public FillCompoundMetaDataParams() {
            this.GetDefaultFillCompoundMetaDataParamsValues();
        }

        public int Charge { get; set; }

        public int[] CompoundMetaDataListToUse { get; set; }

        public bool FillUsingChemSpider { get; set; }

        public bool FillUsingChemSpiderEnable { get; set; }

        public bool OverWriteExistingData { get; set; }

        public string GetFillCompoundMetaParamsFilePath() {
            return Path.Combine(ApplicationConstants.GetSettingsFolder(), "FillCompoundMetaDataParams.xml");
        }

        public void GetDefaultFillCompoundMetaDataParamsValues() {
            this.Charge = 10;
            this.CompoundMetaDataListToUse = new[] { 0, 1, 2, 3, 4 };
            this.FillUsingChemSpider = false;
            this.FillUsingChemSpiderEnable = false;
            this.OverWriteExistingData = true;
        }
    }
}

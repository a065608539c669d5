namespace BrimerelValvovia.UIComponents.Interface
{
    /// <summary>
    /// Defines all necessary methods and properties that
    /// will be used to make the compound duplicates removal
    /// These will probably be needed per database file
    /// </summary>
    public interface IDuplicateCompounds
    {
        /// <summary>
        /// Each flag selects a field used to decide whether two compounds are duplicates.
        /// </summary>
        bool CompoundClass { get; set; }

        bool CompoundName { get; set; }

        bool Formula { get; set; }

        bool NeutralMass { get; set; }

        bool InChiString { get; set; }

        bool Smiles { get; set; }

        bool molFile { get; set; }

        /// <summary>
        /// An integer count alongside the field flags.
        /// </summary>
        int Count { get; set; }

        bool DiscardMetadata { get; set; }

        bool FillCompoundMetadata { get; set; }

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

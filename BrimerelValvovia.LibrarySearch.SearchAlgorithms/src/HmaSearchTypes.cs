using System;

namespace BrimerelValvovia.LibrarySearch.SearchAlgorithms
{

    /// <summary>
    /// An indexing keys available for use with controlling search operations.
    /// </summary>
    public enum KeyIndex
    {
        /// <summary>
        /// Index on the primary database key.
        /// </summary>
        DbKey,
        Compound,
        Formula,
        ScanFilter,
        PeptideSequence,
        CasId,
        Tag,
        Rt,
        PrecursorMass,
        NeutralMass,
        /// <summary>
        /// Index on peak masses.
        /// </summary>
        PeakMass
    }

    /// <summary>
    /// Write actions that the UpdateOrAddNewRecord and UpdateRecord overloads use.
    /// </summary>
    public enum WriteOperation
    {
        /// <summary>
        /// Write a new spectrum.
        /// </summary>
        WriteSpectrum,
        UpdateSpectrum,
        UpdateCompound,
        /// <summary>
        /// Write a maintenance record.
        /// </summary>
        WriteMaintenaceRecord,
        UpdateMaintenanceRecord,
        Insert,
        Update,
        Updating
    }

    /// <summary>
    /// Field or mode that a search or filter matches on. The Partial members match by prefix.
    /// Invalid is pinned to 27, which is the next value after ScanFilterFields, so members added
    /// before it would collide with it.
    /// </summary>
    public enum SearchKey
    {
        CompoundName,
        CompoundClass,
        PartialCompoundName,    // search for key starting with compoundname_%
        FormulaName,
        PartialFormulaName,     // search for key starting with formula_%
        ScanFilter,
        PartialScanFilter,
        PeptideSequence,
        PartialPeptideSequence, // search for key starting with peptideSequence_%
        CasName,
        PartialCasName,         // search for key starting with casName_%
        Tag,
        PartialTagName,         // search for key starting with tag_%
        PrecursorMass,
        PrecursorMassRange,
        NeutralMass,
        Rt,
        SequentialKey,          // whatever is the logical sequence of the data
        /// <summary>
        /// A custom SQL expression.
        /// </summary>
        CustomExpression,       // a custom SQL expression possibly with references to composite index keys
        Compound,
        CuratedSpectra,
        CollisionEnergy,
        FragmentationMode,
        RtRange,
        CompoundId,
        mzCloudId,
        ScanFilterFields,
        Invalid = 27,
        MassZ,
        PrecursorMassZ,
        RetentionTime,
        ScanNumber,
        SpectrumID,
        SpectralMatch,
        PrimaryKey,
        PrimaryKeyRange,
        SpectralDatabasePrimaryKey,
        SequentialIndex,
        SequentialRecord,
        KeywordSearch,
        Formula,
        Filter,
        PrecursorMz,
        Curate,
        LowToHighAccurateMass,
        All,
        Unknown
    }

    /// <summary>
    /// Enum to find out if user wants to search forwards or backwards. 
    /// </summary>
    public enum SearchDirection
    {
        /// <summary>
        /// The forward
        /// </summary>
        Forward,
        /// <summary>
        /// The reverse
        /// </summary>
        Reverse,
        ForwardSearch = Forward,
        ReverseSearch = Reverse
    }
}

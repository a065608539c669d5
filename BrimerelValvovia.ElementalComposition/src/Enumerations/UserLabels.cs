/*
 * Defines the named options of the elemental composition and data browser settings, with each
 * member tagged with the display text that EnumExtensions reads and parses. Many enums add alias
 * members that reuse an earlier value and repeat its description. Because of this, converting a
 * value to text or parsing text back to a value lands on the same number whichever alias is
 * involved.
 */
using System.ComponentModel;

namespace BrimerelValvovia.ElementalComposition.Enumerations
{
    /// <summary>
    /// Values are single bits, but without a Flags attribute a combination such as Fragmented |
    /// Merged (3) has no name, so GetDescription returns "3".
    /// </summary>
    public enum LabelOptions
    {
        [Description("None")]
        None = 0x0,
        [Description("Fragmented")]
        Fragmented = 0x1,
        [Description("Merged")]
        Merged = 0x2,
        [Description("Reference")]
        Reference = 0x4,
        [Description("Exception")]
        Exception = 0x8,
        [Description("Modified")]
        Modified = 0x10,
        [Description("Saturated")]
        Saturated = 0x20
    }

    /// <summary>
    /// Members 0 to 10 name compound fields, and the upper-case and alternative names below reuse
    /// those values; 11 to 19 are compound list categories. An unmatched description parses to
    /// None, the zero member.
    /// </summary>
    public enum CompoundList
    {
        [Description("None")]
        None = 0,
        [Description("RT Range")]
        RTRange = 1,
        [Description("Compound Class")]
        CompoundClass = 2,
        [Description(".mol File Url")]
        molFileUrl = 3,
        [Description("CAS ID")]
        CASID = 4,
        [Description("ChemSpider ID")]
        ChemSpiderID = 5,
        [Description("HMDB ID")]
        HMDBID = 6,
        /// <summary>
        /// Description lookup is exact, so this entry is found only with its trailing space
        /// included; "KEGG ID" without it parses to None.
        /// </summary>
        [Description("KEGG ID ")]
        KEGGID = 7,
        [Description("PubChem ID")]
        PubChemID = 8,
        [Description("Tag")]
        Tag = 9,
        [Description("mzCloudId")]
        mzCloudId = 10,
        [Description("None")]
        NONE = None,
        [Description("RT Range")]
        RTRANGE = RTRange,
        [Description("Compound Class")]
        COMPOUNDCLASS = CompoundClass,
        [Description("Compound Class")]
        ClassificationText = CompoundClass,
        [Description(".mol File Url")]
        STRUCTURE = molFileUrl,
        [Description(".mol File Url")]
        MOLFile = molFileUrl,
        [Description("ChemSpider ID")]
        CHEMSPIDERID = ChemSpiderID,
        [Description("ChemSpider ID")]
        ChemSpider = ChemSpiderID,
        [Description("HMDB ID")]
        HMDB = HMDBID,
        [Description("KEGG ID ")]
        KEGG = KEGGID,
        [Description("PubChem ID")]
        PUBCHEMID = PubChemID,
        [Description("Tag")]
        TAG = Tag,
        [Description("mzCloudId")]
        mzCloudID = mzCloudId,
        // Compound lists a database can be mapped to.
        [Description("Additives")]
        Additives = 11,
        [Description("Adducts")]
        Adducts = 12,
        [Description("Core Pesticides")]
        CorePesticides = 13,
        [Description("Drugs")]
        Drugs = 14,
        [Description("Industrials")]
        Industrials = 15,
        [Description("Mammals")]
        Mammals = 16,
        [Description("Metabolites")]
        Metabolites = 17,
        [Description("Natural")]
        Natural = 18,
        [Description("Peptides")]
        Peptides = 19
    };

    /// <summary>
    /// None is 4 here, so an unmatched description parses to CompoundName (0), not to None. The
    /// trailing space in "Compound Name " is part of the text a lookup must match.
    /// </summary>
    public enum CompoundMetadata
    {
        [Description("Compound Name ")]
        CompoundName = 0,
        [Description("Chemical Formula")]
        ChemicalFormula = 1,
        [Description("InChi Key")]
        InchiKey = 2,
        [Description("Smiles")]
        Smiles = 3,
        [Description("None")]
        None = 4,
        // The names the metadata views use for the same four fields and for no field.
        [Description("Compound Name ")]
        Description = CompoundName,
        [Description("Chemical Formula")]
        FormulaMoiety = ChemicalFormula,
        [Description("InChi Key")]
        FormulaWeight = InchiKey,
        [Description("Smiles")]
        MonoisotopicMass = Smiles,
        [Description("None")]
        NA = None
    }

    /// <summary>
    /// Numbering starts at 1, so the zero value returned for an unmatched description is not one of
    /// these labels.
    /// </summary>
    public enum UserLabels
    {
        [Description("UserLabel1")]
        UserLabel1 = 1,
        [Description("UserLabel2")]
        UserLabel2 = 2,
        [Description("UserLabel3")]
        UserLabel3 = 3,
        [Description("UserLabel4")]
        UserLabel4 = 4,
        [Description("UserLabel5")]
        UserLabel5 = 5
    }

    /// <summary>
    /// Every member has a description, so lookups never fall back to names:
    /// GetValueFromDescription("PPM") matches nothing and yields Mmu (0), while "ppm" yields the
    /// Ppm value.
    /// </summary>
    public enum DataBrowserToleranceMode
    {
        [Description("mmu")]
        Mmu = 0,
        [Description("ppm")]
        Ppm = 1,
        [Description("amu")]
        Amu = 2,
        [Description("mmu")]
        sbtmmmu = Mmu,
        [Description("ppm")]
        sbtmppm = Ppm,
        [Description("amu")]
        sbtmUserdefinedAbsoluteMass = Amu,
        [Description("ppm")]
        PPM = Ppm
    }

    /// <summary>
    /// The values 0 to 3 follow the order TSQ, GCQ, MAT, FTOrbitrap given for the integer
    /// CentroidAlgorithm parameter.
    /// </summary>
    public enum DataBrowserCentroidAlgorithm
    {
        [Description("TSQ")]
        TSQ = 0,
        [Description("GCQ")]
        GCQ = 1,
        [Description("MAT")]
        MAT = 2,
        [Description("FTOrbitrap")]
        FTORBITRAP = 3,
        [Description("TSQ")]
        UnitMass = TSQ,
        [Description("GCQ")]
        UnitMassOffset = GCQ,
        [Description("MAT")]
        DoubleMass = MAT,
        [Description("FTOrbitrap")]
        FTCA = FTORBITRAP
    }

    /// <summary>
    /// Three names share the value 2: NormModeQuadratic, PatternIntensity and FlatEnvelope, all
    /// described as "Quadratic".
    /// </summary>
    public enum PatternNormalizationMode
    {
        [Description("Base peak")]
        NormModeBasePeak = 0,
        [Description("Linear")]
        NormModeLinear = 1,
        [Description("Quadratic")]
        NormModeQuadratic = 2,
        [Description("Base peak")]
        NoModification = NormModeBasePeak,
        [Description("Linear")]
        DeviationFromPeaksCount = NormModeLinear,
        [Description("Quadratic")]
        PatternIntensity = NormModeQuadratic,
        [Description("Quadratic")]
        FlatEnvelope = NormModeQuadratic
    }

    /// <summary>
    /// Each of the five modes 0 to 4 has one alias; parsing "Automatic" gives 4 whichever of its
    /// two names matches first.
    /// </summary>
    public enum MissingPacketPenaltyMode
    {
        [Description("1 standard deviation")]
        Penalty1StdDevMode = 0,
        [Description("4 standard deviation")]
        Penalty4StdDevMode = 1,
        [Description("16 standard deviation")]
        Penalty16StdDevMode = 2,
        [Description("Closest match")]
        PenaltyClosestMatchMode = 3,
        [Description("Automatic")]
        PenaltyAutomaticMode = 4,
        [Description("1 standard deviation")]
        E2Finder = Penalty1StdDevMode,
        [Description("4 standard deviation")]
        NewIntensityCorrection = Penalty4StdDevMode,
        [Description("16 standard deviation")]
        O18Detection = Penalty16StdDevMode,
        [Description("Closest match")]
        RatioBasedScoring = PenaltyClosestMatchMode,
        [Description("Automatic")]
        RatioBasedTo13C = PenaltyAutomaticMode,
    }

    /// <summary>
    /// Both is an alias of DoNotUse, so it parses from and prints as "Do not use".
    /// </summary>
    public enum NitrogenRule
    {
        [Description("Do not use")]
        DoNotUse = 0,
        [Description("Even electron ions")]
        EvenElectronIons = 1,
        [Description("Odd electron ions")]
        OddElectronIons = 2,
        [Description("Even electron ions")]
        Even = EvenElectronIons,
        [Description("Odd electron ions")]
        Odd = OddElectronIons,
        [Description("Do not use")]
        Both = DoNotUse
    }

    /// <summary>
    /// The values are the character codes of '+' and '-', so casting a member to char yields its
    /// sign; an unmatched description yields 0, which is neither.
    /// </summary>
    public enum Polarity
    {
        [Description("PositivePolarity")]
        PositivePolarity = '+',
        [Description("NegativePolarity")]
        NegativePolarity = '-',
        [Description("PositivePolarity")]
        Plus = PositivePolarity,
        [Description("NegativePolarity")]
        Minus = NegativePolarity,
    }

    /// <summary>
    /// None is 6, so an unmatched description parses to H (0) rather than to None.
    /// </summary>
    public enum Adducts
    {
        [Description("H")]
        H = 0,
        [Description("NH4")]
        NH4 = 1,
        [Description("Na")]
        Na = 2,
        [Description("K")]
        K = 3,
        [Description("CH3COO")]
        CH3COO = 4,
        [Description("HCOO")]
        HCOO = 5,
        [Description("None")]
        None = 6,
        [Description("Cl")]
        Cl = 7,
        [Description("Br")]
        Br = 8,
        [Description("Ag")]
        Ag = 9,
        [Description("Li")]
        Li = 10,
        [Description("Dip")]
        Dip = 11
    }
}

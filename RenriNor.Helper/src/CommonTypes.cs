/*
 * Shared vocabulary for mass spectrometry data: enums for analyzer, compound class, inlet, ion
 * activation, ionization method, spectrum kind, energy unit, polarity and processing state, plus
 * small numeric calculator and filter interfaces and an allocator delegate. Most enum members
 * carry a Description attribute with human-readable text and an EnumOrder attribute whose number
 * is kept apart from the member's stored integer value. The two numbers often differ, so code that
 * sorts or persists these values must pick the right one. Polarity and Postprocessing are flag
 * sets that combine with bitwise OR; the rest hold one value at a time.
 */
using System;
using System.Numerics;
namespace RenriNor.Helper
{
    /// <summary>
    /// Members take implicit values 0 to 7 in declaration order, so inserting a member in the
    /// middle shifts every later value. EnumOrder does not follow that order: IT is value 1 with
    /// order 3, while FT is value 2 with order 2.
    /// </summary>
    public enum Analyzer
    {
        [System.ComponentModel.Description("Unknown analyzer.")]
        [EnumOrder(1)]
        Unknown,
        [System.ComponentModel.Description("Ion Trap Mass Analyzers")]
        [EnumOrder(3)]
        IT,
        [System.ComponentModel.Description("Fourier transform Mass Analyzers/Orbitrap or Ion Cyclotron Resonance")]
        [EnumOrder(2)]
        FT,
        [EnumOrder(4)]
        [System.ComponentModel.Description("Quadrupole Mass Analyzer")]
        Q,
        [System.ComponentModel.Description("Time of Flight Mass Analyzer")]
        [EnumOrder(5)]
        TOF,
        [EnumOrder(6)]
        [System.ComponentModel.Description("Magnetic or Electrostatic Sector Mass Analyzer")]
        Sector,
        [EnumOrder(7)]
        [System.ComponentModel.Description("In silico generated spectrum.")]
        Theoretical,
        [EnumOrder(8)]
        [System.ComponentModel.Description("Mixed analyzers")]
        MIXED
    }
    /// <summary>
    /// Stored as a short. Uknown is an explicit 0, so default(CompoundClass) is Uknown, and the
    /// rest run implicitly from 1 to 18 with EnumOrder equal to their value. Uknown alone has
    /// EnumOrder 9999, well above the 1 to 18 of every other member.
    /// </summary>
    public enum CompoundClass : short
    {
        [EnumOrder(9999)]
        [System.ComponentModel.Description("Unknown Compound Class")]
        Uknown = 0,
        [System.ComponentModel.Description("Therapeutics/Prescription Drugs")]
        [EnumOrder(1)]
        TherapeuticPrescriptionDrugs,
        [EnumOrder(2)]
        [System.ComponentModel.Description("Drugs of Abuse/Illegal Drugs")]
        DrugsOfAbuseIllegalDrugs,
        [System.ComponentModel.Description("Sports Doping Drugs")]
        [EnumOrder(3)]
        SportsDopingDrugs,
        [EnumOrder(4)]
        [System.ComponentModel.Description("Steroids/Vitamins/Hormones")]
        SteroidsVitaminsHormones,
        [System.ComponentModel.Description("Endogenous Metabolites")]
        [EnumOrder(5)]
        EndogenousMetabolites,
        [System.ComponentModel.Description("Natural Products/Medicines")]
        [EnumOrder(6)]
        NaturalProductsAndMedicines,
        [System.ComponentModel.Description("Natural Toxins")]
        [EnumOrder(7)]
        NaturalToxins,
        [System.ComponentModel.Description("Counterfeit Drug (Therapeutic)")]
        [EnumOrder(8)]
        CounterfeitDrug,
        [System.ComponentModel.Description("Extractables/Leachables")]
        [EnumOrder(9)]
        ExtractablesAndLeachables,
        [EnumOrder(10)]
        [System.ComponentModel.Description("Pesticides/Herbicides")]
        PesticidesAndHerbicides,
        [System.ComponentModel.Description("Excipients/Additives/Colorants")]
        [EnumOrder(11)]
        ExcipitientsAdditivesAndColorants,
        [EnumOrder(12)]
        [System.ComponentModel.Description("Illegal Additives")]
        IllegalAdditives,
        [EnumOrder(13)]
        [System.ComponentModel.Description("Personal Care Products/Cosmetics")]
        PersonalCareProductsAndCosmetics,
        [System.ComponentModel.Description("Textile Chemicals/Auxiliary/Dyes")]
        [EnumOrder(14)]
        TextileChemicalsAuxiliaryAndDyes,
        [EnumOrder(15)]
        [System.ComponentModel.Description("Industrial Chemicals")]
        IndustrialChemicals,
        [EnumOrder(16)]
        [System.ComponentModel.Description("Perflourinated Hydrocarbons")]
        PerflourinatedHydrocarbons,
        [System.ComponentModel.Description("Nanomaterials")]
        [EnumOrder(17)]
        Nanomaterials,
        [EnumOrder(18)]
        [System.ComponentModel.Description("Small Molecule Chemicals")]
        SmallMoleculesChemicals
        
    }
    /// <summary>
    /// Copy is value 0, so an unset CopyMode field reads as Copy.
    /// </summary>
    public enum CopyMode { Copy, Or }
    /// <summary>
    /// Implicit values 0 to 2; each EnumOrder is one higher than the stored value, for example
    /// Normalized is 2 with order 3.
    /// </summary>
    public enum EnergyUnit
    {
        [System.ComponentModel.Description("Unknown")]
        [EnumOrder(1)]
        Unknown,
        [EnumOrder(2)] 
        [System.ComponentModel.Description("Absolute")]
        Absolute,
        [EnumOrder(3)] 
        [System.ComponentModel.Description("Normalized")]
        Normalized
    }

    /// <summary>
    /// Values follow the Greek alphabet from alpha = 0 to omega = 23, so an int in 0 to 23 casts to
    /// a letter, for example (GreekWord)7 is theta. Any other int casts to an unnamed value.
    /// </summary>
    public enum GreekWord : int
    {
        alpha,
        beta,
        gamma,
        delta,
        epsilon,
        zeta,
        eta,
        theta,
        iota,
        kappa,
        lambda,
        mu,
        nu,
        xi,
        omicron,
        pi,
        rho,
        sigma,
        tau,
        upsilon,
        phi,
        chi,
        psi,
        omega
    }
    /// <summary>
    /// Reduces a list of doubles to a single double. The len argument is -1 when the caller omits
    /// it; what a given length means is left to each implementation.
    /// </summary>
    public interface ICalculator1D
    {
        double Process(System.Collections.Generic.IList<double> source, int len = -1);
    }
    /// <summary>
    /// Maps one list of doubles to an array result, unlike ICalculator1D which returns one number.
    /// </summary>
    public interface IFilter1D
    {
        double[] Process(System.Collections.Generic.IList<double> source);
    }
    /// <summary>
    /// Takes x and y values as two separate lists rather than as pairs.
    /// </summary>
    public interface IFilter2D
    {
        double[] Process(System.Collections.Generic.IList<double> xSource, System.Collections.Generic.IList<double> ySource);
    }
    /// <summary>
    /// Implicit values 0 to 5, each with an EnumOrder one higher than its value.
    /// </summary>
    public enum Inlet
    {
        [System.ComponentModel.Description("Undefined")]
        [EnumOrder(1)]

        Undefined,
        [System.ComponentModel.Description("Direct Injection")]
        [EnumOrder(2)]
        DirectInjection,
        [EnumOrder(3)]
        [System.ComponentModel.Description("Chromatography")]
        Chromatography,
        [System.ComponentModel.Description("FIA")]
        [EnumOrder(4)]
        FIA,
        [System.ComponentModel.Description("Nanospray")]
        [EnumOrder(5)]
        Nanospray,
        [System.ComponentModel.Description("Other")]
        [EnumOrder(6)]
        Other
    }
    /// <summary>
    /// Values are explicit and do not follow declaration order: HCD is 11 but is declared between
    /// CID = 1 and EIEIO = 2. No member has value 5, so (IonActivation)5 is an unnamed value whose
    /// ToString returns "5". Changing a number changes what any stored integer maps to, while
    /// moving a member or changing its EnumOrder does not.
    /// </summary>
    public enum IonActivation
    {
        [System.ComponentModel.Description("Unknown")]
        [EnumOrder(1)]
        Unknown = 0,
        [System.ComponentModel.Description("Collision-induced dissociation")]
        [EnumOrder(2)]
        CID = 1,
        [EnumOrder(3)]
        [System.ComponentModel.Description("High collision-induced dissociation")]
        HCD = 11,
        [EnumOrder(4)]
        [System.ComponentModel.Description("Electron-induced excitation")]
        EIEIO = 2,
        [EnumOrder(5)]
        [System.ComponentModel.Description("Photon-induced dissociation")]
        PID = 3,
        [EnumOrder(6)]
        [System.ComponentModel.Description("Electron-capture dissociation")]
        ECD = 7,
        [EnumOrder(7)]
        [System.ComponentModel.Description("Surface-induced dissociation")]
        SID = 6,
        [EnumOrder(8)]
        [System.ComponentModel.Description("Associative ion-molecule reaction")]
        AIMR = 4,
        [EnumOrder(9)]
        [System.ComponentModel.Description("Infrared-multiphoton dissociation")]
        IRMPD = 8,
        [EnumOrder(10)]
        [System.ComponentModel.Description("Sustained off-resonance irradiation")]
        SORI = 9,
        [EnumOrder(11)]
        [System.ComponentModel.Description("Post-source decay")]
        PSD = 10,
        [EnumOrder(12)]
        [System.ComponentModel.Description("None")]
        None = 12
    }
    /// <summary>
    /// Explicit values cover 0 to 21 except 18, assigned out of declaration order (ESI is 15, THI
    /// is 1). EnumOrder runs 1 to 21 in declaration order, so sorting by it differs from sorting by
    /// value.
    /// </summary>
    public enum IonizationMethod
    {
        [EnumOrder(1)]
        [System.ComponentModel.Description("Unknown")]
        Unknown = 0,
        [EnumOrder(2)]
        [System.ComponentModel.Description("Electrospray ionization")]
        ESI = 15,
        [EnumOrder(3)]
        [System.ComponentModel.Description("Atmospheric pressure chemical ionization")]
        APCI = 16,
        [EnumOrder(4)]
        [System.ComponentModel.Description("Electron impact")]
        EI = 3,
        [EnumOrder(5)]
        [System.ComponentModel.Description("Chemical ionization")]
        CI = 5,
        [EnumOrder(6)]
        [System.ComponentModel.Description("Matrix-assisted laser desorption")]
        MALDI = 14,
        [System.ComponentModel.Description("Nanospray")]
        [EnumOrder(7)]
        NSI = 20,
        [EnumOrder(8)]
        [System.ComponentModel.Description("Field ionization")]
        FI = 6,
        [System.ComponentModel.Description("Thermospray")]
        [EnumOrder(9)]
        TSP = 12,
        [System.ComponentModel.Description("Photoionization")]
        [EnumOrder(10)]
        PI = 4,
        [EnumOrder(11)]
        [System.ComponentModel.Description("Fast atom bombardment")]
        FAB = 9,
        [EnumOrder(12)]
        [System.ComponentModel.Description("S-assisted laser desorption")]
        SALDI = 17,
        [EnumOrder(13)]
        [System.ComponentModel.Description("Thermal ionization")]
        THI = 1,
        [System.ComponentModel.Description("Secondary ion mass spectrometry")]
        [EnumOrder(14)]
        SIMS = 11,
        [System.ComponentModel.Description("Plasma desorption mass spectrometry")]
        [EnumOrder(15)]
        PDMS = 10,
        [EnumOrder(16)]
        [System.ComponentModel.Description("Infrared laser desorption")]
        IRLD = 13,
        [System.ComponentModel.Description("Spark source")]
        [EnumOrder(17)]
        SPS = 2,
        [System.ComponentModel.Description("Field desorption")]
        [EnumOrder(18)]
        FD = 7,
        [System.ComponentModel.Description("Multiphoton ionization")]
        [EnumOrder(19)]
        MPI = 8,
        [System.ComponentModel.Description("Membrane introduction mass spectrometry")]
        [EnumOrder(20)]
        MIMS = 19,
        [EnumOrder(21)]
        [System.ComponentModel.Description("Glow discharge")]
        GD = 21,
    }
    /// <summary>
    /// The first four members take implicit values 0 to 3 and the rest are explicit 5 to 8, leaving
    /// 4 without a member. EnumOrder runs 1 to 8 in declaration order, so Composite has value 3 but
    /// order 4.
    /// </summary>
    public enum MSSpectrumKind
    {
        [System.ComponentModel.Description("Unknown type")]
        [EnumOrder(1)]
        None,
        [EnumOrder(2)] 
        [System.ComponentModel.Description("Normal spectrum")]
        SingleFile,
        [System.ComponentModel.Description("Average spectrum")]
        [EnumOrder(3)]
        Average,
        [System.ComponentModel.Description("Composite or total composite spectrum")]
        [EnumOrder(4)]
        Composite,
        [EnumOrder(5)] 
        [System.ComponentModel.Description("Chromatogram")]
        Chromatogram = 5,
        [EnumOrder(6)]
        [System.ComponentModel.Description("MS2 child spectrum")]
        MS2ChildSpectrum = 6,
        [EnumOrder(7)]
        [System.ComponentModel.Description("Profile spectrum")]
        Profile = 7,
        [EnumOrder(8)]
        [System.ComponentModel.Description("Mixed spectrum kinds")]
        MIXED = 8
    }
    /// <summary>
    /// Takes no arguments and returns an object, so callers must cast the result to the type they
    /// expect.
    /// </summary>
    public delegate object ObjectAllocator();
    
    /// <summary>
    /// Positive | Negative gives 3, a value holding both polarities. Unknown is 0, the empty set,
    /// so HasFlag(Polarity.Unknown) is true for every value; test for it with == instead.
    /// </summary>
    [Flags]
    public enum Polarity
    {
        Unknown = 0,
        Positive = 1,
        Negative = 2
    }
    /// <summary>
    /// Each state is its own power of two, so states combine without overlap, for example Raw |
    /// Calibrated is 5. MIXED is a separate bit, 8, rather than the union of the others.
    /// </summary>
    [Flags]
    public enum Postprocessing
    {
        Unknown = 0,
        Raw = 1,
        Filtered = 2,
        Calibrated = 4,
        MIXED = 8
    }
}

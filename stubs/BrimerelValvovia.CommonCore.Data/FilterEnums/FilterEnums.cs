// Stand-in for the vendor's scan-filter enumerations (BrimerelValvovia.CommonCore.Data.FilterEnums),
// written from the callers in this repository; the values are what ScanDefinition.FromString parses.
namespace BrimerelValvovia.CommonCore.Data.FilterEnums
{
    public enum MassAnalyzerType { Any, MassAnalyzerITMS, MassAnalyzerTQMS, MassAnalyzerSQMS, MassAnalyzerFTMS }

    public enum PolarityType { Negative, Positive, Any }

    public enum ScanDataType { Centroid, Profile, Any }

    public enum IonizationModeType
    {
        ChemicalIonization, ElectroSpray, AtmosphericPressureChemicalIonization, NanoSpray, Any
    }

    public enum ActivationType
    {
        CollisionInducedDissociation, MultiPhotonDissociation, ElectronCaptureDissociation, ElectronTransferDissociation,
        HigherEnergyCollisionalDissociation, Any, UltraVioletPhotoDissociation
    }
}

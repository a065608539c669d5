// Stand-in for the vendor's scan-filter and raw-file interfaces (BrimerelValvovia.CommonCore.Data.Interfaces),
// written from the callers in this repository.
using BrimerelValvovia.CommonCore.Data.FilterEnums;

namespace BrimerelValvovia.CommonCore.Data.Interfaces
{
    /// <summary>One activation step of a filter: precursor mass, activation type and collision energy.</summary>
    public interface IReaction
    {
        double PrecursorMass { get; }

        ActivationType ActivationType { get; }

        double CollisionEnergy { get; }
    }

    /// <summary>The parts of a scan-filter text.</summary>
    public interface IScanFilter
    {
        MassAnalyzerType MassAnalyzer { get; }

        PolarityType Polarity { get; }

        IonizationModeType IonizationMode { get; }

        /// <summary>The reaction at the index; a reaction with no precursor and energy 0 when there is none.</summary>
        IReaction GetReaction(int index);
    }

    /// <summary>An open raw file. FileFactory returns one even for a missing file; IsError and FileError report it.</summary>
    public interface IRawDataExtended
    {
        bool IsError { get; }

        string FileError { get; }

        IScanFilter GetFilterFromString(string filter);
    }
}

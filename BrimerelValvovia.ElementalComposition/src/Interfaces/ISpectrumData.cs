/*
 * Describes one spectrum for elemental composition work: filter text, centroid flag, mass range,
 * retention time, scan number, analyzer type, peaks and the attached search options.
 */
using BrimerelValvovia.CommonCore.Data.FilterEnums;

namespace BrimerelValvovia.ElementalComposition.Interfaces
{
    public interface ISpectrumData
    {
        string Filter { get; set; }
        bool IsCentroid { get; set; }
        double LowMass { get; set; }
        double HighMass { get; set; }
        double RetentionTime { get; set; }
        int ScanNumber { get; set; }
        MassAnalyzerType AnalyzerType { get; set; }
        PeakData[] Peaks { get; set; }
        IElementalCompositionParams ElementalSearchOptions { get; set; }
    }
}

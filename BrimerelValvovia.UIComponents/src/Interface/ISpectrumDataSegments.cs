using System.Collections.Generic;
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.CommonCore.Data.FilterEnums;
using BrimerelValvovia.ElementalComposition.Interfaces;

namespace BrimerelValvovia.UIComponents.Interface
{
    /// <summary>
    /// Splits one scan into spectrum data segments.
    /// </summary>
    public interface ISpectrumDataSegments
    {
        /// <summary>
        /// Returns a list of ISpectrumData. One for each segment of the Scan, or a list with one element, the
        /// Spectrum from the scan.
        /// </summary>
        List<ISpectrumData> GetSpectrumDataSegments(Scan scanObject, MassAnalyzerType analyzerType, Dictionary<double, int> noiseAndSatellitePeaks);
    }
}

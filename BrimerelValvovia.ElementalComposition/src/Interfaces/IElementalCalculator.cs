/*
 * Declares the contract for computing elemental compositions from a scan, with the results
 * returned as spectrum data.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.CommonCore.Data.FilterEnums;

namespace BrimerelValvovia.ElementalComposition.Interfaces
{
    public interface IElementalCalculator
    {
        /// <summary>
        /// Takes both the current and the default parameters, plus the formula's elements and the
        /// input data segments.
        /// </summary>
        List<ISpectrumData> CalculateElementalComposition(IElementalCompositionParams elementParams, IElementalCompositionParams defaultElementParams, Scan scanObject, ObservableCollection<ElementData> elementsInFormula, List<ISpectrumData> dataSegments);
        MassAnalyzerType AnalyzerType { get; set; }
    }
}

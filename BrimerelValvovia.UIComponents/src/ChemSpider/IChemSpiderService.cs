/*
 * Contract for looking up ChemSpider compounds by InChIKey, SMILES, compound name or formula,
 * returning hits as ChemSpiderResult objects.
 */
using System.Collections.Generic;

namespace BrimerelValvovia.UIComponents.ChemSpider
{
    public interface IChemSpiderService
    {
        List<ChemSpiderResult> StartSimpleSearchAsyncByInchiorSmilesKeyHttpClient(string inchiKey, string smileskey, string compoundName, string formulaName, int compoundsToDisplay = 0, bool callFromChemSpiderSearch = false);
    }
}

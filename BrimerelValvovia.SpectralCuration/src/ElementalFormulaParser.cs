/*
 * Turns a formula string plus an adduct into a collection of ElementData, one entry for each
 * element node that FormulaParser produces from a shared protein element table. Each entry's
 * quantity range runs from zero up to the count in the formula, for both the element and the
 * isotope fields.
 */
using System.Collections.ObjectModel;
using BrimerelValvovia.CommonCore.Element;
using BrimerelValvovia.ElementalComposition;

namespace BrimerelValvovia.SpectralCuration
{
    public class ElementalFormulaParser
    {
        /// <summary>
        /// Static, so one table instance serves every FormulaParser created per call.
        /// </summary>
        private static readonly ElementTableBase ElemTable = new ProteinElements();
        public ObservableCollection<ElementData> GetElementsFromFormula(string formula, string adduct, int numberOfAdducts, int adductLimit)
        {
            var formulaParser = new FormulaParser(ElemTable);
            var startElement = formulaParser.DevelopElementStructuresFromString(formula, adduct, numberOfAdducts, adductLimit, false);
            ObservableCollection<ElementData> elements = new ObservableCollection<ElementData>();
            if (startElement != null)
            {

                // Walks the linked list of element nodes through Next; a null start node yields an
                // empty collection, not null.
                while (startElement != null)
                {
                    ElementData elementDataObj = new ElementData();
                    // The mass comes from isotope index 0 of the node.
                    elementDataObj.Mass = startElement.GetIsotopeMass(0);
                    elementDataObj.NominalMass = startElement.IsotopeNominalMass;
                    elementDataObj.Sign = startElement.IsotopeMnemonic;
                    elementDataObj.MinQuantity = 0;
                    elementDataObj.MaxQuantity = startElement.Quantity;
                    elementDataObj.IsoTopeMinQuantity = 0;
                    elementDataObj.IsoTopeMaxQuantity = startElement.Quantity;
                    elementDataObj.IsoTopeSign = startElement.IsotopeMnemonic;
                    elements.Add(elementDataObj);
                    startElement = startElement.Next;
                }
            }
            return elements;
        }
    }
}

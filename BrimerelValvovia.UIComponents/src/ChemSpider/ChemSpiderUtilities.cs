/*
 * Converts strings from ChemSpider into the form the program uses. Mol text gets a marker on its
 * first block and a charge flag, and formulas have caret-braced groups turned into square
 * brackets, with braces and underscores stripped.
 */
using System;
using System.Linq;

namespace BrimerelValvovia.UIComponents.ChemSpider
{
    public static class ChemSpiderUtilities
    {
        public static String ConvertMolString (String chemSpiderMolString, out bool charged)
        {
            // Splitting at blank lines and dropping empty blocks means runs of extra blank lines
            // collapse when the blocks are joined again.
            string[] molString = chemSpiderMolString.Split(new string[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries);
            
            // The first block gets the # prefix only when there are at least two blocks; a
            // single-block string comes back unchanged.
            if (molString.Length > 1)
                molString[0] = "#" + molString[0];
            
            // charged is true when any block contains the mol-format charge property line.
            charged = molString.Any(p => p.Contains("M  CHG"));
            return String.Join("\n\n", molString);
        }

        /// <summary>
        /// Returns false when a caret is not followed by a braced group.
        /// </summary>
        public static bool TryConvertFormula (String formulaInChemSpiderFormat, out String convertedFormula)
        {
            convertedFormula = formulaInChemSpiderFormat;

            // Every piece after the first followed a caret, so it must begin with an opening brace
            // and contain a closing brace; otherwise the method returns false and convertedFormula
            // stays equal to the input.
            string[] spaceSeparatedItems = convertedFormula.Split(new char[] { '^' });
            for (int i = 1; i < spaceSeparatedItems.Length; i++)
            {
                int closeBracketIndex = spaceSeparatedItems[i].IndexOf('}');
                if (!spaceSeparatedItems[i].StartsWith("{", StringComparison.Ordinal) || closeBracketIndex < 0)
                    return false;
                char[] chars = spaceSeparatedItems[i].ToCharArray();
                // The piece's first character is the opening brace and a closing brace exists in
                // the piece.
                chars[0] = '[';
                chars[closeBracketIndex] = ']';
                spaceSeparatedItems[i] = new string(chars);
            }

            // Carets become spaces. Example: "C_{6}H^{13}C" splits into "C_{6}H" and "{13}C", the
            // second becomes "[13]C", and after joining and stripping the result is "C6H [13]C".
            convertedFormula = String.Join(" ", spaceSeparatedItems);
            convertedFormula = convertedFormula.Replace("{", String.Empty);
            convertedFormula = convertedFormula.Replace("}", String.Empty);
            convertedFormula = convertedFormula.Replace("_", String.Empty);
            convertedFormula = convertedFormula.Trim();
            return true;
        }
    }
}

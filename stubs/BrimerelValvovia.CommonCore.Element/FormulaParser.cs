// Stands in for the vendor's formula parser (BrimerelValvovia.CommonCore.Element), written from the callers
// in 022 and 016. A formula is a run of element symbols, each with an optional count, such as "C6H12O6";
// white space between the parts is allowed ("C6 H12 O6").
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BrimerelValvovia.CommonCore.Element
{
    /// <summary>One element of a parsed formula, linked to the next one.</summary>
    public class ElementStructure
    {
        private readonly double[] masses;

        internal ElementStructure(ElementIsotopes isotopes, int quantity)
        {
            masses = isotopes.MassArray();
            IsotopeMnemonic = isotopes.Symbol;
            IsotopeNominalMass = (int)Math.Round(masses[0]);
            Quantity = quantity;
        }

        public string IsotopeMnemonic { get; }

        public int IsotopeNominalMass { get; }

        public int Quantity { get; }

        public ElementStructure Next { get; internal set; }

        /// <summary>Mass of an isotope; isotope 0 is the most abundant one.</summary>
        public double GetIsotopeMass(int isotope) => masses[isotope];
    }

    /// <summary>Parses formulas against an element table.</summary>
    public class FormulaParser
    {
        private readonly ElementTableBase table;

        public FormulaParser(ElementTableBase table)
        {
            this.table = table;
        }

        /// <summary>
        /// Element counts of a formula in order of first appearance. Throws FormatException on an
        /// unknown symbol or other text.
        /// </summary>
        internal List<KeyValuePair<string, int>> Parse(string formula)
        {
            var counts = new List<KeyValuePair<string, int>>();
            var i = 0;
            while (i < formula.Length)
            {
                if (char.IsWhiteSpace(formula[i]))
                {
                    i++;
                    continue;
                }
                if (!char.IsUpper(formula[i]))
                {
                    throw new FormatException($"Unexpected '{formula[i]}' at {i} in formula '{formula}'.");
                }
                var start = i++;
                while (i < formula.Length && char.IsLower(formula[i]))
                {
                    i++;
                }
                var symbol = formula.Substring(start, i - start);
                if (table.FindIsotopes(symbol) == null)
                {
                    throw new FormatException($"Unknown element '{symbol}' in formula '{formula}'.");
                }
                var digits = i;
                while (i < formula.Length && char.IsDigit(formula[i]))
                {
                    i++;
                }
                var count = i > digits ? int.Parse(formula.Substring(digits, i - digits)) : 1;
                var index = counts.FindIndex(c => c.Key == symbol);
                if (index < 0)
                {
                    counts.Add(new KeyValuePair<string, int>(symbol, count));
                }
                else
                {
                    counts[index] = new KeyValuePair<string, int>(symbol, counts[index].Value + count);
                }
            }
            return counts;
        }

        /// <summary>
        /// Elements of formula plus the adduct taken numberOfAdducts times (at most adductLimit times),
        /// or minus it when subtractAdduct is set. Elements whose count ends at zero or below are left
        /// out. Returns the first element of the chain, or null when none is left.
        /// </summary>
        public ElementStructure DevelopElementStructuresFromString(string formula, string adduct, int numberOfAdducts, int adductLimit, bool subtractAdduct)
        {
            var counts = Parse(formula);
            if (!string.IsNullOrWhiteSpace(adduct))
            {
                var times = Math.Min(numberOfAdducts, adductLimit) * (subtractAdduct ? -1 : 1);
                foreach (var pair in Parse(adduct))
                {
                    var index = counts.FindIndex(c => c.Key == pair.Key);
                    if (index < 0)
                    {
                        counts.Add(new KeyValuePair<string, int>(pair.Key, pair.Value * times));
                    }
                    else
                    {
                        counts[index] = new KeyValuePair<string, int>(pair.Key, counts[index].Value + pair.Value * times);
                    }
                }
            }
            ElementStructure first = null, last = null;
            foreach (var pair in counts.Where(c => c.Value > 0))
            {
                var element = new ElementStructure(table.FindIsotopes(pair.Key), pair.Value);
                if (first == null)
                {
                    first = element;
                }
                else
                {
                    last.Next = element;
                }
                last = element;
            }
            return first;
        }

        /// <summary>Writes element counts in Hill order: C, H, then the rest alphabetically.</summary>
        internal static string ToFormula(IEnumerable<KeyValuePair<string, int>> counts)
        {
            var list = counts.Where(c => c.Value > 0).ToList();
            var hasCarbon = list.Any(c => c.Key == "C");
            var ordered = list.OrderBy(c => hasCarbon && c.Key == "C" ? 0 : hasCarbon && c.Key == "H" ? 1 : 2).ThenBy(c => c.Key, StringComparer.Ordinal);
            var sb = new StringBuilder();
            foreach (var pair in ordered)
            {
                sb.Append(pair.Key);
                if (pair.Value > 1)
                {
                    sb.Append(pair.Value);
                }
            }
            return sb.ToString();
        }
    }

    public static class FormulaExtensions
    {
        /// <summary>Writes the digits of a formula as subscript characters, e.g. C6H12O6 as C₆H₁₂O₆.</summary>
        public static string ToStringWithSubscripts(this string formula)
        {
            var sb = new StringBuilder(formula.Length);
            foreach (var c in formula)
            {
                sb.Append(char.IsDigit(c) ? (char)('\u2080' + (c - '0')) : c);
            }
            return sb.ToString();
        }
    }
}

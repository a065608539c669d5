// Stands in for the vendor's element tables (BrimerelValvovia.CommonCore.Element), written from the callers
// in 010, 016 and 022. The isotope masses and abundances come from the element table that 011's MolFile
// holds (MolFile.IcisElementsArraySource); isotopes of an element are ordered by falling abundance, so
// isotope 0 is the most abundant one, and abundances are fractions summing to 1.
using System.Collections.Generic;
using System.Linq;
using BrimerelValvovia.CommonCore.MolFileReader;

namespace BrimerelValvovia.CommonCore.Element
{
    /// <summary>The isotopes of one element.</summary>
    public class ElementIsotopes
    {
        private readonly double[] masses;
        private double[] abundances;

        internal ElementIsotopes(string symbol, double[] masses, double[] abundances, double valence)
        {
            Symbol = symbol;
            this.masses = masses;
            this.abundances = abundances;
            Valence = valence;
        }

        public string Symbol { get; }

        /// <summary>The ring and double bond term of the element, (valence - 2) / 2.</summary>
        public double Valence { get; }

        public double[] MassArray() => (double[])masses.Clone();

        public double[] AbundanceArray() => (double[])abundances.Clone();

        public void AbundanceArray(double[] values)
        {
            abundances = (double[])values.Clone();
        }

        internal ElementIsotopes Clone() => new ElementIsotopes(Symbol, MassArray(), AbundanceArray(), Valence);
    }

    /// <summary>A table of elements and their isotopes, looked up by symbol.</summary>
    public abstract class ElementTableBase
    {
        protected internal readonly List<ElementIsotopes> Elements = new List<ElementIsotopes>();
        private Dictionary<string, ElementIsotopes> parseTable = new Dictionary<string, ElementIsotopes>();

        /// <summary>Returns a copy of the isotopes of an element, or null for an unknown symbol.</summary>
        public ElementIsotopes FindIsotopes(string symbol)
        {
            ElementIsotopes isotopes;
            return symbol != null && parseTable.TryGetValue(symbol, out isotopes) ? isotopes.Clone() : null;
        }

        /// <summary>Rebuilds the symbol lookup from the element list.</summary>
        public void MakeParseTables()
        {
            parseTable = Elements.ToDictionary(e => e.Symbol);
        }

        /// <summary>Fills the table from 011's element rows.</summary>
        protected void LoadFromMolFileTable()
        {
            List<SymbolTable> rows;
            using (var molFile = new MolFile())
            {
                rows = molFile.IcisElementsArraySource;
            }
            foreach (var group in rows.GroupBy(r => r.AtomSymbol.Trim()))
            {
                var isotopes = group.OrderByDescending(r => r.Abundance).ToList();
                var total = isotopes.Sum(r => r.Abundance);
                var abundances = isotopes.Select((r, i) => total > 0 ? r.Abundance / total : (i == 0 ? 1.0 : 0.0)).ToArray();
                Elements.Add(new ElementIsotopes(group.Key, isotopes.Select(r => r.AtomWeight).ToArray(), abundances, isotopes[0].Valence));
            }
            MakeParseTables();
        }
    }

    /// <summary>Elements with their representative natural isotope abundances.</summary>
    public class RepresentativeElements : ElementTableBase
    {
        public RepresentativeElements()
        {
            LoadFromMolFileTable();
        }
    }

    /// <summary>The element table used for peptides and proteins; the same natural abundances.</summary>
    public class ProteinElements : ElementTableBase
    {
        public ProteinElements()
        {
            LoadFromMolFileTable();
        }
    }

    /// <summary>A copy of another table whose elements can be replaced.</summary>
    public class CustomElements : ElementTableBase
    {
        public CustomElements(ElementTableBase source)
        {
            Elements.AddRange(source.Elements.Select(e => e.Clone()));
            MakeParseTables();
        }

        /// <summary>Replaces the element with the same symbol; call MakeParseTables afterwards.</summary>
        public void ReplaceElement(ElementIsotopes isotopes)
        {
            var index = Elements.FindIndex(e => e.Symbol == isotopes.Symbol);
            if (index >= 0)
            {
                Elements[index] = isotopes.Clone();
            }
            else
            {
                Elements.Add(isotopes.Clone());
            }
        }
    }
}

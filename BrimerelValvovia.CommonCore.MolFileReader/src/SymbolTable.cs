namespace BrimerelValvovia.CommonCore.MolFileReader
{
    using System;
    using System.Globalization;

    /// <summary>
    /// One row of the element table: symbol, isotope mass, abundance (percent) and the valence
    /// term used for the ring and double bond count, plus the counts of one fragment.
    /// </summary>
    public class SymbolTable
    {
        /// <summary>
        /// Gets or sets the element symbol.
        /// </summary>
        public string AtomSymbol { get; set; }

        /// <summary>
        /// Gets or sets the isotope mass.
        /// </summary>
        public double AtomWeight { get; set; }

        /// <summary>
        /// Gets or sets the natural abundance in percent.
        /// </summary>
        public double Abundance { get; set; }

        /// <summary>
        /// Gets or sets the valence term, (valence - 2) / 2.
        /// </summary>
        public double Valence { get; set; }

        /// <summary>
        /// Gets or sets the number of atoms counted against this row.
        /// </summary>
        public int FoundAtom { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this row is an isotope other than the first of its element.
        /// </summary>
        public bool DifferenceAtom { get; set; }

        /// <summary>
        /// Parses table row rowNumber: symbol, mass, abundance, valence term, separated by white space.
        /// </summary>
        public SymbolTable(int rowNumber, string line)
        {
            var parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            AtomSymbol = parts[0];
            AtomWeight = double.Parse(parts[1], CultureInfo.InvariantCulture);
            Abundance = double.Parse(parts[2], CultureInfo.InvariantCulture);
            Valence = double.Parse(parts[3], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Copies a row.
        /// </summary>
        public SymbolTable(SymbolTable copyObject)
        {
            AtomSymbol = copyObject.AtomSymbol;
            AtomWeight = copyObject.AtomWeight;
            Abundance = copyObject.Abundance;
            Valence = copyObject.Valence;
            FoundAtom = copyObject.FoundAtom;
            DifferenceAtom = copyObject.DifferenceAtom;
        }
    }
}

using System.Linq;

namespace BrimerelValvovia.CommonCore.WpfMOLFileIO
{
    /// <summary>
    /// An atom of a structure drawing: its position, label data and the directions of its bonds.
    /// </summary>
    public class MoleculePoint
    {
        public float XPos { get; set; }

        public float YPos { get; set; }

        /// <summary>
        /// Gets or sets the number of bonds at this atom besides any one bond.
        /// </summary>
        public int JoiningBonds { get; set; }

        /// <summary>
        /// Gets or sets the element symbol.
        /// </summary>
        public string Isotope { get; set; }

        /// <summary>
        /// Gets or sets the isotope mass number, 0 for the natural element.
        /// </summary>
        public int IsotopeMass { get; set; }

        public int Charge { get; set; }

        /// <summary>
        /// Gets or sets the MOL file radical value: 1 singlet, 2 doublet, 3 triplet.
        /// </summary>
        public int Radical { get; set; }

        /// <summary>
        /// Gets or sets the number of implicit hydrogens.
        /// </summary>
        public int HydrogenCount { get; set; }

        public bool HasConnectionLeft { get; set; }

        public bool HasConnectionRight { get; set; }

        public bool HasConnectionAbove { get; set; }

        public bool HasConnectionBelow { get; set; }

        /// <summary>
        /// Gets the hydrogen label: "H" with its count as subscript digits in the postfix, or
        /// empty when the atom has no implicit hydrogen.
        /// </summary>
        public string GetHydrogen(out string postfix)
        {
            postfix = HydrogenCount > 1 ? new string(HydrogenCount.ToString().Select(d => (char)('\u2080' + d - '0')).ToArray()) : string.Empty;
            return HydrogenCount > 0 ? "H" : string.Empty;
        }

        internal MoleculePoint MoveTo(float x, float y)
        {
            var moved = (MoleculePoint)MemberwiseClone();
            moved.XPos = x;
            moved.YPos = y;
            moved.HasConnectionLeft = moved.HasConnectionRight = moved.HasConnectionAbove = moved.HasConnectionBelow = false;
            return moved;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using BrimerelValvovia.CommonCore.MolFileReader;

namespace BrimerelValvovia.CommonCore.WpfMOLFileIO
{
    /// <summary>
    /// Holds the atoms and bonds of a MOL file for drawing, maps them into a drawing rectangle
    /// and iterates over the bonds.
    /// </summary>
    public class MoleculeStructureBuilder : IBondIterator
    {
        /// <summary>
        /// A bond component shorter than this share of the bond length gives no connection side.
        /// </summary>
        private const float SideShare = 0.25f;

        private readonly List<MoleculePoint> atoms = new List<MoleculePoint>();
        private readonly List<Bond> bonds;
        private List<MoleculePoint> scaled;
        private int current;

        public MoleculeStructureBuilder(MolFileLibrary molFile)
        {
            molFile.NormalizeBondLength();
            List<Atom> atomArray = molFile.AtomArray;
            bonds = molFile.BondArray.Where(b => b.FirstAtom >= 1 && b.FirstAtom <= atomArray.Count && b.SecondAtom >= 1 && b.SecondAtom <= atomArray.Count).ToList();
            for (int i = 0; i < atomArray.Count; i++)
            {
                Atom atom = atomArray[i];
                List<Bond> atomBonds = bonds.Where(b => b.FirstAtom == i + 1 || b.SecondAtom == i + 1).ToList();
                var point = new MoleculePoint
                {
                    XPos = (float)atom.XPos,
                    YPos = (float)atom.YPos,
                    Isotope = atom.AtomSymbol?.Trim(),
                    JoiningBonds = Math.Max(0, atomBonds.Count - 1),
                    // A charge line wins over the atom block code 1..7 for +3..-3 (4 is a doublet radical).
                    Charge = atom.ChargeLineValue != 0 ? atom.ChargeLineValue : (atom.ChargeValue >= 1 && atom.ChargeValue <= 7 && atom.ChargeValue != 4 ? 4 - atom.ChargeValue : 0),
                    Radical = atom.RadicalLinePresent ? atom.RadicalLineValue : (atom.ChargeValue == 4 ? 2 : 0)
                };
                List<SymbolTable> rows = molFile.IcisElementsArraySource.Where(row => row.AtomSymbol.Trim() == point.Isotope).ToList();
                if (rows.Count > 0)
                {
                    point.IsotopeMass = atom.IsotopeLineValue > 0 ? atom.IsotopeLineValue
                        : atom.MassDifference != 0 ? (int)Math.Round(rows.OrderByDescending(row => row.Abundance).First().AtomWeight) + atom.MassDifference : 0;
                    point.HydrogenCount = ImplicitHydrogens((int)(rows[0].Valence * 2 + 2), point, atomBonds);
                }
                atoms.Add(point);
            }
            scaled = atoms;
        }

        /// <summary>
        /// Sets the margin, in drawing units, that ProcessData keeps inside the rectangle.
        /// </summary>
        public int Border { get; set; }

        public MoleculePoint FirstPoint => current < bonds.Count ? scaled[bonds[current].FirstAtom - 1] : null;

        public MoleculePoint SecondPoint => current < bonds.Count ? scaled[bonds[current].SecondAtom - 1] : null;

        /// <summary>
        /// The MOL bond type 1, 2, 3 is Single, Double, Triple; 4 (aromatic) is drawn as Quad.
        /// </summary>
        public BondType BondType => (BondType)Math.Min(Math.Max(bonds[current].BondType - 1, 0), (int)BondType.Hexa);

        public BondStereo BondStereo => Enum.IsDefined(typeof(BondStereo), bonds[current].BondStereo) ? (BondStereo)bonds[current].BondStereo : BondStereo.None;

        internal bool HasBonds => bonds.Count > 0;

        /// <summary>
        /// Finds the bounds of the atoms in MOL file coordinates.
        /// </summary>
        public StructPlotRectangle FindMoleculeBounds()
        {
            var bounds = new StructPlotRectangle();
            if (atoms.Count > 0)
            {
                bounds.Left = atoms.Min(a => a.XPos);
                bounds.Right = atoms.Max(a => a.XPos);
                bounds.Top = atoms.Min(a => a.YPos);
                bounds.Bottom = atoms.Max(a => a.YPos);
            }
            return bounds;
        }

        /// <summary>
        /// Maps the atoms into the rectangle, less the border, keeping the aspect ratio and turning
        /// the MOL file's upward Y axis downward; then finds the sides each atom has bonds on.
        /// </summary>
        public void ProcessData(StructPlotRectangle bounds)
        {
            StructPlotRectangle source = FindMoleculeBounds();
            float scaleX = source.Width > 0 ? (bounds.Width - 2 * Border) / source.Width : float.PositiveInfinity;
            float scaleY = source.Height > 0 ? (bounds.Height - 2 * Border) / source.Height : float.PositiveInfinity;
            float scale = Math.Min(scaleX, scaleY);
            if (float.IsInfinity(scale))
            {
                scale = 1;
            }
            scaled = atoms.Select(a => a.MoveTo(bounds.Left + Border + (a.XPos - source.Left) * scale, bounds.Top + Border + (source.Bottom - a.YPos) * scale)).ToList();
            foreach (Bond bond in bonds)
            {
                MoleculePoint first = scaled[bond.FirstAtom - 1];
                MoleculePoint second = scaled[bond.SecondAtom - 1];
                float dx = second.XPos - first.XPos;
                float dy = second.YPos - first.YPos;
                float side = SideShare * (float)Math.Sqrt(dx * dx + dy * dy);
                if (Math.Abs(dx) > side)
                {
                    first.HasConnectionRight |= dx > 0;
                    first.HasConnectionLeft |= dx < 0;
                    second.HasConnectionLeft |= dx > 0;
                    second.HasConnectionRight |= dx < 0;
                }
                if (Math.Abs(dy) > side)
                {
                    first.HasConnectionBelow |= dy > 0;
                    first.HasConnectionAbove |= dy < 0;
                    second.HasConnectionAbove |= dy > 0;
                    second.HasConnectionBelow |= dy < 0;
                }
            }
        }

        /// <summary>
        /// Gets the atoms as placed by the last ProcessData.
        /// </summary>
        public IEnumerable<MoleculePoint> ScaledData()
        {
            return scaled;
        }

        public void MoveFirst()
        {
            current = 0;
        }

        public bool MoveNext()
        {
            return ++current < bonds.Count;
        }

        /// <summary>
        /// Hydrogens that fill the element's valence beside the bonds (aromatic counting 1.5). A
        /// charge raises the valence of N, O and the like (valence under 4) and lowers that of C;
        /// a radical takes one or two; a valence too small for the bonds steps up by two (S, P).
        /// </summary>
        private static int ImplicitHydrogens(int valence, MoleculePoint point, List<Bond> atomBonds)
        {
            double bondSum = atomBonds.Sum(b => b.BondType == 4 ? 1.5 : b.BondType >= 1 && b.BondType <= 3 ? b.BondType : 1);
            valence = valence < 4 ? valence + point.Charge : valence - Math.Abs(point.Charge);
            valence -= point.Radical == 2 ? 1 : point.Radical > 0 ? 2 : 0;
            while (valence >= 2 && valence < bondSum)
            {
                valence += 2;
            }
            return Math.Max(0, valence - (int)Math.Ceiling(bondSum));
        }
    }
}

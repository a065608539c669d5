using System.Collections.Generic;
using System.Windows;

namespace BrimerelValvovia.CommonCore.WpfMOLFileIO
{
    /// <summary>
    /// Container for a generated set of shapes suitable for drawing a single molecule. Contains bond lines and text.
    /// </summary>
    public class StructureShape
    {
        /// <summary>
        /// Gets the text in the structure.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        public List<StructureText> TextList { get; }

        /// <summary>
        /// Gets the bond lines.
        /// </summary>
        /// <value>
        /// The lines.
        /// </value>
        public List<StructureBondLine> LineList { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="StructureShape"/> class.
        /// Set up empty lists as a skeleton to populate.
        /// </summary>
        public StructureShape()
        {
            // The initial capacity of 40 only avoids early growth; the lists are not limited to 40
            // items.
            TextList = new List<StructureText>(40);
            LineList = new List<StructureBondLine>(40);
        }

        /// <summary>
        /// Adds the element text.
        /// </summary>
        /// <param name="symbol">The symbol of the element. May be empty if nothing is to be displayed</param>
        /// <param name="hydrogen">The hydrogen superscript, if any</param>
        /// <param name="hydrogenPostfix">The hydrogen postfix string, if any.</param>
        /// <param name="atom">The molecule point containing details about position and orientation on screen for display needs.</param>
        public void AddElementText(string symbol, string hydrogen, string hydrogenPostfix, MoleculePoint atom)
        {
            Point p = new Point(atom.XPos, atom.YPos);
            TextAlignment alignment = TextAlignment.Center;

            // The charge string is built separately from the symbol and drawn as its own text
            // after the label.
            string element = AddCharges(string.Empty, atom);

            // A label is aligned away from its one horizontal bond. For example, a bond only on
            // the right gives right alignment, so the text extends leftward.
            if (atom.HasConnectionRight)
            {
                if (!atom.HasConnectionLeft)
                {
                    alignment = TextAlignment.Right;
                }
            }
            else if (atom.HasConnectionLeft)
            {
                alignment = TextAlignment.Left;
            }

            float vertOffset = -0.5f;
            // The vertical offset shifts the label away from a lone vertical bond. The -0.5
            // default applies when bonds are on both left and right.
            if (!atom.HasConnectionLeft || !atom.HasConnectionRight)
            {
                if (atom.HasConnectionAbove)
                {
                    if (!atom.HasConnectionBelow)
                    {
                        if (atom.HasConnectionLeft || atom.HasConnectionRight)
                        {
                            vertOffset = -0.1f;
                        }
                        else
                        {
                            vertOffset = 0.0f;
                        }
                    }
                }
                else if (atom.HasConnectionBelow)
                {
                    if (atom.HasConnectionLeft || atom.HasConnectionRight)
                    {
                        vertOffset = -0.9f;
                    }
                    else
                    {
                        vertOffset = -1.0f;
                    }
                }
            }
            else if (symbol == string.Empty)
            {
                // totally empty atoms never get drawn as the intervening bonds continue on to their opposite end.
                p.X += 4;
                p.Y += 4;
            }

            HydrogenLocation hl = HydrogenLocation.None;
            if (!string.IsNullOrEmpty(hydrogen))
            {
                // Hydrogens go on the side or vertical position that has no bond, and default to
                // the right.
                hl = HydrogenLocation.Right;
                if (atom.HasConnectionRight)
                {
                    if (atom.HasConnectionLeft)
                    {
                        if (atom.HasConnectionAbove)
                        {
                            if (atom.HasConnectionBelow)
                            {
                                hl = HydrogenLocation.Right; // will not be shown anyway
                            }
                            else
                            {
                                hl = HydrogenLocation.Below;
                            }
                        }
                        else if (atom.HasConnectionBelow)
                        {
                            hl = HydrogenLocation.Above;
                        }
                        else
                        {
                            hl = HydrogenLocation.Below;
                        }
                    }
                    else
                    {
                        hl = HydrogenLocation.Left;
                    }
                }
                else if (atom.HasConnectionLeft)
                {
                    hl = HydrogenLocation.Right;
                }
                else if (atom.HasConnectionAbove)
                {
                    if (atom.HasConnectionBelow)
                    {
                        hl = HydrogenLocation.Right;
                    }
                    else
                    {
                        hl = HydrogenLocation.FarRight;
                    }
                }
                else if (atom.HasConnectionBelow)
                {
                    hl = HydrogenLocation.FarRight;
                }
            }

            int isotope = atom.IsotopeMass;
            if (isotope > 0)
            {
                if (symbol == "H")
                {
                    // Hydrogen with mass 2 becomes "D"; any other mass, including 1, becomes "T".
                    if (isotope == 2)
                    {
                        symbol = "D";
                    }
                    else
                    {
                        symbol = "T";
                    }
                }
                else
                {
                    string strIsotope = string.Empty;
                    // The mass is written as superscript digits before the symbol. For example, 13
                    // gives "¹³C", and masses of 100 or more get a hundreds digit. Masses of 1000
                    // or more would index past the digit table.
                    int hun = isotope / 100;
                    if (hun > 0)
                    {
                        strIsotope += Superscripts[hun].ToString();
                        isotope -= hun * 100;
                    }
                    int tens = isotope / 10;
                    if ((tens > 0) || (hun > 0))
                    {
                        strIsotope += Superscripts[tens].ToString();
                        isotope -= tens * 10;
                    }
                    strIsotope += Superscripts[isotope].ToString();
                    symbol = strIsotope + symbol;
                }
            }

            TextList.Add(new StructureText
                {
                    Location = p,
                    Text = symbol,
                    Charges = element,
                    Alignment = alignment,
                    VerticalOffset = vertOffset,
                    Hydrogen = hydrogen,
                    HydrogenPostfix = hydrogenPostfix,
                    HydrogenLocation = hl
                });
        }

        /// <summary>
        /// The character for the Unicode superscripts in 0 to 9.
        /// </summary>
        internal static char[] Superscripts = new char[] { '⁰', '¹', '²', '³', '⁴', '⁵', '⁶', '⁷', '⁸', '⁹' };

        private static string AddCharges(string symbol, MoleculePoint atom)
        {
            // Charges outside -3 to 9 add nothing. A single charge shows only the sign, and higher
            // magnitudes put the superscript digit before the sign.
            switch (atom.Charge)
            {
                case -3:
                    symbol += "³";
                    symbol += "⁻";
                    break;

                case -2:
                    symbol += "²";
                    symbol += "⁻";
                    break;

                case -1:
                    symbol += "⁻";
                    break;

                case 1:
                    symbol += "⁺";
                    break;

                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                    symbol += Superscripts[atom.Charge];
                    symbol += "⁺";
                    break;
            }
            return symbol;
        }

        /// <summary>
        /// Adds the bond line to the collection.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <param name="point1">The second point.</param>
        public void AddBondLine(Point point, Point point1)
        {
            LineList.Add(new StructureBondLine { First = point, Second = point1 });
        }

        /// <summary>
        /// Adds the bond triangle.
        /// </summary>
        /// <param name="point">The first point.</param>
        /// <param name="point1">The second point.</param>
        /// <param name="point2">The third point.</param>
        public void AddBondTriangle(Point point, Point point1, Point point2)
        {
            LineList.Add(new StructureBondLine { First = point, Second = point1, Third = point2, IsTriangle = true });
        }
    }
}

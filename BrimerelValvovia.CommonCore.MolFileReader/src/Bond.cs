namespace BrimerelValvovia.CommonCore.MolFileReader
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;

    /// <summary>
    /// The main definition for the bond.
    /// </summary>
    public class Bond
    {
        /// <summary>
        /// Gets or sets the bond count.
        /// If this is zero the bond is empty and of no use.  Transient variable not in mol file.
        /// </summary>
        public int BondCount { get; set; }

        /// <summary>
        /// Gets or sets the bond id.
        /// </summary>
        public int BondId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this bond is enabled.
        /// </summary>
        public bool BondIsActive { get; set; }

        /// <summary>
        /// Gets or sets the first atom number of the bond.
        /// </summary>
        public int FirstAtom { get; set; }

        /// <summary>
        /// Gets or sets the second atom number of the bond.
        /// </summary>
        public int SecondAtom { get; set; }
        
        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        public int BondType { get; set; }
        
        /// <summary>
        /// Gets or sets the bond stereo value.
        /// </summary>
        public int BondStereo { get; set; }
        
        /// <summary>
        /// Gets or sets the not used.
        /// </summary>
        public int NotUsed { get; set; }
        
        /// <summary>
        /// Gets or sets the topology.
        /// </summary>
        public int BondTopology { get; set; }

        /// <summary>
        /// initialize the bond.
        /// Exists to allow default initialization and state checking after assignment.
        /// </summary>
        public Bond()
        {
        }

        /// <summary>
        /// standard Initialization with an ID identifying the Bond.  The new Bond data values.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="newBondLine">The new bond line.</param>
        /// <exception cref="ArgumentException">
        /// If the line is not a valid bond.
        /// </exception>
        public Bond(int id, string newBondLine)
        {
            // BondCount of 1 marks the bond as in use. It is set before parsing, so it holds even
            // if the line is then rejected.
            BondCount = 1;
            BondId = id;
            BondIsActive = true;
            if (!SetBondsLine(newBondLine))
            {
                throw new ArgumentException("Invalid bond line", "newBondLine");
            }
        }

        /// <summary>
        /// Calculate the length of the bond using the atom values provided.
        /// </summary>
        /// <param name="atoms">
        /// The atom array.
        /// </param>
        /// <returns>
        /// The <see cref="double"/>.
        /// </returns>
        internal double CalculateLength(List<Atom> atoms)
        {
            Atom firstAtom;
            // Atom numbers are 1-based indexes into the list. A number of zero or one beyond the
            // count is out of range.
            if (FirstAtom > 0 && FirstAtom <= atoms.Count)
            {
                firstAtom = atoms[FirstAtom - 1];
            }
            else
            {
                // An out-of-range atom number gives a length of 1 rather than an error.
                return 1;
            }
            
            Atom secondAtom;
            if (SecondAtom > 0 && SecondAtom <= atoms.Count)
            {
                secondAtom = atoms[SecondAtom - 1];
            }
            else
            {
                return 1;
            }

            // Only X and Y are used, so the length is measured in the drawing plane. For example,
            // atoms at (0,0) and (3,4) give 5 whatever their Z values.
            var xDelta = firstAtom.XPos - secondAtom.XPos;
            var yDelta = firstAtom.YPos - secondAtom.YPos;
            return Math.Sqrt((xDelta * xDelta) + (yDelta * yDelta));
        }

        /// <summary>
        /// Initialization with an ID identifying the Bond.  new Bond data values.
        /// </summary>
        /// <param name="newLine">The new Bond line with the V3000 data values</param>
        public Bond(string newLine)
        {
            // Only lines starting with "M  V30 " and holding at least four space-separated parts
            // set values. Otherwise the bond keeps its defaults, including a BondCount of 0.
            GetBondValues3000(newLine);
        }

        /// <summary>
        /// Get the atom values from the V3000 line.
        /// </summary>
        /// <param name="newBondLine">
        /// The new bond line.
        /// </param>
        public void GetBondValues3000(string newBondLine)
        {
            if (newBondLine.StartsWith("M  V30 "))
            {
                newBondLine = newBondLine.Remove(0, 7);
                var valueStrings = newBondLine.Split(' ');
                if (valueStrings.Length < 4)
                {
                    return;
                }

                // The parts are read in the order id, type, first atom, second atom. Empty parts
                // from repeated spaces parse to 0.
                BondId = GetInt(valueStrings[0]);
                BondType = GetInt(valueStrings[1]);
                FirstAtom = GetInt(valueStrings[2]);
                SecondAtom = GetInt(valueStrings[3]);
                BondCount = 1;
                BondIsActive = true;
            }
        }

        /// <summary>
        /// Get a integer from a string.
        /// </summary>
        /// <param name="newStringLine">
        /// The new string Line.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        private static int GetInt(string newStringLine)
        {
            if (!int.TryParse(newStringLine,
                            NumberStyles.Integer,
                            CultureInfo.InvariantCulture,
                            out int returnValue))
            {
                return 0;
            }

            return returnValue;
        }

        /// <summary>
        /// Get the string with the ID number.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public string ToStringWithId()
        {
            var builder = new StringBuilder();
            // BondId is written one higher than it is stored, so a zero-based id becomes the
            // 1-based number in the file.
            builder.Append(FormatValueToString(BondId + 1, 3));
            builder.Append(FormatValueToString(FirstAtom, 3));
            builder.Append(FormatValueToString(SecondAtom, 3));
            builder.Append(FormatValueToString(BondType, 3));
            builder.Append(FormatValueToString(BondStereo, 3));
            builder.Append(FormatValueToString(NotUsed, 3));
            builder.Append(FormatValueToString(BondTopology, 3));
            return builder.ToString();
        }

        /// <summary>
        /// Display the object as a formatted text string.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public override string ToString()
        {
            // Six 3-wide columns in the same order SetBondsLine reads them.
            var builder = new StringBuilder();
            builder.Append(FormatValueToString(FirstAtom, 3));
            builder.Append(FormatValueToString(SecondAtom, 3));
            builder.Append(FormatValueToString(BondType, 3));
            builder.Append(FormatValueToString(BondStereo, 3));
            builder.Append(FormatValueToString(NotUsed, 3));
            builder.Append(FormatValueToString(BondTopology, 3));
            return builder.ToString();
        }

        /// <summary>
        /// Format the value to string, padded with leading blanks to at least the length needed.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="length">
        /// The length.
        /// </param>
        /// <returns>
        /// The <see cref="string"/> properly formatted.
        /// </returns>
        public string FormatValueToString(int value, int length)
        {
            // Right-aligned with leading blanks, for example 12 with length 3 gives " 12". Longer
            // values are not truncated.
            var returnString = value.ToString(CultureInfo.InvariantCulture);
            while (returnString.Length < length)
            {
                returnString = returnString.Insert(0, " ");
            }

            // Any call to this formatter marks the bond as in use.
            BondCount = 1;
            return returnString;
        }

        /// <summary>
        /// Gets the next integer value from the input bond line.
        /// </summary>
        /// <param name="newStringLine">
        /// The new string line.
        /// </param>
        /// <param name="fieldLength">
        /// The field length.
        /// </param>
        /// <returns>
        /// The <see cref="Tuple"/> of boolean success and integer value.
        /// </returns>
        internal static Tuple<bool, int> GetNextIntValue(ref string newStringLine, int fieldLength = 3)
        {
            // The field is removed from the line before parsing, even if parsing then fails.
            if (newStringLine.Length >= fieldLength)
            {
                var valueString = newStringLine.Substring(0, fieldLength);
                newStringLine = newStringLine.Remove(0, fieldLength);
                var valueParsed = int.TryParse(
                                      valueString,
                                      NumberStyles.Float,
                                      CultureInfo.InvariantCulture,
                                      out int newIntValue);
                if (valueParsed == false)
                {
                    return new Tuple<bool, int>(false, 0);
                }

                return new Tuple<bool, int>(true, newIntValue);
            }

            return new Tuple<bool, int>(false, 0);
        }

        /// <summary>
        /// Checks whether the bonds line is valid and if it is it sets the values.
        /// </summary>
        /// <param name="newLine">
        /// The new bond line.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/> indicating success.
        /// </returns>
        private bool SetBondsLine(string newLine)
        {
            BondCount = 1;
            // The two atom numbers are required. Without them the line is rejected.
            var value = GetNextIntValue(ref newLine);
            if (value.Item1)
            {
                FirstAtom = value.Item2;
            }
            else
            {
                return false;
            }

            value = GetNextIntValue(ref newLine);
            if (value.Item1)
            {
                SecondAtom = value.Item2;
            }
            else
            {
                return false;
            }

            // Type, stereo, the unused column and topology are optional. A missing or unparseable
            // field leaves the property at its current value.
            value = GetNextIntValue(ref newLine);
            if (value.Item1)
            {
                BondType = value.Item2;
            }

            value = GetNextIntValue(ref newLine);
            if (value.Item1)
            {
                BondStereo = value.Item2;
            }

            value = GetNextIntValue(ref newLine);
            if (value.Item1)
            {
                NotUsed = value.Item2;
            }

            value = GetNextIntValue(ref newLine);
            if (value.Item1)
            {
                BondTopology = value.Item2;
            }

            return true;
        }
    }
}

namespace BrimerelValvovia.CommonCore.MolFileReader
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;

    /// <summary>
    /// The atom.
    /// Can be a primary structure atom or in a composition section or in a custom ion section.
    /// </summary>
    public class Atom
    {
        /// <summary>
        /// Gets or sets the atom id.
        /// </summary>
        public int AtomId { get; set; }

        /// <summary>
        /// Gets or sets the atom stereo parity.
        /// </summary>
        public int AtomStereoParity { get; set; }
        
        /// <summary>
        /// Gets or sets the atom symbol.
        /// </summary>
        public string AtomSymbol { get; set; }

        /// <summary>
        /// Gets or sets the charge value.
        /// </summary>
        public int ChargeValue { get; set; }
        
        /// <summary>
        /// Gets or sets the charge line value.
        /// </summary>
        public int ChargeLineValue { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the charge line is present.
        /// </summary>
        public bool ChargeLinePresent { get; internal set; }

        /// <summary>
        /// Gets or sets the electronic composition id.
        /// </summary>
        public int CompositionId { get; set; }

        /// <summary>
        /// Gets or sets the ho designator
        /// </summary>
        public int HoDesignator { get; set; }
        
        /// <summary>
        /// Gets or sets the hydrogen count.
        /// </summary>
        public int HydrogenCount { get; set; }

        /// <summary>
        /// Gets or sets the last atom string to be processed. This may be used for error displays.
        /// </summary>
        public string LastString { get; set; }
        
        /// <summary>
        /// Gets or sets the mass difference.
        /// </summary>
        public int MassDifference { get; set; }

        /// <summary>
        /// Gets or sets the isotopic line value.
        /// This is a different scale from the mass difference value.
        /// </summary>
        public int IsotopeLineValue { get; internal set; }
        
        /// <summary>
        /// Gets or sets the radical line value.
        /// </summary>
        public int RadicalLineValue { get; internal set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether the radical line is present.
        /// </summary>
        public bool RadicalLinePresent { get; internal set; }

        /// <summary>
        /// Gets or sets a value indicating whether the a alias line is present.
        /// This is the symbol override. The M ALS line is outside the Atom definition, and has to be handled separately.
        /// </summary>
        public bool AliasLinePresent { get; internal set; }

        /// <summary>
        /// Gets or sets the ring group.
        /// </summary>
        public int RingGroup { get; set; }

        /// <summary>
        /// Gets or sets the stereo care box.
        /// </summary>
        public int StereoCareBox { get; set; }
        
        /// <summary>
        /// Gets or sets the valence value.
        /// </summary>
        public int Valence { get; set; }

        /// <summary>
        /// Gets or sets the x position.
        /// </summary>
        public double XPos { get; set; }

        /// <summary>
        /// Gets or sets the y position.
        /// </summary>
        public double YPos { get; set; }

        /// <summary>
        /// Gets or sets the z position.
        /// </summary>
        public double ZPos { get; set; }

        /// <summary>
        /// Set to 0 by the V2000 constructors, set to 1 by each public formatter, and raised by one
        /// after a V2000 line is parsed. Nothing shown here reads it.
        /// </summary>
        private int CallingMethod { get; set; }

        /// <summary>
        ///  defaults to set the call method to the V2000 line set of values.
        /// </summary>
        public Atom()
        {
            CallingMethod = 0;
        }

        /// <summary>
        /// Create a copy of this object.
        /// </summary>
        /// <param name="copyObject">
        /// The Atom to copy.
        /// </param>
        public Atom(Atom copyObject)
        {
            // A null source leaves every property at its default, so this builds an empty atom
            // rather than throwing.
            if (copyObject != null)
            {
                AtomId = copyObject.AtomId;
                XPos = copyObject.XPos;
                YPos = copyObject.YPos;
                ZPos = copyObject.ZPos;
                AtomSymbol = copyObject.AtomSymbol;
                MassDifference = copyObject.MassDifference;
                ChargeValue = copyObject.ChargeValue;
                ChargeLinePresent = copyObject.ChargeLinePresent;
                ChargeLineValue = copyObject.ChargeLineValue;
                IsotopeLineValue = copyObject.IsotopeLineValue;
                RadicalLinePresent = copyObject.RadicalLinePresent;
                RadicalLineValue = copyObject.RadicalLineValue;
                AliasLinePresent = copyObject.AliasLinePresent;
                AtomStereoParity = copyObject.AtomStereoParity;
                HydrogenCount = copyObject.HydrogenCount;
                StereoCareBox = copyObject.StereoCareBox;
                Valence = copyObject.Valence;
                HoDesignator = copyObject.HoDesignator;
                RingGroup = copyObject.RingGroup;
                CompositionId = copyObject.CompositionId;
                LastString = copyObject.LastString;
            }
        }

        /// <summary>
        /// standard Initialization with an ID identifying the Atom.
        /// </summary>
        /// <param name="id">
        /// Id of the atom.  Starting at zero.
        /// </param>
        /// <param name="newAtomLine">
        /// The new Atom Line with the V2000 data values.
        /// </param>
        /// <exception cref="ArgumentException">
        /// If the Line is not correct.
        /// </exception>
        public Atom(int id, string newAtomLine)
        {
            // AtomId is set before parsing, so it keeps the caller's value even when the line is
            // rejected and the constructor throws.
            AtomId = id;
            LastString = string.Empty;
            CallingMethod = 0;
            // The coordinates and the symbol field must all be present, which means at least 34
            // characters. Any shorter line is rejected here.
            if (!SetAtomsLine(newAtomLine))
            {
                throw new ArgumentException("Invalid atom line", "newAtomLine");
            }
        }

        /// <summary>
        /// Initialization with an ID identifying the Atom.
        /// </summary>
        /// <param name="newAtomLine">
        /// The new Atom Line with the V3000 data values.
        /// </param>
        public Atom(string newAtomLine)
        {
            // Values are taken only when the line starts with the "M  V30 " prefix and has at
            // least six space-separated parts. Otherwise every property keeps its default.
            GetAtomValues3000(newAtomLine);
        }

        /// <summary>
        /// Gets the format string for an atom symbol.
        /// </summary>
        /// <param name="symbol">
        /// The atom string.  Can contain matrix values.
        /// </param>
        /// <param name="length">
        /// The length needed to write.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public string FormatAtomString(string symbol, int length)
        {
            // The result is a space followed by the symbol, right-padded to the given length. For
            // example, "C" with length 4 gives " C  ". A symbol longer than length - 1 is not cut
            // short, so the field grows. A null symbol gives an empty string, not a blank field.
            var builder = new StringBuilder(5);
            if (symbol != null)
            {
                builder.Append(symbol.Insert(0, " "));
                while (builder.Length < length)
                {
                    builder.Append(" ");
                }
            }

            CallingMethod = 1;
            return builder.ToString();
        }

        /// <summary>
        /// Format a double value to 10 char +/- X.XXXX value with blank leading on positives.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public string FormatValueToString(double value)
        {
            string returnString;
            // The format patterns hold literal leading spaces, so a result is ten characters only
            // while the integer part has one digit. For example, 1.5 gives "    1.5000" and 12.5
            // gives "    12.5000", which is eleven wide.
            if (value < 0)
            {
                returnString = value.ToString("   -0.0000", CultureInfo.InvariantCulture);
                // The negative pattern is one character wider than the positive one. Dropping the
                // first character of the result keeps both signs at the same width.
                returnString = returnString.Remove(0, 1);
            }
            else
            {
                returnString = value.ToString("    0.0000", CultureInfo.InvariantCulture);
            }

            CallingMethod = 1;
            return returnString;
        }

        /// <summary>
        /// Format an Int64 value to 5 char XXXXX with leading blanks.
        /// Handle negative values correctly.
        /// </summary>
        /// <param name="value">
        /// The value to fornat.
        /// </param>
        /// <param name="length">
        /// The length to maintain or manage.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public string FormatValueToString(int value, int length)
        {
            // The value is right-aligned with leading blanks, for example 7 with length 3 gives "
            // 7". A value with more digits than length is written in full and is never truncated,
            // which shifts every later column.
            var builder = new StringBuilder(5);

            builder.Append(value.ToString(CultureInfo.InvariantCulture));
            while (builder.Length < length)
            {
                builder.Insert(0, ' ');
            }

            CallingMethod = 1;
            return builder.ToString();
        }

        /// <summary>
        /// Get atom values from V3000 type line.
        /// </summary>
        /// <param name="newAtomLine">
        /// The new Atom Line with the V3000 data values.
        /// </param>
        public void GetAtomValues3000(string newAtomLine)
        {
            // The prefix holds two spaces after M. A line with a different prefix or spacing is
            // silently ignored.
            if (newAtomLine.StartsWith("M  V30 "))
            {
                newAtomLine = newAtomLine.Remove(0, 7);
                // Splitting is on single spaces, so a run of spaces yields empty parts. Those
                // parts parse to 0 and shift the fields that follow.
                var valueStrings = newAtomLine.Split(' ');
                // Six parts are required even though only five are read here.
                if (valueStrings.Length < 6)
                {
                    return;
                }

                AtomId = GetInt(valueStrings[0]);
                AtomSymbol = valueStrings[1];
                XPos = GetDouble(valueStrings[2]);
                YPos = GetDouble(valueStrings[3]);
                ZPos = GetDouble(valueStrings[4]);
            }
        }

        /// <summary>
        /// Get a formatted string that can be combined with other formats.
        /// The representation of one element of the normal mol file.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/> of this object.
        /// </returns>
        public override string ToString()
        {
            // Field order and widths must match the order SetAtomsLine reads them in: three
            // 10-wide coordinates, a 4-wide symbol, a 2-wide mass difference, then six 3-wide
            // integers.
            var builder = new StringBuilder();
            builder.Append(FormatValueToString(XPos));
            builder.Append(FormatValueToString(YPos));
            builder.Append(FormatValueToString(ZPos));
            builder.Append(FormatAtomString(AtomSymbol, 4));
            builder.Append(FormatValueToString(MassDifference, 2));
            builder.Append(FormatValueToString(ChargeValue, 3));
            builder.Append(FormatValueToString(AtomStereoParity, 3));
            builder.Append(FormatValueToString(HydrogenCount, 3));
            builder.Append(FormatValueToString(StereoCareBox, 3));
            builder.Append(FormatValueToString(Valence, 3));
            builder.Append(FormatValueToString(HoDesignator, 3));
            return builder.ToString();
        }

        /// <summary>
        /// Get a formatted string that can be combined with other formats.
        /// the representation of one atom, with a index number.  Depricated, very awkward interface.  Use separate Add method.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public string ToStringWithId()
        {
            var builder = new StringBuilder();
            builder.Append(FormatValueToString(AtomId, 3));
            builder.Append(ToString());
            return builder.ToString();
        }

        /// <summary>
        /// Get a double from a string.
        /// </summary>
        /// <param name="newStringLine">
        /// The new string Line.
        /// </param>
        /// <returns>
        /// The <see cref="double"/>.
        /// </returns>
        private static double GetDouble(string newStringLine)
        {
            if (!double.TryParse(newStringLine,
                            NumberStyles.Float,
                            CultureInfo.InvariantCulture,
                            out double returnValue))
            {
                // Unparseable text gives 0, so a bad coordinate cannot be told apart from a real
                // zero.
                return 0;
            }

            return returnValue;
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
                // Unparseable text gives 0, so a bad integer field cannot be told apart from a
                // real zero.
                return 0;
            }

            return returnValue;
        }

        /// <summary>
        /// Get the next string value.
        /// </summary>
        /// <param name="newStringLine">
        /// The new string line.
        /// </param>
        /// <param name="length">
        /// The string length.
        /// </param>
        /// <returns>
        /// The <see cref="Tuple"/> of bool for success and string.
        /// </returns>
        private static Tuple<bool, string> GetNextString(ref string newStringLine, int length)
        {
            // The field is consumed only when the whole width is available. Otherwise the line is
            // left untouched and the result is marked as failed.
            if (newStringLine.Length >= length)
            {
                var returnString = newStringLine.Substring(0, length);
                newStringLine = newStringLine.Remove(0, length);
                return new Tuple<bool, string>(true, returnString);
            }

            return new Tuple<bool, string>(false, string.Empty);
        }

        /// <summary>
        /// Get the next value out of the string and convert it to a value text.
        /// </summary>
        /// <param name="newStringLine">
        /// The new string line.
        /// </param>
        /// <returns>
        /// The <see cref="Tuple"/> of boolean success and double value.
        /// </returns>
        private static Tuple<bool, double> GetNextValue(ref string newStringLine)
        {
            // Coordinates are fixed 10-character fields. The field is removed from the line even
            // if it then fails to parse.
            if (newStringLine.Length >= 10)
            {
                var valueString = newStringLine.Substring(0, 10);
                newStringLine = newStringLine.Remove(0, 10);
                var valueParsed = double.TryParse(
                                      valueString,
                                      NumberStyles.Float,
                                      CultureInfo.InvariantCulture,
                                      out var newDoubleValue);
                if (valueParsed == false)
                {
                    return new Tuple<bool, double>(false, 0);
                }

                return new Tuple<bool, double>(true, newDoubleValue);
            }

            return new Tuple<bool, double>(false, 0);
        }

        /// <summary>
        /// Get the next INT index value from the V2000 line.
        /// </summary>
        /// <param name="newStringLine">
        /// The new string Line.
        /// </param>
        /// <param name="length">
        /// The length of the string.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        private static int GetNextValue(ref string newStringLine, int length)
        {
            // Optional integer fields: a short line or unparseable text gives 0, never an error.
            // This lets a trailing field be missing.
            if (newStringLine.Length >= length)
            {
                var indexValueString = newStringLine.Substring(0, length);
                newStringLine = newStringLine.Remove(0, length);
                if (!int.TryParse(indexValueString,
                                NumberStyles.Integer,
                                CultureInfo.InvariantCulture,
                                out var newIntValue))
                {
                    return 0;
                }

                return newIntValue;
            }

            return 0;
        }

        /// <summary>
        /// Checks whether the atoms line is valid and if it is sets the values in the Atom Object.
        /// </summary>
        /// <param name="newAtomLine">
        /// The new Atom Line.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/> indicating if it was set.
        /// </returns>
        private bool SetAtomsLine(string newAtomLine)
        {
            // Steps must run in this order because each read strips its field from the front of
            // the local line copy.
            var xValue = GetNextValue(ref newAtomLine);
            if (xValue.Item1)
            {
                XPos = xValue.Item2;
            }
            else
            {
                return false;
            }

            var yValue = GetNextValue(ref newAtomLine);
            if (yValue.Item1)
            {
                YPos = yValue.Item2;
            }
            else
            {
                return false;
            }

            var zValue = GetNextValue(ref newAtomLine);
            if (zValue.Item1)
            {
                ZPos = zValue.Item2;
            }
            else
            {
                return false;
            }

            var atomString = GetNextString(ref newAtomLine, 4);
            if (atomString.Item1)
            {
                // The first character of the 4-wide field is the separating blank, so the symbol
                // is the next three characters with any trailing blanks kept. For example, " Cl "
                // gives "Cl ".
                AtomSymbol = atomString.Item2.Substring(1, 3);
            }
            else
            {
                return false;
            }

            // The fields from here on are optional. If the line ends early, they become 0 and the
            // line still counts as valid.
            MassDifference = GetNextValue(ref newAtomLine, 2);
            ChargeValue = GetNextValue(ref newAtomLine, 3);
            AtomStereoParity = GetNextValue(ref newAtomLine, 3);
            HydrogenCount = GetNextValue(ref newAtomLine, 3);
            StereoCareBox = GetNextValue(ref newAtomLine, 3);
            Valence = GetNextValue(ref newAtomLine, 3);
            HoDesignator = GetNextValue(ref newAtomLine, 3);
            CallingMethod += 1;
            return true;
        }
    }
}

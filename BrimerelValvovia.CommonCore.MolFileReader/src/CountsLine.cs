namespace BrimerelValvovia.CommonCore.MolFileReader
{
    using System;
    using System.Globalization;
    using System.Text;

    /// <summary>
    /// The counts object.
    /// </summary>
    public class CountsLine
    {
        /// <summary>
        /// Gets or sets the atom lists count.
        /// </summary>
        public int AtomLists { get; set; }
        
        /// <summary>
        /// Gets or sets the atom count.
        /// </summary>
        public int Atoms { get; set; }

        /// <summary>
        /// Gets or sets the bond count.
        /// </summary>
        public int Bonds { get; set; }
        
        /// <summary>
        /// Gets or sets the chiral value.
        /// </summary>
        public int ChiralValue { get; set; }

        /// <summary>
        /// Gets or sets the free value.
        /// Apparently this is always supposed to be one.
        /// </summary>
        public int FreeValue { get; set; }
        
        /// <summary>
        /// Gets or sets the not needed value1.
        /// </summary>
        public int NotNeededValue1 { get; set; }
        
        /// <summary>
        /// Gets or sets the not needed value2.
        /// </summary>
        public int NotNeededValue2 { get; set; }
        
        /// <summary>
        /// Gets or sets the not needed value3.
        /// </summary>
        public int NotNeededValue3 { get; set; }
        
        /// <summary>
        /// Gets or sets the not needed value4.
        /// </summary>
        public int NotNeededValue4 { get; set; }
        
        /// <summary>
        /// Gets or sets the number of properties block lines.
        /// </summary>
        public int NumberOfPropertiesBlockLines { get; set; }
        
        /// <summary>
        /// Gets or sets the text lines count.
        /// </summary>
        public int TextLines { get; set; }
        
        /// <summary>
        /// Gets or sets the version string.
        /// </summary>
        public string VersionString { get; set; }

        /// <summary>
        /// Creates an empty counts object.
        /// </summary>
        public CountsLine()
        {
        }

        /// <summary>
        /// Uses the new counts settings to initialize all the values in the object.
        /// </summary>
        /// <param name="newCountLine">The new count line.</param>
        public CountsLine(string newCountLine)
        {
            SetCountsLine(newCountLine);
        }

        /// <summary>
        /// Returns a three position concatonated numeric field. 
        /// </summary>
        /// <param name="value">The value to be used.</param>
        /// <returns>The new string value.</returns>
        public static string FormatValueToString(int value)
        {
            // Zero-padded to three digits, and then up to two leading zeros are turned into
            // blanks. For example, 7 gives "007" then "  7", 10 gives " 10", and 0 gives "  0"
            // because the last digit is never blanked. Values above 999 give four characters and
            // widen the line.
            var returnValue = value.ToString("D3", CultureInfo.InvariantCulture);
            for (var index = 0; index < 2; index++)
            {
                if (!string.Equals(returnValue.Substring(index, 1), "0", StringComparison.OrdinalIgnoreCase))
                {
                    break;
                }

                returnValue = returnValue.Remove(index, 1);
                returnValue = returnValue.Insert(index, " ");
            }

            return returnValue;
        }

        /// <summary>
        /// Read the version three values.
        /// </summary>
        /// <param name="newCountLine">The value count line passed in.</param>
        /// <returns>True if the line holds too few values; false when the values were read.</returns>
        public bool ReadV3000Counts(string newCountLine)
        {
            // Parts are read by position: 0 is atoms, 1 is bonds, and 4 is the chiral value.
            // Repeated spaces create empty parts, which shift positions and parse to 0.
            var stringParts = newCountLine.Split(' ');
            if (stringParts.Length >= 5)
            {
                Atoms = GetValue(stringParts[0]);
                Bonds = GetValue(stringParts[1]);
                ChiralValue = GetValue(stringParts[4]);
            }
            else
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Return a string containing all the numeric values of the mol file line with blanks between each value on a fixed width.
        /// </summary>
        /// <returns>The concatenated string value.</returns>
        public override string ToString()
        {
            // The column order must match the order SetCountsLine reads them in: eleven 3-wide
            // numbers followed by the version text.
            var builder = new StringBuilder();
            builder.Append(FormatValueToString(Atoms));
            builder.Append(FormatValueToString(Bonds));
            builder.Append(FormatValueToString(AtomLists));
            builder.Append(FormatValueToString(FreeValue));
            builder.Append(FormatValueToString(ChiralValue));
            builder.Append(FormatValueToString(TextLines));
            builder.Append(FormatValueToString(NotNeededValue1));
            builder.Append(FormatValueToString(NotNeededValue2));
            builder.Append(FormatValueToString(NotNeededValue3));
            builder.Append(FormatValueToString(NotNeededValue4));
            builder.Append(FormatValueToString(NumberOfPropertiesBlockLines));
            if (!string.IsNullOrEmpty(VersionString) && !VersionString.StartsWith(" "))
            {
                builder.Append(' ');
            }

            builder.Append(VersionString);
            return builder.ToString();
        }

        /// <summary>
        /// Get the next string.
        /// </summary>
        /// <param name="newCountLine">The new input count line.</param>
        /// <param name="length">The length of the next single text string.</param>
        /// <returns>The new string.</returns>
        private static string GetNextString(ref string newCountLine, int length)
        {
            var returnString = string.Empty;
            if (!string.IsNullOrEmpty(newCountLine))
            {
                // A remainder shorter than the field is returned whole, so a version string may be
                // shorter than six characters.
                if (newCountLine.Length >= length)
                {
                    returnString = newCountLine.Substring(0, length);
                    newCountLine = newCountLine.Remove(0, length);
                }
                else
                {
                    returnString = newCountLine;
                    newCountLine = string.Empty;
                }
            }

            return returnString;
        }

        /// <summary>
        /// Get the next value from the string and remove it.
        /// </summary>
        /// <param name="newCountLine">The new count line value.</param>
        /// <returns>The integer value.</returns>
        private static int GetNextValue(ref string newCountLine)
        {
            // Fields are fixed at three characters. When the line runs out, this and every later
            // field become 0.
            if (newCountLine.Length >= 3)
            {
                var indexValueString = newCountLine.Substring(0, 3);
                newCountLine = newCountLine.Remove(0, 3);
                if (!int.TryParse(
                        indexValueString,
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
        /// Get the int value from the string.
        /// </summary>
        /// <param name="text">The input value.</param>
        /// <returns>The integer result.</returns>
        private static int GetValue(string text)
        {
            if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
            {
                return 0;
            }

            return value;
        }

        /// <summary>
        /// Set the count values in the file.
        /// </summary>
        /// <param name="newCountLine">The new count line.</param>
        private void SetCountsLine(string newCountLine)
        {
            // Each read removes its field from the front of the line, so the statement order fixes
            // the column meaning.
            Atoms = GetNextValue(ref newCountLine);
            Bonds = GetNextValue(ref newCountLine);
            AtomLists = GetNextValue(ref newCountLine);
            FreeValue = GetNextValue(ref newCountLine);
            ChiralValue = GetNextValue(ref newCountLine);
            TextLines = GetNextValue(ref newCountLine);
            NotNeededValue1 = GetNextValue(ref newCountLine);
            NotNeededValue2 = GetNextValue(ref newCountLine);
            NotNeededValue3 = GetNextValue(ref newCountLine);
            NotNeededValue4 = GetNextValue(ref newCountLine);
            NumberOfPropertiesBlockLines = GetNextValue(ref newCountLine);
            // The version field is six characters wide and usually starts with a blank that is
            // dropped. For example, " V2000" is stored as "V2000", and ToString puts the blank back
            // in front of it.
            VersionString = GetNextString(ref newCountLine, 6);
            if (VersionString.StartsWith(" "))
            {
                VersionString = VersionString.Remove(0, 1);
            }
        }
    }
}

/*
 * Writes one spectrum record in MSP text format to a stream, using the optional header and the
 * spectrum's peaks. Each header field is written only when it is non-empty or positive, followed
 * by a peak count and mass/abundance pairs, ten per line. Numbers use invariant culture with four
 * decimals, so the output does not depend on the machine's locale.
 */
using System.Globalization;
using System.IO;


namespace RenriNor.MassFrontier.MSSpectra
{
    public struct MSPHeader
    {
        public string Name;
        public string Contributor;
        public string CAS;
        public string Formula;
        public double MW;
        public string RetentionTime;

        static readonly char[] charsToTrim = {'\n', ' '};

        /// <summary>
        /// Sets every field to an empty string or zero, which makes WriteMSPSpectrum skip all
        /// header lines.
        /// </summary>
        public void Clear()
        {
            Name = "";
            Contributor = "";
            CAS = "";
            Formula = "";
            MW = 0;
            RetentionTime = "";
        }

        /// <summary>
        /// Returns false if any write throws, but lines written before the failure stay in the
        /// stream. With a null header, only the peak section is written.
        /// </summary>
        public static bool WriteMSPSpectrum(StreamWriter AFile, MSSpectrum ASpectrum, ref MSPHeader? MSPHeader)
        {
            try
            {
                if (MSPHeader.HasValue)
                {
                    var Header = MSPHeader.Value;

                    if (Header.Name.Length > 0)
                        AFile.WriteLine("Name: " + Header.Name);
                    if (Header.Formula.Length > 0)
                        AFile.WriteLine("Formula: " + Header.Formula);
                    if (Header.Contributor.Length > 0)
                        AFile.WriteLine("Contributor: " + Header.Contributor);
                    if (Header.MW > 0)
                        AFile.WriteLine("MW: " + Header.MW.ToString("F4", CultureInfo.InvariantCulture));

                    if (Header.CAS.Length > 0)
                    {
                        // The CAS number is written under two keys.
                        AFile.WriteLine("CAS#: " + Header.CAS);
                        AFile.WriteLine("CASNO: " + Header.CAS);
                    }
                }

                if (ASpectrum.Count > 0)
                {
                    AFile.WriteLine("Num Peaks: " + ASpectrum.Count.ToString("D"));
                    int Line = 0;
                    for (int i = 0; i < ASpectrum.Count; i++)
                    {
                        // The counter grows by 10 per peak, so reaching 100 means ten pairs are on
                        // the line. For example, 23 peaks give two full lines and a third line of
                        // three pairs, which the check after the loop ends.
                        Line += 10;
                        AFile.Write(ASpectrum[i].Mass.ToString("F4", CultureInfo.InvariantCulture) + " " + ASpectrum[i].Abund.ToString("F4", CultureInfo.InvariantCulture) + "; ");
                        if (Line == 100)
                        {
                            AFile.WriteLine();
                            Line = 0;
                        }
                    }

                    if (Line != 0)
                        AFile.WriteLine();
                    // A blank line separates this record from the next. An empty spectrum gets no
                    // peak section and no blank line.
                    AFile.WriteLine();
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}

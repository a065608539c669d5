/*
 * Reads and writes the labelled header records of JCAMP-DX mass-spectrum text files.
 * ReadJCAMPDXHeader first resets every field through Clear. It then scans "##LABEL=value" lines,
 * matches each label case-insensitively against one or more accepted spellings, and succeeds when
 * it reaches the first data or peak table label. WriteJCAMPDXSpectrum writes a fixed title,
 * version and data-type preamble, then the non-empty header fields, then the spectrum's
 * mass/abundance pairs as a peak table. The writer emits Title as CAS NAME and MW as both MW and
 * MONOISOTOPIC MASS, and the reader maps those labels back to the same fields.
 */
using System;
using System.IO;

namespace RenriNor.MassFrontier.MSSpectra
{
    /// <summary>
    /// Value type holding one spectrum's header. A default instance has null strings, and the
    /// writer reads their Length, so an instance should pass through Clear or ReadJCAMPDXHeader
    /// before it is written.
    /// </summary>
    public struct JDXHeader
    {
        public string Version;                  // ##JCAMP-DX=
        /// <summary>
        /// Filled from TITLE only until a CAS NAME or NAME record is seen; the first of those sets
        /// it and later title-like records are ignored.
        /// </summary>
        public string Title;                    // ##TITLE=
        public string Origin;                   // ##ORIGIN=
        public string Owner;                    // ##OWNER=
        /// <summary>
        /// Accepts the $URL, REF, WEB or WWW labels; whichever of them comes last in the header
        /// wins.
        /// </summary>
        public string URL;                      // ##$URL=

        public string IonPolarity;              // ##.ION POLARITY=
        public string IonizationMode;           // ##.IONIZATION MODE=
        public string CAS;                      // ##CAS REGISTRY NO=
        public string SpectrometerDataSystem;   // ##SPECTROMETER/DATA SYSTEM=
        public string SpectrometerType;         // ##.SPECTROMETER TYPE=
        public string Inlet;                    // ##.INLET=
        public string Formula;                  // ##MOLFORM=
        /// <summary>
        /// Zero means unknown. It is set from MW, or from MONOISOTOPIC MASS only while it is still
        /// zero or negative.
        /// </summary>
        public double MW;                       // ##MW=
        public string RetentionTime;            // ##RETENTION_TIME=
        public string SampleDescription;        // ##SAMPLE DESCRIPTION=
        public string Date;                     // ##DATE=
        public string Time;                     // ##TIME=
        public string ExperimentName;           // ##EXPERIMENT_NAME=
        public string ElectronEnergy;           // ##ELECTRON_ENERGY=
        public string AcceleratingVoltage;      // ##ACCELERATING_VOLTAGE=
        public string CalibrationFile;          // ##CALIBRATION_FILE=
        public string ReferenceFile;            // ##REFERENCE_FILE=
        public string ScanRange;                // ##SCAN_RANGE=
        public string ScanLaw;                  // ##SCAN_LAW=
        public string ScanRateUnits;            // ##SCAN_RATE_UNITS=

        private static readonly char[] charsToTrim = { ' ', '\t' };

        /// <summary>
        /// Uses empty strings rather than null so the writer's Length checks cannot throw, and sets
        /// MW to 0, which the writer treats as absent.
        /// </summary>
        public void Clear()
        {
            Version = "";
            Title = "";
            Origin = "";
            Owner = "";
            URL = "";
            IonPolarity = "";
            IonizationMode = "";
            CAS = "";
            SpectrometerDataSystem = "";
            SpectrometerType = "";
            Inlet = "";
            Formula = "";
            MW = 0;
            RetentionTime = "";
            SampleDescription = "";
            Date = "";
            Time = "";
            ExperimentName = "";
            ElectronEnergy = "";
            AcceleratingVoltage = "";
            CalibrationFile = "";
            ReferenceFile = "";
            ScanRange = "";
            ScanLaw = "";
            ScanRateUnits = "";
        }

        /// <summary>
        /// Returns true only when a data or peak table label is reached. It returns false at end of
        /// file without such a label, or on any exception such as a missing file or an unparsable
        /// MW. Fields assigned before a failure keep their values.
        /// </summary>
        public bool ReadJCAMPDXHeader(string fileName)
        {
            // Clearing first keeps values from an earlier read on the same instance from leaking
            // into this one.
            Clear();
            try
            {
                using (var reader = File.OpenText(fileName))
                {
                    // Set once a CAS NAME or NAME record has supplied Title; after that, TITLE
                    // records and further name records no longer change it.
                    var bSawTitle = false;
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Lines shorter than three characters, and lines starting with three
                        // spaces, are skipped entirely.
                        if (line.Length >= 3)
                        {
                            if (line.Substring(0, 3) != "   ")
                            {
                                int pos;
                                var end = line.Length;
                                // Only lines starting with "##" are labelled records. For any
                                // other line attrib stays empty, so none of the comparisons below
                                // can match, including the table check.
                                var bHasValue = line[0] == '#' && line[1] == '#';
                                var attrib = "";
                                if (bHasValue)
                                {
                                    string value;
                                    // Collects the label from index 2 up to the first '=', leaving
                                    // pos just past it. Example: "##MW=180.2" gives attrib "MW"
                                    // and pos 5, so the value is "180.2". If no '=' is found, pos
                                    // runs to end and the value is empty.
                                    for (pos = 3; (pos < end) && line[pos - 1] != '='; pos += 1)
                                        attrib += line[pos - 1];
                                    if (end - pos > 0)
                                    {
                                        value = line.Substring(pos, end - pos).Trim();
                                        // Strips an inline "$$" remark. IndexOf gives -1 when it
                                        // is absent, so p is 0 and the value is kept whole.
                                        // Otherwise the value becomes the text before "$$". Trim
                                        // has already run, so "abc $$ note" becomes "abc " with
                                        // its trailing space.
                                        var p = 1 + value.IndexOf("$$");
                                        if (p > 0)
                                            value = value.Substring(0, p - 1);
                                    }
                                    else
                                        value = "";

                                    // Applies only while no name record has been seen. Each TITLE
                                    // line overwrites the last, so the final TITLE before any CAS
                                    // NAME or NAME is the one kept.
                                    if (string.Compare(attrib, "TITLE", StringComparison.OrdinalIgnoreCase) == 0 && !bSawTitle)
                                        Title = value;
                                    // The first CAS NAME or NAME overrides any TITLE, including
                                    // one read earlier. The writer stores the header's Title under
                                    // this label, so a written file reads back with that title.
                                    if (string.Compare(attrib, "CAS NAME", StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(attrib, "NAME", StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        if (!bSawTitle)
                                        {
                                            Title = value;
                                            bSawTitle = true;
                                        }
                                    }
                                    // These labels simply overwrite their field, so a repeated
                                    // label keeps its last value. Comparison ignores case but not
                                    // separators, which is why underscore and space spellings are
                                    // listed side by side.
                                    if (string.Compare(attrib, "JCAMP-DX", StringComparison.OrdinalIgnoreCase)
                                        == 0)
                                        Version = value;
                                    if (string.Compare(attrib, "Sample_Description", StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(attrib, "Sample Description", StringComparison.OrdinalIgnoreCase) == 0)
                                        SampleDescription = value;
                                    if (string.Compare(attrib, "Date", StringComparison.OrdinalIgnoreCase) == 0)
                                        Date = value;
                                    if (string.Compare(attrib, "Time", StringComparison.OrdinalIgnoreCase) == 0)
                                        Time = value;
                                    if (string.Compare(attrib, "Experiment_Name", StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(attrib, "Experiment Name", StringComparison.OrdinalIgnoreCase) == 0)
                                        ExperimentName = value;
                                    if (string.Compare(attrib, "Electron_Energy", StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(attrib, "Electron Energy", StringComparison.OrdinalIgnoreCase) == 0)
                                        ElectronEnergy = value;
                                    if (string.Compare(attrib, "Accelerating_Voltage", StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(attrib, "Accelerating Voltage", StringComparison.OrdinalIgnoreCase) == 0)
                                        AcceleratingVoltage = value;
                                    if (string.Compare(attrib, "Calibration_File", StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(attrib, "Calibration File", StringComparison.OrdinalIgnoreCase) == 0)
                                        CalibrationFile = value;
                                    if (string.Compare(attrib, "Reference_File", StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(attrib, "Reference File", StringComparison.OrdinalIgnoreCase) == 0)
                                        ReferenceFile = value;
                                    if (string.Compare(attrib, "Scan_Range", StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(attrib, "Scan Range", StringComparison.OrdinalIgnoreCase) == 0)
                                        ScanRange = value;
                                    if (string.Compare(attrib, "Scan_Law", StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(attrib, "Scan Law", StringComparison.OrdinalIgnoreCase) == 0)
                                        ScanLaw = value;
                                    if (string.Compare(attrib, "Scan_Rate_Units", StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(attrib, "Scan Rate Units", StringComparison.OrdinalIgnoreCase) == 0)
                                        ScanRateUnits = value;
                                    if (string.Compare(attrib, "ORIGIN", StringComparison.OrdinalIgnoreCase) == 0)
                                        Origin = value;
                                    if (string.Compare(attrib, "OWNER", StringComparison.OrdinalIgnoreCase) == 0)
                                        Owner = value;
                                    if (string.Compare(attrib, "$URL", StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(attrib, "REF", StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(attrib, "WEB", StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(attrib, "WWW", StringComparison.OrdinalIgnoreCase) == 0)
                                        URL = value;
                                    if (string.Compare(attrib, "MOLFORM", StringComparison.OrdinalIgnoreCase) == 0)
                                        Formula = value;
                                    if (string.Compare(attrib, "CAS REGISTRY NO", StringComparison.OrdinalIgnoreCase) == 0)
                                        CAS = value;
                                    // Double.Parse uses the current culture and throws on text it
                                    // cannot parse. The catch below then turns the whole read into
                                    // a false result.
                                    if (string.Compare(attrib, "MW", StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        var d = Double.Parse(value);
                                        MW = d;
                                    }
                                    // Fills MW only if no positive MW has been read yet. A later
                                    // MW record still overwrites it: MONOISOTOPIC MASS=180.06
                                    // followed by MW=180.16 ends with 180.16.
                                    if (string.Compare(attrib, "MONOISOTOPIC MASS", StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(attrib, "MONOISOTOPICMASS", StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        if (MW <= 0)
                                        {
                                            var d = Double.Parse(value);
                                            MW = d;
                                        }
                                    }
                                    // Dotted, spaced, underscored and joined spellings are all
                                    // accepted; the last matching record wins.
                                    if (string.Compare(attrib, ".IONIZATION MODE", StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(attrib, "IONIZATION_MODE", StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(attrib, ".IONIZATIONMODE", StringComparison.OrdinalIgnoreCase) == 0)
                                        IonizationMode = value;
                                    if (string.Compare(attrib, ".ION POLARITY", StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(attrib, ".ION_POLARITY", StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(attrib, ".IONPOLARITY", StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(attrib, ".IONIZATION POLARITY", StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(attrib, ".IONIZATION_POLARITY", StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(attrib, ".IONIZATIONPOLARITY", StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(attrib, "ION POLARITY", StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(attrib, "ION_POLARITY", StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(attrib, "IONPOLARITY", StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(attrib, "IONIZATION POLARITY", StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(attrib, "IONIZATION_POLARITY", StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(attrib, "IONIZATIONPOLARITY", StringComparison.OrdinalIgnoreCase) == 0)
                                        IonPolarity = value;
                                    if (string.Compare(attrib, "SPECTROMETER/DATA SYSTEM", StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(attrib, "SPECTROMETER_SYSTEM", StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(attrib, "SPECTROMETERDATASYSTEM", StringComparison.OrdinalIgnoreCase) == 0)
                                        SpectrometerDataSystem = value;
                                    if (string.Compare(attrib, ".SPECTROMETER TYPE", StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(attrib, "SPECTROMETER TYPE", StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(attrib, ".SPECTROMETER_TYPE", StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(attrib, "SPECTROMETER_TYPE", StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(attrib, ".SPECTROMETERTYPE", StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(attrib, "SPECTROMETERTYPE", StringComparison.OrdinalIgnoreCase) == 0)
                                        SpectrometerType = value;
                                    if (string.Compare(attrib, ".INLET", StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(attrib, "INLET", StringComparison.OrdinalIgnoreCase) == 0)
                                        Inlet = value;
                                    if (string.Compare(attrib, "RETENTION_TIME", StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(attrib, "RETENTIONTIME", StringComparison.OrdinalIgnoreCase) == 0)
                                        RetentionTime = value;
                                }
                                // Sits outside the bHasValue block, but attrib is empty for lines
                                // without "##", so only labelled records match. Reaching a data or
                                // peak table ends the header, and the method returns without
                                // reading the table lines.
                                if (string.Compare(attrib, "XYDATA", StringComparison.OrdinalIgnoreCase) == 0 ||
                                    string.Compare(attrib, "DATA_TABLE", StringComparison.OrdinalIgnoreCase) == 0 ||
                                    string.Compare(attrib, "DATA TABLE", StringComparison.OrdinalIgnoreCase) == 0 ||
                                    string.Compare(attrib, "PEAK_TABLE", StringComparison.OrdinalIgnoreCase) == 0 ||
                                    string.Compare(attrib, "PEAK TABLE", StringComparison.OrdinalIgnoreCase) == 0)
                                    return true;
                            }
                        }
                    }
                }
                // Reaching end of file without a table label counts as failure, even if header
                // fields were filled.
                return false;
            }
            catch
            {
                // Every exception, including file-open and number-parse errors, is reported only
                // through this false result.
                return false;
            }
        }

        /// <summary>
        /// Writes one spectrum block to a writer the caller supplies; the writer is neither flushed
        /// nor closed here. Returns false if any write or header access throws, otherwise true.
        /// Lines already written remain in the writer either way.
        /// </summary>
        private static bool WriteJCAMPDXSpectrum(StreamWriter writer, MassFrontier.MSSpectra.MSSpectrum spectrum, JDXHeader? JDXHeader, string title = "")
        {
            try
            {
                // TITLE comes from the title argument, not from the header. The header's Title is
                // written as CAS NAME below, and the reader gives that label priority.
                writer.WriteLine("##TITLE=" + title);
                writer.WriteLine("##JCAMP-DX=4.25");
                writer.WriteLine("##DATA TYPE=MASS SPECTRUM");
                // Without a header, only the three preamble lines and the peak table are written.
                // With one, only non-empty fields are emitted, and Version, Inlet,
                // SampleDescription, Date, Time and the other experiment fields are not written at
                // all.
                if (JDXHeader != null)
                {
                    var h = JDXHeader.Value;
                    if (h.Origin.Length > 0)
                        writer.WriteLine("##ORIGIN={0}", h.Origin);
                    if (h.Title.Length > 0)
                        writer.WriteLine("##CAS NAME={0}", h.Title);
                    if (h.CAS.Length > 0)
                        writer.WriteLine("##CAS REGISTRY NO={0}", h.CAS);
                    if (h.Owner.Length > 0)
                        writer.WriteLine("##OWNER={0}", h.Owner);
                    if (h.URL.Length > 0)
                        writer.WriteLine("##$URL={0}", h.URL);
                    // Ionization mode takes precedence. Ion polarity is written only when the mode
                    // is empty, so a header holding both loses its polarity on output.
                    if (h.IonizationMode.Length > 0)
                        writer.WriteLine("##.IONIZATION MODE={0}", h.IonizationMode);
                    else if (h.IonPolarity.Length > 0)
                        writer.WriteLine("##.ION POLARITY={0}", h.IonPolarity);
                    if (h.SpectrometerDataSystem.Length > 0)
                        writer.WriteLine("##SPECTROMETER/DATA SYSTEM={0}", h.SpectrometerDataSystem);
                    if (h.SpectrometerType.Length > 0)
                        writer.WriteLine("##.SPECTROMETER TYPE={0}", h.SpectrometerType);
                    if (h.Formula.Length > 0)
                        writer.WriteLine("##MOLFORM={0}", h.Formula);
                    if (h.RetentionTime.Length > 0)
                        writer.WriteLine("##RETENTION_TIME={0}", h.RetentionTime);
                    // MW is written under both labels. On reading back, MW comes first and is
                    // positive, so the monoisotopic line is then ignored. ToString uses the
                    // current culture, as does the reader's Double.Parse.
                    if (h.MW > 0)
                    {
                        writer.WriteLine("##MW={0}", h.MW.ToString());
                        writer.WriteLine("##MONOISOTOPIC MASS={0}", h.MW.ToString());
                    }
                }

                // An empty spectrum gets no NPOINTS, table or ##END= line, yet the method still
                // returns true.
                if (spectrum.Count > 0)
                {
                    writer.WriteLine("##NPOINTS={0}", spectrum.Count.ToString());
                    writer.WriteLine("##PEAK TABLE=(XY..XY)");
                    // Counts pairs on the current output line and breaks the line after the fifth.
                    // Twelve points give lines of 5, 5 and 2 pairs, and the check after the loop
                    // closes the last line. Ten points end exactly on a newline, so no blank line
                    // is added.
                    var column = 0;
                    for (var i = 0; i < spectrum.Count; i++)
                    {
                        column++;
                        // Mass and Abund are indexed together by i up to Count. Each value prints
                        // with up to seven decimals and no trailing zeros (1.5 prints "1.5", 2.0
                        // prints "2"), using the current culture's decimal separator, and each
                        // pair ends with a space.
                        writer.Write(spectrum.Mass[i].ToString("0.#######") + " " + spectrum.Abund[i].ToString("0.#######") + " ");
                        if (column == 5)
                        {
                            writer.WriteLine();
                            column = 0;
                        }
                    }
                    // Ends a partly filled last line so that ##END= starts on its own line.
                    if (column != 0)
                        writer.WriteLine();
                    writer.WriteLine("##END=");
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

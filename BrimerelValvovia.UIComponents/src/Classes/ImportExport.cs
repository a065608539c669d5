/*
 * Moves spectral library entries between text files and a library database, and builds compound
 * lists from XML or sequence files. ImportFile sniffs the format from the first recognised line,
 * counts the peak blocks for progress, and sends the file to a MassBank, NIST MSP or PSI parser.
 * Each parser fills HmaDatabaseRecord objects line by line and writes them through the library's
 * search object. The MSP and PSI parsers cache records and flush them in batches. Export writes
 * the selected records and spectra as MSP or PSI text, in a layout the matching importer reads
 * back. ErrorMessage, StatusMessage and the first-file flag are instance state that persists
 * across calls.
 */
namespace BrimerelValvovia.UIComponents.Classes
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;

    using BrimerelValvovia.CommonCore.Data.Business;
    using BrimerelValvovia.CommonCore.Data.Interfaces;
    using BrimerelValvovia.CommonCore.Element;
    using BrimerelValvovia.ElementalComposition.Enumerations;
    using BrimerelValvovia.LibrarySearch.SearchAlgorithms;
    using BrimerelValvovia.UIComponents.Controls;

    /// <summary>
    /// Import export helper class to handle all import export operations to spectral library in msp, psi formats
    /// </summary>
    public class ImportExport
    {
        #region Constants

        /// <summary>
        /// Used only when the MSP importer derives a neutral mass from a Mz_exact precursor, where
        /// it is subtracted once per unit of targetCE.
        /// </summary>
        private const double ProtonMass = 1.007276452;

        /// <summary>
        /// Batch size for the MSP and PSI importers: records are passed to AddEntriesToLibrary in
        /// groups of this many, and the progress value advances in steps of it.
        /// </summary>
        private const int MaxRecordsCache = 5000;
        #endregion


        #region Instance builders and finalizers

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportExport"/> class.
        /// </summary>
        public ImportExport()
        {
            // Both messages start empty, so callers can test for an empty string instead of null;
            // the flag starts true so that the first file missing key data adds the header line.
            ErrorMessage = string.Empty;
            this.StatusMessage = string.Empty;
            this.progressIndicatorControl = null;
            this._firstFile = true;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the ErrorMessage.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the StatusMessage.
        /// </summary>
        public string StatusMessage { get; set; }

        /// <summary>
        /// Gets or sets the ProgressIndicatorControl.
        /// </summary>
        public ProgressIndicator ProgressIndicatorControl
        {
            // The cast returns null when no indicator is set, but the getter runs only through
            // ShowProgress, and every caller first checks that the backing field is non-null.
            get { return (ProgressIndicator)this.progressIndicatorControl; }
            set { this.progressIndicatorControl = value; }
        }

        /// <summary>
        /// The indicator is held as an object, and used only in ShowProgress, so that imports run
        /// without the WPF assemblies when no indicator is set.
        /// </summary>
        private object progressIndicatorControl;

        /// <summary>
        /// Shows the message and value on the indicator; a maximum above zero first sets the
        /// maximum and makes the indicator visible.
        /// </summary>
        private void ShowProgress(string message, int value, int maximum)
        {
            // Callers pass the entry count once, at the start of an import, and zero for later
            // updates, so the maximum and visibility are set only once per file.
            if (maximum > 0)
            {
                this.ProgressIndicatorControl.Maximum = maximum;
                this.ProgressIndicatorControl.Visibility = System.Windows.Visibility.Visible;
            }
            this.ProgressIndicatorControl.Process(message, value);
        }

        /// <summary>
        /// True until a MassBank file first fails the completeness check; after that, later failing
        /// files only append their names to ErrorMessage under the one header.
        /// </summary>
        private bool _firstFile;

        #endregion



        #region Methods
        /// <summary>
        /// Gets the neutral mass by simulating the formula as an uncharged ion with no adduct and
        /// no added water, then taking the Mass of the first element of the result; a null result
        /// gives 0.
        /// </summary>
        private double CalculateNeutralMass(string formula)
        {
            var simulator = new Simulation
            {
                CentroidAlgorithm = CentroidAlgorithm.FastCentroid,
                MergeWidth = 3,
                AddWater = false,
                Adduct = string.Empty,
                AdductConcentration = Simulation.Concentration.None,
                Charge = 0,
                FastCentroidMode = true,
                FormulaToSimulate = formula,
                IsPeptide = false,
                Style = Simulation.OutputStyle.Neutral,
                ResolvingPower = 100000
            };
            // This simulation runs once for each formula line, so every imported entry that has a
            // formula pays its cost.
            var result = simulator.Simulate();
            double neutralMass = 0;
            // A null result leaves the mass at 0, and the entry is still imported with that value.
            if (result != null)
            {
                neutralMass = result[0].Mass;
            }
            return neutralMass;
        }

        /// <summary>
        /// Picks the importer from the earliest line that starts with a known key; lines are
        /// compared case-insensitively, and the whole file is read when nothing matches.
        /// </summary>
        private ImportFormat CheckFileFormat(string filename)
        {
            if (string.IsNullOrWhiteSpace(filename) || !File.Exists(filename))
            {
                return ImportFormat.Unknown;
            }

            using (StreamReader stream = new StreamReader(filename))
            {
                string line;
                // The first matching line decides, so for example a file whose first recognised
                // line is "Date:" goes to the MassBank importer even when "Name:" lines follow.
                while ((line = stream.ReadLine()) != null)
                {
                    // The header written by ExportPsiSpecLibFile is always the first line of such
                    // a file, so exported PSI files are recognised at once.
                    if (line.StartsWith("#PSI Spectral Library Format", StringComparison.OrdinalIgnoreCase))
                    {
                        return ImportFormat.PsiSlf;
                    }

                    if (line.StartsWith("ACCESSION:", StringComparison.OrdinalIgnoreCase))
                    {
                        return ImportFormat.MassBank;
                    }

                    if (line.StartsWith("RECORD_TITLE:", StringComparison.OrdinalIgnoreCase))
                    {
                        return ImportFormat.MassBank;
                    }

                    if (line.StartsWith("DATE:", StringComparison.OrdinalIgnoreCase))
                    {
                        return ImportFormat.MassBank;
                    }

                    if (line.StartsWith("CH$NAME:", StringComparison.OrdinalIgnoreCase))
                    {
                        return ImportFormat.MassBank;
                    }

                    // "CH$NAME:" lines do not start with "NAME:", so MassBank names cannot reach
                    // this test; this check applies only to lines that begin with the bare key.
                    if (line.StartsWith("NAME:", StringComparison.OrdinalIgnoreCase))
                    {
                        return ImportFormat.NistMsp;
                    }

                    if (line.StartsWith("PRECURSORMZ:", StringComparison.OrdinalIgnoreCase))
                    {
                        return ImportFormat.NistMsp;
                    }

                    if (line.StartsWith("PRECURSORTYPE:", StringComparison.OrdinalIgnoreCase))
                    {
                        return ImportFormat.NistMsp;
                    }

                }
            }

            // An empty file, or one with no known key, makes ImportFile report failure without
            // opening any parser.
            return ImportFormat.Unknown;
        }

        /// <summary>
        /// count number of entries in the file
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public int CountNumberEntries(string filename)
        {
            // A blank path or a missing file counts as zero entries, which turns off progress
            // reporting in the importers.
            if (string.IsNullOrWhiteSpace(filename) || !File.Exists(filename))
            {
                return 0;
            }
            // Counts one entry per peak-count header, since every MassBank or MSP spectrum
            // declares its peak count once; the PSI peak line "MS:1003059|number of peaks" matches
            // neither prefix.
            int numberEntries = 0;
            using (StreamReader stream = new StreamReader(filename))
            {
                string line;
                while ((line = stream.ReadLine()) != null)
                {
                    // MassBank files hold one spectrum each, so this prefix usually adds at most
                    // one per file.
                    if (line.StartsWith("PK$NUM_PEAK:", StringComparison.OrdinalIgnoreCase))
                    {
                        ++numberEntries;
                    }

                    // Case-insensitive, so the "Num peaks:" lines written by ExportNistMspFile are
                    // counted as well.
                    if (line.StartsWith("Num Peaks:", StringComparison.OrdinalIgnoreCase))
                    {
                        ++numberEntries;
                    }

                }
            }
            return numberEntries;
        }

        /// <summary>
        /// export the selected entries to file in either psi lf or msp format depending on file extension
        /// </summary>
        /// <param name="listEntries">list of entries</param>
        /// <param name="filename">filepath</param>
        /// <returns>if exported successfully it return true or elsefalse</returns>
        public  bool ExportFile(ObservableCollection<HmaDatabaseRecord> listEntries, string filename)
        {
            // A blank path fails before any file is created.
            if (string.IsNullOrWhiteSpace(filename))
            {
                return false;
            }

            string extension = Path.GetExtension(filename);
            // Only the ".psislf" extension, in any case, selects PSI output; every other
            // extension, or none, produces MSP text.
            if (string.Compare(".psislf", extension, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return ExportPsiSpecLibFile(listEntries, filename);
            }
            else
            {
                return ExportNistMspFile(listEntries, filename);
            }

        }

        /// <summary>
        /// export the selected entries to file in nist msp format
        /// </summary>
        /// <param name="listEntries">list of entries</param>
        /// <param name="filename">filepath</param>
        /// <returns>if exported successfully it return true or elsefalse</returns>
        public  bool ExportNistMspFile(ObservableCollection<HmaDatabaseRecord> listEntries, string filename)
        {
            // Cleared first so that an early return leaves no count from an earlier export.
            StatusMessage = string.Empty;
            if (string.IsNullOrWhiteSpace(filename))
            {
                return false;
            }
            // The StreamWriter creates or overwrites the file, and disposing it flushes the text
            // before the method returns true.
            using (StreamWriter sw = new StreamWriter(filename))
            {
                int entries = 0;
                foreach (HmaDatabaseRecord record in listEntries)
                {
                    // Two filters apply: the record must be selected, and then each of its spectra
                    // must be selected and hold non-empty mass and intensity arrays.
                    if (record.IsSelected)
                    {
                        foreach (HmaSpectrumData entry in record.SpectrumData)
                        {
                            if (entry.IsSelected)
                            {
                                // only export selected data
                                if (entry.blobMass.Length > 0 && entry.blobIntensity.Length > 0)
                                {
                                    string polarity = string.Empty;
                                    // The tests are exact and case-sensitive, so a value such as
                                    // "Negative" matches neither branch and the IonMode line is
                                    // written empty.
                                    if (entry.Polarity == "negative" || entry.Polarity == "n" || entry.Polarity == "-")
                                    {
                                        polarity = "negative";
                                    }

                                    if (entry.Polarity == "positive" || entry.Polarity == "p" || entry.Polarity == "+")
                                    {
                                        polarity = "positive";
                                    }

                                    // The line keys match the importer's case-insensitive prefixes
                                    // (Name, PrecursorMz, Precursor_type, Collision_energy,
                                    // Ionization, IonMode, RetentionTime and so on), so an
                                    // exported file can be imported again as MSP.
                                    sw.WriteLine("Name: {0}", record.Compound);
                                    // Invariant culture keeps "." as the decimal mark on every
                                    // machine; F5 writes 181.07 as "181.07000".
                                    sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "PrecursorMz: {0:F5}", entry.Precusormass));
                                    sw.WriteLine("Precursor_type: {0}", entry.PrecursorIonType);
                                    sw.WriteLine("Collision_energy: {0}", entry.CollisionEnergy);
                                    sw.WriteLine("Ionization: {0}", entry.IonizationMode);
                                    sw.WriteLine("IonMode: {0}", polarity);
                                    sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "RetentionTime: {0:F5}", entry.RT));
                                    sw.WriteLine("InChiKey: {0}", record.InChiKey);
                                    sw.WriteLine("Formula: {0}", record.Formula);
                                    sw.WriteLine("CASNo: {0}", record.CasId);
                                    sw.WriteLine("Smiles: {0}", record.SmilesDescription);
                                    sw.WriteLine("CompoundClass: {0}", record.CompoundClass);
                                    sw.WriteLine("Comment: {0}", string.Empty);
                                    // The count is taken from the mass array, and the loop below
                                    // indexes the intensity array with the same index, so the
                                    // intensity array must be at least as long or the write
                                    // throws.
                                    sw.WriteLine("Num peaks: {0}", entry.blobMass.Length);

                                    // Each peak line is the mass with four decimals and the
                                    // intensity with two, separated by one space: mass 100.5 and
                                    // intensity 250 give "100.5000 250.00", which the importer's
                                    // single-space split reads back.
                                    for (int i = 0; i < entry.blobMass.Length; i++)
                                    {
                                        sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:F4} {1:F2}", entry.blobMass[i], entry.blobIntensity[i]));
                                    }

                                    // The blank line ends the entry; the importer resets its
                                    // new-record flag on it, so the next Name line starts a new
                                    // record.
                                    sw.WriteLine(string.Empty);
                                    // Counts written spectra, not records, so one record with two
                                    // selected spectra adds two.
                                    entries++;
                                }
                            }
                        }
                    }
                }

                // The "compounds" label is given to that spectrum count.
                this.StatusMessage = string.Format("{0} compounds", entries);
            }

            return true;
        }

        /// <summary>
        /// export the selected entries to file in psi lf format
        /// </summary>
        /// <param name="listEntries">list of entries</param>
        /// <param name="filename">filepath</param>
        /// <returns>if exported successfully it return true or elsefalse</returns>
        public  bool ExportPsiSpecLibFile(ObservableCollection<HmaDatabaseRecord> listEntries, string filename)
        {
            // Same shape as the MSP export: clear the status, reject a blank path, then write one
            // block per selected spectrum.
            StatusMessage = string.Empty;
            if (string.IsNullOrWhiteSpace(filename))
            {
                return false;
            }
            using (StreamWriter sw = new StreamWriter(filename))
            {
                int entries = 0;
                // The header starts with the text that CheckFileFormat looks for; the date that
                // follows is formatted with the current culture and is not read back.
                sw.WriteLine("#PSI Spectral Library Format - (UTC) " + DateTime.Now.ToUniversalTime());
                foreach (HmaDatabaseRecord record in listEntries)
                {
                    if (record.IsSelected)
                    {
                        foreach (HmaSpectrumData entry in record.SpectrumData)
                        {
                            if (entry.IsSelected)
                            {
                                // only export selected data
                                if (entry.blobMass.Length > 0 && entry.blobIntensity.Length > 0)
                                {
                                    // Each field is written as an accession, a pipe, a name and "
                                    // = value"; the importer matches the text up to the name and
                                    // takes the value after the last "=" (after the first one for
                                    // SMILES).
                                    sw.WriteLine("MS:1003061|Spectrum name = {0}", record.Compound);
                                    sw.WriteLine("MS:1003062|Spectrum index = {0}", entry.Scannumber);
                                    sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "MS:1000894|Retention time = {0:F5}", entry.RT));
                                    sw.WriteLine("MS:1000864|Chemical formula = {0}", record.Formula);
                                    sw.WriteLine("MS:1002894|InChiKey = {0}", record.InChiKey);
                                    sw.WriteLine("MS:1009100|CASNo = {0}", record.CasId);
                                    sw.WriteLine("MS:1000868|Smiles formula = {0}", record.SmilesDescription);
                                    sw.WriteLine("MS:1009101|CompoundClass = {0}", record.CompoundClass);
                                    sw.WriteLine("PEFF:0001033|Comment = {0}", string.Empty);
                                    sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "MS:1000744|Selected ion m/z = {0:F5}", entry.Precusormass));
                                    sw.WriteLine("MS:1000045|Collision energy = {0}", entry.CollisionEnergy);
                                    // Every spectrum is written with charge state 1, and the
                                    // importer reads and discards this line.
                                    sw.WriteLine("MS:1000041|Charge state = {0}", 1);

                                    // Only the exact values ESI, APCI, NSI, EI and CI produce an
                                    // ionization line; any other mode writes none, and the
                                    // importer does not read these lines.
                                    if (entry.IonizationMode == "ESI")
                                    {
                                        sw.WriteLine("MS:1000073|Electrosprary ionization");
                                    }
                                    else if (entry.IonizationMode == "APCI")
                                    {
                                        sw.WriteLine("MS:1000070|Atmospheric Pressure Chemical ionization");
                                    }
                                    else if (entry.IonizationMode == "NSI")
                                    {
                                        sw.WriteLine("MS:1000398|Nanoelectrospray");
                                    }
                                    else if (entry.IonizationMode == "EI")
                                    {
                                        sw.WriteLine("MS:1000389|Electron ionization");
                                    }
                                    else if (entry.IonizationMode == "CI")
                                    {
                                        sw.WriteLine("MS:1000071|Chemical ionization");
                                    }

                                    // As in the MSP export, only the exact lower-case words or the
                                    // single characters set polarity; other values leave out the
                                    // scan line, so the entry imports without polarity.
                                    if (entry.Polarity == "negative" || entry.Polarity == "n" || entry.Polarity == "-")
                                    {
                                        sw.WriteLine("MS:1000129|Negative scan");
                                    }

                                    if (entry.Polarity == "positive" || entry.Polarity == "p" || entry.Polarity == "+")
                                    {
                                        sw.WriteLine("MS:1000130|Positive scan");
                                    }

                                    // The peak lines below use the same single-space format as the
                                    // MSP export, which the PSI importer splits on one space.
                                    sw.WriteLine("MS:1003059|number of peaks = {0}", entry.blobMass.Length);
                                    for (int i = 0; i < entry.blobMass.Length; i++)
                                    {
                                        sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:F4} {1:F2}", entry.blobMass[i], entry.blobIntensity[i]));
                                    }

                                    // The blank line separates entries and resets the importer's
                                    // new-record flag.
                                    sw.WriteLine(string.Empty);
                                    entries++;
                                }
                            }
                        }
                    }
                }

                this.StatusMessage = string.Format("{0} compounds", entries);
            }

            return true;
        }

        /// <summary>
        /// import entities from local compound database
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public ObservableCollection<CompoundInfo> ImportCompoundDatabase(string filename)
        {
            // A missing or blank path gives an empty collection, so callers can bind the result
            // without a null check.
            if (string.IsNullOrWhiteSpace(filename) || !File.Exists(filename))
            {
                return new ObservableCollection<CompoundInfo>();
            }

            // Opened read-only with shared read access, so another reader may keep the file open
            // at the same time.
            using (Stream stream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                XmlSerializer readerCompoundDB = new XmlSerializer(typeof(ObservableCollection<CompoundInfo>));
                // DTD processing is prohibited, so a document that contains a DTD throws rather
                // than being read, and with no resolver no external resource is fetched.
                XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (XmlReader reader = XmlReader.Create(stream, settings))
                {
                    // Deserialize throws InvalidOperationException on XML that does not match the
                    // collection shape, and the exception leaves this method.
                    return (ObservableCollection<CompoundInfo>)readerCompoundDB.Deserialize(reader);
                }
            }
        }

        /// <summary>
        /// import entities from sequence file
        /// </summary>
        /// <param name="sequenceFilePath"></param>
        /// <returns></returns>
        public ObservableCollection<CompoundInfo> ImportXcalsldToCompoundDatabase(string sequenceFilePath, Dictionary<string, CompoundList> mapValuesToUserText = null)
        {
            // A blank or missing path gives an empty collection before the factory is called.
            if (string.IsNullOrWhiteSpace(sequenceFilePath) || !File.Exists(sequenceFilePath))
            {
                return new ObservableCollection<CompoundInfo>();
            }

            // The factory result is cast straight to ISequenceFileAccess, so an object of any
            // other type throws InvalidCastException here.
            ISequenceFileAccess sequenceFileAccessObj = (ISequenceFileAccess)SequenceFileReaderFactory.ReadFile(sequenceFilePath);

            var importedCompounds = new ObservableCollection<CompoundInfo>();
            foreach (SampleInformation sample in sequenceFileAccessObj.Samples)
            {
                // Fixed mapping from each sample row: the raw file path is the folder, a
                // backslash, the file name and ".raw", SampleId goes to Formula and SampleWeight
                // to PrecursorMass.
                CompoundInfo compoundInfo = new CompoundInfo
                {
                    RawFile = sample.Path + "\\" + sample.RawFileName + ".raw",
                    Compound = sample.SampleName,
                    Formula = sample.SampleId,
                    PrecursorMass = sample.SampleWeight
                };

                // The header labels are shared by every sample, and label i pairs with the
                // sample's UserText[i]; a sample whose UserText array is shorter than the labels
                // throws here.
                string[] userTextArray = sequenceFileAccessObj.Info.UserLabel;
                int length = userTextArray.Length;
                // Only columns whose header label is not blank are mapped, whatever the sample
                // holds in them.
                for (int i = 0; i < length; i++)
                {
                    if (!string.IsNullOrWhiteSpace(userTextArray[i]))
                    {
                        CompoundList mapToCompoundListValue = 0;
                        // Keys are one-based: label index 0 is looked up as "User Text 1" and
                        // index 2 as "User Text 3". With a null map the lookup is skipped and the
                        // value stays 0.
                        mapValuesToUserText?.TryGetValue("User Text " + (i + 1), out mapToCompoundListValue);
                        // A mapped value of 0, or no map or key, means the column is not assigned
                        // to any compound field.
                        if (mapToCompoundListValue != 0)
                        {
                            // The call copies the raw text of the column into whichever
                            // CompoundInfo field the enum value selects.
                            SetUserTextValuesForCompoundList(compoundInfo, mapToCompoundListValue, sample.UserText[i]);
                        }
                    }
                }
                // Every sample gives one entry, including one with no mapped columns.
                importedCompounds.Add(compoundInfo);
            }

            return importedCompounds;
        }

        /// <summary>
        /// sets the compoundInfo property based on selected compoundList value
        /// </summary>
        /// <param name="compoundInfo"></param>
        /// <param name="compoundListValue"></param>
        /// <param name="item"></param>
        private void SetUserTextValuesForCompoundList(CompoundInfo compoundInfo, CompoundList compoundListValue, string item)
        {
            // Any value without a case falls through to default, so the compound is left
            // unchanged; every case except mzCloudID stores the text unchanged.
            switch (compoundListValue)
            {
                case CompoundList.ClassificationText:
                    compoundInfo.CompoundClass = item;
                    break;
                case CompoundList.RTRange:
                    compoundInfo.RtRange = item;
                    break;
                case CompoundList.CASID:
                    compoundInfo.CasId = item;
                    break;
                case CompoundList.ChemSpider:
                    compoundInfo.ChemSpiderId = item;
                    break;
                case CompoundList.HMDB:
                    compoundInfo.HMDBId = item;
                    break;
                case CompoundList.KEGG:
                    compoundInfo.KEGGId = item;
                    break;
                case CompoundList.MOLFile:
                    compoundInfo.MolFile = item;
                    break;
                case CompoundList.PubChemID:
                    compoundInfo.PubChemId = item;
                    break;
                case CompoundList.Tag:
                    compoundInfo.Tag = item;
                    break;
                case CompoundList.mzCloudID:
                    // int.Parse throws FormatException on text that is not an integer, which ends
                    // the whole sequence import.
                    compoundInfo.mzCloudId = int.Parse(item);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// import massbank and nist msp files
        /// </summary>
        /// <param name="database"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public bool ImportFile(LibrarySearchDB database, string filename, ref int compoundExistCount)
        {
            // Bad input also resets the caller's counter to 0, so no stale count is reported.
            if (string.IsNullOrWhiteSpace(filename) || !File.Exists(filename))
            {
                compoundExistCount = 0;
                return false;
            }

            // Together these calls read the file twice before the chosen importer reads it a third
            // time; the entry count is used only by the MSP and PSI imports.
            var format = CheckFileFormat(filename);
            var numberEntries = CountNumberEntries(filename);
            if (format == ImportFormat.MassBank)
            {
                // The MassBank path does not change compoundExistCount, so the caller's value
                // passes through.
                return ImportMassbankFile(database, filename, ref compoundExistCount);
            }

            if (format == ImportFormat.NistMsp)
            {
                // Zeroed before the import, then set at its end to the identical-compound count;
                // an exception in the importer leaves it at 0.
                compoundExistCount = 0;
                return ImportNistMspFile(database, filename, numberEntries, ref compoundExistCount);
            }

            if (format == ImportFormat.PsiSlf)
            {
                // The PSI import takes no counter, so compoundExistCount keeps the value the
                // caller passed.
                return ImportPsiSpecLibFile(database, filename, numberEntries);
            }

            // An Unknown format is reported as failure with a zero count.
            compoundExistCount = 0;
            return false;
        }

        /// <summary>
        /// Parses one MassBank file into one record: known key lines fill fields of a blank record,
        /// the record is written only if it has a name and peaks, and any exception is caught and
        /// reported through ErrorMessage.
        /// </summary>
        private bool ImportMassbankFile(LibrarySearchDB database, string filename, ref int compoundExistCount)
        {
            try
            {
                // Starts from an empty parse so the record has its default structure; the code
                // below relies on it holding at least one SpectrumData element, and all
                // per-spectrum data goes into element 0.
                HmaDatabaseRecord record = database.GetSpectralLibrary().LibrarySearchObject.ParseStringToDatabaseRecord(string.Empty);

                record.SpectrumHeader.Comment = Properties.Resources.NoScan;
                record.SpectrumHeader.OperatorName = string.Empty;
                record.Compound = Properties.Resources.DefaultCompoundName;

                // The whole file is read into the single record and the check comes only at the
                // end, so each key's last occurrence wins except CH$NAME, where the first wins.
                using (StreamReader sr = new StreamReader(filename))
                {
                    // entryCompoundName keeps later CH$NAME lines from replacing the first;
                    // entryNumOfPeaks carries the PK$NUM_PEAK value to the PK$PEAK block and
                    // decides the final completeness check.
                    int entryCompoundName = 0;
                    int entryNumOfPeaks = 0;

                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        // The trim lets indented key lines match, and makes the peak-count split
                        // below see a value with no trailing spaces.
                        line = line.Trim();
                        // Lines that start with "//:" are skipped before any key test.
                        if (line.StartsWith("//:", StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        if (line.StartsWith("ACCESSION:", StringComparison.OrdinalIgnoreCase))
                        {
                            // Splitting on every colon and keeping the last part means a value
                            // that itself contains a colon keeps only its text after the last one.
                            string[] list = line.Split(':');
                            record.SpectrumData[0].Accession = list[list.Length - 1].Trim();
                        }
                        else if (line.StartsWith("AUTHORS:", StringComparison.OrdinalIgnoreCase))
                        {
                            string[] list = line.Split(':');
                            record.SpectrumData[0].Curator = list[list.Length - 1].Trim();
                        }
                        else if (line.StartsWith("CH$NAME:", StringComparison.OrdinalIgnoreCase))
                        {
                            // Names such as lipids hold colons, so only the key's colon splits.
                            string[] list = line.Split(new[] { ':' }, 2);
                            // Only the first name is kept; MassBank records can list several
                            // names.
                            if (entryCompoundName == 0)
                            {
                                record.Compound = list[list.Length - 1].Trim();
                                ++entryCompoundName;
                            }
                        }
                        else if (line.StartsWith("CH$FORMULA:", StringComparison.OrdinalIgnoreCase))
                        {
                            string[] list = line.Split(':');
                            record.Formula = list[list.Length - 1].Trim();
                            // Spaces are removed so that a formula written with gaps, such as "C6
                            // H12 O6", reaches the simulation as "C6H12O6".
                            record.Formula = record.Formula.Replace(" ", string.Empty);

                            // Repeated for every CH$FORMULA line, so the mass matches the last
                            // formula read.
                            record.SpectrumData[0].Neutralmass = this.CalculateNeutralMass(record.Formula);
                        }
                        else if (line.StartsWith("CH$SMILES:", StringComparison.OrdinalIgnoreCase))
                        {
                            string[] list = line.Split(':');
                            record.SmilesDescription = list[list.Length - 1].Trim();
                        }
                        else if (line.StartsWith("CH$COMPOUND_CLASS:", StringComparison.OrdinalIgnoreCase))
                        {
                            string[] list = line.Split(':');
                            record.CompoundClass = list[list.Length - 1].Trim();
                        }
                        else if (line.StartsWith("AC$INSTRUMENT:", StringComparison.OrdinalIgnoreCase))
                        {
                            string[] list = line.Split(':');
                            record.SpectrumData[0].InstrumentName = list[list.Length - 1].Trim();
                        }
                        else if (line.StartsWith("AC$INSTRUMENT_TYPE:", StringComparison.OrdinalIgnoreCase))
                        {
                            // "AC$INSTRUMENT:" above needs its colon right after the key, so lines
                            // of this type never reach that branch and come here instead.
                            string[] list = line.Split(':');
                            string val = list[list.Length - 1].Trim();
                            // The tests run in order and stop at the first substring found:
                            // "LC-ESI-QTOF" fails "-FT" and "-TOF" and matches "-QTOF", giving
                            // TOF; "LC-ESI-ITFT" first matches "-IT", then its ending gives FTMS.
                            if (val.Contains("-FT"))
                            {
                                record.SpectrumData[0].MassAnalyzer = "FTMS";
                            }
                            else if (val.Contains("-TOF"))
                            {
                                record.SpectrumData[0].MassAnalyzer = "TOF";
                            }
                            else if (val.Contains("-QTOF"))
                            {
                                record.SpectrumData[0].MassAnalyzer = "TOF";
                            }
                            else if (val.Contains("-IT"))
                            {
                                // "-ITFT" gives FTMS and every other "-IT" value gives ITMS.
                                record.SpectrumData[0].MassAnalyzer = val.EndsWith("-ITFT") ? "FTMS" : "ITMS";
                            }
                            else if (val.Contains("-Q"))
                            {
                                // "LC-ESI-QQQ" gives TSQ, and any other value with "-Q" that got
                                // past the earlier tests, such as "LC-ESI-QFT", gives SSQ. A value
                                // matching none of the tests leaves the analyzer unchanged.
                                record.SpectrumData[0].MassAnalyzer = val.EndsWith("-QQQ") ? "TSQ" : "SSQ";
                            }
                        }
                        else if (line.StartsWith("MS$DATA_PROCESSING: RECALIBRATE", StringComparison.OrdinalIgnoreCase))
                        {
                            // Builds a comma-joined list from three keywords, always in the order
                            // thresholded, recalibrated, averaged, whatever their order in the
                            // line.
                            string curationType = string.Empty;
                            // An index above zero is enough because the keywords can only follow
                            // the "MS$DATA_PROCESSING:" prefix; the search ignores case, so
                            // "RECALIBRATE" in the prefix itself always adds the recalibrated
                            // text.
                            if (line.IndexOf("Threshold", StringComparison.OrdinalIgnoreCase) > 0)
                            {
                                curationType += Properties.Resources.ThresholdedType;
                            }

                            if (line.IndexOf("Recalibrate", StringComparison.OrdinalIgnoreCase) > 0)
                            {
                                if (curationType.Length > 0)
                                {
                                    curationType += ", ";
                                }

                                curationType += Properties.Resources.RecalibratedType;
                            }

                            if (line.IndexOf("Average", StringComparison.OrdinalIgnoreCase) > 0)
                            {
                                if (curationType.Length > 0)
                                {
                                    curationType += ", ";
                                }

                                curationType += Properties.Resources.AveragedType;
                            }
                            record.SpectrumData[0].CurationType = curationType;
                        }
                        else if (line.StartsWith("CH$LINK", StringComparison.OrdinalIgnoreCase))
                        {
                            // Two parts means one colon, as in "CH$LINK: CAS 50-00-0"; a line with
                            // more parts goes to the PubChem branch below.
                            string[] list = line.Split(':');
                            if (list.Length == 2)
                            {
                                // The value after the colon is split on single spaces: " CAS
                                // 50-00-0" trimmed and split gives ["CAS", "50-00-0"], so the
                                // database key is the first token and the id is the last.
                                string[] variables = list[list.Length - 1].Trim().Split(' ');

                                var what = variables[0];
                                switch (what)
                                {
                                    case "CAS":
                                        // When the last token is the key itself (a link line with
                                        // no id), the CAS id is set to empty rather than to "CAS".
                                        record.CasId = variables[variables.Length - 1].Trim().Contains("CAS") ? string.Empty : variables[variables.Length - 1].Trim();
                                        break;
                                    case "CHEMSPIDER":
                                        string chemSpiderStr = variables[variables.Length - 1].Trim();
                                        // An empty id skips the rest of this line, and the while
                                        // loop goes on to the next one.
                                        if (string.IsNullOrEmpty(chemSpiderStr))
                                        {
                                            continue;
                                        }

                                        // The id is stored as a full link to its ChemSpider
                                        // structure page, not as the bare number.
                                        record.ChemSpiderId = "http://www.chemspider.com/Chemical-Structure." + chemSpiderStr + ".html";
                                        break;
                                    case "INCHIKEY":
                                        record.InChiKey = variables[variables.Length - 1].Trim().Contains("INCHIKEY") ? string.Empty : variables[variables.Length - 1].Trim();
                                        break;
                                    default:
                                        // Link keys other than CAS, CHEMSPIDER and INCHIKEY are
                                        // ignored.
                                        continue;
                                }
                            }
                            else
                            {
                                // Any CH$LINK line with three or more colon parts is read as
                                // PubChem, with its third part as the id: "CH$LINK: PUBCHEM
                                // CID:2519" gives "2519", which is stored as a PubChem summary
                                // link.
                                string storeId = list[2].Trim();
                                if (!string.IsNullOrEmpty(storeId))
                                {
                                    record.PubChemId = "https://pubchem.ncbi.nlm.nih.gov/summary/summary.cgi?cid=" + storeId;
                                }
                            }
                        }
                        else if (line.StartsWith("AC$MASS_SPECTROMETRY", StringComparison.OrdinalIgnoreCase))
                        {
                            // The last colon part, split on spaces, gives the subkey as the first
                            // token and the value as the last, as in "ION_MODE POSITIVE".
                            string[] list = line.Split(':');
                            string[] variables = list[list.Length - 1].Trim().Split(' ');
                            // Library versions below 4 keep ion mode and polarity on the record
                            // header; from version 4 on they go on the first spectrum entry.
                            if (variables[0] == "ION_MODE")
                            {
                                if (LibrarySearchDB.Version < 4)
                                {
                                    record.SpectrumHeader.IonMode = variables[variables.Length - 1].Trim();
                                }
                                else
                                {
                                    record.SpectrumData[0].IonizationMode = variables[variables.Length - 1].Trim();
                                }
                            }

                            if (variables[0] == "ION_MODE")
                            {
                                if (LibrarySearchDB.Version < 4)
                                {
                                    // Any value containing "NEGATIVE" in any case gives "-", and
                                    // every other value, including an empty one, gives "+".
                                    record.SpectrumHeader.Polarity = variables[variables.Length - 1].Trim().ToUpper().Contains("NEGATIVE") ? "-" : "+";
                                }
                                else
                                {
                                    record.SpectrumData[0].Polarity = variables[variables.Length - 1].Trim().ToUpper().Contains("NEGATIVE") ? "-" : "+";
                                }
                            }

                            // Same version split: below 4 on the record, from 4 on the spectrum
                            // entry.
                            if (variables[0] == "FRAGMENTATION_MODE")
                            {
                                if (LibrarySearchDB.Version < 4)
                                {
                                    record.FragmentationMode = variables[variables.Length - 1].Trim();
                                }
                                else
                                {
                                    record.SpectrumData[0].FragmentationMode = variables[variables.Length - 1].Trim();
                                }
                            }

                            if (variables[0] == "COLLISION_ENERGY")
                            {
                                // The whole line is split on spaces, and the first token that
                                // parses as a number wins: "AC$MASS_SPECTROMETRY: COLLISION_ENERGY
                                // 35 eV" gives 35.
                                variables = line.Split(' ');
                                bool success = false;
                                // Parsing uses invariant culture, so "35.5" is read the same on
                                // any machine and "35,5" does not parse.
                                foreach (string var in variables)
                                {
                                    double value;
                                    if (double.TryParse(var, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                                    {
                                        if (LibrarySearchDB.Version < 4)
                                        {
                                            record.CollisionEnergy = value;
                                        }
                                        else
                                        {
                                            record.SpectrumData[0].CollisionEnergy = var;
                                        }
                                        success = true;
                                        break;
                                    }
                                }

                                // With no numeric token, as in "COLLISION_ENERGY HCD30", only
                                // version 4 and later store text: the trimmed last colon part,
                                // which here still begins with the subkey; below version 4 the
                                // energy is left unchanged.
                                if (!success)
                                {
                                    variables = line.Split(':');
                                    if (LibrarySearchDB.Version >= 4)
                                    {
                                        record.SpectrumData[0].CollisionEnergy = variables[variables.Length - 1].Trim();
                                    }
                                }
                            }
                        }
                        else if (line.StartsWith("MS$FOCUSED_ION", StringComparison.OrdinalIgnoreCase))
                        {
                            // Tokens come from single-space splits, so extra spaces give empty
                            // tokens, which simply fail to parse.
                            string[] variables = line.Split(' ');

                            // An index above zero is enough here because the subkey follows the
                            // "MS$FOCUSED_ION:" prefix.
                            if (line.IndexOf("PRECURSOR_M/Z", StringComparison.OrdinalIgnoreCase) > 0)
                            {
                                // Every numeric token overwrites the last, so the last number on
                                // the line becomes the precursor mass; "PRECURSOR_M/Z 181.0707"
                                // gives 181.0707.
                                foreach (string var in variables)
                                {
                                    double value;
                                    if (double.TryParse(var, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                                    {
                                        record.SpectrumData[0].Precusormass = value;
                                    }
                                }
                            }

                            // The precursor type is read only when the library version is exactly
                            // 5, and only its last space token is kept, as in "[M+H]+".
                            if (line.IndexOf("PRECURSOR_TYPE", StringComparison.OrdinalIgnoreCase) > 0 && LibrarySearchDB.Version == 5)
                            {
                                record.SpectrumData[0].PrecursorIonType = variables[variables.Length - 1].Trim();
                            }
                        }
                        else if (line.StartsWith("AC$CHROMATOGRAPHY", StringComparison.OrdinalIgnoreCase))
                        {
                            string[] variables = line.Split(' ');

                            // The last numeric token wins and a negative value is raised to 0;
                            // units are not converted, so "RETENTION_TIME 5.2 min" gives 5.2,
                            // while "5.2min" has no numeric token and leaves RT unchanged.
                            if (line.IndexOf("RETENTION_TIME", StringComparison.OrdinalIgnoreCase) > 0)
                            {
                                foreach (string var in variables)
                                {
                                    double value;
                                    if (double.TryParse(var, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                                    {
                                        record.SpectrumData[0].RT = Math.Max(value, 0);
                                    }
                                }
                            }
                        }
                        else if (line.StartsWith("PK$NUM_PEAK", StringComparison.OrdinalIgnoreCase))
                        {
                            // The text after the first colon must be a plain integer; anything
                            // else throws FormatException, and the catch below ends the import of
                            // this file.
                            string[] variables = line.Split(':');
                            // This count fixes how many lines the PK$PEAK block reads, so
                            // PK$NUM_PEAK must come before PK$PEAK or no peaks are read.
                            entryNumOfPeaks = Convert.ToInt32(variables[1].Trim());
                            record.SpectrumHeader.NumberOfMassZPeaks = entryNumOfPeaks;
                        }
                        else if (line.StartsWith("PK$PEAK", StringComparison.OrdinalIgnoreCase))
                        {
                            // Exactly entryNumOfPeaks lines are read after the PK$PEAK header,
                            // however they look.
                            double[] masses = new double[entryNumOfPeaks];
                            double[] intensities = new double[entryNumOfPeaks];
                            for (int loop = 0; loop < entryNumOfPeaks; loop++)
                            {
                                // If the file ends before the count is reached, ReadLine returns
                                // null, the next call throws, and the catch ends the import.
                                line = sr.ReadLine();
                                // An empty array passed to TrimStart trims leading white space.
                                line = line.TrimStart(new char[] { });
                                string[] decomposedLine = line.Split(' ');

                                masses[loop] = Convert.ToDouble(decomposedLine[0], CultureInfo.InvariantCulture);
                                intensities[loop] = Convert.ToDouble(decomposedLine[1], CultureInfo.InvariantCulture);
                            }

                            // Below version 4 the peaks go on the record; from 4 on they go on the
                            // first spectrum entry.
                            if (LibrarySearchDB.Version < 4)
                            {
                                record.Intensities = intensities;
                                record.Masses = masses;
                            }
                            else
                            {
                                record.SpectrumData[0].blobIntensity = intensities;
                                record.SpectrumData[0].blobMass = masses;
                            }
                        }
                    }

                    // A record is kept only if it has a name, the name is not the literal
                    // "Compound", and a nonzero peak count was declared.
                    if (!string.IsNullOrEmpty(record.Compound) && !record.Compound.Equals("Compound") && (entryNumOfPeaks != 0))
                    {
                        int lastRecord;
                        // The record is written at once with -1 as the last argument; a true
                        // result with a positive record number makes the next call load that
                        // record with true as its second argument.
                        bool recordCreationSuccess = database.GetSpectralLibrary().LibrarySearchObject.WriteSingleRecord(record, out lastRecord, -1);
                        if (recordCreationSuccess)
                        {
                            if (lastRecord > 0)
                            {
                                database.GetRecord(lastRecord, true);
                            }
                        }
                    }
                    else
                    {
                        // The header is added only for the first failing file in this instance's
                        // lifetime, so a batch of files shares one header followed by one name per
                        // line.
                        if (this._firstFile)
                        {
                            this.ErrorMessage = "The following files are missing key information (compound or spectral data) that is required!\n";
                            this._firstFile = false;
                        }

                        // Names of failing files keep being appended, so the message grows until
                        // the caller clears it.
                        this.ErrorMessage = this.ErrorMessage + "\n" + filename;
                        return false;
                    }

                    return true;
                }
            }
            catch (Exception e)
            {
                // The message replaces anything collected so far, including the names of earlier
                // failing files, and the false result tells the caller to stop.
                ErrorMessage = e.Message + ", Exception occurred while reading " + filename + " Cannot perform import on rest of selected files\n";
                return false;
            }
        }

        /// <summary>
        /// Parses a multi-entry MSP file: a NAME line opens a record, key lines fill it, and its
        /// Num Peaks block closes it. Complete records are cached and flushed in batches, and
        /// incomplete ones are counted as skipped.
        /// </summary>
        private bool ImportNistMspFile(LibrarySearchDB database, string filename, int numberEntries, ref int compoundExistCount)
        {
            // Progress is shown only when an indicator is set and the file holds more than one
            // entry; the first call sets the maximum to the entry count.
            if (this.progressIndicatorControl != null && numberEntries > 1)
            {
                var message = string.Format(Properties.Resources.ImportEntries, 0, numberEntries);
                this.ShowProgress(message, 0, numberEntries);
            }

            // record stays declared outside the loop because the key lines of an entry update it
            // until its peak block closes it; key lines before the first NAME line see null and
            // are ignored.
            HmaDatabaseRecord record = null;
            int invalidEntries = 0;
            try
            {
                // The cache holds complete records until it reaches MaxRecordsCache or the file
                // ends; an exception loses any records not yet flushed, while earlier batches stay
                // in the library.
                List<HmaDatabaseRecord> recordsCache = new List<HmaDatabaseRecord>();
                int totalEntries = 0;
                // 0 means the next NAME line opens a new record; it returns to 0 on a blank line
                // or after a complete record is cached.
                int entryCompoundName = 0;
                int numberOfpeaks = 0;

                // Reset to 0 for each new record so that one entry's value never carries over into
                // the next.
                int targetCE = 0;

                using (StreamReader sr = new StreamReader(filename))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        line = line.Trim();
                        if (line == string.Empty)
                        {
                            // A blank line ends the current entry even when it had no peaks, so
                            // the next NAME line always opens a fresh record.
                            entryCompoundName = 0;
                        }
                        else if (line.StartsWith("NAME:", StringComparison.OrdinalIgnoreCase))
                        {
                            int row = line.IndexOf("NAME:", StringComparison.OrdinalIgnoreCase);
                            // A second NAME line in the same entry, before any blank line, is
                            // ignored.
                            if (entryCompoundName == 0)
                            {
                                // create new record
                                record = database.GetSpectralLibrary().LibrarySearchObject.ParseStringToDatabaseRecord(string.Empty);
                                record.SpectrumHeader.Comment = Properties.Resources.NoScan;
                                record.SpectrumHeader.OperatorName = string.Empty;
                                record.Compound = Properties.Resources.DefaultCompoundName;
                                // The compound name is the text after the five characters "NAME:",
                                // trimmed; since the prefix was matched at the start, row is 0.
                                record.Compound = line.Substring(row + 5).Trim();

                                // parse target CE, if present, from the compound name, & 1000892|target collision energy
                                targetCE = 0;
                                // The integer after the first "/" becomes targetCE: "Caffeine/2"
                                // gives 2, while "A/B/2" gives "B/2", which fails to parse and
                                // leaves 0.
                                if (record.Compound.Contains("/"))
                                {
                                    int indexForCE = record.Compound.IndexOf("/", StringComparison.Ordinal);
                                    int.TryParse(record.Compound.Substring(indexForCE + 1), out targetCE);
                                }

                                ++entryCompoundName;
                            }
                        }
                        else if (line.StartsWith("COMPOUNDCLASS:", StringComparison.OrdinalIgnoreCase))
                        {
                            string[] list = line.Split(':');
                            // Each key line below is dropped when no record has been opened yet.
                            if (record != null)
                            {
                                record.CompoundClass = list[list.Length - 1].Trim();
                            }
                        }
                        else if (line.StartsWith("FORMULA:", StringComparison.OrdinalIgnoreCase))
                        {
                            string[] list = line.Split(':');
                            if (record != null)
                            {
                                record.Formula = list[list.Length - 1].Trim();
                                // Runs the simulation for every FORMULA line; a later Comment with
                                // Mz_exact and a nonzero targetCE overwrites this mass, and a
                                // FORMULA line after that Comment overwrites it again.
                                record.SpectrumData[0].Neutralmass = this.CalculateNeutralMass(record.Formula);
                            }
                        }
                        else if (line.StartsWith("CASNO:", StringComparison.OrdinalIgnoreCase))
                        {
                            string[] list = line.Split(':');
                            if (record != null)
                            {
                                record.CasId = list[list.Length - 1].Trim();
                            }
                        }
                        else if (line.StartsWith("INCHIKEY:", StringComparison.OrdinalIgnoreCase))
                        {
                            string[] list = line.Split(':');
                            if (record != null)
                            {
                                record.InChiKey = list[list.Length - 1].Trim();
                            }
                        }
                        else if (line.StartsWith("SMILES:", StringComparison.OrdinalIgnoreCase))
                        {
                            string[] list = line.Split(':');
                            if (record != null)
                            {
                                record.SmilesDescription = list[list.Length - 1].Trim();
                            }
                        }
                        else if (line.StartsWith("INSTRUMENT:", StringComparison.OrdinalIgnoreCase))
                        {
                            string[] list = line.Split(':');
                            if (record != null)
                            {
                                record.InstrumentName = list[list.Length - 1].Trim();
                            }
                        }
                        else if (line.StartsWith("IONIZATION:", StringComparison.OrdinalIgnoreCase))
                        {
                            string[] list = line.Split(':');
                            if (record != null)
                            {
                                record.SpectrumData[0].IonizationMode = list[list.Length - 1].Trim();
                            }
                        }
                        else if (line.StartsWith("IONMODE:", StringComparison.OrdinalIgnoreCase))
                        {
                            string[] list = line.Split(':');
                            // Polarity is read only for library version 4 and later; older
                            // versions ignore this key.
                            if (LibrarySearchDB.Version >= 4 && record != null)
                            {
                                string polarity = list[list.Length - 1].Trim().ToUpper();
                                // Any value starting with 'N' (for example "Negative" or "N")
                                // becomes "-". Anything else becomes "+". An empty value leaves
                                // no polarity, as when the line is absent.
                                if (polarity.Length > 0)
                                    record.SpectrumData[0].Polarity = polarity[0] == 'N' ? "-" : "+";
                            }
                        }
                        else if (line.StartsWith("Ion_mode:", StringComparison.OrdinalIgnoreCase))
                        {
                            string[] list = line.Split(':');
                            if (LibrarySearchDB.Version >= 4 && record != null)
                            {
                                string polarity = list[list.Length - 1].Trim().ToUpper();
                                if (polarity.Length > 0)
                                    record.SpectrumData[0].Polarity = polarity[0] == 'N' ? "-" : "+";
                            }
                        }
                        else if (line.StartsWith("PRECURSORMZ:", StringComparison.OrdinalIgnoreCase))
                        {
                            // Split on every colon, so only the text after the last colon is
                            // parsed; text that is not a number leaves the precursor mass
                            // unchanged.
                            string[] list = line.Split(':');
                            if (record != null)
                            {
                                double result;
                                // Unlike the PSI importer, a negative value is stored as read.
                                if (double.TryParse(list[list.Length - 1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                                {
                                    record.SpectrumData[0].Precusormass = result;
                                }
                            }
                        }
                        else if (line.StartsWith("PRECURSORTYPE:", StringComparison.OrdinalIgnoreCase))
                        {
                            string[] list = line.Split(':');
                            if (record != null)
                            {
                                record.SpectrumData[0].PrecursorIonType = list[list.Length - 1].Trim();
                            }
                        }
                        else if (line.StartsWith("Precursor_type:", StringComparison.OrdinalIgnoreCase))
                        {
                            string[] list = line.Split(':');
                            if (record != null)
                            {
                                record.SpectrumData[0].PrecursorIonType = list[list.Length - 1].Trim();
                            }
                        }
                        else if (line.StartsWith("RETENTIONTIME:", StringComparison.OrdinalIgnoreCase))
                        {
                            string[] list = line.Split(':');
                            if (record != null)
                            {
                                double result;
                                if (double.TryParse(list[list.Length - 1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                                {
                                    record.SpectrumData[0].RT = Math.Max(result, 0);
                                }
                            }
                        }
                        else if (line.StartsWith("Collision_energy:", StringComparison.OrdinalIgnoreCase))
                        {
                            if (record != null)
                            {
                                // Same rule as the MassBank importer: the first space-separated
                                // token that parses as a number is kept as text, so
                                // "Collision_energy: 35" gives "35".
                                string[] variables = line.Split(' ');
                                bool success = false;
                                foreach (string var in variables)
                                {
                                    double value;
                                    if (double.TryParse(var, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                                    {
                                        record.SpectrumData[0].CollisionEnergy = var;
                                        success = true;
                                        break;
                                    }
                                }

                                // With no numeric token, as in "Collision_energy: 35V", the text
                                // after the last colon is stored, here "35V".
                                if (!success)
                                {
                                    variables = line.Split(':');
                                    record.SpectrumData[0].CollisionEnergy = variables[variables.Length - 1].Trim();
                                }
                            }
                        }
                        else if (line.StartsWith("Comment:", StringComparison.OrdinalIgnoreCase))
                        {
                            // parse Precurssor, if present, and compute neutral mass from precursor which will be efficientl estimate as computing from formula takes a lot of time
                            if (line.Contains("Mz_exact="))
                            {
                                // The index starts just past the nine characters of "Mz_exact=".
                                int ind = line.IndexOf("Mz_exact=", StringComparison.Ordinal) + 9;
                                // The value ends at the next space; with no space it runs to the
                                // end of the line.
                                int ind2 = line.IndexOf(" ", ind, StringComparison.Ordinal);
                                if (ind2 < 0)
                                {
                                    ind2 = line.Length - 1;
                                }

                                double precursor;
                                // The substring includes the space that ends the value, which
                                // NumberStyles.Float allows: "Mz_exact=180.0634 x" parses
                                // "180.0634 " as 180.0634.
                                if (double.TryParse(line.Substring(ind, ind2 - ind + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out precursor))
                                {
                                    record.SpectrumData[0].Precusormass = precursor;
                                    if (targetCE > 0)
                                    {
                                        // Worked example: precursor 100.5 with targetCE 2 gives
                                        // 201 − 2 × 1.007276452 = 198.985447096. With targetCE 0
                                        // the formula-based mass stays.
                                        record.SpectrumData[0].Neutralmass = (precursor * targetCE) - (targetCE * ProtonMass);
                                    }
                                }
                            }
                        }
                        else if (line.StartsWith("Num Peaks:", StringComparison.OrdinalIgnoreCase))
                        {
                            // Convert.ToInt32 throws on a count that is not an integer, and the
                            // catch ends the import of the rest of the file.
                            string[] variables = line.Split(':');
                            numberOfpeaks = Convert.ToInt32(variables[variables.Length - 1].Trim());

                            List<PeakInfo> tempPeaksList = new List<PeakInfo>();
                            for (int loop = 0; loop < numberOfpeaks; loop++)
                            {
                                // At end of file ReadLine returns null, TrimStart then throws, and
                                // the import stops through the catch.
                                line = sr.ReadLine();
                                line = line.TrimStart(new char[] { });
                                // A blank line inside the block ends it early; the count below
                                // then uses the number of peaks actually read.
                                if (string.IsNullOrEmpty(line)) break;
                                // A tab anywhere in the line makes tab the separator; otherwise
                                // one space is, so "100.5\t2000" and "100.5 2000" both give mass
                                // 100.5 and intensity 2000.
                                if (line.Contains("\t"))
                                {
                                    variables = line.Split('\t');
                                    if (variables.Length >= 2)
                                    {
                                        tempPeaksList.Add(new PeakInfo
                                        {
                                            Mass = Convert.ToDouble(variables[0], CultureInfo.InvariantCulture),
                                            Intensity = Convert.ToDouble(variables[1], CultureInfo.InvariantCulture)
                                        });
                                    }
                                }
                                else
                                {
                                    variables = line.Split(' ');
                                    // A line with fewer than two columns is skipped but still uses
                                    // one turn of the loop, so later peak lines may be left unread
                                    // and met by the main loop as ordinary lines.
                                    if (variables.Length >= 2)
                                    {
                                        tempPeaksList.Add(new PeakInfo
                                        {
                                            Mass = Convert.ToDouble(variables[0], CultureInfo.InvariantCulture),
                                            Intensity = Convert.ToDouble(variables[1], CultureInfo.InvariantCulture)
                                        });
                                    }
                                }
                            }
                            // The entry keeps the peaks that were read, which is fewer than declared
                            // when a blank line ends the block early.
                            numberOfpeaks = tempPeaksList.Count;
                            double[] masses = new double[numberOfpeaks];
                            double[] intensities = new double[numberOfpeaks];
                            if (LibrarySearchDB.Version < 4)
                            {
                                // Only the first two masses are compared: the list is sorted when
                                // they are in descending order, and kept as read otherwise, even
                                // if later peaks are out of order.
                                if (numberOfpeaks > 1 && tempPeaksList[0].Mass > tempPeaksList[1].Mass) tempPeaksList.Sort();
                                for (int loop = 0; loop < numberOfpeaks; loop++)
                                {
                                    masses[loop] = tempPeaksList[loop].Mass;
                                    intensities[loop] = tempPeaksList[loop].Intensity;
                                }
                                if (record != null)
                                {
                                    record.Intensities = intensities;
                                    record.Masses = masses;
                                }
                            }
                            else
                            {
                                // The version 4 branch does the same as the one above, except that
                                // it stores the arrays on the first spectrum entry instead of the
                                // record.
                                if (numberOfpeaks > 1 && tempPeaksList[0].Mass > tempPeaksList[1].Mass) tempPeaksList.Sort();
                                for (int loop = 0; loop < numberOfpeaks; loop++)
                                {
                                    masses[loop] = tempPeaksList[loop].Mass;
                                    intensities[loop] = tempPeaksList[loop].Intensity;
                                }
                                if (record != null)
                                {
                                    record.SpectrumData[0].blobIntensity = intensities;
                                    record.SpectrumData[0].blobMass = masses;
                                }
                            }

                            // Same completeness rule as the MassBank import, tested only when the
                            // peak block ends, which makes the Num Peaks line the end of each
                            // entry.
                            if (record != null && !string.IsNullOrEmpty(record.Compound) && !record.Compound.Equals("Compound") && numberOfpeaks != 0)
                            {
                                recordsCache.Add(record);
                                // Flushes as soon as the cache reaches exactly MaxRecordsCache, so
                                // batches hold 5000 records and the rest goes out after the loop.
                                if (recordsCache.Count == MaxRecordsCache)
                                {
                                    // save entries in batches of 5000
                                    if (DatabaseSecurity.IsPasswordProtected)
                                    {
                                        // On a password-protected database the lock state is
                                        // passed as the second argument; otherwise true is passed;
                                        // the third argument is always false.
                                        database.GetSpectralLibrary().AddEntriesToLibrary(recordsCache, DatabaseSecurity.IsDBLocked, false);
                                    }
                                    else
                                    {
                                        database.GetSpectralLibrary().AddEntriesToLibrary(recordsCache, true, false);
                                    }

                                    // The list is cleared for reuse after the call, so the library
                                    // call must be done with it by the time it returns.
                                    recordsCache.Clear();

                                    // totalEntries counts only flushed records, while
                                    // numberEntries counts every peak block, skipped ones
                                    // included, so the shown count can stay below the total.
                                    totalEntries += MaxRecordsCache;
                                    if (this.progressIndicatorControl != null && numberEntries > 1)
                                    {
                                        var message = string.Format(Properties.Resources.ImportEntries, totalEntries, numberEntries);
                                        // A maximum of 0 keeps the maximum set at the start and
                                        // only updates the message and value.
                                        this.ShowProgress(message, totalEntries, 0);
                                    }
                                }
                                // Cleared so that the next NAME line opens a record even if no
                                // blank line follows this entry.
                                entryCompoundName = 0;
                            }
                            else
                            {
                                // An entry that fails the check leaves entryCompoundName set, so a
                                // following NAME line opens a record only after a blank line.
                                ++invalidEntries;
                            }
                        }
                    }
                }

                if (invalidEntries > 0)
                {
                    // This replaces any message left by an earlier file rather than adding to it,
                    // then appends this file's name.
                    this.ErrorMessage = "The following files are missing key information (compound name or spectral data) that is required, so some entries (" + invalidEntries + ") were skipped\n";
                    this.ErrorMessage = this.ErrorMessage + "\n" + filename;
                }

                // Records left after the last full batch are written here with the same lock rule,
                // so a file with 12000 valid entries is written as 5000, 5000 and 2000.
                if (recordsCache.Count > 0)
                {
                    // save entries remaining
                    if (DatabaseSecurity.IsPasswordProtected)
                    {
                        database.GetSpectralLibrary().AddEntriesToLibrary(recordsCache, DatabaseSecurity.IsDBLocked, false);
                    }
                    else
                    {
                        database.GetSpectralLibrary().AddEntriesToLibrary(recordsCache, true, false);
                    }

                    recordsCache.Clear();
                }

                // The count comes from the library's search object after all writes and is handed
                // back through the caller's reference.
                compoundExistCount = database.GetSpectralLibrary().LibrarySearchObject.GetIdenticalCompoundsCount();
                return true;
            }
            catch (Exception e)
            {
                // As in the other importers, the message replaces earlier text and the false
                // result reports failure; batches already written stay in the library.
                ErrorMessage = e.Message + ", Exception occurred while reading " + filename + " Cannot perform import on rest of selected files\n";
                return false;
            }
        }


        /// <summary>
        /// Parses a PSI file exported by ExportPsiSpecLibFile: "Spectrum name" opens a record, "key
        /// = value" lines fill it, and the peak block closes it, with the same caching, batching
        /// and skip counting as the MSP importer.
        /// </summary>
        private bool ImportPsiSpecLibFile(LibrarySearchDB database, string filename, int numberEntries)
        {
            // The entry count comes from CountNumberEntries, which counts only MassBank and MSP
            // peak headers, so progress appears only when that count exceeds one.
            if (this.progressIndicatorControl != null && numberEntries > 1)
            {
                var message = string.Format(Properties.Resources.ImportEntries, 0, numberEntries);
                this.ShowProgress(message, 0, numberEntries);
            }

            HmaDatabaseRecord record = null;
            int invalidEntries = 0;
            try
            {
                // Records wait here until MaxRecordsCache is reached or the file ends; records
                // cached when an exception occurs are not written.
                List<HmaDatabaseRecord> recordsCache = new List<HmaDatabaseRecord>();

                int totalEntries = 0;
                int entryCompoundName = 0;

                using (StreamReader sr = new StreamReader(filename))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        line = line.Trim();
                        // The blank line written after each exported entry resets the flag, so the
                        // next "Spectrum name" line opens a fresh record.
                        if (line == string.Empty)
                        {
                            entryCompoundName = 0;
                        }
                        else if (line.StartsWith("MS:1003061|Spectrum name", StringComparison.OrdinalIgnoreCase))
                        {
                            // A second "Spectrum name" within one entry is ignored until a blank
                            // line or a complete record resets the flag.
                            if (entryCompoundName == 0)
                            {
                                // create new record
                                record = database.GetSpectralLibrary().LibrarySearchObject.ParseStringToDatabaseRecord(string.Empty);
                                record.SpectrumHeader.Comment = Properties.Resources.NoScan;
                                record.SpectrumHeader.OperatorName = string.Empty;
                                record.Compound = Properties.Resources.DefaultCompoundName;

                                // The name is the text after the last "=", so a name that itself
                                // contains "=" keeps only its final part.
                                string[] variables = line.Split('=');
                                record.Compound = variables[variables.Length - 1].Trim();
                                ++entryCompoundName;
                            }
                        }
                        else if (line.StartsWith("MS:1009101|CompoundClass", StringComparison.OrdinalIgnoreCase))
                        {
                            // Like the other key lines, this one is ignored until a record is
                            // open, and the value after the last "=" is used.
                            string[] list = line.Split('=');
                            if (record != null)
                            {
                                record.CompoundClass = list[list.Length - 1].Trim();
                            }
                        }
                        else if (line.StartsWith("MS:1000864|Chemical formula", StringComparison.OrdinalIgnoreCase))
                        {
                            string[] list = line.Split('=');
                            if (record != null)
                            {
                                record.Formula = list[list.Length - 1].Trim();
                                record.SpectrumData[0].Neutralmass = this.CalculateNeutralMass(record.Formula);
                            }
                        }
                        else if (line.StartsWith("MS:1009100|CASNo", StringComparison.OrdinalIgnoreCase))
                        {
                            string[] list = line.Split('=');
                            if (record != null)
                            {
                                record.CasId = list[list.Length - 1].Trim();
                            }
                        }
                        else if (line.StartsWith("MS:1002894|InChiKey", StringComparison.OrdinalIgnoreCase))
                        {
                            string[] list = line.Split('=');
                            if (record != null)
                            {
                                record.InChiKey = list[list.Length - 1].Trim();
                            }
                        }
                        else if (line.StartsWith("MS:1000868|Smiles formula", StringComparison.OrdinalIgnoreCase))
                        {
                            // Split at the first "=" only, because SMILES use "=" for double
                            // bonds: "MS:1000868|Smiles formula = C=CC" gives "C=CC".
                            string[] list = line.Split(new[] { '=' }, 2);
                            if (record != null)
                            {
                                record.SmilesDescription = list[list.Length - 1].Trim();
                            }
                        
                        } else if (line.StartsWith("MS:1000894|Retention time", StringComparison.OrdinalIgnoreCase))
                        {
                            string[] list = line.Split('=');
                            if (record != null)
                            {
                                double result;
                                // Text that does not parse leaves RT unchanged, and a negative
                                // value is raised to 0.
                                if (double.TryParse(list[list.Length - 1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                                {
                                    record.SpectrumData[0].RT = Math.Max(result, 0);
                                }
                            }
                        } else if (line.StartsWith("MS:1003062|Spectrum index", StringComparison.OrdinalIgnoreCase))
                        {
                            string[] list = line.Split('=');
                            if (record != null)
                            {
                                int result;
                                // int.TryParse uses the current culture here; a non-integer leaves
                                // the scan number unchanged, and a negative one becomes 0.
                                if (int.TryParse(list[list.Length - 1].Trim(), out result))
                                {
                                    record.SpectrumData[0].Scannumber = Math.Max(result, 0);
                                }
                            }
                        }
                        else if (line.StartsWith("MS:1000045|Collision energy", StringComparison.OrdinalIgnoreCase))
                        {
                            string[] list = line.Split('=');
                            if (record != null)
                            {
                                double result;
                                if (double.TryParse(list[list.Length - 1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                                {
                                    // The value is stored as the trimmed text after "=", and
                                    // only when that text parses as a number.
                                    record.SpectrumData[0].CollisionEnergy = list[list.Length - 1].Trim();
                                }
                            }
                        }
                        else if (line.StartsWith("MS:1000744|Selected ion m/z", StringComparison.OrdinalIgnoreCase))
                        {
                            string[] list = line.Split('=');
                            if (record != null)
                            {
                                double result;
                                if (double.TryParse(list[list.Length - 1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                                {
                                    // The precursor mass is raised to at least 0, and text that
                                    // does not parse leaves it unchanged.
                                    record.SpectrumData[0].Precusormass = Math.Max(result, 0);
                                }
                            }
                        }
                        else if (line.StartsWith("MS:1000041|Charge state", StringComparison.OrdinalIgnoreCase))
                        {
                        }
                        else if (line.StartsWith("MS:1000130|Positive scan", StringComparison.OrdinalIgnoreCase))
                        {
                            // The scan lines set polarity as "+" or "-", the same symbols the
                            // other importers use.
                            record.SpectrumData[0].Polarity = "+";
                        }
                        // Files written before the accession was corrected hold MS:1000130 for
                        // negative scans as well.
                        else if (line.StartsWith("MS:1000129|Negative scan", StringComparison.OrdinalIgnoreCase) || line.StartsWith("MS:1000130|Negative scan", StringComparison.OrdinalIgnoreCase))
                        {
                            // Both accessions followed by "Negative scan" give "-", so the
                            // description text decides the polarity.
                            record.SpectrumData[0].Polarity = "-";
                        }

                        else if (line.StartsWith("MS:1003059|number of peaks", StringComparison.OrdinalIgnoreCase))
                        {
                            // Convert.ToInt32 on the text after the last "=" throws if it is not
                            // an integer, which stops this file's import through the catch.
                            string[] list = line.Split('=');
                            int numberOfpeaks = Convert.ToInt32(list[list.Length - 1].Trim());

                            List<PeakInfo> tempPeaksList = new List<PeakInfo>();
                            for (int loop = 0; loop < numberOfpeaks; loop++)
                            {
                                // End of file inside the block makes the next call throw on the
                                // null line; a blank line ends the block early instead.
                                line = sr.ReadLine();
                                line = line.TrimStart(new char[] { });
                                if (string.IsNullOrEmpty(line)) break;
                                // Peak columns are split on one space only, matching the "{0:F4}
                                // {1:F2}" lines written on export; tab-separated lines have one
                                // column and are skipped.
                                list = line.Split(' ');
                                if (list.Length >= 2)
                                {
                                    tempPeaksList.Add(new PeakInfo
                                    {
                                        Mass = Convert.ToDouble(list[0], CultureInfo.InvariantCulture),
                                        Intensity = Convert.ToDouble(list[1], CultureInfo.InvariantCulture)
                                    });
                                }
                            }
                            // The declared count is replaced by the number of peaks read, so the
                            // completeness check below rejects an entry whose block yielded no
                            // usable line.
                            numberOfpeaks = tempPeaksList.Count;
                            double[] masses = new double[numberOfpeaks];
                            double[] intensities = new double[numberOfpeaks];
                            if (LibrarySearchDB.Version < 4)
                            {
                                // As in the MSP importer, only a descending first pair triggers
                                // the sort, and the version decides whether the arrays go on the
                                // record or the first spectrum entry.
                                if (numberOfpeaks > 1 && tempPeaksList[0].Mass > tempPeaksList[1].Mass) tempPeaksList.Sort();
                                for (int loop = 0; loop < numberOfpeaks; loop++)
                                {
                                    masses[loop] = tempPeaksList[loop].Mass;
                                    intensities[loop] = tempPeaksList[loop].Intensity;
                                }
                                if (record != null)
                                {
                                    record.Intensities = intensities;
                                    record.Masses = masses;
                                }
                            }
                            else
                            {
                                if (numberOfpeaks > 1 && tempPeaksList[0].Mass > tempPeaksList[1].Mass) tempPeaksList.Sort();
                                for (int loop = 0; loop < numberOfpeaks; loop++)
                                {
                                    masses[loop] = tempPeaksList[loop].Mass;
                                    intensities[loop] = tempPeaksList[loop].Intensity;
                                }
                                if (record != null)
                                {
                                    record.SpectrumData[0].blobIntensity = intensities;
                                    record.SpectrumData[0].blobMass = masses;
                                }
                            }

                            // Same completeness rule and batching as the MSP importer: name
                            // present and not the literal "Compound", and at least one peak read.
                            if (record != null && !string.IsNullOrEmpty(record.Compound) && !record.Compound.Equals("Compound") && numberOfpeaks != 0)
                            {
                                recordsCache.Add(record);
                                if (recordsCache.Count == MaxRecordsCache)
                                {
                                    // save entries in batches of 5000
                                    if (DatabaseSecurity.IsPasswordProtected)
                                    {
                                        database.GetSpectralLibrary().AddEntriesToLibrary(recordsCache, DatabaseSecurity.IsDBLocked, false);
                                    }
                                    else
                                    {
                                        database.GetSpectralLibrary().AddEntriesToLibrary(recordsCache, true, false);
                                    }

                                    recordsCache.Clear();

                                    totalEntries += MaxRecordsCache;
                                    if (this.progressIndicatorControl != null && numberEntries > 1)
                                    {
                                        var message = string.Format(Properties.Resources.ImportEntries, totalEntries, numberEntries);
                                        this.ShowProgress(message, totalEntries, 0);
                                    }
                                }
                                entryCompoundName = 0;
                            }
                            else
                            {
                                ++invalidEntries;
                            }
                        }
                    }
                }

                // Replaces ErrorMessage with the skip count and this file's name.
                if (invalidEntries > 0)
                {
                    this.ErrorMessage = "The following files are missing key information (compound name or spectral data) that is required, so some entries (" + invalidEntries + ") were skipped\n";
                    this.ErrorMessage = this.ErrorMessage + "\n" + filename;
                }

                // Writes the records left after the last full batch, with the same lock-dependent
                // argument.
                if (recordsCache.Count > 0)
                {
                    // save entries in remaining entries
                    if (DatabaseSecurity.IsPasswordProtected)
                    {
                        database.GetSpectralLibrary().AddEntriesToLibrary(recordsCache, DatabaseSecurity.IsDBLocked, false);
                    }
                    else
                    {
                        database.GetSpectralLibrary().AddEntriesToLibrary(recordsCache, true, false);
                    }

                    recordsCache.Clear();
                }
                // Unlike the MSP path, no identical-compound count is produced here.
                return true;
            }
            catch (Exception e)
            {
                // The message replaces earlier text; false tells the caller that the rest of the
                // file was not imported.
                ErrorMessage = e.Message + ", Exception occurred while reading " + filename + " Cannot perform import on rest of selected files\n";
                return false;
            }
        }
        #endregion
    }
}

/*
 * Command-line tool that edits the records of a spectral library database in place. Main reads the
 * first argument and calls one of three updaters, passing along the database name and, for the
 * time update, a CSV path and a reset flag. Each updater asks the library's search object for
 * every record in a wide primary key range. It then changes spectrum fields on the returned
 * objects in memory and writes the changed records back with UpdateCompoundEntry. The three
 * updaters trim collision energies, fill missing acquisition fields from scan filter text, and set
 * or clear retention times.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BrimerelValvovia.CommonCore.Data.Interfaces;
using BrimerelValvovia.CommonCore.RawFileReader;
using BrimerelValvovia.LibrarySearch;
using BrimerelValvovia.LibrarySearch.SearchAlgorithms;

namespace BrimerelValvovia.DatabaseUpdate
{
    class Program
    {
        /// <summary>
        /// Expects a flag and a database name, then an optional CSV path and an optional reset
        /// value; with fewer than two arguments it only prints usage and returns.
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("The utility requires the -rt/-sce/-scaninfo flag and the database name, and possibly the csv file with the entries to update to operate!");
                return;
            }

            // Only the exact strings "-sce" and "-scaninfo" are recognised, so any other first
            // argument, including "-rt", falls through to the retention time update.
            bool sce = args[0] == "-sce" ? true : false;
            bool scaninfo = args[0] == "-scaninfo" ? true : false;
            string dbName = args[1];
            string csvName = args.Length >= 3 ? args[2] : string.Empty;
            // The reset value is read only when exactly four arguments are given;
            // Convert.ToBoolean accepts "true" or "false" in any case and throws a FormatException
            // on other text.
            bool reset = args.Length == 4 ? Convert.ToBoolean(args[3]) : false;
            Console.WriteLine("Processing " + dbName + ", please wait...");

            // Update scan filter
            if (scaninfo)
            {
                UpdateScanFilterInformation(dbName);
            }
            else if (sce)
            {
                UpdateCollisionEnergy(dbName);
            }
            else
            {
                UpdateTimeInformation(dbName, csvName, reset);
            }

            Console.WriteLine("Finished!");
        }

        /// <summary>
        /// Cuts each spectrum's collision energy text at its first comma and saves only the records
        /// whose spectra changed.
        /// </summary>
        private static void UpdateCollisionEnergy(string databaseName)
        {
            SpectralLibrary lib = new SpectralLibrary(databaseName);

            var hmaDbSearch = lib.LibrarySearchObject as HmaDbLibrarySearch;
            // The parameters object returned here is the one the search object uses, so the
            // settings below shape the next search.
            HmaSearchParameters searchParameters = lib.LibrarySearchObject.GetSearchParameters();

            List<HmaDatabaseRecord> dbRecords = null;

            // A primary key range of 1 to 10000000, limited to the compound count the search
            // object reports, is used to fetch the whole library in one query.
            searchParameters.SearchKey = SearchKey.PrimaryKeyRange;
            searchParameters.Limit = hmaDbSearch.MaxCompoundNumber(databaseName);
            searchParameters.PrimaryKeyStart = 1;
            searchParameters.PrimaryKeyEnd = 10000000;

            // If the search reports failure, dbRecords stays null and the method returns without
            // touching the database.
            if (hmaDbSearch.ConstructKeyAndSearchDatabase(searchParameters))
            {
                dbRecords = lib.LibrarySearchObject.GetAllResults();
            }

            if (dbRecords == null)
            {
                return;
            }

            int spectrumCount = 0;

            foreach (var r in dbRecords)
            {
                var updateRecord = false;

                foreach (var s in r.SpectrumData)
                {
                    // Only values that contain a comma are changed, so single values are left as
                    // they are and are not counted.
                    if (!string.IsNullOrEmpty(s.CollisionEnergy) && s.CollisionEnergy.Contains(","))
                    {
                        // Example: "35,45" is cut to "35", and ",20" would become an empty string
                        // because the comma is at index 0.
                        var index = s.CollisionEnergy.IndexOf(',');
                        s.CollisionEnergy = s.CollisionEnergy.Substring(0, index);
                        updateRecord = true;
                        // Counts spectra, not records, so one record with three trimmed spectra
                        // adds three.
                        spectrumCount++;
                    }
                }

                // Records with no trimmed spectrum are skipped so that unchanged entries are not
                // rewritten.
                if (updateRecord)
                {
                    lib.UpdateCompoundEntry(r, SearchKey.PrimaryKey);
                }
            }

            Console.WriteLine("Updated " + spectrumCount + " spectrum entries");
        }

        /// <summary>
        /// Fills in empty acquisition fields of each spectrum by parsing its stored scan filter
        /// text through a raw file reader object.
        /// </summary>
        private static void UpdateScanFilterInformation(string databaseName)
        {
            // The reader made from "a.raw" is used only to turn filter strings into filter objects
            // with GetFilterFromString.
            IRawDataExtended rawFile = RawFileReaderAdapter.FileFactory("a.raw");

            SpectralLibrary lib = new SpectralLibrary(databaseName);

            var hmaDbSearch = lib.LibrarySearchObject as HmaDbLibrarySearch;
            HmaSearchParameters searchParameters = lib.LibrarySearchObject.GetSearchParameters();

            List<HmaDatabaseRecord> dbRecords = null;

            searchParameters.SearchKey = SearchKey.PrimaryKeyRange;
            searchParameters.Limit = hmaDbSearch.MaxCompoundNumber(databaseName);
            searchParameters.PrimaryKeyStart = 1;
            searchParameters.PrimaryKeyEnd = 10000000;

            if (hmaDbSearch.ConstructKeyAndSearchDatabase(searchParameters))
            {
                dbRecords = lib.LibrarySearchObject.GetAllResults();
            }

            // Unlike the collision energy update, an empty result list also ends the method early.
            if (dbRecords == null || dbRecords.Count == 0)
            {
                return;
            }

            foreach (var r in dbRecords)
            {
                foreach (var s in r.SpectrumData)
                {
                    // Update scan
                    if (!string.IsNullOrEmpty(s.ScanFilter))
                    {
                        var filter = rawFile.GetFilterFromString(s.ScanFilter);

                        // Get collision energy
                        if (string.IsNullOrEmpty(s.CollisionEnergy) || s.CollisionEnergy == "0")
                        {
                            // Takes the collision energy of the filter's first reaction and
                            // formats it with no decimals, so 34.6 becomes "35"; a stored "0"
                            // counts as missing and is replaced.
                            s.CollisionEnergy = filter.GetReaction(0).CollisionEnergy.ToString("F0");
                        }

                        // Scan polarity
                        if (string.IsNullOrEmpty(s.Polarity))
                        {
                            // Any polarity other than Positive is written as "-".
                            s.Polarity = filter.Polarity == BrimerelValvovia.CommonCore.Data.FilterEnums.PolarityType.Positive ? "+" : "-";
                        }

                        // Fragmentation mode
                        if (string.IsNullOrEmpty(s.FragmentationMode))
                        {
                            // Only six activation types are mapped; any other type leaves
                            // FragmentationMode empty.
                            if (filter.GetReaction(0).ActivationType == BrimerelValvovia.CommonCore.Data.FilterEnums.ActivationType.CollisionInducedDissociation)
                            {
                                s.FragmentationMode = "CID";
                            }
                            else if (filter.GetReaction(0).ActivationType == BrimerelValvovia.CommonCore.Data.FilterEnums.ActivationType.ElectronCaptureDissociation)
                            {
                                s.FragmentationMode = "ECD";
                            }
                            else if (filter.GetReaction(0).ActivationType == BrimerelValvovia.CommonCore.Data.FilterEnums.ActivationType.ElectronTransferDissociation)
                            {
                                s.FragmentationMode = "ETD";
                            }
                            else if (filter.GetReaction(0).ActivationType == BrimerelValvovia.CommonCore.Data.FilterEnums.ActivationType.HigherEnergyCollisionalDissociation)
                            {
                                s.FragmentationMode = "HCD";
                            }
                            else if (filter.GetReaction(0).ActivationType == BrimerelValvovia.CommonCore.Data.FilterEnums.ActivationType.MultiPhotonDissociation)
                            {
                                s.FragmentationMode = "MPD";
                            }
                            else if (filter.GetReaction(0).ActivationType == BrimerelValvovia.CommonCore.Data.FilterEnums.ActivationType.UltraVioletPhotoDissociation)
                            {
                                s.FragmentationMode = "UVPD";
                            }
                        }

                        // Ionization mode
                        if (string.IsNullOrEmpty(s.IonizationMode) || s.IonizationMode == "0")
                        {
                            // A stored "0" counts as missing here as well; ionization types other
                            // than the four listed leave the field as it was.
                            if (filter.IonizationMode == BrimerelValvovia.CommonCore.Data.FilterEnums.IonizationModeType.ElectroSpray)
                            {
                                s.IonizationMode = "ESI";
                            }
                            else if (filter.IonizationMode == BrimerelValvovia.CommonCore.Data.FilterEnums.IonizationModeType.NanoSpray)
                            {
                                s.IonizationMode = "NSI";
                            }
                            else if (filter.IonizationMode == BrimerelValvovia.CommonCore.Data.FilterEnums.IonizationModeType.AtmosphericPressureChemicalIonization)
                            {
                                s.IonizationMode = "APCI";
                            }
                            else if (filter.IonizationMode == BrimerelValvovia.CommonCore.Data.FilterEnums.IonizationModeType.ChemicalIonization)
                            {
                                s.IonizationMode = "CI";
                            }
                        }

                        // Mass analyzer
                        if (string.IsNullOrEmpty(s.MassAnalyzer))
                        {
                            // Analyzer types other than the four listed leave MassAnalyzer empty.
                            if (filter.MassAnalyzer == BrimerelValvovia.CommonCore.Data.FilterEnums.MassAnalyzerType.MassAnalyzerFTMS)
                            {
                                s.MassAnalyzer = "FTMS";
                            }
                            else if (filter.MassAnalyzer == BrimerelValvovia.CommonCore.Data.FilterEnums.MassAnalyzerType.MassAnalyzerITMS)
                            {
                                s.MassAnalyzer = "ITMS";
                            }
                            else if (filter.MassAnalyzer == BrimerelValvovia.CommonCore.Data.FilterEnums.MassAnalyzerType.MassAnalyzerTQMS)
                            {
                                s.MassAnalyzer = "TSQ";
                            }
                            else if (filter.MassAnalyzer == BrimerelValvovia.CommonCore.Data.FilterEnums.MassAnalyzerType.MassAnalyzerSQMS)
                            {
                                s.MassAnalyzer = "SSQ";
                            }
                        }
                    }
                }

                // Every record returned by the search is written back, whether or not any of its
                // spectra changed.
                lib.UpdateCompoundEntry(r, SearchKey.PrimaryKey);
            }

            return;
        }

        /// <summary>
        /// Either sets every spectrum's RT to 0.0 or reads the CSV and copies positive and negative
        /// mode retention times onto matching records.
        /// </summary>
        private static void UpdateTimeInformation(string databaseName, string csvName, bool onlyResetValues)
        {
            SpectralLibrary lib = new SpectralLibrary(databaseName);

            var hmaDbSearch = lib.LibrarySearchObject as HmaDbLibrarySearch;
            HmaSearchParameters searchParameters = lib.LibrarySearchObject.GetSearchParameters();

            List<HmaDatabaseRecord> dbRecords = null;

            searchParameters.SearchKey = SearchKey.PrimaryKeyRange;
            searchParameters.Limit = hmaDbSearch.MaxCompoundNumber(databaseName);
            searchParameters.PrimaryKeyStart = 1;
            searchParameters.PrimaryKeyEnd = 10000000;

            if (hmaDbSearch.ConstructKeyAndSearchDatabase(searchParameters))
            {
                dbRecords = lib.LibrarySearchObject.GetAllResults();
            }

            // Reset all RT values to 0
            if (onlyResetValues)
            {
                // In reset mode the CSV is never opened, so the CSV argument only has to be
                // present to reach the fourth argument.
                if (dbRecords != null)
                {
                    foreach (var r in dbRecords)
                    {
                        foreach (var s in r.SpectrumData)
                        {
                            s.RT = 0.0;
                        }

                        // Records are saved by compound id here, and each saved record is reported
                        // with its spectrum count.
                        lib.UpdateCompoundEntry(r, SearchKey.CompoundId);
                        Console.WriteLine("CompoundId# = " + r.CompoundId + ", # spectra = " + r.SpectrumData.Count);
                    }
                }

                Console.WriteLine("Finished!");

                return;
            }

            // Load the CSV file and update the database records with *positive* and *negative* RT values. A record may have a positive RT or negative RT value or both.
            using (StreamReader reader = new StreamReader(csvName))
            {
                // The pattern declares line afresh on each pass, and the loop ends when ReadLine
                // returns null at the end of the stream.
                while (reader.ReadLine() is var line && line != null)
                {
                    // Only handle lines with csv data
                    if (!line.StartsWith("Name of substance,Entry"))
                    {
                        // The split is a plain comma split with no quote handling, so the field
                        // count is used to tell whether the name held a comma.
                        var data = line.Split(',');
                        var name = string.Empty;
                        var entry = string.Empty;
                        var mzcloudlink = string.Empty;
                        var postivert = 0.0;
                        var negativert = 0.0;

                        // quoted names have a comma withing, which is causing the length not to be 6. compensate for that situation
                        if (data.Length == 6)
                        {
                            // Example: "\"Caffeine, anhydrous\",123,456,3.2," splits into six
                            // parts, and rejoining the first two and trimming the quotes gives
                            // Caffeine, anhydrous with entry 123, link 456, positive RT 3.2 and
                            // negative RT 0.
                            name = data[0] + "," + data[1];
                            name = name.TrimStart('"');
                            name = name.TrimEnd('"');
                            entry = data[2];
                            mzcloudlink = data[3];
                            if (!string.IsNullOrEmpty(data[4]))
                            {
                                // A value that fails to parse leaves the RT at 0.0, and a zero RT
                                // is never written to the database below.
                                double.TryParse(data[4], NumberStyles.Float, CultureInfo.InvariantCulture, out postivert);
                            }

                            if (!string.IsNullOrEmpty(data[5]))
                            {
                                double.TryParse(data[5], NumberStyles.Float, CultureInfo.InvariantCulture, out negativert);
                            }
                        }
                        else if (data.Length == 5)
                        {
                            // Lines with any other field count, such as names holding two commas,
                            // leave name, entry, link and both RTs at their initial values.
                            name = data[0];
                            name = name.TrimStart('"');
                            name = name.TrimEnd('"');
                            entry = data[1];
                            mzcloudlink = data[2];
                            if (!string.IsNullOrEmpty(data[3]))
                            {
                                double.TryParse(data[3], NumberStyles.Float, CultureInfo.InvariantCulture, out postivert);
                            }

                            if (!string.IsNullOrEmpty(data[4]))
                            {
                                double.TryParse(data[4], NumberStyles.Float, CultureInfo.InvariantCulture, out negativert);
                            }
                        }

                        // When the search failed, the CSV is still read line by line but nothing
                        // is matched or saved.
                        if (dbRecords != null)
                        {
                            foreach (var r in dbRecords)
                            {
                                // Stored compound names and synonyms are compared in this
                                // <P>...</P> wrapped form, so a CSV name must match the wrapped
                                // text exactly.
                                string spaniardsName = String.Format("<P>{0}</P>", name);
                                // Check for MZ cloud id
                                if (r.mzCloudId.ToString() == mzcloudlink || r.CompoundId.ToString() == entry)
                                {
                                    // Records are matched by mzCloud id or compound id first; each
                                    // spectrum takes the RT for its own polarity, and an RT of 0
                                    // or less leaves the spectrum's RT unchanged.
                                    foreach (var s in r.SpectrumData)
                                    {
                                        if (s.Polarity == "+" && postivert > 0.0)
                                        {
                                            s.RT = postivert;
                                        }

                                        if (s.Polarity == "-" && negativert > 0.0)
                                        {
                                            s.RT = negativert;
                                        }
                                    }

                                    lib.UpdateCompoundEntry(r, SearchKey.CompoundId);
                                    Console.WriteLine("CompoundId# = " + entry + ", # spectra = " + r.SpectrumData.Count);
                                    // The break stops at the first matching record, so one CSV
                                    // line updates at most one record even if several share the id
                                    // or name.
                                    break;
                                }
                                else
                                {
                                    // The name is checked only against records whose ids did not
                                    // match, first as the compound name and then among the
                                    // synonyms.
                                    if (r.Compound == spaniardsName)
                                    {
                                        foreach (var s in r.SpectrumData)
                                        {
                                            if (s.Polarity == "+" && postivert > 0.0)
                                            {
                                                s.RT = postivert;
                                            }

                                            if (s.Polarity == "-" && negativert > 0.0)
                                            {
                                                s.RT = negativert;
                                            }
                                        }

                                        lib.UpdateCompoundEntry(r, SearchKey.CompoundId);
                                        Console.WriteLine("Compound = " + name + ", # spectra = " + r.SpectrumData.Count);
                                        break;
                                    }
                                    else if (r.Synonyms.Contains(spaniardsName))
                                    {
                                        // A synonym match applies the same polarity rules as an id
                                        // match.
                                        foreach (var s in r.SpectrumData)
                                        {
                                            if (s.Polarity == "+" && postivert > 0.0)
                                            {
                                                s.RT = postivert;
                                            }

                                            if (s.Polarity == "-" && negativert > 0.0)
                                            {
                                                s.RT = negativert;
                                            }
                                        }

                                        lib.UpdateCompoundEntry(r, SearchKey.CompoundId);
                                        Console.WriteLine("Synonyms = " + name + ", # spectra = " + r.SpectrumData.Count);
                                        // Records later in the list that would also match the same
                                        // CSV line are not visited after this break.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}

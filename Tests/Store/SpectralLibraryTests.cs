using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.LibrarySearch;
using BrimerelValvovia.LibrarySearch.SearchAlgorithms;
using BrimerelValvovia.LibrarySearch.SearchCore;
using BrimerelValvovia.SharedServices.Services;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LibraryManager.Tests.Store
{
    [TestClass]
    public class SpectralLibraryTests
    {
        private const string Raw = "Scan 1\nRT 1.5\nFilter FTMS + c ESI d Full ms2 195.09@hcd35.00 [50.00-200.00]\n110.07 300\n138.07 1000\n195.09 500\n" +
                                   "Scan 2\nRT 2.5\nFilter FTMS + c ESI d Full ms2 181.07@hcd35.00 [50.00-200.00]\n95.06 800\n124.05 200\n181.07 1000\n";

        internal static string NewFile(string extension = ".db")
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
        }

        internal static HmaSpectrumData Spectrum(string polarity, double[] masses, double[] intensities)
        {
            return new HmaSpectrumData(string.Empty)
            {
                Polarity = polarity, Precusormass = masses.Last(), blobMass = masses, blobIntensity = intensities, blobAccuracy = masses.Select(x => 0.001).ToArray(),
                blobResolution = new double[masses.Length], blobNoises = new double[masses.Length], blobFlags = new byte[masses.Length]
            };
        }

        internal static HmaDatabaseRecord Record(string name, string formula, params HmaSpectrumData[] spectra)
        {
            var record = new HmaDatabaseRecord { Compound = name, Formula = formula };
            foreach (var spectrum in spectra)
            {
                record.SpectrumData.Add(spectrum);
            }

            return record;
        }

        /// <summary>A library of caffeine (two spectra, + and -) and theobromine (one spectrum), written through SpectralLibrary.</summary>
        internal static SpectralLibrary NewLibrary(out string path)
        {
            path = NewFile();
            var library = new SpectralLibrary(path);
            library.AddEntriesToLibrary(new List<HmaDatabaseRecord>
            {
                Record("Caffeine", "C8H10N4O2", Spectrum("+", new[] { 110.07, 138.07, 195.09 }, new[] { 300.0, 1000, 500 }), Spectrum("-", new[] { 120.0, 193.07 }, new[] { 50.0, 100 })),
                Record("Theobromine", "C7H8N4O2", Spectrum("+", new[] { 95.06, 124.05, 181.07 }, new[] { 800.0, 200, 1000 }))
            });
            return library;
        }

        [TestMethod]
        public void CreatesLibraryAndAddsEntries()
        {
            var library = NewLibrary(out var path);
            Assert.IsTrue(library.GetDataBaseVersionForSelectedDbFile().IsCompatible);
            Assert.IsTrue(library.AddEntry(Record("Caffeine", "C8H10N4O2", Spectrum("+", new[] { 100.0 }, new[] { 10.0 }))));
            Assert.IsTrue(library.AddEntry(Record("Paraxanthine", "C7H8N4O2", Spectrum("+", new[] { 100.0 }, new[] { 10.0 }))));
            Assert.AreEqual(InsertStatus.EmptyRecrodsCount, library.AddEntriesToLibrary(new List<HmaDatabaseRecord>()).Status);
            Assert.AreEqual(1, library.AddEntriesToLibrary(new List<HmaDatabaseRecord> { Record(string.Empty, "C") }).FailedRecordsCount);
            // Without duplicates, a record of an identical compound adds its spectrum to that compound.
            library.AddEntriesToLibrary(new List<HmaDatabaseRecord> { Record("Theobromine", "C7H8N4O2", Spectrum("+", new[] { 100.0 }, new[] { 10.0 })) }, true, false);
            Assert.AreEqual(1, library.LibrarySearchObject.GetIdenticalCompoundsCount());

            var reopened = new SpectralLibrary(path);
            Assert.AreEqual(3, reopened.GetNoOfCompoundsFromDatabase(path));
            Assert.AreEqual(6, reopened.GetNoOfSpectraFromDatabase(path));
            reopened.DoSearch(SearchKey.CompoundName, "Caffeine");
            CollectionAssert.AreEqual(new[] { 195.09, 193.07, 100.0 }, reopened.GetMatches()[0].SpectrumData.Select(s => s.blobMass.Last()).ToArray());
        }

        [TestMethod]
        public void ImportsSpectraFromRawFiles()
        {
            var raw = NewFile(".raw");
            File.WriteAllText(raw, Raw);
            var path = NewFile();
            var library = new SpectralLibrary(path) { IgnoreAllMissingFiles = true };
            library.ImportListOfEntries(new List<ImportEntry>
            {
                new ImportEntry { RawFilename = raw, ScanNumber = 1, CompoundName = "Caffeine", Formula = "C8H10N4O2", Polarity = "+", RT = 1.5 },
                new ImportEntry { RawFilename = NewFile(".raw"), ScanNumber = 1, CompoundName = "Missing", Formula = "C" }
            }, new RawDataService());

            var service = new RawDataService();
            service.OpenFile(raw);
            var status = library.AddSpectraScansToLibrary(new List<ImportEntry>
            {
                new ImportEntry { RawFilename = raw, ScanNumber = 2, CompoundName = "Theobromine", Formula = "C7H8N4O2", InputScan = service.GetScanAtScanNumber(2), Accuracy = new List<double>(), PrecursorMass = 181.07 }
            }, service);

            Assert.AreEqual(0, status.FailedRecordsCount);
            Assert.AreEqual(2, library.ReadAllEntriesInDatabase());
            var spectra = library.GetMatches().Select(r => r.SpectrumData[0]).ToList();
            CollectionAssert.AreEqual(new[] { 110.07, 138.07, 195.09 }, spectra[0].blobMass);
            Assert.AreEqual(195.09, spectra[0].Precusormass, 1e-6);
            CollectionAssert.AreEqual(new[] { 800.0, 200, 1000 }, spectra[1].blobIntensity);
        }

        [TestMethod]
        public void SearchesByNameFormulaCompoundIdAndKeyRange()
        {
            var library = NewLibrary(out var path);
            library.AddEntry(Record("Caffeine citrate", "C14H18N4O9", Spectrum("+", new[] { 100.0 }, new[] { 10.0 })));

            Assert.IsTrue(library.DoSearch(SearchKey.CompoundName, "Caffeine"));
            Assert.AreEqual(1, library.GetMatches().Count);
            Assert.IsTrue(library.DoSearch(SearchKey.PartialCompoundName, "Caff"));
            Assert.AreEqual(2, library.GetMatches().Count);
            Assert.IsTrue(library.DoSearch(SearchKey.FormulaName, "C7H8N4O2"));
            Assert.AreEqual("Theobromine", library.GetMatches().Single().Compound);
            Assert.IsTrue(library.DoSearch(SearchKey.CompoundId, "3"));
            Assert.AreEqual("Caffeine citrate", library.GetMatches().Single().Compound);
            var parameters = library.LibrarySearchObject.GetSearchParameters();
            parameters.PrimaryKeyStart = 2;
            parameters.PrimaryKeyEnd = 3;
            Assert.IsTrue(library.DoSearch(SearchKey.PrimaryKeyRange, string.Empty));
            CollectionAssert.AreEqual(new[] { 2, 3 }, library.GetMatches().Select(r => r.CompoundId).ToArray());
            Assert.IsFalse(library.DoSearch(SearchKey.CompoundName, "Nothing"));

            using (var connection = new SQLiteConnection("Data Source=" + path))
            {
                connection.Open();
                new SQLiteCommand("UPDATE SpectrumTable SET SpectrumId = SpectrumId + 10000", connection).ExecuteNonQuery();
            }
            Assert.AreEqual(4, new SpectralLibrary(path).ReadAllEntriesInDatabase(), "spectrum IDs above 10000 are read too");
        }

        /// <summary>Caffeine's [M+H]+ MS2 spectrum as a query, correlation-scored against positive spectra.</summary>
        private static LibrarySearchParameter CaffeineQuery()
        {
            return new LibrarySearchParameter
            {
                QueryScan = new MassSpectrum { PreferredMasses = new List<double> { 110.07, 138.07, 195.09 }, PreferredIntensities = new List<double> { 280, 1000, 520 } },
                SearchFilterParameter = new SearchFilterParameter
                {
                    Accuracy = new List<double> { 0.001, 0.001, 0.001 }, NumberOfPeaksToUse = 3, Polarity = PolarityType.Positive, ForwardSearch = true, PrecursorPeak = 195.09,
                    MassRange = new MassRange { LowMass = 190.5, HighMass = 200.5 }, SearchTolerance = 10, SearchToleranceMode = ToleranceMode.Ppm,
                    SelectedAlgorithm = SearchAlgorithm.CorrelationScore, SortTypeValue = SortType.Compound
                }
            };
        }

        [TestMethod]
        public void SpectralSearchFindsMatchingCompoundUnderAnyCulture()
        {
            var library = NewLibrary(out var path);
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var status = library.LibrarySpectralSearch(new List<LibrarySearchParameter> { CaffeineQuery() });
                Assert.AreEqual("Caffeine", status.SearchStatus[0].SearchResults.Single().Compound);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            var raw = NewFile(".raw");
            File.WriteAllText(raw, Raw);
            var service = new RawDataService();
            service.OpenFile(raw);
            var parameters = new SearchParameters { Filename = raw, RetentionTime = 2.5, NumberOfPeaksToUse = 3, SearchTolerance = 10, SearchToleranceMode = ToleranceMode.Ppm, SelectedAlgorithm = SearchAlgorithm.CorrelationScore, SortTypeValue = SortType.Score };
            Assert.IsTrue(library.DoSearch(parameters, string.Empty, service));
            Assert.AreEqual("Theobromine", library.GetMatches().OrderByDescending(r => r.Result).First().Compound);
        }

        [TestMethod]
        public void SpectralSearchNormalisesTheQueryAgainstItsOwnMaximum()
        {
            var library = new SpectralLibrary(NewFile());
            library.AddEntriesToLibrary(new List<HmaDatabaseRecord>
            {
                Record("Decoy", "C2H6", Spectrum("+", new[] { 150.0, 195.09 }, new[] { 10.0, 20 })),
                Record("Caffeine", "C8H10N4O2", Spectrum("+", new[] { 110.0708, 138.0708, 195.0908 }, new[] { 300.0, 1000, 500 }))
            });
            var status = library.LibrarySpectralSearch(new List<LibrarySearchParameter> { CaffeineQuery() });
            // The decoy is scored first; the query is still normalised against its own base peak.
            Assert.AreEqual(100.0, status.SearchStatus[0].SearchResults.Single(r => r.Compound == "Caffeine").Result, 1e-6);
        }

        [TestMethod]
        public void ReadsEntriesCountsAndCompoundClasses()
        {
            var library = NewLibrary(out var path);
            library.AddEntry(Record("Adenine", "C5H5N5", Spectrum("+", new[] { 136.06 }, new[] { 10.0 })), -1);
            var record = Record("Guanine", "C5H5N5O", Spectrum("+", new[] { 152.06 }, new[] { 10.0 }));
            record.CompoundClass = "Purines\r\nBases";
            library.AddEntry(record, -1);
            library.UpdateCompoundEntry(path, new List<HmaDatabaseRecord> { new HmaDatabaseRecord { CompoundId = 1, Compound = "Caffeine", Formula = "C8H10N4O2", CompoundClass = "Xanthines" } });

            Assert.AreEqual(5, library.ReadAllEntriesInDatabase());
            Assert.AreEqual("Theobromine", library.GetEntry(3).Compound);
            Assert.AreEqual(181.07, library.GetEntry(3).SpectrumData.Single().blobMass.Last());
            Assert.AreEqual(4, library.GetNoOfCompoundsFromDatabase(path));
            Assert.AreEqual(5, library.GetNoOfSpectraFromDatabase(path));
            CollectionAssert.AreEqual(new[] { "", "Bases", "Purines", "Xanthines" }, library.GetCompoundClasses(path).ToArray());
        }

        [TestMethod]
        public void UpdatesCompoundSpectrumAndStructure()
        {
            var library = NewLibrary(out var path);
            Assert.IsTrue(library.UpdateSpectrumEntry("SPECTRUM-ID| 2\r\nCOLLISION-ENERGY| 50\r\nPOLARITY| -", 2));
            library.DoSearch(SearchKey.CompoundName, "Caffeine");
            var caffeine = library.GetMatches()[0];
            caffeine.CasId = "58-08-2";
            caffeine.SpectrumData[0].CollisionEnergy = "40";
            Assert.IsTrue(library.UpdateCompoundEntry(caffeine, SearchKey.CompoundId));
            Assert.IsTrue(library.UpdateChemicalStructure("mol block", 1));
            // A list update with nothing to write ran without error.
            Assert.IsTrue(library.UpdateCompoundEntry(path, new List<HmaDatabaseRecord>(), new List<HmaSpectrumData>()));
            // The UI reads one spectrum as a record and updates it by its DbKey.
            var theobromine = library.LibrarySearchObject.GetSingleResult(3);
            theobromine.CasId = "83-67-0";
            Assert.IsTrue(library.LibrarySearchObject.UpdateRecord(WriteOperation.Updating, theobromine, theobromine.DbKey));
            library.DoSearch(SearchKey.CompoundName, "Theobromine");
            Assert.AreEqual("83-67-0", library.GetMatches().Single().CasId);

            library.DoSearch(SearchKey.CompoundName, "Caffeine");
            var stored = library.GetMatches().Single();
            Assert.AreEqual("58-08-2", stored.CasId);
            Assert.AreEqual("mol block", stored.Structure);
            CollectionAssert.AreEqual(new[] { "40", "50" }, stored.SpectrumData.Select(s => s.CollisionEnergy).ToArray());
            // The text update carried no peaks, so the stored peaks stay.
            CollectionAssert.AreEqual(new[] { 120.0, 193.07 }, stored.SpectrumData[1].blobMass);
        }

        [TestMethod]
        public void DeletesRecordsAndSpectra()
        {
            var library = NewLibrary(out var path);
            library.AddEntry(Record("Adenine", "C5H5N5", Spectrum("+", new[] { 136.06 }, new[] { 10.0 }), Spectrum("-", new[] { 134.05 }, new[] { 10.0 })), -1);

            Assert.IsTrue(library.DeleteEntry(3));
            Assert.IsFalse(library.DoSearch(SearchKey.CompoundName, "Theobromine"));
            Assert.IsTrue(library.SpectrumListForDeletion(new[] { 2 }));
            library.DoSearch(SearchKey.CompoundName, "Adenine");
            var adenine = library.GetMatches()[0];
            adenine.SpectrumData[1].IsSelected = true;
            Assert.IsTrue(library.SpectrumForDeletion(adenine));
            library.DoSearch(SearchKey.CompoundName, "Caffeine");
            library.GetMatches()[0].IsSelected = true;
            Assert.IsTrue(library.DeleteSelectedRecords(library.GetMatches()));

            Assert.AreEqual(1, library.GetNoOfCompoundsFromDatabase(path));
            Assert.AreEqual(1, library.GetNoOfSpectraFromDatabase(path));
        }

        [TestMethod]
        public void MergesLibraryIntoAnother()
        {
            var source = NewLibrary(out _);
            var destination = NewLibrary(out var destinationPath);
            destination.AddEntry(Record("Adenine", "C5H5N5", Spectrum("+", new[] { 136.06 }, new[] { 10.0 })), -1);

            Assert.IsTrue(source.LibrarySearchObject.AppendDatabasesWithDuplicates(destinationPath));
            Assert.AreEqual(5, destination.GetNoOfCompoundsFromDatabase(destinationPath));
            Assert.AreEqual(7, destination.GetNoOfSpectraFromDatabase(destinationPath));
        }

        [TestMethod]
        public void WritesSelectedAndFilteredRecordsToNewLibraries()
        {
            var library = NewLibrary(out _);
            library.DoSearch(SearchKey.CompoundName, "Theobromine");
            var selected = NewFile();
            library.LibrarySearchObject.WriteToDataBase(selected, library.GetMatches());
            var filtered = NewFile();
            var filters = new Filters { CompoundList = new List<string> { "Caffeine" }, PrecursorRange = new Dictionary<double, double> { { 194, 200 } } };
            Assert.IsTrue(library.LibrarySearchObject.DoFilterWithFilters(filters, filtered));

            var written = new SpectralLibrary(selected);
            Assert.AreEqual(1, written.ReadAllEntriesInDatabase());
            Assert.AreEqual("Theobromine", written.GetMatches()[0].Compound);
            var result = new SpectralLibrary(filtered);
            Assert.AreEqual(1, result.ReadAllEntriesInDatabase());
            Assert.AreEqual(195.09, result.GetMatches()[0].SpectrumData[0].Precusormass);
        }

        [TestMethod]
        public void AddsAndListsMaintenanceHistory()
        {
            var library = NewLibrary(out var path);
            Assert.IsTrue(library.AddMaintainanceEntry(new HmaDataBaseMaintenanceRecord { Date = "2026 12 13", Description = "Curated", NoofCompoundsModified = 2 }));
            Assert.IsTrue(library.AddMaintainanceEntry(new HmaDataBaseMaintenanceRecord { Date = "2026 12 14", Description = "Checked" }));

            var history = new SpectralLibrary(path).GetAllMaintenanceRecords(path);
            CollectionAssert.AreEqual(new[] { "Curated", "Checked" }, history.Select(h => h.Description).ToArray());
            Assert.AreEqual("2026 12 13", history[0].Date);
            Assert.AreEqual(2, history[0].NoofCompoundsModified);
            Assert.IsNull(history[1].NoofCompoundsModified);
        }

        [TestMethod]
        public void ReadOnlyFlagAndUserAccess()
        {
            var library = NewLibrary(out var path);
            library.SetReadOnly(true);
            var status = library.AddEntriesToLibrary(new List<HmaDatabaseRecord> { Record("Adenine", "C5H5N5", Spectrum("+", new[] { 136.06 }, new[] { 10.0 })) });
            Assert.AreEqual(InsertStatus.ReadOnlyLibrary, status.Status);
            Assert.AreEqual(2, library.GetNoOfCompoundsFromDatabase(path));

            library.SetUserAccess("encrypted", false, true);
            var reopened = new SpectralLibrary(path);
            Assert.IsFalse(reopened.GetDatabaseReadOnly());
            Assert.IsTrue(reopened.GetIsPartialEditable());
            Assert.AreEqual("encrypted", reopened.GetUserAccess());
        }
    }
}

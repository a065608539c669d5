using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using BrimerelValvovia.LibrarySearch.SearchAlgorithms;
using BrimerelValvovia.LibrarySearch.SearchCore;
using BrimerelValvovia.UIComponents.Classes;
using BrimerelValvovia.UIComponents.ViewModels;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LibraryManager.Tests.UIComponents
{
    /// <summary>
    /// The jobs behind the browse, maintain and options screens, run on the non-UI classes against
    /// libraries the tests make.
    /// </summary>
    [TestClass]
    public class LibraryJobsTests
    {
        private const string Msp =
            "NAME: Caffeine\nFORMULA: C8H10N4O2\nCOMPOUNDCLASS: Alkaloid\nIONMODE: Positive\nPRECURSORMZ: 195.0877\nNum Peaks: 3\n138.0662 100\n110.0713 40\n195.0877 20\n\n" +
            "NAME: Theobromine\nFORMULA: C7H8N4O2\nCOMPOUNDCLASS: Alkaloid\nIONMODE: Positive\nPRECURSORMZ: 181.0720\nNum Peaks: 2\n138.0662 100\n163.0614 30\n\n" +
            "NAME: Glucose\nFORMULA: C6H12O6\nCOMPOUNDCLASS: Sugar\nIONMODE: Negative\nPRECURSORMZ: 203.0526\nNum Peaks: 2\n185.0420 100\n143.0315 50\n\n" +
            "NAME: NoPeaks\nFORMULA: H2O\nNum Peaks: 0\n\n";

        private string folder;

        [TestInitialize]
        public void Initialize()
        {
            folder = Path.Combine(Path.GetTempPath(), "uicomponents-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            DatabaseSecurity.ClearProperties();
        }

        [TestCleanup]
        public void Cleanup()
        {
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        /// <summary>
        /// Makes a library holding the entries of the given MSP text.
        /// </summary>
        private string MakeLibrary(string name, string msp = Msp)
        {
            string library = Path.Combine(folder, name + ".db");
            string mspFile = Path.Combine(folder, name + ".msp");
            File.WriteAllText(mspFile, msp);
            int existing = 0;
            Assert.IsTrue(new ImportExport().ImportFile(new LibrarySearchDB(library), mspFile, ref existing));
            return library;
        }

        [TestMethod]
        public void ImportMspSkipsEntriesWithoutPeaks()
        {
            ImportExport import = new ImportExport();
            string library = Path.Combine(folder, "import.db");
            string mspFile = Path.Combine(folder, "import.msp");
            File.WriteAllText(mspFile, Msp);
            int existing = 0;

            Assert.IsTrue(import.ImportFile(new LibrarySearchDB(library), mspFile, ref existing));

            LibrarySearchDB db = new LibrarySearchDB(library);
            Assert.AreEqual(3, db.GetCompoundCount(library));
            StringAssert.Contains(import.ErrorMessage, "(1)");
            HmaDatabaseRecord caffeine = db.GetAllRecords(library, 10, 0).Single(r => r.Compound == "Caffeine");
            Assert.AreEqual("C8H10N4O2", caffeine.Formula);
            CollectionAssert.AreEqual(new[] { 110.0713, 138.0662, 195.0877 }, caffeine.SpectrumData[0].blobMass);

            // On a decimal-comma system, and with a peak block that ends before its count.
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                File.WriteAllText(mspFile, "NAME: Short\nPRECURSORMZ: 101.5\nNum Peaks: 3\n100.5 10\n\nNAME: After\nNum Peaks: 1\n50.25 5\n\n");
                Assert.IsTrue(import.ImportFile(new LibrarySearchDB(library), mspFile, ref existing));
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
            HmaDatabaseRecord shortEntry = db.GetAllRecords(library, 10, 0).Single(r => r.Compound == "Short");
            CollectionAssert.AreEqual(new[] { 100.5 }, shortEntry.SpectrumData[0].blobMass);
            Assert.AreEqual(101.5, shortEntry.SpectrumData[0].Precusormass);
            Assert.AreEqual(5, db.GetCompoundCount(library));
        }

        [TestMethod]
        public void MassBankRecordImportsAndOneWithoutPeaksIsRefused()
        {
            string library = Path.Combine(folder, "massbank.db");
            string record = Path.Combine(folder, "record.txt");
            File.WriteAllText(record, "ACCESSION: XX000001\nCH$NAME: PC 16:0/18:1\nCH$FORMULA: C42H82NO8P\nPK$NUM_PEAK: 2\nPK$PEAK: m/z int. rel.int.\n  138.0662 10000 999\n  195.0877 2000 199\n//\n");
            int existing = 0;
            Assert.IsTrue(new ImportExport().ImportFile(new LibrarySearchDB(library), record, ref existing));
            HmaDatabaseRecord lipid = new LibrarySearchDB(library).GetAllRecords(library, 10, 0).Single();
            Assert.AreEqual("PC 16:0/18:1", lipid.Compound);
            Assert.AreEqual("C42H82NO8P", lipid.Formula);
            CollectionAssert.AreEqual(new[] { 138.0662, 195.0877 }, lipid.SpectrumData[0].blobMass);

            File.WriteAllText(record, "ACCESSION: XX000002\nCH$NAME: Empty\n//\n");
            ImportExport import = new ImportExport();
            Assert.IsFalse(import.ImportFile(new LibrarySearchDB(library), record, ref existing));
            StringAssert.Contains(import.ErrorMessage, record);
            Assert.AreEqual(1, new LibrarySearchDB(library).GetCompoundCount(library));
        }

        [TestMethod]
        public void OpenedLibraryPagesAndFilters()
        {
            string library = MakeLibrary("browse");
            LibrarySearchDB db = new LibrarySearchDB(library);

            Assert.AreEqual(2, db.FetchAllEntriesFromDatabase(library, 2, 0).Count);
            Assert.AreEqual(1, db.FetchAllEntriesFromDatabase(library, 2, 2).Count);

            Filters filters = new Filters();
            filters.CompoundClassList.Add("Alkaloid");
            Assert.AreEqual(2, db.FindCompoundSpectraCount(library, true, true, filters));
        }

        [TestMethod]
        public void NewLibraryIsCurrentAndNeedsNoConversion()
        {
            string library = Path.Combine(folder, "new.db");
            LibrarySearchDB db = new LibrarySearchDB(library);

            Assert.IsTrue(File.Exists(library));
            Assert.IsTrue(DatabaseHelper.ConvertLibrary(library, out bool converted, out _));
            Assert.IsFalse(converted);
            Assert.IsTrue(db.IsDatabaseFormatCurrent(library));
            Assert.IsFalse(DatabaseHelper.AddMissingColumnsIfNotPresent(library));
        }

        [TestMethod]
        public void OlderLibraryIsUpgradedUnlessConversionIsSkipped()
        {
            string library = MakeLibrary("older");
            using (var connection = new System.Data.SQLite.SQLiteConnection("Data Source=" + library))
            {
                connection.Open();
                new System.Data.SQLite.SQLiteCommand("UPDATE HeaderTable SET version = 4; ALTER TABLE MaintenanceTable RENAME TO OldMaintenance; CREATE TABLE MaintenanceTable (MaintenanceId INTEGER PRIMARY KEY, CreationDate TEXT);", connection).ExecuteNonQuery();
            }

            Assert.IsFalse(DatabaseHelper.IsDescriptionColumnPresent(library));
            Assert.IsTrue(DatabaseHelper.AddMissingColumnsIfNotPresent(library));
            Assert.IsTrue(DatabaseHelper.IsDescriptionColumnPresent(library) && DatabaseHelper.IsNumberOfCompoundsModifiedColumnPresent(library));

            Assert.IsFalse(DatabaseHelper.ConvertLibrary(library, out bool converted, out _, true));
            Assert.IsFalse(converted);
            Assert.IsTrue(DatabaseHelper.ConvertLibrary(library, out converted, out bool success));
            Assert.IsTrue(converted && success);
            Assert.AreEqual(3, new LibrarySearchDB(library).GetCompoundCount(library));
        }

        [TestMethod]
        public void ExportedMspImportsAgainAndCsvHoldsTopPeaks()
        {
            // Urea has no IonMode: it is exported with an empty one, which imports again.
            string library = MakeLibrary("export", Msp + "NAME: Urea\nFORMULA: CH4N2O\nNum Peaks: 1\n61.0396 100\n\n");
            LibrarySearchDB db = new LibrarySearchDB(library);
            ObservableCollection<HmaDatabaseRecord> records = new ObservableCollection<HmaDatabaseRecord>(db.GetAllRecords(library, 10, 0));
            // The screen exports the ticked records and spectra.
            foreach (HmaDatabaseRecord record in records)
            {
                record.IsSelected = true;
                record.SpectrumData[0].IsSelected = true;
            }
            string mspFile = Path.Combine(folder, "exported.msp");
            Assert.IsTrue(new ImportExport().ExportNistMspFile(records, mspFile));

            string copy = Path.Combine(folder, "copy.db");
            int existing = 0;
            Assert.IsTrue(new ImportExport().ImportFile(new LibrarySearchDB(copy), mspFile, ref existing));
            CollectionAssert.AreEquivalent(records.Select(r => r.Compound).ToList(), new LibrarySearchDB(copy).GetAllRecords(copy, 10, 0).Select(r => r.Compound).ToList());

            string csvFile = Path.Combine(folder, "exported.csv");
            var table = DatabaseHelper.CreateDataTableToGenerateCSV(2);
            DatabaseHelper.FillDataForCSVExport(table, records.Where(r => r.Compound == "Caffeine").ToList(), new ExportCSVDialogViewModel { NumberOfPeaks = 2 });
            table.ToCSV(csvFile);
            string[] lines = File.ReadAllLines(csvFile);
            Assert.AreEqual(2, lines.Length);
            StringAssert.EndsWith(lines[1], ",138.0662,100,110.0713,40");
        }

        [TestMethod]
        public void PsiExportImportsAgain()
        {
            string library = MakeLibrary("psi");
            ObservableCollection<HmaDatabaseRecord> records = new ObservableCollection<HmaDatabaseRecord>(new LibrarySearchDB(library).GetAllRecords(library, 10, 0));
            foreach (HmaDatabaseRecord record in records)
            {
                record.IsSelected = true;
                record.SpectrumData[0].IsSelected = true;
            }
            HmaDatabaseRecord exported = records.Single(r => r.Compound == "Caffeine");
            exported.SmilesDescription = "Cn1cnc2c1c(=O)n(C)c(=O)n2C";
            exported.SpectrumData[0].CollisionEnergy = "35";
            string psiFile = Path.Combine(folder, "exported.psislf");
            Assert.IsTrue(new ImportExport().ExportFile(records, psiFile));

            string copy = Path.Combine(folder, "psicopy.db");
            int existing = 0;
            Assert.IsTrue(new ImportExport().ImportFile(new LibrarySearchDB(copy), psiFile, ref existing));
            HmaDatabaseRecord caffeine = new LibrarySearchDB(copy).GetAllRecords(copy, 10, 0).Single(r => r.Compound == "Caffeine");
            Assert.AreEqual("C8H10N4O2", caffeine.Formula);
            CollectionAssert.AreEqual(new[] { 110.0713, 138.0662, 195.0877 }, caffeine.SpectrumData[0].blobMass);
            Assert.AreEqual("Cn1cnc2c1c(=O)n(C)c(=O)n2C", caffeine.SmilesDescription);
            Assert.AreEqual("35", caffeine.SpectrumData[0].CollisionEnergy);
            StringAssert.Contains(File.ReadAllText(psiFile), "MS:1000129|Negative scan");
            Assert.AreEqual("-", new LibrarySearchDB(copy).GetAllRecords(copy, 10, 0).Single(r => r.Compound == "Glucose").SpectrumData[0].Polarity);
        }

        [TestMethod]
        public void MergeCopiesBothLibraries()
        {
            string first = MakeLibrary("first");
            string second = MakeLibrary("second", "NAME: Urea\nFORMULA: CH4N2O\nNum Peaks: 1\n61.0396 100\n\n");
            string merged = Path.Combine(folder, "merged.db");
            new LibrarySearchDB(merged);

            Assert.AreEqual(string.Empty, new LibrarySearchDB().MergeDataBases(first, second, merged));
            Assert.AreEqual(4, new LibrarySearchDB(merged).GetCompoundCount(merged));
        }

        [TestMethod]
        public void DeleteCompoundAndSpectrum()
        {
            string library = MakeLibrary("delete");
            LibrarySearchDB db = new LibrarySearchDB(library);
            List<HmaDatabaseRecord> records = db.GetAllRecords(library, 10, 0);

            // The screen deletes the ticked records.
            HmaDatabaseRecord glucose = records.Single(r => r.Compound == "Glucose");
            glucose.IsSelected = true;
            Assert.IsTrue(db.DeleteSelectedRecords(new[] { glucose }));
            Assert.AreEqual(2, db.GetCompoundCount(library));
            Assert.IsTrue(db.SpectrumListForDeletion(new[] { records.First(r => r.Compound == "Caffeine").SpectrumData[0].SpectrumID }));
            Assert.AreEqual(1, db.GetSpectraCount(library));
        }

        [TestMethod]
        public void NewAndCopiedCompoundWithStructure()
        {
            string library = MakeLibrary("edit");
            LibrarySearchDB db = new LibrarySearchDB(library);
            int caffeineId = db.GetAllRecords(library, 10, 0).Single(r => r.Compound == "Caffeine").CompoundId;

            Assert.IsTrue(db.AddBlankRecord(string.Empty, -1, library, out int blank));
            Assert.IsTrue(db.CreateCopyOfRecord(caffeineId, library));
            Assert.IsTrue(db.SaveStructureToDatabase("caffeine\n\n  0  0\nM  END", caffeineId));

            List<HmaDatabaseRecord> records = db.GetAllRecords(library, 10, 0);
            Assert.AreEqual(5, records.Count);
            Assert.IsTrue(records.Any(r => r.Compound == "Caffeine" + BrimerelValvovia.UIComponents.Properties.Resources.CopyConcat_String && r.Formula == "C8H10N4O2"));
            Assert.AreEqual("caffeine\n\n  0  0\nM  END", db.GetCompoundForCompoundId(caffeineId).Structure);
        }

        [TestMethod]
        public void SpectrumFromRawFileFillsTheBlankCompound()
        {
            string raw = Path.Combine(folder, "run.raw");
            File.WriteAllText(raw, "Instrument Orbitrap\nScan 1\nRT 2.5\nFilter FTMS + c ESI d Full ms2 195.09@hcd35.00 [50.00-300.00]\n110.0713 4000\n138.0662 10000\n195.0877 2000\n");
            BrimerelValvovia.SharedServices.Services.RawDataService rawData = new BrimerelValvovia.SharedServices.Services.RawDataService();
            Assert.IsTrue(rawData.OpenFile(raw));
            BrimerelValvovia.CommonCore.Data.Business.Scan scan = rawData.GetScanAtScanNumber(1);
            string library = MakeLibrary("spectrum");
            LibrarySearchDB db = new LibrarySearchDB(library);
            Assert.IsTrue(db.AddBlankRecord(string.Empty, -1, library, out _));
            HmaDatabaseRecord blank = db.GetAllRecords(library, 10, 0).Single(r => r.Compound == BrimerelValvovia.UIComponents.Properties.Resources.DefaultCompoundName);

            db.IntensityThreshold = db.GetRenriNorIntensityThreshold(scan, rawData.Accuracy.ToArray());
            Assert.IsTrue(db.AddThresholdedSpectra(raw, 2.5, blank, library, rawData, scan, out _, false, true));

            HmaSpectrumData spectrum = db.GetCompoundForCompoundId(blank.CompoundId).SpectrumData.Single();
            Assert.AreEqual(195.09, spectrum.Precusormass, 0.01);
            Assert.AreEqual("35.00", spectrum.CollisionEnergy);
            Assert.AreEqual(BrimerelValvovia.UIComponents.Properties.Resources.ThresholdedType, spectrum.CurationType);
            CollectionAssert.AreEqual(new[] { 110.0713, 138.0662, 195.0877 }, spectrum.blobMass);
        }

        [TestMethod]
        public void DuplicateCompoundsMatchOnTheChosenFields()
        {
            string library = MakeLibrary("duplicates", Msp + "NAME: Caffeine\nFORMULA: C8H10N4O2\nNum Peaks: 1\n138.0662 100\n\nNAME: Caffeine\nFORMULA: C8H9N4O2\nNum Peaks: 1\n138.0662 100\n\n");
            List<HmaDatabaseRecord> records = new LibrarySearchDB(library).GetAllRecords(library, 10, 0);
            DuplicateCompounds criteria = new DuplicateCompounds();
            criteria.GetDefaultMapOptionsValues();

            Assert.AreEqual(4, records.Distinct(new RemoveDuplicateRecordsComparer(criteria)).Count());
            criteria.Formula = false;
            criteria.Count = 1;
            Assert.AreEqual(3, records.Distinct(new RemoveDuplicateRecordsComparer(criteria)).Count());

            // Records without a class are no duplicates when the class is the only criterion.
            DuplicateCompounds byClass = new DuplicateCompounds { CompoundClass = true, Count = 1 };
            List<HmaDatabaseRecord> unclassified = new List<HmaDatabaseRecord>
            {
                new HmaDatabaseRecord { Compound = "Caffeine" },
                new HmaDatabaseRecord { Compound = "Glucose" },
                new HmaDatabaseRecord { Compound = "Theobromine", CompoundClass = "Alkaloid" },
                new HmaDatabaseRecord { Compound = "Theophylline", CompoundClass = "Purine;Alkaloid" },
            };
            Assert.AreEqual(3, unclassified.Distinct(new RemoveDuplicateRecordsComparer(byClass)).Count());
        }

        [TestMethod]
        public void MaintenanceHistoryIsReadBack()
        {
            string library = MakeLibrary("history");
            LibrarySearchDB db = new LibrarySearchDB(library);
            Assert.IsTrue(db.GetSpectralLibrary().AddMaintainanceEntry(new HmaDataBaseMaintenanceRecord { Description = BrimerelValvovia.UIComponents.Constants.ApplicationConstants.DuplicateCompoundEntriesRemoved, Date = "2026 12 13", NoofCompoundsModified = 2 }));

            HmaDataBaseMaintenanceRecord entry = db.FetchAllMaintenanceEntriesFromDatabase(library).Single();
            Assert.AreEqual(2, entry.NoofCompoundsModified);
            Assert.AreEqual(BrimerelValvovia.UIComponents.Constants.ApplicationConstants.DuplicateCompoundEntriesRemoved, entry.Description);
        }

        [TestMethod]
        public void LockedLibraryOpensOnlyWithItsPassword()
        {
            string library = MakeLibrary("locked");
            string userAccess = DatabaseSecurity.Encrypt("secret1", "<encryption-key>");
            new LibrarySearchDB(library).GetSpectralLibrary().SetUserAccess(userAccess, true, false);

            LibrarySearchDB opened = new LibrarySearchDB(library);
            DatabaseSecurity.SetValues(library, LibrarySearchDB.Version, opened.UserAccess, opened.ReadOnly);
            Assert.IsTrue(DatabaseSecurity.IsDBLocked);
            Assert.IsTrue(DatabaseSecurity.ReadOnly);
            Assert.AreEqual("secret1", DatabaseSecurity.Decrypt(DatabaseSecurity.Password, "<encryption-key>"));
        }

        [TestMethod]
        public void SavedSearchOptionsAreRestored()
        {
            DefaultSearchParameters saved = new DefaultSearchParameters();
            saved.GetDefaultValues();
            saved.SelectedFiles.Add(Path.Combine(folder, "a.db"));
            saved.SelectedCompoundClasses.Add("Alkaloid");
            saved.SearchAlgorithm = SearchAlgorithm.Nist;
            string file = Path.Combine(folder, Path.GetFileName(saved.GetSearchOptionsFilePath()));
            XmlSerializer serializer = new XmlSerializer(typeof(DefaultSearchParameters));
            using (Stream stream = File.Create(file))
            {
                serializer.Serialize(stream, saved);
            }

            DefaultSearchParameters restored;
            using (Stream stream = File.OpenRead(file))
            {
                restored = (DefaultSearchParameters)serializer.Deserialize(stream);
            }
            Assert.AreEqual(SearchAlgorithm.Nist, restored.SearchAlgorithm);
            CollectionAssert.AreEqual(saved.SelectedFiles, restored.SelectedFiles);
            CollectionAssert.AreEqual(saved.SelectedCompoundClasses, restored.SelectedCompoundClasses);
            Assert.AreEqual(saved.PrecursorToleranceUnit, restored.PrecursorToleranceUnit);
        }

        [TestMethod]
        public void CompoundListIsSavedAndLoaded()
        {
            ObservableCollection<CompoundInfo> list = new ObservableCollection<CompoundInfo>
            {
                new CompoundInfo { Compound = "Caffeine", Formula = "C8H10N4O2", RtRange = "5.1-5.3", RawFile = Path.Combine(folder, "a.raw") }
            };
            string file = Path.Combine(folder, "list.xml");
            using (Stream stream = File.Create(file))
            {
                new XmlSerializer(typeof(ObservableCollection<CompoundInfo>)).Serialize(stream, list);
            }

            CompoundInfo loaded = new ImportExport().ImportCompoundDatabase(file).Single();
            Assert.AreEqual("Caffeine", loaded.Compound);
            Assert.AreEqual("5.1-5.3", loaded.RtRange);
        }

        [TestMethod]
        public void CompoundListFromSequenceTakesTheMappedUserTexts()
        {
            string sequence = Path.Combine(folder, "list.sld");
            using (var writer = BrimerelValvovia.CommonCore.Data.Business.SequenceFileWriterFactory.CreateSequenceFileWriter(sequence, false))
            {
                writer.Info.UserLabel[1] = "RT Range";
                writer.Samples.Add(new BrimerelValvovia.CommonCore.Data.Business.SampleInformation { RawFileName = "run1", Path = "C:\\data", SampleId = "C8H10N4O2", SampleName = "Caffeine", SampleWeight = 195.0877, UserText = new[] { "", "5.1-5.3", "", "", "" } });
                writer.Save();
            }
            var map = new Dictionary<string, BrimerelValvovia.ElementalComposition.Enumerations.CompoundList>
            {
                { "User Text 2", BrimerelValvovia.ElementalComposition.Enumerations.CompoundList.RTRange }
            };

            CompoundInfo compound = new ImportExport().ImportXcalsldToCompoundDatabase(sequence, map).Single();
            Assert.AreEqual("Caffeine", compound.Compound);
            Assert.AreEqual("C8H10N4O2", compound.Formula);
            Assert.AreEqual("C:\\data\\run1.raw", compound.RawFile);
            Assert.AreEqual("5.1-5.3", compound.RtRange);
            Assert.AreEqual("Caffeine", new ImportExport().ImportXcalsldToCompoundDatabase(sequence).Single().Compound, "imported without a map");
        }
    }
}

using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BrimerelValvovia.LibrarySearch;
using BrimerelValvovia.LibrarySearch.SearchAlgorithms;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using static LibraryManager.Tests.Store.SpectralLibraryTests;

namespace LibraryManager.Tests.Store
{
    [TestClass]
    public class DatabaseUpdateTests
    {
        private static string Library(params HmaDatabaseRecord[] records)
        {
            var path = NewFile();
            new SpectralLibrary(path).AddEntriesToLibrary(records.ToList());
            return path;
        }

        private static List<HmaSpectrumData> Run(string path, params string[] args)
        {
            Assembly.Load("BrimerelValvovia.DatabaseUpdate").EntryPoint.Invoke(null, new object[] { args });
            var library = new SpectralLibrary(path);
            library.ReadAllEntriesInDatabase();
            return library.GetMatches().Select(r => r.SpectrumData.Single()).ToList();
        }

        [TestMethod]
        public void SceKeepsFirstCollisionEnergy()
        {
            var first = Spectrum("+", new[] { 100.0 }, new[] { 1.0 });
            first.CollisionEnergy = "35,45,55";
            var second = Spectrum("+", new[] { 100.0 }, new[] { 1.0 });
            second.CollisionEnergy = "20";
            var path = Library(Record("<P>A</P>", "C", first), Record("<P>B</P>", "C", second));

            var spectra = Run(path, "-sce", path);

            CollectionAssert.AreEqual(new[] { "35", "20" }, spectra.Select(s => s.CollisionEnergy).ToArray());
            CollectionAssert.AreEqual(new[] { 100.0 }, spectra[0].blobMass);
        }

        [TestMethod]
        public void ScanInfoFillsEmptyFieldsFromScanFilter()
        {
            var empty = Spectrum(string.Empty, new[] { 100.0 }, new[] { 1.0 });
            empty.CollisionEnergy = string.Empty;
            empty.ScanFilter = "FTMS + c ESI d Full ms2 445.12@hcd35.00 [100.00-500.00]";
            var filled = Spectrum("-", new[] { 100.0 }, new[] { 1.0 });
            filled.CollisionEnergy = "20";
            filled.MassAnalyzer = "ITMS";
            filled.ScanFilter = empty.ScanFilter;
            var path = Library(Record("<P>A</P>", "C", empty), Record("<P>B</P>", "C", filled));

            var spectra = Run(path, "-scaninfo", path);

            var s = spectra[0];
            CollectionAssert.AreEqual(new[] { "35", "+", "HCD", "ESI", "FTMS" }, new[] { s.CollisionEnergy, s.Polarity, s.FragmentationMode, s.IonizationMode, s.MassAnalyzer });
            CollectionAssert.AreEqual(new[] { "20", "-", "ITMS" }, new[] { spectra[1].CollisionEnergy, spectra[1].Polarity, spectra[1].MassAnalyzer });
        }

        [TestMethod]
        public void RtSetsRetentionTimesFromCsvAndResetZeroesThem()
        {
            var positive = Spectrum("+", new[] { 100.0 }, new[] { 1.0 });
            var negative = Spectrum("-", new[] { 100.0 }, new[] { 1.0 });
            var byName = Record("<P>Acid, 2-hydroxy</P>", "C", positive);
            var bySynonym = Record("<P>B</P>", "C", negative);
            bySynonym.Synonyms = "<P>Bee</P>";
            var byEntry = Record("<P>C</P>", "C", Spectrum("+", new[] { 100.0 }, new[] { 1.0 }));
            var path = Library(byName, bySynonym, byEntry);
            var csv = NewFile(".csv");
            File.WriteAllText(csv, "Name of substance,Entry,mzCloud,RT positive,RT negative\n\"Acid, 2-hydroxy\",,,3.5,\nBee,,,,4.25\nx,3,,7,\n");

            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                CollectionAssert.AreEqual(new[] { 3.5, 4.25, 7 }, Run(path, "-rt", path, csv).Select(s => s.RT).ToArray(), "the CSV's '.' decimals under a ',' culture");
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }


            CollectionAssert.AreEqual(new[] { 0.0, 0, 0 }, Run(path, "-rt", path, csv, "true").Select(s => s.RT).ToArray());
        }
    }
}

using System.IO;
using BrimerelValvovia.CommonCore.Averagine;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LibraryManager.Tests.Algorithms
{
    [TestClass]
    public class AveragineTests
    {
        [TestMethod]
        public void BuildsTableLooksUpDistributionsAndSavesBinaryAndSoap()
        {
            var table = new Averagines();
            table.InitializeTable("test", 2000, 500);
            table.AddAveragineElements();
            Assert.AreEqual(2000.0, table.CreateTable(new AveraginePerformanceOptions()), "every entry keeps its monoisotopic peak");
            // The elements are sorted heaviest first.
            Assert.IsTrue(table.GetElement(table.NumberOfElements - 1) < table.GetElement(0));
            Assert.IsTrue(table.GetElement(0) > table.GetElement(1));

            var lower = table.GetLowerAveragineDistribution(1250);
            var upper = table.GetUpperAveragineDistribution(1250);
            var between = table.GetInterpolatedAveragineDistribution(1250);
            Assert.AreEqual(1000.0, lower.MonoisotopicMass);
            Assert.AreEqual(1500.0, upper.MonoisotopicMass);
            // A peptide below 1800 Da has its monoisotopic peak highest; the M+1 share grows with mass.
            Assert.AreEqual(100.0, lower.GetIntensity(0), 1e-9);
            Assert.IsTrue(lower.GetIntensity(1) < between.GetIntensity(1) && between.GetIntensity(1) < upper.GetIntensity(1));
            Assert.AreEqual(0.55, lower.GetIntensity(1) / 100, 0.03, "M+1 of a 1000 Da peptide");

            var binary = Path.GetTempFileName();
            var soap = Path.GetTempFileName();
            try
            {
                table.SaveTable(binary);
                table.SaveSoapTable(soap);
                foreach (var loaded in new[] { Averagines.CreateObject(binary), Averagines.CreateObjectFromSoap(soap) })
                {
                    Assert.AreEqual("test", loaded.FriendlyName);
                    Assert.AreEqual(between.GetIntensity(1), loaded.GetInterpolatedAveragineDistribution(1250).GetIntensity(1), 1e-12);
                }
            }
            finally
            {
                File.Delete(binary);
                File.Delete(soap);
            }

            var shipped = Averagines.CreateObject();
            Assert.AreEqual(1000.0, shipped.GetLowerAveragineDistribution(1250).MonoisotopicMass, "embedded table");
        }
    }
}

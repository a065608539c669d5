using System.IO;
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.SharedServices.Interfaces;
using BrimerelValvovia.SharedServices.Services;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LibraryManager.Tests.Data
{
    [TestClass]
    public class RawDataServiceTests
    {
        [TestMethod]
        public void ReadsCentroidAndProfileScansFromATextRawFile()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".raw");
            File.WriteAllText(path,
                "# hand-made raw file\nInstrument Test Orbitrap\n" +
                "Scan 1\nRT 0.50\nFilter FTMS + p ESI Full ms [100.00-400.00]\n" +
                "195.080 10\n195.085 80\n195.090 20\n302.140 5\n302.145 50\n302.150 5\n" +
                "Scan 2\nRT 0.75\nFilter FTMS + c ESI d Full ms2 195.09@hcd35.00 [50.00-200.00]\n" +
                "138.0662 4000\n195.0877 12000\n");
            IRawDataService service = new RawDataService();

            Assert.IsTrue(service.OpenFile(path));
            Scan profile = service.GetScanAtScanNumber(1);
            Scan ms2 = service.GetScanAtRetentionTime(0.7);

            CollectionAssert.AreEqual(new[] { 195.085, 302.145 }, profile.PreferredMasses);
            profile.PreferCentroids = false;
            Assert.AreEqual(6, profile.PreferredMasses.Length);
            Assert.AreEqual(2, ms2.ScanStatistics.ScanNumber);
            CollectionAssert.AreEqual(new[] { 4000.0, 12000.0 }, ms2.PreferredIntensities);
            ms2.PreferredIntensities[0] = 0;
            Assert.AreEqual(0.0, ms2.CentroidScan.Intensities[0], "preferred arrays are the scan's own");
            Assert.AreEqual(4000.0, service.GetScanAtScanNumber(2).PreferredIntensities[0], "the file's scan is not changed");
            Assert.AreEqual(195.09, service.GetPrecursorMass(0.75), 1e-9);
            Assert.AreEqual(2, service.GetScanDefinitionAtScanNumber(2).MsOrder);
            Assert.AreEqual(0.5, service.StartTime, 1e-9);
            Assert.IsFalse(service.OpenFile(path + ".missing"));
            Assert.IsNull(service.GetScanAtScanNumber(1));
        }
    }
}

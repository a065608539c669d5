using BrimerelValvovia.CommonCore.Data.FilterEnums;
using BrimerelValvovia.CommonCore.Data.Interfaces;
using BrimerelValvovia.CommonCore.RawFileReader;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LibraryManager.Tests.Data
{
    [TestClass]
    public class ScanFilterTests
    {
        [TestMethod]
        public void ParsesFilterTextThroughTheRawFileAs015DoesWithoutAFile()
        {
            IRawDataExtended rawFile = RawFileReaderAdapter.FileFactory("a.raw");
            IScanFilter filter = rawFile.GetFilterFromString("FTMS - p NSI d Full ms3 445.12@cid35.00 300.10@hcd27.50 [100.00-500.00, 600.00-700.00]");
            IScanFilter ms1 = rawFile.GetFilterFromString("ITMS + c ESI Full ms [50.00-2000.00]");

            Assert.IsTrue(rawFile.IsError);
            Assert.AreEqual(MassAnalyzerType.MassAnalyzerFTMS, filter.MassAnalyzer);
            Assert.AreEqual(PolarityType.Negative, filter.Polarity);
            Assert.AreEqual(ScanDataType.Profile, filter.ScanData);
            Assert.AreEqual(IonizationModeType.NanoSpray, filter.IonizationMode);
            Assert.AreEqual(3, filter.MSOrder);
            Assert.AreEqual(445.12, filter.GetReaction(0).PrecursorMass, 1e-9);
            Assert.AreEqual(ActivationType.CollisionInducedDissociation, filter.GetReaction(0).ActivationType);
            Assert.AreEqual(300.10, filter.GetReaction(1).PrecursorMass, 1e-9);
            Assert.AreEqual(ActivationType.HigherEnergyCollisionalDissociation, filter.GetReaction(1).ActivationType);
            Assert.AreEqual("28", filter.GetReaction(1).CollisionEnergy.ToString("F0"));
            Assert.AreEqual(2, filter.MassRangeCount);

            Assert.AreEqual(MassAnalyzerType.MassAnalyzerITMS, ms1.MassAnalyzer);
            Assert.AreEqual("Positive", ms1.Polarity.ToString());
            Assert.AreEqual(1, ms1.MSOrder);
            Assert.AreEqual(0.0, ms1.GetReaction(0).CollisionEnergy, "an MS1 filter has no reaction; 015 still asks for reaction 0");
        }
    }
}

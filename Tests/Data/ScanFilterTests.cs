using BrimerelValvovia.CommonCore.Data.Business;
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
        public void ParsesFilterTextIntoItsParts()
        {
            const string Text = "FTMS - p NSI d Full ms3 445.12@cid35.00 300.10@hcd27.50 [100.00-500.00, 600.00-700.00]";
            // 015 turns stored filter texts into filters through a raw file that need not exist.
            IRawDataExtended rawFile = RawFileReaderAdapter.FileFactory("a.raw");
            IScanFilter filter = rawFile.GetFilterFromString(Text);
            IScanFilter ms1 = rawFile.GetFilterFromString("ITMS + c ESI Full ms [50.00-2000.00]");
            // 018 and 023 read the same text as a scan definition.
            ScanDefinition definition = ScanDefinition.FromString(Text);

            Assert.IsTrue(rawFile.IsError);
            Assert.AreEqual(MassAnalyzerType.MassAnalyzerFTMS, filter.MassAnalyzer);
            Assert.AreEqual(PolarityType.Negative, filter.Polarity);
            Assert.AreEqual(IonizationModeType.NanoSpray, filter.IonizationMode);
            Assert.AreEqual(445.12, filter.GetReaction(0).PrecursorMass, 1e-9);
            Assert.AreEqual(ActivationType.CollisionInducedDissociation, filter.GetReaction(0).ActivationType);
            Assert.AreEqual(300.10, filter.GetReaction(1).PrecursorMass, 1e-9);
            Assert.AreEqual(ActivationType.HigherEnergyCollisionalDissociation, filter.GetReaction(1).ActivationType);
            Assert.AreEqual("28", filter.GetReaction(1).CollisionEnergy.ToString("F0"));
            Assert.AreEqual(ScanDataType.Profile, definition.ScanData);
            Assert.AreEqual(3, definition.MsOrder);
            Assert.AreEqual(Polarity.Negative, definition.Polarity);
            Assert.AreEqual(2, definition.Ranges.Length);
            Assert.AreEqual(600.0, definition.Ranges[1].Low, 1e-9);
            Assert.AreEqual(700.0, definition.Ranges[1].High, 1e-9);

            Assert.AreEqual(MassAnalyzerType.MassAnalyzerITMS, ms1.MassAnalyzer);
            Assert.AreEqual("Positive", ms1.Polarity.ToString());
            Assert.AreEqual(0.0, ms1.GetReaction(0).CollisionEnergy, "an MS1 filter has no reaction; 015 still asks for reaction 0");
        }
    }
}

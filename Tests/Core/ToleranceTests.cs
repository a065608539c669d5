using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RenriNor.MassFrontier.Tolerance;

namespace LibraryManager.Tests.Core
{
    [TestClass]
    public class ToleranceTests
    {
        [TestMethod]
        public void TolerancesConvertCompareAndFormat()
        {
            Assert.AreEqual(0.005, MSTolerance.GetAccuracy(500, 10, AccuracyUnit.PPM), 1e-7);
            Assert.AreEqual(10.0, MSTolerance.GetRelativeAccuracy(500, 0.005, AccuracyUnit.PPM), 1e-3);
            Assert.AreEqual(0.002, MSTolerance.GetAccuracy(500, 2, AccuracyUnit.MMU), 1e-7);
            Assert.AreEqual(5, MSTolerance.GetPrecision(500, 0.005, AccuracyUnit.AMU));
            Assert.IsTrue(MSTolerance.CompareMM(100.05, 0.1, 100.0, 0.01));
            Assert.IsFalse(MSTolerance.CompareMM(100.2, 0.1, 100.0, 0.01));
            Assert.AreEqual(10.0.ToString("N1") + " ppm", MSTolerance.AccuracyToStringWithUnit(0.005, 500, AccuracyUnit.PPM));
            Assert.AreEqual(3.0.ToString("N1") + " mmu", MSTolerance.AccuracyToStringWithUnit(0.003, 500, AccuracyUnit.MMU));

            var setting = new MSToleranceSetting();
            Assert.AreEqual("500.12346", setting.MassToString(500.123456));
            setting.DigitsAuto = false;
            Assert.AreEqual("500.12", setting.MassToString(500.123456));

            setting.AccuracyUnit = AccuracyUnit.MMU;
            setting.Accuracy = 5;
            var stream = new MemoryStream();
            setting.SaveToStream(new BinaryWriter(stream));
            stream.Position = 0;
            var loaded = new MSToleranceSetting();
            loaded.LoadFromStream(new BinaryReader(stream));
            Assert.AreEqual(AccuracyUnit.MMU, loaded.AccuracyUnit);
            Assert.AreEqual(5.0, loaded.Accuracy);
            Assert.IsFalse(loaded.DigitsAuto);
            Assert.AreEqual(stream.Length, stream.Position);
        }

        [TestMethod]
        public void OldToleranceRecordsConvertToAndFromSettings()
        {
            var setting = new MSToleranceSetting { AccuracyUnit = AccuracyUnit.PPM, Accuracy = 10 };
            var old = new AccurateMass50().MSTolerancesToTAccurateMass50(setting);
            Assert.AreEqual(ResolutionType50.MassResolution, old.Resolution);
            Assert.AreEqual(AccuracyUnit50.PPM, old.ResolutionUnit);
            Assert.AreEqual(20.0, old.PPMResolution);
            Assert.AreEqual(AccuracyUnit50.DIG, old.Precision);
            Assert.AreEqual(0.005, old.GetAccuMassValue50(500), 1e-12);
            Assert.AreEqual(10.0, old.AccurateMass50ToMSTolerances().Accuracy);
            setting = new MSToleranceSetting { AccuracyUnit = AccuracyUnit.MMU, Accuracy = 5 };
            Assert.AreEqual(5.0, new AccurateMass50().MSTolerancesToTAccurateMass50(setting).AccurateMass50ToMSTolerances().Accuracy);

            old = new AccurateMass50 { Resolution = ResolutionType50.ResolvingPower, ResPower = 5000, Precision = AccuracyUnit50.PPM };
            var back = old.AccurateMass50ToMSTolerances();
            Assert.AreEqual(AccuracyUnit.ResPower, back.AccuracyUnit);
            Assert.AreEqual(10000.0, back.Accuracy);
            Assert.IsTrue(back.MinIsotopicPeakHeightMeasured);
        }
    }
}

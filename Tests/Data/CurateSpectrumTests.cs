using System.Collections.Generic;
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.ElementalComposition;
using BrimerelValvovia.ElementalComposition.Interfaces;
using BrimerelValvovia.SpectralCuration;
using BrimerelValvovia.SpectralCuration.Interface;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LibraryManager.Tests.Data
{
    [TestClass]
    public class CurateSpectrumTests
    {
        [TestMethod]
        public void RemovesNoiseAndRecalibratesAgainstTheFormula()
        {
            // Caffeine [M+H]+ (C8H11N4O2+, 195.0877) measured 2 mDa high, with two noise peaks.
            var scan = new Scan
            {
                PreferCentroids = true,
                CentroidScan = new CentroidStream
                {
                    Masses = new[] { 120.0500, 195.0897, 260.1000 },
                    Intensities = new[] { 40.0, 10000.0, 60.0 },
                    Noises = new double[3],
                    Resolutions = new[] { 70000.0, 70000.0, 70000.0 },
                    Length = 3
                }
            };
            ICurateSpectrum curate = new CurateSpectrum();

            curate.RemoveNoisePeaks(scan, 100);
            var elements = curate.GetElementsFromFormula("C8H10 N4O2", "H"); // the parser accepts spaces
            var segments = new List<ISpectrumData> { new SpectrumData { Peaks = new[] { new PeakData { LabelPeak = 195.0897, Intensity = 10000 } } } };
            var parameters = new ElementalCompDataManager().CreateDefaultElementalCompositionParams();
            curate.CalculateElementalComposition(parameters, parameters, scan, elements, segments);
            var targets = new List<double>();
            var observed = new List<double>();
            curate.GetLockMasses(segments, targets, observed);
            curate.CalibrateSpectrum(scan, observed, targets);

            CollectionAssert.AreEqual(new[] { 0.0, 10000.0, 0.0 }, scan.CentroidScan.Intensities);
            Assert.AreEqual("C8H11N4O2", segments[0].Peaks[0].ElementalResults[0].Formula);
            Assert.AreEqual(195.0877, scan.CentroidScan.Masses[1], 0.0002);
            Assert.AreEqual(260.0980, scan.CentroidScan.Masses[2], 0.0002, "masses above the lock mass shift by its offset");

            var lockMassLowest = new Scan { PreferCentroids = true, CentroidScan = new CentroidStream { Masses = new[] { 195.0897, 260.1000 }, Intensities = new[] { 10000.0, 60.0 }, Noises = new double[2], Resolutions = new double[2], Length = 2 } };
            curate.CalibrateSpectrum(lockMassLowest, observed, targets);
            Assert.AreEqual(195.0877, lockMassLowest.CentroidScan.Masses[0], 0.0002, "a lock mass that is the lowest peak");
        }
    }
}

using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.CorrelationAlgorithm;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LibraryManager.Tests.Data
{
    [TestClass]
    public class CorrelationScoreTests
    {
        private static Scan Centroids(double[] masses, double[] intensities)
        {
            return new Scan
            {
                PreferCentroids = true,
                CentroidScan = new CentroidStream { Masses = masses, Intensities = intensities, Length = masses.Length }
            };
        }

        [TestMethod]
        public void ScoresOnePointPerPairedPeakFoundInTheTopMasses()
        {
            var masses = new[] { 150.0550, 220.1001, 301.1414 };
            var query = Centroids(masses, new[] { 100.0, 40.0, 70.0 });
            var sameLibrary = Centroids((double[])masses.Clone(), new[] { 100.0, 40.0, 70.0 });
            // 220.1001 is moved by 0.01, far outside 5 ppm, so only two peaks pair.
            var shiftedLibrary = Centroids(new[] { 150.0550, 220.1101, 301.1414 }, new[] { 100.0, 40.0, 70.0 });
            var matches = new bool[3];

            var algorithm = new CorrelationScoreAlgorithm();
            double same = algorithm.CalculateScore(query, sameLibrary, masses, matches, true);
            double shifted = algorithm.CalculateScore(query, shiftedLibrary, masses, new bool[3], true);
            double profile = algorithm.CalculateScore(query, new Scan { CentroidScan = sameLibrary.CentroidScan }, masses, new bool[3], true);

            Assert.AreEqual(3.0, same, 1e-9);
            CollectionAssert.AreEqual(new[] { true, true, true }, matches);
            Assert.AreEqual(2.0, shifted, 1e-9);
            Assert.AreEqual(0.0, profile, "pairs are formed only when both scans prefer centroids");
        }
    }
}

using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.RenriNorAlgorithm;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LibraryManager.Tests.Algorithms
{
    [TestClass]
    public class RenriNorScoreTests
    {
        private static Scan Centroids(double[] masses, double[] intensities)
        {
            return new Scan
            {
                PreferCentroids = true,
                CentroidScan = new CentroidStream
                {
                    Masses = masses,
                    Intensities = intensities,
                    Noises = new double[masses.Length],
                    Resolutions = new double[masses.Length],
                    Length = masses.Length
                }
            };
        }

        // The similarity scorers of 007 read a hidden embedded table; the run stops there with a
        // TypeInitializationException of EmbeddedData.EmbeddedResourceReader.
        [TestMethod]
        [TestCategory("HiddenTable")]
        public void ScoresOneSpectrumAgainstAnother()
        {
            var masses = new[] { 77.0386, 105.0335, 122.0600, 150.0550, 182.0812 };
            var intensities = new[] { 20.0, 100.0, 35.0, 60.0, 15.0 };
            var accuracies = new[] { 0.002, 0.002, 0.002, 0.002, 0.002 };
            var algorithm = new RenriNorScoreAlgorithm();
            algorithm.SetInputSpectrum(Centroids(masses, intensities), accuracies);

            var same = algorithm.CalculateScore(Centroids((double[])masses.Clone(), (double[])intensities.Clone()), accuracies);
            var other = algorithm.CalculateScore(Centroids(new[] { 79.0540, 107.0491, 122.0600, 151.0390, 183.0440 }, new[] { 100.0, 20.0, 35.0, 10.0, 60.0 }), accuracies);

            Assert.AreEqual(100.0, same.HighResScore, 0.5);
            Assert.AreEqual(100.0, same.OptDpScore, 0.5);
            Assert.AreEqual(100.0, same.NistScore, 0.5);
            Assert.IsTrue(other.HighResScore < 50 && other.OptDpScore < 50 && other.NistScore < 50, $"{other.HighResScore} {other.OptDpScore} {other.NistScore}");
        }
    }
}

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.ElementalComposition;
using BrimerelValvovia.ElementalComposition.Interfaces;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LibraryManager.Tests.Algorithms
{
    [TestClass]
    public class ElementalCompositionTests
    {
        [TestMethod]
        public void FindsCompositionWithinToleranceAndLabelsThePeak()
        {
            // Protonated caffeine, C8H11N4O2+, with its M+1 and M+2 peaks, and an unrelated peak.
            var scan = new Scan
            {
                PreferCentroids = true,
                CentroidScan = new CentroidStream
                {
                    Masses = new[] { 150.0200, 195.0877, 196.0908, 197.0918 },
                    Intensities = new[] { 30.0, 100.0, 10.4, 1.0 },
                    Noises = new double[4],
                    Resolutions = new double[4],
                    Length = 4
                }
            };
            var peak = new PeakData { LabelPeak = 195.0877, Intensity = 100 };
            var segments = new List<ISpectrumData> { new SpectrumData { Peaks = new[] { peak } } };
            var elements = new ObservableCollection<ElementData>
            {
                new ElementData { Sign = "C", Mass = 12.0, NominalMass = 12, MaxQuantity = 20 },
                new ElementData { Sign = "H", Mass = 1.007825037, NominalMass = 1, MaxQuantity = 40 },
                new ElementData { Sign = "N", Mass = 14.003074008, NominalMass = 14, MaxQuantity = 10 },
                new ElementData { Sign = "O", Mass = 15.99491464, NominalMass = 16, MaxQuantity = 10 }
            };
            var defaults = new ElementalCompDataManager().CreateDefaultElementalCompositionParams(); // 20 ppm, charge 1

            new ElementalCalculator().CalculateElementalComposition(new ElementalCompositionParams(), defaults, scan, elements, segments);

            var best = peak.ElementalResults.Single();
            Assert.AreEqual("C8H11N4O2", best.Formula);
            Assert.AreEqual(195.08765, best.TheroticalMass, 1e-4);
            Assert.AreEqual(5.5, best.RDB, 1e-9, "even-electron ion of RDB 6 caffeine");
            Assert.AreEqual(0.3, best.DeltaPPM, 0.2);

            var builder = new WpfPeakLabelBuilder { Mass = true, RdbEquivalents = true, DeltaMass = true };
            builder.AddStates(0, 1, 60000, 0, 0, 0, 0.002, peak.LabelPeak, peak.LabelPeak, peak.Intensity, 1);
            builder.AddFormulaLabels(0, new List<ElementalCompositionDetails>
            {
                new ElementalCompositionDetails { Composition = best.Formula, TMass = best.TheroticalMass, RDB = best.RDB, DeltaMass = best.DeltaPPM }
            }, peak.LabelPeak);

            var labels = builder.AddCustomLabels(0, peak.LabelPeak, false).Select(l => l.Text).ToArray();
            CollectionAssert.AreEqual(new[] { "195.09*", "195.08765*", "5.5 RDBE", best.DeltaPPM.ToString("F2") + " ppm" }, labels);
        }
    }
}

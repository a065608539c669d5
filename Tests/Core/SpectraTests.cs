using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RenriNor.Helper;
using RenriNor.MassFrontier.MSSpectra;
using RenriNor.MassFrontier.MSSpectra.Algorithms;
using RenriNor.MassFrontier.MSSpectra.Generic;
using RenriNor.MassFrontier.Tolerance;

namespace LibraryManager.Tests.Core
{
    [TestClass]
    public class SpectraTests
    {
        // Fills a spectrum the way 017 does: grow Count, then write each field by index.
        private static MSSpectrum Spectrum(params double[] massAbund)
        {
            var s = new MSSpectrum();
            s.Count = massAbund.Length / 2;
            for (int i = 0; i < s.Count; i++)
            {
                s.Mass[i] = massAbund[2 * i];
                s.Abund[i] = massAbund[2 * i + 1];
                s.Accuracy[i] = 0.01;
            }
            return s;
        }

        private static string Peaks(IEnumerable<MSPeak> s)
        {
            return string.Join(" ", s.Select(p => p.Mass + "/" + p.Abund));
        }

        [TestMethod]
        public void MassRangeFilterCutsBothSpectraToTheCommonRange()
        {
            var query = Spectrum(100, 50, 150, 100, 170, 30);
            var library = Spectrum(150, 80, 200, 10);
            query.MassRange = new MassRange(90, 180);
            library.MassRange = new MassRange(120, 250);

            MSSpectrum q, l;
            Assert.IsTrue(MassRangeFilter.FilterWithoutEditingOriginal(query, library, out q, out l));
            Assert.AreEqual("150/100 170/30", Peaks(q.OrderBy(p => p.Mass)));
            Assert.AreEqual("150/80", Peaks(l));
            Assert.AreEqual(3, query.Count);

            library.MassRange = new MassRange(300, 400);
            Assert.IsFalse(MassRangeFilter.FilterWithoutEditingOriginal(query, library, out q, out l));
            Assert.AreSame(query, q);
        }

        [TestMethod]
        public void ResonanceFilterFindsRingingPeaksAndClearsTheirNeighbours()
        {
            var s = new MSSpectrum();
            s.Count = 41;
            for (int i = 0; i < 40; i++)
            {
                s.Mass[i] = 500 + i * 0.01;
                s.Abund[i] = 100;
                s.Accuracy[i] = 0.001;
            }
            s.Mass[40] = 300;
            s.Abund[40] = 10;

            List<ExMSPeak> resonances;
            Assert.IsFalse(PeakResonanceFilter.IsSpectrumValid(s, out resonances));
            Assert.AreEqual(26, resonances.Count);
            Assert.IsTrue(PeakResonanceFilter.IsSpectrumValid(Spectrum(100, 10, 200, 20), out resonances));

            PeakResonanceFilter.ClearResonance(s, PeakResonanceFilter.FindResonacePeaks(s, PeakResonanceFilterParameters.Default));
            // The comb edges around the ringing peaks go; the count is restored with empty peaks.
            Assert.AreEqual(41, s.Count);
            Assert.AreEqual(27, s.Count(p => p.Mass > 0));
            Assert.IsFalse(s.Any(p => p.Mass > 499 && p.Mass < 500.065));
            Assert.IsTrue(s.Any(p => p.Mass == 300));
        }

        [TestMethod]
        public void ShortPeaksBelowARelativeThresholdAreRemoved()
        {
            var s = Spectrum(100, 5, 150, 100, 200, 30);
            s.RemoveShortPeaks(0.1);
            Assert.AreEqual("150/100 200/30", Peaks(s));
            s.RemoveShortPeaks(0.5);
            Assert.AreEqual("150/100", Peaks(s));
        }

        [TestMethod]
        public void SpectraAndShortSpectraRoundTripThroughStreams()
        {
            var s = Spectrum(100, 10, 150, 20);
            s.Polarity = Polarity.Negative;
            s.IonActivations.Add(IonActivation.HCD, 35);
            var stream = new MemoryStream();
            s.SaveToStream(new BinaryWriter(stream));
            stream.Position = 0;
            var loaded = new MSSpectrum();
            loaded.LoadFromStream(new BinaryReader(stream));
            Assert.AreEqual("100/10 150/20", Peaks(loaded));
            Assert.AreEqual(Polarity.Negative, loaded.Polarity);
            Assert.AreEqual("HCD 35 NCE", loaded.IonActivations.First().ToString(true, true, true, false));
            Assert.IsFalse(loaded.PeakWasModified());

            var shortSpectrum = new ShortMSSpectrum();
            shortSpectrum.AddPeak(200, 0.01, 0.01, 5, true);
            shortSpectrum.AddPeak(120, 0.01, 0.01, 7, true);
            stream = new MemoryStream();
            shortSpectrum.SaveToStream(new BinaryWriter(stream));
            stream.Position = 0;
            var shortLoaded = new ShortMSSpectrum();
            shortLoaded.LoadFromStream(new BinaryReader(stream));
            Assert.AreEqual("200/5 120/7", Peaks(shortLoaded));

            // A version 3.0.0 record has polarity, precursor flag, energy and postprocessing.
            stream = new MemoryStream();
            var old = new BinaryWriter(stream);
            new CaptionedStreamableVersion(3, 0, 0, "RenriNor Short Spectrum").SaveToStream(old);
            foreach (int field in new[] { 7, 0, 12, 0, (int)Polarity.Negative, 0 }) old.Write(field);
            old.Write(35.0); old.Write(1); old.Write(1); old.Write(0); old.Write(0L);
            stream.Position = 0;
            var fromOld = new ShortMSSpectrum();
            fromOld.LoadFromStream(new BinaryReader(stream));
            Assert.AreEqual(Polarity.Negative, fromOld.Polarity);

            stream.Position = 0;
            stream.WriteByte(9);
            stream.Position = 0;
            Assert.ThrowsException<InvalidOperationException>(() => new ShortMSSpectrum().LoadFromStream(new BinaryReader(stream)));
        }

        [TestMethod]
        public void MspTextAndJcampHeaderAreWrittenAndRead()
        {
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            MSPHeader? header = null;
            Assert.IsTrue(MSPHeader.WriteMSPSpectrum(writer, Spectrum(100, 10, 150, 20), ref header));
            writer.Flush();
            var msp = System.Text.Encoding.UTF8.GetString(stream.ToArray());
            StringAssert.Contains(msp, "Num Peaks: 2");
            StringAssert.Contains(msp, "100.0000 10.0000; 150.0000 20.0000;");

            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                stream = new MemoryStream();
                writer = new StreamWriter(stream);
                Assert.IsTrue(MSPHeader.WriteMSPSpectrum(writer, Spectrum(100, 10), ref header));
                writer.Flush();
                StringAssert.Contains(System.Text.Encoding.UTF8.GetString(stream.ToArray()), "100.0000 10.0000;");
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }

            var file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, "##TITLE=Benzene\n##JCAMP-DX=4.24\n##CAS REGISTRY NO=71-43-2\n##MW=78.11 $$ approx\n##PEAK_TABLE=(XY..XY)\n78,999\n##END=\n");
                var jdx = new JDXHeader();
                Assert.IsTrue(jdx.ReadJCAMPDXHeader(file));
                Assert.AreEqual("Benzene", jdx.Title);
                Assert.AreEqual("4.24", jdx.Version);
                Assert.AreEqual("71-43-2", jdx.CAS);
                Assert.AreEqual(78.11, jdx.MW, 1e-9);
                File.WriteAllText(file, "##TITLE=Benzene\n##PEAK TABLE=(XY..XY)\n78,999\n##END=\n");
                Assert.IsTrue(new JDXHeader().ReadJCAMPDXHeader(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [TestMethod]
        public void ScanFilterTextGivesPolarityAnalyzerScanTypeRangeAndPrecursors()
        {
            const string filter = "FTMS - p NSI d Full ms3 445.12@cid35.00 300.10@hcd27.50 [100.00-500.00]";
            Assert.AreEqual(Polarity.Negative, MSSpectrum.GetPolarity(filter));
            Assert.AreEqual(Analyzer.FT, MSSpectrum.GetAnalyzer(filter));
            Assert.AreEqual(Analyzer.IT, MSSpectrum.GetAnalyzer("ITMS + c ESI Full ms [50.00-2000.00]"));
            Assert.AreEqual(ScanType.Full, MSSpectrum.GetScanType(filter));
            Assert.AreEqual(false, MSSpectrum.IsCentroid(filter));

            MassRange range;
            Assert.IsTrue(MSSpectrum.GetMassRange(filter, out range));
            Assert.AreEqual(100.0, range.Min);
            Assert.AreEqual(500.0, range.Max);

            var precursors = new List<SimplePrecursorInfo>();
            Assert.AreEqual(2, MSSpectrum.GetPrecursors(filter, precursors));
            Assert.AreEqual(445.12, precursors[0].Mass, 1e-9);
            Assert.AreEqual(IonActivation.HCD, precursors[1].IonActivation[0]);
            Assert.AreEqual(27.5, precursors[1].RelEnergy[0], 1e-9);
            Assert.IsTrue(precursors[1].Equals(precursors[1]), "a precursor without absolute energy equals itself");
            var isolated = new FullPrecursorInfo(500, 0.001, 1, 1, IonActivation.CID, 35);
            Assert.IsTrue(FullPrecursorInfo.OverlappingIsolationWidths(isolated, new FullPrecursorInfo(501.5, 0.001, 1, 1, IonActivation.CID, 35)));
            Assert.IsFalse(FullPrecursorInfo.OverlappingIsolationWidths(isolated, new FullPrecursorInfo(503, 0.001, 1, 1, IonActivation.CID, 35)));
            Assert.AreEqual(0, MSSpectrum.GetPrecursors("FTMS + p ESI Full ms2 445.12@xyz35.00 [100.00-500.00]", precursors));
        }

        [TestMethod]
        public void PeaksAreFoundNormalisedMergedAndAligned()
        {
            var s = Spectrum(100, 50, 100.005, 50, 150, 200);
            Assert.AreEqual(2, s.GetIndexForMass(150.005, 0.01));
            Assert.AreEqual(-1, s.GetIndexForMass(175, 0.01));
            Assert.AreEqual(1, s.FindPeak(100.004, 0.002, p => Math.Abs(p.Mass - 100.004)));

            s.Normalize();
            Assert.AreEqual("100/25 100.005/25 150/100", Peaks(s));

            s.MergeSimilarMasses();
            Assert.AreEqual("100.0025/50 150/100", Peaks(s.OrderBy(p => p.Mass)));
            s = Spectrum(100, 10, 100.004, 30);
            s.MergeSimilarMasses(AccuracyUnit.AMU, 0.01, true, false);
            Assert.AreEqual("100.004/40", Peaks(s));

            Assert.AreEqual(1, Spectrum(100, -5, 150, 3, 200, 7).FindMinAbundIndex());
            s = Spectrum(100, 5, 200, 5, 500, 5);
            AccuracyUnit unit;
            double accuracy;
            s.GetCumulativeAccuracy(out unit, out accuracy);
            Assert.AreEqual(AccuracyUnit.PPM, unit);
            Assert.AreEqual(100.0, accuracy, 1e-3, "0.01 at m/z 100 is the worst");
            s.GetCumulativeAccuracy(out unit, out accuracy, false);
            Assert.AreEqual(AccuracyUnit.MMU, unit);
            Assert.AreEqual(10.0, accuracy, 1e-3);
            s.Polarity = Polarity.Positive;
            s.Analyzer = Analyzer.FT;
            Assert.IsFalse(s.Check(true, false), "no precursor");
            Assert.IsTrue(s.Check(false, true), "no precursor asked for");

            s = Spectrum(83.0604, 8, 110.0713, 20, 138.0660, 30, 138.0668, 15, 195.0877, 100);
            s.SortMode = PeakSortType.AbundDecreaseSorted;
            Assert.AreEqual(110.0713, s.Mass[s.FindNearestPeak(100)]);
            s.MergeSimilarMasses();
            Assert.AreEqual(4, s.Count);
            s = Spectrum(100, 1, 100, 2, 100, 3, 200, 4);
            s.SortMode = PeakSortType.MZSorted;
            Assert.AreEqual(200.0, s.Mass[s.FindNearestPeak(160)]);

            var shifted = Spectrum(100.02, 10, 150.02, 20);
            var reference = Spectrum(100, 10, 150, 20);
            reference.SortMode = PeakSortType.MZSorted;
            Assert.IsFalse(shifted.AlignByMZ(reference));
            Assert.IsTrue(shifted.AlignByMZ(reference, 3));
            Assert.AreEqual(100.0, shifted.Mass[0], 1e-9);
            Assert.AreEqual(150.0, shifted.Mass[1], 1e-9);
        }
    }
}

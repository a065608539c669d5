/*
 * Unit tests drive a WpfPeakLabelBuilder through its labeling calls, most of them with peaks read
 * from a real raw file. Initialize gives each test a fresh builder, a Unity container that maps
 * IRawDataService to RawDataService, and a mocked service locator that hands out that container.
 * The data-driven tests open the raw file, read scan 944 and split it into spectrum segments. They
 * feed peaks 10 and 23 of the first segment into AddStates, AddFormulaLabels or AddXtractLabels,
 * then assert on PeakTraceLabels or on what the method under test returns. The remaining tests
 * check the builder's answers in its default state or after a few label flags are set.
 */
using CommonServiceLocator;
using Unity;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Moq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.CommonCore.Data.FilterEnums;
using BrimerelValvovia.CommonCore.Data.Interfaces;
using BrimerelValvovia.CommonCore.PlotCore;
using BrimerelValvovia.ElementalComposition;
using BrimerelValvovia.ElementalComposition.Interfaces;
using BrimerelValvovia.SharedServices.Interfaces;
using BrimerelValvovia.SharedServices.Services;
using BrimerelValvovia.UIComponents.Interface;
using BrimerelValvovia.UIComponents.Model;

/// <summary>
/// This is test class for Wpf Peak Label Builder
/// </summary>

namespace LibrarySearchUnitTests
{
    /// <summary>
    /// Test class for WpfPeakLabelBuilder
    /// </summary>
    [TestClass]
    public class WpfPeakLabelBuilderTest
    {
        #region Private Fields
        /// <summary>
        /// Peak Label Builder
        /// </summary>
        private WpfPeakLabelBuilder peakLabelBuilder;
        /// <summary>
        /// Raw file path
        /// </summary>
        private static string rawFilePath = string.Empty;

        /// <summary>
        /// Stores unity container
        /// </summary>
        private UnityContainer container = null;
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets AnalyzerType.
        /// </summary>
        public MassAnalyzerType AnalyzerType { get; set; }
        #endregion

        #region Test Initialize
        /// <summary>
        /// Initialize method to create object for referring all methods
        /// </summary>
        [TestInitialize]
        public void Initialize()
        {
            // MSTest runs this before every test method on a new class instance, so label state
            // added by one test never reaches another.
            this.peakLabelBuilder = new WpfPeakLabelBuilder();
            // Only GetInstance<IUnityContainer> is set up on this mock; no other locator member is
            // configured.
            var serviceLocator = new Mock<IServiceLocator>();
            // A new container per test keeps registrations from piling up across tests.
            container = new UnityContainer();
            // No lifetime manager is given, so Unity's default transient lifetime builds a new
            // RawDataService on every Resolve, and each test opens the raw file on its own
            // instance.
            container.RegisterType<IRawDataService, RawDataService>();
            // Any lookup of IUnityContainer through the locator gets this same container, and with
            // it the RawDataService registration above.
            serviceLocator.Setup(x => x.GetInstance<IUnityContainer>()).Returns(container).Verifiable();
            // SetLocatorProvider sets process-wide static state, so each test replaces the
            // provider with its own mock before any test body runs.
            ServiceLocator.SetLocatorProvider(() => serviceLocator.Object);
            // The path is built from the current directory of the test run, so the raw file has to
            // sit in a "Test Raw Files" folder there; the field is static but is reassigned on
            // each initialize.
            rawFilePath = Path.Combine(Environment.CurrentDirectory, "Test Raw Files", "Cal1ppb_03.raw");
        }
        #endregion

        #region Test Method

        /// <summary>
        /// This is to test ClearLabels method
        /// </summary>
        [TestMethod]
        public void _ClearLabels_()
        {
            // This runs on a new builder with nothing added, so it checks that clearing an empty
            // builder leaves PeakTraceLabels empty and does not throw.
            this.peakLabelBuilder.ClearLabels();
            Assert.AreEqual(0, this.peakLabelBuilder.PeakTraceLabels.Count, "Trace labels cleared");

        }

        /// <summary>
        /// This is to test AddStates method
        /// </summary>
        [TestMethod]
        public void PassvalidParams_AddStates_ValidResult()
        {
            List<GraphicsScan> graphicsScans = new List<GraphicsScan>();
            int scanIndex = 0;
            List<ISpectrumData> spectrumDataList;
            // The segments helper is created directly rather than resolved from the container.
            ISpectrumDataSegments spectrumDataSegments = new SpectrumDataSegments();
            // OpenFile must be called on the resolved service before any scan lookup on it.
            IRawDataService service = this.container.Resolve<IRawDataService>();
            service.OpenFile(rawFilePath);

            // If null comes back for scan 944, the whole block is skipped and the test ends
            // without any assertion, so it passes.
            Scan scan = service.GetScanAtScanNumber(944);
            if (scan != null)
            {
                Dictionary<double, int> segmentsList = new Dictionary<double, int>();
                // AnalyzerType is never assigned in this class, so it holds the enum's default
                // value, and segmentsList starts empty. The calls below need at least one segment,
                // and that segment needs at least 24 peaks, since indices 10 and 23 are read.
                spectrumDataList = spectrumDataSegments.GetSpectrumDataSegments(scan, this.AnalyzerType, segmentsList);
                GraphicsScan gs = new GraphicsScan(spectrumDataList.Count);

                List<PeaksPoint> traceMetaPeaksPoints = new List<PeaksPoint>();
                // Position and Intensity come from the peak's label peak, so the position argument
                // passed to AddStates below equals the LabelPeak argument next to it.
                traceMetaPeaksPoints.Add(new PeaksPoint() { Position = spectrumDataList[0].Peaks[10].LabelPeak, Intensity = spectrumDataList[0].Peaks[10].LabelPeakIntensity });
                // The charge is cast to int for this call, the sixth argument is fixed at 0, and
                // the last argument repeats the peak index, 10 here.
                this.peakLabelBuilder.AddStates(scanIndex, (int)spectrumDataList[0].Peaks[10].Charge,
                    spectrumDataList[0].Peaks[10].Resolution, spectrumDataList[0].Peaks[10].Noise, spectrumDataList[0].Peaks[10].Baseline,
                    0, spectrumDataList[0].Peaks[10].Width, traceMetaPeaksPoints[0].Position, spectrumDataList[0].Peaks[10].LabelPeak, traceMetaPeaksPoints[0].Intensity, 10);

                // The second peak, index 23, goes in the same way and is read back as element 1 of
                // the point list.
                traceMetaPeaksPoints.Add(new PeaksPoint() { Position = spectrumDataList[0].Peaks[23].LabelPeak, Intensity = spectrumDataList[0].Peaks[23].LabelPeakIntensity });
                this.peakLabelBuilder.AddStates(scanIndex, (int)spectrumDataList[0].Peaks[23].Charge,
                    spectrumDataList[0].Peaks[23].Resolution, spectrumDataList[0].Peaks[23].Noise, spectrumDataList[0].Peaks[23].Baseline,
                    0, spectrumDataList[0].Peaks[23].Width, traceMetaPeaksPoints[1].Position, spectrumDataList[0].Peaks[23].LabelPeak, traceMetaPeaksPoints[1].Intensity, 23);

                // After two AddStates calls the test expects PeakTraceLabels to hold no entries,
                // so AddStates on its own adds no trace labels here.
                Assert.AreEqual(0, this.peakLabelBuilder.PeakTraceLabels.Count, "Peak trace labels not added");
            }
        }

        /// <summary>
        /// This is to test AddFormulaLabels method
        /// </summary>
        [TestMethod]
        public void PassvalidParams_AddFormulaLabels_ValidResult()
        {
            List<GraphicsScan> graphicsScans = new List<GraphicsScan>();
            int scanIndex = 0;
            List<ISpectrumData> spectrumDataList;
            ISpectrumDataSegments spectrumDataSegments = new SpectrumDataSegments();
            IRawDataService service = this.container.Resolve<IRawDataService>();
            // The file is opened again here because each test resolves its own service instance.
            service.OpenFile(rawFilePath);

            Scan scan = service.GetScanAtScanNumber(944);
            if (scan != null)
            {
                Dictionary<double, int> segmentsList = new Dictionary<double, int>();
                // The setup matches the AddStates test: the first segment of scan 944, and peaks
                // 10 and 23.
                spectrumDataList = spectrumDataSegments.GetSpectrumDataSegments(scan, this.AnalyzerType, segmentsList);
                List<ElementalCompositionDetails> calculatedForumulaList = new List<ElementalCompositionDetails>();
                // This is one composition entry whose Composition is null and whose numeric fields
                // are all zero, so AddFormulaLabels has to get through a null formula without
                // throwing.
                calculatedForumulaList.Add(new ElementalCompositionDetails() { Composition = null, DeltaMass = 0, RDB = 0, TMass = 0 });

                // The same one-entry list is passed for both peaks; only the mass argument
                // differs.
                this.peakLabelBuilder.AddFormulaLabels(scanIndex, calculatedForumulaList, spectrumDataList[0].Peaks[10].LabelPeak);
                this.peakLabelBuilder.AddFormulaLabels(scanIndex, calculatedForumulaList, spectrumDataList[0].Peaks[23].LabelPeak);

                // Unlike AddStates and AddXtractLabels, formula labels do appear in
                // PeakTraceLabels, so at least one entry is expected after these two calls.
                Assert.IsTrue(this.peakLabelBuilder.PeakTraceLabels.Count > 0, "Peak trace labels added");
            }
        }

        /// <summary>
        /// This is to test ContainsSubscript method
        /// </summary>
        [TestMethod]
        public void _ContainsSubscript_ReturnFalse()
        {
            // Only Mass is set before the check, and no labels of any kind have been added.
            this.peakLabelBuilder.Mass = false;
            Assert.IsFalse(this.peakLabelBuilder.ContainsSubscript());
        }

        /// <summary>
        /// This is to test AddXtractLabels method
        /// </summary>
        [TestMethod]
        public void PassvalidParams_AddXtractLabels_ValidResult()
        {
            List<GraphicsScan> graphicsScans = new List<GraphicsScan>();
            int scanIndex = 0;
            List<ISpectrumData> spectrumDataList;
            ISpectrumDataSegments spectrumDataSegments = new SpectrumDataSegments();
            IRawDataService service = this.container.Resolve<IRawDataService>();
            // Each test opens the file again on the service instance it just resolved.
            service.OpenFile(rawFilePath);

            Scan scan = service.GetScanAtScanNumber(944);
            if (scan != null)
            {
                Dictionary<double, int> segmentsList = new Dictionary<double, int>();
                spectrumDataList = spectrumDataSegments.GetSpectrumDataSegments(scan, this.AnalyzerType, segmentsList);
                // Only the scan index and each peak's label mass are passed, with no charge, width
                // or other peak details.
                this.peakLabelBuilder.AddXtractLabels(scanIndex, spectrumDataList[0].Peaks[10].LabelPeak);
                this.peakLabelBuilder.AddXtractLabels(scanIndex, spectrumDataList[0].Peaks[23].LabelPeak);
                // Two AddXtractLabels calls are expected to leave PeakTraceLabels empty.
                Assert.IsTrue(this.peakLabelBuilder.PeakTraceLabels.Count == 0, "Peak trace labels added");
            }
        }

        /// <summary>
        /// This is to test GetLabelSizeInChars
        /// </summary>
        [TestMethod]
        public void ValidPlotSize_GetLabelSizeInChars_ReturnPlotSize()
        {
            // A default PlotSize goes in, and the returned size replaces this reference.
            PlotSize newSize = new PlotSize();
            // Every label flag shown here is switched on, with four decimal places; the test
            // checks only that both returned dimensions are positive.
            this.peakLabelBuilder.DecimalPlaces = 4;
            this.peakLabelBuilder.MassToCharge = true;
            this.peakLabelBuilder.LabelWidth = true;
            this.peakLabelBuilder.LabelResolution = true;
            this.peakLabelBuilder.LabelNoise = true;
            this.peakLabelBuilder.LabelCharge = true;
            this.peakLabelBuilder.Mass = true;
            this.peakLabelBuilder.RdbEquivalents = true;
            this.peakLabelBuilder.DeltaMass = true;
            this.peakLabelBuilder.LabelBaseline = true;
            newSize = this.peakLabelBuilder.GetLabelSizeInChars(newSize);
            Assert.IsNotNull(newSize, "Plot size calculated.");
            Assert.IsTrue(newSize.Width > 0);
            Assert.IsTrue(newSize.Height > 0);
        }

        /// <summary>
        /// This is to test GetReplacementLabelPoints method
        /// </summary>
        [TestMethod]
        public void ValidInputs_GetReplacementLabelPoints_ReturnNull()
        {
            // On a new builder with no states added, this call returns null.
            Assert.IsNull(this.peakLabelBuilder.GetReplacementLabelPoints(0, 0, 10), "Since no chargeLabels, range value array is null");
        }

        /// <summary>
        /// This is to test GetReplacementLabelPoints method
        /// </summary>
        [TestMethod]
        public void ValidInputs_GetReplacementLabelPoints_ReturnValidOutput()
        {
            List<GraphicsScan> graphicsScans = new List<GraphicsScan>();
            int scanIndex = 0;
            List<ISpectrumData> spectrumDataList;
            ISpectrumDataSegments spectrumDataSegments = new SpectrumDataSegments();
            IRawDataService service = this.container.Resolve<IRawDataService>();
            service.OpenFile(rawFilePath);

            // If null comes back for scan 944, nothing below runs, including the non-null
            // assertion.
            Scan scan = service.GetScanAtScanNumber(944);
            if (scan != null)
            {
                Dictionary<double, int> segmentsList = new Dictionary<double, int>();
                // The same first segment and peaks 10 and 23 are used as in the AddStates test.
                spectrumDataList = spectrumDataSegments.GetSpectrumDataSegments(scan, this.AnalyzerType, segmentsList);
                GraphicsScan gs = new GraphicsScan(spectrumDataList.Count);

                List<PeaksPoint> traceMetaPeaksPoints = new List<PeaksPoint>();
                traceMetaPeaksPoints.Add(new PeaksPoint() { Position = spectrumDataList[0].Peaks[10].LabelPeak, Intensity = spectrumDataList[0].Peaks[10].LabelPeakIntensity });
                this.peakLabelBuilder.AddStates(scanIndex, (int)spectrumDataList[0].Peaks[10].Charge,
                    spectrumDataList[0].Peaks[10].Resolution, spectrumDataList[0].Peaks[10].Noise, spectrumDataList[0].Peaks[10].Baseline,
                    0, spectrumDataList[0].Peaks[10].Width, traceMetaPeaksPoints[0].Position, spectrumDataList[0].Peaks[10].LabelPeak, traceMetaPeaksPoints[0].Intensity, 10);

                traceMetaPeaksPoints.Add(new PeaksPoint() { Position = spectrumDataList[0].Peaks[23].LabelPeak, Intensity = spectrumDataList[0].Peaks[23].LabelPeakIntensity });
                this.peakLabelBuilder.AddStates(scanIndex, (int)spectrumDataList[0].Peaks[23].Charge,
                    spectrumDataList[0].Peaks[23].Resolution, spectrumDataList[0].Peaks[23].Noise, spectrumDataList[0].Peaks[23].Baseline,
                    0, spectrumDataList[0].Peaks[23].Width, traceMetaPeaksPoints[1].Position, spectrumDataList[0].Peaks[23].LabelPeak, traceMetaPeaksPoints[1].Intensity, 23);

                // Apart from the last argument, 100 rather than 10, the two AddStates calls above
                // are the only difference from the null-returning test, and here a non-null result
                // is required.
                Assert.IsNotNull(this.peakLabelBuilder.GetReplacementLabelPoints(0, 0, 100), "Since no chargeLabels, range value array is null");
            }
        }

        /// <summary>
        /// This is to test HasCustomLabels method
        /// </summary>
        [TestMethod]
        public void ValidInputs_HasCustomLabels_ReturnValidOutput()
        {
            // This is checked on a new builder for scan index 0 with nothing added, and true is
            // expected.
            Assert.IsTrue(this.peakLabelBuilder.HasCustomLabels(0), "HasCustomLabels returns true.");
        }

        /// <summary>
        /// This is to test LabelAboveGraph method
        /// </summary>
        [TestMethod]
        public void ValidInputs_LabelAboveGraph_ReturnValidOutput()
        {
            // With default settings the builder reports true here.
            Assert.IsTrue(this.peakLabelBuilder.LabelAboveGraph(), "LabelAboveGraph returns true.");
        }

        /// <summary>
        /// This is to test AddCustomLabels method
        /// </summary>
        [TestMethod]
        public void ValidInputsWithRelativeToMassLabel_AddCustomLabels_ReturnValidOutput()
        {
            List<GraphicsScan> graphicsScans = new List<GraphicsScan>();
            int scanIndex = 0;
            List<ISpectrumData> spectrumDataList;
            ISpectrumDataSegments spectrumDataSegments = new SpectrumDataSegments();
            IRawDataService service = this.container.Resolve<IRawDataService>();
            service.OpenFile(rawFilePath);

            Scan scan = service.GetScanAtScanNumber(944);
            if (scan != null)
            {
                Dictionary<double, int> segmentsList = new Dictionary<double, int>();
                // This is the same segment read as in the other data-driven tests, so the peak
                // indices below rely on the same minimum of 24 peaks.
                spectrumDataList = spectrumDataSegments.GetSpectrumDataSegments(scan, this.AnalyzerType, segmentsList);
                GraphicsScan gs = new GraphicsScan(spectrumDataList.Count);

                List<PeaksPoint> traceMetaPeaksPoints = new List<PeaksPoint>();
                traceMetaPeaksPoints.Add(new PeaksPoint() { Position = spectrumDataList[0].Peaks[10].LabelPeak, Intensity = spectrumDataList[0].Peaks[10].LabelPeakIntensity });
                this.peakLabelBuilder.AddStates(scanIndex, (int)spectrumDataList[0].Peaks[10].Charge,
                    spectrumDataList[0].Peaks[10].Resolution, spectrumDataList[0].Peaks[10].Noise, spectrumDataList[0].Peaks[10].Baseline,
                    0, spectrumDataList[0].Peaks[10].Width, traceMetaPeaksPoints[0].Position, spectrumDataList[0].Peaks[10].LabelPeak, traceMetaPeaksPoints[0].Intensity, 10);

                traceMetaPeaksPoints.Add(new PeaksPoint() { Position = spectrumDataList[0].Peaks[23].LabelPeak, Intensity = spectrumDataList[0].Peaks[23].LabelPeakIntensity });
                this.peakLabelBuilder.AddStates(scanIndex, (int)spectrumDataList[0].Peaks[23].Charge,
                    spectrumDataList[0].Peaks[23].Resolution, spectrumDataList[0].Peaks[23].Noise, spectrumDataList[0].Peaks[23].Baseline,
                    0, spectrumDataList[0].Peaks[23].Width, traceMetaPeaksPoints[1].Position, spectrumDataList[0].Peaks[23].LabelPeak, traceMetaPeaksPoints[1].Intensity, 23);

                List<ElementalCompositionDetails> calculatedForumulaList = new List<ElementalCompositionDetails>();
                // As in the AddFormulaLabels test, the composition is null and every numeric field
                // is zero.
                calculatedForumulaList.Add(new ElementalCompositionDetails() { Composition = null, DeltaMass = 0, RDB = 0, TMass = 0 });

                this.peakLabelBuilder.AddFormulaLabels(scanIndex, calculatedForumulaList, spectrumDataList[0].Peaks[10].LabelPeak);
                this.peakLabelBuilder.AddFormulaLabels(scanIndex, calculatedForumulaList, spectrumDataList[0].Peaks[23].LabelPeak);
                // RelativeToMassLabel is set after the states and formula labels are added and
                // just before AddCustomLabels is called.
                this.peakLabelBuilder.RelativeToMassLabel = 1;
                // The mass is given as a double literal and the last argument is false; only a
                // non-null result is required, not its contents.
                Assert.IsNotNull(this.peakLabelBuilder.AddCustomLabels(scanIndex, 56.201236724853516, false), "Custom labels created.");
            }
        }

        /// <summary>
        /// This is to test AddCustomLabels method
        /// </summary>
        [TestMethod]
        public void ValidInputsWithParameterMassAsFalse_AddCustomLabels_ReturnValidOutput()
        {
            List<GraphicsScan> graphicsScans = new List<GraphicsScan>();
            int scanIndex = 0;
            List<ISpectrumData> spectrumDataList;
            ISpectrumDataSegments spectrumDataSegments = new SpectrumDataSegments();
            IRawDataService service = this.container.Resolve<IRawDataService>();
            service.OpenFile(rawFilePath);

            Scan scan = service.GetScanAtScanNumber(944);
            if (scan != null)
            {
                Dictionary<double, int> segmentsList = new Dictionary<double, int>();
                // States for peaks 10 and 23 are added exactly as in the previous test.
                spectrumDataList = spectrumDataSegments.GetSpectrumDataSegments(scan, this.AnalyzerType, segmentsList);
                GraphicsScan gs = new GraphicsScan(spectrumDataList.Count);

                List<PeaksPoint> traceMetaPeaksPoints = new List<PeaksPoint>();
                traceMetaPeaksPoints.Add(new PeaksPoint() { Position = spectrumDataList[0].Peaks[10].LabelPeak, Intensity = spectrumDataList[0].Peaks[10].LabelPeakIntensity });
                this.peakLabelBuilder.AddStates(scanIndex, (int)spectrumDataList[0].Peaks[10].Charge,
                    spectrumDataList[0].Peaks[10].Resolution, spectrumDataList[0].Peaks[10].Noise, spectrumDataList[0].Peaks[10].Baseline,
                    0, spectrumDataList[0].Peaks[10].Width, traceMetaPeaksPoints[0].Position, spectrumDataList[0].Peaks[10].LabelPeak, traceMetaPeaksPoints[0].Intensity, 10);

                traceMetaPeaksPoints.Add(new PeaksPoint() { Position = spectrumDataList[0].Peaks[23].LabelPeak, Intensity = spectrumDataList[0].Peaks[23].LabelPeakIntensity });
                this.peakLabelBuilder.AddStates(scanIndex, (int)spectrumDataList[0].Peaks[23].Charge,
                    spectrumDataList[0].Peaks[23].Resolution, spectrumDataList[0].Peaks[23].Noise, spectrumDataList[0].Peaks[23].Baseline,
                    0, spectrumDataList[0].Peaks[23].Width, traceMetaPeaksPoints[1].Position, spectrumDataList[0].Peaks[23].LabelPeak, traceMetaPeaksPoints[1].Intensity, 23);

                List<ElementalCompositionDetails> calculatedForumulaList = new List<ElementalCompositionDetails>();
                // Unlike the earlier formula tests, the composition is a non-null string, so this
                // path runs with formula text rather than null.
                calculatedForumulaList.Add(new ElementalCompositionDetails() { Composition = "C11H21O4n", DeltaMass = 0, RDB = 0, TMass = 0 });

                this.peakLabelBuilder.AddFormulaLabels(scanIndex, calculatedForumulaList, spectrumDataList[0].Peaks[10].LabelPeak);
                this.peakLabelBuilder.AddFormulaLabels(scanIndex, calculatedForumulaList, spectrumDataList[0].Peaks[23].LabelPeak);
                // The per-peak detail flags are switched on after the labels are added and before
                // AddCustomLabels is called, so width, resolution, noise, charge and baseline are
                // all selected for that call.
                this.peakLabelBuilder.LabelWidth = true;
                this.peakLabelBuilder.LabelResolution = true;
                this.peakLabelBuilder.LabelNoise = true;
                this.peakLabelBuilder.LabelCharge = true;
                this.peakLabelBuilder.LabelBaseline = true;
                // Mass, RdbEquivalents and DeltaMass stay at their defaults here, which is what
                // sets this test apart from the next one.
                Assert.IsNotNull(this.peakLabelBuilder.AddCustomLabels(scanIndex, 57.201236724853516, false), "Custom labels created.");
            }
        }

        /// <summary>
        /// This is to test AddCustomLabels method
        /// </summary>
        [TestMethod]
        public void ValidInputsWithParameterMassAsTrue_AddCustomLabels_ReturnValidOutput()
        {
            List<GraphicsScan> graphicsScans = new List<GraphicsScan>();
            int scanIndex = 0;
            List<ISpectrumData> spectrumDataList;
            ISpectrumDataSegments spectrumDataSegments = new SpectrumDataSegments();
            IRawDataService service = this.container.Resolve<IRawDataService>();
            service.OpenFile(rawFilePath);

            Scan scan = service.GetScanAtScanNumber(944);
            if (scan != null)
            {
                Dictionary<double, int> segmentsList = new Dictionary<double, int>();
                spectrumDataList = spectrumDataSegments.GetSpectrumDataSegments(scan, this.AnalyzerType, segmentsList);
                GraphicsScan gs = new GraphicsScan(spectrumDataList.Count);

                List<PeaksPoint> traceMetaPeaksPoints = new List<PeaksPoint>();
                traceMetaPeaksPoints.Add(new PeaksPoint() { Position = spectrumDataList[0].Peaks[10].LabelPeak, Intensity = spectrumDataList[0].Peaks[10].LabelPeakIntensity });
                this.peakLabelBuilder.AddStates(scanIndex, (int)spectrumDataList[0].Peaks[10].Charge,
                    spectrumDataList[0].Peaks[10].Resolution, spectrumDataList[0].Peaks[10].Noise, spectrumDataList[0].Peaks[10].Baseline,
                    0, spectrumDataList[0].Peaks[10].Width, traceMetaPeaksPoints[0].Position, spectrumDataList[0].Peaks[10].LabelPeak, traceMetaPeaksPoints[0].Intensity, 10);

                traceMetaPeaksPoints.Add(new PeaksPoint() { Position = spectrumDataList[0].Peaks[23].LabelPeak, Intensity = spectrumDataList[0].Peaks[23].LabelPeakIntensity });
                this.peakLabelBuilder.AddStates(scanIndex, (int)spectrumDataList[0].Peaks[23].Charge,
                    spectrumDataList[0].Peaks[23].Resolution, spectrumDataList[0].Peaks[23].Noise, spectrumDataList[0].Peaks[23].Baseline,
                    0, spectrumDataList[0].Peaks[23].Width, traceMetaPeaksPoints[1].Position, spectrumDataList[0].Peaks[23].LabelPeak, traceMetaPeaksPoints[1].Intensity, 23);

                List<ElementalCompositionDetails> calculatedForumulaList = new List<ElementalCompositionDetails>();
                // The same non-null composition string as the previous test is used for both
                // peaks.
                calculatedForumulaList.Add(new ElementalCompositionDetails() { Composition = "C11H21O4n", DeltaMass = 0, RDB = 0, TMass = 0 });

                this.peakLabelBuilder.AddFormulaLabels(scanIndex, calculatedForumulaList, spectrumDataList[0].Peaks[10].LabelPeak);
                this.peakLabelBuilder.AddFormulaLabels(scanIndex, calculatedForumulaList, spectrumDataList[0].Peaks[23].LabelPeak);
                this.peakLabelBuilder.LabelWidth = true;
                this.peakLabelBuilder.LabelResolution = true;
                this.peakLabelBuilder.LabelNoise = true;
                this.peakLabelBuilder.LabelCharge = true;
                this.peakLabelBuilder.LabelBaseline = true;
                // Mass, RdbEquivalents and DeltaMass are turned on as well as the detail flags, so
                // the formula-related label fields are also selected.
                this.peakLabelBuilder.Mass = true;
                this.peakLabelBuilder.RdbEquivalents = true;
                this.peakLabelBuilder.DeltaMass = true;
                // Two formulas are asked for, though each AddFormulaLabels call above passed a
                // one-entry list.
                this.peakLabelBuilder.NumberOfFormulasToDisplay = 2;
                // The mass and arguments match the previous test, so the two tests differ only in
                // the flags and the formula count set above.
                Assert.IsNotNull(this.peakLabelBuilder.AddCustomLabels(scanIndex, 57.201236724853516, false), "Custom labels created.");
            }
        }

        #endregion
    }
}

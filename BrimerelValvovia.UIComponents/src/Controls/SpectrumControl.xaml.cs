/*
 * A WPF control that wraps an inner plot element, `spectrumControl`, and drives it through
 * dependency properties. Each property's changed or coerce callback casts the owner, checks the
 * new value, pushes it into the plot's `Spectrum` (scan, graphics scan, markers, axis range, peak
 * labels, negative axis) and usually invalidates the visual to redraw. The header takes two steps:
 * the `CurrentHeader` callback stores the `TextBlock` in the plain `CurrentScanHeader` property,
 * and `OnCurrentGraphicsScanChanged` reads it later, so a header set before the graphics scan is
 * the one drawn. Thresholded peaks are markers in the group "ThresholdedPeaks", cleared and
 * rebuilt for each new collection. `GraphResetScaling` and `DifferenceSpectrumGraphRegionSelected`
 * forward to commands on the data context, but only when its type name contains "SearchViewModel".
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.CommonCore.PlotCore;
using BrimerelValvovia.CommonCore.WpfPlot;
using BrimerelValvovia.CommonCore.WpfPlot.Controls;
using BrimerelValvovia.ElementalComposition;
using BrimerelValvovia.LibrarySearch.SearchCore;
using BrimerelValvovia.UIComponents.ViewModels;
using System.Windows.Controls;
using BrimerelValvovia.UIComponents.Classes;
using BrimerelValvovia.UIComponents.EventArguments;
using Infragistics.Windows.DockManager;
using TextBlock = BrimerelValvovia.CommonCore.PlotCore.TextBlock;

namespace BrimerelValvovia.UIComponents.Controls
{
    /// <summary>
    /// Interaction logic for SpectrumControl.xaml
    /// </summary>
    public partial class SpectrumControl
    {
        /// <summary>
        /// Dependency property for the Marker
        /// </summary>
        public static readonly DependencyProperty MarkerProperty =
            DependencyProperty.Register("Marker", typeof(GraphicMarker),
                typeof(SpectrumControl),
                new FrameworkPropertyMetadata(OnMarkerChanged, CoerceMarkerValueCallback));

        /// <summary>
        /// Sets the value that will be used as the trace height in px.
        /// </summary>
        public static readonly DependencyProperty TraceHeightProperty =
            DependencyProperty.Register("TraceHeight", typeof(double),
                typeof(SpectrumControl),
                new FrameworkPropertyMetadata(OnTraceHeightChanged));

        /// <summary>
        /// DependencyProperty to allow XAML users to read recalibration peak labels 
        /// and update the dependent parameters.
        /// </summary>
        public static readonly DependencyProperty RecalibratingPeakLabelsProperty =
            DependencyProperty.Register("RecalibratingPeakLabels", typeof(WpfPeakLabelBuilder),
                typeof(SpectrumControl),
                new FrameworkPropertyMetadata(OnRecalibratingPeakLabelsChanged));

        /// <summary>
        /// The Scan Header
        /// </summary>
        public static readonly DependencyProperty ScanHeaderProperty =
            DependencyProperty.Register("ScanHeader", typeof(string), typeof(SpectrumControl));

        /// <summary>
        /// The CurrentScan property. This is used to set a new Scan.
        /// </summary>
        public static readonly DependencyProperty CurrentScanProperty =
            DependencyProperty.Register("CurrentScan", typeof(Scan),
                typeof(SpectrumControl), new FrameworkPropertyMetadata(
                    OnCurrentScanChanged));

        /// <summary>
        /// The CurrentGraphicsScan property. This is used to set a new GraphicsScan.
        /// </summary>
        public static readonly DependencyProperty CurrentGraphicsScanProperty =
            DependencyProperty.Register("CurrentGraphicsScan", typeof(GraphicsScan),
                typeof(SpectrumControl), new FrameworkPropertyMetadata(
                    OnCurrentGraphicsScanChanged));

        /// <summary>
        /// The CurrentHeader property. This is used to set the header given to new spectra.
        /// </summary>
        public static readonly DependencyProperty CurrentHeaderProperty =
            DependencyProperty.Register("CurrentHeader", typeof(TextBlock),
                typeof(SpectrumControl), new FrameworkPropertyMetadata(
                    OnScanHeaderChanged));

        /// <summary>
        /// Dependency property for the minimum and maximum mass range
        /// </summary>
        public static readonly DependencyProperty SetMassRangeProperty =
            DependencyProperty.Register("SetMassRange", typeof(MassRange),
                typeof(SpectrumControl),
                new FrameworkPropertyMetadata(OnSetMassRangeChanged));

        /// <summary>
        /// Dependency property to set the negative plot and show negative peaks
        /// </summary>
        public static readonly DependencyProperty SetNegativePlotProperty =
            DependencyProperty.Register("SetNegativePlot", typeof(bool),
                typeof(SpectrumControl),
                new FrameworkPropertyMetadata(OnSetNegativePlotChanged));

        /// <summary>
        /// The Scan Thresholding Peaks Property. This is used to display the thresholded peaks.
        /// </summary>
        public static readonly DependencyProperty ShowThresholdingPeaksProperty =
            DependencyProperty.Register(nameof(ShowThresholdingPeaks), typeof(ObservableCollection<PeakInfo>),
                typeof(SpectrumControl),
                new FrameworkPropertyMetadata(OnShowThresholdingPeaksChanged));

        /// <summary>
        /// Initializes a new instance of the <see cref="SpectrumControl"/> class.
        /// </summary>
        public SpectrumControl()
        {
            // `InitializeComponent` must run first because it creates the inner `spectrumControl`
            // element that the following lines configure.
            InitializeComponent();

            // Apex label joining lines use a fully opaque ARGB colour.
            spectrumControl.ApexLabelLineColor = Color.FromArgb(255, 20, 200, 32);
            spectrumControl.ApexLabelJoiningLineSmoothed = true;
            spectrumControl.EnableAliasing = false;
            spectrumControl.Spectrum.BackColor = Colors.White;
        }

        #region Properties

        /// <summary>
        /// Gets or sets the header to be given to new spectra.
        /// </summary>
        public TextBlock CurrentScanHeader
        {
            // A plain CLR property with no change callback, so setting it redraws nothing.
            // `OnScanHeaderChanged` writes it and `OnCurrentGraphicsScanChanged` reads it as the
            // top heading.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the marker shown on the spectrum.
        /// </summary>
        public GraphicMarker Marker
        {
            get { return (GraphicMarker)GetValue(MarkerProperty); }
            // Each set runs `CoerceMarkerValueCallback` first; `OnMarkerChanged` then runs only if
            // the value actually changed.
            set { SetValue(MarkerProperty, value); }
        }

        /// <summary>
        /// Gets or sets the recalibrating peak labels.
        /// </summary>
        public WpfPeakLabelBuilder RecalibratingPeakLabels
        {
            get { return (WpfPeakLabelBuilder)GetValue(RecalibratingPeakLabelsProperty); }
            set { SetValue(RecalibratingPeakLabelsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the trace px height.
        /// </summary>
        public double TraceHeight
        {
            get { return (double)GetValue(TraceHeightProperty); }
            set { SetValue(TraceHeightProperty, value); }
        }

        /// <summary>
        /// Gets or sets the scan header 
        /// 
        /// note: The scan header is shown at the top of the plot.
        /// </summary>
        public string ScanHeader
        {
            get { return (string)GetValue(ScanHeaderProperty); }
            set { SetValue(ScanHeaderProperty, value); }
        }

        /// <summary>
        /// Gets or sets the CurrentScan Property. This is used to Set
        /// new Scan.
        /// </summary>
        public Scan CurrentScan
        {
            get { return (Scan)GetValue(CurrentScanProperty); }
            set { SetValue(CurrentScanProperty, value); }
        }

        /// <summary>
        /// Gets or sets the CurrentGraphicsScan Property. This is used to Set
        /// new GraphicsScan.
        /// </summary>
        public GraphicsScan CurrentGraphicsScan
        {
            get { return (GraphicsScan)GetValue(CurrentGraphicsScanProperty); }
            set { SetValue(CurrentGraphicsScanProperty, value); }
        }

        /// <summary>
        /// Gets or sets the CurrentHeader Property. This is used to display
        /// the header. 
        /// </summary>
        public TextBlock CurrentHeader
        {
            get { return (TextBlock)GetValue(CurrentHeaderProperty); }
            set { SetValue(CurrentHeaderProperty, value); }
        }

        /// <summary>
        /// Gets or sets the SetMassRange Property. This is used to Set
        /// mass range.
        /// </summary>
        public MassRange SetMassRange
        {
            get { return (MassRange)GetValue(SetMassRangeProperty); }
            set { SetValue(SetMassRangeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the SetNegativePlot Property. This is used to indicate
        /// the negative side of the plot.
        /// </summary>
        public bool SetNegativePlot
        {
            get { return (bool)GetValue(SetNegativePlotProperty); }
            set { SetValue(SetNegativePlotProperty, value); }
        }

        /// <summary>
        /// Gets or sets the ShowThresholdingPeaks Property. This is used to display the thresholded peaks.
        /// </summary>
        public ObservableCollection<PeakInfo> ShowThresholdingPeaks
        {
            get { return (ObservableCollection<PeakInfo>)GetValue(ShowThresholdingPeaksProperty); }
            set { SetValue(ShowThresholdingPeaksProperty, value); }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Replaces every marker on the plot with the single new one. `ClearMarkers` also removes
        /// any "ThresholdedPeaks" markers added by `OnShowThresholdingPeaksChanged`. A null new
        /// value is ignored here because the coerce callback handles it.
        /// </summary>
        private static void OnMarkerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var spectrumControl = d as SpectrumControl;
            var marker = (GraphicMarker)e.NewValue;

            if (spectrumControl != null && marker != null)
            {
                spectrumControl.spectrumControl.Spectrum.ClearMarkers();
                spectrumControl.spectrumControl.Spectrum.AddMarker(marker);
                spectrumControl.spectrumControl.InvalidateVisual();
            }
        }

        /// <summary>
        /// Runs on every set, including null, before the changed callback. For null it clears all
        /// markers and redraws. It always returns `baseValue` unchanged, so it only adds that side
        /// effect and never alters the stored value.
        /// </summary>
        private static object CoerceMarkerValueCallback(DependencyObject d, object baseValue)
        {
            var spectrumControl = d as SpectrumControl;
            if (baseValue == null && spectrumControl != null)
            {
                spectrumControl.spectrumControl.Spectrum.ClearMarkers();
                spectrumControl.spectrumControl.InvalidateVisual();
            }

            return baseValue;
        }

        /// <summary>
        /// Compares the requested trace height with the control's current `ActualHeight`.
        /// </summary>
        private static void OnTraceHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sc = d as SpectrumControl;
            var height = (double)e.NewValue;

            if (sc != null)
            {
                // Example: with `ActualHeight` 400, a `TraceHeight` of 600 shows the scrollbar and
                // sizes the viewer to 600. A `TraceHeight` of 300, or exactly 400, hides the
                // scrollbar and keeps the viewer at 400.
                if (height > sc.ActualHeight)
                {
                    sc.spectrumScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
                    sc.spectrumScrollViewer.Height = height;
                }
                else
                {
                    sc.spectrumScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                    sc.spectrumScrollViewer.Height = sc.ActualHeight;
                }
            }
        }

        /// <summary>
        /// Builds a new plot from the scan, using the `ScanHeader` string as its title, or an empty
        /// string when `ScanHeader` is null. A null scan is ignored, so the previous plot stays on
        /// screen.
        /// </summary>
        private static void OnCurrentScanChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sc = d as SpectrumControl;
            var scan = e.NewValue as Scan;

            if (scan != null && sc != null)
            {
                sc.spectrumControl.CreatePlot(scan, sc.ScanHeader ?? string.Empty, true, null);
                sc.spectrumControl.InvalidateVisual();
            }
        }

        /// <summary>
        /// Builds a filled, outlined, inverted vertical marker at a single mass, with start and end
        /// positions equal, rising from intensity 0. With `scaleRelative` true, both scales are
        /// Relative and the top is 100 whatever the intensity. With false, the top is the given
        /// intensity. Example: intensity 5000, mass 250.3 and false give a marker at x 250.3 from 0
        /// to 5000. `groupName` lets a later `RemoveMarker` call find these markers.
        /// </summary>
        private GraphicMarker DrawMarker(double intensity, double mass, Color lineColor, string groupName, bool scaleRelative)
        {
            var graphicMarker = new GraphicMarker
            {
                FillColor = WpfPlotColor.ColorToPlotColor(lineColor),
                LineColor = WpfPlotColor.ColorToPlotColor(lineColor),
                Fill = true,
                Outline = true
            };
            graphicMarker.Scale = scaleRelative ? GraphicMarker.ScaleType.Relative : GraphicMarker.ScaleType.Absolute;
            graphicMarker.IntensityScale = scaleRelative ? GraphicMarker.ScaleType.Relative : GraphicMarker.ScaleType.Absolute;
            graphicMarker.Thickness = 1;
            graphicMarker.FillDirection = GraphicMarker.FillDirectionType.FromBottom;
            graphicMarker.MarkerStyle = GraphicMarker.Style.Inverted;
            graphicMarker.StartIntensity = 0.0;
            graphicMarker.EndIntensity = scaleRelative ? 100 : intensity;
            graphicMarker.StartPosition = mass;
            graphicMarker.EndPosition = mass;
            graphicMarker.GroupName = groupName;
            graphicMarker.ClipIntensityToTrace = true;
            graphicMarker.Behind = false;
            return graphicMarker;
        }

        /// <summary>
        /// Handles three cases: a graphics scan with segments is drawn, one with zero or fewer
        /// segments resets the plot, and null clears headers and traces.
        /// </summary>
        private static void OnCurrentGraphicsScanChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sc = d as SpectrumControl;
            var graphicsScan = e.NewValue as GraphicsScan;

            if (graphicsScan != null && sc != null)
            {
                // Swapping in a new `SpectrumPlot` drops everything set on the previous `Spectrum`
                // object, such as markers, axis data limits and the peak label builder. They are
                // not reapplied until their properties change again.
                if (graphicsScan.Segments <= 0)
                {
                    sc.spectrumControl.ClearHeaders();
                    sc.spectrumControl.Spectrum = new SpectrumPlot();
                }
                else
                {
                    // The heading comes from `CurrentScanHeader`, so it reflects whatever
                    // `CurrentHeader` last supplied.
                    sc.spectrumControl.SetHeading(HeadingManager.HeaderPosition.Top, sc.CurrentScanHeader, true, false);
                    sc.spectrumControl.CreateSpectrum(graphicsScan);
                    sc.spectrumControl.InvalidateVisual();
                }
            }
            else if (graphicsScan == null && sc != null)
            {
                // Unlike the empty-segment case, this keeps the existing `Spectrum` object and its
                // settings, removing only headers and traces.
                sc.spectrumControl.ClearHeaders();
                sc.spectrumControl.RemoveAllTraces();
            }
        }

        /// <summary>
        /// Copies `LowMass` and `HighMass` directly into the X axis data limits as given. A null
        /// range is ignored, so the previous limits remain.
        /// </summary>
        private static void OnSetMassRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sc = d as SpectrumControl;
            var massRange = e.NewValue as MassRange;

            if (massRange != null && sc != null)
            {
                sc.spectrumControl.Spectrum.XAxisDataMin = massRange.LowMass;
                sc.spectrumControl.Spectrum.XAxisDataMax = massRange.HighMass;
                sc.spectrumControl.InvalidateVisual();
            }
        }

        /// <summary>
        /// Registered on `CurrentHeaderProperty`. It only stores the `TextBlock` and does not
        /// redraw, so the new header appears at the next graphics scan. A null value is ignored and
        /// the old header is kept.
        /// </summary>
        private static void OnScanHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sc = d as SpectrumControl;
            var textBlock = e.NewValue as TextBlock;

            if (textBlock != null && sc != null)
            {
                sc.CurrentScanHeader = textBlock;
            }
        }

        /// <summary>
        /// The data context is matched by its full type name containing "SearchViewModel" before
        /// the cast. Any other data context makes the reset do nothing.
        /// </summary>
        private void GraphResetScaling(object sender, System.EventArgs e)
        {
            if (DataContext != null && DataContext.GetType().ToString().Contains("SearchViewModel"))
            {
                ((SearchViewModel)DataContext).ResetScalingCommand.Execute();
            }
        }

        /// <summary>
        /// Turns a region dragged on the graph into a mass range and sends it to the search view
        /// model's selection command. The nearest `ContentPane` ancestor's header text is sent as
        /// `SpectrumType` to identify which docked pane it came from.
        /// </summary>
        private void DifferenceSpectrumGraphRegionSelected(object sender, GraphRegionSelectedEventArgs e)
        {
            HeaderedContentControl contentPane = spectrumControl.FindAncestor<ContentPane>();

            // When the control is not hosted inside a `ContentPane`, nothing is sent.
            if (contentPane != null)
            {
                // The selected X data range, low and high, becomes the mass range.
                var spectrumRegionSelectionArgs = new SpectrumRegionSelectionArgs()
                {
                    MassRangeValues = new MassRange() { LowMass = e.DataRangeX.Low, HighMass = e.DataRangeX.High },
                    SpectrumType = contentPane.Header.ToString()
                };

                if (DataContext != null && DataContext.GetType().ToString().Contains("SearchViewModel"))
                {
                    ((SearchViewModel)DataContext).SpectrumSelectionCommand.Execute(spectrumRegionSelectionArgs);
                }
            }
        }

        /// <summary>
        /// Only a true value does anything. It enables negative peaks and lowers the Y axis minimum
        /// to -100 so peaks below zero can be drawn. A later false leaves those settings as they
        /// are.
        /// </summary>
        private static void OnSetNegativePlotChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sc = d as SpectrumControl;
            var negativePlot = e.NewValue as bool?;

            if (negativePlot != null)
            {
                bool value = (bool)negativePlot;

                if (value == true)
                {
                    sc.spectrumControl.HasNegativePeaks = true;
                    sc.spectrumControl.YAxisMinimum = -100;
                }
            }
        }

        /// <summary>
        /// Fires only when the property gets a new collection instance. Adding to or removing from
        /// the same `ObservableCollection` does not run this callback.
        /// </summary>
        private static void OnShowThresholdingPeaksChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sc = d as SpectrumControl;
            var show = e.NewValue as ObservableCollection<PeakInfo>;

            if (show != null && sc != null)
            {
                // First removes existing markers of the "ThresholdedPeaks" group between 0 and the
                // current X axis maximum. An empty collection therefore just clears them, and a
                // null collection leaves the old markers in place.
                sc.spectrumControl.Spectrum.RemoveMarker(0.0, sc.spectrumControl.Spectrum.XAxisDataMax, "ThresholdedPeaks", 0, false);
                sc.spectrumControl.InvalidateVisual();

                foreach (var peakInfo in show)
                {
                    // Passes `scaleRelative` false, so each marker's height is the peak's absolute
                    // intensity at its mass, drawn in the peak's own colour.
                    var marker = sc.DrawMarker(peakInfo.Intensity, peakInfo.Mass, peakInfo.PeakColor, "ThresholdedPeaks", false);
                    sc.spectrumControl.Spectrum.AddMarker(marker);
                }

                sc.spectrumControl.InvalidateVisual();
            }
        }

        /// <summary>
        /// `SetPeakLabelBuilder` is reached through a cast of `Spectrum` to `XYGraphBase`. A null
        /// builder is ignored and the current labels stay.
        /// </summary>
        private static void OnRecalibratingPeakLabelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sc = d as SpectrumControl;
            var peakLabelBuilder = e.NewValue as WpfPeakLabelBuilder;

            if (peakLabelBuilder != null && sc != null)
            {
                if (peakLabelBuilder != null)
                {
                    ((XYGraphBase)sc.spectrumControl.Spectrum).SetPeakLabelBuilder(peakLabelBuilder);
                }
                sc.spectrumControl.InvalidateVisual();
            }
        }
        #endregion
    }
}

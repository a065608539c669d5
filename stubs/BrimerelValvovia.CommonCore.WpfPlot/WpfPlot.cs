// Stand-in for the vendor's WPF plot controls (BrimerelValvovia.CommonCore.WpfPlot): the controls
// hold the traces, markers and headings they are given, draw a trace as a line (chromatogram) or
// as sticks (spectrum), zoom to and report a region dragged with the mouse, and reset on double-click.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using BrimerelValvovia.CommonCore.Data;
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.CommonCore.PlotCore;
using TextBlock = BrimerelValvovia.CommonCore.PlotCore.TextBlock;

namespace BrimerelValvovia.CommonCore.WpfPlot
{
    public static class WpfPlotColor
    {
        public static PlotColor ColorToPlotColor(Color color)
        {
            return new PlotColor(color.A, color.R, color.G, color.B);
        }
    }
}

namespace BrimerelValvovia.CommonCore.WpfPlot.Controls
{
    public class GraphRegionSelectedEventArgs : EventArgs
    {
        public GraphRegionSelectedEventArgs(DoubleRange dataRangeX, DoubleRange dataRangeY)
        {
            DataRangeX = dataRangeX;
            DataRangeY = dataRangeY;
        }

        public DoubleRange DataRangeX { get; }

        public DoubleRange DataRangeY { get; }
    }

    /// <summary>
    /// A plot of one trace; the graph's X axis data range is the visible range.
    /// </summary>
    public abstract class WpfPlotControlBase : FrameworkElement
    {
        private double[] xs = new double[0];
        private double[] ys = new double[0];
        private double fullLow;
        private double fullHigh;
        private double yLow;
        private double yHigh = 1;
        private Point? dragStart;

        public event EventHandler<GraphRegionSelectedEventArgs> GraphRegionSelected;

        /// <summary>
        /// Gets or sets whether a dragged region is also zoomed to.
        /// </summary>
        public bool EnableAutoRangeSelectionHandling { get; set; } = true;

        protected abstract XYGraphBase Graph { get; }

        protected abstract bool DrawSticks { get; }

        protected string Title { get; set; }

        public void ResetScaling()
        {
            Graph.XAxisDataMin = fullLow;
            Graph.XAxisDataMax = fullHigh;
            InvalidateVisual();
        }

        protected void SetTrace(IList<double> x, IList<double> y, double low, double high)
        {
            xs = x?.ToArray() ?? new double[0];
            ys = y?.ToArray() ?? new double[0];
            fullLow = low;
            fullHigh = high;
            yLow = Math.Min(0, ys.DefaultIfEmpty().Min());
            yHigh = Math.Max(yLow + 1, ys.DefaultIfEmpty().Max());
            ResetScaling();
        }

        protected double ToScreenX(double x)
        {
            return (x - Graph.XAxisDataMin) / (Graph.XAxisDataMax - Graph.XAxisDataMin) * ActualWidth;
        }

        private double ToScreenY(double y)
        {
            return ActualHeight - (y - yLow) / (yHigh - yLow) * ActualHeight;
        }

        private double ToDataX(double x)
        {
            return Graph.XAxisDataMin + x / ActualWidth * (Graph.XAxisDataMax - Graph.XAxisDataMin);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(new SolidColorBrush(Graph.BackColor.A == 0 ? Colors.White : Graph.BackColor), null, new Rect(RenderSize));
            if (Graph.XAxisDataMax <= Graph.XAxisDataMin)
            {
                return;
            }
            foreach (GraphicMarker marker in Graph.Markers)
            {
                var fill = Color.FromArgb(64, marker.FillColor.R, marker.FillColor.G, marker.FillColor.B);
                double left = ToScreenX(marker.StartPosition);
                drawingContext.DrawRectangle(new SolidColorBrush(fill), null, new Rect(left, 0, Math.Max(1, ToScreenX(marker.EndPosition) - left), ActualHeight));
            }
            var pen = new Pen(Brushes.Black, 1);
            var trace = new StreamGeometry();
            using (StreamGeometryContext context = trace.Open())
            {
                for (int i = 0; i < xs.Length && i < ys.Length; i++)
                {
                    var point = new Point(ToScreenX(xs[i]), ToScreenY(ys[i]));
                    if (DrawSticks)
                    {
                        context.BeginFigure(new Point(point.X, ToScreenY(0)), false, false);
                        context.LineTo(point, true, false);
                    }
                    else if (i == 0)
                    {
                        context.BeginFigure(point, false, false);
                    }
                    else
                    {
                        context.LineTo(point, true, false);
                    }
                }
            }
            drawingContext.DrawGeometry(null, pen, trace);
            if (!string.IsNullOrEmpty(Title))
            {
                drawingContext.DrawText(new FormattedText(Title, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 12, Brushes.Black, 1.0), new Point(4, 2));
            }
            RenderOver(drawingContext);
        }

        protected virtual void RenderOver(DrawingContext drawingContext)
        {
        }

        protected virtual void OnScalingReset()
        {
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.ClickCount == 2)
            {
                ResetScaling();
                OnScalingReset();
                return;
            }
            dragStart = e.GetPosition(this);
            CaptureMouse();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (dragStart == null || Graph.XAxisDataMax <= Graph.XAxisDataMin)
            {
                dragStart = null;
                return;
            }
            ReleaseMouseCapture();
            Point end = e.GetPosition(this);
            double low = ToDataX(Math.Min(dragStart.Value.X, end.X));
            double high = ToDataX(Math.Max(dragStart.Value.X, end.X));
            double y = yLow + (ActualHeight - dragStart.Value.Y) / ActualHeight * (yHigh - yLow);
            dragStart = null;
            if (EnableAutoRangeSelectionHandling && high > low)
            {
                Graph.XAxisDataMin = low;
                Graph.XAxisDataMax = high;
                InvalidateVisual();
            }
            GraphRegionSelected?.Invoke(this, new GraphRegionSelectedEventArgs(new DoubleRange(low, high), new DoubleRange(y, y)));
        }
    }

    public class WpfChromatogramControl : WpfPlotControlBase
    {
        private double retentionTime;

        public XYGraphBase Chromatogram { get; } = new XYGraphBase();

        public bool DisplayRetentionTimeMarker { get; set; } = true;

        private ItemCollection<Peak> peaks;

        protected override XYGraphBase Graph => Chromatogram;

        protected override bool DrawSticks => false;

        public void CreateChromatogramFromSignalAndPeaks(Signal signal, DoubleRange timeRange, ItemCollection<Peak> peaks, string fileName, string title, string filter)
        {
            this.peaks = peaks;
            Title = string.Join(" ", new[] { fileName, title, filter }.Where(s => !string.IsNullOrEmpty(s)));
            SetTrace(signal?.Times, signal?.Intensities, timeRange?.Low ?? signal?.StartTime ?? 0, timeRange?.High ?? signal?.EndTime ?? 0);
        }

        public void UpdateRetentionTimeMarker(double time)
        {
            retentionTime = time;
            InvalidateVisual();
        }

        protected override void RenderOver(DrawingContext drawingContext)
        {
            if (DisplayRetentionTimeMarker)
            {
                double x = ToScreenX(retentionTime);
                drawingContext.DrawLine(new Pen(Brushes.Red, 1), new Point(x, 0), new Point(x, ActualHeight));
            }
        }
    }

    public class WpfSpectrumPlotControl : WpfPlotControlBase
    {
        private readonly Dictionary<HeadingManager.HeaderPosition, TextBlock> headings = new Dictionary<HeadingManager.HeaderPosition, TextBlock>();

        public event EventHandler GraphResetScaling;

        public SpectrumPlot Spectrum { get; set; } = new SpectrumPlot();

        public Color ApexLabelLineColor { get; set; }

        public bool ApexLabelJoiningLineSmoothed { get; set; }

        public bool EnableAliasing { get; set; }

        public bool HasNegativePeaks { get; set; }

        public double YAxisMinimum { get; set; }

        private GraphicsScan graphicsScan;

        protected override XYGraphBase Graph => Spectrum;

        protected override bool DrawSticks => true;

        public void CreatePlot(Scan scan, string header, bool resetScaling, IPeakLabelBuilder peakLabelBuilder)
        {
            if (peakLabelBuilder != null)
            {
                Spectrum.SetPeakLabelBuilder(peakLabelBuilder);
            }
            Title = header;
            double[] masses = scan.PreferredMasses;
            SetTrace(masses, scan.PreferredIntensities, masses.DefaultIfEmpty().Min(), masses.DefaultIfEmpty().Max());
        }

        public void CreateSpectrum(GraphicsScan scan)
        {
            graphicsScan = scan;
            InvalidateVisual();
        }

        public void RemoveAllTraces()
        {
            graphicsScan = null;
            SetTrace(null, null, 0, 0);
        }

        public void ClearHeaders()
        {
            headings.Clear();
            Title = null;
        }

        public void SetHeading(HeadingManager.HeaderPosition position, TextBlock heading, bool visible, bool append)
        {
            headings[position] = heading;
            Title = visible ? string.Join(" ", headings.Values.Where(h => h != null).SelectMany(h => h.Items).Select(i => i.Text)) : null;
        }

        protected override void OnScalingReset()
        {
            GraphResetScaling?.Invoke(this, EventArgs.Empty);
        }
    }
}

using System;
using System.Windows;
using System.Windows.Controls;
using BrimerelValvovia.UIComponents.EventArguments;
using BrimerelValvovia.UIComponents.Interface;
using WpfChromatogramControl = BrimerelValvovia.CommonCore.WpfPlot.Controls.WpfChromatogramControl;
using GraphRegionSelectedEventArgs = BrimerelValvovia.CommonCore.WpfPlot.Controls.GraphRegionSelectedEventArgs;
using GraphicMarker = BrimerelValvovia.CommonCore.PlotCore.GraphicMarker;

namespace BrimerelValvovia.UIComponents.Controls
{
    /// <summary>
    /// Interaction logic for ChromatogramControl.xaml
    /// </summary>
    public partial class ChromatogramControl : UserControl
    {
        // This is the dependency property that will be used to pass marker data
        public static readonly DependencyProperty MarkerProperty = DependencyProperty.Register("Marker",
                            typeof(GraphicMarker), typeof(ChromatogramControl),
                            new FrameworkPropertyMetadata(OnMarkerChanged,
                                                       CoerceMarkerValueCallback));

        // This is the dependency property that will be used to pass average enabled data
        public static readonly DependencyProperty IsAverageEnabledProperty = DependencyProperty.Register("IsAverageEnabled",
                    typeof(bool), typeof(ChromatogramControl), new PropertyMetadata(false, OnAverageEnabledChanged));

        // This is the dependency property that will be used to pass chromatogram data
        public static readonly DependencyProperty ChromatogramDataProperty = DependencyProperty.Register("ChromatogramData",
                typeof(ChromatogramGenerationArgs), typeof(ChromatogramControl),
                new FrameworkPropertyMetadata(OnChromatogramDataChanged));

        // This is the dependency property that will be used to set the trace height
        public static readonly DependencyProperty TraceHeightProperty = DependencyProperty.Register("TraceHeight",
                            typeof(double), typeof(ChromatogramControl),
                            new FrameworkPropertyMetadata(OnTraceHeightChanged));

        // This is the dependency property that will be used to set the retention time marker
        public static readonly DependencyProperty RetentionTimeProperty = DependencyProperty.Register("RetentionTime",
                            typeof(double), typeof(ChromatogramControl),
                            new FrameworkPropertyMetadata(OnRetentionTimeChanged));

        // Member variables for showing markers properly while averaging
        private double averageMarkerIntensity;
        private double retentionMarkerTime;

        /// <summary>
        /// ChromatogramControl Constructor
        /// </summary>
        public ChromatogramControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the Marker that needs to be added to the chromatogram
        /// </summary>
        public GraphicMarker Marker
        {
            get
            {
                return (GraphicMarker)GetValue(MarkerProperty);
            }
            set
            {
                SetValue(MarkerProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the flag for averaging on the chromatogram
        /// </summary>
        public bool IsAverageEnabled
        {
            get
            {
                return (bool)GetValue(IsAverageEnabledProperty);
            }
            set
            {
                SetValue(IsAverageEnabledProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the Chromatogram data
        /// </summary>
        public ChromatogramGenerationArgs ChromatogramData
        {
            get
            {
                return (ChromatogramGenerationArgs)GetValue(ChromatogramDataProperty);
            }
            set
            {
                SetValue(ChromatogramDataProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the chromatogram trace height
        /// </summary>
        public double TraceHeight
        {
            get
            {
                return (double)GetValue(TraceHeightProperty);
            }
            set
            {
                SetValue(TraceHeightProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the retention time in chromatogram
        /// </summary>
        public double RetentionTime
        {
            get
            {
                return (double)GetValue(RetentionTimeProperty);
            }
            set
            {
                SetValue(RetentionTimeProperty, value);
            }
        }

        /// <summary>
        /// Sets property changed callback on marker change
        /// </summary>
        /// <param name="d">d</param>
        /// <param name="e">e</param>
        private static void OnMarkerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChromatogramControl chromatogramControl = d as ChromatogramControl;
            // A null new value is ignored here. CoerceMarkerValueCallback runs first and handles
            // clearing.
            GraphicMarker graphicMarker = (GraphicMarker)e.NewValue;
            if (chromatogramControl != null && graphicMarker != null)
            {
                chromatogramControl.SetMarker(graphicMarker);
            }
        }

        /// <summary>
        /// Sets the marker data to display marker
        /// </summary>
        /// <param name="graphicMarker">Graphic marker</param>
        public void SetMarker(GraphicMarker graphicMarker)
        {
            // A positive intensity from the last averaging selection sets both ends of the marker
            // to that level, so the marker is drawn flat. At zero or below, the marker keeps its
            // own intensities.
            if (averageMarkerIntensity > 0)
            {
                graphicMarker.StartIntensity = averageMarkerIntensity;
                graphicMarker.EndIntensity = averageMarkerIntensity;
            }

            // Remove the average marker on retention time marker update
            chroControl.Chromatogram.RemoveMarker("AveragingMarker");

            // Store the current retention time marker position
            this.retentionMarkerTime = graphicMarker.StartPosition;

            // The plot is refreshed explicitly because markers are added in code rather than
            // through a binding.
            chroControl.Chromatogram.AddMarker(graphicMarker);
            chroControl.InvalidateVisual();
        }

        /// <summary>
        /// Coerce marker value
        /// </summary>
        /// <param name="d">d</param>
        /// <param name="baseValue">baseValue</param>
        /// <returns>the unchanged base value</returns>
        private static object CoerceMarkerValueCallback(DependencyObject d, object baseValue)
        {
            var control = d as ChromatogramControl;
            // Coercion runs on every set before the change callback. OnMarkerChanged skips null,
            // so removing the averaging marker on a null value happens here. The value is always
            // returned unchanged.
            if (baseValue == null && control != null)
            {
                // Remove old marker from the chromatogram
                control.chroControl.Chromatogram.RemoveMarker("AveragingMarker");
                control.chroControl.InvalidateVisual();
            }

            return baseValue;
        }

        /// <summary>
        /// Sets property changed callback on trace height change
        /// </summary>
        /// <param name="d">d</param>
        /// <param name="e">e</param>
        private static void OnTraceHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChromatogramControl chromatogramControl = d as ChromatogramControl;
            double traceHeight = (double)e.NewValue;
            // Example: with ActualHeight 300, a TraceHeight of 450 makes the plot 450 tall with a
            // visible scroll bar, while 200 stretches it to 300 and hides the bar. ActualHeight is
            // read only at the moment of change, so a later resize does not re-run this.
            if (traceHeight > chromatogramControl.ActualHeight)
            {
                chromatogramControl.chroScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
                chromatogramControl.chroControl.Height = traceHeight;
            }
            else
            {
                chromatogramControl.chroScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                chromatogramControl.chroControl.Height = chromatogramControl.ActualHeight;
            }
        }

        /// <summary>
        /// Sets property changed callback on retention time change
        /// </summary>
        /// <param name="d">d</param>
        /// <param name="e">e</param>
        private static void OnRetentionTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            double retentionTime = (double)e.NewValue;
            ChromatogramControl chromatogramControl = d as ChromatogramControl;
            if (chromatogramControl != null)
            {
                // This only moves the plot's marker. retentionMarkerTime is not changed, so
                // ClearMarkers still restores the last SetMarker or selection position.
                chromatogramControl.chroControl.UpdateRetentionTimeMarker(retentionTime);
            }
        }

        /// <summary>
        /// Sets property changed callback on chromatogram data change
        /// </summary>
        /// <param name="d">d</param>
        /// <param name="e">e</param>
        private static void OnChromatogramDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChromatogramControl chromatogramControl = d as ChromatogramControl;
            // A null value, or a value of another type, is ignored and the previous trace stays on
            // screen.
            ChromatogramGenerationArgs chromatogramGenerationArgs = e.NewValue as ChromatogramGenerationArgs;
            if (chromatogramControl != null && chromatogramGenerationArgs != null)
            {
                // Scaling is reset first so the new trace is not drawn with the previous trace's
                // zoom.
                chromatogramControl.chroControl.ResetScaling();
                // The third argument is the element of a new one-element array, which the language
                // leaves null, so no peak collection is passed.
                chromatogramControl.chroControl.CreateChromatogramFromSignalAndPeaks(
                                chromatogramGenerationArgs.ArraySignal, chromatogramGenerationArgs.TimeRange,
                                (new CommonCore.Data.ItemCollection<CommonCore.Data.Business.Peak>[1])[0],
                                chromatogramGenerationArgs.FileName, string.Empty,
                                chromatogramGenerationArgs.Settings.Filter);
            }
        }

        /// <summary>
        /// This method gets called on selection of region on chromatogram.
        /// Calls averaging selected event on browse view model.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void ChroDerivedControl1GraphRegionSelected(object sender, GraphRegionSelectedEventArgs e)
        {
            WpfChromatogramControl chromatogramControl = sender as WpfChromatogramControl;
            if (chromatogramControl != null && chromatogramControl.DataContext is IBrowseViewModel)
            {
                // Calls averaging selected event on browse view model
                IBrowseViewModel browseViewModel = chromatogramControl.DataContext as IBrowseViewModel;
                // The && short-circuits, so the region is only inspected, and its intensity and
                // start stored, while averaging is enabled. Example: dragging from 2.0 to 2.5
                // averages that range, and a click where Low equals High leaves averaging at that
                // time.
                if (IsAverageEnabled && !AveragingGraphRegionSelected(e))
                {
                    browseViewModel.PerformAveraging(e.DataRangeX.Low, e.DataRangeX.High);
                }
                else
                {
                    browseViewModel.DisableAveragingMode(e.DataRangeX.Low);
                }
            }
        }

        /// <summary>
        /// In case of averaging, performs marker update
        /// </summary>
        /// <param name="e">e</param>
        /// <returns>averaging mode</returns>
        private bool AveragingGraphRegionSelected(GraphRegionSelectedEventArgs e)
        {
            // True represents, its not in averaging mode
            var isSet = false;
            this.averageMarkerIntensity = e.DataRangeY.Low;
            double temp = e.DataRangeX.High;
            // This is exact equality, so any non-zero width, however small, counts as a range to
            // average.
            if (temp.Equals(e.DataRangeX.Low))
            {
                isSet = true;
            }

            // The selection start is kept so ClearMarkers can put the retention-time marker back
            // there.
            this.retentionMarkerTime = e.DataRangeX.Low;

            // Remove the average marker from chromatogram once the average actions are performed
            chroControl.Chromatogram.RemoveMarker("AveragingMarker");

            // Invalidates the Visual as we add this marker by code rather that binding it
            chroControl.InvalidateVisual();
            return isSet;
        }

        /// <summary>
        /// Gets called on change of average flag
        /// </summary>
        /// <param name="d">d</param>
        /// <param name="e">e</param>
        private static void OnAverageEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChromatogramControl chromatogramControl = d as ChromatogramControl;
            if (chromatogramControl != null)
            {
                // Only an explicit false restores markers and zoom. Any other value switches the
                // plot into averaging mode.
                if (e.NewValue is bool && (bool)e.NewValue == false)
                {
                    chromatogramControl.ClearMarkers();
                }
                else
                {
                    chromatogramControl.DisableZoomOnMouseDrag();
                }
            }
        }

        /// <summary>
        /// Disables zoom in case of averaging
        /// </summary>
        public void DisableZoomOnMouseDrag()
        {
            // With auto range handling off, a drag raises GraphRegionSelected for averaging
            // instead of zooming. The retention-time marker stays hidden until ClearMarkers.
            chroControl.EnableAutoRangeSelectionHandling = false;
            chroControl.DisplayRetentionTimeMarker = false;
            chroControl.InvalidateVisual();
        }

        /// <summary>
        /// Clears the marker after averaging
        /// </summary>
        public void ClearMarkers()
        {
            // Remove the average marker from the chromatogram in averaging mode on cancel
            chroControl.Chromatogram.RemoveMarker("AveragingMarker");
            // The marker is re-enabled before it is moved back to the position saved at the last
            // SetMarker or averaging selection.
            chroControl.DisplayRetentionTimeMarker = true;
            chroControl.EnableAutoRangeSelectionHandling = true;
            chroControl.UpdateRetentionTimeMarker(this.retentionMarkerTime);

            // Invalidates the Visual as we add this marker by code rather that binding it
            chroControl.InvalidateVisual();
        }
    }
}

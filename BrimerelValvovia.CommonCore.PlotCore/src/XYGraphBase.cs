// Stands in for the vendor plot library's graph model (XYGraphBase, SpectrumPlot,
// HeadingManager), written from the callers in 023. Drawing is left to the WPF controls.
using System.Collections.Generic;
using System.Windows.Media;

namespace BrimerelValvovia.CommonCore.PlotCore {
	/// <summary>
	/// An x/y graph holding markers and a peak label builder.
	/// </summary>
	public class XYGraphBase {
		public enum Style {
			Line,
			OneCenteredPoint,
			STYLE_LINE = Line,
			STYLE_POINT = OneCenteredPoint
		}

		private readonly List<GraphicMarker> markers = new List<GraphicMarker>();

		public Color BackColor { get; set; }

		public double XAxisDataMin { get; set; }

		public double XAxisDataMax { get; set; }

		public IReadOnlyList<GraphicMarker> Markers => markers;

		/// <summary>
		/// Nothing here draws labels, so the builder is not kept.
		/// </summary>
		public void SetPeakLabelBuilder(IPeakLabelBuilder builder) {
		}

		public void AddMarker(GraphicMarker marker) {
			markers.Add(marker);
		}

		public void ClearMarkers() {
			markers.Clear();
		}

		/// <summary>
		/// Removes the markers of a group.
		/// </summary>
		public void RemoveMarker(string groupName) {
			markers.RemoveAll(m => m.GroupName == groupName);
		}

		/// <summary>
		/// Removes the markers of a group on a trace that lie within start..end, or, with
		/// exactMatch, that span exactly start..end.
		/// </summary>
		public void RemoveMarker(double start, double end, string groupName, int trace, bool exactMatch) {
			markers.RemoveAll(m => m.GroupName == groupName && m.TraceMarkerDrawnOn == trace
				&& (exactMatch ? m.StartPosition == start && m.EndPosition == end
					: m.StartPosition >= start && m.EndPosition <= end));
		}
	}

	/// <summary>
	/// A spectrum graph.
	/// </summary>
	public class SpectrumPlot : XYGraphBase {
	}

	/// <summary>
	/// Places headings on a plot.
	/// </summary>
	public class HeadingManager {
		public enum HeaderPosition {
			Top
		}
	}
}

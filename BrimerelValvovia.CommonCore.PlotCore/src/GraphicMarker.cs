// Stands in for the vendor plot library's markers, written from the callers in 023.
namespace BrimerelValvovia.CommonCore.PlotCore {
	/// <summary>
	/// Base of plot markers.
	/// </summary>
	public class GraphicMarkerBase {
		public enum ScaleType {
			Absolute,
			Relative,
			Full
		}

		public string GroupName { get; set; }

		public int TraceMarkerDrawnOn { get; set; }

		public double StartPosition { get; set; }

		public double EndPosition { get; set; }

		public double StartIntensity { get; set; }

		public double EndIntensity { get; set; }

		public ScaleType Scale { get; set; }

		public ScaleType IntensityScale { get; set; }
	}

	/// <summary>
	/// A marker drawn on a plot between two positions and intensities.
	/// </summary>
	public class GraphicMarker : GraphicMarkerBase {
		public enum Style {
			Solid,
			Line,
			VerticalLine,
			Inverted
		}

		public enum FillDirectionType {
			FromBottom
		}

		public Style MarkerStyle { get; set; }

		public FillDirectionType FillDirection { get; set; }

		public PlotColor LineColor { get; set; }

		public PlotColor FillColor { get; set; }

		public bool Fill { get; set; }

		public bool Outline { get; set; }

		public int Thickness { get; set; }

		public bool ClipIntensityToTrace { get; set; }

		public bool Behind { get; set; }

		public Symbol SymbolAtMarkerEnds { get; set; }
	}
}

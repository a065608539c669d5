// Stands in for the vendor plot library's peak label contract (IPeakLabelBuilder, TextLabelData,
// PlotSize, DoubleRange), written from the callers in 016 and 023.
using System.Collections.ObjectModel;

namespace BrimerelValvovia.CommonCore.PlotCore {
	/// <summary>
	/// Supplies the labels a plot draws above the peaks of a trace.
	/// </summary>
	public interface IPeakLabelBuilder {
		/// <summary>Label lines for the peak of a trace at a position.</summary>
		ReadOnlyCollection<TextLabelData> AddCustomLabels(int traceId, double position, bool preview);

		/// <summary>True when labels carry a subscript line.</summary>
		bool ContainsSubscript();

		/// <summary>Adds the label size in characters to the size given.</summary>
		PlotSize GetLabelSizeInChars(PlotSize size);

		/// <summary>Positions (mass, intensity) of peaks in a range whose labels replace the plot's own.</summary>
		DoubleRange[] GetReplacementLabelPoints(int traceId, double startXRange, double endXRange);

		/// <summary>True when the trace has labels from this builder.</summary>
		bool HasCustomLabels(int traceId);

		/// <summary>True when labels go above the graph.</summary>
		bool LabelAboveGraph();
	}

	/// <summary>
	/// One line of a peak label.
	/// </summary>
	public class TextLabelData {
		public TextLabelData(string text) {
			Text = text;
		}

		/// <summary>Gets or sets the text of the line.</summary>
		public string Text { get; set; }
	}

	/// <summary>
	/// Width and height of a plot element.
	/// </summary>
	public struct PlotSize {
		public int Width { get; set; }

		public int Height { get; set; }
	}

	/// <summary>
	/// A range of doubles from Low to High.
	/// </summary>
	public class DoubleRange {
		public DoubleRange() {
		}

		public DoubleRange(double low, double high) {
			Low = low;
			High = high;
		}

		public double Low { get; set; }

		public double High { get; set; }
	}
}

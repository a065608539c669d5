// Stands in for the vendor plot library's scan data (GraphicsScan, PeaksPoint, PeaksPointArray,
// MassSpecServerDevice), written from the callers in 023 and 009.
namespace BrimerelValvovia.CommonCore.PlotCore {
	/// <summary>
	/// Device kinds a scan can come from.
	/// </summary>
	public class MassSpecServerDevice {
		public enum MassSpecDevice {
			MS
		}
	}

	/// <summary>
	/// One plotted point.
	/// </summary>
	public struct PeaksPoint {
		public double Position { get; set; }

		public double Intensity { get; set; }
	}

	/// <summary>
	/// An array of plotted points; nothing here draws them, so only their number is kept.
	/// </summary>
	public class PeaksPointArray {
		public void PointsArray(PeaksPoint[] array) {
			Length = array?.Length ?? 0;
		}

		public int Length { get; private set; }
	}

	/// <summary>
	/// A scan to plot, in segments. The points and mass ranges of the segments are not drawn here,
	/// so they are not kept.
	/// </summary>
	public class GraphicsScan {
		public GraphicsScan() : this(1) {
		}

		public GraphicsScan(MassSpecServerDevice.MassSpecDevice device) : this(1) {
		}

		public GraphicsScan(int segments) {
			Segments = segments;
		}

		public double BasePeakMass { get; set; }

		public double BasePeakIntensity { get; set; }

		public bool IsCentroid { get; set; }

		public int ScanNumber { get; set; }

		/// <summary>
		/// Gets or sets the low end of the plotted mass axis.
		/// </summary>
		public double LowMass { get; set; }

		/// <summary>
		/// Gets or sets the high end of the plotted mass axis.
		/// </summary>
		public double HighMass { get; set; }

		/// <summary>
		/// Gets the number of segments.
		/// </summary>
		public int Segments { get; }

		public void SetReadings(PeaksPointArray array, int count, int segment = 0) {
		}

		public void SetSegmentMassRange(double low, double high, int segment = 0) {
		}
	}
}

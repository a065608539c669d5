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
	/// An array of plotted points.
	/// </summary>
	public class PeaksPointArray {
		private PeaksPoint[] points = new PeaksPoint[0];

		public void PointsArray(PeaksPoint[] array) {
			points = array ?? new PeaksPoint[0];
		}

		public int Length => points.Length;

		public PeaksPoint this[int index] => points[index];
	}

	/// <summary>
	/// A scan to plot, with one point array and mass range per segment.
	/// </summary>
	public class GraphicsScan {
		private readonly PeaksPoint[][] readings;
		private readonly double[] lowMasses;
		private readonly double[] highMasses;

		public GraphicsScan() : this(1) {
		}

		public GraphicsScan(MassSpecServerDevice.MassSpecDevice device) : this(1) {
		}

		public GraphicsScan(int segments) {
			readings = new PeaksPoint[segments][];
			lowMasses = new double[segments];
			highMasses = new double[segments];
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
		public int Segments => readings.Length;

		/// <summary>
		/// Stores the first count points of the array for a segment.
		/// </summary>
		public void SetReadings(PeaksPointArray array, int count, int segment = 0) {
			var copy = new PeaksPoint[count];
			for (int i = 0; i < count; i++) {
				copy[i] = array[i];
			}
			readings[segment] = copy;
		}

		/// <summary>
		/// Sets the mass range of a segment.
		/// </summary>
		public void SetSegmentMassRange(double low, double high, int segment = 0) {
			lowMasses[segment] = low;
			highMasses[segment] = high;
		}
	}
}

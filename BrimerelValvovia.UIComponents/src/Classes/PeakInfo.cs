using System;
using System.Windows.Media;

namespace BrimerelValvovia.UIComponents.Classes
{
	/// <summary>
	/// One peak of a spectrum; peaks sort by mass. The colour is held as an object so that the
	/// class loads without the WPF assemblies when only mass and intensity are used.
	/// </summary>
	public class PeakInfo : IComparable<PeakInfo>
	{
		private object peakColor;

		public double Mass { get; set; }

		public double Intensity { get; set; }

		public Color PeakColor
		{
			get => peakColor == null ? default(Color) : (Color)peakColor;
			set => peakColor = value;
		}

		public int CompareTo(PeakInfo other)
		{
			return Mass.CompareTo(other.Mass);
		}
	}
}

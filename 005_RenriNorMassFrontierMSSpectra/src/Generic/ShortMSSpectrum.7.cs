using System;
using RenriNor.Helper;
using RenriNor.Interfaces.MassFrontier;
using RenriNor.MassFrontier.Tolerance;

namespace RenriNor.MassFrontier.MSSpectra.Generic
{
	public partial class ShortMSSpectrum<TPeak, TPeakList> : BaseMSSpectrum<TPeak, TPeakList>
		where TPeak : MSPeak, new()
		where TPeakList : class, IPeakArray<TPeak>, new()
	{

		public bool Check(bool checkPrecursor, bool throwException)
		{
			if (throwException)
			{
				if (Polarity == Polarity.Invalid)
				{
					throw new Exception("Polarity was not defined somewhere.");
				}
				if (Analyzer == Analyzer.Invalid)
				{
					throw new Exception("Analyzer was not defined somewhere.");
				}
				if (checkPrecursor)
				{
					if (!Precursor.HasValue)
					{
						throw new Exception("Precursor was not defined");
					}
				}
				// Precursor must satisfy 0 < Delta <= Z <= Value; without checkPrecursor only the
				// Z > 0 test is dropped.
				if ((!checkPrecursor || Precursor.Value.Z > 0.0) &&
					(Precursor.Value.Value > 0.0) &&
					(Precursor.Value.Delta > 0.0) &&
					(Precursor.Value.Z >= Precursor.Value.Delta) &&
					(Precursor.Value.Z <= Precursor.Value.Value))
				{
					return true;
				}
				var str = string.Format("Precursor was not defined somewhere or invalid precursor ({0}, {1}, {2}).", Precursor.Value.Delta, Precursor.Value.Z, Precursor.Value.Value);
				throw new Exception(str);
			}
			if (Polarity != Polarity.Invalid && Analyzer != Analyzer.Invalid)
			{
				if (checkPrecursor)
				{
					// The non-throwing path applies the same Delta <= Z <= Value range, but only
					// when checkPrecursor is set.
					if ((Precursor.Value.Z > 0.0) &&
						(Precursor.Value.Value > 0.0) &&
						(Precursor.Value.Delta > 0.0) &&
						(Precursor.Value.Z >= Precursor.Value.Delta))
					{
						return Precursor.Value.Z <= Precursor.Value.Value;
					}
					return false;
				}
				return true;
			}
			return false;
		}

		public class MSPeakIonType : MSPeakAccess
		{
			internal MSPeakIonType(ShortMSSpectrum<TPeak, TPeakList> spec)
				: base(spec)
			{
			}
			public UInt16 this[int i]
			{
				get { return spectrum[i].IonTypeEncoded; }
				// Writes go through the peak reference so the stored peak itself changes.
				set { spectrum.GetPeakRefernece(i).IonTypeEncoded = value; }
			}
		}
		public class MSPeakFlags : MSPeakAccess
		{
			internal MSPeakFlags(ShortMSSpectrum<TPeak, TPeakList> spec)
				: base(spec)
			{
			}
			public PeakFlag this[int i]
			{
				get { return spectrum[i].Flags; }
				set { spectrum.GetPeakRefernece(i).Flags = value; }
			}
		}

		internal class PeakElement
		{
			internal double X;
			internal int Index;

			public PeakElement()
			{
			}

			internal PeakElement(double x, int i)
			{
				X = x;
				Index = i;
			}
		}

		internal class AveragedPeak
		{
			internal double Sum;
			internal double Weight;
			internal double Intensity;

			internal AveragedPeak(double initialValue, double initialW)
			{
				Sum = initialValue * initialW;
				Weight = initialW;
				// Intensity starts as the initial weight, so the weight doubles as the peak's
				// abundance.
				Intensity = initialW;
			}

			/// <summary>
			/// Weighted mean position; returns 0 whenever Sum is not positive, which also avoids
			/// dividing by a zero Weight. For example, 100 at weight 2 plus 102 at weight 2 gives
			/// Sum 404, Weight 4, X 101.
			/// </summary>
			internal double X { get { return Sum > 0.0 ? Sum / Weight : 0.0; } }

			/// <summary>
			/// Position and intensity accumulate independently: averageMZ moves X,
			/// cummulateAbundances adds w to Intensity, and with both false nothing changes.
			/// </summary>
			internal void Add(double val, double w, bool cummulateAbundances, bool averageMZ)
			{
				if (averageMZ)
				{
					Sum += val * w;
					Weight += w;
				}
				if (cummulateAbundances)
				{
					Intensity += w;
				}

			}
		}
	}
}

/*
 * Checks that a spectrum's polarity, analyzer and precursor range are set and consistent, either
 * throwing on the first failure or returning a bool. The nested types help work with peaks: two
 * indexers read and write each peak's ion type and flags, a class pairs a position with an index,
 * and a weighted accumulator averages peak positions and sums abundances.
 */
using System;
using RenriNor.Helper;
using RenriNor.MassFrontier.Tolerance;

namespace RenriNor.MassFrontier.MSSpectra.Generic
{
	public partial class ShortMSSpectrum<TPeak, TPeakList> : BaseMSSpectrum<TPeak, TPeakList>
		where TPeak : MSPeak, new()
		where TPeakList : class, IPeakArray<TPeak>, new()
	{

		public bool Check(bool checkPrecursor, bool throwException)
		{
			// With throwException set, each failed check throws with a message naming the failed
			// item, and a passing spectrum returns true.
			if (throwException)
			{
				if (Polarity == Polarity.Unknown)
				{
					throw new Exception("Polarity was not defined somewhere.");
				}
				if (Analyzer == Analyzer.Unknown)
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
				// Without checkPrecursor a missing precursor passes. A present one must satisfy
				// 0 < XMin <= XPos <= XMax; without checkPrecursor only the XPos > 0 test is dropped.
				if (!Precursor.HasValue) return true;
				if ((!checkPrecursor || Precursor.Value.XPos > 0.0) &&
					(Precursor.Value.XMax > 0.0) &&
					(Precursor.Value.XMin > 0.0) &&
					(Precursor.Value.XPos >= Precursor.Value.XMin) &&
					(Precursor.Value.XPos <= Precursor.Value.XMax))
				{
					return true;
				}
				var str = string.Format("Precursor was not defined somewhere or invalid precursor ({0}, {1}, {2}).", Precursor.Value.XMin, Precursor.Value.XPos, Precursor.Value.XMax);
				throw new Exception(str);
			}
			// This path never throws: it returns false when polarity or analyzer is unknown, and
			// it ignores the precursor unless checkPrecursor is set.
			if (Polarity != Polarity.Unknown && Analyzer != Analyzer.Unknown)
			{
				if (checkPrecursor)
				{
					// The non-throwing path applies the same XMin <= XPos <= XMax range, but only
					// when checkPrecursor is set.
					if (Precursor.HasValue && (Precursor.Value.XPos > 0.0) &&
						(Precursor.Value.XMax > 0.0) &&
						(Precursor.Value.XMin > 0.0) &&
						(Precursor.Value.XPos >= Precursor.Value.XMin))
					{
						return Precursor.Value.XPos <= Precursor.Value.XMax;
					}
					return false;
				}
				return true;
			}
			return false;
		}

		public class MSPeakIonType : MSPeakAccess
		{
			/// <summary>
			/// Ion type of a measured peak, the value a cleared peak holds.
			/// </summary>
			public const UInt16 Measured = 0;

			internal MSPeakIonType(ShortMSSpectrum<TPeak, TPeakList> spec)
				: base(spec)
			{
			}
			public UInt16 this[int i]
			{
				get { return spectrum[i].IonType; }
				// Reads use the spectrum indexer, but writes go through GetPeakRefernece(i).
				set { spectrum.GetPeakRefernece(i).IonType = value; }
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
				get { return spectrum[i].PeakFlags; }
				set { spectrum.GetPeakRefernece(i).PeakFlags = value; }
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

			/// <summary>
			/// The initial weight is used both as the position weight and as the starting
			/// intensity.
			/// </summary>
			internal AveragedPeak(double initialValue, double initialW)
			{
				Sum = initialValue * initialW;
				Weight = initialW;
				Intensity = initialW;
			}

			/// <summary>
			/// This is the weighted mean of the added positions, for example a start of (100, 2)
			/// then Add(102, 2, true, true) gives Sum 404, Weight 4, X 101 and Intensity 4, and it
			/// yields 0 while Sum is not positive.
			/// </summary>
			internal double X { get { return Sum > 0.0 ? Sum / Weight : 0.0; } }

			/// <summary>
			/// The two flags act independently, so with averageMZ false X is unchanged while
			/// Intensity can still grow by w.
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

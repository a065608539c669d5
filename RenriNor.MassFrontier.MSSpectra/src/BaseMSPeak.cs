/*
 * Holds one spectral peak: a double mass plus abundance, accuracy and resolution, all three kept
 * as float, so values set through their properties lose precision. DeepClone pairs the virtual
 * Alloc with Copy, so a subclass that overrides both clones into its own type. Sum and Normalise
 * compute an abundance-weighted mean peak. Sum is called first with a null peak to seed the
 * running totals and the left/right mass window, then once per further peak. Normalise then turns
 * those totals into mean mass, accuracy and resolution.
 */
using System;
using RenriNor.Interfaces;
using RenriNor.MassFrontier.MSSpectra.Generic;
using RenriNor.MassFrontier.Tolerance;

namespace RenriNor.MassFrontier.MSSpectra
{
	/// <summary>
	///  Peak
	/// </summary>
	public class BaseMSPeak : IDeepCloneable
	{
		private double mass;
		private float abund;
		private float accuracy;
		private float resolution;


		public BaseMSPeak()
		{
			mass = 0.0;
			accuracy = 0.0F;
			resolution = 0.0F;
			abund = 0.0F;
		}


		public virtual BaseMSPeak Alloc()
		{
			return new BaseMSPeak();
		}


		public virtual void Dealloc()
		{
		}


		public virtual void Clear()
		{
			ClearPeak();
		}


		public virtual void Copy(BaseMSPeak peak)
		{
			Mass = peak.Mass;
			Abund = peak.Abund;
			Accuracy = peak.Accuracy;
			Resolution = peak.Resolution;
		}

		private void ClearPeak()
		{
			Mass = 0;
			Accuracy = 0;
			// Accuracy was set to zero on the line above, so this also clears Resolution.
			Resolution = Accuracy;
			Abund = 0;
		}

		/// <summary>
		/// If a subclass does not override Alloc, the clone is a plain BaseMSPeak and loses the
		/// subclass's fields.
		/// </summary>
		public object DeepClone()
		{
			var clone = Alloc();
			clone.Copy(this);
			return clone;
		}

		public virtual double Mass
		{
			get { return mass; }
			set { mass = value; }
		}


		public virtual double Abund
		{
			get { return abund; }
			set { abund = (float)value; }
		}


		/// <summary>
		/// Example: Abund 50, maxAbund 200 and the default norm give 100 * 50 / 200 = 25.
		/// </summary>
		public double GetNormAbund(double maxAbund, double norm = 100.0)
		{
			return norm * Abund / maxAbund;
		}


		public virtual double Accuracy
		{
			get { return accuracy; }
			set { accuracy = (float)value; }
		}


		public virtual double Resolution
		{
			get { return resolution; }
			set { resolution = (float)value; }
		}

		public int Precision
		{
			get { return Tolerance.Tolerance.calcPrecision(Mass, Tolerance.Tolerance.GetAccuracy(Accuracy, Resolution), Tolerance.AccuracyUnit.MMU); }
		}

		public bool IsSimilarAs(BaseMSPeak peak)
		{
			return Tolerance.Tolerance.IsSimilarByAccuracy(Mass, Accuracy, peak.Mass, peak.Accuracy);
		}

		public bool IsSimilarAs(double mass)
		{
			return Tolerance.Tolerance.IsSimilarByAccuracy(this, mass, Tolerance.Tolerance.DefaultAccuracy);
		}

		public bool IsSimilarAs(double mass, double accuracy)
		{
			return Tolerance.Tolerance.IsSimilarByAccuracy(Mass, Accuracy, mass, accuracy);
		}

		/// <summary>
		/// The correction scales only this peak's accuracy; the other mass keeps its accuracy
		/// unscaled.
		/// </summary>
		public bool IsSimilarAs(double mass, double accuracy, double accuracyCorrection)
		{
			return Tolerance.Tolerance.IsSimilarByAccuracy(Mass, accuracyCorrection * Accuracy, mass, accuracy);
		}


		/// <summary>
		/// Signed: the result is positive when this peak is heavier.
		/// </summary>
		public double Distance(BaseMSPeak peak)
		{
			return Mass - peak.Mass;
		}


		public virtual long GetOccupiedMemory()
		{
			return 0;
		}

		/// <summary>
		/// When normaliseAbundances is set, each abundance is divided by its own norm (normThis or
		/// normX) before weighting. left and right carry the widest mass ± accuracy window across
		/// calls.
		/// </summary>
		public virtual void Sum(BaseMSPeak x, bool normaliseAbundances, double normThis, double normX, ref double left,
			ref double right)
		{
			var relabundance = normaliseAbundances ? (Abund / normThis) : Abund;

			// Seeding turns Mass into a weighted sum and Resolution into a sum of squares, so the
			// peak holds totals rather than values until Normalise runs.
			if (x == null) // Fast initialize
			{
				left = Mass - Accuracy;
				right = Mass + Accuracy;
				Mass = Mass * relabundance;
				Abund = relabundance;
				Resolution = Resolution * Resolution;
				return;
			}

			var xrelabundance = normaliseAbundances ? (x.Abund / normX) : x.Abund;


			Mass = Mass + (x.Mass * xrelabundance);
			Abund = Abund + xrelabundance;
			Resolution = Resolution + (x.Resolution * x.Resolution);

			// Example: seed mass 100 and accuracy 0.01 give the window 99.99..100.01. Adding mass
			// 100.02 with accuracy 0.01 raises right to 100.03.
			if (left > x.Mass - x.Accuracy)
				left = x.Mass - x.Accuracy;

			if (right < x.Mass + x.Accuracy)
				right = x.Mass + x.Accuracy;
		}

		/// <summary>
		/// Continuing the example with abundances 2 and 1: 300.02 / 3 gives mass 100.0067. Accuracy
		/// becomes max(0.0167, 0.0233), or 0.0233. Resolution becomes the root of the summed
		/// squares divided by norm.
		/// </summary>
		public virtual void Normalise(int norm, double left, double right, bool cumulateAbundances)
		{
			Mass = (Abund == 0) ? 0 : Mass / Abund;

			Accuracy = Math.Max(mass - left, right - mass);
			Resolution = Math.Sqrt(Resolution / norm);
			Abund = cumulateAbundances ? Abund : Abund / norm;
		}
	}
}

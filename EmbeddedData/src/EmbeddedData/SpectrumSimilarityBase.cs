/*
 * Base class for comparing an unknown spectrum with a library spectrum. Subclasses supply the
 * scoring, and they share helpers for null-aware array counting and lazy result setup.
 */
using RenriNor.MassFrontier.MSSpectra;
using RenriNor.MassFrontier.MSSpectra.Generic;

namespace EmbeddedData
{
	abstract class SpectrumSimilarityBase<TSpectrum, TPeak, TPeakArray> where TSpectrum : ShortMSSpectrum<TPeak, TPeakArray>
	where TPeak  : MSPeak,new()
	where TPeakArray : class, IPeakArray<TPeak>, new()
	{
			/// <summary>
			/// Returns a nullable similarity and also reports a score through the out parameter.
			/// </summary>
			public abstract double? CalculateSimilarity(TSpectrum unknownSpectrum, TSpectrum librarySpectrum, ComparisonState state, double massTolerance, int peakCount, double threshold, bool useWeighting, bool useIntensity, bool useReverse, out double score);
	
			#region Constructor
			protected SpectrumSimilarityBase()
			{
				
			}
			#endregion

			#region Methods

			protected static int CountValues(double[] values)
			{
				// A null array yields EmbeddedResourceReader.ReadInt32(0) instead of a literal
				// count.
				return values == null ? EmbeddedResourceReader.ReadInt32(0) : values.Length;
			}

			protected void EnsureBestSimilarity(TSpectrum spectrum)
			{
				// Creates a result holder only when none exists, so any existing one is kept.
				if (spectrum.BestSimilarity == null)
				{
					spectrum.BestSimilarity = new BestSpectrumSimilarity();
				}
			}
			#endregion
	}
}

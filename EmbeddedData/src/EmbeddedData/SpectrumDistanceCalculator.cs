/*
 * Scores a pair of spectra by calling DistanceFactor on the first one, then can record each
 * spectrum as the other's best match. When tracking is requested and the score reaches a threshold
 * read from embedded data, each spectrum's BestSimilarity is ensured and replaced only by a
 * strictly higher score. Otherwise both BestSimilarity entries are set to null.
 */
using RenriNor.MassFrontier.MSSpectra;
using RenriNor.MassFrontier.MSSpectra.Generic;

namespace EmbeddedData
{
  internal class SpectrumDistanceCalculator<TSpectrum, TPeak, TPeakArray> :
    SpectrumSimilarityBase<TSpectrum, TPeak, TPeakArray>
    where TSpectrum : ShortMSSpectrum<TPeak, TPeakArray>
    where TPeak : MSPeak, new()
    where TPeakArray : class, IPeakArray<TPeak>, new()
  {
    public SpectrumDistanceCalculator()
    {
    }

    public override double? CalculateSimilarity(TSpectrum firstSpectrum, TSpectrum secondSpectrum,
    ComparisonState state, double tolerance, int peakCount, double factor,
      bool distanceOption, bool trackBestSimilarity, bool trueNegative, out double secondaryScore)
    {
      double distance;

      distance = firstSpectrum.DistanceFactor(secondSpectrum, distanceOption,
        out secondaryScore, trueNegative, tolerance, peakCount, factor);

      if (trackBestSimilarity &&
        distance >= EmbeddedResourceReader.ReadDouble(1232))
      {
        // Both calls run before the comparisons below read BestSimilarity.Match.
        EnsureBestSimilarity(firstSpectrum);
        EnsureBestSimilarity(secondSpectrum);
        // A tie keeps the earlier partner: with a stored Match of 0.8 and a new distance of 0.8,
        // Spectrum stays unchanged.
        if (distance > firstSpectrum.BestSimilarity.Match)
        {
          firstSpectrum.BestSimilarity.Spectrum = secondSpectrum;
          firstSpectrum.BestSimilarity.Match = distance;
        }
        if (distance > secondSpectrum.BestSimilarity.Match)
        {
          secondSpectrum.BestSimilarity.Spectrum = firstSpectrum;
          secondSpectrum.BestSimilarity.Match = distance;
        }
      }
      else
      {
        firstSpectrum.BestSimilarity = null;
        secondSpectrum.BestSimilarity = null;
      }

      return distance;
    }
  }
}

/*
 * Scores a spectrum pair with DistanceFactorTest and, when best-match tracking is on and the score
 * reaches a threshold read from embedded data, points each spectrum's BestSimilarity at the other
 * if the score is strictly higher. If the score is below the threshold, or tracking is off, both
 * BestSimilarity entries are cleared to null. The raw distance is returned, so the nullable result
 * is never null here.
 */
using RenriNor.MassFrontier.MSSpectra;
using RenriNor.MassFrontier.MSSpectra.Generic;

namespace EmbeddedData
{
  internal class SpectrumDistanceTester<TSpectrum, TPeak, TPeakArray> :
    SpectrumSimilarityBase<TSpectrum, TPeak, TPeakArray>
    where TSpectrum : ShortMSSpectrum<TPeak, TPeakArray>
    where TPeak : MSPeak, new()
    where TPeakArray : class, IPeakArray<TPeak>, new()
  {
    public SpectrumDistanceTester()
    {
    }

    public override double? CalculateSimilarity(TSpectrum firstSpectrum, TSpectrum secondSpectrum,
      ComparisonState state, double tolerance, int peakCount, double factor,
      bool distanceOption, bool trackBestSimilarity, bool trueNegative, out double secondaryScore)
    {
      double distance;
      // Zeroed first; the test routine sets it through out.
      secondaryScore = 0;
      distance = firstSpectrum.DistanceFactorTest(secondSpectrum, distanceOption,
        out secondaryScore, trueNegative, tolerance, peakCount, factor);

      if (trackBestSimilarity &&
        distance >= EmbeddedResourceReader.ReadDouble(1240))
      {
        EnsureBestSimilarity(firstSpectrum);
        EnsureBestSimilarity(secondSpectrum);
        // A strict comparison means an equal score keeps the stored partner; each side is updated
        // independently of the other.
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

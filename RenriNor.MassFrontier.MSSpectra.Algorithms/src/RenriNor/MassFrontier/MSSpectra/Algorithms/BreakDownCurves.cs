/*
 * Builds breakdown curves from spectra that share one ion activation and analyzer. Each spectrum's
 * peaks go into a holder sorted by a descending-intensity comparer, and the strongest next peak
 * across all holders seeds a curve. Every other spectrum is then searched by mass around that
 * seed. Its best match is removed from both of its peak collections and becomes that spectrum's
 * point. The curve m/z is the intensity-weighted mean of the seed and the chosen matches, and each
 * finished curve gets interpolated points over the range of precursor positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenriNor.MassFrontier.MSSpectra.Generic;
using Holders;

namespace RenriNor.MassFrontier.MSSpectra.Algorithms
{
  public static class BreakDownCurves
  {
    /// <summary>
    /// Null spectra and those with another activation or analyzer are dropped. Curves are built
    /// until no holder has a next peak, maxCurves is reached, or a seed's intensity falls below
    /// maxBDCThreshold. An empty input returns an empty list.
    /// </summary>
    public static IReadOnlyList<BreakDownCurve> GenerateBreakDownCurves(this IEnumerable<MSSpectrum> spectra, Helper.IonActivation ionActivation,
      Helper.Analyzer analyzer, BreakDownCurveNormalization normalization,
      double accuracyCorrection = 1.0, double maxBDCThreshold = 0.0, int maxCurves = int.MaxValue, double noiseThreshold = 0.0)
    {
      var breakdownCurves = new List<BreakDownCurve>();
      var spectraList = spectra.Where(sp => sp != null && sp.SingleIonActivation == ionActivation && sp.Analyzer == analyzer).ToList();
      var spectrumDataList = new List<SpectrumData<ExMSPeak, NotificationHugePeakArray<ExMSPeak>>>(spectraList.Count);
      // The starting value of this running maximum comes from the embedded table; it only rises as
      // larger spectrum maxima are found.
      double maxIntensity = EmbeddedTable.ReadDouble(140);
      foreach (MSSpectrum spectrum in spectraList)
      {
        // Mass order makes the previous and next peaks passed by CollectAllStrayPeaks the
        // neighbours by m/z.
        spectrum.SortMode = PeakSortType.MZSorted;
        double max = spectrum.FindMaxAbund();
        if (maxIntensity < max)
          maxIntensity = max;
        SpectrumData<ExMSPeak, NotificationHugePeakArray<ExMSPeak>> spectrumData = new SpectrumData<ExMSPeak, NotificationHugePeakArray<ExMSPeak>>(spectrum.FindMaxAbund(), spectrum);
        spectrumData.Comparer = MergePeak<ExMSPeak>.ComparePeakByAbsIntensityDecreased;
        spectrumDataList.Add(spectrumData);
        CollectAllStrayPeaks(spectrumData, normalization, accuracyCorrection, noiseThreshold);
        spectrumData.SortPeaks();
      }
      SpectrumData<ExMSPeak, NotificationHugePeakArray<ExMSPeak>> seedSpectrum;
      while (GetMaxStrayPeak(spectrumDataList, out seedSpectrum))
      {
        // Without normalisation the seed intensity is compared unscaled; otherwise it is divided
        // by the largest abundance seen across the spectra.
        double relativeBDC = normalization == BreakDownCurveNormalization.None ? seedSpectrum.NextPeak.AbsAbund : seedSpectrum.NextPeak.AbsAbund / maxIntensity;
        // maxCurves is tested before it is decremented, so it counts curves: with maxCurves 2 the
        // third pass sees 0 and stops.
        if (maxCurves-- == 0 || relativeBDC < maxBDCThreshold)
          break;
        breakdownCurves.Add(BuildBreakDownCurve(ionActivation, analyzer, spectrumDataList, seedSpectrum, normalization, accuracyCorrection));
      }
      // Spectra without a precursor count at position 0, and Distinct keeps one entry per
      // position.
      var precursorMasses = spectraList.Select(spectrum => (spectrum.Precursor?.XPos ?? 0)).Distinct().ToList();
      if (precursorMasses.Any())
      {
        precursorMasses.Sort();
        double lowestMass = precursorMasses[0];
        double highestMass = precursorMasses[precursorMasses.Count - 1];
        foreach (var breakdownCurve in breakdownCurves)
          breakdownCurve.InsertInterpolatedPoints(lowestMass, highestMass, precursorMasses);
      }
      return breakdownCurves;
    }

    /// <summary>
    /// The seed spectrum gives the first point, then every other spectrum adds exactly one point:
    /// either its most intense matching peak or a table fallback value when nothing matches.
    /// </summary>
    private static BreakDownCurve BuildBreakDownCurve(Helper.IonActivation ionActivation, Helper.Analyzer analyzer,
      List<SpectrumData<ExMSPeak, NotificationHugePeakArray<ExMSPeak>>> spectrumDataList,
      SpectrumData<ExMSPeak, NotificationHugePeakArray<ExMSPeak>> seedSpectrum, BreakDownCurveNormalization normalization, double accuracyCorrection)
    {
      var mergePeak = seedSpectrum.NextPeak;
      var breakDownCurve = new BreakDownCurve();
      breakDownCurve.IonActivation = ionActivation;
      breakDownCurve.Analyzer = analyzer;
      // Seeded with the seed peak so the curve m/z is weighted by it as well as by each chosen
      // match.
      var mzAccumulator = new WeightedAccumulator(mergePeak.AbsAbund, mergePeak.Mass);
      BreakDownPoint point = breakDownCurve.Add((seedSpectrum.SpecRef.Precursor?.XPos ?? 0),
        normalization == BreakDownCurveNormalization.None ? mergePeak.AbsAbund : mergePeak.AbsAbund / EmbeddedTable.ReadDouble(172));
      double seedMass = mergePeak.Mass;
      // The window width is the distance from the seed mass to its right edge scaled by a table
      // constant, and plusdeltaMass is the centre given to IsSimilarAs with that width.
      double minusDeltaMass = (mergePeak.Right - mergePeak.Mass) / EmbeddedTable.ReadDouble(180);
      double plusdeltaMass = mergePeak.Mass + minusDeltaMass;
      foreach (var spectrum in spectrumDataList.Where(spec => spec != seedSpectrum))
      {
        bool hasNoPeaks = spectrum.MassSortedPeaks.Count == 0;
        double? bestMatchAbundance = null;
        double bestMatchMass = EmbeddedTable.ReadDouble(192);
        if (!hasNoPeaks)
        {
          // A negative result is complemented into the insertion point and clamped to the last
          // index when the seed mass lies beyond every peak.
          int index = BinarySearch(spectrum.MassSortedPeaks, seedMass);
          if (index < 0) index = ~index;
          if (index == spectrum.MassSortedPeaks.Count)
            index -= 1;
          // Steps left past peaks whose upper tolerance edge still reaches the seed mass, so a
          // lower-mass peak with a wide tolerance is not skipped.
          while (index > 0)
          {
            var candidate = spectrum.MassSortedPeaks[index].Item1;
            if (candidate.Mass + candidate.Accuracy * accuracyCorrection < mergePeak.Mass)
              break;
            index--;
          }
          // Walks forward from the first candidate and stops once a peak's lower edge, mass minus
          // tolerance, lies above the right edge of the fragment window, since no later peak can match.
          while (index < spectrum.MassSortedPeaks.Count)
          {
            var candidate = spectrum.MassSortedPeaks[index].Item1;
            if (candidate.Mass - candidate.Accuracy > mergePeak.Right)
              break;
            if (candidate.IsSimilarAs(plusdeltaMass, minusDeltaMass, accuracyCorrection))
            {
              var node = spectrum.MassSortedPeaks[index].Item2;
              // Removal from both collections stops later curves from reusing the peak. Index is
              // not advanced because the following peak has shifted into this slot.
              spectrum.MassSortedPeaks.RemoveAt(index);
              spectrum.PrioritySortedPeaks.Remove(node);
              // Keeps the most intense match; on equal intensity the first one found stays.
              if (bestMatchAbundance == null || bestMatchAbundance < node.Value.AbsAbund)
              {
                bestMatchAbundance = node.Value.AbsAbund;
                bestMatchMass = candidate.Mass;
              }
            }
            else
            {
              index++;
            }
          }
        }
        // A spectrum with no peaks or no match still gets a point at its precursor position.
        if (hasNoPeaks || bestMatchAbundance == null)
        {
          lock (mzAccumulator)
          {
            BreakDownPoint bdp = breakDownCurve.Add((spectrum.SpecRef.Precursor?.XPos ?? 0), EmbeddedTable.ReadDouble(224));
          }
        }
        else
        {
          lock (mzAccumulator)
          {
            mzAccumulator.Accumulate(bestMatchAbundance.Value, bestMatchMass);
            BreakDownPoint bdp = breakDownCurve.Add((spectrum.SpecRef.Precursor?.XPos ?? 0),
              normalization == BreakDownCurveNormalization.None ? bestMatchAbundance.Value : bestMatchAbundance.Value / EmbeddedTable.ReadDouble(240));
          }
        }
      }
      // WeightedMean returns a table fallback when the total weight does not exceed a table
      // threshold.
      breakDownCurve.MZ = mzAccumulator.WeightedMean;
      return breakDownCurve;
    }

    /// <summary>
    /// Binary search over ascending Mass that returns the index of an exact match, else the bitwise
    /// complement of the insertion point. For masses 100, 200, 300 and a search for 250, it ends
    /// with lo = 2 and returns ~2 = -3.
    /// </summary>
    public static int BinarySearch<TPeak>(List<Tuple<TPeak, LinkedListNode<MergePeak<TPeak>>>> arr, double mass) where TPeak : BaseMSPeak, new()
    {
      int lo = 0;
      int hi = arr.Count - 1;
      while (lo <= hi)
      {
        int mid = (lo + hi) / 2;
        if (arr[mid].Item1.Mass < mass)
        {
          lo = mid + 1;
        }
        else if (arr[mid].Item1.Mass > mass)
        {
          hi = mid - 1;
        }
        else
        {
          return mid;
        }
      }

      return ~lo; // (not found)
    }


    /// <summary>
    /// Returns false with seedSpectrum null when no spectrum has a next peak. Ties keep the first
    /// spectrum found.
    /// </summary>
    private static bool GetMaxStrayPeak<TPeak, TPeakList>(IEnumerable<SpectrumData<TPeak, TPeakList>> spectrumDataList,
      out SpectrumData<TPeak, TPeakList> seedSpectrum)
      where TPeak : BaseMSPeak, new()
      where TPeakList : class, IPeakArray<TPeak>, new()
    {
      seedSpectrum = null;
      MergePeak<TPeak> maxPeak = null;
      foreach (var data in spectrumDataList)
        if (data.NextPeak != null && (maxPeak == null || MergePeak<TPeak>.ComparePeakByAbsIntensityDecreased(maxPeak, data.NextPeak) > 0))
        {
          maxPeak = data.NextPeak;
          seedSpectrum = data;
        }

      return seedSpectrum != null;
    }

    /// <summary>
    /// Feeds the spectrum's peaks into the holder, each with its previous and next neighbours and
    /// default values at the ends. The last flag is true only for unnormalised curves.
    /// </summary>
    private static void CollectAllStrayPeaks<TPeak, TPeakList>(SpectrumData<TPeak, TPeakList> spectrumData, BreakDownCurveNormalization breakDownCurveNormalization, double accuracyCorrection, double noiseThreshold)
      where TPeak : BaseMSPeak, new()
      where TPeakList : class, IPeakArray<TPeak>, new()
    {
      var spec = spectrumData.SpecRef;
      TPeak prevPeak = default(TPeak);
      TPeak nextPeak = default(TPeak);
      double maxAbundance = spec.FindMaxAbund();
      if (noiseThreshold > EmbeddedTable.ReadDouble(272))
      {
        // The test is relative to the spectrum maximum: with noiseThreshold 0.05, a peak of 60
        // against a maximum of 1000 gives 0.06 and is kept.
        var peaks = spec.Where(p => p.Abund / maxAbundance > noiseThreshold).ToList();
        int count = peaks.Count;
        for (int i = 0; i < peaks.Count; i++)
        {
          // Each peak after the first reuses the lookahead fetched on the previous step.
          var curPeak = i != 0 ? nextPeak : peaks[i];
          nextPeak = i + 1 != count ? peaks[i + 1] : default(TPeak);
          spectrumData.AddPeak(curPeak, prevPeak, nextPeak, accuracyCorrection, breakDownCurveNormalization == BreakDownCurveNormalization.None);
          prevPeak = curPeak;
        }
        return;
      }
      var peakCount = spec.Count;
      for (int i = 0; i < spec.Count; i++)
      {
        var curPeak = i != 0 ? nextPeak : spec[i];
        nextPeak = i + 1 != peakCount ? spec[i + 1] : default(TPeak);
        spectrumData.AddPeak(curPeak, prevPeak, nextPeak, accuracyCorrection, breakDownCurveNormalization == BreakDownCurveNormalization.None);
        prevPeak = curPeak;
      }
    }

    /// <summary>
    /// Running intensity-weighted mean of m/z: starting with (10, 100) and adding (30, 104) gives
    /// (1000 + 3120) / 40 = 103.
    /// </summary>
    internal class WeightedAccumulator
    {
      public double WeightedSum;
      public double TotalWeight;

      internal WeightedAccumulator(double intensity, double mass)
      {
        WeightedSum = mass * intensity;
        TotalWeight = intensity;
      }

      public double WeightedMean
      {
        get { return (TotalWeight > EmbeddedTable.ReadDouble(552)) ? WeightedSum / TotalWeight : EmbeddedTable.ReadDouble(560); }
      }

      internal void Accumulate(double intensity, double mass)
      {
        WeightedSum += intensity * mass;
        TotalWeight += intensity;
      }
    }

    /// <summary>
    /// Treats x as equal to y when it lies within y's accuracy scaled by tolerance.
    /// GetHashCode(peak) returns a constant because tolerance-based equality cannot give consistent
    /// hashes, so hashed collections must rely on Equals.
    /// </summary>
    internal class PeakToleranceComparer : EqualityComparer<ExMSPeak>
    {
      public PeakToleranceComparer() : this(EmbeddedTable.ReadDouble(572)) { }
      /// <summary>
      /// The field initialiser runs before the constructor body, so a value passed to the
      /// parameterised constructor replaces it.
      /// </summary>
      private readonly double tolerance = EmbeddedTable.ReadDouble(580);
      public PeakToleranceComparer(double tolerance)
      {
        this.tolerance = tolerance;
      }

      public override bool Equals(ExMSPeak x, ExMSPeak y)
      {
        return x.IsSimilarAs(y.Mass, y.Accuracy * tolerance, tolerance);
      }

      public override bool Equals(object obj)
      {
        return base.Equals(obj);
      }

      public override int GetHashCode()
      {
        return base.GetHashCode();
      }

      public override int GetHashCode(ExMSPeak peak)
      {
        return 0;
      }
    }
  }
}

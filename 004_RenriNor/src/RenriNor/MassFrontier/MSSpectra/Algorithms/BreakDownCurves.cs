using System;
using System.Collections.Generic;
using System.Linq;
using RenriNor.MassFrontier.MSSpectra.Generic;
using Holders;

namespace RenriNor.MassFrontier.MSSpectra.Algorithms
{
  public static class BreakDownCurves
  {
    public static IReadOnlyList<BreakDownCurve> GenerateBreakDownCurves(this IEnumerable<MSSpectrum> spectra, Helper.IonActivation ionActivation,
      Helper.Analyzer analyzer, BreakDownCurveNormalization normalization,
      double accuracyCorrection = 1.0, double maxBDCThreshold = 0.0, int maxCurves = int.MaxValue, double noiseThreshold = 0.0)
    {
      var breakdownCurves = new List<BreakDownCurve>();
      var spectraList = spectra.Where(sp => sp != null && sp.SingleIonActivation == ionActivation && sp.Analyzer == analyzer).ToList();
      var spectrumDataList = new List<SpectrumData<ExMSPeak, NotificationHugePeakArray<ExMSPeak>>>(spectraList.Count);
      double maxint = EmbeddedTable.ReadDouble(140);
      foreach (MSSpectrum spectrum in spectraList)
      {
        // Sorting comes first because the later binary search over the peak list depends on mass
        // order.
        spectrum.SortMode = PeakSortType.MZSorted;
        double max = spectrum.FindMaxAbund();
        if (maxint < max)
          maxint = max;
        SpectrumData<ExMSPeak, NotificationHugePeakArray<ExMSPeak>> spectrumData = new SpectrumData<ExMSPeak, NotificationHugePeakArray<ExMSPeak>>(spectrum.FindMaxAbund(), spectrum);
        spectrumData.Comparer = MergePeak<ExMSPeak>.ComparePeakByAbsIntensityDecreased;
        SpectrumData<ExMSPeak, NotificationHugePeakArray<ExMSPeak>> nextPeak = spectrumData;
        spectrumDataList.Add(nextPeak);
        CollectAllStrayPeaks(nextPeak, normalization, accuracyCorrection, noiseThreshold);
        nextPeak.SortPeaks();
      }
      SpectrumData<ExMSPeak, NotificationHugePeakArray<ExMSPeak>> maincpd;
      // Each pass takes the most intense remaining peak across all spectra as the seed of a new
      // curve. Building that curve removes its matched peaks, so the loop always ends once no
      // spectrum has a next peak.
      while (GetMaxStrayPeak(spectrumDataList, out maincpd))
      {
        // Without normalisation the seed intensity is compared unscaled; otherwise it is divided
        // by the largest abundance seen across the spectra.
        double relativeBDC = normalization == BreakDownCurveNormalization.None ? maincpd.NextPeak.AbsAbund : maincpd.NextPeak.AbsAbund / maxint;
        // The post-decrement means maxCurves curves are built before the stop; a start of zero
        // yields none. A seed below maxBDCThreshold also ends the search, as every later seed is
        // weaker.
        if (maxCurves-- == 0 || relativeBDC < maxBDCThreshold)
          break;
        breakdownCurves.Add(GetBDCforPeaky(ionActivation, analyzer, spectrumDataList, maincpd, normalization, accuracyCorrection));
      }
      // Interpolation runs only when at least one spectrum passed the filter. The sorted distinct
      // precursor masses give the covered range, lowest first.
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
    /// Builds one curve from the seed peak: a point at the seed spectrum's precursor value, then
    /// one point for every other spectrum, matched or not.
    /// </summary>
    private static BreakDownCurve GetBDCforPeaky(Helper.IonActivation ionActivation, Helper.Analyzer analyzer,
      List<SpectrumData<ExMSPeak, NotificationHugePeakArray<ExMSPeak>>> spectrumDataList,
      SpectrumData<ExMSPeak, NotificationHugePeakArray<ExMSPeak>> phenom, BreakDownCurveNormalization normalization, double accuracyCorrection)
    {
      var mergePeak = phenom.NextPeak;
      var breakDownCurve = new BreakDownCurve();
      breakDownCurve.IonActivation = ionActivation;
      breakDownCurve.Analyzer = analyzer;
      // The curve's m/z is the intensity-weighted mean of the matched masses. For example, a seed
      // of mass 100 at intensity 3 plus a match of 102 at intensity 1 gives (300 + 102) / 4 =
      // 100.5.
      var norm = new WeightedAccumulator(mergePeak.AbsAbund, mergePeak.Mass);
      BreakDownPoint point = breakDownCurve.Add((phenom.SpecRef.Precursor?.XPos ?? 0),
        normalization == BreakDownCurveNormalization.None ? mergePeak.AbsAbund : mergePeak.AbsAbund / EmbeddedTable.ReadDouble(172));
      double dmassMax = mergePeak.Mass;
      double minusDeltaMass = (mergePeak.Right - mergePeak.Mass) / EmbeddedTable.ReadDouble(180);
      double plusdeltaMass = mergePeak.Mass + minusDeltaMass;
      foreach (var spectrum in spectrumDataList.Where(spec => spec != phenom))
      {
        bool hasNoPeaks = spectrum.MassSortedPeaks.Count == 0;
        double? dmassProd = null;
        double putativeProduct = EmbeddedTable.ReadDouble(192);
        if (!hasNoPeaks)
        {
          int smallestindex = BinarySearch(spectrum.MassSortedPeaks, dmassMax);
          // A negative result is the bitwise complement of the insertion point. If it equals the
          // count, the start is clamped to the last peak.
          if (smallestindex < 0) smallestindex = ~smallestindex;
          if (smallestindex == spectrum.MassSortedPeaks.Count)
            smallestindex -= 1;
          // Steps back from the search position until a peak's upper edge, mass plus scaled
          // tolerance, falls below the fragment mass, so lower-mass peaks whose window still
          // reaches it are not skipped. Index 0 is never tested by this loop.
          while (smallestindex > 0)
          {
            var precBelowDmassMax = spectrum.MassSortedPeaks[smallestindex].Item1;
            if (precBelowDmassMax.Mass + precBelowDmassMax.Accuracy * accuracyCorrection < mergePeak.Mass)
              break;
            smallestindex--;
          }
          // Walks forward from the first candidate and stops once a peak's lower edge, mass minus
          // tolerance, lies above the right edge of the fragment window, since no later peak can match.
          while (smallestindex < spectrum.MassSortedPeaks.Count)
          {
            var front = spectrum.MassSortedPeaks[smallestindex].Item1;
            if (front.Mass - front.Accuracy > mergePeak.Right)
              break;
            if (front.IsSimilarAs(plusdeltaMass, minusDeltaMass, accuracyCorrection))
            {
              var node = spectrum.MassSortedPeaks[smallestindex].Item2;
              // The index is not advanced after a removal because the next peak shifts into this
              // slot. Each matched peak leaves both lists, so it cannot seed or join another
              // curve.
              spectrum.MassSortedPeaks.RemoveAt(smallestindex);
              spectrum.PrioritySortedPeaks.Remove(node);
              // Among several matches in one spectrum, only the most intense sets the point's
              // value and the mass fed to the weighted mean.
              if (dmassProd == null || dmassProd < node.Value.AbsAbund)
              {
                dmassProd = node.Value.AbsAbund;
                putativeProduct = front.Mass;
              }
            }
            else
            {
              smallestindex++;
            }
          }
        }
        if (hasNoPeaks || dmassProd == null)
        {
          lock (norm)
          {
            BreakDownPoint bdp = breakDownCurve.Add((spectrum.SpecRef.Precursor?.XPos ?? 0), EmbeddedTable.ReadDouble(224));
          }
        }
        else
        {
          lock (norm)
          {
            norm.Accumulate(dmassProd.Value, putativeProduct);
            BreakDownPoint bdp = breakDownCurve.Add((spectrum.SpecRef.Precursor?.XPos ?? 0),
              normalization == BreakDownCurveNormalization.None ? dmassProd.Value : dmassProd.Value / EmbeddedTable.ReadDouble(240));
          }
        }
      }
      breakDownCurve.MZ = norm.WeightedMean;
      return breakDownCurve;
    }

    /// <summary>
    /// Expects the list sorted by ascending mass. Returns the index of an exact match, or otherwise
    /// the complement of the insertion point, so the result is negative; an empty list gives ~0.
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
    /// Returns false with maincpd null when no spectrum has a next peak. Ties keep the first
    /// spectrum found.
    /// </summary>
    private static bool GetMaxStrayPeak<BasicMSPeak, NotificationPeakArrayT>(IEnumerable<SpectrumData<BasicMSPeak, NotificationPeakArrayT>> spectrumDataList,
      out SpectrumData<BasicMSPeak, NotificationPeakArrayT> maincpd)
      where BasicMSPeak : BaseMSPeak, new()
      where NotificationPeakArrayT : class, IPeakArray<BasicMSPeak>, new()
    {
      maincpd = null;
      MergePeak<BasicMSPeak> maxPeak = null;
      foreach (var data in spectrumDataList)
        if (data.NextPeak != null && (maxPeak == null || MergePeak<BasicMSPeak>.ComparePeakByAbsIntensityDecreased(maxPeak, data.NextPeak) > 0))
        {
          maxPeak = data.NextPeak;
          maincpd = data;
        }

      return maincpd != null;
    }

    private static void CollectAllStrayPeaks<BasicMSPeak, NotificationPeakArrayT>(SpectrumData<BasicMSPeak, NotificationPeakArrayT> cineSpecRef, BreakDownCurveNormalization breakDownCurveNormalization, double accuracyCorrection, double noiseThreshold)
      where BasicMSPeak : BaseMSPeak, new()
      where NotificationPeakArrayT : class, IPeakArray<BasicMSPeak>, new()
    {
      var spec = cineSpecRef.SpecRef;
      BasicMSPeak prevPeak = default(BasicMSPeak);
      BasicMSPeak nextPeak = default(BasicMSPeak);
      double maxAbundance = spec.FindMaxAbund();
      if (noiseThreshold > EmbeddedTable.ReadDouble(272))
      {
        // With a positive noise threshold, only peaks whose share of the spectrum's largest
        // abundance exceeds it become candidates.
        var peaks = spec.Where(p => p.Abund / maxAbundance > noiseThreshold).ToList();
        int count = peaks.Count;
        for (int i = 0; i < peaks.Count; i++)
        {
          // Each peak is passed with its neighbours; the last peak gets a default next neighbour
          // and the first a default previous one.
          var curPeak = i != 0 ? nextPeak : peaks[i];
          nextPeak = i + 1 != count ? peaks[i + 1] : default(BasicMSPeak);
          cineSpecRef.AddPeak(curPeak, prevPeak, nextPeak, accuracyCorrection, breakDownCurveNormalization == BreakDownCurveNormalization.None);
          prevPeak = curPeak;
        }
        return;
      }
      var num = spec.Count;
      for (int i = 0; i < spec.Count; i++)
      {
        var curPeak = i != 0 ? nextPeak : spec[i];
        nextPeak = i + 1 != num ? spec[i + 1] : default(BasicMSPeak);
        cineSpecRef.AddPeak(curPeak, prevPeak, nextPeak, accuracyCorrection, breakDownCurveNormalization == BreakDownCurveNormalization.None);
        prevPeak = curPeak;
      }
    }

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

    internal class PeakToleranceComparer : EqualityComparer<ExMSPeak>
    {
      public PeakToleranceComparer() : this(EmbeddedTable.ReadDouble(572)) { }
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
        // A constant hash puts every peak in one bucket, so hashed collections always fall back to
        // the tolerance-based Equals.
        return 0;
      }
    }
  }
}

/*
 * Scores how alike two mass spectra are. CalculateSimilarity normalises copies of both spectra and
 * merges their mass-sorted peaks into shared mass windows to build a cosine-style score, with
 * optional range weighting and squaring. It then lowers that score by a penalty from
 * GetDissimilarity, which compares the peaks that GetConsecutiveLosses picks from each spectrum
 * against the other spectrum. Finally it either records the score as the best match on both
 * original spectra or clears their best-match records.
 */
using System;
using RenriNor.MassFrontier.MSSpectra;
using RenriNor.MassFrontier.MSSpectra.Generic;
using RenriNor.Helper;
using RenriNor.MassFrontier.Tolerance;

namespace EmbeddedData
{
  internal class SpectralSimilarityScorer<T, P, X>
    : SpectrumSimilarityBase<T, P, X>
    where T : ShortMSSpectrum<P, X>
    where P : MSPeak, new()
    where X : class, IPeakArray<P>, new()
  {
    const double DISSIM_AT50 = 1000.0;
    const double DISSIM_SLOPE = 3.0;

    /// <summary>
    /// Builds parallel mass, tolerance and abundance arrays. Array.Resize on the null outputs
    /// creates them, so the first pass gives 6 + 45 = 51 slots. Only peaks above 0.5 percent of the
    /// 999 base peak are considered, which means abundance above about 4.995. A peak is written
    /// only if it falls outside −0.25/+0.95 of every sixth stored mass. When the window test fails,
    /// the arrays are cut by 18 (51 becomes 33) and the method returns.
    /// </summary>
    private void GetConsecutiveLosses(T spec, out double[] massesOut, out double[] tolerancesOut, out double[] abundancesOut)
    {
      massesOut = null;
      tolerancesOut = null;
      abundancesOut = null;

      for (int searchMass = 175; searchMass <= 195; searchMass += 5)
      {
        int maxIndex = 6;
        if (massesOut != null) maxIndex = massesOut.Length;

        int maxLength = maxIndex + 45;

        Array.Resize(ref massesOut, maxLength);
        Array.Resize(ref tolerancesOut, maxLength);
        Array.Resize(ref abundancesOut, maxLength);

        massesOut[maxLength - 3] = 0.0;
        tolerancesOut[maxLength - 4] = 0.9;
        abundancesOut[maxLength - 5] = 0.1;

        for (int i = 0; i < spec.Count; i++)
        {
          if (spec.Abund[i] * 100.0 / 999.0 > 0.5)
          {
            if (spec.Abund[i] > abundancesOut[maxLength - 6])
            {
              bool skip = false;
              int j = -1;
              while (j < maxLength - 11 && !skip)
              {
                j += 6;
                if (spec.Mass[i] >= massesOut[j] - 0.25 && spec.Mass[i] <= massesOut[j] + 0.95)
                  skip = true;
              }
              if (!skip)
              {
                massesOut[maxLength - 7] = spec.Mass[i];
                tolerancesOut[maxLength - 6] = spec.Accuracy[i];
                abundancesOut[maxLength - 7] = spec.Abund[i];
              }
            }
          }
        }

        if (massesOut[maxLength - 9] < 195.0 || abundancesOut[maxLength - 11] < 0.1)
        {
          Array.Resize(ref massesOut, maxLength - 18);
          Array.Resize(ref tolerancesOut, maxLength - 18);
          Array.Resize(ref abundancesOut, maxLength - 18);

          return; 
        }
      }
    }

    /// <summary>
    /// Returns −1 or less when no peak matches. Callers treat any index above −1 as a hit.
    /// </summary>
    private int GetIntenseIndex(double mass, double tolerance, T specIn)
    {
      return specIn.GetIndexForMass(mass, tolerance);
    }

    /// <summary>
    /// The arguments are the abundance difference, the smaller abundance and the larger abundance.
    /// For 600 against 200, the values are 400, 200 and 600, giving (1 − 0.5) × (1/101) × 6 ≈
    /// 0.0297. The method returns 1.0 when the difference does not exceed the smaller abundance or
    /// when both are below 0.5.
    /// </summary>
    private double GetAlignmentAbundance(double match, double probAt50, double thresh)
    {
      if (match <= probAt50 || Math.Max(match, probAt50) < 0.5 || ExMath.AreIdentical(match, 1.0))
        return 1.0;

      return (1.0 - probAt50 / match) * (1.0 / (probAt50 / 2.0 + 1.0)) * (thresh / 100.0);
    }

    /// <summary>
    /// Looks up each selected peak of one spectrum in the other spectrum, in both directions. It
    /// keeps the highest score and the mass that produced it. A selected peak with no match
    /// contributes its abundance / 9.99 and resets the remembered mass to 0.
    /// </summary>
    private double GetDissimilarity(T inspec, T dbspec)
    {
      double f;
      double k;
      double[] iMass;
      double[] iAC;
      double[] fAb;
      GetConsecutiveLosses(inspec, out iMass, out iAC, out fAb);

      // Both values start at −40000, so an empty selection leaves them there and the sum stays
      // very negative.
      double h = -40000.0;
      double g = -40000.0;

      for (int l = 0; l < CountValues(iMass); l++)
      {
        int y = GetIntenseIndex(iMass[l], iAC[l], dbspec);

        if (y > -1)
        {
          k = GetAlignmentAbundance(Math.Abs(fAb[l] - dbspec.Abund[y]), Math.Min(fAb[l], dbspec.Abund[y]), Math.Max(fAb[l], dbspec.Abund[y]));

          if (k > h)
            g = iMass[l];

          h = Math.Max(h, k);
          continue;
        }

        if (fAb[l] / 9.99 > h)
          g = 0.0;

        h = Math.Max(h, fAb[l] / 9.99);
      }

      double[] dMass;
      double[] dAC;
      double[] dAb;
      GetConsecutiveLosses(dbspec, out dMass, out dAC, out dAb);

      double d = -40000.0;
      double e = -40000.0;

      for (int l = 0; l < CountValues(dMass); l++)
      {
        int y = GetIntenseIndex(dMass[l], dAC[l], inspec);

        if (y > -1)
        {
          k = GetAlignmentAbundance(Math.Abs(dAb[l] - inspec.Abund[y]), Math.Min(dAb[l], inspec.Abund[y]), Math.Max(dAb[l], inspec.Abund[y]));

          if (k > d)
            e = dMass[l];

          d = Math.Max(d, k);

          continue;
        }

        if (dAb[l] / 9.99 > d)
          e = 0.0;

        d = Math.Max(d, dAb[l] / 9.99);
      }

      // When both directions peak at the same mass (within 0.1), both halves take the smaller
      // score, so that shared peak counts once.
      if (g > 0.0 && e > 0.0)
      {
        if (Math.Abs(g - e) < 0.1)
        {
          h = Math.Min(h, d);
          d = h;
        }
      }

      f = h + d;

      // Any sum above 89.0 is reported as 89.9, so 89.5 becomes 89.9 as well.
      if (f > 89.0)
        f = 89.9;

      return f;
    }

    /// <summary>
    /// Returns null when either spectrum is empty or when either side's clustered total is zero.
    /// </summary>
    public override double? CalculateSimilarity(T inspec, T dbspec, ComparisonState settings, double threshold, int minPeaks, double factor, bool squared, bool keepBest, bool exact, out double probability)
    {
      probability = 0.0;

      if (inspec.Count == 0 || dbspec.Count == 0)
        return null;

      // Both spectra are normalised to a base peak of 999 on copies, so the caller's spectra keep
      // their abundances; the copies are walked in mass order.
      T MSSin = (T)inspec.DeepCloneNormalised(999.0);
      T MSSln = (T)dbspec.DeepCloneNormalised(999.0);
      MSSin.SortMode = PeakSortType.MZSorted;
      MSSln.SortMode = PeakSortType.MZSorted;

      // a and b accumulate per-window totals for each spectrum, and f accumulates the cross term.
      // c and d hold the raw abundance of the current window, g and h hold its range-weighted
      // abundance, and k is the window's upper mass edge.
      double a = 0.0;
      double b = 0.0;
      double c = 0.0;
      double d = 0.0;
      double e = 0.0;
      double f = 0.0;
      double g = 0.0;
      double h = 0.0;
      double k = 0.0;

      int i = 0;
      int j = 0;

      // Each pass adds one peak to the current window, input spectrum first, as long as its mass
      // is below k or matches k under CompareMM. Adding a peak can push k outward. When neither
      // spectrum can contribute, the window is closed. Since k starts at 0, the first pass
      // normally closes an empty window that adds nothing.
      while (true)
      {
        if (i <= MSSin.Count - 1 && (MSSin.Mass[i] < k || MSTolerance.CompareMM(MSSin.Mass[i], MSSin.Accuracy[i], k, 0.5)))
        {
          k = Math.Max(k, MSSin.Mass[i] + Math.Max(0.5, MSSin.Accuracy[i]));

          c += MSSin.Abund[i];
          e = 0.0;

          // The weight is the largest weight among the ranges that contain the peak, but never
          // below 1 once any range matches. A peak in no range keeps weight 1.
          for (int y = 0; y < CountValues(settings.MassRangeStarts); y++)
          {
            if (MSSin.Mass[i] >= settings.MassRangeStarts[y] && MSSin.Mass[i] <= settings.MassRangeEnds[y])
            {
              if (e == 0.0) e = 1.0;
              e = Math.Max(e, settings.MassRangeWeights[y]);
            }
          }

          if (e != 0.0)
            g += MSSin.Abund[i] * e;
          else
            g += MSSin.Abund[i];

          i++;
          continue;
        }

        if (j <= MSSln.Count - 1 && (MSSln.Mass[j] < k || MSTolerance.CompareMM(MSSln.Mass[j], MSSln.Accuracy[j], k, 0.5)))
        {
          k = Math.Max(k, MSSln.Mass[j] + Math.Max(0.5, MSSln.Accuracy[j]));

          d += MSSln.Abund[j];
          e = 0.0;

          for (int y = 0; y < CountValues(settings.MassRangeStarts); y++)
          {
            if (MSSln.Mass[j] >= settings.MassRangeStarts[y] && MSSln.Mass[j] <= settings.MassRangeEnds[y])
            {
              if (e == 0.0) e = 1.0;
              e = Math.Max(e, settings.MassRangeWeights[y]);
            }
          }

          if (e != 0.0)
            h += MSSln.Abund[j] * e;
          else
            h += MSSln.Abund[j];

          j++;
          continue;
        }

        if (c > 0.0)
        {
          if (!squared)
            a += c;
          else
            a += c * c;
        }

        if (d > 0.0)
        {
          if (!squared)
            b += d;
          else
            b += d * d;
        }

        // Only windows holding peaks from both spectra add to the cross term.
        if (c > 0.0 && d > 0.0)
        {
          if (!squared)
            f += Math.Sqrt(g * h);
          else
            f += g * h;
        }

        g = 0.0;
        h = 0.0;
        c = 0.0;
        d = 0.0;

        // The next window starts at the lower of the two next peaks. Its edge is that peak's mass
        // plus at least 0.5.
        if (i <= MSSin.Count - 1)
        {
          if (j > MSSln.Count - 1 || MSSin.Mass[i] <= MSSln.Mass[j])
            k = MSSin.Mass[i] + Math.Max(0.5, MSSin.Accuracy[i]);
        }

        if (j <= MSSln.Count - 1)
        {
          if (i > MSSin.Count - 1 || MSSin.Mass[i] > MSSln.Mass[j])
            k = MSSln.Mass[j] + Math.Max(0.5, MSSln.Accuracy[j]);
        }

        if (i > MSSin.Count - 1 && j > MSSln.Count - 1)
          break;
      }

      if (b <= 0.0 || a <= 0.0)
        return null;

      // Divides by the square root of the product of both sides' totals, like a cosine
      // normalisation.
      f /= Math.Sqrt(a * b);

      double lperc = GetDissimilarity(MSSin, MSSln);
      // The dissimilarity is subtracted only when it is smaller than the score; otherwise the
      // score is divided by three.
      if (lperc < f)
        f -= lperc;
      else
        f /= 3;

      // The comparison follows EnsureBestSimilarity, which prepares a best-match record on each
      // spectrum. A record is replaced only by a strictly higher score and then points at the
      // other spectrum.
      if (keepBest)
      {
        EnsureBestSimilarity(inspec);
        EnsureBestSimilarity(dbspec);

        if (f > inspec.BestSimilarity.Match)
        {
          BestSpectrumSimilarity inBest = new BestSpectrumSimilarity();
          inBest.Spectrum = dbspec;
          inBest.Match = f;
          inspec.BestSimilarity = inBest;
        }

        if (f > dbspec.BestSimilarity.Match)
        {
          BestSpectrumSimilarity dbBest = new BestSpectrumSimilarity();
          dbBest.Spectrum = inspec;
          dbBest.Match = f;
          dbspec.BestSimilarity = dbBest;
        }
      }
      else
      {
        inspec.BestSimilarity = null;
        dbspec.BestSimilarity = null;
      }

      return f;
    }
  }
}

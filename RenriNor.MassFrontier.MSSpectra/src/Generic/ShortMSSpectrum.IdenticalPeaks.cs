/*
 * Compares two mass spectra peak by peak, as a similarity score, as a one-to-one peak pairing, and
 * writes a spectrum's peaks to a binary stream. DistanceFactor2Test sorts both spectra by m/z,
 * optionally estimates an abundance-weighted mass shift between them, and then walks this
 * spectrum's peaks against the other's. Along the way it accumulates match sums, which it then
 * combines into a correlation-based score. FindIdenticalPeaks pairs each peak here with at most
 * one peak in the other spectrum. PeaksToStream emits a fixed header followed by each peak's own
 * serialization.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Utils = Qon2.Utils;


namespace RenriNor.MassFrontier.MSSpectra.Generic
{
  public partial class ShortMSSpectrum<TPeak, TPeakList>
    : BaseMSSpectrum<TPeak, TPeakList>
    where TPeak : MSPeak, new()
    where TPeakList : class, IPeakArray<TPeak>, new()
  {
    #region Public methods for identity search

    /// <summary>
    /// Returns a similarity built from three parts: the fraction of abundance that matched
    /// (normAbund), a correlation of paired abundances (spectCorr), and a mass-deviation penalty
    /// (secondSummatchFactorI). In non-identity mode each stage is square-rooted. absAvgDist
    /// reports the weighted relative peak tolerance, and stays 0 when nothing is compared.
    /// </summary>
    double DistanceFactor2Test(ShortMSSpectrum<TPeak, TPeakList> spec, bool identitySearch, bool applyAlignment, double abundTreshold, double accuracyFactor, out double absAvgDist)
    {
      absAvgDist = 0;
      double summatchFactorI = 0;
      double summatchFactorII = 0;
      double sumIntersectionProd = 0;

      // Both spectra are re-sorted by m/z, which also changes the caller's object. The neighbour
      // gaps read from MZ[i-1]/MZ[i+1] and the forward scans that break on the first peak too high
      // all rely on ascending mass.
      SortMode = PeakSortType.MZSorted;
      spec.SortMode = PeakSortType.MZSorted;

      // Abundances are made relative to each spectrum's own maximum, so intensity scales of the
      // two spectra do not need to agree.
      double maxAbundThis = FindMaxAbund();
      double maxAbundSpec = spec.FindMaxAbund();

      int m = 0;
      double avgMassDev = 0;
      double secondSummatchFactorI = 0;
      // These arrays hold paired abundances, not masses. Each entry holds this spectrum's scaled
      // abundance in peakMass and the other's in peakMatch, and unmatched peaks get DOUBLE_EPS on
      // the missing side.
      double[] peakMass = new double[Count + spec.Count];
      double[] peakMatch = new double[Count + spec.Count];
      // Marks peaks of spec already counted into summatchFactorII, so a spec peak matched by
      // several peaks here adds its abundance only once.
      BitArray matchedPeaks = new BitArray(spec.Count, false);
      double massDev = 0;

      // The shift estimate is a weighted mean of (this mass − spec mass) over all candidate pairs
      // that pass the tolerance test.
      if (applyAlignment)
      {
        double shiftWeightSum = 0;
        for (int i = 0; i < Count; i++)
        {
          TPeak peak = this[i];
          double peakAbundThis = peak.Abund / maxAbundThis;
          if (peakAbundThis < abundTreshold)
            continue;
          double peakMassThis = peak.Mass;
          double tolerThis = peak.Accuracy * accuracyFactor;
          int j = spec.GetIndexForMass(Math.Sign(abundTreshold), peakMassThis, tolerThis, identitySearch, Constants.DEF_LARGEST_MASS_DIFF * accuracyFactor);
          if (j >= 0)
            for (int k = j; k < spec.Count; k++)
            {
              peak = spec[k];
              double peakMassSpec = peak.Mass;
              double tolerSpec = peak.Accuracy * accuracyFactor * Constants.DEF_LARGEST_MASS_DIFF;
              double peakAbundSpec = peak.Abund / maxAbundSpec;
              if (peakAbundSpec < abundTreshold)
                continue;
              if (!Qon2.Utils.Global.SmallerX(peakMassThis, tolerThis, peakMassSpec, tolerSpec))
                break;
              // The weight is capped at Math.Sign(abundTreshold). With a positive threshold,
              // relative abundances 0.4 and 0.8 give min(1.2, 1) = 1. With a zero threshold every
              // weight is 0, so no shift is applied.
              massDev += (peakMassThis - peakMassSpec) * Math.Min(peakAbundThis + peakAbundSpec, Math.Sign(abundTreshold));
              shiftWeightSum += Math.Min(peakAbundThis + peakAbundSpec, Math.Sign(abundTreshold));
            }
        }
        // Without this guard an empty or zero-weight sum would divide by zero; massDev then stays
        // at its unscaled value.
        if (!(Math.Abs(shiftWeightSum) < Constants.DOUBLE_EPS)) massDev /= shiftWeightSum;
      }

      for (int i = 0; i < Count; i++)
      {
        TPeak peak = this[i];
        // This spectrum's masses are shifted by massDev before matching, and the neighbour masses
        // below are shifted the same way, so the gaps between peaks are unchanged.
        double peakMassOriginal = peak.Mass - massDev;
        double peakMass0;
        // The tolerance comes from the peak's accuracy and the gap to its neighbours, combined via
        // GreaterZero. A lone peak has no neighbours and uses accuracy × accuracyFactor alone.
        if (i == 0)
          if (Count <= 1)
            peakMass0 = peak.Accuracy * accuracyFactor;
          else
            peakMass0 = Qon2.Utils.Global.GreaterZero(peak.Accuracy * accuracyFactor, Constants.DEF_DIST_FACTOR * (MZ[i + 1] - massDev - peakMassOriginal));
        else if (i == Count - 1)
          peakMass0 = Qon2.Utils.Global.GreaterZero(peak.Accuracy * accuracyFactor, Constants.DEF_DIST_FACTOR * (peakMassOriginal - (MZ[i - 1] - massDev)));
        else
          peakMass0 = Qon2.Utils.Global.GreaterZero(peak.Accuracy * accuracyFactor, Constants.DEF_DIST_FACTOR * Qon2.Utils.Global.GreaterZero(peakMassOriginal - (MZ[i - 1] - massDev), MZ[i + 1] - massDev - peakMassOriginal));

        // The abundance is scaled to 0–100, so the threshold test divides by 100. For example,
        // abundance 30 with a maximum of 200 gives 15, that is 0.15, which is skipped at a
        // threshold of 0.2.
        double peakAbund = 100 * peak.Abund / maxAbundThis;
        if (peakAbund / 100 < abundTreshold)
          continue;
        // summatchFactorI sums every above-threshold abundance here, whether or not it matches; it
        // forms part of the normAbund denominator.
        summatchFactorI += peakAbund;

        // d1d2 stays true until this peak's first match. It ensures the peak's abundance enters
        // summatchFactorII once, and it marks the peak as unmatched after the scan.
        bool d1d2 = true;
        int j = spec.GetIndexForMass(Math.Sign(abundTreshold), peakMassOriginal, peakMass0, identitySearch, accuracyFactor);
        if (j >= 0)
          for (int k = j; k < spec.Count; k++)
          {
            peak = spec[k];
            double peakMassSpec = peak.Mass;
            double peakAbundSpec = 100 * peak.Abund / maxAbundSpec;
            if (peakAbundSpec / 100 < abundTreshold)
              continue;
            double PeakMass1;
            if (k == 0)
              if (spec.Count <= 1)
                PeakMass1 = peak.Accuracy * accuracyFactor;
              else
                PeakMass1 = Qon2.Utils.Global.GreaterZero(peak.Accuracy * accuracyFactor, Constants.DEF_DIST_FACTOR * (spec.MZ[k + 1] - peakMassSpec));
            else if (k == spec.Count - 1)
              PeakMass1 = Qon2.Utils.Global.GreaterZero(peak.Accuracy * accuracyFactor, Constants.DEF_DIST_FACTOR * (peakMassSpec - spec.MZ[k - 1]));
            else
              PeakMass1 = Qon2.Utils.Global.GreaterZero(peak.Accuracy * accuracyFactor, Constants.DEF_DIST_FACTOR * Qon2.Utils.Global.GreaterZero(peakMassSpec - spec.MZ[k - 1], spec.MZ[k + 1] - peakMassSpec));

            // Every spec peak passing the tolerance test adds a pair, so one peak here can produce
            // several entries.
            if (Qon2.Utils.Global.SmallerX(peakMassOriginal, peakMass0, peakMassSpec, PeakMass1))
            {
              m = m + 1;
              CheckLen(m, ref peakMass, ref peakMatch);
              peakMass[m - 1] = peakAbund;
              peakMatch[m - 1] = peakAbundSpec;

              if (d1d2)
              {
                summatchFactorII = summatchFactorII + peakAbund;
                d1d2 = false;
              }

              if (!matchedPeaks[k])
              {
                matchedPeaks[k] = true;
                summatchFactorII = summatchFactorII + peakAbundSpec;
              }

              double wgMass;
              // In identity mode the weight also multiplies both masses, so pairs at higher m/z
              // weigh more.
              if (identitySearch)
                wgMass = peakAbund * peakAbundSpec * peakMassOriginal * peakMassSpec;
              else
                wgMass = peakAbund * peakAbundSpec;

              absAvgDist += wgMass * Math.Abs(Constants.DEF_DIST_FACTOR * (peakMass0 + PeakMass1) / (peakMassOriginal + peakMassSpec));
              avgMassDev += wgMass;
              // With tolerances at or below accuracyFactor, a pair adds its full weight only when
              // the mass difference exceeds accuracyFactor. Otherwise it adds its weight scaled by
              // |mass difference| / smaller tolerance. sumIntersectionProd always gets the full
              // weight.
              if (Qon2.Utils.Global.SmallerX(Math.Min(peakMass0, PeakMass1), accuracyFactor))
              {
                if (!Qon2.Utils.Global.SmallerX(peakMassOriginal - peakMassSpec, accuracyFactor))
                  secondSummatchFactorI += wgMass;
              }
              else
                secondSummatchFactorI += wgMass * Math.Abs((peakMassOriginal - peakMassSpec) / Math.Min(peakMass0, PeakMass1));
              sumIntersectionProd += wgMass;
            }
            else if (peakMassSpec > peakMassOriginal + peakMass0)
              break;
          }
        // An unmatched peak adds its full weight to both sums, which pushes the deviation ratio
        // toward 1, that is, toward dissimilarity.
        if (d1d2)
        {
          double wgMass;
          if (identitySearch)
            wgMass = peakAbund * peakAbund * peakMassOriginal * peakMassOriginal;
          else
            wgMass = peakAbund * peakAbund;
          secondSummatchFactorI += wgMass;
          sumIntersectionProd += wgMass;

          m = m + 1;
          CheckLen(m, ref peakMass, ref peakMatch);
          peakMass[m - 1] = peakAbund;
          peakMatch[m - 1] = Constants.DOUBLE_EPS;
        }
      }

      // Spec peaks never matched are treated the same way, with DOUBLE_EPS standing for this
      // spectrum's side.
      for (int i = 0; i < spec.Count; i++)
      {
        if (matchedPeaks[i])
          continue;
        double peakMassSpec = spec.Mass[i];
        double peakAbundSpec = spec.GetNormAbund(i, maxAbundSpec, Constants.DOUBLE_EPS);
        if (peakAbundSpec / 100 < abundTreshold)
          continue;
        double wgMass;
        if (identitySearch)
          wgMass = peakAbundSpec * peakAbundSpec * peakMassSpec * peakMassSpec;
        else
          wgMass = peakAbundSpec * peakAbundSpec;
        secondSummatchFactorI += wgMass;
        sumIntersectionProd += wgMass;

        m = m + 1;
        CheckLen(m, ref peakMass, ref peakMatch);
        peakMass[m - 1]= Constants.DOUBLE_EPS;
        peakMatch[m - 1] = peakAbundSpec;
      }
      // Nothing above threshold in either spectrum gives a score of 0, with absAvgDist left at 0.
      if (m == 0) return 0;

      // The ratio is the weighted mismatch share. It is clamped to [0, 1] and inverted, so 1 means
      // no deviation. It is kept above zero so the final product never becomes exactly 0 from this
      // factor.
      secondSummatchFactorI = Utils.Global.Sqrt(secondSummatchFactorI / sumIntersectionProd);
      if (avgMassDev > 0) absAvgDist = Constants.DEF_DIST_FACTOR * Utils.Global.Sqrt(absAvgDist / avgMassDev);
      if (secondSummatchFactorI < Constants.DOUBLE_EPS) secondSummatchFactorI = 0;
      if (secondSummatchFactorI > 1) secondSummatchFactorI = 1;
      secondSummatchFactorI = 1 - secondSummatchFactorI;
      secondSummatchFactorI = Math.Max(secondSummatchFactorI, Constants.DOUBLE_EPS);

      double sumMatchAbund = 0;
      double normAbund;
      for (int i = 0; i < spec.Count; i++)
        if (spec.Abund[i] / maxAbundSpec >= abundTreshold)
        {
          sumMatchAbund = sumMatchAbund + spec.GetNormAbund(i, maxAbundSpec, Constants.DEF_ZERO_PEAK_INT);
        }

      // normAbund is the abundance counted as matched over the total abundance of both spectra
      // above threshold.
      normAbund = summatchFactorII / (summatchFactorI + sumMatchAbund);
      if (!identitySearch)
        normAbund = Utils.Global.Sqrt(normAbund);
      // Trims the pair arrays to the m filled entries before the correlation.
      Array.Resize(ref peakMass, m);
      Array.Resize(ref peakMatch, m);

      double spectCorr = Qon2.Utils.Calculate.SpectCorr(peakMass, peakMatch, peakMass, peakMatch);
      // The correlation is mapped through DEF_DIST_FACTOR and capped at DEF_DIST_FACTOR, then
      // blended with normAbund below.
      spectCorr = Math.Min(Constants.DEF_DIST_FACTOR, (Constants.DEF_DIST_FACTOR + spectCorr) / Constants.DEF_DIST_FACTOR);

      spectCorr = Constants.DEF_DIST_FACTOR * normAbund + (Constants.DISTANCE_FACTOR_POW - Constants.DEF_DIST_FACTOR * normAbund) * spectCorr;
      if (!identitySearch)
        spectCorr = Utils.Global.Sqrt(spectCorr);

      if (identitySearch)
        return spectCorr * secondSummatchFactorI;
      else
        return Utils.Global.Sqrt(spectCorr * secondSummatchFactorI);
    }
    #endregion

    #region Public methods for dependent search
    /// <summary>
    /// Pairs each peak here with a peak of spec found by mass and accuracy, and returns the pair
    /// count. Each spec index is used at most once, and the first peak here to claim it keeps it.
    /// Only spec is sorted, so the output follows this spectrum's current order.
    /// </summary>
    public int FindIdenticalPeaks(ShortMSSpectrum<TPeak, TPeakList> spec, bool findHighest, out int[] thisSpecI, out int[] specI)
    {
      const int M_STEP = 32;

      int m1 = 0;
      int m = 0;
      thisSpecI = new int[m + M_STEP];
      specI = new int[m + M_STEP];
      spec.SortMode = PeakSortType.MZSorted;
      HashSet<int> specList = new HashSet<int>();

      for (int i = 0; i < Count; i++)
      {
        int j = spec.GetIndexForMass(Mass[i], Accuracy[i]);
        // With findHighest, neighbours within ±Accuracy[i] on both sides are checked. The most
        // abundant one that also passes the tolerance test replaces the initial hit. The upward
        // scan starts after the current best index.
        if (j >= 0 && findHighest)
        {
          double startMass = Mass[i] - Accuracy[i];
          double endMass = Mass[i] + Accuracy[i];
          double abund = spec.Abund[j];
          int k = j - 1;
          while ((k >= 0) && (spec.Mass[k] >= startMass))
          {
            if (spec.Abund[k] > abund)
              if (Qon2.Utils.Global.SmallerX(Mass[i], Accuracy[i], spec.Mass[k], spec.Accuracy[k]))
              {
                j = k;
                abund = spec.Abund[k];
              }
            k = k - 1;
          }
          k = j + 1;
          while ((k < spec.Count) && (spec.Mass[k] <= endMass))
          {
            if (spec.Abund[k] > abund)
              if (Qon2.Utils.Global.SmallerX(Mass[i], Accuracy[i], spec.Mass[k], spec.Accuracy[k]))
              {
                j = k;
                abund = spec.Abund[k];
              }
            k = k + 1;
          }
        }

        if (j >= 0)
        {
          // A duplicate spec index is dropped rather than replacing the earlier pair.
          if (!specList.Contains(j))
          {
            bool Added = specList.Add(j);
            // Both output arrays grow together in steps of M_STEP, so indices stay aligned.
            if (m1 == thisSpecI.Length)
            {
              Array.Resize(ref thisSpecI, m1 + M_STEP);
              Array.Resize(ref specI, m1 + M_STEP);
            }
            thisSpecI[m1] = i;
            specI[m1] = j;
            m1 = m1 + 1;
          }
        }
      }
      // Trims both arrays to exactly m1 entries, so their length equals the return value.
      Array.Resize(ref thisSpecI, m1);
      Array.Resize(ref specI, m1);
      return m1;
    }
    #endregion

    #region Write/read from file
    /// <summary>
    /// Writes, in order, a leading 1, ScanNo, the first parent scan number or 0 when there is none,
    /// the peak count, and then each peak. A reader must consume the fields in this same order.
    /// </summary>
    public virtual void PeaksToStream(BinaryWriter writer)
    {
      writer.Write(1);
      writer.Write(ScanNo);
      writer.Write(HasParentScansNo ? ParentScansNo.First() : 0);
      writer.Write(Count);
      for (int i = 0; i < Count; i++)
        this[i].SavePeakToStream(writer);
    }
    #endregion
  }
}

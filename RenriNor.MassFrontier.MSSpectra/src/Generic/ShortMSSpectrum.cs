////////////////////////////////////////
//////// Version: 4.1.0  /////////
////////////////////////////////////////

using System;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;

using RenriNor.Helper;
using RenriNor.MassFrontier.Tolerance;

namespace RenriNor.MassFrontier.MSSpectra.Generic
{
    public partial class ShortMSSpectrum<TPeak, TPeakList> : BaseMSSpectrum<TPeak, TPeakList>
        where TPeak : MSPeak, new()
        where TPeakList : class, IPeakArray<TPeak>, new()
    {
        private BestSpectrumSimilarity bestSimilarity;

        #region Short spectrum binary file structure

        //
        // Version      4.1.0
        // New in ver3: added MS peakflags (if other use new ShortMSSpectrumA class and new file extensions!)
        //              added ParentSpectrumNo (int) property
        //              added ScanTime (double) property
        //              added IonizationType (byte) property
        //              added SpectrumInfo (general extention field)
        private const int ShortSpecCurMainVer = 4;  //current short spec library file struct version
        private const int ShortSpecCurSecVer = 1;  //current Fragment library file struct version
        private const int ShortSpecCurPatch = 0; //current short spec library file struct patch
        //description of current ShortSpec library file structure follows
        private const string ShortSpecMagicHeader = "RenriNor Short Spectrum";

        private const int CompatibleShortSpecMainVer = 2;//Compatible Short Spec Library Main Version
        private const int CompatibleShortSpecSecVer = 0;  //Comparible Short Spec Library Second Version
        private const int CompatibleShortSpecPatch = 0;  //Comparible Short Spec Library Patch

        #endregion

        //Short Spectrum base class - used if needed short spectra smaller than standard spectra class inherited from Generic.MSSpectrum

        private MSPeakIonType ionTypes;
        private MSPeakFlags peakFlags;

        //Implementation of Spectrum interface
        private int dbId;

        private RenriNor.Helper.CaptionedStreamableVersion version;

        private const uint ResStreamVer = 1u;
        private const uint StreamVerDouble = 2u;
        private const uint StreamVerDoubleSingle = 3u;
        private const uint StreamVerDoubleSingleParentScanNo = 4u;
        private const uint StreamVerDoubleSingleParentScanNoReduced = 5u;

        public ShortMSSpectrum()
        {
            this.ionTypes = new MSPeakIonType(this);
            this.peakFlags = new MSPeakFlags(this);
            this.bestSimilarity = null;
            version = new RenriNor.Helper.CaptionedStreamableVersion(
                ShortSpecCurMainVer, ShortSpecCurSecVer, ShortSpecCurPatch);
            this.dbId = 0;
        }

        protected override BaseMSSpectrum<TPeak, TPeakList> Alloc()
        {
            return new ShortMSSpectrum<TPeak, TPeakList>();
        }

        /// <summary>
        /// Takes the shared properties of the given spectra, as averaging and merging do.
        /// </summary>
        public void MergeProperties(IEnumerable<ShortMSSpectrum<TPeak, TPeakList>> list)
        {
            AverageSpectra.MergeProperties<TPeak, TPeakList>(this, list);
        }

        public MSPeakIonType IonType { get { return ionTypes; } }

        public MSPeakFlags PeakFlags { get { return peakFlags; } }

        #region Spectrum interface implementation

        public virtual int DbId
        {
            get { return this.dbId; }
            set { this.dbId = value; }
        }

        public CaptionedStreamableVersion Version
        {
            get { return this.version; }
            private set { this.version = value; }
        }

        /// <summary>
        /// If Similariy between MSDataNode tree and Fragment Library was found then this property holds place for storing such info.
        /// If Similarity was not found simply null.
        /// Example of use in MSDataNode:
        /// msDataNode.Spectrum.BestSimilarity.Similarity.Similarity (i.e. %)
        /// msDataNode.Spectrum.BestSimilarity.Offset (i.e. MZ offset) (structures on neighbour levels was separated by this offset for similarity calc)
        /// msDataNode.Spectrum.BestSimilarity.Label.MonoMass
        /// msDataNode.Spectrum.BestSimilarity.Label.Formula
        /// msDataNode.Spectrum.BestSimilarity.Label.IsMatched
        /// msDataNode.Spectrum.BestSimilarity.Label.MatchTypeSuper
        /// msDataNode.Spectrum.BestSimilarity.Label.ComponentFragmentId (i.e. frId) (can be -1 if no fragment similarity)
        /// msDataNode.Spectrum.BestSimilarity.Label.ComponentCompoundId (i.e. coId) (can be -1 if no compound similarity)
        /// msDataNode.Spectrum.BestSimilarity.Label.ComponentCompoundId (i.e. coId) (can be -1 if no compound similarity)
        /// msDataNode.Spectrum.BestSimilarity.Label.ComponentName (can be empty string if no compound name similarity)
        /// msDataNode.Spectrum.BestSimilarity.Label.ComponentDbId (i.e. part of global frId&coId of compound+fragment)
        /// </summary>
        public BestSpectrumSimilarity BestSimilarity { get { return this.bestSimilarity; } set { this.bestSimilarity = value; } }

        /// <summary>
        /// Use to clear similarity info (i.e. before marking tree again)
        /// </summary>
        public void ClearBestSimilarity()
        {
            this.bestSimilarity = null;
        }
        #endregion


        public bool PeakFlagsContains(int i, PeakFlag flags)
        {
            return (this.PeakFlags[i] & flags) != PeakFlag.None;
        }

        public override void Clear()
        {
            base.Clear();
            ClearShortSpec();
        }

        private void ClearShortSpec()
        {
            //Not cleared field - ionTypes
            //Not cleared field - peakFlags
            //Not cleared field - version
            this.Version = new CaptionedStreamableVersion(
                CompatibleShortSpecMainVer, CompatibleShortSpecSecVer, CompatibleShortSpecPatch);
            this.DbId = 0;
            ClearBestSimilarity();
        }

        public void ClearDBId()
        {
            this.DbId = 0;
        }


        public override void Copy(BaseMSSpectrum<TPeak, TPeakList> spec)
        {
            base.Copy(spec);
            CopyThis((ShortMSSpectrum<TPeak, TPeakList>)spec, true);
        }

        /// <summary>
        /// Copies only peaks with flag specified
        /// </summary>
        /// <param name="spec"></param>
        /// <param name="flagsToCopy"></param>
        public virtual void Copy(ShortMSSpectrum<TPeak, TPeakList> spec, PeakFlag flagsToCopy)
        {
            // Count is first sized to the full source and then trimmed to the number of peaks
            // copied, j, so slots are written only for peaks with at least one of the requested
            // flags.
            Clear();
            Count = spec.Count;
            int j = 0;
            for (int i = 0; i < spec.Count; i += 1)
            {
                if ((spec.PeakFlags[i] & flagsToCopy) != PeakFlag.None)
                    this.GetPeakRefernece(j++).Copy(spec[i]);
            }
            if (Count != j)
                Count = j;
            // Spectrum properties are copied even when no peak matched.
            CopyThis(spec, true); //copy spec properties too!!
        }


        /// <summary>
        /// spec is cast without a null check, so a null spec throws in CopyThis.
        /// </summary>
        private void CopyThis(ShortMSSpectrum<TPeak, TPeakList> spec, bool copyAllProperties = false)
        {
            var shortSpecA = spec as ShortMSSpectrum<TPeak, TPeakList>;
            //copy base data
            this.Version = shortSpecA.Version;
            this.DbId = shortSpecA.DbId;
            //It will be the best to allow copy all properties at once optionaly
            if (copyAllProperties)
                CopyProperties(spec);

            if (shortSpecA.BestSimilarity == null)
                this.BestSimilarity = null;
            else 
            {
                // An existing BestSimilarity object is reused and overwritten instead of sharing
                // the source instance.
                if (BestSimilarity == null)
                    BestSimilarity = new BestSpectrumSimilarity();
                BestSimilarity.Copy(shortSpecA.BestSimilarity);
            }
        }


        /// <summary>
        /// Normalisation reads the maximum from this spectrum, not the copy, so both must hold the
        /// same abundances; an all-zero spectrum divides by zero and gives NaN or infinity
        /// abundances.
        /// </summary>
        public virtual object DeepCloneNormalised(double norm)
        {
            var spec = Alloc();
            spec.Copy(this);
            double maxAbundance = FindMaxAbund();
            // The sort mode is set to MZ before the abundances are rescaled.
            spec.SortMode = PeakSortType.MZSorted;
            foreach (TPeak peak in spec)
                peak.Abund = norm * peak.Abund / maxAbundance;
            return spec;
        }

        /// <summary>
        /// Returns the index of the first appended peak, or 0 when spec is null, so 0 is ambiguous
        /// for an empty receiver. The sort mode is restored in finally even if copying throws.
        /// </summary>
        public int AddSpectrum(BaseMSSpectrum<TPeak, TPeakList> spec)
        {
            if (spec == null)
                return 0;
            int pos = this.Count;
            var lastSortMode = SortMode;
            try
            {
                // Count is grown with sort mode MZ and then the new slots are filled in place.
                SortMode = PeakSortType.MZSorted;
                Count += spec.Count;
                for (int i = pos; i < Count; i += 1)
                    this[i].Copy(spec[i - pos]);
            }
            finally
            {
                SortMode = lastSortMode;
            }
            return pos;
        }

        /// <summary>
        /// peaks is enumerated twice, once by Count() and once by foreach, so it must yield the
        /// same sequence each time.
        /// </summary>
        public int AddPeaks(IEnumerable<TPeak> peaks)
        {
            if (peaks == null)
                return 0;
            int pos = this.Count;
            var lastSortMode = SortMode;
            try
            {
                SortMode = PeakSortType.MZSorted;
                Count += peaks.Count();
                int i = pos;
                foreach (var peak in peaks)
                    this[i++] = peak;
            }
            finally
            {
                SortMode = lastSortMode;
            }
            return pos;
        }

        /// <summary>
        /// Scales the added peaks so that their maximum matches this spectrum's maximum, or 100
        /// when this spectrum is empty. For example, with this max 50 and added max 200, an added
        /// peak of 80 becomes 50 * 80 / 200 = 20. Added peaks keep their raw abundance when their
        /// maximum is zero.
        /// </summary>
        public int AddNormSpectrum(ShortMSSpectrum<TPeak, TPeakList> spec)
        {
            if (spec == null)
                return 0;
            // The maximum is taken before Count grows, so the new peaks do not affect it.
            double maxAbund = this.Count == 0 ? (100.0) : FindMaxAbund();
            double addMaxAbund = spec.FindMaxAbund();
            int pos = this.Count;
            Count += spec.Count;
            // Unlike AddSpectrum, the sort mode is left at MZ afterwards.
            SortMode = PeakSortType.MZSorted;
            for (int i = pos; i < Count; i += 1)
            {
                this[i].Copy(spec[i - pos]);
                if (addMaxAbund > 0.0)
                    Abund[i] = maxAbund * Abund[i] / addMaxAbund;
            }
            return pos;
        }

        /// <summary>
        /// Normalize spectrum - set maximal abundance to predefined value
        /// </summary>
        /// <param name="norm"></param>
        public void Normalize(double norm = 100.0)
        {
            double maxAbund = this.FindMaxAbund();
            if (!double.Equals(maxAbund, 0.0))
            {
                for (int i = 0; i < Count; i += 1)
                    Abund[i] = norm * Abund[i] / maxAbund;
            }
        }

        public Boolean IsUnitAccuracy
        {
            get
            {
                // A peak with accuracy below 0.0001 counts as not unit accuracy; an empty spectrum
                // returns true.
                for (int c = Count, i = 0; i < c; i += 1)
                {
                    if (Accuracy[i] < 0.0001)
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="accuracyUnit"></param>
        /// <param name="accuracyVal"></param>
        /// <param name="worstValue">true - find the worst value from all spectrum peaks, false - find the best value from all spectrum peaks</param>
        public void GetCumulativeAccuracy(out AccuracyUnit accuracyUnit, out double accuracyVal, bool worstValue = true)
        {
            accuracyUnit = AccuracyUnit.PPM;
            accuracyVal = 0.0;
            AccuracyUnit above;
            if (worstValue)
                above = AccuracyUnit.PPM;
            else
                above = AccuracyUnit.MMU;
            double? val = null;
            // Every peak is visited; an empty spectrum leaves val null and returns ppm with 0.0.
            for (int i = 0; i < Count; i++)
            {
                double check;
                // Each peak's accuracy, held in mass units, is converted to the above unit. While
                // the unit is still ppm and the worst value is wanted, the chain keeps the largest
                // tolerance seen so far; otherwise each step folds the new tolerance into the
                // running value through GetRelativeToleranceForMass.
                if (accuracyUnit == AccuracyUnit.PPM && worstValue)
                    check = Math.Max(val == null ? 0.0 : (double)val, // we need create chain from max absolute tolerance
                        MSTolerance.GetRelativeAccuracy(this.Mass[i], this.Accuracy[i], above));
                else //mDa or ppm and !worstValue
                    check = MSTolerance.GetRelativeToleranceForMass(val == null ? 0.0 : (double)val, // we need create chain from min relative tolerance
                        MSTolerance.GetRelativeAccuracy(this.Mass[i], this.Accuracy[i], above));

                val = check;

                // The first visited peak whose accuracy differs from zero by more than 0.0001
                // switches the unit to the chosen above unit. For the best value, later iterations
                // then take the relative branch; for the worst, the unit stays ppm.
                if (accuracyUnit == AccuracyUnit.PPM && (!ExMath.AreIdentical(Accuracy[i], 0.0, 0.0001)))
                {
                    accuracyUnit = above;
                }
            }
            // When val has a value, the reported unit is always the above unit: ppm for the worst
            // value and mmu for the best.
            if (accuracyUnit != AccuracyUnit.Unknown)
            {
                Debug.Assert(!val.HasValue || AccuracyUnit.PPM == accuracyUnit || AccuracyUnit.MMU == accuracyUnit);
                if (val.HasValue)
                {
                    accuracyUnit = above;
                    accuracyVal = val.Value;
                }
            }
        }

        public void SetCumulativeAccuracy(AccuracyUnit accuracyUnit, double accuracyVal)
        {
            for (int i = 0; i < Count; i += 1)
            {
                Accuracy[i] = MSTolerance.GetAccuracy(this.Mass[i], accuracyVal, accuracyUnit);
            }
        }

        public void ForceTolerance(AccuracyUnit accuracyUnit, double accuracyVal)
        {
            SetCumulativeAccuracy(accuracyUnit, accuracyVal);
        }

        public void SetCumulativeResolution(AccuracyUnit resolutionUnit, double resolutionVal)
        {
            for (int i = 0; i < Count; i += 1)
            {
                Resolution[i] = MSTolerance.GetAccuracy(this.Mass[i], resolutionVal, resolutionUnit);
            }
        }

        public double FindMaxAbund(PeakFlag flags)
        {
            double maxAbund = 0.0;
            for (int i = 0, c = Count; i < c; i += 1)
            {
                if ((this[i].PeakFlags & flags) != PeakFlag.None)
                {
                    if (Abund[i] > maxAbund)
                        maxAbund = Abund[i];
                }
            }
            return maxAbund;
        }

        /// <summary>
        /// Adds new peak
        /// </summary>
        /// <param name="mz"></param>
        /// <param name="abund"></param>
        /// <param name="sort">sort peaks after adding new peak (may be slow if spec is big)</param>
        public void AddPeak(double mz, double abund, bool sort)
        {
            // The sort mode is locked while Count grows and fields are written, so no reordering
            // happens until the optional Sort.
            int i = this.Count;
            LockSortMode();
            try
            {
                Count = 1 + i;
                Mass[i] = mz;
                Abund[i] = abund;
            }
            finally
            {
                UnlockSortMode();
            }
            if (sort)
                Sort();
        }

        /// <summary>
        /// Adds new peak
        /// </summary>
        /// <param name="mz"></param>
        /// <param name="abund"></param>
        /// <param name="sort">sort peaks after adding new peak (may be slow if spec is big)</param>
        public void AddPeak(double mz, double accuracy, double resolution, double abund, bool sort)
        {
            int i = this.Count;
            LockSortMode();
            try
            {
                Count = 1 + i;
                Mass[i] = mz;
                Abund[i] = abund;
                Accuracy[i] = accuracy;
                Resolution[i] = resolution;
            }
            finally
            {
                UnlockSortMode();
            }
            if (sort)
                Sort();
        }

        /// <summary>
        /// Adds new peak
        /// </summary>
        /// <param name="mz"></param>
        /// <param name="accuracy"></param>
        /// <param name="resolution"></param>
        /// <param name="abund"></param>
        /// <param name="peakFlag"></param>
        /// <param name="sort">sort peaks after adding new peak (may be slow if spec is big)</param>
        public void AddPeak(double mz, double accuracy, double resolution, double abund, PeakFlag peakFlag, bool sort)
        {
            int i = this.Count;
            LockSortMode();
            try
            {
                Count = 1 + i;
                Mass[i] = mz;
                Abund[i] = abund;
                Accuracy[i] = accuracy;
                Resolution[i] = resolution;
                PeakFlags[i] = peakFlag;
            }
            finally
            {
                UnlockSortMode();
            }
            if (sort)
                Sort();
        }

        /// <summary>
        /// Deletes peak from list
        /// </summary>
        /// <param name="i"></param>
        public void DeletePeak(int i)
        {
            // Later peaks are shifted down one slot under a locked sort mode, so indices above i
            // drop by one. The index is not range-checked.
            LockSortMode();
            try
            {
                for (; i < Count - 1; i += 1)
                    CopyPeak(i + 1, i);
                Count -= 1;
            }
            finally
            {
                UnlockSortMode();
            }
        }

        /// <summary>
        /// Renames DeletePeak to RemovePeak for better usugae and readability.
        /// </summary>
        /// <param name="i"></param>
        public void RemovePeak(int i)
        { 
            DeletePeak(i);
        }

        public void CopyPeak(int src, int dest)
        {
            this[dest] = this[src];
        }

        public void MergePeaks(int src, int dest, bool cumulateAbundances)
        {
            // The destination peak is fetched, merged and written back, because the indexer may
            // return a copy.
            var p =  this[dest];
            p.Merge(this[src], cumulateAbundances);
            this[dest] = p;
        }

        public double GetNormAbund(int i, double maxAbund, double norm = 100.0)
        {
            return GetNormAbund(this[i], maxAbund, norm);
        }

        public double GetNormAbund(TPeak peak, double maxAbund, double norm = 100.0)
        {
            return maxAbund > 0.0 ? (norm * peak.Abund / maxAbund) : 0.0;
        }

        public int MinPrecision
        {
            get
            {
                if (Count == 0)
                    return 0;
                // 1000000 is the starting value for the minimum; precisions at or above it return
                // 1000000.
                int minP = 1000000;
                for (int i = 0; i < Count; i += 1)
                {
                    if (Precision[i] < minP)
                        minP = Precision[i];
                }
                return minP;
            }
        }

        public int MaxPrecision
        {
            get
            {
                if (Count == 0)
                    return 0;
                // Precisions that are all negative make this return 0.
                int maxP = 0;
                for (int i = 0; i < Count; i += 1)
                {
                    if (Precision[i] > maxP)
                        maxP = Precision[i];
                }
                return maxP;
            }
        }

        public void SetAllPeaksFlags(PeakFlag peakFlagsToSet)
        {
            for (int i = 0; i < Count; i += 1)
                PeakFlags[i] = peakFlagsToSet;
        }

        public virtual void ClearAllPeaksFlags(PeakFlag peakFlagsToRemove = PeakFlag.None)
        {
            var lastSortMode = this.SortMode;
            try
            {
                // Sorting is turned off while peaks are rewritten one by one so that indices stay
                // stable, then restored in finally.
                this.SortMode = PeakSortType.Unsorted;
                for (int i = 0; i < Count; i += 1)
                {
                    TPeak peak = this[i];
                    peak.ClearPeakFlags(peakFlagsToRemove);
                    this[i] = peak;
                }
            }
            finally
            {
                this.SortMode = lastSortMode;
            }
        }

        /// <summary>
        /// With None, any peak that has any flag counts; otherwise only peaks sharing a requested
        /// flag count.
        /// </summary>
        public bool HasExplainedPeaks(PeakFlag peakFlagsToSearch = PeakFlag.None)
        {
            if (peakFlagsToSearch == PeakFlag.None)
            {
                for (int i = 0; i < Count; i += 1)
                {
                    if(PeakFlags[i] != PeakFlag.None)
                        return true;
                }
            }
            else
            {
                for (int i = 0; i < Count; i++)
                {
                    if ((PeakFlags[i] & peakFlagsToSearch) != PeakFlag.None)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The result is the flagged share of total abundance, for example 30 out of 120 gives
        /// 0.25; a zero total with a nonzero count gives NaN.
        /// </summary>
        public double GetExplainedPeaksFactor(PeakFlag peakFlagsToSearch)
        {
            if (Count == 0)
                return 0.0;
            double explained = 0.0;
            double total = 0.0;
            for (int i = 0; i < Count; i += 1)
            {
                total += Abund[i];
                if ((PeakFlags[i] & peakFlagsToSearch) != PeakFlag.None)
                    explained += Abund[i];
            }
            return explained / total;
        }

        public bool IdenticalPeaks(ShortMSSpectrum<TPeak, TPeakList> spec)
        {
            // Peaks are compared index by index, so both spectra must use the same peak order.
            if (this.ScanNo != spec.ScanNo
                || !object.Equals(Ids, spec.Ids)
                || !object.Equals(ParentScansNo, spec.ParentScansNo)
                || this.Count != spec.Count)
                return false;
            var maxAbund = FindMaxAbund();
            var addMaxAbund = spec.FindMaxAbund();
            for (int i = 0; i < Count; i++)
            {
                // Masses must match within 0.0001, abundances normalised to 100 within 0.01, and
                // accuracies within 0.00001.
                if (!ExMath.AreIdentical(Mass[i], spec.Mass[i], 0.0001)
                    || !ExMath.AreIdentical(this.GetNormAbund(i, maxAbund, 100.0), spec.GetNormAbund(i, addMaxAbund, 100.0), 0.01)
                    || !ExMath.AreIdentical(Accuracy[i], spec.Accuracy[i], 0.00001))
                    return false;
            }
            return true;
        }

        public double CalcThresholdValue(MSThresholdMethod method, double strength)
        {
            switch (method)
            {
                case MSThresholdMethod.Median:
                    return CalcMedianThreshold(strength);
                case MSThresholdMethod.LinearFit:
                    return CalcLinearFitThreshold(strength);
                case MSThresholdMethod.Histogram:
                    return CalcHistogramThreshold(strength);
                case MSThresholdMethod.Combined:
                    // The linear-fit strength is derived as strength percent of the largest abundance; for
                    // example, a largest abundance of 500 and strength 2 gives 10.
                    return CalcCombinatedThresholdValue(strength, (FindMaxAbund() / 100.0) * strength);
                case MSThresholdMethod.Manual:
                default:
                    return 0.0;
            }
        }


        /// <summary>
        /// Calc threshold value - cut off - if maximumValue see
        /// </summary>
        /// <param name="histogramStrength">histogram strength - normaly from 0 to 10</param>
        /// <param name="linearFitStrength">linear fit strength - normaly from 0 to 10 x maximum threshold value (maximumValue / 100.0) * linearFitStrength</param>
        /// <returns></returns>
        public double CalcCombinatedThresholdValue(double histogramStrength = 1.0, double linearFitStrength = 2.0)
        {
            // The higher of the histogram and linear-fit thresholds is returned.
            double histVal = CalcThresholdValue(MSThresholdMethod.Histogram, histogramStrength);
            double linearVal = CalcThresholdValue(MSThresholdMethod.LinearFit, linearFitStrength);
            return Math.Max(histVal, linearVal);
        }
    }
}

/*
 * Holds a mass spectrum's peaks with their acquisition metadata, and parses scan-filter strings
 * into polarity, analyzer, scan type, ionization method and mass range. Peaks stay in _peaks in
 * storage order, while mzSort and abundSort hold storage indices in ascending mass and ascending
 * abundance order. The indexer and the per-field accessors read through whichever of these
 * permutations SortMode selects. LastSortedPeakIndex records how far the permutations are current:
 * writes that may change order lower it, IsSorted compares it with Count - 1, and selecting a
 * sorted mode re-sorts when it is stale. The search helpers switch to mass order temporarily, then
 * restore the caller's mode and map their results back by peak.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RenriNor.Helper;
using RenriNor.Interfaces;
using RenriNor.MassFrontier.Tolerance;

namespace RenriNor.MassFrontier.MSSpectra.Generic
{
	public partial class BaseMSSpectrum<TPeak, TPeakList> : IEnumerable<TPeak>, IDeepCloneable
		where TPeakList : class, IPeakArray<TPeak>, new()
		where TPeak : BaseMSPeak, new()
	{
		public const double CenterIsolationWidthTolerance = 0.1;
		public const int PeakPatternMaxCount = 3;
		public const double PeakPatternMinIntensity = 0.5;
		#region Protected fields

		protected TPeakList _peaks = new TPeakList();
		private readonly MSPeakMass masses;
		private readonly MSPeakAbund abundances;
		private readonly MSPeakAccuracy accuracies;
		private readonly MSPeakResolution resolutions;
		private readonly MSPeakPrecision precision;
		private HugeArray<int> mzSort = new HugeArray<int>(true);
		private HugeArray<int> abundSort = new HugeArray<int>(true);
		private int lastSortedPeakIndex = 0;
		private PeakSortType sortMode = PeakSortType.Unsorted;
		private int sortModeRef = 0;

		#endregion

		#region private fields

		private Polarity _polarity = Polarity.Unknown;
		private Analyzer _analyzer;
		private XPositionInfo? _precursor = null;
		private IonActivations _ionActivations = new IonActivations();
		private Postprocessing _postprocessing = Postprocessing.Raw;
		private MSSpectrumKind _spectrumKind = MSSpectrumKind.SingleFile;
		private int _scanNo = 0;
		private Ids _parentScansNo;
		private Ids _ids = null;

		#endregion

		#region BaseMSSpectrum

		public BaseMSSpectrum()
		{
			// Each accessor is bound to this instance, so Mass[i], Abund[i] and the others always
			// index through this spectrum's current sort view.
			masses = new MSPeakMass(this);
			abundances = new MSPeakAbund(this);
			accuracies = new MSPeakAccuracy(this);
			resolutions = new MSPeakResolution(this);
			precision = new MSPeakPrecision(this);
		}

		#endregion

		#region Static methods

		public static bool GetMassRange(string filter, out MassRange massRange)
		{
			// Only the first bracketed range is read. For "[50.00-500.00]", i is 0, j is 13, the
			// dash is at 6, s1 is "50.00" and s2 is "500.00". The dash search covers only '[' up
			// to two places before ']', so "[50-]" finds no dash. Every failure returns false with
			// a default MassRange.
			if (filter == null) {
				massRange = new MassRange();
				return false;
			}
			int i = filter.IndexOf('[');
			if (i < 0) {
				massRange = new MassRange();
				return false;
			}
			int j = filter.IndexOf(']', i + 1);
			if (j - i - 1 <= 0) {
				massRange = new MassRange();
				return false;
			}
			int k = filter.IndexOf('-', i, j - i - 1);
			if (k < 0) {
				massRange = new MassRange();
				return false;
			}
			string s1 = filter.Substring(i + 1, k - i - 1);
			string s2 = filter.Substring(k + 1, j - k - 1);
			double ds1, ds2;
			// Leading spaces are accepted, but a sign, an exponent or a trailing space before the
			// dash makes parsing fail. The en-US culture fixes '.' as the decimal point.
			var ns = NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingWhite;
			var cultureInfo = CultureInfo.CreateSpecificCulture("en-us");
			if (double.TryParse(s1, ns, cultureInfo, out ds1))
				if (double.TryParse(s2, ns, cultureInfo, out ds2)) {
					massRange = new MassRange(ds1, ds2);
					return true;
				}
			massRange = new MassRange();
			return false;
		}

		public static Polarity GetPolarity(string filter)
		{
			// Positive is tested first, so a filter that contains both " +" and " -" is reported
			// as Positive.
			if (filter == null) return Polarity.Unknown;
			else if (IsPositive(filter)) return Polarity.Positive;
			else if (IsNegative(filter)) return Polarity.Negative;
			else return Polarity.Unknown;
		}

		public static bool? IsCentroid(string filter)
		{
			// The markers are the space-delimited " c " and " p ". The result is null when neither
			// appears, and true when " c " is present, even if " p " also is.
			bool ret1 = filter.Contains(" c ");
			bool ret2 = filter.Contains(" p ");
			if (ret2 || ret1) {
				return ret1;
			}
			return null;
		}

		public static bool? IsProfile(string filter)
		{
			// Uses the same markers as IsCentroid. It reports whether " p " is present, or null
			// when neither marker is.
			bool ret1 = filter.Contains(" c ");
			bool ret2 = filter.Contains(" p ");
			return ret2 || ret1 ?
				(bool?)ret2 :
				null;
		}

		public static bool IsPositive(string filter) 
		{
			// A " +" anywhere in the filter, or a leading "+ " on a filter of at least five
			// characters, marks it as positive. The ordinal search ignores culture.
			return filter == null ?
				false :
				(filter.IndexOf(" +", System.StringComparison.Ordinal) >= 0 || (filter.Length >= 5 && filter[0] == '+' && filter[1] == ' '));
		}

		public static bool IsNegative(string filter)
		{
			return filter == null ?
				false :
				(filter.IndexOf(" -", System.StringComparison.Ordinal) >= 0 || (filter.Length >= 5 && filter[0] == '-' && filter[1] == ' '));
		}

		public static Analyzer GetAnalyzer(string filter)
		{
			// IT is checked before FT. A filter that names only TQMS, SQMS, TOFMS or Sector gives
			// Unknown.
			if (filter == null) return Analyzer.Unknown;
			else if (IsITMS(filter)) return Analyzer.IT;
			else if (IsFTMS(filter)) return Analyzer.FT;
			else return Analyzer.Unknown;
		}

		public static bool IsITMS(string filter)
		{
			// An explicit "ITMS " token counts as ion trap. So does a filter that starts with "+ "
			// or "- " and names none of the other analyzers, for example "+ c ESI Full ms".
			if (filter == null) return false;
			else if (filter.IndexOf("ITMS ", System.StringComparison.Ordinal) >= 0
			    || (!IsFTMS(filter)
			    && !IsTQMS(filter)
			    && !IsSQMS(filter)
			    && !IsTOFMS(filter)
			    && !IsSector(filter)
			    && filter.Length >= 5
			    && (filter[0] == '+' || filter[0] == '-')
			    && (filter[1] == ' ')))
                return true;
            else
				return false;
		}

		public static bool IsTQMS(string filter)
		{
			if (filter == null) return false;
			else
				return filter.IndexOf("TQMS ", System.StringComparison.Ordinal) >= 0;
		}

		public static bool IsSQMS(string filter)
		{
			if (filter == null) return false;
			else
				return filter.IndexOf("SQMS ", System.StringComparison.Ordinal) >= 0;
		}

		public static bool IsTOFMS(string filter)
		{
			if (filter == null) return false;
			else
				return filter.IndexOf("TOFMS ", System.StringComparison.Ordinal) >= 0;
		}

		public static bool IsSector(string filter)
		{
			if (filter == null) return false;
			else
				return filter.IndexOf("Sector ", System.StringComparison.Ordinal) >= 0;
		}

		public static bool IsFTMS(string filter)
		{
			if(filter == null) return false;
			else
				return filter.IndexOf("FTMS ", System.StringComparison.Ordinal) >= 0;
		}

		public static bool IsSCID(string filter)
		{
			// A keyword counts only when a space precedes it and a space or '=' follows it, and a
			// "!SID" anywhere in the filter vetoes it. IsFull, IsSIM, IsSRM, IsCRM, IsQ1MS and
			// IsQ3MS follow the same pattern with their own keyword.
			if (filter == null) return false;
			else
				return (filter.IndexOf(" SID ", System.StringComparison.Ordinal) >= 0 ||
					   filter.IndexOf(" SID=", System.StringComparison.Ordinal) >= 0) &&
					   filter.IndexOf("!SID", System.StringComparison.Ordinal) < 0;
		}

		public static bool IsFull(string filter)
		{
			if (filter == null) return false;
			else
				return (filter.IndexOf(" FULL ", System.StringComparison.Ordinal) >= 0 ||
					   filter.IndexOf(" FULL=", System.StringComparison.Ordinal) >= 0) &&
					   filter.IndexOf("!FULL", System.StringComparison.Ordinal) < 0;
		}

		public static bool IsSIM(string filter)
		{
			if (filter == null) return false;
			else
				return (filter.IndexOf(" SIM ", System.StringComparison.Ordinal) >= 0 ||
					   filter.IndexOf(" SIM=", System.StringComparison.Ordinal) >= 0) &&
					   filter.IndexOf("!SIM", System.StringComparison.Ordinal) < 0;
		}


		public static bool IsSRM(string filter)
		{
			if (filter == null) return false;
			else
				return (filter.IndexOf(" SRM ", System.StringComparison.Ordinal) >= 0 ||
					   filter.IndexOf(" SRM=", System.StringComparison.Ordinal) >= 0) &&
					   filter.IndexOf("!SRM", System.StringComparison.Ordinal) < 0;
		}


		public static bool IsCRM(string filter)
		{
			if (filter == null) return false;
			else
				return (filter.IndexOf(" CRM ", System.StringComparison.Ordinal) >= 0 ||
					   filter.IndexOf(" CRM=", System.StringComparison.Ordinal) >= 0) &&
					   filter.IndexOf("!CRM", System.StringComparison.Ordinal) < 0;
		}

		public static bool IsQ1MS(string filter)
		{
			if (filter == null) return false;
			else
				return (filter.IndexOf(" Q1MS ", System.StringComparison.Ordinal) >= 0 ||
					   filter.IndexOf(" Q1MS=", System.StringComparison.Ordinal) >= 0) &&
					   filter.IndexOf("!Q1MS", System.StringComparison.Ordinal) < 0;
		}

		public static bool IsQ3MS(string filter)
		{
			if (filter == null) return false;
			else
				return (filter.IndexOf(" Q3MS ", System.StringComparison.Ordinal) >= 0 ||
					   filter.IndexOf(" Q3MS=", System.StringComparison.Ordinal) >= 0) &&
					   filter.IndexOf("!Q3MS", System.StringComparison.Ordinal) < 0;
		}

		public static ScanType GetScanType(string filter)
		{
			// A null filter, or a filter without any of the tested keywords, is treated as a full
			// scan.
			if (filter == null) return ScanType.Full;
			// Keywords are tested in a fixed priority: SIM first, then SRM, CRM, Q1MS and Q3MS.
			// The first match decides.
			if (IsSIM(filter)) return ScanType.SIM;
			else if (IsSRM(filter)) return ScanType.SRM;
			else if (IsCRM(filter)) return ScanType.CRM;
			else if (IsQ1MS(filter)) return ScanType.Q1MS;
			else if (IsQ3MS(filter)) return ScanType.Q3MS;
			return ScanType.Full;
		}

		public static IonizationMethod GetIonizationMethod(string filter)
		{
			// The first space-delimited token found in the listed order wins. The surrounding
			// spaces keep " CI " from matching inside " APCI ".
			if (filter == null) return IonizationMethod.Unknown;
			else if (filter.IndexOf(" ESI ", System.StringComparison.Ordinal) >= 0) return IonizationMethod.ESI;
			else if (filter.IndexOf(" EI ", System.StringComparison.Ordinal) >= 0) return IonizationMethod.EI;
			else if (filter.IndexOf(" APCI ", System.StringComparison.Ordinal) >= 0) return IonizationMethod.APCI;
			else if (filter.IndexOf(" CI ", System.StringComparison.Ordinal) >= 0) return IonizationMethod.CI;
			else if (filter.IndexOf(" NSI ", System.StringComparison.Ordinal) >= 0) return IonizationMethod.NSI;
			else if (filter.IndexOf(" FAB ", System.StringComparison.Ordinal) >= 0) return IonizationMethod.FAB;
			else if (filter.IndexOf(" TSP ", System.StringComparison.Ordinal) >= 0) return IonizationMethod.TSP;
			else if (filter.IndexOf(" FD ", System.StringComparison.Ordinal) >= 0) return IonizationMethod.FD;
			else if (filter.IndexOf(" MALDI ", System.StringComparison.Ordinal) >= 0) return IonizationMethod.MALDI;
			else if (filter.IndexOf(" GD ", System.StringComparison.Ordinal) >= 0) return IonizationMethod.GD;
			else return IonizationMethod.Unknown;
		}

		public static BaseMSSpectrum<TPeak, TPeakList> UnionByMassRange(BaseMSSpectrum<TPeak, TPeakList> x, BaseMSSpectrum<TPeak, TPeakList> y)
		{
			// The work is done on a deep clone, so x keeps its peaks and range.
			BaseMSSpectrum<TPeak, TPeakList> spectrum = (BaseMSSpectrum<TPeak, TPeakList>) x.DeepClone();
			spectrum.UnionByMassRange(y);
			return spectrum;
		}

		public void UnionByMassRange(BaseMSSpectrum<TPeak, TPeakList> y)
		{
			// The result is the overlap of the two ranges: peaks outside y's range are removed and
			// MassRange narrows to the intersection. For example, this [50, 500] and y [100, 1000]
			// drop the peaks below 100 and give [100, 500]. Nothing changes when y's range already
			// covers this one.
			if (!this.MassRange.IsDefined || !y.MassRange.IsDefined)
				throw new ArgumentException("Both spectra have to have defined MassRange.");
			double minMZ = y.MassRange.Min;
			double maxMZ = y.MassRange.Max;
			if (this.MassRange.Min < minMZ || this.MassRange.Max > maxMZ) {
				RemovePeaks(this.Where(p => p.Mass < minMZ || p.Mass > maxMZ));
				this.MassRange = new MassRange(Math.Max(this.MassRange.Min, minMZ), Math.Min(this.MassRange.Max, maxMZ));
			}
		}

		public static BaseMSSpectrum<TPeak, TPeakList> UnionByPeaks(BaseMSSpectrum<TPeak, TPeakList> x, BaseMSSpectrum<TPeak, TPeakList> y, double accuracyFactor = 1)
		{
			// The work is done on a deep clone, so x keeps all its peaks.
			BaseMSSpectrum<TPeak, TPeakList> spectrum = (BaseMSSpectrum<TPeak, TPeakList>) x.DeepClone();
			spectrum.UnionByPeaks(y, accuracyFactor);
			return spectrum;
		}

		public void UnionByPeaks(BaseMSSpectrum<TPeak, TPeakList> y, double accuracyFactor = 1)
		{
			// Switching this spectrum to mass order sorts it if needed. y's mode is saved because
			// the search may switch y to mass order, and the finally block restores it even if the
			// search throws.
			SortMode = PeakSortType.MZSorted;
			PeakSortType tmp = y.SortMode;
			List<TPeak> peaksToRemove = new List<TPeak>();
			try {
				// A peak survives only if y has a peak within accuracyFactor times this peak's
				// accuracy. Matches are collected first so the spectrum is not changed while it is
				// being enumerated.
				foreach (TPeak peak in this) {
					if (y.FindPeak(peak.Mass, accuracyFactor * peak.Accuracy, accuracyFactor) < 0)
						peaksToRemove.Add(peak);
				}
			}
			finally {
				y.SortMode = tmp;
			}
			if (peaksToRemove.Count > 0)
				RemovePeaks(peaksToRemove);
			// MassRange becomes the intersection of both ranges even when no peak was removed.
			this.MassRange = new MassRange(Math.Max(this.MassRange.Min, y.MassRange.Min), Math.Min(this.MassRange.Max, y.MassRange.Max));
		}

		#endregion

		#region Peaks related

		#region Internals

		protected IList<TPeak> IPeaks
		{
			get { return _peaks; }
		}

		protected virtual int LastSortedPeakIndex
		{
			get { return lastSortedPeakIndex; }
			set { lastSortedPeakIndex = value; }
		}

		#endregion

		#region Base properities

		protected virtual BaseMSSpectrum<TPeak, TPeakList> Alloc()
		{
			// DeepClone creates its copy through this factory, so a subclass that overrides it
			// gets clones of its own type.
			return new BaseMSSpectrum<TPeak, TPeakList>();
		}

		public virtual int Count
		{
			get { return _peaks.Count; }
			set { SetCount(value); }
		}

		private void SetCount(int newLength)
		{
			int oldLength = _peaks.Count;
			// When shrinking in the Unsorted or MZSorted view, the first newLength peaks of the
			// current view are copied into a fresh list. Under MZSorted this keeps the lowest-mass
			// peaks, which become the new storage order. The peaks past newLength in that view are
			// deallocated.
			if (newLength < oldLength) { // remove unused peaks
				switch (SortMode) {
					case PeakSortType.Unsorted:
					case PeakSortType.MZSorted:
						TPeakList newList = new TPeakList();
						newList.Count = newLength;
						IList<TPeak> l = newList;
						for (int i = 0; i < newLength; i++) {
							l[i] = this[i];
						}
						for (int i = newLength; i < oldLength; i++) {
							this[i].Dealloc();
						}
						_peaks = newList;
						break;
					// In the abundance views the list is cut in storage order, which drops the
					// last stored peaks whatever their abundance.
					default:
						for (int i = oldLength - 1; i >= newLength; i--) {
							IPeaks[i].Dealloc();
						}
						_peaks.Count = newLength;
						break;
				}
				// The permutations are cut to the new length and LastSortedPeakIndex is reset,
				// which marks them as stale for the next sorted access.
				mzSort.Count = newLength;
				abundSort.Count = newLength;
				this.LastSortedPeakIndex = 0;
			}
			else if (newLength > oldLength) {
				// Growing appends identity entries, so each new slot maps to itself.
				// LastSortedPeakIndex stays where it was, so IsSorted turns false; for example,
				// growing from 0 to 3 leaves it at 0 against Count - 1 = 2.
				mzSort.Count = newLength;
				abundSort.Count = newLength;
				for (int i = oldLength; i < newLength; i++) {
					mzSort[i] = i;
					abundSort[i] = i;
				}
				_peaks.Count = newLength;
			}
		}

		public virtual void Clear()
		{
			// Peaks, sort state and metadata are all reset. The lock counter is zeroed too, so an
			// UnlockSortMode without a fresh LockSortMode then throws.
			_peaks.Clear();
			mzSort.Clear();
			abundSort.Clear();
			LastSortedPeakIndex = 0;
			sortMode = PeakSortType.Unsorted;
			sortModeRef = 0;
			Polarity = Polarity.Unknown;
			Analyzer = Analyzer.Unknown;
			Postprocessing = Postprocessing.Raw;
			Precursor = null;
			MassRange = new MassRange();
			IonActivations.Clear();
			SpectrumKind = MSSpectrumKind.SingleFile;
			ScanNo = 0;
		    Ids = null;
		    ParentScansNo = null;
		}

		public virtual void Copy(BaseMSSpectrum<TPeak, TPeakList> spectrum)
		{
			// Clear empties the list first, so the Count assignment grows from zero. Peak values
			// are then copied slot by slot in storage order, which is why the source's
			// permutations and LastSortedPeakIndex can be cloned as they are.
			Clear();
			Count = spectrum.Count;
			for (int i = 0; i < spectrum._peaks.Count; i++) {
				this.IPeaks[i].Copy(spectrum.IPeaks[i]);
			}
			CopyProperties(spectrum);
			mzSort = (HugeArray<int>) spectrum.mzSort.DeepClone();
			abundSort = (HugeArray<int>) spectrum.abundSort.DeepClone();
			LastSortedPeakIndex = spectrum.LastSortedPeakIndex;
			sortMode = spectrum.sortMode;
			// The copy always starts unlocked, whatever lock depth the source had.
			sortModeRef = 0;
		}

		protected void CopyProperties(BaseMSSpectrum<TPeak, TPeakList> spectrum)
		{
			Polarity = spectrum.Polarity;
			Analyzer = spectrum.Analyzer;
			Precursor = spectrum.Precursor.HasValue ? spectrum.Precursor.Value : (XPositionInfo?)null;
			// IonActivations, ParentScansNo and Ids are deep-cloned so later edits to one spectrum
			// do not reach the other. An empty ParentScansNo is copied as null.
			IonActivations = (IonActivations) spectrum.IonActivations.DeepClone();
			MassRange = spectrum.MassRange;
			Postprocessing = spectrum.Postprocessing;
			SpectrumKind = spectrum.SpectrumKind;
			ScanNo = spectrum.ScanNo;
		    ParentScansNo = spectrum.HasParentScansNo ? spectrum.ParentScansNo.DeepClone() as Ids : null;
            Ids = spectrum.Ids != null ? (Ids) spectrum.Ids.DeepClone() : null;
		}

		public object DeepClone()
		{
			BaseMSSpectrum<TPeak, TPeakList> spectrum = Alloc();
			spectrum.Copy(this);
			return spectrum;
		}

		public virtual bool IsEmpty
		{
			get { return Count == 0; } 
		}

		public virtual Polarity Polarity
		{
			get { return this._polarity; }
			set { this._polarity = value; }
		}

		public virtual Analyzer Analyzer
		{
			get { return this._analyzer; }
			set { this._analyzer = value; }
		}

		public virtual XPositionInfo? Precursor
		{
			get { return this._precursor; }
			set { this._precursor = value; }
		}

		public virtual IonActivations IonActivations
		{
			get { return this._ionActivations; }
			private set { this._ionActivations  = value; }
		}

		public bool IsCID
		{
			get
			{
				// An empty activation list counts as neither CID nor HCD. With several steps,
				// every step must have the same type.
				return IonActivations.Count > 0 && IonActivations.All(x => x.IonActivation == IonActivation.CID);
			}
		}

		public bool IsHCD
		{
			get
			{
				return IonActivations.Count > 0 && IonActivations.All(x => x.IonActivation == IonActivation.HCD);
			}
		}


		public bool IsHighResolution
		{
			get { 
				// An FT analyzer counts as high resolution at once. Otherwise every peak must have
				// an accuracy below 0.1: a largest accuracy of 0.05 gives true, and 0.5 gives
				// false. An empty non-FT spectrum gives false.
				if (Analyzer == Analyzer.FT) return true;
				if (Count > 0) return Enumerable.Max(this, peak => peak.Accuracy) < 0.1;
				return false;
			}
		}

		public bool HasSingleIonActivation
		{
			get { return IonActivations.HasSingleValue; }
		}

		public IonActivation SingleIonActivation
		{
			// LINQ's First() throws InvalidOperationException when there are no activation steps.
			get { return this.IonActivations.First().IonActivation; }
		}

		public double SingleRelativeEnergy
		{
			get
			{
				// Only a single activation step has one energy. Zero steps or several steps throw.
				if (IonActivations.Count == 1) {
					IonActivationItem item = IonActivations.ToArray()[0];
					return item.RelativeValue;
				}
				throw new Exception("This property cannot by evaluated for multisteps energies.");
			}
		}

		public double SingleAbsoluteEnergy
		{
			get
			{
				if (IonActivations.Count == 1) {
					IonActivationItem item = IonActivations.ToArray()[0];
					return item.AbsoluteValue;
				}
				throw new Exception("This property cannot by evaluated for multisteps energies.");
			}
		}

		public virtual Postprocessing Postprocessing
		{
			get { return this._postprocessing; }
			set { this._postprocessing = value; }
		}

		public virtual MSSpectrumKind SpectrumKind
		{
			get { return this._spectrumKind; }
			set { this._spectrumKind = value; }
		}

		public virtual int ScanNo
		{
			get { return this._scanNo; }
			set { this._scanNo = value; }
		}

		public virtual Ids ParentScansNo
		{
			get { return _parentScansNo; }
			set { _parentScansNo = value; }
		}

		public bool HasParentScansNo
		{
			get { return ParentScansNo != null && ParentScansNo.Count > 0; }
		}

		public virtual Ids Ids
		{
			get { return _ids; }
			set { _ids = value; }
		}

		public bool HasIds
		{
			get { return Ids != null && Ids.Count > 0; }
		}

		public int GetFirstScanNo()
		{
			// The smallest merged id takes precedence over ScanNo. A non-positive ScanNo is
			// reported as 0.
			if (HasIds)
				return Ids.Items.Min();
			return ScanNo > 0 ? ScanNo : 0;
		}

		public virtual MassRange MassRange { get; set; }

		public virtual TPeak this[int i]
		{
			get
			{
				return GetPeakRefernece(i);
			}
			set
			{
				SetPeak(i, value);
			}
		}

		protected virtual void SetPeak(int i, TPeak value)
		{
			// The view index is mapped to a storage slot, the peak is stored there, and
			// LastSortedPeakIndex drops to one below that slot, so the permutations count as stale
			// from that slot on. For example, writing storage slot 4 when LastSortedPeakIndex is 9
			// lowers it to 3, and IsSorted turns false.
			switch (SortMode) {
				case PeakSortType.Unsorted:
					this.IPeaks[i] = value;
					if (this.LastSortedPeakIndex > i - 1) this.LastSortedPeakIndex = i - 1;
					break;
				case PeakSortType.MZSorted:
					this.IPeaks[mzSort[i]] = value;
					if (this.LastSortedPeakIndex > mzSort[i] - 1) this.LastSortedPeakIndex = mzSort[i] - 1;
					break;
				case PeakSortType.AbundIncreaseSorted:
					this.IPeaks[abundSort[i]] = value;
					if (this.LastSortedPeakIndex > abundSort[i] - 1) this.LastSortedPeakIndex = abundSort[i] - 1;
					break;
				case PeakSortType.AbundDecreaseSorted:
					// Decreasing-abundance views read abundSort backwards, so view position 0 is
					// storage slot abundSort[Count - 1], the most abundant peak.
					this.IPeaks[abundSort[Count - i - 1]] = value;
					if (this.LastSortedPeakIndex > abundSort[Count - i - 1] - 1)
						this.LastSortedPeakIndex = abundSort[Count - i - 1] - 1;
					break;
				default:
					throw new Exception("Unsupported SortType enum value.");
			}
		}

		protected internal virtual TPeak GetPeakRefernece(int i)
		{
			switch (SortMode) {
				case PeakSortType.Unsorted:
					return IPeaks[i];
				case PeakSortType.MZSorted:
					return IPeaks[mzSort[i]];
				case PeakSortType.AbundIncreaseSorted:
					return IPeaks[abundSort[i]];
				case PeakSortType.AbundDecreaseSorted:
					return IPeaks[abundSort[Count - i - 1]];
				default:
					throw new Exception("Unsupported SortType enum value.");
			}
		}

		public virtual int IndexOf(TPeak peak)
		{
			// This is a linear scan in the current view. The position is returned in that view's
			// order, or -1 when the peak is absent. The search helpers use it to translate a
			// mass-order hit back into the caller's view.
			for (int i = 0; i < Count; i++) {
				if (GetPeakRefernece(i) == peak) {
					return i;
				}
			}
			return -1;
		}

		#endregion

		#region Properities for peak data acccess

		public MSPeakMass Mass
		{
			get { return masses; }
		}

		public MSPeakMass MZ
		{
			get { return masses; }
		}

		public MSPeakAbund Abund
		{
			get { return abundances; }
		}

		public MSPeakAccuracy Accuracy
		{
			get { return accuracies; }
		}

		public MSPeakResolution Resolution
		{
			get { return resolutions; }
		}

		public MSPeakPrecision Precision
		{
			get { return precision; }
		}


		#endregion

		public virtual long GetOccupiedMemory()
		{
			// The estimate is Count times the first peak's footprint, which treats every peak as
			// the same size.
			if (Count > 0)
				return Count * this[0].GetOccupiedMemory();
			return 0;
		}

		#endregion

		#region IEnumerable<Peak> Members

		public IEnumerator<TPeak> GetEnumerator()
		{
			// Peaks are yielded in the current view order, and Count is re-read on every step.
			for (int i = 0; i < Count; i++)
				yield return this[i];
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			for (int i = 0; i < Count; i++)
				yield return this[i];
		}

		#endregion

		public IReadOnlyList<TPeak> Peaks
		{
			// The list is exposed in storage order, whatever SortMode is.
			get { return _peaks; }
		}


		public void RecreateAnalyzer(string filter)
		{
			Analyzer = GetAnalyzer(filter);
		}

		public void RecreatePolarity(string filter)
		{
			Polarity = GetPolarity(filter);
		}

		public bool RecreateMassRange(string filter)
		{
			MassRange massRange;
			// If parsing fails, MassRange is left untouched and false is returned.
			if (GetMassRange(filter, out massRange)) {
				this.MassRange = massRange;
				return true;
			}
			return false;
		}

		public double MinNeighborDistance(int index)
		{
			// The index is a mass-order position, and the spectrum must be in the MZSorted view. A
			// lone peak has no neighbour and gets double.MaxValue. Otherwise the result is the
			// smaller gap to the adjacent masses; masses 100, 101, 103 at index 1 give min(1, 2) =
			// 1.
			if (index < 0 || index >= Count) throw new MassException("Peak is not in spectrum.");
			if (SortMode != PeakSortType.MZSorted) throw new ArgumentException("Spectrum must be sorted according mass.");
			if (Count == 1) return double.MaxValue;
			if (Count == 2) return Math.Abs(Mass[1] - Mass[0]);
			if (Count == 3) {
				if (index == 0) return Math.Abs(Mass[1] - Mass[0]);
				if (index == 1) return Math.Min(Math.Abs(Mass[1] - Mass[0]), Math.Abs(Mass[2] - Mass[1]));
				if (index == 2) return Math.Abs(Mass[2] - Mass[1]);
			}
			if (index == 0)
				return Mass[1] - Mass[0];
			if (index == Count - 1)
				return Mass[Count - 1] - Mass[Count - 2];
			return Math.Min(Mass[index] - Mass[index - 1], Mass[index + 1] - Mass[index]);
		}

		public double MinNeighborDistance(int index, PeakDirection direction)
		{
			// Up measures the gap to the next higher mass and Down the gap to the next lower one.
			// Where no neighbour lies in that direction, the result is double.MaxValue. With
			// masses 100, 101, 103, index 0 Up gives 1, index 0 Down gives double.MaxValue, and
			// index 2 Down gives 2.
			if (index < 0 || index >= Count) throw new MassException("Peak is not in spectrum.");
			if (SortMode != PeakSortType.MZSorted) throw new ArgumentException("Spectrum must be sorted according mass.");
			if (Count == 1) return double.MaxValue;
			if (Count == 2) {
				if (index == 0) {
					if (direction != PeakDirection.Up) return double.MaxValue;
					return Math.Abs(Mass[1] - Mass[0]);
				}
				if (direction != PeakDirection.Down) return double.MaxValue;
				return Math.Abs(Mass[1] - Mass[0]);
			}
			if (Count == 3) {
				if (index == 0) {
					if (direction != PeakDirection.Up)
						return double.MaxValue;
					return Math.Abs(Mass[1] - Mass[0]);
				}
				if (index == 1) {
					if (direction != PeakDirection.Down)
						return Math.Abs(Mass[2] - Mass[1]);
					return Math.Abs(Mass[1] - Mass[0]);
				}
				if (index == 2) {
					if (direction != PeakDirection.Down)
						return double.MaxValue;
					return Math.Abs(Mass[2] - Mass[1]);
				}
			}
			if (index == 0) {
				if (direction != PeakDirection.Up)
					return double.MaxValue;
				return Mass[1] - Mass[0];
			}
			if (index == Count - 1) {
				if (direction != PeakDirection.Down)
					return double.MaxValue;
				return Mass[Count - 1] - Mass[Count - 2];
			}
			if (direction != PeakDirection.Down)
				return Mass[index + 1] - Mass[index];
			return Mass[index] - Mass[index - 1];
		}

		public double MinNeighborDistance(TPeak peak)
		{
			// For one to three peaks, the answer comes directly when the peak matches a stored
			// slot. Larger spectra switch to mass order, locate the peak there and delegate to the
			// index overload, restoring the previous SortMode in the finally block. A peak that is
			// not found ends in MassException.
			if (Count == 1) {
				if (peak == IPeaks[0])
					return double.MaxValue;
			}
			if (Count == 2) {
				if (peak == IPeaks[0] || peak == IPeaks[1])
					return Math.Abs(Mass[1] - Mass[0]);
			}
			if (Count == 3) {
				if (peak == IPeaks[0])
					return Math.Abs(Mass[1] - Mass[0]);
				else if (peak == IPeaks[1])
					return Math.Min(Math.Abs(Mass[1] - Mass[0]), Math.Abs(Mass[2] - Mass[1]));
				else if (peak == IPeaks[2])
					return Math.Abs(Mass[2] - Mass[1]);
			}
			PeakSortType tmp = SortMode;
			SortMode = PeakSortType.MZSorted;
			try {
				int pos = IndexOf(peak);
				if (pos < 0) throw new MassException("Peak is not in spectrum.");
				return MinNeighborDistance(pos);
			}
			finally {
				if (SortMode != tmp) SortMode = tmp;
			}
		}

		public double MinNeighborDistance(TPeak peak, PeakDirection direction)
		{
			// This uses the same strategy as the overload without a direction, but delegates to
			// the directional index overload.
			if (Count == 1) {
				if (peak == IPeaks[0])
					return double.MaxValue;
			}
			if (Count == 2) {
				if (peak == IPeaks[0]) {
					if (direction != PeakDirection.Up) return double.MaxValue;
					return Math.Abs(Mass[1] - Mass[0]);
				}
				if (direction != PeakDirection.Down) return double.MaxValue;
				return Math.Abs(Mass[1] - Mass[0]);
			}
			if (Count == 3) {
				if (peak == IPeaks[0]) {
					if (direction != PeakDirection.Up)
						return double.MaxValue;
					return Math.Abs(Mass[1] - Mass[0]);
				}
				if (peak == IPeaks[1]) {
					if (direction != PeakDirection.Down)
						return Math.Abs(Mass[2] - Mass[1]);
					return Math.Abs(Mass[1] - Mass[0]);
				}
				if (peak == IPeaks[2]) {
					if (direction != PeakDirection.Down)
						return double.MaxValue;
					return Math.Abs(Mass[2] - Mass[1]);
				}
			}
			PeakSortType tmp = SortMode;
			SortMode = PeakSortType.MZSorted;
			try {
				int pos = IndexOf(peak);
				if (pos < 0) throw new MassException("Peak is not in spectrum.");
				return MinNeighborDistance(pos, direction);
			}
			finally {
				if (SortMode != tmp) SortMode = tmp;
			}
		}

		#region Find...

		public double FindMaxAbund()
		{
			int k = FindMaxAbundIndex();
			return k < 0 ? double.MinValue : Abund[k];
		}

		public int FindMaxAbundIndex()
		{
			// Abundance-sorted views already hold the maximum at one end. Otherwise a linear scan
			// keeps the first of several equal maxima. An empty spectrum gives -1, and
			// FindMaxAbund then returns double.MinValue.
			if (Count == 0) return -1;
			switch (SortMode) {
				case PeakSortType.AbundIncreaseSorted:
					return Count - 1;
				case PeakSortType.AbundDecreaseSorted:
					return 0;
			}
			double value = double.MinValue;
			int pos = 0;
			for (int i = 0; i < Count; i++) {
				if (value < Abund[i]) {
					value = Abund[i];
					pos = i;
				}
			}
			return pos;
		}

		public double FindMinAbund(bool ignoreNegativeValues = true)
		{
			int k = FindMinAbundIndex(ignoreNegativeValues);
			return k < 0 ? double.MaxValue : Abund[k];
		}

		public int FindMinAbundIndex(bool ignoreNegativeValues = true)
		{
			// With ignoreNegativeValues, the scan is seeded with the first non-negative abundance
			// and skips negative ones. If there is none, the result is -1 and FindMinAbund returns
			// double.MaxValue. For example, abundances -5, 3, 1 give index 2 when negatives are
			// ignored and index 0 otherwise.
			if (Count == 0) return -1;
			double value = Double.MaxValue;
			int pos = 0;
			int i;
            if (ignoreNegativeValues) {
                for (i = 0; i < Count; i++) {
                    if (Abund[i] >= 0.0f) {
                        value = Abund[i];
                        pos = i;
                        break;
                    }
                }
                if (value >= Double.MaxValue) return -1; //for peaklist with negative intesities only
            }
			else {
				value = Abund[0];
				pos = 0;
			}
			for (i = 0; i < Count; i++) {
				if (ignoreNegativeValues) {
					if (Abund[i] >= 0.0f) {
						if (Abund[i] < value) {
							pos = i;
							value = Abund[i];
						}
					}
				}
				else if (Abund[i] < value) {
					pos = i;
					value = Abund[i];
				}
			}
			return pos;
		}

		public double FindMaxMZValue()
		{
			if (Count <= 0) return double.MinValue;
			// When the permutations are current, the last peak in mass order is the maximum, and
			// the caller's mode is restored in the finally block. Otherwise a linear scan runs. An
			// empty spectrum yields double.MinValue.
			if (IsSorted) {
				PeakSortType tmp = SortMode;
				try {
					SortMode = PeakSortType.MZSorted;
					return Mass[Count - 1];
				}
				finally {
					SortMode = tmp;
				}
			}
			double value = double.MinValue;
			for (int i = 0; i < Count; i++)
				if (value < Mass[i])
					value = Mass[i];
			return value;
		}

		public double FindMinMZValue()
		{
			if (Count <= 0) return double.MinValue;
			// This mirrors FindMaxMZValue, using the first peak in mass order. An empty spectrum
			// also yields double.MinValue here.
			if (IsSorted) {
				PeakSortType tmp = SortMode;
				try {
					SortMode = PeakSortType.MZSorted;
					return Mass[0];
				}
				finally {
					SortMode = tmp;
				}
			}
			double value = Mass[0];
			for (int i = 0; i < Count; i++)
				if (value > Mass[i])
					value = Mass[i];
			return value;
		}

		public int FindPeak(double mz, double delta, double accuracyFactor = 1)
		{
			// Returns the accepted peak whose mass is nearest to mz, as an index in the current
			// view.
			return GetIndexForMass(0, mz, delta, false, accuracyFactor);
		}

		public int FindPeak(double mz, double delta, Func<TPeak,double> distance, double accuracyFactor = 1)
		{
			// A binary search in mass order finds any peak that MSTolerance.CompareMM accepts for
			// mz and delta, using the peak's accuracy scaled by accuracyFactor. The search then
			// walks left to the first accepted peak and scans the contiguous accepted run for the
			// smallest distance value, with ties keeping the lower mass. Selecting MZSorted sorts
			// the spectrum if needed.
			int result = -1;
			PeakSortType tmp = this.SortMode;
			try {
				SortMode = PeakSortType.MZSorted;
				int low = 0;
				int high = Count - 1;
				while (result == -1) {
					if (high < low) break;
					int middle = (low + high) / 2;
					if (MSTolerance.CompareMM(mz, delta, Mass[middle], accuracyFactor * Accuracy[middle])) {
						result = middle;
						break;
					}
					if (mz < Mass[middle]) high = middle - 1;
					else low = middle + 1;
				}
				if (result >= 0) {
					while (result > 0 && MSTolerance.CompareMM(mz, delta, Mass[result - 1], accuracyFactor * Accuracy[result - 1])) {
						result--;
					}
					double d = distance(this[result]);
					for (int i = result + 1; i < Count && MSTolerance.CompareMM(mz, delta, Mass[i], accuracyFactor * Accuracy[i]); i++) {
						double dTmp = distance(this[i]);
						if (d > dTmp) {
							d = dTmp;
							result = i;
						}
					}
				}
			}
			finally {
				// The hit is captured as a peak object before the mode is restored, then
				// re-indexed in the caller's view. A result of -1 stays -1.
				TPeak p = result < 0 ? null : this[result];
				if (this.SortMode != tmp) {
					this.SortMode = tmp;
					if (p!=null) result = IndexOf(p);
				}
			}
			return result;
		}

		public int FindPeak(int startAt, double mz, double delta, bool findFirst = false, double accuracyFactor = 1)
		{
			return GetIndexForMass(startAt, mz, delta, findFirst, accuracyFactor);				
		}

		public int GetIndexForMass(double mz, double delta)
		{
			return GetIndexForMass(0, mz, delta, false, 1);
		}

		public int GetIndexForMass(int startAt, double mz, double delta, bool findFirst, double accuracyFactor)
		{
			// A sorted spectrum is searched by binary search in mass order, limited to positions
			// from startAt on. An unsorted one falls back to a linear scan for the closest
			// accepted peak; that scan cannot honour startAt or findFirst, so it rejects them with
			// ArgumentException.
			if (Count == 0) return -1;
			int result = -1;
			if (IsSorted) {
				PeakSortType tmp = this.SortMode;
				try {
					SortMode = PeakSortType.MZSorted;
					int low = Math.Max(0, startAt);
					int high = Count - 1;
					while (result == -1) {
						if (high < low) break;
						int middle = (low + high) / 2;
						if (MSTolerance.CompareMM(mz, delta, Mass[middle], accuracyFactor * Accuracy[middle])) {
							result = middle;
							break;
						}
						if (mz < Mass[middle]) high = middle - 1;
						else low = middle + 1;
					}
					if (result>=0){
						// Backing up to the first accepted peak never goes below startAt. With
						// findFirst, this lowest-mass match is the result.
						while (result > startAt && MSTolerance.CompareMM(mz, delta, Mass[result - 1], accuracyFactor * Accuracy[result - 1])) {
							result--;
						}
						if (!findFirst) {
							double distance = Math.Abs(mz - Mass[result]);
							// Without findFirst, the closest mass in the accepted run wins, and
							// the scan stops once distances start to grow. With masses 100.00,
							// 100.01 and 100.04 all accepted for mz 100.02, the search lands on
							// 100.01 and backs up to 100.00 (distance 0.02). It then picks 100.01
							// (0.01) and stops at 100.04, whose distance 0.02 is larger.
							for (int i = result + 1; i < Count && MSTolerance.CompareMM(mz, delta, Mass[i], accuracyFactor * Accuracy[i]); i++) {
								if(distance > Math.Abs(mz - Mass[i])) {
									distance = Math.Abs(mz - Mass[i]);
									result = i;
								} else if (distance < Math.Abs(mz - Mass[i])) break; //wee can end here
							}
						}
					}
				}
				finally {
					TPeak p = result < 0 ? null : this[result];
					if (this.SortMode != tmp) {
						this.SortMode = tmp;
						if (p != null) result = IndexOf(p);	
					}
				}
			}
			else {
				if (startAt > 0) throw new ArgumentException(String.Format("startAt (value is {0}) cannot be greater than one for unsorted spectrum", startAt));
				if (findFirst) throw new ArgumentException("findFirst cannot be true for unsorted spectrum");
				double distance = Double.MaxValue;
				for (int i = 0; i < Count; i++) {
					if (MSTolerance.CompareMM(mz, delta,Mass[i],accuracyFactor*Accuracy[i])) {
						if (distance > Math.Abs(mz - Mass[i])) {
							distance = Math.Abs(mz - Mass[i]);
							result = i;
						}
					}
				}
			}
			return result;
		}

		public int FindNearestPeak(double mz)
		{
			// An empty spectrum gives -1 and a single peak gives 0. With two peaks the closer one
			// wins, and a tie goes to index 1.
			if (Count == 0) return -1;
			if (Count == 1) return 0;
			if (Count == 2) {
				double left = Math.Abs(Mass[0] - mz);
				double right = Math.Abs(Mass[1] - mz);
				return left < right ? 0 : 1;
			}
			int result = 0;
			PeakSortType tmp = this.SortMode;
			try {
				if (this.IsSorted) {
					this.SortMode = PeakSortType.MZSorted;
					int low = 0;
					int high = Count - 1;
					// distanceLow and distanceHigh first hold the two end masses and then their
					// distances to mz. The bracket [low, high] narrows while mz stays between
					// Mass[low] and Mass[high].
					double distanceLow = Mass[low];
					double distanceHigh = Mass[high];
					// Masses at or beyond either end close the bracket on that end.
					if (mz >= distanceHigh) {
						low = high;
					}
					if (mz <= distanceLow) {
						high = low;
					}
					distanceLow = Math.Abs(distanceLow - mz);
					distanceHigh = Math.Abs(distanceHigh - mz);
					// For example, with masses 100, 200, 300, 400 and mz 260, low moves to 1
					// (distance 60) and high to 2 (distance 40), so the result is 2.
					while (high - low > 1) {
						int middle = (low+high)/2;
						double d = Mass[middle];
						double distance = Math.Abs(d - mz);
						if (distance <= distanceLow && d <= mz) {
							distanceLow = distance;
							low = middle;
						}
						else if (distance <= distanceHigh && d >= mz) {
							distanceHigh = distance;
							high = middle;
						}
					}

					// A tie goes to the higher mass.
					result = distanceLow < distanceHigh ? low : high;
				}
				else {
					// An unsorted spectrum is scanned linearly, keeping the first of several
					// equally near peaks.
					double dist = Double.MaxValue;
					for (int i = 0; i < Count; i++) {
						double distance = Math.Abs(this[i].Mass - mz);
						if (distance < dist) {
							dist = distance;
							result = i;
						}
					}
				}
			}
			finally {
				// The result index belongs to mass order; it is mapped back by peak reference.
				TPeak p = this[result];
				if (this.SortMode != tmp) {
					this.SortMode = tmp;
					result = IndexOf(p);
				}
			}
			return result;
		}

		public void ResetSort()
		{
			// The view is marked unsorted and the permutations stale, so the next selection of a
			// sorted mode rebuilds them.
			SortMode = PeakSortType.Unsorted;
			LastSortedPeakIndex = 0;
		}

		public bool CheckSort(bool sortFirst = true)
		{
			// Both permutations are checked to be ascending, one by mass and one by abundance,
			// reading storage directly. With sortFirst the spectrum is sorted first, which throws
			// while the sort mode is locked.
			if (sortFirst)
				Sort();
			for (int i = 0; i < Count - 1; i++)
				if (IPeaks[mzSort[i]].Mass > IPeaks[mzSort[i + 1]].Mass)
					return false;
			for (int i = 0; i < Count - 1; i++)
				if (IPeaks[abundSort[i]].Abund > IPeaks[abundSort[i + 1]].Abund)
					return false;
			return true;
		}

		public virtual void Sort()
		{
			// A locked spectrum refuses to sort, and an up-to-date one is left alone.
			if (SortModeLocked) {
				throw new ArgumentException(
					"Sort cannot be applied to object with SortModeLocked == true.");
			}
			if (!IsSorted) {
				ForceSort();
			}
		}

		public virtual void ForceSort()
		{
			if (Count > 1) {
				// QuickSort is chosen when more than half of the peaks lie past
				// LastSortedPeakIndex; Count 10 with index 3 gives 0.7. Otherwise InsertionSort
				// runs, and it calls QuickSort as well.
				if (((double) (Count - LastSortedPeakIndex)/Count) > 0.5)
					QuickSort();
				else
					InsertionSort();
			}
			else if (Count == 1) {
				this.mzSort[0] = 0;
				this.abundSort[0] = 0;
			}
			// Storing Count - 1 makes IsSorted true. For an empty spectrum this stores -1.
			LastSortedPeakIndex = Count - 1;
		}

		private void QuickSort()
		{
			// Both permutations restart from identity and are sorted independently, so no earlier
			// order is reused.
			for (int i = 0; i < Count; i++) {
				mzSort[i] = i;
				abundSort[i] = i;
			}
			QuickSortMasses(0, Count - 1);
			QuickSortAbundances(0, Count - 1);
		}

		private void QuickSortMasses(int left, int right)
		{
			int i = left;
			int j = right;
			// The range is partitioned around the middle element's mass by swapping storage
			// indices, not peaks. Equal masses may end up in any relative order.
			double x = IPeaks[mzSort[(left + right)/2]].Mass;
			while (i <= j) {
				while (IPeaks[mzSort[i]].Mass < x) i++;
				while (IPeaks[mzSort[j]].Mass > x) j--;
				if (i <= j) {
					int h = mzSort[i];
					mzSort[i] = mzSort[j];
					mzSort[j] = h;
					i++;
					j--;
				}
			}
			if (left < j) QuickSortMasses(left, j);
			if (i < right) QuickSortMasses(i, right);
		}

		private void QuickSortAbundances(int left, int right)
		{
			int i = left;
			int j = right;
			var x = IPeaks[abundSort[(left + right)/2]].Abund;
			while (i <= j) {
				while (IPeaks[abundSort[i]].Abund < x) i++;
				while (IPeaks[abundSort[j]].Abund > x) j--;
				if (i <= j) {
					int h = abundSort[i];
					abundSort[i] = abundSort[j];
					abundSort[j] = h;
					i++;
					j--;
				}
			}
			if (left < j) QuickSortAbundances(left, j);
			if (i < right) QuickSortAbundances(i, right);
		}

		private void InsertionSort()
		{
			QuickSort();
		}

		private int InterpoltionSearch(double x, int high, bool byMZ)
		{
			// Returns an insertion position among view positions 0..high of the mass or abundance
			// permutation, found by interpolating between the end values. An exact hit returns the
			// position after it, a value below the range returns low, and a value above it returns
			// high + 1. For example, values 10, 20, 30, 40 with high 3 and x 25 narrow to low 1
			// and high 2, and the result is 2.
			int low = 0;
			int middle;
			double xLow = byMZ ? IPeaks[mzSort[low]].Mass : IPeaks[abundSort[low]].Abund;
			double xHigh = byMZ ? IPeaks[mzSort[high]].Mass : IPeaks[abundSort[high]].Abund;
			while (xLow <= x && xHigh >= x) {
				if ((high - low) == 1) {
					return high;
				}
				middle = (int) ((low + (x - xLow)*(high - low)/(xHigh - xLow)));
				// Moving middle off the ends makes the bracket shrink on every round.
				if (middle == low) middle++;
				else if (middle == high) middle--;
				var xMiddle = byMZ ? IPeaks[mzSort[middle]].Mass : IPeaks[abundSort[middle]].Abund;
				if (xMiddle < x) {
					low = middle;
					xLow = byMZ ? IPeaks[mzSort[low]].Mass : IPeaks[abundSort[low]].Abund;
				}
				else if (xMiddle > x) {
					high = middle;
					xHigh = byMZ ? IPeaks[mzSort[high]].Mass : IPeaks[abundSort[high]].Abund;
				}
				else {
					return middle + 1;
				}
			}
			if (xLow > x) return low;
			if (xHigh < x) return high + 1;
			return 0;
		}

		#endregion Find...

		public bool IsSorted
		{
			// An empty spectrum counts as sorted only after ForceSort has stored -1.
			get { return LastSortedPeakIndex == Count - 1; }
		}

		public virtual PeakSortType SortMode
		{
			// The getter reports Unsorted while the permutations are stale, unless the mode is
			// locked. A locked spectrum keeps reporting the stored mode, so the views go on using
			// the permutations as they are.
			get { return IsSorted || SortModeLocked ? this.sortMode : PeakSortType.Unsorted; }
			set
			{
				// The requested mode is stored even while locked. It takes effect by sorting now,
				// or when the last lock is released.
				this.sortMode = value;
				if (!SortModeLocked && !IsSorted && sortMode != PeakSortType.Unsorted)
					Sort();
			}
		}

		public void LockSortMode()
		{
			// Locks nest, and each LockSortMode needs a matching UnlockSortMode.
			this.sortModeRef++;
		}

		public void UnlockSortMode()
		{
			if (this.sortModeRef <= 0) throw new ArgumentException("No paired LockSortMode");
			this.sortModeRef--;
			// Releasing the last lock sorts a stale spectrum if a sorted mode was requested.
			if (this.sortModeRef == 0 && this.sortMode != PeakSortType.Unsorted) {
				if (!IsSorted) Sort();
			}
		}

		public bool SortModeLocked
		{
			get { return this.sortModeRef > 0; }
		}

		public int UnsortedIndex(int sortedIndex)
		{
			// Converts a view index to its storage slot, using the same mapping as
			// GetPeakRefernece.
			switch (SortMode) {
				case PeakSortType.Unsorted:
					return sortedIndex;
				case PeakSortType.MZSorted:
					return mzSort[sortedIndex];
				case PeakSortType.AbundIncreaseSorted:
					return abundSort[sortedIndex];
				case PeakSortType.AbundDecreaseSorted:
					return abundSort[Count - sortedIndex - 1];
				default:
					throw new Exception("Unsupported SortType enum value.");
			}
		}

		public void RemovePeaks(IEnumerable<TPeak> peaksToRemove)
		{
			// The removal works in storage order. Each kept peak is moved back over the removed
			// ones, so the removed peaks collect at the tail, where the Count setter deallocates
			// them. Removing B from A, B, C, D swaps to A, C, B, D, then A, C, D, B, and Count 3
			// drops B. The spectrum is left Unsorted afterwards.
			HashSet<TPeak> set = new HashSet<TPeak>(peaksToRemove);
			int diff = 0;
			SortMode = PeakSortType.Unsorted;
			for (int i = 0; i < Count; i++) {
				if (set.Contains(this[i])) {
					diff++;
				}
				else if (diff > 0) {
					SwapPeak(i, i - diff);
				}
			}
			Count = Count - diff;
		}

		public void SwapPeak(int i, int j)
		{
			// The swap goes through the indexer in the current view, so each write lowers
			// LastSortedPeakIndex.
			if (i != j) {
				TPeak tmp = this[i];
				this[i] = this[j];
				this[j] = tmp;
			}
		}

		public bool AlignByMZ(BaseMSSpectrum<TPeak, TPeakList> spec, double accuracyFactor = 1.0, double abundTreshold = 0, double intensityWeightFactor = 2)
		{
			// Estimates a systematic mass offset between this spectrum and spec, then subtracts it
			// from every peak here. Peaks whose abundance relative to their own spectrum's maximum
			// is below abundTreshold are ignored.
			double maxAcundanceX = FindMaxAbund();
			double maxAcundanceY = spec.FindMaxAbund();
			double deltaMZ = 0;
			double sum = 0;
			for (int i = 0; i < Count; i++) {
				TPeak p1 = this[i];
				double k1pow = Abund[i]/maxAcundanceX;
				if (k1pow < abundTreshold)
					continue;
				double p1mass = p1.Mass;
				double p1accuracy = p1.Accuracy*accuracyFactor;
				// findFirst makes spec return its lowest-mass matching peak. GetIndexForMass
				// throws ArgumentException for findFirst when spec's permutations are not current.
				int index = spec.GetIndexForMass(0, p1mass, p1accuracy, true, accuracyFactor);
				if (index < 0) continue;
				// The inner walk follows spec's current view from that index and stops at the
				// first peak outside tolerance. It therefore runs in mass order only when spec is
				// viewed as MZSorted.
				for (int j = index; j < spec.Count; j++) {
					TPeak p2 = spec[j];
					double p2mass = p2.Mass;
					double p2accuracy = p2.Accuracy*accuracyFactor;
					double k2pow = spec.Abund[j]/maxAcundanceY;
					if (k2pow < abundTreshold)
						continue;
					if (!MSTolerance.CompareMM(p1mass, p1accuracy, p2mass, p2accuracy)) {
						break;
					}
					// Each pair adds its mass difference, weighted by (k1pow + k2pow) raised to
					// intensityWeightFactor. For example, a single pair of 100.02 against 100.00,
					// both at full abundance, weighs 2^2 = 4 and gives deltaMZ 0.02, so 100.02
					// becomes 100.00.
					deltaMZ += (p1mass - p2mass)*Math.Pow(k1pow + k2pow, intensityWeightFactor);
					sum += Math.Pow(k1pow + k2pow, intensityWeightFactor);
				}
			}
			if (!ExMath.IsZero(sum)) {
				deltaMZ /= sum;
				foreach (var p in this) {
					// Masses are written on the peaks directly, not through the Mass accessor, so
					// the sort state is kept; a uniform shift does not change mass order.
					p.Mass = p.Mass - deltaMZ;
				}
				return true;
			}
			return false;
		}

		#region Equality method

		public bool EqualsEnergyAndPrecursor(BaseMSSpectrum<TPeak, TPeakList> spectrum2)
		{
		    // A missing precursor counts as width 0 starting at 0. Two spectra match when their
		    // activations compare equal, their isolation widths are identical according to
		    // ExMath.AreIdentical, and their lower bounds lie within 0.1 of each other.
		    var xHighLow1 = this.Precursor.HasValue ? this.Precursor.Value.XMax - this.Precursor.Value.XMin : 0;
		    var xHighLow2 = spectrum2.Precursor.HasValue ? spectrum2.Precursor.Value.XMax - spectrum2.Precursor.Value.XMin : 0;
            var xLow1 = this.Precursor.HasValue ? this.Precursor.Value.XMin : 0;
            var xLow2 = spectrum2.Precursor.HasValue ? spectrum2.Precursor.Value.XMin : 0;
			if (IonActivations.CompareTo(spectrum2.IonActivations) == 0) {
				if (ExMath.AreIdentical(xHighLow1, xHighLow2)) {
					return Math.Abs(xLow1 - xLow2) <= 0.1;
				}
			}
			return false;
		}

		public bool EqualsMassRange(BaseMSSpectrum<TPeak, TPeakList> spectrum, double tolerance = CenterIsolationWidthTolerance)
		{
			return MassRange.Equals(spectrum.MassRange, tolerance);
		}


		public bool EqualsIsolationWidth(BaseMSSpectrum<TPeak, TPeakList> spectrum, double tolerance = CenterIsolationWidthTolerance)
		{
			// Two missing precursors count as equal, and one missing precursor counts as unequal.
			// Otherwise both bounds must agree within the tolerance, which is 0.1 by default.
			if (this.Precursor == null || spectrum.Precursor == null)
				return this.Precursor.HasValue == spectrum.Precursor.HasValue;
			var x = this.Precursor.Value.XMin;
			if (Math.Abs(x - spectrum.Precursor.Value.XMin) <= tolerance) {
				var z = this.Precursor.Value.XMax;
				return Math.Abs(z - spectrum.Precursor.Value.XMax) <= tolerance;
			}
			return false;
		}

		#endregion

		#region System.Object

		public override int GetHashCode()
		{
			// Only the peak count is used, so all spectra of the same length share a hash.
			return this.Count;
		}

		public static int Compare(MSSpectrum spectrum1, MSSpectrum spectrum2)
		{
			int result = 0;
			// Spectra of the same kind are ordered by activations, then by peak count, then by
			// isolation width, with a missing precursor counting as width 0.
			if (spectrum1.SpectrumKind == spectrum2.SpectrumKind) {
				result = ((int) spectrum1.SpectrumKind).CompareTo((int) spectrum2.SpectrumKind);
				if (result == 0)
					result = spectrum1.IonActivations.CompareTo(spectrum2.IonActivations);
				if (result == 0)
					result = spectrum1.Count.CompareTo(spectrum2.Count);
				if (result == 0) {
					double x = spectrum1.Precursor.HasValue ? spectrum1.Precursor.Value.XMax - spectrum1.Precursor.Value.XMin : 0;
					double y = spectrum2.Precursor.HasValue ? spectrum2.Precursor.Value.XMax - spectrum2.Precursor.Value.XMin : 0;
					result = x.CompareTo(y);
				}
				return result;
			}
			else {
				// When the kinds differ and spectrum1 is one of MS2ChildSpectrum, SingleFile,
				// Composite and Average, they rank in that order, lowest first. Any other kind of
				// spectrum1 falls back to comparing peak counts.
				if (spectrum1.SpectrumKind == MSSpectrumKind.MS2ChildSpectrum)
					return -1;
				else if (spectrum1.SpectrumKind == MSSpectrumKind.SingleFile) {
					if (spectrum2.SpectrumKind == MSSpectrumKind.MS2ChildSpectrum)
						return 1;
					else
						return -1;
				}
				else if (spectrum1.SpectrumKind == MSSpectrumKind.Composite) {
					if (spectrum2.SpectrumKind == MSSpectrumKind.MS2ChildSpectrum ||
					    spectrum2.SpectrumKind == MSSpectrumKind.SingleFile)
						return 1;
					else
						return -1;
				}
				else if (spectrum1.SpectrumKind == MSSpectrumKind.Average) {
					if (spectrum2.SpectrumKind == MSSpectrumKind.MS2ChildSpectrum ||
					    spectrum2.SpectrumKind == MSSpectrumKind.SingleFile ||
					    spectrum2.SpectrumKind == MSSpectrumKind.Composite)
						return 1;
					else
						return -1;
				}
                return spectrum1.Count.CompareTo(spectrum2.Count);
			}
		}
		#endregion

		#region Merge Ids and ParentsID
		internal static void MergeIds(BaseMSSpectrum<TPeak, TPeakList> result, IEnumerable<BaseMSSpectrum<TPeak, TPeakList>> list)
		{
			{
				// The first spectrum's Ids are cloned, and each later spectrum appends its own
				// ids. As soon as a later spectrum lacks ids, the result becomes null and stays
				// null, and an id-less first spectrum also leaves null. ParentScansNo is merged
				// the same way in a second pass, so the list is enumerated twice.
				bool first = true;
				foreach (var spec in list) {
					if (first) {
						result.Ids = spec.HasIds ? spec.Ids.DeepClone() as Ids : null;
						first = false;
					}
					else {
						if (result.HasIds && !spec.HasIds) {
							result.Ids = null;
							continue;
						}
						if (result.HasIds && spec.HasIds) result.Ids.Add(spec.Ids);
					}
				}
			}
			{
				bool first = true;
				foreach (var spec in list) {
					if (first) {
						result.ParentScansNo = spec.HasParentScansNo ? spec.ParentScansNo.DeepClone() as Ids : null;
						first = false;
					}
					else {
						if (result.HasParentScansNo && !spec.HasParentScansNo) {
							result.ParentScansNo = null;
							continue;
						}
						if (result.HasParentScansNo && spec.HasParentScansNo) result.ParentScansNo.Add(spec.ParentScansNo);
					}
				}
			}
		}

		#endregion

	}
}

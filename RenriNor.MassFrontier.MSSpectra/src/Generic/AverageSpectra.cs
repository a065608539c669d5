/*
 * Averages several mass spectra into one result spectrum. First the spectrum-level properties and
 * the precursor window are merged. Then AverageInternal gives each input a priority queue of peaks
 * with tolerance windows and a mass-sorted list. It repeatedly takes the top-ranked remaining peak
 * across all inputs as a seed and pulls matching peaks out of every other input to build one
 * averaged peak. Matched peaks are removed from both lists of their input, so they cannot seed or
 * match again. Each input's sort mode is changed while averaging and restored afterwards, even on
 * cancellation.
 */
using RenriNor.Helper;
using RenriNor.Interfaces;
using RenriNor.MassFrontier.MSSpectra.Generic;
using RenriNor.MassFrontier.Tolerance;
using RenriNor.Settings;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
namespace RenriNor.MassFrontier.MSSpectra.Generic
{
	internal static class AverageSpectra
	{
		/// <summary>
		/// Merges properties including DbId, then averages with cummulateAbundances set to true.
		/// AverageBaseSpectra passes false there. Returns false if cancellation stops the
		/// averaging.
		/// </summary>
		public static bool AverageShortSpectra<TPeak, TPeakList>(ShortMSSpectrum<TPeak, TPeakList> result, IEnumerable<ShortMSSpectrum<TPeak, TPeakList>> list, bool normalizeAbundance, double accuracyFactor, double quantile, System.Threading.CancellationToken token, IProgress<ProgressValue> progress = null) where TPeak : MSPeak, new() where TPeakList : class, IPeakArray<TPeak>, new()
		{
			AverageSpectra.MergeProperties<TPeak, TPeakList>(result, list);
			BaseMSSpectrum<TPeak, TPeakList>.MergeIds(result, list);
			return AverageSpectra.AverageInternal<TPeak, TPeakList>(result, list, accuracyFactor, true, normalizeAbundance, quantile, token, progress);
		}
		public static bool AverageBaseSpectra<TPeak, TPeakList>(BaseMSSpectrum<TPeak, TPeakList> result, IEnumerable<BaseMSSpectrum<TPeak, TPeakList>> list, bool normalizeAbundance, double accuracyFactor, double quantile, System.Threading.CancellationToken token, IProgress<ProgressValue> progress = null) where TPeak : BaseMSPeak, new() where TPeakList : class, IPeakArray<TPeak>, new()
		{
			AverageSpectra.MergeProperties<TPeak, TPeakList>(result, list);
			BaseMSSpectrum<TPeak, TPeakList>.MergeIds(result, list);
			return AverageSpectra.AverageInternal<TPeak, TPeakList>(result, list, accuracyFactor, false, normalizeAbundance, quantile, token, progress);
		}
		internal static void MergeProperties<TPeak, TPeakList>(ShortMSSpectrum<TPeak, TPeakList> result, IEnumerable<ShortMSSpectrum<TPeak, TPeakList>> list) where TPeak : MSPeak, new() where TPeakList : class, IPeakArray<TPeak>, new()
		{
			// The shared properties go through the base overload, and only DbId is merged here.
			// DbId takes the first spectrum's value and stays 0 if that is 0. It becomes -1 as
			// soon as a later spectrum differs, so ids 7, 7, 9 give -1 and ids 7, 7, 7 give 7.
			AverageSpectra.MergeProperties<TPeak, TPeakList>(result, list.Cast<BaseMSSpectrum<TPeak, TPeakList>>());
			bool isFirst = true;
			foreach (ShortMSSpectrum<TPeak, TPeakList> current in list)
			{
				if (isFirst)
				{
					isFirst = false;
					result.DbId = current.DbId;
					if (result.DbId == 0)
					{
						break;
					}
				}
				else
				{
					if (result.DbId == 0)
					{
						continue;
					}
					if (result.DbId != current.DbId)
					{
						result.DbId = -1;
						break;
					}
				}
			}
		}
		internal static void MergeProperties<TPeak, TPeakList>(BaseMSSpectrum<TPeak, TPeakList> result, IEnumerable<BaseMSSpectrum<TPeak, TPeakList>> list) where TPeak : BaseMSPeak, new() where TPeakList : class, IPeakArray<TPeak>, new()
		{
			bool isFirst = true;
			// These accumulators build the merged precursor: the smallest XMin, the largest XMax,
			// and the sum and count of XPos for the average.
			double positionSum = 0.0;
			double minError = double.PositiveInfinity;
			double maxValue = double.NegativeInfinity;
			int precursorCount = 0;
			using (IEnumerator<BaseMSSpectrum<TPeak, TPeakList>> enumerator = list.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					BaseMSSpectrum<TPeak, TPeakList> current = enumerator.Current;
					if (isFirst)
					{
						isFirst = false;
						result.IonActivations.Union(current.IonActivations);
						result.Polarity = current.Polarity;
						result.Analyzer = current.Analyzer;
						result.Postprocessing = current.Postprocessing;
						result.SpectrumKind = current.SpectrumKind;
						result.ScanNo = current.ScanNo;
						result.MassRange = current.MassRange;
						// The first spectrum seeds both result.Precursor and the accumulators;
						// without a valid precursor the result starts with none.
						if (current.Precursor.IsValidPosition())
						{
							RenriNor.MassFrontier.Tolerance.XPositionInfo xPositionInfo = new RenriNor.MassFrontier.Tolerance.XPositionInfo();
							xPositionInfo.XPos = current.Precursor.Value.XPos;
							xPositionInfo.XMin = current.Precursor.Value.XMin;
							xPositionInfo.XMax = current.Precursor.Value.XMax;
							result.Precursor = new RenriNor.MassFrontier.Tolerance.XPositionInfo?(xPositionInfo);
							minError = current.Precursor.Value.XMin;
							maxValue = current.Precursor.Value.XMax;
							positionSum = current.Precursor.Value.XPos;
							precursorCount = 1;
						}
						else
						{
							RenriNor.MassFrontier.Tolerance.XPositionInfo? precursor = null;
							result.Precursor = precursor;
						}
					}
					else
					{
						result.IonActivations.Union(current.IonActivations);
						// A property becomes MIXED only if it is specified so far and the inputs
						// disagree; Unknown from the first spectrum stays as it is.
						if (result.Polarity != Polarity.Unknown && result.Polarity != current.Polarity)
						{
							result.Polarity = (Polarity.Positive | Polarity.Negative);
						}
						if (result.Analyzer != Analyzer.Unknown && result.Analyzer != current.Analyzer)
						{
							result.Analyzer = Analyzer.MIXED;
						}
						if (result.Postprocessing != Postprocessing.Unknown && result.Postprocessing != current.Postprocessing)
						{
							result.Postprocessing = Postprocessing.MIXED;
						}
						if (result.SpectrumKind != MSSpectrumKind.None && result.SpectrumKind != current.SpectrumKind)
						{
							result.SpectrumKind = MSSpectrumKind.MIXED;
						}
						if (result.ScanNo != 0 && result.ScanNo != current.ScanNo)
						{
							result.ScanNo = -1;
						}
						// If one input has a valid precursor and another does not, the result's
						// precursor is cleared. From then on the result is invalid, so any later
						// valid precursor also mismatches and it stays cleared.
						if (result.Precursor.IsValidPosition() != current.Precursor.IsValidPosition())
						{
							RenriNor.MassFrontier.Tolerance.XPositionInfo? precursor = null;
							result.Precursor = precursor;
						}
						else if (result.Precursor.IsValidPosition() && current.Precursor.IsValidPosition())
						{
							if (minError > current.Precursor.Value.XMin)
							{
								minError = current.Precursor.Value.XMin;
							}
							if (maxValue < current.Precursor.Value.XMax)
							{
								maxValue = current.Precursor.Value.XMax;
							}
							positionSum += current.Precursor.Value.XPos;
							precursorCount++;
						}
						result.MassRange = MassRange.Union(result.MassRange, current.MassRange);
					}
				}
			}
			// Replaces the copied first precursor with the merged window. For example, (XMin,
			// XPos, XMax) of (99.9, 100.0, 100.1) and (100.1, 100.2, 100.3) give XMin 99.9, XMax
			// 100.3 and XPos 100.1.
			if (result.Precursor.IsValidPosition() && precursorCount > 0)
			{
				RenriNor.MassFrontier.Tolerance.XPositionInfo xPositionInfo = new RenriNor.MassFrontier.Tolerance.XPositionInfo();
				xPositionInfo.XMin = minError;
				xPositionInfo.XMax = maxValue;
				xPositionInfo.XPos = positionSum / (double)precursorCount;
				result.Precursor = new RenriNor.MassFrontier.Tolerance.XPositionInfo?(xPositionInfo);
			}
		}
		internal static bool AverageInternal<TPeak, TPeakList>(BaseMSSpectrum<TPeak, TPeakList> result, IEnumerable<BaseMSSpectrum<TPeak, TPeakList>> spectra, double accuracyFactorm, bool cummulateAbundances, bool normaliseAbundances, double quantile, System.Threading.CancellationToken token, IProgress<ProgressValue> progress = null) where TPeak : BaseMSPeak, new() where TPeakList : class, IPeakArray<TPeak>, new()
		{
			if (token.IsCancellationRequested)
			{
				return false;
			}
			// The input is materialised once, so the saved sort modes and the loop below see the
			// same spectra; the finally block puts the saved modes back.
			List<BaseMSSpectrum<TPeak, TPeakList>> spectrumList = spectra.ToList<BaseMSSpectrum<TPeak, TPeakList>>();
			Dictionary<BaseMSSpectrum<TPeak, TPeakList>, PeakSortType> priorSorting = spectrumList.ToDictionary((BaseMSSpectrum<TPeak, TPeakList> spectrum) => spectrum, (BaseMSSpectrum<TPeak, TPeakList> spectrum) => spectrum.SortMode);
			bool success;
			try
			{
				List<SpectrumData<TPeak, TPeakList>> spectraData = new List<SpectrumData<TPeak, TPeakList>>();
				// Starting at 1 pre-sizes the result to at least one peak slot; the real count is
				// set at the end.
				int maxCount = 1;
				foreach (BaseMSSpectrum<TPeak, TPeakList> current in spectrumList)
				{
					if (current.Count > maxCount)
					{
						maxCount = current.Count;
					}
					// Each input is switched to this sort mode before its peaks are read.
					current.SortMode = PeakSortType.AbundDecreaseSorted;
					// With normalisation off, 0.0 is stored in place of the maximum abundance.
					SpectrumData<TPeak, TPeakList> spectrumData = new SpectrumData<TPeak, TPeakList>(normaliseAbundances ? current.FindMaxAbund() : 0.0, current);
					spectraData.Add(spectrumData);
					AverageSpectra.PreparePeaks<TPeak, TPeakList>(spectrumData, accuracyFactorm, normaliseAbundances);
					spectrumData.SortPeaks();
				}
				if (token.IsCancellationRequested)
				{
					success = false;
				}
				else
				{
					result.Count = maxCount;
					int peakPos = 0;
					// maxPos is the total number of queued peaks across the inputs. Progress is
					// the number already consumed as seeds or matches, found from how much the
					// queues have shrunk.
					int maxPos = (progress == null) ? 1 : spectraData.Sum((SpectrumData<TPeak, TPeakList> item) => item.Item2.Count);
					SpectrumData<TPeak, TPeakList> highestSpectrum;
					// Each pass consumes one seed and its matches, and the loop ends when every
					// queue is empty.
					while (AverageSpectra.GetNextPeak<TPeak, TPeakList>(spectraData, out highestSpectrum))
					{
						AverageSpectra.AddAveragePeak<TPeak, TPeakList>(spectraData, highestSpectrum, normaliseAbundances, cummulateAbundances, accuracyFactorm, quantile, result, ref peakPos);
						if (progress != null)
						{
							int pos = maxPos - spectraData.Sum((SpectrumData<TPeak, TPeakList> item) => item.Item2.Count);
							if (AverageSpectra.CheckCancelationAndProgress(token, progress, "Averaging spectra...", pos, maxPos))
							{
								// Returning here still runs the finally block, so the sort modes
								// are restored.
								return false;
							}
						}
						else if (token.IsCancellationRequested)
						{
							return false;
						}
					}
					// pos counts the kept averaged peaks, so this cuts off slots left from
					// pre-sizing or from dropped peaks.
					result.Count = peakPos;
					if (progress != null)
					{
						// The final report uses CancellationToken.None, so cancellation is not
						// checked. Because pos equals maxPos, the report is always sent.
						AverageSpectra.CheckCancelationAndProgress(CancellationToken.None, progress, "Averaging spectra...", maxPos, maxPos);
					}
					success = true;
				}
			}
			finally
			{
				foreach (KeyValuePair<BaseMSSpectrum<TPeak, TPeakList>, PeakSortType> keyValuePair in priorSorting)
				{
					keyValuePair.Key.SortMode = keyValuePair.Value;
				}
			}
			return success;
		}
		/// <summary>
		/// Searches a list sorted ascending by mass. On a hit it walks back to the first entry with
		/// that exact mass; otherwise it returns the bitwise complement of the insertion point.
		/// With masses 100, 101, 101, 102, searching 101 returns 1, and searching 101.5 ends with
		/// low 3 and returns ~3, which is -4.
		/// </summary>
		public static int BinarySearch<TPeak>(List<Tuple<TPeak, LinkedListNode<MergePeak<TPeak>>>> arr, double mass) where TPeak : BaseMSPeak, new()
		{
			int low = 0;
			int high = arr.Count - 1;
			int mid;
			while (low <= high)
			{
				mid = (low + high) / 2;
				if (arr[mid].Item1.Mass < mass)
				{
					low = mid + 1;
				}
				else
				{
					if (arr[mid].Item1.Mass <= mass)
					{
						while (mid > 0 && arr[mid].Item1.Mass.CompareTo(arr[mid - 1].Item1.Mass) == 0)
						{
							mid--;
						}
						return mid;
					}
					high = mid - 1;
				}
			}
			return ~low;
		}
		private static void AddAveragePeak<TPeak, TPeakList>(List<SpectrumData<TPeak, TPeakList>> peaks, SpectrumData<TPeak, TPeakList> highestSpectrum, bool normaliseAbundances, bool cummulateAbundances, double accuracyFactorm, double quantile, BaseMSSpectrum<TPeak, TPeakList> result, ref int pos) where TPeak : BaseMSPeak, new() where TPeakList : class, IPeakArray<TPeak>, new()
		{
			// The seed is the spectrum's next peak in priority order; it is taken off that
			// spectrum's queue before matching.
			MergePeak<TPeak> nextPeak = highestSpectrum.NextPeak;
			int matchCount = 1;
			highestSpectrum.RemoveNextPeak();
			// The result grows by one slot only when all pre-sized slots are used. A dropped peak
			// decrements pos, so the next seed reuses its slot.
			if (result.Count == pos)
			{
				result.Count++;
			}
			TPeak averagePeak = result[pos];
			pos++;
			averagePeak.Copy(nextPeak.Peak);
			double maxAbund = highestSpectrum.MaxAbund;
			double massSum = 0.0;
			double abundSum = 0.0;
			// The seed window [Left, Right] becomes a centre and half width for CompareMM. For
			// example, Left 99.99 and Right 100.01 give centre 100.00 and half width 0.01.
			double halfWidth = (nextPeak.Right - nextPeak.Left) / 2.0;
			double center = nextPeak.Left + halfWidth;
			// Starts massSum and abundSum from the copied seed peak; massSum is then the mass
			// searched in each other input.
			averagePeak.Sum(null, normaliseAbundances, maxAbund, 0.0, ref massSum, ref abundSum);
			foreach (SpectrumData<TPeak, TPeakList> current in from item in peaks
			where item != highestSpectrum && item.MassSortedPeaks.Count > 0
			select item)
			{
				int index = AverageSpectra.BinarySearch<TPeak>(current.MassSortedPeaks, massSum);
				if (index < 0)
				{
					index = ~index;
				}
				if (index == current.MassSortedPeaks.Count)
				{
					index--;
				}
				// Steps left past peaks whose scaled upper tolerance edge still reaches the seed's
				// Left, so candidates just below the search position are not missed.
				while (index > 0 && current.MassSortedPeaks[index].Item1.Mass + current.MassSortedPeaks[index].Item1.Accuracy * accuracyFactorm >= nextPeak.Left)
				{
					index--;
				}
				bool firstMatch = true;
				while (index < current.MassSortedPeaks.Count)
				{
					TPeak candidate = current.MassSortedPeaks[index].Item1;
					// Stops once a candidate's lower edge, its mass minus its unscaled accuracy,
					// lies above the seed's Right. Because the list is ascending in mass, no later
					// entry can match.
					if (candidate.Mass - candidate.Accuracy > nextPeak.Right)
					{
						break;
					}
					if (MSTolerance.CompareMM(candidate.Mass, accuracyFactorm * candidate.Accuracy, center, halfWidth))
					{
						// A matched peak is removed from both its input's mass list and its
						// priority list, so it can neither seed a later averaged peak nor match
						// again.
						LinkedListNode<MergePeak<TPeak>> peakNode = current.MassSortedPeaks[index].Item2;
						current.MassSortedPeaks.RemoveAt(index);
						current.PrioritySortedPeaks.Remove(peakNode);
						object lockObject = averagePeak;
						bool lockTaken = false;
						try
						{
							Monitor.Enter(lockObject, ref lockTaken);
							// matchCount counts inputs, not peaks: several peaks from one input
							// can be summed but add only one match.
							if (firstMatch)
							{
								matchCount++;
								firstMatch = false;
							}
							// Each candidate is weighted with its own spectrum's stored maximum
							// abundance and with the seed spectrum's maxAbund.
							averagePeak.Sum(candidate, normaliseAbundances, maxAbund, current.Item1, ref massSum, ref abundSum);
							// continue skips index++ because RemoveAt shifted the next peak into
							// this index; the finally block still releases the lock.
							continue;
						}
						finally
						{
							if (lockTaken)
							{
								Monitor.Exit(lockObject);
							}
						}
					}
					index++;
				}
			}
			// Keeps the peak only if enough spectra matched. With 5 spectra, 3 matches and
			// quantile 0.5, 3/5 = 0.6 passes; a quantile of 0 or less keeps every peak. The
			// spectrum that supplied the seed peak is counted in matchCount.
			if (quantile <= 0.0 || (double)matchCount / peaks.Count >= quantile)
			{
				averagePeak.Normalise(matchCount, massSum, abundSum, cummulateAbundances);
				// A normalised abundance of zero or less discards the peak by handing its slot
				// back.
				if (averagePeak.Abund <= 0.0)
				{
					pos -= 1;
					return;
				}
			}
			else
			{
				// Too few inputs matched, so the slot is handed back and overwritten by the next
				// seed or trimmed at the end.
				pos -= 1;
			}
		}
		/// <summary>
		/// Picks the spectrum whose next queued peak ranks first by
		/// ComparePeakByAccuracyAndIntensity; on a tie the earlier spectrum keeps it. Returns false
		/// once every queue is empty.
		/// </summary>
		private static bool GetNextPeak<TPeak, TPeakList>(IEnumerable<SpectrumData<TPeak, TPeakList>> allSpectraData, out SpectrumData<TPeak, TPeakList> highestSpecData) where TPeak : BaseMSPeak, new() where TPeakList : class, IPeakArray<TPeak>, new()
		{
			highestSpecData = null;
			MergePeak<TPeak> mergePeak = null;
			foreach (SpectrumData<TPeak, TPeakList> current in allSpectraData)
			{
				MergePeak<TPeak> nextPeak = current.NextPeak;
				if (nextPeak != null)
				{
					if (mergePeak == null || MergePeak<TPeak>.ComparePeakByAccuracyAndIntensity(mergePeak, nextPeak) > 0)
					{
						mergePeak = nextPeak;
						highestSpecData = current;
					}
				}
			}
			return highestSpecData != null;
		}
		internal static void PreparePeaks<TPeak, TPeakList>(BaseMSSpectrum<TPeak, TPeakList> spec, LinkedList<MergePeak<TPeak>> peaks, double accuracyFactorm, bool useNormAbund) where TPeak : BaseMSPeak, new() where TPeakList : class, IPeakArray<TPeak>, new()
		{
			// Without normalisation, a divisor of 1 leaves RelAbund equal to the raw abundance.
			double d_max;
			if (useNormAbund)
			{
				d_max = spec.FindMaxAbund();
			}
			else
			{
				d_max = 1.0;
			}
			TPeak leftPeak = default(TPeak);
			TPeak rightPeak = default(TPeak);
			int count = spec.Count;
			for (int i = 0; i < spec.Count; i++)
			{
				// Each peak is read from the indexer once: the peak fetched as the right neighbour
				// becomes the current peak on the next pass.
				TPeak peak = (i == 0) ? spec[i] : rightPeak;
				TPeak followingPeak = (i + 1 != count) ? spec[i + 1] : default(TPeak);
				rightPeak = followingPeak;
				MergePeak<TPeak> mergePeak = new MergePeak<TPeak>();
				mergePeak.Peak = peak;
				double accuracy_outer = accuracyFactorm * mergePeak.Accuracy;
				double left;
				if (leftPeak != null)
				{
					// The left edge is the tighter of the scaled tolerance and the midpoint to the
					// previous peak. With factor 3 and accuracy 0.01 at 100.02 beside 100.00, the
					// bounds are 99.99 and 100.01, so the left edge is 100.01.
					left = Math.Max(mergePeak.Mass - accuracy_outer, leftPeak.Mass + (peak.Mass - leftPeak.Mass) / 2.0);
				}
				else
				{
					left = mergePeak.Mass - accuracy_outer;
				}
				mergePeak.Left = left;
				double accuracy_outer2 = accuracyFactorm * mergePeak.Accuracy;
				double right;
				if (rightPeak != null)
				{
					// The same rule on the right: for 100.00 with a neighbour at 100.02,
					// min(100.03, 100.01) gives 100.01, so adjacent windows meet at the midpoint.
					right = Math.Min(mergePeak.Mass + accuracy_outer2, peak.Mass + (rightPeak.Mass - peak.Mass) / 2.0);
				}
				else
				{
					right = mergePeak.Mass + accuracy_outer2;
				}
				mergePeak.Right = right;
				// The normalised abundance is a percentage of the spectrum maximum, for example
				// abundance 50 with maximum 200 gives 25.
				mergePeak.RelAbund = (useNormAbund ? (100.0 * peak.Abund / d_max) : peak.Abund);
				// Skips leading nodes that compare equal to the new peak and inserts before the
				// first node that does not, or at the end of the list.
				LinkedListNode<MergePeak<TPeak>> linkedListNode = peaks.First;
				while (linkedListNode != null && MergePeak<TPeak>.ComparePeakByAccuracyAndIntensity(linkedListNode.Value, mergePeak) == 0)
				{
					linkedListNode = linkedListNode.Next;
				}
				if (linkedListNode == null)
				{
					peaks.AddLast(mergePeak);
				}
				else
				{
					peaks.AddBefore(linkedListNode, mergePeak);
				}
				leftPeak = peak;
			}
		}
		/// <summary>
		/// Uses the same neighbour walk as the linked-list overload but passes each peak with its
		/// left and right neighbours to SpectrumData.AddPeak, which builds the windows.
		/// </summary>
		internal static void PreparePeaks<TPeak, TPeakList>(SpectrumData<TPeak, TPeakList> spectraData, double accuracyFactorm, bool useNormAbund) where TPeak : BaseMSPeak, new() where TPeakList : class, IPeakArray<TPeak>, new()
		{
			BaseMSSpectrum<TPeak, TPeakList> specRef = spectraData.SpecRef;
			TPeak leftPeak = default(TPeak);
			TPeak nextPeak = default(TPeak);
			int count = specRef.Count;
			for (int i = 0; i < specRef.Count; i++)
			{
				TPeak peak = (i == 0) ? specRef[i] : nextPeak;
				TPeak rightPeak = (i + 1 != count) ? specRef[i + 1] : default(TPeak);
				nextPeak = rightPeak;
				spectraData.AddPeak(peak, leftPeak, rightPeak, accuracyFactorm, useNormAbund);
				leftPeak = peak;
			}
		}
		private static bool CheckCancelationAndProgress(System.Threading.CancellationToken token, IProgress<ProgressValue> progress, string msg, int pos, int maxPos)
		{
			if (token != CancellationToken.None && token.IsCancellationRequested)
			{
				return true;
			}
			if (progress != null)
			{
				// The step is the configured change, capped at one percent of maxPos and never
				// below 1. With a setting of 100, maxPos 5000 reports every 50 peaks; maxPos 80
				// gives 0, raised to 1.
				int step = RangeSettings.Default.AverageProgressChange;
				step = Math.Min(step, maxPos / 100);
				step = Math.Max(step, 1);
				if (pos % step == 0 || pos == maxPos)
				{
					// The count follows the message with no separator, as in "Averaging
					// spectra...120/5000".
					progress.Report(new ProgressValue { Message = msg + pos + "/" + maxPos, Position = pos, Max = maxPos });
				}
			}
			return false;
		}
		private static bool CheckCancelation(System.Threading.CancellationToken token)
		{
			// A token equal to CancellationToken.None is treated as never cancelled.
			if (token != CancellationToken.None)
			{
				return token.IsCancellationRequested;
			}
			return false;
		}
	}
}

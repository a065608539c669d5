namespace RenriNor.MassFrontier.MSSpectra.Algorithms
{
	using RenriNor.MassFrontier.MSSpectra.Generic;
	using System;
	using System.Linq;
	
	/// <summary>
	/// Collection of algoritms which are used to cut mz range of spectra. Used for comparison of spectra with different mz range.
	/// </summary>	
	public static class MassRangeFilter
	{
		/// <summary>
		/// Cuts the spectra to the same mz range. The original spectrums are not changed.
		/// </summary>
		/// <param name="originalQuery">The original query.</param>
		/// <param name="originalLibrary">The original library.</param>
		/// <param name="filteredQuery">The filtered query.</param>
		/// <param name="filteredLibrary">The filtered library.</param>
		public static bool FilterWithoutEditingOriginal(ShortMSSpectrum originalQuery, ShortMSSpectrum originalLibrary, out ShortMSSpectrum filteredQuery, out ShortMSSpectrum filteredLibrary)
		{
			// Only ranges whose IsDefined is true take part. If just one spectrum has a valid range,
			// both spectra are cut to that range.
			MassRange library = originalLibrary.MassRange;
			MassRange query = originalQuery.MassRange;

			MassRange result;

			if (!query.IsDefined)
			{
				if (!library.IsDefined)
				{
					// When neither range is valid there is nothing to cut to, so the originals are
					// handed back as they are and the method reports false.
					filteredQuery = originalQuery;
					filteredLibrary = originalLibrary;
					return false;
				}
				else
				{
					result = library;
				}
			}
			else
			{
				if (!library.IsDefined)
				{
					result = query;
				}
				else
				{
					// The shared window is the larger minimum and the smaller maximum. For
					// example, 50..400 and 100..600 give 100..400.
					result = new MassRange(Math.Max(query.Min, library.Min),
										 Math.Min(query.Max, library.Max));
				}
			}

			// Ranges that only touch or do not overlap give Min >= Max (for example 50..100 and
			// 100..300 give 100..100). In that case the originals come back unchanged and the
			// method returns false.
			if (result.Min >= result.Max)
			{
				filteredQuery = originalQuery;
				filteredLibrary = originalLibrary;
				return false;
			}

			// New spectra are built so the callers' spectra are never modified. On false the out
			// values are the originals themselves, so callers must check the result before
			// changing them.
			filteredQuery = new ShortMSSpectrum();
			filteredLibrary = new ShortMSSpectrum();

			// The same bounds are applied to both spectra so that both end up covering the same
			// m/z window.
			var llibrary = originalLibrary.GetMZRangePeaks(result.Min, result.Max);
			filteredLibrary.AddPeaks(llibrary);
			filteredLibrary.Sort();

			var lquery = originalQuery.GetMZRangePeaks(result.Min, result.Max);
			filteredQuery.AddPeaks(lquery);
			filteredQuery.Sort();
			
			return true;
		}

		/// <summary>
		/// Cuts the spectra to the same mz range. The original spectrums are not changed.
		/// </summary>
		/// <param name="originalQuery">The original query.</param>
		/// <param name="originalLibrary">The original library.</param>
		/// <param name="filteredQuery">The filtered query.</param>
		/// <param name="filteredLibrary">The filtered library.</param>
		public static bool FilterWithoutEditingOriginal(MSSpectrum originalQuery, MSSpectrum originalLibrary, out MSSpectrum filteredQuery, out MSSpectrum filteredLibrary)
		{
			MassRange library = originalLibrary.MassRange;
			MassRange query = originalQuery.MassRange;

			MassRange result;

			if (!query.IsDefined)
			{
				if (!library.IsDefined)
				{
					filteredQuery = originalQuery;
					filteredLibrary = originalLibrary;
					return false;
				}
				else
				{
					result = library;
				}
			}
			else
			{
				if (!library.IsDefined)
				{
					result = query;
				}
				else
				{
					result = new MassRange(Math.Max(query.Min, library.Min),
										 Math.Min(query.Max, library.Max));
				}
			}

			if (result.Min >= result.Max)
			{
				filteredQuery = originalQuery;
				filteredLibrary = originalLibrary;
				return false;
			}

			// This is the same logic as the ShortMSSpectrum overload. Keep the two in step when
			// changing either one.
			filteredQuery = new MSSpectrum();
			filteredLibrary = new MSSpectrum();

			var llibrary = originalLibrary.GetMZRangePeaks(result.Min, result.Max);
			filteredLibrary.AddPeaks(llibrary);
			filteredLibrary.Sort();

			var lquery = originalQuery.GetMZRangePeaks(result.Min, result.Max);
			filteredQuery.AddPeaks(lquery);
			filteredQuery.Sort();

			return true;
		}
	}
}

/*
 * Holds scan header details for a spectrum: the filter text, total ion current, a
 * background-subtraction flag and a retention time, each nullable. Setters notify only on real
 * changes, and Copy, Clear, MergeInfo and loading all assign through them. MergeInfo nulls the
 * numeric and flag values that differ between two groups, but combines differing filters with
 * MergeFilters. MergeFilters keeps the space-separated tokens both filters share and averages
 * paired precursor tokens of the form mass@suffix, using MergeFiltersPrecursor and
 * GetDecimalPlaces. Persistence writes a version header and then the fields in a fixed order that
 * the 1.0.0 reader mirrors.
 */
namespace RenriNor.MassFrontier.CommonInfo.MSSpectrum
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    using RenriNor.Helper;
    using RenriNor.Interfaces;
    using RenriNor.MassFrontier.CommonInfo.Base;

    /// <summary>
    /// Defines the <see cref="ScanInfoGroup" />
    /// </summary>
    public class ScanInfoGroup : CommonInfoGroup
    {
        #region Private members

        /// <summary>
        /// Defines the _filter
        /// filter is a metadata from instrument scan header (lik "FTMS ITMS + p ESI d Full ms2 ....
        /// </summary>
        private string _filter;

        /// <summary>
        /// Defines the _tic
        /// </summary>
        private double? _tic;

        /// <summary>
        /// Defines the _backgroundSubtracted
        /// </summary>
        private bool? _backgroundSubtracted;

        /// <summary>
        /// Defines the _rt
        /// </summary>
        private double? _rt;

        #endregion

        /// <summary>
        /// Gets or sets the Filter
        /// </summary>
        public string Filter
        {
            get
            {
                return _filter;
            }
            set
            {
                // Skipping equal values means Copy and MergeInfo raise notifications only for
                // fields that actually change; for the nullable doubles below, NaN never compares
                // equal, so assigning NaN always notifies.
                if (value == _filter)
                {
                    return;
                }
                _filter = value;
                OnPropertyChanged("Filter");
            }
        }

        /// <summary>
        /// Gets or sets the Tic
        /// </summary>
        public double? Tic
        {
            get
            {
                return _tic;
            }
            set
            {
                if (value == _tic)
                {
                    return;
                }
                _tic = value;
                OnPropertyChanged("Tic");
            }
        }

        /// <summary>
        /// Gets or sets the BackgroundSubtracted
        /// </summary>
        public bool? BackgroundSubtracted
        {
            get
            {
                return _backgroundSubtracted;
            }
            set
            {
                if (value == _backgroundSubtracted)
                {
                    return;
                }
                _backgroundSubtracted = value;
                OnPropertyChanged("BackgroundSubtracted");
            }
        }

        /// <summary>
        /// Gets or sets the Rt
        /// </summary>
        public double? Rt
        {
            get
            {
                return _rt;
            }
            set
            {
                if (value == _rt)
                {
                    return;
                }
                _rt = value;
                OnPropertyChanged("Rt");
            }
        }

        /// <summary>
        /// The CreateVersion
        /// </summary>
        protected override void CreateVersion()
        {
            // Version 1.0.0 is the header written before the fields and the object LoadFromStream
            // checks incoming streams with.
            Version = new CaptionedStreamableVersion(1, 0, 0, nameof(ScanInfoGroup));
        }

        /// <summary>
        /// Gets a value indicating whether IsEmpty
        /// </summary>
        public override bool IsEmpty
        {
            get
            {
                // A filter that is empty or only whitespace counts as empty, which includes the
                // empty string MergeFilters returns when neither filter has content.
                return ( string.IsNullOrWhiteSpace(Filter)
                    && (Tic == null) && BackgroundSubtracted == null
                    && Rt == null);
            }
        }

        /// <summary>
        /// The Copy
        /// </summary>
        /// <param name="info">The <see cref="CommonInfoGroup"/></param>
        public override void Copy(CommonInfoGroup info)
        {
            var source = CheckArgumentTypeAndCast<ScanInfoGroup>(info);

            // Assigning through the setters raises one notification per field that differs from
            // the source.
            BackgroundSubtracted = source.BackgroundSubtracted;
            Filter = source.Filter;
            Rt = source.Rt;
            Tic = source.Tic;
        }

        /// <summary>
        /// The Clear
        /// </summary>
        public override void Clear()
        {
            BackgroundSubtracted = null;
            Filter = null;
            Rt = null;
            Tic = null;
        }

        /// <summary>
        /// The MergeInfo
        /// </summary>
        /// <param name="info">The <see cref="CommonInfoGroup"/></param>
        public override void MergeInfo(CommonInfoGroup info)
        {
            var scanInfoGroup = CheckArgumentTypeAndCast<ScanInfoGroup>(info);

            // The flag, retention time and TIC survive only when equal in both groups; any
            // difference, including null against a value, clears them.
            if (BackgroundSubtracted != scanInfoGroup.BackgroundSubtracted)
            {
                BackgroundSubtracted = null;
            }
            // A differing filter is merged rather than cleared, with the other group's filter
            // passed as source; when both token lists have the same length, result tokens follow
            // the other group's order, and two null filters compare equal and skip this branch.
            if (Filter != scanInfoGroup.Filter)
            {
                Filter = MergeFilters(scanInfoGroup.Filter, Filter);
            }
            if (Rt != scanInfoGroup.Rt)
            {
                Rt = null;
            }
            if (Tic != scanInfoGroup.Tic)
            {
                Tic = null;
            }
        }

        /// <summary>
        /// Invariants are alway first, varibale will follow next
        /// </summary>
        /// <param name="source">The <see cref="string"/></param>
        /// <param name="compare">The <see cref="string"/></param>
        /// <returns>The <see cref="string"/></returns>
        public string MergeFilters(string source, string compare)
        {
            // Null inputs become empty strings so Split always has text; with both empty each side
            // splits to one empty token, which matches, so the method returns an empty string.
            if (source == null)
            {
                source = string.Empty;
            }
            if (compare == null)
            {
                compare = string.Empty;
            }
            // Splitting is on single spaces only, so two spaces in a row give an empty token,
            // which is kept when the other filter also has one.
            var firstFilters = source.Split(' ');
            var secondFilters = compare.Split(' ');
            var result = string.Empty;
            // The shorter token list drives the loop and the longer one is searched; on equal
            // lengths the first filter counts as shorter, so result order follows that list.
            string[] longerArray, shorterArray;
            // Get the length of the shorter array
            if (firstFilters.Length <= secondFilters.Length)
            {
                longerArray = secondFilters;
                shorterArray = firstFilters;
            }
            else
            {
                longerArray = firstFilters;
                shorterArray = secondFilters;
            }
            // The precursor flag makes all @ tokens merge once, at the place of the first @ token
            // in the shorter list; later @ tokens are passed over.
            bool precursor = false;
            foreach (string filter in shorterArray)
            {
                // A plain token is kept if it appears anywhere in the longer list, whatever its
                // position, and tokens found in only one filter are dropped; a token repeated in
                // the shorter list is kept each time.
                if (!filter.Contains("@") && longerArray.Contains(filter))
                {
                    result += filter + " ";
                }
                else if (filter.Contains("@") && !precursor)
                {
                    // @ tokens are paired by their order among the @ tokens of each list, and only
                    // the first min(count) pairs are merged, so two @ tokens against one give a
                    // single merged precursor.
                    var fullPrec = shorterArray.Where(o => o.Contains("@"))
                        .ToList();
                    var compPrec = longerArray.Where(o => o.Contains("@"))
                        .ToList();

                    // If the longer filter has no @ token, no precursor is added at all.
                    if (fullPrec.Any() && compPrec.Any())
                    {
                        var maxLength = Math.Min(fullPrec.Count, compPrec.Count);
                        for (var i = 0; i < maxLength; i++)
                        {
                            result += MergeFiltersPrecursor(fullPrec[i], compPrec[i]) + " ";
                        }
                    }
                    precursor = true;
                }
            }
            // Trim removes the trailing space. Worked example: "A B 400.12@cid35" with "A C
            // 400.1@cid35" keeps A, drops B and C, and merges the precursors, giving "A
            // 400.11@cid35".
            return result.Trim();
        }

        /// <summary>
        /// The MergeFiltersPrecursor
        /// </summary>
        /// <param name="firstPrec">The <see cref="string"/></param>
        /// <param name="secPrec">The <see cref="string"/></param>
        /// <returns>The <see cref="string"/></returns>
        private string MergeFiltersPrecursor(string firstPrec, string secPrec)
        {
            // Returns an empty string when either token lacks @, either mass fails to parse, or
            // the masses differ in their whole-number part; the caller still appends a space after
            // that result.
            if (firstPrec.Contains("@") && secPrec.Contains("@"))
            {
                // Only the parts before and right after the first @ are used, and anything after a
                // second @ is ignored.
                var fistPrecursor = firstPrec.Split('@');
                var secondPrecursor = secPrec.Split('@');
                float prec1 = 0;
                float prec2 = 0;
                // Output precision is the larger decimal count of the two masses, capped at 5; for
                // 400.12 and 400.1 that is max(2, 1) = 2.
                var decPlaces = Math.Max(GetDecimalPlaces(fistPrecursor[0]), GetDecimalPlaces(secondPrecursor[0]));
                if (decPlaces > 5)
                {
                    decPlaces = 5;
                }
                // Parsing and output both use the invariant culture.
                if ((float.TryParse(fistPrecursor[0], NumberStyles.Float, CultureInfo.InvariantCulture, out prec1))
                    && float.TryParse(secondPrecursor[0], NumberStyles.Float, CultureInfo.InvariantCulture, out prec2))
                {
                    // Casting truncates toward zero, so 400.9 and 400.2 merge (both 400), while
                    // 399.9 and 400.1 do not (399 against 400).
                    var intPrec1 = (int)prec1;
                    var intPrec2 = (int)prec2;
                    if (intPrec1 == intPrec2)
                    {
                        string precursorResult = string.Empty;
                        // The merged mass is the float average formatted with decPlaces digits in
                        // invariant culture: (400.12 + 400.1) / 2 prints as 400.11.
                        var newPrecursor = (prec1 + prec2) / 2;
                        precursorResult += newPrecursor.ToString("f" + decPlaces, CultureInfo.InvariantCulture) + "@";

                        var part1 = fistPrecursor[1];
                        var part2 = secondPrecursor[1];
                        // The text after @ is kept only when identical in both tokens (ordinal,
                        // case-sensitive); otherwise the result ends in a bare @, such as
                        // "400.11@".
                        if (part1.Equals(part2))
                        {
                            precursorResult += part1;
                        }
                        return precursorResult;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The GetDecimalPlaces
        /// </summary>
        /// <param name="decNumStr">The <see cref="string"/></param>
        /// <returns>The <see cref="int"/></returns>
        private static int GetDecimalPlaces(String decNumStr)
        {
            // Commas are treated as decimal points before splitting, so "400,12" and "400.12" both
            // give 2 and "400" gives 0; only the text between the first and second separator is
            // counted.
            var splitchars = decNumStr.ToString(CultureInfo.InvariantCulture).Replace(",", ".").Split('.');
            if (splitchars.Any())
            {
                if (splitchars.Length == 1)
                {
                    return 0;
                }
                return splitchars[1].Length;
            }
            return 0;
        }

        public override void SaveToStream(BinaryWriter writer)
        {
            // The field order here (flag, filter, retention time, TIC) is the stream layout
            // LoadFromStream_1_0_0 reads. It differs from declaration order, so both methods must
            // be changed together.
            Version.SaveToStream(writer);
            using (new PositionChecker(writer))
            {
                WriteNullable(BackgroundSubtracted, writer);
                WriteNullable(Filter, writer);
                WriteNullable(Rt, writer);
                WriteNullable(Tic, writer);
            }
        }

        /// <summary>
        /// The SaveToStream
        /// </summary>
        /// <param name="writer">The <see cref="BinaryWriter"/></param>
        /// <param name="requiredVersion">The <see cref="StreamableVersion"/></param>
        public override void SaveToStream(BinaryWriter writer, StreamableVersion requiredVersion)
        {
            // Only the group's own version can be written; any other version throws
            // ArgumentException before any bytes are written.
            if (!Version.Equals(requiredVersion))
            {
                throw new ArgumentException($"Streaming to version {requiredVersion} is not supported.");
            }

            SaveToStream(writer);
        }

        /// <summary>
        /// The LoadFromStream
        /// </summary>
        /// <param name="reader">The <see cref="BinaryReader"/></param>
        public override void LoadFromStream(BinaryReader reader)
        {
            CaptionedStreamableVersion streamVersion;
            // A result of 0 selects the 1.0.0 layout; any other value returns without reading
            // fields, leaving properties unchanged.
            var ver = Version.CheckStreamVersion(reader, out streamVersion);
            switch (ver)
            {
                case 0:
                    LoadFromStream_1_0_0(reader);
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// The LoadFromStream_1_0_0
        /// </summary>
        /// <param name="reader">The <see cref="BinaryReader"/></param>
        private void LoadFromStream_1_0_0(BinaryReader reader)
        {
            using (new PositionChecker(reader, true))
            {
                // Reads in the save order: flag, filter, retention time, then TIC.
                BackgroundSubtracted = ReadBoolNullable(reader);
                Filter = ReadStringNullable(reader);
                Rt = ReadDoubleNullable(reader);
                Tic = ReadDoubleNullable(reader);
            }
        }
    }
}

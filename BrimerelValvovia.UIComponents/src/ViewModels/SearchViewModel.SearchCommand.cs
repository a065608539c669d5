/*
 * Turns the user's list of search filters into an SQL condition text, and drives the spectrum and
 * structure views when a search result is picked. GetKeyValueAndConstructSearchCommand walks
 * SelectedFilterItem and builds one OR-joined group per filter kind, using EscapeSqlText,
 * GetToleranceMode and GetPrecursorSearchString, then joins the groups with AND.
 * SelectedItemChanged reloads the chosen spectrum from its own library through searchDb, sets the
 * plots and records the mass window in lowMass and highMass. ResetGraphScaling later restores that
 * window, while SpectrumGraphRegionSelected copies a zoomed range from one plot to the others.
 * PrepareSearchSummary copies result counts and search settings into the summary properties.
 */
namespace BrimerelValvovia.UIComponents.ViewModels
{
    using Classes;
    using EventArguments;
    using CommonCore.Data;
    using CommonCore.Data.Business;
    using CommonCore.PlotCore;
    using CommonCore.WpfMOLFileIO;
    using LibrarySearch.SearchAlgorithms;
    using LibrarySearch.SearchCore;
    using Properties;
    using BaseClasses;
    using Interface;
    using MvvmDialogs;
    using System;
using System.Globalization;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data;
    using System.Linq;
    using System.IO;

    public partial class SearchViewModel : BaseViewModel, ISearchViewModel, IModalDialogViewModel
    {
        /// <summary>
        /// Gets the key value.
        /// </summary>
        /// <param name="searchCommand">The search command.</param>
        /// <returns>
        /// The search key which specifies whether the search criteria is on either formula
        /// or compound name or peptide sequence
        /// </returns>
        private SearchKey GetKeyValueAndConstructSearchCommand(out string searchCommand)
        {
            // The key is SearchKey.All on every path through this method; the filters only shape
            // the text returned through the out parameter.
            SearchKey key = SearchKey.All;
            // This default condition stands only when SelectedFilterItem is null or empty. Once at
            // least one filter exists, the built text replaces it completely, so the join between
            // c and s is not part of a filtered command. If no filter has a type that the chains
            // below recognise, the command ends up as an empty string.
            searchCommand = "c.compoundid = s.CompoundId AND s.SpectrumId BETWEEN 1 AND 10000000";
            var filterType = SelectedFilterItem;
            if (filterType != null)
            {
                if (filterType.Count >= 1)
                {
                    // modifiedSearchType collects the final text. Each other string holds the OR
                    // chain for one filter kind, and the matching counter tells whether that chain
                    // has started, so the first entry is written without a leading OR.
                    string modifiedSearchType = string.Empty;
                    string retentionTimeSearchType = string.Empty;
                    string retentionTimeSearchString = string.Empty;
                    string collisionEnergySearchType = string.Empty;
                    string compoundNameSearchType = string.Empty;
                    string formulaSearchType = string.Empty;
                    string peptideSequenceSearchType = string.Empty;
                    string fragmentationModeType = string.Empty;
                    string precursorMassSearchType = string.Empty;
                    string precursorMassBetweenSearchType = string.Empty;
                    string compoundClassSearchType = string.Empty;
                    string scanFilterSearchType = string.Empty;
                    string curationTypeSearchType = string.Empty;
                    int compoundClassNameCount = 0;
                    int restentionTimeCount = 0;
                    int retentionTimeRangeCount = 0;
                    int collisionEnergyCount = 0;
                    int compoundNameCount = 0;
                    int formulaCount = 0;
                    int peptideCount = 0;
                    int fragmentationTypeCount = 0;
                    int precursorMassCount = 0;
                    int precursorMassBetweenCount = 0;
                    int scanFilterCount = 0;
                    int curationTypeCount = 0;
                    foreach (var selectedFilterType in filterType)
                    {
                        // FilterType is compared with fixed labels, ignoring case. A filter whose
                        // label matches none of them adds nothing to the command.
                        string compoundClassNameSearchType = selectedFilterType.FilterType;
                        string filterValues1 = selectedFilterType.FilterValue1;
                        string filterValues2 = selectedFilterType.FilterValue2;
                        if (string.Equals(compoundClassNameSearchType, "Retention Time", StringComparison.OrdinalIgnoreCase))
                        {
                            double endPosition = 0;
                            double startPosition = 0;
                            double currentRetentionTime = 0;
                            double sliderRange = 0;
                            // TryParse writes 0 when it fails, so text that can't be parsed counts
                            // as 0. FilterValue1 is the centre time and FilterValue2 the
                            // half-width: a centre of 5 with 0.5 gives BETWEEN 4.5 AND 5.5.
                            currentRetentionTime = double.TryParse(filterValues1, out currentRetentionTime) ? currentRetentionTime : currentRetentionTime;
                            sliderRange = double.TryParse(filterValues2, out sliderRange) ? sliderRange : sliderRange;
                            endPosition = currentRetentionTime + sliderRange;
                            startPosition = currentRetentionTime - sliderRange;
                            // A zero half-width is widened by 0.01 each way, so a centre of 5
                            // gives about 4.99 AND 5.01. At a centre of 0 only the upper end
                            // moves, giving 0 AND 0.01, so the window does not go below zero.
                            if (startPosition == endPosition)
                            {
                                if (startPosition != 0)
                                {
                                    startPosition = startPosition - 0.01;
                                    endPosition = endPosition + 0.01;
                                }
                                else
                                {
                                    endPosition = endPosition + 0.01;
                                }
                            }
                            // The counter only marks the first entry of the chain; its later
                            // increments matter only in that a count above zero causes the group
                            // to be emitted.
                            if (restentionTimeCount == 0)
                            {
                                restentionTimeCount++;
                                // Bounds are formatted with the invariant culture, so the decimal
                                // separator is a point whatever the user's locale is.
                                retentionTimeSearchType = "RetentionTime BETWEEN " + startPosition.ToString(CultureInfo.InvariantCulture) + " AND " + endPosition.ToString(CultureInfo.InvariantCulture);
                                // A window that starts at 0 also admits rows with no retention
                                // time, so spectra lacking that value are kept by a filter that
                                // begins at zero.
                                if (startPosition == 0)
                                {
                                    retentionTimeSearchType = retentionTimeSearchType + " OR  RetentionTime IS NULL";
                                }
                            }
                            else
                            {
                                restentionTimeCount++;
                                // Later retention-time filters are OR-ed onto the same chain, so a
                                // spectrum that falls into any one of the windows passes.
                                retentionTimeSearchType = retentionTimeSearchType + " OR RetentionTime BETWEEN " + startPosition.ToString(CultureInfo.InvariantCulture) + " AND " + endPosition.ToString(CultureInfo.InvariantCulture);
                                if (startPosition == 0)
                                {
                                    retentionTimeSearchType = retentionTimeSearchType + " OR  RetentionTime IS NULL";
                                }
                            }
                        }
                        else if (string.Equals(compoundClassNameSearchType, "Retention time range", StringComparison.OrdinalIgnoreCase))
                        {
                            double rtStartRange = 0;
                            double rtEndRange = 0;
                            // Here FilterValue1 and FilterValue2 are the literal bounds, not a
                            // centre and a width. No widening is applied, so 2 and 2 give BETWEEN
                            // 2 AND 2.
                            rtStartRange = double.TryParse(filterValues1, out rtStartRange) ? rtStartRange : rtStartRange;
                            rtEndRange = double.TryParse(filterValues2, out rtEndRange) ? rtEndRange : rtEndRange;
                            if (retentionTimeRangeCount == 0)
                            {
                                retentionTimeRangeCount++;
                                retentionTimeSearchString = "RetentionTime BETWEEN " + rtStartRange.ToString(CultureInfo.InvariantCulture) + " AND " + rtEndRange.ToString(CultureInfo.InvariantCulture);
                                // As with the centred form, a range that starts at 0 also takes
                                // rows whose retention time is NULL.
                                if (rtStartRange == 0)
                                {
                                    retentionTimeSearchString = retentionTimeSearchString + " OR  RetentionTime IS NULL";
                                }
                            }
                            else
                            {
                                retentionTimeRangeCount++;
                                retentionTimeSearchString = retentionTimeSearchString + " OR RetentionTime BETWEEN " + rtStartRange.ToString(CultureInfo.InvariantCulture) + " AND " + rtEndRange.ToString(CultureInfo.InvariantCulture);
                                if (rtStartRange == 0)
                                {
                                    retentionTimeSearchString = retentionTimeSearchString + " OR  RetentionTime IS NULL";
                                }
                            }
                        }
                        else if (string.Equals(compoundClassNameSearchType, "Collision Energy", StringComparison.OrdinalIgnoreCase))
                        {
                            double endPosition = 0;
                            double startPosition = 0;
                            double collisionEnergyMin = 0;
                            double collisionEnergyMax = 0;
                            collisionEnergyMin = double.TryParse(filterValues1, out collisionEnergyMin) ? collisionEnergyMin : collisionEnergyMin;
                            collisionEnergyMax = double.TryParse(filterValues2, out collisionEnergyMax) ? collisionEnergyMax : collisionEnergyMax;
                            // The bounds are FilterValue1 minus and plus FilterValue2: 30 and 5
                            // give BETWEEN 25 AND 35. The column is cast to real before the
                            // comparison.
                            endPosition = collisionEnergyMin + collisionEnergyMax;
                            startPosition = collisionEnergyMin - collisionEnergyMax;
                            if (collisionEnergyCount == 0)
                            {
                                collisionEnergyCount++;
                                // When FilterValue2 is 0, both bounds equal FilterValue1 and an
                                // exact match is written instead: 30 and 0 give = 30.
                                if (startPosition == endPosition)
                                {
                                    collisionEnergySearchType = " Cast(CollisionEnergy as real) = " + startPosition.ToString(CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    collisionEnergySearchType = " Cast(CollisionEnergy as real) BETWEEN " + startPosition.ToString(CultureInfo.InvariantCulture) + " AND " + endPosition.ToString(CultureInfo.InvariantCulture) + "";
                                }
                            }
                            else
                            {
                                collisionEnergyCount++;
                                if (startPosition == endPosition)
                                {
                                    // Later collision-energy filters are OR-ed on, each written as
                                    // an exact value or as a range by the same rule.
                                    collisionEnergySearchType = collisionEnergySearchType + " OR  Cast(CollisionEnergy as real) = " + startPosition.ToString(CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    collisionEnergySearchType = collisionEnergySearchType + " OR  Cast(CollisionEnergy as real) BETWEEN " + startPosition.ToString(CultureInfo.InvariantCulture) + " AND " + endPosition.ToString(CultureInfo.InvariantCulture) + "";
                                }
                            }
                        }
                        else if (string.Equals(compoundClassNameSearchType, "Compound", StringComparison.OrdinalIgnoreCase))
                        {
                            string compoundName = filterValues1;
                            // Single quotes are doubled here by hand, the same rewrite
                            // EscapeSqlText does, so a name such as 5'-AMP becomes 5''-AMP inside
                            // the literal.
                            if (compoundName.Contains("'"))
                            {
                                compoundName = compoundName.Replace("'", "''");
                            }
                            if (compoundNameCount == 0)
                            {
                                compoundNameCount++;
                                // Each name is matched as a substring anywhere in the name column,
                                // through the percent signs on both sides.
                                compoundNameSearchType = "name LIKE '%" + compoundName + "%'";
                            }
                            else
                            {
                                compoundNameCount++;
                                compoundNameSearchType = compoundNameSearchType + " OR  name LIKE '%" + compoundName + "%'";
                            }
                        }
                        else if (string.Equals(compoundClassNameSearchType, "Formula", StringComparison.OrdinalIgnoreCase))
                        {
                            // Formula, peptide sequence and scan filter values are all substring
                            // matches, with quotes doubled by EscapeSqlText, and are OR-ed within
                            // their own kind.
                            if (formulaCount == 0)
                            {
                                formulaCount++;
                                formulaSearchType = "formula LIKE '%" + EscapeSqlText(filterValues1) + "%'";
                            }
                            else
                            {
                                formulaCount++;
                                formulaSearchType = formulaSearchType + " OR  formula LIKE '%" + EscapeSqlText(filterValues1) + "%'";
                            }
                        }
                        else if (string.Equals(compoundClassNameSearchType, "Peptide Sequence", StringComparison.OrdinalIgnoreCase))
                        {
                            if (peptideCount == 0)
                            {
                                peptideCount++;
                                peptideSequenceSearchType = "Sequence LIKE '%" + EscapeSqlText(filterValues1) + "%'";
                            }
                            else
                            {
                                peptideCount++;
                                peptideSequenceSearchType = peptideSequenceSearchType + " OR  Sequence LIKE '%" + EscapeSqlText(filterValues1) + "%'";
                            }
                        }
                        else if (string.Equals(compoundClassNameSearchType, "Scan Filter", StringComparison.OrdinalIgnoreCase))
                        {
                            if (scanFilterCount == 0)
                            {
                                scanFilterCount++;
                                scanFilterSearchType = "ScanFilter LIKE '%" + EscapeSqlText(filterValues1) + "%'";
                            }
                            else
                            {
                                scanFilterCount++;
                                scanFilterSearchType = scanFilterSearchType + " OR  ScanFilter LIKE '%" + EscapeSqlText(filterValues1) + "%'";
                            }
                        }
                        else if (string.Equals(compoundClassNameSearchType, "Precursor m/z", StringComparison.OrdinalIgnoreCase))
                        {
                            // The unit text decides how FilterValue2 is turned into an m/z
                            // half-width around FilterValue1; see GetPrecursorSearchString for the
                            // conversion.
                            ToleranceMode toleranceMode = GetToleranceMode(selectedFilterType.SelectedPrecursorToleranceUnit);
                            double toleranceValue = 0;
                            double precursorMzValue = 0;
                            toleranceValue = double.TryParse(filterValues2, out toleranceValue) ? toleranceValue : toleranceValue;
                            precursorMzValue = double.TryParse(filterValues1, out precursorMzValue) ? precursorMzValue : precursorMzValue;
                            if (precursorMassCount == 0)
                            {
                                precursorMassCount++;
                                precursorMassSearchType = GetPrecursorSearchString(precursorMzValue, toleranceValue, toleranceMode);
                            }
                            else
                            {
                                precursorMassCount++;
                                precursorMassSearchType = precursorMassSearchType + " OR " + GetPrecursorSearchString(precursorMzValue, toleranceValue, toleranceMode);
                            }
                        }
                        else if (string.Equals(compoundClassNameSearchType, "Precursor mass range", StringComparison.OrdinalIgnoreCase))
                        {
                            double minPrecursorMassRange = 0;
                            double maxPrecursorMassRange = 0;
                            // These are literal minimum and maximum bounds. Text that can't be
                            // parsed counts as 0, and no widening is applied.
                            minPrecursorMassRange = double.TryParse(filterValues1, out minPrecursorMassRange) ? minPrecursorMassRange : minPrecursorMassRange;
                            maxPrecursorMassRange = double.TryParse(filterValues2, out maxPrecursorMassRange) ? maxPrecursorMassRange : maxPrecursorMassRange;
                            if (precursorMassBetweenCount == 0)
                            {
                                precursorMassBetweenCount = retentionTimeRangeCount + 1;
                                precursorMassBetweenSearchType = "precursormass BETWEEN " + minPrecursorMassRange.ToString(CultureInfo.InvariantCulture) + " AND " + maxPrecursorMassRange.ToString(CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                precursorMassBetweenCount++;
                                precursorMassBetweenSearchType = precursorMassBetweenSearchType + " OR precursormass BETWEEN " + minPrecursorMassRange.ToString(CultureInfo.InvariantCulture) + " AND " + maxPrecursorMassRange.ToString(CultureInfo.InvariantCulture);
                            }
                        }
                        else if (string.Equals(compoundClassNameSearchType, "Compound Class", StringComparison.OrdinalIgnoreCase))
                        {
                            if (compoundClassNameCount == 0)
                            {
                                compoundClassNameCount++;
                                // An empty class value writes LIKE '', which matches only an empty
                                // class text, not every row.
                                if (!string.IsNullOrEmpty(filterValues1))
                                    compoundClassSearchType = " c.CompoundClass LIKE '%" + EscapeSqlText(filterValues1) + "%'";
                                else
                                    compoundClassSearchType = " c.CompoundClass LIKE ''";
                            }
                            else
                            {
                                compoundClassNameCount++;
                                if (!string.IsNullOrEmpty(filterValues1))
                                    compoundClassSearchType = compoundClassSearchType + " OR  c.CompoundClass LIKE '%" + EscapeSqlText(filterValues1) + "%'";
                                else
                                    compoundClassSearchType = compoundClassSearchType + " OR  c.CompoundClass LIKE ''";
                            }
                        }
                        else if (string.Equals(compoundClassNameSearchType, "Fragmentation Mode", StringComparison.OrdinalIgnoreCase))
                        {
                            // Only the first Fragmentation Mode filter counts, and later ones are
                            // skipped. Its value comes from the FragmentationType property, not
                            // from the filter's own values.
                            if (fragmentationTypeCount == 0)
                            {
                                fragmentationTypeCount++;
                                fragmentationModeType = "FragmentationMode = '" + EscapeSqlText(this.FragmentationType) + "'";
                            }
                        }
                        else if (string.Equals(compoundClassNameSearchType, "Curation Type", StringComparison.OrdinalIgnoreCase))
                        {
                            if (curationTypeCount == 0)
                            {
                                curationTypeCount++;
                                // Curation types are compared for exact equality, not as
                                // substrings, and several of them are OR-ed together.
                                curationTypeSearchType = "CurationType = '" + EscapeSqlText(filterValues1) + "'";
                            }
                            else
                            {
                                curationTypeCount++;
                                curationTypeSearchType = curationTypeSearchType + " OR CurationType = '" + EscapeSqlText(filterValues1) + "'";
                            }
                        }
                    }
                    // When both retention-time forms exist, they go into one bracketed OR group,
                    // so a spectrum passes if it falls into either kind of window.
                    if (restentionTimeCount > 0 && retentionTimeRangeCount > 0)
                    {
                        modifiedSearchType = "( " + retentionTimeSearchType + " OR " + retentionTimeSearchString + " )";
                    }
                    else if (restentionTimeCount > 0 || retentionTimeRangeCount > 0)
                    {
                        if (restentionTimeCount > 0)
                        {
                            modifiedSearchType = "( " + retentionTimeSearchType + " )";
                        }
                        if (retentionTimeRangeCount > 0)
                        {
                            if (string.IsNullOrEmpty(modifiedSearchType))
                                modifiedSearchType = modifiedSearchType + "( " + retentionTimeSearchString + " )";
                            else
                                modifiedSearchType = modifiedSearchType + " AND ( " + retentionTimeSearchString + " )";
                        }
                    }
                    // Precursor filters follow the same rule: centred m/z windows and literal mass
                    // ranges share one OR group, which is added with AND after anything already
                    // built.
                    if (precursorMassCount > 0 && precursorMassBetweenCount > 0)
                    {
                        if (string.IsNullOrEmpty(modifiedSearchType))
                            modifiedSearchType = modifiedSearchType + "( " + precursorMassSearchType + " OR " + precursorMassBetweenSearchType + " )";
                        else
                            modifiedSearchType = modifiedSearchType + " AND ( " + precursorMassSearchType + " OR " + precursorMassBetweenSearchType + " )";
                    }
                    else if (precursorMassCount > 0 || precursorMassBetweenCount > 0)
                    {
                        if (precursorMassCount > 0)
                        {
                            if (string.IsNullOrEmpty(modifiedSearchType))
                                modifiedSearchType = modifiedSearchType + "( " + precursorMassSearchType + " )";
                            else
                                modifiedSearchType = modifiedSearchType + " AND ( " + precursorMassSearchType + " )";
                        }
                        if (precursorMassBetweenCount > 0)
                        {
                            if (string.IsNullOrEmpty(modifiedSearchType))
                                modifiedSearchType = modifiedSearchType + "( " + precursorMassBetweenSearchType + " )";
                            else
                                modifiedSearchType = modifiedSearchType + " AND ( " + precursorMassBetweenSearchType + " )";
                        }
                    }
                    // Each remaining kind forms its own bracketed OR group, and the groups are
                    // joined with AND in this fixed order: collision energy, name, formula,
                    // curation type, fragmentation mode, compound class, scan filter and peptide.
                    // For example, Formula filters C6 and H12 plus a Compound filter ose give (
                    // name LIKE '%ose%' ) AND ( formula LIKE '%C6%' OR  formula LIKE '%H12%' ).
                    if (collisionEnergyCount > 0)
                    {
                        if (string.IsNullOrEmpty(modifiedSearchType))
                            modifiedSearchType = modifiedSearchType + "( " + collisionEnergySearchType + " )";
                        else
                            modifiedSearchType = modifiedSearchType + " AND ( " + collisionEnergySearchType + " )";
                    }
                    if (compoundNameCount > 0)
                    {
                        if (string.IsNullOrEmpty(modifiedSearchType))
                            modifiedSearchType = modifiedSearchType + "( " + compoundNameSearchType + " )";
                        else
                            modifiedSearchType = modifiedSearchType + " AND ( " + compoundNameSearchType + " )";
                    }
                    if (formulaCount > 0)
                    {
                        if (string.IsNullOrEmpty(modifiedSearchType))
                            modifiedSearchType = modifiedSearchType + "( " + formulaSearchType + " )";
                        else
                            modifiedSearchType = modifiedSearchType + " AND ( " + formulaSearchType + " )";
                    }
                    if (curationTypeCount > 0)
                    {
                        if (string.IsNullOrEmpty(modifiedSearchType))
                            modifiedSearchType = modifiedSearchType + "( " + curationTypeSearchType + " )";
                        else
                            modifiedSearchType = modifiedSearchType + " AND ( " + curationTypeSearchType + " )";
                    }
                    if (fragmentationTypeCount > 0)
                    {
                        if (string.IsNullOrEmpty(modifiedSearchType))
                            modifiedSearchType = modifiedSearchType + "( " + fragmentationModeType + " )";
                        else
                            modifiedSearchType = modifiedSearchType + " AND ( " + fragmentationModeType + " )";
                    }
                    if (compoundClassNameCount > 0)
                    {
                        if (string.IsNullOrEmpty(modifiedSearchType))
                            modifiedSearchType = modifiedSearchType + "( " + compoundClassSearchType + " )";
                        else
                            modifiedSearchType = modifiedSearchType + " AND ( " + compoundClassSearchType + " )";
                    }
                    if (scanFilterCount > 0)
                    {
                        if (string.IsNullOrEmpty(modifiedSearchType))
                            modifiedSearchType = modifiedSearchType + "( " + scanFilterSearchType + " )";
                        else
                            modifiedSearchType = modifiedSearchType + " AND ( " + scanFilterSearchType + " )";
                    }
                    if (peptideCount > 0)
                    {
                        if (string.IsNullOrEmpty(modifiedSearchType))
                            modifiedSearchType = modifiedSearchType + "( " + peptideSequenceSearchType + " )";
                        else
                            modifiedSearchType = modifiedSearchType + " AND ( " + peptideSequenceSearchType + " )";
                    }
                    // The built text replaces the default condition even when it is empty.
                    searchCommand = modifiedSearchType;
                }
            }
            return key;
        }

        /// <summary>
        /// Doubles the single quotes of a text so it can be placed inside an SQL string literal.
        /// </summary>
        /// <param name="value">The text.</param>
        /// <returns>
        /// The escaped text.
        /// </returns>
        private static string EscapeSqlText(string value)
        {
            // Null stays null, and concatenating a null adds nothing, so a missing value yields
            // LIKE '%%', which matches every non-null value of that column. Only single quotes are
            // changed; % and _ in the value keep their LIKE wildcard meaning.
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Gets the precursor search string.
        /// </summary>
        /// <param name="precursorMass">The precursor mass.</param>
        /// <param name="tolerance">The tolerance.</param>
        /// <param name="toleranceMode">The tolerance mode.</param>
        /// <returns>
        /// The precursor string.
        /// </returns>
        private static string GetPrecursorSearchString(double precursorMass, double tolerance, ToleranceMode toleranceMode)
        {
            // The half-width is 0.01 when the mode is None, that is, when the unit text was not
            // recognised, whatever the tolerance value is.
            double adjustedPrecision = 0.01;
            if (toleranceMode == ToleranceMode.Amu)
            {
                // For Amu the tolerance is already in m/z units, so 0.5 around 300 gives 299.5000
                // AND 300.5000.
                adjustedPrecision = tolerance;
            }
            else if (toleranceMode == ToleranceMode.Mmu)
            {
                // Mmu means thousandths of a unit, so 5 mmu gives a half-width of 0.005.
                adjustedPrecision = tolerance * 0.001;
            }
            else if (toleranceMode == ToleranceMode.Ppm)
            {
                // Ppm scales with the mass itself: 10 ppm gives a half-width of 0.005 at 500 and
                // 0.01 at 1000.
                adjustedPrecision = precursorMass * tolerance * 1e-6;
            }
            double startPosition = precursorMass - adjustedPrecision;
            double endPosition = precursorMass + adjustedPrecision;
            // A zero tolerance would give a single point, so it is widened by 0.01 on each side,
            // or only upward at 0 so that the start stays at zero. For example, 200 with tolerance
            // 0 gives 199.9900 AND 200.0100.
            if (startPosition == endPosition)
            {
                if (startPosition != 0)
                {
                    startPosition = startPosition - 0.01;
                    endPosition = endPosition + 0.01;
                }
                else if (startPosition == 0)
                {
                    endPosition = endPosition + 0.01;
                }
            }
            // Both bounds are written with four decimals and a decimal point, so for a ppm window
            // of 500 m/z at 10 ppm the text is "precursormass BETWEEN 499.9950 AND 500.0050".
            return "precursormass BETWEEN " + startPosition.ToString("F4", CultureInfo.InvariantCulture) + " AND " + endPosition.ToString("F4", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets tolerance mode.
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <returns>
        /// The tolerance mode.
        /// </returns>
        private ToleranceMode GetToleranceMode(string param)
        {
            ToleranceMode toleranceMode = ToleranceMode.None;
            // Matching is exact and case-sensitive. Da and amu map to Amu, and ppm and mmu map to
            // their own modes. Anything else, including null or PPM, returns None, which
            // GetPrecursorSearchString treats as a fixed 0.01 window.
            if (param == "Da" || param == "amu")
            {
                toleranceMode = ToleranceMode.Amu;
            }
            else if (param == "ppm")
            {
                toleranceMode = ToleranceMode.Ppm;
            }
            else if (param == "mmu")
            {
                toleranceMode = ToleranceMode.Mmu;
            }
            return toleranceMode;
        }

        /// <summary>
        /// Convert the MOL format of molecular structure to the MOL file.
        /// </summary>
        /// <param name="molecularStructure">The molecular structure.</param>
        private void DisplayMolecularStructure(string molecularStructure)
        {
            // An empty structure text still replaces the view with a builder over a new
            // MolFileLibrary, so the previous compound's drawing does not stay on screen.
            if (string.IsNullOrEmpty(molecularStructure))
            {
                MoleculeStructure = new MoleculeStructureBuilder(new MolFileLibrary());
                return;
            }
            // The text is encoded as UTF-8 into a memory stream, so that ReadMolFile can read it
            // through a StreamReader as it would a file.
            using (StreamReader sr = new StreamReader(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(molecularStructure))))
            {
                try
                {
                    MolFileLibrary mfLibrary = new MolFileLibrary();
                    // If ReadMolFile returns false, MoleculeStructure is left as it was, so the
                    // previous structure stays shown.
                    if (mfLibrary.ReadMolFile(sr))
                    {
                        MoleculeStructure = new MoleculeStructureBuilder(mfLibrary);
                    }
                }
                catch (Exception exp)
                {
                    // Read errors are reported through the communicator instead of being thrown to
                    // the caller.
                    this.DisplayErrorMsgInCommunicator(exp.Message);
                }
            }
        }

        /// <summary>
        /// Called when selected item changed.
        /// </summary>
        /// <param name="param">The parameter.</param>
        private void SelectedItemChanged(object param)
        {
            try
            {
                // param is either a whole result record or one of its spectra; a value of any
                // other type does nothing.
                if (param is HmaDatabaseRecord)
                {
                    HmaDatabaseRecord searchResult = (HmaDatabaseRecord)param;
                    // A record with no spectra is ignored, which also guarantees that
                    // FirstOrDefault below returns an item.
                    if (searchResult != null && searchResult.SpectrumData != null && searchResult.SpectrumData.Count > 0)
                    {
                        this.DisplayMolecularStructure(searchResult.Structure);
                        int spectrumID = 0;
                        if (sortType == SortType.Hrms)
                        {
                            // The spectrum shown is the record's best by the score the results are
                            // sorted on. OrderByDescending is stable, so on equal scores the
                            // earlier spectrum wins. For any other sortType, spectrumID stays 0.
                            spectrumID = searchResult.SpectrumData.OrderByDescending(x => x.HighResScore).FirstOrDefault().SpectrumID;
                        }
                        else if (sortType == SortType.Nist)
                        {
                            spectrumID = searchResult.SpectrumData.OrderByDescending(x => x.NistScore).FirstOrDefault().SpectrumID;
                        }
                        else if (sortType == SortType.DotProduct)
                        {
                            spectrumID = searchResult.SpectrumData.OrderByDescending(x => x.OptDpScore).FirstOrDefault().SpectrumID;
                        }
                        // searchDb is rebuilt for the record's own library before the read, so the
                        // spectrum ID is looked up in the file the record came from. With no
                        // libraries listed, searchDb keeps whatever database it already held.
                        if (this.searchingLibraries.Count > 0)
                        {
                            // The library is found by its file name without extension; the first
                            // path with that name is used.
                            string libraryFileName = this.searchingLibraries.FirstOrDefault(x => Path.GetFileNameWithoutExtension(x) == searchResult.LibraryFile);
                            //This condition is added for  User selects folder containing combined libraries N, N+1 ...etc.
                            searchDb = new Classes.LibrarySearchDB(libraryFileName);
                            //if the db is not read only then call method to  add missing columns
                            if (!string.IsNullOrEmpty(libraryFileName) && !this.searchDb.ReadOnly)
                            {
                                DatabaseHelper.AddMissingColumnsIfNotPresent(libraryFileName);
                            }
                        }

                        // Only the first spectrum of the returned record is used. InputScan is
                        // assigned before CreateDifferenceScan is called further down.
                        HmaSpectrumData searchSpectrum = searchDb.GetRecord(spectrumID, true).SpectrumData[0];
                        searchDb.InputScan = SelectedScan;
                        this.LibrarySpectrumHeader = this.CreatePlotTitles(searchSpectrum);
                        this.SelectedGrapicScan = this.CreateGraphicsScanFromSpectrum(searchSpectrum, true);

                        if (this.SelectedGrapicScan != null)
                        {
                            // lowMass and highMass are not reset on this path, so they can only
                            // widen. For example, a record spanning 50 to 800 after one spanning
                            // 100 to 1200 leaves 50 to 1200.
                            this.lowMass = Math.Min(this.lowMass, this.SelectedGrapicScan.LowMass);
                            this.highMass = Math.Max(this.highMass, this.SelectedGrapicScan.HighMass);
                        }

                        this.DbFileSummary = searchResult.LibraryFile;
                        // Library statistics are keyed by library name: entry 0 is the compound
                        // count and entry 1 the spectra count. Both show 0 when the library has no
                        // entry.
                        statisticsDictionary.TryGetValue(searchResult.LibraryFile, out List<int> value);
                        this.CompoundCount = value != null ? (long)value[0] : 0;
                        this.SpectraCount = value != null ? (long)value[1] : 0;
                        this.DifferenceSpectrumScan = searchDb.CreateDifferenceScan(searchSpectrum, this.FragmentTolerance);
                        // All three plots get the same window, so the query, library and
                        // difference spectra line up on one m/z axis.
                        this.MassRangeValuesLibrarySpectrum = new MassRange
                        {
                            LowMass = this.lowMass,
                            HighMass = this.highMass
                        };
                        this.MassRangeValuesDifferenceSpectrum = new MassRange
                        {
                            LowMass = this.lowMass,
                            HighMass = this.highMass
                        };
                        this.MassRangeValuesQuerySpectrum = new MassRange
                        {
                            LowMass = this.lowMass,
                            HighMass = this.highMass
                        };
                    }
                }
                else if (param is HmaSpectrumData)
                {
                    HmaSpectrumData spectrum = (HmaSpectrumData)param;
                    if (spectrum != null)
                    {
                        // The parent record is found by searching every result's spectra. A
                        // spectrum that is not among the current results is shown as it is, and
                        // its difference scan uses the current searchDb.
                        HmaDatabaseRecord parentRecord = SearchResults.FirstOrDefault(x => x.SpectrumData.Contains(spectrum));
                        int spectrumID = spectrum.SpectrumID;
                        HmaSpectrumData searchSpectrum;
                        if (parentRecord != null)
                        {
                            var libraryFileName = this.searchingLibraries.FirstOrDefault(x => Path.GetFileNameWithoutExtension(x) == parentRecord.LibraryFile);
                            //This condition is added for  User selects folder containing combined libraries N, N+1 ...etc.
                            searchDb = new Classes.LibrarySearchDB(libraryFileName);
                            if (!string.IsNullOrEmpty(libraryFileName) && !this.searchDb.ReadOnly)
                            {
                                DatabaseHelper.AddMissingColumnsIfNotPresent(libraryFileName);
                            }
                            // As with whole records, the spectrum is reloaded from its own library
                            // rather than taken from the list entry.
                            searchSpectrum = searchDb.GetRecord(spectrumID, true).SpectrumData[0];
                            searchDb.InputScan = SelectedScan;
                        }
                        else
                        {
                            searchSpectrum = spectrum;
                        }
                        // Unlike the record path, the window restarts from 0 here. lowMass
                        // therefore stays 0 for non-negative masses, and highMass becomes the
                        // spectrum's high mass: a spectrum spanning 120 to 900 gives 0 to 900.
                        this.lowMass = 0;
                        this.highMass = 0;
                        this.LibrarySpectrumHeader = this.CreatePlotTitles(searchSpectrum);
                        this.SelectedGrapicScan = this.CreateGraphicsScanFromSpectrum(searchSpectrum, true);

                        if (this.SelectedGrapicScan != null)
                        {
                            this.lowMass = Math.Min(this.lowMass, this.SelectedGrapicScan.LowMass);
                            this.highMass = Math.Max(this.highMass, this.SelectedGrapicScan.HighMass);
                        }

                        this.DifferenceSpectrumScan = searchDb.CreateDifferenceScan(searchSpectrum, this.FragmentTolerance);
                        this.MassRangeValuesLibrarySpectrum = new MassRange
                        {
                            LowMass = this.lowMass,
                            HighMass = this.highMass
                        };
                        this.MassRangeValuesDifferenceSpectrum = new MassRange
                        {
                            LowMass = this.lowMass,
                            HighMass = this.highMass
                        };
                        this.MassRangeValuesQuerySpectrum = new MassRange
                        {
                            LowMass = this.lowMass,
                            HighMass = this.highMass
                        };
                    }
                }
            }
            catch (Exception parameterException)
            {
                // Any failure while loading or plotting is shown through the communicator, and
                // properties set before the failure keep their new values.
                this.DisplayErrorMsgInCommunicator(parameterException.Message);
            }
        }

        /// <summary>
        /// Called when mass range selected from spectrum.
        /// </summary>
        /// <param name="spectrumSelectionArgs">The spectrum selection arguments.</param>
        private void SpectrumGraphRegionSelected(SpectrumRegionSelectionArgs spectrumSelectionArgs)
        {
            try
            {
                if (spectrumSelectionArgs != null)
                {
                    // A zoom drawn on one plot is copied to the other two, and the plot it came
                    // from is not set here. A query zoom moves the library and difference plots,
                    // and a library zoom moves the difference and query plots.
                    if (spectrumSelectionArgs.SpectrumType == Resources.Header_QuerySpectrum)
                    {
                        this.MassRangeValuesLibrarySpectrum = new MassRange
                        {
                            LowMass = spectrumSelectionArgs.MassRangeValues.LowMass,
                            HighMass = spectrumSelectionArgs.MassRangeValues.HighMass
                        };
                        this.MassRangeValuesDifferenceSpectrum = new MassRange
                        {
                            LowMass = spectrumSelectionArgs.MassRangeValues.LowMass,
                            HighMass = spectrumSelectionArgs.MassRangeValues.HighMass
                        };
                    }
                    else if (spectrumSelectionArgs.SpectrumType == Resources.Header_LibrarySpectrum)
                    {
                        this.MassRangeValuesDifferenceSpectrum = new MassRange
                        {
                            LowMass = spectrumSelectionArgs.MassRangeValues.LowMass,
                            HighMass = spectrumSelectionArgs.MassRangeValues.HighMass
                        };
                        this.MassRangeValuesQuerySpectrum = new MassRange
                        {
                            LowMass = spectrumSelectionArgs.MassRangeValues.LowMass,
                            HighMass = spectrumSelectionArgs.MassRangeValues.HighMass
                        };
                    }
                    else
                    {
                        // Any other spectrum type moves the library and query plots.
                        this.MassRangeValuesLibrarySpectrum = new MassRange
                        {
                            LowMass = spectrumSelectionArgs.MassRangeValues.LowMass,
                            HighMass = spectrumSelectionArgs.MassRangeValues.HighMass
                        };
                        this.MassRangeValuesQuerySpectrum = new MassRange
                        {
                            LowMass = spectrumSelectionArgs.MassRangeValues.LowMass,
                            HighMass = spectrumSelectionArgs.MassRangeValues.HighMass
                        };
                    }
                }
            }
            catch (Exception parameterException)
            {
                this.DisplayErrorMsgInCommunicator(parameterException.Message);
            }
        }

        /// <summary>
        /// Resets the graph to its earlier mass range view.
        /// </summary>
        private void ResetGraphScaling()
        {
            try
            {
                // All three plots return to the lowMass and highMass window recorded by the last
                // selection, undoing zooms applied through SpectrumGraphRegionSelected.
                this.MassRangeValuesLibrarySpectrum = new MassRange
                {
                    LowMass = this.lowMass,
                    HighMass = this.highMass
                };
                this.MassRangeValuesQuerySpectrum = new MassRange
                {
                    LowMass = this.lowMass,
                    HighMass = this.highMass
                };
                this.MassRangeValuesDifferenceSpectrum = new MassRange
                {
                    LowMass = this.lowMass,
                    HighMass = this.highMass
                };
                // The marker is replaced with a red, full-scale vertical-line marker at
                // baseIntensity, spanning from 0 to highMass and drawn in front of the traces.
                GraphicMarker tempMarker = new GraphicMarker
                {
                    LineColor = PlotColor.Red,
                    Scale = GraphicMarker.ScaleType.Full,
                    IntensityScale = GraphicMarker.ScaleType.Full,
                    Thickness = 1,
                    MarkerStyle = GraphicMarker.Style.VerticalLine,
                    StartIntensity = baseIntensity,
                    EndIntensity = baseIntensity,
                    StartPosition = 0,
                    EndPosition = this.highMass,
                    ClipIntensityToTrace = true,
                    Behind = false
                };
                this.SpectrumMarker = tempMarker;
            }
            catch (Exception parameterException)
            {
                this.DisplayErrorMsgInCommunicator(parameterException.Message);
            }
        }

        /// <summary>
        /// Sets observable collection of selected compound class.
        /// </summary>
        /// <param name="selectedCompoundClasses">The selectedCompoundClasses.</param>
        public void SetSelectedCompoundClasses(ObservableCollection<object> selectedCompoundClasses)
        {
            // The collection is stored by reference, so later changes the caller makes to it are
            // seen through SelectedCompoundClasses.
            this.SelectedCompoundClasses = selectedCompoundClasses;
        }

        /// <summary>
        /// Prepares the search summary.
        /// </summary>
        private void PrepareSearchSummary()
        {
            // Compounds are counted as records, and spectra as the sum of each record's spectra:
            // records holding 2, 1 and 4 spectra give 3 compounds and 7 spectra.
            this.ResultCompoundCount = this.SearchResults.Count;
            long plotCount = 0;
            foreach (var r in this.SearchResults)
            {
                plotCount += r.SpectrumData.Count;
            }
            this.ResultSpectraCount = plotCount;
            this.RawFileSummary = Path.GetFileName(this.RawFileName);
            // Without a selected scan, QueryScanNo keeps its earlier value.
            if (this.SelectedScan != null)
            {
                this.QueryScanNo = this.SelectedScan.ScanStatistics.ScanNumber;
            }
            // The setting summaries below are read after UpdateSearchParameters runs, so any
            // change it makes to those properties is reflected in them.
            this.UpdateSearchParameters();
            if (this.IsAutomaticFragmentToleranceChecked)
            {
                this.FragmentSummary = "Automatic";
            }
            else
            {
                // A manual tolerance is shown as the value followed by the unit, for example 10
                // ppm.
                this.FragmentSummary = this.FragmentTolerance + " " + this.SelectedFragmentToleranceUnit;
            }
            // The intensity summary is Off whenever the threshold is disabled, regardless of the
            // automatic flag. Otherwise it is Automatic, or the value with a percent sign, such as
            // 5 %.
            if (this.IsIntensityTresholdOn)
            {
                if (this.IsAutomaticIntensityChecked)
                {
                    this.IntensitySummary = "Automatic";
                }
                else
                {
                    this.IntensitySummary = this.IntensityTreshold + " %";
                }
            }
            else
            {
                this.IntensitySummary = "Off";
            }
            // The precursor state text starts with a space and is chosen by the ignore flag alone.
            // The search type is Forward Search only when the forward box is checked, and Reverse
            // Search otherwise.
            this.PrecursorStateSummary = this.IsIgnorePrecursorChecked ? " Ignored For Search" : " Considered For Search";
            this.SearchTypeSummary = this.IsForwardSearchChecked ? "Forward Search" : "Reverse Search";
            this.HitsSummary = this.SearchHits;
            this.ScoreCutoffSummary = this.ScoreCutOff;
        }
    }
}

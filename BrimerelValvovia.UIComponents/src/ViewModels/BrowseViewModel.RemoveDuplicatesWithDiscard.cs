/*
 * Merges duplicate compound records in the open spectral library and writes the survivors back.
 * After the user confirms, RemoveDuplicateRecordsWithDiscard reads every entry and picks one
 * representative per group of the Distinct comparer. Each matching entry's metadata and spectra
 * are folded into its representative, unless the two hold conflicting values; such entries are set
 * aside instead. Set-aside entries are merged among themselves when every field agrees, and with
 * DiscardMetadata set they are also folded into the representative once each disputed field has
 * been blanked across the group. modifiedCompoundCollection collects the records to be written,
 * and recordsToPreserve tracks what has already been absorbed or emitted. The fetched records are
 * then deleted, the survivors are written back and logged as a maintenance entry, and the view is
 * reloaded.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using BrimerelValvovia.UIComponents.BaseClasses;
using BrimerelValvovia.UIComponents.Classes;
using BrimerelValvovia.UIComponents.Constants;
using BrimerelValvovia.UIComponents.Interface;
using BrimerelValvovia.UIComponents.Views;
using BrimerelValvovia.LibrarySearch.SearchAlgorithms;
using BrimerelValvovia.UIComponents.Properties;
using Microsoft.Win32;

namespace BrimerelValvovia.UIComponents.ViewModels
{
    public partial class BrowseViewModel : BaseViewModel, IBrowseViewModel, IDataErrorInfo
    {
        /// <summary>
        /// Runs only after the user confirms. All work sits inside the try, so the finally block
        /// always resets the wait cursor, marks the database dirty and empties
        /// modifiedCompoundCollection. This holds whether the run merged records, found none or
        /// threw.
        /// </summary>
        private void RemoveDuplicateRecordsWithDiscard()
        {
            MessageBoxResult result;

            // The prompt text depends on FillCompoundMetadata because that option also runs a
            // metadata fill before the duplicate search. Cancel, or closing the box, leaves result
            // other than OK, and the method returns without touching the library.
            if (duplicateCompoundsparams.FillCompoundMetadata)
            {
                result = System.Windows.MessageBox.Show(Resources.RemoveDuplicates_PopUp_Label1,
                    Resources.RemoveDuplicates_PopUp_Header, MessageBoxButton.OKCancel);
            }
            else
            {
                result = System.Windows.MessageBox.Show(Resources.RemoveDuplicates_PopUp_Label2,
                    Resources.RemoveDuplicates_PopUp_Header, MessageBoxButton.OKCancel);
            }

            if (result == MessageBoxResult.OK)
            {
                try
                {
                    // Turned off again in the finally block, so an exception cannot leave the wait
                    // cursor showing.
                    IsWaitCursor = true;
                    // counter holds the number of metadata records changed by
                    // FillCompoundMetadata. It stays 0 when that option is off, and it is only
                    // reported in the final message of the fill variant.
                    int counter = 0;
                    // With no database file nothing is read or written, but the finally block
                    // still sets IsDatabaseDirty.
                    if (!string.IsNullOrEmpty(DataBaseFile))
                    {
                        // lsDb is opened once and used at the end for the deletion, the writes and
                        // the maintenance entry.
                        LibrarySearchDB lsDb = new LibrarySearchDB(DataBaseFile);

                        // FillCompoundMetadata leaves its changed records in
                        // modifiedCompoundCollection. The count is taken here, before that
                        // collection is cleared and reused to hold the deduplicated records.
                        if (duplicateCompoundsparams.FillCompoundMetadata)
                        {
                            IsRemoveDuplicatesSelected = true;
                            FillCompoundMetadata();
                            counter = modifiedCompoundCollection.Count();
                        }
                        // This instance is created fresh. It is read only for
                        // OverWriteExistingData, which decides below whether a merged record loses
                        // its Consistent tag.
                        CompoundMetaDataViewModel compoundMetaDataViewModel = new CompoundMetaDataViewModel();

                        // The records returned here are reference objects that the merge below
                        // edits in place, so the written-back records carry the merged values.
                        List<HmaDatabaseRecord> tempAllCompounds = GetEntriesFromDataBase();
                        // tempCollection keeps the list in database order, because
                        // tempAllCompounds is replaced by a sorted copy next. It is used only when
                        // no record was removed.
                        var tempCollection = tempAllCompounds;

                        // An empty library skips the search and shows no message. Otherwise
                        // records are ordered by how many semicolon-separated compound classes
                        // they carry, most first: "A;B" (two parts) precedes "A" (one part), and
                        // an empty class still counts as one part. Distinct keeps the first record
                        // of each group, so each representative is the group member with the most
                        // classes.
                        if (tempAllCompounds.Count > 0)
                        {
                            // To sort the list based on number of compound class
                            tempAllCompounds = tempAllCompounds.OrderBy(x => x.CompoundClass.Split(';').Count()).Reverse().ToList();

                            // The comparer receives duplicateCompoundsparams, so the user's chosen
                            // criteria decide what counts as a duplicate. If Distinct returns as
                            // many records as it was given, no two records matched.
                            var comparer = new RemoveDuplicateRecordsComparer(duplicateCompoundsparams);
                            List<HmaDatabaseRecord> unique = tempAllCompounds.Distinct(comparer).ToList();

                            // When no duplicates exist the library is left unchanged. Anything
                            // FillCompoundMetadata put into modifiedCompoundCollection stays there
                            // until the finally block clears it.
                            if (unique.Count == tempAllCompounds.Count)
                            {
                                MessageBox.Show("No duplicates found", "Remove Duplicates", MessageBoxButton.OK);
                            }
                            else
                            {
                                // From here on modifiedCompoundCollection collects the records
                                // that will be written back after the library is emptied.
                                modifiedCompoundCollection.Clear();
                                // Every record goes through SortCompoundClass before any compound
                                // class strings are compared or merged below.
                                foreach (var entry in tempAllCompounds)
                                {
                                    SortCompoundClass(entry);
                                }

                                // recordsToPreserve lists every record already absorbed into
                                // another or already emitted. Checking it keeps a record from
                                // being merged twice, or written out next to the record that
                                // absorbed it.
                                List<HmaDatabaseRecord> recordsToPreserve = new List<HmaDatabaseRecord>();
                                // Each representative is compared with every other record in the
                                // sorted list. A match is either merged into the representative
                                // or, when its metadata conflicts, collected in
                                // retainCompoundClassSynonyms for the second pass.
                                foreach (var record in unique)
                                {
                                    // Rebuilt for each representative, so set-aside entries are
                                    // grouped by the representative they matched.
                                    List<HmaDatabaseRecord> retainCompoundClassSynonyms = new List<HmaDatabaseRecord>();
                                    foreach (var entry in tempAllCompounds)
                                    {
                                        // Records are told apart by CompoundId, so a
                                        // representative never matches itself. Entries that are
                                        // already absorbed are skipped.
                                        if (record.CompoundId != entry.CompoundId && !recordsToPreserve.Contains(entry))
                                        {
                                            bool IsCompoundClassPresent = false;
                                            // counter1 counts how many of the user-selected
                                            // criteria agree between record and entry. The entry
                                            // is treated as a duplicate only when counter1 reaches
                                            // duplicateCompoundsparams.Count.
                                            int counter1 = 0;
                                            if (duplicateCompoundsparams.CompoundName)
                                            {
                                                // String Equals is exact and case-sensitive, so
                                                // "Benzene" and "benzene" do not match. A null field
                                                // on record throws, which ends the run through the
                                                // catch block.
                                                if (record.Compound.Equals(entry.Compound))
                                                {
                                                    counter1++;
                                                }
                                            }
                                            // Formula, SmilesDescription, InChiKey and Structure
                                            // follow the same pattern: a field only adds to
                                            // counter1 when its criterion is selected and the
                                            // values are exactly equal.
                                            if (duplicateCompoundsparams.Formula)
                                            {
                                                if (record.Formula.Equals(entry.Formula))
                                                {
                                                    counter1++;
                                                }
                                            }
                                            if (duplicateCompoundsparams.Smiles)
                                            {
                                                if (record.SmilesDescription.Equals(entry.SmilesDescription))
                                                {
                                                    counter1++;
                                                }
                                            }
                                            if (duplicateCompoundsparams.InChiString)
                                            {
                                                if (record.InChiKey.Equals(entry.InChiKey))
                                                {
                                                    counter1++;
                                                }
                                            }
                                            if (duplicateCompoundsparams.molFile)
                                            {
                                                if (record.Structure.Equals(entry.Structure))
                                                {
                                                    counter1++;
                                                }
                                            }
                                            // The classes overlap when any semicolon-separated
                                            // class of record appears among entry's classes; for
                                            // example "A;B" against "B;C" overlaps on B. When
                                            // Count is 1, an empty segment is ignored, so two
                                            // records that both lack a class do not match on that
                                            // alone. With more criteria, an empty class still
                                            // matches an empty one.
                                            foreach (var compoundClass in record.CompoundClass.Split(';'))
                                            {
                                                if ((duplicateCompoundsparams.Count != 1 || compoundClass.Length > 0) && entry.CompoundClass.Split(';').Contains(compoundClass))
                                                {
                                                    IsCompoundClassPresent = true;
                                                    break;
                                                }
                                            }

                                            // The overlap is worked out regardless of the
                                            // criteria, but it only adds to counter1 when the
                                            // compound class criterion is selected. It is also
                                            // read again when deciding whether to set the entry
                                            // aside.
                                            if (duplicateCompoundsparams.CompoundClass && IsCompoundClassPresent)
                                            {
                                                counter1++;
                                            }

                                            // The entry is a duplicate under the chosen criteria.
                                            // The checks below decide whether to merge it or set
                                            // it aside. Once one of them sets
                                            // isRetainCompoundClass, the later checks are skipped.
                                            if (counter1 == duplicateCompoundsparams.Count)
                                            {
                                                bool isRetainCompoundClass = false;

                                                // Both records have classes but share none. The
                                                // entry is set aside instead of merged, so unrelated
                                                // classes are not combined into one record.
                                                if (duplicateCompoundsparams.CompoundClass && !string.IsNullOrEmpty(record.CompoundClass) && !string.IsNullOrEmpty(entry.CompoundClass) && !IsCompoundClassPresent)
                                                {
                                                    SortCompoundClass(entry);
                                                    if (!retainCompoundClassSynonyms.Contains(entry))
                                                    {
                                                        retainCompoundClassSynonyms.Add(entry);
                                                    }

                                                    isRetainCompoundClass = true;
                                                }

                                                // Tags are compared only when both records have tags
                                                // and neither tag string is exactly "Consistent".
                                                // The entry is set aside when none of record's tags
                                                // other than Consistent appears in entry's tags. For
                                                // example, record "A;Consistent" against entry "B"
                                                // sets the entry aside, while against "A;C" it does
                                                // not.
                                                if (!isRetainCompoundClass && !string.IsNullOrEmpty(record.Tag) && !string.IsNullOrEmpty(entry.Tag) && !entry.Tag.Equals("Consistent") && !record.Tag.Equals("Consistent"))
                                                {
                                                    bool isTagPresent = false;

                                                    // Consistent is skipped on record's side only. It
                                                    // may appear in entry's tags but is never looked up
                                                    // there.
                                                    foreach (var tag in record.Tag.Split(';'))
                                                    {
                                                        if (!tag.Equals("Consistent"))
                                                        {
                                                            if (entry.Tag.Split(';').Contains(tag))
                                                            {
                                                                isTagPresent = true;
                                                                break;
                                                            }
                                                        }

                                                    }

                                                    if (!isTagPresent)
                                                    {
                                                        if (!retainCompoundClassSynonyms.Contains(entry))
                                                        {
                                                            retainCompoundClassSynonyms.Add(entry);
                                                            isRetainCompoundClass = true;
                                                        }
                                                    }
                                                }

                                                // This and each following check set the entry aside
                                                // when both records have a value for the field and
                                                // the values differ. They cover SmilesDescription,
                                                // Compound, Formula, InChiKey, Structure, CasId,
                                                // ChemSpiderId, HMDBId, KEGGId, PubChemId and
                                                // PeptideSequence. An empty value on either side
                                                // never counts as a conflict.
                                                if (!isRetainCompoundClass && !string.IsNullOrEmpty(record.SmilesDescription) && !string.IsNullOrEmpty(entry.SmilesDescription) && record.SmilesDescription != entry.SmilesDescription)
                                                {
                                                    SortCompoundClass(entry);
                                                    if (!retainCompoundClassSynonyms.Contains(entry))
                                                    {
                                                        retainCompoundClassSynonyms.Add(entry);
                                                        isRetainCompoundClass = true;
                                                    }
                                                }

                                                if (!isRetainCompoundClass && !string.IsNullOrEmpty(record.Compound) && !string.IsNullOrEmpty(entry.Compound) && record.Compound != entry.Compound)
                                                {
                                                    SortCompoundClass(entry);
                                                    if (!retainCompoundClassSynonyms.Contains(entry))
                                                    {
                                                        retainCompoundClassSynonyms.Add(entry);
                                                        isRetainCompoundClass = true;
                                                    }
                                                }

                                                if (!isRetainCompoundClass && !string.IsNullOrEmpty(record.Formula) && !string.IsNullOrEmpty(entry.Formula) && record.Formula != entry.Formula)
                                                {
                                                    SortCompoundClass(entry);
                                                    if (!retainCompoundClassSynonyms.Contains(entry))
                                                    {
                                                        retainCompoundClassSynonyms.Add(entry);
                                                        isRetainCompoundClass = true;
                                                    }
                                                }

                                                if (!isRetainCompoundClass && !string.IsNullOrEmpty(record.InChiKey) && !string.IsNullOrEmpty(entry.InChiKey) && record.InChiKey != entry.InChiKey)
                                                {
                                                    SortCompoundClass(entry);
                                                    if (!retainCompoundClassSynonyms.Contains(entry))
                                                    {
                                                        retainCompoundClassSynonyms.Add(entry);
                                                        isRetainCompoundClass = true;
                                                    }
                                                }

                                                if (!isRetainCompoundClass && !string.IsNullOrEmpty(record.Structure) && !string.IsNullOrEmpty(entry.Structure) && record.Structure != entry.Structure)
                                                {
                                                    SortCompoundClass(entry);
                                                    if (!retainCompoundClassSynonyms.Contains(entry))
                                                    {
                                                        retainCompoundClassSynonyms.Add(entry);
                                                        isRetainCompoundClass = true;
                                                    }
                                                }

                                                if (!isRetainCompoundClass && !string.IsNullOrEmpty(record.CasId) && !string.IsNullOrEmpty(entry.CasId) && record.CasId != entry.CasId)
                                                {
                                                    SortCompoundClass(entry);
                                                    if (!retainCompoundClassSynonyms.Contains(entry))
                                                    {
                                                        retainCompoundClassSynonyms.Add(entry);
                                                        isRetainCompoundClass = true;
                                                    }
                                                }

                                                if (!isRetainCompoundClass && !string.IsNullOrEmpty(record.ChemSpiderId) && !string.IsNullOrEmpty(entry.ChemSpiderId) && record.ChemSpiderId != entry.ChemSpiderId)
                                                {
                                                    SortCompoundClass(entry);
                                                    if (!retainCompoundClassSynonyms.Contains(entry))
                                                    {
                                                        retainCompoundClassSynonyms.Add(entry);
                                                        isRetainCompoundClass = true;
                                                    }
                                                }

                                                if (!isRetainCompoundClass && !string.IsNullOrEmpty(record.HMDBId) && !string.IsNullOrEmpty(entry.HMDBId) && record.HMDBId != entry.HMDBId)
                                                {
                                                    SortCompoundClass(entry);
                                                    if (!retainCompoundClassSynonyms.Contains(entry))
                                                    {
                                                        retainCompoundClassSynonyms.Add(entry);
                                                        isRetainCompoundClass = true;
                                                    }
                                                }

                                                if (!isRetainCompoundClass && !string.IsNullOrEmpty(record.KEGGId) && !string.IsNullOrEmpty(entry.KEGGId) && record.KEGGId != entry.KEGGId)
                                                {
                                                    SortCompoundClass(entry);
                                                    if (!retainCompoundClassSynonyms.Contains(entry))
                                                    {
                                                        retainCompoundClassSynonyms.Add(entry);
                                                        isRetainCompoundClass = true;
                                                    }
                                                }

                                                if (!isRetainCompoundClass && !isRetainCompoundClass && !string.IsNullOrEmpty(record.PubChemId) && !string.IsNullOrEmpty(entry.PubChemId) && record.PubChemId != entry.PubChemId)
                                                {
                                                    SortCompoundClass(entry);
                                                    if (!retainCompoundClassSynonyms.Contains(entry))
                                                    {
                                                        retainCompoundClassSynonyms.Add(entry);
                                                        isRetainCompoundClass = true;
                                                    }
                                                }

                                                // mzCloudId is numeric, so 0 stands for no value. A
                                                // conflict needs both ids to be non-zero and
                                                // different, for example 12 against 40.
                                                if (!isRetainCompoundClass && record.mzCloudId != 0 && entry.mzCloudId != 0 && record.mzCloudId != entry.mzCloudId)
                                                {
                                                    SortCompoundClass(entry);
                                                    if (!retainCompoundClassSynonyms.Contains(entry))
                                                    {
                                                        retainCompoundClassSynonyms.Add(entry);
                                                        isRetainCompoundClass = true;
                                                    }
                                                }

                                                if (!isRetainCompoundClass && !string.IsNullOrEmpty(record.PeptideSequence) && !string.IsNullOrEmpty(entry.PeptideSequence) && record.PeptideSequence != entry.PeptideSequence)
                                                {
                                                    SortCompoundClass(entry);
                                                    if (!retainCompoundClassSynonyms.Contains(entry))
                                                    {
                                                        retainCompoundClassSynonyms.Add(entry);
                                                        isRetainCompoundClass = true;
                                                    }
                                                }
                                                // No conflict was found, so entry is merged into
                                                // record. List-like fields are combined, and each
                                                // empty field of record is filled from entry;
                                                // record's own non-empty values are left untouched.
                                                if (!isRetainCompoundClass)
                                                {
                                                    // An empty class on record takes entry's classes
                                                    // whole. When both have classes, RetainCompoundClass
                                                    // combines them and the result goes through
                                                    // SortCompoundClass again.
                                                    if (!string.IsNullOrEmpty(entry.CompoundClass) && string.IsNullOrEmpty(record.CompoundClass))
                                                    {
                                                        record.CompoundClass = entry.CompoundClass;
                                                    }
                                                    else
                                                    {
                                                        if (!string.IsNullOrEmpty(entry.CompoundClass) && !string.IsNullOrEmpty(record.CompoundClass))
                                                        {
                                                            RetainCompoundClass(record, entry);
                                                            SortCompoundClass(record);
                                                        }
                                                    }
                                                    // Synonyms follow the same rule: copied when record
                                                    // has none, combined by RetainSynonyms when both
                                                    // have some.
                                                    if (!string.IsNullOrEmpty(entry.Synonyms) && string.IsNullOrEmpty(record.Synonyms))
                                                    {
                                                        record.Synonyms = entry.Synonyms;
                                                    }
                                                    else
                                                    {
                                                        if (!string.IsNullOrEmpty(entry.Synonyms) && !string.IsNullOrEmpty(record.Synonyms))
                                                        {
                                                            RetainSynonyms(record, entry);
                                                        }
                                                    }
                                                    // If record has no tag it takes entry's whole tag,
                                                    // including any Consistent, and the loop below then
                                                    // finds nothing to add.
                                                    if (!string.IsNullOrEmpty(entry.Tag) && string.IsNullOrEmpty(record.Tag))
                                                    {
                                                        record.Tag = entry.Tag;
                                                    }
                                                    // Appends entry's tags that record lacks, skipping
                                                    // Consistent, then trims separators at both ends.
                                                    // Example: record "A;Consistent" and entry
                                                    // "A;B;Consistent" give tagValue ";B" and a merged
                                                    // tag "A;Consistent;B".
                                                    if (!string.IsNullOrEmpty(entry.Tag))
                                                    {
                                                        var tagValue = string.Empty;
                                                        foreach (var tag in entry.Tag.Split(';'))
                                                        {
                                                            if (!record.Tag.Split(';').Contains(tag) && !tag.Equals("Consistent"))
                                                            {
                                                                tagValue = (tagValue + ";" + tag);
                                                            }
                                                        } 
                                                        record.Tag += tagValue;
                                                        record.Tag = record.Tag.Trim(';');
                                                    }
                                                    // These fields are only filled when record has none.
                                                    // When both hold a value, the conflict checks above
                                                    // have already made sure the values match.
                                                    if (string.IsNullOrEmpty(record.SmilesDescription) && !string.IsNullOrEmpty(entry.SmilesDescription))
                                                    {
                                                        record.SmilesDescription = entry.SmilesDescription;
                                                    }
                                                    if (string.IsNullOrEmpty(record.Compound) && !string.IsNullOrEmpty(entry.Compound))
                                                    {
                                                        record.Compound = entry.Compound;
                                                    }
                                                    if (string.IsNullOrEmpty(record.Formula) && !string.IsNullOrEmpty(entry.Formula))
                                                    {
                                                        record.Formula = entry.Formula;
                                                    }
                                                    if (string.IsNullOrEmpty(record.InChiKey) && !string.IsNullOrEmpty(entry.InChiKey))
                                                    {
                                                        record.InChiKey = entry.InChiKey;
                                                    }
                                                    if (string.IsNullOrEmpty(record.Structure) && !string.IsNullOrEmpty(entry.Structure))
                                                    {
                                                        record.Structure = entry.Structure;
                                                    }
                                                    if (string.IsNullOrEmpty(record.CasId) && !string.IsNullOrEmpty(entry.CasId))
                                                    {
                                                        record.CasId = entry.CasId;
                                                    }
                                                    if (string.IsNullOrEmpty(record.ChemSpiderId) && !string.IsNullOrEmpty(entry.ChemSpiderId))
                                                    {
                                                        record.ChemSpiderId = entry.ChemSpiderId;
                                                    }
                                                    if (string.IsNullOrEmpty(record.HMDBId) && !string.IsNullOrEmpty(entry.HMDBId))
                                                    {
                                                        record.HMDBId = entry.HMDBId;
                                                    }
                                                    if (string.IsNullOrEmpty(record.KEGGId) && !string.IsNullOrEmpty(entry.KEGGId))
                                                    {
                                                        record.KEGGId = entry.KEGGId;
                                                    }
                                                    if (string.IsNullOrEmpty(record.PubChemId) && !string.IsNullOrEmpty(entry.PubChemId))
                                                    {
                                                        record.PubChemId = entry.PubChemId;
                                                    }
                                                    // mzCloudId again treats 0 as absent, so a non-zero
                                                    // id from entry fills a zero on record.
                                                    if (record.mzCloudId == 0 && entry.mzCloudId != 0)
                                                    {
                                                        record.mzCloudId = entry.mzCloudId;
                                                    }
                                                    if (string.IsNullOrEmpty(record.PeptideSequence) && !string.IsNullOrEmpty(entry.PeptideSequence))
                                                    {
                                                        record.PeptideSequence = entry.PeptideSequence;
                                                    }
                                                    // Spectra are moved only once per entry. Adding
                                                    // entry to recordsToPreserve removes it from later
                                                    // comparisons and keeps it out of the records
                                                    // written back.
                                                    if (!recordsToPreserve.Contains(entry))
                                                    {
                                                        record.SpectrumData.AddRange(entry.SpectrumData);
                                                        recordsToPreserve.Add(entry);
                                                        // When OverWriteExistingData is false, absorbing an
                                                        // entry without a Consistent tag removes the text
                                                        // "Consistent" from record's tag and trims
                                                        // separators at both ends. A merged record therefore
                                                        // does not keep that tag after taking in such an
                                                        // entry.
                                                        if (!entry.Tag.Contains("Consistent"))
                                                        {
                                                            if (!compoundMetaDataViewModel.OverWriteExistingData)
                                                            {
                                                                record.Tag = record.Tag.Replace("Consistent", "");
                                                                record.Tag = record.Tag.Trim(';');
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // The representative is emitted once, and only if no earlier
                                    // representative already absorbed it. If one did, its data
                                    // lives on in that record.
                                    if (!recordsToPreserve.Contains(record))
                                    {
                                        modifiedCompoundCollection.Add(record);
                                        recordsToPreserve.Add(record);
                                    }
                                    // The set-aside entries are reduced with
                                    // ComparerForNonMatchingMetadata. Each survivor becomes a host
                                    // into which the other set-aside entries can be merged when
                                    // every field agrees.
                                    var comparer1 = new ComparerForNonMatchingMetadata(duplicateCompoundsparams);
                                    List<HmaDatabaseRecord> uniqueWithoutMetadata = retainCompoundClassSynonyms.Distinct(comparer1).ToList();

                                    // One flag per field, so that in the discard step each field
                                    // is blanked at most once per representative. Only indexes 0
                                    // to 10 are used.
                                    int[] StatusVar = new int[15];
                                    foreach (var record1 in uniqueWithoutMetadata)
                                    {
                                        foreach (var entry in retainCompoundClassSynonyms)
                                        {
                                            // Only set-aside entries that are not yet written or
                                            // absorbed are considered, and an entry is never
                                            // compared with itself by CompoundId.
                                            if (record1.CompoundId != entry.CompoundId && !modifiedCompoundCollection.Contains(entry)
                                                && !recordsToPreserve.Contains(entry))
                                            {
                                                // Here all thirteen fields count, whatever criteria
                                                // the user chose: Compound, Formula,
                                                // SmilesDescription, InChiKey, Structure, a shared
                                                // compound class, CasId, ChemSpiderId, HMDBId,
                                                // KEGGId, PubChemId, mzCloudId and PeptideSequence.
                                                int counter1 = 0;
                                                if (record1.Compound.Equals(entry.Compound))
                                                {
                                                    counter1++;
                                                }
                                                if (record1.Formula.Equals(entry.Formula))
                                                {
                                                    counter1++;
                                                }
                                                if (record1.SmilesDescription.Equals(entry.SmilesDescription))
                                                {
                                                    counter1++;
                                                }
                                                if (record1.InChiKey.Equals(entry.InChiKey))
                                                {
                                                    counter1++;
                                                }
                                                if (record1.Structure.Equals(entry.Structure))
                                                {
                                                    counter1++;
                                                }
                                                // entry goes through SortCompoundClass before its
                                                // classes are split. Because of the break, the class
                                                // check adds at most one to counter1.
                                                SortCompoundClass(entry);
                                                bool IsCompoundClassPresent = false;
                                                foreach (var compoundClass in record1.CompoundClass.Split(';'))
                                                {
                                                    if (entry.CompoundClass.Split(';').Contains(compoundClass))
                                                    {
                                                        counter1++;
                                                        IsCompoundClassPresent = true;
                                                        break;
                                                    }
                                                }
                                                if (record1.CasId.Equals(entry.CasId))
                                                {
                                                    counter1++;
                                                }
                                                if (record1.ChemSpiderId.Equals(entry.ChemSpiderId))
                                                {
                                                    counter1++;
                                                }
                                                if (record1.HMDBId.Equals(entry.HMDBId))
                                                {
                                                    counter1++;
                                                }
                                                if (record1.KEGGId.Equals(entry.KEGGId))
                                                {
                                                    counter1++;
                                                }
                                                if (record1.PubChemId.Equals(entry.PubChemId))
                                                {
                                                    counter1++;
                                                }
                                                // Unlike the conflict checks, two zero mzCloudId
                                                // values count as a match here.
                                                if (record1.mzCloudId.Equals(entry.mzCloudId))
                                                {
                                                    counter1++;
                                                }
                                                if (record1.PeptideSequence.Equals(entry.PeptideSequence))
                                                {
                                                    counter1++;
                                                }
                                                // A score of 13 means every field agrees. When the
                                                // compound class criterion is off, 12 with no shared
                                                // class is also accepted, which means only the
                                                // classes differ. Example: two entries with
                                                // identical identifiers but classes "A" and "B"
                                                // score 12, and they merge only if compound class
                                                // was not selected.
                                                if (counter1 == 13 || (!duplicateCompoundsparams.CompoundClass && counter1 == 12 && !IsCompoundClassPresent))
                                                {
                                                    // The matching entry's classes, synonyms and spectra
                                                    // move into record1, and entry is marked absorbed.
                                                    // record1 itself stays in uniqueWithoutMetadata for
                                                    // the discard step.
                                                    RetainCompoundClass(record1, entry);
                                                    RetainSynonyms(record1, entry);
                                                    record1.SpectrumData.AddRange(entry.SpectrumData);
                                                    recordsToPreserve.Add(entry);

                                                    if (!entry.Tag.Contains("Consistent"))
                                                    {
                                                        if (!compoundMetaDataViewModel.OverWriteExistingData)
                                                        {
                                                            record.Tag = record.Tag.Replace("Consistent", "");
                                                            record.Tag = record.Tag.Trim(';');
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // The representative joins its hosts, and every host is then
                                    // folded into it. Because record is now in the list, blanking
                                    // a disputed field clears it on the representative as well.
                                    if (duplicateCompoundsparams.DiscardMetadata)
                                    {
                                        uniqueWithoutMetadata.Add(record);
                                        foreach (var discardedRecord in uniqueWithoutMetadata)
                                        {
                                            // Each host is compared with the representative's
                                            // current value. Select followed by ToList runs the
                                            // assignment on every member of the group, and the
                                            // returned list is not kept. Example: a representative
                                            // Formula "C6H6" against a host holding "C6H12" blanks
                                            // Formula across the group, and the flag stops the
                                            // field from being handled again.
                                            if (discardedRecord.Formula != record.Formula && StatusVar[0] == 0)
                                            {
                                                uniqueWithoutMetadata.Select(c => { c.Formula = string.Empty; return c; }).ToList();
                                                StatusVar[0] = 1;
                                            }
                                            if (discardedRecord.CasId != record.CasId && StatusVar[1] == 0)
                                            {
                                                uniqueWithoutMetadata.Select(c => { c.CasId = string.Empty; return c; }).ToList();
                                                StatusVar[1] = 1;
                                            }
                                            if (discardedRecord.InChiKey != record.InChiKey && StatusVar[2] == 0)
                                            {
                                                uniqueWithoutMetadata.Select(c => { c.InChiKey = string.Empty; return c; }).ToList();
                                                StatusVar[2] = 1;
                                            }
                                            if (discardedRecord.ChemSpiderId != record.ChemSpiderId && StatusVar[3] == 0)
                                            {
                                                uniqueWithoutMetadata.Select(c => { c.ChemSpiderId = string.Empty; return c; }).ToList();
                                                StatusVar[3] = 1;
                                            }
                                            if (discardedRecord.HMDBId != record.HMDBId && StatusVar[4] == 0)
                                            {
                                                uniqueWithoutMetadata.Select(c => { c.HMDBId = string.Empty; return c; }).ToList();
                                                StatusVar[4] = 1;
                                            }
                                            if (discardedRecord.KEGGId != record.KEGGId && StatusVar[5] == 0)
                                            {
                                                uniqueWithoutMetadata.Select(c => { c.KEGGId = string.Empty; return c; }).ToList();
                                                StatusVar[5] = 1;
                                            }
                                            if (discardedRecord.PubChemId != record.PubChemId && StatusVar[6] == 0)
                                            {
                                                uniqueWithoutMetadata.Select(c => { c.PubChemId = string.Empty; return c; }).ToList();
                                                StatusVar[6] = 1;
                                            }
                                            if (discardedRecord.SmilesDescription != record.SmilesDescription && StatusVar[7] == 0)
                                            {
                                                uniqueWithoutMetadata.Select(c => { c.SmilesDescription = string.Empty; return c; }).ToList();
                                                StatusVar[7] = 1;
                                            }
                                            // mzCloudId is blanked by setting it to 0, the value
                                            // that counts as absent elsewhere.
                                            if (discardedRecord.mzCloudId != record.mzCloudId && StatusVar[8] == 0)
                                            {
                                                uniqueWithoutMetadata.Select(c => { c.mzCloudId = 0; return c; }).ToList();
                                                StatusVar[8] = 1;
                                            }
                                            if (discardedRecord.PeptideSequence != record.PeptideSequence && StatusVar[9] == 0)
                                            {
                                                uniqueWithoutMetadata.Select(c => { c.PeptideSequence = string.Empty; return c; }).ToList();
                                                StatusVar[9] = 1;
                                            }

                                            // Until it has fired once for this representative,
                                            // each host is checked for a tag, other than
                                            // Consistent, that the representative lacks. If one is
                                            // found, every tag in the group is cleared. A
                                            // representative that had Consistent gets it back: the
                                            // empty tag becomes ";Consistent" and is trimmed to
                                            // "Consistent".
                                            if (StatusVar[10] == 0)
                                            {
                                                bool isConsistentInRecord = record.Tag.Split(';').Contains("Consistent");

                                                foreach (var tag in discardedRecord.Tag.Split(';'))
                                                {
                                                    if (!tag.Equals("Consistent") && !record.Tag.Split(';').Contains(tag))
                                                    {
                                                        uniqueWithoutMetadata.Select(c => { c.Tag = string.Empty; return c; }).ToList();
                                                        StatusVar[10] = 1;
                                                    }
                                                }

                                                if (isConsistentInRecord && StatusVar[10] == 1)
                                                {
                                                    record.Tag = ";" + record.Tag + "Consistent";
                                                    record.Tag = record.Tag.Trim(';');
                                                }
                                            }

                                            // Hosts not yet absorbed are merged into the
                                            // representative, with spectra, classes and synonyms
                                            // combined. The representative itself is already in
                                            // recordsToPreserve by this point, so it is skipped.
                                            if (!recordsToPreserve.Contains(discardedRecord))
                                            {
                                                record.SpectrumData.AddRange(discardedRecord.SpectrumData);
                                                recordsToPreserve.Add(discardedRecord);

                                                RetainCompoundClass(record, discardedRecord);
                                                RetainSynonyms(record, discardedRecord);
                                                SortCompoundClass(record);

                                                // This applies the same Consistent rule as the first
                                                // pass, based on the host's tag.
                                                if (!discardedRecord.Tag.Contains("Consistent"))
                                                {
                                                    if (!compoundMetaDataViewModel.OverWriteExistingData)
                                                    {
                                                        record.Tag = record.Tag.Replace("Consistent", "");
                                                        record.Tag = record.Tag.Trim(';');
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // Nothing is deleted or rewritten unless at least one record was
                                // collected for writing.
                                if (modifiedCompoundCollection.Count > 0)
                                {
                                    // Equal counts mean nothing was absorbed. The records are then
                                    // written back from the list in its original database order
                                    // instead of the class-count order.
                                    if (tempAllCompounds.Count == modifiedCompoundCollection.Count)
                                    {
                                        modifiedCompoundCollection = tempCollection;
                                    }

                                    // Every fetched record is marked selected, and the whole list
                                    // is handed to DeleteSelectedRecords. Only
                                    // modifiedCompoundCollection is written back afterwards.
                                    tempAllCompounds.Where(x => !x.IsSelected).ToList().ForEach(x => x.IsSelected = true);
                                    lsDb.GetSpectralLibrary().DeleteSelectedRecords(tempAllCompounds);

                                    int countAdded = 0;
                                    // countRemoved is the number of absorbed records; for example,
                                    // 120 fetched and 95 kept gives 25.
                                    int countRemoved = tempAllCompounds.Count - modifiedCompoundCollection.Count;
                                    IsCompoundsHasResolveConflicts = true;
                                    // Each write reports the new record number through
                                    // recordWritten. A false result, or a number of 0 or less, is
                                    // reported through the communicator and not counted, and the
                                    // loop goes on with the next record.
                                    foreach (var record in modifiedCompoundCollection)
                                    {
                                        int recordWritten;
                                        if (lsDb.GetSpectralLibrary().LibrarySearchObject.WriteSingleRecord(record, out recordWritten) && recordWritten > 0)
                                        {
                                            lsDb.GetRecord(recordWritten, true);
                                            countAdded++;
                                        }
                                        else
                                        {
                                            DisplayErrorMsgInCommunicator($"Record {record.Compound} could not be written to the library.");
                                        }
                                    }
                                    // TotalCompound reflects only the writes that succeeded, which
                                    // can be fewer than the records collected.
                                    TotalCompound = countAdded;
                                    // The maintenance log stores this run's removal count. The
                                    // date uses the pattern yyyy MM dd: year, month and day
                                    // separated by spaces.
                                    HmaDataBaseMaintenanceRecord databaseEntryRecord = new HmaDataBaseMaintenanceRecord
                                    {
                                        Description = ApplicationConstants.DuplicateCompoundEntriesRemoved,
                                        Date = DateTime.Now.Date.ToString("yyyy MM dd"),
                                        NoofCompoundsModified = countRemoved
                                    };
                                    lsDb.GetSpectralLibrary().AddMaintainanceEntry(databaseEntryRecord);

                                    // Paging goes back to the first page before the view reloads,
                                    // because both the record count and the record order have
                                    // changed.
                                    offset = 0;
                                    CurrentPageNumber = 1;
                                    UpdateCurrentPage(CurrentPageNumber);
                                    DisplayAllEntriesInDatabase(true);
                                    if (!duplicateCompoundsparams.FillCompoundMetadata)
                                    {
                                        // Both messages measure against tempAllCompounds.Count,
                                        // the number of records fetched before merging.
                                        MessageBox.Show($"{countRemoved} duplicates of {tempAllCompounds.Count} records were removed.", "Remove Duplicates");
                                    }
                                    else
                                    {
                                        // The fill variant also reports counter, the number of
                                        // metadata records changed before the duplicate search.
                                        MessageBox.Show($"{counter} of {tempAllCompounds.Count} compound metadata records were updated.\n" + $"{countRemoved} duplicates of {tempAllCompounds.Count} records were removed.", "Remove Duplicates");
                                    }
                                }
                            }
                        }
                        // Runs whenever a database file is set, including when no duplicates were
                        // found. The checked selection is cleared, and the selection statistics
                        // and header check state are refreshed to match.
                        if (CheckedRecords.Count > 0)
                        {
                            CheckedRecords.Clear();
                            UpdateSelectedRecordsStatistics();
                            OnHeaderUnChecked();
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception, including one thrown during the library writes, is shown in
                    // the communicator and the collected records are dropped. Nothing here undoes
                    // library changes made before the exception.
                    DisplayErrorMsgInCommunicator(e.Message);
                    modifiedCompoundCollection.Clear();
                }
                finally
                {
                    // IsDatabaseDirty is set on every confirmed run, including runs that changed
                    // nothing or failed. modifiedCompoundCollection is always left empty for the
                    // next operation.
                    IsDatabaseDirty = true;
                    IsWaitCursor = false;
                    modifiedCompoundCollection.Clear();
                }
            }

        }
    }
}

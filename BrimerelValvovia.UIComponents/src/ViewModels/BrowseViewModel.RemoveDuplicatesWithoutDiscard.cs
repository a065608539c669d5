/*
 * Merges duplicate compound records in the open spectral library into single records and rewrites
 * the library from the merged set, and separately reports records whose spectra lack acquisition
 * values. The merge reads every record and sorts them so records with more compound classes come
 * first. Distinct, using a comparer built from the user's duplicate criteria, then picks one
 * survivor per group. Each survivor scans every other record: one that matches all selected
 * criteria without a conflicting value gives it its spectra and fills its empty fields, and one
 * that conflicts is set apart and merged only with other set-apart records that agree on nearly
 * every field. Survivors collect in modifiedCompoundCollection, every record read is deleted, the
 * survivors are written back, and the collection is cleared when the run ends. The Retain helpers
 * add the other record's ';'-separated values that the kept record lacks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Infragistics.Windows.DataPresenter.Events;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Events;
using BrimerelValvovia.LibrarySearch.SearchAlgorithms;
using BrimerelValvovia.UIComponents.BaseClasses;
using BrimerelValvovia.UIComponents.Classes;
using BrimerelValvovia.UIComponents.Constants;
using BrimerelValvovia.UIComponents.Events;
using BrimerelValvovia.UIComponents.Interface;
using BrimerelValvovia.LibrarySearch;
using BrimerelValvovia.UIComponents.Properties;
using BrimerelValvovia.UXLibrary.Common;


namespace BrimerelValvovia.UIComponents.ViewModels
{
    public partial class BrowseViewModel : BaseViewModel, IBrowseViewModel, IDataErrorInfo
    {
        /// <summary>
        /// Asks for confirmation, optionally fills compound metadata first, then merges duplicates
        /// and replaces the library contents with the merged records. Nothing happens on Cancel.
        /// With no library file set, only the busy cursor and the dirty flag change.
        /// </summary>
        void RemoveDuplicateRecordsWithoutDiscard()
        {
             MessageBoxResult result;
            
            // The prompt text depends on whether a metadata fill runs before duplicate removal;
            // both prompts share the same header and OK/Cancel buttons.
            if (duplicateCompoundsparams.FillCompoundMetadata)
                result = MessageBox.Show(Resources.RemoveDuplicates_PopUp_Label1, Resources.RemoveDuplicates_PopUp_Header,
                        MessageBoxButton.OKCancel);
            else
                result = MessageBox.Show(Resources.RemoveDuplicates_PopUp_Label2, Resources.RemoveDuplicates_PopUp_Header,
                                    MessageBoxButton.OKCancel);

            // Cancel skips the whole try block, so the finally block below does not mark the
            // database dirty.
            if (result == MessageBoxResult.OK)
            {
                try
                {
                    // The finally block resets the busy cursor on every path through the try,
                    // including exceptions.
                    IsWaitCursor = true;
                    int updatedCompound = 0;
                    // Without a library file, no record is read, merged or written.
                    if (!string.IsNullOrEmpty(DataBaseFile))
                    {
                        // dB is used only after merging, to delete the old records, write the kept
                        // ones back, and log the maintenance entry.
                        LibrarySearchDB dB = new LibrarySearchDB(DataBaseFile);

                        // The metadata fill runs before records are read, so the records read
                        // below already carry its updates.
                        if (duplicateCompoundsparams.FillCompoundMetadata)
                        {
                            IsRemoveDuplicatesSelected = true;
                            FillCompoundMetadata();
                            // The update count is taken here because modifiedCompoundCollection is
                            // cleared before duplicate processing once duplicates are found. The
                            // count is then used only in the final message.
                            updatedCompound = modifiedCompoundCollection.Count();
                        }

                        // cmObj is read only for OverWriteExistingData. When that flag is false, a
                        // survivor loses its "Consistent" tag if it absorbs a record not tagged
                        // "Consistent".
                        CompoundMetaDataViewModel cmObj = new CompoundMetaDataViewModel();

                        List<HmaDatabaseRecord> lst = GetEntriesFromDataBase();
                        // This keeps the list object in read order. The sort below gives lst a new
                        // list, but both lists hold the same record objects.
                        List<HmaDatabaseRecord> oldCompoundList = lst;

                        // An empty library skips the merge, but checked records are still cleared
                        // below.
                        if (lst.Count > 0)
                        {
                            // Sorts by descending class-token count, so Distinct keeps the record
                            // with the most classes. OrderBy is stable and Reverse flips ties into
                            // reverse read order. Example: R1 "A" (1), R2 "A;B;C" (3), R3 "B" (1)
                            // sort ascending to R1, R3, R2, which reverses to R2, R3, R1. An empty
                            // class string still counts as one token.
                            lst = lst.OrderBy(x => x.CompoundClass.Split(';').Count()).Reverse().ToList();
                            RemoveDuplicateRecordsComparer comparer = new RemoveDuplicateRecordsComparer(duplicateCompoundsparams);
                            // Distinct keeps the first record of each group the comparer treats as
                            // equal, so the sort above decides which record survives.
                            List<HmaDatabaseRecord> distinctMatchingMetadataCompounds = lst.Distinct(comparer).ToList();
                            // Equal counts mean the comparer found no duplicates. The library is
                            // not changed and no metadata-update message is shown.
                            if (distinctMatchingMetadataCompounds.Count == lst.Count)
                            {
                                System.Windows.MessageBox.Show("No duplicates found", "Remove Duplicates", MessageBoxButton.OK);
                            }
                            else
                            {
                                // Clears any metadata-fill results so that only the records kept
                                // by this merge are written back.
                                modifiedCompoundCollection.Clear();

                                foreach (HmaDatabaseRecord hmaDatabaseRecord in lst)
                                {
                                    SortCompoundClass(hmaDatabaseRecord);
                                }

                                // Holds every record already handled: survivors added for writing
                                // as well as absorbed duplicates. Checking it stops a record from
                                // being absorbed twice or written twice.
                                List<HmaDatabaseRecord> lstDeleteRecords = new List<HmaDatabaseRecord>();

                                // Each survivor scans the full sorted list. A survivor absorbed by
                                // an earlier survivor is still scanned, but it is not added for
                                // writing again.
                                foreach (HmaDatabaseRecord hmaDatabaseRecord in distinctMatchingMetadataCompounds)
                                {
                                    // Collects records that match this survivor on every selected
                                    // criterion but conflict on some other value. They are not
                                    // merged into the survivor; they are handled as a separate
                                    // group after the scan.
                                    List<HmaDatabaseRecord> lstDeleteRecordsTemp = new List<HmaDatabaseRecord>();

                                    foreach (HmaDatabaseRecord entry in lst)
                                    {
                                        // Records with the same CompoundId are never compared,
                                        // which also skips the survivor itself.
                                        if (hmaDatabaseRecord.CompoundId != entry.CompoundId)
                                        {
                                            bool isCompoundClassMatched = false;
                                            // Counts how many selected criteria the pair shares.
                                            // The pair is a duplicate only if this count reaches
                                            // duplicateCompoundsparams.Count.
                                            int matchingMetadataCount = 0;

                                            if (duplicateCompoundsparams.CompoundName && hmaDatabaseRecord.Compound.Equals(entry.Compound))
                                                matchingMetadataCount++;

                                            if (duplicateCompoundsparams.Formula && hmaDatabaseRecord.Formula.Equals(entry.Formula))
                                                matchingMetadataCount++;

                                            if (duplicateCompoundsparams.Smiles && hmaDatabaseRecord.SmilesDescription.Equals(entry.SmilesDescription))
                                                matchingMetadataCount++;

                                            // The InChiString criterion is checked by comparing
                                            // InChiKey values.
                                            if (duplicateCompoundsparams.InChiString && hmaDatabaseRecord.InChiKey.Equals(entry.InChiKey))
                                                matchingMetadataCount++;

                                            if (duplicateCompoundsparams.molFile && hmaDatabaseRecord.Structure.Equals(entry.Structure))
                                                matchingMetadataCount++;
                                            // Classes match when any ';'-separated token is
                                            // shared. Example: "A;B" and "B;C" match on "B".
                                            foreach (string str in hmaDatabaseRecord.CompoundClass.Split(';'))
                                            {
                                                // When exactly one criterion is selected, empty
                                                // tokens are ignored, so two records with empty
                                                // class strings do not match on an empty token
                                                // alone. With more criteria selected, an empty token
                                                // can still match.
                                                if ((duplicateCompoundsparams.Count != 1 || str.Length > 0) && entry.CompoundClass.Split(';').Contains(str))
                                                {
                                                    isCompoundClassMatched = true;
                                                    break;
                                                }
                                            }

                                            if (duplicateCompoundsparams.CompoundClass && isCompoundClassMatched)
                                                matchingMetadataCount++;

                                            // Every selected criterion matched. The chain below
                                            // looks for the first field that conflicts; a conflict
                                            // moves the entry to the set-apart list, and
                                            // isCompoundAdded then stops all later checks and the
                                            // merge.
                                            if (matchingMetadataCount == duplicateCompoundsparams.Count)
                                            {
                                                bool isCompoundAdded = false;

                                                // A class conflict needs both class strings
                                                // non-empty and no shared token.
                                                if (duplicateCompoundsparams.CompoundClass && !string.IsNullOrEmpty(hmaDatabaseRecord.CompoundClass) &&
                                                    !string.IsNullOrEmpty(entry.CompoundClass) && !isCompoundClassMatched)
                                                {
                                                    SortCompoundClass(entry);
                                                    if (!lstDeleteRecordsTemp.Contains(entry))
                                                        lstDeleteRecordsTemp.Add(entry);
                                                    isCompoundAdded = true;
                                                }

                                                // Tags are compared only when both records have tags
                                                // and neither tag string is exactly "Consistent".
                                                // The tags conflict when they share no tag other
                                                // than "Consistent". Example: "Lab1;Consistent"
                                                // against "Lab2" conflicts; "Lab1" against
                                                // "Lab1;Lab2" does not.
                                                if (!isCompoundAdded && !string.IsNullOrEmpty(hmaDatabaseRecord.Tag) &&
                                                    !string.IsNullOrEmpty(entry.Tag) && !entry.Tag.Equals("Consistent") && !hmaDatabaseRecord.Tag.Equals("Consistent"))
                                                {
                                                    bool isTagMatched = false;

                                                    foreach (string tag in hmaDatabaseRecord.Tag.Split(';'))
                                                    {
                                                        if (!tag.Equals("Consistent"))
                                                        {
                                                            if (entry.Tag.Split(';').Contains(tag))
                                                            {
                                                                isTagMatched = true;
                                                                break;
                                                            }
                                                        }
                                                    }

                                                    // If the entry is already set apart, isCompoundAdded
                                                    // stays false and the checks below continue.
                                                    if (!isTagMatched && !lstDeleteRecordsTemp.Contains(entry))
                                                    {
                                                        lstDeleteRecordsTemp.Add(entry);
                                                        isCompoundAdded = true;
                                                    }
                                                }

                                                // This check and each one after it follow the same
                                                // rule: a field filled on both records with
                                                // different values is a conflict. Only the first
                                                // conflicting field sets the entry apart. An empty
                                                // value on either side never conflicts.
                                                if (!isCompoundAdded && !string.IsNullOrEmpty(hmaDatabaseRecord.SmilesDescription) &&
                                                  !string.IsNullOrEmpty(entry.SmilesDescription) && hmaDatabaseRecord.SmilesDescription != entry.SmilesDescription)
                                                {
                                                    SortCompoundClass(entry);
                                                    if (!lstDeleteRecordsTemp.Contains(entry))
                                                    {
                                                        lstDeleteRecordsTemp.Add(entry);
                                                        isCompoundAdded = true;
                                                    }
                                                }

                                                if (!isCompoundAdded && !string.IsNullOrEmpty(hmaDatabaseRecord.Compound) &&
                                                    !string.IsNullOrEmpty(entry.Compound) && hmaDatabaseRecord.Compound != entry.Compound)
                                                {
                                                    SortCompoundClass(entry);
                                                    if (!lstDeleteRecordsTemp.Contains(entry))
                                                    {
                                                        lstDeleteRecordsTemp.Add(entry);
                                                        isCompoundAdded = true;
                                                    }
                                                }

                                                if (!isCompoundAdded && !string.IsNullOrEmpty(hmaDatabaseRecord.Formula) &&
                                                    !string.IsNullOrEmpty(entry.Formula) && hmaDatabaseRecord.Formula != entry.Formula)
                                                {
                                                    SortCompoundClass(entry);
                                                    if (!lstDeleteRecordsTemp.Contains(entry))
                                                    {
                                                        lstDeleteRecordsTemp.Add(entry);
                                                        isCompoundAdded = true;
                                                    }
                                                }

                                                if (!isCompoundAdded && !string.IsNullOrEmpty(hmaDatabaseRecord.InChiKey) &&
                                                    !string.IsNullOrEmpty(entry.InChiKey) && hmaDatabaseRecord.InChiKey != entry.InChiKey)
                                                {
                                                    SortCompoundClass(entry);
                                                    if (!lstDeleteRecordsTemp.Contains(entry))
                                                    {
                                                        lstDeleteRecordsTemp.Add(entry);
                                                        isCompoundAdded = true;
                                                    }
                                                }

                                                if (!isCompoundAdded && !string.IsNullOrEmpty(hmaDatabaseRecord.Structure) &&
                                                    !string.IsNullOrEmpty(entry.Structure) && hmaDatabaseRecord.Structure != entry.Structure)
                                                {
                                                    SortCompoundClass(entry);
                                                    if (!lstDeleteRecordsTemp.Contains(entry))
                                                    {
                                                        lstDeleteRecordsTemp.Add(entry);
                                                        isCompoundAdded = true;
                                                    }
                                                }

                                                if (!isCompoundAdded && !string.IsNullOrEmpty(hmaDatabaseRecord.CasId) &&
                                                    !string.IsNullOrEmpty(entry.CasId) && hmaDatabaseRecord.CasId != entry.CasId)
                                                {
                                                    SortCompoundClass(entry);
                                                    if (!lstDeleteRecordsTemp.Contains(entry))
                                                    {
                                                        lstDeleteRecordsTemp.Add(entry);
                                                        isCompoundAdded = true;
                                                    }
                                                }

                                                if (!isCompoundAdded && !string.IsNullOrEmpty(hmaDatabaseRecord.ChemSpiderId) &&
                                                    !string.IsNullOrEmpty(entry.ChemSpiderId) && hmaDatabaseRecord.ChemSpiderId != entry.ChemSpiderId)
                                                {
                                                    SortCompoundClass(entry);
                                                    if (!lstDeleteRecordsTemp.Contains(entry))
                                                    {
                                                        lstDeleteRecordsTemp.Add(entry);
                                                        isCompoundAdded = true;
                                                    }
                                                }

                                                if (!isCompoundAdded && !string.IsNullOrEmpty(hmaDatabaseRecord.HMDBId) &&
                                                    !string.IsNullOrEmpty(entry.HMDBId) && hmaDatabaseRecord.HMDBId != entry.HMDBId)
                                                {
                                                    SortCompoundClass(entry);
                                                    if (!lstDeleteRecordsTemp.Contains(entry))
                                                    {
                                                        lstDeleteRecordsTemp.Add(entry);
                                                        isCompoundAdded = true;
                                                    }
                                                }

                                                if (!isCompoundAdded && !string.IsNullOrEmpty(hmaDatabaseRecord.KEGGId) &&
                                                    !string.IsNullOrEmpty(entry.KEGGId) && hmaDatabaseRecord.KEGGId != entry.KEGGId)
                                                {
                                                    SortCompoundClass(entry);
                                                    if (!lstDeleteRecordsTemp.Contains(entry))
                                                    {
                                                        lstDeleteRecordsTemp.Add(entry);
                                                        isCompoundAdded = true;
                                                    }
                                                }

                                                if (!isCompoundAdded && !string.IsNullOrEmpty(hmaDatabaseRecord.PubChemId) &&
                                                    !string.IsNullOrEmpty(entry.PubChemId) && hmaDatabaseRecord.PubChemId != entry.PubChemId)
                                                {
                                                    SortCompoundClass(entry);
                                                    if (!lstDeleteRecordsTemp.Contains(entry))
                                                    {
                                                        lstDeleteRecordsTemp.Add(entry);
                                                        isCompoundAdded = true;
                                                    }
                                                }

                                                // mzCloudId is numeric, so 0 stands for "no value":
                                                // a pair conflicts only when both are non-zero and
                                                // different.
                                                if (!isCompoundAdded && !(hmaDatabaseRecord.mzCloudId == 0 || entry.mzCloudId == 0)
                                                    && hmaDatabaseRecord.mzCloudId != entry.mzCloudId)
                                                {
                                                    SortCompoundClass(entry);
                                                    if (!lstDeleteRecordsTemp.Contains(entry))
                                                    {
                                                        lstDeleteRecordsTemp.Add(entry);
                                                        isCompoundAdded = true;
                                                    }
                                                }

                                                if (!isCompoundAdded && !string.IsNullOrEmpty(hmaDatabaseRecord.PeptideSequence) &&
                                                    !string.IsNullOrEmpty(entry.PeptideSequence) && hmaDatabaseRecord.PeptideSequence != entry.PeptideSequence)
                                                {
                                                    SortCompoundClass(entry);
                                                    if (!lstDeleteRecordsTemp.Contains(entry))
                                                    {
                                                        lstDeleteRecordsTemp.Add(entry);
                                                        isCompoundAdded = true;
                                                    }
                                                }

                                                // No conflict was found, so the entry is merged into
                                                // the survivor. The survivor's filled values are
                                                // kept, and the entry only supplies what is missing
                                                // or adds new list items.
                                                if (!isCompoundAdded)
                                                {
                                                    // The class string is copied when the survivor has
                                                    // none. When both have classes, they are joined and
                                                    // the survivor's classes are sorted again.
                                                    if (!string.IsNullOrEmpty(entry.CompoundClass) && string.IsNullOrEmpty(hmaDatabaseRecord.CompoundClass))
                                                    {
                                                        hmaDatabaseRecord.CompoundClass = entry.CompoundClass;
                                                    }
                                                    else if (!string.IsNullOrEmpty(entry.CompoundClass) && !string.IsNullOrEmpty(hmaDatabaseRecord.CompoundClass))
                                                    {
                                                        RetainCompoundClass(hmaDatabaseRecord, entry);
                                                        SortCompoundClass(hmaDatabaseRecord);
                                                    }

                                                    // Synonyms follow the same rule: copy when the
                                                    // survivor has none, otherwise add the entry's
                                                    // missing items.
                                                    if (!string.IsNullOrEmpty(entry.Synonyms) && string.IsNullOrEmpty(hmaDatabaseRecord.Synonyms))
                                                    {
                                                        hmaDatabaseRecord.Synonyms = entry.Synonyms;
                                                    }
                                                    else if (!string.IsNullOrEmpty(entry.Synonyms) && !string.IsNullOrEmpty(hmaDatabaseRecord.Synonyms))
                                                    {
                                                        RetainSynonyms(hmaDatabaseRecord, entry);
                                                    }

                                                    // Example: survivor "A" and entry "B;Consistent"
                                                    // build ";B", giving "A;B". Trim removes the leading
                                                    // ';' left when the survivor's tag was empty.
                                                    // "Consistent" is never copied from the entry.
                                                    if (!string.IsNullOrEmpty(entry.Tag))
                                                    {
                                                        string tagStr = string.Empty;
                                                        foreach (string tag in entry.Tag.Split(';'))
                                                        {
                                                            if (!hmaDatabaseRecord.Tag.Split(';').Contains(tag) && !tag.Equals("Consistent"))
                                                                tagStr = tagStr + ";" + tag;
                                                        }
                                                        hmaDatabaseRecord.Tag = hmaDatabaseRecord.Tag + tagStr;
                                                        hmaDatabaseRecord.Tag = hmaDatabaseRecord.Tag.Trim(';');
                                                    }

                                                    // Each of the following fields is copied only when
                                                    // the survivor's value is empty, so a survivor value
                                                    // is never overwritten.
                                                    if (string.IsNullOrEmpty(hmaDatabaseRecord.SmilesDescription) && !string.IsNullOrEmpty(entry.SmilesDescription))
                                                    {
                                                        hmaDatabaseRecord.SmilesDescription = entry.SmilesDescription;
                                                    }

                                                    if (string.IsNullOrEmpty(hmaDatabaseRecord.Compound) && !string.IsNullOrEmpty(entry.Compound))
                                                    {
                                                        hmaDatabaseRecord.Compound = entry.Compound;
                                                    }

                                                    if (string.IsNullOrEmpty(hmaDatabaseRecord.Formula) && !string.IsNullOrEmpty(entry.Formula))
                                                    {
                                                        hmaDatabaseRecord.Formula = entry.Formula;
                                                    }

                                                    if (string.IsNullOrEmpty(hmaDatabaseRecord.InChiKey) && !string.IsNullOrEmpty(entry.InChiKey))
                                                    {
                                                        hmaDatabaseRecord.InChiKey = entry.InChiKey;
                                                    }

                                                    if (string.IsNullOrEmpty(hmaDatabaseRecord.Structure) && !string.IsNullOrEmpty(entry.Structure))
                                                    {
                                                        hmaDatabaseRecord.Structure = entry.Structure;
                                                    }

                                                    if (string.IsNullOrEmpty(hmaDatabaseRecord.CasId) && !string.IsNullOrEmpty(entry.CasId))
                                                    {
                                                        hmaDatabaseRecord.CasId = entry.CasId;
                                                    }

                                                    if (string.IsNullOrEmpty(hmaDatabaseRecord.ChemSpiderId) && !string.IsNullOrEmpty(entry.ChemSpiderId))
                                                    {
                                                        hmaDatabaseRecord.ChemSpiderId = entry.ChemSpiderId;
                                                    }

                                                    if (string.IsNullOrEmpty(hmaDatabaseRecord.HMDBId) && !string.IsNullOrEmpty(entry.HMDBId))
                                                    {
                                                        hmaDatabaseRecord.HMDBId = entry.HMDBId;
                                                    }

                                                    if (string.IsNullOrEmpty(hmaDatabaseRecord.KEGGId) && !string.IsNullOrEmpty(entry.KEGGId))
                                                    {
                                                        hmaDatabaseRecord.KEGGId = entry.KEGGId;
                                                    }

                                                    if (string.IsNullOrEmpty(hmaDatabaseRecord.PubChemId) && !string.IsNullOrEmpty(entry.PubChemId))
                                                    {
                                                        hmaDatabaseRecord.PubChemId = entry.PubChemId;
                                                    }

                                                    // A zero mzCloudId is treated as empty and is filled
                                                    // from the entry.
                                                    if (hmaDatabaseRecord.mzCloudId == 0 && entry.mzCloudId != 0)
                                                    {
                                                        hmaDatabaseRecord.mzCloudId = entry.mzCloudId;
                                                    }

                                                    if (string.IsNullOrEmpty(hmaDatabaseRecord.PeptideSequence) && !string.IsNullOrEmpty(entry.PeptideSequence))
                                                    {
                                                        hmaDatabaseRecord.PeptideSequence = entry.PeptideSequence;
                                                    }


                                                    // Spectra are appended and the entry is marked as
                                                    // absorbed only once, even if a later survivor also
                                                    // matches it. The field filling above still runs on
                                                    // each match.
                                                    if (!lstDeleteRecords.Contains(entry))
                                                    {
                                                        hmaDatabaseRecord.SpectrumData.AddRange(entry.SpectrumData);
                                                        lstDeleteRecords.Add(entry);

                                                        // An absorbed record without "Consistent" strips the
                                                        // tag from the survivor unless OverWriteExistingData
                                                        // is set. Replace removes every occurrence, then
                                                        // Trim removes edge separators. Example:
                                                        // "Consistent;A" becomes ";A", then "A".
                                                        if (!entry.Tag.Contains("Consistent") && !cmObj.OverWriteExistingData)
                                                        {
                                                            hmaDatabaseRecord.Tag = hmaDatabaseRecord.Tag.Replace("Consistent", "");
                                                            hmaDatabaseRecord.Tag = hmaDatabaseRecord.Tag.Trim(';');
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // The survivor is queued for writing unless an earlier
                                    // survivor already absorbed it or it was queued before.
                                    SortCompoundClass(hmaDatabaseRecord);
                                    if (!lstDeleteRecords.Contains(hmaDatabaseRecord))
                                    {
                                        hmaDatabaseRecord.Tag = hmaDatabaseRecord.Tag.Trim(';');
                                        modifiedCompoundCollection.Add(hmaDatabaseRecord);
                                        lstDeleteRecords.Add(hmaDatabaseRecord);
                                    }

                                    // Set-apart records are grouped by a second comparer, and the
                                    // first record of each group becomes a secondary survivor.
                                    ComparerForNonMatchingMetadata comparerNonmatching = new ComparerForNonMatchingMetadata(duplicateCompoundsparams);

                                    // When nothing was set apart, this list is empty and the loop
                                    // below does nothing.
                                    List<HmaDatabaseRecord> NotMatchingMetaDataDuplicates = lstDeleteRecordsTemp.Distinct(comparerNonmatching).ToList();

                                    foreach (HmaDatabaseRecord ele in NotMatchingMetaDataDuplicates)
                                    {
                                        foreach (HmaDatabaseRecord entry in lstDeleteRecordsTemp)
                                        {
                                            // Only set-apart records not yet queued or absorbed
                                            // are compared, so each one is merged at most once.
                                            if (ele.CompoundId != entry.CompoundId && !modifiedCompoundCollection.Contains(entry) && !lstDeleteRecords.Contains(entry))
                                            {
                                                int metadataCount = 0;
                                                // Unlike the first pass, every field is compared
                                                // whatever criteria are selected. Twelve field
                                                // equalities plus one class match make up the
                                                // maximum of 13.
                                                if (ele.Compound.Equals(entry.Compound))
                                                    metadataCount++;
                                                if (ele.Formula.Equals(entry.Formula))
                                                    metadataCount++;
                                                if (ele.SmilesDescription.Equals(entry.SmilesDescription))
                                                    metadataCount++;
                                                if (ele.InChiKey.Equals(entry.InChiKey))
                                                    metadataCount++;
                                                if (ele.Structure.Equals(entry.Structure))
                                                    metadataCount++;

                                                SortCompoundClass(entry);
                                                bool isCompoundClassMatched = false;

                                                // Classes again match on any shared token, but here
                                                // an empty token counts, so two empty class strings
                                                // match.
                                                foreach (string str in ele.CompoundClass.Split(';'))
                                                {
                                                    if (entry.CompoundClass.Split(';').Contains(str))
                                                    {
                                                        metadataCount++;
                                                        isCompoundClassMatched = true;
                                                        break;
                                                    }
                                                }

                                                if (ele.CasId.Equals(entry.CasId))
                                                    metadataCount++;
                                                if (ele.ChemSpiderId.Equals(entry.ChemSpiderId))
                                                    metadataCount++;
                                                if (ele.HMDBId.Equals(entry.HMDBId))
                                                    metadataCount++;
                                                if (ele.KEGGId.Equals(entry.KEGGId))
                                                    metadataCount++;
                                                if (ele.PubChemId.Equals(entry.PubChemId))
                                                    metadataCount++;
                                                if (ele.mzCloudId.Equals(entry.mzCloudId))
                                                    metadataCount++;
                                                if (ele.PeptideSequence.Equals(entry.PeptideSequence))
                                                    metadataCount++;

                                                // Merge when all 13 agree. When CompoundClass is not
                                                // a criterion, merge also when the 12 non-class
                                                // fields agree and the classes share no token.
                                                // Example: all fields equal, classes "A" and "B":
                                                // merged with the class criterion off, kept separate
                                                // with it on.
                                                if (metadataCount == 13 || (!duplicateCompoundsparams.CompoundClass && metadataCount == 12 && !isCompoundClassMatched))
                                                {
                                                    RetainCompoundClass(ele, entry);
                                                    RetainSynonyms(ele, entry);
                                                    // RetainTags joins tags with a single ';' and skips
                                                    // "Consistent", matching the inline tag merge of the
                                                    // first pass.
                                                    RetainTags(ele, entry);
                                                    ele.SpectrumData.AddRange(entry.SpectrumData);
                                                    lstDeleteRecords.Add(entry);

                                                    if (!entry.Tag.Contains("Consistent") && !cmObj.OverWriteExistingData)
                                                    {
                                                        ele.Tag = ele.Tag.Replace("Consistent", "");
                                                        ele.Tag = ele.Tag.Trim(';');
                                                    }
                                                }
                                            }
                                        }

                                        // A secondary survivor is queued unless it was already
                                        // queued or absorbed elsewhere.
                                        if (!modifiedCompoundCollection.Contains(ele) && !lstDeleteRecords.Contains(ele))
                                        {
                                            modifiedCompoundCollection.Add(ele);
                                            lstDeleteRecords.Add(ele);
                                        }

                                    }
                                }
                                // With nothing to keep, the library is left untouched and no
                                // summary is shown.
                                if (modifiedCompoundCollection.Count > 0)
                                {
                                    // Equal counts mean nothing was absorbed, so the records are
                                    // written back in read order. They may still carry fields
                                    // filled during the merge, because both lists hold the same
                                    // objects.
                                    if (lst.Count == modifiedCompoundCollection.Count)
                                        modifiedCompoundCollection = oldCompoundList;

                                    // Every record read is marked selected so that
                                    // DeleteSelectedRecords removes them all. The kept records are
                                    // written back afterwards as new entries.
                                    lst.Where(x => !x.IsSelected).ToList().ForEach(x => x.IsSelected = true);
                                    dB.GetSpectralLibrary().DeleteSelectedRecords(lst);

                                    int dupCount = 0;
                                    // Computed before writing, so failed writes do not change the
                                    // reported removal count.
                                    int removedCount = lst.Count - modifiedCompoundCollection.Count;

                                    foreach (var metaData in modifiedCompoundCollection)
                                    {
                                        int modCompoundId;
                                        // A write counts as successful only when it returns true
                                        // and gives back a positive compound id.
                                        bool res = dB.GetSpectralLibrary().LibrarySearchObject.WriteSingleRecord(metaData, out modCompoundId, -1);
                                        if (res && modCompoundId > 0)
                                        {
                                            dB.GetRecord(modCompoundId, true);
                                            dupCount++;
                                        }
                                        else
                                        {
                                            DisplayErrorMsgInCommunicator($"Record {metaData.Compound} could not be written to the library.");
                                        }
                                    }

                                    // TotalCompound becomes the number of records actually written
                                    // back, not the number queued.
                                    TotalCompound = dupCount;

                                    // Removed count = records read minus records kept. Example:
                                    // 120 read and 95 kept gives 25 removed. Nothing is logged
                                    // when the difference is zero or less.
                                    if (removedCount > 0)
                                        AddMaintenceEntry(removedCount, dB, ApplicationConstants.DuplicateCompoundEntriesRemoved);

                                    // Paging restarts at the first page before the display is
                                    // reloaded, because the rewritten library no longer matches
                                    // the old page contents.
                                    offset = 0;
                                    CurrentPageNumber = 1;
                                    UpdateCurrentPage(CurrentPageNumber);
                                    DisplayAllEntriesInDatabase(true);

                                    // Without a metadata fill, only the removal count is shown;
                                    // otherwise the update count taken earlier is shown as well.
                                    if (!duplicateCompoundsparams.FillCompoundMetadata && modifiedCompoundCollection.Count > 0)
                                        MessageBox.Show($"{removedCount} duplicates of {lst.Count} records were removed.", "Remove Duplicates");
                                    else
                                        MessageBox.Show($"{updatedCompound} of {lst.Count} compound metadata records were updated.\n{removedCount} duplicates of {lst.Count} records were removed.", "Remove Duplicates");
                                }
                            }
                        }
                        // Checked records are cleared whenever a library file is set, even when no
                        // duplicates or no records were found, since their records may have been
                        // deleted and rewritten.
                        if (CheckedRecords.Count > 0)
                        {
                            CheckedRecords.Clear();
                            UpdateSelectedRecordsStatistics();
                            OnHeaderUnChecked();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // On error, the message goes to the communicator. Records already deleted or
                    // written stay as they are.
                    DisplayErrorMsgInCommunicator(ex.Message);
                    modifiedCompoundCollection.Clear();

                }
                finally
                {
                    // Runs after every confirmed attempt, so the library is marked dirty even when
                    // nothing changed or no file was set.
                    IsDatabaseDirty = true;
                    IsWaitCursor = false;
                    // The collection is emptied on every path, so no merge result carries over to
                    // a later run.
                    modifiedCompoundCollection.Clear();
                }
            }
        }
        /// <summary>
        /// Appends each of the entry's class tokens that the record lacks, prefixed by ';'.
        /// Example: record "A;B" and entry "B;C" give "A;B;C". The result is neither trimmed nor
        /// sorted here.
        /// </summary>
        private void RetainCompoundClass(HmaDatabaseRecord record, HmaDatabaseRecord entry)
        {
            string compoundClassStr = string.Empty;
            foreach (string str in entry.CompoundClass.Split(';'))
            {
                if (!record.CompoundClass.Split(';').Contains(str))
                    compoundClassStr = compoundClassStr + ";" + str;
            }
            record.CompoundClass = record.CompoundClass + compoundClassStr;
        }

        /// <summary>
        /// Same rule as the class merge, applied to synonyms. Example: "x;y" and "y;z" give
        /// "x;y;z".
        /// </summary>
        private void RetainSynonyms(HmaDatabaseRecord record, HmaDatabaseRecord entry)
        {
            string SynonymsStr = string.Empty;
            foreach (string str in entry.Synonyms.Split(';'))
            {
                if (!record.Synonyms.Split(';').Contains(str))
                    SynonymsStr = SynonymsStr + ";" + str;
            }
            record.Synonyms = record.Synonyms + SynonymsStr;
        }

        /// <summary>
        /// Adds the entry's tags that the record lacks, skipping "Consistent", and uses one ';'
        /// only when both sides are non-empty. Example: record "A" and entry "Consistent;B" give
        /// "A;B"; an empty record tag gives "B".
        /// </summary>
        private void RetainTags(HmaDatabaseRecord record, HmaDatabaseRecord entry)
        {
            string tagStr = string.Empty;
            foreach (string str in entry.Tag.Split(';'))
            {
                if (!record.Tag.Split(';').Contains(str) && !str.Equals("Consistent"))
                    tagStr = tagStr + ";" + str;
            }
            tagStr = tagStr.Trim(';');
            record.Tag = string.IsNullOrEmpty(record.Tag) || string.IsNullOrEmpty(tagStr) ? record.Tag + tagStr : record.Tag + ";" + tagStr;
        }

        /// <summary>
        /// Asks the shell to open the sequence editor tab through the event aggregator. If
        /// eventAggregator is null, nothing is published; exceptions are shown in the communicator.
        /// </summary>
        private void OpenXcaliburSequenceView()
        {
            try
            {
                eventAggregator?.GetEvent<AddWorkSpaceEvent>().Publish(App.EnumTabId.XcaliburSequenceEditor);
            }
            catch (Exception ex)
            {
                DisplayErrorMsgInCommunicator(ex.Message);
            }

        }

        /// <summary>
        /// Counts records that have at least one spectrum with a missing acquisition value and
        /// reports the count in a message box.
        /// </summary>
        private void CheckForMissingData()
        {
            int missingDataCount = 0;
            // With no library file set, nothing is shown.
            if (!string.IsNullOrEmpty(DataBaseFile))
            {
                List<HmaDatabaseRecord> records = null;
                SpectralLibrary spectralLibrary = new SpectralLibrary(DataBaseFile);
                // Only an HmaDbLibrarySearch backend is checked; any other backend ends without a
                // message.
                if (spectralLibrary.LibrarySearchObject is HmaDbLibrarySearch hmaLibraryObject)
                {
                    HmaSearchParameters searchParameters = spectralLibrary.LibrarySearchObject.GetSearchParameters();
                    // The search selects by primary key from 1 to 10,000,000, limited to
                    // MaxCompoundNumber results.
                    searchParameters.SearchKey = SearchKey.SpectralDatabasePrimaryKey;
                    searchParameters.Limit = hmaLibraryObject.MaxCompoundNumber(DataBaseFile);
                    searchParameters.PrimaryKeyStart = 1;
                    searchParameters.PrimaryKeyEnd = 10_000_000;

                    if (hmaLibraryObject.ConstructKeyAndSearchDatabase(searchParameters))
                    {
                        records = spectralLibrary.LibrarySearchObject.GetAllResults();
                    }

                    // A failed search or an empty library returns without showing any message.
                    if (records == null || records.Count == 0)
                        return;

                    foreach (HmaDatabaseRecord record in records)
                    {

                        // Records without spectra are never counted.
                        if (record.SpectrumData.Any())
                        {
                            //check for missing records
                            missingDataCount += record.SpectrumData.Where(x =>
                                    //checking for empty fileds
                                    (string.IsNullOrWhiteSpace(x.FragmentationMode) || string.IsNullOrWhiteSpace(x.IonizationMode) || 
                                     string.IsNullOrWhiteSpace(x.MassAnalyzer) || string.IsNullOrWhiteSpace(x.CollisionEnergy) || 
                                     string.IsNullOrWhiteSpace(x.Polarity)) 
                                     || 
                                    //checking for Precusor mass and neutral mass fields have 0 value
                                    (x.Precusormass.Equals(0.0) || x.Neutralmass.Equals(0.0)))
                                    .Select(x => record.CompoundId).Take(1).Count();
                        }                       
                    }

                    // The message reports incomplete records against the total number read.
                    if (missingDataCount > 0) 
                        MessageBox.Show($"{missingDataCount} of {records.Count} records in the library have one or more missing fields. Click Fill Compound Metadata or Fill Spectrum Metadata to update the library.", Resources.CheckForMissingData_PopUp_header);                  
                    else
                        MessageBox.Show($"None of the records in the library have any missing fields.", Resources.CheckForMissingData_PopUp_header);                     
                }
            }
        }
    }
}

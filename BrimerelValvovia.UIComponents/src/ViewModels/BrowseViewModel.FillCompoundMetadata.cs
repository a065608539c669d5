/*
 * Fills compound metadata in an .hma spectral database: InChIKey, SMILES, formula and a simulated
 * neutral mass. The data comes either from each record's stored MOL structure or from
 * GetDataFromChemSpiderService. FillCompoundMetadata is the entry point; it loads every record
 * with GetEntriesFromDataBase and loads the saved fill settings into databaseFieldsMapParams
 * through GetDefaultSearchParameters. It then narrows the work to the checked records, if any, and
 * picks the structure path or the service path. NeutralMassAndMolEntryField writes changed records
 * back, logs a maintenance entry, stores them in modifiedCompoundCollection and reports counts
 * through PopUpForFillCompoundMetadata, which reads databaseFieldsMapParams and CheckedRecords.
 * FillCompoundMetadata then rechecks IsCompoundsHasResolveConflicts against the whole database.
 */
#region --- Using Directives ---

using System.Collections.Generic;
using System.Linq;
using System.Windows;

using BrimerelValvovia.LibrarySearch.SearchAlgorithms;
using BrimerelValvovia.LibrarySearch;
using BrimerelValvovia.UIComponents.BaseClasses;
using BrimerelValvovia.UIComponents.Interface;
using System.Text;
using BrimerelValvovia.UIComponents.Classes;
using System.IO;
using System.Xml.Serialization;
using System.ComponentModel;
using BrimerelValvovia.UIComponents.Properties;

using BrimerelValvovia.CommonCore.WpfMOLFileIO;
using BrimerelValvovia.CommonCore.Element;
using BrimerelValvovia.SharedServices;
#endregion

namespace BrimerelValvovia.UIComponents.ViewModels
{
    public partial class BrowseViewModel : BaseViewModel, IBrowseViewModel, IDataErrorInfo
    {
        #region Private Methods

        /// <summary>
        /// Gets entries from data base.
        /// </summary>
        /// <returns></returns>
        private List<HmaDatabaseRecord> GetEntriesFromDataBase()
        {
            // Null stands for "nothing loaded" until the end, where it is turned into an empty
            // list so callers can use Count without a null check.
            List<HmaDatabaseRecord> hmaDatabaseRecords = null;
            if (!string.IsNullOrEmpty(DataBaseFile))
            {
                // Loads every compound by searching the whole primary key range, with the limit
                // set to the database's highest compound number. Returns an empty list if no file
                // is set, the library is not an .hma database, or the search fails.
                var librarySearch = new SpectralLibrary(DataBaseFile);
                // The as-cast yields null for any library that is not an .hma database, which
                // skips the search.
                var dbKeyNameSearch = librarySearch.LibrarySearchObject as HmaDbLibrarySearch;
                if (dbKeyNameSearch != null)
                {
                    var hmaSearchParameters = librarySearch.LibrarySearchObject.GetSearchParameters();
                    hmaSearchParameters.SearchKey = SearchKey.Compound;
                    hmaSearchParameters.Limit = dbKeyNameSearch.MaxCompoundNumber(DataBaseFile);
                    // The primary key range is fixed at 1 to 10000000 and is not derived from the
                    // database.
                    hmaSearchParameters.PrimaryKeyStart = 1;
                    hmaSearchParameters.PrimaryKeyEnd = 10000000;
                    // Construct key list and search .hma db
                    if (dbKeyNameSearch.ConstructKeyAndSearchDatabase(hmaSearchParameters))
                    {
                        // Results are read only when the key construction and search report
                        // success; otherwise the list stays null.
                        hmaDatabaseRecords = librarySearch.LibrarySearchObject.GetAllResults();
                    }
                }
            }

            return hmaDatabaseRecords ?? new List<HmaDatabaseRecord>();
        }

        /// <summary>
        /// Fills the comp metadata fields from cs or mol struet file.Fill neutral mass and mol entry field.
        /// </summary>
        /// <param name="hmaRecords">The hma records.</param>
        /// <param name="noOfRecords">The no of records.</param>
        /// <param name="overWriteDataConsistent">if set to <c>true</c> [overwrite existing data].</param>
        private void NeutralMassAndMolEntryField(List<HmaDatabaseRecord> hmaRecords, int noOfRecords, bool overWriteDataConsistent = false)
        {
            // This one instance both writes the modified records back and receives the maintenance
            // log entry.
            LibrarySearchDB librarySearchDB = new LibrarySearchDB(DataBaseFile);

            List<HmaDatabaseRecord> modifiedList = new List<HmaDatabaseRecord>();

            // A single Simulation is configured once for a neutral, non-peptide molecule (charge
            // 0, no adduct, no added water) and reused for every record; only FormulaToSimulate
            // changes per record.
            Simulation simulation = new Simulation();
            simulation.CentroidAlgorithm = CentroidAlgorithm.Gaussian;
            simulation.MergeWidth = 3;
            simulation.AddWater = false;
            simulation.Adduct = string.Empty;
            simulation.AdductConcentration = Simulation.Concentration.None;
            simulation.Charge = 0;
            simulation.FastCentroidMode = true;
            simulation.IsPeptide = false;
            simulation.Style = Simulation.OutputStyle.Absolute;
            simulation.ResolvingPower = 100000;

            foreach (HmaDatabaseRecord hmaDatabaseRecord in hmaRecords)
            {
                // Marks whether the record must be written back; any of the structure fields or
                // any spectrum mass can set it.
                bool fillWithCSRecord = false;
                if (!string.IsNullOrEmpty(hmaDatabaseRecord.Structure))
                {
                    // The MOL text is held in a string, so it is encoded as UTF-8 into a memory
                    // stream to give the MOL reader a StreamReader; both the reader and the
                    // MolFileLibrary are disposed per record.
                    using (StreamReader streamReader = new StreamReader(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(hmaDatabaseRecord.Structure))))
                    using (MolFileLibrary molFile = new MolFileLibrary())
                    {
                        if (molFile.ReadMolFile(streamReader))
                        {
                            // Overwrite mode replaces a field only with a non-empty structure
                            // value, so an empty value from the MOL keeps the existing data. The
                            // record is flagged as modified even when none of the three values was
                            // present.
                            if (overWriteDataConsistent)
                            {
                                if (!string.IsNullOrEmpty(molFile.InChIKey))
                                {
                                    hmaDatabaseRecord.InChiKey = molFile.InChIKey;
                                }
                                if (!string.IsNullOrEmpty(molFile.Smiles))
                                {
                                    hmaDatabaseRecord.SmilesDescription = molFile.Smiles;
                                }
                                if (!string.IsNullOrEmpty(molFile.GivenFormula))
                                {
                                    hmaDatabaseRecord.Formula = molFile.GivenFormula;
                                }
                                fillWithCSRecord = true;
                            }
                            else
                            {
                                // Fill mode touches only fields that are empty on the record, and
                                // assigns the MOL value even if that value is also empty. Example:
                                // a record with no InChiKey and a MOL with no InChIKey is flagged,
                                // but the field stays empty.
                                if (string.IsNullOrEmpty(hmaDatabaseRecord.InChiKey))
                                {
                                    hmaDatabaseRecord.InChiKey = molFile.InChIKey;
                                    fillWithCSRecord = true;
                                }
                                if (string.IsNullOrEmpty(hmaDatabaseRecord.SmilesDescription))
                                {
                                    hmaDatabaseRecord.SmilesDescription = molFile.Smiles;
                                    fillWithCSRecord = true;
                                }
                                if (string.IsNullOrEmpty(hmaDatabaseRecord.Formula))
                                {
                                    hmaDatabaseRecord.Formula = molFile.GivenFormula;
                                    fillWithCSRecord = true;
                                }
                            }
                        }
                    }
                }

                // Only records that end with a formula can enter modifiedList, so changes made
                // above to a record still lacking a formula are not written back.
                if (!string.IsNullOrEmpty(hmaDatabaseRecord.Formula))
                {
                    // Spaces are stripped and the cleaned formula is stored on the record before
                    // simulating, e.g. "C6 H12 O6" becomes "C6H12O6".
                    hmaDatabaseRecord.Formula = hmaDatabaseRecord.Formula.Replace(" ", "");
                    simulation.FormulaToSimulate = hmaDatabaseRecord.Formula;

                    SimulationResult[] simulationResults = simulation.Simulate();
                    // If Simulate returns null the mass stays 0, and 0 is then written to every
                    // spectrum; a non-null result is read at index 0 without a length check.
                    double neutralMass = 0;
                    if (simulationResults != null)
                    {
                        neutralMass = simulationResults[0].Mass;
                    }

                    // Every spectrum of the record gets the same neutral mass. Because each
                    // spectrum sets the flag, a record with a formula and at least one spectrum is
                    // written back even when its values did not change.
                    foreach (var spectrumData in hmaDatabaseRecord.SpectrumData)
                    {
                        spectrumData.Neutralmass = neutralMass;
                        fillWithCSRecord = true;
                    }

                    if (fillWithCSRecord)
                    {
                        IsDatabaseDirty = true;
                        modifiedList.Add(hmaDatabaseRecord);
                    }
                }
            }

            // All modified records go to the database in one UpdateCompoundEntry call.
            if (modifiedList.Any())
            {
                if (overWriteDataConsistent)
                {
                    foreach (var record in modifiedList)
                    {
                        // Tags are marked "Consistent" without duplication: an empty tag becomes
                        // "Consistent", "Reviewed" becomes "Reviewed;Consistent", and a tag
                        // already containing "Consistent" is left as it is.
                        if (string.IsNullOrEmpty(record.Tag))
                        {
                            record.Tag = "Consistent";
                        }
                        else if (!string.IsNullOrEmpty(record.Tag) && !record.Tag.Contains("Consistent"))
                        {
                            record.Tag = record.Tag + ";Consistent";
                        }
                    }
                }
                librarySearchDB.GetSpectralLibrary()
                    .UpdateCompoundEntry(DataBaseFile, modifiedList);
            }

            // The maintenance entry records how many compounds changed. modifiedCompoundCollection
            // is replaced with this run's list, which FillCompoundMetadata later uses to exclude
            // these records from its conflict check.
            if (modifiedList.Count > 0)
            {
                AddMaintenceEntry(modifiedList.Count,
                    librarySearchDB, Resources.CompoundMetadataUpdated);
                modifiedCompoundCollection = modifiedList;
                DisplayAllEntriesInDatabase(true);
                IsExportHistoryEnabled = true;

                if (overWriteDataConsistent)
                {
                    IsCompoundsHasResolveConflicts = modifiedCompoundCollection.Where(x => string.IsNullOrEmpty(x.Tag)
                   || !x.Tag.Contains("Consistent")).Count() > 0;
                }

                // The summary popup is suppressed while remove-duplicates is selected, so this
                // method can run inside that flow without a message box.
                if (!IsRemoveDuplicatesSelected)
                {
                    PopUpForFillCompoundMetadata(hmaRecords, modifiedCompoundCollection, true, noOfRecords);
                }
            }
            else
            {
                if (!IsRemoveDuplicatesSelected)
                {
                    // The stale modifiedCompoundCollection is passed only to satisfy the
                    // signature; with CheckForCollection false the popup never reads it.
                    PopUpForFillCompoundMetadata(hmaRecords, modifiedCompoundCollection, false, noOfRecords);
                }
            }
        }

        /// <summary>
        /// Popup Fill Compound Metadata wwith CS and structure file.Fill the msg.
        /// </summary>
        /// <param name="hmaDatabaseRecords">The hma database records.</param>
        /// <param name="modifiedCompoundCollection">The modified compound collection.</param>
        /// <param name="CheckForCollection">if set to <c>true</c> [check for collection].</param>
        private void PopUpForFillCompoundMetadata(List<HmaDatabaseRecord> hmaDatabaseRecords, List<HmaDatabaseRecord> modifiedCompoundCollection, bool CheckForCollection, int? noOfRecords = null)
        {
            // True means at least one record was modified. The branches below compare the modified
            // count with the records passed in, the checked records and the database total.
            // noOfRecords is nullable, but the callers in this file always pass it.
            if (CheckForCollection)
            {
                // Everything in scope was updated, so the short message is enough. Example: 50
                // total records and 50 modified.
                if (modifiedCompoundCollection.Count == noOfRecords || modifiedCompoundCollection.Count == CheckedRecords.Count)
                {
                    MessageBox.Show("Compound Metadata updated for " + modifiedCompoundCollection.Count + " record(s).", Resources.FillCompoundMetadata);
                    return;
                }

                // In overwrite mode every record in scope was sent, so the shortfall counts as "no
                // matching result". Example: 10 checked and 7 modified gives "3 record(s) of 10
                // selected".
                if (databaseFieldsMapParams.OverWriteExistingData)
                {
                    if (CheckedRecords.Count > 0)
                    {
                        MessageBox.Show("Compound Metadata updated for " + modifiedCompoundCollection.Count + " record(s)." + "\nNo matching result found for the " +
                            (CheckedRecords.Count - modifiedCompoundCollection.Count) + " record(s) of " + CheckedRecords.Count + " selected record(s).", Resources.FillCompoundMetadata);

                    }
                    else
                    {
                        MessageBox.Show("Compound Metadata updated for " + modifiedCompoundCollection.Count + " record(s)." + "\nNo matching result found for " +
                            (noOfRecords - modifiedCompoundCollection.Count) + " record(s) of " + noOfRecords + " total record(s).", Resources.FillCompoundMetadata);

                    }
                }
                else
                {
                    // In fill mode hmaDatabaseRecords holds only the incomplete records, so
                    // checked records outside it were already complete and are reported as not
                    // overwritten. Example: 10 checked, 4 incomplete and 4 modified gives "6
                    // record(s) of 10".
                    if (hmaDatabaseRecords.Count == modifiedCompoundCollection.Count)
                    {
                        if (CheckedRecords.Count > 0)
                        {
                            MessageBox.Show("Compound Metadata updated for " + modifiedCompoundCollection.Count + " record(s)." + "\nNo compound metadata overwritten for " +
                            (CheckedRecords.Count - modifiedCompoundCollection.Count) + " record(s) of " + CheckedRecords.Count + " selected record(s).\n", Resources.FillCompoundMetadata);
                        }
                        else
                        {
                            MessageBox.Show("Compound Metadata updated for " + modifiedCompoundCollection.Count + " record(s)." + "\nNo compound metadata overwritten for " +
                            (noOfRecords - modifiedCompoundCollection.Count) + " record(s) of " + noOfRecords + " total record(s).", Resources.FillCompoundMetadata);
                        }
                    }
                    else
                    {
                        // Both shortfalls are reported here. Example: 10 checked, 4 incomplete and
                        // 3 modified gives 1 with no match and 6 not overwritten.
                        if (CheckedRecords.Count > 0)
                        {
                            MessageBox.Show("Compound Metadata updated for " + modifiedCompoundCollection.Count + " record(s)." + "\nNo matching result found for " +
                           (hmaDatabaseRecords.Count - modifiedCompoundCollection.Count) + " record(s) of " + CheckedRecords.Count + " selected record(s).\n" +
                            "No compound metadata overwritten for " + (CheckedRecords.Count - hmaDatabaseRecords.Count)
                            + " record(s) of " + CheckedRecords.Count + " selected record(s).\n", Resources.FillCompoundMetadata);
                        }
                        else
                        {
                            MessageBox.Show("Compound Metadata updated for " + modifiedCompoundCollection.Count + " record(s)." + "\nNo matching result found for " +
                             (hmaDatabaseRecords.Count - modifiedCompoundCollection.Count) + " record(s) of " + noOfRecords + " total record(s).\nNo compound metadata overwritten for "
                             + (noOfRecords - hmaDatabaseRecords.Count) + " record(s) of " + noOfRecords + " total record(s).", Resources.FillCompoundMetadata);
                        }
                    }
                }
            }
            else
            {
                // Nothing was modified. If the passed list covers the whole checked selection,
                // every record is reported as unmatched.
                if (hmaDatabaseRecords.Count == CheckedRecords.Count)
                {
                    if (CheckedRecords.Count > 0)
                    {
                        MessageBox.Show("No matching result found for " +
                        hmaDatabaseRecords.Count + " record(s) of " + CheckedRecords.Count + " selected record(s).", Resources.FillCompoundMetadata);
                    }
                    else
                    {
                        MessageBox.Show("No matching result found for " + hmaDatabaseRecords.Count + " record(s) of " + noOfRecords + " total record(s).", Resources.FillCompoundMetadata);
                    }
                }
                else
                {
                    // Otherwise the records in scope but not passed in are reported as "0 of N"
                    // updated. Example: 10 checked, 4 passed and none modified gives "0 of 6".
                    if (CheckedRecords.Count > 0)
                    {
                        MessageBox.Show("No matching result found for " +
                          hmaDatabaseRecords.Count + " record(s) of " + CheckedRecords.Count + " selected records." + "\n" + 0 + " of " + (CheckedRecords.Count - hmaDatabaseRecords.Count) + " compound metadata record(s) updated", Resources.FillCompoundMetadata);
                    }
                    else
                    {
                        MessageBox.Show("No matching result found for " +
                          hmaDatabaseRecords.Count + " record(s) of " + noOfRecords + " total records." + "\n" + 0 + " of " + (noOfRecords - hmaDatabaseRecords.Count) + " compound metadata record(s) updated ", Resources.FillCompoundMetadata);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the default search parameters.
        /// </summary>
        private void GetDefaultSearchParameters()
        {
            // A fresh instance is created first so the field is never left holding settings from
            // an earlier run. A saved XML file replaces it wholesale, and if no file exists the
            // defaults are filled in. A malformed file makes Deserialize throw.
            databaseFieldsMapParams = new FillCompoundMetaDataParams();
            string fillcompoundMetapath = databaseFieldsMapParams.GetFillCompoundMetaParamsFilePath();
            if (File.Exists(fillcompoundMetapath))
            {
                FileInfo fileInfo = new FileInfo(fillcompoundMetapath);
                using (Stream _xmlData = fileInfo.Open(FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(FillCompoundMetaDataParams));
                    var result = (FillCompoundMetaDataParams)serializer.Deserialize(_xmlData);
                    databaseFieldsMapParams = result;
                }
            }
            else
            {
                databaseFieldsMapParams.GetDefaultFillCompoundMetaDataParamsValues();
            }
        }
        /// <summary>
        /// get Remove Duplicates Compound Parameters.
        /// </summary>
        private void GetRemoveDuplicatesCompoundsParameters()
        {
            // Follows the same load-or-default pattern for the remove-duplicates settings: a saved
            // XML file replaces the new instance, otherwise defaults are filled in.
            duplicateCompoundsparams = new DuplicateCompounds();
            string defaultDupCompoundMapOptionsPath = duplicateCompoundsparams.GetDefaultMapOptionsFilePath();
            if (File.Exists(defaultDupCompoundMapOptionsPath))
            {
                FileInfo fileInfo = new FileInfo(defaultDupCompoundMapOptionsPath);
                using (Stream _xmlData = fileInfo.Open(FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(DuplicateCompounds));
                    var result = (DuplicateCompounds)serializer.Deserialize(_xmlData);
                    duplicateCompoundsparams = result;
                }
            }
            else
            {
                duplicateCompoundsparams.GetDefaultMapOptionsValues();
            }
        }

        /// <summary>
        /// Fills the compound metadata.
        /// </summary>
        private void FillCompoundMetadata()
        {
            // All records are loaded even when only checked ones are processed; their count is the
            // "total" shown in messages, and the full list feeds the conflict check after an
            // overwrite run.
            List<HmaDatabaseRecord> hmaDatabaseRecordsAll = GetEntriesFromDataBase();
            // This must run before databaseFieldsMapParams is read here and in
            // PopUpForFillCompoundMetadata.
            GetDefaultSearchParameters();
            List<HmaDatabaseRecord> result = new List<HmaDatabaseRecord>();
            List<HmaDatabaseRecord> hmaResults;
            // Each checked record is looked up again by CompoundId, and the looked-up records, not
            // the checked items, are the ones edited.
            if (CheckedRecords.Count > 0)
            {
                LibrarySearchDB librarySearchDB = new LibrarySearchDB(DataBaseFile);
                foreach (var hmaRecord in CheckedRecords)
                {
                    result.Add(librarySearchDB.GetCompoundForCompoundId(hmaRecord.CompoundId));
                }
            }

            hmaResults = CheckedRecords.Count > 0 ? result : hmaDatabaseRecordsAll;
            // The overwrite setting also decides whether modified records get the "Consistent"
            // tag.
            bool overWriteDataConsistent = databaseFieldsMapParams.OverWriteExistingData;

            if (!databaseFieldsMapParams.FillUsingChemSpider)
            {
                if (overWriteDataConsistent)
                {
                    NeutralMassAndMolEntryField(hmaResults, hmaDatabaseRecordsAll.Count, true);
                }
                else
                {
                    // Fill mode passes on only records missing at least one of Compound, Formula,
                    // InChiKey or SMILES. A record missing only its Compound still qualifies,
                    // although the structure path never sets that field.
                    var data = hmaResults.Where(x => string.IsNullOrEmpty(x.Compound)
                    || string.IsNullOrEmpty(x.Formula) || string.IsNullOrEmpty(x.InChiKey) || string.IsNullOrEmpty(x.SmilesDescription))
                    .Select(x => x).ToList();

                    if (data.Count > 0)
                    {
                        NeutralMassAndMolEntryField(data, hmaDatabaseRecordsAll.Count);
                    }
                    else
                    {
                        if (!IsRemoveDuplicatesSelected)
                        {
                            if (CheckedRecords.Count > 0)
                            {
                                // Here data is empty, so the subtraction equals hmaResults.Count
                                // and every record in scope is reported as left unchanged.
                                MessageBox.Show("No metadata overwritten for the " + (hmaResults.Count - data.Count) + " record(s) of " + hmaResults.Count + " selected record(s).", Resources.FillCompoundMetadata);
                            }
                            else
                            {
                                MessageBox.Show("No metadata overwritten for the " + (hmaResults.Count - data.Count) + " total record(s).", Resources.FillCompoundMetadata);
                            }
                        }
                    }
                }

                // After an overwrite run, if no conflict is flagged yet, the just-modified records
                // are removed from the full list, and any remaining record without "Consistent" in
                // its Tag sets the flag. Example: 100 records with 30 modified leaves 70 to check.
                // SingleOrDefault throws if two loaded records share a CompoundId.
                if (overWriteDataConsistent)
                {
                    if (hmaDatabaseRecordsAll.Count > 0 && !IsCompoundsHasResolveConflicts)
                    {
                        foreach (var modifiedColl in modifiedCompoundCollection)
                        {
                            var Match = hmaDatabaseRecordsAll.Where(x => x.CompoundId == modifiedColl.CompoundId)
                            .Select(x => x).SingleOrDefault();

                            if (Match != null)
                            {
                                hmaDatabaseRecordsAll.Remove(Match);
                            }
                        }

                        IsCompoundsHasResolveConflicts = hmaDatabaseRecordsAll.Where(x => string.IsNullOrEmpty(x.Tag)
                      || !x.Tag.Contains("Consistent")).Count() > 0;
                    }
                }
            }
            else
            {
                // An empty database does nothing on this path and shows no message.
                if (hmaDatabaseRecordsAll.Count > 0 && databaseFieldsMapParams.FillUsingChemSpider)
                {
                    // Overwrite mode sends every record in scope to the service; fill mode below
                    // sends only the incomplete ones, mirroring the structure path.
                    if (overWriteDataConsistent && hmaResults.Count() > 0)
                    {
                        GetDataFromChemSpiderService(hmaResults, hmaDatabaseRecordsAll.Count, true);
                    }
                    else
                    {
                        if (hmaResults.Count > 0)
                        {
                            var data = hmaResults.Where(x => string.IsNullOrEmpty(x.Compound)
                        || string.IsNullOrEmpty(x.Formula) || string.IsNullOrEmpty(x.InChiKey) || string.IsNullOrEmpty(x.SmilesDescription))
                        .Select(x => x).ToList();

                            if (data.Count > 0)
                            {
                                GetDataFromChemSpiderService(data, hmaDatabaseRecordsAll.Count, false);
                            }
                            else
                            {
                                if (!IsRemoveDuplicatesSelected)
                                {
                                    if (CheckedRecords.Count > 0)
                                    {
                                        MessageBox.Show("No metadata overwritten for the " + (hmaResults.Count - data.Count) + " record(s) of " + hmaResults.Count + " selected record(s).", Resources.FillCompoundMetadata);
                                    }
                                    else
                                    {
                                        MessageBox.Show("No metadata overwritten for the " + (hmaResults.Count - data.Count) + " total record(s).", Resources.FillCompoundMetadata);
                                    }
                                }
                            }
                        }
                    }
                    // Recomputes the conflict flag the same way as the structure path, by
                    // excluding modifiedCompoundCollection from the full record list.
                    if (overWriteDataConsistent)
                    {
                        if (hmaDatabaseRecordsAll.Count > 0 && !IsCompoundsHasResolveConflicts)
                        {
                            foreach (var modifiedColl in modifiedCompoundCollection)
                            {
                                var Match = hmaDatabaseRecordsAll.Where(x => x.CompoundId == modifiedColl.CompoundId)
                                .Select(x => x).SingleOrDefault();

                                if (Match != null)
                                {
                                    hmaDatabaseRecordsAll.Remove(Match);
                                }
                            }

                            IsCompoundsHasResolveConflicts = hmaDatabaseRecordsAll.Where(x => string.IsNullOrEmpty(x.Tag)
                       || !x.Tag.Contains("Consistent")).Count() > 0;
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Determines whether compounds can be filled or edited using the chemistry service.
        /// </summary>
        /// <returns>
        /// true if compounds can be filled or edited;
        /// otherwise false.
        /// </returns>
        public bool FillEditCompoundUsingChemSpiderCanExecute()
        {
            // With a file set and no read-only or password flag, the command is enabled. Otherwise
            // it is enabled only when a file is set, the view model is not ReadOnly, the library
            // is unlocked and the database is not locked, so an unlocked password-protected
            // database still qualifies. With no file it is always disabled.
            if (string.IsNullOrEmpty(DataBaseFile) || DatabaseSecurity.ReadOnly || DatabaseSecurity.IsPasswordProtected)
            {
                if (!string.IsNullOrEmpty(DataBaseFile) && !ReadOnly && IsLibraryUnLocked && !DatabaseSecurity.IsDBLocked)
                {
                    return true;
                }

                return false;
            }

            return true;
        }
    }
}

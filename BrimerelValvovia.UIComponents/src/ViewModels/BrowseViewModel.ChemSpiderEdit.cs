/*
 * Looks up the last checked library compound in ChemSpider, writes the hit the user picks back
 * into the database, and lists entries not tagged as consistent for conflict resolution.
 * FillEditCompoundUsingChemSpider queries one metadata field after another until a search returns
 * hits. It shows the hits in a modal results dialog, rewrites the record from the chosen hit and
 * saves it through the spectral library. The saved records are kept in modifiedCompoundCollection,
 * and ResolveConflictsAction starts from them instead of a full database read when there are any.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using BrimerelValvovia.UIComponents.Interface;
using System.Windows.Controls;
using BrimerelValvovia.UIComponents.Views;
using BrimerelValvovia.UIComponents.Classes;
using BrimerelValvovia.UIComponents.BaseClasses;
using System.Web.UI.WebControls;
using System.Web.Script.Serialization;
using BrimerelValvovia.CommonCore.Data.Interfaces;
using System.Windows.Documents;
using BrimerelValvovia.LibrarySearch.SearchAlgorithms;
using BrimerelValvovia.UIComponents.ChemSpider;
using MvvmDialogs;
using System.Net.Http;
using BrimerelValvovia.ElementalComposition;

namespace BrimerelValvovia.UIComponents.ViewModels
{
    public partial class BrowseViewModel : BaseViewModel, IBrowseViewModel,IDataErrorInfo
    {
        /// <summary>
        /// This functions fills information for a raw in the edit compound dialog using Chemspider service,
        /// searching by the configured metadata fields in turn and letting the user pick one of the results.
        /// </summary>
        public void FillEditCompoundUsingChemSpider()
        {
            GetDefaultSearchParameters();
            List<HmaDatabaseRecord> updatedCompoundCollection = new List<HmaDatabaseRecord>();

            IChemSpiderService _chemSpiderService = new ChemSpiderService();
            List<ChemSpiderResult> csResults = new List<ChemSpiderResult>();
            // The database file opened here is the same one the update near the end writes to.
            LibrarySearchDB librarySearchDB = new LibrarySearchDB(DataBaseFile);
            CompoundEditChemspiderResults searchResults = null;
            // With nothing checked the method does nothing at all, not even the no-results
            // message.
            if (CheckedRecords != null && CheckedRecords.Count > 0)
            {
                // Only the last checked row is edited; with several rows checked the others are
                // left as they are.
                var record = librarySearchDB.GetCompoundForCompoundId(CheckedRecords.LastOrDefault().CompoundId);
                IsWaitCursor = true;
                string searchFor = string.Empty;
                if (record != null)
                {
                    // Fields are tried in the configured order and the loop stops at the first one
                    // that returns at least one hit; for example, with Formula before InChiKey, a
                    // formula match means InChiKey is never queried.
                    foreach (int cmpparam in databaseFieldsMapParams.CompoundMetaDataListToUse)
                    {
                        switch (cmpparam)
                        {
                            // Each case passes its field in its own argument slot with the other
                            // three null, and searchFor keeps that field's text for the dialog
                            // header.
                            case (int)CompoundMetadataField.Compound:
                                csResults = _chemSpiderService.StartSimpleSearchAsyncByInchiorSmilesKeyHttpClient(null, null, record.Compound, null, databaseFieldsMapParams.Charge, true);
                                searchFor = record.Compound;
                                break;
                            case (int)CompoundMetadataField.Formula:
                                csResults = _chemSpiderService.StartSimpleSearchAsyncByInchiorSmilesKeyHttpClient(null, null, null, record.Formula, databaseFieldsMapParams.Charge, true);
                                searchFor = record.Formula;
                                break;
                            case (int)CompoundMetadataField.InChiKey:
                                csResults = _chemSpiderService.StartSimpleSearchAsyncByInchiorSmilesKeyHttpClient(record.InChiKey, null, null, null, databaseFieldsMapParams.Charge, true);
                                searchFor = record.InChiKey;
                                break;
                            case (int)CompoundMetadataField.SmileDesc:
                                csResults = _chemSpiderService.StartSimpleSearchAsyncByInchiorSmilesKeyHttpClient(null, record.SmilesDescription, null, null, databaseFieldsMapParams.Charge, true);
                                searchFor = record.SmilesDescription;
                                break;
                        }
                        if (csResults != null && csResults.Count >= 1)
                            break;
                    }
                    // If no field produced hits, no dialog is built and searchResults stays null,
                    // which the message check below relies on.
                    if (csResults != null && csResults.Count > 0)
                    {
                        CompoundEditChemspiderResultsViewModel csSearchResults = new CompoundEditChemspiderResultsViewModel(new DialogService())
                        {
                            ChemSpiderRecords = new List<ChemSpiderResult>(csResults.Count)
                        };
                        csSearchResults.ChemSpiderSearchResultsHeader = searchFor;
                        // The total comes from the first hit's Results value; when it exceeds 10
                        // the "top" figure is databaseFieldsMapParams.Charge, otherwise the total
                        // itself, so 7 results read "7 results. Displaying top 7: ".
                        int NumberOfResults = (csResults[0].Results > 10) ? databaseFieldsMapParams.Charge : csResults[0].Results;
                        csSearchResults.NoofResults = csResults[0].Results + " results. Displaying top " + NumberOfResults + ": ";
                        csResults.ForEach(item => csSearchResults.ChemSpiderRecords.Add((ChemSpiderResult)item.Clone()));
                        searchResults = new CompoundEditChemspiderResults
                        {
                            DataContext = csSearchResults
                        };
                        // Preselects the first hit; SelectedChemSpiderRecord stays null until the
                        // user confirms with the select command.
                        csSearchResults.SelectedChemSpiderResultsRecord = csSearchResults.ChemSpiderRecords.FirstOrDefault();
                        // The wait cursor is cleared before the modal dialog, since ShowDialog
                        // blocks until the user closes it.
                        IsWaitCursor = false;
                        searchResults.ShowDialog();
                        // Null here means the dialog closed without a confirmed selection; the
                        // record is then left unchanged and nothing is saved.
                        if (csSearchResults.SelectedChemSpiderRecord != null)
                        {
                            // A changed name keeps the old one as a synonym: Synonyms "A",
                            // Compound "B" and chosen name "C" give Synonyms "A,B" and Compound
                            // "C"; with empty Synonyms the result is just "B".
                            if (record.Compound != csSearchResults.SelectedChemSpiderRecord.CommonName)
                            {
                                if (string.IsNullOrEmpty(record.Synonyms))
                                {
                                    record.Synonyms = record.Compound;
                                }
                                else
                                {
                                    record.Synonyms = record.Synonyms + "," + record.Compound;
                                }
                            }
                            record.Compound = csSearchResults.SelectedChemSpiderRecord.CommonName;
                            record.Formula = csSearchResults.SelectedChemSpiderRecord.Formula;
                            record.SmilesDescription = csSearchResults.SelectedChemSpiderRecord.Smiles;
                            record.Structure = csSearchResults.SelectedChemSpiderRecord.Mol2D;
                            record.InChiKey = csSearchResults.SelectedChemSpiderRecord.InChIKey;
                            // ChemSpiderId receives a page address built around the chosen hit's
                            // numeric ID, not the bare ID.
                            record.ChemSpiderId = "http://www.chemspider.com/Chemical-Structure." + csSearchResults.SelectedChemSpiderRecord.ChemSpiderID + ".html";
                            // Every spectrum of the compound takes the hit's monoisotopic mass as
                            // its neutral mass.
                            foreach (var spctrumdata in record.SpectrumData)
                            {
                                spctrumdata.Neutralmass= csSearchResults.SelectedChemSpiderRecord.MonoisotopicMass;
                            }
                            updatedCompoundCollection.Add(record);
                        }
                    }
                    if (updatedCompoundCollection.Count > 0)
                    {
                        // Marks the updated entry as consistent so the conflict list, which keeps
                        // only entries without a "Consistent" tag, leaves it out.
                        updatedCompoundCollection[0].Tag = "Consistent";
                        // The steps save to the file, remember the saved records for
                        // ResolveConflictsAction, refresh the displayed entries and mark the
                        // database as changed.
                        librarySearchDB.GetSpectralLibrary().UpdateCompoundEntry(DataBaseFile, updatedCompoundCollection);
                        modifiedCompoundCollection = updatedCompoundCollection;
                        DisplayAllEntriesInDatabase(true);
                        IsDatabaseDirty = true;
                        IsWaitCursor = false;
                        csResults.Clear();
                    }
                }
                // The message appears only when no dialog was built, meaning the record was not
                // found or every field search came back empty; a cancelled dialog leaves
                // searchResults set, so no message is shown.
                if (updatedCompoundCollection.Count == 0 && searchResults == null)
                {
                    MessageBox.Show("The ChemSpider search returned no results", "ChemSpider search results", MessageBoxButton.OK);
                    searchResults = null;
                }
                IsWaitCursor = false;
            }
        }
        private void ResolveConflictsAction()
        {
            List<HmaDatabaseRecord> dbRecords;
            // Uses the records saved by the last ChemSpider edit when there are any, otherwise
            // every entry read from the database.
            if (modifiedCompoundCollection.Count > 0)
            {
                dbRecords = modifiedCompoundCollection;
            }
            else
            {
                dbRecords = GetEntriesFromDataBase();
            }
            #region RESOLVE CONFLICT_DIALOG
            List<ResolveConflictInfo> fileredCompoundCollection = new List<ResolveConflictInfo>();
            ResolveConflictsView resolveConflictsView = new ResolveConflictsView();
            // Each record's Tag is split without a null check, so every record needs a non-null
            // Tag.
            foreach (var record in dbRecords)
            {
                // Matching is case-insensitive and on whole ';'-separated tags, so "A;Consistent"
                // is skipped but "Inconsistent" is not.
                if (!record.Tag.Split(';').Any(t => t.Equals("Consistent", StringComparison.OrdinalIgnoreCase)))
                {
                    fileredCompoundCollection.Add(new ResolveConflictInfo()
                    {
                        ChemSpider = false,
                        DbKey = dbRecords[0].DbKey,
                        Compound = dbRecords[0].Compound,
                        Formula = dbRecords[0].Formula,
                        InChiKey = dbRecords[0].InChiKey,
                        SmilesDescription = dbRecords[0].SmilesDescription,
                        Structure = dbRecords[0].Structure
                    });
                    // Each shown row copies the record's key and metadata, with ChemSpider set to
                    // false.
                    resolveConflictsView.DeleteRecordsGrid.DataItems.Add( new ResolveConflictInfo()
                    {
                        ChemSpider = false,
                        DbKey = record.DbKey,
                        Compound = record.Compound,
                        Formula = record.Formula,
                        InChiKey = record.InChiKey,
                        SmilesDescription = record.SmilesDescription,
                        Structure = record.Structure
                    });
                }
            }
            // Modal, so the method returns only after the conflict view closes.
            resolveConflictsView.ShowDialog();
            #endregion
        }
    }
}

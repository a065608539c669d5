#region Using directives

#region System Imports

using System;
using System.Collections;
using System.Collections.Generic;

#endregion

#endregion

namespace BrimerelValvovia.LibrarySearch.SearchAlgorithms
{
    /// <summary>
    ///     This struct contains informatoin about the database we are using
    /// </summary>
    [Serializable]
    [Obsolete("This method isn't used by any of the other code in mzVaultLibraries, delete it in a future release")]
    public struct HmaDatabaseHeader
    {
        /// <summary>
        ///     The creator name
        /// </summary>
        public string CreatorName;

        /// <summary>
        ///     Date and time database was created
        /// </summary>
        public DateTime DateAndTime;

        /// <summary>
        ///     The library search version
        /// </summary>
        public string LibrarySearchVersion;

        /// <summary>
        ///     The version of the database
        /// </summary>
        public string DatabaseVersion;

        /// <summary>
        ///     These are not needed ?
        /// </summary>
        public string CompanyName;

        /// <summary>
        ///     Not needed
        /// </summary>
        public string Division;

        /// <summary>
        ///     Not needed
        /// </summary>
        public string CompanyGroup;

        /// <summary>
        ///     Not needed
        /// </summary>
        public string CompanyAddress;

        /// <summary>
        ///     Not needed
        /// </summary>
        public string Comment;
    }

    /// <summary>
    /// Contract for a spectral library store: opening the database, searching, filtering, writing,
    /// updating, deleting, results, maintenance records and access rights.
    /// </summary>
    public interface IHmaDbSearchInterface
    {
        /// <summary>
        /// Raised when the store can take the next record to write.
        /// </summary>
        event HmaDbCommonBase.HmaOkToWriteNextRecordEventHandler AvailableToWriteRecord;
        /// <summary>
        /// Raised when a search produces a result set, for the search methods called with
        /// triggerResultSetEvent set.
        /// </summary>
        event HmaDbCommonBase.HmaResultSetEventHandler ResultSetAvailable;
        /// <summary>
        /// Raised when a record becomes available during reading.
        /// </summary>
        event HmaDbCommonBase.HmaNextRecordEventHandler HramRecordAvailable;


        /// <summary>
        /// version of the database
        /// </summary>
        int Version { get; }

        /// <summary>
        /// get the number of identical compound present. Either the same as key or one of the libraries added by the user.
        /// </summary>
        /// <returns>identical count</returns>
        int GetIdenticalCompoundsCount();

        /// <summary>
        /// Gets the last error string.
        /// </summary>
        /// <returns>the last error string</returns>
        string GetLastErrorString();

        /// <summary>
        /// Checks whether database exist to support remove duplicates.
        /// </summary>
        /// <param name="filename">The db file.</param>
        /// <returns>result of operation</returns>
        bool CheckIfDatabaseExist(string filename);

        /// <summary>
        /// Allows the user to set database to use.
        /// </summary>
        /// <param name="databasePath">The file name.</param>
        /// <returns>The result of operation</returns>
        bool SetDatabaseToUse(string databasePath);

        /// <summary>
        /// Returns name of the current database being used.
        /// </summary>
        /// <returns>
        /// The full name of the current database being used
        /// </returns>
        string GetDatabaseInUse();

        /// <summary>
        /// Gets the number records in database.
        /// </summary>
        /// <param name="filename">The file name.</param>
        /// <returns>The count of records</returns>
        int GetNumberOfRecords(string filename);

        /// <summary>
        /// Gets the number of spectra in database.
        /// </summary>
        /// <param name="filename">The file name.</param>
        /// <returns>the count of spectra</returns>
        int GetNumberOfSpectra(string filename);

        /// <summary>
        /// Marks check point at compound record written.
        /// </summary>
        /// <param name="isWriteCompleted">if set to <c>true</c> [is write completed].</param>
        /// <returns>None</returns>
        void WriteIsCompleted(bool isWriteCompleted);

        /// <summary>
        /// Writes the single record.
        /// </summary>
        /// <param name="hmaRecord">The hma record.</param>
        /// <param name="recordId">The record identifier.</param>
        /// <param name="compoundId">The compound identifier.</param>
        /// <returns>Success status</returns>
        bool WriteSingleRecord(HmaDatabaseRecord hmaRecord, out int recordId, int compoundId = -1);

        /// <summary>
        /// write all HmaDatabaseMaintainceRecord to library
        /// </summary>
        /// <param name="hmaRecord">The hma record.</param>
        /// <returns>Success status</returns>
        bool WriteSingleMaintenaceRecord(HmaDataBaseMaintenanceRecord hmaRecord);

        /// <summary>
        /// Gets all maintenace records.
        /// </summary>
        /// <param name="fileName">Name of library.</param>
        /// <returns> List of HmaDataBaseMaintenanceRecord </returns>
        List<HmaDataBaseMaintenanceRecord> GetAllMaintenaceRecords(string fileName);

        /// <summary>
        /// Gets the compound identifier for compound to store it in cache_spectrum table
        /// </summary>
        /// <param name="compoundName">Name of the compound.</param>
        /// <param name="formula">The formula.</param>
        /// <param name="inChiKey">The in chi key.</param>
        /// <param name="compoundClass">The compound class.</param>
        /// <param name="smilesDescription">The smiles description.</param>
        /// <param name="structure">The structure.</param>
        /// <returns> integer value for compound identifier </returns>
        int GetCompoundId(string compoundName, string formula, string inChiKey = "", string compoundClass = "", string smilesDescription = "", string structure = "");

        /// <summary>
        /// Special methods just to support Remove Dups (only 1 time).
        /// </summary>
        /// <param name="compoundName">Name of the compound.</param>
        /// <param name="formula">The formula.</param>
        /// <param name="inChiKey">The in chi key.</param>
        /// <param name="compoundClass">The compound class.</param>
        /// <param name="smilesDescription">The smiles description.</param>
        /// <param name="structure">The structure.</param>
        /// <param name="casId">The cas id.</param>
        /// <param name="chemSpiderId">The chem spider id.</param>
        /// <param name="hmdbId">The hmdb id.</param>
        /// <param name="KeggId">The kegg id.</param>
        /// <param name="pubChemID">The pub chem identifier.</param>
        /// <param name="mzCloudId">The mz cloud identifier.</param>
        /// <param name="peptideSequence">The peptide sequence.</param>
        /// <param name="tag">The tag.</param>
        /// <returns> integer value for compound identifier </returns>
        int GetCompoundIdForRemoveDuplicates(string compoundName, string formula, string inChiKey = "", string compoundClass = "", string smilesDescription = "", string structure = "",
            string casId = "", string chemSpiderId = "", string hmdbId = "", string KeggId = "", string pubChemID = "", int mzCloudId = 0, string peptideSequence = "", string tag = "");

        /// <summary>
        /// Gets a HMA records by their primary key value range (inclusive).
        /// </summary>
        /// <param name="searchKey">The key to use for search index.</param>
        /// <param name="keyStart">The start of the key range requested.</param>
        /// <param name="keyEnd">The last key in the range requested.</param>
        /// <returns>Status of the query operation.</returns>
        int QueryDatabaseWithPrimaryKeyRange(SearchKey searchKey, UInt64 keyStart, UInt64 keyEnd);

        /// <summary>
        /// Update or add new record.
        /// </summary>
        /// <param name="writeOp">The write op.</param>
        /// <param name="record">The record.</param>
        /// <param name="searchItem">The search item.</param>
        /// <returns>status of operation</returns>
        bool UpdateOrAddNewRecord(WriteOperation writeOp, HmaDatabaseRecord record, string searchItem);

        /// <summary>
        /// Updates the record.
        /// </summary>
        /// <param name="writeOp">The write op.</param>
        /// <param name="record">The record.</param>
        /// <param name="searchItem">The search item.</param>
        /// <returns>Status of operation</returns>
        bool UpdateRecord(WriteOperation writeOp, HmaDatabaseRecord record, string searchItem);

        /// <summary>
        /// Update or add new record.
        /// </summary>
        /// <param name="writeOp">The write op.</param>
        /// <param name="record">The record.</param>
        /// <param name="searchItem">The search item.</param>
        /// <returns>Status of operation</returns>
        bool UpdateOrAddNewRecord(WriteOperation writeOp, HmaDatabaseRecord record, double searchItem);

        /// <summary>
        /// Updates the record.
        /// </summary>
        /// <param name="writeOp">The write op.</param>
        /// <param name="record">The record.</param>
        /// <param name="dataKey">The data key.</param>
        /// <returns>Status of operation</returns>
        bool UpdateRecord(WriteOperation writeOp, HmaDatabaseRecord record, SearchKey dataKey);

        /// <summary>
        /// Updates existing compound records in the named library file.
        /// </summary>
        bool UpdateDatabaseRecord(string filename, List<HmaDatabaseRecord> compounds);
        /// <summary>
        /// Updates the database record.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="compounds">The compounds.</param>
        /// <param name="spectra">The spectra.</param>
        /// <returns>Status of operation</returns>
        bool UpdateDatabaseRecord(string filename, List<HmaDatabaseRecord> compounds, List<HmaSpectrumData> spectra);

        /// <summary>
        /// Updates the record.
        /// </summary>
        /// <param name="writeOp">The write op.</param>
        /// <param name="record">The record.</param>
        /// <param name="searchItem">The search item.</param>
        /// <returns>Status of operation</returns>
        bool UpdateRecord(WriteOperation writeOp, HmaDatabaseRecord record, double searchItem);

        /// <summary>
        /// Updates the chemical structure.
        /// </summary>
        /// <param name="structure">The structure.</param>
        /// <param name="compoundId">The compound identifier.</param>
        /// <returns>Status of operation</returns>
        bool UpdateChemicalStructure(String structure, double compoundId);

        /// <summary>
        /// Marks the record for deletion.
        /// </summary>
        /// <param name="deleteOp">The delete op.</param>
        /// <param name="searchItem">The search item.</param>
        /// <returns>Status of operation</returns>
        bool MarkRecordForDeletion(DeleteOperation deleteOp, string searchItem);

        /// <summary>
        /// Marks the record for deletion.
        /// </summary>
        /// <param name="deleteOp">The delete op.</param>
        /// <param name="searchItem">The search item.</param>
        /// <returns>Status of operation</returns>
        bool MarkRecordForDeletion(DeleteOperation deleteOp, double searchItem);

        /// <summary>
        /// Marks the record for deletion.
        /// </summary>
        /// <param name="hmaDatabaseRecords">The HMA database records.</param>
        /// <returns>Status of operation</returns>
        bool MarkRecordForDeletion(IList<HmaDatabaseRecord> hmaDatabaseRecords);

        /// <summary>
        /// Spectrums for deletion.
        /// </summary>
        /// <param name="hmaDatabaseRecords">The HMA database records.</param>
        /// <returns>Status of operation</returns>
        bool SpectrumForDeletion(HmaDatabaseRecord hmaDatabaseRecords);

        /// <summary>
        /// Spectrums the list for deletion.
        /// </summary>
        /// <param name="listToDelete">The list to delete.</param>
        /// <returns>Status of operation</returns>
        bool SpectrumListForDeletion(int[] listToDelete);

        /// <summary>
        /// Connects the and write to database in LOCK mode.
        /// </summary>
        /// <param name="isSaveAsNewLibrary">if set to <c>true</c> [is save as new library].</param>
        /// <returns>success status for operation</returns>
        bool ConnectAndWriteToDatabase(bool isSaveAsNewLibrary);

        /// <summary>
        /// Connects the and write to database with duplicate records.
        /// </summary>
        /// <param name="isSaveAsNewLibrary">if set to <c>true</c> [is save as new library].</param>
        /// <returns>status of operation</returns>
        bool ConnectAndWriteToDatabaseWithDuplicateRecords(bool isSaveAsNewLibrary);

        /// <summary>
        /// Parses the string to database record.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <returns>converted HMA database record</returns>
        HmaDatabaseRecord ParseStringToDatabaseRecord(string record);

        /// <summary>
        /// Writes the record.
        /// </summary>
        /// <param name="textRecord">The text record.</param>
        /// <returns>status of operation</returns>
        bool WriteRecord(string textRecord);

        /// <summary>
        /// Sets the scratch record.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <returns>None</returns>
        void SetScratchRecord(HmaDatabaseRecord record);

        /// <summary>
        /// Sets the tolerance.
        /// </summary>
        /// <param name="massToleranceValue">The mass tolerance value.</param>
        /// <param name="massToleranceMode">The mass tolerance mode.</param>
        /// <returns>None</returns>
        void SetTolerance(double massToleranceValue, BrimerelValvovia.CommonCore.Data.Business.ToleranceMode massToleranceMode);

        /// <summary>
        /// Search for item with entire key.
        /// </summary>
        /// <param name="searchKey">The search key.</param>
        /// <param name="searchItem">The search item.</param>
        /// <param name="triggerResultSetEvent">if set to <c>true</c> if we want search  to trigger result Event.</param>
        /// <param name="direction">The search direction.</param>
        /// <param name="peaksToUse">The peaks to use.</param>
        /// <returns>status of operation</returns>
        bool DoSearchWithSearchKey(SearchKey searchKey, string searchItem, bool triggerResultSetEvent, SearchDirection direction, int peaksToUse);


        /// <summary>
        /// Search for item with entire key.
        /// </summary>
        /// <param name="searchKey">The search key.</param>
        /// <param name="searchItem">The search item.</param>
        /// <param name="massPeaks">The masses peaks to use during search</param>
        /// <param name="triggerResultSetEvent">if set to <c>true</c> if we want search  to trigger result Event.</param>
        /// <param name="direction">The search direction.</param>
        /// <param name="peaksToUse">The peaks to use.</param>
        /// <returns>status of operation</returns>
        bool DoSearchWithSearchKey(SearchKey searchKey, string searchItem, double[] massPeaks, bool triggerResultSetEvent, SearchDirection direction, int peaksToUse);

        /// <summary>
        /// Tool only method. Should not be subclassed.  This will write an individual
        /// HmaDatabaseRecord out to a database file. This allows us to generate small database
        /// files from a large generic composite library.
        /// </summary>
        /// <param name="fileName">Name of the file to write to.</param>
        /// <param name="selectedRecords">The HmaDatabaseRecords to write to the file.</param>
        void WriteToDataBase(string fileName, List<HmaDatabaseRecord> selectedRecords);

        /// <summary>
        /// Does filter.
        /// </summary>
        /// <param name="searchKey">The search key.</param>
        /// <param name="searchItem">The search item.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>status of operation</returns>
        bool DoFilterWithSearchKey(SearchKey searchKey, string searchItem, string fileName);

        /// <summary>
        /// Search using varous search filters.
        /// </summary>
        /// <param name="filters">The filters.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>status of operation</returns>
        bool DoFilterWithFilters(SearchCore.Filters filters, string fileName);

        #region Search overloads
        /// <summary>
        /// Searches by key using the peaks of the given record, with a ppm tolerance.
        /// </summary>
        bool DoSearchWithSearchKey(SearchKey key, string searchItem, HmaDatabaseRecord record, double ppm, bool triggerResultSetEvent, SearchDirection direction, int peaksToUse);
        /// <summary>
        /// Searches using the given mass peaks.
        /// </summary>
        bool DoSearchWithSearchKey(string searchItem, double[] massPeaks, bool triggerResultSetEvent, SearchDirection direction, int peaksToUse);
        /// <summary>
        /// Searches by key with a string item, without direction or peak count arguments.
        /// </summary>
        bool DoSearchWithSearchKey(SearchKey searchKey, string searchItem, bool triggerResultSetEvent);
        /// <summary>
        /// Searches by key with a numeric item such as a mass or retention time.
        /// </summary>
        bool DoSearchWithSearchKey(SearchKey searchKey, double numericItem, bool triggerResultSetEvent, SearchDirection direction, int peaksToUse);
        /// <summary>
        /// Searches by key with a numeric item, without direction or peak count arguments.
        /// </summary>
        bool DoSearchWithSearchKey(SearchKey searchKey, double numericItem, bool triggerResultSetEvent);
        #endregion

        #region Legacy search overloads
        /// <summary>
        /// Search for item with entire key.
        /// </summary>
        /// <param name="searchItem">The search item.</param>
        /// <param name="massPeaks">The mass peaks.</param>
        /// <param name="ppm">The ppm.</param>
        /// <param name="triggerResultSetEvent">if set to <c>true</c> if we want search  to trigger result Event.</param>
        /// <param name="direction">The direction.</param>
        /// <param name="peaksToUse">The peaks to use.</param>
        /// <returns>status of operation</returns>
        [Obsolete]
        bool DoSearchWithSearchKey(string searchItem, double[] massPeaks, double ppm, bool triggerResultSetEvent, SearchDirection direction, int peaksToUse);

        /// <summary>
        /// Search for item with entire key.
        /// </summary>
        /// <param name="searchItem">The search item.</param>
        /// <param name="record">HMA record to get list of mass peaks from it.</param>
        /// <param name="ppm">The ppm.</param>
        /// <param name="triggerResultSetEvent">if set to <c>true</c> [trigger result set event].</param>
        /// <param name="direction">The direction.</param>
        /// <param name="peaksToUse">The peaks to use.</param>
        /// <returns>status of operation</returns>
        [Obsolete]
        bool DoSearchWithSearchKey(string searchItem, HmaDatabaseRecord record, double ppm, bool triggerResultSetEvent, SearchDirection direction, int peaksToUse);

        /// <summary>
        /// Search for item with entire key.
        /// </summary>
        /// <param name="searchItem">The search item.</param>
        /// <param name="record">HMA record to get list of mass peaks from it.</param>
        /// <param name="triggerResultSetEvent">if set to <c>true</c> [trigger result set event].</param>
        /// <param name="direction">The direction.</param>
        /// <param name="peaksToUse">The peaks to use.</param>
        /// <returns>status of operation</returns>
        bool DoSearchWithSearchKey(string searchItem, HmaDatabaseRecord record, bool triggerResultSetEvent, SearchDirection direction, int peaksToUse);

        #endregion

        /// <summary>
        /// Gets all results.
        /// </summary>
        /// <returns>all result</returns>
        List<HmaDatabaseRecord> GetAllResults();

        /// <summary>
        /// Sets all results.
        /// </summary>
        /// <param name="results">The results.</param>
        /// <returns>None</returns>
        void SetAllResults(List<HmaDatabaseRecord> results);

        /// <summary>
        /// Gets the single result.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>single result for selected index </returns>
        HmaDatabaseRecord GetSingleResult(int index);

        /// <summary>
        /// Gets the compound for compound identifier.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>Compound name</returns>
        HmaDatabaseRecord GetCompoundForCompoundId(int index);

        /// <summary>
        /// Gets the number of records in results.
        /// </summary>
        /// <returns>number of results</returns>
        int GetNumberOfRecordsInResults();

        /// <summary>
        /// Clears the results.
        /// </summary>
        /// <returns>None</returns>
        void ClearResults();

        /// <summary>
        /// Clears the maintenance record results that AddMaintenanceRecordToResults collects.
        /// </summary>
        void ClearMaintenanceResults();

        /// <summary>
        /// Adds the record to results.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <returns>None</returns>
        void AddRecordToResults(HmaDatabaseRecord record);

        /// <summary>
        /// Adds the maintenance record to results.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <returns>None </returns>
        void AddMaintenanceRecordToResults(HmaDataBaseMaintenanceRecord record);

        /// <summary>
        /// Gets the search parameters.
        /// </summary>
        /// <returns>result for search parameters</returns>
        HmaSearchParameters GetSearchParameters();

        /// <summary>
        /// Sets the search parameters.
        /// </summary>
        /// <param name="parameteres">The parameteres.</param>
        /// <returns>None</returns>
        void SetSearchParameters(HmaSearchParameters parameteres);

        /// <summary>
        /// Appends the databases.
        /// </summary>
        /// <param name="destinationDatabase">The destination database.</param>
        /// <returns>status of operation</returns>
        bool AppendDatabases(String destinationDatabase);

        /// <summary>
        /// Appends the databases with duplicates.
        /// </summary>
        /// <param name="destinationDatabase">The destination database.</param>
        /// <returns>status of operation</returns>
        bool AppendDatabasesWithDuplicates(String destinationDatabase);

        /// <summary>
        /// Converts the entry.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <returns>status of converstion</returns>
        bool ConvertEntry(HmaDatabaseRecord record);

        /// <summary>
        /// Removes the old tables.
        /// </summary>
        /// <returns>status of operation</returns>
        bool RemoveOldTables();

        /// <summary>
        /// Adds the header table.
        /// </summary>
        /// <returns>status of operation</returns>
        bool AddHeaderTable();

        /// <summary>
        /// Gets the database version.
        /// </summary>
        /// <returns>version of database</returns>
        int GetDatabaseVersion();

        /// <summary>
        /// Gets a value indicating whether [database read only].
        /// </summary>
        /// <returns>whether database is read only</returns>
        bool GetDatabaseReadOnly();

        /// <summary>
        /// Sets the database read only.
        /// </summary>
        /// <param name="value">if set to <c>true</c> [value].</param>
        /// <returns>None</returns>
        void SetDatabaseReadOnly(bool value);

        /// <summary>
        /// Gets the user access.
        /// </summary>
        /// <returns>user access</returns>
        string GetUserAccess();

        /// <summary>
        /// Gets a value indicating whether this instance is readonly.
        /// </summary>
        /// <returns>whether database is partial editable</returns>
        bool GetIsPartialEditable();

        /// <summary>
        /// Sets the user access.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="isReadonly">if set to <c>true</c> [is readonly].</param>
        /// <param name="isPartialEditable">if set to <c>true</c> [is partial editable].</param>
        /// <returns>None</returns>
        void SetUserAccess(string value, bool isReadonly, bool isPartialEditable);

    }

    /// <summary>
    /// Delete operation enum to be used during marking records to delete.
    /// </summary>
    public enum DeleteOperation
    {
        /// <summary>
        /// The delete key operation
        /// </summary>
        DeleteKey,

        /// <summary>
        /// The delete compound operation
        /// </summary>
        DeleteCompound,

        /// <summary>
        /// The delete formula operation
        /// </summary>
        DeleteFormula,

        /// <summary>
        /// The delete scan filter operation
        /// </summary>
        DeleteScanFilter,

        /// <summary>
        /// The delete peptide sequence operation
        /// </summary>
        DeletePeptideSequence,

        /// <summary>
        /// The delete cas identifier operation
        /// </summary>
        DeleteCasId,

        /// <summary>
        /// The delete tag operation
        /// </summary>
        DeleteTag,

        /// <summary>
        /// The delete precursor mass operation
        /// </summary>
        DeletePrecursorMass,

        /// <summary>
        /// The delete SQL expression operation
        /// </summary>
        DeleteSqlExpression,

        /// <summary>
        /// The delete neutral mass operation
        /// </summary>
        DeleteNeutralMass,

        /// <summary>
        /// The delete Rt operation
        /// </summary>
        DeleteRt,
        ByID
    }
}

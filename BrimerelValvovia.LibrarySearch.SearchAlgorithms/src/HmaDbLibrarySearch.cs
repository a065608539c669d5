using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.LibrarySearch.SearchCore;

namespace BrimerelValvovia.LibrarySearch.SearchAlgorithms
{
    /// <summary>
    /// Spectral library store on a SQLite file (version 5 layout): CompoundTable (alias c) holds the
    /// compounds, SpectrumTable (alias s) their spectra with the peak arrays as blobs of
    /// little-endian doubles, HeaderTable one row with version, access and dates, MaintenanceTable
    /// the maintenance history. Only CompoundId appears in both c and s, so WHERE fragments
    /// built by the callers may name columns unqualified.
    /// </summary>
    public class HmaDbLibrarySearch : HmaDbCommonBase, IHmaDbSearchInterface
    {
        private const int CurrentVersion = 5;

        private const string Join = " FROM CompoundTable c LEFT JOIN SpectrumTable s ON c.CompoundId = s.CompoundId ";

        private static readonly string[] CompoundColumns = { "Name", "Formula", "Synonyms", "Tag", "Sequence", "CASId", "ChemSpiderId", "HMDBId", "KEGGId", "PubChemId", "Structure", "mzCloudId", "CompoundClass", "SmilesDescription", "InChiKey" };

        private static readonly string[] SpectrumColumns = { "mzCloudURL", "ScanFilter", "RetentionTime", "ScanNumber", "PrecursorMass", "NeutralMass", "CollisionEnergy", "Polarity", "FragmentationMode", "IonizationMode",
            "MassAnalyzer", "InstrumentName", "InstrumentOperator", "RawFileURL", "Version", "CreationDate", "Curator", "CurationType", "PrecursorIonType", "Accession" };

        private static readonly string[] BlobColumns = { "blobMass", "blobIntensity", "blobAccuracy", "blobResolution", "blobNoises", "blobFlags", "blobTopPeak" };

        private const string Schema =
            "CREATE TABLE IF NOT EXISTS CompoundTable (CompoundId INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT, Formula TEXT, Synonyms TEXT, Tag TEXT, Sequence TEXT, CASId TEXT, ChemSpiderId TEXT, HMDBId TEXT, KEGGId TEXT, PubChemId TEXT, Structure TEXT, mzCloudId INTEGER, CompoundClass TEXT, SmilesDescription TEXT, InChiKey TEXT);" +
            "CREATE TABLE IF NOT EXISTS SpectrumTable (SpectrumId INTEGER PRIMARY KEY AUTOINCREMENT, CompoundId INTEGER REFERENCES CompoundTable(CompoundId), mzCloudURL TEXT, ScanFilter TEXT, RetentionTime REAL, ScanNumber INTEGER, PrecursorMass REAL, NeutralMass REAL, CollisionEnergy TEXT, Polarity TEXT, FragmentationMode TEXT, IonizationMode TEXT, MassAnalyzer TEXT, InstrumentName TEXT, InstrumentOperator TEXT, RawFileURL TEXT, Version INTEGER, CreationDate TEXT, Curator TEXT, CurationType TEXT, PrecursorIonType TEXT, Accession TEXT, " +
            "blobMass BLOB, blobIntensity BLOB, blobAccuracy BLOB, blobResolution BLOB, blobNoises BLOB, blobFlags BLOB, blobTopPeak BLOB);" +
            "CREATE INDEX IF NOT EXISTS SpectrumCompoundIndex ON SpectrumTable (CompoundId);" +
            "CREATE TABLE IF NOT EXISTS HeaderTable (version INTEGER, CreationDate TEXT, LastModifiedDate TEXT, ReadOnly INTEGER, UserAccess TEXT, PartialEdits INTEGER);" +
            "CREATE TABLE IF NOT EXISTS MaintenanceTable (MaintenanceId INTEGER PRIMARY KEY AUTOINCREMENT, CreationDate TEXT, Description TEXT, NumberOfCompoundsModified INTEGER);";

        private string _databasePath = string.Empty;
        private string _lastError = string.Empty;
        private List<HmaDatabaseRecord> _results = new List<HmaDatabaseRecord>();
        private readonly List<HmaDataBaseMaintenanceRecord> _maintenanceResults = new List<HmaDataBaseMaintenanceRecord>();
        private HmaSearchParameters _searchParameters = new HmaSearchParameters();
        private HmaDatabaseRecord _scratchRecord;
        private bool _isWriteCompleted = true;
        private double _toleranceValue;
        private ToleranceMode _toleranceMode = ToleranceMode.Ppm;
        private int _identicalCompoundsCount;

        public event HmaOkToWriteNextRecordEventHandler AvailableToWriteRecord;
        public event HmaResultSetEventHandler ResultSetAvailable;
        public event HmaNextRecordEventHandler HramRecordAvailable;

        public int Version => GetDatabaseVersion();

        #region Connection and commands

        /// <summary>
        /// Opens the file, creating it with the version 5 tables and header row when they are missing.
        /// </summary>
        private static SQLiteConnection Open(string fileName)
        {
            var connection = new SQLiteConnection("Data Source=" + fileName);
            connection.Open();
            using (var command = new SQLiteCommand(Schema, connection))
            {
                command.ExecuteNonQuery();
            }

            var now = DateTime.Now.ToString("yyyy MM dd HH:mm:ss");
            Execute(connection, "INSERT INTO HeaderTable (version, CreationDate, LastModifiedDate, ReadOnly, UserAccess, PartialEdits) SELECT @p0, @p1, @p1, 0, '', 0 WHERE NOT EXISTS (SELECT 1 FROM HeaderTable)", CurrentVersion, now);
            return connection;
        }

        private static SQLiteCommand Command(SQLiteConnection connection, string sql, IList<object> values)
        {
            var command = new SQLiteCommand(sql, connection);
            for (var i = 0; i < values.Count; i++)
            {
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            }

            return command;
        }

        private static int Execute(SQLiteConnection connection, string sql, params object[] values)
        {
            using (var command = Command(connection, sql, values))
            {
                return command.ExecuteNonQuery();
            }
        }

        private static object Scalar(string fileName, string sql, params object[] values)
        {
            using (var connection = Open(fileName))
            using (var command = Command(connection, sql, values))
            {
                var value = command.ExecuteScalar();
                return value == DBNull.Value ? null : value;
            }
        }

        private static ObservableCollection<string> Distinct(string fileName, string sql)
        {
            var list = new ObservableCollection<string>();
            using (var connection = Open(fileName))
            using (var command = new SQLiteCommand(sql, connection))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    list.Add(reader.IsDBNull(0) ? string.Empty : reader.GetValue(0).ToString());
                }
            }

            return list;
        }

        /// <summary>
        /// Adds a parameter for the value and returns its name.
        /// </summary>
        private static string Param(List<object> values, object value)
        {
            values.Add(value);
            return "@p" + (values.Count - 1);
        }

        private static string In(string column, IEnumerable items, List<object> values)
        {
            var names = items.Cast<object>().Select(x => Param(values, x ?? string.Empty)).ToList();
            return names.Count == 0 ? null : column + " IN (" + string.Join(", ", names) + ")";
        }

        private static string And(IEnumerable<string> conditions)
        {
            var list = conditions.Where(x => !string.IsNullOrEmpty(x)).ToList();
            return list.Count == 0 ? "1 = 1" : "(" + string.Join(") AND (", list) + ")";
        }

        #endregion

        #region Blobs and row mapping

        private static byte[] ToBlob(double[] values)
        {
            var bytes = new byte[(values?.Length ?? 0) * sizeof(double)];
            if (values != null)
            {
                Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
            }

            return bytes;
        }

        private static double[] FromBlob(object value)
        {
            var bytes = value as byte[] ?? new byte[0];
            var values = new double[bytes.Length / sizeof(double)];
            Buffer.BlockCopy(bytes, 0, values, 0, values.Length * sizeof(double));
            return values;
        }

        private static object[] CompoundValues(HmaDatabaseRecord r)
        {
            return new object[] { r.Compound, r.Formula, r.Synonyms, r.Tag, r.PeptideSequence, r.CasId, r.ChemSpiderId, r.HMDBId, r.KEGGId, r.PubChemId, r.Structure, r.mzCloudId, r.CompoundClass, r.SmilesDescription, r.InChiKey };
        }

        private static object[] SpectrumValues(HmaSpectrumData s)
        {
            return new object[] { s.mzCloudspectrumURL, s.ScanFilter, s.RT, s.Scannumber, s.Precusormass, s.Neutralmass, s.CollisionEnergy, s.Polarity, s.FragmentationMode, s.IonizationMode,
                s.MassAnalyzer, s.InstrumentName, s.InstrumentOperator, s.RawFileURL, s.Version, s.Date, s.Curator, s.CurationType, s.PrecursorIonType, s.Accession };
        }

        private static object[] BlobValues(HmaSpectrumData s)
        {
            return new object[] { ToBlob(s.blobMass), ToBlob(s.blobIntensity), ToBlob(s.blobAccuracy), ToBlob(s.blobResolution), ToBlob(s.blobNoises), s.blobFlags ?? new byte[0], ToBlob(s.blobTopPeak) };
        }

        private static string Text(SQLiteDataReader reader, string column)
        {
            var value = reader[column];
            return value == DBNull.Value ? string.Empty : value.ToString();
        }

        private static double Number(SQLiteDataReader reader, string column)
        {
            var value = reader[column];
            return value == DBNull.Value ? 0 : Convert.ToDouble(value);
        }

        private static HmaDatabaseRecord ReadCompound(SQLiteDataReader reader)
        {
            return new HmaDatabaseRecord
            {
                CompoundId = (int)Number(reader, "CompoundId"),
                DbKey = (ulong)Number(reader, "CompoundId"),
                Compound = Text(reader, "Name"),
                Formula = Text(reader, "Formula"),
                Synonyms = Text(reader, "Synonyms"),
                Tag = Text(reader, "Tag"),
                PeptideSequence = Text(reader, "Sequence"),
                CasId = Text(reader, "CASId"),
                ChemSpiderId = Text(reader, "ChemSpiderId"),
                HMDBId = Text(reader, "HMDBId"),
                KEGGId = Text(reader, "KEGGId"),
                PubChemId = Text(reader, "PubChemId"),
                Structure = Text(reader, "Structure"),
                mzCloudId = (int)Number(reader, "mzCloudId"),
                CompoundClass = Text(reader, "CompoundClass"),
                SmilesDescription = Text(reader, "SmilesDescription"),
                InChiKey = Text(reader, "InChiKey")
            };
        }

        private static HmaSpectrumData ReadSpectrum(SQLiteDataReader reader, bool readPeaks)
        {
            var spectrum = new HmaSpectrumData(string.Empty)
            {
                SpectrumID = (int)Number(reader, "SpectrumId"),
                CompoundID = (int)Number(reader, "CompoundId"),
                mzCloudspectrumURL = Text(reader, "mzCloudURL"),
                ScanFilter = Text(reader, "ScanFilter"),
                RT = Number(reader, "RetentionTime"),
                Scannumber = (int)Number(reader, "ScanNumber"),
                Precusormass = Number(reader, "PrecursorMass"),
                Neutralmass = Number(reader, "NeutralMass"),
                CollisionEnergy = Text(reader, "CollisionEnergy"),
                Polarity = Text(reader, "Polarity"),
                FragmentationMode = Text(reader, "FragmentationMode"),
                IonizationMode = Text(reader, "IonizationMode"),
                MassAnalyzer = Text(reader, "MassAnalyzer"),
                InstrumentName = Text(reader, "InstrumentName"),
                InstrumentOperator = Text(reader, "InstrumentOperator"),
                RawFileURL = Text(reader, "RawFileURL"),
                Version = (int)Number(reader, "Version"),
                Date = Text(reader, "CreationDate"),
                Curator = Text(reader, "Curator"),
                CurationType = Text(reader, "CurationType"),
                PrecursorIonType = Text(reader, "PrecursorIonType"),
                Accession = Text(reader, "Accession")
            };
            if (readPeaks)
            {
                spectrum.blobMass = FromBlob(reader["blobMass"]);
                spectrum.blobIntensity = FromBlob(reader["blobIntensity"]);
                spectrum.blobAccuracy = FromBlob(reader["blobAccuracy"]);
                spectrum.blobResolution = FromBlob(reader["blobResolution"]);
                spectrum.blobNoises = FromBlob(reader["blobNoises"]);
                spectrum.blobFlags = reader["blobFlags"] as byte[] ?? new byte[0];
                spectrum.blobTopPeak = FromBlob(reader["blobTopPeak"]);
                spectrum.MaxIntensity = spectrum.blobIntensity.Length > 0 ? spectrum.blobIntensity.Max() : 0;
            }

            return spectrum;
        }

        /// <summary>
        /// Loads the compounds that have a row matching the condition, each with its matching spectra,
        /// in CompoundId order and paged over compounds. With perSpectrum every spectrum becomes a
        /// record of its own. DbKey is the CompoundId either way, as updates by DbKey expect.
        /// </summary>
        private static List<HmaDatabaseRecord> Load(string fileName, string condition, List<object> values, int limit, int offset, bool readPeaks, bool perSpectrum = false)
        {
            var records = new List<HmaDatabaseRecord>();
            var page = " LIMIT " + Param(values, limit > 0 ? limit : -1) + " OFFSET " + Param(values, offset > 0 ? offset : 0);
            var sql = perSpectrum
                ? "SELECT c.*, s.*" + Join + "WHERE s.SpectrumId IS NOT NULL AND (" + condition + ") ORDER BY s.SpectrumId" + page
                : "SELECT c.*, s.*" + Join + "WHERE c.CompoundId IN (SELECT c.CompoundId" + Join + "WHERE " + condition + " GROUP BY c.CompoundId ORDER BY c.CompoundId" + page + ") AND (" + condition + ") ORDER BY c.CompoundId, s.SpectrumId";
            using (var connection = Open(fileName))
            using (var command = Command(connection, sql, values))
            using (var reader = command.ExecuteReader())
            {
                HmaDatabaseRecord record = null;
                while (reader.Read())
                {
                    var hasSpectrum = reader["SpectrumId"] != DBNull.Value;
                    if (perSpectrum || record == null || record.CompoundId != (int)Number(reader, "CompoundId"))
                    {
                        record = ReadCompound(reader);
                        records.Add(record);
                    }

                    if (hasSpectrum)
                    {
                        record.SpectrumData.Add(ReadSpectrum(reader, readPeaks));
                    }
                }
            }

            return records;
        }

        #endregion

        #region Writing

        /// <summary>
        /// Inserts the record's spectra under compoundId, or under a new compound when compoundId is
        /// 0 or less. Returns the SpectrumId of the first spectrum written (0 if none).
        /// </summary>
        private static int Insert(SQLiteConnection connection, HmaDatabaseRecord record, int compoundId)
        {
            if (compoundId <= 0)
            {
                Execute(connection, "INSERT INTO CompoundTable (" + string.Join(", ", CompoundColumns) + ") VALUES (" + string.Join(", ", CompoundColumns.Select((x, i) => "@p" + i)) + ")", CompoundValues(record));
                compoundId = (int)connection.LastInsertRowId;
            }

            var firstSpectrumId = 0;
            var columns = SpectrumColumns.Concat(BlobColumns).Concat(new[] { "CompoundId" }).ToArray();
            foreach (var spectrum in record.SpectrumData)
            {
                var values = SpectrumValues(spectrum).Concat(BlobValues(spectrum)).Concat(new object[] { compoundId }).ToArray();
                Execute(connection, "INSERT INTO SpectrumTable (" + string.Join(", ", columns) + ") VALUES (" + string.Join(", ", columns.Select((x, i) => "@p" + i)) + ")", values);
                if (firstSpectrumId == 0)
                {
                    firstSpectrumId = (int)connection.LastInsertRowId;
                }
            }

            return firstSpectrumId;
        }

        /// <summary>
        /// Writes the compound fields over the row with compoundId. Returns the number of rows changed.
        /// </summary>
        private static int UpdateCompound(SQLiteConnection connection, HmaDatabaseRecord record, int compoundId)
        {
            var values = CompoundValues(record).Concat(new object[] { compoundId }).ToArray();
            return Execute(connection, "UPDATE CompoundTable SET " + string.Join(", ", CompoundColumns.Select((x, i) => x + " = @p" + i)) + " WHERE CompoundId = @p" + CompoundColumns.Length, values);
        }

        /// <summary>
        /// Writes the spectrum fields over the row with its SpectrumId. The peak arrays are written
        /// only when the spectrum holds peaks, so a spectrum read without peaks keeps the stored ones.
        /// </summary>
        private static int UpdateSpectrum(SQLiteConnection connection, HmaSpectrumData spectrum)
        {
            var withPeaks = spectrum.blobMass != null && spectrum.blobMass.Length > 0;
            var columns = withPeaks ? SpectrumColumns.Concat(BlobColumns).ToArray() : SpectrumColumns;
            var values = (withPeaks ? SpectrumValues(spectrum).Concat(BlobValues(spectrum)) : SpectrumValues(spectrum)).Concat(new object[] { spectrum.SpectrumID }).ToArray();
            return Execute(connection, "UPDATE SpectrumTable SET " + string.Join(", ", columns.Select((x, i) => x + " = @p" + i)) + " WHERE SpectrumId = @p" + columns.Length, values);
        }

        /// <summary>
        /// Writes the records and spectra in one transaction. False on an error; with changeRequired,
        /// also when no row was updated (so UpdateOrAddNewRecord adds the record instead).
        /// </summary>
        private bool Update(string fileName, IEnumerable<HmaDatabaseRecord> records, IEnumerable<HmaSpectrumData> spectra, int compoundId = 0, bool changeRequired = true)
        {
            try
            {
                var changed = 0;
                using (var connection = Open(fileName))
                using (var transaction = connection.BeginTransaction())
                {
                    foreach (var record in records ?? new HmaDatabaseRecord[0])
                    {
                        changed += UpdateCompound(connection, record, compoundId > 0 ? compoundId : record.CompoundId);
                        foreach (var spectrum in record.SpectrumData.Where(x => x.SpectrumID > 0))
                        {
                            changed += UpdateSpectrum(connection, spectrum);
                        }
                    }

                    foreach (var spectrum in spectra ?? new HmaSpectrumData[0])
                    {
                        changed += UpdateSpectrum(connection, spectrum);
                    }

                    Execute(connection, "UPDATE HeaderTable SET LastModifiedDate = @p0", DateTime.Now.ToString("yyyy MM dd HH:mm:ss"));
                    transaction.Commit();
                }

                return changed > 0 || !changeRequired;
            }
            catch (Exception e)
            {
                _lastError = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Deletes the spectra matching the condition over the joined tables, then every compound
        /// that this left without spectra.
        /// </summary>
        private bool Delete(string condition, List<object> values, bool withCompounds = false)
        {
            try
            {
                using (var connection = Open(_databasePath))
                using (var transaction = connection.BeginTransaction())
                {
                    var compoundIds = new List<long>();
                    using (var command = Command(connection, "SELECT DISTINCT c.CompoundId" + Join + "WHERE " + condition, values))
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            compoundIds.Add(reader.GetInt64(0));
                        }
                    }

                    Execute(connection, "DELETE FROM SpectrumTable WHERE SpectrumId IN (SELECT s.SpectrumId" + Join + "WHERE " + condition + ")", values.ToArray());
                    foreach (var id in compoundIds)
                    {
                        Execute(connection, "DELETE FROM CompoundTable WHERE CompoundId = @p0" + (withCompounds ? string.Empty : " AND NOT EXISTS (SELECT 1 FROM SpectrumTable WHERE CompoundId = @p0)"), id);
                    }

                    transaction.Commit();
                    return compoundIds.Count > 0;
                }
            }
            catch (Exception e)
            {
                _lastError = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Id of a compound with the same name, formula, InChIKey, class, SMILES and structure, or -1.
        /// </summary>
        private static int FindIdentical(SQLiteConnection connection, HmaDatabaseRecord record)
        {
            using (var command = Command(connection, "SELECT CompoundId FROM CompoundTable WHERE Name = @p0 AND Formula = @p1 AND InChiKey = @p2 AND CompoundClass = @p3 AND SmilesDescription = @p4 AND Structure = @p5 LIMIT 1",
                new object[] { record.Compound ?? string.Empty, record.Formula ?? string.Empty, record.InChiKey ?? string.Empty, record.CompoundClass ?? string.Empty, record.SmilesDescription ?? string.Empty, record.Structure ?? string.Empty }))
            {
                var id = command.ExecuteScalar();
                return id == null || id == DBNull.Value ? -1 : Convert.ToInt32(id);
            }
        }

        private bool Write(string fileName, IEnumerable<HmaDatabaseRecord> records, bool attachToIdentical)
        {
            try
            {
                using (var connection = Open(fileName))
                using (var transaction = connection.BeginTransaction())
                {
                    foreach (var record in records)
                    {
                        var compoundId = attachToIdentical ? FindIdentical(connection, record) : -1;
                        if (compoundId > 0)
                        {
                            _identicalCompoundsCount++;
                        }

                        Insert(connection, record, compoundId);
                    }

                    transaction.Commit();
                }

                return true;
            }
            catch (Exception e)
            {
                _lastError = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Asks AvailableToWriteRecord for records until the handler marks the write completed or
        /// gives no record, and writes them all in one transaction.
        /// </summary>
        private IEnumerable<HmaDatabaseRecord> RecordsToWrite()
        {
            var args = new AvailableToWriteRecordEventArgs();
            while (!_isWriteCompleted && AvailableToWriteRecord != null)
            {
                _scratchRecord = null;
                AvailableToWriteRecord(this, args);
                if (_scratchRecord == null)
                {
                    break;
                }

                yield return _scratchRecord;
            }

            _isWriteCompleted = true;
        }

        #endregion

        #region Conditions

        /// <summary>
        /// Half width of the search window around value for the tolerance set by SetTolerance.
        /// </summary>
        private double Tolerance(double value)
        {
            if (_toleranceMode == ToleranceMode.Ppm)
            {
                return value * _toleranceValue * 1e-6;
            }

            return _toleranceMode == ToleranceMode.Mmu ? _toleranceValue * 1e-3 : _toleranceValue;
        }

        /// <summary>
        /// The WHERE condition for a keyed search, with its values added as parameters.
        /// </summary>
        private string KeyCondition(HmaSearchParameters p, List<object> values)
        {
            var text = p.SearchString ?? string.Empty;
            string column = null;
            var partial = false;
            var numeric = false;
            switch (p.SearchKey)
            {
                case SearchKey.PrimaryKeyRange:
                case SearchKey.PrimaryKey:
                case SearchKey.SpectralDatabasePrimaryKey:
                case SearchKey.SequentialIndex:
                case SearchKey.SequentialRecord:
                case SearchKey.SequentialKey:
                    return "c.CompoundId BETWEEN " + Param(values, (long)p.PrimaryKeyStart) + " AND " + Param(values, (long)p.PrimaryKeyEnd);
                case SearchKey.CompoundId:
                    return "c.CompoundId = " + Param(values, (long)p.SearchValue);
                case SearchKey.mzCloudId:
                    return "c.mzCloudId = " + Param(values, (long)p.SearchValue);
                case SearchKey.SpectrumID:
                    return "s.SpectrumId = " + Param(values, (long)p.SearchValue);
                case SearchKey.ScanNumber:
                    return "s.ScanNumber = " + Param(values, (long)p.SearchValue);
                case SearchKey.PrecursorMass:
                case SearchKey.PrecursorMassZ:
                case SearchKey.PrecursorMz:
                case SearchKey.MassZ:
                    column = "s.PrecursorMass";
                    numeric = true;
                    break;
                case SearchKey.NeutralMass:
                    column = "s.NeutralMass";
                    numeric = true;
                    break;
                case SearchKey.Rt:
                case SearchKey.RetentionTime:
                    column = "s.RetentionTime";
                    numeric = true;
                    break;
                case SearchKey.PrecursorMassRange:
                    return "s.PrecursorMass BETWEEN " + Param(values, p.LowMass) + " AND " + Param(values, p.HighMass);
                case SearchKey.RtRange:
                    return "s.RetentionTime BETWEEN " + Param(values, p.MinValue) + " AND " + Param(values, p.MaxValue);
                case SearchKey.CustomExpression:
                case SearchKey.KeywordSearch:
                case SearchKey.SpectralMatch:
                    return string.IsNullOrWhiteSpace(text) ? null : text;
                case SearchKey.PartialCompoundName:
                    partial = true;
                    goto case SearchKey.Compound;
                case SearchKey.CompoundName:
                case SearchKey.Compound:
                    column = "c.Name";
                    break;
                case SearchKey.PartialFormulaName:
                    partial = true;
                    goto case SearchKey.Formula;
                case SearchKey.FormulaName:
                case SearchKey.Formula:
                    column = "c.Formula";
                    break;
                case SearchKey.PartialScanFilter:
                    partial = true;
                    goto case SearchKey.Filter;
                case SearchKey.ScanFilter:
                case SearchKey.Filter:
                    column = "s.ScanFilter";
                    break;
                case SearchKey.PartialPeptideSequence:
                    partial = true;
                    goto case SearchKey.PeptideSequence;
                case SearchKey.PeptideSequence:
                    column = "c.Sequence";
                    break;
                case SearchKey.PartialCasName:
                    partial = true;
                    goto case SearchKey.CasName;
                case SearchKey.CasName:
                    column = "c.CASId";
                    break;
                case SearchKey.PartialTagName:
                    partial = true;
                    goto case SearchKey.Tag;
                case SearchKey.Tag:
                    column = "c.Tag";
                    break;
                case SearchKey.CompoundClass:
                    column = "c.CompoundClass";
                    break;
                case SearchKey.CuratedSpectra:
                    column = "s.CurationType";
                    break;
                case SearchKey.FragmentationMode:
                    column = "s.FragmentationMode";
                    break;
                case SearchKey.CollisionEnergy:
                    column = "s.CollisionEnergy";
                    break;
                default:
                    return null;
            }

            if (numeric)
            {
                if (p.HighMass > p.LowMass)
                {
                    return column + " BETWEEN " + Param(values, p.LowMass) + " AND " + Param(values, p.HighMass);
                }

                var delta = Tolerance(p.SearchValue);
                return column + " BETWEEN " + Param(values, p.SearchValue - delta) + " AND " + Param(values, p.SearchValue + delta);
            }

            if (text.Length == 0)
            {
                return null;
            }

            return partial ? column + " LIKE " + Param(values, text + "%") : column + " = " + Param(values, text);
        }

        private static string SelectedCondition(object compoundClasses, object fragmentationModes, object curatedSpectra, List<object> values)
        {
            return And(new[]
            {
                compoundClasses is IEnumerable classes && !(compoundClasses is string) ? In("c.CompoundClass", classes, values) : null,
                fragmentationModes is IEnumerable modes && !(fragmentationModes is string) ? In("s.FragmentationMode", modes, values) : null,
                curatedSpectra is IEnumerable curated && !(curatedSpectra is string) ? In("s.CurationType", curated, values) : null
            });
        }

        private static string Ranges(string column, Dictionary<double, double> ranges, List<object> values)
        {
            if (ranges == null || ranges.Count == 0)
            {
                return null;
            }

            return string.Join(" OR ", ranges.Select(x => column + " BETWEEN " + Param(values, x.Key) + " AND " + Param(values, x.Value)));
        }

        private static string FilterCondition(Filters filters, List<object> values)
        {
            if (filters == null)
            {
                return "1 = 1";
            }

            return And(new[]
            {
                In("c.Name", filters.CompoundList ?? new List<string>(), values),
                In("c.CompoundClass", filters.CompoundClassList ?? new List<string>(), values),
                In("c.Formula", filters.FormulaList ?? new List<string>(), values),
                In("s.FragmentationMode", filters.FragmentationModeList ?? new List<string>(), values),
                In("c.Sequence", filters.SequenceList ?? new List<string>(), values),
                In("s.ScanFilter", filters.ScanFilterList ?? new List<string>(), values),
                In("s.CurationType", filters.CuratedSpectrumList ?? new List<string>(), values),
                Ranges("s.PrecursorMass", filters.PrecursorRange, values),
                Ranges("s.RetentionTime", filters.RetentionTimeRange, values),
                Ranges("CAST(s.CollisionEnergy AS REAL)", filters.CollisionEnergyRange, values)
            });
        }

        #endregion

        #region Library information

        public int GetIdenticalCompoundsCount()
        {
            return _identicalCompoundsCount;
        }

        public string GetLastErrorString()
        {
            return _lastError;
        }

        public bool CheckIfDatabaseExist(string filename)
        {
            if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
            {
                return false;
            }

            using (var connection = new SQLiteConnection("Data Source=" + filename))
            {
                connection.Open();
                using (var command = new SQLiteCommand("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = 'CompoundTable'", connection))
                {
                    return Convert.ToInt32(command.ExecuteScalar()) > 0;
                }
            }
        }

        /// <summary>
        /// Selects the library file, creating it with an empty version 5 library when it does not exist.
        /// </summary>
        public bool SetDatabaseToUse(string databasePath)
        {
            _databasePath = databasePath;
            _searchParameters.DatabaseName = databasePath;
            try
            {
                Open(databasePath).Dispose();
                _lastError = string.Empty;
                return true;
            }
            catch (Exception e)
            {
                _lastError = e.Message;
                return false;
            }
        }

        public string GetDatabaseInUse()
        {
            return _databasePath;
        }

        public int MaxCompoundNumber(string fileName)
        {
            return Convert.ToInt32(Scalar(fileName, "SELECT COUNT(*) FROM CompoundTable"));
        }

        public int MaxSpectrumNumber(string fileName)
        {
            return Convert.ToInt32(Scalar(fileName, "SELECT COUNT(*) FROM SpectrumTable"));
        }

        public int GetNumberOfRecords(string filename)
        {
            return MaxCompoundNumber(filename);
        }

        public int GetNumberOfSpectra(string filename)
        {
            return MaxSpectrumNumber(filename);
        }

        public override ObservableCollection<string> GetCompoundClasses(string fileName)
        {
            return Distinct(fileName, "SELECT DISTINCT CompoundClass FROM CompoundTable");
        }

        public ObservableCollection<string> GetFragmentationType(string fileName)
        {
            return Distinct(fileName, "SELECT DISTINCT FragmentationMode FROM SpectrumTable");
        }

        public ObservableCollection<string> GetCuratedSpectrum(string fileName)
        {
            return Distinct(fileName, "SELECT DISTINCT CurationType FROM SpectrumTable");
        }

        /// <summary>
        /// MAX or MIN of the column for type "max" or "min", otherwise the number of compounds, over
        /// the rows in the mass and value ranges and the selected classes, modes and curation types.
        /// </summary>
        public int FindRecordCount(string databaseName, string type, string parameter, string table, double lowMass = 0, double highMass = 0, object selectedCompoundClasses = null,
            object selectedFragmentationMode = null, double minVal = 0, double maxVal = 0, object selectedCuratedSpectrum = null)
        {
            return Count(databaseName, type, parameter, "COUNT(DISTINCT c.CompoundId)", lowMass, highMass, selectedCompoundClasses, selectedFragmentationMode, minVal, maxVal, selectedCuratedSpectrum);
        }

        /// <summary>
        /// As FindRecordCount, counting spectra.
        /// </summary>
        public int FindSpectraCount(string databaseName, string type, string parameter, string table, double lowMass = 0, double highMass = 0, object selectedCompoundClasses = null,
            object selectedFragmentationMode = null, double minVal = 0, double maxVal = 0, object selectedCuratedSpectrum = null)
        {
            return Count(databaseName, type, parameter, "COUNT(s.SpectrumId)", lowMass, highMass, selectedCompoundClasses, selectedFragmentationMode, minVal, maxVal, selectedCuratedSpectrum);
        }

        private int Count(string databaseName, string type, string parameter, string count, double lowMass, double highMass, object classes, object modes, double minVal, double maxVal, object curated)
        {
            var values = new List<object>();
            var aggregate = string.Equals(type, "max", StringComparison.OrdinalIgnoreCase) ? "MAX(" + parameter + ")" : string.Equals(type, "min", StringComparison.OrdinalIgnoreCase) ? "MIN(" + parameter + ")" : count;
            var condition = And(new[]
            {
                highMass > lowMass ? "s.PrecursorMass BETWEEN " + Param(values, lowMass) + " AND " + Param(values, highMass) : null,
                maxVal > minVal ? parameter + " BETWEEN " + Param(values, minVal) + " AND " + Param(values, maxVal) : null,
                SelectedCondition(classes, modes, curated, values)
            });
            return Convert.ToInt32(Scalar(databaseName, "SELECT " + aggregate + Join + "WHERE " + condition, values.ToArray()) ?? 0);
        }

        /// <summary>
        /// Number of compounds (isCompoundCount) or spectra matching the filters.
        /// </summary>
        public int FindCompoundSpectraCountWithParameters(string database, bool isCompoundCount, bool isCompoundTable, Filters filters)
        {
            var values = new List<object>();
            var condition = FilterCondition(filters, values);
            return Convert.ToInt32(Scalar(database, "SELECT " + (isCompoundCount ? "COUNT(DISTINCT c.CompoundId)" : "COUNT(s.SpectrumId)") + Join + "WHERE " + condition, values.ToArray()));
        }

        #endregion

        #region Header, access and maintenance

        public bool AddHeaderTable()
        {
            try
            {
                using (var connection = Open(_databasePath))
                {
                    Execute(connection, "UPDATE HeaderTable SET LastModifiedDate = @p0", DateTime.Now.ToString("yyyy MM dd HH:mm:ss"));
                }

                return true;
            }
            catch (Exception e)
            {
                _lastError = e.Message;
                return false;
            }
        }

        public int GetDatabaseVersion()
        {
            try
            {
                return Convert.ToInt32(Scalar(_databasePath, "SELECT version FROM HeaderTable LIMIT 1") ?? 0);
            }
            catch (Exception e)
            {
                _lastError = e.Message;
                return 0;
            }
        }

        public bool GetDatabaseReadOnly()
        {
            return Convert.ToInt32(Scalar(_databasePath, "SELECT ReadOnly FROM HeaderTable LIMIT 1") ?? 0) != 0;
        }

        public void SetDatabaseReadOnly(bool value)
        {
            using (var connection = Open(_databasePath))
            {
                Execute(connection, "UPDATE HeaderTable SET ReadOnly = @p0", value ? 1 : 0);
            }
        }

        public string GetUserAccess()
        {
            return Scalar(_databasePath, "SELECT UserAccess FROM HeaderTable LIMIT 1") as string ?? string.Empty;
        }

        public bool GetIsPartialEditable()
        {
            return Convert.ToInt32(Scalar(_databasePath, "SELECT PartialEdits FROM HeaderTable LIMIT 1") ?? 0) != 0;
        }

        public void SetUserAccess(string value, bool isReadonly, bool isPartialEditable)
        {
            using (var connection = Open(_databasePath))
            {
                Execute(connection, "UPDATE HeaderTable SET UserAccess = @p0, ReadOnly = @p1, PartialEdits = @p2", value ?? string.Empty, isReadonly ? 1 : 0, isPartialEditable ? 1 : 0);
            }
        }

        public bool WriteSingleMaintenaceRecord(HmaDataBaseMaintenanceRecord hmaRecord)
        {
            try
            {
                using (var connection = Open(_databasePath))
                {
                    Execute(connection, "INSERT INTO MaintenanceTable (CreationDate, Description, NumberOfCompoundsModified) VALUES (@p0, @p1, @p2)", hmaRecord.Date, hmaRecord.Description, hmaRecord.NoofCompoundsModified);
                }

                return true;
            }
            catch (Exception e)
            {
                _lastError = e.Message;
                return false;
            }
        }

        public List<HmaDataBaseMaintenanceRecord> GetAllMaintenaceRecords(string fileName)
        {
            var list = new List<HmaDataBaseMaintenanceRecord>();
            using (var connection = Open(fileName))
            using (var command = new SQLiteCommand("SELECT CreationDate, Description, NumberOfCompoundsModified FROM MaintenanceTable ORDER BY MaintenanceId", connection))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    list.Add(new HmaDataBaseMaintenanceRecord
                    {
                        Date = reader.IsDBNull(0) ? string.Empty : reader.GetString(0),
                        Description = reader.IsDBNull(1) ? string.Empty : reader.GetString(1),
                        NoofCompoundsModified = reader.IsDBNull(2) ? (int?)null : Convert.ToInt32(reader.GetValue(2))
                    });
                }
            }

            return list;
        }

        #endregion

        #region Writing records

        public void WriteIsCompleted(bool isWriteCompleted)
        {
            _isWriteCompleted = isWriteCompleted;
        }

        public bool WriteSingleRecord(HmaDatabaseRecord hmaRecord, out int recordId, int compoundId = -1)
        {
            recordId = 0;
            try
            {
                using (var connection = Open(_databasePath))
                using (var transaction = connection.BeginTransaction())
                {
                    recordId = Insert(connection, hmaRecord, compoundId);
                    transaction.Commit();
                }

                return true;
            }
            catch (Exception e)
            {
                _lastError = e.Message;
                return false;
            }
        }

        public int GetCompoundId(string compoundName, string formula, string inChiKey = "", string compoundClass = "", string smilesDescription = "", string structure = "")
        {
            using (var connection = Open(_databasePath))
            {
                return FindIdentical(connection, new HmaDatabaseRecord { Compound = compoundName, Formula = formula, InChiKey = inChiKey, CompoundClass = compoundClass, SmilesDescription = smilesDescription, Structure = structure });
            }
        }

        public int GetCompoundIdForRemoveDuplicates(string compoundName, string formula, string inChiKey = "", string compoundClass = "", string smilesDescription = "", string structure = "",
            string casId = "", string chemSpiderId = "", string hmdbId = "", string KeggId = "", string pubChemID = "", int mzCloudId = 0, string peptideSequence = "", string tag = "")
        {
            var values = new List<object>();
            var record = new HmaDatabaseRecord { Compound = compoundName, Formula = formula, InChiKey = inChiKey, CompoundClass = compoundClass, SmilesDescription = smilesDescription, Structure = structure,
                CasId = casId, ChemSpiderId = chemSpiderId, HMDBId = hmdbId, KEGGId = KeggId, PubChemId = pubChemID, mzCloudId = mzCloudId, PeptideSequence = peptideSequence, Tag = tag };
            var data = CompoundValues(record);
            var condition = And(CompoundColumns.Select((x, i) => x == "Synonyms" ? null : x + " = " + Param(values, data[i] ?? string.Empty)));
            return Convert.ToInt32(Scalar(_databasePath, "SELECT CompoundId FROM CompoundTable WHERE " + condition + " LIMIT 1", values.ToArray()) ?? -1);
        }

        public bool ConnectAndWriteToDatabase(bool isSaveAsNewLibrary)
        {
            return Write(_databasePath, RecordsToWrite(), false);
        }

        /// <summary>
        /// As ConnectAndWriteToDatabase, but a record whose compound is already in the library gets
        /// its spectra added to that compound; GetIdenticalCompoundsCount counts them.
        /// </summary>
        public bool ConnectAndWriteToDatabaseWithDuplicateRecords(bool isSaveAsNewLibrary)
        {
            _identicalCompoundsCount = 0;
            return Write(_databasePath, RecordsToWrite(), true);
        }

        public HmaDatabaseRecord ParseStringToDatabaseRecord(string record)
        {
            return HmaMiscUtilities.ParseRecordString(record, CurrentVersion, out _lastError);
        }

        public bool WriteRecord(string textRecord)
        {
            var record = ParseStringToDatabaseRecord(textRecord);
            return record != null && WriteSingleRecord(record, out _);
        }

        public void SetScratchRecord(HmaDatabaseRecord record)
        {
            _scratchRecord = record;
        }

        public void WriteToDataBase(string fileName, List<HmaDatabaseRecord> selectedRecords)
        {
            Write(fileName, selectedRecords, false);
        }

        public bool DoFilterWithSearchKey(SearchKey searchKey, string searchItem, string fileName)
        {
            var values = new List<object>();
            var condition = KeyCondition(new HmaSearchParameters { SearchKey = searchKey, SearchString = searchItem, SearchValue = double.TryParse(searchItem, out var value) ? value : 0 }, values) ?? "1 = 1";
            return Write(fileName, Load(_databasePath, condition, values, 0, 0, true), false);
        }

        public bool DoFilterWithFilters(Filters filters, string fileName)
        {
            var values = new List<object>();
            return Write(fileName, Load(_databasePath, FilterCondition(filters, values), values, 0, 0, true), false);
        }

        /// <summary>
        /// Copies every compound with its spectra into the destination library, adding the spectra of
        /// a compound already there to that compound.
        /// </summary>
        public bool AppendDatabases(string destinationDatabase)
        {
            return Write(destinationDatabase, Load(_databasePath, "1 = 1", new List<object>(), 0, 0, true), true);
        }

        /// <summary>
        /// Copies every compound with its spectra into the destination library as new compounds.
        /// </summary>
        public bool AppendDatabasesWithDuplicates(string destinationDatabase)
        {
            return Write(destinationDatabase, Load(_databasePath, "1 = 1", new List<object>(), 0, 0, true), false);
        }

        /// <summary>
        /// Rewrites a record read from an older layout in place, with its rebuilt peak arrays.
        /// </summary>
        public bool ConvertEntry(HmaDatabaseRecord record)
        {
            return Update(_databasePath, new[] { record }, null);
        }

        /// <summary>
        /// This store has no tables from earlier layouts; it marks the library as version 5.
        /// </summary>
        public bool RemoveOldTables()
        {
            using (var connection = Open(_databasePath))
            {
                Execute(connection, "UPDATE HeaderTable SET version = @p0", CurrentVersion);
            }

            return true;
        }

        #endregion

        #region Updating and deleting

        public bool UpdateOrAddNewRecord(WriteOperation writeOp, HmaDatabaseRecord record, string searchItem)
        {
            return UpdateRecord(writeOp, record, searchItem) || WriteSingleRecord(record, out _);
        }

        public bool UpdateOrAddNewRecord(WriteOperation writeOp, HmaDatabaseRecord record, double searchItem)
        {
            return UpdateRecord(writeOp, record, searchItem) || WriteSingleRecord(record, out _);
        }

        /// <summary>
        /// Updates the spectrum whose SpectrumId is searchItem from the record's first spectrum.
        /// </summary>
        public bool UpdateRecord(WriteOperation writeOp, HmaDatabaseRecord record, string searchItem)
        {
            if (!int.TryParse(searchItem, out var spectrumId) || record.SpectrumData.Count == 0)
            {
                return false;
            }

            record.SpectrumData[0].SpectrumID = spectrumId;
            return Update(_databasePath, null, new[] { record.SpectrumData[0] });
        }

        /// <summary>
        /// Updates the compound row by CompoundId and each spectrum by SpectrumId.
        /// </summary>
        public bool UpdateRecord(WriteOperation writeOp, HmaDatabaseRecord record, SearchKey dataKey)
        {
            return Update(_databasePath, new[] { record }, null);
        }

        public bool UpdateRecord(WriteOperation writeOp, HmaDatabaseRecord record, double searchItem)
        {
            return Update(_databasePath, new[] { record }, null, (int)searchItem);
        }

        public bool UpdateDatabaseRecord(string filename, List<HmaDatabaseRecord> compounds)
        {
            return Update(filename, compounds, null, changeRequired: false);
        }

        public bool UpdateDatabaseRecord(string filename, List<HmaDatabaseRecord> compounds, List<HmaSpectrumData> spectra)
        {
            return Update(filename, compounds, spectra, changeRequired: false);
        }

        public bool UpdateChemicalStructure(string structure, double compoundId)
        {
            using (var connection = Open(_databasePath))
            {
                return Execute(connection, "UPDATE CompoundTable SET Structure = @p0 WHERE CompoundId = @p1", structure, (long)compoundId) > 0;
            }
        }

        public bool MarkRecordForDeletion(DeleteOperation deleteOp, string searchItem)
        {
            var values = new List<object>();
            switch (deleteOp)
            {
                case DeleteOperation.DeleteCompound:
                    return Delete("c.Name = " + Param(values, searchItem), values);
                case DeleteOperation.DeleteFormula:
                    return Delete("c.Formula = " + Param(values, searchItem), values);
                case DeleteOperation.DeleteScanFilter:
                    return Delete("s.ScanFilter = " + Param(values, searchItem), values);
                case DeleteOperation.DeletePeptideSequence:
                    return Delete("c.Sequence = " + Param(values, searchItem), values);
                case DeleteOperation.DeleteCasId:
                    return Delete("c.CASId = " + Param(values, searchItem), values);
                case DeleteOperation.DeleteTag:
                    return Delete("c.Tag = " + Param(values, searchItem), values);
                case DeleteOperation.DeleteSqlExpression:
                    return Delete(searchItem, values);
                default:
                    return double.TryParse(searchItem, out var value) && MarkRecordForDeletion(deleteOp, value);
            }
        }

        /// <summary>
        /// Deletes by number: ByID and DeleteKey name the SpectrumId.
        /// </summary>
        public bool MarkRecordForDeletion(DeleteOperation deleteOp, double searchItem)
        {
            var values = new List<object>();
            switch (deleteOp)
            {
                case DeleteOperation.ByID:
                case DeleteOperation.DeleteKey:
                    return Delete("s.SpectrumId = " + Param(values, (long)searchItem), values);
                case DeleteOperation.DeletePrecursorMass:
                    return Delete("s.PrecursorMass = " + Param(values, searchItem), values);
                case DeleteOperation.DeleteNeutralMass:
                    return Delete("s.NeutralMass = " + Param(values, searchItem), values);
                case DeleteOperation.DeleteRt:
                    return Delete("s.RetentionTime = " + Param(values, searchItem), values);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Deletes the selected compounds with all their spectra.
        /// </summary>
        public bool MarkRecordForDeletion(IList<HmaDatabaseRecord> hmaDatabaseRecords)
        {
            var values = new List<object>();
            return Delete(In("c.CompoundId", hmaDatabaseRecords.Where(x => x.IsSelected).Select(x => x.CompoundId), values) ?? "0 = 1", values, true);
        }

        /// <summary>
        /// Deletes the selected spectra of the record, and the compound if none is left.
        /// </summary>
        public bool SpectrumForDeletion(HmaDatabaseRecord hmaDatabaseRecords)
        {
            return SpectrumListForDeletion(hmaDatabaseRecords.SpectrumData.Where(x => x.IsSelected).Select(x => x.SpectrumID).ToArray());
        }

        public bool SpectrumListForDeletion(int[] listToDelete)
        {
            var values = new List<object>();
            return Delete(In("s.SpectrumId", listToDelete, values) ?? "0 = 1", values);
        }

        #endregion

        #region Searching

        public void SetTolerance(double massToleranceValue, ToleranceMode massToleranceMode)
        {
            _toleranceValue = massToleranceValue;
            _toleranceMode = massToleranceMode;
        }

        /// <summary>
        /// Runs the keyed search the parameters describe into the results, paged over compounds by
        /// Limit and Offset. Returns whether anything was found.
        /// </summary>
        public bool ConstructKeyAndSearchDatabase(HmaSearchParameters searchParameters)
        {
            var values = new List<object>();
            var condition = And(new[] { KeyCondition(searchParameters, values), SelectedCondition(searchParameters.SelectedCompoundClasses, searchParameters.SelectedFrgamentationMode, searchParameters.SelectedCuratedSpectrum, values) });
            return Search(condition, values, searchParameters.Limit, searchParameters.Offset, searchParameters.ReadSpectrum, searchParameters.SearchKey == SearchKey.SpectrumID);
        }

        private bool Search(string condition, List<object> values, int limit, int offset, bool readPeaks, bool perSpectrum = false)
        {
            try
            {
                _results = Load(_databasePath, condition, values, limit, offset, readPeaks, perSpectrum);
            }
            catch (Exception e)
            {
                _lastError = e.Message;
                _results = new List<HmaDatabaseRecord>();
            }

            ResultSetAvailable?.Invoke(this, EventArgs.Empty);
            return _results.Count > 0;
        }

        public bool SearchDataBaseWithParameters(string dataBaseName, int numberOfPeaksToUse, Filters filters, int limit, int offset)
        {
            var values = new List<object>();
            try
            {
                _results = Load(dataBaseName, FilterCondition(filters, values), values, limit, offset, _searchParameters.ReadSpectrum);
                return true;
            }
            catch (Exception e)
            {
                _lastError = e.Message;
                _results = new List<HmaDatabaseRecord>();
                return false;
            }
        }

        public int QueryDatabaseWithPrimaryKeyRange(SearchKey searchKey, ulong keyStart, ulong keyEnd)
        {
            var values = new List<object>();
            var column = searchKey == SearchKey.SpectrumID ? "s.SpectrumId" : "c.CompoundId";
            Search(column + " BETWEEN " + Param(values, (long)keyStart) + " AND " + Param(values, (long)keyEnd), values, 0, 0, _searchParameters.ReadSpectrum, searchKey == SearchKey.SpectrumID);
            return _results.Count;
        }

        public bool DoSearchWithSearchKey(SearchKey searchKey, string searchItem, bool triggerResultSetEvent)
        {
            return DoSearchWithSearchKey(searchKey, searchItem, triggerResultSetEvent, _searchParameters.Direction, _searchParameters.NumberOfPeaksToUse);
        }

        public bool DoSearchWithSearchKey(SearchKey searchKey, string searchItem, bool triggerResultSetEvent, SearchDirection direction, int peaksToUse)
        {
            _searchParameters.SearchKey = searchKey;
            _searchParameters.SearchString = searchItem;
            _searchParameters.Direction = direction;
            _searchParameters.NumberOfPeaksToUse = peaksToUse;
            return ConstructKeyAndSearchDatabase(_searchParameters);
        }

        public bool DoSearchWithSearchKey(SearchKey searchKey, string searchItem, double[] massPeaks, bool triggerResultSetEvent, SearchDirection direction, int peaksToUse)
        {
            return DoSearchWithSearchKey(searchKey, searchItem, triggerResultSetEvent, direction, peaksToUse);
        }

        public bool DoSearchWithSearchKey(SearchKey searchKey, double numericItem, bool triggerResultSetEvent, SearchDirection direction, int peaksToUse)
        {
            _searchParameters.SearchKey = searchKey;
            _searchParameters.SearchValue = numericItem;
            _searchParameters.Direction = direction;
            _searchParameters.NumberOfPeaksToUse = peaksToUse;
            return ConstructKeyAndSearchDatabase(_searchParameters);
        }

        public bool DoSearchWithSearchKey(SearchKey searchKey, double numericItem, bool triggerResultSetEvent)
        {
            return DoSearchWithSearchKey(searchKey, numericItem, triggerResultSetEvent, _searchParameters.Direction, _searchParameters.NumberOfPeaksToUse);
        }

        public bool DoSearchWithSearchKey(SearchKey key, string searchItem, HmaDatabaseRecord record, double ppm, bool triggerResultSetEvent, SearchDirection direction, int peaksToUse)
        {
            return DoSearchWithSearchKey(key, searchItem, triggerResultSetEvent, direction, peaksToUse);
        }

        /// <summary>
        /// Loads the candidates for a spectral search: the spectra, with their peaks, of the rows that
        /// match the WHERE fragment over c and s (all rows when it is empty).
        /// </summary>
        public bool DoSearchWithSearchKey(string searchItem, double[] massPeaks, bool triggerResultSetEvent, SearchDirection direction, int peaksToUse)
        {
            return Search(string.IsNullOrWhiteSpace(searchItem) ? "1 = 1" : searchItem, new List<object>(), 0, 0, true);
        }

        [Obsolete]
        public bool DoSearchWithSearchKey(string searchItem, double[] massPeaks, double ppm, bool triggerResultSetEvent, SearchDirection direction, int peaksToUse)
        {
            return DoSearchWithSearchKey(searchItem, massPeaks, triggerResultSetEvent, direction, peaksToUse);
        }

        [Obsolete]
        public bool DoSearchWithSearchKey(string searchItem, HmaDatabaseRecord record, double ppm, bool triggerResultSetEvent, SearchDirection direction, int peaksToUse)
        {
            return DoSearchWithSearchKey(searchItem, record.PeakMassZ, triggerResultSetEvent, direction, peaksToUse);
        }

        public bool DoSearchWithSearchKey(string searchItem, HmaDatabaseRecord record, bool triggerResultSetEvent, SearchDirection direction, int peaksToUse)
        {
            return DoSearchWithSearchKey(searchItem, record.PeakMassZ, triggerResultSetEvent, direction, peaksToUse);
        }

        #endregion

        #region Results

        public List<HmaDatabaseRecord> GetAllResults()
        {
            return _results;
        }

        public void SetAllResults(List<HmaDatabaseRecord> results)
        {
            _results = results ?? new List<HmaDatabaseRecord>();
        }

        /// <summary>
        /// Reads the spectrum with SpectrumId index from the library, as a record of its own.
        /// </summary>
        public HmaDatabaseRecord GetSingleResult(int index)
        {
            var values = new List<object>();
            return Load(_databasePath, "s.SpectrumId = " + Param(values, index), values, 0, 0, _searchParameters.ReadSpectrum, true).FirstOrDefault();
        }

        public HmaDatabaseRecord GetCompoundForCompoundId(int index)
        {
            var values = new List<object>();
            return Load(_databasePath, "c.CompoundId = " + Param(values, index), values, 0, 0, _searchParameters.ReadSpectrum).FirstOrDefault();
        }

        public int GetNumberOfRecordsInResults()
        {
            return _results.Count;
        }

        public void ClearResults()
        {
            _results.Clear();
        }

        public void ClearMaintenanceResults()
        {
            _maintenanceResults.Clear();
        }

        public void AddRecordToResults(HmaDatabaseRecord record)
        {
            _results.Add(record);
        }

        public void AddMaintenanceRecordToResults(HmaDataBaseMaintenanceRecord record)
        {
            _maintenanceResults.Add(record);
        }

        public HmaSearchParameters GetSearchParameters()
        {
            return _searchParameters;
        }

        public void SetSearchParameters(HmaSearchParameters parameteres)
        {
            _searchParameters = parameteres ?? new HmaSearchParameters();
        }

        #endregion
    }
}

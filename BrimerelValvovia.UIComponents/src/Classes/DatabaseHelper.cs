using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using BrimerelValvovia.LibrarySearch.SearchAlgorithms;
using BrimerelValvovia.UIComponents.Properties;
using BrimerelValvovia.UIComponents.ViewModels;

namespace BrimerelValvovia.UIComponents.Classes
{
	/// <summary>
	/// Checks and upgrades the tables of a library file, and builds the table of the CSV export.
	/// </summary>
	public static class DatabaseHelper
	{
		/// <summary>
		/// The library version this program writes.
		/// </summary>
		private const int CurrentLibraryVersion = 5;

		/// <summary>
		/// Columns added to older libraries: table, column and its type.
		/// </summary>
		private static readonly string[,] NewColumns =
		{
			{ "SpectrumTable", "Accession", "TEXT" },
			{ "CompoundTable", "CompoundClass", "TEXT" },
			{ "SpectrumTable", "CreationDate", "TEXT" },
			{ "SpectrumTable", "CurationType", "TEXT" },
			{ "MaintenanceTable", "Description", "TEXT" },
			{ "CompoundTable", "InChiKey", "TEXT" },
			{ "MaintenanceTable", "NumberOfCompoundsModified", "INTEGER" },
			{ "SpectrumTable", "PrecursorIonType", "TEXT" },
			{ "CompoundTable", "SmilesDescription", "TEXT" }
		};

		/// <summary>
		/// Converts a library of an older version to the current one. Returns false when the library
		/// is older and may not be converted: conversion skipped, or the library is read-only.
		/// </summary>
		public static bool ConvertLibrary(string dbFile, out bool isConverted, out bool isConversionSuccess, bool skipConversion = false, bool convertReadOnly = false)
		{
			isConverted = false;
			isConversionSuccess = false;
			LibrarySearchDB library = new LibrarySearchDB(dbFile);
			if (LibrarySearchDB.Version >= CurrentLibraryVersion)
			{
				return true;
			}
			if (skipConversion || (library.ReadOnly && !convertReadOnly))
			{
				return false;
			}
			library.GetSpectralLibrary().ConvertLibrary();
			isConverted = true;
			// Opening the library again reads its version afresh.
			new LibrarySearchDB(dbFile);
			isConversionSuccess = LibrarySearchDB.Version >= CurrentLibraryVersion;
			return isConversionSuccess;
		}

		/// <summary>
		/// Adds the columns of the current layout that the library lacks; true when any was added.
		/// </summary>
		public static bool AddMissingColumnsIfNotPresent(string dbFile)
		{
			bool added = false;
			using (SQLiteConnection connection = Open(dbFile))
			{
				Execute(connection, "CREATE TABLE IF NOT EXISTS MaintenanceTable (MaintenanceId INTEGER PRIMARY KEY AUTOINCREMENT, CreationDate TEXT)");
				for (int i = 0; i < NewColumns.GetLength(0); i++)
				{
					added |= AddColumn(connection, NewColumns[i, 0], NewColumns[i, 1], NewColumns[i, 2]);
				}
			}
			return added;
		}

		public static bool AddMissingBlobNoisesColumnsIfNotPresent(string dbFile)
		{
			using (SQLiteConnection connection = Open(dbFile))
			{
				return AddColumn(connection, "SpectrumTable", "blobNoises", "BLOB");
			}
		}

		public static bool CheckAndAddPartialEditColumn(string dbFile)
		{
			using (SQLiteConnection connection = Open(dbFile))
			{
				return AddColumn(connection, "HeaderTable", "PartialEdits", "INTEGER");
			}
		}

		public static bool IsAccessionColumnPresent(string dbFile) => IsColumnPresent(dbFile, "SpectrumTable", "Accession");

		public static bool IsBlobNoisesColumnPresent(string dbFile) => IsColumnPresent(dbFile, "SpectrumTable", "blobNoises");

		public static bool IsCompoundClassColumnPresent(string dbFile) => IsColumnPresent(dbFile, "CompoundTable", "CompoundClass");

		public static bool IsCreationDateColumnPresent(string dbFile) => IsColumnPresent(dbFile, "SpectrumTable", "CreationDate");

		public static bool IsCurationTypeColumnPresent(string dbFile) => IsColumnPresent(dbFile, "SpectrumTable", "CurationType");

		public static bool IsDescriptionColumnPresent(string dbFile) => IsColumnPresent(dbFile, "MaintenanceTable", "Description");

		public static bool IsInChiKeyColumnPresent(string dbFile) => IsColumnPresent(dbFile, "CompoundTable", "InChiKey");

		public static bool IsNumberOfCompoundsModifiedColumnPresent(string dbFile) => IsColumnPresent(dbFile, "MaintenanceTable", "NumberOfCompoundsModified");

		public static bool IsPartialEditsColumnPresent(string dbFile) => IsColumnPresent(dbFile, "HeaderTable", "PartialEdits");

		public static bool IsPrecursorIonTypeColumnPresent(string dbFile) => IsColumnPresent(dbFile, "SpectrumTable", "PrecursorIonType");

		public static bool IsSmilesDescriptionColumnPresent(string dbFile) => IsColumnPresent(dbFile, "CompoundTable", "SmilesDescription");

		/// <summary>
		/// One row per spectrum: compound and spectrum fields, the export options, and the given
		/// number of fragment / target-ratio column pairs.
		/// </summary>
		public static DataTable CreateDataTableToGenerateCSV(int numberOfPeaks)
		{
			DataTable table = new DataTable();
			foreach (string column in new[] { Resources.CSVColumn_CompoundName, Resources.CSVColumn_ChemicalFormula, Resources.CSVColumn_CAS,
				Resources.CSVColumn_Category, Resources.CSVColumn_Adduct, Resources.CSVColumn_Polarity, Resources.CSVColumn_Ionization,
				Resources.CSVColumn_ExperimentType, Resources.CSVColumn_CollisionEnergy, Resources.CSVColumn_PrecursorMass, Resources.CSVColumn_RT,
				Resources.CSVColumn_Window, Resources.CSVColumn_WindowType, Resources.CSVColumn_ResponseThreshold, Resources.CSVColumn_RatioWindow,
				Resources.CSVColumn_IonCoelution })
			{
				table.Columns.Add(column);
			}
			for (int peak = 1; peak <= numberOfPeaks; peak++)
			{
				table.Columns.Add(Resources.CSVColumn_Fragment + " " + peak);
				table.Columns.Add(Resources.CSVColumn_TargetRatio + " " + peak);
			}
			return table;
		}

		/// <summary>
		/// Adds a row per spectrum of the records; the fragments are the most intense peaks, each
		/// with its intensity in percent of the most intense one.
		/// </summary>
		public static void FillDataForCSVExport(DataTable table, IList<HmaDatabaseRecord> records, ExportCSVDialogViewModel options)
		{
			foreach (HmaDatabaseRecord record in records)
			{
				foreach (HmaSpectrumData spectrum in record.SpectrumData)
				{
					List<object> values = new List<object> { record.Compound, record.Formula, record.CasId, record.CompoundClass, spectrum.PrecursorIonType,
						spectrum.Polarity, spectrum.IonizationMode, spectrum.FragmentationMode, spectrum.CollisionEnergy, spectrum.Precusormass, spectrum.RT,
						options.Window, options.WindowType, options.ResponseThreshold, options.RatioWindow, options.IonCoelution };
					double[] masses = spectrum.blobMass ?? new double[0];
					double[] intensities = spectrum.blobIntensity ?? new double[0];
					List<int> top = Enumerable.Range(0, masses.Length).OrderByDescending(i => intensities[i]).Take(options.NumberOfPeaks).ToList();
					foreach (int i in top)
					{
						values.Add(masses[i]);
						values.Add(intensities[top[0]] == 0 ? 0 : intensities[i] * 100 / intensities[top[0]]);
					}
					table.Rows.Add(values.ToArray());
				}
			}
		}

		private static SQLiteConnection Open(string dbFile)
		{
			SQLiteConnection connection = new SQLiteConnection("Data Source=" + dbFile);
			connection.Open();
			return connection;
		}

		private static void Execute(SQLiteConnection connection, string sql)
		{
			using (SQLiteCommand command = new SQLiteCommand(sql, connection))
			{
				command.ExecuteNonQuery();
			}
		}

		private static bool HasColumn(SQLiteConnection connection, string table, string column)
		{
			using (SQLiteCommand command = new SQLiteCommand("PRAGMA table_info(" + table + ")", connection))
			using (SQLiteDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					if (string.Equals(reader["name"].ToString(), column, System.StringComparison.OrdinalIgnoreCase))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Adds the column when the table exists and lacks it; true when it was added.
		/// </summary>
		private static bool AddColumn(SQLiteConnection connection, string table, string column, string type)
		{
			using (SQLiteCommand command = new SQLiteCommand("SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = @name", connection))
			{
				command.Parameters.AddWithValue("@name", table);
				if (System.Convert.ToInt32(command.ExecuteScalar()) == 0 || HasColumn(connection, table, column))
				{
					return false;
				}
			}
			Execute(connection, "ALTER TABLE " + table + " ADD COLUMN " + column + " " + type);
			return true;
		}

		private static bool IsColumnPresent(string dbFile, string table, string column)
		{
			using (SQLiteConnection connection = Open(dbFile))
			{
				return HasColumn(connection, table, column);
			}
		}
	}
}

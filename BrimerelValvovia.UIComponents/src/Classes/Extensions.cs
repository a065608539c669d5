using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Windows.Media;

namespace BrimerelValvovia.UIComponents.Classes
{
	/// <summary>
	/// Extension methods the screens and view models call.
	/// </summary>
	public static class Extensions
	{
		/// <summary>
		/// Copies a serializable object and everything it refers to.
		/// </summary>
		public static T DeepCopy<T>(this T source)
		{
			if (source == null)
			{
				return source;
			}
			using (MemoryStream stream = new MemoryStream())
			{
				BinaryFormatter formatter = new BinaryFormatter();
				formatter.Serialize(stream, source);
				stream.Position = 0;
				return (T)formatter.Deserialize(stream);
			}
		}

		/// <summary>
		/// Writes the table as comma-separated text with a header line of the column names.
		/// </summary>
		public static void ToCSV(this DataTable table, string fileName)
		{
			using (StreamWriter writer = new StreamWriter(fileName))
			{
				writer.WriteLine(string.Join(",", table.Columns.Cast<DataColumn>().Select(column => Quote(column.ColumnName))));
				foreach (DataRow row in table.Rows)
				{
					writer.WriteLine(string.Join(",", row.ItemArray.Select(item => Quote(item?.ToString()))));
				}
			}
		}

		private static string Quote(string value)
		{
			value = value ?? string.Empty;
			return value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";
		}

		public static bool IsNullOrEmpty(this string value)
		{
			return string.IsNullOrEmpty(value);
		}

		public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
		{
			foreach (T item in items.ToList())
			{
				collection.Add(item);
			}
		}
	}

	/// <summary>
	/// Visual-tree extension, kept apart so the other extensions load without WPF.
	/// </summary>
	public static class VisualTreeExtensions
	{
		/// <summary>
		/// The nearest parent of the given type, or null.
		/// </summary>
		public static T FindAncestor<T>(this DependencyObject element) where T : DependencyObject
		{
			DependencyObject parent = element == null ? null : VisualTreeHelper.GetParent(element);
			while (parent != null && !(parent is T))
			{
				parent = VisualTreeHelper.GetParent(parent);
			}
			return parent as T;
		}
	}
}

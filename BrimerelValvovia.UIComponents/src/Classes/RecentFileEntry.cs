using System.IO;
using BrimerelValvovia.UIComponents.Constants;
using BrimerelValvovia.UIComponents.Interface;

namespace BrimerelValvovia.UIComponents.Classes
{
	/// <summary>
	/// A library in the list of recently used libraries.
	/// </summary>
	public class RecentFileEntry : IRecentFileEntry
	{
		public string FileName { get; set; }

		public string Directory { get; set; }

		/// <summary>
		/// Creates the per-user settings folder if absent; the list file itself may not exist.
		/// </summary>
		public string GetRecentFileListPath()
		{
			return Path.Combine(ApplicationConstants.GetSettingsFolder(), "RecentFiles.xml");
		}
	}
}

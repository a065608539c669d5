using System;
using System.IO;

namespace BrimerelValvovia.UIComponents.Constants
{
    /// <summary>
    /// Texts and the per-user settings folder shared by the screens.
    /// </summary>
    public static class ApplicationConstants
    {
        public const string DuplicateCompoundEntriesRemoved = "Duplicate compound entries removed";

        public const string UpdateDatabaseVersion = "Library converted to the current version";

        /// <summary>
        /// Creates the per-user settings folder if absent and returns it.
        /// </summary>
        public static string GetSettingsFolder()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Brimerel Scientific", "mzVault");
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}

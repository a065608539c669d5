namespace BrimerelValvovia.UIComponents.Constants
{
    /// <summary>
    /// Static members hold one value per process, shared by every caller. Each stays null until
    /// assigned.
    /// </summary>
    public class ApplicationCache
    {
        /// <summary>
        /// Gets or sets the temp folder path.
        /// </summary>
        /// <value>
        /// The temporary folder path.
        /// </value>
        public static string TempFolderPath { get; set; }

        public static string TempFile { get; set; }
    }
}

namespace BrimerelValvovia.UIComponents.Interface
{
    /// <summary>
    /// Defines all necessary methods and properties that
    /// will be used to open
    /// </summary>
    public interface IRecentFileEntry
    {
        /// <summary>
        /// Name of the file
        /// </summary>
        string FileName { get; set; }

        /// <summary>
        /// Path of the file
        /// </summary>
        string Directory { get; set; }


        /// <summary>
        /// Path of the file with the recently opened files.
        /// </summary>
        string GetRecentFileListPath();
    }
}

namespace BrimerelValvovia.LibrarySearch
{
    /// <summary>
    /// Enum for ImportAction
    /// </summary>
    public enum ImportAction
    {
        /// <summary>
        /// Reading source file
        /// </summary>
        Reading = 0,

        /// <summary>
        /// Validating entry
        /// </summary>
        Validating = 1,

        /// <summary>
        /// Importing spectrum and writing to library
        /// </summary>
        Importing = 2,

        /// <summary>
        /// Saving the library
        /// </summary>
        Save = 3,

        Read = Reading,
        Validate = Validating,
        Import = Importing
    }
}

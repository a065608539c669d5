namespace BrimerelValvovia.LibrarySearch
{
    /// <summary>
    /// Enum for library spectrum insert status
    /// </summary>
    public enum InsertStatus
    {
        /// <summary>
        /// When spectrum has been inserted successfully.
        /// </summary>
        Success = 0,

        /// <summary>
        /// When spectrum has been failed to be inserted.
        /// </summary>
        Failed = 1,

        /// <summary>
        /// Trying to insert into a readonly library
        /// </summary>
        ReadOnlyLibrary = 2,

        /// <summary>
        /// No list of records was given.
        /// </summary>
        NoRecords = 3,

        /// <summary>
        /// The list of records was empty.
        /// </summary>
        EmptyRecrodsCount = 4
    }

    /// <summary>
    /// Enum on ion trap scan type
    /// </summary>
    public enum TrapScanType
    {
        /// <summary>
        /// NotIonTrap is -1 so the ion-trap scan types can start at zero; it marks a scan that did
        /// not come from an ion trap.
        /// </summary>
        NotIonTrap = -1,
        Normal = 0,
        Enhanced = 1,
        Zoom = 2,
        UltraZoom = 3
    }
}

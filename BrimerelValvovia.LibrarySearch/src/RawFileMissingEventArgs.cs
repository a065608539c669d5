using System;

namespace BrimerelValvovia.LibrarySearch
{
    /// <summary>
    /// Enum for action type when a raw file is missing
    /// </summary>
    public enum MissingFileAction
    {
        /// <summary>
        /// Stop importing
        /// </summary>
        Abort = 0,

        /// <summary>
        /// Ignore this entry
        /// </summary>
        Ignore = 1,

        /// <summary>
        /// Ignore all entries
        /// </summary>
        IgnoreAll = 2,

        /// <summary>
        /// Ignore all and create list of missing raw files
        /// </summary>
        IgnoreAllandCreatelist = 3,
    }

    /// <summary>
    /// Event argument for raw file missing
    /// </summary>
    public class RawFileMissingEventArgs : EventArgs
    {               
        /// <summary>
        /// Gets/sets the action to take when a raw file is not found
        /// </summary>
        public MissingFileAction Action { get; set; }

        /// <summary>
        /// Gets/sets the entry which ingestion failed 
        /// </summary>
        public ImportEntry Entry { get; set; }

        /// <summary>
        /// Gets/sets the name of the raw file
        /// </summary>
        public string RawFileName { get; set; }

        /// <summary>
        /// Gets/sets the flag whether to stop the event processing or not
        /// </summary>
        public bool StopEventProcessing { get; set; }
    }
}

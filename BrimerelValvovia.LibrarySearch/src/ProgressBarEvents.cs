namespace BrimerelValvovia.LibrarySearch
{
    using System;
       
    /// <summary>
    /// Represents the event arguments used for progressbar
    /// </summary>
    public class ProgressBarEvents : EventArgs
    {
        /// <summary>
        /// Gets or sets the Action carried out
        /// </summary>
        public ImportAction Action { get; set; }

        /// <summary>
        /// Gets or sets the Entry
        /// </summary>
        public int Entry { get; set; }

        /// <summary>
        /// Gets or sets the MaximumEntries
        /// </summary>
        public int MaximumEntries { get; set; }
    }
}

using System;
using System.Collections.ObjectModel;

namespace BrimerelValvovia.LibrarySearch.SearchAlgorithms
{
    /// <summary>
    /// Passed with AvailableToWriteRecord; the handler answers through SetScratchRecord and WriteIsCompleted.
    /// </summary>
    public class AvailableToWriteRecordEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Base of the library stores, with the delegates of the store events.
    /// </summary>
    public abstract class HmaDbCommonBase
    {
        public delegate void HmaOkToWriteNextRecordEventHandler(object sender, AvailableToWriteRecordEventArgs e);

        public delegate void HmaResultSetEventHandler(object sender, EventArgs e);

        public delegate void HmaNextRecordEventHandler(object sender, EventArgs e);

        /// <summary>
        /// Distinct compound class values of the library file, as stored.
        /// </summary>
        public abstract ObservableCollection<string> GetCompoundClasses(string fileName);
    }
}

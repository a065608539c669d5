using System.Collections.Generic;

namespace RenriNor.MassFrontier.MSSpectra.Generic
{
    /// <summary>
    /// Peak storage of a spectrum: a list whose Count can be set to resize it.
    /// </summary>
    public interface IPeakArray<T> : IList<T>, IReadOnlyList<T>
    {
        new int Count { get; set; }

        new T this[int index] { get; set; }
    }
}

// Stand-in for the vendor's generic item list (BrimerelValvovia.CommonCore.Data.ItemCollection), used by the
// chromatogram control to pass peaks.
using System.Collections.Generic;

namespace BrimerelValvovia.CommonCore.Data
{
    public class ItemCollection<T> : List<T>
    {
    }
}

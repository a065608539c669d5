using EmbeddedData;

namespace Holders
{
    /// <summary>
    /// Numbers of the breakdown-curve code, read at fixed offsets from the hidden embedded table.
    /// </summary>
    internal static class EmbeddedTable
    {
        internal static double ReadDouble(int offset)
        {
            return EmbeddedResourceReader.ReadDouble(offset);
        }
    }
}

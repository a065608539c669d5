using EmbeddedData;

namespace Singletons
{
    /// <summary>
    /// Numbers of the spectra code, read at fixed offsets from the hidden embedded table.
    /// </summary>
    internal static class SpectrumTable
    {
        internal static int ReadInt32(int offset)
        {
            return EmbeddedResourceReader.ReadInt32(offset);
        }

        internal static double ReadDouble(int offset)
        {
            return EmbeddedResourceReader.ReadDouble(offset);
        }
    }
}

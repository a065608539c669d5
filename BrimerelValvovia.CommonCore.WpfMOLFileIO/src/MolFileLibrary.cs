using BrimerelValvovia.CommonCore.MolFileReader;

namespace BrimerelValvovia.CommonCore.WpfMOLFileIO
{
    /// <summary>
    /// The MOL file reader of the MolFileReader library, as the structure drawing reads it.
    /// </summary>
    public class MolFileLibrary : MolFile
    {
        /// <summary>
        /// Drawing programs write different bond lengths; the structure is drawn with its longest
        /// bond at unit length, so the scale factor is in pixels per bond.
        /// </summary>
        internal void NormalizeBondLength()
        {
            Normalize(1.0);
        }
    }
}

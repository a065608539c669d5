/*
 * Extends the stream version with a string header and a flag, plus a check that reads from a
 * BinaryReader.
 */
namespace RenriNor.Interfaces
{
    using System;
    using System.IO;
    
    
    public interface ICaptionedStreamableVersion : IStreamableVersion, IComparable<IStreamableVersion>
    {
        
        string MagicHeader
        {
            get;
        }
        
        bool IsMagicHeader
        {
            get;
        }
        
        /// <summary>
        /// Returns an int result and gives back a version through the out parameter.
        /// </summary>
        int CheckStreamVersion(BinaryReader reader, out ICaptionedStreamableVersion ver);
        
        bool Equals(ICaptionedStreamableVersion second);
    }
}

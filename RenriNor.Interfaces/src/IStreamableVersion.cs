/*
 * Declares a three-part version of MainVer, SecVer and Patch that can be compared, tested for
 * equality, copied from another instance, and read from or written to binary streams.
 */
namespace RenriNor.Interfaces
{
    using System;
    using System.IO;
    
    
    public interface IStreamableVersion : IComparable<IStreamableVersion>
    {
        int MainVer
        {
            get;
        }
        
        int SecVer
        {
            get;
        }
        
        int Patch
        {
            get;
        }
        
        void Copy(IStreamableVersion source);
        
        void LoadFromStream(BinaryReader reader);
        
        void SaveToStream(BinaryWriter writer);
        
        bool Equals(IStreamableVersion second);
    }
}

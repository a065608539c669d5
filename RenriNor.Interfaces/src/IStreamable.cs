/*
 * Declares saving to and loading from binary streams; one save overload also takes a required
 * StreamableVersion.
 */
namespace RenriNor.Interfaces
{
    using System.IO;
    
    
    public interface IStreamable
    {
        void SaveToStream(BinaryWriter writer);
        
        void SaveToStream(BinaryWriter writer, StreamableVersion requiredVersion);
        
        void LoadFromStream(BinaryReader reader);
    }
}

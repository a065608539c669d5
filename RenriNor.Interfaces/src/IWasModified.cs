/*
 * Declares a read-only modification flag and a method to clear it.
 */
namespace RenriNor.Interfaces
{
    
    
    public interface IWasModified
    {
        bool WasModified
        {
            get;
        }
        
        void ClearWasModified();
    }
}

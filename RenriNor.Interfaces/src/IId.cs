/*
 * Declares a settable integer Id together with a method to clear it.
 */
namespace RenriNor.Interfaces
{
    
    
    public interface IId
    {
        int Id
        {
            get;
            set;
        }
        
        void ClearId();
    }
}

/*
 * Declares a read-only IsEmpty flag for objects that can report emptiness.
 */
namespace RenriNor.Interfaces
{
    
    
    public interface IIsEmpty
    {
        bool IsEmpty
        {
            get;
        }
    }
}

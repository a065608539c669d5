/*
 * Declares a Freeze action and an IsFrozen flag for querying that state.
 */
namespace RenriNor.Interfaces
{
    
    
    public interface IFreezable
    {
        
        void Freeze();
        
        bool IsFrozen
        {
            get;
        }
    }
}

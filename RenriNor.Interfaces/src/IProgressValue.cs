/*
 * Declares a settable progress state: a message text plus an integer position and maximum.
 */
namespace RenriNor.Interfaces
{
    
    
    public interface IProgressValue
    {
        string Message
        {
            get;
            set;
        }
        
        int Position
        {
            get;
            set;
        }
        
        int Max
        {
            get;
            set;
        }
    }
}

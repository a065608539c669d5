/*
 * Extends INotifyCollectionChanged with a level-based lock on raising CollectionChanged; lock and
 * unlock each return an int, and both the level and a locked flag can be read.
 */
namespace RenriNor.Interfaces
{
    using System.Collections.Specialized;
    
    
    public interface ILockableNotifyCollectionChanged : INotifyCollectionChanged
    {
        bool LockedRaiseCollectionChanged
        {
            get;
        }
        
        int LockRaiseCollectionChangedLevel
        {
            get;
        }
        
        int LockRaiseCollectionChanged();
        
        int UnlockRaiseCollectionChanged(bool ignoreRaise = false);
    }
}

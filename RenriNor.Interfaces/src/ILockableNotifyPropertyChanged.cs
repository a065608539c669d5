/*
 * Extends INotifyPropertyChanged with a level-based lock on raising PropertyChanged; lock and
 * unlock each return an int, and both the level and a locked flag can be read.
 */
namespace RenriNor.Interfaces
{
    using System.ComponentModel;
    
    
    public interface ILockableNotifyPropertyChanged : INotifyPropertyChanged
    {
        bool LockedRaisePropertyChanged
        {
            get;
        }
        
        int LockRaisePropertyChangedLevel
        {
            get;
        }
        
        int LockRaisePropertyChanged();
        
        int UnlockRaisePropertyChanged(bool ignoreRaise = false);
    }
}

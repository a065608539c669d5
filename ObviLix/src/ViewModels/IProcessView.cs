namespace ObviLix.ViewModels
{
    /// <summary>
    /// What a controller reads from a screen when it makes the screen active.
    /// </summary>
    public interface IProcessView
    {
        bool CurrentlyActive { get; set; }
        string ScreenTitle { get; }
        bool CanGoBack { get; }
        bool CanGoNext { get; }
        bool CanClose { get; }
        bool CanCancel { get; }
    }
}

namespace ObviLix.ViewModels
{
    /// <summary>
    /// One-screen message; Close is the only way on.
    /// </summary>
    public sealed class NotificationViewModel : ProcessViewModel
    {
        public string Message { get; }

        public NotificationViewModel(string message)
        {
            ScreenTitle = "Setup Notification";
            Message = message;
            CanGoBack = false;
            CanGoNext = false;
        }
    }
}

namespace BrimerelValvovia.UIComponents.Controls
{
    /// <summary>
    /// Simple enumeration of types of validation messages that can be displayed to the user
    /// </summary>
    public enum CommunicatorMessageType
    {
        /// <summary>
        /// General is the default value of the enum.
        /// </summary>
        General,
        Information,
        Warning,
        Error,
        Busy
    }
}

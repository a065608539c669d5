using BrimerelValvovia.UIComponents.Controls;

namespace BrimerelValvovia.UIComponents.Interface
{
    /// <summary>
    /// Defines a class that can display one message to the user at a time, and then clear itself.
    /// </summary>
    public interface IMessageCommunicator
    {
        string Message { get; set; }
        CommunicatorMessageType MessageType { get; set; }
        /// <summary>
        /// Clears the single message so the next one can be shown.
        /// </summary>
        void Reset();
    }
}

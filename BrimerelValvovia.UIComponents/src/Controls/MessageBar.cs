using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrimerelValvovia.UIComponents.Controls
{
    /// <summary>
    /// Interaction logic for MessageBar.xaml
    /// </summary>
    public partial class MessageBar : UserControl, UIComponents.Interface.IMessageCommunicator
    {
        /// <summary>
        /// Inherited attached property holding the default message
        /// </summary>
        public static readonly DependencyProperty DefaultMessageProperty = DependencyProperty.RegisterAttached("DefaultMessage", typeof(string), typeof(MessageBar), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Dependency property for the message
        /// </summary>
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(MessageBar), new PropertyMetadata(null));

        /// <summary>
        /// Dependency property for the message type
        /// </summary>
        public static readonly DependencyProperty MessageTypeProperty = DependencyProperty.Register("MessageType", typeof(CommunicatorMessageType), typeof(MessageBar), new PropertyMetadata(default(CommunicatorMessageType)));

        /// <summary>
        /// Dependency property for the icon source
        /// </summary>
        public static readonly DependencyProperty IconSourceProperty = DependencyProperty.Register("IconSource", typeof(ImageSource), typeof(MessageBar), new PropertyMetadata(null));

        /// <summary>
        /// Creates new Message Bar
        /// </summary>
        public MessageBar()
        {
            this.InitializeComponent();
            // DefaultMessage is inherited, so it can be set once on an ancestor. The inherited
            // value is only available after the bar joins the tree, which is why it is read on
            // Loaded rather than in the constructor. Each load overwrites the current message.
            this.Loaded += (s, e) => this.Message = MessageBar.GetDefaultMessage(this);
        }

        /// <summary>
        /// Restores the default message and the general message type
        /// </summary>
        public void Reset()
        {
            // Communicator calls this when no error or InfoText applies along the focused
            // element's path.
            this.Message = GetDefaultMessage(this);
            this.MessageType = CommunicatorMessageType.General;
        }

        /// <summary>
        /// Returns the default message of an element
        /// </summary>
        /// <param name="element">UI element</param>
        /// <returns>default message</returns>
        public static string GetDefaultMessage(DependencyObject element)
        {
            if (element == null)
            {
                throw new System.ArgumentNullException("element");
            }

            // With no ancestor setting a value, this returns the registered default, an empty
            // string.
            return (string)element.GetValue(DefaultMessageProperty);
        }

        /// <summary>
        /// Sets the default message of an element
        /// </summary>
        /// <param name="element">UI element</param>
        /// <param name="value">value to set</param>
        public static void SetDefaultMessage(DependencyObject element, string value)
        {
            if (element == null)
            {
                throw new System.ArgumentNullException("element");
            }

            // Setting this on a container makes the value flow down to every MessageBar beneath
            // it.
            element.SetValue(DefaultMessageProperty, value);
        }

        /// <summary>
        /// Gets or sets the communication message
        /// </summary>
        public string Message
        {
            get { return GetValue(MessageProperty) as string; }
            set { SetValue(MessageProperty, value); }
        }

        /// <summary>
        /// Gets or sets the communication message type
        /// </summary>
        public CommunicatorMessageType MessageType
        {
            get { return (CommunicatorMessageType)GetValue(MessageTypeProperty); }
            set { SetValue(MessageTypeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Icon Source
        /// </summary>
        public ImageSource IconSource
        {
            get { return GetValue(IconSourceProperty) as ImageSource; }
            set { SetValue(IconSourceProperty, value); }
        }
    }
}

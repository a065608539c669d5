using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CommonServiceLocator;
using Prism.Events;
using BrimerelValvovia.UIComponents.Events;
using BrimerelValvovia.UIComponents.Interface;

namespace BrimerelValvovia.UIComponents.Controls
{
    /// <summary>
    /// Class defining the view model for MessageBar object holding message and MessageType
    /// </summary>
    public class CommunicatorMessage
    {
        /// <summary>
        /// Gets or sets the MessageText
        /// </summary>
        public string MessageText { get; set; }

        /// <summary>
        /// Gets or sets the MessageType
        /// </summary>
        public CommunicatorMessageType MessageType { get; set; }
    }

    /// <summary>
    /// Represents the UserControl providing information about current user interface state, and feedback "on focus" during data entry
    /// </summary>
    public class Communicator : UserControl
    {
        /// <summary>
        /// Event aggregator
        /// </summary>
        private IEventAggregator eventAggregator;

        /// <summary>
        /// Element currently observed for validation errors
        /// </summary>
        private DependencyObject validationErrorObservedObject;

        /// <summary>
        /// Information message of the currently active view
        /// </summary>
        private string currentViewInfoMessage = string.Empty;

        /// <summary>
        /// Set when a range message was just shown on losing focus, so the next got focus keeps it
        /// </summary>
        private bool keepRangeMessageOnNextFocus;

        /// <summary>
        /// Dependency property for the message communicator
        /// </summary>
        public static readonly DependencyProperty MessageCommunicatorProperty = DependencyProperty.Register("MessageCommunicator", typeof(IMessageCommunicator), typeof(Communicator), null);

        /// <summary>
        /// Attached property holding the info text of an element
        /// </summary>
        public static readonly DependencyProperty InfoTextProperty = DependencyProperty.RegisterAttached("InfoText", typeof(string), typeof(Communicator), null);

        /// <summary>
        /// Creates new Communicator
        /// </summary>
        public Communicator()
        {
            // ServiceLocator.Current must already be configured with an IEventAggregator when this
            // control is constructed.
            this.eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();

            // With handledEventsToo false, events a child has already marked handled are not seen.
            // Validation.Error only bubbles here from bindings that set NotifyOnValidationError.
            this.AddHandler(Control.GotFocusEvent, new RoutedEventHandler(this.ChildElementGotFocus), false);
            this.AddHandler(Validation.ErrorEvent, new EventHandler<ValidationErrorEventArgs>(this.OnError), false);
            this.AddHandler(UIElement.PreviewLostKeyboardFocusEvent, new RoutedEventHandler(this.PreviewKeyBoardFocus), false);

            // Each tab change replaces the message, and that message becomes the text restored on
            // later focus changes.
            this.eventAggregator.GetEvent<WorkAreaSelectedTabChangeEvent>().Subscribe(this.OnTabSelectionChanged);
        }

        /// <summary>
        /// Gets or sets the MessageCommunicator which has its own Message and MessageType
        /// </summary>
        public IMessageCommunicator MessageCommunicator
        {
            get { return GetValue(MessageCommunicatorProperty) as IMessageCommunicator; }
            set { SetValue(MessageCommunicatorProperty, value); }
        }

        /// <summary>
        /// Sets the value of InfoText DependencyProperty
        /// </summary>
        /// <param name="element">UI element</param>
        /// <param name="value">info text value</param>
        public static void SetInfoText(DependencyObject element, string value)
        {
            element.SetValue(InfoTextProperty, value);
        }

        /// <summary>
        /// Returns the value of InfoText DependencyProperty
        /// </summary>
        /// <param name="element">UI element</param>
        /// <returns>info text</returns>
        public static string GetInfoText(DependencyObject element)
        {
            // InfoText is registered without inheritance, so ProcessEvent walks up the tree itself
            // to find the nearest element that sets it.
            return (string)element.GetValue(InfoTextProperty);
        }

        /// <summary>
        /// Handles the broadcast event to change the message based on the view being activated
        /// </summary>
        /// <param name="message">message to be updated in message bar</param>
        private void OnTabSelectionChanged(string message)
        {
            // Without a message target the tab message is not stored either, so later focus
            // changes restore the previous one.
            if (this.MessageCommunicator == null)
            {
                return;
            }

            this.MessageCommunicator.MessageType = CommunicatorMessageType.Information;
            this.MessageCommunicator.Message = message;
            this.currentViewInfoMessage = message;
        }

        /// <summary>
        /// Manages the error bubble up events raised in the Communicator control
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event arguments</param>
        private void OnError(object sender, ValidationErrorEventArgs e)
        {
            // The original source is the element whose binding failed, not this control where the
            // handler is attached.
            this.ProcessEvent((DependencyObject)e.OriginalSource);
        }

        /// <summary>
        /// Handles the preview key versions of the keyboard & mouse events
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event arguments</param>
        private void PreviewKeyBoardFocus(object sender, RoutedEventArgs e)
        {
            // This runs only when focus leaves an empty NumericTextBox, and the focus change still
            // proceeds because the event is not marked handled. Tags are matched to the labels
            // ignoring case.
            if (this.MessageCommunicator != null && e.OriginalSource is NumericTextBox && string.IsNullOrEmpty((e.OriginalSource as NumericTextBox).Text))
            {
                string tag = (e.OriginalSource as NumericTextBox).Tag as string;
                string message = string.Empty;
                // The type is set to Error before matching, so a tag that matches no label leaves
                // an Error type with an empty message.
                this.MessageCommunicator.MessageType = CommunicatorMessageType.Error;

                if (string.Equals(tag, Properties.Resources.PrecursorMass_ALabel, StringComparison.OrdinalIgnoreCase))
                {
                    message = tag + Properties.AppErrorStrings.Error_Range + "(0.0-10000.9)";
                }
                else if (string.Equals(tag, Properties.Resources.PrecursorTolerance_ALabel, StringComparison.OrdinalIgnoreCase))
                {
                    message = tag + Properties.AppErrorStrings.Error_Range + "(0.0-1000.9)";
                }
                else if (string.Equals(tag, Properties.Resources.SpectrumTolerance_ALabel, StringComparison.OrdinalIgnoreCase))
                {
                    message = tag + Properties.AppErrorStrings.Error_Range + "(0.0-1000.9)";
                }
                else if (string.Equals(tag, Properties.Resources.NumberofPeaks_ALabel, StringComparison.OrdinalIgnoreCase))
                {
                    message = tag + Properties.AppErrorStrings.Error_Range + "(0-10)";
                }
                else if (string.Equals(tag, Properties.Resources.PercentCutOff_ALabel, StringComparison.OrdinalIgnoreCase))
                {
                    message = tag + Properties.AppErrorStrings.Error_Range + "(0-100)";
                }
                else if (string.Equals(tag, Properties.Resources.FragmentTolerance_ALabel, StringComparison.OrdinalIgnoreCase))
                {
                    message = tag + Properties.AppErrorStrings.Error_Range + "(0.001-1000)";
                }
                else if (string.Equals(tag, Properties.Resources.IntensityThreshold_Label, StringComparison.OrdinalIgnoreCase))
                {
                    message = tag + Properties.AppErrorStrings.Error_Range + "(0-100)";
                }

                // Every colon is removed from the composed text, so a tag ending in a colon does
                // not leave one inside the sentence.
                this.MessageCommunicator.Message = message.Replace(":", string.Empty);
                this.keepRangeMessageOnNextFocus = !string.IsNullOrEmpty(message);
                return;
            }
        }

        /// <summary>
        /// Handles the got_focus routed event to change the message while the focus shifts from 1 element to another
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event arguments</param>
        private void ChildElementGotFocus(object sender, RoutedEventArgs e)
        {
            // GotFocus bubbles from any child, so moving between fields restores the current
            // view's info message once an error or hint has replaced it, except right after a
            // range message was shown on losing focus.
            if (this.keepRangeMessageOnNextFocus)
            {
                this.keepRangeMessageOnNextFocus = false;
                return;
            }

            if (this.MessageCommunicator != null && this.MessageCommunicator.Message != this.currentViewInfoMessage)
            {
                this.MessageCommunicator.Message = this.currentViewInfoMessage;
                this.MessageCommunicator.MessageType = CommunicatorMessageType.Information;
            }
        }

        /// <summary>
        /// Invokes the verification: whether the triggering happened due to wrong input. This results into triggering of communicator with the error info message or the default message
        /// </summary>
        /// <param name="source">source which triggered the event</param>
        private void ProcessEvent(DependencyObject source)
        {
            CommunicatorMessageType itemMessageType = CommunicatorMessageType.Information;
            // The walk goes from the source up to this control. The first element with a
            // validation error or an InfoText decides the message.
            DependencyObject current = source;

            do
            {
                string message = null;

                // ValidationError can occur anywhere in the visual tree
                // --> there have to first check for validation errors,
                // before we check the type of the source
                // to get specific behaviour of an element (for ex. TextBox)
                if ((bool)current.GetValue(Validation.HasErrorProperty))
                {
                    // HasError guarantees at least one entry in Validation.Errors, which
                    // GetValidationErrorMessage relies on.
                    message = this.GetValidationErrorMessage(current);

                    // only one subscription at a given time is possible!
                    if (this.validationErrorObservedObject != source)
                    {
                        // Observation is attached to the original source, not to the ancestor
                        // carrying the error. Only one element is watched at a time, so the old
                        // handler is detached first.
                        this.StopObservingObjectForValidationErrors();
                        this.StartObservingObjectForValidationErrors(source);
                    }

                    itemMessageType = CommunicatorMessageType.Error;
                }
                else
                {
                    // An element without errors ends any observation, so a later removal on the
                    // earlier source no longer triggers a refresh.
                    this.StopObservingObjectForValidationErrors();
                    if (!string.IsNullOrEmpty(message))
                    {
                        itemMessageType = CommunicatorMessageType.Error;
                    }
                    else
                    {
                        // Communicator's InfoText property supports deferred resolution
                        // of info text values, so if there is no validation
                        // error, we'll see whether there is an info text
                        // associated with the current user interface element
                        message = GetInfoText(current);
                    }
                }

                // Without a MessageCommunicator nothing is shown, and the walk runs on to the end.
                if (!string.IsNullOrEmpty(message) && this.MessageCommunicator != null)
                {
                    this.MessageCommunicator.MessageType = itemMessageType;
                    this.MessageCommunicator.Message = message;
                    return;
                }

                // we still have not reached our owner
                if (current is Visual || current is System.Windows.Media.Media3D.Visual3D)
                {
                    // Visual and Visual3D nodes use the visual tree. Content elements have no
                    // visual parent, so the logical tree takes over from there.
                    current = VisualTreeHelper.GetParent(current);
                }
                else
                {
                    // we are in world of logical tree now and can't use visual tree helper
                    current = LogicalTreeHelper.GetParent(current);
                }
            }
            while (current != null && current != this);

            // This is reached when nothing on the path had an error or InfoText, or when the walk
            // hit a root without reaching this control.
            this.StopObservingObjectForValidationErrors();

            // no InfoText and no MessageCommunicator nor
            // ValidationError was found, "Restore" message
            if (this.MessageCommunicator != null)
            {
                this.MessageCommunicator.Reset();
            }
        }

        /// <summary>
        /// Starts observing for error
        /// </summary>
        /// <param name="source">Depency Object</param>
        private void StartObservingObjectForValidationErrors(DependencyObject source)
        {
            this.validationErrorObservedObject = source;
            // Error events on the watched element now also reach onElementError, in addition to
            // bubbling to OnError.
            Validation.AddErrorHandler(this.validationErrorObservedObject, this.onElementError);
        }

        /// <summary>
        /// Stops observing for error
        /// </summary>
        private void StopObservingObjectForValidationErrors()
        {
            if (this.validationErrorObservedObject == null)
            {
                return;
            }

            Validation.RemoveErrorHandler(this.validationErrorObservedObject, this.onElementError);
            this.validationErrorObservedObject = null;
        }

        /// <summary>
        /// Triggers the error event based on observation
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event arguments</param>
        private void onElementError(object sender, ValidationErrorEventArgs e)
        {
            // Only removals are handled here, because added errors already arrive through OnError.
            // A removal re-runs the walk, so the message falls back to the next error, the
            // InfoText or the default.
            if (e.Action == ValidationErrorEventAction.Removed)
            {
                this.ProcessEvent(this.validationErrorObservedObject);
            }
        }

        /// <summary>
        /// Returns the error message of invalid user input
        /// </summary>
        /// <param name="currentUiElement">userinput having error</param>
        /// <returns>text error message</returns>
        private string GetValidationErrorMessage(DependencyObject currentUiElement)
        {
            // This is only called while HasError is true, so index 0 exists. The first error is
            // the one shown.
            ValidationError validationError = ((System.Collections.Generic.IList<ValidationError>)currentUiElement.GetValue(System.Windows.Controls.Validation.ErrorsProperty))[0];
            if (validationError.Exception != null)
            {
                // Exceptions thrown by a setter reached through reflection arrive wrapped in
                // TargetInvocationException, so the inner message is shown instead.
                System.Exception exception = validationError.Exception is System.Reflection.TargetInvocationException ? validationError.Exception.InnerException : validationError.Exception;
                return exception.Message;
            }

            // Errors from validation rules carry no exception, only ErrorContent.
            return validationError.ErrorContent.ToString();
        }
    }
}

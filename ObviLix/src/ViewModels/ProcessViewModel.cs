using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace ObviLix.ViewModels
{
    /// <summary>
    /// Base for every installer screen. Button state and text changes go out over Messenger with
    /// tokens prefixed by OwnerProcessControllerId, so only the owning controller gets them.
    /// </summary>
    public class ProcessViewModel : ViewModelBase, IProcessView
    {
        private bool _canGoBack = true;
        private bool _canGoNext = true;
        private bool _canClose = true;
        private bool _isBusy;
        private bool _canCancel;
        private string _btnBackText = "Back";
        private string _btnNextText = "Next";
        private string _btnCloseText = "Close";
        private string _btnCancelText = "Cancel";

        public string OwnerProcessControllerId { get; set; }
        public CustomBootstrapper BootstrapperApp { get; private set; }
        public virtual bool CurrentlyActive { get; set; }
        public virtual string ScreenTitle { get; set; }

        public virtual bool CanCancel
        {
            get => _canCancel;
            set
            {
                // Only real changes are sent. The initial field values are never broadcast, so
                // setting a property to its default sends nothing.
                if (_canCancel == value) return;

                var cancelLastState = _canCancel;
                _canCancel = value;
                // The token is built at send time. A value set before OwnerProcessControllerId is
                // assigned, such as in a constructor, goes out under ".Set.Control.State".
                Messenger.Default.Send(new PropertyChangedMessage<bool>(cancelLastState, _canCancel, nameof(CanCancel)), $"{OwnerProcessControllerId}.Set.Control.State");
            }
        }

        public virtual bool CanClose
        {
            get => _canClose;
            set
            {
                if (_canClose == value) return;

                var cancelLastState = _canClose;
                _canClose = value;
                Messenger.Default.Send(new PropertyChangedMessage<bool>(cancelLastState, _canClose, nameof(CanClose)), $"{OwnerProcessControllerId}.Set.Control.State");
            }
        }

        public virtual bool CanGoBack
        {
            get => _canGoBack;
            set
            {
                if (_canGoBack == value) return;

                var goBackLastState = _canGoBack;
                _canGoBack = value;
                Messenger.Default.Send(new PropertyChangedMessage<bool>(goBackLastState, _canGoBack, nameof(CanGoBack)), $"{OwnerProcessControllerId}.Set.Control.State");
            }
        }

        public virtual bool CanGoNext
        {
            get => _canGoNext;
            set
            {
                if (_canGoNext == value) return;

                var goNextLastState = _canGoNext;
                _canGoNext = value;
                Messenger.Default.Send(new PropertyChangedMessage<bool>(goNextLastState, _canGoNext, nameof(CanGoNext)), $"{OwnerProcessControllerId}.Set.Control.State");
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value) return;

                _isBusy = value;
                // Busy state uses one global token and sends only the new value, so every listener
                // sees it whatever controller owns the screen.
                Messenger.Default.Send(_isBusy, "Process.IsBusy");
            }
        }

        public virtual string BtnBackText
        {
            get => _btnBackText;
            set
            {
                if (_btnBackText == value) return;

                var lastBtnBackText = _btnBackText;
                _btnBackText = value;
                // Text changes use a separate ".Set.Control.Text" token from the enabled-state
                // changes.
                Messenger.Default.Send(new PropertyChangedMessage<string>(lastBtnBackText, _btnBackText, nameof(BtnBackText)), $"{OwnerProcessControllerId}.Set.Control.Text");
            }
        }

        public virtual string BtnNextText
        {
            get => _btnNextText;
            set
            {
                if (_btnNextText == value) return;

                var lastBtnNextText = _btnNextText;
                _btnNextText = value;
                Messenger.Default.Send(new PropertyChangedMessage<string>(lastBtnNextText, _btnNextText, nameof(BtnNextText)), $"{OwnerProcessControllerId}.Set.Control.Text");
            }
        }

        public virtual string BtnCloseText
        {
            get => _btnCloseText;
            set
            {
                if (_btnCloseText == value) return;

                var lastBtnCloseText = _btnCloseText;
                _btnCloseText = value;
                Messenger.Default.Send(new PropertyChangedMessage<string>(lastBtnCloseText, _btnCloseText, nameof(BtnCloseText)), $"{OwnerProcessControllerId}.Set.Control.Text");
            }
        }

        public virtual string BtnCancelText
        {
            get => _btnCancelText;
            set
            {
                if (_btnCancelText == value) return;

                var lastBtnCancelText = _btnCancelText;
                _btnCancelText = value;
                Messenger.Default.Send(new PropertyChangedMessage<string>(lastBtnCancelText, _btnCancelText, nameof(BtnCancelText)), $"{OwnerProcessControllerId}.Set.Control.Text");
            }
        }

        public ProcessViewModel()
        {
            // The listener must be registered before the request below. A reply sent during that
            // request then sets BootstrapperApp before derived constructors, which run after this
            // one, read it.
            RegisterPublicMessengerListeners();

            // If nobody answers during this call, BootstrapperApp is still null when a derived
            // constructor such as SuccessViewModel's uses it.
            MessengerInstance.Send("", "Request.Bootstrapper");
        }

        private void RegisterPublicMessengerListeners()
        {
            Messenger.Default.Register<CustomBootstrapper>(this, "Delivery.Bootstrapper", action => { BootstrapperApp = action; });
        }

        /// <summary>
        /// Both overloads share one token, so the receiver tells a step count (1 by default) from a
        /// screen name by the message type.
        /// </summary>
        public void TriggerNavigation(int navigateNext = 1)
        {
            Messenger.Default.Send(navigateNext, $"{OwnerProcessControllerId}.Trigger.Navigation");
        }

        public void TriggerNavigation(string screenToNavigate)
        {
            Messenger.Default.Send(screenToNavigate, $"{OwnerProcessControllerId}.Trigger.Navigation");
        }
    }
}

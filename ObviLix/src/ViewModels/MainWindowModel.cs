using System;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace ObviLix.ViewModels
{
    public class MainWindowModel : ViewModelBase
    {
        private ProcessControllerViewModel _processControllerVm;
        private bool _isBusy;

        public CustomBootstrapper BootstrapperApp { get; }
        public ProcessControllerViewModel ProcessControllerVm
        {
            get { return _processControllerVm; }
            set
            {
                _processControllerVm = value;
                RaisePropertyChanged(() => ProcessControllerVm);
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
                // IsNotBusy is derived from IsBusy, so both bindings must be notified.
                RaisePropertyChanged(() => IsNotBusy);
            }
        }
        public bool IsNotBusy => !IsBusy;

        public RelayCommand MinimizeWindowCommand
        {
            // A new command is built on every get.
            get { return new RelayCommand(MinimizeWindow); }
        }

        public RelayCommand CloseApplicationCommand
        {
            get { return new RelayCommand(CloseApplication); }
        }

        private void MinimizeWindow()
        {
            // MainWindow is null until a window is assigned.
            if (Application.Current.MainWindow != null)
                Application.Current.MainWindow.WindowState = WindowState.Minimized;
        }

        private void CloseApplication()
        {
            BootstrapperApp.CurrentDispatcher.InvokeShutdown();
        }

        /// <summary>
        /// BootstrapperApp stays null here, so the bootstrapper delivery sends null and closing
        /// throws.
        /// </summary>
        public MainWindowModel()
        {
            Init();
        }

        public MainWindowModel(CustomBootstrapper bootstrapperApp)
        {
            BootstrapperApp = bootstrapperApp;
            Init();
        }

        private void Init()
        {
            LoadGlobalResourceDictionares();
            RegisterPublicMessengerListeners();
            ProcessControllerVm = new ProcessControllerViewModel();
        }

        private void LoadGlobalResourceDictionares()
        {
            // WPF allows only one Application per AppDomain. The bootstrapper host may have none
            // yet, and creating one sets Application.Current so the theme can be merged.
            if (Application.Current == null)
                new Application();
            // The relative theme URI resolves against ResourceAssembly, so this must be set before
            // LoadComponent.
            Application.ResourceAssembly = typeof(CustomBootstrapper).Assembly;
            var win10 = (ResourceDictionary)Application.LoadComponent(new Uri(@"/Resources/Themes/Win10.xaml", UriKind.Relative));
            if (Application.Current != null)
                Application.Current.Resources.MergedDictionaries.Add(win10);
        }

        private void RegisterPublicMessengerListeners()
        {
            //Tell the rest of the app where the bootstrapper instance is (for installing and saving users settings)
            Messenger.Default.Register<string>(this, "Request.Bootstrapper", action =>
            {
                // The request payload is ignored. The reply goes out on a separate token.
                Messenger.Default.Send(BootstrapperApp, "Delivery.Bootstrapper");
            });

            //Reveal the Busy graphic if any of the sub viewmodels are doing something
            Messenger.Default.Register<bool>(this, "Process.IsBusy", (action) =>
            {
                // The last message wins. Senders are not counted, so any false hides the busy
                // graphic.
                IsBusy = action;
            });

            //Quickly display an exception
            Messenger.Default.Register<Exception>(this, "Request.Display.ExceptionView", LoadExceptionView);

            //Quickly display a notification
            Messenger.Default.Register<string>(this, "Request.Display.NotificationView", LoadNotificationView);
        }

        //Use this method to set which View will be embedded in the main window
        public void LoadSpecificProcessView(ProcessViewModel processViewModel)
        {
            // This replaces the whole controller instead of changing the current one's view.
            ProcessControllerVm = new ProcessControllerViewModel(processViewModel);
        }

        //Use this method to display the default views of the application
        public void LoadDefaultProcessFlowViews()
        {
            // This acts on whichever controller is current, including one set by
            // LoadSpecificProcessView.
            ProcessControllerVm.InitMainProcessFlowViews();
        }

        //Use this method to load an Exception message quickly to the main display
        public void LoadExceptionView(Exception exception)
        {
            LoadSpecificProcessView(new ExceptionViewModel(exception));
        }

        //Use this method to load a simple message quickly to the main display
        public void LoadNotificationView(string message)
        {
            LoadSpecificProcessView(new NotificationViewModel(message));
        }
    }
}

using System;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace ObviLix.ViewModels
{
    /// <summary>
    /// Starts the planned operation the first time it is shown, and moves on to the error, restart
    /// or success screen when Burn reports that Apply is complete.
    /// </summary>
    public sealed class OperationApplierViewModel : ProcessViewModel
    {
        // Burn raises its events on the engine thread; the screen is updated on the UI thread
        // that builds this view model.
        private readonly Dispatcher _uiDispatcher = Dispatcher.CurrentDispatcher;
        private bool _currentlyActive;
        private bool _operationStarted;

        public string OperationCurrentStep => BootstrapperApp.OperationCurrentStep;

        public string OperationProgressLog => BootstrapperApp.OperationProgressLog;

        public override bool CurrentlyActive
        {
            get { return _currentlyActive; }
            set
            {
                _currentlyActive = value;
                if (!value || _operationStarted) return;

                _operationStarted = true;
                CanGoBack = false;
                CanGoNext = false;
                CanClose = false;
                CanCancel = true;
                IsBusy = true;
                BootstrapperApp.LogChanged += OnLogChanged;
                BootstrapperApp.RegisterOperationEvents();
                // Subscribed after the bootstrapper's own handler, so the final result and the
                // reboot flag are set when OnApplyComplete runs.
                BootstrapperApp.ApplyComplete += OnApplyComplete;
                BootstrapperApp.StartOperation();
            }
        }

        public OperationApplierViewModel()
        {
            ScreenTitle = $"{BootstrapperApp.RequestedActionCommand} in Progress";
            // The Cancel button of the controller sends this; the bootstrapper answers the next
            // engine callback with Cancel.
            Messenger.Default.Register<bool>(this, "Request.CancelOperation", cancel => BootstrapperApp.CancelRequested = cancel);
        }

        private void OnLogChanged(object sender, EventArgs e)
        {
            _uiDispatcher.BeginInvoke(new Action(() =>
            {
                RaisePropertyChanged(nameof(OperationCurrentStep));
                RaisePropertyChanged(nameof(OperationProgressLog));
            }));
        }

        private void OnApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            BootstrapperApp.ApplyComplete -= OnApplyComplete;
            var status = e.Status;
            _uiDispatcher.BeginInvoke(new Action(() => ShowOperationResult(status)));
        }

        private void ShowOperationResult(int status)
        {
            IsBusy = false;
            CanCancel = false;

            if (BootstrapperApp.InstallerFinalResult == ActionResult.Failure)
            {
                var packageException = BootstrapperApp.PackageException;
                Exception exception = new Exception($"The operation ended with status 0x{status:X8}.");
                if (packageException != null)
                {
                    packageException.PackageName = BootstrapperApp.MsiBundle.GetPackageName(packageException.PackageId);
                    exception = packageException.GetDetailedException();
                }
                Messenger.Default.Send(exception, "Request.Display.ExceptionView");
            }
            // The restart screen comes after the success screen, which has Next off, so it is
            // reached only by name from here.
            else if (BootstrapperApp.IsRebootRequired)
                TriggerNavigation(nameof(RestartViewModel));
            else
                TriggerNavigation();
        }
    }
}

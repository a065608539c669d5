/*
 * Runs a wizard as an ordered list of screen view models and mirrors the current screen's title,
 * button states and button texts into its own properties for the view. Each controller has a
 * random Id, stamps it on its screens as their owner, and listens for messages whose tokens start
 * with that Id. Those messages set properties, navigate, or show and hide a nested controller.
 * Navigation moves by index or by screen type name. A nested controller built with an owner Id
 * tells that owner to hide it when navigation runs past either end of its list.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using ObviLix.Views;
using System;
using System.Reflection;


namespace ObviLix.ViewModels
{
    public class ProcessControllerViewModel: ProcessViewModel
    {
        #region Props

        /// <summary>
        /// The screen shown now; navigation finds its position in _mainProcessFlowViews by IndexOf.
        /// </summary>
        private ProcessViewModel _currentProcessScreenVm = null;
        /// <summary>
        /// The nested controller shown over this one; it is replaced, never cleared, when another
        /// one is activated.
        /// </summary>
        private ProcessControllerViewModel _subProcessControllerVm = null;

        /// <summary>
        /// ShowSubProcessController keeps these two flags opposite, so the view shows either the
        /// current screen or the nested controller.
        /// </summary>
        private bool _currentProcessViewEnabled;
        private bool _subProcessViewEnabled = false;

        /// <summary>
        /// These fields hold the controller's own copies of the screen's values;
        /// UpdateProcessControls fills them from the current screen, so the view can bind to the
        /// controller alone.
        /// </summary>
        private string _screenTitle;
        private bool _canGoNext;
        private bool _canGoBack;
        private bool _canClose;
        private bool _canCancel;
        private string _btnBackText;
        private string _btnNextText;
        private string _btnCloseText;
        private string _btnCancelText;

        public ProcessControllerViewModel SubProcessControllerVm 
        {
            get
            {
                return _subProcessControllerVm;
            }
            set
            {
                if (_subProcessControllerVm == value)
                {
                    return;
                }
                _subProcessControllerVm = value;
                RaisePropertyChanged(() => SubProcessControllerVm);
            }
        }

        public bool CurrentProcessViewEnabled
        {
            get
            {
                return _currentProcessViewEnabled;
            }
            set
            {
                _currentProcessViewEnabled = value;
                RaisePropertyChanged(() => CurrentProcessViewEnabled);
            }
        }

        public bool SubProcessViewEnabled
        {
            get
            {
                return _subProcessViewEnabled;
            }
            set
            {
                _subProcessViewEnabled = value;
                RaisePropertyChanged(() => SubProcessViewEnabled);
            }
        }

        public override string ScreenTitle
        {
            get
            {
                return _screenTitle;
            }
            set
            {
                if (_screenTitle == value)
                {
                    return;
                }
                _screenTitle = value;
                RaisePropertyChanged(() => ScreenTitle);
            }
        }

        public override bool CanGoNext
        {
            get
            {
                return _canGoNext;
            }
            set
            {
                _canGoNext = value;
                RaisePropertyChanged(() => CanGoNext);
            }
        }

        public override bool CanGoBack
        {
            get
            {
                return _canGoBack;
            }
            set
            {
                _canGoBack = value;
                RaisePropertyChanged(() => CanGoBack);
            }
        }

        public override bool CanClose
        {
            get
            {
                return _canClose;
            }
            set
            {
                _canClose = value;
                RaisePropertyChanged(() => CanClose);
            }
        }

        public override bool CanCancel
        {
            get
            {
                return _canCancel;
            }
            set
            {
                _canCancel = value;
                RaisePropertyChanged(() => CanCancel);
            }
        }

        public override string BtnBackText
        {
            get
            {
                return _btnBackText;
            }
            set
            {
                if (_btnBackText == value)
                {
                    return;
                }
                _btnBackText = value;
                RaisePropertyChanged(() => BtnBackText);
            }
        }

        public override string BtnNextText
        {
            get
            {
                return _btnNextText;
            }
            set
            {
                if (_btnNextText == value)
                {
                    return;
                }
                _btnNextText = value;
                RaisePropertyChanged(() => BtnNextText);
            }
        }

        public override string BtnCloseText
        {
            get
            {
                return _btnCloseText;
            }
            set
            {
                if (_btnCloseText == value)
                {
                    return;
                }
                _btnCloseText = value;
                RaisePropertyChanged(() => BtnCloseText);
            }
        }

        public override string BtnCancelText
        {
            get
            {
                return _btnCancelText;
            }
            set
            {
                if (_btnCancelText == value)
                {
                    return;
                }
                _btnCancelText = value;
                RaisePropertyChanged(() => BtnCancelText);
            }
        }

        /// <summary>
        /// Each command property returns a new RelayCommand on every read.
        /// </summary>
        public RelayCommand NextProcessCommand
        {
            get
            {
                return new RelayCommand(GoToNextProcess);
            }
        }

        public RelayCommand PreviousProcessCommand
        {
            get
            {
                return new RelayCommand(GoToPreviousProcess);
            }
        }

        public RelayCommand CloseApplicationCommand
        {
            get
            {
                return new RelayCommand(CloseApplication);
            }
        }

        public RelayCommand CancelOperationCommand
        {
            get
            {
                return new RelayCommand(CancelOperation);
            }
        }

        public ProcessViewModel CurrentProcessScreenVm
        {
            get
            {
                return _currentProcessScreenVm;
            }
            set
            {
                if (_currentProcessScreenVm == value)
                {
                    return;
                }
                _currentProcessScreenVm = value;
                RaisePropertyChanged(() => CurrentProcessScreenVm);
            }
        }

        /// <summary>
        /// A 32-digit hex GUID per instance; every message token this controller listens on starts
        /// with it, so a message meant for one controller does not reach another.
        /// </summary>
        public string Id = System.Guid.NewGuid().ToString("N");

        #endregion Props

        #region Member Vars

        /// <summary>
        /// The screen queue that navigation indexes into; the list-taking constructor replaces it
        /// with the caller's list.
        /// </summary>
        private readonly List<ProcessViewModel> _mainProcessFlowViews = new List<ProcessViewModel>();

        #endregion Member Vars

        #region Constructor

        /// <summary>
        /// Starts with an empty queue; InitMainProcessFlowViews must run before the controller has
        /// a current screen.
        /// </summary>
        public ProcessControllerViewModel()
        {
            ShowSubProcessController(false);
            RegisterDirectMessageListeners();
        }

        /// <summary>
        /// Runs a flow of one screen.
        /// </summary>
        public ProcessControllerViewModel(ProcessViewModel processViewModel)
        {
            ShowSubProcessController(false);
            RegisterDirectMessageListeners();
            InitSpecificProcessView(processViewModel);
        }

        /// <summary>
        /// The given list becomes the queue itself, not a copy. The owner Id marks this controller
        /// as nested, which changes what UpdateScreen does at the ends of the list.
        /// </summary>
        public ProcessControllerViewModel(List<ProcessViewModel> subMainProcessFlowViews, string ownerProcessControllerId)
        {
            ShowSubProcessController(false);
            RegisterDirectMessageListeners();
            _mainProcessFlowViews = subMainProcessFlowViews;
            OwnerProcessControllerId = ownerProcessControllerId;
            FinishUpProcessViewQueue();
        }

        #endregion Constructor

        private void RegisterDirectMessageListeners()
        {
            // Register messages in case we need to invoke from another thread
            Messenger.Default.Register<PropertyChangedMessage<bool>>(this, Id + ".Set.Control.State", action =>
            {
                // The message's property name is looked up on the runtime type by reflection; a
                // name with no matching public property is ignored.
                PropertyInfo prop = GetType().GetProperty(action.PropertyName);
                if (prop != null)
                {
                    // Going through the public setter raises the usual change notification; a bool
                    // message named CanGoNext with value true enables Next.
                    prop.SetValue(this, action.NewValue);
                }
            });

            Messenger.Default.Register<PropertyChangedMessage<string>>(this, Id + ".Set.Control.Text", action =>
            {
                PropertyInfo prop = GetType().GetProperty(action.PropertyName);
                if (prop != null)
                {
                    prop.SetValue(this, action.NewValue);
                }
            });

            // Both navigation handlers share one token and the messenger picks by payload type: an
            // int moves by that many steps, a string jumps to a screen by its type name.
            Messenger.Default.Register<int>(this, Id + ".Trigger.Navigation", UpdateScreen);

            Messenger.Default.Register<string>(this, Id + ".Trigger.Navigation", UpdateScreen);

            // A screen sends a ready nested controller here; see
            // FeatureSelectionViewModel.ConfigurePackage.
            Messenger.Default.Register<ProcessControllerViewModel>(this, Id + ".Activate.SubProcess", ActivateSubProcess);

            // A nested controller sends false here when it leaves its list, which hides it again.
            Messenger.Default.Register<bool>(this, Id + ".Show.SubProcess", ShowSubProcessController);
        }

        private void ActivateSubProcess(ProcessControllerViewModel subProcessControllerVm)
        {
            SubProcessControllerVm = subProcessControllerVm;
            ShowSubProcessController(true);
        }

        public void ShowSubProcessController(bool enabled)
        {
            // Enabling the nested view always disables the current screen view, and the reverse.
            SubProcessViewEnabled = enabled;
            CurrentProcessViewEnabled = !SubProcessViewEnabled;
        }

        /// <summary>
        /// Rebuilds the queue from the requested launch action and always ends it with the
        /// operation applier, success and restart screens. Screens are constructed here, so their
        /// constructor side effects run now: the repair and uninstall screens set requested package
        /// states when the queue is built, not when they are shown. Example: Uninstall gives
        /// Uninstall, OperationApplier, Success, Restart; an action not listed in the switch gives
        /// just the last three.
        /// </summary>
        public void InitMainProcessFlowViews()
        {
            // Clearing lets the method run again on the same controller without duplicating
            // screens.
            _mainProcessFlowViews.Clear();

            switch (BootstrapperApp.RequestedActionCommand)
            {
                case LaunchAction.Install:
                    AddRequirementReportToQueue();
                    _mainProcessFlowViews.Add(new EulaViewModel());
                    AddFeatureSelectionToQueue();
                    break;

                case LaunchAction.Uninstall:
                    _mainProcessFlowViews.Add(new UninstallViewModel());
                    break;

                case LaunchAction.Repair:
                    _mainProcessFlowViews.Add(new RepairViewModel());
                    break;

                case LaunchAction.Modify:
                    _mainProcessFlowViews.Add(new ModifyViewModel());
                    AddFeatureSelectionToQueue();
                    break;
            }

            _mainProcessFlowViews.Add(new OperationApplierViewModel());
            _mainProcessFlowViews.Add(new SuccessViewModel());
            _mainProcessFlowViews.Add(new RestartViewModel());

            FinishUpProcessViewQueue();
        }

        private void AddRequirementReportToQueue()
        {
            // Unfortunatelly, requirement report is not supported for multiple packaging since
            //  the only way to get hold of the ProductRequirement is by using WixRequirementReference
            //  or WixProductRequirement primitives inside the installer msi.
            // Such primitives can be only used if ONLY one bundle is to be installed per 'msi'.
            if (BootstrapperApp.MsiBundle.AllMsiPackages.Count(x => x.IsMainPackage) != 1)
            {
                return;
            }

            // Exactly one main package exists at this point, so First finds it; its flag decides
            // whether the report screen is added.
            if (BootstrapperApp.MsiBundle.AllMsiPackages.First(x => x.IsMainPackage).ShowRequirementReport)
            {
                _mainProcessFlowViews.Add(new RequirementReportViewModel());
            }
        }

        private void AddFeatureSelectionToQueue()
        {
            // When selection is skipped, every package is marked for install at once, while the
            // queue is built, and no selection screen is added.
            if (BootstrapperApp.MsiBundle.SkipPackageSelection)
            {
                BootstrapperApp.MsiBundle.MarkEverythingToInstall();
            }
            else
            {
                _mainProcessFlowViews.Add(new FeatureSelectionViewModel());
            }
        }

        /// <summary>
        /// Replaces the whole queue with the one screen and makes it current.
        /// </summary>
        public void InitSpecificProcessView(ProcessViewModel processViewModel)
        {
            _mainProcessFlowViews.Clear();
            _mainProcessFlowViews.Add(processViewModel);
            FinishUpProcessViewQueue();
        }

        private void FinishUpProcessViewQueue()
        {
            // The owner Id lets each screen address messages to this controller's tokens.
            _mainProcessFlowViews.ForEach((pv) => 
            {
                pv.OwnerProcessControllerId = Id;
            });

            // The first screen becomes current; with an empty queue this is null.
            CurrentProcessScreenVm = _mainProcessFlowViews.FirstOrDefault();
            UpdateProcessControls(CurrentProcessScreenVm);
        }

        private void GoToNextProcess()
        {
            UpdateScreen();
        }

        private void GoToPreviousProcess()
        {
            UpdateScreen(-1);
        }

        /// <summary>
        /// Moves by jumps positions from the current screen. With five screens and the current one
        /// at index 4, a jump of 1 gives 5, which is out of range: a nested controller asks its
        /// owner to hide it and the main controller stays where it is. Back from index 0 gives -1
        /// and is handled the same way. A current screen missing from the list has IndexOf -1, so a
        /// jump of 1 lands on index 0.
        /// </summary>
        private void UpdateScreen(int jumps = 1)
        {
            var steps = jumps;
            var index = _mainProcessFlowViews.IndexOf(CurrentProcessScreenVm) + steps;

            if (index <= -1 || index >= _mainProcessFlowViews.Count)
            {
                if (OwnerProcessControllerId != null)
                {
                    // Only subprocesses have an OwnerProcessControllerId.
                    // Main process does not need to invoke for listener on owner process controller.
                    Messenger.Default.Send(false, OwnerProcessControllerId + ".Show.SubProcess");
                }

                return;
            }

            UpdateActiveScreen(_mainProcessFlowViews[index]);
        }

        private void UpdateScreen(string screenToNavigate)
        {
            // Matches the runtime class name exactly, such as "SuccessViewModel"; the first match
            // wins and an unknown name does nothing.
            var screenToActivate = _mainProcessFlowViews.FirstOrDefault(x => x.GetType().Name == screenToNavigate);

            if (screenToActivate != null)
            {
                UpdateActiveScreen(screenToActivate);
            }
        }

        private void UpdateActiveScreen(ProcessViewModel newActiveScreen)
        {
            // The leaving screen loses its active flag before the new one gets it in
            // UpdateProcessControls.
            CurrentProcessScreenVm.CurrentlyActive = false;

            CurrentProcessScreenVm = newActiveScreen;
            UpdateProcessControls(CurrentProcessScreenVm);
        }

        /// <summary>
        /// Copies the screen's values at this moment and marks it active; these fields change
        /// afterwards only through their setters, such as via the Set.Control messages.
        /// </summary>
        private void UpdateProcessControls(IProcessView currentProcessScreenVm)
        {
            currentProcessScreenVm.CurrentlyActive = true;

            ScreenTitle = currentProcessScreenVm.ScreenTitle;
            CanGoBack = currentProcessScreenVm.CanGoBack;
            CanGoNext = currentProcessScreenVm.CanGoNext;
            CanClose = currentProcessScreenVm.CanClose;
            CanCancel = currentProcessScreenVm.CanCancel;
            BtnBackText = CurrentProcessScreenVm.BtnBackText;
            BtnNextText = CurrentProcessScreenVm.BtnNextText;
            BtnCloseText = CurrentProcessScreenVm.BtnCloseText;
            BtnCancelText = CurrentProcessScreenVm.BtnCancelText;
        }

        private void CloseApplication()
        {
            // Shuts down the bootstrapper's dispatcher directly; no cancel request or reboot flag
            // is set on this path.
            BootstrapperApp.CurrentDispatcher.InvokeShutdown();
        }

        private void CancelOperation()
        {
            // Sent with no token-owning Id; the operation applier screen, whichever controller holds
            // it, passes it on to the bootstrapper.
            MessengerInstance.Send(true, "Request.CancelOperation");
        }
    }
}

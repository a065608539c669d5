/*
 * Runs a WiX Burn bootstrapper application. It reads bundle, package and feature data from the XML
 * file beside its assembly, lets command-line name=value pairs overwrite Burn string variables
 * that already exist, detects what is installed, and turns a requested Install into Modify or
 * Uninstall when main packages are already present. In a silent run it sets the requested states
 * itself, starts Plan and blocks until ApplyComplete; in full UI it opens the main window and
 * pumps the WPF dispatcher until that window closes. Plan and Apply are chained through engine
 * events: detect handlers fill CurrentState, plan handlers push RequestedState and MSI property
 * values into the engine, and execute handlers append to a progress log and raise LogChanged.
 * Run's thread polls two flags set by the DetectComplete and ApplyComplete handlers, and whatever
 * InstallerFinalResult holds at the end becomes the exit code passed to Engine.Quit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using ObviLix.Models;
using ObviLix.ViewModels;
using ObviLix.Views;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Deployment.WindowsInstaller;
using System.IO;
using System.Text.RegularExpressions;

namespace ObviLix
{
	public class CustomBootstrapper : BootstrapperApplication
	{
        /// <summary>
        /// Set to true by OnDetectComplete from an engine callback; Run's thread polls it in
        /// WaitDetectionToComplete, which returns only once it is true.
        /// </summary>
        private bool _engineDetectionComplete;
        /// <summary>
        /// Set to true by OnApplyComplete as its last step, after the final result and reboot flag
        /// are settled, so WaitApplyToComplete returns only when both can be read.
        /// </summary>
        private bool _engineApplyComplete;
        /// <summary>
        /// Replaced by OnError on each engine error, so it holds the most recent error only; it
        /// stays null when no error is reported.
        /// </summary>
        public MsiException PackageException;

        #region Public Properties

        /// <summary>
        /// Evaluated on every read and returns the dispatcher of the calling thread, so it only
        /// reaches the UI dispatcher when read from the thread that runs Run.
        /// </summary>
        public Dispatcher CurrentDispatcher => Dispatcher.CurrentDispatcher;

        /// <summary>
        /// Holds only the most recent status text written by LogCurrentStatus; earlier texts
        /// survive only in OperationProgressLog.
        /// </summary>
        public string OperationCurrentStep { get; set; } = string.Empty;

        /// <summary>
        /// Cast to int and used as the process exit code in Run's finally block; set to Failure by
        /// a caught exception, by OnError, or by a negative apply status.
        /// </summary>
        public Microsoft.Deployment.WindowsInstaller.ActionResult InstallerFinalResult { get; set; }

        private string _operationProgressLog = string.Empty;

        /// <summary>
        /// Append-only text log: assigning a value adds it plus a line break instead of replacing
        /// the text, e.g. setting "A" and then "B" yields "A", newline, "B", newline.
        /// </summary>
        public string OperationProgressLog
        {
            get { return _operationProgressLog; }
            set
            {
                _operationProgressLog += $"{value}{Environment.NewLine}";
            }
        }

        /// <summary>
        /// Built by LoadBootstrapperAppData before detection starts, because the detect and plan
        /// handlers look up packages and features in it.
        /// </summary>
        public MsiBundle MsiBundle { get; private set; }

        public string ExceptionDetailsReport { get; set; } = string.Empty;

        /// <summary>
        /// Starts as WixBundleAction, may be corrected by ModifyInstallerRequestedAction, and is
        /// what StartOperation passes to Engine.Plan at the moment it is called.
        /// </summary>
        public Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction RequestedActionCommand { get; set; }

        /// <summary>
        /// A null or empty value means validation passed; any text stops the silent run and, in
        /// full UI, shows that text in a notification view instead of the normal flow.
        /// </summary>
        private string CustomValidationResult { get; set; }

        /// <summary>
        /// Set by OnApplyComplete when the engine reports that a restart was initiated or is
        /// required.
        /// </summary>
        public bool IsRebootRequired { get; set; }

        /// <summary>
        /// Read by OnShutdown: when true, the shutdown callback answers Restart to the engine.
        /// </summary>
        public bool UserTriggerReboot { get; set; }

        /// <summary>
        /// Set by the Cancel button; the next package or MSI message callback answers Cancel.
        /// </summary>
        public bool CancelRequested { get; set; }

        private MainWindow MainWindow { get; set; }

        private MainWindowModel MainWindowModel { get; set; }

        /// <summary>
        /// Raised by LogCurrentStatus after every status change, synchronously on the thread that
        /// reported the status, which is an engine callback thread during Plan and Apply.
        /// </summary>
        public event EventHandler LogChanged;


        #endregion


        #region BootstrapperApplication methods

        /// <summary>
        /// Entry point the engine calls. The steps are ordered: bundle data must be loaded before
        /// detection so the detect handlers can find packages, and detection must finish before the
        /// requested action is corrected, because that correction reads each main package's
        /// CurrentState.
        /// </summary>
        protected override void Run()
        {
            try
            {
                LoadBootstrapperAppData();
                
                SetCommandLineArguments(); //Just in case some command line argument has to overwrite the burn variables.

                DetectCurrentComponentsStatus();

                LoadExtendedPackageConfigData();

                //Based on the current product status and the requested user action, the value of the requested action
                //command is corrected if that requested action can´t be performed
                ModifyInstallerRequestedAction();

                //Applies only to pre-requisites
                CheckBootstrapperCustomValidations();


                // WixBundleUILevel comes from the engine variable; Embedded, None and Passive all
                // take the windowless path, while Full shows the window.
                switch (WixBundleUILevel)
                {
                    case Display.Embedded:
                    case Display.None:
                    case Display.Passive:
                        // With a non-empty validation result a silent run does nothing further and
                        // falls through to the finally block, quitting with the current
                        // InstallerFinalResult.
                        if (string.IsNullOrEmpty(CustomValidationResult))
                        {
                            // No screen sets the requested states in a silent run, so they are set
                            // here the way the screen of each action sets them.
                            SetSilentRequestedStates();
                            // Handlers must be attached before StartOperation, because Plan raises
                            // its callbacks after Engine.Plan is called and the chain to Apply
                            // relies on OnPlanComplete.
                            RegisterOperationEvents();
                            StartOperation();
                            // Plan and Apply go on in the engine, so Run waits for ApplyComplete
                            // before the finally block quits with the result.
                            WaitApplyToComplete();
                        }
                        break;

                    // Dispatcher.Run blocks this thread until the main window's Closed handler
                    // calls InvokeShutdown; only then does the finally block quit the engine.
                    case Display.Full:
                        ShowInitialScreen();
                        Dispatcher.Run();
                        break;
                }
            }
            catch (Exception e)
            {
                // Any exception from the steps above ends in failure, whatever result had been set
                // before.
                InstallerFinalResult = ActionResult.Failure;

                Engine.Log(LogLevel.Error, Helper.GetExceptionDetailReport(e));

                // Without a full UI nothing is shown; the return still runs the finally block, so
                // the engine quits with Failure.
                if (WixBundleUILevel != Display.Full) return;

                // Builds a fresh main window showing the exception, then pumps the dispatcher
                // until the user closes it.
                ShowExceptionScreen(e);
                Dispatcher.Run();
            }
            finally
            {
                // Runs on every path (silent, full UI or exception), so the engine is told to quit
                // exactly once from Run with the final result as the exit code.
                Engine.Quit((int)InstallerFinalResult);
            }


        }

        /// <summary>
        /// Browses the WIX data (already set by the install engine) to assign them to the bootstrapper entity model
        /// </summary>
        private void LoadBootstrapperAppData()
        {
            // The XML file is read from the directory of this assembly; only the first
            // WixBundleProperties element is used, while every package and feature element is
            // turned into a model.
            var xmlSource = Helper.LoadXmlDocument(Path.Combine(CurrentBootstrapperDirPath, "BootstrapperApplicationData.xml"));
            MsiBundle = MsiBundle.GetMsiBundle(xmlSource.GetElementsByTagName("WixBundleProperties")[0]);
            MsiBundle.AllMsiPackages = MsiPackage.GetMsiPackages(xmlSource.GetElementsByTagName("WixPackageProperties"));
            MsiBundle.AllMsiFeatures = MsiFeature.GetMsiFeatures(xmlSource.GetElementsByTagName("WixPackageFeatureInfo"));
        }

        private void SetCommandLineArguments()
        {
            // Splits each argument at its first '=', so "A=b=c" gives the name "A" and the value
            // "b=c"; arguments without '=' are skipped.
            foreach (var commandLineArgument in Command.GetCommandLineArgs())
            {
                var equalCharacterPosition = commandLineArgument.IndexOf("=", StringComparison.Ordinal);
                if (equalCharacterPosition < 0) continue;
                var argumentName = commandLineArgument.Substring(0, equalCharacterPosition);
                // Substring from the '=' and then drop one character: for "INSTALLFOLDER=C:\App"
                // the index is 13, giving "=C:\App" and then "C:\App".
                var argumentValue = commandLineArgument.Substring(equalCharacterPosition).Substring(1);
                // Only variables the engine already knows are overwritten, and a value equal to
                // the current one is left alone, so unknown names never create new Burn variables.
                if (!Engine.StringVariables.Contains(argumentName) || Engine.StringVariables[argumentName] == argumentValue) continue;
                Engine.StringVariables[argumentName] = argumentValue; //Replace the WIX bundle argument
            }
        }

        /// <summary>
        /// Completes the package models: on Install, parameters are read from the running bundle's
        /// source path, then optional per-bundle and per-package settings are applied from
        /// MsiBundle.config, and finally the component structure is built from whatever was loaded.
        /// </summary>
        private void LoadExtendedPackageConfigData()
        {
            //Solve the inconsistency in the MsiPackage properties (version number, price, package size, MsiProperties, upgrade code, etc.)
            if (WixBundleAction == LaunchAction.Install)
                MsiExtractor.GetPackageParameters(WixBundleSourceProcessPath, MsiBundle.AllMsiPackages);

            // The config file is optional; when it is missing only the package data from the XML
            // file and the extractor is used.
            var configFilePath = Path.Combine(CurrentBootstrapperDirPath, "MsiBundle.config");
            if (File.Exists(configFilePath))
            {
                var configXmlData = Helper.LoadXmlDocument(configFilePath);
                var bundleConfigNode = configXmlData.SelectSingleNode("MsiBundle");
                MsiBundle.SetExtendedOptions(bundleConfigNode);
                foreach (var package in MsiBundle.AllMsiPackages)
                {
                    // Selects the MsiPackage element whose Id attribute equals the package id;
                    // SelectSingleNode yields null when no element matches, and that null is
                    // passed on unchanged.
                    var packageConfigNode = configXmlData.SelectSingleNode($"MsiBundle/MsiPackage[@Id='{package.PackageId}']");
                    package.SetExtendedConfigValues(packageConfigNode);
                }
            }

            // Runs whether or not the config file exists, after all package values have been set.
            MsiBundle.BuildBundleComponentsStructure();
        }

        /// <summary>
        /// Only a requested Install is corrected. Example: two main packages both Present gives
        /// Uninstall; one Present and one Absent gives Modify; none Present, or no main packages at
        /// all, keeps Install.
        /// </summary>
        private void ModifyInstallerRequestedAction()
        {
            RequestedActionCommand = WixBundleAction;
            if (RequestedActionCommand != LaunchAction.Install) return;
            // Deferred query, re-evaluated by each Any and All call below against the CurrentState
            // values filled in during detection.
            var mainPackages = MsiBundle.AllMsiPackages.Where(m => m.IsMainPackage);
            if (mainPackages.Any() && mainPackages.All(msiPackage => msiPackage.CurrentState == PackageState.Present))
                RequestedActionCommand = LaunchAction.Uninstall;
            else if (mainPackages.Any(msiPackage => msiPackage.CurrentState == PackageState.Present))
                RequestedActionCommand = LaunchAction.Modify;
        }

        /// <summary>
        /// Install marks every package Present, Uninstall marks everything Absent, Repair repairs
        /// the packages that are Present, and Modify keeps what is installed.
        /// </summary>
        private void SetSilentRequestedStates()
        {
            // Packages and features not touched by the chosen case keep whatever RequestedState
            // they already had; Repair leaves all features untouched.
            switch (RequestedActionCommand)
            {
                case LaunchAction.Install:
                    // The bundle model decides what "everything" covers for an install.
                    MsiBundle.MarkEverythingToInstall();
                    break;
                case LaunchAction.Uninstall:
                    MsiBundle.AllMsiPackages.ForEach(p => p.RequestedState = RequestState.Absent);
                    MsiBundle.AllMsiFeatures.ForEach(f => f.RequestedState = FeatureState.Absent);
                    break;
                case LaunchAction.Repair:
                    // ToList is needed because ForEach is a List method; only packages detected as
                    // Present are marked for repair.
                    MsiBundle.AllMsiPackages.Where(p => p.CurrentState == PackageState.Present).ToList().ForEach(p => p.RequestedState = RequestState.Repair);
                    break;
                case LaunchAction.Modify:
                    MsiBundle.AllMsiPackages.Where(p => p.CurrentState == PackageState.Present).ToList().ForEach(p => p.RequestedState = RequestState.Present);
                    // Keeps each feature at its detected state, so a silent Modify requests no
                    // feature change.
                    MsiBundle.AllMsiFeatures.ForEach(f => f.RequestedState = f.CurrentState);
                    break;
            }
        }

        /// <summary>
        /// Resets the result to null, so both the silent and the full UI paths take their normal,
        /// non-notification branch.
        /// </summary>
        private void CheckBootstrapperCustomValidations()
        {
            CustomValidationResult = null;
        }

        /// <summary>
        /// Creates the view model around this bootstrapper and binds it to a new window; closing
        /// the window shuts down the calling thread's dispatcher, which ends Dispatcher.Run in Run.
        /// </summary>
        private void SetMainWindow()
        {
            MainWindowModel = new MainWindowModel(this);
            MainWindow = new MainWindow { DataContext = MainWindowModel };
            // The lambda reads CurrentDispatcher when Closed fires, on the window's thread, which
            // is the thread blocked in Dispatcher.Run.
            MainWindow.Closed += (sender, e) => CurrentDispatcher.InvokeShutdown();
        }

        private void ShowInitialScreen()
        {
            SetMainWindow();

            // A validation message replaces the whole default process flow with a single
            // notification view.
            if (!string.IsNullOrEmpty(CustomValidationResult))
            {
                MainWindowModel.LoadSpecificProcessView(new NotificationViewModel(CustomValidationResult));
            }
            else
            {
                MainWindowModel.LoadDefaultProcessFlowViews();
            }
            MainWindow.Show();
        }

        /// <summary>
        /// Used only from Run's catch block in full UI; it builds its own window, so it works even
        /// if the initial screen was never shown.
        /// </summary>
        private void ShowExceptionScreen(Exception ex)
        {
            SetMainWindow();
            MainWindowModel.LoadExceptionView(ex);
            MainWindow.Show();
        }

        #endregion

        #region Bootstrapper commands

        /// <summary>
        /// Engine.Plan returns before planning ends; the rest of the run follows through events,
        /// with OnPlanComplete starting Apply and OnApplyComplete recording the result.
        /// </summary>
        public void StartOperation()
        {
            Engine.Plan(RequestedActionCommand);
        }

        #endregion

        #region Register Operation Events

        /// <summary>
        /// Attaches every plan, apply, execute, error and shutdown handler; the full UI presumably
        /// needs them attached before it starts the operation, just as the silent path does.
        /// </summary>
        public void RegisterOperationEvents()
        {
            PlanBegin += OnPlanBegin;
            PlanPackageBegin += OnPlanPackageBegin;
            PlanMsiFeature += OnPlanMsiFeature;
            PlanComplete += OnPlanComplete;
            ApplyBegin += OnApplyBegin;
            ExecuteMsiMessage += OnExecuteMsiMessage;
            ExecuteBegin += OnExecuteBegin;
            ExecuteFilesInUse += OnExecuteFilesInUse;
            ExecutePackageBegin += OnExecutePackageBegin;
            ExecutePackageComplete += OnExecutePackageComplete;
            ExecuteComplete += OnExecuteComplete;
            ApplyComplete += OnApplyComplete;
            Error += OnError;
            Shutdown += OnShutdown;
        }

        /// <summary>
        /// Keeps the three outputs in step: current step, appended log line, and the LogChanged
        /// notification for listeners.
        /// </summary>
        private void LogCurrentStatus(string currentStatus)
        {
            OperationCurrentStep = currentStatus;
            OperationProgressLog = currentStatus;
            TriggerEvent(LogChanged);
        }

        #endregion

        /// <summary>
        /// Detects the current status of the components of the package
        /// </summary>
        private void DetectCurrentComponentsStatus()
        {
            // Handlers are attached before Engine.Detect so that no package or feature callback is
            // missed.
            DetectRelatedBundle += OnDetectRelatedBundle;
            DetectPackageComplete += OnDetectPackageComplete;
            DetectMsiFeature += OnDetectMsiFeature;
            DetectComplete += OnDetectComplete;

            // Detect runs asynchronously in the engine; the wait below keeps Run from reading
            // package states before they are filled in.
            Engine.Detect(); //Detect current product status. This is a procedure that should bring the current status of all the components of the package
            WaitDetectionToComplete();
            
        }

        private void WaitDetectionToComplete()
        {
            // Polls once a second, so Run resumes up to about a second after detection completes.
            while (!_engineDetectionComplete) //Wait until all the components of the package are processed for its current status detection
            {
                Thread.Sleep(1000);
            }
        }

        private void WaitApplyToComplete()
        {
            // Polls once a second, like the detection wait. _engineApplyComplete is set only by
            // OnApplyComplete.
            while (!_engineApplyComplete)
            {
                Thread.Sleep(1000);
            }
        }

        private void OnDetectRelatedBundle(object sender, DetectRelatedBundleEventArgs detectedBundle)
        {
        }

        private void OnDetectPackageComplete(object sender, DetectPackageCompleteEventArgs detectedPackage)
        {
            // Packages reported by the engine but absent from the bundle data are ignored.
            var msiPackage = MsiBundle.AllMsiPackages.FirstOrDefault(pkg => pkg.PackageId == detectedPackage.PackageId);
            if (msiPackage == null) return;
            msiPackage.CurrentState = detectedPackage.State;
        }

        private void OnDetectMsiFeature(object sender, DetectMsiFeatureEventArgs detectedFeature)
        {
            var msiFeature = MsiBundle.AllMsiFeatures.FirstOrDefault(f => f.FeatureId == detectedFeature.FeatureId);
            if (msiFeature == null) return;
            // The detected feature state becomes the baseline that a silent Modify copies into
            // RequestedState.
            msiFeature.CurrentState = detectedFeature.State;
        }

        /// <summary>
        /// Detaches the package and feature handlers so later detect callbacks no longer change the
        /// stored states, then releases the waiting thread.
        /// </summary>
        private void OnDetectComplete(object sender, DetectCompleteEventArgs e)
        {
            DetectPackageComplete -= OnDetectPackageComplete;
            DetectMsiFeature -= OnDetectMsiFeature;
            DetectComplete -= OnDetectComplete;
            _engineDetectionComplete = true;
        }

        private void OnPlanBegin(object sender, PlanBeginEventArgs e)
        {
            // PackageCount is the number of packages the engine will plan.
            LogCurrentStatus($"Planning started of {e.PackageCount} package(s)");
        }

        /// <summary>
        /// Before the engine plans a package, copies each configurable MSI property of that package
        /// into a Burn string variable of the same name, then hands the engine the package's
        /// RequestedState.
        /// </summary>
        private void OnPlanPackageBegin(object sender, PlanPackageBeginEventArgs e)
        {
            var msiPackage = MsiBundle.AllMsiPackages.FirstOrDefault(p => p.PackageId == e.PackageId);
            if (msiPackage == null) return;

            foreach (var configurableMsiProperty in msiPackage.MsiProperties.Where(p => p.IsConfigurable))
            {
                try
                {
                    // Matches a bracketed upper-case name of at least two characters, e.g.
                    // "[INSTALLDIR]"; "[a]" (lower case) and "[X]" (one character) do not match
                    // and are copied as literal values.
                    if (Regex.IsMatch(configurableMsiProperty.Value, @"^\[[A-Z][A-Z\d\._]+\]$")) //Indicates that the value of the MSI Property is set to another variable (i.g. [MYVARIABLE])
                    {
                        //We need to assign the same value to the burn variable from the source package
                        var referencedBurnVariableName = configurableMsiProperty.Value.Replace("[", "").Replace("]", ""); 
                        // When the referenced variable does not exist, nothing is written for this
                        // property and it keeps any earlier value.
                        if (Engine.StringVariables.Contains(referencedBurnVariableName))
                            Engine.StringVariables[configurableMsiProperty.Name] = Engine.StringVariables[referencedBurnVariableName];
                    }
                    else Engine.StringVariables[configurableMsiProperty.Name] = configurableMsiProperty.Value;
                }
                catch (Exception exception)
                {
                    // A failure on one property is only logged; the loop continues with the next
                    // property and the package state is still set below.
                    Engine.Log(LogLevel.Error, $"There was a problem setting the values of the exposed MsiProperties.\n Exception Details:\n{exception.Message}");
                }
                
            }
            // This assignment decides what the engine plans for the package, so a RequestedState
            // left unchanged by the silent or UI setup is planned as is.
            e.State = msiPackage.RequestedState;
        }


        private void OnPlanMsiFeature(object sender, PlanMsiFeatureEventArgs e)
        {
            var msiFeature = MsiBundle.AllMsiFeatures.FirstOrDefault(f => f.FeatureId == e.FeatureId);
            if (msiFeature == null) return;
            // Features unknown to the bundle model keep the state the engine proposed.
            e.State = msiFeature.RequestedState;
        }

        /// <summary>
        /// Detaches itself before starting Apply, then starts Apply with a zero window handle.
        /// </summary>
        private void OnPlanComplete(object sender, PlanCompleteEventArgs e)
        {
            PlanComplete -= OnPlanComplete;
            LogCurrentStatus("Planning completed.");
            Engine.Apply(IntPtr.Zero);
        }

        /// <summary>
        /// Action to take when an error raise on the installation process
        /// </summary>
        private void OnError(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs e)
        {
            // Marks the run as failed on any engine error; OnApplyComplete only changes the result
            // when it is still Success, so this failure is kept.
            InstallerFinalResult = ActionResult.Failure; ////MSI Error 1603, Fatal error during installation. http://msdn.microsoft.com/en-us/library/windows/desktop/aa368542%28v=vs.85%29.aspx
            PackageException = new MsiException(e);
        }

        private void OnExecutePackageComplete(object sender, ExecutePackageCompleteEventArgs e)
        {
            // GetPackageName turns the engine's package id into the name used in log lines.
            LogCurrentStatus($"Package [{MsiBundle.GetPackageName(e.PackageId)}]: Finished.");
        }

        private void OnExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e)
        {
            // Answers Cancel for this package when the Cancel button was pressed; the status line
            // is still logged afterwards.
            if (CancelRequested) e.Result = Result.Cancel;
            LogCurrentStatus($"Package [{MsiBundle.GetPackageName(e.PackageId)}]: Installing.");
        }

        private void OnExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
        {
            // Same cancel check as for packages, so a pending cancel is answered at the next MSI
            // message as well.
            if (CancelRequested) e.Result = Result.Cancel;
            LogCurrentStatus($"MSI Message: {e.Message}.");
        }

        private void OnExecuteFilesInUse(object sender, ExecuteFilesInUseEventArgs e)
        {
            // Lists each file on its own line inside one status entry; the event's result is left
            // unchanged.
            StringBuilder tempStringBuilder = new StringBuilder();
            foreach (var file in e.Files)
                tempStringBuilder.AppendLine(file);
            LogCurrentStatus($"The following files are in use: {tempStringBuilder}");
        }

        private void OnExecuteBegin(object sender, ExecuteBeginEventArgs e)
        {
            LogCurrentStatus("Installing Packages.");
        }

        private void OnExecuteComplete(object sender, ExecuteCompleteEventArgs e)
        {
            LogCurrentStatus("Finished Installing Packages.");
        }

        private void OnApplyBegin(object sender, ApplyBeginEventArgs e)
        {
            LogCurrentStatus("Installation Started.");
        }

        /// <summary>
        /// Records how the operation ended. It detaches itself, logs the result, turns a negative
        /// status into Failure only if no failure was recorded earlier, flags a reboot when the
        /// engine initiated or requires one, and sets the flag that releases WaitApplyToComplete.
        /// </summary>
        private void OnApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            ApplyComplete -= OnApplyComplete;
            LogCurrentStatus("Operation Complete");
            LogCurrentStatus($"Operation Result: {e.Result}");
            //if the action was not able to finish and there is not a specific final result, assign the msi exception as such
            if (InstallerFinalResult == ActionResult.Success && e.Status < 0)
                InstallerFinalResult = ActionResult.Failure;

            //http://stackoverflow.com/questions/29022038/wix-custom-burn-bootstrapper-reboot-parameter
            //http://stackoverflow.com/questions/5802753/setting-exit-code-when-using-wix-burn-bundle
            if (e.Restart == ApplyRestart.RestartInitiated || e.Restart == ApplyRestart.RestartRequired)
                IsRebootRequired = true;
            // Set last so the silent path reads a final result and reboot flag that are already
            // settled when it quits.
            _engineApplyComplete = true;
        }

        private void OnShutdown(object sender, ShutdownEventArgs e)
        {
            // Other results are left as the engine proposed, so without the user's choice no
            // restart is requested here.
            if (UserTriggerReboot) e.Result = Result.Restart;
        }

        #region Auxiliar Function Methods

        /// <summary>
        /// The null-conditional invoke does nothing when no handler is attached.
        /// </summary>
        private void TriggerEvent(EventHandler customEventHandler)
        {
            customEventHandler?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Burn Variables

        /// <summary>
        /// Each property below reads the engine variable on every access; none is cached, so a
        /// value changed by the command line or the plan handler is seen at once.
        /// </summary>
        public string WixBundleLog => Engine.StringVariables["WixBundleLog"];
        public string AdminToolsFolder => Engine.StringVariables["AdminToolsFolder"];
        public string AppDataFolder => Engine.StringVariables["AppDataFolder"];
        public string CommonAppDataFolder => Engine.StringVariables["CommonAppDataFolder"];
        public string CommonFilesFolder => Engine.StringVariables["CommonFilesFolder"];
        public string CommonFiles64Folder => Engine.StringVariables["CommonFiles64Folder"];
        public string CommonFiles6432Folder => Engine.StringVariables["CommonFiles6432Folder"];
        /// <summary>
        /// Boolean variables are true only when the text is exactly "1"; "0", an empty string or
        /// any other text gives false.
        /// </summary>
        public bool CompatibilityMode => Engine.StringVariables["CompatibilityMode"] == "1";
        public string ComputerName => Engine.StringVariables["ComputerName"];
        /// <summary>
        /// Parsed with the current culture's date rules on each read.
        /// </summary>
        public DateTime Date => Convert.ToDateTime(Engine.StringVariables["Date"]);
        public string DesktopFolder => Engine.StringVariables["DesktopFolder"];
        public string FavoritesFolder => Engine.StringVariables["FavoritesFolder"];
        public string FontsFolder => Engine.StringVariables["FontsFolder"];
        public string InstallerName => Engine.StringVariables["InstallerName"];
        public string InstallerVersion => Engine.StringVariables["InstallerVersion"];
        public string LocalAppDataFolder => Engine.StringVariables["LocalAppDataFolder"];
        public string LogonUser => Engine.StringVariables["LogonUser"];
        public string MyPicturesFolder => Engine.StringVariables["MyPicturesFolder"];
        public string NTProductType => Engine.StringVariables["NTProductType"];
        public bool NTSuiteBackOffice => Engine.StringVariables["NTSuiteBackOffice"] == "1";
        public bool NTSuiteDataCenter => Engine.StringVariables["NTSuiteDataCenter"] == "1";
        public bool NTSuiteEnterprise => Engine.StringVariables["NTSuiteEnterprise"] == "1";
        public bool NTSuitePersonal => Engine.StringVariables["NTSuitePersonal"] == "1";
        public bool NTSuiteSmallBusiness => Engine.StringVariables["NTSuiteSmallBusiness"] == "1";
        public bool NTSuiteSmallBusinessRestricted => Engine.StringVariables["NTSuiteSmallBusinessRestricted"] == "1";
        public bool NTSuiteWebServer => Engine.StringVariables["NTSuiteWebServer"] == "1";
        public string PersonalFolder => Engine.StringVariables["PersonalFolder"];
        public string ProcessorArchitecture => Engine.StringVariables["ProcessorArchitecture"];
        public bool Privileged => Engine.StringVariables["Privileged"] == "1";
        public string ProgramFilesFolder => Engine.StringVariables["ProgramFilesFolder"];
        public string ProgramFiles64Folder => Engine.StringVariables["ProgramFiles64Folder"];
        public string ProgramFiles6432Folder => Engine.StringVariables["ProgramFiles6432Folder"];
        public string ProgramMenuFolder => Engine.StringVariables["ProgramMenuFolder"];
        public bool RebootPending => Engine.StringVariables["RebootPending"] == "1";
        public string SendToFolder => Engine.StringVariables["SendToFolder"];
        public string StartMenuFolder => Engine.StringVariables["StartMenuFolder"];
        public string StartupFolder => Engine.StringVariables["StartupFolder"];
        public string SystemFolder => Engine.StringVariables["SystemFolder"];
        public string System64Folder => Engine.StringVariables["System64Folder"];
        public string SystemLanguageID => Engine.StringVariables["SystemLanguageID"];
        public string TempFolder => Engine.StringVariables["TempFolder"];
        public string TemplateFolder => Engine.StringVariables["TemplateFolder"];
        public bool TerminalServer => Engine.StringVariables["TerminalServer"] == "1";
        public string UserUILanguageID => Engine.StringVariables["UserUILanguageID"];
        public string UserLanguageID => Engine.StringVariables["UserLanguageID"];
        public string VersionMsi => Engine.StringVariables["VersionMsi"];
        public string VersionNT => Engine.StringVariables["VersionNT"];
        public string VersionNT64 => Engine.StringVariables["VersionNT64"];
        public string WindowsFolder => Engine.StringVariables["WindowsFolder"];
        public string WindowsVolume => Engine.StringVariables["WindowsVolume"];
        /// <summary>
        /// The variable holds the launch action as a number, converted to Int16 and then cast to
        /// the enum.
        /// </summary>
        public Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction WixBundleAction
            => (LaunchAction)Convert.ToInt16(Engine.StringVariables["WixBundleAction"]);

        public bool WixBundleElevated => Engine.StringVariables["WixBundleElevated"] == "1";
        public bool WixBundleInstalled => Engine.StringVariables["WixBundleInstalled"] == "1";
        public string WixBundleName => Engine.StringVariables["WixBundleName"];
        public string WixBundleManufacturer => Engine.StringVariables["WixBundleManufacturer"];
        public string WixBundleOriginalSource => Engine.StringVariables["WixBundleOriginalSource"];
        public string WixBundleOriginalSourceFolder => Engine.StringVariables["WixBundleOriginalSourceFolder"];
        public string WixBundleSourceProcessPath => Engine.StringVariables["WixBundleSourceProcessPath"];
        public string WixBundleSourceProcessFolder => Engine.StringVariables["WixBundleSourceProcessFolder"];
        public string WixBundleProviderKey => Engine.StringVariables["WixBundleProviderKey"];
        public string WixBundleTag => Engine.StringVariables["WixBundleTag"];
        /// <summary>
        /// Same numeric conversion as WixBundleAction; Run's switch depends on this value.
        /// </summary>
        public Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display WixBundleUILevel => (Display)Convert.ToInt16(Engine.StringVariables["WixBundleUILevel"]);
        public string WixBundleVersion => Engine.StringVariables["WixBundleVersion"];

        /// <summary>
        /// Returns the last forced restart package Id (It normally happens when .NetFramework or any other valuable package is being installed at the same time as some products)
        /// </summary>
        public string WixBundleForcedRestartPackage
        {
            // When reading the variable throws, the getter returns an empty string instead of
            // passing the exception on.
            get
            {
                var burnVar = string.Empty;
                try
                {
                    burnVar = Engine.StringVariables["WixBundleForcedRestartPackage"];
                    return burnVar;
                }
                catch
                {
                    return burnVar;
                }
            }
        }

        #endregion

        #region Common Bootstrapper Settings

        /// <summary>
        /// Directory of this assembly; the bundle data XML and MsiBundle.config are both read from
        /// here.
        /// </summary>
        public string CurrentBootstrapperDirPath => Path.GetDirectoryName(GetType().Assembly.Location);

        /// <summary>
        /// Indicates whether the installer is running from the source folder or from the ProgramData\Package Cache folder
        /// </summary>
        public bool IsSourceInstaller => !WixBundleSourceProcessPath.Contains(@"ProgramData\Package Cache");

        #endregion

        #region For Testing Only


        /// <summary>
        /// Builds one "Name: value" line per Burn variable property, joined with "\n"; every line
        /// reads the engine live, so one failing getter makes the whole report throw.
        /// </summary>
        private string GetBurnVariablesReport()
        {
            var burnVariables = new List<string>();
            burnVariables.Add($"AdminToolsFolder: {AdminToolsFolder}");
            burnVariables.Add($"AppDataFolder: {AppDataFolder}");
            burnVariables.Add($"CommonAppDataFolder: {CommonAppDataFolder}");
            burnVariables.Add($"CommonFilesFolder: {CommonFilesFolder}");
            burnVariables.Add($"CommonFiles64Folder: {CommonFiles64Folder}");
            burnVariables.Add($"CommonFiles6432Folder: {CommonFiles6432Folder}");
            burnVariables.Add($"CompatibilityMode: {CompatibilityMode}");
            burnVariables.Add($"ComputerName: {ComputerName}");
            burnVariables.Add($"Date: {Date}");
            burnVariables.Add($"DesktopFolder: {DesktopFolder}");
            burnVariables.Add($"FavoritesFolder: {FavoritesFolder}");
            burnVariables.Add($"FontsFolder: {FontsFolder}");
            burnVariables.Add($"InstallerName: {InstallerName}");
            burnVariables.Add($"InstallerVersion: {InstallerVersion}");
            burnVariables.Add($"LocalAppDataFolder: {LocalAppDataFolder}");
            burnVariables.Add($"LogonUser: {LogonUser}");
            burnVariables.Add($"MyPicturesFolder: {MyPicturesFolder}");
            burnVariables.Add($"NTProductType: {NTProductType}");
            burnVariables.Add($"NTSuiteBackOffice: {NTSuiteBackOffice}");
            burnVariables.Add($"NTSuiteDataCenter: {NTSuiteDataCenter}");
            burnVariables.Add($"NTSuiteEnterprise: {NTSuiteEnterprise}");
            burnVariables.Add($"NTSuitePersonal: {NTSuitePersonal}");
            burnVariables.Add($"NTSuiteSmallBusiness: {NTSuiteSmallBusiness}");
            burnVariables.Add($"NTSuiteSmallBusinessRestricted: {NTSuiteSmallBusinessRestricted}");
            burnVariables.Add($"NTSuiteWebServer: {NTSuiteWebServer}");
            burnVariables.Add($"PersonalFolder: {PersonalFolder}");
            burnVariables.Add($"ProcessorArchitecture: {ProcessorArchitecture}");
            burnVariables.Add($"Privileged: {Privileged}");
            burnVariables.Add($"ProgramFilesFolder: {ProgramFilesFolder}");
            burnVariables.Add($"ProgramFiles64Folder: {ProgramFiles64Folder}");
            burnVariables.Add($"ProgramFiles6432Folder: {ProgramFiles6432Folder}");
            burnVariables.Add($"ProgramMenuFolder: {ProgramMenuFolder}");
            burnVariables.Add($"RebootPending: {RebootPending}");
            burnVariables.Add($"SendToFolder: {SendToFolder}");
            burnVariables.Add($"StartMenuFolder: {StartMenuFolder}");
            burnVariables.Add($"StartupFolder: {StartupFolder}");
            burnVariables.Add($"SystemFolder: {SystemFolder}");
            burnVariables.Add($"System64Folder: {System64Folder}");
            burnVariables.Add($"SystemLanguageID: {SystemLanguageID}");
            burnVariables.Add($"TempFolder: {TempFolder}");
            burnVariables.Add($"TemplateFolder: {TemplateFolder}");
            burnVariables.Add($"TerminalServer: {TerminalServer}");
            burnVariables.Add($"UserUILanguageID: {UserUILanguageID}");
            burnVariables.Add($"UserLanguageID: {UserLanguageID}");
            burnVariables.Add($"VersionMsi: {VersionMsi}");
            burnVariables.Add($"VersionNT: {VersionNT}");
            burnVariables.Add($"VersionNT64: {VersionNT64}");
            burnVariables.Add($"WindowsFolder: {WindowsFolder}");
            burnVariables.Add($"WindowsVolume: {WindowsVolume}");
            burnVariables.Add($"WixBundleAction: {WixBundleAction}");
            burnVariables.Add($"WixBundleElevated: {WixBundleElevated}");
            burnVariables.Add($"WixBundleInstalled: {WixBundleInstalled}");
            burnVariables.Add($"WixBundleLog: {WixBundleLog}");
            burnVariables.Add($"WixBundleName: {WixBundleName}");
            burnVariables.Add($"WixBundleManufacturer: {WixBundleManufacturer}");
            burnVariables.Add($"WixBundleOriginalSource: {WixBundleOriginalSource}");
            burnVariables.Add($"WixBundleOriginalSourceFolder: {WixBundleOriginalSourceFolder}");
            burnVariables.Add($"WixBundleSourceProcessPath: {WixBundleSourceProcessPath}");
            burnVariables.Add($"WixBundleSourceProcessFolder: {WixBundleSourceProcessFolder}");
            burnVariables.Add($"WixBundleProviderKey: {WixBundleProviderKey}");
            burnVariables.Add($"WixBundleTag: {WixBundleTag}");
            burnVariables.Add($"WixBundleUILevel: {WixBundleUILevel}");
            burnVariables.Add($"WixBundleVersion: {WixBundleVersion}");
            return string.Join("\n", burnVariables.ToArray());
        }

        #endregion
    }
}

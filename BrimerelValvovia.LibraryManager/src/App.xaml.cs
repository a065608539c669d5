namespace BrimerelValvovia.LibraryManager
{
    using System;
    using System.Windows;
    using System.Windows.Threading;

    using BrimerelValvovia.UIComponents.Splash;
    using BrimerelValvovia.UXLibrary.Common.Services;
    using BrimerelValvovia.UXLibrary.Controls;

    using Prism.Unity;
    using Unity;
    using Unity.Resolution;

    /// <summary>
    /// This is the main entry point for the application.
    /// </summary>
    public partial class App
    {
        #region constants and fields

        /// <summary>
        /// Dialog Service.
        /// </summary>
        private IModalDialogService _modalDialogService;

        #endregion constants and fields

        #region ctors

        /// <summary>
        /// Initializes a new instance of the <see cref="App"/> class.
        /// </summary>
        public App()
        {
            this.DispatcherUnhandledException += this.AppDispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += this.CurrentDomain_UnhandledException;

            // Closing the main window ends the application even while the splash screen or a
            // dialog is still open.
            this.ShutdownMode = ShutdownMode.OnMainWindowClose;
        }        

        #endregion ctors

        #region methods

        /// <summary>
        /// Application Unhandled Exception handler.
        /// </summary>
        private void AppDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // The service is created on first use so a dialog can still be shown when the failure
            // happens before the bootstrapper has run. Both handlers share this one instance.
            if (this._modalDialogService == null)
            {
                this._modalDialogService = new ModalDialogService();
            }

            var exceptionModalVm = new ExceptionDialogViewModel(e.Exception)
                                     {
                                         IsExitAllowed = true
                                     };
            var result = this._modalDialogService.ShowModalDialog(
                exceptionModalVm,
                new WindowOptions { IsUserClosable = false, IsUserSizable = true });

            // Marking the exception handled keeps the dispatcher running after the dialog closes.
            // Only a false result, the user choosing to exit, shuts the application down; a true
            // or null result carries on.
            e.Handled = true;
            if (result.HasValue && !result.Value)
            {
                this.Shutdown();
            }
        }

        /// <summary>
        /// Unhandled Exception handler for when another thread throw a exception.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (this._modalDialogService == null)
            {
                this._modalDialogService = new ModalDialogService();
            }

            var exceptionModalVm = new ExceptionDialogViewModel(e.ExceptionObject as Exception)
                                     {
                                         IsExitAllowed = true
                                     };
            var result = this._modalDialogService.ShowModalDialog(
                exceptionModalVm,
                new WindowOptions { IsUserClosable = false, IsUserSizable = true });
            // This event cannot be marked handled, so the runtime still ends the process once this
            // handler returns. ExceptionObject is typed as object, so a thrown non-Exception value
            // reaches the view model as null.
            if (result.HasValue && !result.Value)
            {
                this.Shutdown();
            }
        }

        /// <summary>
        /// Method for handling the Application.Startup event.  Allows to accept the library name as a command line argument.
        /// </summary>
        /// <param name="sender">Window sending the event</param>
        /// <param name="e">Event object</param>
        private void HandleApplicationStartup(object sender, StartupEventArgs e)
        {
            string databaseName = string.Empty;

            // Are there command line arguments?
            if (e.Args.Length == 1)
            {
                // Only exactly one argument is taken as the library name; any other count leaves
                // the name empty.
                databaseName = e.Args[0];
            }

            new AppBootStrapper { DatabaseName = databaseName }.Run();
        }
        #endregion
    }

    /// <summary>
    /// Boot strapper for the program.
    /// </summary>
    internal class AppBootStrapper : UnityBootstrapper
    {
        #region properties
        /// <summary>
        /// Gets or sets the name of the database requested via command line
        /// </summary>
        public string DatabaseName
        {
            get;
            set;
        }
        #endregion
        #region methods

        /// <summary>
        /// Creates the shell or the Main Window.
        /// </summary>
        /// <returns>the shell object.</returns>
        protected override DependencyObject CreateShell()
        {
            return Container.Resolve<MainWindow>(new DependencyOverride(typeof(MainWindow), typeof(int)));
        }

        /// <summary>
        /// Initializes the shell, and then shows the shell.
        /// </summary>
        protected override void InitializeShell()
        {
            // The build stores the splash image under the path relative to the project, lower-cased,
            // and SplashScreen lower-cases this name before the look-up.
            new MzVaultSplashScreen("Resources/63XXX_mzVault_SS_2_3_SP1.png").Show(TimeSpan.FromSeconds(1), true);
            // WPF makes the first window created in this application, the shell from CreateShell,
            // the MainWindow, so this cast and the later OpenLibrary call depend on that.
            App.Current.MainWindow.Show();

            // If a library was requested in the command line, open it.
            ((MainWindow)App.Current.MainWindow).OpenLibrary(this.DatabaseName);
        }
        #endregion
    }
}

/*
 * Backs a modal export dialog. It exposes six export settings with fixed starting values and an
 * Export command that marks the dialog accepted and then requests closing.
 */
namespace BrimerelValvovia.UIComponents.ViewModels
{
    using MvvmDialogs;
    using Prism.Commands;
    using Prism.Mvvm;
    using System.ComponentModel;

    public class ExportCSVDialogViewModel : BindableBase, IModalDialogViewModel, INotifyPropertyChanged
    {
        #region Constructor

        /// <summary>
        /// Defaults are written straight to the fields, so construction raises no change
        /// notifications. DialogResult stays false unless Export runs.
        /// </summary>
        public ExportCSVDialogViewModel()
        {
            _numberOfPeaks = 5;
            _responseThreshold = 5000;
            _windowType = "eAbsolute";
            _window = 60;
            _ratioWindow = 10;
            _ionCoelution = 0.1;

            this.DialogResult = false;
            this.ExportCommand = new DelegateCommand(this.HandleExportCommand);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Notifies through SetProperty; HandleExportCommand sets it to true to request closing.
        /// </summary>
        public bool CloseTrigger
        {
            get { return this.closeTrigger; }
            set { this.SetProperty(ref this.closeTrigger, value); }
        }

        /// <summary>
        /// These setters raise PropertyChanged by name on every assignment, without the equality
        /// check SetProperty makes, and the string has to match the property name for bindings to
        /// react.
        /// </summary>
        public int NumberOfPeaks
        {
            get { return _numberOfPeaks; }
            set { _numberOfPeaks = value; OnPropertyChanged("NumberOfPeaks"); }
        }

        public int ResponseThreshold
        {
            get { return _responseThreshold; }
            set { _responseThreshold = value; OnPropertyChanged("ResponseThreshold"); }
        }

        public int Window
        {
            get { return _window; }
            set { _window = value; OnPropertyChanged("Window"); }
        }

        public string WindowType
        {
            get { return _windowType; }
            set { _windowType = value; OnPropertyChanged("WindowType"); }
        }

        public int RatioWindow
        {
            get { return _ratioWindow; }
            set { _ratioWindow = value; OnPropertyChanged("RatioWindow"); }
        }

        public double IonCoelution
        {
            get { return _ionCoelution; }
            set { _ionCoelution = value; OnPropertyChanged("IonCoelution"); }
        }



        /// <summary>
        /// Member required by IModalDialogViewModel; its setter raises no notification.
        /// </summary>
        public bool? DialogResult
        {
            get { return this.dialogResult; }
            set { this.dialogResult = value; }
        }


        public DelegateCommand ExportCommand { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// DialogResult is set before CloseTrigger, so it already reads true when the close request
        /// is raised.
        /// </summary>
        private void HandleExportCommand()
        {
            this.DialogResult = true;
            this.CloseTrigger = true;
        }

        #endregion

        #region fields

        private int _numberOfPeaks;
        private int _responseThreshold;
        private int _window;
        private string _windowType;
        private int _ratioWindow;
        private double _ionCoelution;

        bool? dialogResult;

        private bool closeTrigger;

        #endregion
    }
}

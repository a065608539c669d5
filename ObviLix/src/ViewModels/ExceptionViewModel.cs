using System;
using ObviLix.Models;

namespace ObviLix.ViewModels
{
    /// <summary>
    /// Shows the details of an error; Close is the only way on.
    /// </summary>
    public sealed class ExceptionViewModel : ProcessViewModel
    {
        public string ExceptionDetails { get; }

        public ExceptionViewModel(Exception exception)
        {
            ScreenTitle = "Setup Error";
            // A package error carries its own report; any other exception gets the generic one.
            ExceptionDetails = exception is MsiException msiException
                ? msiException.ExceptionDetailsReport
                : Helper.GetExceptionDetailReport(exception);
            CanGoBack = false;
            CanGoNext = false;
        }
    }
}

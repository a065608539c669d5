/*
 * Wraps a bootstrapper error event as an exception, copying its package id, code and type. It can
 * render them as a text report or as a plain Exception. The constructor does not set PackageName,
 * so the caller must assign it before building a report, or it shows as empty.
 */
using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace ObviLix.Models
{
    public class MsiException : Exception
    {
        public string PackageId { get; set; }
        public string PackageName { get; set; }
        public int Code { get; set; }
        public ErrorType Type { get; set; }
        /// <summary>
        /// The report is rebuilt on every read, so it reflects the current value of PackageName.
        /// </summary>
        public string ExceptionDetailsReport => SetExceptionDetailsReport();

        /// <summary>
        /// The event's error message becomes Message, which the report and GetException reuse.
        /// </summary>
        public MsiException(ErrorEventArgs error) : base(error.ErrorMessage)
        {
            PackageId = error.PackageId;
            Code = error.ErrorCode;
            Type = error.ErrorType;
        }

        private string SetExceptionDetailsReport()
        {
            var report = string.Empty;

            report += "-------------------\n";
            report += "The Package '" + PackageName + "' with Id '" + PackageId + "' encounter a problem while applying operation.\n";
            report += "-------------------\n";
            report += $"Error Code: {Code}\n";
            report += "-------------------\n";
            report += $"Error Type: {Type}\n";
            report += "-------------------\n";
            report += "Error Message: " + Message + "\n";

            return report;
        }

        public Exception GetDetailedException()
        {
            return new Exception(SetExceptionDetailsReport());
        }

        public Exception GetException()
        {
            // Data carries the id, code and type under string keys, so handlers can read them
            // without referencing this type.
            return new Exception(Message)
            {
                Data = {{"PackageID", PackageId}, {"Code", Code}, {"Type", Type}}
            };
        }
    }
}

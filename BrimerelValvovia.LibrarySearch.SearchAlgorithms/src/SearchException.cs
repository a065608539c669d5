/*
 * Carries an ErrorCode alongside the message so callers can tell search failures apart. The
 * two-argument constructor chains with no inner exception.
 */
using System;

namespace BrimerelValvovia.LibrarySearch.SearchAlgorithms
{
    public class SearchException : Exception
    {

        public enum ErrorCode
        {
            InvalidVersion, InvalidRawFile, RawFileNotFound, RawFileNotOpened, RawfileInAcquisition, NoEventFileGenerated, NoComponentsIdentified,
            UnableReadResultsFile, UnhandledExceptionOccurred	 
        };

        /// <summary>
        /// Set only in the constructors and read-only afterwards.
        /// </summary>
        public ErrorCode Error { get; }
        public SearchException(string message, ErrorCode errorCode) : this(message, errorCode, null)
        {
            Error = errorCode;
        }
        public SearchException(string message, ErrorCode errorCode, Exception innerException) : base(message, innerException)
        {
            Error = errorCode;
        }
    }
}

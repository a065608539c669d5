using System;
using System.Collections.Generic;

namespace InstallScriptExecutor.Core
{
    internal static class Constants
    {
        /// <summary>
        /// special file argument for the setup.exe that signifies the "source file"
        /// </summary>
        internal const string processSourceFileArgument = "-f1";

        /// <summary>
        /// special file argument for the setup.exe that signifies a log file (-f2 = A file where status information important to the setup.exe process will be logged).
        /// </summary>
        internal const string processLogFileArgument = "-f2";

        /// <summary>
        /// Maps result codes read from the status file to log text; the dictionary is mutable and
        /// shared by every caller.
        /// </summary>
        internal static Dictionary<Int32, string> processExitCodes = new Dictionary<int, string>
        {
            { 0, "\r\nSuccess!\r\n" },
            { -1, "\r\nError Code = -1 : General Error\r\n" },
            { -2, "\r\nError Code = -2 : Invalid Mode\r\n" },
            { -3, "\r\nError Code = -3 : Required Data not found in the Setup.iss file\r\n" },
            { -4, "\r\nError Code = -4 : Not enough memory available\r\n" },
            { -5, "\r\nError Code = -5 : File does not Exist\r\n" },
            { -6, "\r\nError Code = -6 : Cannot write to the response file\r\n" },
            { -7, "\r\nError Code = -7 : Unable to write to the log file\r\n" },
            { -8, "\r\nError Code = -8 : Invalid path to the InstallShield Silent response file\r\n" },
            { -9, "\r\nError Code = -9 : Not a valid list type(string or number)\r\n" },
            { -10, "\r\nError Code = -10 : Data type is invalid\r\n" },
            { -11, "\r\nError Code = -11 : Unknown error during setup\r\n" },
            { -12, "\r\nError Code = -12 : Dialogs are out of order\r\n" },
            { -51, "\r\nError Code = -51 : Cannot create the specified folder\r\n" },
            { -52, "\r\nError Code = -52 : Cannot access the specified file or folder\r\n" },
            { -53, "\r\nError Code = -53 : Invalid option selected\r\n" }
        };
    }
}

/*
 * Runs an installer elevated and hidden, waits for it to exit, then returns the ResultCode it
 * wrote to its status file. Main hands the command line to LogWriter, which checks the argument
 * count, forwards arguments from index 2 onward through SeparateProcessArguments and keeps the -f2
 * path in the shared static logFile. StartProcessLogWriter then starts the process, polls until it
 * exits and reads the result from that file. Every outcome, including a caught exception, ends in
 * ProcessExitCode, which logs a message for known codes.
 */
using System;
using System.Diagnostics;
using InstallScriptExecutor.Core;
using System.Globalization;
using System.Threading;
using InstallScriptExecutor.Functions;

namespace InstallScriptExecutor
{
    public class Program
    {
        /// <summary>
        /// Set by LogWriter before the process starts and read after it exits; when no -f2 argument
        /// was given it stays empty, no result is read, and the return value stays 0.
        /// </summary>
        private static string logFile = string.Empty;

        public static int Main(string[] args)
        {
            Program obj = new Program();
            return obj.LogWriter(args);
        }

        private int LogWriter(string[] args)
        {
            // Fewer than seven arguments starts nothing and returns -100; args[0] is the wait in
            // seconds and args[1] the executable.
            int retVal = -100;
            if (args.Length >= 7)
            {
                var arguments = InternalFunctions.SeparateProcessArguments(2, args);
                logFile = arguments.Item2;

                var startInfo = ProcessToStartProperties(args[1], arguments.Item1);
                retVal = this.StartProcessLogWriter(startInfo, args[0]);
            }

            return retVal;
        }

        private ProcessStartInfo ProcessToStartProperties(string fileName, string argument)
        {
            // UseShellExecute must be true for the "runas" verb to request elevation.
            return new ProcessStartInfo
            {
                CreateNoWindow = true,
                UseShellExecute = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                FileName = fileName,
                Verb = "runas",
                Arguments = argument,
            };
        }

        private int StartProcessLogWriter(ProcessStartInfo startInfo, string argument)
        {
            int retVal = 0;
            try
            {
                int waitTimeInSeconds = -1;

                // TryParse leaves 0 in the out value on failure, so an unparsable wait falls into
                // the untimed WaitForExit branch.
                if (!Int32.TryParse(argument, NumberStyles.Number, null, out waitTimeInSeconds))
                {
                    InternalFunctions.WriteMessageToLog($"\r\nERROR: Could not parse '{argument}' to an integer value.");
                }

                using (Process p = Process.Start(startInfo))
                {
                    InternalFunctions.WriteMessageToLog($"{DateTime.Now.ToLocalTime()} : Executing: '{startInfo.FileName}' with Parameters '{startInfo.Arguments}'\r\n");
                    if (p != null)
                    {
                        // The path logged is the one the process was started with, since the
                        // module of an elevated process cannot be read.
                        InternalFunctions.WriteMessageToLog($"\r\n{DateTime.Now.ToShortTimeString()}: Process '{p.Id}-{p.ProcessName}' running...'{startInfo.FileName}'");
                        // Polls every 500 ms; Refresh discards cached process data before
                        // HasExited is checked again.
                        while (!p.HasExited)
                        {
                            p.Refresh();
                            Thread.Sleep(500);
                        }
                        InternalFunctions.WriteMessageToLog($"\r\nDelay value:{waitTimeInSeconds}\r\n");
                        p.Refresh();
                        if (waitTimeInSeconds <= 0)
                        {
                            InternalFunctions.WriteMessageToLog($"\r\n{DateTime.Now.ToShortTimeString()}: calling WaitForExit()...");
                            p.WaitForExit();
                        }
                        else
                        {
                            // A wait of "30" gives 30000 ms.
                            int p_delayInMilliSeconds = waitTimeInSeconds * 1000;
                            InternalFunctions.WriteMessageToLog($"\r\n{DateTime.Now.ToShortTimeString()}: calling WaitForExit({p_delayInMilliSeconds})...");
                            p.WaitForExit(p_delayInMilliSeconds);
                        }
                        InternalFunctions.WriteMessageToLog($"\r\n{DateTime.Now.ToShortTimeString()}: Process has exited");

                        if (!string.IsNullOrEmpty(logFile))
                        {
                            InternalFunctions.WriteMessageToLog($"\r\n{DateTime.Now.ToShortTimeString()}: Getting Result from {logFile}");
                            // The value after ResultCode= under [ResponseResult] becomes the
                            // return value; if the section or name is not found, 0 is returned.
                            retVal = InternalFunctions.GetIntValueFromProcess(logFile, "ResponseResult", "ResultCode");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                InternalFunctions.WriteMessageToLog($"{DateTime.Now.ToLocalTime()} : ERROR:\r\n\tAttempted to execute " +
                    $"'{startInfo.FileName}' with Parameters '{startInfo.Arguments}'\r\n\t" +
                    $"Produced the following error: {ex.Message}\r\n{ex.StackTrace}\r\n");

                retVal = -100;
            }
            finally
            {
                // Runs on success and failure alike; -100 has no entry in the exit code table, so
                // nothing extra is logged for it.
                InternalFunctions.ProcessExitCode(retVal);
            }

            return retVal;
        }
    }
}

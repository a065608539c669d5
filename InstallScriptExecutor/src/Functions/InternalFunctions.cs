using System;
using System.IO;
using System.Text;
using System.Linq;
using InstallScriptExecutor.Core;

namespace InstallScriptExecutor.Functions
{
    internal static class InternalFunctions
    {
        /// <summary>
        /// Every run appends to one shared log in the temp folder; nothing here truncates it.
        /// </summary>
        private static readonly string szLogFile = Path.Combine(Path.GetTempPath(), "InstallScriptExecutor.log");

        internal static void WriteMessageToLog(string message)
        {
            // Opens and closes the file per message so each line is on disk even if the process
            // later fails.
            using (StreamWriter fs = new StreamWriter(szLogFile, true))
            {
                fs.Write(message);
                fs.Flush();
            }
        }

        /// <summary>
        /// Reads an INI-style file; a name match returns its value, a missing name leaves "0", so
        /// the result is 0.
        /// </summary>
        internal static int GetIntValueFromProcess(string filename, string sectionname, string valuename)
        {
            string value = "0";
            using (StreamReader reader = new StreamReader(filename))
            {
                bool isRightSection = false;
                bool isValueRetrieved = false;
                string chunkOfText = reader.ReadLine();
                // Blank lines between sections are skipped; stops at the end of the file or at any
                // line that is neither a [section] nor name=value.
                while (chunkOfText != null && (chunkOfText.Length == 0 || chunkOfText.StartsWith("[") || chunkOfText.Contains("=")) && !isValueRetrieved)
                {
                    //Are we entering the RIGHT section?
                    if (!isRightSection && chunkOfText.StartsWith("[") && chunkOfText.Replace("[", "").Replace("]", "").Equals(sectionname))
                    {
                        isRightSection = true;
                    }
                    else
                    {
                        //Check if we are out of the right section
                        if (isRightSection && chunkOfText.StartsWith("[") && !chunkOfText.Replace("[", "").Replace("]", "").Equals(sectionname))
                            return 0;

                        if (chunkOfText.Contains('='))
                        {
                            // Split on every '=', so for "ResultCode=1=2" only "1" is taken; names
                            // and values are matched without trimming spaces.
                            var name_value = chunkOfText.Split('=');
                            if (valuename.Equals(name_value[0]))
                            {
                                isValueRetrieved = true;
                                value = name_value[1];
                            }
                        }
                    }

                    //Move onto next line
                    chunkOfText = reader.ReadLine();
                }
            }

            // A non-numeric value throws FormatException instead of returning a code.
            return Int32.Parse(value);
        }

        internal static void ProcessExitCode(int exitCode)
        {
            var exitMessage = "";
            // Codes without an entry, such as positive values, log nothing.
            if (Constants.processExitCodes.TryGetValue(exitCode, out exitMessage))
            {
                WriteMessageToLog(exitMessage);
            }
        }

        internal static Tuple<string, string> SeparateProcessArguments(int argsStartingIndex, string[] args)
        {
            StringBuilder processArguments = new StringBuilder();
            string logArgument = "";

            for (int i = argsStartingIndex; i < args.Length; i++)
            {
                // Prefix match, so "-f2C:\x.log" yields the path C:\x.log; the last -f2 given
                // wins.
                if (args[i].StartsWith(Constants.processLogFileArgument))
                {
                    //Write the argument to the process arguments, and store the value somewhere, since we will need to get some data from this file when the process exits
                    logArgument = args[i].Substring(Constants.processLogFileArgument.Length);
                    // Quotes are added so paths with spaces stay one argument; a value that
                    // already contains quotes ends up double-quoted.
                    processArguments.Append(" " + Constants.processLogFileArgument + "\"" + logArgument + "\"");
                }
                else if (args[i].StartsWith(Constants.processSourceFileArgument))
                {
                    //Write the argument with quotes for paths with spaces
                    string val = args[i].Substring(Constants.processSourceFileArgument.Length);
                    processArguments.Append(" " + Constants.processSourceFileArgument + "\"" + val + "\"");
                }
                else
                {
                    //whatever this argument is, send it to the setup.exe (or whatever exe they passed us)
                    processArguments.Append(" " + args[i]);
                }
            }

            //The first value of the Tuple are the processArguments
            //The second value of the tuple will be the path of the logfile, we need this for extracting results after the command completes
            //We could parse the processArguments and separate each of the arguments, however this is probably the simplest way to achieve the 
            //same results
            return new Tuple<string, string>(processArguments.ToString(), logArgument);
        }
    }
}

using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Common;
using Common.Xml;
using Data.Startup;

namespace Business.Startup
{
    /// <summary>
    /// Lists and removes the programs that the Run keys of the current user and the machine start.
    /// </summary>
    public class StartupProcessLogic
    {
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        public static List<StartupProcess> List()
        {
            List<StartupProcess> startupProcesses = new List<StartupProcess>();
            // User entries come before machine entries; a hive that fails is logged, and the next
            // hive is still read.
            foreach (RegistryKey hive in new[] { Microsoft.Win32.Registry.CurrentUser, Microsoft.Win32.Registry.LocalMachine })
            {
                try
                {
                    using (RegistryKey runKey = hive.OpenSubKey(RunKey))
                    {
                        if (runKey == null)
                        {
                            continue;
                        }
                        foreach (string item in runKey.GetValueNames())
                        {
                            StartupProcess startupProcess = new StartupProcess { Item = item, BaseRegKey = hive.Name, SubRegKey = RunKey };
                            // A missing value becomes an empty command, giving an empty Path and
                            // Args; a non-string value becomes its text.
                            SplitCommand(Convert.ToString(runKey.GetValue(item)).Trim(), startupProcess);
                            startupProcesses.Add(startupProcess);
                        }
                    }
                }
                catch (Exception ex)
                {
                    CLogger.WriteLog(ELogLevel.WARN, string.Format("Key: {0}\\{1}\r\n{2}", hive.Name, RunKey, ex));
                }
            }
            return startupProcesses;
        }

        /// <summary>
        /// The path is the quoted part of the command, else everything up to and including
        /// ".exe", else everything up to the first space; the rest are the arguments.
        /// </summary>
        private static void SplitCommand(string command, StartupProcess startupProcess)
        {
            int pathStart = command.StartsWith("\"") ? 1 : 0;
            int pathEnd;
            if (pathStart == 1)
            {
                // The path ends before the closing quote: the command "C:\a b\x.exe" /s, with its
                // quotes, gives Path C:\a b\x.exe and Args /s.
                pathEnd = command.IndexOf('"', 1);
            }
            else
            {
                int exeIndex = command.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
                // The first ".exe", in any case, ends the path: C:\x.exe -min gives Args -min.
                pathEnd = exeIndex >= 0 ? exeIndex + 4 : command.IndexOf(' ');
            }
            // An unclosed quote, or no .exe and no space, makes the whole command the path.
            if (pathEnd < 0)
            {
                pathEnd = command.Length;
            }
            startupProcess.Path = command.Substring(pathStart, pathEnd - pathStart);
            // Adding pathStart also skips the closing quote; Math.Min keeps the start in range
            // when a quote opened and pathEnd is the length.
            startupProcess.Args = command.Substring(Math.Min(pathEnd + pathStart, command.Length)).Trim();
        }

        public static void Delete(StartupProcess startupProcess)
        {
            // Failures are logged inside deleteRegistryKey, not thrown here.
            new xmlRegistry().deleteRegistryKey(startupProcess.BaseRegKey, startupProcess.SubRegKey, startupProcess.Item);
        }
    }
}

using System.IO;
using Microsoft.Win32;
using Common;
using Data;

namespace Business.Registry.Scanners
{
    /// <summary>
    /// Finds App Paths entries of the machine and the current user whose program file is missing;
    /// the fix deletes the entry's key.
    /// </summary>
    public class ApplicationPathsScanner : ScannerBase
    {
        private const string AppPathsKey = @"Software\Microsoft\Windows\CurrentVersion\App Paths";

        public override string ScannerName
        {
            get { return "Application Paths"; }
        }

        public static void Scan()
        {
            // Machine entries come first; a failure in one hive is logged, and the other hive is
            // still scanned.
            foreach (RegistryKey hive in new[] { Microsoft.Win32.Registry.LocalMachine, Microsoft.Win32.Registry.CurrentUser })
            {
                try
                {
                    using (RegistryKey appPaths = hive.OpenSubKey(AppPathsKey))
                    {
                        if (appPaths == null)
                        {
                            continue;
                        }
                        foreach (string name in appPaths.GetSubKeyNames())
                        {
                            string subRegKey = string.Format("{0}\\{1}", AppPathsKey, name);
                            DataContext.OneClickScanState.CurrentScannedObject = subRegKey;
                            using (RegistryKey appPath = appPaths.OpenSubKey(name))
                            {
                                // The key's default value holds the program path, possibly in
                                // quotes; an entry without one is skipped.
                                string file = appPath.GetValue("") as string;
                                if (!string.IsNullOrEmpty(file) && !File.Exists(file.Trim('"')))
                                {
                                    // No value name is passed, so the fix deletes the whole entry
                                    // key. hive.Name is a name such as HKEY_LOCAL_MACHINE, which
                                    // the fix maps back to the hive.
                                    ScanRegistryLogic.AddProblem(file, hive.Name, subRegKey, null);
                                }
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    CLogger.WriteLog(ELogLevel.WARN, ex.ToString());
                }
            }
        }
    }
}

using System.IO;
using Microsoft.Win32;
using Common;
using Data;

namespace Business.Registry.Scanners
{
    /// <summary>
    /// Finds SharedDLLs values whose name, a DLL's path, names a missing file; the fix deletes the
    /// value.
    /// </summary>
    public class SharedDllsScanner : ScannerBase
    {
        private const string SharedDllsKey = @"Software\Microsoft\Windows\CurrentVersion\SharedDLLs";

        public override string ScannerName
        {
            get { return "Shared DLLs"; }
        }

        public static void Scan()
        {
            // One try covers the whole walk, so an exception ends the scan of the remaining
            // values.
            try
            {
                using (RegistryKey sharedDlls = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(SharedDllsKey))
                {
                    if (sharedDlls == null)
                    {
                        return;
                    }
                    // Each value's name is the DLL path; the empty name, the key's default value,
                    // is skipped.
                    foreach (string file in sharedDlls.GetValueNames())
                    {
                        DataContext.OneClickScanState.CurrentScannedObject = file;
                        if (!string.IsNullOrEmpty(file) && !File.Exists(file))
                        {
                            // The value name is passed, so the fix deletes only this value, not
                            // the key.
                            ScanRegistryLogic.AddProblem(file, Microsoft.Win32.Registry.LocalMachine.Name, SharedDllsKey, file);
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

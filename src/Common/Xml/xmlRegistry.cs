using System;
using Microsoft.Win32;

namespace Common.Xml
{
    public class xmlRegistry
    {
        /// <summary>
        /// Deletes the named value of subRegKey, or subRegKey with its subtree when no value is
        /// named; baseRegKey is a hive name such as HKEY_CURRENT_USER.
        /// </summary>
        public void deleteRegistryKey(string baseRegKey, string subRegKey, string valueName)
        {
            try
            {
                RegistryKey hive = GetHive(baseRegKey);
                // Null and empty both mean no value, and then the whole key goes with its subkeys.
                if (string.IsNullOrEmpty(valueName))
                {
                    // Passing false means a key that is already gone is not an error.
                    hive.DeleteSubKeyTree(subRegKey, false);
                    return;
                }
                // Opened writable, as DeleteValue needs; a missing key is skipped.
                using (RegistryKey key = hive.OpenSubKey(subRegKey, true))
                {
                    if (key != null)
                    {
                        key.DeleteValue(valueName, false);
                    }
                }
            }
            catch (Exception ex)
            {
                CLogger.WriteLog(ELogLevel.ERROR, string.Format("Key: {0}\\{1}, Value: {2}\r\n{3}", baseRegKey, subRegKey, valueName, ex));
            }
        }

        private static RegistryKey GetHive(string baseRegKey)
        {
            // Matches the RegistryKey.Name of the root keys, which the scanners pass; any other
            // name throws and is logged by the caller.
            switch (baseRegKey)
            {
                case "HKEY_CURRENT_USER":
                    return Registry.CurrentUser;
                case "HKEY_LOCAL_MACHINE":
                    return Registry.LocalMachine;
                case "HKEY_CLASSES_ROOT":
                    return Registry.ClassesRoot;
                case "HKEY_USERS":
                    return Registry.Users;
                default:
                    throw new ArgumentException(string.Format("Unknown hive {0}", baseRegKey));
            }
        }
    }
}

/*
 * Stores and reads string settings under the per-user application data registry key, with one
 * subkey per section. SaveSetting creates the subkey if needed and writes the value, while
 * GetSetting opens it and falls back to a default. Errors are logged through CLogger rather than
 * thrown.
 */
using System;
using System.Windows.Forms; // 引用 System.Windows.Forms

using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using TaskScheduler = Microsoft.Win32.TaskScheduler.TaskService;

namespace Common
{
    public class RegistryHelper_Old
    {

        #region 自解析注册表自动备份,还原
        /// <summary>
        /// The section name passes through unchanged, so the subkey path is exactly Section.
        /// </summary>
        private static string FormRegKey(string sSect)
        {
            return sSect;
        }

        public static void SaveSetting(string Section, string Key, String Setting)
        {
            RegistryKey objKey = null;

            try
            {
                string Temppath = FormRegKey(Section);
                objKey = Application.UserAppDataRegistry.CreateSubKey(Temppath);

                if (objKey == null)
                    return;
                objKey.SetValue(Key, Setting);
            }
            catch (Exception ex)
            {
                CLogger.WriteLog(ELogLevel.ERROR, string.Format("Section: {0}, Key: {1}, Setting: {2}\n{3}",
                    Section, Key, Setting, ex.ToString()));
            }
            finally
            {
                // Closing in finally releases the key handle even when SetValue throws.
                if (objKey != null)
                    objKey.Close();
            }

        }

        public static string GetSetting(string Section, string Key, string Default)
        {
            try
            {
                if (Default == null)
                    Default = "";

                string Temppath = FormRegKey(Section);
                RegistryKey objKey = Application.UserAppDataRegistry.OpenSubKey(Temppath);
                // A missing section subkey returns Default, which is "" if the caller passed null.
                if (objKey != null)
                {
                    // A missing value name yields Default, while a stored non-string value, such
                    // as a DWORD, yields null.
                    object objValue = objKey.GetValue(Key, Default);
                    objKey.Close();
                    if (objValue != null)
                    {
                        if (!(objValue is string))
                            return null;
                        return (string)objValue;
                    }
                    else return null;
                }
                else
                    return Default;
            }
            catch (Exception ex)
            {
                CLogger.WriteLog(ELogLevel.ERROR, ex.ToString());
                // Any exception returns "" instead of Default.
                return "";
            }
        }
        #endregion
    }
}

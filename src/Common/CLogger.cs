using System;
using System.IO;

namespace Common
{
    public enum ELogLevel
    {
        WARN,
        ERROR
    }

    /// <summary>
    /// Appends timestamped lines to OneClickCleaner.log beside the program; the lock keeps lines
    /// from the scan, fix and UI threads whole.
    /// </summary>
    public class CLogger
    {
        private static readonly object _lock = new object();
        private static readonly string _logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OneClickCleaner.log");

        public static void WriteLog(ELogLevel level, string message)
        {
            lock (_lock)
            {
                try
                {
                    File.AppendAllText(_logPath, string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}{3}", DateTime.Now, level, message, Environment.NewLine));
                }
                catch (Exception)
                {
                    // A log that cannot be written must not end the work that is being logged.
                }
            }
        }
    }
}

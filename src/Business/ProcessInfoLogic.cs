using System;
using System.Diagnostics;
using Common;

namespace Business
{
    public class ProcessInfoLogic
    {
        public static void KillByProcessId(int processId)
        {
            // A missing or exited process, or a refused kill, is only logged; nothing is thrown to
            // the caller.
            try
            {
                Process.GetProcessById(processId).Kill();
            }
            catch (Exception ex)
            {
                CLogger.WriteLog(ELogLevel.WARN, string.Format("Process: {0}\r\n{1}", processId, ex));
            }
        }
    }
}

using System;
using System.Runtime.InteropServices;

namespace Common
{
    /// <summary>
    /// Opens and closes a System Restore point around a change through srclient.dll.
    /// </summary>
    public class SysRestoreHelper
    {
        private const int BEGIN_SYSTEM_CHANGE = 100;
        private const int END_SYSTEM_CHANGE = 101;
        private const int MODIFY_SETTINGS = 12;

        /// <summary>
        /// Field order, sizes and packing must match the native structure that srclient.dll reads,
        /// so none of them can change.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
        private struct RestorePointInfo
        {
            public int dwEventType;
            public int dwRestorePtType;
            public long llSequenceNumber;
            /// <summary>
            /// Marshaled into a fixed 256-character buffer, so a longer description is cut short.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string szDescription;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct StateMgrStatus
        {
            public int nStatus;
            public long llSequenceNumber;
        }

        [DllImport("srclient.dll")]
        private static extern bool SRSetRestorePointW(ref RestorePointInfo restorePointInfo, out StateMgrStatus status);

        /// <summary>
        /// The sequence number returned here is the one EndRestore needs to close the same restore
        /// point.
        /// </summary>
        public static bool StartRestore(string description, out long seqNum)
        {
            return SetRestorePoint(BEGIN_SYSTEM_CHANGE, 0, description, out seqNum);
        }

        public static bool EndRestore(long seqNum)
        {
            return SetRestorePoint(END_SYSTEM_CHANGE, seqNum, string.Empty, out seqNum);
        }

        private static bool SetRestorePoint(int eventType, long seqNum, string description, out long newSeqNum)
        {
            // The out parameter must be set before the catch can return, so every failure reports
            // 0.
            newSeqNum = 0;
            try
            {
                RestorePointInfo restorePointInfo = new RestorePointInfo
                {
                    dwEventType = eventType,
                    dwRestorePtType = MODIFY_SETTINGS,
                    llSequenceNumber = seqNum,
                    szDescription = description
                };
                StateMgrStatus status;
                // On false the status code is only logged; a missing srclient.dll throws instead
                // and is caught below.
                if (!SRSetRestorePointW(ref restorePointInfo, out status))
                {
                    CLogger.WriteLog(ELogLevel.ERROR, string.Format("Restore point {0} failed with status {1}", eventType, status.nStatus));
                    return false;
                }
                newSeqNum = status.llSequenceNumber;
                return true;
            }
            catch (Exception ex)
            {
                CLogger.WriteLog(ELogLevel.ERROR, string.Format("Restore point {0} failed.\r\n{1}", eventType, ex));
                return false;
            }
        }
    }
}

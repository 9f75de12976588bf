using System.Collections.Generic;
using Business;
using Common_Tools.TreeViewAdv.Tree;
using Data.Registry;

namespace Data
{
    public enum OneClickScanAreaEnum
    {
        Registry,
        Process,
        Privacy
    }

    /// <summary>
    /// MainForm builds one area check box per member, in this order.
    /// </summary>
    public enum OneClickScanOverallAreaEnum
    {
        PrivacyFiles,
        MalwareProcesses,
        StartupProcesses,
        ActiveProcesses,
        RegistryProblems
    }

    /// <summary>
    /// Progress, counts and found nodes of the current one-click scan, read by the fix and the
    /// main window.
    /// </summary>
    public class OneClickScanState
    {
        /// <summary>
        /// Plain fields written by the scan and fix threads and polled by the window's timer.
        /// </summary>
        public int ScanningProgress;
        public int FixingProgress;
        public OneClickScanAreaEnum ScanArea;
        public ScannerBase CurrentScanner;
        public string CurrentSection;
        public string CurrentScannedObject;
        public string CurrentFixedObject;
        public string CurrentFixerName;
        public TreeModel ItemsTreeModel;

        /// <summary>
        /// ToFix counts grow only as findings are added; Selected counts also follow the checks in
        /// the tree.
        /// </summary>
        public int ItemsToFixCount;
        public int PrivacyFilesItemsToFixCount;
        public int PrivacyFilesItemsSelectedCount;
        public int MalwareProcessesItemsToFixCount;
        public int MalwareProcessesItemsSelectedCount;
        public int StartupProcessesItemsToFixCount;
        public int StartupProcessesItemsSelectedCount;
        public int ActiveProcessesItemsToFixCount;
        public int ActiveProcessesItemsSelectedCount;
        public int RegistryProblemsItemsToFixCount;
        public int RegistryProblemsItemsSelectedCount;
        public ulong PrivacyFilesSize;

        /// <summary>
        /// Each scan replaces these lists with new ones.
        /// </summary>
        public List<BadRegistryKey> RegistryNodes = new List<BadRegistryKey>();
        public List<BadRegistryKey> ProcessesNodes = new List<BadRegistryKey>();
        public List<BadRegistryKey> PrivacyNodes = new List<BadRegistryKey>();
    }
}

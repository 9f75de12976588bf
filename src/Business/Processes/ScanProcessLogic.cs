using System.Collections.Generic;
using Common_Tools.TreeViewAdv.Tree;
using Data;
using Data.Registry;
using Business.Processes.Scanners;

namespace Business.Processes
{
    /// <summary>
    /// Runs the startup item and running process scanner and adds its root, when it found
    /// anything, to the tree and to ProcessesNodes for the fix.
    /// </summary>
    public class ScanProcessLogic
    {
        public static void StartScanning(TreeModel treeModel, int progressMin, int progressMax)
        {
            DataContext.OneClickScanState.ItemsTreeModel = treeModel;
            DataContext.OneClickScanState.ProcessesNodes = new List<BadRegistryKey>();

            Registry.ScanRegistryLogic.StartScanner(new OtherItemsProcessScanner(), DataContext.OneClickScanState.ProcessesNodes);
            DataContext.OneClickScanState.ScanningProgress = progressMax;
        }
    }
}

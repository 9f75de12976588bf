using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Common_Tools.TreeViewAdv.Tree;
using Data;
using Data.Registry;
using Business.Registry.Scanners;

namespace Business.Registry
{
    /// <summary>
    /// Runs each registry scanner that the settings enable and adds non-empty results to the tree
    /// and to RegistryNodes for the fix.
    /// </summary>
    public class ScanRegistryLogic
    {
        public static void StartScanning(TreeModel treeModel, RegistryScanSettings registryScanSettings, int progressMin, int progressMax)
        {
            DataContext.OneClickScanState.ItemsTreeModel = treeModel;
            DataContext.OneClickScanState.RegistryNodes = new List<BadRegistryKey>();

            List<ScannerBase> scanners = new List<ScannerBase>();
            if (registryScanSettings.ScanApplicationPaths)
            {
                scanners.Add(new ApplicationPathsScanner());
            }
            if (registryScanSettings.ScanSharedDLLs)
            {
                scanners.Add(new SharedDllsScanner());
            }

            for (int index = 0; index < scanners.Count; index++)
            {
                StartScanner(scanners[index], DataContext.OneClickScanState.RegistryNodes);
                DataContext.OneClickScanState.ScanningProgress = (index + 1) * (progressMax - progressMin) / scanners.Count + progressMin;
            }
        }

        /// <summary>
        /// Runs the scanner's static Scan into its root node, then adds the root to the tree and
        /// to the area's nodes when it holds anything.
        /// </summary>
        internal static void StartScanner(ScannerBase scanner, List<BadRegistryKey> areaNodes)
        {
            DataContext.OneClickScanState.CurrentScanner = scanner;
            DataContext.OneClickScanState.CurrentSection = scanner.ScannerName;
            scanner.RootNode.SectionName = scanner.ScannerName;

            MethodInfo method = scanner.GetType().GetMethod("Scan", BindingFlags.Static | BindingFlags.Public);
            ((System.Action)System.Delegate.CreateDelegate(typeof(System.Action), method))();

            scanner.RootNode.VerifyCheckState();
            if (scanner.RootNode.Nodes.Count > 0)
            {
                DataContext.OneClickScanState.ItemsTreeModel.Nodes.Add(scanner.RootNode);
                areaNodes.Add(scanner.RootNode);
            }
        }

        /// <summary>
        /// Adds a checked registry problem, a key or value that names a missing file, under the
        /// current scanner's root.
        /// </summary>
        internal static void AddProblem(string missingFile, string baseRegKey, string subRegKey, string valueName)
        {
            BadRegistryKey node = new BadRegistryKey(CheckState.Checked, string.Format("Missing file {0}", missingFile), baseRegKey, subRegKey, valueName);
            node.OneClickScanOverallAreas.Add(OneClickScanOverallAreaEnum.RegistryProblems);

            DataContext.OneClickScanState.CurrentScanner.RootNode.Nodes.Add(node);
            DataContext.OneClickScanState.ItemsToFixCount++;
            DataContext.OneClickScanState.RegistryProblemsItemsToFixCount++;
            DataContext.OneClickScanState.RegistryProblemsItemsSelectedCount++;
        }
    }
}

/*
 * Runs the privacy scan for each configured privacy root in turn. For each root it builds a
 * PrivacyScanner, registers it as CurrentScanner, and invokes the scanner's static Scan through
 * reflection, so Scan fills that scanner's root node. Roots that found something are attached both
 * to the shared tree model and to PrivacyNodes, which the one-click fix later walks.
 */
using System.Collections.Generic;
using System.Reflection;
using Common_Tools.TreeViewAdv.Tree;
using Data;
using Data.Privacy;
using Data.Registry;
using Business.Privacy.Scanners;
using Business;

namespace Business.Privacy
{
    public class ScanPrivacyLogic
    {
        public delegate void ScanDelegate();

        public static void StartScanning(TreeModel treeModel, int progressMin, int progressMax)
        {
            DataContext.OneClickScanState.ItemsTreeModel = treeModel;
            DataContext.OneClickScanState.PrivacyNodes = new List<BadRegistryKey>();
            DataContext.OneClickScanState.PrivacyFilesItemsToFixCount = 0;

            int index = 0;
            DataContext.OneClickScanState.PrivacyFilesSize = 0;
            foreach (PrivacyScannerRoot privacyScannerRoot in DataContext.PrivacyScannerRoots)
            {
                StartScanner(new PrivacyScanner(privacyScannerRoot));
                index++;
                // Spreads the roots evenly over the given range. For example, range 90 to 100 with
                // 4 roots gives 92, 95, 97 and 100 after each root, because of integer division.
                DataContext.OneClickScanState.ScanningProgress = index * (progressMax - progressMin) / DataContext.PrivacyScannerRoots.Count + progressMin;
            }
        }

        private static void StartScanner(ScannerBase scanner)
        {
            DataContext.OneClickScanState.CurrentScanner = scanner;
            // Scan is looked up as a public static method on the runtime type, so each scanner
            // class must declare one. PrivacyScanner's Scan reads the root stored by its
            // constructor.
            MethodInfo method = scanner.GetType().GetMethod("Scan", BindingFlags.Static | BindingFlags.Public);
            ScanDelegate scanHandler = (ScanDelegate)System.Delegate.CreateDelegate(typeof(ScanDelegate), method);

            scanner.RootNode.SectionName = scanner.ScannerName;
            try
            {

                scanHandler();
            }
            finally
            {
                // The finally block attaches whatever the scanner collected, even if Scan throws.
                // The exception still propagates to the caller afterwards.
                DataContext.OneClickScanState.CurrentScanner.RootNode.VerifyCheckState();
                if (scanner.RootNode.Nodes.Count > 0)
                {
                    DataContext.OneClickScanState.ItemsTreeModel.Nodes.Add(DataContext.OneClickScanState.CurrentScanner.RootNode);
                    DataContext.OneClickScanState.PrivacyNodes.Add(DataContext.OneClickScanState.CurrentScanner.RootNode);
                }

            }

            scanner.RootNode.SectionName = scanner.ScannerName;
            DataContext.OneClickScanState.CurrentSection = scanner.ScannerName;
        }
    }
}

/*
 * Runs a one-click scan and a one-click fix, each on its own background thread, and reports
 * progress through static events. The scan replaces DataContext.OneClickScanState. It then fills
 * that state by running the registry, process and privacy scanners in turn over one tree model,
 * with progress ranges of 0 to 80, 80 to 90 and 90 to 100. The fix later reads the root nodes and
 * selected counts the scanners left in that state, so it must follow a scan, and a new scan
 * discards them. Starting either job first aborts and joins the one already running. The abort
 * flags decide whether the worker's finally block raises the finished event.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Common;
using Common_Tools.TreeViewAdv.Tree;
using System.Windows.Forms;
using Data;
using Data.Registry;

namespace Business
{
    public class OneClickScanLogic
    {
        /// <summary>
        /// Set by AbortScan before it aborts the thread, so the worker's finally block skips
        /// ScanFinished. The finally block clears it again.
        /// </summary>
        private static bool _isScanAborted = false;
        /// <summary>
        /// Same role for the fix thread and FixFinished.
        /// </summary>
        private static bool _isFixAborted = false;

        /// <summary>
        /// Every event is raised with a null sender. The scan and fix finished events run on the
        /// worker thread, while ScanAborted and FixAborted run on the thread that called the abort
        /// method.
        /// </summary>
        public static event EventHandler ScanRegistryFinished;
        public static event EventHandler ScanProcessFinished;
        public static event EventHandler ScanPrivacyFinished;
        public static event EventHandler ScanFinished;
        public static event EventHandler ScanAborted;
        public static event EventHandler FixFinished;
        public static event EventHandler FixAborted;

        /// <summary>
        /// The running worker, or null. The worker clears it in its finally block, and the stop and
        /// abort methods clear it after aborting.
        /// </summary>
        private static Thread _threadScanMain;
        private static Thread _threadFixMain;

        /// <summary>
        /// Cleared as soon as a stop or abort is requested, before the thread has actually ended.
        /// </summary>
        public static bool IsScanning { get; private set; }
        public static bool IsFixing { get; private set; }

        /// <summary>
        /// A scan in progress is aborted and joined first, which raises ScanAborted if one was
        /// running. The tree model reaches the thread as its start argument.
        /// </summary>
        public static void StartScan(TreeModel tmHomeStep2Problem)
        {
            AbortScan();
            _threadScanMain = new Thread(StartScan_Threaded);
            // A background thread does not keep the process alive if the application exits
            // mid-scan.
            _threadScanMain.IsBackground = true;
            _threadScanMain.Start(tmHomeStep2Problem);
        }
        private static void StartScan_Threaded(object obj)
        {
            try
            {
                _isScanAborted = false;
                IsScanning = true;

                TreeModel tmHomeStep2Problem = (TreeModel)obj;
                // A fresh state object drops the nodes and counts of any earlier scan, which the
                // fix would otherwise read.
                DataContext.OneClickScanState = new OneClickScanState();
                DataContext.OneClickScanState.ScanningProgress = 0;

                DataContext.OneClickScanState.ScanArea = OneClickScanAreaEnum.Registry;
                // Each scanner gets a sub-range, so all three write their progress on one 0 to 100
                // scale: registry 0 to 80, processes 80 to 90, privacy 90 to 100.
                Registry.ScanRegistryLogic.StartScanning(tmHomeStep2Problem, Options.Instance.RegistryScanSettings, 0, 80);
                if (ScanRegistryFinished != null)
                {
                    ScanRegistryFinished(null, new EventArgs());
                }

                // Pins progress to the stage boundary, whatever value the scanner left.
                DataContext.OneClickScanState.ScanningProgress = 80;

                DataContext.OneClickScanState.ScanArea = OneClickScanAreaEnum.Process;
                Processes.ScanProcessLogic.StartScanning(tmHomeStep2Problem, 80, 90);
                if (ScanProcessFinished != null)
                {
                    ScanProcessFinished(null, new EventArgs());
                }

                DataContext.OneClickScanState.ScanningProgress = 90;

                DataContext.OneClickScanState.ScanArea = OneClickScanAreaEnum.Privacy;
                Privacy.ScanPrivacyLogic.StartScanning(tmHomeStep2Problem, 90, 100);
                if (ScanPrivacyFinished != null)
                {
                    ScanPrivacyFinished(null, new EventArgs());
                }
            }
            catch (Exception ex)
            {
                // A failure in any stage is logged and skips the remaining stages. The finally
                // block still runs.
                CLogger.WriteLog(ELogLevel.ERROR, string.Format("Erro while One-Click Scan.\r\n{0}", ex));
            }
            finally
            {
                // Runs on success, failure and Thread.Abort alike: progress is forced to 100, and
                // ScanFinished fires unless AbortScan set the flag.
                DataContext.OneClickScanState.ScanningProgress = 100;
                _threadScanMain = null;
                IsScanning = false;

                if (!_isScanAborted && ScanFinished != null)
                {
                    ScanFinished(null, new EventArgs());
                }
                _isScanAborted = false;
            }
        }
        /// <summary>
        /// Unlike AbortScan, this neither sets the abort flag nor waits for the thread, and it
        /// raises no ScanAborted. The worker's finally block therefore still raises ScanFinished.
        /// </summary>
        public static void StopScan()
        {
            IsScanning = false;

            if (_threadScanMain != null)
            {
                try
                {
                    _threadScanMain.Abort();
                }
                catch (Exception ex)
                {
                    CLogger.WriteLog(ELogLevel.WARN, ex.ToString());
                }
                _threadScanMain = null;
            }
        }
        public static void AbortScan()
        {
            IsScanning = false;
            // Set before the abort so the worker's finally block, which runs while Join waits,
            // sees it and skips ScanFinished.
            _isScanAborted = true;

            if (_threadScanMain != null)
            {
                try
                {
                    // Thread.Abort raises ThreadAbortException in the worker, whose finally block
                    // still runs and resets the state; Join waits for it, so a restart's new thread
                    // is not reset by the old one.
                    _threadScanMain.Abort();
                    _threadScanMain.Join();
                }
                catch (Exception ex)
                {
                    CLogger.WriteLog(ELogLevel.WARN, ex.ToString());
                }
                _threadScanMain = null;
                // Raised only when a scan thread existed. With nothing running, the call only sets
                // the flags.
                if (ScanAborted != null)
                {
                    ScanAborted(null, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Mirrors StartScan: any fix in progress is aborted and joined, then a background thread
        /// receives the list of areas the user chose.
        /// </summary>
        public static void StartFix(List<OneClickScanOverallAreaEnum> overallAreasToFix)
        {
            AbortFix();
            _threadFixMain = new Thread(StartFix_Threaded);
            _threadFixMain.IsBackground = true;
            _threadFixMain.Start(overallAreasToFix);
        }
        private static void StartFix_Threaded(object obj)
        {
            // Zero means no restore point was opened. The finally block relies on this to decide
            // whether to close one.
            long currentRestorePoint = 0;
            try
            {
                _isFixAborted = false;
                IsFixing = true;

                List<OneClickScanOverallAreaEnum> overallAreasToFix = (List<OneClickScanOverallAreaEnum>)obj;
                // Collects the scanners' root nodes for the chosen areas. The three process areas
                // share one set of roots, so choosing any of them walks all process nodes, and
                // FixNode_Recursive filters the leaves by area.
                List<BadRegistryKey> nodesToFix = new List<BadRegistryKey>();

                if (overallAreasToFix.Contains(OneClickScanOverallAreaEnum.PrivacyFiles))
                {
                    nodesToFix.AddRange(DataContext.OneClickScanState.PrivacyNodes);
                }
                if (overallAreasToFix.Contains(OneClickScanOverallAreaEnum.MalwareProcesses) ||
                    overallAreasToFix.Contains(OneClickScanOverallAreaEnum.StartupProcesses) ||
                    overallAreasToFix.Contains(OneClickScanOverallAreaEnum.ActiveProcesses))
                {
                    nodesToFix.AddRange(DataContext.OneClickScanState.ProcessesNodes);
                }
                if (overallAreasToFix.Contains(OneClickScanOverallAreaEnum.RegistryProblems))
                {
                    nodesToFix.AddRange(DataContext.OneClickScanState.RegistryNodes);
                }

                // Denominator for FixingProgress: the sum of the selected-item counts of the
                // chosen areas. For example, 3 privacy files and 5 registry problems give 8.
                int itemsToFixCount = 0;
                if (overallAreasToFix.Contains(OneClickScanOverallAreaEnum.PrivacyFiles))
                {
                    itemsToFixCount += DataContext.OneClickScanState.PrivacyFilesItemsSelectedCount;
                }
                if (overallAreasToFix.Contains(OneClickScanOverallAreaEnum.MalwareProcesses))
                {
                    itemsToFixCount += DataContext.OneClickScanState.MalwareProcessesItemsSelectedCount;
                }
                if (overallAreasToFix.Contains(OneClickScanOverallAreaEnum.StartupProcesses))
                {
                    itemsToFixCount += DataContext.OneClickScanState.StartupProcessesItemsSelectedCount;
                }
                if (overallAreasToFix.Contains(OneClickScanOverallAreaEnum.ActiveProcesses))
                {
                    itemsToFixCount += DataContext.OneClickScanState.ActiveProcessesItemsSelectedCount;
                }
                if (overallAreasToFix.Contains(OneClickScanOverallAreaEnum.RegistryProblems))
                {
                    itemsToFixCount += DataContext.OneClickScanState.RegistryProblemsItemsSelectedCount;
                }

                // The restore point is opened before any change and closed in the finally block,
                // so an error or abort after it opened still closes it.
                if (Options.Instance.GeneralSettings.CreateRestorePointBeforeFixing)
                {
                    Common.SysRestoreHelper.StartRestore(string.Format("Before {0} Registry Fix", Application.ProductName), out currentRestorePoint);
                }

                int fixedItemsCount = 0;
                // fixedItemsCount is passed by ref so the count runs on across all root nodes.
                foreach (BadRegistryKey node in nodesToFix)
                {
                    FixNode_Recursive(node, overallAreasToFix, ref fixedItemsCount, itemsToFixCount);
                }
            }
            catch (Exception ex)
            {
                CLogger.WriteLog(ELogLevel.ERROR, string.Format("Erro while One-Click Fix.\r\n{0}", ex));
            }
            finally
            {
                if (currentRestorePoint != 0)
                {
                    Common.SysRestoreHelper.EndRestore(currentRestorePoint);
                }
                // Progress reads 100 at the end, whether the fix completed, failed or was aborted.
                DataContext.OneClickScanState.FixingProgress = 100;
                _threadFixMain = null;
                IsFixing = false;

                if (!_isFixAborted && FixFinished != null)
                {
                    FixFinished(null, new EventArgs());
                }
                _isFixAborted = false;
            }
        }
        /// <summary>
        /// Walks one subtree depth-first. A checked leaf is fixed at most once: the first chosen
        /// area it belongs to triggers the work, the work acts on every area the node carries, and
        /// then the loop breaks. A checked leaf in no chosen area is left alone and not counted.
        /// Any node that is not a checked leaf, including an unchecked leaf, only sets
        /// CurrentFixerName and recurses into its children.
        /// </summary>
        private static void FixNode_Recursive(BadRegistryKey node, List<OneClickScanOverallAreaEnum> overallAreasToFix, ref int fixedItemsCount, int itemsToFixCount)
        {
            if (node.IsLeaf && node.Checked == CheckState.Checked)
            {
                DataContext.OneClickScanState.CurrentFixedObject = node.RegKeyPath;
                
                foreach (OneClickScanOverallAreaEnum overallArea in overallAreasToFix)
                {
                    // Example: with only StartupProcesses chosen, a running-process leaf tagged
                    // MalwareProcesses and ActiveProcesses matches nothing and is skipped. A
                    // startup leaf tagged StartupProcesses is removed from startup.
                    if (node.OneClickScanOverallAreas.Contains(overallArea))
                    {
                        // With fixing disabled in Config, the leaf is only simulated by a 50 ms
                        // pause, yet it still counts toward progress.
                        if (Config.EnableFixing)
                        {
                            if (node.OneClickScanOverallAreas.Contains(OneClickScanOverallAreaEnum.PrivacyFiles))
                            {
                                // Privacy leaves carry the PrivacyScannerPath they were built
                                // from. A directory entry is emptied; a wildcard entry deletes
                                // every file currently matching its pattern.
                                Data.Privacy.PrivacyScannerPath privacyScanner = node.PrivacyScanner as Data.Privacy.PrivacyScannerPath;

                                if (privacyScanner.IsDirectory && System.IO.Directory.Exists(privacyScanner.Path) && !DirectoryHelper.IsClear(privacyScanner.Path))
                                {
                                    DirectoryHelper.Clear(privacyScanner.Path);
                                }
                                if (!privacyScanner.IsDirectory) // Files with wildcards
                                {
                                    string strdirectory = System.IO.Path.GetDirectoryName(privacyScanner.Path);
                                    string strfile = System.IO.Path.GetFileName(privacyScanner.Path);
                                    // A missing folder yields no matches. Each delete failure is
                                    // logged, and the remaining files are still tried.
                                    string[] filelist = System.IO.Directory.Exists(strdirectory) ? System.IO.Directory.GetFiles(strdirectory, strfile) : new string[0];

                                    foreach (string fi in filelist)
                                    {
                                        try
                                        {
                                            System.IO.File.Delete(fi);
                                        }
                                        catch (Exception ex)
                                        {
                                            CLogger.WriteLog(ELogLevel.WARN, ex.ToString());
                                        } 
                                        
                                    }
                                }
                            }
                            if ((node.OneClickScanOverallAreas.Contains(OneClickScanOverallAreaEnum.MalwareProcesses) ||
                                node.OneClickScanOverallAreas.Contains(OneClickScanOverallAreaEnum.ActiveProcesses)) && node.StartupProcess == null)
                            {
                                // For process nodes the process id is stored in subRegKey by the
                                // process scanner; a malware startup item has none and is only
                                // removed from startup below.
                                ProcessInfoLogic.KillByProcessId(int.Parse(node.subRegKey));
                            }
                            if (node.OneClickScanOverallAreas.Contains(OneClickScanOverallAreaEnum.StartupProcesses))
                            {
                                Startup.StartupProcessLogic.Delete(node.StartupProcess);
                            }
                            if (node.OneClickScanOverallAreas.Contains(OneClickScanOverallAreaEnum.RegistryProblems))
                            {
                                Common.Xml.xmlRegistry xmlreg = new Common.Xml.xmlRegistry();
                                xmlreg.deleteRegistryKey(  node.baseRegKey, node.subRegKey, node.ValueName);
                            }
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(50);
                        }
                        fixedItemsCount++;
                        // Integer percentage of the selected total. For example, 3 of 8 fixed
                        // gives 300 / 8 = 37.
                        DataContext.OneClickScanState.FixingProgress = 100 * fixedItemsCount / itemsToFixCount;
                        
                        break;
                    }
                }
            }
            else
            {
                // Group nodes label the current step with their problem and section text before
                // their children are fixed.
                DataContext.OneClickScanState.CurrentFixerName = string.Format("{0} {1}", node.Problem, node.SectionName);
                foreach (Node subNode in node.Nodes)
                {
                    FixNode_Recursive((BadRegistryKey)subNode, overallAreasToFix, ref fixedItemsCount, itemsToFixCount);
                }
            }
        }
        /// <summary>
        /// Mirrors AbortScan for the fix thread. The flag suppresses FixFinished, and the join lets
        /// the worker's finally block close any restore point. FixAborted is raised only if a
        /// thread was running.
        /// </summary>
        public static void AbortFix()
        {
            _isFixAborted = true;
            IsFixing = false;

            if (_threadFixMain != null)
            {
                try
                {
                    // Join waits for the worker's finally block, so a restart's new thread is not
                    // reset by the old one.
                    _threadFixMain.Abort();
                    _threadFixMain.Join();
                }
                catch (Exception ex)
                {
                    CLogger.WriteLog(ELogLevel.WARN, ex.ToString());
                }
                _threadFixMain = null;
                if (FixAborted != null)
                {
                    FixAborted(null, new EventArgs());
                }
            }
        }
    }
}

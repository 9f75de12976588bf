/*
 * Scans one privacy root. For each application under it, and each path whose Id is enabled in the
 * privacy settings, it measures a directory or a wildcard file pattern and adds checked leaf nodes
 * tagged PrivacyFiles. Leaves are grouped into one section node per application. Sections that
 * hold leaves are attached to the root node of DataContext's CurrentScanner, so the caller must
 * register the scanner there before calling Scan. The constructor stores the root in a static
 * field that the static Scan reads, so Scan works on the most recently constructed scanner. File
 * and size totals are kept per section, per root and across the whole privacy scan.
 */
using System.IO;
using System.Windows.Forms;
using Common;
using Data;
using Data.Privacy;
using Data.Registry;
using Business;

namespace Business.Privacy.Scanners
{
    public class PrivacyScanner : ScannerBase
    {
        /// <summary>
        /// Running totals for the current root, reset at the start of each Scan and shown in the
        /// root's description.
        /// </summary>
        private static ulong Ctotalfile;
        private static ulong Ctotalsize;
        public override string ScannerName
        {
            get
            {
                return _privacyScannerRoot.Name;
            }
        }

        /// <summary>
        /// Static, so ScannerName and Scan both reflect the last constructed instance.
        /// </summary>
        private static PrivacyScannerRoot _privacyScannerRoot;    // fields

        public PrivacyScanner(PrivacyScannerRoot privacyScannerRoot)  //constructor
        {
            _privacyScannerRoot = privacyScannerRoot;
        }

        //methods
        public static void Scan()
        {
            // An exception outside the per-path try blocks ends the scan of the whole root. It is
            // logged, and sections attached so far stay.
            try
            {
                rootDescription = string.Empty;
                Ctotalfile = 0;
                Ctotalsize = 0;
                foreach (PrivacyScannerApplication application in _privacyScannerRoot.ChildItems)
                {
                    ulong sctotalfile = 0;
                    ulong sctotalsize = 0;
                    sectionDescription = string.Empty;

                    // Per-application group node. Its label is set once paths have been processed.
                    BadRegistryKey sectionNode = new BadRegistryKey("", "", "", "");
                    foreach (PrivacyScannerPath privacyScannerPath in application.ChildItems)
                    {
                        string pathDescription = "";

                        // Paths not enabled in PrivacySettings are skipped entirely and leave the
                        // section untouched.
                        if (Options.Instance.PrivacySettings.Contains(privacyScannerPath.Id))
                        {
                            if (privacyScannerPath.IsDirectory)
                            {
                                // A directory becomes a single leaf covering every file below it,
                                // counted recursively. It is listed when it has any size or any
                                // file.
                                if (Directory.Exists(privacyScannerPath.Path) && !DirectoryHelper.IsClear(privacyScannerPath.Path))
                                {
                                    try
                                    {
                                        if (DirectoryHelper.DirSize(new DirectoryInfo(privacyScannerPath.Path)) != 0 ||
                                            Directory.GetFiles(privacyScannerPath.Path, "*.*", SearchOption.AllDirectories).Length != 0)
                                        {
                                            pathDescription = string.Format("{0} Files - {1}", Directory.GetFiles(privacyScannerPath.Path, "*.*", SearchOption.AllDirectories).Length, SizeHelper.GetSize(DirectoryHelper.DirSize(new DirectoryInfo(privacyScannerPath.Path))));
                                            sctotalfile += (ulong)Directory.GetFiles(privacyScannerPath.Path, "*.*", SearchOption.AllDirectories).Length;
                                            sctotalsize += DirectoryHelper.DirSize(new DirectoryInfo(privacyScannerPath.Path));
                                            Ctotalfile += (ulong)Directory.GetFiles(privacyScannerPath.Path, "*.*", SearchOption.AllDirectories).Length;
                                            Ctotalsize += DirectoryHelper.DirSize(new DirectoryInfo(privacyScannerPath.Path));
                                            // PrivacyFilesSize accumulates across all roots of one
                                            // scan. ScanPrivacyLogic resets it before the first
                                            // root.
                                            DataContext.OneClickScanState.PrivacyFilesSize += DirectoryHelper.DirSize(new DirectoryInfo(privacyScannerPath.Path));

                                            BadRegistryKey node = new BadRegistryKey(CheckState.Checked, privacyScannerPath.Name, privacyScannerPath.Path, "", pathDescription);
                                            node.OneClickScanOverallAreas.Add(OneClickScanOverallAreaEnum.PrivacyFiles);
                                            node.PrivacyScanner = privacyScannerPath;

                                            sectionNode.Nodes.Add(node);
                                            // Leaves are created checked, so each one raises the
                                            // to-fix and selected counts together.
                                            DataContext.OneClickScanState.ItemsToFixCount++;
                                            DataContext.OneClickScanState.PrivacyFilesItemsToFixCount++;
                                            DataContext.OneClickScanState.PrivacyFilesItemsSelectedCount++;
                                        }
                                    }
                                    catch (System.Exception ex)
                                    {
                                        // A directory that cannot be enumerated is logged and
                                        // skipped, and the other paths are unaffected.
                                        CLogger.WriteLog(ELogLevel.WARN, ex.ToString());
                                    }

                                }
                            }
                            else //files with wildcards e.g. C:\Temp\*.abc
                            {
                                // The last segment of the path serves as the search pattern within
                                // its folder.
                                string strdirectory = System.IO.Path.GetDirectoryName(privacyScannerPath.Path);
                                string strfile = System.IO.Path.GetFileName(privacyScannerPath.Path);
                                // A missing folder has no matches, so the other paths are still
                                // scanned.
                                string[] filelist = Directory.Exists(strdirectory) ? System.IO.Directory.GetFiles(strdirectory, strfile) : new string[0];
                                ulong fcount = 0;
                                ulong fsize = 0;
                                foreach (string fi in filelist)
                                {

                                    if (File.Exists(fi))
                                    {
                                        try
                                        {
                                            // Empty files are skipped. Each non-empty match gets
                                            // its own leaf holding the pattern path and a running
                                            // description. For example, matches of 10 and 20 bytes
                                            // give leaves reading 1 file at 10 bytes and then 2
                                            // files at 30 bytes.
                                            if (new System.IO.FileInfo(fi).Length != 0)
                                            {
                                                ulong flength = (ulong)(new System.IO.FileInfo(fi).Length);
                                                fcount = fcount + 1;
                                                fsize = fsize + flength;
                                                DataContext.OneClickScanState.PrivacyFilesSize += flength;
                                                sctotalfile += 1;
                                                sctotalsize += flength;
                                                Ctotalfile += 1;
                                                Ctotalsize += flength;
                                                pathDescription = string.Format("{0} Files - {1}", fcount, SizeHelper.GetSize(fsize));

                                                BadRegistryKey node = new BadRegistryKey(CheckState.Checked, privacyScannerPath.Name, privacyScannerPath.Path, "", pathDescription);
                                                node.OneClickScanOverallAreas.Add(OneClickScanOverallAreaEnum.PrivacyFiles);
                                                node.PrivacyScanner = privacyScannerPath;

                                                sectionNode.Nodes.Add(node);
                                                DataContext.OneClickScanState.ItemsToFixCount++;
                                                DataContext.OneClickScanState.PrivacyFilesItemsToFixCount++;
                                                DataContext.OneClickScanState.PrivacyFilesItemsSelectedCount++;
                                            }
                                        }
                                        catch (System.Exception ex)
                                        {
                                            // A file that vanishes or cannot be read is logged and
                                            // skipped.
                                            CLogger.WriteLog(ELogLevel.WARN, ex.ToString());
                                        }

                                    }
                                }
                            }
                            // Recomputed after every enabled path, so the labels show the totals
                            // reached so far.
                            sectionDescription = string.Format("({0} Files - {1})", sctotalfile, SizeHelper.GetSize(sctotalsize));

                            rootDescription = string.Format("({0} Files - {1})", Ctotalfile, SizeHelper.GetSize(Ctotalsize));

                            sectionNode.SectionName = application.Name + "  " + sectionDescription;
                            sectionNode.VerifyCheckState();
                            // A section is added to the root only when it holds leaves, and
                            // once: an earlier add of the same section is removed first.
                            if (sectionNode.Nodes.Count > 0)
                            {
                                DataContext.OneClickScanState.CurrentScanner.RootNode.Nodes.Remove(sectionNode);
                                DataContext.OneClickScanState.CurrentScanner.RootNode.Nodes.Add(sectionNode);
                                // The root's Problem text carries the totals of all paths
                                // processed so far in this root.
                                DataContext.OneClickScanState.CurrentScanner.RootNode.Problem = rootDescription;
                            }
                        }


                    }
                }
            }
            catch (System.Exception ex)
            {
                CLogger.WriteLog(ELogLevel.WARN, ex.ToString());
            }


        }

        //fields        
        private static string sectionDescription = "";
        /// <summary>
        /// Both descriptions are static and shared by every Scan call. rootDescription is reset per
        /// root, sectionDescription per application.
        /// </summary>
        private static string rootDescription = "";

    }
}

/*
 * Lists startup items and running processes, classifies each by executable path with
 * ProcessInfoHelper, and skips those classed as user-installed. The rest become leaves under two
 * group nodes, Startup Items and Running Processes. Each group is attached to the root node of
 * DataContext's CurrentScanner when it is non-empty. Each leaf is tagged with the one-click areas
 * it belongs to, and the matching to-fix counts are raised. Running malware processes start
 * checked and count as selected. Each running-process leaf keeps its process id so the fix can
 * kill it.
 */
using Data;
using Data.Registry;
using Business.Startup;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Collections.Generic;
using System.Windows.Forms;
using Common;
using Data.Startup;
using Business;

namespace Business.Processes.Scanners
{
    public class OtherItemsProcessScanner : ScannerBase
    {
        public override string ScannerName
        {
            get { return "Other Items"; }
        }

        public static void Scan()
        {
            // One try covers both parts, so a failure while listing startup items also skips the
            // running-process scan.
            try
            {

                //############################## Scan start ups #####################################
                BadRegistryKey startupItems = new BadRegistryKey("Startup Items", "", "", "");
                List<StartupProcess> startupProcesses = StartupProcessLogic.List();

                foreach (StartupProcess startupItem in startupProcesses)
                {
                    ProcessInfoTypeEnum processInfoType = ProcessInfoHelper.GetProcessInfoTypeEnum(startupItem.Path);

                    if (processInfoType != ProcessInfoTypeEnum.UserInstalled)
                    {
                        // Startup items are always created unchecked, so none of them counts as
                        // selected until it is checked.
                        BadRegistryKey node = new BadRegistryKey(CheckState.Unchecked, startupItem.Item, startupItem.Path, "", startupItem.Args);
                        node.StartupProcess = startupItem;

                        startupItems.Nodes.Add(node);
                        DataContext.OneClickScanState.ItemsToFixCount++;

                        // A malware startup item is tagged both MalwareProcesses and
                        // StartupProcesses and raises both to-fix counts, but neither selected
                        // count.
                        if (processInfoType == ProcessInfoTypeEnum.Malware)
                        {
                            DataContext.OneClickScanState.MalwareProcessesItemsToFixCount++;
                            node.OneClickScanOverallAreas.Add(OneClickScanOverallAreaEnum.MalwareProcesses);
                        }
                        DataContext.OneClickScanState.StartupProcessesItemsToFixCount++;
                        node.OneClickScanOverallAreas.Add(OneClickScanOverallAreaEnum.StartupProcesses);
                    }
                }
                startupItems.VerifyCheckState();
                if (startupItems.Nodes.Count > 0)
                {
                    DataContext.OneClickScanState.CurrentScanner.RootNode.Nodes.Add(startupItems);
                }

                //############################## Scan processes currently running #####################################
                ConnectionOptions oConn = new ConnectionOptions();
                ManagementScope scope = new ManagementScope(@"\\localhost", oConn);
                ObjectQuery oq = new ObjectQuery("select * from Win32_Process");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, oq);
                ManagementObjectCollection processCollection = searcher.Get();

                BadRegistryKey runningProcesses = new BadRegistryKey("Running Processes", "", "", "");

                foreach (ManagementObject mo in processCollection)
                {
                    DataContext.OneClickScanState.CurrentScannedObject = (string)mo["Name"];

                    string name = (string)mo["Name"];
                    // A null ExecutablePath becomes an empty string, so classification and the
                    // version lookup still receive a string.
                    string path = (string)mo["ExecutablePath"] ?? "";
                    // WMI boxes ProcessId as uint, so it is unboxed as uint before the cast to
                    // int; unboxing straight to int would throw.
                    int processId = (int)(uint)mo["ProcessId"];
                    // Read from file description
                    string fDescription = "";
                    // If the version lookup throws, for instance on an empty path, the warning is
                    // logged and the description stays empty.
                    try
                    {
                        FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(path);
                        fDescription = fileVersion.FileDescription ?? "";
                    }
                    catch (System.Exception ex)
                    {
                        CLogger.WriteLog(ELogLevel.WARN, string.Format("Path: {0}\r\nError:\r\n{1}", path, ex.ToString()));
                    }

                    ProcessInfoTypeEnum processInfoType = ProcessInfoHelper.GetProcessInfoTypeEnum(path);

                    if (processInfoType != ProcessInfoTypeEnum.UserInstalled)
                    {
                        // Only malware starts checked, so other active processes add nothing to a
                        // selected count.
                        bool isChecked = false;
                        if (processInfoType == ProcessInfoTypeEnum.Malware)
                        {
                            isChecked = true;
                        }
                        // The id string passed here is what the fix later parses with int.Parse to
                        // kill the process. The description combines working set size and file
                        // description.
                        BadRegistryKey node = new BadRegistryKey((isChecked) ? CheckState.Checked : CheckState.Unchecked, name, path, processId.ToString(), string.Format("{0} Memory, {1}", SizeHelper.GetSize((ulong)mo["WorkingSetSize"]), fDescription));

                        runningProcesses.Nodes.Add(node);
                        DataContext.OneClickScanState.ItemsToFixCount++;

                        if (processInfoType == ProcessInfoTypeEnum.Malware)
                        {
                            DataContext.OneClickScanState.MalwareProcessesItemsToFixCount++;
                            DataContext.OneClickScanState.MalwareProcessesItemsSelectedCount++;
                            node.OneClickScanOverallAreas.Add(OneClickScanOverallAreaEnum.MalwareProcesses);
                        }
                        // Every running process that is not user-installed, malware or not, is
                        // tagged ActiveProcesses.
                        DataContext.OneClickScanState.ActiveProcessesItemsToFixCount++;
                        node.OneClickScanOverallAreas.Add(OneClickScanOverallAreaEnum.ActiveProcesses);
                    }
                }
                runningProcesses.VerifyCheckState();
                if (runningProcesses.Nodes.Count > 0)
                {
                    DataContext.OneClickScanState.CurrentScanner.RootNode.Nodes.Add(runningProcesses);

                }

            }
            catch (System.Exception ex)
            {
                CLogger.WriteLog(ELogLevel.WARN, ex.ToString());
            }

        }


    }
}

/*
 * End-to-end tests of the scan, fix and abort logic against the real registry, the per-test folder
 * and a live process. Most tests plant their own files, values or process through the base class,
 * run Scan, and find the planted nodes in DataContext.OneClickScanState. They then fix only those
 * nodes and check the effect on disk, in the registry or in restorepoints.log. The abort tests
 * instead count how often ScanAborted, ScanFinished, FixAborted and FixFinished are raised across
 * a restarted and then aborted run. One test reads a setting back through RegistryHelper_Old.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Business;
using Business.Startup;
using Common;
using Common_Tools.TreeViewAdv.Tree;
using Data;
using Data.Registry;
using Data.Startup;
using Microsoft.Win32;
using Xunit;

namespace OneClickCleaner.Tests
{
    public class OneClickJobTests : JobTestBase
    {
        [Fact]
        public void PrivacyFilesAreFoundAndCleaned()
        {
            // TEMP, SystemRoot and LOCALAPPDATA now point into Folder, so these files land where
            // the scan looks; the .txt file in CrashDumps is one the fix must keep.
            CreateFile(@"TEMP\a.tmp");
            CreateFile(@"TEMP\sub\b.tmp");
            CreateFile(@"SystemRoot\Temp\c.tmp");
            CreateFile(@"LOCALAPPDATA\CrashDumps\d.dmp");
            CreateFile(@"LOCALAPPDATA\CrashDumps\e.txt");

            TreeModel treeModel = Scan();

            BadRegistryKey windows = DataContext.OneClickScanState.PrivacyNodes.Single(node => node.SectionName == "Windows");
            // Both temporary folders are found under one section, not one section a folder.
            BadRegistryKey temporaryFiles = (BadRegistryKey)windows.Nodes.Single(node => ((BadRegistryKey)node).SectionName.StartsWith("Temporary Files"));
            Assert.Equal(2, temporaryFiles.Nodes.Count);
            Assert.Equal(3, DataContext.OneClickScanState.PrivacyFilesItemsToFixCount);

            // Only the leaves under the Windows section stay checked, so privacy items found
            // elsewhere on the machine are not fixed.
            Fix(treeModel, Leaves(windows.Nodes).ToArray(), OneClickScanOverallAreaEnum.PrivacyFiles);

            // Entries include folders, so the sub folder must be gone as well as its file.
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(Folder, "TEMP")));
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(Folder, @"SystemRoot\Temp")));
            // Only e.txt is left: the dump file was removed and the other file in the same folder
            // was kept.
            Assert.Equal(new[] { "e.txt" }, Directory.GetFiles(Path.Combine(Folder, @"LOCALAPPDATA\CrashDumps")).Select(Path.GetFileName));
        }

        [Fact]
        public void RegistryProblemsAreFoundAndDeletedInsideARestorePoint()
        {
            const string appPath = @"Software\Microsoft\Windows\CurrentVersion\App Paths\oneclicktests.exe";
            const string sharedDlls = @"Software\Microsoft\Windows\CurrentVersion\SharedDLLs";
            const string missingDll = @"C:\Missing\oneclicktests.dll";
            // The empty name sets the key's default value to a program that does not exist; the
            // next value is named after a DLL that does not exist.
            SetRegistryValue(Registry.LocalMachine, appPath, "", @"C:\Missing\oneclicktests.exe");
            SetRegistryValue(Registry.LocalMachine, sharedDlls, missingDll, 1);

            TreeModel treeModel = Scan();

            // The app entry is matched by key path and the DLL entry by value name, since the DLL
            // problem sits on a key other entries share.
            BadRegistryKey[] problems = Leaves(DataContext.OneClickScanState.RegistryNodes)
                .Where(node => node.subRegKey == appPath || node.ValueName == missingDll).ToArray();
            Assert.Equal(2, problems.Length);
            // Registry problems come up checked without the test touching them.
            Assert.All(problems, node => Assert.Equal(CheckState.Checked, node.Checked));

            Fix(treeModel, problems, OneClickScanOverallAreaEnum.RegistryProblems);

            // The whole app key is gone, not just its value.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(appPath))
            {
                Assert.Null(key);
            }
            Assert.Null(GetRegistryValue(Registry.LocalMachine, sharedDlls, missingDll));
            string[] restorePoints = File.ReadAllLines("restorepoints.log");
            // The last two log lines are the begin and end entries written around this fix.
            string[] begin = restorePoints[restorePoints.Length - 2].Split(' ');
            string[] end = restorePoints[restorePoints.Length - 1].Split(' ');
            // The first field of each line must be the fixed value shown, and the end line's
            // second field must repeat the begin line's, which pairs the two.
            Assert.Equal(new[] { "100", "101", begin[1] }, new[] { begin[0], end[0], end[1] });
        }

        [Fact]
        public void StartupEntryIsListedUncheckedAndRemovedOnceChecked()
        {
            // One command has a quoted path with a space, one points at an app under the test's
            // ProgramFiles folder, and one uses a file name the scan lists as malware.
            SetRegistryValue(Registry.CurrentUser, RunKey, "OneClickCleanerTests", "\"C:\\Tools\\one click.exe\" /quiet");
            SetRegistryValue(Registry.CurrentUser, RunKey, "OneClickCleanerTestsInstalled", Path.Combine(Folder, @"ProgramFiles\app.exe"));
            SetRegistryValue(Registry.CurrentUser, RunKey, "OneClickCleanerTestsMalware", @"C:\Tools\msblast.exe");

            TreeModel treeModel = Scan();

            BadRegistryKey startupItems = (BadRegistryKey)DataContext.OneClickScanState.ProcessesNodes.Single().Nodes.First(node => ((BadRegistryKey)node).Problem == "Startup Items");
            BadRegistryKey entry = startupItems.Nodes.Cast<BadRegistryKey>().Single(node => node.Problem == "OneClickCleanerTests");
            // An entry whose program lies under ProgramFiles is not listed at all.
            Assert.DoesNotContain(startupItems.Nodes.Cast<BadRegistryKey>(), node => node.Problem == "OneClickCleanerTestsInstalled");
            BadRegistryKey malware = startupItems.Nodes.Cast<BadRegistryKey>().Single(node => node.Problem == "OneClickCleanerTestsMalware");
            // Ordinary startup entries come up unchecked.
            Assert.Equal(CheckState.Unchecked, entry.Checked);
            entry.Checked = malware.Checked = CheckState.Checked;
            // The selected count is raised by hand for the two entries checked on the model just
            // above; in the window test the count follows the tree's check boxes instead.
            DataContext.OneClickScanState.StartupProcessesItemsSelectedCount += 2;

            // The malware entry has no process to kill: it is removed like any other entry.
            Fix(treeModel, new[] { entry, malware }, OneClickScanOverallAreaEnum.StartupProcesses);

            Assert.Null(GetRegistryValue(Registry.CurrentUser, RunKey, "OneClickCleanerTests"));
            Assert.Null(GetRegistryValue(Registry.CurrentUser, RunKey, "OneClickCleanerTestsMalware"));
        }

        [Fact]
        public void StartupCommandsAreSplitIntoPathAndArguments()
        {
            SetRegistryValue(Registry.CurrentUser, RunKey, "OneClickCleanerTestsQuoted", "\"C:\\My Tools\\a.exe\" -x");
            SetRegistryValue(Registry.CurrentUser, RunKey, "OneClickCleanerTestsExe", @"C:\My Tools\b.EXE -y -z");
            SetRegistryValue(Registry.CurrentUser, RunKey, "OneClickCleanerTestsPlain", @"C:\Tools\c.bat /w");

            // Ordering by entry name gives Exe, Plain, Quoted, which is the order of the expected
            // arrays below.
            StartupProcess[] entries = StartupProcessLogic.List().Where(entry => entry.Item.StartsWith("OneClickCleanerTests")).OrderBy(entry => entry.Item).ToArray();

            // An unquoted path with a space is split after its .EXE whatever its case, a plain
            // path is split at its first space, and a quoted path loses its quotes.
            Assert.Equal(new[] { @"C:\My Tools\b.EXE", @"C:\Tools\c.bat", @"C:\My Tools\a.exe" }, entries.Select(entry => entry.Path));
            Assert.Equal(new[] { "-y -z", "/w", "-x" }, entries.Select(entry => entry.Args));
        }

        [Fact]
        public void RunningMalwareIsListedCheckedAndKilled()
        {
            // A copy of /bin/sleep under a malware file name gives the scan a real running process
            // to find and kill; Dispose kills it if it is still running.
            string malware = Path.Combine(Folder, "msblast.exe");
            Directory.CreateDirectory(Folder);
            File.Copy("/bin/sleep", malware);
            StartOwnProcess(malware);

            TreeModel treeModel = Scan();

            BadRegistryKey runningProcesses = (BadRegistryKey)DataContext.OneClickScanState.ProcessesNodes.Single().Nodes.First(section => ((BadRegistryKey)section).Problem == "Running Processes");
            // baseRegKey holds the executable path and subRegKey the process id, which is read
            // back below.
            BadRegistryKey node = runningProcesses.Nodes.Cast<BadRegistryKey>().Single(process => process.baseRegKey == malware);
            Assert.Equal(CheckState.Checked, node.Checked);
            Assert.Contains(OneClickScanOverallAreaEnum.MalwareProcesses, node.OneClickScanOverallAreas);

            Fix(treeModel, new[] { node }, OneClickScanOverallAreaEnum.MalwareProcesses);

            // WaitForExit returning true within 5 seconds shows that the fix ended the process.
            Assert.True(Process.GetProcessById(int.Parse(node.subRegKey)).WaitForExit(5000));
        }

        [Fact]
        public void AbortScanRaisesScanAbortedAndNotScanFinished()
        {
            int aborted = 0;
            int finished = 0;
            System.EventHandler onAborted = (sender, e) => aborted++;
            System.EventHandler onFinished = (sender, e) => finished++;
            OneClickScanLogic.ScanAborted += onAborted;
            OneClickScanLogic.ScanFinished += onFinished;
            OneClickScanLogic.StartScan(new TreeModel());
            // The short sleeps give each scan time to start before it is restarted or aborted.
            Thread.Sleep(50);
            // A restart aborts the running scan, which leaves the new one running and abortable.
            OneClickScanLogic.StartScan(new TreeModel());
            Thread.Sleep(50);
            // Read before the abort, this shows that the restarted scan was running.
            bool isRestartScanning = OneClickScanLogic.IsScanning;
            OneClickScanLogic.AbortScan();
            Thread.Sleep(1000);

            OneClickScanLogic.ScanAborted -= onAborted;
            OneClickScanLogic.ScanFinished -= onFinished;
            Assert.True(isRestartScanning);
            // Two aborts, one from the restart and one from AbortScan, and no finish.
            Assert.Equal(2, aborted);
            Assert.Equal(0, finished);
            Assert.False(OneClickScanLogic.IsScanning);
        }

        [Fact]
        public void RestartedAndAbortedFixesEndTheirRestorePoints()
        {
            for (int i = 0; i < 5; i++)
            {
                CreateFile(string.Format(@"LOCALAPPDATA\CrashDumps\{0}.dmp", i));
            }
            TreeModel treeModel = Scan();
            // Only privacy leaves stay checked, so both fixes work through privacy items,
            // including the five dumps planted above.
            UncheckAllBut(treeModel, Leaves(DataContext.OneClickScanState.PrivacyNodes).ToArray());
            int aborted = 0;
            int finished = 0;
            System.EventHandler onAborted = (sender, e) => aborted++;
            System.EventHandler onFinished = (sender, e) => finished++;
            OneClickScanLogic.FixAborted += onAborted;
            OneClickScanLogic.FixFinished += onFinished;
            // Lines already in the log are counted so that only the lines this test adds are
            // checked.
            int logLength = File.Exists("restorepoints.log") ? File.ReadAllLines("restorepoints.log").Length : 0;
            // Without fixing, each checked item takes 50 ms, so both fixes are stopped midway.
            Config.EnableFixing = false;
            try
            {
                OneClickScanLogic.StartFix(new[] { OneClickScanOverallAreaEnum.PrivacyFiles }.ToList());
                Thread.Sleep(100);
                OneClickScanLogic.StartFix(new[] { OneClickScanOverallAreaEnum.PrivacyFiles }.ToList());
                Thread.Sleep(100);
                Assert.True(OneClickScanLogic.IsFixing);
                OneClickScanLogic.AbortFix();
                Thread.Sleep(500);
            }
            finally
            {
                // Restored in finally, so a failed assert does not leave fixing off or handlers
                // attached to the static events for later tests.
                Config.EnableFixing = true;
                OneClickScanLogic.FixAborted -= onAborted;
                OneClickScanLogic.FixFinished -= onFinished;
            }

            string[] restorePoints = File.ReadAllLines("restorepoints.log").Skip(logLength).ToArray();
            // Four new lines make one begin-and-end pair for each of the two fixes, the restarted
            // one included.
            Assert.Equal(4, restorePoints.Length);
            for (int i = 0; i < restorePoints.Length; i += 2)
            {
                string[] begin = restorePoints[i].Split(' ');
                string[] end = restorePoints[i + 1].Split(' ');
                Assert.Equal(new[] { "100", "101", begin[1] }, new[] { begin[0], end[0], end[1] });
            }
            Assert.Equal(2, aborted);
            Assert.Equal(0, finished);
        }

        [Fact]
        public void SettingIsSavedAndReadBackOrDefaults()
        {
            // The settings key is made on first use: what this test makes of it goes when it ends.
            string[] softwareKeys = Registry.CurrentUser.OpenSubKey("Software").GetSubKeyNames();
            // Name starts with the hive's name and a backslash; stripping them gives a path under
            // HKEY_CURRENT_USER whose second part is the company key, and softwareKeys is read
            // first because reading UserAppDataRegistry makes that key.
            string appKey = Application.UserAppDataRegistry.Name.Substring(Registry.CurrentUser.Name.Length + 1);
            string company = appKey.Split('\\')[1];
            // If the company key was there before, only the test's section is removed; otherwise
            // the whole company key is removed.
            DeleteKeyWhenDone(Registry.CurrentUser, softwareKeys.Contains(company, System.StringComparer.OrdinalIgnoreCase) ? appKey + @"\OneClickCleanerTests" : @"Software\" + company);

            RegistryHelper_Old.SaveSetting("OneClickCleanerTests", "Language", "de");

            Assert.Equal("de", RegistryHelper_Old.GetSetting("OneClickCleanerTests", "Language", "en"));
            // A missing value and a missing section both give back the default.
            Assert.Equal("en", RegistryHelper_Old.GetSetting("OneClickCleanerTests", "Theme", "en"));
            Assert.Equal("en", RegistryHelper_Old.GetSetting(@"OneClickCleanerTests\Missing", "Language", "en"));
        }
    }
}

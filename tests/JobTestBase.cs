/*
 * Isolates each test and drives the scan and fix through OneClickScanLogic's static events. Every
 * undo step goes onto one list in the order it is registered. Dispose runs that list, so
 * environment restores come first, then registry and process cleanups, and only then is the folder
 * deleted. Scan and Fix each block on a ManualResetEventSlim that a finished event sets. Fix first
 * unchecks every leaf outside the test's own, so only the items the test planted are acted on.
 * Leaves walks the node tree depth first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Business;
using Common_Tools.TreeViewAdv.Tree;
using Data;
using Data.Registry;
using Microsoft.Win32;
using Xunit;

namespace OneClickCleaner.Tests
{
    /// <summary>
    /// Gives each test its own folder, points the privacy table's variables into it, and undoes
    /// the registry changes and processes the test made.
    /// </summary>
    public abstract class JobTestBase : IDisposable
    {
        /// <summary>
        /// The per-user autostart key that the startup tests write their entries into.
        /// </summary>
        protected const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// Each instance gets a new GUID, and xUnit makes a fresh instance for each test, so no two
        /// tests share a folder; the folder exists only once something is created in it.
        /// </summary>
        protected readonly string Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestFolders", Guid.NewGuid().ToString("N"));
        private readonly List<Action> _cleanups = new List<Action>();

        protected JobTestBase()
        {
            // Each variable is captured before it is changed, even when null, so Dispose puts back
            // exactly what was there; the new values name subfolders of Folder that exist only
            // once CreateFile or a test makes them.
            foreach (string variable in new[] { "TEMP", "SystemRoot", "APPDATA", "LOCALAPPDATA", "ProgramFiles" })
            {
                string original = Environment.GetEnvironmentVariable(variable);
                _cleanups.Add(() => Environment.SetEnvironmentVariable(variable, original));
                Environment.SetEnvironmentVariable(variable, Path.Combine(Folder, variable));
            }
        }

        public void Dispose()
        {
            _cleanups.ForEach(cleanup => cleanup());
            // A test that never created a file has no Folder, hence the check.
            if (Directory.Exists(Folder))
            {
                Directory.Delete(Folder, true);
            }
        }

        protected void CreateFile(string relativePath)
        {
            string path = Path.Combine(Folder, relativePath);
            // Creates every missing parent folder, so nested relative paths such as TEMP\sub\b.tmp
            // work.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "data");
        }

        /// <summary>
        /// Sets a registry value; the first key of the path that did not exist, or else the value,
        /// is removed when the test ends.
        /// </summary>
        protected void SetRegistryValue(RegistryKey hive, string path, string name, object value)
        {
            string[] parts = path.Split('\\');
            // Tries each prefix of the path from shortest up: for A\B\C with A present and B
            // absent it yields A\B, and deleting that tree later removes everything CreateSubKey
            // makes below it.
            string firstMissing = Enumerable.Range(1, parts.Length).Select(count => string.Join("\\", parts, 0, count))
                .FirstOrDefault(part => { using (RegistryKey key = hive.OpenSubKey(part)) { return key == null; } });
            if (firstMissing != null)
            {
                DeleteKeyWhenDone(hive, firstMissing);
            }
            else
            {
                // When the whole path already exists, only the value is removed and the key itself
                // stays.
                _cleanups.Add(() => { using (RegistryKey key = hive.OpenSubKey(path, true)) { key?.DeleteValue(name, false); } });
            }
            using (RegistryKey key = hive.CreateSubKey(path))
            {
                key.SetValue(name, value);
            }
        }

        protected void DeleteKeyWhenDone(RegistryKey hive, string path)
        {
            _cleanups.Add(() => hive.DeleteSubKeyTree(path, false));
        }

        protected static object GetRegistryValue(RegistryKey hive, string path, string name)
        {
            using (RegistryKey key = hive.OpenSubKey(path))
            {
                // Null when either the key or the value is missing.
                return key?.GetValue(name);
            }
        }

        protected void StartOwnProcess(string path)
        {
            // UseShellExecute false starts the file directly as a child of the test process.
            System.Diagnostics.Process process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(path, "120") { UseShellExecute = false });
            _cleanups.Add(() =>
            {
                // The kill is skipped when the process has already ended, for example because a
                // fix killed it.
                if (!process.HasExited)
                {
                    process.Kill();
                }
            });
        }

        protected static TreeModel Scan()
        {
            TreeModel treeModel = new TreeModel();
            using (ManualResetEventSlim finished = new ManualResetEventSlim())
            {
                EventHandler onFinished = (sender, e) => finished.Set();
                // Subscribing before StartScan means a scan that ends at once still sets the
                // event.
                OneClickScanLogic.ScanFinished += onFinished;
                OneClickScanLogic.StartScan(treeModel);
                bool isFinished = finished.Wait(TimeSpan.FromMinutes(2));
                // Unsubscribed before the assert, so a timeout does not leave a handler on the
                // shared static event.
                OneClickScanLogic.ScanFinished -= onFinished;
                Assert.True(isFinished, "the scan did not finish");
            }
            return treeModel;
        }

        /// <summary>
        /// Fixes the given areas with only the given leaves checked.
        /// </summary>
        protected static void Fix(TreeModel treeModel, BadRegistryKey[] ownLeaves, params OneClickScanOverallAreaEnum[] areas)
        {
            // The scan also lists real items on the machine; unchecking them keeps the fix to the
            // test's own leaves, which keep whatever check state they already had.
            UncheckAllBut(treeModel, ownLeaves);
            using (ManualResetEventSlim finished = new ManualResetEventSlim())
            {
                EventHandler onFinished = (sender, e) => finished.Set();
                OneClickScanLogic.FixFinished += onFinished;
                OneClickScanLogic.StartFix(areas.ToList());
                bool isFinished = finished.Wait(TimeSpan.FromMinutes(2));
                OneClickScanLogic.FixFinished -= onFinished;
                Assert.True(isFinished, "the fix did not finish");
            }
        }

        protected static void UncheckAllBut(TreeModel treeModel, BadRegistryKey[] ownLeaves)
        {
            // Only unchecks; a leaf in ownLeaves that is unchecked stays unchecked.
            foreach (BadRegistryKey leaf in Leaves(treeModel.Nodes).Except(ownLeaves))
            {
                leaf.Checked = CheckState.Unchecked;
            }
        }

        protected static IEnumerable<BadRegistryKey> Leaves(IEnumerable<Node> nodes)
        {
            // Every node must be a BadRegistryKey or Cast throws; leaves come back in tree order.
            return nodes.Cast<BadRegistryKey>().SelectMany(node => node.IsLeaf ? new[] { node } : Leaves(node.Nodes));
        }
    }
}

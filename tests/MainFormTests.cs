/*
 * Drives MainForm on the test thread the way a user would, clicking its buttons and polling its
 * controls while pumping window messages so the scan and fix results reach the form. The test
 * checks that ticking a tree node moves the shared selected startup count by one each way. It also
 * checks that a fix limited to the startup area removes the planted Run value, and that Stop turns
 * a running scan into an abort.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Data;
using Data.Registry;
using Microsoft.Win32;
using UI;
using Xunit;

namespace OneClickCleaner.Tests
{
    public class MainFormTests : JobTestBase
    {
        [Fact]
        public void WindowScansChecksAndFixes()
        {
            SetRegistryValue(Registry.CurrentUser, RunKey, "OneClickCleanerTests", @"C:\Tools\oneclick.exe /quiet");
            using (MainForm form = new MainForm())
            {
                form.Show();
                form.ScanButton.PerformClick();
                TreeNode entry = null;
                // The assignment inside the condition keeps the node once the scan has added it to
                // the tree.
                PumpUntil(() => (entry = FindTreeNode(form.ProblemTree.Nodes, "OneClickCleanerTests")) != null);
                // Comparing against this baseline keeps the test independent of how many real
                // entries are already selected.
                int selectedCount = DataContext.OneClickScanState.StartupProcessesItemsSelectedCount;
                entry.Checked = true;
                Assert.Equal(selectedCount + 1, DataContext.OneClickScanState.StartupProcessesItemsSelectedCount);
                entry.Checked = false;
                Assert.Equal(selectedCount, DataContext.OneClickScanState.StartupProcessesItemsSelectedCount);
                entry.Checked = true;
                foreach (CheckBox areaCheckBox in form.AreaCheckBoxes)
                {
                    // Each area box carries its area in Tag; only the startup box stays ticked, so
                    // the fix leaves the other areas alone.
                    areaCheckBox.Checked = (OneClickScanOverallAreaEnum)areaCheckBox.Tag == OneClickScanOverallAreaEnum.StartupProcesses;
                }

                form.FixButton.PerformClick();
                PumpUntil(() => form.StatusLabel.Text == "Fix finished");
                Assert.Null(GetRegistryValue(Registry.CurrentUser, RunKey, "OneClickCleanerTests"));

                form.ScanButton.PerformClick();
                form.StopButton.PerformClick();
                PumpUntil(() => form.StatusLabel.Text == "Scan aborted");
            }
        }

        private static void PumpUntil(Func<bool> condition)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(stopwatch.Elapsed < TimeSpan.FromMinutes(2), "the window did not get there in time");
                // DoEvents lets the form handle its queued messages, such as scan updates, on this
                // thread before the condition is checked again.
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        private static TreeNode FindTreeNode(TreeNodeCollection treeNodes, string problem)
        {
            foreach (TreeNode treeNode in treeNodes)
            {
                // Depth first: a node is matched before its children are searched, and every Tag
                // is cast to BadRegistryKey.
                TreeNode found = ((BadRegistryKey)treeNode.Tag).Problem == problem ? treeNode : FindTreeNode(treeNode.Nodes, problem);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}

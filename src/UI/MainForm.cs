using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Business;
using Common_Tools.TreeViewAdv.Tree;
using Data;
using Data.Registry;

namespace UI
{
    /// <summary>
    /// The main window: starts the one-click scan, shows what it found as a tree with check boxes,
    /// and fixes the checked items of the checked areas.
    /// </summary>
    public class MainForm : Form
    {
        internal readonly Button ScanButton = new Button { Text = "Scan" };
        internal readonly Button StopButton = new Button { Text = "Stop" };
        internal readonly Button FixButton = new Button { Text = "Fix" };
        internal readonly List<CheckBox> AreaCheckBoxes = new List<CheckBox>();
        internal readonly TreeView ProblemTree = new TreeView { CheckBoxes = true, Dock = DockStyle.Fill };
        internal readonly ProgressBar ScanProgressBar = new ProgressBar { Dock = DockStyle.Bottom };
        internal readonly Label StatusLabel = new Label { Dock = DockStyle.Bottom, Text = "Ready" };
        /// <summary>
        /// Polls the shared scan state every 200 ms instead of an event per item.
        /// </summary>
        private readonly Timer _refreshTimer = new Timer { Interval = 200 };
        private TreeModel _treeModel;
        // Set while the tree is filled from the model, so that its checks move no counts.
        private bool _isFillingTree;

        public MainForm()
        {
            Text = Application.ProductName;
            ClientSize = new Size(800, 500);

            FlowLayoutPanel toolbar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            toolbar.Controls.AddRange(new Control[] { ScanButton, StopButton, FixButton });
            foreach (OneClickScanOverallAreaEnum area in Enum.GetValues(typeof(OneClickScanOverallAreaEnum)))
            {
                // Tag holds the area, which FixButton_Click casts back; every area starts checked.
                CheckBox areaCheckBox = new CheckBox { Text = area.ToString(), Tag = area, Checked = true, AutoSize = true };
                AreaCheckBoxes.Add(areaCheckBox);
                toolbar.Controls.Add(areaCheckBox);
            }
            Controls.AddRange(new Control[] { ProblemTree, toolbar, ScanProgressBar, StatusLabel });

            ScanButton.Click += ScanButton_Click;
            StopButton.Click += StopButton_Click;
            FixButton.Click += FixButton_Click;
            ProblemTree.AfterCheck += ProblemTree_AfterCheck;
            _refreshTimer.Tick += RefreshTimer_Tick;
            // These are static events; Dispose unsubscribes so they do not keep a closed form
            // alive and call into it.
            OneClickScanLogic.ScanFinished += OneClickScanLogic_ScanFinished;
            OneClickScanLogic.ScanAborted += OneClickScanLogic_ScanAborted;
            OneClickScanLogic.FixFinished += OneClickScanLogic_FixFinished;
            _refreshTimer.Start();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _refreshTimer.Dispose();
                OneClickScanLogic.ScanFinished -= OneClickScanLogic_ScanFinished;
                OneClickScanLogic.ScanAborted -= OneClickScanLogic_ScanAborted;
                OneClickScanLogic.FixFinished -= OneClickScanLogic_FixFinished;
            }
            base.Dispose(disposing);
        }

        private void ScanButton_Click(object sender, EventArgs e)
        {
            // Cleared at once, so findings from an earlier scan are not shown while this one runs.
            ProblemTree.Nodes.Clear();
            // A new model per scan; ShowTree reads the one that is current when the scan finishes.
            _treeModel = new TreeModel();
            OneClickScanLogic.StartScan(_treeModel);
        }

        private void StopButton_Click(object sender, EventArgs e)
        {
            // Stop serves both the scan and the fix, whichever is running.
            OneClickScanLogic.AbortScan();
            OneClickScanLogic.AbortFix();
        }

        private void FixButton_Click(object sender, EventArgs e)
        {
            List<OneClickScanOverallAreaEnum> areasToFix = new List<OneClickScanOverallAreaEnum>();
            foreach (CheckBox areaCheckBox in AreaCheckBoxes)
            {
                if (areaCheckBox.Checked)
                {
                    areasToFix.Add((OneClickScanOverallAreaEnum)areaCheckBox.Tag);
                }
            }
            OneClickScanLogic.StartFix(areasToFix);
        }

        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            OneClickScanState state = DataContext.OneClickScanState;
            if (OneClickScanLogic.IsScanning)
            {
                // ProgressBar.Value throws above its Maximum of 100, so the value is capped.
                ScanProgressBar.Value = Math.Min(100, state.ScanningProgress);
                StatusLabel.Text = string.Format("Scanning {0}: {1}", state.ScanArea, state.CurrentScannedObject);
            }
            else if (OneClickScanLogic.IsFixing)
            {
                ScanProgressBar.Value = Math.Min(100, state.FixingProgress);
                StatusLabel.Text = string.Format("Fixing {0}", state.CurrentFixedObject);
            }
        }

        // The scan and fix events come from worker threads, so they are handed to the UI thread.
        private void OneClickScanLogic_ScanFinished(object sender, EventArgs e)
        {
            BeginInvoke(new MethodInvoker(ShowTree));
        }

        private void OneClickScanLogic_ScanAborted(object sender, EventArgs e)
        {
            BeginInvoke(new MethodInvoker(() => StatusLabel.Text = "Scan aborted"));
        }

        private void OneClickScanLogic_FixFinished(object sender, EventArgs e)
        {
            BeginInvoke(new MethodInvoker(() =>
            {
                ScanProgressBar.Value = 100;
                StatusLabel.Text = "Fix finished";
            }));
        }

        private void ShowTree()
        {
            // Setting TreeNode.Checked raises AfterCheck; the flag keeps the fill from moving the
            // selected counts the scan already set.
            _isFillingTree = true;
            ProblemTree.BeginUpdate();
            ProblemTree.Nodes.Clear();
            AddTreeNodes(ProblemTree.Nodes, _treeModel.Nodes);
            ProblemTree.ExpandAll();
            ProblemTree.EndUpdate();
            _isFillingTree = false;
            ScanProgressBar.Value = 100;
            StatusLabel.Text = string.Format("Scan finished: {0} items found", DataContext.OneClickScanState.ItemsToFixCount);
        }

        private static void AddTreeNodes(TreeNodeCollection treeNodes, List<Node> nodes)
        {
            // Every node in the model must be a BadRegistryKey, or the cast in the loop throws.
            foreach (BadRegistryKey key in nodes)
            {
                string text = key.IsLeaf
                    ? string.Format("{0}  {1}  {2}", key.Problem, key.RegKeyPath, key.ValueName)
                    : string.Format("{0}  {1}", key.SectionName, key.Problem);
                TreeNode treeNode = treeNodes.Add(text);
                treeNode.Tag = key;
                // Only Checked maps to a tick, so an Indeterminate section shows unticked.
                treeNode.Checked = key.Checked == CheckState.Checked;
                AddTreeNodes(treeNode.Nodes, key.Nodes);
            }
        }

        /// <summary>
        /// A checked or unchecked leaf moves the selected count of each of its areas, which the fix
        /// divides by; a section passes its check on to its children.
        /// </summary>
        private void ProblemTree_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (_isFillingTree)
            {
                return;
            }
            BadRegistryKey key = (BadRegistryKey)e.Node.Tag;
            if (!key.IsLeaf)
            {
                // Each child's change raises AfterCheck again, so the counts move once per leaf,
                // however deep.
                foreach (TreeNode child in e.Node.Nodes)
                {
                    child.Checked = e.Node.Checked;
                }
                return;
            }
            CheckState checkState = e.Node.Checked ? CheckState.Checked : CheckState.Unchecked;
            // When nothing changed, no count moves, so a leaf is never counted twice for the same
            // state.
            if (key.Checked == checkState)
            {
                return;
            }
            key.Checked = checkState;
            int step = e.Node.Checked ? 1 : -1;
            OneClickScanState state = DataContext.OneClickScanState;
            // A leaf in several areas moves the count of each of them.
            foreach (OneClickScanOverallAreaEnum area in key.OneClickScanOverallAreas)
            {
                switch (area)
                {
                    case OneClickScanOverallAreaEnum.PrivacyFiles:
                        state.PrivacyFilesItemsSelectedCount += step;
                        break;
                    case OneClickScanOverallAreaEnum.MalwareProcesses:
                        state.MalwareProcessesItemsSelectedCount += step;
                        break;
                    case OneClickScanOverallAreaEnum.StartupProcesses:
                        state.StartupProcessesItemsSelectedCount += step;
                        break;
                    case OneClickScanOverallAreaEnum.ActiveProcesses:
                        state.ActiveProcessesItemsSelectedCount += step;
                        break;
                    case OneClickScanOverallAreaEnum.RegistryProblems:
                        state.RegistryProblemsItemsSelectedCount += step;
                        break;
                }
            }
        }
    }
}

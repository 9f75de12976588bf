using System.Collections.Generic;
using System.Windows.Forms;
using Common_Tools.TreeViewAdv.Tree;
using Data.Privacy;
using Data.Startup;

namespace Data.Registry
{
    /// <summary>
    /// A node of the problem tree: a scanner's root, a section, or a leaf to fix in the areas it
    /// belongs to.
    /// </summary>
    public class BadRegistryKey : Node
    {
        public string Problem;
        public string baseRegKey;
        public string subRegKey;
        public string ValueName;
        public string SectionName;
        public CheckState Checked;
        public List<OneClickScanOverallAreaEnum> OneClickScanOverallAreas = new List<OneClickScanOverallAreaEnum>();
        public PrivacyScannerItem PrivacyScanner;
        public StartupProcess StartupProcess;

        public BadRegistryKey()
        {
        }

        public BadRegistryKey(string problem, string baseRegKey, string subRegKey, string valueName)
            : this(CheckState.Unchecked, problem, baseRegKey, subRegKey, valueName)
        {
        }

        public BadRegistryKey(CheckState checkState, string problem, string baseRegKey, string subRegKey, string valueName)
        {
            Checked = checkState;
            Problem = problem;
            this.baseRegKey = baseRegKey;
            this.subRegKey = subRegKey;
            ValueName = valueName;
        }

        public string RegKeyPath
        {
            get { return string.IsNullOrEmpty(subRegKey) ? baseRegKey : string.Format("{0}\\{1}", baseRegKey, subRegKey); }
        }

        /// <summary>
        /// A node with children is Checked when all of them are, Unchecked when all of them are,
        /// else Indeterminate.
        /// </summary>
        public void VerifyCheckState()
        {
            if (Nodes.Count == 0)
            {
                return;
            }
            bool allChecked = true;
            bool allUnchecked = true;
            foreach (BadRegistryKey node in Nodes)
            {
                allChecked &= node.Checked == CheckState.Checked;
                allUnchecked &= node.Checked == CheckState.Unchecked;
            }
            Checked = allChecked ? CheckState.Checked : allUnchecked ? CheckState.Unchecked : CheckState.Indeterminate;
        }
    }
}

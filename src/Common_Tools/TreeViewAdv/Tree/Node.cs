using System.Collections.Generic;

namespace Common_Tools.TreeViewAdv.Tree
{
    public class Node
    {
        /// <summary>
        /// Get-only and created with the node, so it is never null.
        /// </summary>
        public List<Node> Nodes { get; } = new List<Node>();

        public virtual bool IsLeaf
        {
            get { return Nodes.Count == 0; }
        }
    }
}

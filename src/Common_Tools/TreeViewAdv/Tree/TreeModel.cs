using System.Collections.Generic;

namespace Common_Tools.TreeViewAdv.Tree
{
    /// <summary>
    /// The problem tree a scan fills: its top-level nodes, one per scanner with findings.
    /// </summary>
    public class TreeModel
    {
        public List<Node> Nodes { get; } = new List<Node>();
    }
}

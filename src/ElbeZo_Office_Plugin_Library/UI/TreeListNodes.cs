/*
 * A TreeView that also offers a flat, numbered view of its rows. AllNodes walks the tree
 * depth-first in display order, and VisibleNodes keeps the nodes whose ancestors are all expanded,
 * rebuilt on every read. A row handle is an index into that list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ElbeZo_Office_Plugin_Library.UI.TreePanel.Views;

namespace ElbeZo_Office_Plugin_Library.UI
{
    // The tree panel's tree: its visible rows are numbered from 0, and a row's handle is its number.
    public class TreeListNodes : TreeView
    {
        public VisibleNodeList VisibleNodes => new VisibleNodeList(AllNodes().Where(Shown).ToList());

        public int FocusedRowHandle
        {
            // -1 when nothing is selected or the selected node is hidden under a collapsed parent.
            get => VisibleNodes.IndexOf((VPTreeListNode)SelectedNode?.Tag);
            set => SelectedNode = VisibleNodes.Rows[value];
        }

        public int GetRowHandle(int index)
        {
            return index;
        }

        private static bool Shown(TreeNode node)
        {
            return node.Parent == null || node.Parent.IsExpanded && Shown(node.Parent);
        }

        public IEnumerable<TreeNode> AllNodes()
        {
            // Roots and children are pushed in reverse so that the first one pops first and the
            // order matches the display.
            var stack = new Stack<TreeNode>(Nodes.Cast<TreeNode>().Reverse());
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                yield return node;
                foreach (TreeNode child in node.Nodes.Cast<TreeNode>().Reverse())
                {
                    stack.Push(child);
                }
            }
        }
    }
}

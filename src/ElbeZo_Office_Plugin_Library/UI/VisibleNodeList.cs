/*
 * The visible rows, paired by index: the list holds the VPTreeListNode tags in the same order as
 * Rows, so one index reaches both, and SetExpanded expands or collapses the row at that index.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ElbeZo_Office_Plugin_Library.UI.TreePanel.Views;

namespace ElbeZo_Office_Plugin_Library.UI
{
    // The tree's visible rows, in order.
    public class VisibleNodeList : List<VPTreeListNode>
    {
        public VisibleNodeList(List<TreeNode> rows) : base(rows.Select(n => (VPTreeListNode)n.Tag))
        {
            Rows = rows;
        }

        public List<TreeNode> Rows { get; }

        public void SetExpanded(int index, bool expanded)
        {
            if (expanded)
            {
                Rows[index].Expand();
            }
            else
            {
                Rows[index].Collapse();
            }
        }
    }
}

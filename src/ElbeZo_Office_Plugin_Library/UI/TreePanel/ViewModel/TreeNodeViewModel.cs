using System.Collections.Generic;
using System.Linq;
using ElbeZo_Office_Plugin_Library.Model;

namespace ElbeZo_Office_Plugin_Library.UI.TreePanel.ViewModel
{
    // A node of the tree panel over a node of the job's tree.
    public class TreeNodeViewModel
    {
        private List<TreeNodeViewModel> _children;

        public TreeNodeViewModel(TreeNode<VPObject> node, TreeNodeViewModel parent, TreePanelViewModel treePanelVM)
        {
            Node = node;
            Parent = parent;
            ContainingTreePanelVM = treePanelVM;
            _children = node.Children.Select(c => new TreeNodeViewModel(c, this, treePanelVM)).ToList();
        }

        public TreeNode<VPObject> Node { get; }
        public TreeNodeViewModel Parent { get; }
        public TreePanelViewModel ContainingTreePanelVM { get; }

        // Whether the node's field has a cell in the workbook.
        public bool NodeUsed { get; set; }

        public List<TreeNodeViewModel> Children
        {
            get => _children;
            set
            {
                _children = value;
                ContainingTreePanelVM.OnChanged();
            }
        }
    }
}

using System;
using ElbeZo_Office_Plugin_Library.Model;

namespace ElbeZo_Office_Plugin_Library.UI.TreePanel.ViewModel
{
    // The tree panel's nodes; Changed tells the panel to show them again.
    public class TreePanelViewModel : IDisposable
    {
        public TreePanelViewModel(TreeNode<VPObject> root)
        {
            RootNode = new TreeNodeViewModel(root, null, this);
        }

        public event Action Changed;

        public TreeNodeViewModel RootNode { get; }

        public void OnChanged()
        {
            Changed?.Invoke();
        }

        // The node whose object has this id, or the tab of a table row with this record id (rows added since the
        // workbook was opened have tabs of their own ids): anywhere below start when deep, else among its children.
        public TreeNodeViewModel FindNodeByNameID(TreeNodeViewModel start, string id, bool deep)
        {
            foreach (var child in start.Children)
            {
                if (child.Node.Value.ID == id || child.Node.Value is Tab && child.Node.Value.KeyID == id)
                {
                    return child;
                }
                var found = deep ? FindNodeByNameID(child, id, true) : null;
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public void RemoveNode(string id, bool deep)
        {
            var node = FindNodeByNameID(RootNode, id, deep);
            if (node != null)
            {
                node.Parent.Node.Children.Remove(node.Node);
                node.Parent.Children.Remove(node);
                OnChanged();
            }
        }

        public void Dispose()
        {
            Changed = null;
            RootNode.Children.Clear();
        }
    }
}

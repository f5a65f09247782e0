using System.Collections.ObjectModel;

namespace ElbeZo_Office_Plugin_Library.UI.TreePanel.Views
{
    // A row of the tree panel's list: a tab or a field, with the control id of the field's cell.
    public class VPTreeListNode
    {
        public string ID { get; set; }
        public string Caption { get; set; }
        public string ControlId { get; set; }

        // The field's key for FieldFactory.GetField; null for a tab.
        public string FieldKey { get; set; }
        public int NodeDepth { get; set; }
        public VPTreeListNode ParentNode { get; set; }
        public ObservableCollection<VPTreeListNode> Children { get; } = new ObservableCollection<VPTreeListNode>();
    }
}

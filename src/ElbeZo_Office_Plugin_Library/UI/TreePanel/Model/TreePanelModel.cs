/*
 * Turns the tree view model into a list of VPTreeListNode rows and raises Changed when the rows or
 * the current control change; the panel control redraws on that event. Load rebuilds the whole
 * list from the root's children, so the root itself is never a row, and each row keeps its parent
 * and a depth that starts at 1.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ElbeZo_Office_Plugin_Library.Model;
using ElbeZo_Office_Plugin_Library.UI.EditPanel.Model;
using ElbeZo_Office_Plugin_Library.UI.EditPanel.ViewModel;
using ElbeZo_Office_Plugin_Library.UI.TreePanel.ViewModel;
using ElbeZo_Office_Plugin_Library.UI.TreePanel.Views;

namespace ElbeZo_Office_Plugin_Library.UI.TreePanel.Model
{
    // What the tree panel shows: the rows of the tree, the current control and the editor.
    public class TreePanelModel
    {
        private string _curControlId = "-1";

        public event Action Changed;

        public TreePanelControl View { get; set; }
        public EditorModel Editor { get; set; }
        public EditPanelVM EditorPanel { get; set; }
        public List<VPTreeListNode> Source { get; private set; } = new List<VPTreeListNode>();
        public VPTreeListNode Selection { get; set; }

        // "-1" when no control is current.
        public string CurControlId
        {
            get => _curControlId;
            set
            {
                _curControlId = value;
                OnChanged();
            }
        }

        public void OnChanged()
        {
            Changed?.Invoke();
        }

        public void Load(TreePanelViewModel treePanelVM)
        {
            // The new list is what tells the control to rebuild, because it compares lists by
            // reference.
            Source = treePanelVM.RootNode.Children.Select(n => ToListNode(n, null, 1)).ToList();
            OnChanged();
        }

        public int GetNodeIndex(ObservableCollection<VPTreeListNode> nodes, string controlId)
        {
            // -1 when no node in this collection has the id; only this level is searched, not the
            // children.
            return nodes.ToList().FindIndex(n => n.ControlId == controlId);
        }

        private static VPTreeListNode ToListNode(TreeNodeViewModel node, VPTreeListNode parent, int depth)
        {
            var field = node.Node.Value as FieldBase;
            // ControlId falls back from the field's control to its full control id to the object's
            // own id, so a field with neither gets ControlId equal to ID, which the panel reads as
            // an empty field. FieldKey is the table followed by the field id, and it is null for a
            // tab.
            var listNode = new VPTreeListNode
            {
                ID = node.Node.Value.ID,
                Caption = field != null ? field.FieldName : (node.Node.Value as Tab)?.DisplayName,
                ControlId = field?.Control?.ControlId ?? field?.FullControlId ?? node.Node.Value.ID,
                FieldKey = field == null ? null : field.Table + field.ID,
                NodeDepth = depth,
                ParentNode = parent
            };
            foreach (var child in node.Children)
            {
                listNode.Children.Add(ToListNode(child, listNode, depth + 1));
            }
            return listNode;
        }
    }
}

/*
 * Builds the task pane and turns user actions into EventAggregator messages instead of handling
 * them itself. The control's own TreePanelModel drives the display: every Changed calls Render,
 * which rebuilds the tree only when the row list is a new object, then reselects the current
 * control and refreshes the field label, value and message.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ElbeZo_Office_Plugin_Library.Common;
using ElbeZo_Office_Plugin_Library.UI.TreePanel.Model;
using ElbeZo_Office_Plugin_Library.UI.TreePanel.Views;

namespace ElbeZo_Office_Plugin_Library.UI
{
    // The task pane: the job's tree, the editor of the current field, and a message line.
    public class TreePanelControl : UserControl
    {
        public readonly TreeListNodes treeListNodes = new TreeListNodes { Name = "tree", Dock = DockStyle.Fill, HideSelection = false };
        private readonly Label lblField = new Label { Name = "field", Dock = DockStyle.Top };
        private readonly TextBox txtValue = new TextBox { Name = "value", Dock = DockStyle.Top };
        private readonly Label lblMessage = new Label { Name = "message", Dock = DockStyle.Bottom };
        private readonly Button btnWidth = new Button { Name = "width", Dock = DockStyle.Bottom, Text = "Wider" };
        private List<VPTreeListNode> _shown;

        public TreePanelControl()
        {
            Model = new TreePanelModel { View = this };
            Model.Changed += Render;
            // WinForms docks from the last control to the first, so the message sits at the bottom
            // with the button above it, the label sits at the top above the text box, and the tree
            // fills the rest.
            Controls.AddRange(new Control[] { treeListNodes, txtValue, lblField, btnWidth, lblMessage });
            AllowDrop = true;
            txtValue.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Enter)
                {
                    // Only Enter publishes the typed text.
                    EventAggregator.ev.GetEvent<ValueChangedMessage>().Publish(txtValue.Text);
                }
            };
            treeListNodes.AfterSelect += (s, e) =>
            {
                var node = (VPTreeListNode)e.Node.Tag;
                Model.Selection = node;
                // Tabs have no FieldKey, and TreeViewAction.Unknown marks a selection set from
                // code, such as the one Render makes, so neither publishes a field message.
                if (node.FieldKey == null || e.Action == TreeViewAction.Unknown)
                {
                    return;
                }
                // ControlId falls back to ID when the field has no control or full control id,
                // which is the case treated here as an empty field.
                if (node.ControlId == node.ID)
                {
                    EventAggregator.ev.GetEvent<EmptyFieldSelectedMessage>().Publish(node.FieldKey);
                }
                else
                {
                    EventAggregator.ev.GetEvent<NonEmptyFieldSelectedMessage>().Publish(node.FieldKey);
                }
            };
            btnWidth.Click += (s, e) =>
            {
                btnWidth.Text = btnWidth.Text == "Wider" ? "Narrower" : "Wider";
                // The text has just flipped, so Wider publishes 300 and Narrower publishes 450.
                EventAggregator.ev.GetEvent<JobMessage<int>>().Publish(btnWidth.Text == "Wider" ? 300 : 450);
            };
            DragEnter += (s, e) => e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
            DragDrop += (s, e) =>
            {
                var files = ((string[])e.Data.GetData(DataFormats.FileDrop)).ToList();
                // One file and several files go out as different messages, and each message
                // carries the whole list.
                if (files.Count == 1)
                {
                    EventAggregator.ev.GetEvent<ImageDraggedMessage>().Publish(files);
                }
                else
                {
                    EventAggregator.ev.GetEvent<MultipleImageDraggedMessage>().Publish(files);
                }
            };
        }

        public TreePanelModel Model { get; }

        private void Render()
        {
            // Other Changed sources keep the existing nodes and their expansion, because only Load
            // assigns a new list.
            if (_shown != Model.Source)
            {
                _shown = Model.Source;
                treeListNodes.Nodes.Clear();
                treeListNodes.Nodes.AddRange(_shown.Select(ToTreeNode).ToArray());
            }
            // This raises AfterSelect with action Unknown, which the handler ignores; if no row
            // has the current control id, the selection is cleared.
            treeListNodes.SelectedNode = treeListNodes.AllNodes().FirstOrDefault(n => ((VPTreeListNode)n.Tag).ControlId == Model.CurControlId);
            lblField.Text = Model.Editor?.CurField?.FieldName ?? "";
            // EditorPanel must be set whenever the editor has a current field.
            txtValue.Text = Model.Editor?.CurField == null ? "" : Model.EditorPanel.Value;
            lblMessage.Text = Model.EditorPanel?.Message ?? "";
        }

        private static TreeNode ToTreeNode(VPTreeListNode node)
        {
            return new TreeNode(node.Caption, node.Children.Select(ToTreeNode).ToArray()) { Tag = node };
        }
    }
}

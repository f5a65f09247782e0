/*
 * Holds the editor state for one EditorModel. Setting Value or Message raises Changed, which
 * WorkbookHelper connects to the tree panel model's Changed so the pane redraws. BufferText and
 * SubObjects change without raising anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElbeZo_Office_Plugin_Library.Model;
using ElbeZo_Office_Plugin_Library.UI.EditPanel.Model;

namespace ElbeZo_Office_Plugin_Library.UI.EditPanel.ViewModel
{
    // The editor: the value shown, the text kept for pasting, the sub-objects of the field and a message.
    public class EditPanelVM
    {
        private string _value = "";
        private string _message = "";

        public EditPanelVM(EditorModel model)
        {
            Model = model;
        }

        public event Action Changed;

        public EditorModel Model { get; }
        public string BufferText { get; set; } = "";
        public List<VPObject> SubObjects { get; private set; } = new List<VPObject>();

        public string Value
        {
            get => _value;
            set
            {
                _value = value;
                Changed?.Invoke();
            }
        }

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                Changed?.Invoke();
            }
        }

        public void RecalcSubObjectsOfSo()
        {
            // Takes the current field's objects with duplicates removed by their own equality, or
            // an empty list when no field is current; it raises no Changed event.
            SubObjects = Model.CurField?.GetVPObjects().Distinct().ToList() ?? new List<VPObject>();
        }

        public void ShowMessageUploadServerError()
        {
            Message = "The picture could not be uploaded to the server.";
        }
    }
}

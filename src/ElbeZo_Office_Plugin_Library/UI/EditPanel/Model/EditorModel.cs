/*
 * Holds the field being edited and raises Changed on every assignment, even when the same field is
 * set again.
 */
using System;
using ElbeZo_Office_Plugin_Library.Model;

namespace ElbeZo_Office_Plugin_Library.UI.EditPanel.Model
{
    // The editor's current field.
    public class EditorModel
    {
        private FieldBase _curField;

        public event Action Changed;

        public FieldBase CurField
        {
            get => _curField;
            set
            {
                _curField = value;
                Changed?.Invoke();
            }
        }
    }
}

using System.Collections.Generic;
using ElbeZo_Office_Plugin_Library.Enum;

namespace ElbeZo_Office_Plugin_Library.Model
{
    // A field of the job: its definition, its value and its cell (Control) when the workbook has one.
    public class FieldBase : VPObject
    {
        private readonly List<VPObject> _vpObjects = new List<VPObject>();

        public string FieldName { get; set; }
        public string DataType { get; set; }
        public string Value { get; set; }
        public string Table { get; set; }
        public bool hasFormula { get; set; }
        public string InWordsFieldID { get; set; }
        public FieldControl Control { get; set; }

        public string KeyId => KeyID;

        public string FullControlId => ID;

        public FieldControlState ControlState => Control == null ? FieldControlState.UnAssigned : FieldControlState.Ok;

        public FieldBase AssociatedInWordsField =>
            string.IsNullOrEmpty(InWordsFieldID) ? null : FieldFactory.GetField(Table + InWordsFieldID + KeyID, JobID);

        // The objects this field was edited with, for the editor's sub-object list.
        public List<VPObject> GetVPObjects()
        {
            return _vpObjects;
        }

        public void RemoveControl(string controlId)
        {
            if (Control != null && Control.ControlId == controlId)
            {
                Control = null;
            }
        }
    }
}

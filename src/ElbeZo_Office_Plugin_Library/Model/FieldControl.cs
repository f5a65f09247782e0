namespace ElbeZo_Office_Plugin_Library.Model
{
    // A field's cell in the workbook: the control id of its name and its tag.
    public class FieldControl
    {
        public string ControlId { get; set; }
        public string Tag { get; set; }
    }
}

namespace ElbeZo_Office_Plugin_Library.Model
{
    // A defined name of a template's sheet that is not in dotted form, and its dotted tag.
    public class WorksheetMetadata
    {
        public string SheetName { get; set; }
        public string Name { get; set; }
        public string Tag { get; set; }
    }
}

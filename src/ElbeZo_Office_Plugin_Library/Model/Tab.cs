namespace ElbeZo_Office_Plugin_Library.Model
{
    // A node of the job's tree that groups fields.
    public class Tab : VPObject
    {
        public string DisplayName { get; set; }
        public int DisplayPosition { get; set; }
        public string ParentTabID { get; set; }
    }
}

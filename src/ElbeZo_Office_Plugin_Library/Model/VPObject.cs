namespace ElbeZo_Office_Plugin_Library.Model
{
    // An object of the job's tree: a tab or a field.
    public class VPObject
    {
        public string ID { get; set; }
        public string KeyID { get; set; }
        public string SubKeyID { get; set; }
        public string TabID { get; set; }
        public string JobID { get; set; }
    }
}

/*
 * Values CreateTab copies into a new Tab: name, position, id and parent.
 */
namespace ElbeZo_Office_Plugin_Library.Model
{
    public class TabOptions
    {
        public string DisplayName { get; set; }
        public int DisplayPosition { get; set; }
        public string ID { get; set; }
        public string ParentTabID { get; set; }
    }
}

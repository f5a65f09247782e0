/*
 * Holds one fixed text constant for the add-in.
 */
namespace ElbeZo_Office_Plugin_Properties
{
    public static class Resources
    {
        public static string CT_TEXT_INP => "TEXTINP";
    }
}

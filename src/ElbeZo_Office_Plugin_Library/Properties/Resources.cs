/*
 * Fixed message text that asks the user to click Refresh.
 */
namespace ElbeZo_Office_Plugin_Library.Properties
{
    public static class Resources
    {
        public static string TextSpecifiedJobIsNotAvailablePleaseClickRefresh => "The specified job is not available. Please click Refresh.";
    }
}

/*
 * Static holder for the current workbook's data, read by the library's helpers.
 */
using TalvaVex.Common;

namespace ElbeZo_Office_Plugin_Library.Common
{
    public static class SharedData
    {
        public static WorkbookData workbookData;
    }
}

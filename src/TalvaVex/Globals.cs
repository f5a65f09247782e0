/*
 * Holds the add-in's single instances: the running add-in, which is set at start-up, and the
 * ribbon collection.
 */
using TalvaVex.AddInForm;

namespace TalvaVex
{
    internal static class Globals
    {
        internal static ThisAddIn ThisAddIn { get; set; }
        internal static ThisRibbonCollection Ribbons { get; } = new ThisRibbonCollection();
        internal static ElbeZoExcelAddIn ElbeZoExcelAddIn { get; } = new ElbeZoExcelAddIn();
    }
}

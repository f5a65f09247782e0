/*
 * Holds the add-in's four ribbon tabs. Only the first is an AdvValTab, whose label RefreshAdvVal
 * can set from the selected job; the other three keep their fixed labels.
 */
using Microsoft.Office.Tools.Ribbon;

namespace TalvaVex.AddInForm
{
    // The add-in's second ribbon and its four tabs.
    public class ElbeZoExcelAddIn
    {
        public class Tabs
        {
            public readonly AdvValTab tab1 = new AdvValTab { Label = "Valuation" };
            public readonly RibbonTab tab2 = new RibbonTab { Label = "Report" };
            public readonly RibbonTab tab3 = new RibbonTab { Label = "Sub sheets" };
            public readonly RibbonTab tab4 = new RibbonTab { Label = "Tools" };
        }

        public readonly Tabs tabs = new Tabs();
    }
}

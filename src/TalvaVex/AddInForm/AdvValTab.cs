using Microsoft.Office.Tools.Ribbon;

namespace TalvaVex.AddInForm
{
    // The valuation tab, whose label names the job selected on the main ribbon.
    public class AdvValTab : RibbonTab
    {
        public void RefreshAdvVal()
        {
            Label = "Valuation: " + Globals.Ribbons.MainRibbon.cboJobs.SelectedItem?.Label;
        }
    }
}

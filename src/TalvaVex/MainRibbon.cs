/*
 * Declares the ribbon's controls as fields with their labels and starting states. Report and QA
 * start disabled, and the panels toggle starts checked. The toggle's clicks become a published
 * message that the add-in's panes react to.
 */
using ElbeZo_Office_Plugin_Library.Common;
using Microsoft.Office.Tools.Ribbon;

namespace TalvaVex
{
    // The add-in's ribbon: valuer, job, template and scenario, the report buttons and the panes' show/hide toggle.
    public class MainRibbon : RibbonBase
    {
        public readonly RibbonDropDown cboValuers = new RibbonDropDown { Label = "Valuer" };
        public readonly RibbonDropDown cboJobs = new RibbonDropDown { Label = "Job" };
        public readonly RibbonDropDown cboTemplate = new RibbonDropDown { Label = "Template" };
        public readonly RibbonDropDown cboScenarios = new RibbonDropDown { Label = "Scenario" };
        public readonly RibbonButton btnGenerateReport = new RibbonButton { Label = "Generate report", Enabled = false };
        public readonly RibbonToggleButton btnQA = new RibbonToggleButton { Label = "QA", Enabled = false };
        public readonly RibbonToggleButton btnShowHide = new RibbonToggleButton { Label = "Panels", Checked = true };
        public readonly RibbonShared shared;

        public MainRibbon()
        {
            // Field initialisers run before this body, so the drop-downs already exist when
            // RibbonShared is given this ribbon.
            shared = new RibbonShared(this);
            Tabs.Add(new RibbonTab { Name = "VPRibbon", Label = "TalvaVex" });
            // Publishes the toggle's Checked state, and SetShowOrHide in ThisAddIn applies it to
            // every pane of the active job.
            btnShowHide.Click += (s, e) => EventAggregator.ev.GetEvent<RibbonShowHideMessage>().Publish(btnShowHide.Checked);
        }
    }
}

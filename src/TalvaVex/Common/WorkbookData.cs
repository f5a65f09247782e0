using System.Collections.Generic;
using System.Data;
using ElbeZo_Office_Plugin_Library.UI;
using ElbeZo_Office_Plugin_Library.UI.EditPanel.Model;
using ElbeZo_Office_Plugin_Library.UI.EditPanel.ViewModel;
using ElbeZo_Office_Plugin_Library.UI.TreePanel.Model;
using ElbeZo_Office_Plugin_Library.UI.TreePanel.ViewModel;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools;
using XmlImportExport;

namespace TalvaVex.Common
{
    // What the add-in knows of one open job workbook (one job and template).
    public class WorkbookData
    {
        // A row of a sub-object table: its table, its record id and its row ranges.
        public class SubObject
        {
            public string TblName;
            public string id;
            public List<Range> ranges;
        }

        public string JobId { get; set; }
        public string TemplateId { get; set; }
        public bool IsSub { get; set; }
        public string Path { get; set; }
        public DataRow RowData { get; set; }
        public Workbook Template { get; set; }
        public bool SkipEvents { get; set; }

        // Tags (dotted form) to defined names, and back.
        public Dictionary<string, string> Tags2Names { get; set; }
        public Dictionary<string, string> names2Tags = new Dictionary<string, string>();

        // The last value seen of each bound tag.
        public Dictionary<string, string> NamedRangeValues = new Dictionary<string, string>();
        public List<RangeData> VPRangeData = new List<RangeData>();
        public Dictionary<string, RangeData> SelectedRanges = new Dictionary<string, RangeData>();

        // Sheet code name to the sub-object rows on that sheet.
        public Dictionary<string, Dictionary<Range, SubObject>> VPSoRanges = new Dictionary<string, Dictionary<Range, SubObject>>();

        // Sheet code name to the bound formula cells whose results are sent after each recalculation.
        public Dictionary<string, Dictionary<string, VPCell>> vpWriteBacks = new Dictionary<string, Dictionary<string, VPCell>>();

        public WorksheetTracker WorksheetTracker = new WorksheetTracker();

        public TreePanelModel TreePanelModel { get; set; }
        public TreePanelViewModel TreePanelViewModel { get; set; }
        public TreePanelControl TreePanelView { get; set; }
        public EditorModel EditorModel { get; set; }
        public EditPanelVM EditorPanelVM { get; set; }
        public TaskPane RightTaskPane => Globals.ThisAddIn.TaskPanes[JobId + "-" + TemplateId];

        // The job's fields, the template bank built from them and the record waiting to be sent.
        public DataSet FieldDataSet { get; set; }
        public JobBuilder JobBuilder { get; set; }
        public TemplateBank TemplateBank => JobBuilder.Job;
        public Dictionary<string, List<TemplateSheet>> DictTemplateSheets { get; set; }
        private DataTable _basket = new DataSet().Tables.Add();

        // Sent as its DataSet: a table set here without one is put into a new DataSet.
        public DataTable InstantUpdateBasket
        {
            get { return _basket; }
            set
            {
                _basket = value;
                if (value != null && value.DataSet == null)
                {
                    new DataSet().Tables.Add(value);
                }
            }
        }
    }
}

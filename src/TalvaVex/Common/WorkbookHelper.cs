/*
 * Builds the add-in's state for a job's workbook. CreateWorkbookData reads the job's fields and
 * the template's IsSub flag from the local database and sorts every defined name by its tag: AF.
 * names become bound cells and vpTable. names become sub-object rows. It then builds the tab tree
 * with its fields, fills the template bank, wires the editor and panel models so that changes
 * reload or redraw the pane, and records each sheet in the tracker.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ElbeZo_Office_Plugin_Library.Common;
using ElbeZo_Office_Plugin_Library.Model;
using ElbeZo_Office_Plugin_Library.UI.EditPanel.Model;
using ElbeZo_Office_Plugin_Library.UI.EditPanel.ViewModel;
using ElbeZo_Office_Plugin_Library.UI.TreePanel.Model;
using ElbeZo_Office_Plugin_Library.UI.TreePanel.ViewModel;
using Microsoft.Office.Interop.Excel;
using XmlImportExport;

namespace TalvaVex.Common
{
    public static class WorkbookHelper
    {
        // The current scenario starts at the first cell of the workbook's first sheet.
        public static void SetPositionToStartOfCurScenario(Workbook workbook)
        {
            ((Worksheet)workbook.Worksheets[1]).get_Range("A1").Select();
        }

        // The workbook data of the active workbook: its bound names, sub-object rows and the job's tree.
        public static WorkbookData CreateWorkbookData(string jobId, string templateId, TreePanelModel treePanelModel, List<WorksheetMetadata> metadata)
        {
            // The job's workbook must be active when this is called.
            Workbook workbook = Globals.ThisAddIn.Application.ActiveWorkbook;
            DataSet fields = SqlCeHelper._ExecDataSet("select * from EFields where JobID = @p0", jobId);
            // IsSub is true when any row for the template has IsSub text "1", and false when there
            // is no row.
            var data = new WorkbookData
            {
                JobId = jobId,
                TemplateId = templateId,
                IsSub = SqlCeHelper._ExecDataSet("select IsSub from ReportTemplates where ReportTemplateID = @p0", templateId)
                    .Tables[0].Rows.Cast<DataRow>().Any(r => r["IsSub"].ToString() == "1"),
                Path = workbook.FullName,
                Template = workbook,
                Tags2Names = new Dictionary<string, string>(),
                FieldDataSet = fields,
                JobBuilder = new JobBuilder(),
                DictTemplateSheets = new Dictionary<string, List<TemplateSheet>>(),
                TreePanelModel = treePanelModel,
                TreePanelView = treePanelModel.View,
                EditorModel = new EditorModel()
            };
            data.EditorPanelVM = new EditPanelVM(data.EditorModel);
            foreach (WorksheetMetadata m in metadata)
            {
                // A later metadata row with the same name overwrites an earlier one.
                data.names2Tags[m.Name] = m.Tag;
            }

            foreach (Name name in workbook.Names)
            {
                try
                {
                    // A name with no metadata is taken to be in dotted form already, so the name
                    // is its own tag.
                    string tag = data.names2Tags.TryGetValue(name.Name, out string mapped) ? mapped : name.Name;
                    string[] parts = tag.Split('.');
                    Range range = name.RefersToRange;
                    // Part 1 is the control id, and parts 2 and 4 joined form the field key, so
                    // AF.c7.Tbl.x.12 gives control c7 and key Tbl12. A tag with fewer than five
                    // parts throws after its range has been recorded, and the catch below logs it.
                    if (tag.StartsWith("AF."))
                    {
                        data.names2Tags[name.Name] = tag;
                        data.Tags2Names[tag] = name.Name;
                        data.NamedRangeValues[tag] = range.Text;
                        // Right and Bottom are one past the last cell, so a block two columns wide
                        // and three rows tall at C5 gives Left 3, Right 5, Top 5 and Bottom 8.
                        data.VPRangeData.Add(new RangeData
                        {
                            WorksheetIndex = range.Worksheet.Index,
                            Left = range.Column,
                            Right = range.Column + range.Columns.Count,
                            Top = range.Row,
                            Bottom = range.Row + range.Rows.Count,
                            Name = tag
                        });
                        FieldBase field = FieldFactory.GetField(parts[2] + parts[4], jobId);
                        // Only a name whose field exists gets a control and a sheet entry.
                        if (field != null)
                        {
                            field.Control = new FieldControl { ControlId = parts[1], Tag = tag };
                            if (!data.DictTemplateSheets.TryGetValue(range.Worksheet.Name, out List<TemplateSheet> sheets))
                            {
                                data.DictTemplateSheets[range.Worksheet.Name] = sheets = new List<TemplateSheet>();
                            }
                            if (!sheets.Any(s => s.TabSheet == field.TabID))
                            {
                                sheets.Add(new TemplateSheet { TabSheet = field.TabID, XGroup = 1 });
                            }
                        }
                    }
                    else if (tag.StartsWith("vpTable."))
                    {
                        string codeName = ThisAddIn.GetSheetCodeName(range.Worksheet);
                        if (!data.VPSoRanges.ContainsKey(codeName))
                        {
                            data.VPSoRanges[codeName] = new Dictionary<Range, WorkbookData.SubObject>();
                        }
                        // Part 2 is the table and part 3 is the record id.
                        data.VPSoRanges[codeName][range] = new WorkbookData.SubObject { TblName = parts[2], id = parts[3], ranges = new List<Range> { range } };
                    }
                }
                catch (System.Exception ex)
                {
                    // A name that fails, such as one whose RefersToRange throws because it names
                    // no range, is logged and skipped so that the other names are still read.
                    ExceptionPublisher.LogEx(ex);
                }
            }

            // The job's tree: tabs under their parent tab ("0" is the root), fields under their tab.
            DataTable tabs = SqlCeHelper._ExecDataSet("select * from Tabs where JobID = @p0 order by DisplayPosition", jobId).Tables[0];
            // A root tab with id "0" takes the tabs whose ParentTabID is "0".
            var nodes = new Dictionary<string, TreeNode<VPObject>> { ["0"] = TreeBuilder.ConvertToTreeNodes(new Tab { ID = "0", JobID = jobId }) };
            // The first pass creates every tab node so that the second pass can attach children in
            // any row order; DisplayPosition must come back as a boxed long.
            foreach (DataRow row in tabs.Rows)
            {
                nodes[row["ID"].ToString()] = TreeBuilder.ConvertToTreeNodes(new Tab
                {
                    ID = row["ID"].ToString(),
                    DisplayName = row["DisplayName"].ToString(),
                    DisplayPosition = (int)(long)row["DisplayPosition"],
                    ParentTabID = row["ParentTabID"].ToString(),
                    JobID = jobId
                });
            }
            foreach (DataRow row in tabs.Rows)
            {
                // Rows arrive ordered by DisplayPosition, so siblings keep that order; a parent id
                // with no node throws.
                nodes[row["ParentTabID"].ToString()].Children.Add(nodes[row["ID"].ToString()]);
            }
            foreach (DataRow row in fields.Tables[0].Rows)
            {
                FieldBase field = FieldFactory.GetField(row["TableName"].ToString() + row["FieldID"] + row["KeyID"], jobId);
                // A field whose tab is not known stays out of the tree but still goes into the
                // template bank.
                if (nodes.TryGetValue(field.TabID, out TreeNode<VPObject> tab))
                {
                    tab.Children.Add(TreeBuilder.ConvertToTreeNodes(field));
                }
                if (!data.TemplateBank.TabBanks.TryGetValue(field.TabID, out XTabBank bank))
                {
                    data.TemplateBank.TabBanks[field.TabID] = bank = new XTabBank();
                }
                bank.Tables.Add(new XTable { ID = field.ID, FieldName = field.FieldName, Value = { field.Value } });
            }

            data.TreePanelViewModel = new TreePanelViewModel(nodes["0"]);
            // Any structural change reloads the whole row list, which makes the control rebuild
            // its tree.
            data.TreePanelViewModel.Changed += () => treePanelModel.Load(data.TreePanelViewModel);
            treePanelModel.Editor = data.EditorModel;
            treePanelModel.EditorPanel = data.EditorPanelVM;
            // Editor and panel changes only redraw and do not reload the rows.
            data.EditorModel.Changed += treePanelModel.OnChanged;
            data.EditorPanelVM.Changed += treePanelModel.OnChanged;
            // The rows are loaded once here, because the subscription above fires only on later
            // changes.
            treePanelModel.Load(data.TreePanelViewModel);

            foreach (Worksheet sheet in workbook.Worksheets)
            {
                data.WorksheetTracker.Update(sheet);
            }
            return data;
        }
    }
}

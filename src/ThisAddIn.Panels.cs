using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools;

using ElbeZo_Plugin;
using ElbeZo_Office_Plugin_Library.Model;
using ElbeZo_Office_Plugin_Library.NoUI;
using ElbeZo_Office_Plugin_Library.UI;
using TalvaVex.Common;
using System.Security.Policy;
using ElbeZo_Office_Plugin_Library.Common;
using Prism.Events;
using System.Runtime.ConstrainedExecution;
using Microsoft.AspNet.SignalR.Client.Transports;
using System.Windows.Media.Animation;
using ElbeZo_Office_Plugin_Library.Enum;
using Microsoft.CSharp.RuntimeBinder;

namespace TalvaVex
{
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.AddInBase, IOfficePlugin
    {
        #region Selection changes
        /// <summary>
        /// Finds the report field linked to the selected cell or merged block and loads it into the
        /// editor.
        /// </summary>
        private async void AdjustEditedValue(object sh, Microsoft.Office.Interop.Excel.Range targetRange)
        {

            if (DocumentHelper.GetSkipAllElbeZoEvents(Application.ActiveWorkbook))
            {
                return;
            }


            Microsoft.Office.Interop.Excel.Workbook workbook = Application.ActiveWorkbook;
            string jobid = DocumentHelper.ReadDocumentProperty(workbook, "JobID");
            string templateid = DocumentHelper.ReadDocumentProperty(workbook, "ReportTemplateID");

            // Only proceed if both Job ID and Template ID exist — skips plain Excel files
            if (jobid == null || templateid == null)
            {
                return;
            }

            //using debounce to avoid unwanted trigger for multiple events at the same time due to the problem of excel and the heavy data processing of our addin.
            this.selectionChange = this.selectionChange + 1;
            // Each call takes a ticket; only the call whose ticket is still current after the 200
            // ms wait goes on, so a burst of selection events yields one update.
            var thisChange = this.selectionChange;
            await Task.Delay(200);
            if (thisChange != this.selectionChange)
            {
                return;
            }
            WorkbookData workData;
            try
            {
                // The indexer throws when this job and template have no data yet, for example
                // before the panel has been built; the selection is then ignored.
                workData = _workbookData[jobid + "-" + templateid];
            }
            catch
            {
                return;
            }

            if (targetRange.Cells.Count == 1)
            {
                try
                {
                    // Reset before parsing so that any failure below leaves the tree with no
                    // current control instead of the previous one.
                    workData.TreePanelModel.CurControlId = "-1";
                    // A single cell carries its report tag as a defined name; a cell with no name
                    // throws here and lands in the catch, which clears the current field.
                    string tag = targetRange.Name.NameLocal;
                    string newTag;
                    // names2Tags maps a defined name to its full tag when the name itself is not
                    // in dotted form; names absent from the map are used as they are.
                    if (workData.names2Tags.TryGetValue(tag, out newTag))
                    {
                        tag = newTag;
                    }
                    // Tag parts are split on dots; index 1 is the control id and parts 2 and 4
                    // together form the field key, so a tag with fewer than five parts throws and
                    // clears the selection.
                    string[] curControlInfo = tag.Split('.');

                    workData.TreePanelModel.CurControlId = curControlInfo[1];
                    workData.EditorModel.CurField = FieldFactory.GetField(curControlInfo[2] + curControlInfo[4], workData.JobId);
                    UpdateFieldValue(false, jobid);
                }
                catch
                {
                    workData.TreePanelModel.CurControlId = "-1";
                    workData.EditorModel.CurField = null;
                }

            }
            //merged cells
            else if (targetRange.Cells.MergeCells.GetType().Name != "DBNull" && targetRange.Cells.MergeCells)
            {
                workData.TreePanelModel.CurControlId = "-1";
                try
                {
                    // The name of a merged block sits on its first cell.
                    string tag = targetRange.Cells[1].Name.NameLocal;
                    string newTag;
                    if (workData.names2Tags.TryGetValue(tag, out newTag))
                    {
                        tag = newTag;
                    }
                    string[] curControlInfo = tag.Split('.');

                    workData.TreePanelModel.CurControlId = curControlInfo[1];
                    workData.EditorModel.CurField = FieldFactory.GetField(curControlInfo[2] + curControlInfo[4], workData.JobId);

                    UpdateFieldValue(false, jobid);
                }
                catch
                {
                    workData.TreePanelModel.CurControlId = "-1";
                    workData.EditorModel.CurField = null;
                }
            }
            //unsupported case, like only a partial selection of the merged cells
            else
            {
                workData.TreePanelModel.CurControlId = "-1";
                workData.EditorModel.CurField = null;
            }


        }
        #endregion

        #region Show custom panel
        /// <summary>
        /// Builds the tree panel and workbook data for this job and template the first time they
        /// are seen, then shows the panel and replays the selection.
        /// </summary>
        private async void ShowCustomPanels(Microsoft.Office.Interop.Excel.Workbook workbook, bool getJobs)
        {
            if (DocumentHelper.GetSkipAllElbeZoEvents(Application.ActiveWorkbook))
            {
                return;
            }

            // Events stay muted while panels and data are built, so selection handlers do not run
            // against half-built data.
            DocumentHelper.SetSkipAllElbeZoEvents(Application.ActiveWorkbook, true);
            



            string jobid = DocumentHelper.ReadDocumentProperty(workbook, "JobID");
            string templateid = DocumentHelper.ReadDocumentProperty(workbook, "ReportTemplateID");
            
            //another chance to see whether this is a elbezo sheet/document.
            if (jobid == null || templateid == null)
            {
                //This is NOT our excel file. Additional checks to make sure we do not open it unnecessarily
                await Task.Delay(100);//to avoid time loading issue as soon as we open an existing excel.
                // The property check is made a second time because the properties may not be
                // readable yet right after an existing workbook opens.
                windowSwitcher.SwitchToWindow(1, Application.Workbooks.Count + 1);


                jobid = DocumentHelper.ReadDocumentProperty(workbook, "JobID");
                templateid = DocumentHelper.ReadDocumentProperty(workbook, "ReportTemplateID");

                if (jobid == null || templateid == null)
                {
                    // Events remain muted on this path, since only workbooks with both properties
                    // are handled.
                    return;
                }
            }

            try
            {
                WorkbookData curWorkData;


                // Read before any new data is added, so curWorkData is null on the first visit for
                // this key and is read again below, once the data is built.
                _workbookData.TryGetValue(jobid + "-" + templateid, out curWorkData);


                if (BuildMainPanelAddIns[Int32.Parse(jobid)])
                {
                    BuildPanel.Visible = true;
                    AddScenarioPanel.Visible = true;
                }
                else
                {
                    BuildPanel.Visible = false;
                    AddScenarioPanel.Visible = false;
                }

                if (!TreePanels.TryGetValue(jobid + "-" + templateid, out TreePanelControl sameJobTempPanel))
                {
                    sameJobTempPanel = new TreePanelControl();

                    List<WorksheetMetadata> metadataList = UserData.GetExcelMetadata(templateid);

                    //Set back to the worksheet with current starting field
                    WorkbookHelper.SetPositionToStartOfCurScenario(workbook);


                    WorkbookData newData = WorkbookHelper.CreateWorkbookData(jobid, templateid, sameJobTempPanel.Model, metadataList);

                    WorkbookData subData;
                    if (newData.IsSub)
                    {
                        // A sub template is also stored under the template id "1" for the same
                        // job; the panel for "1" is only built when that key is absent, and its
                        // own data then takes the key.
                        if (!_workbookData.TryGetValue(newData.JobId + "-" + "1", out subData))
                        {
                            _workbookData.Add(newData.JobId + "-" + "1", newData);


                            if (!TreePanels.ContainsKey(jobid + "-" + "1"))
                            {
                                TreePanelControl mainPanel = new TreePanelControl();

                                List<WorksheetMetadata> mainMetadataList = UserData.GetExcelMetadata("1");
                                WorkbookData mainData = WorkbookHelper.CreateWorkbookData(jobid, "1", mainPanel.Model, mainMetadataList);

                                _workbookData[mainData.JobId + "-" + "1"] = mainData;
                                TreePanels.Add(jobid + "-" + "1", mainPanel);
                            }
                        }
                    }

                    // Dictionary.Add throws on a duplicate key; the outer catch then unmutes
                    // events.
                    _workbookData.Add(newData.JobId + "-" + newData.TemplateId, newData);


                    TaskPane curPanel = this.CustomTaskPanes.Add(sameJobTempPanel, "ElbeZo Tree Panel");
                    TaskPanes[jobid + "-" + templateid] = curPanel;
                    curPanel.Visible = true;

                    TreePanels.Add(jobid + "-" + templateid, sameJobTempPanel);

                }

                if (curWorkData == null && !_workbookData.TryGetValue(jobid + "-" + templateid, out curWorkData))
                {
                    curWorkData = new WorkbookData { IsSub = false, TemplateId = ThisAddIn.Current.UnitId, JobId = ThisAddIn.Current.UnitId, Path = null, RowData = null, Tags2Names = null };
                }


                //Allow all events first, if any error appears, stop it and make the process running again

                this.selectionChange = 0;

                // Events are unmuted before the selection is replayed, otherwise AdjustEditedValue
                // would return at once.
                DocumentHelper.SetSkipAllElbeZoEvents(this.Application.ActiveWorkbook, false);
                selectionChange = selectionChange + 1;
                var thisChange = selectionChange;
                // Same ticket debounce as in AdjustEditedValue, so a user selection during the
                // wait takes precedence.
                await Task.Delay(200);
                if (thisChange == this.selectionChange)
                {
                    App_SheetSelectionChange(this.Application.ActiveWorkbook.Sheets[this.Application.ActiveWorkbook.ActiveSheet.Name], this.Application.ActiveCell);
                }


                // Hide Excel tab ribbons for sub-spreadsheets (CO, WC, SCR) — tab 2 excel addin does not need them.
                try
                {
                    Globals.ElbeZoExcelAddIn.tabs.tab2.Visible = !curWorkData.IsSub;
                    Globals.ElbeZoExcelAddIn.tabs.tab3.Visible = false;
                    Globals.ElbeZoExcelAddIn.tabs.tab4.Visible = false;
                }
                catch { }

                // Refresh adv val label for new job
                try { Globals.ElbeZoExcelAddIn.tabs.tab1.RefreshAdvVal(); } catch { }
            }
            catch (Exception e)
            {
                DocumentHelper.SetSkipAllElbeZoEvents(Application.ActiveWorkbook, false);
                ExceptionPublisher.PublishEx(e);


            }
            finally
            {
                DocumentHelper.Refresh(this.Application.ActiveWorkbook);
                // The workbook is refreshed twice around a short wait; the second call runs after
                // the delay lets pending work settle.
                await Task.Delay(100);
                DocumentHelper.Refresh(this.Application.ActiveWorkbook);
            }




        }
        #endregion
    }
}

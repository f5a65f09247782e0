/*
 * Handles two Excel events for the add-in. A debounced selection-change handler finds which
 * tracked ranges lie inside the new selection and sets the current control and field from them. A
 * sheet-calculate handler queues recalculated worksheets and rechecks their tracked formula cells
 * for changed values. Both find per-workbook state in _workbookData under a key made from the
 * JobID and ReportTemplateID document properties, and both ignore workbooks that lack either
 * property.
 */
using Microsoft.Office.Tools;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using TalvaVex.Common;
using ElbeZo_Office_Plugin_Library.Common;
using ElbeZo_Office_Plugin_Library.Model;
using System.Data;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Transactions;
using Excel = Microsoft.Office.Interop.Excel;

namespace TalvaVex
{
    public partial class ThisAddIn
    {
        public async void CurrentExcelDoc_SheetSelectionChangeOld(object sh, Excel.Range targetRange)
        {
            if (DocumentHelper.GetSkipAllElbeZoEvents(Application.ActiveWorkbook))
                return;
            var workbook = Application.ActiveWorkbook;
            string jobID = DocumentHelper.ReadDocumentProperty(workbook, "JobID");
            string reportTemplateID = DocumentHelper.ReadDocumentProperty(workbook, "ReportTemplateID");
            if (jobID == null || reportTemplateID == null) return;
            // Each call raises the shared counter and keeps its own copy. After the 200 ms delay,
            // a newer selection will have raised the counter again, so this call stops and only
            // the last selection of a burst goes on (calls holding 5, 6 and 7: only 7 continues).
            selectionChange++;
            int selectionStatus = selectionChange;
            await Task.Delay(200);
            if (selectionStatus != selectionChange) return;
            if (SkipControlEvents) return;
            try
            {
                // Whole rows or whole columns are selected.
                int rowCount = Application.Selection.Rows.Count;
                int columnCount = Application.Selection.Columns.Count;
                // The selection is ignored when it spans every column or every row of the sheet.
                // Any error while reading the selection is swallowed and processing goes on.
                if ((rowCount > 0 && columnCount == Application.ActiveSheet.Columns.Count) || (columnCount > 0 && rowCount == Application.ActiveSheet.Rows.Count))
                    return;
            }
            catch
            { }
            if (!_workbookData.ContainsKey(jobID + "-" + reportTemplateID)) return;
            try
            {
                var wbData = _workbookData[jobID + "-" + reportTemplateID];
                // The dictionary is rebuilt on every selection so ranges from the previous
                // selection don't linger; Add throws on a duplicate Name, and the catch below
                // publishes that.
                wbData.SelectedRanges = new Dictionary<string, RangeData>();
                var tgRngIdx = targetRange.Worksheet.Index;
                var rngs = wbData.VPRangeData.Where(x => x.WorksheetIndex == tgRngIdx);
                int lf = targetRange.Column;
                int wd = targetRange.Columns.Count;
                int tp = targetRange.Row;
                int ht = targetRange.Rows.Count;
                foreach (var rng in rngs)
                {
                    // A range counts only if it lies inside the target bounds: a target at row 10
                    // with 3 rows gives tp + ht = 13, so the range's Bottom must be 13 or less.
                    if ((rng.Left >= lf) && (rng.Right <= lf + wd) && (rng.Top >= tp) && (rng.Bottom <= tp + ht))
                        wbData.SelectedRanges.Add(rng.Name, rng);
                }
                if (selectionStatus != selectionChange) return;
                Dispatcher.Invoke(() =>
                {
                    if (wbData.SelectedRanges.Keys.Count == 1)
                    {
                        // Range names are split on dots. Segment 1 is the control id and segments
                        // 2 and 4 form the field key, so a name with fewer than five segments
                        // throws into the catch below.
                        var spl = wbData.SelectedRanges.Keys.ToList()[0].Split('.');
                        wbData.TreePanelModel.CurControlId = spl[1];
                        wbData.EditorModel.CurField = FieldFactory.GetField(spl[2] + spl[4], wbData.JobId);
                        UpdateFieldValue(false, jobID);
                    }
                    else
                    {
                        // No range or several ranges selected: the control id becomes "-1" and the
                        // field is cleared.
                        wbData.TreePanelModel.CurControlId = "-1";
                        wbData.EditorModel.CurField = null;
                    }
                });
            }
            catch (Exception ex)
            {
                ExceptionPublisher.PublishEx(ex);
            }
        }
        public void CurrentExcelDoc_SheetCalculate(object sh)
        {
            Excel.Worksheet worksheet = (Excel.Worksheet)sh;
            Excel.Workbook wb = (Excel.Workbook)worksheet.Parent;
            // The worksheet is queued once per workbook and stays queued until its write-back
            // cells are processed.
            if (!WorksheetsToProcess.ContainsKey(wb)) WorksheetsToProcess.Add(wb, new List<Excel.Worksheet>());
            if (!WorksheetsToProcess[wb].Contains(worksheet)) WorksheetsToProcess[wb].Add(worksheet);
            // While more than one control update is counted, the sheet is only queued here and is
            // handled by a later calculate event.
            if (ControlsUpdatingCount > 1) return;
            int nUpdated = 0;
            foreach (var key in WorksheetsToProcess.Keys)
            {
                string jobID = DocumentHelper.ReadDocumentProperty(key, "JobID");
                WorkbookData wbData;
                string rtID;
                try
                {
                    rtID = DocumentHelper.ReadDocumentProperty(key, "ReportTemplateID");
                    if (rtID == null || jobID == null) continue;
                    // The indexer throws when no data exists for this key, and the catch moves on
                    // to the next workbook.
                    wbData = _workbookData[jobID + "-" + rtID];
                    if (wbData.SkipEvents) continue;
                }
                catch { continue; }//Not match WorkbookData.
                for (int i = 0; i < WorksheetsToProcess[key].Count; i++)
                {
                    var ws = WorksheetsToProcess[key][i];
                    try
                    {
                        // Looking the sheet up by name throws when it was deleted; such a sheet is
                        // skipped but stays in the queue.
                        _ = key.Worksheets[ws.Name];
                    }
                    catch { continue; }//A worksheet has been deleted.
                    string sCodeName = GetSheetCodeName(ws);
                    if (wbData.vpWriteBacks.ContainsKey(sCodeName))
                    {
                        // The keys are copied to an array because the loop writes back into the
                        // same dictionary, which would break a live enumeration of its Keys.
                        var keys = wbData.vpWriteBacks[sCodeName].Keys.ToArray();
                        for (int j = 0; j < keys.Length; j++)
                        {
                            var vpCell = wbData.vpWriteBacks[sCodeName][keys[j]];
                            try
                            {
                                if (vpCell.CellRef.HasFormula && !Application.WorksheetFunction.IsError(vpCell.CellRef))
                                {
                                    // A non-null result is the cell's new value; it is stored and
                                    // counted.
                                    var newValue = CheckCellNUpdate(wbData, vpCell.CellRef, vpCell.Value, jobID, key, true, vpCell.Name);
                                    if (newValue != null)
                                    {
                                        vpCell.Value = newValue;
                                        wbData.vpWriteBacks[sCodeName][keys[j]] = vpCell;
                                        nUpdated++;
                                    }
                                }
                            }
                            catch { }
                        }
                        WorksheetsToProcess[key].Remove(ws);
                        // After removal the next sheet shifts into slot i, so i is stepped back to
                        // avoid skipping it.
                        i--;
                    }
                }
                if (nUpdated > 0) BulkUpdate(jobID, rtID);
            }
            // The counter is reset so the next calculate event processes the queue again.
            ControlsUpdatingCount = 0;
        }
    }
}

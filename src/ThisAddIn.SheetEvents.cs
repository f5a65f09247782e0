/*
 * Handles Excel sheet and application events for the add-in. Each workbook is matched to its
 * WorkbookData entry in _workbookData by the key "JobID-ReportTemplateID", built from two document
 * properties of the active workbook. A right-click on a single row that overlaps a tracked VPSo
 * range shows a custom context menu. A sheet change first tries a per-cell path for "AF." names
 * tracked in NamedRangeValues, where formula cells are also registered in vpWriteBacks; anything
 * else falls back to ProcessNamedRanges, which rescans every tracked name, pushes conflicts and
 * drops names that no longer resolve. A selection change resolves the selected named cell to a
 * field and moves the tree panel focus on the dispatcher, while the per-workbook SkipEvents flag
 * lets other code make the next event pass unhandled.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;
using TalvaVex.Common;
using ElbeZo_Office_Plugin_Library.Common;
using ElbeZo_Office_Plugin_Library.Enum;
using ElbeZo_Office_Plugin_Library.Model;
using ElbeZo_Office_Plugin_Library.UI;
using ElbeZo_Office_Plugin_Library.UI.EditPanel.Model;
using ElbeZo_Office_Plugin_Library.UI.EditPanel.ViewModel;
using ElbeZo_Office_Plugin_Library.UI.TreePanel.Views;
using Clipboard = System.Windows.Clipboard;
using DialogResult = System.Windows.Forms.DialogResult;
using Excel = Microsoft.Office.Interop.Excel;
using MessageBox = System.Windows.Forms.MessageBox;
using Point = System.Drawing.Point;

namespace TalvaVex
{
    public sealed partial class ThisAddIn
    {
        /// <summary>
        /// Runs before Excel shows its cell context menu. The menu is reset before any check, so
        /// workbooks without an entry get the reset menu and nothing more. Only the top-left cell
        /// of a single-row target is tested against the VPSo ranges of the sheet.
        /// </summary>
        private void Application_SheetBeforeRightClick(object Sh, Excel.Range Target, ref bool Cancel)
        {

            ResetCellMenu();

            Excel.Worksheet excelSheet = (Excel.Worksheet)Sh;

            // Both properties are joined with "-" to form the _workbookData key, so JobID "12" and
            // ReportTemplateID "7" give "12-7". Every handler here builds the key the same way.
            string jobId = DocumentHelper.ReadDocumentProperty(Application.ActiveWorkbook,"JobID");
            string reportTemplateId = DocumentHelper.ReadDocumentProperty(Application.ActiveWorkbook, "ReportTemplateID");

            if (_workbookData.ContainsKey(jobId + "-" + reportTemplateId) == false)
            {
                return;
            }

            WorkbookData wbData = _workbookData[jobId + "-" + reportTemplateId];

            // VPSoRanges is keyed by the sheet's code name from GetSheetCodeName, not by the tab
            // name, so renaming a tab does not lose its ranges.
            var sheetCodeName = GetSheetCodeName(excelSheet);
            
            if (wbData.VPSoRanges.ContainsKey(sheetCodeName))
            {
                // This runs for any sheet that has VPSo ranges, before the row-count test, so
                // multi-row selections on such sheets are also affected.
                RemoveInsertDelete();

                // A selection such as A3:D3 has one row and is checked, while A3:A4 has two rows
                // and leaves the menu without VPSo entries.
                if (Target.Rows.Count == 1)
                {                    
                    Excel.Range target = Target.Cells[1, 1];

                    foreach (KeyValuePair<Excel.Range, WorkbookData.SubObject> vposo in wbData.VPSoRanges[sheetCodeName])
                    {
                        // An exception from a single range is swallowed so the remaining ranges
                        // are still tested.
                        try
                        {
                            // Intersect returns null when the two ranges do not overlap.
                            if (Application.Intersect(vposo.Key, target) != null)
                            {
                                SetUpVPOCtxMenu(vposo.Value.TblName, vposo.Value, wbData);

                                
                                // The first intersecting range in dictionary order wins, so
                                // overlapping VPSo ranges never add more than one menu.
                                return;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {

            try
            {
                // Shuts down the dispatcher of the thread that runs the shutdown handler.
                System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeShutdown();

                // Each unsubscribe removes a handler registered for the event aggregator;
                // ImageDragged is removed twice because it handles both the single and the
                // multiple image messages.
                EventAggregator.ev.GetEvent<ValueChangedMessage>().Unsubscribe(ValueChanged);
                EventAggregator.ev.GetEvent<ImageDraggedMessage>().Unsubscribe(ImageDragged);
                EventAggregator.ev.GetEvent<EmptyFieldSelectedMessage>().Unsubscribe(EmptyNodeSelected);
                EventAggregator.ev.GetEvent<NonEmptyFieldSelectedMessage>().Unsubscribe(NonEmptyNodeSelected);
                EventAggregator.ev.GetEvent<JobMessage<int>>().Unsubscribe(ResizeRightPanel);
                EventAggregator.ev.GetEvent<SignalRReconnectMessage>().Unsubscribe(SignalRClientReconnect);
                EventAggregator.ev.GetEvent<RibbonShowHideMessage>().Unsubscribe(SetShowOrHide);
                EventAggregator.ev.GetEvent<MultipleImageDraggedMessage>().Unsubscribe(ImageDragged);
                EventAggregator.ev.GetEvent<FileUploadErrorMessage>().Unsubscribe(FileUploadError);


                // The connection is closed only after the handlers are unsubscribed, so a
                // reconnect message cannot reach SignalRClientReconnect during the close.
                _client.ForceCloseConnection();

                // Two collect-and-wait passes, as is common with Office interop: objects released
                // by finalizers in the first pass can be reclaimed in the second.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch(Exception ex)
            {
                // Any failure during shutdown is published rather than thrown, so the remaining
                // Excel shutdown is not interrupted.
                ExceptionPublisher.PublishEx(ex, true);
            }
        }

        private void Application_WorkbookOpen(Excel.Workbook Wb)
        {
            DocumentOpen(Wb, false);
        }

        /// <summary>
        /// Closes and forgets the template of one workbook entry; the key has the same
        /// "JobID-ReportTemplateID" form and an unknown key does nothing.
        /// </summary>
        public void RemoveObject(string key)
        {
            if (_workbookData != null && _workbookData.ContainsKey(key))
            {
                try
                {
                    // Setting Saved to true before Close keeps Excel from prompting to save the
                    // template.
                    _workbookData[key].Template.Saved = true;
                    _workbookData[key].Template.Close();
                }
                finally
                {
                    // The finally block disposes the tree panel view model and removes the entry
                    // even when Close throws; the exception itself still propagates to the caller.
                    _workbookData[key].TreePanelViewModel?.Dispose();
                    _workbookData.Remove(key);
                }
            }
        }

        /// <summary>
        /// True from the reconnect message reconnects the client, and false disconnects it.
        /// </summary>
        private void SignalRClientReconnect(bool reconnect)
        {
            if (reconnect)
            {
                ClientReconnect();
            }
            else
            {
                ClientDisconnect();
            }
        }

        private void ResizeRightPanel(int width)
        {
            // The active workbook is expected to have an entry, because the indexer below has no
            // ContainsKey guard and raises KeyNotFoundException for an unknown key.
            string jobId = DocumentHelper.ReadDocumentProperty(Application.ActiveWorkbook, "JobID");
            string reportTemplateId = DocumentHelper.ReadDocumentProperty(Application.ActiveWorkbook, "ReportTemplateID");

            WorkbookData docData =_workbookData[jobId + "-" + reportTemplateId];            
            docData.RightTaskPane.Width = width;
        }

        /// <summary>
        /// The flag carried by the message is ignored. The upload error is shown only when the
        /// current document has an edit panel view model.
        /// </summary>
        private void FileUploadError(bool obj)
        {
            EditPanelVM vm = GetActualDocumentDataEditPanelVM();

            if (vm != null)
            {
                vm.ShowMessageUploadServerError();
            }
        }
        /// <summary>
        /// Entry point for Excel's sheet change event. The two properties are read before the
        /// guards, and the event is dropped for a null range, while the ribbon reports offline, or
        /// while SkipControlEvents is set.
        /// </summary>
        public void CurrentExcelDoc_SheetChange(object Sh, Excel.Range TargetRange)
        {

            string jobId = DocumentHelper.ReadDocumentProperty(Application.ActiveWorkbook, "JobID");
            string reportTemplateId = DocumentHelper.ReadDocumentProperty(Application.ActiveWorkbook, "ReportTemplateID");

            if (TargetRange == null)
            {
                return;
            }

            if (!Globals.Ribbons.MainRibbon.shared.Online)
            {
                return;
            }

            if (SkipControlEvents)
            {
                return;
            }

            CurrentExcelDoc_SheetChange(Sh, TargetRange, jobId, reportTemplateId);
        }

        public void CurrentExcelDoc_SheetChange(object Sh, Excel.Range TargetRange, string jobID, string reportTemplateID)
        {
            // Changed chunks and charts are pushed only when the alpha-features setting is on and
            // the client is connected. The single & evaluates both operands below, so IsConnected
            // is always read.
            bool doRealTime = Settings.IsEnableAlphaFeatures;

            if (_workbookData.ContainsKey(jobID + "-" + reportTemplateID) == false)
            {
                return;
            }

            WorkbookData wbData = _workbookData[jobID + "-" + reportTemplateID];

            // This per-workbook flag is not reset here; the selection handler below resets it.
            if (wbData.SkipEvents)
            {
                return;
            }

            Excel.Worksheet excelSheet = (Excel.Worksheet)Sh;
            Excel.Workbook wkb = Application.ActiveWorkbook;
            
            // When the tracker reports Rebind, the per-cell path is skipped and the full rescan
            // below handles the change.
            bool rebind = wbData.WorksheetTracker.Update(excelSheet) == WorksheetTracker.SheetTracker.SheetAction.Rebind;

            // A change that spans every row or every column of the sheet also goes to the full
            // rescan. For example, deleting column C gives a target whose row count equals the
            // sheet's row count.
            if (!rebind && TargetRange.Rows.Count != excelSheet.Rows.Count && TargetRange.Columns.Count != excelSheet.Columns.Count)
            {
                try
                {
                    if (TargetRange.Cells.Count == 1)
                    {
                        // Name.Name throws for a cell without a defined name. The empty catch
                        // below then sends the change on to the full rescan.
                        string nameIndex = TargetRange.Name.Name;

                        string mappedNameIndex;
                        // names2Tags maps an Excel defined name to the tag key used in
                        // NamedRangeValues; a name that is not mapped is used unchanged.
                        if (wbData.names2Tags.TryGetValue(nameIndex, out mappedNameIndex))
                        {
                            nameIndex = mappedNameIndex;
                        }

                        // A single cell whose name is not an "AF." name, or is not tracked in
                        // NamedRangeValues, does not return here and falls through to the full
                        // rescan.
                        if (nameIndex.StartsWith("AF.") && wbData.NamedRangeValues.ContainsKey(nameIndex))
                        {
                            // Cells whose comment starts with "VPRightBack." are skipped: they are
                            // formula cells already tracked in vpWriteBacks, so re-pushing them
                            // here would echo their own value.
                            if (TargetRange.Comment != null && TargetRange.Comment.Text().StartsWith("VPRightBack."))
                            {
                                return;
                            }
                            
                            // The stored value is the baseline that CheckCellNUpdate compares
                            // against; it returns the new text, or null to leave the stored value
                            // unchanged.
                            String valueOld = wbData.NamedRangeValues[nameIndex];

                            // For the single-cell target this is the same cell as TargetRange.
                            var targetFirstCell = TargetRange.Cells.Cells;

                            if (targetFirstCell.HasFormula)
                            {
                                string text = null;
                                // An error result (for example #DIV/0!) is never pushed, but the
                                // cell is still registered as a formula write-back with an empty
                                // value.
                                if (!Application.WorksheetFunction.IsError(targetFirstCell))
                                {
                                    text = CheckCellNUpdate(wbData, TargetRange, valueOld, jobID, wkb, false, nameIndex, true, true);

                                    if (text != null)
                                    {
                                        wbData.NamedRangeValues[nameIndex] = text;
                                    }
                                }

                                // vpWriteBacks is nested by sheet code name and then by tag name,
                                // and the inner dictionary is created on first use.
                                string sheetCodeName = GetSheetCodeName(targetFirstCell.Worksheet);

                                if (!wbData.vpWriteBacks.ContainsKey(sheetCodeName))
                                {
                                    wbData.vpWriteBacks[sheetCodeName] = new Dictionary<string, VPCell>();
                                }

                                VPCell vpc = new VPCell() {CellRef = targetFirstCell, Value = text ?? "", Name = nameIndex};

                                // An existing entry is kept, so its Value stays the one from the
                                // first registration; later recalculations update only
                                // NamedRangeValues.
                                if (!wbData.vpWriteBacks[sheetCodeName].Keys.Contains(nameIndex))
                                {
                                    wbData.vpWriteBacks[sheetCodeName].Add(nameIndex, vpc);
                                }
                            }
                            else
                            {
                                string text = CheckCellNUpdate(wbData, TargetRange, valueOld, jobID, wkb, false, nameIndex, true, true);

                                if (text != null)
                                {
                                    wbData.NamedRangeValues[nameIndex] = text;
                                }
                            }

                            if (_client.IsConnected & doRealTime)
                            {
                                HandleChangedChunksAndCharts(wbData);
                            }

                            // Returning here skips ProcessNamedRanges and
                            // AddWriteBackToFormulaCell, so a handled single-cell edit never
                            // triggers the full rescan.
                            return;
                        }
                    }
                    else
                    {
                        // Multi-cell path: each cell is visited row by row, and cells without a
                        // defined name are skipped through the catch.
                        foreach (Excel.Range row in TargetRange.Rows)
                        {
                            foreach (Excel.Range cell in row.Cells)
                            {
                                string valueName;

                                try
                                {
                                    valueName = cell.Name.Name;

                                    string mappedValueName;
                                    if (wbData.names2Tags.TryGetValue(valueName, out mappedValueName))
                                    {
                                        valueName = mappedValueName;
                                    }
                                }
                                catch
                                {
                                    continue;
                                }

                                if (valueName.StartsWith("AF.") && wbData.NamedRangeValues.ContainsKey(valueName))
                                {
                                    if (cell.Comment != null && cell.Comment.Text().StartsWith("VPRightBack."))
                                    {
                                        continue;
                                    }
                                    
                                    String valueOld = wbData.NamedRangeValues[valueName];
                                    // The tag is split on '.' and parts 2 and 4 are joined into
                                    // the field key, so parts [AF, x, T, y, F, z] give "TF". A tag
                                    // with fewer than five parts throws here, and the outer catch
                                    // sends the change to the full rescan.
                                    String[] instructions = valueName.Split('.');
                                    
                                    var field = FieldFactory.GetField(instructions[2] + instructions[4], jobID);

                                    if (cell.HasFormula)
                                    {
                                        string text = null;
                                        if (!Application.WorksheetFunction.IsError(cell))
                                        {
                                            // Unlike the single-cell path, false is passed as the
                                            // eighth argument for each cell of a multi-cell range.
                                            text = CheckCellNUpdate(wbData, cell, valueOld, jobID, wkb, false, valueName, false, true);

                                            if (text != null)
                                            {
                                                wbData.NamedRangeValues[valueName] = text;
                                            }
                                        }

                                        string sheetCodeName = GetSheetCodeName(cell.Worksheet);

                                        if (!wbData.vpWriteBacks.ContainsKey(sheetCodeName))
                                        {
                                            wbData.vpWriteBacks[sheetCodeName] = new Dictionary<string, VPCell>();
                                        }

                                        VPCell vpc = new VPCell() { CellRef = cell, Value = text ?? "", Name = valueName };
                                        
                                        if (!wbData.vpWriteBacks[sheetCodeName].Keys.Contains(valueName))
                                        {
                                            wbData.vpWriteBacks[sheetCodeName].Add(valueName, vpc);
                                        }
                                    }
                                    else
                                    {
                                        string text = CheckCellNUpdate(wbData, cell, valueOld, jobID, wkb, false, valueName, false, true);

                                        if (text != null)
                                        {
                                            wbData.NamedRangeValues[valueName] = text;
                                        }
                                    }
                                }
                            }
                        }

                        // BulkUpdate runs once, after every cell of the range has been checked,
                        // rather than once per cell.
                        BulkUpdate(jobID, reportTemplateID);

                        if (_client.IsConnected & doRealTime)
                        {
                            HandleChangedChunksAndCharts(wbData);
                        }

                        return;
                    }
                }
                catch
                {

                }
            }

            // Reached on rebind, on whole-row or whole-column changes, on unnamed or untracked
            // single cells, and after any exception in the paths above.
            ProcessNamedRanges(jobID, reportTemplateID, wkb, wbData);
            
            AddWriteBackToFormulaCell(TargetRange);

            if (_client.IsConnected & doRealTime)
            {
                HandleChangedChunksAndCharts(wbData);
            }
        }

        /// <summary>
        /// Rescans every tracked tag of the workbook. Conflicting document values are pushed, and
        /// tags whose defined name no longer resolves to a range are removed.
        /// </summary>
        private void ProcessNamedRanges(string jobID, string reportTemplateID, Excel.Workbook workbook, WorkbookData wbData)
        {
            // The keys are copied first because values are reassigned, and entries removed, while
            // the loop runs; enumerating Keys directly would fail on the first change.
            var namedRangeValueKeys = wbData.NamedRangeValues.Keys.ToArray();

            try
            {
                string cardNumberFormatMode = Essential.GetCardNumberFormatMode(jobID);
                List<string> deletable = new List<string>();

                Dictionary<string, Excel.Name> dict = null;

                // _namedRanges caches Excel.Name lookups per workbook. A failed lookup is cached
                // as null, so that tag stays treated as gone on every later scan.
                if (_namedRanges.ContainsKey(workbook))
                {
                    dict = _namedRanges[workbook];
                }
                else
                {
                    dict = new Dictionary<string, Excel.Name>();
                    _namedRanges.Add(workbook, dict);
                }

                Excel.Names names = workbook.Names;

                foreach (string name in namedRangeValueKeys)
                {
                    String[] instructions = name.Split('.');
                    FieldBase field = FieldFactory.GetField(instructions[2] + instructions[4], jobID);

                    // A name whose field cannot be resolved is passed over; the rest of the
                    // scan, BulkUpdate and the removal of deletable names still run.
                    if (field == null)
                        continue;

                    bool isElbeZoName = true;

                    Excel.Name definedName;
                    if (dict.ContainsKey(name))
                    {
                        definedName = dict[name];
                    }
                    else
                    {
                        try
                        {
                            // Tags2Names maps a tag back to its Excel name, and Names.Item throws
                            // when the name no longer exists.
                            definedName = names.Item(wbData.Tags2Names[name]);
                        }
                        catch
                        {
                            definedName = null;
                        }
                        dict.Add(name, definedName);
                    }
                    
                    if (definedName != null)
                    {
                        try
                        {
                            Excel.Range range = definedName.RefersToRange;
                            // The flag is cleared only after RefersToRange succeeds; if reading it
                            // throws, the tag stays marked and is removed after the loop.
                            isElbeZoName = false;
                            string oldValue = wbData.NamedRangeValues[name];
                            string docTextToCompareConflicts = PrepareDocTextForConflictCheck(range, field);

                            // Only tags present in SelectedRanges are compared for conflicts; the
                            // others are only checked for existence.
                            if (wbData.SelectedRanges.Keys.Contains(name))
                            {
                                if (ConflictFinder.IsConflict(docTextToCompareConflicts, oldValue, field, cardNumberFormatMode))
                                {
                                    // Formula fields are not written back through SetCellValue,
                                    // but their new value is still stored and validated.
                                    if (!field.hasFormula)
                                    {
                                        SetCellValue(jobID, field.Table, field.KeyId, field.FieldName, docTextToCompareConflicts);
                                    }                                    

                                    wbData.NamedRangeValues[name] = docTextToCompareConflicts;

                                    field.Value = docTextToCompareConflicts;

                                    // For date types the raw Value2 is passed on instead, which
                                    // for a date cell is Excel's serial number rather than the
                                    // formatted text; NamedRangeValues keeps the prepared text.
                                    if (field.DataType == "Date" || field.DataType == "DateTime" || field.DataType == "ExactDateTime")
                                    {
                                        docTextToCompareConflicts = (range.Value2?.ToString()) ?? "";
                                    }

                                    // Wait blocks the event thread until each task finishes, so
                                    // validation completes before the in-words processing starts.
                                    ValidateNUpdate(jobID, name, instructions, docTextToCompareConflicts, true, false, true).Wait();
                                    ProcessInWords(instructions[5], workbook, docTextToCompareConflicts, false, true).Wait();

                                    //Check for "in words" and inform
                                    FieldBase inWordsField = field.AssociatedInWordsField;
                                    if (inWordsField != null)
                                    {
                                        // The words are built from the field's new value.
                                        // Convert.ToInt32 throws for a non-numeric JobID, and the
                                        // catch below swallows that for this tag alone.
                                        inWordsField.Value = field.Value.ToWords(Convert.ToInt32(jobID));
                                        SetCellValue(inWordsField.JobID, inWordsField.Table, inWordsField.KeyId, inWordsField.FieldName, inWordsField.Value);
                                    }
                                }
                            }
                        }
                        catch
                        {

                        }
                    }

                    // Removing a tag also clears the tree selection to "-1" and the current editor
                    // field, so neither still points at the removed control.
                    if (isElbeZoName)
                    {
                        field.RemoveControl(instructions[1]);
                        wbData.TreePanelModel.CurControlId = "-1";
                        wbData.EditorModel.CurField = null;
                        deletable.Add(name);
                    }
                }

                // BulkUpdate runs before the removals, and the removals wait until after the loop
                // because the loop enumerates the key snapshot.
                BulkUpdate(jobID, reportTemplateID);

                foreach (string key in deletable)
                {
                    wbData.NamedRangeValues.Remove(key);
                }
            }
            catch(Exception ex)
            {
                ExceptionPublisher.PublishEx(ex, true);
            }
        }

        /// <summary>
        /// Selection handler declared async void, so exceptions after the await are not returned to
        /// Excel; it returns early for unknown workbooks, null ranges and offline mode.
        /// </summary>
        private async void CurrentExcelDoc_SheetSelectionChange(object sh, Excel.Range targetRange)
        {
            string jobId = DocumentHelper.ReadDocumentProperty(Application.ActiveWorkbook, "JobID");
            string reportTemplateId = DocumentHelper.ReadDocumentProperty(Application.ActiveWorkbook, "ReportTemplateID");

            if (_workbookData.ContainsKey(jobId + "-" + reportTemplateId) == false)
            {
                return;
            }

            if (targetRange == null)
            {
                return;
            }

            if (!Globals.Ribbons.MainRibbon.shared.Online)
            {
                return;
            }

            string name = null;

            try
            {
                // A selection without a defined name throws here and is ignored.
                name = targetRange.Name.Name;
            }
            catch
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                return;
            }

            if (!name.StartsWith("VP.") && !name.StartsWith("AF."))
            {
                return;
            }
            WorkbookData wbData = _workbookData[jobId + "-" + reportTemplateId];

            // When SkipEvents is set, this selection is ignored and the flag is cleared, so
            // exactly one selection change is skipped.
            if (wbData.SkipEvents == false)
            {
                // "AF." names must have a tag mapping, while "VP." names without one are used as
                // they are.
                if (name.StartsWith("AF.") && wbData.names2Tags.ContainsKey(name) == false)
                {
                    return;
                }

                string mappedValueName;
                if (wbData.names2Tags.TryGetValue(name, out mappedValueName))
                {
                    name = mappedValueName;
                }

                String[] instructions = name.Split('.');

                // Only tags with six or seven dot-separated parts are handled.
                if (instructions.Length != 6 && instructions.Length != 7)
                {
                    return;
                }

                string tableName = instructions[2];
                wbData.EditorModel.CurField = FieldFactory.GetField(tableName + instructions[4], jobId);

                if (wbData.EditorModel.CurField == null)
                {
                    return;
                }

                if (wbData.EditorModel.CurField.ControlState == FieldControlState.UnAssigned)
                {
                    // Selecting the same unassigned control again returns early, so the tree is
                    // not refocused.
                    if (wbData.TreePanelModel.CurControlId == wbData.EditorModel.CurField.FullControlId)
                    {
                        return;
                    }

                    wbData.TreePanelModel.CurControlId = wbData.EditorModel.CurField.FullControlId;
                }
                else
                {
                    // Assigned fields need a control; the tree id comes from the control, not from
                    // FullControlId.
                    if (wbData.EditorModel.CurField.Control == null)
                    {
                        return;
                    }

                    wbData.TreePanelModel.CurControlId = wbData.EditorModel.CurField.Control.ControlId;
                }

                // The current ids are already updated, but with a non-default cursor, for example
                // while Excel is busy, the tree is not synced.
                if (Application.Cursor != Excel.XlMousePointer.xlDefault)
                {
                    return;
                }

                wbData.EditorModel.CurField.GetVPObjects().Add(wbData.EditorModel.CurField);

                //Workaround for immediately update of VPSo's!
                Task.Run(() => {
                    // The delay and recalculation run on a thread-pool thread, about 200 ms after
                    // the selection.
                    Task.Delay(200).Wait();
                    wbData.EditorPanelVM.RecalcSubObjectsOfSo();

                });

                string txtBuffer = wbData.EditorPanelVM.BufferText;

                // The tree is not synced when the clipboard has no text, or when the buffer
                // matches the trimmed clipboard text. For a String field a trailing '~' is also
                // trimmed, so buffer "abc" matches clipboard "abc~" followed by a line break.
                if (!Clipboard.ContainsText() || (txtBuffer != string.Empty && ((txtBuffer == Clipboard.GetText().TrimEnd() && wbData.EditorModel.CurField.DataType != "String") || (txtBuffer == Clipboard.GetText().TrimEnd().TrimEnd('~') && wbData.EditorModel.CurField.DataType == "String"))))
                {
                    return;
                }

                wbData.EditorPanelVM.BufferText = "";

                // A selected depth-3 node is expanded itself, while for a depth-4 node its parent
                // is expanded.
                if (wbData.TreePanelModel.Selection != null && wbData.EditorModel.CurField.ControlState == FieldControlState.Ok)
                {
                    Dispatcher.Invoke(() =>
                    {
                        int index;
                        switch (wbData.TreePanelModel.Selection.NodeDepth)
                        {
                            case 3:
                                index = wbData.TreePanelView.treeListNodes.VisibleNodes.IndexOf(wbData.TreePanelModel.Selection);
                                wbData.TreePanelView.treeListNodes.VisibleNodes.SetExpanded(index, true);
                                break;
                            case 4:
                                index = wbData.TreePanelView.treeListNodes.VisibleNodes.IndexOf(wbData.TreePanelModel.Selection.ParentNode);
                                wbData.TreePanelView.treeListNodes.VisibleNodes.SetExpanded(index, true);
                                break;
                        }
                    });
                }

                // The id is captured before the await so that a later change of CurControlId does
                // not affect this lookup.
                string origControlId = wbData.TreePanelModel.CurControlId;
                if (origControlId != "-1")
                {
                    ObservableCollection<VPTreeListNode> nodes = null;
                    int selectedIndex = -1;
                    // The lookup runs inside Dispatcher.Invoke; nodes and selectedIndex are
                    // written there and read only after the await.
                    var task = Task.Run(() =>
                    {
                        Dispatcher.Invoke(() =>
                        {
                            nodes = wbData.TreePanelModel.Source[1].Children;
                            selectedIndex = wbData.TreePanelModel.GetNodeIndex(nodes, origControlId);
                        });
                    });
                    await task;

                    // GetNodeIndex gives -1 when the control is not among the children of
                    // Source[1], and the focus is then left unchanged.
                    if (selectedIndex != -1)
                    {
                        Dispatcher.Invoke(() =>
                        {
                            wbData.TreePanelView.treeListNodes.FocusedRowHandle = 
                            wbData.TreePanelView.treeListNodes.GetRowHandle(selectedIndex);
                        });
                    }
                }
            }
            else
            {
                wbData.SkipEvents = false;
            }
        }
    }
}

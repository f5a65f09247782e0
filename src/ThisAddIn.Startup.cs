/*
 * Wires Excel's workbook, sheet and selection events and the library's published messages to the
 * add-in's handlers. Per-workbook state is keyed by job id and template id, for example "12-3". An
 * edited bound cell is compared with its field's old value, stored in the local database marked
 * "A", and validated. Changed bound values go to the server with a rising sequence number. The
 * tree and editor panels drive the sheet the other way, by selecting or writing a bound cell. A
 * sub-object row's context menu adds a row, creating names, fields and a tab row that are sent at
 * once, or deletes it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ElbeZo_Office_Plugin_Library.Common;
using ElbeZo_Office_Plugin_Library.Model;
using ElbeZo_Office_Plugin_Library.RemoteSync;
using ElbeZo_Office_Plugin_Library.UI;
using ElbeZo_Office_Plugin_Library.UI.EditPanel.ViewModel;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools;
using TalvaVex.Common;
using XmlImportExport;

namespace TalvaVex
{
    public sealed partial class ThisAddIn
    {
        /// <summary>
        /// Keyed by JobID and ReportTemplateID joined with a hyphen; a workbook with no entry gets
        /// null from ActiveWorkbookData.
        /// </summary>
        private readonly Dictionary<string, WorkbookData> _workbookData = new Dictionary<string, WorkbookData>();
        private readonly Dictionary<string, TreePanelControl> TreePanels = new Dictionary<string, TreePanelControl>();
        /// <summary>
        /// Keys begin with the job id and a hyphen, which SetShowOrHide matches by prefix.
        /// </summary>
        internal readonly Dictionary<string, TaskPane> TaskPanes = new Dictionary<string, TaskPane>();
        private readonly JobPanelSettings BuildMainPanelAddIns = new JobPanelSettings();
        private readonly Dictionary<Workbook, List<Worksheet>> WorksheetsToProcess = new Dictionary<Workbook, List<Worksheet>>();
        private readonly Dictionary<Workbook, Dictionary<string, Name>> _namedRanges = new Dictionary<Workbook, Dictionary<string, Name>>();
        private readonly Dictionary<Worksheet, string> _lastAddressedRanges = new Dictionary<Worksheet, string>();
        private readonly Dictionary<Worksheet, int> _adjustmentNumber = new Dictionary<Worksheet, int>();
        /// <summary>
        /// The last values sent for each workbook, so HandleChangedChunksAndCharts sends only what
        /// differs from them.
        /// </summary>
        private readonly Dictionary<WorkbookData, Dictionary<string, string>> _sentValues = new Dictionary<WorkbookData, Dictionary<string, string>>();
        private TaskPane BuildPanel;
        private TaskPane AddScenarioPanel;
        private ElbeZo_Plugin.WindowSwitcher windowSwitcher;
        private System.Windows.Threading.Dispatcher Dispatcher;

        // Set while the add-in writes cells itself, so that its own writes are not handled as edits.
        private bool SkipControlEvents;

        public static ThisAddIn Current => Globals.ThisAddIn;

        /// <summary>
        /// The JobID last stored in settings, which DocumentOpen updates.
        /// </summary>
        public string UnitId => Settings.Default.JobID;

        /// <summary>
        /// The library's current workbook data, which DocumentOpen switches when the opened
        /// workbook has an entry.
        /// </summary>
        private WorkbookData workbookData => SharedData.workbookData;

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            // Captured on the thread that runs Startup.
            Dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            windowSwitcher = new ElbeZo_Plugin.WindowSwitcher(Application);
            BuildPanel = CustomTaskPanes.Add(new UserControl { Name = "BuildPanel" }, "Build Panel");
            AddScenarioPanel = CustomTaskPanes.Add(new UserControl { Name = "AddScenarioPanel" }, "Add Scenario");

            Application.WorkbookOpen += Application_WorkbookOpen;
            Application.SheetBeforeRightClick += Application_SheetBeforeRightClick;
            Application.SheetChange += CurrentExcelDoc_SheetChange;
            Application.SheetSelectionChange += App_SheetSelectionChange;
            Application.SheetCalculate += CurrentExcelDoc_SheetCalculate;

            // Both ImageDraggedMessage and MultipleImageDraggedMessage end in ImageDragged with a
            // list of file paths.
            EventAggregator.ev.GetEvent<ValueChangedMessage>().Subscribe(ValueChanged);
            EventAggregator.ev.GetEvent<ImageDraggedMessage>().Subscribe(ImageDragged);
            EventAggregator.ev.GetEvent<EmptyFieldSelectedMessage>().Subscribe(EmptyNodeSelected);
            EventAggregator.ev.GetEvent<NonEmptyFieldSelectedMessage>().Subscribe(NonEmptyNodeSelected);
            EventAggregator.ev.GetEvent<JobMessage<int>>().Subscribe(ResizeRightPanel);
            EventAggregator.ev.GetEvent<SignalRReconnectMessage>().Subscribe(SignalRClientReconnect);
            EventAggregator.ev.GetEvent<RibbonShowHideMessage>().Subscribe(SetShowOrHide);
            EventAggregator.ev.GetEvent<MultipleImageDraggedMessage>().Subscribe(ImageDragged);
            EventAggregator.ev.GetEvent<FileUploadErrorMessage>().Subscribe(FileUploadError);

            // The valuers are loaded into the ribbon before the client opens its connection;
            // ClientReconnect connects again later.
            Globals.Ribbons.MainRibbon.shared.LoadValuers();
            _client = new Common.ExcelClient();
            _client.Connect();
        }

        // A workbook carrying JobID and ReportTemplateID gets its panels first, then the ribbon is brought in line.
        private void DocumentOpen(Workbook workbook, bool getJobs)
        {
            // Panels are shown even for a workbook without the job properties, because the
            // properties are checked only afterwards.
            ShowCustomPanels(workbook, getJobs);
            string jobId = DocumentHelper.ReadDocumentProperty(workbook, "JobID");
            string templateId = DocumentHelper.ReadDocumentProperty(workbook, "ReportTemplateID");
            // If either property is missing, the settings, the shared data and the ribbon are all
            // left unchanged.
            if (jobId == null || templateId == null)
            {
                return;
            }
            Settings.Default.JobID = jobId;
            // With no entry for this job and template, SharedData keeps pointing at the previous
            // workbook's data.
            if (_workbookData.TryGetValue(jobId + "-" + templateId, out WorkbookData data))
            {
                SharedData.workbookData = data;
            }
            try
            {
                IsValidValuerNJob(jobId.ToInt(), templateId.ToInt(), DocumentHelper.ReadDocumentProperty(workbook, "ScenarioID").ToInt(),
                    DocumentHelper.ReadDocumentProperty(workbook, "ValuerID"), false, getJobs);
            }
            catch (Exception ex)
            {
                // Passing false here means the error is published and not thrown, so opening the
                // workbook still completes.
                ExceptionPublisher.PublishEx(ex, false);
            }
        }

        private void App_SheetSelectionChange(object sh, Range target)
        {
            // AdjustEditedValue runs outside the try, so its exceptions reach Excel's event, while
            // the selection handler's exceptions are only logged.
            AdjustEditedValue(sh, target);
            try
            {
                CurrentExcelDoc_SheetSelectionChange(sh, target);
            }
            catch (Exception ex)
            {
                ExceptionPublisher.LogEx(ex);
            }
        }

        private WorkbookData ActiveWorkbookData()
        {
            string jobId = DocumentHelper.ReadDocumentProperty(Application.ActiveWorkbook, "JobID");
            string templateId = DocumentHelper.ReadDocumentProperty(Application.ActiveWorkbook, "ReportTemplateID");
            // Returns null when nothing matches. A missing property joins as empty, so job 12
            // without a template looks up "12-".
            _workbookData.TryGetValue(jobId + "-" + templateId, out WorkbookData data);
            return data;
        }

        private void UpdateFieldValue(bool keepBuffer, string jobId)
        {
            // Unlike ActiveWorkbookData, the indexer throws KeyNotFoundException when the active
            // workbook's key has no entry.
            WorkbookData wbData = _workbookData[jobId + "-" + DocumentHelper.ReadDocumentProperty(Application.ActiveWorkbook, "ReportTemplateID")];
            wbData.EditorPanelVM.Value = wbData.EditorModel.CurField?.Value ?? "";
            // With keepBuffer false the editor's typed text is cleared, as EmptyNodeSelected does
            // for a newly chosen field.
            if (!keepBuffer)
            {
                wbData.EditorPanelVM.BufferText = "";
            }
        }

        // The cell's text as the field's data type shows it: dates as "dd MMM yyyy", the rest as the cell shows it.
        private string PrepareDocTextForConflictCheck(Range range, FieldBase field)
        {
            // Date fields get day, abbreviated month and year in the current culture whatever the
            // cell's format, and a date field holding no DateTime falls through to Text, which is
            // the displayed string, "####" included.
            if ((field.DataType == "Date" || field.DataType == "DateTime" || field.DataType == "ExactDateTime") && range.Value is DateTime date)
            {
                return date.ToString("dd MMM yyyy");
            }
            return range.Text;
        }

        private void SetCellValue(string jobId, string table, string keyId, string fieldName, string text)
        {
            // The 'A' marker is what DoSyncWindow selects when it pushes the job's changed fields
            // to the server.
            SqlCeHelper._ExecNonQuery("update EFields set Value = @p0, _Record_Action = 'A' where JobID = @p1 and TableName = @p2 and KeyID = @p3 and FieldName = @p4",
                text, jobId, table, keyId, fieldName);
        }

        // Hands a bound cell's new value on when it differs from the old one; gives the new text, or null.
        private string CheckCellNUpdate(WorkbookData wbData, Range range, string oldValue, string jobId, Workbook workbook, bool isOADate, string tag,
            bool instant = false, bool updateStatus = true)
        {
            // The tag needs at least five dot-separated parts. Zero-based parts 2 and 4 joined
            // form the field key, so "A.B.C.D.E" gives "CE". Fewer parts throw
            // IndexOutOfRangeException.
            string[] parts = tag.Split('.');
            FieldBase field = FieldFactory.GetField(parts[2] + parts[4], jobId);
            if (field == null)
            {
                return null;
            }
            string text = PrepareDocTextForConflictCheck(range, field);
            // A value that ConflictFinder does not flag counts as unchanged, so nothing is written
            // and null is returned.
            if (!ConflictFinder.IsConflict(text, oldValue, field, Essential.GetCardNumberFormatMode(jobId)))
            {
                return null;
            }
            // Formula fields are not written to EFields, but their Value still changes and they
            // are still validated.
            if (!field.hasFormula)
            {
                SetCellValue(jobId, field.Table, field.KeyId, field.FieldName, text);
            }
            field.Value = text;
            try
            {
                // Date cells pass Value2, the OLE Automation serial number, as a string instead of
                // the displayed text.
                ValidateNUpdate(jobId, tag, parts, isOADate ? Convert.ToString((object)range.Value2) : text, isOADate, instant, updateStatus);
            }
            catch (Exception ex)
            {
                // Validation errors are logged and not thrown, so the new text is still returned.
                ExceptionPublisher.LogEx(ex);
            }
            return text;
        }

        // Remembers the bound formula cells of the changed range, so that their results are sent after each recalculation.
        private void AddWriteBackToFormulaCell(Range range)
        {
            // Needs an entry for the active workbook, because a null here throws on the next line.
            WorkbookData wbData = ActiveWorkbookData();
            foreach (string tag in wbData.NamedRangeValues.Keys)
            {
                // Every tag in NamedRangeValues must also be in Tags2Names, or the indexer throws.
                Range cell = Application.ActiveWorkbook.Names.Item(wbData.Tags2Names[tag])?.RefersToRange;
                if (cell == null || !cell.HasFormula || Application.Intersect(cell, range) == null)
                {
                    continue;
                }
                string sheetCodeName = GetSheetCodeName(cell.Worksheet);
                if (!wbData.vpWriteBacks.ContainsKey(sheetCodeName))
                {
                    wbData.vpWriteBacks[sheetCodeName] = new Dictionary<string, VPCell>();
                }
                // A tag already recorded keeps its first VPCell, so repeated edits add nothing and
                // do not refresh its value.
                if (!wbData.vpWriteBacks[sheetCodeName].ContainsKey(tag))
                {
                    wbData.vpWriteBacks[sheetCodeName].Add(tag, new VPCell { CellRef = cell, Value = wbData.NamedRangeValues[tag], Name = tag });
                }
            }
        }

        private Task SendMessage(string id)
        {
            return _client.Send("FieldChanged", id);
        }

        // Sends the bound values that changed since the last send, numbered in sequence.
        private void HandleChangedChunksAndCharts(WorkbookData wbData)
        {
            if (!_sentValues.TryGetValue(wbData, out Dictionary<string, string> sent))
            {
                _sentValues[wbData] = sent = new Dictionary<string, string>();
            }
            // A value counts as changed when it was never sent or differs from the last send: with
            // {a:1} sent and {a:1, b:2} current, only {b:2} goes out.
            var changed = wbData.NamedRangeValues.Where(v => !sent.TryGetValue(v.Key, out string old) || old != v.Value).ToDictionary(v => v.Key, v => v.Value);
            if (changed.Count == 0)
            {
                return;
            }
            // Values are recorded as sent before Send is called.
            foreach (var value in changed)
            {
                sent[value.Key] = value.Value;
            }
            // Pre-increment: each call that sends carries a number one higher than the call before
            // it.
            _client.Send("ChangedChunks", wbData.JobId, ++changedChunksUpdateSequence, changed);
        }

        private void ClientReconnect()
        {
            _client.Connect();
        }

        private void ClientDisconnect()
        {
            _client.ForceCloseConnection();
        }

        private EditPanelVM GetActualDocumentDataEditPanelVM()
        {
            return ActiveWorkbookData()?.EditorPanelVM;
        }

        // The editor's value goes into the current field's cell, and Excel's change event handles it as an edit of the cell.
        private void ValueChanged(string text)
        {
            WorkbookData wbData = ActiveWorkbookData();
            FieldBase field = wbData?.EditorModel.CurField;
            // With no workbook data, or a field without a control, the editor's value is dropped.
            if (field?.Control == null)
            {
                return;
            }
            Application.ActiveWorkbook.Names.Item(wbData.Tags2Names[field.Control.Tag]).RefersToRange.Value = text;
            // The editor is reset to field.Value as read after the write, not to the text that was
            // passed in.
            wbData.EditorPanelVM.Value = field.Value;
        }

        // A field with no cell: the editor shows it and the tree marks it.
        private void EmptyNodeSelected(string key)
        {
            WorkbookData wbData = ActiveWorkbookData();
            // The key must name a known field, because a null field throws on the next line.
            wbData.EditorModel.CurField = FieldFactory.GetField(key, wbData.JobId);
            wbData.TreePanelModel.CurControlId = wbData.EditorModel.CurField.FullControlId;
            UpdateFieldValue(false, wbData.JobId);
        }

        // A field with a cell: the cell is selected, as if the user had selected it.
        private void NonEmptyNodeSelected(string key)
        {
            WorkbookData wbData = ActiveWorkbookData();
            FieldBase field = FieldFactory.GetField(key, wbData.JobId);
            Range cell = Application.ActiveWorkbook.Names.Item(wbData.Tags2Names[field.Control.Tag]).RefersToRange;
            // Calling the handler directly runs the same steps a user's selection runs for this
            // cell.
            cell.Select();
            App_SheetSelectionChange(cell.Worksheet, cell);
        }

        private void SetShowOrHide(bool show)
        {
            string jobId = DocumentHelper.ReadDocumentProperty(Application.ActiveWorkbook, "JobID");
            // The hyphen in the prefix keeps job 1 from matching the panes of job 12.
            foreach (var pane in TaskPanes.Where(p => p.Key.StartsWith(jobId + "-")))
            {
                pane.Value.Visible = show;
            }
        }

        // Each picture goes into the active sheet at the selection and is uploaded to the server.
        private void ImageDragged(List<string> files)
        {
            string jobId = DocumentHelper.ReadDocumentProperty(Application.ActiveWorkbook, "JobID");
            foreach (string file in files)
            {
                ((Worksheet)Application.ActiveSheet).Pictures().Insert(file);
                try
                {
                    using (var svc = MobileWebServiceFactory.NewService())
                    {
                        svc.UploadFile(jobId, Path.GetFileName(file), File.ReadAllBytes(file));
                    }
                }
                catch (Exception ex)
                {
                    ExceptionPublisher.LogEx(ex);
                    // Publishes FileUploadErrorMessage, which Startup routes to FileUploadError.
                    EventAggregator.ev.GetEvent<FileUploadErrorMessage>().Publish(true);
                }
            }
        }

        // A sub-object row's menu: add a row after the table's last row, or delete this one.
        private void SetUpVPOCtxMenu(string tblName, WorkbookData.SubObject so, WorkbookData wbData)
        {
            // A "so_" prefix is cut from the caption, so table "so_Item" shows "Add Item".
            string caption = tblName.StartsWith("so_") ? tblName.Substring(3) : tblName;
            CommandBarButton add = AddMenuItem(1, "Add " + caption, MsoButtonStyle.msoButtonCaption);
            add.Click += (CommandBarButton ctrl, ref bool cancel) => AddSubObjectRow(so, wbData);
            CommandBarButton delete = AddMenuItem(2, "Delete " + caption, MsoButtonStyle.msoButtonCaption);
            delete.Click += (CommandBarButton ctrl, ref bool cancel) =>
            {
                foreach (var rows in wbData.VPSoRanges.Values)
                {
                    // The keys are copied with ToList, because removing from the dictionary while
                    // enumerating it would throw.
                    foreach (Range key in rows.Where(r => r.Value == so).Select(r => r.Key).ToList())
                    {
                        rows.Remove(key);
                    }
                }
                DeleteSubObject(so);
                RemoveSORows(so, wbData);
            };
            // The menu gets add at position 1, delete at 2 and a separator at 3.
            AddMenuSeparator(3);
        }

        // The server creates an empty record of the clicked row's table with its own id; the sheet gets a row named
        // like the clicked one and the tree a node for it.
        private void AddSubObjectRow(WorkbookData.SubObject so, WorkbookData wbData)
        {
            try
            {
                bool isSo = so.TblName.StartsWith("so_");
                // A "so_X" table is used as it is, with key field "XID". SalesEvidence maps to
                // TblSalesCapture and SalesCaptureID, and any other name to LeaseCapture and
                // LeaseCaptureID.
                string table = isSo ? so.TblName : so.TblName == "SalesEvidence" ? "TblSalesCapture" : "LeaseCapture";
                string keyField = isSo ? so.TblName.Substring(3) + "ID" : table == "TblSalesCapture" ? "SalesCaptureID" : "LeaseCaptureID";
                DataSet record = SqlCeHelper._ExecDataSet("select TOP(1) * from " + table + " where " + keyField + " = @p0", so.id);
                record.Tables[0].TableName = table;
                foreach (DataColumn column in record.Tables[0].Columns)
                {
                    // The clicked row's record serves as a model: every column but JobID becomes
                    // DBNull, so AddRecord gets an empty record for the same job.
                    record.Tables[0].Rows[0][column] = column.ColumnName == "JobID" ? record.Tables[0].Rows[0][column] : DBNull.Value;
                }
                record.Tables[0].Rows[0]["_Record_Action"] = "A";
                DataRow saved = AddRecord(record).Tables[0].Rows[0];
                // The row AddRecord returns carries the new key, which names the new cells,
                // fields, bank and tab.
                string newId = saved[keyField].ToString();
                DataSetHelper.UpdateTblSingleRow(saved.Table);

                Range row = so.ranges[0];
                Worksheet sheet = row.Worksheet;
                string codeName = GetSheetCodeName(sheet);
                var tableRows = wbData.VPSoRanges[codeName].Where(r => r.Value.TblName == so.TblName).Select(r => r.Key).ToList();
                Range last = tableRows.OrderBy(r => r.Row).Last();
                // The new row goes right below this table's lowest mapped row on the sheet: rows
                // 10 and 11 give row 12.
                int newRowIndex = last.Row + 1;
                // Inserting the entire row moves every cell below it down, including the cells of
                // existing names.
                sheet.Cells[newRowIndex, 1].EntireRow.Insert();
                // The new row spans the same columns as the last one: a last row starting at
                // column 2 and 3 columns wide gives columns 2 to 4.
                Range newRow = sheet.get_Range(sheet.Cells[newRowIndex, last.Column], sheet.Cells[newRowIndex, last.Column + last.Columns.Count - 1]);

                var fields = new List<FieldBase>();
                var cellsfields = new List<string>();
                var bank = wbData.TemplateBank.TabBanks[newId] = new XTabBank();
                var rowsToSend = new DataSet();
                Workbook workbook = sheet.Parent as Workbook;
                // The names are copied to a list first, because the loop adds names to the same
                // collection.
                foreach (Name name in workbook.Names.Cast<Name>().ToList())
                {
                    string tag = wbData.names2Tags.TryGetValue(name.Name, out string mapped) ? mapped : name.Name;
                    // Only names tagged "AF." that hold no "#REF!" and overlap the clicked row's
                    // first range are copied.
                    if (!tag.StartsWith("AF.") || name.RefersTo.Contains("#REF!") || Application.Intersect(name.RefersToRange, row) == null)
                    {
                        continue;
                    }
                    string[] parts = tag.Split('.');
                    // Any part ending with the clicked id has that ending replaced, so with id 7
                    // and newId 9 the part "T7" becomes "T9" and the other parts stay.
                    string[] newParts = parts.Select(p => p.EndsWith(so.id) ? p.Substring(0, p.Length - so.id.Length) + newId : p).ToArray();
                    string newTag = string.Join(".", newParts);
                    Range cell = sheet.Cells[newRowIndex, name.RefersToRange.Column];
                    workbook.Names.Add(newTag, cell);
                    // The new name is the new tag itself, so both maps point it at itself.
                    wbData.Tags2Names[newTag] = newTag;
                    wbData.names2Tags[newTag] = newTag;
                    wbData.NamedRangeValues[newTag] = "";
                    // Right and Bottom lie one past the cell's column and row.
                    wbData.VPRangeData.Add(new RangeData { WorksheetIndex = sheet.Index, Left = cell.Column, Right = cell.Column + 1, Top = newRowIndex, Bottom = newRowIndex + 1, Name = newTag });

                    DataRow definition = SqlCeHelper._ExecDataSet("select * from EFields where JobID = @p0 and TableName || FieldID || KeyID = @p1",
                        wbData.JobId, parts[2] + parts[4]).Tables[0].Rows[0];
                    definition["KeyID"] = newId;
                    definition["TabID"] = newId;
                    definition["Value"] = "";
                    definition.Table.TableName = "EFields";
                    DataSetHelper.UpdateTblSingleRow(definition.Table);
                    // Each definition, and then the new tab row, is merged into one DataSet that a
                    // single InstantUpdate sends.
                    rowsToSend.Merge(definition.Table);
                    FieldBase field = AddField(wbData.JobId, definition, newId, "", newId, definition["SubKeyID"].ToString(), definition["TabID"].ToString());
                    field.Control = new FieldControl { ControlId = newParts[1], Tag = newTag };
                    fields.Add(field);
                    cellsfields.Add(field.FieldName);
                    bank.Tables.Add(new XTable { ID = field.ID, FieldName = field.FieldName, Value = { "" } });
                }
                SqlCeHelper._ExecNonQuery("insert into Tabs select JobID, @p0, ParentTabID, '', DisplayPosition + 1 from Tabs where JobID = @p1 and ID = @p2",
                    newId, wbData.JobId, so.id);
                DataSet tab = SqlCeHelper._ExecDataSet("select * from Tabs where JobID = @p0 and ID = @p1", wbData.JobId, newId);
                tab.Tables[0].TableName = "Tabs";
                rowsToSend.Merge(tab);
                InstantUpdate(rowsToSend);
                // The range name counts the table's rows, so with 2 rows mapped the new one is
                // numbered 3.
                workbook.Names.Add("vpTable." + (tableRows.Count + 1) + "." + so.TblName + "." + newId, newRow);
                wbData.VPSoRanges[codeName][newRow] = new WorkbookData.SubObject { TblName = so.TblName, id = newId, ranges = new List<Range> { newRow } };
                CreateNewNode(so.id, fields, wbData, cellsfields);
            }
            catch (Exception ex)
            {
                // Steps already done before a failure, such as the saved record or the inserted
                // row, stay in place when the error is published.
                ExceptionPublisher.PublishEx(ex);
            }
        }
    }
}

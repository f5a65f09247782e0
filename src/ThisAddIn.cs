using System;
using System.Globalization;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using ElbeZo_Office_Plugin_Library.Model;
using ElbeZo_Office_Plugin_Library.UI.Model;
using ElbeZo_Office_Plugin_Library.Common;
using ElbeZo_Office_Plugin_Properties;
using ElbeZo_Office_Plugin_Library.UI.TreePanel.ViewModel;
using XmlImportExport;
using ElbeZo_Office_Plugin_Library.Model.API.Valuation;
using ElbeZo_Office_Plugin_Library.RemoteSync;
using ElbeZo_Office_Plugin_Library.Properties;
using ElbeZo_Office_Plugin_Library.Model.Motion;
using TalvaVex.Common;
using TalvaVex.AddInForm;
using ElbeZo_Office_Plugin_Library.Enum;
using ElbeZo_Office_Plugin_Library.RemoteSync.API;

namespace TalvaVex
{
    [Microsoft.VisualStudio.Tools.Applications.Runtime.StartupObjectAttribute(0)]
    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.AddInBase, IOfficePlugin
    {
        private int processedFieldUpdates = 0;
        private int ControlsUpdatingCount = 0;
        private Common.ExcelClient _client;
        int selectionChange = 0;
        static bool? hasFieldTableLabels = null;
        private Dictionary<string, string> langInfos;
        private int changedChunksUpdateSequence;
        internal Microsoft.Office.Tools.SmartTagCollection VstoSmartTags;
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        internal Microsoft.Office.Interop.Excel.Application Application;
        public bool skipQA;

        private Microsoft.Office.Core.CommandBar GetCellContextMenu()
        {
            return Application.CommandBars["Cell"];
        }

        private void ResetCellMenu()
        {
            CommandBar contextMenu = GetCellContextMenu();
            contextMenu.Reset();
        }

        private CommandBarButton AddMenuItem(int idx, string caption, MsoButtonStyle style)
        {
            MsoControlType myMenu = MsoControlType.msoControlButton;
            CommandBarButton newButton = (CommandBarButton)
                GetCellContextMenu().Controls.Add(myMenu, missing, missing, idx, true);
            newButton.Style = style;
            newButton.Caption = caption;

            return newButton;
        }

        private void RemoveInsertDelete()
        {
            CommandBar contextMenu = GetCellContextMenu();

            int idx = contextMenu.Controls.Count;
            for (; idx > 0; idx--)
            {
                var c = contextMenu.Controls[idx];
                if (c.Caption == "&Delete..." || c.Caption == "&Insert...")
                {
                    c.Delete();
                }
            }
        }

        private void AddMenuSeparator(int idx)
        {
            GetCellContextMenu().Controls[idx].BeginGroup = true;
        }
        
        public void CreateNewNode(string newid, List<FieldBase> fields, Common.WorkbookData wbData, List<string> cellsfields)
        {
            try
            {
                if (newid != null)
                {
                    TreePanelViewModel tvmApp = wbData.TreePanelViewModel;
                    TreeNodeViewModel selectedNode = tvmApp.FindNodeByNameID(tvmApp.RootNode, newid, true);
                    if (selectedNode == null)
                    {
                        return;
                    }

                    var newNodeTabOptions = new TabOptions
                    {
                        DisplayName = "",
                        DisplayPosition = selectedNode.Parent.Children.Count,
                        ID = FieldFactory.GetFreeID(wbData.JobId),
                        ParentTabID = selectedNode.Parent.Node.Value.ID
                    };
                    var vpObject = FieldFactory.CreateTab(newNodeTabOptions, wbData.JobId);
                    var fakeNode = TreeBuilder.ConvertToTreeNodes(vpObject);
                    TreeNodeViewModel childNodeTemplate = new TreeNodeViewModel(fakeNode, selectedNode.Parent, selectedNode.ContainingTreePanelVM);


                    var nodes = new List<TreeNode<VPObject>>();

                    foreach (var field in fields)
                    {
                        var newFieldTabOptions = new TabOptions
                        {
                            DisplayName = "",
                            DisplayPosition = fakeNode.Children.Count,
                            ID = field.KeyId,
                            ParentTabID = fakeNode.Value.ID
                        };

                        Tab newField = FieldFactory.CreateTab(newFieldTabOptions, wbData.JobId);
                        newField.SubKeyID = field.SubKeyID;

                        var itemNode = TreeBuilder.ConvertToTreeNodes(newField);

                        var tempList = childNodeTemplate.Children.ToList();
                        TreeNodeViewModel childNode = new TreeNodeViewModel(itemNode, childNodeTemplate,
                            selectedNode.ContainingTreePanelVM);
                        childNode.Node.Value = field;

                        childNodeTemplate.Children = tempList;
                        childNode.NodeUsed = cellsfields.Contains(field.FieldName);
                        childNodeTemplate.Node.Children.Add(childNode.Node);

                        childNodeTemplate.Node.Value.KeyID = field.KeyId;
                        childNodeTemplate.Node.Value.SubKeyID = field.SubKeyID;

                        nodes.Add(itemNode);
                        tempList.Add(childNode);
                    }

                    var newList = selectedNode.Parent.Children.ToList();
                    newList.Add(childNodeTemplate);
                    selectedNode.Parent.Children = newList;

                    var distantTabParent = tvmApp.FindNodeByNameID(tvmApp.RootNode, selectedNode.Parent.Node.Value.ID, false);
                    if (distantTabParent != null)
                    {
                        foreach (var distantNodeChild in nodes)
                        {
                            distantTabParent.Node.Children.Add(distantNodeChild);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionPublisher.PublishEx(ex, false);
            }
        }

        private FieldBase AddField(string JobID, DataRow row, string keyId, string value, string subobjectID, string secondaryID, string tabId = "")
        {
            var dict = row.Table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => row[c]).ToDictionary(k => k.Key, k => k.Value.ToString());
            string datatype = dict["DataType"];  
            if(datatype=="Date" && value!="")
            {
                value = Convert.ToDateTime(value).ToString("dd MMM yyyy");
            }
            dict["ID"] = dict["FieldID"] + keyId;
            dict["KeyID"] = subobjectID;
            dict["SubKeyID"] = secondaryID;
            dict["Value"] = value;
            dict["TabID"] = tabId;
            dict["VPObjectType"] = "Field";
            dict["JobID"] = JobID;
            return (FieldBase)FieldFactory.GetVPObject(dict, JobID);
        }

        public static string InstantUpdate(System.Data.DataSet existData)
        {
            using (var svc = MobileWebServiceFactory.NewService())
            {
                svc.Timeout = 10000;
                return svc.SendMobileData(existData);
            }
        }

        public static System.Data.DataSet AddRecord(System.Data.DataSet existData)
        {
            using (var svc = MobileWebServiceFactory.NewService())
            {
               svc.Timeout = 10000;
               return svc.SaveMobileRecord(existData);
            }
        }
        
        private void DeleteSubObject(WorkbookData.SubObject so)
        {
            string tblName = so.TblName;
            string keyField = "";
            string soId = (so.id + "").Replace("'", "''");

            string selectSql, deleteSql;
            if (tblName.StartsWith("so_"))
            {
                keyField = tblName.Substring(3) + "ID";
                selectSql = "select TOP(1) * from " + tblName + " where " + keyField + "='" + soId + "'";
                deleteSql = "delete from " + tblName + " where " + keyField + "='" + soId + "'";
            }
            else if (so.TblName == "SubjectLeases")
            {
                tblName = "LeaseCapture";
                selectSql = "select TOP(1) * from LeaseCapture where LeaseCaptureID='" + soId + "'";
                deleteSql = "delete from LeaseCapture where LeaseCaptureID='" + soId + "'";
            }
            else if (so.TblName == "LeasesEvidence")
            {
                tblName = "LeaseCapture";
                selectSql = "select TOP(1) * from LeaseCapture where LeaseCaptureID='" + soId + "'";
                deleteSql = "delete from LeaseCapture where LeaseCaptureID='" + soId + "'";
            }
            else if (so.TblName == "SalesEvidence")
            {
                tblName = "SalesCapture";
                selectSql = "select TOP(1) * from TblSalesCapture where SalesCaptureID='" + soId + "'";
                deleteSql = "delete from TblSalesCapture where SalesCaptureID='" + soId + "'";
            }
            else
            {
                return;
            }

            DataSet selectCopy = SqlCeHelper._ExecDataSet(selectSql);
            SqlCeHelper._ExecNonQuery(deleteSql);
            selectCopy.Tables[0].TableName = tblName;
            selectCopy.Tables[0].Rows[0]["_Record_Action"] = "D";

            selectCopy.Tables.Add(DataSetHelper.GetUserLogDataSet().Tables[0].Copy());

            string serverResponse = InstantUpdate(selectCopy);

            ExceptionPublisher.PublishMessage("Deleted:\n" + selectCopy.GetXml() + "\n\nServer response: " + serverResponse);
        }

        private void RemoveSORows(WorkbookData.SubObject so, Common.WorkbookData wbData)
        {
            Workbook wBook = Application.ActiveWorkbook;
            List<string> SoTablesFromRows = new List<string>(); 
            int removedSoId = 0;
            for (int i = 0; i < so.ranges.Count(); i++)
            {
                try
                {
                    string RangeName = so.ranges[i].Name.NameLocal;
                    SoTablesFromRows.Add(RangeName.Split('.')[2]);

                    if (removedSoId==0)
                        removedSoId = RangeName.Split('.')[1].ToInt();
                    wbData.WorksheetTracker.Update(so.ranges[i].Worksheet);
                    so.ranges[i].EntireRow.Delete(missing);
                    
                    string TreeNodeId = RangeName.Split('.')[3];
                    if(TreeNodeId != null)
                    {
                        wbData.TreePanelViewModel.RemoveNode(TreeNodeId, true);
                    }
                }
                catch {; }
            }
            so.ranges = null;

            foreach (Name name in wBook.Names)
            {
                string defName = name.Name;
                if (defName.StartsWith("vpTable"))
                {
                    var arr = defName.Split('.');
                    if (arr[1].ToInt() > removedSoId)
                    {
                       if (arr[2].StartsWith(so.TblName))
                        {
                            arr[1] = (arr[1].ToInt() - 1).ToString();
                            name.Name = String.Join(".", arr);
                        }
                      
                    }
                }
            }
        }

        public static string GetSheetCodeName(Microsoft.Office.Interop.Excel.Worksheet sheet)
        {
            string codeName = sheet.CodeName;
            if (codeName.Length == 0)
            {
                foreach (CustomProperty prop in sheet.CustomProperties)
                {
                    if (prop.Name == "wID")
                    {
                        codeName = prop.Value;
                        break;
                    }
                }
            }
            return codeName;
        }

        private async void BulkUpdate(string jobId, string reportTemplateId)
        {
            if (String.IsNullOrEmpty(jobId))
                return;

            var wb = Application.ActiveWorkbook;
            string fieldID = "";
            foreach (var name in ExcelJobLoader.FieldNames())
            {
                fieldID = name;
                XTable table = ExcelJobLoader.GetTableByFieldID(fieldID, SharedData.workbookData.JobBuilder.Job, reportTemplateId);
                Name nName = ExcelJobLoader.GetNamedRange(fieldID);
                if (nName != null)
                {
                    var fieldRange = nName.RefersToRange;

                    if (!FieldOptions.CanWriteToRange(fieldRange))
                        continue;

                    var firstCell = wb.Application.WorksheetFunction.Index(fieldRange, 1, 1);
                    string fieldName = string.Empty;
                    string cellValue = String.Empty;
                    try
                    {
                        fieldName = table.FieldName;

                        dynamic value = firstCell.Value;

                        cellValue = value.ToString();
                    }
                    catch (Exception ex)
                    {
                        ExceptionPublisher.PublishConsole(ex);
                        ExceptionPublisher.LogEx(ex);
                    }
                    
                }
            } 

            if (SharedData.workbookData.FieldDataSet.Tables.Count > 0)
            {
                WebService.UpdateUpdatedDate(jobId);
            }
        }
        
        async System.Threading.Tasks.Task ValidateNUpdate(string jobId, string rangeName, string[] tagArray, string cellValue,
            bool isOADate = true, bool instant = true, bool updateStatus = true)
        {
           
            if (tagArray == null)
            {
                return;
            }

            ExceptionPublisher.PublishDebug("Function ValidateNUpdate start");

            string value = cellValue;
            string error_recalc = "#NAME?";

            if (value == error_recalc)
            {
                ExceptionPublisher.PublishDebug("ValidateNUpdate found #NAME error. Recalculating..");

                ExceptionPublisher.PublishDebug("ValidateNUpdate bulk updater triggered");
                BulkUpdate(jobId, Globals.Ribbons.MainRibbon.shared.currentTemplate);

                return;
            }

            var findSubKey = "";
            var secondarySubKey = "";
            var subKeyKeyID = "0";
            var fieldKeyID = "0";
            if (tagArray.Length >= 5)
            {
                findSubKey = tagArray[1];
                secondarySubKey = tagArray[4];
                subKeyKeyID = tagArray[2];
                fieldKeyID = tagArray[3];
            }
            else if (tagArray.Length == 4)
            {
                findSubKey = tagArray[1];
                secondarySubKey = tagArray[3];
                subKeyKeyID = tagArray[2];
                fieldKeyID = "0";
            }
            else
            {
                findSubKey = tagArray[1];
                fieldKeyID = tagArray[2];
            }

            DataSet types = SqlCeHelper.GetTypesFromFields(findSubKey, fieldKeyID);
            if (types == null || types.Tables.Count == 0)
            {
                ExceptionPublisher.PublishDebug("GetTypesFromFields null or count = 0");
                if (SharedData.workbookData.InstantUpdateBasket != null)
                    SharedData.workbookData.InstantUpdateBasket.Clear();
                return;
            }

            string fieldName = types.Tables[0].Rows[0]["FieldName"].ToString();
            string optionListId = types.Tables[0].Rows[0]["OptionListId"].ToString();
            string RowId_SqEv = types.Tables[0].Rows[0]["RowId_SqEv"].ToString();
            string keyMapping = types.Tables[0].Rows[0]["KeyMapping"].ToString();
            string datatype = types.Tables[0].Rows[0]["DataType"].ToString();

            Worksheet ws = Application.ActiveSheet as Worksheet;
            int RowID_SqEv = RowId_SqEv.ToInt();

            string existKeyID = (Utils.getVpObjectNo("templateSheet", rangeName) - RowID_SqEv).ToString();
            string id = findSubKey + ((Utils.getVpObjectNo("templateSheet", rangeName) - RowID_SqEv) +
                                       1);
            if (existKeyID == "0")
            {
                ExceptionPublisher.PublishDebug("GetTypesFromFields existKeyID=0");
                existKeyID = "1";
            }
            string subKeyFieldId = "";
            if (tagArray.Length >= 5)
            {
                subKeyFieldId = rangeName.Replace(".[" + secondarySubKey + "].[" + subKeyKeyID + "].", ".[" + fieldKeyID + "].");
                id = subKeyFieldId;
                subKeyFieldId += "." + secondarySubKey;
            }
            else if (tagArray.Length == 4)
            {
                subKeyFieldId = rangeName.Replace("[" + secondarySubKey + "].[" + subKeyKeyID + "].", "[" + fieldKeyID + "].");
                id = subKeyFieldId;
                subKeyFieldId += "." + secondarySubKey;
            }

            var ID = fieldKeyID;

            if (datatype == "Date" && cellValue != "")
            {
                value = isOADate ?  DateTime.FromOADate(Convert.ToDouble(cellValue)).ToString("dd MMM yyyy") : DateTime.Parse(cellValue, DateTimeFormatInfo.InvariantInfo).ToString("dd MMM yyyy");
            }

            bool isEditable = SqlCeHelper.IsFieldEditable(fieldKeyID);

            DataSet existData = SqlCeHelper.GetCopyOfRecord(findSubKey, fieldKeyID, existKeyID, keyMapping);
            if (existData == null || existData.Tables.Count == 0) return;

            if (optionListId == "7")
            {
                ExceptionPublisher.PublishDebug("ValidateNUpdate started optionListId=7");
                    value = value.Trim();
                    if (datatype != "Date")
                    {
                        if (Settings.Default.LanguageCode == "ZH-CHS")
                        {
                            value = string.IsNullOrEmpty(value) ? value : Functions.Transform(value, 0);
                        }
                    }
                    
                    if (value.Contains("}") && value.Contains("{")) value = Functions.SanitizeValue(value);
                if (value.Contains("<<"))
                {

                }
                else
                {
                    existData.Tables[0].TableName = SqlCeHelper.GetTableNameByFieldId(ID);
                    Task<DataSet> responseFieldOptionData = SqlCeHelper.GetFullRecord(existData.Tables[0].TableName,
                        Settings.Default.JobID,
                        existKeyID,
                        "Field",
                        ID,
                          fieldKeyID,
                         rangeName,
                         rangeName.Split('.')[5],
                         subKeyFieldId,
                         ID,
                         keyMapping
                        );

                    DataSet fieldOptionDataSet = responseFieldOptionData.Result;
                    if (!isEditable)
                        LookupHelper.LoadLookupTableData();

                    if (value == "<Remove>")
                {
                    var tblName = fieldOptionDataSet.Tables[0].TableName;
                    if (tblName == ElbeZo_Office_Plugin_Library.Common.Constants.FL_TABLE_NAME)
                    {
                        var areaType = fieldOptionDataSet.Tables[0].Rows[0].Field<string>("AreaType");
                        var areaAssId = fieldOptionDataSet.Tables[0].Rows[0].Field<string>("AreaAssID");
                        if (areaType != null)
                        {
                            switch (areaType)
                            {
                                case "SF":
                                    if (LinkedRecords.AttemptSubSaleDeletion(fieldOptionDataSet.Tables[0].Rows[0].Field<string>("SalesCaptureID")))
                                    {
                                        return;
                                    }

                                    break;
                                default:
                                    if (LinkedRecords.AttemptDeletion(areaType, areaAssId))
                                    {
                                        return;
                                    }

                                    break;
                            }
                        }
                    }

                    if (fieldOptionDataSet.Tables[0].Columns.Contains("DataFormat"))
                        {
                            if (fieldOptionDataSet.Tables[0].Rows[0]["DataFormat"].ToString() == "1WNYR")
                            {
                                fieldOptionDataSet.Tables[0].Rows[0]["DataFormat"] = "1NYR";
                                 
                                fieldOptionDataSet.Tables[0].Rows[0]["_Record_Action"] = "A";
                                fieldOptionDataSet.Tables[0].Rows[0]["NYRFieldID"] = fieldOptionDataSet.Tables[0].Rows[0]["FieldID"];
                                fieldOptionDataSet.Tables[0].Rows[0]["FieldID"] = "3PnxVJCN58";

                                fieldOptionDataSet.Tables[0].Rows[0]["Value"] = value.TransformValue("0");
                                if (Settings.Default.LanguageCode == "ZH-CHS")
                                {
                                    fieldOptionDataSet.Tables[0].Rows[0]["ChineseFirstWord"] = Functions.Transform(value.TransformValue("1"), "0");
                                    fieldOptionDataSet.Tables[0].Rows[0]["ChineseSecondWord"] = Functions.Transform(value.TransformValue("2"), "0");
                                    fieldOptionDataSet.Tables[0].Rows[0]["ChineseThirdWord"] = Functions.Transform(value.TransformValue("3"), "0");
                                }
                                fieldOptionDataSet.Tables[0].Rows[0]["ShowMan"] = false;
                                fieldOptionDataSet.Tables[0].Rows[0]["ShowWoman"] = false;
                                fieldOptionDataSet.Tables[0].Rows[0]["ShowOne"] = false;
                                fieldOptionDataSet.Tables[0].Rows[0]["ShowOne"] = false;
                                fieldOptionDataSet.Tables[0].Rows[0]["ShowNumberOne"] = false;
                                fieldOptionDataSet.Tables[0].Rows[0]["ShowSubjct"] = false;
                                fieldOptionDataSet.Tables[0].Rows[0]["ChkCertNoNum"] = false;
                                fieldOptionDataSet.Tables[0].Rows[0]["ValueFormat"] = "";
                            }
                        }
                    if (Settings.Default.LanguageCode != "ZH-CHS")
                        {
                            if (!fieldOptionDataSet.Tables[0].Columns.Contains("AdjustmentYTD"))
                            {
                                fieldOptionDataSet.Tables[0].Rows[0]["Value"] = value;
                            }
                        }
                        else
                        {
                            if (!fieldOptionDataSet.Tables[0].Columns.Contains("AdjustmentYTD"))
                            {
                                var removeChnBrackets = "<<Remove>>";
                                if (value != "")
                                {
                                    removeChnBrackets = Utils.customRemoveMethod(value, Convert.ToInt32(keyMapping));
                                    string flippedValue = Utils.customFlipMethod(value, Convert.ToInt32(keyMapping));
                                    if (flippedValue != "<<Remove>>")
                                    {
                                        if (flippedValue != null)
                                        {
                                            value = Functions.SanitizeValue(flippedValue);
                                        }
                                        else
                                        {
                                            value = "<<Remove>>";
                                        }
                                    }
                                    else
                                    {
                                        value = "<<Remove>>";
                                    }
                                }
                                fieldOptionDataSet.Tables[0].Rows[0]["_Record_Action"] = "A";
                                if (removeChnBrackets != "<<Remove>>" && removeChnBrackets != "" && removeChnBrackets != "<<Remove>>")
                                {
                                    fieldOptionDataSet.Tables[0].Rows[0]["Value"] = removeChnBrackets + value;
                                }
                                else
                                {
                                    fieldOptionDataSet.Tables[0].Rows[0]["Value"] = value;
                                    if (Settings.Default.LanguageCode == "ZH-CHS")
                                    {
                                        fieldOptionDataSet.Tables[0].Rows[0]["ChineseFirstWord"] =
                                            Functions.Transform(value.TransformValue("1"), "0");
                                        fieldOptionDataSet.Tables[0].Rows[0]["ChineseSecondWord"] =
                                            Functions.Transform(value.TransformValue("2"), "0");
                                        fieldOptionDataSet.Tables[0].Rows[0]["ChineseThirdWord"] =
                                            Functions.Transform(value.TransformValue("3"), "0");
                                    }
                                }
                                fieldOptionDataSet.Tables[0].Rows[0]["ShowMan"] = false;
                                fieldOptionDataSet.Tables[0].Rows[0]["ShowWoman"] = false;
                                fieldOptionDataSet.Tables[0].Rows[0]["ShowOne"] = false;
                                fieldOptionDataSet.Tables[0].Rows[0]["ShowOne"] = false;
                                fieldOptionDataSet.Tables[0].Rows[0]["ShowNumberOne"] = false;
                                fieldOptionDataSet.Tables[0].Rows[0]["ShowSubjct"] = false;
                                fieldOptionDataSet.Tables[0].Rows[0]["ChkCertNoNum"] = false;
                            }
                        }

                        if (existKeyID == "1" && fieldOptionDataSet.Tables[0].Columns.Contains("AdjustmentYTD") && !instant)
                        {
                            Worksheet ws2 = Application.ActiveSheet as Worksheet;
                            if(fieldOptionDataSet.Tables[0].Rows[0]["Value"].ToString().Contains("-N/A-"))
                            {
                                throw new Exception("N/A in value");
                            }

                            var numYears = ExcelJobLoader.GetNumYears(value, datatype);

                            ws2.Application.Evaluate(rangeName + "{NUMYEARS}=" + numYears);

                            string today = DateTime.Now.ToString(@"yyyy\/M\/d");

                            ws2.Application.Evaluate(rangeName + "{MINVALDATE}=\"" + today + "\"");
                        }

                        int valObjNo = Utils.getVpObjectNo("templateSheet", rangeName);

                        if (fieldOptionDataSet.Tables[0].Rows[0]["Value"].ToString().Contains("-N/A-"))
                        {
                            throw new Exception("N/A in value");
                        }

                        ExcelJobLoader.AddToNamedRange(ws, ElbeZo_Office_Plugin_Library.Common.Constants.CURRENT_NAMED_MODEL,
                            fieldOptionDataSet.Tables[0], id,
                            valObjNo, fieldKeyID, subKeyKeyID, fieldName, secondarySubKey, rangeName);

                        SharedData.workbookData.InstantUpdateBasket.Clear();
                        SharedData.workbookData.InstantUpdateBasket = fieldOptionDataSet.Tables[0].Copy();
                        if (SharedData.workbookData.InstantUpdateBasket.Columns.Contains("Year1_Approx_Val"))
                        {
                            SharedData.workbookData.InstantUpdateBasket.Columns.Remove("Year1_Approx_Val");
                        }

                        if (updateStatus)
                        {
                            await SendMessage(id);
                        }

                        #region "table"

                        if (subKeyKeyID != "0")
                        {
                            DataSet typesX = SqlCeHelper.GetSecondaryFields(secondarySubKey, fieldKeyID);
                            if (typesX == null || typesX.Tables.Count == 0) return;

                            string keyMappingX = typesX.Tables[0].Rows[0]["KeyMapping"].ToString();

                            String decryptedValue = String.Empty;
                            if (!string.IsNullOrEmpty(value))
                            {
                                var splittedValue = value.Split(' ');
                                foreach(var subvalue in splittedValue)
                                {
                                    if(subvalue.Contains("bCupcasegen"))
                                    {
                                        decryptedValue += subvalue.Substring(0, 1).Unpack() + subvalue.Remove(0, 1) + " ";
                                    }
                                    else
                                    {
                                        decryptedValue = value;
                                        break;
                                    }

                                }
                            }
                            string fieldValueX = decryptedValue;

                         
                            DataSet recordObXSet = SqlCeHelper.GetSubValues(subKeyKeyID, existKeyID, ID);

                            DataSet existDataX = recordObXSet ?? SqlCeHelper.GetCopyOfRecord(findSubKey, fieldKeyID, existKeyID, keyMappingX);
                            if (existDataX == null || existDataX.Tables.Count == 0) return;

                            existDataX.Tables[0].TableName = SqlCeHelper.GetTableNameByFieldId(ID);
                            string optionListDataX = null;
                            DataSet fieldOptionDataSetX = existDataX;
                            if (!string.IsNullOrEmpty(fieldValueX))
                            {
                                #region validation
                                var dataFormatEx = fieldOptionDataSetX.Tables[0].Rows[0].Field<string>("DataFormat");
                                if (dataFormatEx == ElbeZo_Office_Plugin_Properties.Resources.CT_TEXT_INP)
                                {
                                    if (fieldOptionDataSetX.Tables[0].Rows[0].Field<string>("MaxLength") != null)
                                    {
                                        int maxlength = fieldOptionDataSetX.Tables[0].Rows[0].Field<string>("MaxLength").ToInt();
                                        if (fieldValueX.Length > maxlength)
                                        {
                                            string messageText = fieldOptionDataSetX.Tables[0].Rows[0].Field<string>("Prompt");

                                            if (messageText == null)
                                            {
                                                messageText = "Value too long";
                                            }

                                            System.Windows.MessageBox.Show(Application.LanguageSettings.LanguageID[MsoAppLanguageID.msoLanguageIDUI] == ElbeZo_Office_Plugin_Library.Common.Constants.ENGLISH_UK_LANGUAGE
                                                ? messageText.Replace("color", "colour")
                                                : messageText);
                                            return;
                                        }
                                    }
                                }

                                #endregion validation

                                Functions.UpdateCertainValue(
                                    fieldOptionDataSetX.Tables[0], fieldValueX, existKeyID, Settings.Default.JobID, ref optionListDataX);
                            }
                           
                            fieldOptionDataSetX.Tables[0].TableName = SqlCeHelper.GetTableNameByFieldId(ID);

                            fieldOptionDataSetX.Tables[0].Rows[0]["_Record_Action"] = "A";

                            fieldOptionDataSetX.Tables[0].Rows[0]["Value"] = fieldValueX;
                            if (Settings.Default.LanguageCode == "ZH-CHS")
                            {
                                fieldOptionDataSetX.Tables[0].Rows[0]["ChineseFirstWord"] = Functions.Transform(fieldValueX.TransformValue("1"), "0");
                                fieldOptionDataSetX.Tables[0].Rows[0]["ChineseSecondWord"] = Functions.Transform(fieldValueX.TransformValue("2"), "0");
                                fieldOptionDataSetX.Tables[0].Rows[0]["ChineseThirdWord"] = Functions.Transform(fieldValueX.TransformValue("3"), "0");
                                fieldOptionDataSetX.Tables[0].Rows[0]["Value"] = Functions.Transform(fieldOptionDataSetX.Tables[0].Rows[0]["Value"].ToString(), false);
                            }
                            fieldOptionDataSetX.Tables[0].Rows[0]["ShowMan"] = false;
                            fieldOptionDataSetX.Tables[0].Rows[0]["ShowWoman"] = false;
                            fieldOptionDataSetX.Tables[0].Rows[0]["ShowOne"] = false;
                            fieldOptionDataSetX.Tables[0].Rows[0]["ShowOne"] = false;
                            fieldOptionDataSetX.Tables[0].Rows[0]["ShowNumberOne"] = false;
                            fieldOptionDataSetX.Tables[0].Rows[0]["ShowSubjct"] = false;
                            fieldOptionDataSetX.Tables[0].Rows[0]["ChkCertNoNum"] = false;

                            if (fieldValueX.Trim() == "-N/A-" || fieldValueX.Trim() == "-Remove-")
                            {
                                fieldOptionDataSetX.Tables[0].Rows[0]["_Record_Action"] = "D";
                            }

                            if(SqlCeHelper.GetConnection().State != ConnectionState.Closed)
                                SqlCeHelper.CloseConn();

                            if (recordObXSet == null)
                                SharedData.workbookData.InstantUpdateBasket = fieldOptionDataSetX.Tables[0].Copy();

                            DataSetHelper.UpdateTblSingleRow(SharedData.workbookData.InstantUpdateBasket);

                            if (ws.CodeName == "template")
                            {
                                List<TemplateSheet> tSheets = null;
                                if (!SharedData.workbookData.DictTemplateSheets?.TryGetValue(ws.Name, out tSheets) == false)
                                {
                                    if (tSheets != null && tSheets.Count >= 1)
                                    {
                                        TemplateSheet templateSheet = tSheets[0];
                                        XTabBank tabBank = SharedData.workbookData.TemplateBank.TabBanks[templateSheet.TabSheet];
                                        XTable table = tabBank.FindTable(ID);
                                        table.Value[templateSheet.XGroup - 1] = value;
                                    }
                                }
                            }
                         
                        }
                        #endregion  "table"
                    }
                    else
                    {
                        existData.Tables[0].TableName = fieldOptionDataSet.Tables[0].TableName;
                        if (fieldOptionDataSet.Tables[0].TableName == ElbeZo_Office_Plugin_Library.Common.Constants.FL_TABLE_NAME)
                        {
                            existData.Tables[0].Rows[0]["_Column"] = fieldOptionDataSet.Tables[0].Rows[0]["_Column"];
                            existData.Tables[0].Rows[0]["SalesCaptureID"] = fieldOptionDataSet.Tables[0].Rows[0]["SalesCaptureID"];
                            existData.Tables[0].Rows[0]["LeaseCaptureID"] = fieldOptionDataSet.Tables[0].Rows[0]["LeaseCaptureID"];
                            existData.Tables[0].Rows[0]["DepCostID"] = fieldOptionDataSet.Tables[0].Rows[0]["DepCostID"];
                            existData.Tables[0].Rows[0]["SubjectPropertyID"] = fieldOptionDataSet.Tables[0].Rows[0]["SubjectPropertyID"];
                        }
                        else if(fieldOptionDataSet.Tables[0].TableName == ElbeZo_Office_Plugin_Library.Common.Constants.SO_TABLE_NAME)
                        {
                            existData.Tables[0].Rows[0]["DataFormat"] = fieldOptionDataSet.Tables[0].Rows[0]["DataFormat"];
                        }else if (fieldOptionDataSet.Tables[0].TableName == ElbeZo_Office_Plugin_Library.Common.Constants.RENT_TABLE_NAME)
                        {
                             existData.Tables[0].Rows[0]["LeaseCaptureID"] = fieldOptionDataSet.Tables[0].Rows[0]["LeaseCaptureID"];
                        }else if (fieldOptionDataSet.Tables[0].TableName == ElbeZo_Office_Plugin_Library.Common.Constants.SALE_TABLE_NAME)
                        {
                            existData.Tables[0].Rows[0]["SalesCaptureID"] = fieldOptionDataSet.Tables[0].Rows[0]["SalesCaptureID"];
                        }

                        existData.Tables[0].Rows[0]["_Record_Action"] = "A";

                        existData.Tables[0].Rows[0]["ShareValue"] = fieldOptionDataSet.Tables[0].Rows[0]["ShareValue"];

                        if (!fieldOptionDataSet.Tables[0].Columns.Contains("ShowMan"))
                        {
                            existData.Tables[0].Rows[0]["ShowMan"] = false; 
                            existData.Tables[0].Rows[0]["ShowWoman"] = false; 
                        }

                        SharedData.workbookData.InstantUpdateBasket = existData.Tables[0].Copy();

                        if(updateStatus)
                        {
                            await SendMessage(id);
                        }
                    }                                       
                }

                if (instant)
                {
                    InstantUpdate(SharedData.workbookData.InstantUpdateBasket.DataSet);
                }

                }
        }

        public async System.Threading.Tasks.Task ProcessInWords(string fieldName, Microsoft.Office.Interop.Excel.Workbook workbook, string value,
            bool instant = true, bool updateStatus = true)
        {
            var _fieldPrefix = "";
            try
            {
                _fieldPrefix = KeyWords.GetFieldPrefix(fieldName);

                string searchString = KeyWords.BuildWordValue(value);

                Range inWordsRange = ExcelJobLoader.GetCurrentField(_fieldPrefix, workbook);

                if (inWordsRange != null)
                {
                    Name namedRange;
                    string _lastAddressedRange;
                    if (_lastAddressedRanges.TryGetValue(inWordsRange.Worksheet,out _lastAddressedRange))
                        namedRange = workbook.Application.Names.Item(_fieldPrefix + _lastAddressedRange);
                    else
                        namedRange = workbook.Application.Names.Item(_fieldPrefix + "ValueInWords");

                    _lastAddressedRanges[inWordsRange.Worksheet] = string.Concat(namedRange.RefersToR1C1.Replace("=", "").Replace("'", "").Replace(String.Concat(inWordsRange.Worksheet.Name, "!"), ""));

                    SalesModel sModel = null;
                    DataRow sRow = null;

                    if (_fieldPrefix.Contains("Adjustment"))
                    {
                        string output;
                        _adjustmentNumber[inWordsRange.Worksheet] = Functions.GetAddressedRangeAdjustments(_fieldPrefix,
                            workbook, inWordsRange.Worksheet, string.Concat(namedRange.RefersToR1C1.Replace("=", "").Replace("'", "").Replace(String.Concat(inWordsRange.Worksheet.Name, "!"), "")), fieldName, fieldName.ToUpper().Contains("SALES"), out output);
                        fieldName = output;
                        if (!string.IsNullOrEmpty(fieldName))
                        {
                            DataSet ds =
                                SqlCeHelper.ReadDataTable(
                                    $"SELECT KeyID FROM EFields WHERE RowID_SqEv={ExcelJobLoader.GetCurrentFieldRowId(fieldName, inWordsRange.Worksheet)}");
                            string keyID = ds.Tables[0].Rows[0]["KeyID"] + String.Empty;
                            sModel = new SalesModel(keyID);
                            sRow = sModel.GetRecord();
                        }
                    }

                    if ((string.Compare(fieldName, "CurrentSaleComparisonTitle", StringComparison.OrdinalIgnoreCase) != 0) && (string.Compare(fieldName, "CurrentSaleComparisonHeading02", StringComparison.OrdinalIgnoreCase) != 0))
                    {
                      
                        namedRange = inWordsRange.Worksheet.Names.Item(String.Concat(_fieldPrefix, "DefaultWordsSeparator"));
                        string defaultWordsSeparator = namedRange.Value;

                        searchString = searchString.Replace(" ", " ");

                        bool hasDefaultWordsSeparator = searchString.Contains(defaultWordsSeparator);
                        bool clearRange = false;
                        if (hasDefaultWordsSeparator)
                            clearRange = searchString.Split(new string[] { defaultWordsSeparator }, StringSplitOptions.RemoveEmptyEntries).Length == 1;
                        if (_fieldPrefix.Contains("AreaMovementOfYears"))
                        {
                            namedRange.Parent.get_Range(string.Concat(_fieldPrefix, "ValueInWordsSep01"), missing).set_Value(missing, ". ");
                            namedRange.Parent.get_Range(string.Concat(_fieldPrefix, "ValueInWordsSep02"), missing).set_Value(missing, ". ");
                        }

                        ExcelJobLoader.PasteValueInWordRepeatDefaultSeparator(workbook, fieldName, searchString, inWordsRange.Worksheet, _fieldPrefix, _lastAddressedRanges[inWordsRange.Worksheet], _adjustmentNumber.TryGetValue(inWordsRange.Worksheet, out int adjustmentNumber) ? adjustmentNumber : 0, true, false, _fieldPrefix == "Adjustments" && !fieldName.ToUpper().Contains("SALES"), sRow, sModel, !hasDefaultWordsSeparator || clearRange);

                        if (_fieldPrefix.Contains("AreaMovementOfYears"))
                        {
                            Range sheet = ExcelJobLoader.GetCurrentField("", workbook);
                            if (string.IsNullOrEmpty(searchString.Trim()))
                            {
                                sheet.Application.Names.Item(string.Concat(_fieldPrefix, "ValueInWordsSep02")).RefersToRange.Clear();
                                sheet.Application.Names.Item(string.Concat(_fieldPrefix, "ValueInWordsSep01")).RefersToRange.Clear();
                            }
                            else
                            {
                                Worksheet worksheet = sheet.Worksheet;
                                Name name = worksheet.Names.Item(string.Concat(_fieldPrefix, "DefaultWordsSeparator"));
                                searchString = searchString.Replace(name.Value, ". ");
                                sheet.Application.Names.Item(string.Concat(_fieldPrefix, "ValueInWordsSep02")).RefersToRange.set_Value(missing, ". ");
                                sheet.Application.Names.Item(string.Concat(_fieldPrefix, "ValueInWordsSep01")).RefersToRange.set_Value(missing, ". ");
                            }
                        }
                    }

                    if (workbookData != null && workbookData.FieldDataSet != null && workbookData.FieldDataSet.Tables.Count > 0)
                    {
                        if (updateStatus)
                        {
                            WebService.Calculate(int.Parse(Globals.Ribbons.MainRibbon.cboScenarios.SelectedItem.Tag.ToString()), int.Parse(Globals.Ribbons.MainRibbon.cboJobs.SelectedItem.Tag.ToString()));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionPublisher.PublishEx(ex);
            }
        }

        private bool IsValidValuerNJob(int jobID, int reportTemplateID, int scenarioID, string valuerID, bool isToolBarRender, bool getJobs = false)
        {
            bool valuerFound = false;
            if (Globals.Ribbons.MainRibbon.cboValuers.Items.Count > 0)
            {
                int selectedIndex = 0;
                foreach (Microsoft.Office.Tools.Ribbon.RibbonDropDownItem rItem in Globals.Ribbons.MainRibbon.cboValuers.Items)
                {
                    if (rItem.Tag.ToString() == valuerID)
                    {
                        valuerFound = true;
                        Globals.Ribbons.MainRibbon.cboValuers.SelectedItemIndex = selectedIndex;
                        Globals.Ribbons.MainRibbon.shared.LoadJobs(valuerID, 0);
                        break;
                    }

                    selectedIndex++;
                }
            }

            if (!valuerFound)
            {
                ExceptionPublisher.PublishMessage("No Valuer " + valuerID);
                return false;
            }

            bool jobFound = false;
            if (Globals.Ribbons.MainRibbon.cboJobs.Items.Count > 0)
            {
                int selectedIndex = 0;
                foreach (Microsoft.Office.Tools.Ribbon.RibbonDropDownItem rItem in Globals.Ribbons.MainRibbon.cboJobs.Items)
                {
                    if (rItem.Tag.ToString() == jobID.ToString())
                    {
                        jobFound = true;
                        Globals.Ribbons.MainRibbon.cboJobs.SelectedItemIndex = selectedIndex;
                        Globals.Ribbons.MainRibbon.cboTemplate.Enabled = true;
                        using (DataSet dsX = SqlCeHelper._ExecDataSet("SELECT * From [Valuations]  with (nolock)" + " Where [JobID] = " + jobID))
                        {
                            if (dsX == null || dsX.Tables.Count == 0 || (dsX.Tables.Count == 1 && dsX.Tables[0].Rows.Count == 0) || (dsX.Tables.Count == 1 && dsX.Tables[0].Rows.Count == 1))
                            {
                                int jID = Utils.ConvertToInt(Globals.Ribbons.MainRibbon.cboJobs.SelectedItem.Tag.ToString());
                                if (!isToolBarRender || getJobs)
                                {
                                    bool triggerLoadDbFromExisting = false;
                                    if (Globals.Ribbons.MainRibbon.shared.Online)
                                    {
                                        try
                                        {
                                            Globals.Ribbons.MainRibbon.shared.DoSyncWindow(jID, 0, 0, false);
                                        }
                                        catch (Exception exs)
                                        {
                                            SkipControlEvents = false;
                                            ExceptionPublisher.PublishEx(exs, true);
                                        }
                                    }
                                    else
                                    {
                                        triggerLoadDbFromExisting = true;
                                    }
                                    if (triggerLoadDbFromExisting)
                                    {
                                        try
                                        {
                                            Globals.Ribbons.MainRibbon.cboTemplate.Enabled = true;
                                            string reportTemplateName =
                                                LookupHelper.GetReportTemplateName(reportTemplateID.ToString());
                                            if (reportTemplateName.Length > 0)
                                            {
                                                int selectedTemplateIndex = 0;
                                                foreach (Microsoft.Office.Tools.Ribbon.RibbonDropDownItem RDItem in
                                                    Globals.Ribbons.MainRibbon.cboTemplate.Items)
                                                {
                                                    if (RDItem.Tag.ToString() == reportTemplateName.Split('^')[1])
                                                    {
                                                        Globals.Ribbons.MainRibbon.cboTemplate.SelectedItemIndex =
                                                            selectedTemplateIndex;
                                                    }

                                                    selectedTemplateIndex++;
                                                }

                                                if (Globals.Ribbons.MainRibbon.cboTemplate.SelectedItemIndex > 0)
                                                {
                                                    Globals.Ribbons.MainRibbon.btnGenerateReport.Enabled = true;
                                                    Globals.Ribbons.MainRibbon.btnQA.Enabled = true;
                                                }
                                            }
                                        }
                                        catch (Exception exx)
                                        {
                                            SkipControlEvents = false;
                                            ExceptionPublisher.PublishEx(exx, true);
                                        }
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        Globals.Ribbons.MainRibbon.cboTemplate.Enabled = true;
                                        string reportTemplateName = LookupHelper.GetReportTemplateName(reportTemplateID.ToString());
                                        if (reportTemplateName.Length > 0)
                                        {
                                            int selectedTemplateIndex = 0;
                                            foreach (Microsoft.Office.Tools.Ribbon.RibbonDropDownItem RDItem in Globals.Ribbons.MainRibbon.cboTemplate.Items)
                                            {
                                                if (RDItem.Tag.ToString() == reportTemplateName.Split('^')[1])
                                                {
                                                    Globals.Ribbons.MainRibbon.cboTemplate.SelectedItemIndex = selectedTemplateIndex;
                                                }
                                                selectedTemplateIndex++;
                                            }

                                            if (Globals.Ribbons.MainRibbon.cboTemplate.SelectedItemIndex > 0)
                                            {
                                                Globals.Ribbons.MainRibbon.btnGenerateReport.Enabled = true;
                                                Globals.Ribbons.MainRibbon.btnQA.Enabled = true;
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        SkipControlEvents = false;
                                        ExceptionPublisher.PublishEx(ex, true);
                                    }
                                }
                            }
                            else
                            {
                                Globals.Ribbons.MainRibbon.cboTemplate.Enabled = true;
                                string reportTemplateName = LookupHelper.GetReportTemplateName(reportTemplateID.ToString());
                                if (reportTemplateName.Length > 0)
                                {
                                    int selectedTemplateIndex = 0;
                                    foreach (Microsoft.Office.Tools.Ribbon.RibbonDropDownItem RDItem in Globals.Ribbons.MainRibbon.cboTemplate.Items)
                                    {
                                        if (RDItem.Tag.ToString() == reportTemplateName.Split('^')[1])
                                        {
                                            Globals.Ribbons.MainRibbon.cboTemplate.SelectedItemIndex = selectedTemplateIndex;
                                        }
                                        selectedTemplateIndex++;
                                    }

                                    if (Globals.Ribbons.MainRibbon.cboTemplate.SelectedItemIndex > 0)
                                    {
                                        Globals.Ribbons.MainRibbon.btnGenerateReport.Enabled = true;
                                        Globals.Ribbons.MainRibbon.btnQA.Enabled = true;
                                        Globals.Ribbons.MainRibbon.btnQA.Checked = false;
                                    }
                                }
                            }
                        }
                        Globals.Ribbons.MainRibbon.cboScenarios.Enabled = true;
                        Globals.Ribbons.MainRibbon.shared.LoadScenarios(jobID);
                        if (scenarioID > 0 && Globals.Ribbons.MainRibbon.cboScenarios.Items.Count > 0)
                        {
                            int selectedIndex2 = 0;
                            foreach (Microsoft.Office.Tools.Ribbon.RibbonDropDownItem sItem in Globals.Ribbons.MainRibbon.cboScenarios.Items)
                            {
                                if (sItem.Tag.ToString() == scenarioID.ToString())
                                {
                                    Globals.Ribbons.MainRibbon.cboScenarios.SelectedItemIndex = selectedIndex2;
                                    break;
                                }
                                selectedIndex2++;
                            }
                        }
                        break;
                    }

                    selectedIndex++;
                }
                if (!jobFound)
                {
                    Globals.Ribbons.MainRibbon.Tabs[0].RibbonUI.ActivateTab("VPRibbon");
                    System.Windows.MessageBox.Show(ElbeZo_Office_Plugin_Library.Properties.Resources.TextSpecifiedJobIsNotAvailablePleaseClickRefresh);
                }
            }
            return jobFound;
        }

        /// <summary>
        /// Get valuation tables Valuations, Valuations2, Valuations3, Valuations4, Valuations5 from local database
        /// </summary>
        public DataSet GetValuationsTablesFromLocalDb(int jobID)
        {
            DataSet finalDs = new DataSet();
            var tables = new[]
            {
                "Valuations",
                "Valuations2",
                "Valuations3",
                "Valuations4",
                "Valuations5"
            };
            foreach (var table in tables)
            {
                var sql = "SELECT * From [" + table + "]  with (nolock)";
                sql += " Where [JobID] = " + jobID;
                finalDs.Merge(SqlCeHelper._ExecDataSet(sql));
            }

            return finalDs;
        }


    }
}

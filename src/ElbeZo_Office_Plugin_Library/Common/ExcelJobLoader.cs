using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using ElbeZo_Office_Plugin_Library.Model.API.Valuation;
using Microsoft.Office.Interop.Excel;
using TalvaVex;
using XmlImportExport;

namespace ElbeZo_Office_Plugin_Library.Common
{
    public static class ExcelJobLoader
    {
        // Shows the record's value in the bound cell and remembers it as the cell's last value; a removed value empties the cell.
        public static void AddToNamedRange(Worksheet ws, string model, DataTable table, string id, int valObjNo, string fieldKeyID,
            string subKeyKeyID, string fieldName, string secondarySubKey, string rangeName)
        {
            string value = table.Rows[0]["Value"].ToString();
            if (value.EndsWith("Remove>"))
            {
                value = "";
            }
            var data = SharedData.workbookData;
            ws.Names.Item(data.Tags2Names.TryGetValue(rangeName, out string name) ? name : rangeName).RefersToRange.set_Value(Type.Missing, value);
            data.NamedRangeValues[rangeName] = value;
        }

        // Whole years from a date to today; for a number, the number itself.
        public static int GetNumYears(string value, string datatype)
        {
            if (datatype != "Date")
            {
                return (int)decimal.Parse(value, NumberStyles.Number, CultureInfo.InvariantCulture);
            }
            DateTime from = DateTime.Parse(value, CultureInfo.InvariantCulture), today = DateTime.Today;
            int years = today.Year - from.Year;
            return from.AddYears(years) > today ? years - 1 : years;
        }

        // The field ids (FieldID + KeyID) bound in the current workbook.
        public static string[] FieldNames()
        {
            return SharedData.workbookData.NamedRangeValues.Keys.Select(t => t.Split('.')[4]).Distinct().ToArray();
        }

        public static XTable GetTableByFieldID(string fieldId, TemplateBank job, string templateId)
        {
            return job.TabBanks.Values.Select(b => b.FindTable(fieldId)).FirstOrDefault(t => t != null);
        }

        // The defined name of the field; null when it has none, or its cells were deleted.
        public static Name GetNamedRange(string fieldId)
        {
            var pair = SharedData.workbookData.Tags2Names.FirstOrDefault(p => p.Key.Split('.')[4] == fieldId);
            Name name = pair.Value == null ? null : Globals.ThisAddIn.Application.ActiveWorkbook.Names.Item(pair.Value);
            return name == null || name.RefersTo.Contains("#REF!") ? null : name;
        }

        public static Range GetCurrentField(string prefix, Workbook workbook)
        {
            // "" stands for any prefix: the workbook's first in-words range.
            return workbook.Names.Cast<Name>().FirstOrDefault(n => n.Name.StartsWith(prefix) && n.Name.EndsWith("ValueInWords"))?.RefersToRange;
        }

        public static int GetCurrentFieldRowId(string fieldName, Worksheet worksheet)
        {
            var rows = SqlCeHelper._ExecDataSet("select RowID_SqEv from EFields where JobID = @p0 and FieldName = @p1", Settings.Default.JobID, fieldName)
                .Tables[0].Rows;
            return rows.Count == 0 ? 0 : rows[0][0].ToString().ToInt();
        }

        // Writes the words into the in-words cell at the address (R1C1) and names it "<prefix><address>" for the next
        // call; the separator cells get the sheet's default separator, or are cleared when clearSeparators.
        public static void PasteValueInWordRepeatDefaultSeparator(Workbook workbook, string fieldName, string words, Worksheet ws, string prefix,
            string address, int adjustmentNumber, bool repeat, bool append, bool isAdjustments, DataRow sRow, SalesModel sModel, bool clearSeparators)
        {
            Match m = Regex.Match(address, @"R(\d+)C(\d+)");
            Range cell = ws.Cells[m.Groups[1].Value.ToInt(), m.Groups[2].Value.ToInt()];
            cell.set_Value(Type.Missing, words);
            if (!address.Contains(":") && workbook.Names.Item(prefix + address) == null)
            {
                workbook.Names.Add(prefix + address, cell);
            }
            string separator = ws.Names.Item(prefix + "DefaultWordsSeparator")?.Value ?? "";
            foreach (string sep in new[] { "Sep01", "Sep02" })
            {
                Range r = workbook.Names.Item(prefix + "ValueInWords" + sep)?.RefersToRange;
                if (r != null && clearSeparators)
                {
                    r.Clear();
                }
                else
                {
                    r?.set_Value(Type.Missing, separator);
                }
            }
        }
    }
}

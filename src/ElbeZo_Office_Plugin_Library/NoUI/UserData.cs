/*
 * Reads a template's worksheet metadata rows from the local database and turns each one into a
 * WorksheetMetadata whose three columns are all taken as text.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ElbeZo_Office_Plugin_Library.Common;
using ElbeZo_Office_Plugin_Library.Model;

namespace ElbeZo_Office_Plugin_Library.NoUI
{
    public static class UserData
    {
        public static List<WorksheetMetadata> GetExcelMetadata(string templateId)
        {
            // Each column goes through ToString, so a database null becomes an empty string rather
            // than null.
            return SqlCeHelper._ExecDataSet("select SheetName, Name, Tag from WorksheetMetadata where ReportTemplateID = @p0", templateId)
                .Tables[0].Rows.Cast<DataRow>()
                .Select(r => new WorksheetMetadata { SheetName = r["SheetName"].ToString(), Name = r["Name"].ToString(), Tag = r["Tag"].ToString() })
                .ToList();
        }
    }
}

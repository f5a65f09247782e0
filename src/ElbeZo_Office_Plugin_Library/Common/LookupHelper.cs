/*
 * Caches option-list values in a static table and reads report template names from the local
 * database.
 */
using System.Data;

namespace ElbeZo_Office_Plugin_Library.Common
{
    public static class LookupHelper
    {
        // The option lists' values (Lookups: OptionListId, Value).
        public static DataTable Lookups;

        /// <summary>
        /// Must run before Lookups is read, since until then it is null. Each call replaces the
        /// whole table.
        /// </summary>
        public static void LoadLookupTableData()
        {
            Lookups = SqlCeHelper._ExecDataSet("select OptionListId, Value from Lookups").Tables[0];
        }

        // "name^id", or "" for an unknown template.
        public static string GetReportTemplateName(string id)
        {
            var rows = SqlCeHelper._ExecDataSet("select TemplateName from ReportTemplates where ReportTemplateID = @p0", id).Tables[0].Rows;
            return rows.Count == 0 ? "" : rows[0][0] + "^" + id;
        }
    }
}

using System;
using System.Linq;
using TalvaVex;

namespace ElbeZo_Office_Plugin_Library.Common
{
    public static class Utils
    {
        // The object number of a bound name: the sequence number (RowID_SqEv) of the field it shows.
        public static int getVpObjectNo(string kind, string rangeName)
        {
            string[] p = rangeName.Split('.');
            var rows = SqlCeHelper._ExecDataSet("select RowID_SqEv from EFields where JobID = @p0 and TableName = @p1 and FieldID || KeyID = @p2",
                Settings.Default.JobID, p[2], p[4]).Tables[0].Rows;
            return rows.Count == 0 ? 0 : rows[0][0].ToString().ToInt();
        }

        // The first keyMapping words stay in place (the part the flip leaves); a remove marker stays a marker.
        public static string customRemoveMethod(string value, int keyMapping)
        {
            if (value.EndsWith("Remove>"))
            {
                return "<<Remove>>";
            }
            string kept = string.Join(" ", Words(value).Take(keyMapping));
            return kept == "" ? "" : kept + " ";
        }

        // The words after the first keyMapping in reverse (Chinese) order; null when none are left.
        public static string customFlipMethod(string value, int keyMapping)
        {
            if (value.EndsWith("Remove>"))
            {
                return "<<Remove>>";
            }
            var rest = Words(value).Skip(keyMapping).Reverse().ToList();
            return rest.Count == 0 ? null : string.Join(" ", rest);
        }

        public static int ConvertToInt(string value)
        {
            return value.ToInt();
        }

        private static string[] Words(string value)
        {
            return value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}

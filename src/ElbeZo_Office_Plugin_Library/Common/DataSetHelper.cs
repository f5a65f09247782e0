/*
 * Writes one in-memory row into the local table of the same name, and builds the user-log data
 * set. UpdateTblSingleRow reads the target's columns, keeps those the row also has, and binds
 * their values positionally. Each column's @p number is therefore its place in that list, shared
 * by the where, set and insert clauses.
 */
using System;
using System.Data;
using System.Linq;
using TalvaVex;

namespace ElbeZo_Office_Plugin_Library.Common
{
    public static class DataSetHelper
    {
        // Writes the row into the local table of its name, keyed by that table's first column (and FieldID, KeyID
        // where it has them): "D" deletes, otherwise it is updated, or added when missing.
        public static string UpdateTblSingleRow(DataTable table)
        {
            try
            {
                DataRow row = table.Rows[0];
                string name = "[" + table.TableName + "]";
                // limit 0 fetches only the schema. The target's column order sets the parameter
                // numbers.
                DataColumnCollection target = SqlCeHelper._ExecDataSet("select * from " + name + " limit 0").Tables[0].Columns;
                var cols = target.Cast<DataColumn>().Select(c => c.ColumnName).Where(table.Columns.Contains).ToList();
                object[] args = cols.Select(c => row[c]).ToArray();
                // For example, with columns ID, FieldID and Value this gives "where ID = @p0 and
                // FieldID = @p1". Distinct stops a repeat when the first column is FieldID or
                // KeyID.
                string where = " where " + string.Join(" and ", new[] { target[0].ColumnName, "FieldID", "KeyID" }.Where(cols.Contains)
                    .Distinct().Select(k => k + " = @p" + cols.IndexOf(k)));
                if (cols.Contains("_Record_Action") && row["_Record_Action"].ToString() == "D")
                {
                    return SqlCeHelper._ExecNonQuery("delete from " + name + where, args) + " deleted from " + table.TableName;
                }
                int n = SqlCeHelper._ExecNonQuery("update " + name + " set " + string.Join(", ", cols.Select((c, i) => c + " = @p" + i)) + where, args);
                // An update that touches no row means the key is new, so the same values are
                // inserted instead.
                if (n == 0)
                {
                    n = SqlCeHelper._ExecNonQuery("insert into " + name + " (" + string.Join(", ", cols) + ") values ("
                        + string.Join(", ", cols.Select((c, i) => "@p" + i)) + ")", args);
                }
                return n + " written to " + table.TableName;
            }
            catch (Exception ex)
            {
                // Failures are logged and then returned as text, not thrown, so callers must check
                // for the "Error: " prefix.
                ExceptionPublisher.LogEx(ex);
                return "Error: " + ex.Message;
            }
        }

        // Who changed the job, where and when: sent with each change.
        public static DataSet GetUserLogDataSet()
        {
            var log = new DataTable("UserLog");
            log.Columns.Add("UserName");
            log.Columns.Add("MachineName");
            log.Columns.Add("ChangedAt");
            log.Columns.Add("JobID");
            // ChangedAt is in the sortable "s" format, in local time with no zone.
            log.Rows.Add(Environment.UserName, Environment.MachineName, DateTime.Now.ToString("s"), Settings.Default.JobID);
            var ds = new DataSet();
            ds.Tables.Add(log);
            return ds;
        }
    }
}

/*
 * Deletes a sale or a sub-object record from the local database and sends the deleted row, marked
 * "D" and joined by the user log table, through ThisAddIn.InstantUpdate.
 */
using System.Data;
using ElbeZo_Office_Plugin_Library.Common;
using TalvaVex;

namespace ElbeZo_Office_Plugin_Library.Model.Motion
{
    // Removing a field that stands for a linked record removes that record, here and on the server.
    public static class LinkedRecords
    {
        public static bool AttemptSubSaleDeletion(string salesCaptureId)
        {
            return Delete(Constants.SALE_TABLE_NAME, "SalesCaptureID", salesCaptureId);
        }

        // The area's record is in the sub-object table "so_<areaType>", keyed by "<areaType>ID".
        public static bool AttemptDeletion(string areaType, string areaAssId)
        {
            // The table name cannot be a parameter, so it is checked against the existing tables
            // before it is put into the SQL.
            bool known = SqlCeHelper._ExecDataSet("select name from sqlite_master where type = 'table' and name = @p0", "so_" + areaType)
                .Tables[0].Rows.Count > 0;
            return known && Delete("so_" + areaType, areaType + "ID", areaAssId);
        }

        private static bool Delete(string table, string keyField, string id)
        {
            // The row is read before it is deleted so that it can still be sent; with no row,
            // nothing is deleted or sent.
            DataSet copy = SqlCeHelper._ExecDataSet("select * from [" + table + "] where [" + keyField + "] = @p0 limit 1", id);
            if (copy.Tables[0].Rows.Count == 0)
            {
                return false;
            }
            SqlCeHelper._ExecNonQuery("delete from [" + table + "] where [" + keyField + "] = @p0", id);
            copy.Tables[0].TableName = table;
            copy.Tables[0].Rows[0]["_Record_Action"] = "D";
            // A copy is added because a DataTable can belong to only one DataSet.
            copy.Tables.Add(DataSetHelper.GetUserLogDataSet().Tables[0].Copy());
            ThisAddIn.InstantUpdate(copy);
            return true;
        }
    }
}

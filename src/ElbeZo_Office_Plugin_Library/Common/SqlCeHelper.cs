using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Data.SqlServerCe;
using System.IO;
using TalvaVex;

namespace ElbeZo_Office_Plugin_Library.Common
{
    // The local database: one file at Settings.Default.LocalDbPath, created from Schema.sql when missing.
    public static class SqlCeHelper
    {
        private static SqlCeConnection _conn;
        private static string _path;

        public static SqlCeConnection GetConnection()
        {
            string path = Settings.Default.LocalDbPath;
            if (_conn == null || _path != path)
            {
                _conn?.Dispose();
                string connString = "Data Source=" + path;
                bool create = !File.Exists(path);
                if (create)
                {
                    new SqlCeEngine(connString).CreateDatabase();
                }
                _conn = new SqlCeConnection(connString);
                _path = path;
                if (create)
                {
                    using (var reader = new StreamReader(typeof(SqlCeHelper).Assembly.GetManifestResourceStream("Schema.sql")))
                    {
                        _ExecNonQuery(reader.ReadToEnd());
                    }
                }
            }
            return _conn;
        }

        public static void CloseConn()
        {
            GetConnection().Close();
        }

        // Values go in as @p0, @p1, ... in the order given.
        private static SqlCeCommand Command(string sql, object[] args)
        {
            SqlCeConnection conn = GetConnection();
            if (conn.State == ConnectionState.Closed)
            {
                conn.Open();
            }
            var cmd = new SqlCeCommand(sql, conn);
            for (int i = 0; i < args.Length; i++)
            {
                cmd.Parameters.AddWithValue("@p" + i, args[i] ?? System.DBNull.Value);
            }
            return cmd;
        }

        public static DataSet _ExecDataSet(string sql, params object[] args)
        {
            using (var cmd = Command(sql, args))
            {
                var ds = new DataSet();
                new SqlCeDataAdapter(cmd).Fill(ds);
                return ds;
            }
        }

        public static int _ExecNonQuery(string sql, params object[] args)
        {
            using (var cmd = Command(sql, args))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public static DataSet ReadDataTable(string sql)
        {
            return _ExecDataSet(sql);
        }

        // ValidateNUpdate splits a tag "AF.<control>.<table>.<key>.<field><key>.<name>" as findSubKey = control,
        // subKeyKeyID = table, fieldKeyID = key, secondarySubKey = field id; the control is found through the workbook's tags.
        public static DataSet GetTypesFromFields(string findSubKey, string fieldKeyID)
        {
            string[] p = SharedData.workbookData.NamedRangeValues.Keys.Select(t => t.Split('.'))
                .FirstOrDefault(t => t.Length > 5 && t[1] == findSubKey && t[3] == fieldKeyID);
            return p == null ? null : Rows("select * from EFields where JobID = @p0 and TableName = @p1 and FieldID || KeyID = @p2",
                Settings.Default.JobID, p[2], p[4]);
        }

        // A record is editable unless one of its fields is marked not editable.
        public static bool IsFieldEditable(string fieldKeyID)
        {
            return Rows("select 1 from EFields where JobID = @p0 and KeyID = @p1 and Editable = 0", Settings.Default.JobID, fieldKeyID) == null;
        }

        public static DataSet GetCopyOfRecord(string findSubKey, string fieldKeyID, string existKeyID, string keyMapping)
        {
            return GetTypesFromFields(findSubKey, fieldKeyID);
        }

        // The local table holding the record of key id (a tag's part 3, as ValidateNUpdate passes it): its sale, its lease
        // or the field table.
        public static string GetTableNameByFieldId(string id)
        {
            DataRow r = _ExecDataSet("select max(SalesCaptureID), max(LeaseCaptureID) from EFields where JobID = @p0 and KeyID = @p1",
                Settings.Default.JobID, id).Tables[0].Rows[0];
            return r[0].ToString() != "" ? Constants.SALE_TABLE_NAME
                : r[1].ToString() != "" ? Constants.RENT_TABLE_NAME : Constants.FL_TABLE_NAME;
        }

        // The whole field record of the bound name, as a table of the given name.
        public static Task<DataSet> GetFullRecord(string tableName, string jobId, string existKeyID, string kind, string id, string fieldKeyID,
            string rangeName, string fieldName, string subKeyFieldId, string fieldId, string keyMapping)
        {
            string[] p = rangeName.Split('.');
            DataSet ds = _ExecDataSet("select * from EFields where JobID = @p0 and TableName = @p1 and FieldID || KeyID = @p2", jobId, p[2], p[4]);
            ds.Tables[0].TableName = tableName;
            return Task.FromResult(ds);
        }

        public static DataSet GetSecondaryFields(string secondarySubKey, string fieldKeyID)
        {
            return Rows("select * from EFields where JobID = @p0 and FieldID || KeyID = @p1 and KeyID = @p2", Settings.Default.JobID, secondarySubKey, fieldKeyID);
        }

        // The existKeyID-th field (by RowID_SqEv) of record ID of a sub-object table; null for other tables or none.
        public static DataSet GetSubValues(string subKeyKeyID, string existKeyID, string ID)
        {
            return subKeyKeyID.StartsWith("so_") ? Rows("select * from EFields where JobID = @p0 and TableName = @p1 and KeyID = @p2 "
                + "order by RowID_SqEv limit 1 offset @p3", Settings.Default.JobID, subKeyKeyID, ID, existKeyID.ToInt() - 1) : null;
        }

        private static DataSet Rows(string sql, params object[] args)
        {
            DataSet ds = _ExecDataSet(sql, args);
            return ds.Tables[0].Rows.Count == 0 ? null : ds;
        }
    }
}

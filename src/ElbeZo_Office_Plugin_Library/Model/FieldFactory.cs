/*
 * Builds field objects from EFields and caches them, hands out unused tab ids, and creates tabs
 * from options. On a cache miss GetField queries the database and builds the object through
 * GetVPObject, which also stores it under the same key. The cache is emptied whenever the local
 * database path changes, while the ids GetFreeID gives out are kept for the life of the process.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ElbeZo_Office_Plugin_Library.Common;

namespace ElbeZo_Office_Plugin_Library.Model
{
    // The job's fields from the local database (EFields), one object per field and job.
    public static class FieldFactory
    {
        /// <summary>
        /// Cache keyed "jobId-" + table + ID. Since ID is FieldID+KeyID, this matches the key
        /// GetField looks up.
        /// </summary>
        private static readonly Dictionary<string, FieldBase> _fields = new Dictionary<string, FieldBase>();
        /// <summary>
        /// Ids already given out, per job, so two calls never get the same tab id even before
        /// either is saved.
        /// </summary>
        private static readonly HashSet<string> _givenIds = new HashSet<string>();
        private static string _dbPath;

        // key: the field's table, field id and record key run together (parts 2 and 4 of a bound name).
        public static FieldBase GetField(string key, string jobId)
        {
            // The objects belong to the database they were read from.
            if (_dbPath != TalvaVex.Settings.Default.LocalDbPath)
            {
                _fields.Clear();
                _dbPath = TalvaVex.Settings.Default.LocalDbPath;
            }
            if (_fields.TryGetValue(jobId + "-" + key, out FieldBase field))
            {
                return field;
            }
            DataSet ds = SqlCeHelper._ExecDataSet(
                "select * from EFields where JobID = @p0 and TableName || FieldID || ifnull(KeyID, '') = @p1", jobId, key);
            if (ds.Tables[0].Rows.Count == 0)
            {
                return null;
            }
            // When several rows match, only the first is used.
            DataRow row = ds.Tables[0].Rows[0];
            var dict = row.Table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => row[c].ToString());
            // ID is rebuilt as FieldID+KeyID, for example "F12" + "K3" = "F12K3", so that Table+ID
            // equals the lookup key.
            dict["ID"] = dict["FieldID"] + dict["KeyID"];
            dict["VPObjectType"] = "Field";
            return (FieldBase)GetVPObject(dict, jobId);
        }

        public static VPObject GetVPObject(Dictionary<string, string> dict, string jobId)
        {
            // Anything not marked "Field" becomes a bare Tab carrying only its ID and job.
            if (dict["VPObjectType"] != "Field")
            {
                return new Tab { ID = dict["ID"], JobID = jobId };
            }
            var field = new FieldBase
            {
                ID = dict["ID"],
                KeyID = dict["KeyID"],
                SubKeyID = dict["SubKeyID"],
                TabID = dict["TabID"],
                JobID = jobId,
                FieldName = dict["FieldName"],
                DataType = dict["DataType"],
                Value = dict["Value"],
                Table = dict["TableName"],
                hasFormula = dict["HasFormula"] == "1",
                InWordsFieldID = dict["InWordsFieldID"]
            };
            _fields[jobId + "-" + field.Table + field.ID] = field;
            return field;
        }

        // The first tab id "T<n>" that neither the job's tree nor an earlier call has used.
        public static string GetFreeID(string jobId)
        {
            var used = SqlCeHelper._ExecDataSet("select ID from Tabs where JobID = @p0", jobId).Tables[0].Rows
                .Cast<DataRow>().Select(r => r["ID"].ToString()).ToList();
            // Counting starts past the saved tabs: with T1, T2 and T3 saved, n begins at 4. The
            // Add both checks an id and reserves it, and it only runs for ids the tree does not
            // already use.
            int n = used.Count + 1;
            while (used.Contains("T" + n) || !_givenIds.Add(jobId + "-T" + n))
            {
                n++;
            }
            return "T" + n;
        }

        public static Tab CreateTab(TabOptions options, string jobId)
        {
            return new Tab
            {
                ID = options.ID,
                DisplayName = options.DisplayName,
                DisplayPosition = options.DisplayPosition,
                ParentTabID = options.ParentTabID,
                JobID = jobId
            };
        }
    }
}

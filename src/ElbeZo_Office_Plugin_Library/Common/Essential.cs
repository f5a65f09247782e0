/*
 * Reads a job's card number format mode from the Jobs table, or returns "" when the job has no
 * row.
 */
namespace ElbeZo_Office_Plugin_Library.Common
{
    public static class Essential
    {
        public static string GetCardNumberFormatMode(string jobId)
        {
            var rows = SqlCeHelper._ExecDataSet("select CardNumberFormatMode from Jobs where JobID = @p0", jobId).Tables[0].Rows;
            return rows.Count == 0 ? "" : rows[0][0].ToString();
        }
    }
}

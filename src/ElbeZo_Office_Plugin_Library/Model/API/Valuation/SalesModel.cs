/*
 * Loads one sale's row from TblSalesCapture by its key.
 */
using System.Data;
using ElbeZo_Office_Plugin_Library.Common;

namespace ElbeZo_Office_Plugin_Library.Model.API.Valuation
{
    // A sale of the sales evidence (TblSalesCapture).
    public class SalesModel
    {
        private readonly string _keyId;

        public SalesModel(string keyId)
        {
            _keyId = keyId;
        }

        /// <summary>
        /// Returns null when no sale has the key. Each call queries the database afresh, so nothing
        /// is cached.
        /// </summary>
        public DataRow GetRecord()
        {
            DataTable t = SqlCeHelper._ExecDataSet("select * from TblSalesCapture where SalesCaptureID = @p0", _keyId).Tables[0];
            return t.Rows.Count == 0 ? null : t.Rows[0];
        }
    }
}

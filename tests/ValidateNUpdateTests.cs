/*
 * Checks that record keys resolve to their tables, and that an edited EFields row put in the
 * instant-update basket shows up as the host's field value after InstantUpdate and a sync of job
 * 101.
 */
using System.Data;
using ElbeZo_Office_Plugin_Library.Common;
using Xunit;

namespace TalvaVex.Tests
{
    // What ValidateNUpdate uses of the helpers: the table of a record key, and the basket sent as a DataSet.
    public class ValidateNUpdateTests
    {
        [Fact]
        public void RecordKeysFindTheirTableAndTheBasketReachesTheServer()
        {
            using (var host = new TestHost())
            {
                // Registers key S1 against SalesEvidence, so the next asserts can expect S1 to map
                // to the sale table and key 1 to the FL table.
                SqlCeHelper._ExecNonQuery("insert into EFields (JobID, FieldID, TableName, KeyID, SalesCaptureID) values (101, 'SP', 'SalesEvidence', 'S1', 'S1')");
                Assert.Equal(Constants.SALE_TABLE_NAME, SqlCeHelper.GetTableNameByFieldId("S1"));
                Assert.Equal(Constants.FL_TABLE_NAME, SqlCeHelper.GetTableNameByFieldId("1"));

                DataTable record = SqlCeHelper._ExecDataSet("select * from EFields where FieldID = 'RT'").Tables[0];
                // Gives the basket the EFields table name, whatever the query result was called.
                record.TableName = "EFields";
                record.Rows[0]["Value"] = "12,000";
                host.Data.InstantUpdateBasket = record.Copy();
                ThisAddIn.InstantUpdate(host.Data.InstantUpdateBasket.DataSet);
                Globals.Ribbons.MainRibbon.shared.DoSyncWindow(101, 0, 0, false);
                Assert.Equal("12,000", host.FieldValue("RT", "1"));
                // MV is not in the basket, so this checks that syncing RT leaves key 1's MV at
                // 250,000.
                Assert.Equal("250,000", host.FieldValue("MV", "1"));
            }
        }
    }
}

/*
 * Drives the Rooms table's row menu through TestHost commands. Each effect is checked in the
 * worksheet, the local database, the tree panel, the named ranges and the server's call log.
 * Deleting a row removes its record and renumbers the names of the later rows. Adding a row gets
 * its key from the server. The menu appears again after the workbook is reopened.
 */
using Xunit;

namespace TalvaVex.Tests
{
    public class ContextMenuTests
    {
        [Fact]
        public void TableRowsAreDeletedAndAddedFromTheirMenu()
        {
            using (var host = new TestHost())
            {
                string menu = host.Run("rightclick Rooms!A3");
                Assert.Contains("menu: Add Rooms", menu);
                Assert.DoesNotContain("&Delete...", menu);
                Assert.Contains("&Delete...", host.Run("rightclick Summary!A1"));

                host.Run("rightclick Rooms!A3");
                Assert.DoesNotContain("error", host.Run("click Delete Rooms"));
                Assert.Equal("Bedroom", host.Text("Rooms!A3"));
                Assert.Equal(0, host.Rows("select * from so_Rooms where RoomsID = 'R2'").Count);
                var tree = host.Data.TreePanelViewModel;
                Assert.Null(tree.FindNodeByNameID(tree.RootNode, "R2", true));
                // so_Rooms R2 is part of the note deleted so_Rooms R2, which the server's Merge
                // logs when a delete record matches a stored row.
                Assert.Contains("so_Rooms R2", host.Calls);
                // With R2 gone, R3 moves up to sheet row 3, and its table name carries the index
                // 2.
                Assert.Contains("vpTable.2.so_Rooms.R3", host.Run("names"));
                Assert.DoesNotContain("error", host.Run("set Rooms!A2:B2 9"));
                Assert.Equal("9", host.FieldValue("Area", "R1"));
                Assert.False(host.Data.NamedRangeValues.ContainsKey("AF.ARR2.so_Rooms.R2.AreaR2.Area"));

                host.Run("rightclick Rooms!A2");
                host.Run("click Add Rooms");
                Assert.Contains("SaveMobileRecord", host.Calls);
                // N1 comes from the server. The new row's key column holds an empty string, so
                // SaveMobileRecord fills it with N plus its counter, which starts at 0 and so
                // gives 1 first.
                Assert.Equal(1, host.Rows("select * from so_Rooms where RoomsID = 'N1'").Count);
                Assert.Equal("", host.Text("Rooms!A4"));
                Assert.Contains("vpTable.3.so_Rooms.N1", host.Run("names"));
                Assert.Equal(3, tree.FindNodeByNameID(tree.RootNode, "T2", true).Children.Count);
                host.Run("set Rooms!B3 15");
                Assert.Equal("15", host.FieldValue("Area", "R3"));
                host.Run("set Rooms!B4 16");
                Assert.Equal("16", host.FieldValue("Area", "N1"));

                host.Run("rightclick Rooms!A4");
                host.Run("click Add Rooms");
                Assert.Equal(4, tree.FindNodeByNameID(tree.RootNode, "T2", true).Children.Count);
                host.Run("rightclick Rooms!A5");
                host.Run("click Delete Rooms");
                host.Run("rightclick Rooms!A4");
                host.Run("click Delete Rooms");
                Assert.Null(tree.FindNodeByNameID(tree.RootNode, "N1", true));
                Assert.Equal(2, tree.FindNodeByNameID(tree.RootNode, "T2", true).Children.Count);

                host.Run("open " + host.Workbook);
                Assert.Contains("menu: Add Rooms", host.Run("rightclick Rooms!A3"));
            }
        }
    }
}

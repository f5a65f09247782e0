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
                host.Run("click Delete Rooms");
                Assert.Equal("Bedroom", host.Text("Rooms!A3"));
                Assert.Equal(0, host.Rows("select * from so_Rooms where RoomsID = 'R2'").Count);
                var tree = host.Data.TreePanelViewModel;
                Assert.Null(tree.FindNodeByNameID(tree.RootNode, "R2", true));
                Assert.Contains("so_Rooms R2", host.Calls);
                Assert.Contains("vpTable.2.so_Rooms.R3", host.Run("names"));

                host.Run("rightclick Rooms!A2");
                host.Run("click Add Rooms");
                Assert.Contains("SaveMobileRecord", host.Calls);
                Assert.Equal(1, host.Rows("select * from so_Rooms where RoomsID = 'N1'").Count);
                Assert.Equal("", host.Text("Rooms!A4"));
                Assert.Contains("vpTable.3.so_Rooms.N1", host.Run("names"));
                Assert.Equal(3, tree.FindNodeByNameID(tree.RootNode, "T2", true).Children.Count);
            }
        }
    }
}

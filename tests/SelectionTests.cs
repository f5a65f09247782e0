/*
 * Checks what selecting cells loads. A bound cell puts its field, value and marked tree node into
 * the panes and sets the tree's current control id. An unbound cell clears the field and sets the
 * id to -1. A merged block counts as its field's cell when the selection covers the block, but not
 * when the selection takes in the neighbouring cell.
 */
using Xunit;

namespace TalvaVex.Tests
{
    public class SelectionTests
    {
        [Fact]
        public void SelectingABoundCellLoadsItsFieldAndAnythingElseClearsIt()
        {
            using (var host = new TestHost())
            {
                string output = host.Run("select Summary!B1");
                Assert.Contains("field:  -> MarketValue", output);
                Assert.Contains("value:  -> 250,000", output);
                Assert.Contains("*MarketValue", output);
                Assert.Equal("C1", host.Data.TreePanelModel.CurControlId);

                host.Run("select Summary!A1");
                Assert.Null(host.Data.EditorModel.CurField);
                Assert.Equal("-1", host.Data.TreePanelModel.CurControlId);
            }
        }

        [Fact]
        public void MergedBlocksAndMappedNames()
        {
            using (var host = new TestHost())
            {
                host.Run("select Summary!B5:C5");
                Assert.Equal("PropertyName", host.Data.EditorModel.CurField.FieldName);
                host.Run("select Summary!A5:B5");
                Assert.Null(host.Data.EditorModel.CurField);

                host.Run("select Summary!B4");
                Assert.Equal("Address", host.Data.EditorModel.CurField.FieldName);
                Assert.Equal("C4", host.Data.TreePanelModel.CurControlId);
            }
        }
    }
}

/*
 * Checks how cell edits travel. A value set in a bound cell is stored in the local EFields table
 * as the field formats it, then sent to the server and the hub. Edits to unbound cells, or made
 * while offline, change nothing. Formula results are sent as they recalculate, and an error result
 * keeps the last value. Two units are also tested on their own: ConflictFinder's comparison by
 * field type, and WorksheetTracker's call for a rebind when rows move.
 */
using ElbeZo_Office_Plugin_Library.Common;
using ElbeZo_Office_Plugin_Library.Model;
using TalvaVex.Common;
using Xunit;

namespace TalvaVex.Tests
{
    public class EditTests
    {
        [Fact]
        public void EditedBoundCellsReachTheDatabaseAndTheServer()
        {
            using (var host = new TestHost())
            {
                host.Run("set Summary!A1 Worth");
                host.Run("set Summary!B4 14 Low Rd");
                Assert.Equal("14 Low Rd", host.FieldValue("AD", "1"));
                Assert.Contains("14 Low Rd", host.Calls);
                host.Run("select Summary!B4");
                Assert.Equal("14 Low Rd", host.Data.EditorPanelVM.Value);

                host.Run("set Summary!B1 300000");
                // The number is stored with the thousands separator that the field displays, so
                // 300000 becomes 300,000.
                Assert.Equal("300,000", host.FieldValue("MV", "1"));
                Assert.Equal("300,000", host.Data.NamedRangeValues["AF.C1.Valuations.1.MV1.MarketValue"]);
                Assert.Contains("hub ChangedChunks", host.Calls);

                host.Run("set Rooms!B2:B3 25");
                Assert.Equal("25", host.FieldValue("Area", "R1"));
                Assert.Equal("25", host.FieldValue("Area", "R2"));
                Assert.Contains("UpdateUpdatedDate", host.Calls);

                // B4 holds R3's area, 14, so the formula gives R1 the area 28. Setting B4 to 15
                // recalculates it to 30, and that result is stored as well.
                host.Run("formula Rooms!B2 =B4*2");
                Assert.Equal("28", host.FieldValue("Area", "R1"));
                host.Run("set Rooms!B4 15");
                Assert.Equal("30", host.FieldValue("Area", "R1"));

                host.Run("deleterow Rooms!A3");
                Assert.False(host.Data.NamedRangeValues.ContainsKey("AF.ARR2.so_Rooms.R2.AreaR2.Area"));
                Assert.True(host.Data.NamedRangeValues.ContainsKey("AF.ARR3.so_Rooms.R3.AreaR3.Area"));
            }
        }

        [Fact]
        public void EditsOutsideBoundCellsOrWhileOfflineDoNothing()
        {
            using (var host = new TestHost())
            {
                host.Run("set Summary!A1 Value");
                Globals.Ribbons.MainRibbon.shared.Online = false;
                host.Run("set Summary!B1 1");
                Globals.Ribbons.MainRibbon.shared.Online = true;
                Assert.Equal("250,000", host.FieldValue("MV", "1"));
                Assert.Equal(0, host.Rows("select * from EFields where _Record_Action = 'A'").Count);
            }
        }

        [Fact]
        public void AFormulaResultIsSentOnlyWhenItChangesAndIsNoError()
        {
            using (var host = new TestHost())
            {
                host.Run("formula Rooms!B2 =B3/B4");
                host.Run("set Rooms!B4 4");
                Assert.Equal("5", host.FieldValue("Area", "R1"));
                // B3 holds 20, so B4 = 4 gives 5 and B4 = 5 gives 4. Division by zero shows
                // #DIV/0! in the cell, but the stored value stays 5.
                host.Run("set Rooms!B4 0");
                Assert.Equal("#DIV/0!", host.Text("Rooms!B2"));
                Assert.Equal("5", host.FieldValue("Area", "R1"));
                host.Run("set Rooms!B4 5");
                Assert.Equal("4", host.FieldValue("Area", "R1"));
            }
        }

        [Fact]
        public void ConflictsCompareAsTheFieldsTypeShowsThem()
        {
            var number = new FieldBase { DataType = "Number" };
            // Numbers compare once the format's separator is taken out, so 250,000 and 250000
            // match under Comma while 250,001 does not. Dates compare as dates whatever their
            // text. Strings ignore outer spaces but not case.
            Assert.False(ConflictFinder.IsConflict("250,000", "250000", number, "Comma"));
            Assert.True(ConflictFinder.IsConflict("250,001", "250000", number, "Comma"));
            Assert.False(ConflictFinder.IsConflict("250 000", "250000", number, "Space"));
            var date = new FieldBase { DataType = "Date" };
            Assert.False(ConflictFinder.IsConflict("12 Mar 2024", "2024-03-12", date, ""));
            Assert.True(ConflictFinder.IsConflict("13 Mar 2024", "12 Mar 2024", date, ""));
            var text = new FieldBase { DataType = "String" };
            Assert.False(ConflictFinder.IsConflict(" Kitchen ", "Kitchen", text, ""));
            Assert.True(ConflictFinder.IsConflict("kitchen", "Kitchen", text, ""));
        }

        [Fact]
        public void TheSheetTrackerAsksForARebindWhenRowsOrColumnsChange()
        {
            using (var host = new TestHost())
            {
                var tracker = new WorksheetTracker();
                var sheet = host.Excel.App.ActiveWorkbook.Worksheets["Rooms"];
                // The first Update records the sheet and reports None. A value change, even in F9,
                // also gives None. Deleting or inserting a whole row gives Rebind.
                Assert.Equal(WorksheetTracker.SheetTracker.SheetAction.None, tracker.Update(sheet));
                sheet.get_Range("B3").Value = 1.0;
                Assert.Equal(WorksheetTracker.SheetTracker.SheetAction.None, tracker.Update(sheet));
                sheet.get_Range("A3").EntireRow.Delete();
                Assert.Equal(WorksheetTracker.SheetTracker.SheetAction.Rebind, tracker.Update(sheet));
                sheet.get_Range("F9").Value = 1.0;
                Assert.Equal(WorksheetTracker.SheetTracker.SheetAction.None, tracker.Update(sheet));
                sheet.get_Range("A2").EntireRow.Insert();
                Assert.Equal(WorksheetTracker.SheetTracker.SheetAction.Rebind, tracker.Update(sheet));
            }
        }
    }
}

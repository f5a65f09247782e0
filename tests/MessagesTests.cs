/*
 * Publishes event aggregator messages and checks each handler's effect on the tree pane, the
 * sheet, the editor panel and the server. It also checks that value changes reach the hub and that
 * removing an object closes its workbook. Typing into a bound cell formats, stores and sends the
 * value, while typing into an unbound one changes nothing.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ClosedXML.Excel;
using System.Linq;
using ElbeZo_Office_Plugin_Library.Common;
using Xunit;

namespace TalvaVex.Tests
{
    public class MessagesTests
    {
        [Fact]
        public void EachMessageHasItsHandlersEffect()
        {
            using (var host = new TestHost())
            {
                var pane = host.Excel.AddIn.CustomTaskPanes.Single(p => p.Title == "ElbeZo Tree Panel");
                EventAggregator.ev.GetEvent<JobMessage<int>>().Publish(450);
                Assert.Equal(450, pane.Width);
                EventAggregator.ev.GetEvent<RibbonShowHideMessage>().Publish(false);
                Assert.False(pane.Visible);

                host.Run("select Summary!B1");
                host.Run("type 275000");
                Assert.Equal("275,000", host.Text("Summary!B1"));
                Assert.Equal("275,000", host.FieldValue("MV", "1"));
                Assert.Contains("\"AF.C1.Valuations.1.MV1.MarketValue\":\"275,000\"", host.Calls);
                host.Run("select Summary!A1");
                host.Run("type 1");
                Assert.Equal("275,000", host.Text("Summary!B1"));

                EventAggregator.ev.GetEvent<EmptyFieldSelectedMessage>().Publish("ValuationsTN1");
                Assert.Equal("Freehold", host.Data.EditorPanelVM.Value);

                string picture = Path.Combine(Path.GetDirectoryName(host.Workbook), "p.png");
                new Bitmap(2, 2).Save(picture, ImageFormat.Png);
                EventAggregator.ev.GetEvent<ImageDraggedMessage>().Publish(new List<string> { picture });
                Assert.Contains("UploadFile", host.Calls);
                Assert.Equal("", host.Data.EditorPanelVM.Message);
                // Stopping the server closes its listener, so the second upload's request fails.
                host.Server.Stop();
                EventAggregator.ev.GetEvent<ImageDraggedMessage>().Publish(new List<string> { picture });
                Assert.Contains("could not be uploaded", host.Data.EditorPanelVM.Message);
                host.Excel.App.ActiveWorkbook.Save();
                // ClosedXML reads the saved file back to count the pictures on the Summary sheet.
                Assert.Equal(2, new XLWorkbook(host.Workbook).Worksheet("Summary").Pictures.Count);
            }
        }

        [Fact]
        public void ChangedValuesAreSentToTheHub()
        {
            using (var host = new TestHost())
            {
                host.Run("set Summary!B1 300000");
                Assert.Contains("\"AF.C1.Valuations.1.MV1.MarketValue\":\"300,000\"", host.Calls);
                // The first change sends every field value, including R1's unchanged area of 12.
                // After the log is cleared, a later change sends an object holding only the
                // changed value.
                Assert.Contains("\"AF.ARR1.so_Rooms.R1.AreaR1.Area\":\"12\"", host.Calls);
                host.Server.Calls.Clear();
                host.Run("set Rooms!B2 13");
                Assert.Contains("{\"AF.ARR1.so_Rooms.R1.AreaR1.Area\":\"13\"}", host.Calls);
            }
        }

        [Fact]
        public void RemoveObjectClosesTheTemplateAndForgetsItsData()
        {
            using (var host = new TestHost())
            {
                host.Excel.AddIn.RemoveObject("101-5");
                Assert.Equal(0, host.Excel.App.Workbooks.Count);
                host.Run("open " + host.Workbook);
                // The reopened workbook's row menu lacks Add Rooms, so after RemoveObject the
                // add-in no longer knows that table.
                Assert.DoesNotContain("Add Rooms", host.Run("rightclick Rooms!A3"));
            }
        }
    }
}

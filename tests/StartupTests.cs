/*
 * Starts the host without opening the workbook. It checks the ribbon's selected valuer and, after
 * jobs are loaded, the template list. It then opens the workbook and quits. Console output is
 * captured around quit to check that no error is printed. A ValueChangedMessage published after
 * quit must leave Summary!B1 unchanged, which shows the handlers were let go.
 */
using System;
using System.IO;
using ElbeZo_Office_Plugin_Library.Common;
using Xunit;

namespace TalvaVex.Tests
{
    public class StartupTests
    {
        [Fact]
        public void StartupJoinsExcelsEventsAndShutdownLetsGo()
        {
            using (var host = new TestHost(false))
            {
                Assert.Equal("Jane Valuer", Globals.Ribbons.MainRibbon.cboValuers.SelectedItem.Label);
                Globals.Ribbons.MainRibbon.shared.LoadJobs("V1", 0);
                Assert.Equal("", Globals.Ribbons.MainRibbon.shared.currentTemplate);
                Assert.Equal(1, Globals.Ribbons.MainRibbon.cboTemplate.Items.FindIndex(i => i.Tag.ToString() == "5"));
                Assert.Contains("pane ElbeZo Tree Panel: tree:  -> Valuation", host.Run("open " + host.Workbook));
                host.Run("select Summary!B1");

                var console = Console.Out;
                var output = new StringWriter();
                Console.SetOut(output);
                host.Run("quit");
                Console.SetOut(console);
                Assert.DoesNotContain("Error", output.ToString());

                EventAggregator.ev.GetEvent<ValueChangedMessage>().Publish("1");
                Assert.Equal("250,000", host.Text("Summary!B1"));
            }
        }
    }
}

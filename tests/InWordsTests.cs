/*
 * Checks ProcessInWords after a job and scenario are loaded. The market value's words fill
 * Summary!B7 and a Calculate call reaches the server. An empty value leaves the Areas cells empty.
 * Processing Tenure changes neither the workbook's names nor B7.
 */
using Xunit;

namespace TalvaVex.Tests
{
    public class InWordsTests
    {
        [Fact]
        public void AFieldsValueInWordsGoesIntoItsInWordsCells()
        {
            using (var host = new TestHost())
            {
                var ribbon = Globals.Ribbons.MainRibbon;
                ribbon.shared.LoadJobs("V1", 0);
                ribbon.shared.LoadScenarios(101);
                var workbook = host.Excel.App.ActiveWorkbook;

                host.Excel.AddIn.ProcessInWords("MarketValue", workbook, "250000").Wait();
                Assert.Equal("Two Hundred Fifty Thousand", host.Text("Summary!B7"));
                Assert.Contains("Calculate", host.Calls);

                host.Excel.AddIn.ProcessInWords("AreaMovementOfYears", workbook, "").Wait();
                Assert.Equal("", host.Text("Areas!C10"));
                Assert.Equal("", host.Text("Areas!D10"));

                string before = host.Run("names");
                host.Excel.AddIn.ProcessInWords("Tenure", workbook, "12").Wait();
                Assert.Equal(before, host.Run("names"));
                Assert.Equal("Two Hundred Fifty Thousand", host.Text("Summary!B7"));
            }
        }
    }
}

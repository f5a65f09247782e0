/*
 * Builds a throwaway environment for each test and turns text commands into text answers.
 * Settings.Default, SharedData and the event aggregator are static, so the assembly runs its tests
 * one at a time. Each host points the settings at its own files and port before the Excel program
 * starts. Disposing the host quits Excel and then stops the server.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using ElbeZo_Office_Plugin_Library.Common;
using ExcelHost;
using TalvaVex;
using TalvaVex.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalvaVex.Tests
{
    // The Excel program with the add-in started on a fresh copy of the sample database and workbook,
    // and the server stand-in on a free localhost port.
    public sealed class TestHost : IDisposable
    {
        public readonly string Workbook;
        public readonly Server Server;
        public readonly ExcelProgram Excel;

        public TestHost(bool open = true)
        {
            // Each host gets a new temporary folder, so database and workbook copies never clash
            // between tests.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The path is set before sample.sql runs, since SqlCeHelper works on the database
            // named by LocalDbPath.
            Settings.Default.LocalDbPath = Path.Combine(dir, "talvavex.db");
            SqlCeHelper._ExecNonQuery(File.ReadAllText("sample/sample.sql"));
            Workbook = Path.Combine(dir, "Job.xlsx");
            File.Copy("sample/Job.xlsx", Workbook);
            // Port 0 lets the system pick a free loopback port. The listener is stopped at once so
            // the server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string url = "http://localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            // The server is seeded from the same database file, so its store starts with the rows
            // the add-in holds locally.
            Server = Server.Start(url, Settings.Default.LocalDbPath);
            Settings.Default.ServerUrl = url;
            Settings.Default.HubUrl = url + "signalr";
            Excel = new ExcelProgram();
            if (open)
            {
                Run("open " + Workbook);
            }
        }

        public WorkbookData Data => SharedData.workbookData;

        public string Run(string command)
        {
            return Excel.Run(command);
        }

        public string Text(string address)
        {
            return Run("get " + address).Trim();
        }

        public string Calls => string.Join("\n", Server.Calls);

        public DataRowCollection Rows(string sql, params object[] args)
        {
            return SqlCeHelper._ExecDataSet(sql, args).Tables[0].Rows;
        }

        public string FieldValue(string fieldId, string keyId)
        {
            return Rows("select Value from EFields where FieldID = @p0 and KeyID = @p1", fieldId, keyId)[0][0].ToString();
        }

        public void Dispose()
        {
            Run("quit");
            Server.Stop();
        }
    }
}

// Stands in for the add-in's server (web service and SignalR 2 hub, long polling) with an in-memory store, seeded with
// the tables of the SQLite file it is given at its start.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

public class Server
{
    public List<string> Calls = new List<string>();
    HttpListener _listener = new HttpListener();
    ManualResetEvent _stopped = new ManualResetEvent(false);
    DataSet _store = new DataSet();
    Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();
    Dictionary<string, string> _dates = new Dictionary<string, string>();
    int _ids;

    public static void Main(string[] args)
    {
        Start(args.Length > 0 ? args[0] : "http://localhost:8085/", args.Length > 1 ? args[1] : null);
        Thread.Sleep(Timeout.Infinite);
    }

    public static Server Start(string prefix, string data = null)
    {
        var s = new Server();
        if (data != null)
        {
            using (var conn = new SqliteConnection("Data Source=" + data))
            {
                var tables = new DataTable();
                new SqliteDataAdapter("select name from sqlite_master where type = 'table'", conn).Fill(tables);
                foreach (DataRow t in tables.Rows)
                {
                    new SqliteDataAdapter("select * from [" + t[0] + "]", conn).Fill(s._store, t[0].ToString());
                }
            }
        }
        s._listener.Prefixes.Add(prefix);
        s._listener.Start();
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    HttpListenerContext c = s._listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => s.Handle(c));
                }
            }
            catch
            {
            }
        }) { IsBackground = true }.Start();
        return s;
    }

    public void Stop()
    {
        _stopped.Set();
        _listener.Close();
    }

    void Log(string line)
    {
        lock (Calls)
        {
            Calls.Add(line);
        }
        Console.WriteLine(line);
    }

    static DataSet Read(string xml)
    {
        var ds = new DataSet();
        ds.ReadXml(new StringReader(xml));
        return ds;
    }

    static string Xml(DataSet ds)
    {
        var w = new StringWriter();
        ds.WriteXml(w, XmlWriteMode.WriteSchema);
        return w.ToString();
    }

    string Merge(DataSet ds)
    {
        var said = new List<string>();
        foreach (DataTable t in ds.Tables)
        {
            DataTable s = _store.Tables[t.TableName] ?? _store.Tables.Add(t.TableName);
            foreach (DataColumn col in t.Columns.Cast<DataColumn>().Where(x => !s.Columns.Contains(x.ColumnName)))
            {
                s.Columns.Add(col.ColumnName, col.DataType);
            }
            // Rows are keyed by the first column, and ID, FieldID, KeyID where the table has them; the change log is only added to.
            string[] keys = new[] { s.Columns[0].ColumnName, "ID", "FieldID", "KeyID" }.Where(t.Columns.Contains).Distinct().ToArray();
            foreach (DataRow r in t.Rows)
            {
                DataRow old = t.TableName == "UserLog" ? null : s.Rows.Cast<DataRow>().FirstOrDefault(x => keys.All(k => x[k].ToString() == r[k].ToString()));
                if (t.Columns.Contains("_Record_Action") && r["_Record_Action"].ToString() == "D")
                {
                    said.Add((old == null ? "no row " : "deleted ") + t.TableName + " " + r[0]);
                    old?.Delete();
                    s.AcceptChanges();
                    continue;
                }
                if (old == null)
                {
                    s.Rows.Add(old = s.NewRow());
                }
                foreach (DataColumn col in t.Columns)
                {
                    old[col.ColumnName] = r[col];
                }
            }
            said.Add(t.TableName + " " + t.Rows.Count + " rows");
        }
        return string.Join(", ", said);
    }

    void Handle(HttpListenerContext c)
    {
        HttpListenerRequest q = c.Request;
        string path = q.Url.AbsolutePath, job = q.QueryString["jobId"], answer = "", note = "";
        try
        {
            var body = new MemoryStream();
            q.InputStream.CopyTo(body);
            string text = Encoding.UTF8.GetString(body.ToArray());
            lock (_store)
            {
                switch (path.Substring(path.LastIndexOf('/') + 1))
                {
                    case "SendMobileData":
                        answer = note = "OK: " + Merge(Read(text));
                        break;
                    case "SaveMobileRecord":
                        DataSet ds = Read(text);
                        foreach (DataTable t in ds.Tables)
                        {
                            foreach (DataRow r in t.Rows.Cast<DataRow>().Where(x => x[0].ToString() == ""))
                            {
                                r[0] = t.Columns[0].DataType == typeof(string) ? "N" + ++_ids : ++_ids;
                            }
                        }
                        note = Merge(ds);
                        answer = Xml(ds);
                        break;
                    case "UploadFile":
                        note = job + "/" + q.QueryString["name"] + " " + body.Length + " bytes";
                        answer = "OK";
                        if (body.Length == 0)
                        {
                            c.Response.StatusCode = 400;
                            answer = "Empty file";
                        }
                        else
                        {
                            _files[job + "/" + q.QueryString["name"]] = body.ToArray();
                        }
                        break;
                    case "UpdateUpdatedDate":
                        answer = note = _dates[job] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        break;
                    case "Calculate":
                        answer = note = "Calculated " + job + "/" + q.QueryString["scenarioId"];
                        break;
                    case "DownloadJob":
                        var found = new DataSet();
                        foreach (DataTable t in _store.Tables.Cast<DataTable>().Where(x => x.TableName != "UserLog"))
                        {
                            found.Merge(t.Rows.Cast<DataRow>().Where(x => t.Columns.Contains("JobID") && x["JobID"].ToString() == job).ToArray());
                        }
                        note = found.Tables.Count + " tables";
                        answer = Xml(found);
                        break;
                    case "calls":
                        answer = string.Join("\n", Calls);
                        break;
                    // Negotiation gives a fixed JSON body. Its connection token and id are one new
                    // GUID, and TryWebSockets is false, so the client keeps to a transport such as
                    // long polling. Unlike a SignalR server, the stub keeps no connection state
                    // after the answer.
                    case "negotiate":
                        string id = Guid.NewGuid().ToString();
                        note = id;
                        answer = "{\"Url\":\"/signalr\",\"ConnectionToken\":\"" + id + "\",\"ConnectionId\":\"" + id
                            + "\",\"KeepAliveTimeout\":null,\"DisconnectTimeout\":8.0,\"ConnectionTimeout\":110.0,\"TryWebSockets\":false,\"ProtocolVersion\":\""
                            + q.QueryString["clientProtocol"] + "\",\"TransportConnectTimeout\":5.0,\"LongPollDelay\":0.0}";
                        break;
                    case "connect":
                        answer = "{\"C\":\"1\",\"S\":1,\"M\":[]}";
                        break;
                    case "start":
                        answer = "{\"Response\":\"started\"}";
                        break;
                    case "ping":
                        answer = "{\"Response\":\"pong\"}";
                        break;
                    // A hub call is only logged. Regexes cut the method name and argument array
                    // out of the form-encoded data field, and the reply carries just the
                    // invocation id I. No hub method runs and no result comes back, as a SignalR
                    // hub's would.
                    case "send":
                        string data = Uri.UnescapeDataString(Regex.Match(text, "data=([^&]*)").Groups[1].Value.Replace('+', ' '));
                        note = "hub " + Regex.Match(data, "\"M\":\"([^\"]*)").Groups[1].Value + " " + Regex.Match(data, @"""A"":(\[.*\])").Groups[1].Value;
                        answer = "{\"I\":\"" + Regex.Match(data, "\"I\":\"?(\\d+)").Groups[1].Value + "\"}";
                        break;
                    case "abort":
                        break;
                    // Poll and reconnect set answer to null so that the wait below runs. A poll
                    // never delivers a message here: it ends after five seconds with an empty
                    // list, or with a null answer once Stop is called. A SignalR 2 server sends
                    // the messages addressed to the connection.
                    case "poll":
                    case "reconnect":
                        answer = null;
                        break;
                    default:
                        c.Response.StatusCode = 404;
                        break;
                }
            }
            if (answer == null)
            {
                // A poll waits for messages (there are none) until the server stops.
                answer = _stopped.WaitOne(5000) ? null : "{\"C\":\"1\",\"M\":[]}";
            }
        }
        catch (Exception ex)
        {
            c.Response.StatusCode = 500;
            answer = note = "failed: " + ex.Message;
        }
        try
        {
            Log(q.HttpMethod + " " + path + " " + note);
            byte[] b = Encoding.UTF8.GetBytes(answer);
            c.Response.ContentType = "text/plain; charset=utf-8";
            c.Response.OutputStream.Write(b, 0, b.Length);
            c.Response.Close();
        }
        catch
        {
            c.Response.Abort();
        }
    }
}

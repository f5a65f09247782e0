// Stand-in for Excel itself: hosts the add-in on one UI thread and turns typed commands into Excel's events.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using TalvaVex;

namespace ExcelHost
{
    public class ExcelProgram
    {
        public ExcelProgram()
        {
            WindowsFormsSynchronizationContext.AutoInstall = false;
            SynchronizationContext.SetSynchronizationContext(new UiContext());
            App = new Microsoft.Office.Interop.Excel.Application();
            AddIn = new ThisAddIn();
            AddIn.OnStartup(App);
        }

        public Microsoft.Office.Interop.Excel.Application App { get; }
        public ThisAddIn AddIn { get; }

        public string Run(string command)
        {
            var wb = App.ActiveWorkbook;
            var before = Snapshot();
            var output = new StringBuilder();
            string line = command.Trim();
            int space = line.IndexOf(' ');
            string verb = space < 0 ? line : line.Substring(0, space);
            string tail = space < 0 ? "" : line.Substring(space + 1).Trim();
            int cut = tail.IndexOf(' ', tail.StartsWith("'") ? tail.IndexOf("'!") + 1 : 0);
            string address = cut < 0 ? tail : tail.Substring(0, cut);
            string text = cut < 0 ? "" : tail.Substring(cut + 1).Trim();
            Range r;
            try
            {
                switch (verb)
                {
                    case "open":
                        App.Workbooks.Open(tail);
                        break;
                    case "select":
                        r = Find(address);
                        r.Select();
                        // Selecting a range in Excel raises SheetSelectionChange by itself, but
                        // Select in this stub only records the selection, so the event is raised
                        // by hand.
                        App.OnSheetSelectionChange(r.Worksheet, r);
                        break;
                    case "set":
                        r = Find(address);
                        // Text that parses as a number is stored as a number read with the
                        // invariant culture; Excel reads typed entry with the user's locale and
                        // also recognizes dates and booleans.
                        r.Value = text == "" ? null : double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : (object)text;
                        break;
                    case "formula":
                        r = Find(address);
                        r.Formula = text;
                        break;
                    case "deleterow":
                        Find(address).EntireRow.Delete();
                        break;
                    case "rightclick":
                        r = Find(address);
                        r.Select();
                        // Excel raises SheetBeforeRightClick on a user's right-click; here it is
                        // raised by hand before the Cell menu's captions are listed.
                        App.OnSheetBeforeRightClick(r.Worksheet, r);
                        output.Append(string.Concat(Menu().Select(c => "menu: " + c.Caption + "\n")));
                        break;
                    case "click":
                        var entry = Menu().Find(c => c.Caption == tail);
                        output.Append(entry == null ? "no such entry\n" : "");
                        entry?.Execute();
                        break;
                    case "type":
                        var box = AddIn.CustomTaskPanes.SelectMany(p => p.Control.Controls.Find("value", true)).First();
                        box.Text = tail;
                        typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new KeyEventArgs(Keys.Enter) });
                        break;
                    case "get":
                        output.AppendLine(Find(address).Text);
                        break;
                    case "names":
                        output.Append(string.Concat(App.ActiveWorkbook.Names.Cast<Name>().Select(n => n.Name + " " + n.RefersTo + "\n")));
                        break;
                    case "close":
                        App.ActiveWorkbook.Close();
                        break;
                    case "quit":
                        AddIn.OnShutdown();
                        break;
                    default:
                        return "commands: open <path>, select|get|deleterow|rightclick <address>, set <address> <text>, formula <address> <=formula>, click <caption>, type <text> (the task pane's value, then Enter), names, close, quit\n";
                }
            }
            catch (Exception e)
            {
                output.AppendLine("error: " + e.Message);
            }
            for (int i = 0; i < 30; i++)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(20);
            }
            output.Append(UiContext.Errors);
            UiContext.Errors.Clear();
            var after = Snapshot();
            foreach (var key in before.Keys.Union(after.Keys))
            {
                before.TryGetValue(key, out var old);
                after.TryGetValue(key, out var now);
                if ((old ?? "") != (now ?? "") && (wb == App.ActiveWorkbook || key.StartsWith("pane ")))
                {
                    output.AppendLine(key + ": " + old + " -> " + now);
                }
            }
            return output.ToString();
        }

        Range Find(string address)
        {
            int i = address.LastIndexOf('!');
            var ws = i < 0 ? App.ActiveWorkbook.ActiveSheet : App.ActiveWorkbook.Worksheets[address.Substring(0, i).Trim('\'')];
            return ws.get_Range(address.Substring(i + 1));
        }

        List<CommandBarControl> Menu()
        {
            var menu = App.CommandBars["Cell"].Controls;
            return Enumerable.Range(1, menu.Count).Select(i => menu[i]).ToList();
        }

        Dictionary<string, string> Snapshot()
        {
            var d = new Dictionary<string, string>();
            if (App.ActiveWorkbook != null)
            {
                foreach (Worksheet ws in App.ActiveWorkbook.Worksheets)
                {
                    foreach (Range c in ws.UsedRange.Cells)
                    {
                        if (c.Text != "")
                        {
                            d[ws.Name + "!" + c.Address.Replace("$", "")] = c.Text;
                        }
                    }
                }
            }
            foreach (var pane in AddIn.CustomTaskPanes)
            {
                Walk("pane " + pane.Title + ": ", pane.Control, d);
            }
            return d;
        }

        void Walk(string prefix, Control c, Dictionary<string, string> d)
        {
            string key = prefix + (c.Name == "" ? c.GetType().Name : c.Name);
            while (d.ContainsKey(key))
            {
                key += "'";
            }
            d[key] = c is TreeView t ? Nodes(t.Nodes) : c.Text;
            foreach (Control child in c.Controls)
            {
                Walk(prefix, child, d);
            }
        }

        static string Nodes(TreeNodeCollection nodes)
        {
            return string.Join(", ", nodes.Cast<TreeNode>().Select(n => (n.TreeView.SelectedNode == n ? "*" : "") + n.Text + (n.Nodes.Count > 0 ? " (" + Nodes(n.Nodes) + ")" : "")));
        }

        // Runs continuations on the UI thread and reports what they throw (Mono's message loop drops it).
        class UiContext : SynchronizationContext
        {
            public static StringBuilder Errors = new StringBuilder();
            SynchronizationContext ui = new WindowsFormsSynchronizationContext();

            public override void Post(SendOrPostCallback d, object state)
            {
                ui.Post(s =>
                {
                    try
                    {
                        d(s);
                    }
                    catch (Exception e)
                    {
                        Errors.AppendLine("error: " + e.Message);
                    }
                }, state);
            }
        }

        [STAThread]
        public static void Main(string[] args)
        {
            var excel = new ExcelProgram();
            if (args.Length > 0)
            {
                Console.Write(excel.Run("open " + args[0]));
            }
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                Console.Write(excel.Run(line));
            }
            Console.Write(excel.Run("quit"));
            Environment.Exit(0);
        }
    }
}

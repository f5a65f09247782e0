// Stand-in for Excel's Workbook and Sheets (Microsoft.Office.Interop.Excel) over a ClosedXML XLWorkbook.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public class Workbook
    {
        internal XLWorkbook X;
        internal List<Worksheet> L;

        internal Workbook(Application app, string path)
        {
            Application = app;
            FullName = path;
            X = new XLWorkbook(path);
            L = X.Worksheets.Select(w => new Worksheet(this, w)).ToList();
            ActiveSheet = L.FirstOrDefault(w => w.X.TabActive) ?? L[0];
        }

        public Application Application { get; }
        public string FullName { get; }
        public string Name => Path.GetFileName(FullName);
        public Names Names => new Names(this, null);
        public Sheets Worksheets => new Sheets(L);
        public Sheets Sheets => new Sheets(L);
        public Worksheet ActiveSheet { get; internal set; }
        /// <summary>
        /// No edit clears Saved in this stub, so it stays true after changes, while Excel sets it
        /// to false.
        /// </summary>
        public bool Saved { get; set; } = true;
        public DocumentProperties CustomDocumentProperties => new DocumentProperties(X.CustomProperties);

        /// <summary>
        /// The workbook closes without saving or prompting; Excel asks before it closes a workbook
        /// with unsaved changes.
        /// </summary>
        public void Close()
        {
            var all = Application.Workbooks.L;
            all.Remove(this);
            if (Application.ActiveWorkbook == this)
            {
                Application.ActiveWorkbook = all.LastOrDefault();
            }
            X.Dispose();
        }

        public void Save()
        {
            X.Save();
            Saved = true;
        }

        public void Activate()
        {
            Application.ActiveWorkbook = this;
        }

        public Range get_Range(object cell1, object cell2 = null)
        {
            return ActiveSheet.get_Range(cell1);
        }

        internal Worksheet Sheet(IXLWorksheet w)
        {
            return L.First(s => s.X == w);
        }
    }

    public class Sheets : IEnumerable
    {
        List<Worksheet> L;

        internal Sheets(List<Worksheet> l)
        {
            L = l;
        }

        public int Count => L.Count;
        public Worksheet this[object index] => index is int i ? L[i - 1] : L.First(s => s.Name == (string)index);

        public IEnumerator GetEnumerator()
        {
            return L.GetEnumerator();
        }
    }
}

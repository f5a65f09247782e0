// Stand-in for Excel's object model (Microsoft.Office.Interop.Excel) over ClosedXML: the application and its events.
using System.Collections.Generic;
using System.IO;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public delegate void AppEvents_WorkbookOpenEventHandler(Workbook Wb);
    public delegate void AppEvents_SheetBeforeRightClickEventHandler(object Sh, Range Target, ref bool Cancel);
    public delegate void AppEvents_SheetChangeEventHandler(object Sh, Range Target);
    public delegate void AppEvents_SheetSelectionChangeEventHandler(object Sh, Range Target);
    public delegate void AppEvents_SheetCalculateEventHandler(object Sh);

    public enum XlMousePointer
    {
        xlDefault = -4143,
        xlNorthwestArrow = 1,
        xlWait = 2,
        xlIBeam = 3
    }

    public class Application
    {
        public Application()
        {
            Workbooks = new Workbooks(this);
        }

        public event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
        public event AppEvents_SheetBeforeRightClickEventHandler SheetBeforeRightClick;
        public event AppEvents_SheetChangeEventHandler SheetChange;
        public event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
        public event AppEvents_SheetCalculateEventHandler SheetCalculate;

        public Workbooks Workbooks { get; }
        public Workbook ActiveWorkbook { get; internal set; }
        public dynamic ActiveSheet => ActiveWorkbook?.ActiveSheet;
        public Range Selection => ActiveWorkbook?.ActiveSheet.Sel;
        public Range ActiveCell => Selection?[1, 1];
        public Names Names => ActiveWorkbook.Names;
        public CommandBars CommandBars { get; } = new CommandBars();
        public WorksheetFunction WorksheetFunction { get; } = new WorksheetFunction();
        public LanguageSettings LanguageSettings { get; } = new LanguageSettings();
        public XlMousePointer Cursor { get; set; } = XlMousePointer.xlDefault;

        public Range Intersect(Range a, Range b)
        {
            return a.Sheet != b.Sheet || !a.R.Intersects(b.R) ? null : new Range(a.Sheet, a.Sheet.X.Range(a.R.Intersection(b.R)));
        }

        /// <summary>
        /// This stub does nothing here; Excel recalculates all open workbooks.
        /// </summary>
        public void Calculate()
        {
        }

        public object Evaluate(string expression)
        {
            return ActiveWorkbook.X.Evaluate(expression);
        }

        public void OnWorkbookOpen(Workbook wb)
        {
            WorkbookOpen?.Invoke(wb);
        }

        /// <summary>
        /// Excel raises its events itself, but in this stub each one is raised only when its On
        /// method is called.
        /// </summary>
        public bool OnSheetBeforeRightClick(Worksheet sh, Range target)
        {
            bool cancel = false;
            SheetBeforeRightClick?.Invoke(sh, target, ref cancel);
            return cancel;
        }

        public void OnSheetChange(Worksheet sh, Range target)
        {
            SheetChange?.Invoke(sh, target);
        }

        public void OnSheetSelectionChange(Worksheet sh, Range target)
        {
            SheetSelectionChange?.Invoke(sh, target);
        }

        public void OnSheetCalculate(Worksheet sh)
        {
            SheetCalculate?.Invoke(sh);
        }
    }

    public class Workbooks
    {
        Application app;
        internal List<Workbook> L = new List<Workbook>();

        internal Workbooks(Application a)
        {
            app = a;
        }

        public int Count => L.Count;
        public Workbook this[int index] => L[index - 1];

        // A workbook that is open already is only activated.
        public Workbook Open(string path)
        {
            var wb = L.Find(w => w.FullName == Path.GetFullPath(path));
            if (wb != null)
            {
                wb.Activate();
                return wb;
            }
            wb = new Workbook(app, Path.GetFullPath(path));
            L.Add(wb);
            wb.Activate();
            app.OnWorkbookOpen(wb);
            return wb;
        }
    }

    public class WorksheetFunction
    {
        public bool IsError(Range r)
        {
            return System.Array.IndexOf(Range.Errors, r.V) >= 0;
        }

        public dynamic Index(Range r, int row, int col)
        {
            return r[row, col];
        }
    }
}

using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;

namespace TalvaVex.Common
{
    // Remembers each sheet's used rows and columns, to tell when rows or columns were inserted or deleted.
    public class WorksheetTracker
    {
        public class SheetTracker
        {
            public enum SheetAction
            {
                None,
                Rebind
            }

            public int Rows;
            public int Columns;
        }

        private readonly Dictionary<string, SheetTracker> _sheets = new Dictionary<string, SheetTracker>();

        public SheetTracker.SheetAction Update(Worksheet sheet)
        {
            Range used = sheet.UsedRange;
            var now = new SheetTracker { Rows = used.Row + used.Rows.Count, Columns = used.Column + used.Columns.Count };
            string key = sheet.Name;
            bool changed = _sheets.TryGetValue(key, out SheetTracker seen) && (seen.Rows != now.Rows || seen.Columns != now.Columns);
            _sheets[key] = now;
            return changed ? SheetTracker.SheetAction.Rebind : SheetTracker.SheetAction.None;
        }
    }
}

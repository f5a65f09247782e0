using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Excel;

namespace TalvaVex.Common
{
    // Remembers the cells that the workbook's names point at on each sheet, to tell when rows or columns were inserted or
    // deleted: a cell that a name pointed at is pointed at no more. Values typed anywhere, and names added, are no such change.
    public class WorksheetTracker
    {
        public class SheetTracker
        {
            public enum SheetAction
            {
                None,
                Rebind
            }

            public HashSet<string> Places;
        }

        private readonly Dictionary<string, SheetTracker> _sheets = new Dictionary<string, SheetTracker>();

        public SheetTracker.SheetAction Update(Worksheet sheet)
        {
            var now = new SheetTracker
            {
                Places = new HashSet<string>(((Workbook)sheet.Parent).Names.Cast<Name>().Select(n => n.RefersTo)
                    .Where(r => r.StartsWith("=" + sheet.Name + "!") || r.StartsWith("='" + sheet.Name + "'!")))
            };
            string key = sheet.Name;
            bool changed = _sheets.TryGetValue(key, out SheetTracker seen) && !seen.Places.IsSubsetOf(now.Places);
            _sheets[key] = now;
            return changed ? SheetTracker.SheetAction.Rebind : SheetTracker.SheetAction.None;
        }
    }
}

// Stand-in for Excel's Name and Names (Microsoft.Office.Interop.Excel) over ClosedXML's defined names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public class _Name
    {
        internal IXLNamedRange N;
        internal Workbook B;
        internal Worksheet S;
        internal IXLRange T => N.Ranges.FirstOrDefault();

        public string Name
        {
            get => N.Name;
            set => N.Name = value;
        }

        public string NameLocal => N.Name;
        public string RefersTo => "=" + N.RefersTo;
        public string Value => RefersToRange.Text;
        public dynamic Parent => S ?? (object)B;

        public Range RefersToRange
        {
            get
            {
                var t = N.Ranges.First();
                return new Range(B.Sheet(t.Worksheet), t);
            }
        }

        public string RefersToR1C1
        {
            get
            {
                var a = RefersToRange.R.RangeAddress;
                string f = "R" + a.FirstAddress.RowNumber + "C" + a.FirstAddress.ColumnNumber;
                string l = "R" + a.LastAddress.RowNumber + "C" + a.LastAddress.ColumnNumber;
                return "=" + Range.Q(a.Worksheet.Name) + "!" + f + (f == l ? "" : ":" + l);
            }
        }

        public void Delete()
        {
            N.Delete();
        }
    }

    public class Name : _Name
    {
    }

    public class Names : IEnumerable
    {
        Workbook B;
        Worksheet S;

        internal Names(Workbook b, Worksheet s)
        {
            B = b;
            S = s;
        }

        internal List<Name> All
        {
            get
            {
                var l = S == null ? B.X.NamedRanges.Select(n => new Name { N = n, B = B }).ToList() : new List<Name>();
                foreach (var w in S == null ? B.L : new List<Worksheet> { S })
                {
                    l.AddRange(w.X.NamedRanges.Select(n => new Name { N = n, B = B, S = w }));
                }
                return l;
            }
        }

        public int Count => All.Count;

        public Name Item(string name)
        {
            // A name that is not found gives null in this stub, unlike Excel, where Item raises an
            // error.
            return All.FirstOrDefault(n => string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase)) ?? (S == null ? null : B.Names.Item(name));
        }

        public Name Add(string name, object refersTo)
        {
            var c = S == null ? B.X.NamedRanges : S.X.NamedRanges;
            var n = c.Add(name, refersTo is Range r ? Range.Q(r.Sheet.Name) + "!" + r.Address : ((string)refersTo).TrimStart('='));
            return new Name { N = n, B = B, S = S };
        }

        public IEnumerator GetEnumerator()
        {
            return All.GetEnumerator();
        }
    }
}

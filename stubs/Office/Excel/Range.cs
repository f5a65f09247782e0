// Stand-in for Excel's Range and Comment (Microsoft.Office.Interop.Excel) over a ClosedXML range.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using ClosedXML.Excel;
using ClosedXML.Excel.CalcEngine.Exceptions;
using ExcelNumberFormat;

namespace Microsoft.Office.Interop.Excel
{
    public class Range : IEnumerable
    {
        internal static string[] Errors = { "#NULL!", "#DIV/0!", "#VALUE!", "#REF!", "#NAME?", "#NUM!", "#N/A" };
        internal IXLRange R;
        internal Worksheet Sheet;
        int kind;

        internal Range(Worksheet sheet, IXLRange r, int k = 0)
        {
            Sheet = sheet;
            R = r;
            kind = k;
        }

        public Application Application => Sheet.Application;
        public Worksheet Worksheet => Sheet;
        public int Row => R.RangeAddress.FirstAddress.RowNumber;
        public int Column => R.RangeAddress.FirstAddress.ColumnNumber;
        public Range Rows => new Range(Sheet, R, 1);
        public Range Columns => new Range(Sheet, R, 2);
        public Range Cells => new Range(Sheet, R);
        public Range EntireRow => EntireRows(Row, R.RowCount());
        public int Count => kind == 1 ? R.RowCount() : kind == 2 ? R.ColumnCount() : R.RowCount() * R.ColumnCount();
        public Range this[int row, int col] => new Range(Sheet, R.Cell(row, col).AsRange());
        public Range this[int index] => kind == 1 ? new Range(Sheet, R.Row(index).AsRange()) : kind == 2 ? new Range(Sheet, R.Column(index).AsRange())
            : this[(index - 1) / R.ColumnCount() + 1, (index - 1) % R.ColumnCount() + 1];
        public dynamic Name => Sheet.Book.Names.All.FirstOrDefault(n => K(n.T) == K(R)) ?? throw new COMException("The range has no name.");
        public Comment Comment => C.HasComment ? new Comment { T = C.Comment.Text } : null;
        public bool HasFormula => C.HasFormula;
        public string Address => Cells.Count == 1 ? C.Address.ToStringFixed() : R.RangeAddress.ToStringFixed();
        IXLCell C => R.FirstCell();

        /// <summary>
        /// Only sheet names that contain a space are quoted here; Excel also quotes names with
        /// other characters, such as a hyphen.
        /// </summary>
        internal static string Q(string sheet)
        {
            return sheet.Contains(" ") ? "'" + sheet + "'" : sheet;
        }

        static string K(IXLRange r)
        {
            return r?.RangeAddress.ToStringFixed(XLReferenceStyle.A1, true);
        }

        internal object V
        {
            get
            {
                try
                {
                    return C.Value;
                }
                catch (Exception e)
                {
                    return e is DivisionByZeroException ? "#DIV/0!" : e is NameNotRecognizedException ? "#NAME?" : e is NoValueAvailableException ? "#N/A"
                        : e is CellReferenceException ? "#REF!" : e is NumberException ? "#NUM!" : "#VALUE!";
                }
            }
        }

        public string Formula
        {
            get => C.HasFormula ? "=" + C.FormulaA1 : C.GetString();
            set
            {
                R.FormulaA1 = value;
                Changed(this);
            }
        }

        public dynamic Value
        {
            get => "".Equals(V) ? null : V;
            set
            {
                R.Value = value ?? "";
                Changed(this);
            }
        }

        public dynamic Value2 => V is DateTime d ? d.ToOADate() : Value;

        public string Text
        {
            get
            {
                object v = V;
                if (v is bool b)
                {
                    return b ? "TRUE" : "FALSE";
                }
                if (v is string s)
                {
                    return s;
                }
                // The number is formatted with the invariant culture, while Excel formats with the
                // system's locale settings.
                var format = (string)C.GetType().GetMethod("GetFormat", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(C, null);
                return new NumberFormat(format).Format(v, CultureInfo.InvariantCulture);
            }
        }

        public dynamic MergeCells
        {
            get
            {
                var m = R.Worksheet.MergedRanges.Where(x => x.Intersects(R)).ToList();
                return m.Count == 0 ? false : m.Count == 1 && m[0].Contains(R) ? true : (object)DBNull.Value;
            }
        }

        public void set_Value(object missing, object value)
        {
            Value = value;
        }

        public void Clear()
        {
            R.Clear();
            Changed(this);
        }

        // Excel raises SheetChange, then SheetCalculate, for every change, made by a user or by code.
        void Changed(Range target)
        {
            Application.OnSheetChange(Sheet, target);
            Application.OnSheetCalculate(Sheet);
        }

        Range EntireRows(int first, int count)
        {
            return new Range(Sheet, Sheet.X.Range(first, 1, first + count - 1, XLHelper.MaxColumnNumber));
        }

        /// <summary>
        /// The shift argument is ignored and every row the range spans is deleted whole, unlike
        /// Excel, which shifts only the range's own cells.
        /// </summary>
        public void Delete(object shift = null)
        {
            int first = Row, last = Row + R.RowCount() - 1;
            foreach (Name n in Sheet.Book.Names)
            {
                var t = n.T;
                if (t != null && t.Worksheet == R.Worksheet && t.RangeAddress.FirstAddress.RowNumber >= Row && t.RangeAddress.LastAddress.RowNumber <= last)
                {
                    n.N.RefersTo = "#REF!";
                }
            }
            Sheet.X.Rows(first, last).Delete();
            Changed(EntireRows(first, last - first + 1));
        }

        /// <summary>
        /// Whole rows are inserted above the range and shift is ignored; Excel inserts cells
        /// matching the range's shape.
        /// </summary>
        public void Insert(object shift = null)
        {
            int first = Row, count = R.RowCount();
            Sheet.X.Row(first).InsertRowsAbove(count);
            Changed(EntireRows(first, count));
        }

        public void Select()
        {
            Sheet.Activate();
            Sheet.Sel = this;
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 1; i <= Count; i++)
            {
                yield return this[i];
            }
        }
    }

    public class Comment
    {
        internal string T;

        public string Text()
        {
            return T;
        }
    }
}

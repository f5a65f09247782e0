// Stand-in for Excel's Worksheet (Microsoft.Office.Interop.Excel) over a ClosedXML worksheet.
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public class Worksheet
    {
        internal IXLWorksheet X;
        internal Workbook Book;
        internal Range Sel;

        internal Worksheet(Workbook book, IXLWorksheet x)
        {
            Book = book;
            X = x;
            Sel = new Range(this, x.Range("A1"));
        }

        public Application Application => Book.Application;
        public object Parent => Book;
        public string Name => X.Name;
        /// <summary>
        /// This stub gives the sheet's name, while Excel's code name is a separate property that
        /// keeps its value when the sheet is renamed.
        /// </summary>
        public string CodeName => X.Name;
        public int Index => X.Position;
        public Names Names => new Names(Book, this);
        /// <summary>
        /// This stub always gives an empty array, whatever the sheet holds.
        /// </summary>
        public CustomProperty[] CustomProperties => new CustomProperty[0];
        public Range Rows => new Range(this, All, 1);
        public Range Columns => new Range(this, All, 2);
        public Range Cells => new Range(this, All);
        public Range UsedRange => new Range(this, X.RangeUsed() ?? X.Range("A1"));
        IXLRange All => X.Range(1, 1, XLHelper.MaxRowNumber, XLHelper.MaxColumnNumber);

        public Range get_Range(object cell1, object cell2 = null)
        {
            if (cell1 is Range a)
            {
                return new Range(this, X.Range(a.R.FirstCell(), (cell2 as Range ?? a).R.LastCell()));
            }
            var n = Names.Item((string)cell1);
            return n != null ? n.RefersToRange : new Range(this, X.Range((string)cell1));
        }

        public Pictures Pictures()
        {
            return new Pictures { S = this };
        }

        public void Activate()
        {
            Book.Activate();
            Book.ActiveSheet = this;
        }
    }

    public class Pictures
    {
        internal Worksheet S;

        public void Insert(string Filename)
        {
            S.X.AddPicture(Filename).MoveTo(S.Sel.R.FirstCell());
        }
    }

    public class CustomProperty
    {
        public string Name { get; set; }
        public dynamic Value { get; set; }
    }
}

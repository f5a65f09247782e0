using Microsoft.Office.Interop.Excel;

namespace TalvaVex.Common
{
    // A bound formula cell, the value last sent for it and its tag.
    public struct VPCell
    {
        public Range CellRef;
        public string Value;
        public string Name;
    }
}

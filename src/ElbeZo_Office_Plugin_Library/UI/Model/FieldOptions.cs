using Microsoft.Office.Interop.Excel;

namespace ElbeZo_Office_Plugin_Library.UI.Model
{
    public static class FieldOptions
    {
        // A formula cell keeps its formula: the add-in does not write over it.
        public static bool CanWriteToRange(Range range)
        {
            return !range.HasFormula;
        }
    }
}

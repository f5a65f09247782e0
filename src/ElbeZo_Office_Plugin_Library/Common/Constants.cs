/*
 * Table names the library shares for fields, sub-objects, leases and sales, plus a model name and
 * the English (UK) language id.
 */
namespace ElbeZo_Office_Plugin_Library.Common
{
    public static class Constants
    {
        public const string FL_TABLE_NAME = "EFields";
        public const string SO_TABLE_NAME = "SubObjects";
        public const string RENT_TABLE_NAME = "LeaseCapture";
        public const string SALE_TABLE_NAME = "TblSalesCapture";
        public const string CURRENT_NAMED_MODEL = "templateSheet";
        public const int ENGLISH_UK_LANGUAGE = 2057;
    }
}

/*
 * Whether a field has a cell in the workbook: UnAssigned or Ok.
 */
namespace ElbeZo_Office_Plugin_Library.Enum
{
    public enum FieldControlState
    {
        UnAssigned,
        Ok
    }
}

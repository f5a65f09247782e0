/*
 * Decides whether a cell's text differs from a stored value. Numbers are compared by value once
 * group separators are removed, dates are compared as dates, and anything that fails to parse is
 * compared as trimmed text.
 */
using System;
using System.Globalization;
using ElbeZo_Office_Plugin_Library.Model;

namespace ElbeZo_Office_Plugin_Library.Common
{
    public static class ConflictFinder
    {
        // True when the cell's text is another value than the old one, compared as the field's data type.
        public static bool IsConflict(string docText, string oldValue, FieldBase field, string cardNumberFormatMode)
        {
            string a = (docText ?? "").Trim(), b = (oldValue ?? "").Trim();
            if (field.DataType == "Number")
            {
                // The mode picks the group separator: "Space" is a blank, "Dot" a period, and any
                // other mode a comma. For example, under Dot the text "1.234,5" becomes "1234.5".
                string group = cardNumberFormatMode == "Space" ? " " : cardNumberFormatMode == "Dot" ? "." : ",";
                if (decimal.TryParse(Number(a, group), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal x)
                    && decimal.TryParse(Number(b, group), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal y))
                {
                    return x != y;
                }
            }
            else if (field.DataType.Contains("Date") && DateTime.TryParse(a, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d)
                && DateTime.TryParse(b, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime e))
            {
                return d != e;
            }
            // Also reached when either side fails to parse, so "abc" against "1" is compared as
            // text. Null and blank both count as "".
            return a != b;
        }

        private static string Number(string text, string group)
        {
            // No-break spaces are removed as well, whatever the mode.
            text = text.Replace(group, "").Replace("\u00a0", "");
            return group == "." ? text.Replace(',', '.') : text;
        }
    }
}

/*
 * Helpers for the workbook's values: Transform swaps each digit between 0-9 and Chinese numerals,
 * SanitizeValue strips placeholders, UpdateCertainValue puts a value into a field record and
 * matches it to the field's option list, and GetAddressedRangeAdjustments maps an R1C1 address to
 * the numbered field bound on that row or column.
 */
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Excel;

namespace ElbeZo_Office_Plugin_Library.Common
{
    public static class Functions
    {
        private const string Digits = "0123456789";
        private const string ChineseDigits = "〇一二三四五六七八九";

        // Mode 0: digits to Chinese numerals; any other mode: back to digits.
        public static string Transform(string value, int mode)
        {
            return Transform(value, mode == 0);
        }

        public static string Transform(string value, string mode)
        {
            // A mode that does not parse reads as 0 and so converts to Chinese.
            return Transform(value, mode.ToInt());
        }

        public static string Transform(string value, bool toChinese)
        {
            string from = toChinese ? Digits : ChineseDigits, to = toChinese ? ChineseDigits : Digits;
            // 零 is first turned into 〇 so that both zero forms convert; characters outside the
            // source set pass through, e.g. "2024年" gives "二〇二四年".
            return new string(value.Replace('零', '〇').Select(c => from.IndexOf(c) < 0 ? c : to[from.IndexOf(c)]).ToArray());
        }

        // Drops "{...}" placeholders.
        public static string SanitizeValue(string value)
        {
            // Only braced spans go: "a{x}b" gives "ab", and a "{" with no closing "}" stays.
            return Regex.Replace(value, @"\{[^}]*\}", "");
        }

        // Writes the value into the record; a value of the field's option list takes the list's spelling.
        public static void UpdateCertainValue(DataTable table, string value, string existKeyID, string jobId, ref string optionListData)
        {
            DataRow row = table.Rows[0];
            string list = row["OptionListId"].ToString();
            if (list != "")
            {
                // The lookup table is loaded on first use only.
                if (LookupHelper.Lookups == null)
                {
                    LookupHelper.LoadLookupTableData();
                }
                var values = LookupHelper.Lookups.Rows.Cast<DataRow>().Where(r => r["OptionListId"].ToString() == list)
                    .Select(r => r["Value"].ToString()).ToList();
                optionListData = string.Join("|", values);
                // The match trims and ignores case, so " yes" becomes the list's "Yes"; a value
                // not on the list is kept as typed.
                value = values.FirstOrDefault(v => string.Equals(v, value.Trim(), StringComparison.OrdinalIgnoreCase)) ?? value;
            }
            row["Value"] = value;
        }

        // The adjustment (the n of the field "<prefix><n>") whose cell is on the addressed in-words range's row
        // (its column for sales); fieldName gets that field's name, "" when there is none.
        public static int GetAddressedRangeAdjustments(string prefix, Workbook workbook, Worksheet worksheet, string address, string fieldName,
            bool isSales, out string fieldNameOut)
        {
            Match m = Regex.Match(address, @"R(\d+)C(\d+)");
            int row = m.Groups[1].Value.ToInt(), col = m.Groups[2].Value.ToInt();
            foreach (var pair in SharedData.workbookData.Tags2Names)
            {
                string[] p = pair.Key.Split('.');
                // A tag part "Adj3" with prefix "Adj" gives n = "3"; "Adjx" or a missing part
                // gives no n, and the first matching tag wins.
                string n = p.Length > 5 && p[5].StartsWith(prefix) ? p[5].Substring(prefix.Length) : "";
                Range r = n != "" && n.All(char.IsDigit) ? workbook.Names.Item(pair.Value)?.RefersToRange : null;
                if (r != null && r.Worksheet.Name == worksheet.Name && (isSales ? r.Column == col : r.Row == row))
                {
                    fieldNameOut = p[5];
                    return n.ToInt();
                }
            }
            fieldNameOut = "";
            return 0;
        }
    }
}

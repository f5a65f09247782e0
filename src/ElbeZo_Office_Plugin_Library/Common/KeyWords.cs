/*
 * Derives a field's in-words name prefix and turns a value into English words with the ToWords
 * extension.
 */
using TalvaVex;

namespace ElbeZo_Office_Plugin_Library.Common
{
    public static class KeyWords
    {
        // "AreaMovementOfYears3" -> "AreaMovementOfYears": the start of the field's in-words names.
        public static string GetFieldPrefix(string fieldName)
        {
            return fieldName.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
        }

        public static string BuildWordValue(string value)
        {
            // A JobID that is not an integer is passed as 0.
            return value.ToWords(Settings.Default.JobID.ToInt());
        }
    }
}

using System;
using System.Globalization;

namespace ElbeZo_Office_Plugin_Library.Common
{
    public static class StringExtensions
    {
        private static readonly string[] Ones = ("Zero One Two Three Four Five Six Seven Eight Nine Ten Eleven Twelve Thirteen Fourteen Fifteen"
            + " Sixteen Seventeen Eighteen Nineteen").Split(' ');
        private static readonly string[] Tens = "- - Twenty Thirty Forty Fifty Sixty Seventy Eighty Ninety".Split(' ');
        private static readonly string[] Scales = { "Billion", "Million", "Thousand", "Hundred" };
        private static readonly long[] Sizes = { 1000000000, 1000000, 1000, 100 };

        public static int ToInt(this string value)
        {
            return int.TryParse(value, out int n) ? n : 0;
        }

        // "0": the whole value; "1" to "3": that word of it, "" when it has fewer words.
        public static string TransformValue(this string value, string part)
        {
            int n = part.ToInt();
            string[] words = value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return n == 0 ? value : n <= words.Length ? words[n - 1] : "";
        }

        // Letters packed as "bCupcasegen" words lost their capital: give it back.
        public static string Unpack(this string value)
        {
            return value.ToUpperInvariant();
        }

        // The number in English words (the jobs carry no language); text that is not a number stays as it is.
        public static string ToWords(this string value, int jobId)
        {
            if (!decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal d))
            {
                return value;
            }
            return Words((long)Math.Truncate(d));
        }

        private static string Words(long n)
        {
            if (n < 0)
            {
                return "Minus " + Words(-n);
            }
            if (n < 20)
            {
                return Ones[n];
            }
            if (n < 100)
            {
                return Tens[n / 10] + (n % 10 > 0 ? " " + Ones[n % 10] : "");
            }
            int i = Array.FindIndex(Sizes, size => n >= size);
            return Words(n / Sizes[i]) + " " + Scales[i] + (n % Sizes[i] > 0 ? " " + Words(n % Sizes[i]) : "");
        }
    }
}

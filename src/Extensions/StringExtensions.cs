using System.Collections.Generic;
using System.Linq;

namespace TeltaLix.Extensions {
    public static class StringExtensions {
        /// <summary>
        /// Breaks the source string s into lines and returns the lines as string array.
        /// </summary>
        /// <remarks>
        /// If s is null or an empty string, GetLines returns an empty string array.
        /// </remarks>
        /// <param name="len">
        /// specifies the required count of returned elements.
        /// -1 means: length of the returned array can be variable. if GetLines() extracts more lines from s, then these lines are returned.
        /// >0: specifies the length of the returned array. If the actual line count is higher, then the surplus lines of s are truncated.
        /// If the actual line count is smaller, then the output array is padded with empty strings. s = "line1\nline2"; s.GetLines(1) returns { "line1" }; s.GetLines(4) return { "line1", "line2", "", "" }
        /// </param>
        public static string[] GetLines(this string s, int len = -1) {
            if (string.IsNullOrEmpty(s))
                return new string[0];

            // Converting CRLF first keeps a '\r' from staying at the end of each line after
            // splitting on '\n'.
            s = s.Replace("\r\n", "\n"); // for windows based documents
            // Trailing newlines are dropped, so "a\nb\n\n" gives { "a", "b" } rather than two
            // extra empty lines.
            s = s.RTrim("\n");

            return s.TokenList("\n", len);
        }

        /// <summary>
        /// Splits the string s with character seperator and returns the resulting string array
        /// </summary>
        /// <param name="len">
        /// specifies the required count of returned elements. 
        /// -1 means: length of the returned array can be variable. if TokenList() extracts more tokens from source string s, then these tokens are returned.
        /// >0: specifies the length of the returned array. If the actual token count is higher, then the surplus tokens of s are truncated. 
        /// If the actual token count is smaller, then the output array is padded with empty strings.
        /// </param>
        /// <param name="skipEmpty">
        /// if true  skip all tokens with length zero from the result string array. if false (default), empty tokens are counted in the output array.
        /// </param>
        public static string[] TokenList(this string s, string sep, int len = -1, bool skipEmpty = false) {
            // With len of 1 or more, a null or empty s still returns len empty strings, e.g. len 3
            // gives { "", "", "" }.
            if (string.IsNullOrEmpty(s) && len < 1)
                return new string[0];

            if (s == null) s = "";
            // Each character of sep is a separate separator, not the whole string.
            if (sep == null) sep = "., ()[]+-_;:\r\n\t";

            var ar = new List<string>();
            ar.AddRange(s.Split(sep.ToCharArray()));

            if (skipEmpty) {
                // Walks backwards so RemoveAt does not shift entries still to be checked.
                for (var i = ar.Count - 1; i >= 0; --i)
                    if (ar[i] == "")
                        ar.RemoveAt(i);
            }

            // Empty tokens are already removed here, so len counts only kept tokens. len 0 returns
            // an empty array.
            if (len > -1) {
                // truncate surplus entries
                if (ar.Count > len)
                    ar.RemoveRange(len, ar.Count - len);
                // or fill missing entries
                else
                    for (var i = ar.Count; i < len; ++i)
                        ar.Add("");
            }

            return ar.ToArray();
        }

        /// <summary>
        /// Removes a string from the end of this string, repeatedly
        /// This method tries to truncate repeated occurences of string trim as often as possible.
        /// s.RTrim("\n") is the same as s.TrimEnd('\n')
        /// </summary>
        public static string RTrim(this string s, string trim) {
            // s and trim must not be null.
            var i = s.Length;
            if (i == 0)
                return "";
            var l = trim.Length;
            // An empty trim never enters the loop and returns s unchanged. "xxx".RTrim("xx")
            // removes one copy and leaves "x".
            for (var n = s.Length; l > 0 && n >= l; n -= l) {
                if (s.Substring(i - l, l) == trim)
                    i -= l;
                else
                    break;
            }

            return s.Substring(0, i);
        }
    }
}

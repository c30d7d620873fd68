using System.Collections.Generic;
using System.Linq;

namespace MWLib
{
    /// <summary>
    /// Helpers for the script lines the editor writes.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Longest description kept in a macro's tag comment.
        /// </summary>
        public const int TagLength = 30;

        /// <summary>
        /// The line indented by tabs tabs.
        /// </summary>
        public static string AddTabTo(this string s, int tabs)
        {
            return new string('\t', tabs) + s;
        }

        /// <summary>
        /// The line indented by tabs tabs, as a comment when comment is set.
        /// </summary>
        public static string AddTabTo(this string s, int tabs, bool comment)
        {
            return new string('\t', tabs) + (comment ? "'" : "") + s;
        }

        public static IEnumerable<string> AddTabTo(this List<string> lines, int tabs)
        {
            return lines.Select(l => l.AddTabTo(tabs));
        }

        /// <summary>
        /// Number of tabs the line starts with.
        /// </summary>
        public static int CountTabsStr(this string s)
        {
            int n = 0;
            while (n < s.Length && s[n] == '\t')
                n++;
            return n;
        }

        /// <summary>
        /// A description short enough for a tag: cut to TagLength characters, ending in "...".
        /// </summary>
        public static string TruncateTag(this string s)
        {
            if (s == null || s.Length <= TagLength)
                return s;
            return s.Substring(0, TagLength - 3) + "...";
        }
    }
}

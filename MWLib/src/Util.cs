using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace MWLib
{
    /// <summary>
    /// General helpers: hex bytes, numbers, paths, script lines.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// A two-digit hex byte ("3F") as a byte.
        /// </summary>
        public static byte HexToBin(string hex)
        {
            return Convert.ToByte(hex.Trim(), 16);
        }

        public static string BinToHex(byte b)
        {
            return b.ToString("X2");
        }

        public static int BinaryToDecimal(string binary)
        {
            return Convert.ToInt32(binary, 2);
        }

        public static bool IsNumeric(string s)
        {
            long n;
            return long.TryParse(s, out n);
        }

        /// <summary>
        /// The largest number among values (a leading '*' is ignored), as text; "" when none is
        /// a number.
        /// </summary>
        public static string MaxValue(IList<string> values)
        {
            long max = long.MinValue;
            foreach (string v in values)
            {
                long n;
                if (long.TryParse(v.TrimStart('*'), out n) && n > max)
                    max = n;
            }
            return max == long.MinValue ? "" : max.ToString();
        }

        /// <summary>
        /// The digits of s, e.g. "12" from "-m12m-".
        /// </summary>
        public static string ExtractNumbers(string s)
        {
            return Regex.Replace(s, "[^0-9]", "");
        }

        public static int[] ByteArrayToIntArray(byte[] bytes)
        {
            return bytes.Select(b => (int)b).ToArray();
        }

        public static bool CompareArray(int[] a, int[] b)
        {
            if (a == null || b == null)
                return a == b;
            return a.SequenceEqual(b);
        }

        public static string RemoveDoubleQuotes(string s)
        {
            return s.Replace("\"", "");
        }

        public static string TrimLeadingWhiteSpaces(string s)
        {
            return s.TrimStart();
        }

        public static string TrimTrailingWhiteSpaces(string s)
        {
            return s.TrimEnd();
        }

        /// <summary>
        /// The parts joined into one path.
        /// </summary>
        public static string BuildFilePath(params string[] parts)
        {
            return Path.Combine(parts);
        }

        /// <summary>
        /// A running process of this name, or null.
        /// </summary>
        public static Process GetProcess(string processName)
        {
            return Process.GetProcessesByName(processName).FirstOrDefault();
        }

        /// <summary>
        /// A script split into its lines (scripts use CR LF).
        /// </summary>
        public static List<string> SplitScrLines(string script)
        {
            return new List<string>(Regex.Split(script ?? "", "\r\n"));
        }

        /// <summary>
        /// The device memory form of a key's macro on one layer: press length, release length,
        /// then the press bytes and the release bytes ("00 00" when both are empty).
        /// </summary>
        public static void BuildLayerMacro(string press, string release, ref string macro)
        {
            string[] p = (press ?? "").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string[] r = (release ?? "").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            List<string> bytes = new List<string>() { BinToHex((byte)p.Length), BinToHex((byte)r.Length) };
            bytes.AddRange(p);
            bytes.AddRange(r);
            macro = string.Join(" ", bytes.ToArray());
        }

        private static readonly string unshifted = "abcdefghijklmnopqrstuvwxyz1234567890\r\u001b\b\t -=[]\\\0;'`,./";
        private static readonly string shifted = "ABCDEFGHIJKLMNOPQRSTUVWXYZ!@#$%^&*()\r\u001b\b\t _+{}|\0:\"~<>?";
        private static readonly string keypad = "/*-+\r1234567890.";

        /// <summary>
        /// The character (US layout) of a HID keyboard usage; 0xED + usage for the shifted key.
        /// -1 when the key types no character (the non-US key 0x32 included).
        /// </summary>
        public static int HidToAscii(int hidUsage)
        {
            bool shift = hidUsage >= 0xED;
            int usage = shift ? hidUsage - 0xED : hidUsage;
            if (usage >= 0x04 && usage < 0x04 + unshifted.Length)
            {
                char c = shift ? shifted[usage - 0x04] : unshifted[usage - 0x04];
                return c == '\0' ? -1 : c;
            }
            if (!shift && usage >= 0x54 && usage < 0x54 + keypad.Length)
                return keypad[usage - 0x54];
            return -1;
        }
    }
}

using System;
using System.Runtime.InteropServices;
using System.Text;
using MW3r.Tools;

namespace MW3r.Utilities
{
    /// <summary>
    /// Gives the text a key types in the current keyboard layout.
    /// </summary>
    public static class KeyboardHelper
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int ToUnicodeEx(uint wVirtKey, uint wScanCode, byte[] lpKeyState, StringBuilder pwszBuff, int cchBuff, uint wFlags, IntPtr dwhkl);

        [DllImport("user32.dll")]
        private static extern IntPtr GetKeyboardLayout(uint idThread);

        /// <summary>
        /// The characters the key types with no modifier held, or an empty string for a key that
        /// types nothing.
        /// </summary>
        public static string VKCodeToUnicode(uint virtualKey, uint scanCode)
        {
            byte[] keyState = new byte[256];
            StringBuilder text = new StringBuilder(8);
            int count = ToUnicodeEx(virtualKey, scanCode, keyState, text, text.Capacity, 0, GetKeyboardLayout(0));
            return (count > 0) ? text.ToString(0, count) : string.Empty;
        }

        /// <summary>
        /// The single printable character the key types, else the name of the virtual key, for
        /// example "a" for A and "Enter" for the Enter key.
        /// </summary>
        public static string GetUnicodeStr(int virtualKey, int scanCode)
        {
            string text = VKCodeToUnicode((uint)virtualKey, (uint)scanCode);
            if (text.Length != 1 || char.IsWhiteSpace(text[0]) || char.IsControl(text[0]))
            {
                text = ((PIKeyVirtualCodes)virtualKey).ToString();
            }
            return text;
        }
    }
}

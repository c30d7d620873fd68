/*
 * Turns hardware macro steps into the space-separated hex byte text sent to a device. Captured key
 * steps go through BuildMacroHex, and script lines go through HWMacroToHex or HWMacroToHexMWII.
 * All three gather tokens in a list and pass it to AppendHex, which extends the caller's string.
 * Keys are found by scan code in the shared hidtoscan table, which the static initialiser builds
 * once, and are written as HID usages. Both script paths share LinesToBytes. It runs one switch
 * for keys, delays, mouse buttons, wheel and raw bytes, then a second switch, for PI3 only,
 * covering LEDs, LCD, buffer, backlight, mouse moves and joystick.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace MWLib
{
    public static partial class MW
    {
        /// <summary>
        /// Scan code (set 1; extended keys as 0x80 + code, e.g. 156 keypad Enter) of each HID
        /// keyboard usage; 0 for a usage that is no key.
        /// </summary>
        public static int[] hidtoscan = BuildHidToScan();

        /// <summary>
        /// Fills a 256-entry table indexed by HID usage, with runs of consecutive usages copied
        /// from small arrays. Every slot no run covers keeps the default 0.
        /// </summary>
        private static int[] BuildHidToScan()
        {
            int[] t = new int[256];
            // a..z
            int[] letters = { 0x1E, 0x30, 0x2E, 0x20, 0x12, 0x21, 0x22, 0x23, 0x17, 0x24, 0x25, 0x26, 0x32,
                              0x31, 0x18, 0x19, 0x10, 0x13, 0x1F, 0x14, 0x16, 0x2F, 0x11, 0x2D, 0x15, 0x2C };
            // Letter usages start at 0x04, so 'a' is usage 0x04 and 'z' is usage 0x1D.
            for (int i = 0; i < letters.Length; i++)
                t[0x04 + i] = letters[i];
            // 1..9, 0
            for (int i = 0; i < 10; i++)
                t[0x1E + i] = 0x02 + i;
            // Enter, Esc, Backspace, Tab, Space, - = [ ] \ # ; ' ` , . / CapsLock
            int[] marks = { 0x1C, 0x01, 0x0E, 0x0F, 0x39, 0x0C, 0x0D, 0x1A, 0x1B, 0x2B, 0x2B, 0x27, 0x28, 0x29, 0x33, 0x34, 0x35, 0x3A };
            // Both the backslash and the '#' slot get scan 0x2B, so two usages share that code.
            for (int i = 0; i < marks.Length; i++)
                t[0x28 + i] = marks[i];
            // F1..F12
            for (int i = 0; i < 10; i++)
                t[0x3A + i] = 0x3B + i;
            // F11 and F12 are set apart because their scan codes do not follow F10's. F1..F10 map
            // to 0x3B..0x44, but F11 is 0x57.
            t[0x44] = 0x57;
            t[0x45] = 0x58;
            // PrintScreen, ScrollLock, Pause, Insert, Home, PageUp, Delete, End, PageDown, Right, Left, Down, Up, NumLock
            int[] nav = { 0xB7, 0x46, 0xC5, 0xD2, 0xC7, 0xC9, 0xD3, 0xCF, 0xD1, 0xCD, 0xCB, 0xD0, 0xC8, 0x45 };
            for (int i = 0; i < nav.Length; i++)
                t[0x46 + i] = nav[i];
            // keypad / * - + Enter 1..9 0 . , non-US \ , Application
            int[] pad = { 0xB5, 0x37, 0x4A, 0x4E, 0x9C, 0x4F, 0x50, 0x51, 0x4B, 0x4C, 0x4D, 0x47, 0x48, 0x49, 0x52, 0x53, 0x56, 0xDD };
            for (int i = 0; i < pad.Length; i++)
                t[0x54 + i] = pad[i];
            // F13..F24
            int[] fx = { 0x64, 0x65, 0x66, 0x67, 0x68, 0x69, 0x6A, 0x6B, 0x6C, 0x6D, 0x6E, 0x76 };
            for (int i = 0; i < fx.Length; i++)
                t[0x68 + i] = fx[i];
            // LCtrl, LShift, LAlt, LWin, RCtrl, RShift, RAlt, RWin
            int[] mods = { 0x1D, 0x2A, 0x38, 0xDB, 0x9D, 0x36, 0xB8, 0xDC };
            for (int i = 0; i < mods.Length; i++)
                t[0xE0 + i] = mods[i];
            return t;
        }

        /// <summary>
        /// HID usage of a scan code; -1 when no usage has it.
        /// </summary>
        private static int ScanToHid(int scanCode)
        {
            // A linear search that returns the lowest usage holding the code. Scan 0x2B therefore
            // gives usage 0x31, never 0x32. An unknown code gives -1, which AddKey then drops.
            for (int i = 1; i < hidtoscan.Length; i++)
            {
                if (hidtoscan[i] == scanCode)
                    return i;
            }
            return -1;
        }

        #region Hardware macro bytes
        /// <summary>
        /// Appends the device bytes of a captured-keys step (PI3 devices): a key press is its HID
        /// usage, a release FE and the usage.
        /// </summary>
        public static void BuildMacroHex(MacroElement me, ref string hex)
        {
            List<string> bytes = new List<string>();
            // Each ScanCodes entry is a pair of scan code and state, where state 1 means press.
            // For example, {0x1E,1} then {0x1E,0} gives "04 FE 04".
            foreach (int[] sc in me.ScanCodes)
                AddKey(bytes, ScanToHid(sc[0]), sc[1] == 1);
            AppendHex(ref hex, bytes);
        }

        /// <summary>
        /// The same for MW2 devices, which take keys in the same form.
        /// </summary>
        public static void BuildMacroHexMWII(MacroElement me, ref string hex)
        {
            BuildMacroHex(me, ref hex);
        }

        /// <summary>
        /// Appends the device bytes of script lines core[start..stop) of a hardware macro (PI3
        /// devices): the HW.* calls, MW3.sendScanCode and MW3.sendUnicodeString, the reverse of
        /// the editor's decoding of device macros. Comment and tag lines add nothing.
        /// </summary>
        public static void HWMacroToHex(List<string> core, object unused, ref string hex, int start, int stop, XKDevice xkd)
        {
            AppendHex(ref hex, LinesToBytes(core, start, stop, xkd, true));
        }

        /// <summary>
        /// The same for MW2 devices: keys, delays, mouse buttons and wheel, and raw bytes.
        /// </summary>
        public static void HWMacroToHexMWII(List<string> core, object unused, ref string hex, int start, int stop, XKDevice xkd)
        {
            AppendHex(ref hex, LinesToBytes(core, start, stop, xkd, false));
        }

        /// <summary>
        /// An empty token list leaves hex untouched. Otherwise the tokens are joined with single
        /// spaces, and one more space is added only when hex already holds text.
        /// </summary>
        private static void AppendHex(ref string hex, List<string> bytes)
        {
            if (bytes.Count == 0)
                return;
            hex = (string.IsNullOrEmpty(hex) ? "" : hex + " ") + string.Join(" ", bytes.ToArray());
        }

        private static string H(int b)
        {
            // The byte cast keeps only the low 8 bits. So 300 gives "2C" and -5 gives "FB", which
            // is how negative mouse and joystick values are encoded.
            return ((byte)b).ToString("X2");
        }

        private static void AddKey(List<string> bytes, int usage, bool press)
        {
            // A negative usage, meaning a scan code with no usage, adds nothing, so unknown keys
            // vanish silently.
            if (usage < 0)
                return;
            if (!press)
                bytes.Add("FE");
            bytes.Add(H(usage));
        }

        /// <summary>
        /// Press and release of the keys that type c (US layout), with shift where needed.
        /// </summary>
        private static void AddChar(List<string> bytes, char c)
        {
            // Tries each usage as an unshifted character and then as a shifted one.
            // Util.HidToAscii at usage + 0xED is taken as the shifted form, and that case is
            // wrapped in presses of usage 0xE1, the left shift slot. A character no usage produces
            // adds no bytes.
            for (int usage = 0; usage < 0xED; usage++)
            {
                if (Util.HidToAscii(usage) == c)
                {
                    AddKey(bytes, usage, true);
                    AddKey(bytes, usage, false);
                    return;
                }
                if (Util.HidToAscii(0xED + usage) == c)
                {
                    AddKey(bytes, 0xE1, true);
                    AddKey(bytes, usage, true);
                    AddKey(bytes, usage, false);
                    AddKey(bytes, 0xE1, false);
                    return;
                }
            }
        }

        /// <summary>
        /// Writes FC, the parameter count, then the parameters. For example, ClearBuffer gives "FC
        /// 01 D1" and SetFlashFrequency(5) gives "FC 02 B4 05".
        /// </summary>
        private static void AddBlock(List<string> bytes, params int[] parameters)
        {
            bytes.Add("FC");
            bytes.Add(H(parameters.Length));
            foreach (int p in parameters)
                bytes.Add(H(p));
        }

        private static List<string> LinesToBytes(List<string> core, int start, int stop, XKDevice xkd, bool pi3)
        {
            List<string> bytes = new List<string>();
            // A stop past the end of core is clamped to the list size. A start at or beyond stop
            // yields no bytes.
            for (int i = start; i < stop && i < core.Count; i++)
            {
                // Only whole trimmed lines of the form HW.name(...) or MW3.name(...) match.
                // Comments, tags and all other lines are skipped. Group 4 is the text inside the
                // parentheses, empty when there are none.
                Match m = Regex.Match(core[i].Trim(), "^(HW|MW3)\\.(\\w+)\\s*(\\((.*)\\))?\\s*$");
                if (!m.Success)
                    continue;
                string call = m.Groups[2].Value;
                List<string> a = SplitArguments(m.Groups[4].Value);
                switch (call)
                {
                    case "sendScanCode":
                        // The argument reads like "30:1,30:0", pairs of decimal scan code and
                        // state. State "1" is a press and anything else a release, so this example
                        // gives "04 FE 04".
                        foreach (string pair in a[0].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            string[] sc = pair.Split(':');
                            AddKey(bytes, ScanToHid(Convert.ToInt32(sc[0])), sc[1].Trim() == "1");
                        }
                        break;
                    case "sendUnicodeString":
                        foreach (char c in a[0])
                            AddChar(bytes, c);
                        break;
                    case "insertDelay":
                        // The delay in milliseconds is stored in tens, using integer division: 250
                        // becomes 25, written as "19".
                        bytes.Add("FD");
                        bytes.Add(H(Convert.ToInt32(a[0]) / 10));
                        break;
                    case "RawHWMacro":
                        // The raw tokens are copied as they are, with no check that they are hex
                        // bytes.
                        bytes.AddRange(a[0].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                        break;
                    case "sendMouseClick":
                        // A false second argument marks a release, so the FE prefix goes first.
                        // The button is its index in the name list: Right pressed gives "F0 01". A
                        // name not in the list gives index -1, written as "FF".
                        if (!Convert.ToBoolean(a[1]))
                            bytes.Add("FE");
                        bytes.Add("F0");
                        bytes.Add(H(Array.IndexOf(new string[] { "Left", "Right", "Middle", "XButton1", "XButton2" }, a[0])));
                        break;
                    case "sendMouseWheel":
                        bytes.Add("F7");
                        bytes.Add(H(Convert.ToInt32(a[0])));
                        break;
                }
                // The second switch runs only for PI3 devices. On MW2 devices the calls below add
                // nothing.
                if (!pi3)
                    continue;
                switch (call)
                {
                    case "LayerToggle":
                        AddBlock(bytes, 0xD5, a[0] == "red" ? 1 : 0);
                        break;
                    case "SetLED":
                        AddBlock(bytes, 0xBA, a[0] == "red" ? 0x80 : 0x40);
                        break;
                    case "SetGreenLED":
                        AddBlock(bytes, 0xB3, 6, Convert.ToInt32(a[0]));
                        break;
                    case "SetRedLED":
                        AddBlock(bytes, 0xB3, 7, Convert.ToInt32(a[0]));
                        break;
                    case "WriteLCD":
                    case "ClearLCD":
                        {
                            // WriteLCD takes the text plus two numbers, and ClearLCD only the two
                            // numbers. The text is cut to 16 characters or padded with spaces
                            // (0x20), so the block always carries 19 parameters, a count of "13".
                            string text = call == "WriteLCD" ? a[0] : "";
                            int n = call == "WriteLCD" ? 1 : 0;
                            List<int> p = new List<int>() { 0xCE, Convert.ToInt32(a[n]), Convert.ToInt32(a[n + 1]) };
                            for (int c = 0; c < 16; c++)
                                p.Add(c < text.Length ? text[c] : 0x20);
                            AddBlock(bytes, p.ToArray());
                        }
                        break;
                    case "SaveBuffer":
                        {
                            List<string> keys = new List<string>();
                            foreach (char c in a[1])
                                AddChar(keys, c);
                            // With no key characters, AB stands in for the keys. Each unshifted
                            // character takes three tokens: for "ab", six key tokens give the
                            // header "FC 08 F1 06".
                            if (keys.Count == 0)
                                keys.Add("AB");
                            bytes.Add("FC");
                            bytes.Add(H(keys.Count + 2));
                            bytes.Add("F1");
                            bytes.Add(H(keys.Count));
                            bytes.AddRange(keys);
                            // Holds the F2 length, 0, the third argument, and then the first
                            // argument's characters. An empty first argument becomes length 3 with
                            // a single AB.
                            List<int> p = new List<int>() { 0xF2, a[0].Length == 0 ? 3 : a[0].Length + 2, 0, Convert.ToInt32(a[2]) };
                            if (a[0].Length == 0)
                                p.Add(0xAB);
                            foreach (char c in a[0])
                                p.Add(c);
                            AddBlock(bytes, p.ToArray());
                        }
                        break;
                    case "BackspaceBuffer":
                        AddBlock(bytes, 0xD0, 0, Convert.ToInt32(a[0]));
                        break;
                    case "ClearBuffer":
                        AddBlock(bytes, 0xD1);
                        break;
                    case "SendBuffer":
                        AddBlock(bytes, 0xCF);
                        break;
                    case "SetFlashFrequency":
                        AddBlock(bytes, 0xB4, Convert.ToInt32(a[0]));
                        break;
                    case "SetAllBacklightLED":
                        AddBlock(bytes, 0xB6, Convert.ToInt32(a[0]), Convert.ToInt32(a[1]) == 0 ? 0 : 0xFF);
                        break;
                    case "SetRowsBacklightLED":
                        AddBlock(bytes, 0xB6, Convert.ToInt32(a[0]), Convert.ToInt32(a[1]));
                        break;
                    case "SetBacklightIntensity":
                        AddBlock(bytes, 0xBB, Convert.ToInt32(a[0]), Convert.ToInt32(a[1]));
                        break;
                    case "IncrementalIntensity":
                        AddBlock(bytes, 0xAD, Convert.ToInt32(a[0]), Convert.ToInt32(a[1]), Convert.ToInt32(a[2]));
                        break;
                    case "SetSingleBacklightLED":
                        {
                            // The backlight is named by its number and bank (1 = the 11000 CIDs);
                            // the device knows it by its index (Val).
                            int cid = (Convert.ToInt32(a[1]) == 1 ? 11000 : 10000) + Convert.ToInt32(a[0]);
                            // If no backlight has the computed CID, no bytes are added for the
                            // line.
                            foreach (XKBacklight bl in xkd.XKControl.XKbacklight)
                            {
                                if (bl.CID == cid)
                                {
                                    AddBlock(bytes, 0xB5, bl.Val, Convert.ToInt32(a[2]));
                                    break;
                                }
                            }
                        }
                        break;
                    case "MouseMoveRelative":
                        // Moves by x then y as signed bytes: (-5, 3) gives "F4 FB F5 03 FE F4 FE
                        // F5".
                        bytes.AddRange(new string[] { "F4", H(Convert.ToInt32(a[0])), "F5", H(Convert.ToInt32(a[1])), "FE", "F4", "FE", "F5" });
                        break;
                    case "MouseMoveAbsoluteHW":
                        {
                            int w = Convert.ToInt32(a[0]);
                            int h = Convert.ToInt32(a[1]);
                            // Width and height are written low byte first: 1920 gives "80 07".
                            bytes.AddRange(new string[] { "F3", "00", "00", "00", "00", "00", H(w), H(w >> 8), H(h), H(h >> 8) });
                        }
                        break;
                    case "sendJoystickButton":
                        bytes.Add("E8");
                        // Buttons are numbered from 1 on the device as index plus 128 for a
                        // release. Button 3 pressed (second argument 1) gives "02", released gives
                        // "82".
                        bytes.Add(H(Convert.ToInt32(a[0]) - 1 + (Convert.ToInt32(a[1]) == 1 ? 0 : 128)));
                        break;
                    case "sendJoystickXY":
                        bytes.AddRange(new string[] { "E9", H(Convert.ToInt32(a[0])), H(Convert.ToInt32(a[1])) });
                        break;
                    case "sendJoystickZr":
                        bytes.AddRange(new string[] { "EA", H(Convert.ToInt32(a[0])) });
                        break;
                    case "sendJoystickHat":
                        {
                            int d = Convert.ToInt32(a[0]);
                            // Direction 0 is sent as 8 and the others move down by one, so 1
                            // becomes 0.
                            bytes.AddRange(new string[] { "EB", H(d == 0 ? 8 : d - 1) });
                        }
                        break;
                    case "sendJoystickDeltaX":
                        // X and Y deltas share the EC prefix, with 00 in the other axis's place.
                        bytes.AddRange(new string[] { "EC", H(Convert.ToInt32(a[0])), "00" });
                        break;
                    case "sendJoystickDeltaY":
                        bytes.AddRange(new string[] { "EC", "00", H(Convert.ToInt32(a[0])) });
                        break;
                    case "sendJoystickDeltaSlider":
                        bytes.AddRange(new string[] { "ED", H(Convert.ToInt32(a[0])) });
                        break;
                    case "sendJoystickZ":
                        bytes.AddRange(new string[] { "EE", H(Convert.ToInt32(a[0])) });
                        break;
                    case "sendJoystickSlider":
                        bytes.AddRange(new string[] { "EF", H(Convert.ToInt32(a[0])) });
                        break;
                    case "Repeat":
                        bytes.Add("FB");
                        break;
                }
            }
            return bytes;
        }

        /// <summary>
        /// The arguments of a call, split at the commas outside quotes, quotes removed.
        /// </summary>
        private static List<string> SplitArguments(string args)
        {
            List<string> result = new List<string>();
            if (string.IsNullOrEmpty(args))
                return result;
            // Each match is one argument. Group 2 is a quoted value without its quotes, group 1 an
            // unquoted value. Group 3 is the comma or the end of input, so an empty group 3 means
            // the last argument was read. For example, "hi, there", 5 gives [hi, there] and [5].
            foreach (Match m in Regex.Matches(args, "\\s*(\"([^\"]*)\"|[^,]*?)\\s*(,|$)"))
            {
                result.Add(m.Groups[2].Success ? m.Groups[2].Value : m.Groups[1].Value);
                if (m.Groups[3].Value == "")
                    break;
            }
            return result;
        }
        #endregion
    }
}

/*
 * Turns a macro held as space-separated two-digit hex bytes into a list of steps: readable labels,
 * or, when forScript is set, groups of an opening tag, a script command and a closing tag. A
 * single pass walks the tokens. FC blocks carry device commands for layers, LEDs, LCD text,
 * backlights and a text buffer; F0, F3 to F7 and E8 to EF are mouse and joystick actions; FD is a
 * delay; every other byte is looked up as a key through hidtoscan. Key presses and releases build
 * up in a pending step until another action, or the end of input, flushes it through AddtoMacros,
 * so a run of keys becomes one step. AA and A0 blocks can also append bytes to LargeKey, and an AA
 * block of type 2 sets blocker and stops decoding. State carries between tokens: FE makes the next
 * key a release, FB adds one Auto Repeat step at the end, and an F1 block fills strBuffer for a
 * later F2 block.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Reflection.Emit;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Text.RegularExpressions;

using MW3r.Tools;

using Microsoft.Win32;
using System.Windows.Forms;
using System.Drawing.Imaging;

using MWLib;

namespace MW3g
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// Returns null for a null or empty macro and a list of steps otherwise. blocker is only
        /// ever set to true and LargeKey is only appended to, so values the caller passes in stay
        /// in place and must already be in the state the caller wants. LargeKey is dereferenced
        /// only by AA and A0 blocks. Any exception during decoding is swallowed further down, so a
        /// malformed macro still returns whatever steps were decoded before the failure.
        /// </summary>
        List<string> AddHWMacro_Pi3(string rawmacro, MWLib.KeyState keyState, bool forScript, ref bool blocker, ref List<byte> LargeKey)
        {
            // A caller must tell this null result apart from an empty list, which the rest of the
            // method can return when nothing is added.
            if (string.IsNullOrEmpty(rawmacro))
            {
                return null;
            }

            List<string> steps = new List<string>();

            // The split is on one space, so each token should be a byte written as two hex digits.
            // Opcodes are matched by ordinal string equality against upper-case text such as "FC"
            // or "D5". A lower-case "fc" matches no opcode branch and is passed to the key lookup
            // in the final else instead.
            string[] tokens = Regex.Split(rawmacro, " ");

            // tempBuilder holds the pending step's display text, keyBuilder its scan-code list and
            // strTempCommand its script line. AddtoMacros flushes all three into steps.
            StringBuilder tempBuilder = null;
            StringBuilder keyBuilder = null;
            string strTempCommand = null;

            // This flag is read only after the loop. An FB anywhere in the macro, however many
            // times it appears, yields exactly one Auto Repeat step at the end. The early return
            // for an unknown key skips that step.
            bool blAutoRepeat = false;
            // This flag is set by FE and cleared either by the next key, which it turns into a
            // release, or by an F0 mouse button.
            bool blRelease = false;

            // strBuffer carries text from an F1 block to a later F2 block. Each F1 overwrites it.
            // If an F2 appears before any F1, the F2 step quotes an empty string.
            string strBuffer = "";

            // The catch at the end swallows everything, including reads past the end of tokens or
            // parameter when a block is shorter than its opcode expects. Decoding then simply
            // stops, and the pending step is flushed after the try.
            try
            {
                // Each branch advances iIndex past the operands it has consumed, and the loop's
                // own increment then steps onto the next opcode. A branch that consumes n operands
                // therefore adds n, not n + 1.
                for (int iIndex = 0; iIndex < tokens.Count(); iIndex++)
                {
                    // An FC block has the form FC, a count byte, then that many parameter tokens.
                    // parameter[0] selects the device command and the rest are its arguments.
                    if (tokens[iIndex] == "FC")
                    {
                        // A run of key presses still pending is flushed first, so it stays a
                        // separate step placed before the device command. The check is on
                        // keyBuilder, which only key tokens fill.
                        if (keyBuilder != null)
                            AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);

                        // HexToBin turns the count token into a byte. For "FC 02 D5 00",
                        // paramCount is 2 and parameter becomes ["D5", "00"].
                        byte paramCount = MWLib.Util.HexToBin(tokens[iIndex + 1]);
                        List<string> parameter = new List<string>();
                        // strRawBlock rebuilds the block's exact text, "FC 02 D5 00" in that
                        // example. Every unhandled FC block below is shown through it as a
                        // RawHWMacro step.
                        string strRawBlock = "FC " + tokens[iIndex + 1];
                        for (int j = 0; j < paramCount; j++)
                        {
                            parameter.Add(tokens[iIndex + 2 + j]);
                            strRawBlock = strRawBlock + " " + tokens[iIndex + 2 + j];
                        }

                        bool blHandled = false;

                        // iStartIndex stays 0 throughout, so parameter[iStartIndex] is always the
                        // sub-command byte. The A0, D0 and F-series offsets below are counted from
                        // it.
                        int iStartIndex = 0;

                        #region Layer
                        // D5 with 00 toggles to the green layer and with 01 to the red layer. Any
                        // other second byte leaves blHandled false, and the block becomes a raw
                        // step.
                        if (parameter[iStartIndex] == "D5")//Device Layer
                        {
                            if (parameter[iStartIndex + 1] == "00")
                            {
                                tempBuilder = new StringBuilder();
                                tempBuilder.Append("Device Layer_1");
                                strTempCommand = "HW.LayerToggle(\"green\")";
                                blHandled = true;
                                AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                                // This skips the count byte plus every parameter. For "FC 02 D5
                                // 00" at iIndex 0 it sets iIndex to 3, and the loop increment
                                // moves to token 4, just past the block.
                                iIndex += (1 + paramCount);
                                continue;
                            }
                            else if (parameter[iStartIndex + 1] == "01")
                            {
                                tempBuilder = new StringBuilder();
                                tempBuilder.Append("Device Layer_2");
                                strTempCommand = "HW.LayerToggle(\"red\")";
                                blHandled = true;
                                AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                                iIndex += (1 + paramCount);
                                continue;
                            }
                        }
                        else if (parameter[iStartIndex] == "AA")//Device BL
                        {
                            // AA is marked handled before its type byte is checked. Types 1 and 3
                            // therefore never become raw steps, and type 2 stops decoding.
                            blHandled = true;
                            // Only types 1 and 3 copy bytes into LargeKey. No step is added to the
                            // list for them.
                            if ((MWLib.Util.HexToBin(parameter[iStartIndex + 1]) == 1) || (MWLib.Util.HexToBin(parameter[iStartIndex + 1]) == 3))
                            {
                                byte bType = MWLib.Util.HexToBin(parameter[iStartIndex + 1]);
                                switch (bType)
                                {
                                    case 0x01:
                                        // Type 1 copies parameter[2] and parameter[3]. The indices
                                        // are absolute rather than offset from iStartIndex. A
                                        // block with fewer than four parameters throws here, and
                                        // the outer catch ends decoding.
                                        for (int i = 2; i < 4; i++)
                                        {
                                            LargeKey.Add(MWLib.Util.HexToBin(parameter[i]));
                                        }
                                        break;
                                    case 0x03:
                                        // Type 3 copies parameter[2] through parameter[5]. Unlike
                                        // A0, there is no check for bytes already present, so
                                        // repeated AA blocks can add the same byte more than once.
                                        for (int i = 2; i < 6; i++)
                                        {
                                            LargeKey.Add(MWLib.Util.HexToBin(parameter[i]));
                                        }
                                        break;
                                }
                                iIndex += (1 + paramCount);
                                continue;
                            }
                            else if (MWLib.Util.HexToBin(parameter[iStartIndex + 1]) == 2)
                            {
                                // blocker reports the type 2 block to the caller.
                                blocker = true;
                                // This break is not inside a switch, so it leaves the token loop.
                                // No later token is decoded. The pending step is still flushed
                                // after the loop, and Auto Repeat is still appended if an FB came
                                // earlier.
                                break;
                            }
                        }
                        else if (parameter[iStartIndex] == "A0")//Device clear keys
                        {
                            blHandled = true;
                            // A0 lists keyCount bytes from parameter[2] onward. Each is added to
                            // LargeKey only if absent, so "FC 04 A0 02 10 10" adds 0x10 once.
                            int keyCount = MWLib.Util.HexToBin(parameter[iStartIndex + 1]);
                            for (int i = 0; i < keyCount; i++)
                            {
                                if (!LargeKey.Contains(MWLib.Util.HexToBin(parameter[iStartIndex + 2 + i])))
                                {
                                    LargeKey.Add(MWLib.Util.HexToBin(parameter[iStartIndex + 2 + i]));
                                }
                            }
                            iIndex += (1 + paramCount);
                            continue;
                        }
                        else if (parameter[iStartIndex] == "BA")
                        {
                            // BA with 40 sets the green LED and with 80 the red one. Any other
                            // value becomes a raw step.
                            if (parameter[iStartIndex + 1] == "40")
                            {
                                tempBuilder = new StringBuilder();
                                tempBuilder.Append("Device LED Green");
                                strTempCommand = "HW.SetLED(\"green\")";
                                blHandled = true;
                                AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                                iIndex += (1 + paramCount);
                                continue;
                            }
                            else if (parameter[iStartIndex + 1] == "80")
                            {
                                tempBuilder = new StringBuilder();
                                tempBuilder.Append("Device LED Red");
                                strTempCommand = "HW.SetLED(\"red\")";
                                blHandled = true;
                                AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                                iIndex += (1 + paramCount);
                                continue;
                            }
                        }
                        else if (parameter[iStartIndex] == "B3")
                        {
                            // B3 with 06 or 07 names the green or red LED. The third parameter is
                            // inserted as the token text, not converted to decimal: "0A" gives
                            // HW.SetGreenLED(0A), whereas most other branches print HexToBin
                            // results.
                            if (parameter[iStartIndex + 1] == "06")
                            {
                                tempBuilder = new StringBuilder();
                                tempBuilder.Append("Set Green LED[" + parameter[iStartIndex + 2].ToString() + "]");
                                strTempCommand = "HW.SetGreenLED(" + parameter[iStartIndex + 2].ToString() + ")";
                                blHandled = true;
                                AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                                iIndex += (1 + paramCount);
                                continue;
                            }
                            else if (parameter[iStartIndex + 1] == "07")
                            {
                                tempBuilder = new StringBuilder();
                                tempBuilder.Append("Set Red LED[" + parameter[iStartIndex + 2].ToString() + "]");
                                strTempCommand = "HW.SetRedLED(" + parameter[iStartIndex + 2].ToString() + ")";
                                blHandled = true;
                                AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                                iIndex += (1 + paramCount);
                                continue;
                            }
                        }
                        #endregion
                        else if (parameter[iStartIndex] == "CE")//Write LCD
                        {
                            // Any other length falls through to RawHWMacro.
                            if (paramCount == 16 + 3)
                            {
                                // The accepted CE block is CE, line, offset, then 16 character
                                // bytes in parameter[3] through parameter[18], which is why
                                // paramCount must be 19.
                                string lcdText = "";
                                // blClear stays true only when all 16 character tokens are "20".
                                // In that case the step becomes ClearLCD instead of WriteLCD.
                                bool blClear = true;
                                for (int i = 0; i < 16; i++)
                                {
                                    if (parameter[i + 3] != "20")
                                        blClear = false;
                                    byte temp = MWLib.Util.HexToBin(parameter[i + 3]);
                                    // Each byte becomes the char with that numeric value, so "41"
                                    // yields code point 0x41. There is no key-code lookup as in
                                    // F1.
                                    char c = Convert.ToChar(temp);
                                    lcdText += c.ToString();
                                }
                                int lineNum = MWLib.Util.HexToBin(parameter[iStartIndex + 1]);
                                int offsetLine = MWLib.Util.HexToBin(parameter[iStartIndex + 2]);
                                tempBuilder = new StringBuilder();

                                string quotation = "\"";
                                if (blClear == false)
                                {
                                    tempBuilder.Append("Write LCD[" + quotation + lcdText + quotation + "," + lineNum.ToString() + "," + offsetLine.ToString() + "]");
                                    strTempCommand = "HW.WriteLCD(" + quotation + lcdText + quotation + "," + lineNum.ToString() + "," + offsetLine.ToString() + ")";
                                }
                                else
                                {
                                    tempBuilder.Append("Clear LCD[" + lineNum.ToString() + "," + offsetLine.ToString() + "]");
                                    strTempCommand = "HW.ClearLCD(" + lineNum.ToString() + "," + offsetLine.ToString() + ")";
                                }

                                blHandled = true;
                                AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                                iIndex += (1 + paramCount);
                                continue;
                            }
                        }
                        #region Buffer
                        else if (parameter[iStartIndex] == "F1")//Save buffer
                        {
                            // In an F1 block, parameter[1] is the number of key bytes and the key
                            // bytes start at parameter[2]. They are decoded into strBuffer for a
                            // later F2 block, and no step is added here.
                            int keyNum = MWLib.Util.HexToBin(parameter[iStartIndex + 1]);

                            byte keyChar = 0x00;
                            byte keyShift = 0x00;
                            byte keyCharLast = 0x00;
                            // Every F1 starts the buffer from scratch, so only the most recent F1
                            // reaches an F2.
                            strBuffer = "";

                            // A single key byte AB means an empty buffer.
                            if ((keyNum == 1) && (parameter[iStartIndex + 2] == "AB"))
                            {
                                strBuffer = "";
                            }
                            else
                            {
                                for (int iIndex1 = 0; iIndex1 < keyNum; iIndex1++)
                                {
                                    keyChar = MWLib.Util.HexToBin(parameter[iIndex1 + 2]);

                                    // Codes of 0xE8 and above add no text. They are still stored
                                    // in keyCharLast below, which lets them suppress the byte that
                                    // follows.
                                    if (keyChar < 0xe8)
                                    {
                                        if ((keyChar == 0xe1) || (keyChar == 0xe5))
                                        {
                                            // For 0xE1 or 0xE5, keyShift is set to 0xED and added
                                            // to every later code passed to HidToAscii. Nothing
                                            // else in this block resets it, so it lasts for the
                                            // rest of the F1 block.
                                            keyShift = 0xed;
                                            // If the byte before 0xE1 or 0xE5 was 0xFE, keyShift
                                            // is set back to 0 instead.
                                            if (keyCharLast == 0xfe)
                                            {
                                                keyShift = 0x00;
                                            }
                                        }
                                        else
                                        {
                                            // A byte right after 0xFE or 0xFD adds no text. In "04
                                            // FE 04", 0xFE is skipped as 0xE8 or above, and the
                                            // second 04 is suppressed, so the key appears once.
                                            if ((keyCharLast != 0xfe) && (keyCharLast != 0xfd))
                                            {
                                                // The lookup id is keyShift plus the code. After a
                                                // 0xE1, code 0x04 is looked up as 0xED + 0x04 =
                                                // 0xF1.
                                                int iKeyId = keyShift + keyChar;
                                                int iAsciiCode = MWLib.Util.HidToAscii(iKeyId);
                                                // If HidToAscii returns -1, the placeholder "■"
                                                // stands in for the unknown code.
                                                string strTempKeyChar = "■";
                                                if (iAsciiCode != -1) 
                                                {
                                                    strTempKeyChar = char.ConvertFromUtf32(MWLib.Util.HidToAscii(iKeyId));
                                                }

                                                strBuffer += strTempKeyChar;
                                            }
                                        }
                                    }

                                    keyCharLast = keyChar;
                                }
                            }
                            blHandled = true;
                            // The F1 block falls through to the end of the if-chain. With blHandled
                            // set, nothing more is added and the outer loop moves on.
                            iIndex += (1 + paramCount);
                        }
                        else if (parameter[iStartIndex] == "F2")//Save Buffer
                        {
                            // In an F2 block, parameter[1] is a length, parameter[2] is not read,
                            // parameter[3] is the save time, and parameter[4] onward holds
                            // iParaLength - 2 name bytes.
                            int iParaLength = MWLib.Util.HexToBin(parameter[iStartIndex + 1]);

                            int iSaveTime = MWLib.Util.HexToBin(parameter[iStartIndex + 3]);

                            string strNewKey = "";
                            // With iParaLength 4, the loop reads two name bytes, parameter[4] and
                            // parameter[5]. An AB byte discards the name built so far, and bytes
                            // after it start a new name.
                            for (int i = 0; i < iParaLength - 2; i++)
                            {
                                if (parameter[iStartIndex + 4 + i] != "AB")
                                {
                                    int iKey = MWLib.Util.HexToBin(parameter[iStartIndex + 4 + i]);
                                    // Name bytes are cast straight to chars by value. This differs
                                    // from F1, which maps its bytes through HidToAscii.
                                    strNewKey = strNewKey + (char)(iKey);
                                }
                                else
                                {
                                    strNewKey = "";
                                }
                            }

                            string quotation = "\"";

                            tempBuilder = new StringBuilder();
                            // The step pairs the new name with the text the last F1 left in
                            // strBuffer. The save time is printed in decimal.
                            tempBuilder.Append("Save Buffer[" + quotation + strNewKey + quotation + "," + quotation + strBuffer + quotation + "," + iSaveTime + "]");
                            strTempCommand = "HW.SaveBuffer(" + quotation + strNewKey + quotation + "," + quotation + strBuffer + quotation + "," + iSaveTime.ToString() + ")";
                            blHandled = true;
                            AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                            iIndex += (1 + paramCount);
                            continue;
                        }
                        else if (parameter[iStartIndex] == "D0")//BufferBackspace
                        {
                            // D0 reads its count from parameter[2]; parameter[1] is not read. "FC
                            // 03 D0 00 05" gives BackspaceBuffer(5).
                            int iBackspaceCount = MWLib.Util.HexToBin(parameter[iStartIndex + 2]);
                            tempBuilder = new StringBuilder();
                            tempBuilder.Append("Backspace Buffer[" + iBackspaceCount.ToString() + "]");
                            strTempCommand = "HW.BackspaceBuffer(" + iBackspaceCount.ToString() + ")";
                            blHandled = true;
                            AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                            iIndex += (1 + paramCount);
                            continue;
                        }
                        else if (parameter[iStartIndex] == "D1")//Clear buffer
                        {
                            // D1 and CF read no arguments, so any parameters after the sub-command
                            // are skipped unread.
                            tempBuilder = new StringBuilder();
                            tempBuilder.Append("Clear Buffer[]");
                            strTempCommand = "HW.ClearBuffer()";
                            blHandled = true;
                            AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                            iIndex += (1 + paramCount);
                            continue;
                        }
                        else if (parameter[iStartIndex] == "CF")//Send Buffer
                        {
                            tempBuilder = new StringBuilder();
                            tempBuilder.Append("Send Buffer[]");
                            strTempCommand = "HW.SendBuffer()";
                            blHandled = true;
                            AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                            iIndex += (1 + paramCount);
                            continue;
                        }
                        #endregion
                        else if (parameter[iStartIndex] == "B4")//Flash frequency
                        {
                            // The B4 frequency byte is printed in decimal, so "0A" gives
                            // SetFlashFrequency(10).
                            byte iFlashFrequency = MWLib.Util.HexToBin(parameter[iStartIndex + 1]);
                            tempBuilder = new StringBuilder();
                            tempBuilder.Append("Set Flash Frequency[" + iFlashFrequency.ToString() + "]");
                            strTempCommand = "HW.SetFlashFrequency(" + iFlashFrequency.ToString() + ")";
                            blHandled = true;
                            AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                            iIndex += (1 + paramCount);
                            continue;
                        }
                        else if (parameter[iStartIndex] == "B6")//Set all backlight
                        {
                            // In a B6 block, parameter[1] 00 or 01 becomes the first argument.
                            // parameter[2] 00 or FF selects SetAllBacklightLED with 0 or 1, and
                            // any other value selects SetRowsBacklightLED with that value. A first
                            // byte other than 00 or 01 becomes a raw step.
                            if (parameter[iStartIndex + 1] == "00")
                            {
                                if (parameter[iStartIndex + 2] == "00")
                                {
                                    tempBuilder = new StringBuilder();
                                    tempBuilder.Append("Set All Backlights[0, 0]");
                                    strTempCommand = "HW.SetAllBacklightLED(0, 0)";
                                    blHandled = true;
                                    AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                                    iIndex += (1 + paramCount);
                                    continue;
                                }
                                else if (parameter[iStartIndex + 2] == "FF")
                                {
                                    tempBuilder = new StringBuilder();
                                    tempBuilder.Append("Set All Backlights[0, 1]");
                                    strTempCommand = "HW.SetAllBacklightLED(0, 1)";
                                    blHandled = true;
                                    AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                                    iIndex += (1 + paramCount);
                                    continue;
                                }
                                else
                                {
                                    // The row byte is printed in decimal, so "FC 03 B6 00 0C"
                                    // gives SetRowsBacklightLED(0, 12).
                                    string strtemp = MWLib.Util.HexToBin(parameter[iStartIndex + 2]).ToString();
                                    tempBuilder = new StringBuilder();
                                    tempBuilder.Append("Set Rows Backlights[0, " + strtemp + "]");
                                    strTempCommand = "HW.SetRowsBacklightLED(0, " + strtemp + ")";
                                    blHandled = true;
                                    AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                                    iIndex += (1 + paramCount);
                                    continue;
                                }
                            }
                            else if (parameter[iStartIndex + 1] == "01")
                            {
                                if (parameter[iStartIndex + 2] == "00")
                                {
                                    tempBuilder = new StringBuilder();
                                    tempBuilder.Append("Set All Backlights[1, 0]");
                                    strTempCommand = "HW.SetAllBacklightLED(1, 0)";
                                    blHandled = true;
                                    AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                                    iIndex += (1 + paramCount);
                                    continue;
                                }
                                else if (parameter[iStartIndex + 2] == "FF")
                                {
                                    tempBuilder = new StringBuilder();
                                    tempBuilder.Append("Set All Backlights[1, 1]");
                                    strTempCommand = "HW.SetAllBacklightLED(1, 1)";
                                    blHandled = true;
                                    AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                                    iIndex += (1 + paramCount);
                                    continue;
                                }
                                else
                                {
                                    string strtemp = MWLib.Util.HexToBin(parameter[iStartIndex + 2]).ToString();
                                    tempBuilder = new StringBuilder();
                                    tempBuilder.Append("Set Rows Backlights[1, " + strtemp + "]");
                                    strTempCommand = "HW.SetRowsBacklightLED(1, " + strtemp + ")";
                                    blHandled = true;
                                    AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                                    iIndex += (1 + paramCount);
                                    continue;
                                }
                            }
                        }
                        else if (parameter[iStartIndex] == "BB")//Set single backlight intensity
                        {
                            // The BB form is accepted only with exactly three parameters: BB, id
                            // and intensity. Any other count becomes a raw step.
                            if (parameter.Count == 3)
                            {
                                byte sID = MWLib.Util.HexToBin(parameter[iStartIndex + 1]);
                                byte sIntensity = MWLib.Util.HexToBin(parameter[iStartIndex + 2]);
                                tempBuilder = new StringBuilder();
                                tempBuilder.Append("Set Backlight Intensity[" + sID.ToString() + ", " + sIntensity.ToString() + "]");
                                strTempCommand = "HW.SetBacklightIntensity(" + sID.ToString() + ", " + sIntensity.ToString() + ")";
                                blHandled = true;
                                AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                                iIndex += (1 + paramCount);
                                continue;
                            }
                        }
                        else if (parameter[iStartIndex] == "AD")//Set incremental intensity
                        {
                            // The AD form needs exactly four parameters: AD, type, intensity and
                            // time.
                            if (parameter.Count == 4)
                            {
                                byte sType = MWLib.Util.HexToBin(parameter[iStartIndex + 1]);
                                byte sIntensity = MWLib.Util.HexToBin(parameter[iStartIndex + 2]);
                                byte iTime = MWLib.Util.HexToBin(parameter[iStartIndex + 3]);
                                tempBuilder = new StringBuilder();
                                tempBuilder.Append("Incremental Intensity[" + sType.ToString() + ", " + sIntensity.ToString() + ", " + iTime.ToString() + "]");
                                strTempCommand = "HW.IncrementalIntensity(" + sType.ToString() + ", " + sIntensity.ToString() + ", " + iTime.ToString() + ")";
                                blHandled = true;
                                AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                                iIndex += (1 + paramCount);
                                continue;
                            }
                        }
                        else if (parameter[iStartIndex] == "B5")//Set single backlight
                        {
                            // B5 names a backlight by its Val. The loop below turns it into an id
                            // and a type taken from the matching entry's CID.
                            byte sID = MWLib.Util.HexToBin(parameter[iStartIndex + 1]);
                            byte sIntensity = MWLib.Util.HexToBin(parameter[iStartIndex + 2]);
                            // -1 marks "no match". If it stays -1, blHandled stays false and the
                            // block becomes a raw step.
                            int iBlid = -1;
                            int iBltype = -1;
                            // When xd is null, no lookup happens and the block becomes a raw step.
                            if (xd != null)
                            {
                                foreach (MWLib.XKBacklight bls in xd.XKControl.XKbacklight)
                                {
                                    // The first entry whose Val equals the id byte wins, and the
                                    // break stops the search there.
                                    if (bls.Val == sID)
                                    {
                                        // A CID above 10999 gives type 1 with id CID - 11000. Any
                                        // other CID gives type 0 with id CID - 10000. For example,
                                        // 11003 gives (3, type 1) and 10005 gives (5, type 0).
                                        if (bls.CID > 10999)   //led ring
                                        {
                                            iBltype = 1;
                                            iBlid = bls.CID - 11000;
                                            break;
                                        }
                                        else
                                        {
                                            iBltype = 0;
                                            iBlid = bls.CID - 10000;
                                            break;
                                        }
                                    }
                                }
                            }

                            if (iBlid != -1)
                            {
                                tempBuilder = new StringBuilder();
                                tempBuilder.Append("Single Backlight[" + iBlid.ToString() + ", " + iBltype.ToString() + ", " + sIntensity.ToString() + "]");
                                strTempCommand = "HW.SetSingleBacklightLED(" + iBlid.ToString() + ", " + iBltype.ToString() + ", " + sIntensity.ToString() + ")";
                                blHandled = true;
                                AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                                iIndex += (1 + paramCount);
                                continue;
                            }
                        }

                        // Every FC block no branch accepted is kept word for word. "FC 02 D5 07"
                        // becomes RawHWMacro("FC 02 D5 07").
                        if (!blHandled)
                        {
                            tempBuilder = new StringBuilder();
                            tempBuilder.Append("RawHWMacro(\"" + strRawBlock + "\")");
                            strTempCommand = "HW.RawHWMacro(\"" + strRawBlock + "\")";
                            AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                            iIndex += (1 + paramCount);
                            continue;
                        }
                    }
                    else if (tokens[iIndex] == "FE")
                    {
                        // FE only sets the flag and flushes nothing, so the release joins the same
                        // pending step as the presses before it.
                        blRelease = true;
                    }
                    else if (tokens[iIndex] == "FB")
                    {
                        // FB takes no operand, and the continue moves straight to the next token.
                        blAutoRepeat = true;
                        continue;
                    }
                    else if (tokens[iIndex] == "FD")//Delay
                    {
                        // The pending step is flushed first, so the delay comes after the keys
                        // typed before it.
                        AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);

                        // The delay byte counts tens, so "FD 0A" gives 10 × 10 = 100, shown as
                        // Delay[100].
                        byte iTime = MWLib.Util.HexToBin(tokens[iIndex + 1]);
                        // In script mode the delay takes three lines, opening tag, command and
                        // closing tag, added directly rather than through AddtoMacros.
                        if (forScript)
                        {
                            steps.Add("<Delay[" + (iTime * 10) + "]>");
                            steps.Add("HW.insertDelay(" + (iTime * 10) + ")");
                            steps.Add("</Delay[" + (iTime * 10) + "]>");
                        }
                        else
                        {
                            steps.Add("Delay[" + (iTime * 10) + "]");
                        }

                        // This skips the delay byte.
                        iIndex += 1;
                    }
                    else if (tokens[iIndex] == "F0")//Mouse left
                    {
                        AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                        // An FE before the button makes it the release, so it is no release of
                        // the next key.
                        blRelease = false;

                        // The button is chosen by the next token: 00 left, 01 right, 02 middle, 03
                        // XButton1, 04 XButton2. Any other value adds no label and leaves that
                        // token to be decoded as an opcode of its own.
                        if (tokens[iIndex + 1] == "00")
                        {
                            if (tempBuilder == null)
                            {
                                tempBuilder = new StringBuilder();
                            }
                            // Up or down is decided by whether the previous token is FE, not by
                            // blRelease. A button at index 0 has no previous token, so it is
                            // always Down.
                            if (iIndex > 0)
                            {
                                if (tokens[iIndex - 1] == "FE")
                                {
                                    tempBuilder.Append("Mouse Left Up");
                                    strTempCommand = "HW.sendMouseClick(\"Left\",false)";

                                }
                                else
                                {
                                    tempBuilder.Append("Mouse Left Down");
                                    strTempCommand = "HW.sendMouseClick(\"Left\",true)";
                                }
                            }
                            else
                            {
                                tempBuilder.Append("Mouse Left Down");
                                strTempCommand = "HW.sendMouseClick(\"Left\",true)";
                            }
                            iIndex += 1;
                        }
                        else if (tokens[iIndex + 1] == "01")//Mouse right
                        {
                            if (tempBuilder == null)
                            {
                                tempBuilder = new StringBuilder();
                            }
                            if (iIndex > 0)
                            {
                                if (tokens[iIndex - 1] == "FE")
                                {
                                    tempBuilder.Append("Mouse Right Up");
                                    strTempCommand = "HW.sendMouseClick(\"Right\",false)";
                                }
                                else
                                {
                                    tempBuilder.Append("Mouse Right Down");
                                    strTempCommand = "HW.sendMouseClick(\"Right\",true)";
                                }
                            }
                            else
                            {
                                tempBuilder.Append("Mouse Right Down");
                                strTempCommand = "HW.sendMouseClick(\"Right\",true)";
                            }
                            iIndex += 1;
                        }
                        else if (tokens[iIndex + 1] == "02")//Mouse middle
                        {
                            if (tempBuilder == null)
                            {
                                tempBuilder = new StringBuilder();
                            }
                            if (iIndex > 0)
                            {
                                if (tokens[iIndex - 1] == "FE")
                                {
                                    tempBuilder.Append("Mouse Middle Up");
                                    strTempCommand = "HW.sendMouseClick(\"Middle\",false)";
                                }
                                else
                                {
                                    tempBuilder.Append("Mouse Middle Down");
                                    strTempCommand = "HW.sendMouseClick(\"Middle\",true)";
                                }
                            }
                            else
                            {
                                tempBuilder.Append("Mouse Middle Down");
                                strTempCommand = "HW.sendMouseClick(\"Middle\",true)";
                            }
                            iIndex += 1;
                        }
                        else if (tokens[iIndex + 1] == "03")//Mouse XButton1
                        {
                            if (tempBuilder == null)
                            {
                                tempBuilder = new StringBuilder();
                            }
                            if (iIndex > 0)
                            {
                                if (tokens[iIndex - 1] == "FE")
                                {
                                    tempBuilder.Append("Mouse XButton1 Up");
                                    strTempCommand = "HW.sendMouseClick(\"XButton1\",false)";
                                }
                                else
                                {
                                    tempBuilder.Append("Mouse XButton1 Down");
                                    strTempCommand = "HW.sendMouseClick(\"XButton1\",true)";
                                }
                            }
                            else
                            {
                                tempBuilder.Append("Mouse XButton1 Down");
                                strTempCommand = "HW.sendMouseClick(\"XButton1\",true)";
                            }
                            iIndex += 1;
                        }
                        else if (tokens[iIndex + 1] == "04")//Mouse XButton2
                        {
                            if (tempBuilder == null)
                            {
                                tempBuilder = new StringBuilder();
                            }
                            if (iIndex > 0)
                            {
                                if (tokens[iIndex - 1] == "FE")
                                {
                                    tempBuilder.Append("Mouse XButton2 Up");
                                    strTempCommand = "HW.sendMouseClick(\"XButton2\",false)";
                                }
                                else
                                {
                                    tempBuilder.Append("Mouse XButton2 Down");
                                    strTempCommand = "HW.sendMouseClick(\"XButton2\",true)";
                                }
                            }
                            else
                            {
                                tempBuilder.Append("Mouse XButton2 Down");
                                strTempCommand = "HW.sendMouseClick(\"XButton2\",true)";
                            }
                            iIndex += 1;
                        }

                        // Each mouse button is flushed at once, so it always forms a step of its
                        // own.
                        AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                    }
                    else if (tokens[iIndex] == "F3")//Mouse absolute
                    {
                        AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);

                        if (tempBuilder == null)
                        {
                            tempBuilder = new StringBuilder();
                        }
                        byte screenXForParams = MWLib.Util.HexToBin(tokens[iIndex + 1]);
                        // The width and height are two-byte little-endian values. Tokens +6 = 80
                        // and +7 = 07 give 0x07 × 256 + 0x80 = 1920.
                        int screenWidthX = MWLib.Util.HexToBin(tokens[iIndex + 7]) * 256 + MWLib.Util.HexToBin(tokens[iIndex + 6]);
                        int screenHeightY = MWLib.Util.HexToBin(tokens[iIndex + 9]) * 256 + MWLib.Util.HexToBin(tokens[iIndex + 8]);
                        
                        tempBuilder.Append("Mouse Move Absolute HW[" + screenWidthX + ", " + screenHeightY + ']');
                        strTempCommand = "HW.MouseMoveAbsoluteHW(" + screenWidthX + ", " + screenHeightY + ")";

                        // These nine increments skip the F3 operands, making the block ten tokens
                        // long. Only tokens +6 through +9 appear in the step.
                        iIndex++;
                        iIndex++;
                        iIndex++;
                        iIndex++;
                        iIndex++;
                        iIndex++;
                        iIndex++;
                        iIndex++;
                        iIndex++;

                        AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                    }
                    else if (tokens[iIndex] == "F4")//Mouse relative (x)
                    {
                        // F4 starts a relative move. It is normally followed by x, then F5, then
                        // y.
                        AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);

                        int yMove = 0;
                        // The pattern matches a pending command of the form
                        // HW.MouseMoveRelative(0,n), a move with x equal to zero, and captures n
                        // with its sign.
                        string strConsolidationPattern = "HW.MouseMoveRelative\\(0,(-[0-9]+|[0-9]+)\\)";
                        // This runs only when a step is still pending after the flush.
                        if (tempBuilder != null && tempBuilder.ToString().Length > 0)
                        {
                            if (forScript)
                            {
                                if (!string.IsNullOrEmpty(strTempCommand))
                                {
                                    if (System.Text.RegularExpressions.Regex.IsMatch(strTempCommand, strConsolidationPattern))
                                    {
                                        // When the pending command is a zero-x move, its y is read
                                        // into yMove and the step is not added to the list.
                                        yMove = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(strTempCommand, strConsolidationPattern).Groups[1].Value);
                                    }
                                    else
                                    {
                                        // In script mode, a pending step that is not a zero-x move
                                        // is written out as opening tag, command and closing tag,
                                        // the same shape as the delay lines.
                                        steps.Add("<" + tempBuilder.ToString() + '>');
                                        steps.Add(strTempCommand);
                                        steps.Add("</" + tempBuilder.ToString() + '>');
                                    }
                                }
                            }
                            else
                            {
                                // In display mode the same test is made on strTempCommand, but
                                // only the label is added.
                                if (System.Text.RegularExpressions.Regex.IsMatch(strTempCommand, strConsolidationPattern))
                                {
                                    yMove = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(strTempCommand, strConsolidationPattern).Groups[1].Value);
                                }
                                else
                                {
                                    steps.Add(tempBuilder.ToString());
                                }
                            }

                            // The pending step is cleared, so the code below always starts a new
                            // one.
                            keyBuilder = null; tempBuilder = null; strTempCommand = null;
                        }

                        if (tempBuilder == null)
                        {
                            tempBuilder = new StringBuilder();
                            if (iIndex + 2 < tokens.Count())
                            {
                                // The paired form is F4 x F5 y. If the token two places on is not
                                // F5, the F4 and its next byte become a raw step instead.
                                if (tokens[iIndex + 2] == "F5")
                                {
                                    // Both bytes are read as signed values. "F4 05 F5 FB" gives x
                                    // = 5 and y = (sbyte)0xFB = -5.
                                    yMove = (sbyte)MWLib.Util.HexToBin(tokens[iIndex + 3]);
                                    sbyte xMove = (sbyte)MWLib.Util.HexToBin(tokens[iIndex + 1]);
                                    tempBuilder.Append("Mouse Move Relative[" + xMove + ',' + yMove + ']');
                                    strTempCommand = "HW.MouseMoveRelative(" + xMove + ',' + yMove + ")";

                                    // These seven increments skip the operands, making the paired
                                    // block eight tokens long. Tokens +4 through +7 are not read.
                                    iIndex++;
                                    iIndex++;
                                    iIndex++;
                                    iIndex++;
                                    iIndex++;
                                    iIndex++;
                                    iIndex++;
                                }
                                else if (iIndex + 1 < tokens.Count())
                                {
                                    // When F4 is not followed by an F5 pair, only the F4 and its
                                    // one operand are shown, as RawHWMacro("F4 xx").
                                    string strTemp = "F4 " + tokens[iIndex + 1];
                                    tempBuilder = new StringBuilder();
                                    tempBuilder.Append("RawHWMacro(\"" + strTemp + "\")");
                                    strTempCommand = "HW.RawHWMacro(\"" + strTemp + "\")";
                                    AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                                    iIndex += 1;
                                }
                            }
                            else if (iIndex + 1 < tokens.Count())
                            {
                                string strTemp = "F4 " + tokens[iIndex + 1];
                                tempBuilder = new StringBuilder();
                                tempBuilder.Append("RawHWMacro(\"" + strTemp + "\")");
                                strTempCommand = "HW.RawHWMacro(\"" + strTemp + "\")";
                                AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                                iIndex += 1;
                            }
                        }
                        // The new move step is flushed at once.
                        AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                    }
                    else if (tokens[iIndex] == "F5")//Mouse relative (y)
                    {
                        // A lone F5 outside an F4 pair becomes a raw step with its one operand.
                        // The F5 inside an F4 pair never reaches this branch, because the F4
                        // branch skips past it.
                        if (iIndex + 1 < tokens.Count())
                        {
                            string strTemp = "F5 " + tokens[iIndex + 1];
                            tempBuilder = new StringBuilder();
                            tempBuilder.Append("RawHWMacro(\"" + strTemp + "\")");
                            strTempCommand = "HW.RawHWMacro(\"" + strTemp + "\")";
                            AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                            iIndex += 1;
                        }
                    }
                    else if (tokens[iIndex] == "F6")//Mouse left-right
                    {
                        // F6 likewise becomes a raw step together with its one operand.
                        if (iIndex + 1 < tokens.Count())
                        {
                            string strTemp = "F6 " + tokens[iIndex + 1];
                            tempBuilder = new StringBuilder();
                            tempBuilder.Append("RawHWMacro(\"" + strTemp + "\")");
                            strTempCommand = "HW.RawHWMacro(\"" + strTemp + "\")";
                            AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                            iIndex += 1;
                        }
                    }
                    else if (tokens[iIndex] == "F7")//Mouse scroll
                    {
                        // The flush keeps earlier keys as their own step before the scroll.
                        AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);

                        if (tempBuilder == null)
                        {
                            tempBuilder = new StringBuilder();
                        }
                        // The scroll amount is signed: "F7 FF" gives -1 and "F7 03" gives 3.
                        sbyte moveNum = (sbyte)MWLib.Util.HexToBin(tokens[iIndex + 1]);
                        tempBuilder.Append("Mouse Scroll[" + moveNum + ']');
                        strTempCommand = "HW.sendMouseWheel(" + moveNum + ")";
                        iIndex += 1;
                        AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                    }
                    else if (tokens[iIndex] == "E8")//Mouse joystick button
                    {
                        AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);

                        // On E8, the high bit of the operand chooses between press (below 128) and
                        // release (128 and above).
                        if (MWLib.Util.HexToBin(tokens[iIndex + 1]) < 128)
                        {
                            if (tempBuilder == null)
                            {
                                tempBuilder = new StringBuilder();
                            }
                            // Buttons are numbered from one, so operand 0x00 gives Game Button[1,
                            // 1].
                            sbyte buttonNum = (sbyte)(MWLib.Util.HexToBin(tokens[iIndex + 1]) + 1);
                            tempBuilder.Append("Game Button[" + buttonNum + ", 1]");
                            strTempCommand = "HW.sendJoystickButton(" + buttonNum + ", 1)";
                        }
                        else
                        {
                            if (tempBuilder == null)
                            {
                                tempBuilder = new StringBuilder();
                            }
                            // The high bit is removed and one is added, so 0x81 gives 129 - 128 +
                            // 1 = 2, shown as Game Button[2, 0].
                            sbyte buttonNum = (sbyte)(MWLib.Util.HexToBin(tokens[iIndex + 1]) - 128 + 1);
                            tempBuilder.Append("Game Button[" + buttonNum + ", 0]");
                            strTempCommand = "HW.sendJoystickButton(" + buttonNum + ", 0)";
                        }
                        iIndex += 1;
                        AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                    }
                    else if (tokens[iIndex] == "E9")//Joystick XY
                    {
                        AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);

                        if (tempBuilder == null)
                        {
                            tempBuilder = new StringBuilder();
                        }
                        // Both axis bytes are signed, so "E9 10 F0" gives x = 16 and y = -16.
                        sbyte x = (sbyte)MWLib.Util.HexToBin(tokens[iIndex + 1]);
                        sbyte y = (sbyte)MWLib.Util.HexToBin(tokens[iIndex + 2]);
                        tempBuilder.Append("Joystick XY[" + x + ", " + y + ']');
                        strTempCommand = "HW.sendJoystickXY(" + x + ", " + y + ")";
                        // This skips the two axis bytes.
                        iIndex += 2;
                        AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                    }
                    else if (tokens[iIndex] == "EA")//Joystick Zr
                    {
                        AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);

                        if (tempBuilder == null)
                        {
                            tempBuilder = new StringBuilder();
                        }
                        // The Zr operand is signed, so "EA 80" gives -128.
                        sbyte angle = (sbyte)MWLib.Util.HexToBin(tokens[iIndex + 1]);
                        tempBuilder.Append("Joystick Zr[" + angle + ']');
                        strTempCommand = "HW.sendJoystickZr(" + angle + ")";
                        iIndex += 1;
                        AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                    }
                    else if (tokens[iIndex] == "EB")//Joystick Direction
                    {
                        AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);

                        if (tempBuilder == null)
                        {
                            tempBuilder = new StringBuilder();
                        }
                        sbyte direction = (sbyte)MWLib.Util.HexToBin(tokens[iIndex + 1]);
                        // The direction byte is shifted by one, with 8 mapped to 0: 0 gives 1, 7
                        // gives 8, and 8 gives 0. Other values above 8 are simply incremented.
                        if (direction == 8)
                        {
                            direction = 0;
                        }
                        else
                        {
                            direction = (sbyte)(direction + 1);
                        }
                        tempBuilder.Append("Hat[" + direction + ']');
                        strTempCommand = "HW.sendJoystickHat(" + direction + ")";
                        iIndex += 1;

                        AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                    }
                    else if (tokens[iIndex] == "EC")//Joystick move (x)
                    {
                        // EC carries a signed x delta and a signed y delta. Only one axis at a
                        // time becomes a step.
                        sbyte deltaX = (sbyte)MWLib.Util.HexToBin(tokens[iIndex + 1]);
                        sbyte deltaY = (sbyte)MWLib.Util.HexToBin(tokens[iIndex + 2]);

                        // When both deltas are non-zero, the three tokens are skipped without a
                        // step and without flushing the pending one.
                        if ((deltaY != 0) && (deltaX != 0))
                        {
                            iIndex += 2;
                            continue;
                        }

                        AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);

                        if (tempBuilder == null)
                        {
                            tempBuilder = new StringBuilder();
                        }
                        // Equal-to-zero y selects the X step. This includes the case where both
                        // deltas are zero, which gives Joystick Delta X[0].
                        if (deltaY == 0)
                        {
                            tempBuilder.Append("Joystick Delta X[" + deltaX + ']');
                            strTempCommand = "HW.sendJoystickDeltaX(" + deltaX + ")";
                        }
                        else
                        {
                            tempBuilder.Append("Joystick Delta Y[" + deltaY + ']');
                            strTempCommand = "HW.sendJoystickDeltaY(" + deltaY + ")";
                        }
                        iIndex += 2;
                        AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                    }
                    else if (tokens[iIndex] == "ED")//Joystick slider relative
                    {
                        AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);

                        if (tempBuilder == null)
                        {
                            tempBuilder = new StringBuilder();
                        }
                        // The ED, EE and EF branches each read one signed byte, flush before and
                        // after, and skip one operand.
                        sbyte deltaSlider = (sbyte)MWLib.Util.HexToBin(tokens[iIndex + 1]);
                        tempBuilder.Append("Joystick Delta Slider[" + deltaSlider + ']');
                        strTempCommand = "HW.sendJoystickDeltaSlider(" + deltaSlider + ")";
                        iIndex += 1;
                        AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                    }
                    else if (tokens[iIndex] == "EE")//Joystick Z
                    {
                        AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);

                        if (tempBuilder == null)
                        {
                            tempBuilder = new StringBuilder();
                        }
                        sbyte z = (sbyte)MWLib.Util.HexToBin(tokens[iIndex + 1]);
                        tempBuilder.Append("Joystick Z[" + z + ']');
                        strTempCommand = "HW.sendJoystickZ(" + z + ")";
                        iIndex += 1;
                        AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                    }
                    else if (tokens[iIndex] == "EF")//Joystick slider
                    {
                        AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);

                        if (tempBuilder == null)
                        {
                            tempBuilder = new StringBuilder();
                        }
                        sbyte slider = (sbyte)MWLib.Util.HexToBin(tokens[iIndex + 1]);
                        tempBuilder.Append("Joystick Slider[" + slider + ']');
                        strTempCommand = "HW.sendJoystickSlider(" + slider + ")";
                        iIndex += 1;
                        AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                    }
                    else
                    {

                        // Any other token is a key code. HexToBin gives a byte, which is used as
                        // an index into hidtoscan to fetch a scan code.
                        int keyScanCode = MWLib.MW.hidtoscan[MWLib.Util.HexToBin(tokens[iIndex])];

                        // A positive scan code makes this a key. Zero sends the whole macro down
                        // the raw path below.
                        if (keyScanCode > 0)
                        {
                            if (tempBuilder == null)
                            {
                                tempBuilder = new StringBuilder();
                            }

                            // The scan code is mapped to a virtual-key value through ScanCodeToVK.
                            // That value supplies the key's name when it has no printable
                            // character.
                            PIKeyVirtualCodes keyVirtural = (PIKeyVirtualCodes)PISendInput.ScanCodeToVK(keyScanCode);//virtual code

                            string keyString = string.Empty;

                            // The key's text comes from VKCodeToUnicode, called with both the
                            // virtual key and the scan code.
                            string strTempKeyChar = MW3r.Utilities.KeyboardHelper.VKCodeToUnicode(Convert.ToUInt32(keyVirtural), Convert.ToUInt32(keyScanCode));

                            // A single character that is not a space or a control character listed
                            // here is used as the key's label, so a letter key shows as that
                            // letter.
                            if ((strTempKeyChar.Length == 1) && (strTempKeyChar != " ") && (strTempKeyChar != "\r") && (strTempKeyChar != "\b") && (strTempKeyChar != "\f") && (strTempKeyChar != "\n") && (strTempKeyChar != "\t") && (strTempKeyChar != "\v"))
                            {   //if typical keys
                                keyString = strTempKeyChar;
                            }
                            else
                            {
                                // Otherwise the label is the virtual-key enum name. Longer names
                                // are renamed below.
                                keyString = keyVirtural.ToString();
                                if (keyVirtural.ToString().Length > 1)
                                {//control keys
                                    // LControl and RControl are shortened to names containing
                                    // "Ctrl", so the modifier check below wraps them in square
                                    // brackets. The arrow names gain a Cursor prefix.
                                    if (keyString == "LControl")
                                    {
                                        keyString = "LCtrl";
                                    }
                                    else if (keyString == "RControl")
                                    {
                                        keyString = "RCtrl";
                                    }
                                    else if (keyString == "Right")
                                    {
                                        keyString = "CursorRight";
                                    }
                                    else if (keyString == "Left")
                                    {
                                        keyString = "CursorLeft";
                                    }
                                    else if (keyString == "Up")
                                    {
                                        keyString = "CursorUp";
                                    }
                                    else if (keyString == "Down")
                                    {
                                        keyString = "CursorDown";
                                    }

                                    // Enter with scan code 156 is labelled NumPadEnter, so it can
                                    // be told apart from the main Enter key.
                                    if (keyString == "Enter" && keyScanCode == 156)
                                    {
                                        keyString = "NumPadEnter";
                                    }
                                    // These scan codes are given NumPad names whenever the enum
                                    // name is longer than one character. They replace whatever
                                    // name the enum supplied.
                                    if (keyScanCode == 71)
                                    {
                                        keyString = "NumPad7";
                                    }
                                    if (keyScanCode == 79)
                                    {
                                        keyString = "NumPad1";
                                    }
                                    if (keyScanCode == 82)
                                    {
                                        keyString = "NumPad0";
                                    }
                                    if (keyScanCode == 83)
                                    {
                                        keyString = "NumPadDecimal";
                                    }
                                    if (keyScanCode == 73)
                                    {
                                        keyString = "NumPad9";
                                    }
                                    if (keyScanCode == 81)
                                    {
                                        keyString = "NumPad3";
                                    }
                                    if (keyScanCode == 77)
                                    {
                                        keyString = "NumPad6";
                                    }
                                    if (keyScanCode == 75)
                                    {
                                        keyString = "NumPad4";
                                    }
                                    if (keyScanCode == 72)
                                    {
                                        keyString = "NumPad8";
                                    }
                                    if (keyScanCode == 80)
                                    {
                                        keyString = "NumPad2";
                                    }
                                    if (keyScanCode == 76)
                                    {
                                        keyString = "NumPad5";
                                    }
                                }
                            }

                            // Scan code 1 with the Escape virtual key always takes the enum name,
                            // even when the single-character branch above chose the returned text.
                            if (keyScanCode == 0x01 && keyVirtural == PIKeyVirtualCodes.Escape)
                            {
                                keyString = keyVirtural.ToString();
                            }

                            // Multi-character labels are wrapped: names containing Shift, Alt or
                            // Ctrl in square brackets, all others in angle brackets. "LCtrl"
                            // becomes "[LCtrl]" and "Enter" becomes "<Enter>".
                            if (keyString.Length > 1)
                            {
                                if (keyString.Contains("Shift") || keyString.Contains("Alt") || keyString.Contains("Ctrl"))
                                {
                                    keyString = '[' + keyString + ']';
                                }
                                else
                                {
                                    keyString = '<' + keyString + '>';
                                }
                            }
                            // A press adds its label to the pending step and records "scancode:1,"
                            // in keyBuilder.
                            if (!blRelease)
                            {
                                tempBuilder.Append(keyString);
                                if (keyBuilder == null)
                                {
                                    keyBuilder = new StringBuilder();
                                }
                                // keyBuilder accumulates entries such as "30:1,30:0," in token
                                // order, one per key event.
                                keyBuilder.Append(keyScanCode + ":1,");
                            }
                            else
                            {
                                // Only the one key right after an FE is a release.
                                blRelease = false;
                                try
                                {
                                    // The release label is skipped only when the pending label's
                                    // last character equals the key's label. "a" pressed then
                                    // released shows "a" once. A multi-character label never
                                    // equals one character, so "<Enter>" pressed then released
                                    // shows "<Enter><Enter>".
                                    if ((!string.IsNullOrEmpty((tempBuilder.ToString())) && tempBuilder.ToString()[tempBuilder.Length - 1].ToString() != keyString) || string.IsNullOrEmpty((tempBuilder.ToString())))
                                    {
                                        tempBuilder.Append(keyString);
                                    }
                                }
                                catch { }
                                if (keyBuilder == null)
                                {
                                    keyBuilder = new StringBuilder();
                                }
                                // The release is still recorded as "scancode:0," even when its
                                // label was skipped.
                                keyBuilder.Append(keyScanCode + ":0,");
                            }
                        }
                        else
                        {
                            // The entire macro string, not just this byte, becomes a single
                            // RawHWMacro, the only step: the steps decoded so far are dropped and
                            // decoding ends.
                            steps.Clear();
                            // The tokens are rejoined with single spaces and the trailing space is
                            // trimmed, so "04 00 05" becomes RawHWMacro("04 00 05").
                            int iMacroLength = tokens.Count();
                            string strConsolidationCommand = "";
                            for (int n = 0; n < iMacroLength; n++)
                            {
                                strConsolidationCommand = strConsolidationCommand + tokens[n] + " ";
                            }

                            strConsolidationCommand = strConsolidationCommand.Trim();
                            tempBuilder = new StringBuilder();
                            tempBuilder.Append("RawHWMacro(\"" + strConsolidationCommand + "\")");
                            strTempCommand = "HW.RawHWMacro(\"" + strConsolidationCommand + "\")";
                            AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);
                            // The early return skips both the final flush and the Auto Repeat
                            // step.
                            return steps;
                        }
                    }
                }
            }
            catch { }
            // Whatever keys are still pending when the loop ends, or when it is stopped by an
            // exception or an AA type 2 block, are flushed here.
            AddtoMacros(ref tempBuilder, ref keyBuilder, ref strTempCommand, forScript, ref steps);

            if (blAutoRepeat)
            {
                // In script mode the repeat is added as three lines, in the same tag, command, tag
                // shape as the delay.
                if (forScript)
                {
                    steps.Add("<Auto Repeat>");
                    steps.Add("HW.Repeat");
                    steps.Add("</Auto Repeat>");
                }
                else
                {
                    steps.Add("Auto Repeat");
                }
            }

            // The list holds the steps in token order, with Auto Repeat, if any, always last.
            return steps;

        }

    }
}

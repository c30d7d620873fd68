/*
 * Rewrites key macros in older scripts into readable key text. A macro is a tag line '<"name"> and
 * a closing '</"name"> with the same name and exactly one line between them. That middle line
 * holds a parenthesised list of scancode:state pairs, which ConvertSCtoStr turns into key names
 * followed by down or up arrows, and the quoted name in both tags becomes Keys[...].
 * ConvertMW30Script does this for one device's script and writes it back only if something
 * changed. ConvertMW30Scripts does the same for each Script_N_N.mw3 file in the scripts folder,
 * also rewrites RunApp calls, saves the result in a device subfolder and deletes the old files.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using System.Windows.Forms;
using System.Text;
using System.Linq.Expressions;
using System.IO;
using System.Media;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Microsoft.Win32;
using MWLib;
using MW3r.Tools;

namespace MW3r
{
    class ScrConvert
    {
        /// <summary>
        /// Group 1 captures the tag name between the quotes, for example abc from '&lt;"abc"&gt;;
        /// TagsIdentical compares these captures.
        /// </summary>
        private static string KeyMacStartTag = @"'<""(.*)"">";
        private static string KeyMacEndTag = @"'</""(.*)"">";
        /// <summary>
        /// Matches a RunApp call whose last argument is Switch; ConvertMW30Scripts replaces that
        /// word with an empty string literal.
        /// </summary>
        private static string ShortcutMac = @"MW3.RunApp\((.*),Switch\)";
        private static string ReplacePattern = "\"(.*)\"";
        private static char UpArrow = '↑';
        private static char DownArrow = '↓';

        private static bool TagsIdentical(List<string> ScriptLines, int Tag1, int Tag2)
        {            
            string KeyMacStart = Regex.Match(ScriptLines[Tag1], KeyMacStartTag).Groups[1].Value;
            string KeyMacEnd = Regex.Match(ScriptLines[Tag2], KeyMacEndTag).Groups[1].Value;
            return KeyMacStart.Equals(KeyMacEnd);
        }

        public static void ConvertMW30Script(ref XKDevice xkd)
        {          
            string OrgScript = xkd.ScriptSource;                                    
            int StartTagIdx = 0;
            int EndTagIdx = 0;
            int convertCount = 0;
            List<string> ScriptLines = Util.SplitScrLines(xkd.ScriptSource);
            // FindIndex returns -1 when no start tag exists, which ends the loop at once.
            StartTagIdx = ScriptLines.FindIndex(StartTagIdx, new Predicate<string>(new regexMatcher(KeyMacStartTag).Match));
            // After the first tag is found, the index either advances one line or jumps past a
            // converted pair, so every later line is tried as a start position, not only lines
            // already found as start tags.
            while (StartTagIdx >= 0 && StartTagIdx < ScriptLines.Count())
            {
                EndTagIdx = ScriptLines.FindIndex(StartTagIdx, new Predicate<string>(new regexMatcher(KeyMacEndTag).Match));
                // A pair counts only when the end tag is found exactly two lines below, leaving a
                // single body line; a missing end tag (-1) or a wider gap moves on by one line.
                if (EndTagIdx > StartTagIdx && EndTagIdx - StartTagIdx == 2)
                {
                    if (TagsIdentical(ScriptLines, StartTagIdx, EndTagIdx))
                    {
                        string bodyLine = ScriptLines[StartTagIdx + 1];
                        // Takes the text inside the first pair of parentheses; for a body such as
                        // Send("5:1,5:0") this is "5:1,5:0", which goes through
                        // Util.RemoveDoubleQuotes before it is split on commas.
                        string KeyCodesStr = Regex.Match(bodyLine, @"\(([^)]*)\)").Groups[1].Value;
                        KeyCodesStr = Util.RemoveDoubleQuotes(KeyCodesStr);
                        string[] SCSArray = KeyCodesStr.Split(',');
                        List<int[]> SCs = new List<int[]>();
                        for (int k = 0; k < SCSArray.Count(); k++)
                        {
                            // Splits on the first colon only, so "5:1" gives {5, 1}. A piece that
                            // is not two integers makes int.Parse or the index throw, and nothing
                            // in this method catches it.
                            string[] SCItem = SCSArray[k].Split(new char[] { ':' }, 2);
                            SCs.Add(new int[] { int.Parse(SCItem[0]), int.Parse(SCItem[1]) });
                        }
                        string xkstr = ConvertSCtoStr(SCs);
                        // An empty conversion leaves both tag lines as they were, yet the pair is
                        // still skipped below.
                        if (!string.IsNullOrEmpty(xkstr))
                        {
                            Regex repl = new Regex(ReplacePattern);
                            // With xkstr "x↓x↑", '<"abc"> becomes '<Keys[x↓x↑]>; the closing tag
                            // gets the same text, so the two names still match.
                            ScriptLines[StartTagIdx] = repl.Replace(ScriptLines[StartTagIdx], "Keys[" + xkstr + "]");
                            ScriptLines[EndTagIdx] = repl.Replace(ScriptLines[EndTagIdx], "Keys[" + xkstr + "]");
                            convertCount++;
                        }
                        // Resuming after the end tag skips the body just examined, converted or
                        // not.
                        StartTagIdx = EndTagIdx + 1;
                        continue;
                    }
                }
                StartTagIdx++;
            }
            // Only a script with at least one converted pair is rebuilt and written, as UTF-16,
            // with the original text passed alongside.
            if (convertCount > 0)
            {                
                xkd.ScriptSource = MW.ScriptLinesToString(ScriptLines);
                MW.ScriptFileWrite(xkd.ScriptPath, false, System.Text.Encoding.Unicode, xkd.ScriptSource, OrgScript, MW.ScriptBackup.None);                    
            }
        }

        public static void ConvertMW30Scripts()
        {
            if (Directory.Exists(MW.MyScriptsPath))
            {
                string[] scriptFiles = Directory.GetFiles(MW.MyScriptsPath, "*.mw3", SearchOption.TopDirectoryOnly);
                foreach (string fileName in scriptFiles)
                {
                    // Group 1, the first number, is read as the device id; m.Value, the matched
                    // file name, is reused as the name of the converted file.
                    Match m = Regex.Match(Path.GetFileName(fileName), @"Script_([0-9]+)_([0-9]+).mw3");
                    if (m.Success)
                    {
                        short pid = Convert.ToInt16(m.Groups[1].Value);
                        string cfgPath = FormMain.GetConfigPathFromDevFolder(pid);
                        // Scripts whose device has no existing config file are left where they
                        // are.
                        if (!string.IsNullOrEmpty(cfgPath) && File.Exists(cfgPath))
                        {
                            // The name of the folder holding the config becomes the subfolder of
                            // the scripts folder that receives the converted script.
                            string devFolder = new DirectoryInfo(Path.GetDirectoryName(cfgPath)).Name;
                            string OrgScript = MW.GetScriptSource(fileName);
                            string ConvertScript = string.Empty;
                            int StartTagIdx = 0;
                            int EndTagIdx = 0;
                            int convertCount = 0;
                            List<string> ScriptLines = Util.SplitScrLines(OrgScript);
                            StartTagIdx = ScriptLines.FindIndex(StartTagIdx, new Predicate<string>(new regexMatcher(KeyMacStartTag).Match));
                            // Same tag-pair conversion as in ConvertMW30Script; here the result is
                            // saved whether or not any pair changed.
                            while (StartTagIdx >= 0 && StartTagIdx < ScriptLines.Count())
                            {
                                EndTagIdx = ScriptLines.FindIndex(StartTagIdx, new Predicate<string>(new regexMatcher(KeyMacEndTag).Match));
                                if (EndTagIdx > StartTagIdx && EndTagIdx - StartTagIdx == 2)
                                {
                                    if (TagsIdentical(ScriptLines, StartTagIdx, EndTagIdx))
                                    {
                                        string bodyLine = ScriptLines[StartTagIdx + 1];
                                        string KeyCodesStr = Regex.Match(bodyLine, @"\(([^)]*)\)").Groups[1].Value;
                                        KeyCodesStr = Util.RemoveDoubleQuotes(KeyCodesStr);
                                        string[] SCSArray = KeyCodesStr.Split(',');
                                        List<int[]> SCs = new List<int[]>();
                                        for (int k = 0; k < SCSArray.Count(); k++)
                                        {
                                            string[] SCItem = SCSArray[k].Split(new char[] { ':' }, 2);
                                            SCs.Add(new int[] { int.Parse(SCItem[0]), int.Parse(SCItem[1]) });
                                        }
                                        string xkstr = ConvertSCtoStr(SCs);
                                        if (!string.IsNullOrEmpty(xkstr))
                                        {
                                            Regex repl = new Regex(ReplacePattern);
                                            ScriptLines[StartTagIdx] = repl.Replace(ScriptLines[StartTagIdx], "Keys[" + xkstr + "]");
                                            ScriptLines[EndTagIdx] = repl.Replace(ScriptLines[EndTagIdx], "Keys[" + xkstr + "]");
                                            convertCount++;
                                        }
                                        StartTagIdx = EndTagIdx + 1;
                                        continue;
                                    }
                                }
                                StartTagIdx++;
                            }
                            List<int> IdxWrongShortcuts = new List<int>();
                            for (int i = 0; i < ScriptLines.Count(); i++)
                            {
                                if (Regex.IsMatch(ScriptLines[i], ShortcutMac))
                                {
                                    IdxWrongShortcuts.Add(i);                                    
                                }
                            }
                            if (IdxWrongShortcuts.Count() > 0)
                            {
                                foreach (int idx in IdxWrongShortcuts)
                                {                                    
                                    // Replaces every Switch in the line, so MW3.RunApp(x,Switch)
                                    // becomes MW3.RunApp(x,"").
                                    ScriptLines[idx] = ScriptLines[idx].Replace("Switch","\"\"");
                                }
                            }
                            //============ Save the converted script
                            string convertedPath = MWLib.Util.BuildFilePath(new string[] { MW.MyScriptsPath, devFolder, m.Value });
                            string backupFolder = MWLib.Util.BuildFilePath(new string[] { MW.LOCALAPPDATADIR, "Backup", Directory.GetParent(convertedPath).Name });
                            string backupName = Path.GetFileNameWithoutExtension(convertedPath);
                            ConvertScript = MW.ScriptLinesToString(ScriptLines);
                            // If a converted script already exists in the device folder it is
                            // kept, and the unconverted text is saved as a .old file under the
                            // local Backup folder instead.
                            if (!File.Exists(convertedPath))
                            {
                                MW.ScriptFileWrite(convertedPath, false, System.Text.Encoding.Unicode, ConvertScript, OrgScript, MW.ScriptBackup.None);
                            }
                            else
                            {
                                MW.SaveScriptAsOld(Path.Combine(backupFolder, backupName + ".old"), OrgScript, false, System.Text.Encoding.Unicode);
                            }
                            // Both branches end by deleting the old script and its companion
                            // Script_N_N_backup.mw3; File.Delete does nothing when that companion
                            // is absent.
                            File.Delete(fileName);
                            File.Delete(fileName.Replace(".mw3", "") + "_backup.mw3");
                        }
                    }
                }                
            }
        }      

        /// <summary>
        /// Builds text for each scancode:state pair in order: the scancode is mapped to a virtual
        /// key, then to that key's text, and text longer than one character is wrapped in angle
        /// brackets. State 1 adds ↓, state 0 adds ↑, and any other state adds nothing. For two
        /// pairs whose key text is "ab", with states 1 then 0, the result is
        /// &lt;ab&gt;↓&lt;ab&gt;↑. An empty list returns an empty string, which callers treat as
        /// nothing to convert.
        /// </summary>
        private static string ConvertSCtoStr(List<int[]> scs)
        {
            string result = string.Empty;
            foreach (int[] sc in scs)
            {
                int code = sc[0];
                int vk = PISendInput.ScanCodeToVK(code);
                string text = MW3r.Utilities.KeyboardHelper.GetUnicodeStr(vk, code);
                if (text.Length > 1)
                {
                    text = "<" + text + ">";
                }
                result += text;
                if (sc[1] == 1)//Down key
                {
                    result += DownArrow;
                }
                else if (sc[1] == 0)//UP key
                {
                    result += UpArrow;
                }
            }
            return result;
        }        
    }
}

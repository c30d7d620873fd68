using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace MWLib
{
    public static partial class MW
    {
        /// <summary>
        /// What ScriptFileWrite keeps of the text it replaces. none is None.
        /// </summary>
        public enum ScriptBackup
        {
            None = 0,
            none = None,
            /// <summary>
            /// The original text is kept as &lt;name&gt;_backup.mw3 beside the script.
            /// </summary>
            Backup = 1
        }

        /// <summary>
        /// Open handles of the scripts in use, by full path. A locked script can still be read by
        /// anyone but written only by ScriptFileWrite.
        /// </summary>
        private static Dictionary<string, FileStream> lockedScripts = new Dictionary<string, FileStream>();

        #region Script files
        /// <summary>
        /// Holds the device's script open, so no other program can write it while it is in use.
        /// </summary>
        public static void LockScriptFile(ref XKDevice xkd)
        {
            if (xkd == null || string.IsNullOrEmpty(xkd.ScriptPath) || !File.Exists(xkd.ScriptPath))
                return;
            string key = Path.GetFullPath(xkd.ScriptPath);
            lock (lockedScripts)
            {
                if (!lockedScripts.ContainsKey(key))
                    lockedScripts.Add(key, new FileStream(key, FileMode.Open, FileAccess.Read, FileShare.Read));
            }
        }

        public static void UnlockScriptFile(ref XKDevice xkd)
        {
            if (xkd == null || string.IsNullOrEmpty(xkd.ScriptPath))
                return;
            string key = Path.GetFullPath(xkd.ScriptPath);
            lock (lockedScripts)
            {
                FileStream fs;
                if (lockedScripts.TryGetValue(key, out fs))
                {
                    fs.Dispose();
                    lockedScripts.Remove(key);
                }
            }
        }

        /// <summary>
        /// The text of a script (UTF-16), also while it is locked; "" when there is no such file.
        /// </summary>
        public static string GetScriptSource(string scriptPath)
        {
            if (string.IsNullOrEmpty(scriptPath) || !File.Exists(scriptPath))
                return "";
            using (FileStream fs = new FileStream(scriptPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader sr = new StreamReader(fs, Encoding.Unicode))
            {
                return sr.ReadToEnd();
            }
        }

        public static void ScriptFileWrite(string path, bool append, Encoding encoding, string text)
        {
            ScriptFileWrite(path, append, encoding, text, null, ScriptBackup.None);
        }

        /// <summary>
        /// Writes (or appends) text to a script or settings file, creating its folder. With
        /// ScriptBackup.Backup, originalText is kept as &lt;name&gt;_backup.mw3 first.
        /// </summary>
        public static void ScriptFileWrite(string path, bool append, Encoding encoding, string text, string originalText, ScriptBackup backup)
        {
            if (backup == ScriptBackup.Backup && originalText != null)
            {
                string backupPath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), Path.GetFileNameWithoutExtension(path) + "_backup.mw3");
                WriteText(backupPath, false, encoding, originalText);
            }
            WriteText(path, append, encoding, text);
        }

        /// <summary>
        /// Keeps a script that could not be converted as a .old file (path), creating its folder.
        /// </summary>
        public static void SaveScriptAsOld(string path, string text, bool append, Encoding encoding)
        {
            WriteText(path, append, encoding, text);
        }

        private static void WriteText(string path, bool append, Encoding encoding, string text)
        {
            string fullPath = Path.GetFullPath(path);
            string dir = Path.GetDirectoryName(fullPath);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            lock (lockedScripts)
            {
                // A locked script is released for the write and locked again after it.
                FileStream locked;
                bool wasLocked = lockedScripts.TryGetValue(fullPath, out locked);
                if (wasLocked)
                    locked.Dispose();
                try
                {
                    using (StreamWriter sw = new StreamWriter(fullPath, append, encoding))
                    {
                        sw.Write(text);
                    }
                }
                finally
                {
                    if (wasLocked)
                        lockedScripts[fullPath] = new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                }
            }
        }

        /// <summary>
        /// Script lines joined with CR LF, the line break scripts are split at.
        /// </summary>
        public static string ScriptLinesToString(List<string> lines)
        {
            return string.Join("\r\n", lines.ToArray());
        }

        public static void ScriptLinesToString(List<string> lines, ref string source)
        {
            source = ScriptLinesToString(lines);
        }

        /// <summary>
        /// Reads the "Image Rotation:" line of the script header ([MWTAG1] block) into
        /// RotationDegree; 0 when there is none.
        /// </summary>
        public static void GetScriptRotation(ref XKDevice xkd)
        {
            xkd.RotationDegree = 0;
            string value = GetHeaderValue(xkd.ScriptSource, "Image Rotation:");
            int degree;
            if (value != null && int.TryParse(value, out degree))
                xkd.RotationDegree = degree;
        }

        /// <summary>
        /// The text after key on a comment line of the header block, trimmed; null when absent.
        /// </summary>
        private static string GetHeaderValue(string source, string key)
        {
            if (string.IsNullOrEmpty(source))
                return null;
            List<string> lines = Util.SplitScrLines(source);
            bool inHeader = false;
            foreach (string line in lines)
            {
                if (line.StartsWith("'") && line.Contains("[MWTAG1]"))
                    inHeader = true;
                else if (line.StartsWith("'") && line.Contains("[/MWTAG1]"))
                    break;
                else if (inHeader && line.StartsWith("'") && line.Contains(key))
                    return line.Substring(line.IndexOf(key) + key.Length).Trim();
            }
            return null;
        }

        /// <summary>
        /// Finds the "Case &lt;cid&gt;" line of a key in the script (cidStart) and the last line of
        /// its body (keycaseEnd), the line before the next Case or End Select. keycaseEnd equals
        /// cidStart for an empty body; both are -1 when the key has no case.
        /// </summary>
        public static void UpdateSectionIndexes(object unused, XKDevice xkd, List<string> script, int cid, ref int cidStart, ref int keycaseEnd)
        {
            cidStart = -1;
            keycaseEnd = -1;
            Regex caseLine = new Regex("^\\s*Case " + cid + "(?![0-9])");
            for (int i = 0; i < script.Count; i++)
            {
                if (caseLine.IsMatch(script[i]))
                {
                    cidStart = i;
                    break;
                }
            }
            if (cidStart < 0)
                return;
            keycaseEnd = cidStart;
            for (int i = cidStart + 1; i < script.Count; i++)
            {
                string t = script[i].TrimStart();
                if (t.StartsWith("Case ") || t.StartsWith("End Select"))
                    break;
                keycaseEnd = i;
            }
        }
        #endregion

        #region Script template
        /// <summary>
        /// Fills a script template for a device: %DEVICENAME%, %PID%, %UID% and %DATE%. A generic
        /// template (not fromDeviceTemplate) gets the device's keys at %KEYCASES%, one Case with an
        /// empty press/release block per key.
        /// </summary>
        public static string FillScripTemplate(StreamReader template, Device device, int pid, int uid, bool fromDeviceTemplate)
        {
            string text = template.ReadToEnd();
            text = text.Replace("%DEVICENAME%", device.Name);
            text = text.Replace("%PID%", pid.ToString());
            text = text.Replace("%UID%", uid.ToString());
            text = text.Replace("%DATE%", DateTime.Now.ToString("yyyy-MM-dd"));
            if (!fromDeviceTemplate)
            {
                List<string> cases = new List<string>();
                foreach (Button b in device.input.generalData.buttons)
                {
                    cases.Add("Case " + b.cid + " '" + b.Name);
                    cases.Add("\tIf State 'Pressed          [MWTAG10]");
                    cases.Add("\tElse 'Released             [MWTAG11]");
                    cases.Add("\tEnd If 'Press-Release      [/MWTAG10/MWTAG11]");
                }
                List<string> lines = Util.SplitScrLines(text);
                for (int i = 0; i < lines.Count; i++)
                {
                    if (lines[i].Contains("%KEYCASES%"))
                    {
                        string indent = lines[i].Substring(0, lines[i].IndexOf("%KEYCASES%"));
                        lines.RemoveAt(i);
                        for (int j = 0; j < cases.Count; j++)
                            lines.Insert(i + j, indent + cases[j]);
                        break;
                    }
                }
                text = ScriptLinesToString(lines);
            }
            return text;
        }

        /// <summary>
        /// Mends a script for a BC30149 compile error ("Class ... must implement 'Sub X(...)' for
        /// interface 'IScript'"): adds an empty implementation of the missing member before the
        /// last End Class and saves the script.
        /// </summary>
        public static void UpdateScriptForError(ref XKDevice xkd, CompilerError error)
        {
            Match m = Regex.Match(error.ErrorText, "must implement '((Sub|Function) (\\w+)\\(.*\\)( As [\\w.\\(\\)]+)?)' for interface '([\\w.]+)'");
            if (!m.Success)
                return;
            List<string> lines = Util.SplitScrLines(xkd.ScriptSource);
            int end = lines.FindLastIndex(l => l.Trim().StartsWith("End Class"));
            if (end < 0)
                return;
            lines.Insert(end, "\tPublic " + m.Groups[1].Value + " Implements " + m.Groups[5].Value + "." + m.Groups[3].Value);
            lines.Insert(end + 1, "\tEnd " + m.Groups[2].Value);
            xkd.ScriptSource = ScriptLinesToString(lines);
            ScriptFileWrite(xkd.ScriptPath, false, Encoding.Unicode, xkd.ScriptSource);
        }
        #endregion

        #region Settings
        /// <summary>
        /// Reads the user's settings file (see AppSettings).
        /// </summary>
        public static void LoadUserAppSetting(string path, out Font font, out string hidUsagePage, out string errLogType, out bool hwModeEnabled, out bool wizardsEnabled, out bool advEditorEnabled)
        {
            AppSettings settings = XML.ObjectXMLSerializer<AppSettings>.Load(path);
            font = new Font(settings.FontFamily, settings.FontSize);
            hidUsagePage = settings.HidUsagePage;
            errLogType = settings.ErrorLogType;
            hwModeEnabled = settings.HWModeEnabled;
            wizardsEnabled = settings.WizardsEnabled;
            advEditorEnabled = settings.AdvEditorEnabled;
        }
        #endregion
    }
}

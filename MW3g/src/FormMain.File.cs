using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ControlLib;
using MWLib;

namespace MW3g
{
    /// <summary>
    /// The File menu: the selected device's script (Script_&lt;PID&gt;_&lt;UID&gt;.mw3, which the
    /// runtime compiles and runs) started over, loaded from another script, saved and copied, and
    /// the editor closed; and the macros the editor reads from the script.
    /// </summary>
    public partial class FormMain : Form
    {
        #region File menu and scripts

        /// <summary>
        /// Starts the device's script over from its template.
        /// </summary>
        private void newToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (xd == null) return;

            string msgText = "This action will replace the current script with a new script from the template.  Click OK to continue, Save Copy to save a copy of the current script and legends and continue or Cancel to abort.";
            string btnChoice = MyMessageBox.ShowBox(msgText, "New Script", "", "&OK", "&Save Copy", "&Cancel");
            // Cancel, or the box closed by its caption (no answer), aborts.
            if (btnChoice != "2" && btnChoice != "3") return;
            if (btnChoice == "3") saveAsToolStripMenuItem_Click(this, null);

            GenerateScriptFromTemplate();
            LorvarioUpdateSelectedDevice(null, true);
            ReloadDevice();
        }

        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (xd == null) return;

            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "MW3 Script|*.mw3";
            ofd.InitialDirectory = Path.GetDirectoryName(xd.ScriptPath);
            if (ofd.ShowDialog(this) == DialogResult.OK)
            {
                LorvarioLoadScript(ofd.FileName);
            }
        }

        /// <summary>
        /// Writes the script and its legends; the runtime loads the script again.
        /// </summary>
        private void SaveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (xd == null) return;

            LorvarioUpdateSelectedDevice(null, true);
            WriteLegendFile(LegendFilePath(xd.ScriptPath));
            UpdateScriptInfo();
        }

        /// <summary>
        /// Writes a copy of the script and its legends under a chosen name; the device keeps its
        /// own script.
        /// </summary>
        private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (xd == null) return;

            saveFileDialog1.Filter = "MW3 Script|*.mw3";
            saveFileDialog1.InitialDirectory = Path.GetDirectoryName(xd.ScriptPath);
            saveFileDialog1.FileName = "Copy of " + Path.GetFileName(xd.ScriptPath);
            if (saveFileDialog1.ShowDialog(this) != DialogResult.OK) return;

            string path = saveFileDialog1.FileName;
            MW.ScriptFileWrite(path, false, Encoding.Unicode, xd.ScriptSource);
            if (panellabels != null)
                WriteLegendFile(LegendFilePath(path));
            else if (File.Exists(LegendFilePath(xd.ScriptPath)))
                File.Copy(LegendFilePath(xd.ScriptPath), LegendFilePath(path), true);
        }

        /// <summary>
        /// Assign Script: another script of the device's script folder becomes the device's
        /// script.
        /// </summary>
        private void AssignScrtoolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (xd == null) return;

            string folder = Path.GetDirectoryName(xd.ScriptPath);
            List<string> choices = new List<string>();
            foreach (string file in Directory.GetFiles(folder, "*.mw3"))
            {
                if (Path.GetFileName(file) != Path.GetFileName(xd.ScriptPath))
                    choices.Add(Path.GetFileNameWithoutExtension(file));
            }
            choices.Sort();
            if (choices.Count == 0)
            {
                MyMessageBox.ShowBox("There is no other script in " + folder + ".", "Assign Script", "", "", "", "&OK");
                return;
            }

            string msgText = "Select the script to assign to " + xd.DeviceName + " (Unit ID " + xd.UID + ").  This action will overwrite the current script and legends.";
            string choice = choices[0];
            string btnChoice = MyMessageBox.ShowBox(msgText, "Assign Script", "", "", "&OK", "&Cancel", choices, ref choice);
            if (btnChoice == "3")
            {
                LorvarioLoadScript(Path.Combine(folder, choice + ".mw3"));
            }
        }

        private void CloseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TerminateApp();
        }

        /// <summary>
        /// Makes the script at path (and its legends) the device's script: its device descriptor
        /// is set to the device, it is written over the device's script, and the runtime and the
        /// editor load it.
        /// </summary>
        private void LorvarioLoadScript(string path)
        {
            if (xd == null || !File.Exists(path)) return;

            List<string> lines = Util.SplitScrLines(MW.GetScriptSource(path));
            int idx = lines.FindIndex(0, new stringMatcher("[MWTAG8]").Match);
            if (idx >= 0)
                lines[idx] = "\tDim MyDevice As Integer() = {" + xd.PID + ", " + (-1) + ", " + xd.UID + "} 'Device Descriptor [MWTAG8]";
            xd.ScriptSource = MW.ScriptLinesToString(lines);

            string legends = LegendFilePath(path);
            if (File.Exists(legends) && legends != LegendFilePath(xd.ScriptPath))
                File.Copy(legends, LegendFilePath(xd.ScriptPath), true);

            LorvarioUpdateSelectedDevice(null, true);
            ReloadDevice();
            LoadLegends();
        }

        /// <summary>
        /// Shows the device again with its new script: its key settings, macros, mode and
        /// rotation.
        /// </summary>
        private void ReloadDevice()
        {
            InitializeMultiKeys(ref xd);
            InitializeRestrictedKeys(ref xd);
            InitializeKeyBlockers(ref xd);
            ClearAllGraphics();
            ShowDevice();
            UpdateScriptInfo();
        }

        /// <summary>
        /// Fills the layer and application lists for the device and shows its picture, macros, mode
        /// and rotation.
        /// </summary>
        private void ShowDevice()
        {
            PopulateLayersCombobox();
            PopulateAppsCombobox();
            SelectDefaultScope();
            LoadDeviceGUI(xd, true);
            LoadMacros_SW();
            LoadMacros_HW_Script();
            ImageMapsRefresh();
            ReadDefaultMode();
            ReadRotation();
        }

        /// <summary>
        /// The device's script filled in from the device's template (not yet written).
        /// </summary>
        private void GenerateScriptFromTemplate()
        {
            if (xd == null || !File.Exists(xd.TemplateScriptPath)) return;

            Device device = XML.ObjectXMLSerializer<Device>.Load(xd.ConfigPath);
            using (StreamReader r = new StreamReader(xd.TemplateScriptPath, Encoding.Unicode))
            {
                xd.ScriptSource = MW.FillScripTemplate(r, device, xd.PID, xd.UID, true);
            }
        }

        /// <summary>
        /// The script's name, description ([MWTAG19]), creation date and last write on the Unit
        /// Data tab.
        /// </summary>
        private void UpdateScriptInfo()
        {
            if (xd == null) return;

            string desc = "";
            string created = "";
            foreach (string str in Util.SplitScrLines(xd.ScriptSource))
            {
                if (str.Contains("[MWTAG19]"))
                {
                    desc = str.Substring(0, str.IndexOf("[MWTAG19]")).Trim(new char[] { ' ', '\'' });
                    desc = desc.Remove(0, desc.IndexOf(":") + 1).Trim();
                }
                else if (str.StartsWith("'") && str.Contains("Created:") && created == "")
                {
                    created = str.Substring(str.IndexOf("Created:") + 8).Trim();
                }
            }
            labelScrName.Text = "Script: " + Path.GetFileName(xd.ScriptPath);
            labelScrDesc.Text = "Script Description: " + desc;
            labelstartdate.Text = "Created: " + created;
            labellastupdated.Text = "Last Updated: " + (File.Exists(xd.ScriptPath) ? File.GetLastWriteTime(xd.ScriptPath).ToString() : "");
        }

        /// <summary>
        /// The device memory items serve hardware resident mode only.
        /// </summary>
        private void EnableHWMode(bool enable)
        {
            ReadDevicetoolStripMenuItem.Enabled = enable;
            WriteTotoolStripMenuItem.Enabled = enable;
            hWMacrosToFileToolStripMenuItem.Enabled = enable;
        }

        private void LoadMacros_SW()
        {
            if (xd == null) return;
            List<string> lines = Util.SplitScrLines(xd.ScriptSource);
            foreach (XKButton xkb in xd.XKControl.XKbutton)
                xkb.MacroSW = ReadKeyMacros(lines, xkb, false);
        }

        /// <summary>
        /// The hardware macros of the script, each with the device bytes it writes.
        /// </summary>
        private void LoadMacros_HW_Script()
        {
            if (xd == null) return;
            List<string> lines = Util.SplitScrLines(xd.ScriptSource);
            foreach (XKButton xkb in xd.XKControl.XKbutton)
            {
                xkb.MacroHW_scr = ReadKeyMacros(lines, xkb, true);
                foreach (Macro m in xkb.MacroHW_scr)
                {
                    string hex = "";
                    List<string> core = new List<string>();
                    foreach (MacroElement me in m.MacroElements)
                    {
                        int start = core.Count;
                        FormCoreMacro(me, m.MacroState, ref core, false);
                        BuildMacroHex(me, core, ref hex, start, core.Count);
                    }
                    m.Hex = hex.Trim();
                }
            }
        }

        /// <summary>
        /// The macros of the key's Case in the script, as ConstructScript writes them: hardware
        /// macros under the "'&lt;layer&gt; [HWTAG1]" and Press/Release ([HWTAG2]/[HWTAG3])
        /// markers, software macros in the Press/Release blocks ([MWTAG10]/[MWTAG11]) of their
        /// layer ([MWTAG16]) and application ([MWTAG15]) checks. Each step is framed by
        /// "'&lt;description&gt;" and "'&lt;/description&gt;"; a line outside a frame is a step
        /// of its own.
        /// </summary>
        private List<Macro> ReadKeyMacros(List<string> lines, XKButton xkb, bool hw)
        {
            List<Macro> macros = new List<Macro>();
            int cidStart = -1;
            int keycaseEnd = -1;
            MW.UpdateSectionIndexes(null, xd, lines, xkb.CID, ref cidStart, ref keycaseEnd);
            if (cidStart < 0) return macros;

            bool inHW = false;
            Layer layerHW = null;
            Layer layer = Scope.LayerDefault_SW;
            App app = Scope.AppDefault_SW;
            MacroState? state = null;
            MacroElement element = null;
            List<string> code = null;
            for (int i = cidStart + 1; i <= keycaseEnd; i++)
            {
                string line = lines[i].Trim();
                Match m;
                if (line == "") continue;
                if (line.Contains("[HWTAG1]"))
                {
                    inHW = true;
                    string name = line.Substring(1, line.IndexOf("[HWTAG1]") - 1).Trim();
                    layerHW = new Layer(name, name);
                    state = null;
                }
                else if (line.Contains("[HWTAG2]")) state = MacroState.Press;
                else if (line.Contains("[HWTAG3]")) state = MacroState.Release;
                else if (ContainsTag16(line))
                {
                    inHW = false;
                    state = null;
                    m = Regex.Match(line, @"If (\w+) = 1 'Layer Check");
                    layer = m.Success ? new Layer(m.Groups[1].Value, m.Groups[1].Value) : Scope.LayerDefault_SW;
                    app = Scope.AppDefault_SW;
                }
                else if (ContainsTag15(line))
                {
                    inHW = false;
                    state = null;
                    m = Regex.Match(line, "If AppName = \"([^\"]*)\" 'App Check");
                    app = m.Success ? new App(m.Groups[1].Value, m.Groups[1].Value) : Scope.AppDefault_SW;
                }
                else if (line.Contains("[/MWTAG10/MWTAG11]") || line.Contains("[/MWTAG15]") || line.Contains("[/MWTAG16]")) state = null;
                else if (line.Contains("[MWTAG10]")) { inHW = false; state = MacroState.Press; }
                else if (line.Contains("[MWTAG11]")) { inHW = false; state = MacroState.Release; }
                else if (state != null && inHW == hw)
                {
                    Layer l = hw ? layerHW : layer;
                    App a = hw ? Scope.AppDefault_SW : app;
                    Macro macro = macros.Find(x => x.Layer.Equals(l) && x.App.Equals(a) && x.MacroState == state);
                    if (macro == null)
                    {
                        macro = new Macro() { Layer = l, App = a, MacroState = state.Value };
                        macros.Add(macro);
                    }
                    if (line.StartsWith("'</") && line.EndsWith(">"))
                    {
                        if (element != null)
                            macro.MacroElements.Add(ReadMacroElement(element.Description, code));
                        element = null;
                    }
                    else if (line.StartsWith("'<") && line.EndsWith(">"))
                    {
                        element = new MacroElement() { Description = line.Substring(2, line.Length - 3) };
                        code = new List<string>();
                    }
                    else if (element != null)
                        code.Add(line);
                    else
                        macro.MacroElements.Add(ReadMacroElement(line, new List<string>() { line }));
                }
            }
            macros.RemoveAll(x => x.MacroElements.Count == 0);
            return macros;
        }

        /// <summary>
        /// One step from its script lines, the reverse of FormCoreMacro: captured keys
        /// (sendScanCode with "scancode:state" pairs), a text, a program or web page; any other
        /// lines are kept as they are.
        /// </summary>
        private MacroElement ReadMacroElement(string description, List<string> code)
        {
            MacroElement me = new MacroElement() { Description = description };
            string line = code.Count == 1 ? code[0] : "";
            Match m = Regex.Match(line, "^(MW3|HW)\\.sendScanCode\\(\"([0-9]+:[01](,[0-9]+:[01])*)\"\\)$");
            if (m.Success)
            {
                me.isKeycaptureMacro = true;
                foreach (string pair in m.Groups[2].Value.Split(','))
                    me.ScanCodes.Add(pair.Split(':').Select(s => Convert.ToInt32(s)).ToArray());
                return me;
            }
            m = Regex.Match(line, "^MW3\\.sendUnicodeString\\(\"(.*)\"\\)$");
            if (m.Success)
            {
                me.isTextMacro = true;
                me.Text = m.Groups[1].Value;
                return me;
            }
            m = Regex.Match(line, "^MW3\\.RunApp\\((\"[^\"]*\"|[^,]*),\"(.*)\"\\)$");
            if (m.Success)
            {
                me.isShortcutMacro = true;
                if (m.Groups[2].Value == "")
                    me.ShortcutPath = m.Groups[1].Value.Trim('"');
                else
                {
                    me.WebBrowser = m.Groups[1].Value;
                    me.URL = m.Groups[2].Value;
                }
                return me;
            }
            me.CustomMacro.AddRange(code);
            return me;
        }

        /// <summary>
        /// Ends the editor; the runtime keeps running.
        /// </summary>
        private void TerminateApp()
        {
            Close();
        }

        /// <summary>
        /// Notes a downloaded installer in the editor's settings file, to be deleted once it has
        /// run.
        /// </summary>
        private void SaveFilePathToDelete(string filePath)
        {
            iniG.IniWriteValue("PDeleteFile", "Path", filePath);
        }

        /// <summary>
        /// Asks whether to save a script that differs from its file; false when the user
        /// cancels.
        /// </summary>
        private bool AskSaveScript()
        {
            if (xd == null || xd.ScriptSource == MW.GetScriptSource(xd.ScriptPath)) return true;

            string msgText = "The script " + Path.GetFileName(xd.ScriptPath) + " has unsaved changes.  Save them?";
            string btnChoice = MyMessageBox.ShowBox(msgText, "Save Script", "", "&Yes", "&No", "&Cancel");
            if (btnChoice == "2") SaveToolStripMenuItem_Click(this, null);
            // Cancel, or the box closed by its caption (no answer), keeps the editor open.
            return btnChoice == "2" || btnChoice == "3";
        }

        #endregion

        #region Legend file

        /// <summary>
        /// The legend file of a script, the one ReadLegendFile("") reads: Legends_&lt;script
        /// name&gt;.lgd beside it.
        /// </summary>
        private static string LegendFilePath(string scriptPath)
        {
            return Path.Combine(Path.GetDirectoryName(scriptPath), "Legends_" + Path.GetFileNameWithoutExtension(scriptPath) + ".lgd");
        }

        #endregion
    }
}

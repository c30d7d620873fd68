using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ControlLib;
using MWLib;

namespace MW3g
{
    /// <summary>
    /// The device menu jobs: the hardware macros read from the device's memory and written to
    /// it, and the device folders.
    /// </summary>
    public partial class FormMain : Form
    {
        #region Device menu

        private void ReadDevicetoolStripMenuItem_Click(object sender, EventArgs e)
        {
            ReadDevice(true, true, true, true);
            LoadMacros_HW_Script();
            LoadMacros_SW();
        }

        private void WriteTotoolStripMenuItem_Click(object sender, EventArgs e)
        {
            SetMouseCursor(this, Cursors.WaitCursor);
            WriteDevice(false);
            SetMouseCursor(this, Cursors.Default);
        }

        /// <summary>
        /// The hardware macros in the device, decoded, one line a macro: key, layer, press or
        /// release, its steps and its bytes; and the keys the device blocks or joins to large keys.
        /// </summary>
        private void hWMacrosToFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (xd == null || !xd.Online) return;

            ReadDevice(false, false, false, false);
            saveFileDialog1.Filter = "Text|*.txt";
            saveFileDialog1.FileName = "HWMacros_" + xd.PID + "_" + xd.UID + ".txt";
            if (saveFileDialog1.ShowDialog(this) != DialogResult.OK) return;

            List<string> lines = new List<string>();
            foreach (XKButton xkb in xd.XKControl.XKbutton)
            {
                if (xkb.MacroHW_dev == null) continue;
                if (xkb.BlockedHW) lines.Add(xkb.Name + "\tBlocked");
                if (xkb.MultiKeyHW != "") lines.Add(xkb.Name + "\tLarge key " + xkb.MultiKeyHW);
                foreach (Macro m in xkb.MacroHW_dev)
                {
                    lines.Add(xkb.Name + "\t" + m.Layer.DisplayName + "\t" + (m.MacroState == MacroState.Press ? "Press" : "Release") + "\t" +
                        string.Join(" ", m.MacroElements.Select(me => me.Description)) + "\t" + m.Hex);
                }
            }
            File.WriteAllLines(saveFileDialog1.FileName, lines);
        }

        /// <summary>
        /// Stops the editor setting the device's LEDs (Blink Device) while checked.
        /// </summary>
        private void disableSetLEDToolStripMenuItem_Click(object sender, EventArgs e)
        {
            disableSetLEDToolStripMenuItem.Checked = !disableSetLEDToolStripMenuItem.Checked;
            if (disableSetLEDToolStripMenuItem.Checked && BlinkDevicetoolStripMenuItem.Checked)
                BlinkDevicetoolStripMenuItem_Click(this, null);
            BlinkDevicetoolStripMenuItem.Enabled = !disableSetLEDToolStripMenuItem.Checked;
        }

        /// <summary>
        /// Copies the device folders (definition, script template and pictures of each device
        /// model) into the folder the user picks.
        /// </summary>
        private void getDeviceFoldersToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (folderBrowserDialog1.ShowDialog(this) != DialogResult.OK) return;

            foreach (string dir in Directory.GetDirectories(MW.DEVDIRPATH, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(Path.Combine(folderBrowserDialog1.SelectedPath, dir.Substring(Path.GetDirectoryName(MW.DEVDIRPATH).Length + 1)));
            foreach (string file in Directory.GetFiles(MW.DEVDIRPATH, "*", SearchOption.AllDirectories))
                File.Copy(file, Path.Combine(folderBrowserDialog1.SelectedPath, file.Substring(Path.GetDirectoryName(MW.DEVDIRPATH).Length + 1)), true);
        }

        /// <summary>
        /// Reads the hardware macros out of the memory of the device (a PI3 device, through the
        /// runtime) into each key's MacroHW_dev, BlockedHW and MultiKeyHW. With toScript they
        /// become the script's hardware macros, with blockers and largeKeys the device's key
        /// blockers and large keys become the script's too. confirm asks first and backs the
        /// script up.
        /// </summary>
        private void ReadDevice(bool toScript, bool confirm, bool blockers, bool largeKeys)
        {
            if (xd == null || !xd.Online || xd.Type != (int)DeviceType.PI3_uCot) return;

            if (confirm)
            {
                string fname = xd.ScriptPath + "bk";
                string msgText = "Hardware macros in the script will be overwritten with those in the device.\n\nCurrent script will be backed up to " + fname;
                if (MyMessageBox.ShowBox(msgText, "Confirm", "", "", "&Read Device", "&Cancel", 0) != "3") return;
                File.Copy(xd.ScriptPath, fname, true);
            }
            SetMouseCursor(this, Cursors.WaitCursor);

            // The device's memory by address: from keymapstart a table of 2-byte addresses (low
            // byte first), one a key's scan code for layer 1 and one at scan code + layer2offset
            // for layer 2; at each address a macro: press length, release length, press bytes,
            // release bytes.
            byte[] buffer = MW3rProxy.ReadDeviceBuffer_pi3(xd.DevID, ref keymapstart, ref layer2offset);
            Dictionary<byte, int> groups = new Dictionary<byte, int>();
            foreach (XKButton xkb in xd.XKControl.XKbutton)
            {
                if (!xkb.HWModeProgrammable) continue;

                bool blocker = false;
                List<byte> largeKey = new List<byte>();
                xkb.MacroHW_dev = new List<Macro>();
                for (int layer = 0; layer < 2; layer++)
                {
                    int entry = keymapstart + 2 * (xkb.ScanCode + layer * layer2offset);
                    int address = buffer[entry] + (buffer[entry + 1] << 8);
                    if (address == 0) continue;

                    Layer hwlayer = new Layer("Layer_" + (layer + 1), "Layer_" + (layer + 1));
                    AddDeviceMacro(xkb, hwlayer, MacroState.Press, buffer, address + 2, buffer[address], ref blocker, ref largeKey);
                    AddDeviceMacro(xkb, hwlayer, MacroState.Release, buffer, address + 2 + buffer[address], buffer[address + 1], ref blocker, ref largeKey);
                }
                xkb.BlockedHW = blocker;
                // A large key lists its keys' scan codes, its main key first; its keys take the tag
                // "-mN-", the main key "-mNm-", N counting the large keys.
                xkb.MultiKeyHW = "";
                if (largeKey.Count > 0)
                {
                    if (!groups.ContainsKey(largeKey[0])) groups.Add(largeKey[0], groups.Count + 1);
                    xkb.MultiKeyHW = "-m" + groups[largeKey[0]] + (largeKey[0] == xkb.ScanCode ? "m-" : "-");
                }
            }

            if (backuphwmacros)
            {
                backuphwmacros = false;
                BackupHWMacroScript();
            }

            if (toScript)
            {
                for (int i = 0; i < xd.XKControl.XKbutton.Count; i++)
                {
                    XKButton xkb = xd.XKControl.XKbutton[i];
                    if (!xkb.HWModeProgrammable) continue;
                    if (xkb.MacroSW == null)
                        xkb.MacroSW = new List<Macro>();
                    xkb.MacroHW_scr = CopyMacros(xkb.MacroHW_dev);
                    if (blockers) xkb.Blocked = xkb.BlockedHW;
                    if (largeKeys) xkb.MultiKey = xkb.MultiKeyHW;
                    ConstructScript(ref xkb);
                }
                if (blockers || largeKeys)
                {
                    List<string> lines = Util.SplitScrLines(xd.ScriptSource);
                    foreach (XKButton xkb in xd.XKControl.XKbutton)
                    {
                        int caseIdx = lines.FindIndex(0, new stringMatcher("Case " + xkb.CID).Match);
                        if (caseIdx < 0) continue;
                        lines[caseIdx] = Regex.Replace(lines[caseIdx], "\\s*-(blocked|m[0-9]+m?)-", "");
                        if (xkb.Blocked) lines[caseIdx] += " -blocked-";
                        if (xkb.MultiKey != "") lines[caseIdx] += " " + xkb.MultiKey;
                    }
                    xd.ScriptSource = MW.ScriptLinesToString(lines);
                }
                LorvarioUpdateSelectedDevice(null, true);
                ImageMapsRefresh();
            }
            SetMouseCursor(this, Cursors.Default);
        }

        /// <summary>
        /// Adds the macro of length bytes at start to the key's device macros, decoded into its
        /// steps (each a description and its script line). The blocker and large key blocks
        /// that lead it are the key's, not the macro's: they only set blocker and largeKey.
        /// </summary>
        private void AddDeviceMacro(XKButton xkb, Layer layer, MacroState state, byte[] buffer, int start, int length, ref bool blocker, ref List<byte> largeKey)
        {
            KeyState keyState = state == MacroState.Press ? KeyState.Press : KeyState.Release;
            List<string> bytes = buffer.Skip(start).Take(length).Select(b => Util.BinToHex(b)).ToList();
            while (bytes.Count > 2 && bytes[0] == "FC" && (bytes[2] == "AA" || bytes[2] == "A0"))
            {
                int blockLength = 2 + Util.HexToBin(bytes[1]);
                AddHWMacro_Pi3(string.Join(" ", bytes.Take(blockLength)), keyState, true, ref blocker, ref largeKey);
                bytes.RemoveRange(0, Math.Min(blockLength, bytes.Count));
            }
            if (bytes.Count == 0) return;

            Macro macro = new Macro() { Layer = layer, App = Scope.AppDefault_SW, MacroState = state, Hex = string.Join(" ", bytes) };
            List<string> steps = AddHWMacro_Pi3(macro.Hex, keyState, true, ref blocker, ref largeKey);
            for (int i = 0; i + 2 < steps.Count; i += 3)
            {
                MacroElement me = new MacroElement();
                me.Description = steps[i].Substring(1, steps[i].Length - 2);
                me.CustomMacro.Add(steps[i + 1]);
                macro.MacroElements.Add(me);
            }
            xkb.MacroHW_dev.Add(macro);
        }

        /// <summary>
        /// Writes the script's hardware macros, key blockers and large keys into the device: a
        /// PI3 device from here, any other through the runtime. Unless quiet, says when done.
        /// </summary>
        private void WriteDevice(bool quiet)
        {
            if (xd == null || !xd.Online) return;

            if (xd.Type == (int)DeviceType.PI3_uCot)
            {
                // The values come in the order of the device's descriptor fields.
                List<int> desc = MW3rProxy.GetDeviceDescriptors(xd, new List<string>() { "Keymapstart", "Layer2offset", "MaxColumns" });
                keymapstart = desc[0];
                layer2offset = desc[1];
                maxcols = desc[2];
                DevWriteState = DeviceWriteState.WriteOK;
                if (!WriteDeviceBuffer_pi3()) return;
            }
            else
            {
                MW3rProxy.WriteDeviceBuffer(xd, new DeviceFirmware() { Type = xd.Type, FVersion = xd.FVersion });
            }

            foreach (XKButton xkb in xd.XKControl.XKbutton)
            {
                xkb.MacroHW_dev = CopyMacros(xkb.MacroHW_scr);
                xkb.BlockedHW = xkb.Blocked;
                xkb.MultiKeyHW = xkb.MultiKey;
            }
            if (!quiet)
                MyMessageBox.ShowBox("Hardware macros written to " + xd.DeviceName + ".", "Write to Device", "", "", "", "&OK");
        }

        /// <summary>
        /// Copies of the macros (sharing their steps), so that the script's and the device's
        /// macros of a key change apart.
        /// </summary>
        private static List<Macro> CopyMacros(List<Macro> macros)
        {
            if (macros == null) return null;
            return macros.Select(m => new Macro() { Layer = m.Layer, App = m.App, MacroState = m.MacroState, Hex = m.Hex, MacroElements = m.MacroElements }).ToList();
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ControlLib;
using MWLib;

namespace MW3g
{
    /// <summary>
    /// The key jobs of the Layout and Labels pictures, the key menu and the macro list: keys are
    /// selected there and their macros copied, moved or deleted, and their Case lines in the
    /// script marked restricted (-restricted-), blocked (-blocked-) or as part of a large key
    /// (-mNm- the main key, -mN- the others).
    /// </summary>
    public partial class FormMain : Form
    {
        // The selected keys (CIDs): a click selects one, a click with Ctrl held adds one.
        List<int> keysSelected = new List<int>();
        // A drag of a key's macros: the key the left button moved on first and the point.
        int dragCID = -1;
        Point dragStart;
        // The names of the keys the key menu acts on, at its top while it is open.
        ToolStripLabel menuHeader = null;

        const string LargeKeyMarker = "-m[0-9]+m?-";

        #region Keys

        private static bool HWMacrosShown
        {
            get { return guimode == GUIMode.HWresident || guimode == GUIMode.HWTagged; }
        }

        private static List<Macro> MacrosOf(XKButton xkb, bool hw)
        {
            return (hw ? xkb.MacroHW_scr : xkb.MacroSW) ?? new List<Macro>();
        }

        private List<XKButton> SelectedKeys()
        {
            return keysSelected.Select(cid => MW.GetXKButton(xd, (ushort)cid)).Where(xkb => xkb != null).ToList();
        }

        /// <summary>
        /// A click selects the key, with Ctrl held it is added to the selection (or taken out);
        /// the right button opens the key menu for the selection.
        /// </summary>
        private void IM_RegionClick(int cid, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                if (!keysSelected.Contains(cid))
                    keysSelected = new List<int> { cid };
            }
            else if ((Control.ModifierKeys & Keys.Control) != 0)
            {
                if (!keysSelected.Remove(cid))
                    keysSelected.Add(cid);
            }
            else
                keysSelected = new List<int> { cid };
            IM.Invalidate();
            IMFull.Invalidate();
            if (e.Button == MouseButtons.Right)
                contextMenuStripIM.Show(Cursor.Position);
        }

        /// <summary>
        /// Dragging a key (with the left button) onto another copies its macros there.
        /// </summary>
        private void IM_RegionMouseMove(int cid, MouseEventArgs e)
        {
            ShowKeyStatus(cid);
            if (e.Button != MouseButtons.Left)
            {
                dragCID = -1;
                return;
            }
            if (dragCID == -1)
            {
                dragCID = cid;
                dragStart = e.Location;
            }
            else if (Math.Abs(e.X - dragStart.X) > SystemInformation.DragSize.Width || Math.Abs(e.Y - dragStart.Y) > SystemInformation.DragSize.Height)
            {
                int source = dragCID;
                dragCID = -1;
                IM.DoDragDrop(source, DragDropEffects.Copy);
            }
        }

        private void IM_RegionDragDrop(int cid, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(typeof(int)))
                return;
            XKButton source = MW.GetXKButton(xd, (ushort)(int)e.Data.GetData(typeof(int)));
            XKButton target = MW.GetXKButton(xd, (ushort)cid);
            if (source == null || target == null || source == target)
                return;
            SetMacros(target, HWMacrosShown, CopyOf(MacrosOf(source, HWMacrosShown)));
            KeysChanged();
        }

        private void IMFull_RegionMouseMove(int cid, MouseEventArgs e)
        {
            ShowKeyStatus(cid);
        }

        /// <summary>
        /// A double-click on a key on the Labels tab asks for the text of the key's legend.
        /// </summary>
        private void IMFull_RegionDoubleClick(int cid, MouseEventArgs e)
        {
            int k = xd == null ? -1 : xd.XKControl.XKbutton.FindIndex(xkb => xkb.CID == cid);
            if (k < 0 || panellabels == null)
                return;
            string text = "";
            if (MyMessageBox.ShowBox("Enter the legend of " + xd.XKControl.XKbutton[k].Name + ".", "Legend", "", "", "&OK", "&Cancel", panellabels[0].lines[0, k], ref text) != "3")
                return;
            panellabels[0].labelexisits[k] = true;
            panellabels[0].lines[0, k] = text;
            WriteLegendFile("");
            IMFull.Invalidate();
        }

        /// <summary>
        /// The status bar names the key under the pointer and what is set for it.
        /// </summary>
        private void ShowKeyStatus(int cid)
        {
            XKButton xkb = MW.GetXKButton(xd, (ushort)cid);
            if (xkb == null)
                return;
            string status = xkb.Name;
            if (xkb.Restricted)
                status += ", restricted";
            if (xkb.Blocked)
                status += ", blocked";
            if (xkb.MultiKey != "")
                status += ", large key " + Regex.Match(xkb.MultiKey, "[0-9]+").Value + (xkb.MultiKey.EndsWith("m-") ? " (main key)" : "");
            toolStripStatusLabel1.Text = status;
        }

        /// <summary>
        /// The key's macros of the mode shown (software or hardware macros) become the macros
        /// given, and its part of the script is built again.
        /// </summary>
        private void SetMacros(XKButton xkb, bool hw, List<Macro> macros)
        {
            if (hw)
                xkb.MacroHW_scr = macros;
            else
                xkb.MacroSW = macros;
            if (xkb.MacroSW == null)
                xkb.MacroSW = new List<Macro>();
            ConstructScript(ref xkb);
        }

        private static List<Macro> CopyOf(List<Macro> macros)
        {
            return macros.Select(m => new Macro() { Layer = m.Layer, App = m.App, MacroState = m.MacroState, Hex = m.Hex, MacroElements = new List<MacroElement>(m.MacroElements) }).ToList();
        }

        /// <summary>
        /// The changed script is written and the runtime loads it; the pictures and the macro list
        /// show the keys as they now are.
        /// </summary>
        private void KeysChanged()
        {
            LorvarioUpdateSelectedDevice(null, true);
            UpdateScriptInfo();
            ImageMapsRefresh();
        }

        /// <summary>
        /// Takes the marker (a pattern) off the Case line of each key and appends the key's new
        /// marker, if any; the keys' settings are then read from the script, as the runtime reads
        /// them when it loads it.
        /// </summary>
        private void MarkKeys(List<XKButton> keys, string pattern, Func<XKButton, string> marker)
        {
            if (xd == null || keys.Count == 0)
                return;
            List<string> lines = Util.SplitScrLines(xd.ScriptSource);
            foreach (XKButton xkb in keys)
                MarkCaseLine(lines, xkb.CID, pattern, marker(xkb));
            xd.ScriptSource = MW.ScriptLinesToString(lines);
            InitializeMultiKeys(ref xd);
            InitializeRestrictedKeys(ref xd);
            InitializeKeyBlockers(ref xd);
            KeysChanged();
        }

        private static void MarkCaseLine(List<string> lines, ushort cid, string pattern, string marker)
        {
            int caseIdx = lines.FindIndex(0, new stringMatcher("Case " + cid).Match);
            if (caseIdx < 0)
                return;
            lines[caseIdx] = Regex.Replace(lines[caseIdx], " ?" + pattern, "");
            if (marker != "")
                lines[caseIdx] = lines[caseIdx].TrimEnd() + " " + marker;
        }

        private void ClearMultikeyFromScript(ref XKDevice xkd, ushort cid)
        {
            List<string> lines = Util.SplitScrLines(xkd.ScriptSource);
            MarkCaseLine(lines, cid, LargeKeyMarker, "");
            xkd.ScriptSource = MW.ScriptLinesToString(lines);
        }

        #endregion

        #region Key menu

        /// <summary>
        /// The key menu opens for the selected keys, headed by their names, with the items that
        /// apply to them.
        /// </summary>
        private void contextMenuStripIM_Opening(object sender, CancelEventArgs e)
        {
            List<XKButton> keys = SelectedKeys();
            if (keys.Count == 0)
            {
                e.Cancel = true;
                return;
            }
            menuHeader = new ToolStripLabel(string.Join(", ", keys.Select(k => k.Name)));
            contextMenuStripIM.Items.Insert(0, menuHeader);
            toolStripMenuItemCut.Enabled = toolStripMenuItemCopy.Enabled = keys.Count == 1;
            toolStripMenuItemPaste.Enabled = xkbCut != null || xkbCopy != null;
            toolStripMenuItemRestrict.Enabled = keys.Any(k => !k.Restricted);
            toolStripMenuItemUnrestrict.Enabled = keys.Any(k => k.Restricted);
            toolStripMenuItemDelSW.Enabled = keys.Any(k => ImageMap.MacroExists(k.MacroSW));
            toolStripMenuItemDelHW.Enabled = keys.Any(k => ImageMap.MacroExists(k.MacroHW_scr));
            toolStripMenuItemApplyLK.Enabled = xd.MultiKey && keys.Count > 1;
            toolStripMenuItemRemoveLK.Enabled = keys.Any(k => k.MultiKey != "");
            toolStripMenuItemBlocker.Enabled = keys.Any(k => !k.Blocked);
            toolStripMenuItemUnblocker.Enabled = keys.Any(k => k.Blocked);
        }

        private void contextMenuStripIM_Closing(object sender, ToolStripDropDownClosingEventArgs e)
        {
            contextMenuStripIM.Items.Remove(menuHeader);
        }

        private void toolStripMenuItemCut_Click(object sender, EventArgs e)
        {
            xkbCut = SelectedKeys().FirstOrDefault();
            xkbCopy = null;
        }

        private void toolStripMenuItemCopy_Click(object sender, EventArgs e)
        {
            xkbCopy = SelectedKeys().FirstOrDefault();
            xkbCut = null;
        }

        /// <summary>
        /// The selected keys get the macros of the mode shown of the key copied or cut, in place of
        /// their own; a key cut loses them.
        /// </summary>
        private void toolStripMenuItemPaste_Click(object sender, EventArgs e)
        {
            XKButton source = xkbCut ?? xkbCopy;
            if (xd == null || source == null)
                return;
            bool hw = HWMacrosShown;
            List<Macro> macros = MacrosOf(source, hw);
            foreach (XKButton xkb in SelectedKeys())
            {
                if (xkb != source)
                    SetMacros(xkb, hw, CopyOf(macros));
            }
            if (xkbCut != null && xd.XKControl.XKbutton.Contains(xkbCut))
                SetMacros(xkbCut, hw, new List<Macro>());
            xkbCut = null;
            KeysChanged();
        }

        private void toolStripMenuItemRestrict_Click(object sender, EventArgs e)
        {
            MarkKeys(SelectedKeys(), "-restricted-", k => "-restricted-");
        }

        private void toolStripMenuItemUnrestrict_Click(object sender, EventArgs e)
        {
            MarkKeys(SelectedKeys(), "-restricted-", k => "");
        }

        private void toolStripMenuItemDelete_Click(object sender, EventArgs e)
        {
            toolStripMenuItemDelete.ShowDropDown();
        }

        private void toolStripMenuItemDelAll_Click(object sender, EventArgs e)
        {
            DeleteMacros(true, true);
            toolStripMenuItemDelLabels_Click(sender, e);
        }

        private void toolStripMenuItemDelSW_Click(object sender, EventArgs e)
        {
            DeleteMacros(true, false);
        }

        private void toolStripMenuItemDelHW_Click(object sender, EventArgs e)
        {
            DeleteMacros(false, true);
        }

        /// <summary>
        /// The selected keys lose their software and/or hardware macros, of all layers and
        /// applications.
        /// </summary>
        private void DeleteMacros(bool sw, bool hw)
        {
            if (xd == null)
                return;
            foreach (XKButton xkb in SelectedKeys())
            {
                if (sw)
                    SetMacros(xkb, false, new List<Macro>());
                if (hw)
                    SetMacros(xkb, true, new List<Macro>());
            }
            KeysChanged();
        }

        /// <summary>
        /// The selected keys lose their legends and get the size of their key group again.
        /// </summary>
        private void toolStripMenuItemDelLabels_Click(object sender, EventArgs e)
        {
            if (xd == null || panellabels == null)
                return;
            foreach (int cid in keysSelected)
            {
                int k = xd.XKControl.XKbutton.FindIndex(xkb => xkb.CID == cid);
                if (k >= 0)
                    ClearOutLegends(k);
            }
            SetKeySizes();
            WriteLegendFile("");
            IMFull.Invalidate();
        }

        /// <summary>
        /// The selected keys become one large key: a press of any of them runs the macros of the
        /// main key, the first of them in the device's order.
        /// </summary>
        private void toolStripMenuItemApplyLK_Click(object sender, EventArgs e)
        {
            List<XKButton> keys = SelectedKeys();
            if (xd == null || keys.Count < 2)
                return;
            XKButton main = xd.XKControl.XKbutton.First(keys.Contains);
            int groupNumber = 1 + xd.XKControl.XKbutton.Select(xkb => xkb.MultiKey == "" ? 0 : Convert.ToInt32(Regex.Match(xkb.MultiKey, "[0-9]+").Value)).Max();
            MarkKeys(keys, LargeKeyMarker, k => "-m" + groupNumber + (k == main ? "m-" : "-"));
            SetKeySizes();
        }

        /// <summary>
        /// The keys of the selected keys' large keys become single keys again.
        /// </summary>
        private void toolStripMenuItemRemoveLK_Click(object sender, EventArgs e)
        {
            if (xd == null)
                return;
            List<string> groups = SelectedKeys().Where(k => k.MultiKey != "").Select(k => Regex.Match(k.MultiKey, "[0-9]+").Value).ToList();
            foreach (XKButton xkb in xd.XKControl.XKbutton)
            {
                if (xkb.MultiKey != "" && groups.Contains(Regex.Match(xkb.MultiKey, "[0-9]+").Value))
                {
                    xkb.MultiKey = "";
                    ClearMultikeyFromScript(ref xd, xkb.CID);
                }
            }
            SetKeySizes();
            KeysChanged();
        }

        private void toolStripMenuItemBlocker_Click(object sender, EventArgs e)
        {
            MarkKeys(SelectedKeys(), "-blocked-", k => "-blocked-");
        }

        private void toolStripMenuItemUnblocker_Click(object sender, EventArgs e)
        {
            MarkKeys(SelectedKeys(), "-blocked-", k => "");
        }

        #endregion

        #region Macro list

        /// <summary>
        /// A double-click on a row opens its key's programming window.
        /// </summary>
        private void dgwList_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.RowIndex >= 0)
                OpenProgInterface((ushort)dgwList.Rows[e.RowIndex].Tag);
        }

        private void dgwList_RowHeaderMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            dgwList_CellMouseDoubleClick(sender, e);
        }

        /// <summary>
        /// The key of the row chosen in the list becomes the selected key.
        /// </summary>
        private void dgwList_CurrentCellChanged(object sender, EventArgs e)
        {
            if (dgwList.CurrentRow == null || !dgwList.Focused)
                return;
            keysSelected = new List<int> { (ushort)dgwList.CurrentRow.Tag };
            IM.Invalidate();
            IMFull.Invalidate();
        }

        #endregion
    }
}

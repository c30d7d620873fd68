using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MWLib;

namespace MW3g
{
    public partial class FormMain : Form
    {
        // The key programming window while one is open.
        static VisProgUI progUI = null;

        /// <summary>
        /// Opens the programming window of the key cid of the device shown, for the scope chosen
        /// in the layer and app lists. A window open for another key closes first. While a window
        /// is open, programming is set. The runtime calls this from its pipe thread.
        /// </summary>
        public static void OpenProgInterface(int cid)
        {
            if (fm.InvokeRequired)
            {
                fm.BeginInvoke(new Action<int>(OpenProgInterface), cid);
                return;
            }
            XKButton xkb = MW.GetXKButton(fm.xd, (ushort)cid);
            if (xkb == null)
                return;
            if (progUI != null)
            {
                if (progUI.CID == cid)
                {
                    progUI.Activate();
                    return;
                }
                progUI.Close();
            }
            progUI = new VisProgUI(xkb, scope_active, guimode == GUIMode.HWresident || guimode == GUIMode.HWTagged);
            progUI.MinimumSize = new Size(VisProgUI_minW, VisProgUI_minH);
            progUI.MacroSaved += MacroSavedEventHandler;
            progUI.FormClosed += (sender, e) =>
            {
                if (progUI == sender)
                {
                    progUI = null;
                    programming = false;
                }
            };
            programming = true;
            progUI.Show(fm);
        }

        /// <summary>
        /// Puts the window's press and release macros in place of the key's macros of the same
        /// scope, rebuilds the key's part of the script from them and hands the script to the
        /// runtime, which compiles it again.
        /// </summary>
        private static void SaveMacros(ProgramInterfaces.iProgram program)
        {
            VisProgUI prog = (VisProgUI)program;
            XKButton xkb = MW.GetXKButton(fm.xd, (ushort)prog.CID);
            if (xkb == null)
                return;
            if (xkb.MacroSW == null)
                xkb.MacroSW = new List<Macro>();
            if (prog.HWMacros && xkb.MacroHW_scr == null)
                xkb.MacroHW_scr = new List<Macro>();
            List<Macro> macros = prog.HWMacros ? xkb.MacroHW_scr : xkb.MacroSW;
            macros.RemoveAll(prog.InScope);
            foreach (Macro m in new Macro[] { prog.Press, prog.Release })
            {
                if (m.MacroElements.Count > 0)
                    macros.Add(m);
            }
            fm.ConstructScript(ref xkb);
            fm.LorvarioUpdateSelectedDevice(null, true);
            fm.ImageMapsRefresh();
        }

        /// <summary>
        /// A scriptlet's lines (Scriplet, CR LF separated) between its description tags.
        /// </summary>
        private IEnumerable<string> GetScripletCode(MacroElement me, MacroState ms, bool swmode)
        {
            List<string> lines = new List<string>();
            lines.Add("'<" + me.Description + ">");
            lines.AddRange(Util.SplitScrLines(me.Scriplet));
            lines.Add("'</" + me.Description + ">");
            return lines;
        }

        /// <summary>
        /// The script line that sends captured keys: "scancode:state" pairs (1 press, 0 release),
        /// through MW3 in software mode and through HW for hardware macros.
        /// </summary>
        private string BuildScanCodeStr(List<int[]> scanCodes, bool swmode)
        {
            string keys = string.Join(",", scanCodes.Select(sc => sc[0] + ":" + sc[1]).ToArray());
            return (swmode ? "MW3" : "HW") + ".sendScanCode(\"" + keys + "\")";
        }

        /// <summary>
        /// A double-click on a key opens its programming window.
        /// </summary>
        private void IM_RegionDoubleClick(int cid, MouseEventArgs e)
        {
            OpenProgInterface(cid);
        }
    }
}

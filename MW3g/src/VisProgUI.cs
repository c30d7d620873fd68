/*
 * Holds a key's press and release steps for one scope as two Macro objects and lets the user add,
 * delete and clear steps on whichever of them the selected tab shows. The constructor fills both
 * from the key's software or hardware macro list. KeyCaptureBox turns each new key press or
 * release into a scan code that RecordKey appends to one open captured-keys step; any other edit,
 * and any tab change, closes that step. After every change, ShowElements rebuilds both lists from
 * the descriptions, so list rows and step indexes stay in the same order. Save only raises
 * MacroSaved; the handler reads Press and Release.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using MW3r.Tools;
using MW3r.Utilities;
using MWLib;
using Button = System.Windows.Forms.Button;

namespace MW3g
{
    /// <summary>
    /// The programming window of one key: the steps of its press and its release macro in one
    /// scope (a layer and, for software macros, an application). Keys typed into the keystroke box
    /// become a captured-keys step, a text a unicode string step, a program path a run-app step.
    /// Save raises MacroSaved (FormMain.SaveMacros takes Press and Release); Cancel closes.
    /// </summary>
    public class VisProgUI : Form, ProgramInterfaces.iProgram
    {
        public event EventHandler MacroSaved;

        public int CID;
        public bool HWMacros;
        /// <summary>
        /// Both carry the scope's Layer and App; InScope compares other macros against Press's
        /// pair, so these must exist before it is called.
        /// </summary>
        public Macro Press;
        public Macro Release;

        // The captured-keys step that typed keys go on with; a new one starts after any other edit.
        MacroElement recording = null;

        /// <summary>
        /// Shows the key's macros (software or hardware ones) of the scope; the window edits copies
        /// of their step lists.
        /// </summary>
        public VisProgUI(XKButton xkb, Scope scope, bool hwMacros)
        {
            InitializeComponent();
            CID = xkb.CID;
            HWMacros = hwMacros;
            // Press must be set before the Where below, because InScope reads Press.Layer and
            // Press.App.
            Press = new Macro() { Layer = scope.Layer, App = scope.App, MacroState = MacroState.Press };
            Release = new Macro() { Layer = scope.Layer, App = scope.App, MacroState = MacroState.Release };
            List<Macro> macros = hwMacros ? xkb.MacroHW_scr : xkb.MacroSW;
            if (macros != null)
            {
                // A macro whose state is Release goes to Release and any other state to Press;
                // several macros in scope are joined in list order. The lists are new, but
                // AddRange adds the same MacroElement objects.
                foreach (Macro m in macros.Where(InScope))
                    (m.MacroState == MacroState.Release ? Release : Press).MacroElements.AddRange(m.MacroElements);
            }
            // Hardware macros have no application part, so the title leaves it out.
            Text = xkb.Name + " - " + scope.Layer.DisplayName + (hwMacros ? "" : " / " + scope.App.DisplayName);
            ShowElements();
        }

        /// <summary>
        /// Whether a macro of the key belongs to this window's scope: its layer and, for software
        /// macros, its application.
        /// </summary>
        public bool InScope(Macro m)
        {
            // The static Equals also counts two null layers or apps as equal.
            return Equals(m.Layer, Press.Layer) && (HWMacros || Equals(m.App, Press.App));
        }

        public void FormClose()
        {
            Close();
        }

        /// <summary>
        /// The macro of the chosen tab, press or release.
        /// </summary>
        private Macro Current
        {
            // Any index but 1, including -1 when nothing is chosen, means Press.
            get { return tabControlState.SelectedIndex == 1 ? Release : Press; }
        }

        private void ShowElements()
        {
            // New lists are bound each time, so the ListBoxes show the current steps; the row
            // order equals the MacroElements order, which buttonDelete relies on.
            listBoxPress.DataSource = Press.MacroElements.Select(me => me.Description).ToList();
            listBoxRelease.DataSource = Release.MacroElements.Select(me => me.Description).ToList();
        }

        private void AddElement(MacroElement me)
        {
            Current.MacroElements.Add(me);
            // Clearing recording makes the next typed key start a new captured-keys step after
            // this one, not join the older one.
            recording = null;
            ShowElements();
        }

        /// <summary>
        /// A key pressed (or released) in the keystroke box goes on the step being recorded.
        /// </summary>
        private void RecordKey(int scanCode, bool press)
        {
            if (recording == null)
            {
                recording = new MacroElement() { isKeycaptureMacro = true };
                // The step goes into the list at once and later keys are added to it in place.
                Current.MacroElements.Add(recording);
            }
            recording.ScanCodes.Add(new int[] { scanCode, press ? 1 : 0 });
            // The description is rebuilt from every scan code, e.g. a key shown as "a" pressed and
            // released gives "Keys[a↓a↑]".
            recording.Description = "Keys[" + KeysText(recording.ScanCodes) + "]";
            // The key box shows the step's text; typed characters never reach it, as KeyCaptureBox
            // swallows them.
            textBoxKeys.Text = recording.Description;
            ShowElements();
        }

        /// <summary>
        /// The keys in the notation the runtime's script converter writes: each key's character,
        /// else its name in angle brackets, then ↓ for a press and ↑ for a release.
        /// </summary>
        private static string KeysText(List<int[]> scanCodes)
        {
            string text = "";
            foreach (int[] sc in scanCodes)
            {
                string key = KeyboardHelper.GetUnicodeStr(PISendInput.ScanCodeToVK(sc[0]), sc[0]);
                // A one-character string is shown as it is, a longer one in angle brackets, and an
                // empty one leaves only the arrow.
                text += (key.Length > 1 ? "<" + key + ">" : key) + (sc[1] == 1 ? "↓" : "↑");
            }
            return text;
        }

        private void buttonAddText_Click(object sender, EventArgs e)
        {
            // An empty text adds no step.
            if (textBoxText.Text.Length == 0)
                return;
            AddElement(new MacroElement() { isTextMacro = true, Text = textBoxText.Text, Description = textBoxText.Text });
            textBoxText.Clear();
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                if (ofd.ShowDialog(this) == DialogResult.OK)
                    textBoxProgram.Text = ofd.FileName;
            }
        }

        private void buttonAddProgram_Click(object sender, EventArgs e)
        {
            if (textBoxProgram.Text.Length == 0)
                return;
            // Only the file name is shown; the full path is kept in ShortcutPath.
            AddElement(new MacroElement() { isShortcutMacro = true, ShortcutPath = textBoxProgram.Text, Description = Path.GetFileName(textBoxProgram.Text) });
            textBoxProgram.Clear();
        }

        private void buttonDelete_Click(object sender, EventArgs e)
        {
            // The row index of the visible list equals the step index in Current, because
            // ShowElements builds both in the same order.
            ListBox list = tabControlState.SelectedIndex == 1 ? listBoxRelease : listBoxPress;
            if (list.SelectedIndex < 0)
                return;
            Current.MacroElements.RemoveAt(list.SelectedIndex);
            recording = null;
            ShowElements();
        }

        private void buttonClear_Click(object sender, EventArgs e)
        {
            Current.MacroElements.Clear();
            recording = null;
            ShowElements();
        }

        private void tabControlState_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Keys typed after switching tabs start a new step in the other macro.
            recording = null;
            textBoxKeys.Clear();
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            // The window stays open; closing it is left to the handler or Cancel.
            if (MacroSaved != null)
                MacroSaved(this, EventArgs.Empty);
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// A box that takes every key typed into it, Tab, Enter and Escape too, and reports its
        /// scan code (0x80 added for an extended key, as PISendInput takes them) instead of typing
        /// it.
        /// </summary>
        class KeyCaptureBox : TextBox
        {
            public event Action<int, bool> KeyCaptured;

            const int WM_KEYDOWN = 0x100;
            const int WM_KEYUP = 0x101;
            const int WM_SYSKEYDOWN = 0x104;
            const int WM_SYSKEYUP = 0x105;
            const int WM_SYSDEADCHAR = 0x107;
            const uint MAPVK_VK_TO_VSC = 0;

            // A held key repeats its press: only the first one counts.
            HashSet<int> held = new HashSet<int>();

            [DllImport("user32.dll")]
            static extern uint MapVirtualKey(uint uCode, uint uMapType);

            /// <summary>
            /// Claiming every key keeps Tab, Enter, Escape and arrows from moving focus or pressing
            /// a form button.
            /// </summary>
            protected override bool IsInputKey(Keys keyData)
            {
                return true;
            }

            protected override bool ProcessKeyMessage(ref Message m)
            {
                // Only messages from WM_KEYDOWN to WM_SYSDEADCHAR are caught; mouse and other
                // messages go to the base class.
                if (m.Msg < WM_KEYDOWN || m.Msg > WM_SYSDEADCHAR)
                    return base.ProcessKeyMessage(ref m);
                bool press = m.Msg == WM_KEYDOWN || m.Msg == WM_SYSKEYDOWN;
                // Character messages inside the range are swallowed by the return below without
                // being reported, so nothing is typed into the box.
                if (press || m.Msg == WM_KEYUP || m.Msg == WM_SYSKEYUP)
                {
                    // Bit 24 of lParam marks an extended key.
                    int scanCode = (int)MapVirtualKey((uint)m.WParam, MAPVK_VK_TO_VSC) & 0x7F;
                    // For example, a mapped scan code 0x48 with that bit set is reported as 0xC8.
                    if ((((long)m.LParam >> 24) & 1) != 0)
                        scanCode |= 0x80;
                    // A press counts only if the code was not already held and a release only if
                    // it was, so repeats and stray releases are dropped; code 0, where no scan
                    // code is mapped, is never reported.
                    if (scanCode != 0 && (press ? held.Add(scanCode) : held.Remove(scanCode)) && KeyCaptured != null)
                        KeyCaptured(scanCode, press);
                }
                return true;
            }

            protected override void OnLostFocus(EventArgs e)
            {
                // A key released while another control has focus would otherwise stay held and its
                // next press be ignored.
                held.Clear();
                base.OnLostFocus(e);
            }
        }

        private TabControl tabControlState;
        private TabPage tabPagePress;
        private TabPage tabPageRelease;
        private ListBox listBoxPress;
        private ListBox listBoxRelease;
        private Label labelKeys;
        private KeyCaptureBox textBoxKeys;
        private Label labelText;
        private TextBox textBoxText;
        private Button buttonAddText;
        private Label labelProgram;
        private TextBox textBoxProgram;
        private Button buttonBrowse;
        private Button buttonAddProgram;
        private Button buttonDelete;
        private Button buttonClear;
        private Button buttonSave;
        private Button buttonCancel;

        /// <summary>
        /// Besides placing the controls, this wires KeyCaptured to RecordKey and the tab change
        /// that closes the recording step.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControlState = new TabControl();
            this.tabPagePress = new TabPage();
            this.tabPageRelease = new TabPage();
            this.listBoxPress = new ListBox();
            this.listBoxRelease = new ListBox();
            this.labelKeys = new Label();
            this.textBoxKeys = new KeyCaptureBox();
            this.labelText = new Label();
            this.textBoxText = new TextBox();
            this.buttonAddText = new Button();
            this.labelProgram = new Label();
            this.textBoxProgram = new TextBox();
            this.buttonBrowse = new Button();
            this.buttonAddProgram = new Button();
            this.buttonDelete = new Button();
            this.buttonClear = new Button();
            this.buttonSave = new Button();
            this.buttonCancel = new Button();
            this.tabControlState.SuspendLayout();
            this.SuspendLayout();
            //
            // tabControlState
            //
            this.tabControlState.Name = "tabControlState";
            this.tabControlState.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.tabControlState.Controls.Add(this.tabPagePress);
            this.tabControlState.Controls.Add(this.tabPageRelease);
            this.tabControlState.Location = new Point(12, 12);
            this.tabControlState.Size = new Size(396, 190);
            this.tabControlState.SelectedIndexChanged += new EventHandler(this.tabControlState_SelectedIndexChanged);
            this.tabPagePress.Name = "tabPagePress";
            this.tabPagePress.Controls.Add(this.listBoxPress);
            this.tabPagePress.Text = "Press";
            this.tabPageRelease.Name = "tabPageRelease";
            this.tabPageRelease.Controls.Add(this.listBoxRelease);
            this.tabPageRelease.Text = "Release";
            this.listBoxPress.Name = "listBoxPress";
            this.listBoxPress.Dock = DockStyle.Fill;
            this.listBoxRelease.Name = "listBoxRelease";
            this.listBoxRelease.Dock = DockStyle.Fill;
            //
            // keystrokes, text and program
            //
            this.labelKeys.Name = "labelKeys";
            this.labelKeys.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.labelKeys.Location = new Point(12, 215);
            this.labelKeys.Size = new Size(80, 20);
            this.labelKeys.Text = "Keystrokes:";
            this.textBoxKeys.Name = "textBoxKeys";
            this.textBoxKeys.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.textBoxKeys.Location = new Point(96, 212);
            this.textBoxKeys.Size = new Size(312, 20);
            this.textBoxKeys.KeyCaptured += RecordKey;
            this.labelText.Name = "labelText";
            this.labelText.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.labelText.Location = new Point(12, 245);
            this.labelText.Size = new Size(80, 20);
            this.labelText.Text = "Text:";
            this.textBoxText.Name = "textBoxText";
            this.textBoxText.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.textBoxText.Location = new Point(96, 242);
            this.textBoxText.Size = new Size(232, 20);
            this.buttonAddText.Name = "buttonAddText";
            this.buttonAddText.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonAddText.Location = new Point(336, 240);
            this.buttonAddText.Size = new Size(72, 24);
            this.buttonAddText.Text = "Add";
            this.buttonAddText.Click += new EventHandler(this.buttonAddText_Click);
            this.labelProgram.Name = "labelProgram";
            this.labelProgram.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.labelProgram.Location = new Point(12, 275);
            this.labelProgram.Size = new Size(80, 20);
            this.labelProgram.Text = "Program:";
            this.textBoxProgram.Name = "textBoxProgram";
            this.textBoxProgram.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.textBoxProgram.Location = new Point(96, 272);
            this.textBoxProgram.Size = new Size(196, 20);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonBrowse.Location = new Point(298, 270);
            this.buttonBrowse.Size = new Size(30, 24);
            this.buttonBrowse.Text = "...";
            this.buttonBrowse.Click += new EventHandler(this.buttonBrowse_Click);
            this.buttonAddProgram.Name = "buttonAddProgram";
            this.buttonAddProgram.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonAddProgram.Location = new Point(336, 270);
            this.buttonAddProgram.Size = new Size(72, 24);
            this.buttonAddProgram.Text = "Add";
            this.buttonAddProgram.Click += new EventHandler(this.buttonAddProgram_Click);
            //
            // buttons
            //
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.buttonDelete.Location = new Point(12, 310);
            this.buttonDelete.Size = new Size(72, 24);
            this.buttonDelete.Text = "Delete";
            this.buttonDelete.Click += new EventHandler(this.buttonDelete_Click);
            this.buttonClear.Name = "buttonClear";
            this.buttonClear.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.buttonClear.Location = new Point(90, 310);
            this.buttonClear.Size = new Size(72, 24);
            this.buttonClear.Text = "Clear";
            this.buttonClear.Click += new EventHandler(this.buttonClear_Click);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonSave.Location = new Point(258, 310);
            this.buttonSave.Size = new Size(72, 24);
            this.buttonSave.Text = "Save";
            this.buttonSave.Click += new EventHandler(this.buttonSave_Click);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.Location = new Point(336, 310);
            this.buttonCancel.Size = new Size(72, 24);
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            //
            // VisProgUI
            //
            this.ClientSize = new Size(420, 346);
            this.Controls.Add(this.tabControlState);
            this.Controls.Add(this.labelKeys);
            this.Controls.Add(this.textBoxKeys);
            this.Controls.Add(this.labelText);
            this.Controls.Add(this.textBoxText);
            this.Controls.Add(this.buttonAddText);
            this.Controls.Add(this.labelProgram);
            this.Controls.Add(this.textBoxProgram);
            this.Controls.Add(this.buttonBrowse);
            this.Controls.Add(this.buttonAddProgram);
            this.Controls.Add(this.buttonDelete);
            this.Controls.Add(this.buttonClear);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.buttonCancel);
            this.Name = "VisProgUI";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.tabControlState.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using ControlLib;
using Ini;
using MWLib;
using PIEHid32Net;

namespace MW3g
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// The channel to the runtime; program.Main opens it before the form is built.
        /// </summary>
        public static IMacroWorks3r MW3rProxy = null;

        XKDevice xd = null;
        PIEDevice[] PIdevices = new PIEDevice[0];
        static PIEDevice[] PIEdevices = new PIEDevice[0];
        IniFile iniG = null;
        IniFile iniR = null;

        public PANEL_LABELS[] panellabels = null;
        public PANEL_LABELS[] currentpanellabel = null;
        PANEL_LAYOUTS[] printpanellayouts = null;
        int printthiskey = 0;
        List<int> tootall = new List<int>();
        bool tootallflag = false;
        bool nofillprintpanel = false;
        int precutsheets = 0;
        List<string> keywidths = new List<string>();
        List<string> keyheights = new List<string>();
        List<string> keynames = new List<string>();

        int layer2offset = 0;
        int keymapstart = 0;
        int maxcols = 0;
        int MaxAddressToRead = 0;
        const int MEMORY_CAPACITY_64K = 0xFFFF;
        DeviceWriteState DevWriteState = DeviceWriteState.WriteOK;

        bool mewriting = false;
        public static bool programming = false;
        bool pattitrigger = false;
        bool noshowagain = false;
        bool backuphwmacros = false;
        bool TooLong = false;
        bool passwordmacro = false;
        Control c = null;
        System.Threading.Timer FlashLedTimer = null;
        Thread updateThread = null;
        ManualResetEvent updateStopThread = new ManualResetEvent(false);
        ManualResetEvent updateThreadStopped = new ManualResetEvent(false);

        // Set while the device list is refilled, so the list's own selection changes load nothing.
        bool devlistupdating = false;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern int RegisterWindowMessage(string message);

        /// <summary>
        /// args[0] is the process id of the runtime that started the editor. The device list comes
        /// from the runtime's tray entries ("XKDevice|name|PID|UID|DevID|Mode|ModeDisplay").
        /// </summary>
        public FormMain(string[] args)
        {
            InitializeComponent();
            fm = this;
            if (args.Length > 0)
                parentProcessID = Convert.ToInt32(args[0]);

            // The runtime writes its requests to iniR, the editor its own to iniG.
            Directory.CreateDirectory(MW.LOCALAPPDATADIR);
            iniR = new IniFile(Path.Combine(MW.LOCALAPPDATADIR, "MW3r.ini"));
            iniG = new IniFile(Path.Combine(MW.LOCALAPPDATADIR, "MW3g.ini"));
            fileSystemWatcher2.Path = MW.LOCALAPPDATADIR;
            fileSystemWatcher2.Filter = "MW3r.ini";

            MW3rProxy.GetAppSettings(ref fontFamily, ref ErrLogType, ref HWModeEnabled, ref WizardsEnabled, ref AdvEditorEnabled);

            comboBoxDevice.DataSource = DevList;
            List<DevItem> items = new List<DevItem>();
            foreach (string s in MW3rProxy.GetAllDeviceInfo())
            {
                string[] split = s.Split('|');
                items.Add(new DevItem(split[1], Convert.ToInt32(split[2]), Convert.ToInt32(split[3]), Convert.ToInt32(split[4]), split[6]));
            }
            UpdateDevList(items);
            // The tab pages have their size once the form shows: the pictures are fitted again.
            Shown += FormMain_SizeChanged;
            IMFull.Paint += IMFull_Paint;
            timerMain.Start();
        }

        #region Device list and app list

        /// <summary>
        /// Refills the device list, keeping the device shown when it is still listed. With none
        /// shown yet, the device the runtime has selected (PID, UID, DevID) is shown, else the
        /// first one. The runtime sends its list whenever it enumerates its devices, so they are
        /// enumerated here anew too.
        /// </summary>
        public static void UpdateDevList(List<DevItem> items)
        {
            if (fm.InvokeRequired)
            {
                fm.BeginInvoke(new Action<List<DevItem>>(UpdateDevList), items);
                return;
            }
            // The same enumeration as the runtime's, so a device's DevID indexes it here too.
            foreach (PIEDevice dev in fm.PIdevices)
                dev.CloseInterface();
            fm.PIdevices = PIEDevice.EnumeratePIE();
            PIEdevices = fm.PIdevices;
            string[] wanted = null;
            if (fm.xd != null)
                wanted = new string[] { fm.xd.PID.ToString(), fm.xd.UID.ToString() };
            else
                wanted = MW3rProxy.GetSelectedDeviceInfo();
            int index = 0;
            fm.devlistupdating = true;
            DevList.Clear();
            foreach (DevItem item in items)
            {
                if (wanted != null && item.Pid.ToString() == wanted[0] && item.UnitID.ToString() == wanted[1])
                    index = DevList.Count;
                DevList.Add(item);
            }
            if (DevList.Count > 0)
                fm.comboBoxDevice.SelectedIndex = index;
            fm.devlistupdating = false;
            fm.comboBoxDevice_SelectedIndexChanged(fm, EventArgs.Empty);
            // The device shown opens its interface in the new enumeration, also when it keeps its
            // DevID (the selection loads only a changed device).
            if (fm.xd != null && fm.xd.DevID >= 0 && fm.xd.DevID < fm.PIdevices.Length)
                fm.PIdevices[fm.xd.DevID].SetupInterface();
        }

        public static void UpdateAppCombobox()
        {
            if (fm.InvokeRequired)
            {
                fm.BeginInvoke(new MethodInvoker(UpdateAppCombobox));
                return;
            }
            fm.PopulateAppsCombobox();
        }

        private void comboBoxDevice_SelectedIndexChanging(object sender, CancelEventArgs e)
        {
            if (programming && !devlistupdating)
                e.Cancel = true;
        }

        /// <summary>
        /// Loads the chosen device from the runtime and shows it, unless it is the one shown.
        /// </summary>
        private void comboBoxDevice_SelectedIndexChanged(object sender, EventArgs e)
        {
            DevItem item = comboBoxDevice.SelectedItem as DevItem;
            if (devlistupdating)
                return;
            if (item == null)
            {
                xd = null;
                ClearAllGraphics();
                return;
            }
            if (xd != null && xd.PID == item.Pid && xd.UID == item.UnitID && xd.DevID == item.DevID)
                return;

            SetMouseCursor(this, Cursors.WaitCursor);
            xd = MW3rProxy.GetXKDevice(item.Pid, item.UnitID, item.DevID);
            ClearAllGraphics();
            if (xd != null)
            {
                MW3rProxy.SetSelectedDevice(xd);
                if (xd.DevID >= 0 && xd.DevID < PIdevices.Length)
                    PIdevices[xd.DevID].SetupInterface();
                ShowDevice();
                LoadLegends();
                UpdateScriptInfo();
            }
            SetMouseCursor(this, Cursors.Default);
        }

        private void labelDevice_Click(object sender, EventArgs e)
        {
            comboBoxDevice.Focus();
            comboBoxDevice.DroppedDown = true;
        }

        /// <summary>
        /// Hardware macros have the device's two layers; software macros the default layer and
        /// the layers the script checks.
        /// </summary>
        private void PopulateLayersCombobox()
        {
            List<Layer> layers = new List<Layer>();
            if (guimode == GUIMode.HWresident || guimode == GUIMode.HWTagged)
            {
                layers.Add(new Layer("Layer_1", "Layer_1"));
                layers.Add(new Layer("Layer_2", "Layer_2"));
            }
            else
            {
                layers.Add(Scope.LayerDefault_SW);
                if (xd != null)
                {
                    foreach (Match m in Regex.Matches(xd.ScriptSource, @"If (\w+) = 1 'Layer Check \[MWTAG16\]"))
                    {
                        if (!layers.Any(l => l.VarName == m.Groups[1].Value))
                            layers.Add(new Layer(m.Groups[1].Value, m.Groups[1].Value));
                    }
                }
            }
            comboBoxLayer.DataSource = layers;
        }

        /// <summary>
        /// Software macros can be given to all applications, to one the script already checks or
        /// to one with an open window; hardware macros apply to all.
        /// </summary>
        private void PopulateAppsCombobox()
        {
            List<App> apps = new List<App>() { Scope.AppDefault_SW };
            if (guimode != GUIMode.HWresident && guimode != GUIMode.HWTagged)
            {
                List<string> names = new List<string>();
                if (xd != null)
                {
                    foreach (Match m in Regex.Matches(xd.ScriptSource, "AppName = \"([^\"]*)\" 'App Check \\[MWTAG15\\]"))
                        names.Add(m.Groups[1].Value);
                }
                foreach (MW3r.Tools.PIWindow w in MW3r.Tools.PIWindow.OpenWindows)
                {
                    try { names.Add(Process.GetProcessById(w.ProcessID).ProcessName); }
                    catch (ArgumentException) { }
                }
                foreach (string name in names.Distinct())
                    apps.Add(new App(name, name));
            }
            App selected = comboBoxApp.SelectedItem as App;
            comboBoxApp.DataSource = apps;
            if (selected != null && apps.Contains(selected))
                comboBoxApp.SelectedIndex = apps.IndexOf(selected);
        }

        private void SelectDefaultScope()
        {
            if (comboBoxLayer.Items.Count > 0) comboBoxLayer.SelectedIndex = 0;
            if (comboBoxApp.Items.Count > 0) comboBoxApp.SelectedIndex = 0;
            scope_active = new Scope(comboBoxLayer.SelectedItem as Layer, comboBoxApp.SelectedItem as App);
        }

        private void comboBoxLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (comboBoxLayer.SelectedItem == null) return;
            scope_active.Layer = (Layer)comboBoxLayer.SelectedItem;
            ImageMapsRefresh();
        }

        private void comboBoxApp_SelectedIndexChanging(object sender, CancelEventArgs e)
        {
            if (programming)
                e.Cancel = true;
        }

        private void comboBoxApp_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (comboBoxApp.SelectedItem == null) return;
            scope_active.App = (App)comboBoxApp.SelectedItem;
            ImageMapsRefresh();
        }

        /// <summary>
        /// The open list is as wide as its longest application name.
        /// </summary>
        private void comboBoxApp_DropDown(object sender, EventArgs e)
        {
            int width = ComboBoxAppWidth;
            foreach (App app in comboBoxApp.Items)
                width = Math.Max(width, TextRenderer.MeasureText(app.DisplayName, comboBoxApp.Font).Width + SystemInformation.VerticalScrollBarWidth);
            comboBoxApp.DropDownWidth = width;
        }

        /// <summary>
        /// Keys typed after a choice go to the device view, not to the application list.
        /// </summary>
        private void comboBoxApp_DropDownClosed(object sender, EventArgs e)
        {
            tabControlDevice.Focus();
        }

        #endregion

        #region Device views

        private void ClearAllGraphics()
        {
            IM.DeviceLayout.Clear();
            IMFull.DeviceLayout.Clear();
            IM.Image = null;
            IMFull.Image = null;
            dgwList.Rows.Clear();
        }

        /// <summary>
        /// Shows the device's data on the Unit Data tab and its picture turned by the device's
        /// rotation, scaled to the Layout page on the Layout tab and at full size on the Labels
        /// tab, with a region for every key. With loadImage false the pictures already shown (e.g.
        /// just turned) are kept.
        /// </summary>
        private void LoadDeviceGUI(XKDevice xkd, bool loadImage)
        {
            if (xkd == null)
                return;
            labelName.Text = "Name: " + xkd.DeviceName + xkd.DeviceModeDisplay;
            labelPID.Text = "PID: " + xkd.PID;
            labelUID.Text = "Unit ID: " + xkd.UID;
            labelFirmware.Text = "Firmware: " + xkd.FVersion;
            Label[] endpoints = { labelEndpoint1, labelEndpoint2, labelEndpoint3, labelEndpoint4, labelEndpoint5, labelEndpoint6 };
            for (int i = 0; i < endpoints.Length; i++)
                endpoints[i].Text = i < xkd.MyEndpoints.Count ? xkd.MyEndpoints[i].ID + ": " + xkd.MyEndpoints[i].Name : "";

            if (string.IsNullOrEmpty(xkd.DeviceImgPath))
                return;
            if (loadImage || IM.Image == null)
            {
                Bitmap picture;
                // A copy, so the image file is not held open.
                using (Image img = Image.FromFile(xkd.DeviceImgPath))
                    picture = new Bitmap(img);
                originalimagewidth = picture.Width;
                originalimageheight = picture.Height;
                for (int r = 0; r < xkd.RotationDegree; r += 90)
                    picture.RotateFlip(RotateFlipType.Rotate90FlipNone);
                IM.Image = picture;
                IMFull.Image = new Bitmap(picture);
            }
            double ratio = Math.Min((double)tabPageLayout.ClientSize.Width / IM.Image.Width, (double)tabPageLayout.ClientSize.Height / IM.Image.Height);
            IM.Size = new Size((int)(IM.Image.Width * ratio), (int)(IM.Image.Height * ratio));
            IMFull.Size = IMFull.Image.Size;

            IM.DeviceLayout.Clear();
            IMFull.DeviceLayout.Clear();
            foreach (XKButton xkb in xkd.XKControl.XKbutton)
            {
                if (!xkb.GUI || xkb.Coordinates == null || xkb.Coordinates.Count < 4)
                    continue;
                IM.DeviceLayout.Add(KeyLayout(xkb, xkd.RotationDegree, ratio));
                IMFull.DeviceLayout.Add(KeyLayout(xkb, xkd.RotationDegree, 1));
            }
            IM.Invalidate();
            IMFull.Invalidate();
        }

        /// <summary>
        /// The key's rectangle, given in the unturned picture, turned with the picture and scaled.
        /// A quarter turn clockwise takes (x, y) of a picture h high to (h - y, x).
        /// </summary>
        private ButtonLayout KeyLayout(XKButton xkb, int rotation, double ratio)
        {
            int[] p = { xkb.Coordinates[0], xkb.Coordinates[1], xkb.Coordinates[2], xkb.Coordinates[3] };
            int w = (int)originalimagewidth;
            int h = (int)originalimageheight;
            for (int r = 0; r < rotation; r += 90)
            {
                p = new int[] { h - p[1], p[0], h - p[3], p[2] };
                int t = w;
                w = h;
                h = t;
            }
            ButtonLayout bl = new ButtonLayout();
            bl.CID = xkb.CID;
            bl.AddRectangle((int)(p[0] * ratio), (int)(p[1] * ratio), (int)(p[2] * ratio), (int)(p[3] * ratio));
            return bl;
        }

        private void ImageMapsRefresh()
        {
            IM.Invalidate();
            IMFull.Invalidate();
            LoadDataGridView();
        }

        /// <summary>
        /// One row per key (its CID in the row's Tag) with the key's press and release macros in
        /// the chosen layer and application.
        /// </summary>
        private void LoadDataGridView()
        {
            dgwList.Rows.Clear();
            if (dgwList.Columns.Count == 0)
            {
                dgwList.Columns.Add("Key", "Key");
                dgwList.Columns.Add("Press", "Press");
                dgwList.Columns.Add("Release", "Release");
            }
            if (xd == null)
                return;
            bool hw = guimode == GUIMode.HWresident || guimode == GUIMode.HWTagged;
            foreach (XKButton xkb in xd.XKControl.XKbutton)
            {
                List<Macro> macros = hw ? xkb.MacroHW_scr : xkb.MacroSW;
                int row = dgwList.Rows.Add(xkb.Name, MacroText(macros, MacroState.Press, hw), MacroText(macros, MacroState.Release, hw));
                dgwList.Rows[row].Tag = xkb.CID;
            }
        }

        private static string MacroText(List<Macro> macros, MacroState state, bool hw)
        {
            if (!ImageMap.MacroExists(macros))
                return "";
            return string.Join(" ", macros
                .Where(m => m.MacroState == state && m.Layer.Equals(scope_active.Layer) && (hw || m.App.Equals(scope_active.App)))
                .SelectMany(m => m.MacroElements)
                .Select(me => me.Description));
        }

        private void tabControlDevice_SelectedIndexChanged(object sender, EventArgs e)
        {
            TabView view = (TabView)Enum.Parse(typeof(TabView), (string)tabControlDevice.SelectedTab.Tag);
            LayoutViewToolStripMenuItem.Checked = view == TabView.layout;
            LabelsViewToolStripMenuItem.Checked = view == TabView.labels;
            MacroListViewToolStripMenuItem.Checked = view == TabView.macrolist;
            UnitDataToolStripMenuItem.Checked = view == TabView.unitdata;
        }

        /// <summary>
        /// Shows the GUI mode the script names ("Default Mode:"); Software when it names none.
        /// </summary>
        private void ReadDefaultMode()
        {
            if (xd == null)
                return;
            GUIMode mode;
            if (!Enum.TryParse(GetScriptMode(xd), out mode) || mode == GUIMode.ground_ctrl)
                mode = GUIMode.Software;
            noshowagain = !GetShowSelectMode(xd);
            ChangeGUIMode(mode);
        }

        /// <summary>
        /// Takes the rotation from the script and turns the pictures when it differs from the
        /// one shown.
        /// </summary>
        private void ReadRotation()
        {
            if (xd == null)
                return;
            int shown = xd.RotationDegree;
            MW.GetScriptRotation(ref xd);
            if (xd.RotationDegree != shown)
                LoadDeviceGUI(xd, true);
        }

        #endregion

        #region Form

        private void FormMain_Activated(object sender, EventArgs e)
        {
            GUIFocused = true;
        }

        private void FormMain_Deactivate(object sender, EventArgs e)
        {
            GUIFocused = false;
        }

        private void FormMain_SizeChanged(object sender, EventArgs e)
        {
            if (xd != null && IM.Image != null)
                LoadDeviceGUI(xd, false);
        }

        private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!AskSaveScript())
            {
                e.Cancel = true;
                return;
            }
            timerMain.Stop();
            StopThread();
            if (FlashLedTimer != null)
                FlashLedTimer.Dispose();
            foreach (PIEDevice dev in PIdevices)
                dev.CloseInterface();
        }

        /// <summary>
        /// The editor closes when the runtime that started it has ended.
        /// </summary>
        private void timerMain_Tick(object sender, EventArgs e)
        {
            if (parentProcessID == -1)
                return;
            try
            {
                if (!Process.GetProcessById(parentProcessID).HasExited)
                    return;
            }
            catch (ArgumentException) { }
            timerMain.Stop();
            Close();
        }

        private void SetToolStrip(ToolStripLabel label, string text, string tooltip)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new SetStripBarTextCallback(SetToolStrip), new object[] { label, text, tooltip });
                return;
            }
            label.Text = text;
            label.ToolTipText = tooltip;
        }

        private void SetMouseCursor(Control control, Cursor cursor)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(new SetCursorCallback(SetMouseCursor), new object[] { control, cursor });
                return;
            }
            control.Cursor = cursor;
        }

        #endregion

        #region Runtime and device

        /// <summary>
        /// Saves the script of the device (xd when null) when scriptUpdated and tells the runtime,
        /// which then loads and compiles it again.
        /// </summary>
        private void LorvarioUpdateSelectedDevice(XKDevice xkd, bool scriptUpdated)
        {
            if (xkd == null)
                xkd = xd;
            if (xkd == null)
                return;
            if (scriptUpdated)
                MW.ScriptFileWrite(xkd.ScriptPath, false, Encoding.Unicode, xkd.ScriptSource);
            MW3rProxy.UpdateSelectedDevice(xkd, scriptUpdated);
        }

        /// <summary>
        /// The PID of the mode whose endpoints, endpoint 4 aside, are those of the mode pid: it
        /// would offer the same endpoints again. -1 when there is none.
        /// </summary>
        private int GetOtherEP4PID(int pid, int fversion)
        {
            Mode current = xd.Modes.FirstOrDefault(m => m.PID == pid);
            if (current == null)
                return -1;
            Func<Mode, string> without4 = m => string.Join(",", m.Endpoints.Where(ep => ep.ID != "4").Select(ep => ep.ID).OrderBy(id => id));
            foreach (Mode m in xd.Modes)
            {
                if (m.PID != pid && without4(m) == without4(current))
                    return m.PID;
            }
            return -1;
        }

        /// <summary>
        /// Ends the pending step of a decoded hardware macro: its text alone, or for a script
        /// "&lt;text&gt;", its command and "&lt;/text&gt;". Keys without a command of their own
        /// become HW.sendScanCode with their "scancode:state" list.
        /// </summary>
        void AddtoMacros(ref StringBuilder display, ref StringBuilder keys, ref string command, bool forScript, ref List<string> steps)
        {
            if (display != null && display.Length > 0)
            {
                if (forScript)
                {
                    if (command == null && keys != null)
                        command = "HW.sendScanCode(\"" + keys.ToString().TrimEnd(',') + "\")";
                    steps.Add("<" + display + ">");
                    steps.Add(command);
                    steps.Add("</" + display + ">");
                }
                else
                {
                    steps.Add(display.ToString());
                }
            }
            display = null;
            keys = null;
            command = null;
        }

        #endregion
    }
}

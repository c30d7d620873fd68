/*
 * Turns requests given as text or numbers into output on the host or on X-keys hardware. Key
 * strings are sent through PIKeyboard, or built into keyboard reports for SendReflectorKBReport,
 * and joystick requests are written as output reports to entries of PIEdevices. Every joystick
 * method does the same read-modify-write on the device's cached XKJoystick state: it rebuilds the
 * closed-button list and reads the cached axes, replaces only the fields the call names, and
 * writes the whole absolute report. Only after that write does it store the new values back into
 * the cache, so the next call starts from what was last sent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Win32;
using MW3r.Tools;
using PIEHid32Net;
using MWLib;
using Interfaces;
using System.Diagnostics.PerformanceData;
using ButtonState = MWLib.ButtonState;




namespace MW3r
{
    public partial class FormMain : Form, PIEHid32Net.PIEDataHandler, PIEHid32Net.PIEErrorHandler, Interfaces.MW3
    {

        /// <summary>
        /// Win32 show-command values for ShowWindow: 1 shows a window normally, 3 maximizes it, and
        /// 9 restores a minimized window to its earlier size and position.
        /// </summary>
        const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMAXIMIZED = 3;
        private const int SW_RESTORE = 9;

        /// <summary>
        /// user32 imports: IsIconic tells whether a window is minimized, SetForegroundWindow brings
        /// a window to the front, and ShowWindow applies one of the SW_ values above.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SetForegroundWindow(IntPtr hWnd);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        string globaltext;

        private System.ComponentModel.IContainer components;
        private NotifyIcon sysTrayIcon;
        private ContextMenuStrip contextMenuStripSysTray;
        private ToolStripMenuItem toolStripMenuItem_Header;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem toolStripMenuItem_About;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem toolStripMenuItem_Version;
        private ToolStripSeparator toolStripSeparator12;
        private ToolStripMenuItem toolStripMenuItem_Exit;
        public FileSystemWatcher fsw_plugin;

        TextBox txtThreadSafe;
        /// <summary>
        /// Selects the keyboard path: it is passed to PIKeyboard.SendKey, and it chooses between
        /// SendVKey and SendVKey64 in sendVirtualCode.
        /// </summary>
        bool x64;
        public bool traceListenerOn;

        /// <summary>
        /// Static, so these are shared by every FormMain instance rather than held per form.
        /// </summary>
        public static Process MW3gProc;
        public static ServiceHost MW3rHost;
        public static bool programming;

        //WCF connection to MW3g
        System.ServiceModel.ChannelFactory<IMacroWorks3g> pipeFactory;
        /// <summary>
        /// Channel proxy of type IMacroWorks3g, created from pipeFactory's contract type and held
        /// statically.
        /// </summary>
        public static IMacroWorks3g MW3gProxy;

        public static bool largeKeySetMode;
        public static ProgrammingMode progMode;
        public static System.Threading.Timer FlashLedTimer;
        public static XKDevice selecteDevice;
        /// <summary>
        /// Indexed by XKDevice.DevID in the joystick methods; the entry's WriteLength sizes each
        /// output buffer and its WriteData sends it.
        /// </summary>
        public static PIEDevice[] PIEdevices;
        public bool cancelInitilization;
        public static int waitFlag;
        private System.Threading.Timer AppCheckTimer;
        private FileStream objTraceStream;
        private TextWriterTraceListener objTraceListener;
        public AppSettings appSettings;
        private static int[] PackedMacrosTemp;
        private static int[] PackedMacros;
        private Control textTarget;
        private bool running;

        /// <summary>
        /// Sends scan codes from a string of comma-separated "code:state" pairs, one
        /// PIKeyboard.SendKey call per pair in the order given, so "30:1,30:0" sends code 30 with
        /// state 1 and then with state 0.
        /// </summary>
        public void sendScanCode(string ScanCodeAndKeyState)
        {
            string[] SKSplit;
            SKSplit = ScanCodeAndKeyState.Split(',');
            for (int x = 0; x < SKSplit.Count(); x++)
            {
                // The split limit of 2 keeps any further ':' inside the second part. A pair with
                // no ':' has no element [1] and throws IndexOutOfRangeException, and
                // Convert.ToInt32 throws FormatException on text that is not an integer; pairs
                // before the failing one have already been sent.
                string[] scanAndState = SKSplit[x].Split(new[] { ':' }, 2);
                PIKeyboard.SendKey(Convert.ToInt32(scanAndState[0]), Convert.ToInt32(scanAndState[1]), x64);
            }
            
        }

        /// <summary>
        /// Builds keyboard reports from comma-separated "hidcode:state" pairs and sends one report
        /// through the keypad after each change. DevInfo[0] is read as the PID and DevInfo[2]
        /// as the UID. The modifier byte and the pressed-key list are local,
        /// so every call starts with nothing held and keys never carry over from one call to the
        /// next.
        /// </summary>
        public void sendReflectorHidCode(int[] DevInfo, string HidCodeAndKeyState)
        {
            int pid = DevInfo[0];
            int uid = DevInfo[2];
            // The device ID is resolved once and used for every report sent during this call.
            int devID = GetDevIDbyUID(pid, uid, true);

            // Counts codes added to the list during this call. The empty-release branch below
            // depends on it.
            int nonModifierCount = 0;
            byte modifierReportByte = 0x00;

            // 6 is only the initial capacity; the list can grow beyond six entries.
            var currentNonModifiers = new List<string>(6);

            string[] HidCodeSplit;
            HidCodeSplit = HidCodeAndKeyState.Split(',');
            for (int x = 0; x < HidCodeSplit.Count(); x++)
            {
                string[] codeAndState = HidCodeSplit[x].Split(new[] { ':' }, 2);
                string hidCode = codeAndState[0];
                string keyState = codeAndState[1];
                //FIRST UPDATE MODIFIERS
                switch (Convert.ToInt16(hidCode))
                {
                    case 0xE0:
                        if (keyState == "1")
                        {
                            modifierReportByte = (byte)(modifierReportByte | 0x01);
                        }
                        else
                        {
                            modifierReportByte = (byte)(modifierReportByte & 0xfe);
                        }
                        break;
                    case 0xE1:
                        if (keyState == "1")
                        {
                            modifierReportByte = (byte)(modifierReportByte | 0x02);
                        }
                        else
                        {
                            modifierReportByte = (byte)(modifierReportByte & 0xfd);
                        }
                        break;
                    case 0xE2:
                        if (keyState == "1")
                        {
                            modifierReportByte = (byte)(modifierReportByte | 0x04);
                        }
                        else
                        {
                            modifierReportByte = (byte)(modifierReportByte & 0xfb);
                        }
                        break;
                    case 0xE3:
                        if (keyState == "1")
                        {
                            modifierReportByte = (byte)(modifierReportByte | 0x08);
                        }
                        else
                        {
                            modifierReportByte = (byte)(modifierReportByte & 0xf7);
                        }
                        break;
                    case 0xE4:
                        if (keyState == "1")
                        {
                            modifierReportByte = (byte)(modifierReportByte | 0x10);
                        }
                        else
                        {
                            modifierReportByte = (byte)(modifierReportByte & 0xef);
                        }
                        break;
                    case 0xE5:
                        if (keyState == "1")
                        {
                            modifierReportByte = (byte)(modifierReportByte | 0x20);
                        }
                        else
                        {
                            modifierReportByte = (byte)(modifierReportByte & 0xdf);
                        }
                        break;
                    case 0xE6:
                        if (keyState == "1")
                        {
                            modifierReportByte = (byte)(modifierReportByte | 0x40);
                        }
                        else
                        {
                            modifierReportByte = (byte)(modifierReportByte & 0xbf);
                        }
                        break;
                    case 0xE7:
                        if (keyState == "1")
                        {
                            modifierReportByte = (byte)(modifierReportByte | 0x80);
                        }
                        else
                        {
                            modifierReportByte = (byte)(modifierReportByte & 0x7f);
                        }
                        break;
                }

                //THEN UPDATE NON MODIFIERS
                //ADD NEW NON MODIFIERS 
                if ((keyState == "1") && (!currentNonModifiers.Contains(hidCode)))
                {
                    currentNonModifiers.Add(hidCode);
                    SendReflectorKBReport(pid, devID, currentNonModifiers, modifierReportByte);
                    nonModifierCount++;
                }

                //REMOVE OLD NON MODIFIERS
                if ((keyState == "0") && (currentNonModifiers.Contains(hidCode)))
                {
                    // The slot is set to "0" before the report is sent, so the other keys keep
                    // their positions and the released key reads as 0. It is removed only
                    // afterwards, so later reports are one entry shorter.
                    int index = currentNonModifiers.IndexOf(hidCode);
                    currentNonModifiers[index] = "0";
                    SendReflectorKBReport(pid, devID, currentNonModifiers, modifierReportByte);
                    currentNonModifiers.RemoveAt(index);
                }

                // A code can be in the local list only if this call added it, which also raised
                // nonModifierCount. So this branch runs only for a release that comes before any
                // press in this call. Example: "4:0" on its own replaces the list with six "0"
                // entries and sends them with the current modifier byte; later presses in the same
                // call are appended after those six entries.
                if ((nonModifierCount < 1) && (keyState == "0") && (!currentNonModifiers.Contains(hidCode)))
                {
                    currentNonModifiers = new List<string>(6);
                    for (int k = 0; k < 6; k++)
                    {
                        currentNonModifiers.Add("0");
                    }
                    SendReflectorKBReport(pid, devID, currentNonModifiers, modifierReportByte);
                }
            }
        }

        /// <summary>
        /// Presses or releases one joystick button on a Macroworks2 device while keeping the cached
        /// axes, hat and other buttons as they are in the report.
        /// </summary>
        public void sendJoystickButton(int[] DevInfo, byte Button, byte State)
        {
            int pid = DevInfo[0];
            int uid = DevInfo[2];
            // A device that cannot be found, or one of any other type, makes the call return
            // without writing anything.
            XKDevice device = MW.GetXKDevice(XKdevices, pid, uid, true);
            if (device == null) { return; }
            if (device.Type != DeviceTypes.Macroworks2) { return; }


            var buttonList = new List<byte> { };
            // Bytes that LookupOutputReport does not set stay zero in the written buffer.
            var writeBuffer = new byte[FormMain.PIEdevices[device.DevID].WriteLength];
            // Button numbers are 1-based: the first entry in Buttons is 1, so the cached closed
            // buttons become numbers such as {1, 4}.
            int index = 1;
            foreach (XKJoystickButton b in device.XKControl.XKJoystick.Buttons)
            {
                if (b.BS == ButtonState.Closed)
                {
                    buttonList.Add((byte)index);
                }
                index++;
            }

            // State 1 adds the button if it is missing and state 0 removes it if present. Any
            // other state, or a request that changes nothing, leaves the list as it is, but the
            // report is still sent.
            if ((State == 1) && (!buttonList.Contains(Button)))
            {
                buttonList.Add(Button);
            }
            else if ((State == 0) && (buttonList.Contains(Button)))
            {
                buttonList.Remove(Button);
            }

            sbyte X = device.XKControl.XKJoystick.X;
            sbyte Y = device.XKControl.XKJoystick.Y;
            sbyte Zr = device.XKControl.XKJoystick.Zr;
            sbyte Z = device.XKControl.XKJoystick.Z;
            sbyte Slider = device.XKControl.XKJoystick.Slider;
            byte Hat = device.XKControl.XKJoystick.Hat;
            // LookupOutputReport gets the full absolute state. Only the button list differs from
            // the cache at this point.
            var writeArray = LookupOutputReport(pid, X, Y, Zr, Z, Slider, buttonList, Hat, OutputReport.Absolute);
            // Each pair is a byte position in the buffer and the value to put there.
            foreach (KeyValuePair<byte, byte> pair in writeArray)
            {
                writeBuffer[pair.Key] = pair.Value;
            }

            // The report is written before the cache is updated, so the cache changes only after a
            // write that returned normally.
            PIEdevices[device.DevID].WriteData(writeBuffer);

            // The cache is rebuilt from the list. A button number larger than the Buttons count is
            // still sent, but it has no cached entry to record it.
            index = 1;
            foreach (XKJoystickButton b in device.XKControl.XKJoystick.Buttons)
            {
                if (buttonList.Contains((byte)index))
                {
                    b.BS = ButtonState.Closed;
                }
                else
                {
                    b.BS = ButtonState.Open;
                }
                index++;
            }
        }

        /// <summary>
        /// Sets X, Y and Z in one report. Zr, Slider, Hat and the closed buttons come from the
        /// cache, and only the three given axes are stored afterwards.
        /// </summary>
        public void sendJoystickXYZ(int[] DevInfo, sbyte X, sbyte Y, sbyte Z)
        {
            int pid = DevInfo[0];
            int uid = DevInfo[2];
            XKDevice device = MW.GetXKDevice(XKdevices, pid, uid, true);
            if (device == null) { return; }
            if (device.Type != DeviceTypes.Macroworks2) { return; }

            var buttonList = new List<byte> { };
            var writeBuffer = new byte[FormMain.PIEdevices[device.DevID].WriteLength];
            int index = 1;
            foreach (XKJoystickButton b in device.XKControl.XKJoystick.Buttons)
            {
                if (b.BS == ButtonState.Closed)
                {
                    buttonList.Add((byte)index);
                }
                index++;
            }

            byte Hat = device.XKControl.XKJoystick.Hat;
            sbyte Zr = device.XKControl.XKJoystick.Zr;
            sbyte Slider = device.XKControl.XKJoystick.Slider;
            var writeArray = LookupOutputReport(pid, X, Y, Zr, Z, Slider, buttonList, Hat, OutputReport.Absolute);
            foreach (KeyValuePair<byte, byte> pair in writeArray)
            {
                writeBuffer[pair.Key] = pair.Value;
            }

            PIEdevices[device.DevID].WriteData(writeBuffer);

            device.XKControl.XKJoystick.X = X;
            device.XKControl.XKJoystick.Y = Y;
            device.XKControl.XKJoystick.Z = Z;
        }

        /// <summary>
        /// Sets only X as an absolute value; every other axis, the hat and the buttons are resent
        /// from the cache.
        /// </summary>
        public void sendJoystickX(int[] DevInfo, sbyte X)
        {
            int pid = DevInfo[0];
            int uid = DevInfo[2];
            XKDevice device = MW.GetXKDevice(XKdevices, pid, uid, true);
            if (device == null) { return; }
            if (device.Type != DeviceTypes.Macroworks2) { return; }

            var buttonList = new List<byte> { };
            var writeBuffer = new byte[FormMain.PIEdevices[device.DevID].WriteLength];
            int index = 1;
            foreach (XKJoystickButton b in device.XKControl.XKJoystick.Buttons)
            {
                if (b.BS == ButtonState.Closed)
                {
                    buttonList.Add((byte)index);
                }
                index++;
            }


            sbyte Y = device.XKControl.XKJoystick.Y;
            sbyte Zr = device.XKControl.XKJoystick.Zr;
            sbyte Z = device.XKControl.XKJoystick.Z;
            sbyte Slider = device.XKControl.XKJoystick.Slider;
            byte Hat = device.XKControl.XKJoystick.Hat;
            var writeArray = LookupOutputReport(pid, X, Y, Zr, Z, Slider, buttonList, Hat, OutputReport.Absolute);
            foreach (KeyValuePair<byte, byte> pair in writeArray)
            {
                writeBuffer[pair.Key] = pair.Value;
            }

            PIEdevices[device.DevID].WriteData(writeBuffer);

            device.XKControl.XKJoystick.X = X;
        }

        /// <summary>
        /// Moves X relative to the cached value instead of replacing it, and sends the result as an
        /// absolute report.
        /// </summary>
        public void sendJoystickDeltaX(int[] DevInfo, sbyte dX)
        {
            int pid = DevInfo[0];
            int uid = DevInfo[2];
            XKDevice device = MW.GetXKDevice(XKdevices, pid, uid, true);
            if (device == null) { return; }
            if (device.Type != DeviceTypes.Macroworks2) { return; }

            var buttonList = new List<byte> { };
            var writeBuffer = new byte[FormMain.PIEdevices[device.DevID].WriteLength];
            int index = 1;
            foreach (XKJoystickButton b in device.XKControl.XKJoystick.Buttons)
            {
                if (b.BS == ButtonState.Closed)
                {
                    buttonList.Add((byte)index);
                }
                index++;
            }


            sbyte Y = device.XKControl.XKJoystick.Y;
            sbyte Zr = device.XKControl.XKJoystick.Zr;
            sbyte Z = device.XKControl.XKJoystick.Z;
            sbyte Slider = device.XKControl.XKJoystick.Slider;
            byte Hat = device.XKControl.XKJoystick.Hat;

            // The sum is computed as int and cast back to sbyte. In C#'s default unchecked context
            // it wraps: a cached 120 plus dX 10 is 130, which becomes -126 and is both sent and
            // cached.
            sbyte X = (sbyte)(device.XKControl.XKJoystick.X + dX);

            var writeArray = LookupOutputReport(pid, X, Y, Zr, Z, Slider, buttonList, Hat, OutputReport.Absolute);
            foreach (KeyValuePair<byte, byte> pair in writeArray)
            {
                writeBuffer[pair.Key] = pair.Value;
            }

            PIEdevices[device.DevID].WriteData(writeBuffer);
            
            device.XKControl.XKJoystick.X = X;
        }

        /// <summary>
        /// Sets only Y as an absolute value, with the other fields resent from the cache.
        /// </summary>
        public void sendJoystickY(int[] DevInfo, sbyte Y)
        {
            int pid = DevInfo[0];
            int uid = DevInfo[2];
            XKDevice device = MW.GetXKDevice(XKdevices, pid, uid, true);
            if (device == null) { return; }
            if (device.Type != DeviceTypes.Macroworks2) { return; }

            var buttonList = new List<byte> { };
            var writeBuffer = new byte[FormMain.PIEdevices[device.DevID].WriteLength];
            int index = 1;
            foreach (XKJoystickButton b in device.XKControl.XKJoystick.Buttons)
            {
                if (b.BS == ButtonState.Closed)
                {
                    buttonList.Add((byte)index);
                }
                index++;
            }


            sbyte X = device.XKControl.XKJoystick.X;
            sbyte Zr = device.XKControl.XKJoystick.Zr;
            sbyte Z = device.XKControl.XKJoystick.Z;
            sbyte Slider = device.XKControl.XKJoystick.Slider;
            byte Hat = device.XKControl.XKJoystick.Hat;
            var writeArray = LookupOutputReport(pid, X, Y, Zr, Z, Slider, buttonList, Hat, OutputReport.Absolute);
            foreach (KeyValuePair<byte, byte> pair in writeArray)
            {
                writeBuffer[pair.Key] = pair.Value;
            }

            PIEdevices[device.DevID].WriteData(writeBuffer);

            device.XKControl.XKJoystick.Y = Y;
        }

        /// <summary>
        /// Moves Y relative to its cached value.
        /// </summary>
        public void sendJoystickDeltaY(int[] DevInfo, sbyte dY)
        {
            int pid = DevInfo[0];
            int uid = DevInfo[2];
            XKDevice device = MW.GetXKDevice(XKdevices, pid, uid, true);
            if (device == null) { return; }
            if (device.Type != DeviceTypes.Macroworks2) { return; }

            var buttonList = new List<byte> { };
            var writeBuffer = new byte[FormMain.PIEdevices[device.DevID].WriteLength];
            int index = 1;
            foreach (XKJoystickButton b in device.XKControl.XKJoystick.Buttons)
            {
                if (b.BS == ButtonState.Closed)
                {
                    buttonList.Add((byte)index);
                }
                index++;
            }


            sbyte X = device.XKControl.XKJoystick.X;
            sbyte Zr = device.XKControl.XKJoystick.Zr;
            sbyte Z = device.XKControl.XKJoystick.Z;
            sbyte Slider = device.XKControl.XKJoystick.Slider;
            byte Hat = device.XKControl.XKJoystick.Hat;

            // Same wrapping cast as the other delta methods: cached -120 plus dY -10 becomes 126.
            sbyte Y = (sbyte)(device.XKControl.XKJoystick.Y + dY);

            var writeArray = LookupOutputReport(pid, X, Y, Zr, Z, Slider, buttonList, Hat, OutputReport.Absolute);
            foreach (KeyValuePair<byte, byte> pair in writeArray)
            {
                writeBuffer[pair.Key] = pair.Value;
            }

            PIEdevices[device.DevID].WriteData(writeBuffer);

            device.XKControl.XKJoystick.Y = Y;
        }

        /// <summary>
        /// Sets only Zr as an absolute value, with the other fields resent from the cache.
        /// </summary>
        public void sendJoystickZr(int[] DevInfo, sbyte Zr)
        {
            int pid = DevInfo[0];
            int uid = DevInfo[2];
            XKDevice device = MW.GetXKDevice(XKdevices, pid, uid, true);
            if (device == null) { return; }
            if (device.Type != DeviceTypes.Macroworks2) { return; }

            var buttonList = new List<byte> { };
            var writeBuffer = new byte[FormMain.PIEdevices[device.DevID].WriteLength];
            int index = 1;
            foreach (XKJoystickButton b in device.XKControl.XKJoystick.Buttons)
            {
                if (b.BS == ButtonState.Closed)
                {
                    buttonList.Add((byte)index);
                }
                index++;
            }


            sbyte Y = device.XKControl.XKJoystick.Y;
            sbyte X = device.XKControl.XKJoystick.X;
            sbyte Z = device.XKControl.XKJoystick.Z;
            sbyte Slider = device.XKControl.XKJoystick.Slider;
            byte Hat = device.XKControl.XKJoystick.Hat;
            var writeArray = LookupOutputReport(pid, X, Y, Zr, Z, Slider, buttonList, Hat, OutputReport.Absolute);
            foreach (KeyValuePair<byte, byte> pair in writeArray)
            {
                writeBuffer[pair.Key] = pair.Value;
            }

            PIEdevices[device.DevID].WriteData(writeBuffer);

            device.XKControl.XKJoystick.Zr = Zr;
        }

        /// <summary>
        /// Moves Zr relative to its cached value; the result wraps within the sbyte range.
        /// </summary>
        public void sendJoystickDeltaZr(int[] DevInfo, sbyte dZr)
        {
            int pid = DevInfo[0];
            int uid = DevInfo[2];
            XKDevice device = MW.GetXKDevice(XKdevices, pid, uid, true);
            if (device == null) { return; }
            if (device.Type != DeviceTypes.Macroworks2) { return; }

            var buttonList = new List<byte> { };
            var writeBuffer = new byte[FormMain.PIEdevices[device.DevID].WriteLength];
            int index = 1;
            foreach (XKJoystickButton b in device.XKControl.XKJoystick.Buttons)
            {
                if (b.BS == ButtonState.Closed)
                {
                    buttonList.Add((byte)index);
                }
                index++;
            }


            sbyte Y = device.XKControl.XKJoystick.Y;
            sbyte X = device.XKControl.XKJoystick.X;
            sbyte Z = device.XKControl.XKJoystick.Z;
            sbyte Slider = device.XKControl.XKJoystick.Slider;
            byte Hat = device.XKControl.XKJoystick.Hat;

            sbyte Zr = (sbyte)(device.XKControl.XKJoystick.Zr + dZr);

            var writeArray = LookupOutputReport(pid, X, Y, Zr, Z, Slider, buttonList, Hat, OutputReport.Absolute);
            foreach (KeyValuePair<byte, byte> pair in writeArray)
            {
                writeBuffer[pair.Key] = pair.Value;
            }

            PIEdevices[device.DevID].WriteData(writeBuffer);

            device.XKControl.XKJoystick.Zr = Zr;
        }

        /// <summary>
        /// Sets only Z as an absolute value, with the other fields resent from the cache.
        /// </summary>
        public void sendJoystickZ(int[] DevInfo, sbyte Z)
        {
            int pid = DevInfo[0];
            int uid = DevInfo[2];
            XKDevice device = MW.GetXKDevice(XKdevices, pid, uid, true);
            if (device == null) { return; }
            if (device.Type != DeviceTypes.Macroworks2) { return; }

            var buttonList = new List<byte> { };
            var writeBuffer = new byte[FormMain.PIEdevices[device.DevID].WriteLength];
            int index = 1;
            foreach (XKJoystickButton b in device.XKControl.XKJoystick.Buttons)
            {
                if (b.BS == ButtonState.Closed)
                {
                    buttonList.Add((byte)index);
                }
                index++;
            }


            sbyte Y = device.XKControl.XKJoystick.Y;
            sbyte Zr = device.XKControl.XKJoystick.Zr;
            sbyte X = device.XKControl.XKJoystick.X;
            sbyte Slider = device.XKControl.XKJoystick.Slider;
            byte Hat = device.XKControl.XKJoystick.Hat;
            var writeArray = LookupOutputReport(pid, X, Y, Zr, Z, Slider, buttonList, Hat, OutputReport.Absolute);
            foreach (KeyValuePair<byte, byte> pair in writeArray)
            {
                writeBuffer[pair.Key] = pair.Value;
            }

            PIEdevices[device.DevID].WriteData(writeBuffer);

            device.XKControl.XKJoystick.Z = Z;
        }

        /// <summary>
        /// Moves Z relative to its cached value; the result wraps within the sbyte range.
        /// </summary>
        public void sendJoystickDeltaZ(int[] DevInfo, sbyte dZ)
        {
            int pid = DevInfo[0];
            int uid = DevInfo[2];
            XKDevice device = MW.GetXKDevice(XKdevices, pid, uid, true);
            if (device == null) { return; }
            if (device.Type != DeviceTypes.Macroworks2) { return; }

            var buttonList = new List<byte> { };
            var writeBuffer = new byte[FormMain.PIEdevices[device.DevID].WriteLength];
            int index = 1;
            foreach (XKJoystickButton b in device.XKControl.XKJoystick.Buttons)
            {
                if (b.BS == ButtonState.Closed)
                {
                    buttonList.Add((byte)index);
                }
                index++;
            }


            sbyte Y = device.XKControl.XKJoystick.Y;
            sbyte Zr = device.XKControl.XKJoystick.Zr;
            sbyte X = device.XKControl.XKJoystick.X;
            sbyte Slider = device.XKControl.XKJoystick.Slider;
            byte Hat = device.XKControl.XKJoystick.Hat;

            sbyte Z = (sbyte)(device.XKControl.XKJoystick.Z + dZ);

            var writeArray = LookupOutputReport(pid, X, Y, Zr, Z, Slider, buttonList, Hat, OutputReport.Absolute);
            foreach (KeyValuePair<byte, byte> pair in writeArray)
            {
                writeBuffer[pair.Key] = pair.Value;
            }

            PIEdevices[device.DevID].WriteData(writeBuffer);

            device.XKControl.XKJoystick.Z = Z;
        }

        /// <summary>
        /// Sets only Slider as an absolute value, with the other fields resent from the cache.
        /// </summary>
        public void sendJoystickSlider(int[] DevInfo, sbyte Slider)
        {
            int pid = DevInfo[0];
            int uid = DevInfo[2];
            XKDevice device = MW.GetXKDevice(XKdevices, pid, uid, true);
            if (device == null) { return; }
            if (device.Type != DeviceTypes.Macroworks2) { return; }

            var buttonList = new List<byte> { };
            var writeBuffer = new byte[FormMain.PIEdevices[device.DevID].WriteLength];
            int index = 1;
            foreach (XKJoystickButton b in device.XKControl.XKJoystick.Buttons)
            {
                if (b.BS == ButtonState.Closed)
                {
                    buttonList.Add((byte)index);
                }
                index++;
            }


            sbyte Y = device.XKControl.XKJoystick.Y;
            sbyte Zr = device.XKControl.XKJoystick.Zr;
            sbyte Z = device.XKControl.XKJoystick.Z;
            sbyte X = device.XKControl.XKJoystick.X;
            byte Hat = device.XKControl.XKJoystick.Hat;
            var writeArray = LookupOutputReport(pid, X, Y, Zr, Z, Slider, buttonList, Hat, OutputReport.Absolute);
            foreach (KeyValuePair<byte, byte> pair in writeArray)
            {
                writeBuffer[pair.Key] = pair.Value;
            }

            PIEdevices[device.DevID].WriteData(writeBuffer);

            device.XKControl.XKJoystick.Slider = Slider;
        }

        /// <summary>
        /// Moves Slider relative to its cached value; the result wraps within the sbyte range.
        /// </summary>
        public void sendJoystickDeltaSlider(int[] DevInfo, sbyte dSlider)
        {
            int pid = DevInfo[0];
            int uid = DevInfo[2];
            XKDevice device = MW.GetXKDevice(XKdevices, pid, uid, true);
            if (device == null) { return; }
            if (device.Type != DeviceTypes.Macroworks2) { return; }

            var buttonList = new List<byte> { };
            var writeBuffer = new byte[FormMain.PIEdevices[device.DevID].WriteLength];
            int index = 1;
            foreach (XKJoystickButton b in device.XKControl.XKJoystick.Buttons)
            {
                if (b.BS == ButtonState.Closed)
                {
                    buttonList.Add((byte)index);
                }
                index++;
            }


            sbyte Y = device.XKControl.XKJoystick.Y;
            sbyte Zr = device.XKControl.XKJoystick.Zr;
            sbyte Z = device.XKControl.XKJoystick.Z;
            sbyte X = device.XKControl.XKJoystick.X;
            byte Hat = device.XKControl.XKJoystick.Hat;

            sbyte Slider = (sbyte)(device.XKControl.XKJoystick.Slider + dSlider);

            var writeArray = LookupOutputReport(pid, X, Y, Zr, Z, Slider, buttonList, Hat, OutputReport.Absolute);
            foreach (KeyValuePair<byte, byte> pair in writeArray)
            {
                writeBuffer[pair.Key] = pair.Value;
            }

            PIEdevices[device.DevID].WriteData(writeBuffer);

            device.XKControl.XKJoystick.Slider = Slider;
        }

        /// <summary>
        /// Sends one report with all axes at 0, hat 8 and no buttons, then sets the cache to match,
        /// so later calls build on this zeroed state.
        /// </summary>
        public void sendJoystickReset(int[] DevInfo)
        {
            int pid = DevInfo[0];
            int uid = DevInfo[2];
            XKDevice device = MW.GetXKDevice(XKdevices, pid, uid, true);
            if (device == null) { return; }
            if (device.Type != DeviceTypes.Macroworks2) { return; }

            // The cached buttons are not read; the empty list sends every button as released.
            var buttonList = new List<byte> { };
            var writeBuffer = new byte[FormMain.PIEdevices[device.DevID].WriteLength];

            sbyte Y = 0;
            sbyte Zr = 0;
            sbyte X = 0;
            sbyte Z = 0;
            sbyte Slider = 0;
            // 8 is the value sendJoystickHat sends and caches when called with hat 0.
            byte Hat = 8;
            var writeArray = LookupOutputReport(pid, X, Y, Zr, Z, Slider, buttonList, Hat, OutputReport.Absolute);
            foreach (KeyValuePair<byte, byte> pair in writeArray)
            {
                writeBuffer[pair.Key] = pair.Value;
            }

            PIEdevices[device.DevID].WriteData(writeBuffer);

            device.XKControl.XKJoystick.X = X;
            device.XKControl.XKJoystick.Y = Y;
            device.XKControl.XKJoystick.Zr = Zr;
            device.XKControl.XKJoystick.Z = Z;
            device.XKControl.XKJoystick.Slider = Slider;
            device.XKControl.XKJoystick.Hat = Hat;

            // The buttons are opened in the cache only after the write, in line with the other
            // methods.
            foreach (XKJoystickButton b in device.XKControl.XKJoystick.Buttons)
            {
                b.BS = ButtonState.Open;
            }
        }

        /// <summary>
        /// Sets the hat, shifting the caller's numbering before sending; the axes and buttons come
        /// from the cache.
        /// </summary>
        public void sendJoystickHat(int[] DevInfo, byte hat)
        {
            int pid = DevInfo[0];
            int uid = DevInfo[2];
            XKDevice device = MW.GetXKDevice(XKdevices, pid, uid, true);
            if (device == null) { return; }
            if (device.Type != DeviceTypes.Macroworks2) { return; }

            var buttonList = new List<byte> { };
            var writeBuffer = new byte[FormMain.PIEdevices[device.DevID].WriteLength];
            int index = 1;
            foreach (XKJoystickButton b in device.XKControl.XKJoystick.Buttons)
            {
                if (b.BS == ButtonState.Closed)
                {
                    buttonList.Add((byte)index);
                }
                index++;
            }


            sbyte Y = device.XKControl.XKJoystick.Y;
            sbyte Zr = device.XKControl.XKJoystick.Zr;
            sbyte Z = device.XKControl.XKJoystick.Z;
            sbyte Slider = device.XKControl.XKJoystick.Slider;
            sbyte X = device.XKControl.XKJoystick.X;

            // Caller 0 becomes 8, and any other value n becomes n - 1: 1 sends 0, 3 sends 2, 8
            // sends 7.
            if (hat == 0)
            {
                hat = 8;
            }
            else
            {
                hat =(byte)(hat - 1);
            }

            var writeArray = LookupOutputReport(pid, X, Y, Zr, Z, Slider, buttonList, hat, OutputReport.Absolute);
            foreach (KeyValuePair<byte, byte> pair in writeArray)
            {
                writeBuffer[pair.Key] = pair.Value;
            }

            PIEdevices[device.DevID].WriteData(writeBuffer);

            // The shifted value is the one cached, so XKJoystick.Hat holds the sent number, not
            // the caller's.
            device.XKControl.XKJoystick.Hat = hat;
        }

        /// <summary>
        /// Sends virtual-key codes from comma-separated "code:state" pairs in order. The parsing is
        /// the same as in sendScanCode, with the same exceptions on malformed pairs.
        /// </summary>
        public void sendVirtualCode(string vCodeAndKeyState)
        {
            string[] VKSplit;
            VKSplit = vCodeAndKeyState.Split(',');
            for (int x = 0; x < VKSplit.Count(); x++)
            {
                string[] codeAndState = VKSplit[x].Split(new[] { ':' }, 2);
                // x64 picks the PIKeyboard entry point: SendVKey when it is false and SendVKey64
                // when it is true, with the same code and state passed to both.
                if (!x64)
                {
                    PIKeyboard.SendVKey(Convert.ToInt32(codeAndState[0]), Convert.ToInt32(codeAndState[1]));
                }
                else
                {
                    PIKeyboard.SendVKey64(Convert.ToInt32(codeAndState[0]), Convert.ToInt32(codeAndState[1]));
                }
            }

            
        }
    }
}

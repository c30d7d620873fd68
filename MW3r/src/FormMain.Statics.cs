/*
 * Holds FormMain's shared static state and the static helpers that talk to PIE HID devices. That
 * state covers the device models in XKdevices, plugins, scripts, tray-menu indexes and the pipe
 * host. The helpers build output reports as sorted offset-to-value maps, which are copied into
 * zero-filled buffers sized by the device's WriteLength. They also poll input reports for unit IDs
 * and switch states, and scan script source for tagged "Case" lines to flag buttons. A connected
 * model's DevID is its index into PIEdevices. Timers take Typer or PieMsg objects as state, and
 * ScriptAction hands a button, analog or string event to a device's compiled script interface.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;
using System.Threading;
using System.Xml.Linq;
using System.Linq;
using MWLib;
using Interfaces;
using System.Security.Cryptography;
using PIEHid32Net;
using System.ServiceModel;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.CodeDom.Compiler;
using System.Text.RegularExpressions;
using System.Resources;
using MW3r.Tools;
using ControlLib;

namespace MW3r
{
    public partial class FormMain : Form, PIEDataHandler, PIEErrorHandler, MW3
    {
        private static string globaltext2 = "";
        public static string descriptorReadError = "";


        /// <summary>
        /// Pairs a two-dimensional macro array with the scan code it belongs to; MyMacroTable holds
        /// an array of these.
        /// </summary>
        public struct MACRO_TABLE
        {
            public int[,] macro;
            public Int32 scanCode;
        }
        /// <summary>
        /// Used as the keys of the sorted icons dictionary, so enumeration follows this declaration
        /// order.
        /// </summary>
        public enum MWIcons
        {
            DeviceLoaded,
            DeviceLoading,
            NoDevice,
            ScriptError
        }
        #region global vars
        /// <summary>
        /// Starts at -1; GetUnitID compares it with 408 right after writing a command report.
        /// </summary>
        public static int PIEHIDerror = -1;

        public static bool HWModeEnabled = true;

        public static bool WizardsEnabled = true;

        public static bool AdvEditorEnabled = true;

        public static Font Ffont = null;

        /// <summary>
        /// Together with InvisibleMode, makes toolStripMenuItem_Header_Click return before doing
        /// anything.
        /// </summary>
        public static bool ProhibitedMode = false;

        public static string ErrLogType = "1";

        public static bool InvisibleMode = false;
        public static FormMain _formMain = null;
        public static List<MWLib.GenericScript> GenericScripts = new List<MWLib.GenericScript>();
        public static List<MWLib.PluginServices.AvailablePlugin> Plugins = new List<MWLib.PluginServices.AvailablePlugin>();
        /// <summary>
        /// Device models searched by PID and UID throughout this file; an entry with DevID of 0 or
        /// more indexes its live handle in PIEdevices.
        /// </summary>
        public static List<MWLib.XKDevice> XKdevices = new List<MWLib.XKDevice>();

        #region SystemTray Menu globals and opening and clicking

        public static MWLib.XKDevice LastConvertedDevice = null;
        public static MWLib.XKDevice NewConvertedDevice = null;
        public static bool ledFlashActive = false;
        public static List<string> lastdevices = new List<string>();
        /// <summary>
        /// Index in contextMenuStripSysTray.Items of the header device entry; -1 makes the header
        /// click skip the device lookup.
        /// </summary>
        public static int pattifirstdevice = -1;
        public static int pattifversion = -1;
        public static int magstriplen = 0;

        private static SortedDictionary<MWIcons, Icon> icons = new SortedDictionary<MWIcons, Icon>();
        private static int endMacroPosition = 0;
        private static int currAddr = 0;

        private static bool noarrival = false;
        public static int uidcountout = 0;
        private static bool onarrival = false;
        #endregion

        /// <summary>
        /// Stays null until assigned.
        /// </summary>
        public static MACRO_TABLE[] MyMacroTable = null;

        #endregion

        private delegate void ArbitrateFormCallback(string uid, string message, string deviceName, string suggestedUID, SortedList<string, string> conflictingUID);
        private delegate void SetCursorCallback(Control c, Cursor cur);
        private delegate void SetTextCallback(string text);


        #region c-tos

        #region combined code from all their diff. fx and sub calls 

        private void contextMenuStripSysTray_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        /// <summary>
        /// Opens or focuses the configuration process for the header device in the tray menu, or
        /// converts it when it is in HW mode.
        /// </summary>
        private void toolStripMenuItem_Header_Click(object sender, EventArgs e)
        {

            if (InvisibleMode || ProhibitedMode)
            {
                //If invisible or restrictive mode ANY clicking of system tray shall be blocked!
                return;
            }

            // If pattifirstdevice is -1, selecteDevice keeps whatever value it already had, and
            // the GUIOpen check below uses that.
            ToolStripMenuItem clickedDev = null;
            DeviceMode mode = DeviceMode.FW;
            if (pattifirstdevice != -1)
                clickedDev = (ToolStripMenuItem)contextMenuStripSysTray.Items[pattifirstdevice];
            if (clickedDev != null)
            {
                // The item Name packs fields split on '|': display text, description, PID, UnitID,
                // UID and mode. For example "X|desc|12|3|7|HW" gives PID 12, UnitID 3, UID 7 and
                // HW mode, which sends the device to ConvertHWModeDevices and returns.
                string[] names = clickedDev.Name.Split('|');
                if (names[0] != "No Device Connected")
                {
                    // The ignoreCase argument lets "hw" and "HW" parse alike; a mode name not in
                    // DeviceMode throws ArgumentException.
                    mode = (DeviceMode)(Enum.Parse(typeof(DeviceMode), names[5], true));
                    // Convert.ToInt16 throws OverflowException for text above 32767 and
                    // FormatException for non-numeric text.
                    int UID = Convert.ToInt16(names[4]);
                    int UnitID = Convert.ToInt16(names[3]);
                    int PID = Convert.ToInt16(names[2]);
                    string descr = (names[1]);
                    selecteDevice = MW.GetXKDevice(XKdevices, PID, UnitID, UID);
                    if (mode == DeviceMode.HW)
                    {
                        ConvertHWModeDevices(selecteDevice);
                        return;
                    }
                    selecteDevice.GUIOpen = true;
                }
            }

            // Starting the process returns at once, so a newly started process is not brought to
            // the front here.
            if (MW3gProc == null)
            {
                StartMW3g();
                return;
            }
            // The window is restored and raised only when the process already exists and the
            // device is marked GUIOpen.
            if (selecteDevice.GUIOpen == true)
            {
                Microsoft.VisualBasic.Interaction.AppActivate(MW3gProc.Id);
                PIWindow.RestoreWindow(MW3gProc.MainWindowHandle);
                PIWindow.WindowToFront(MW3gProc.MainWindowHandle);
            }


        }

        /// <summary>
        /// Expects text of the form "PID_UID". For "1089_5" the part before the first underscore
        /// gives pid 1089, which goes to OnDeviceRemoved2. Text with no underscore makes IndexOf
        /// return -1, and Substring then throws.
        /// </summary>
        private void txtThreadSafe_TextChanged(object sender, EventArgs e)
        {
            //fetch device PID_UID string
            int underscoreIndex = txtThreadSafe.Text.IndexOf("_");
            string pidText = txtThreadSafe.Text.Substring(0, underscoreIndex);
            int pid = Convert.ToInt16(pidText);
            OnDeviceRemoved2(pid);
        }

        #endregion

        #endregion

        #region My Static PIE function calls

        /// <summary>
        /// Builds the output report for report type r as a sorted map of byte offset to value,
        /// using the first connected model with this PID. It starts with the report ID byte, then
        /// adds the configured command bytes. Only mouse reports go on to add axes, hat and buttons
        /// read from the model's XML config. The axis order here is x, y, zr, z, slider, and it
        /// must match the axisBytes indexes used below.
        /// </summary>
        private static SortedList<byte, byte> LookupOutputReport(int PID, sbyte x, sbyte y, sbyte zr, sbyte z, sbyte slider, List<byte> buttons, byte hat, OutputReport r)
        {
            SortedList<byte, byte> value = new SortedList<byte, byte>();
            List<byte> cBits = new List<byte>();
            List<byte> cBytes = new List<byte>();
            foreach (XKDevice device in FormMain.XKdevices)
            {
                if (device.PID == PID && device.DevID >= 0)
                {
                    // SortedList.Add throws ArgumentException if a later command or control byte
                    // uses an offset already present.
                    value.Add(device.OutputType.ReportIDByte, device.OutputType.ReportValue);
                    foreach (KeyValuePair<string, OutputBytes> ot in device.OutputType.OutputReport)
                    {
                        if (ot.Key == r.ToString())
                        {
                            foreach (OutputCommandBytes cb in ot.Value.CommandBytes)
                            {
                                // A negative Byte or Value marks an entry with nothing to send, so
                                // it is skipped.
                                if (cb.Byte > -1 && cb.Value > -1)
                                {
                                    value.Add((byte)cb.Byte, (byte)cb.Value);
                                }
                            }
                        }
                    }
                    //If this is not the mouse, there is nothing else to do.
                    if (r != OutputReport.mouse)
                    {
                        break;
                    }
                    sbyte[] axes = { x, y, zr, z, slider };
                    byte[] axisBytes = new byte[axes.Length];
                    // BlockCopy keeps the raw two's-complement bits, so an axis of -1 is sent as
                    // 255 and -128 as 128.
                    Buffer.BlockCopy(axes, 0, axisBytes, 0, axes.Length);
                    // The config file is loaded from disk on every mouse report.
                    XElement xe = XElement.Load(device.ConfigPath);
                    var controls =
                        from c in xe.Elements("Output").Elements(r.ToString()).Elements("ControlBytes")
                        select c;
                    foreach (var e in controls)
                    {
                        if (e.Attribute("Name").Value == "X")
                        {
                            value.Add(Convert.ToByte(e.Attribute("Byte").Value), axisBytes[0]);
                            continue;
                        }
                        if (e.Attribute("Name").Value == "Y")
                        {
                            value.Add(Convert.ToByte(e.Attribute("Byte").Value), axisBytes[1]);
                            continue;
                        }
                        if (e.Attribute("Name").Value == "Z Rotation")
                        {
                            value.Add(Convert.ToByte(e.Attribute("Byte").Value), axisBytes[2]);
                            continue;
                        }
                        if (e.Attribute("Name").Value == "Z")
                        {
                            value.Add(Convert.ToByte(e.Attribute("Byte").Value), axisBytes[3]);
                            continue;
                        }
                        if (e.Attribute("Name").Value == "Slider")
                        {
                            value.Add(Convert.ToByte(e.Attribute("Byte").Value), axisBytes[4]);
                            continue;
                        }
                        // Button entries are collected in document order: the first ControlBytes
                        // whose Name contains "Button" becomes button 1, the second button 2, and
                        // so on. Their Byte is parsed as sbyte, then cast to byte.
                        if (e.Attribute("Name").Value.Contains("Button"))
                        {
                            cBytes.Add((byte)Convert.ToSByte(e.Attribute("Byte").Value));
                            cBits.Add(Convert.ToByte(e.Attribute("Bit").Value));
                            continue;
                        }
                        if (e.Attribute("Name").Value == "Hat")
                        {
                            value.Add(Convert.ToByte(e.Attribute("Byte").Value), hat);
                            continue;
                        }
                    }
                    break;
                }
            }
            // Button numbers are 1-based indexes into cBytes and cBits. Each adds its bit value to
            // the value already at that offset. For example, button 3 at byte 4 bit 2, with 0x01
            // already at byte 4, leaves 0x05 there.
            foreach (byte buttonNumber in buttons)
            {
                byte bByte = cBytes[buttonNumber - 1];
                byte bBit = (byte)Math.Pow(2, cBits[buttonNumber - 1]);
                if (value.ContainsKey(bByte))
                {
                    byte newByteValue = 0;
                    // Finds the existing entry by scanning Keys, then replaces it by removing it
                    // and adding the summed value under the same offset.
                    for (int ii = 0; ii < value.Count; ii++)
                    {
                        if (value.Keys[ii] == bByte)
                        {
                            newByteValue = (byte)(bBit + value.Values[ii]);
                            value.Remove(value.Keys[ii]);
                            value.Add(bByte, newByteValue);
                            break;
                        }
                    }
                }
                else
                {
                    value.Add(bByte, bBit);
                }
            }
            return value;
        }

        /// <summary>
        /// Reads the latest input report, making up to about 1000 attempts until ReadLast returns
        /// 0. It then marks the ProgSwitch button pressed if its bit is set. If no read succeeds,
        /// data stays zero-filled and the switch is left as it was.
        /// </summary>
        private static void InitializeProgSwitch(ref XKDevice xkd)
        {
            int tried = 0;
            int iret = 1;
            byte[] data = new byte[FormMain.PIEdevices[xkd.DevID].ReadLength];
            while (iret != 0)
            {
                iret = FormMain.PIEdevices[xkd.DevID].ReadLast(ref data);
                tried++;
                if (tried > 1000)
                {
                    break;
                }
            }
            foreach (XKButton xkb in xkd.XKControl.XKbutton)
            {
                if (xkb.Name == "ProgSwitch")
                {
                    if ((data[xkb.Byte] & (byte)Math.Pow(2, xkb.Bit)) != 0)
                    {
                        xkb.BS = MWLib.ButtonState.Pressed;
                        //'this logic taken form the PCB which has progswitch on reports to other segments!
                        xkd.LastInputReport[xkb.Byte] = Convert.ToByte((Math.Pow(2, xkb.Bit) + Math.Pow(2, 3)));
                    }
                }
            }
        }

        /// <summary>
        /// Returns the PIEdevices index of the first handle with this PID whose latest report
        /// carries UID at the model's unit ID offset. It returns -1 if the model is missing, not
        /// connected, or no handle matches. Each candidate gets up to about 3000 read attempts
        /// before its buffer is checked.
        /// </summary>
        private static int GetDevIDbyUID(int PID, int UID, bool connected)
        {
            int unitIdOffset = -1;
            XKDevice xkd = MW.GetXKDevice(FormMain.XKdevices, PID, UID, connected);
            if (xkd == null || xkd.DevID == -1)
            {
                return -1;
            }
            unitIdOffset = xkd.unitIDByte;
            for (int i = 0; i < FormMain.PIEdevices.Count(); i++)
            {
                if (FormMain.PIEdevices[i].Pid == PID)
                {
                    byte[] data = new byte[FormMain.PIEdevices[i].ReadLength];
                    int tried = 0;
                    int readStatus = 1;
                    int suid = 0;
                    while (readStatus != 0)
                    {
                        readStatus = FormMain.PIEdevices[i].ReadLast(ref data);
                        tried++;
                        if (tried > 3000)
                        {
                            break;
                        }
                    }
                    suid = data[unitIdOffset];
                    if (suid == UID)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Clears Restricted on every button, then sets it again for each script line that contains
        /// "-restricted-" and "Case ". The four characters after "Case " are parsed as the CID:
        /// "Case 0012 '-restricted-" gives CID 12. Text such as "12 '" in those four characters
        /// throws FormatException, and a line ending sooner throws ArgumentOutOfRangeException.
        /// Splitting is on "\r\n" only, so text with bare "\n" breaks is treated as one line and
        /// only its first "Case " is used. A CID with no matching button is ignored.
        /// </summary>
        public static void InitializeRestrictedKeys(ref XKDevice xkd)
        {
            foreach (XKButton xkb in xkd.XKControl.XKbutton)
            {
                xkb.Restricted = false;
            }
            List<string> lines = new List<string>(Regex.Split(xkd.ScriptSource, "\r\n"));
            foreach (string line in lines)
            {
                if (Regex.IsMatch(line, "-restricted-"))
                {
                    int indx = line.IndexOf("Case ");
                    if (indx >= 0)
                    {
                        string number = line.Substring(indx + 5, 4);
                        int cid = Convert.ToInt16(number);
                        XKButton xb = MW.GetXKButton(xkd, (ushort)cid);
                        if (xb != null)
                        {
                            xb.Restricted = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works the same way as InitializeRestrictedKeys, but uses the "-blocked-" tag and sets
        /// Blocked.
        /// </summary>
        public static void InitializeKeyBlockers(ref XKDevice xkd)
        {
            foreach (XKButton xkb in xkd.XKControl.XKbutton)
            {
                xkb.Blocked = false;
            }
            List<string> lines = new List<string>(Regex.Split(xkd.ScriptSource, "\r\n"));
            foreach (string line in lines)
            {
                if (Regex.IsMatch(line, "-blocked-"))
                {
                    int indx = line.IndexOf("Case ");
                    if (indx >= 0)
                    {
                        string number = line.Substring(indx + 5, 4);
                        int cid = Convert.ToInt16(number);
                        XKButton xb = MW.GetXKButton(xkd, (ushort)cid);
                        if (xb != null)
                        {
                            xb.Blocked = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Resets MultiKey to "" on every button, then sets a tag on each button named by a tagged
        /// "Case " line, using the same four-character CID rule as the restricted scan.
        /// </summary>
        public static void InitializeMultiKeys(ref XKDevice xkd)
        {
            foreach (XKButton xkb in xkd.XKControl.XKbutton)
            {
                xkb.MultiKey = "";
            }
            List<string> lines = new List<string>(Regex.Split(xkd.ScriptSource, "\r\n"));
            foreach (string line in lines)
            {
                // "-m12m-" and "-m12-" are separate forms. A line holding both keeps the second,
                // because it is assigned last.
                // As in the restricted and blocked scans, a line with no "Case " or naming an
                // unknown button is passed over.
                if (Regex.IsMatch(line, "-m[0-9]+m-") && line.Contains("Case "))
                {
                    Match mat = Regex.Match(line, "-m[0-9]+m-");
                    // The tag is stored with its dashes, for example "-m12m-". The second pattern
                    // cannot match this form, because after the digits comes 'm' rather than '-'.
                    string multiKeyTag = line.Substring(mat.Index, mat.Length);
                    int cid = Convert.ToInt16(line.Substring(line.IndexOf("Case ") + 5, 4));
                    XKButton xb = MW.GetXKButton(xkd, (ushort)cid);
                    if (xb != null)
                        xb.MultiKey = multiKeyTag;
                }
                if (Regex.IsMatch(line, "-m[0-9]+-") && line.Contains("Case "))
                {
                    Match mat = Regex.Match(line, "-m[0-9]+-");
                    string multiKeyTag = line.Substring(mat.Index, mat.Length);
                    int cid = Convert.ToInt16(line.Substring(line.IndexOf("Case ") + 5, 4));
                    XKButton xb = MW.GetXKButton(xkd, (ushort)cid);
                    if (xb != null)
                        xb.MultiKey = multiKeyTag;
                }
            }
        }

        /// <summary>
        /// Reads the unit ID from a report already in hand, at the offset of the first model with
        /// this PID. It returns -1 when no model matches or the offset is negative.
        /// </summary>
        public static int GetUnitID(int PID, byte[] data)
        {
            int iret = -1;
            sbyte byteoffset = -1;
            foreach (XKDevice xkd in FormMain.XKdevices)
            {
                if (xkd.PID == PID)
                {
                    // The offset is narrowed to sbyte, so an offset above 127 wraps negative (130
                    // becomes -126) and gives -1.
                    byteoffset = (sbyte)xkd.unitIDByte;
                    break;
                }
            }
            if (byteoffset >= 0)
            {
                iret = data[byteoffset];
            }
            return iret;
        }

        /// <summary>
        /// Returns -1 for HW-mode devices. Macroworks and Unrecognized devices that are connected
        /// are sent a command report, and the unit ID is read from the command reply. Macroworks2
        /// devices use the "UnitID" descriptor. Any other type, or a disconnected Macroworks
        /// device, gives -1.
        /// </summary>
        public static int GetUnitID(XKDevice xkd)
        {
            if (xkd.DeviceMode == DeviceMode.HW)
            { return -1; }
            int tried = 0;
            int iret = 1;
            int result = -1;
            byte[] data = null;
            if (xkd.DevID >= 0)
            {
                data = new byte[FormMain.PIEdevices[xkd.DevID].ReadLength];
            }
            if ((xkd.Type == DeviceTypes.Macroworks) || (xkd.Type == DeviceTypes.Unrecognized))
            {

                if (xkd.DevID >= 0)
                {
                    List<int> tempKeyList = new List<int>();
                    byte[] oReport = new byte[FormMain.PIEdevices[xkd.DevID].WriteLength];
                    SortedList<byte, byte> outList = FormMain.LookupOutputReport(xkd, tempKeyList, OutputReport.command);
                    foreach (KeyValuePair<byte, byte> kvp in outList)
                    {
                        oReport[kvp.Key] = kvp.Value;
                    }
                    FormMain.PIEdevices[xkd.DevID].WriteData(oReport);
                    if (FormMain.PIEHIDerror == 408)
                    {
                        result = -1;
                    }
                    // Polls up to about 500000 times for a reply whose report type is command.
                    do
                    {
                        iret = FormMain.PIEdevices[xkd.DevID].ReadData(ref data);
                        tried++;
                        // Non-command reports are treated as misses, so the loop keeps reading
                        // instead of taking their unit byte.
                        if (MW.GetInputReportType(xkd.InputType.InputReport, data) != InputReport.command)
                        {
                            iret = 1;
                        }
                        if (tried > 500000)
                        {
                            break;
                        }
                    } while (iret != 0);

                    if (iret == 1)
                    {
                        result = -1;
                    }
                    else
                    {
                        result = data[xkd.unitIDByte];
                    }
                }
            }
            if (xkd.Type == DeviceTypes.Macroworks2)
            {
                result = FormMain.GetDeviceDescriptor(xkd, "UnitID");
            }
            return result;
        }

        /// <summary>
        /// Compares by reference, so it finds the exact handle object in PIEdevices, not just an
        /// equal device.
        /// </summary>
        public static int GetPIEdevicesIndex(PIEDevice dev)
        {
            for (int i = 0; i < FormMain.PIEdevices.Count(); i++)
            {
                if (FormMain.PIEdevices[i] == dev)
                {
                    return i;
                }
            }
            return -1;
        }
        #endregion

        #region system interface functions

        /// <summary>
        /// Builds a keyboard output report for the given HID codes and modifier, copies it into a
        /// zero-filled buffer of the handle's WriteLength, and writes it to PIEdevices[devID]. An
        /// offset at or beyond WriteLength throws IndexOutOfRangeException.
        /// </summary>
        public static void SendReflectorKBReport(int pid, int devID, List<string> HIDcodes, byte modifier)
        {
            byte[] oReport = new byte[PIEdevices[devID].WriteLength];
            SortedList<byte, byte> outList = FormMain.LookupOutputReport(pid, HIDcodes, modifier, OutputReport.keyboard);
            foreach (KeyValuePair<byte, byte> kvp in outList)
            {
                oReport[kvp.Key] = kvp.Value;
            }
            PIEdevices[devID].WriteData(oReport);

        }

        #endregion

        #region system scripting functions

        /// <summary>
        /// Compiles the source as Visual Basic, referencing Interfaces.dll from MW.STARTDIR.
        /// </summary>
        public static CompilerResults CompileScript(string ScriptSource)
        {
            List<string> references = new List<string>();
            references.Add(Path.Combine(MW.STARTDIR, "Interfaces.dll"));
            return Scripting.CompileScript(ScriptSource, references, Scripting.Languages.VB, true);
        }

        public static void CloseInterfaceAll()
        {
            for (int i = 0; i < FormMain.PIEdevices.Count(); i++)
            {
                FormMain.PIEdevices[i].CloseInterface();
            }
        }
        #endregion

        #region pipe functions
        private static void SetupPipe_r()
        {


            XmlDictionaryReaderQuotas readerQuotas = new System.Xml.XmlDictionaryReaderQuotas();

            readerQuotas.MaxStringContentLength = Int32.MaxValue;
            readerQuotas.MaxArrayLength = Int32.MaxValue;
            readerQuotas.MaxDepth = Int32.MaxValue;
            readerQuotas.MaxBytesPerRead = Int32.MaxValue;
            readerQuotas.MaxNameTableCharCount = Int32.MaxValue;

            FormMain.MW3rHost = new ServiceHost(typeof(MW3rPipe), new Uri("net.pipe://localhost/MW3r"));
            NetNamedPipeBinding bind = new NetNamedPipeBinding();
            bind.ReceiveTimeout = TimeSpan.FromDays(1);

            bind.ReaderQuotas = readerQuotas;
            bind.MaxReceivedMessageSize = Int32.MaxValue;
            bind.MaxBufferPoolSize = Int32.MaxValue;
            bind.MaxBufferSize = Int32.MaxValue;
            bind.TransferMode = TransferMode.Streamed;

            FormMain.MW3rHost.AddServiceEndpoint(typeof(IMacroWorks3r), bind, "PipeMW3r");
            FormMain.MW3rHost.Open();
        }
        /// <summary>
        /// Aborts any host not already Closed, including a Faulted one, and clears MW3rHost so
        /// SetupPipe_r can create a new host.
        /// </summary>
        private static void AbortPipe()
        {
            if (MW3rHost != null && MW3rHost.State != CommunicationState.Closed)
            {
                MW3rHost.Abort();
                MW3rHost.Close();
                MW3rHost = null;
            }

        }

        #endregion

    }

    #region helper and static classes

    /// <summary>
    /// Carries device info and a CID into timer callbacks. _DevInfo[0] is used as the PID and
    /// _DevInfo[2] as the UID when looking up the device.
    /// </summary>
    public class Typer
    {
        /// <summary>
        /// Static, so each new Typer replaces the value seen through every instance.
        /// </summary>
        public static object _code;
        public MWLib.ButtonState _KeyState;
        public int[] _DevInfo;
        public int _CID;
        public int[] _Val;

        public Typer(int[] DevInfo, int CID, int[] val, object Code)
        {
            _code = Code;
            _DevInfo = DevInfo;
            _CID = CID;
            _Val = val;
        }

        /// <summary>
        /// Returns Released unless a button with this CID is found; if several buttons match, the
        /// last one wins.
        /// </summary>
        public MWLib.ButtonState GetButtState()
        {
            MWLib.ButtonState bs = MWLib.ButtonState.Released;
            XKDevice xkd = MW.GetXKDevice(FormMain.XKdevices, _DevInfo[0], _DevInfo[2], true);
            foreach (XKButton xkb in xkd.XKControl.XKbutton)
            {
                if (xkb.CID == _CID)
                {
                    bs = xkb.BS;
                }
            }
            return bs;
        }
        /// <summary>
        /// Returns the Value array of the first analog control with this CID, or null when none
        /// matches.
        /// </summary>
        public int[] GetAnalogVal()
        {
            XKDevice xkd = MW.GetXKDevice(FormMain.XKdevices, _DevInfo[0], _DevInfo[2], true);
            foreach (XKAnalog xka in xkd.XKControl.XKanalog)
            {
                if (xka.CID == _CID)
                {
                    return xka.Value;
                }
            }
            return null;
        }
    }
    /// <summary>
    /// Keeps named single-shot threading timers. Each is created with a period of 0, so it fires
    /// once, and it fires again only when UpdateTimer or ModifyTimer re-arms it.
    /// </summary>
    public class TimerPool
    {
        #region variables

        protected class TimerDetail
        {
            public System.Threading.Timer tm;
            public int delay;
            public int repeat;
            /// <summary>
            /// Tick counter that callers read through GetTickCount and advance through
            /// IncrementTickCount.
            /// </summary>
            public int TickCount;

            public TimerDetail(System.Threading.TimerCallback tcb, Typer tp, int timerDelay, int timerRepeat)
            {
                // The first tick comes after delay plus repeat; for delay 500 and repeat 100, it
                // fires once after 600 ms.
                tm = new System.Threading.Timer(tcb, tp, timerDelay + timerRepeat, 0);
                delay = timerDelay;
                repeat = timerRepeat;
            }

            public TimerDetail(System.Threading.TimerCallback tcb, PieMsg pm, int timerDelay, int timerRepeat)
            {
                // Unlike the Typer form, the first tick comes after delay alone.
                tm = new System.Threading.Timer(tcb, pm, timerDelay, 0);
                delay = timerDelay;
                repeat = timerRepeat;
            }
        }

        private static Dictionary<string, TimerDetail> timers = new Dictionary<string, TimerDetail>();

        #endregion

        #region static methods

        /// <summary>
        /// The timer is started before the name check. If the name is already taken, the existing
        /// entry is kept and the new timer is not added to the pool.
        /// </summary>
        public static void CreateTimer(string name, TimerCallback tcb, Typer tp, int delay, int repeatRate)
        {
            TimerDetail td = new TimerDetail(tcb, tp, delay, repeatRate);
            if (!timers.ContainsKey(name))
            {
                timers.Add(name, td);
            }
        }
        /// <summary>
        /// Dictionary.Add throws ArgumentException if the name is already taken.
        /// </summary>
        public static void CreateTimer(string name, TimerCallback tcb, PieMsg pm, int delay, int repeatRate)
        {
            TimerDetail td = new TimerDetail(tcb, pm, delay, repeatRate);
            timers.Add(name, td);
        }
        public static void DisposeTimer(string Tname)
        {
            if (timers.ContainsKey(Tname))
            {
                timers[Tname].tm.Dispose();
                timers.Remove(Tname);
            }
        }
        /// <summary>
        /// Removes entries one at a time from the first key until the pool is empty, so no
        /// enumeration runs while the dictionary changes.
        /// </summary>
        public static void DisposeAllTimers()
        {
            while (timers.Count > 0)
            {
                string key = timers.Keys.ElementAt(0);
                timers[key].tm.Dispose();
                timers.Remove(key);
            }
        }
        public static bool TimerExists(string Tname)
        {
            if (timers.ContainsKey(Tname))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns true only when the named timer exists and its stored repeat differs from
        /// RepeatRate; an unknown name gives false.
        /// </summary>
        public static bool TimerChange(string Tname, int RepeatRate)
        {
            if (timers.ContainsKey(Tname))
            {
                if (timers[Tname].repeat != RepeatRate)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Acts only when the repeat rate differs. The timer is re-armed to fire once after
        /// RepeatRate ms, and Delay is only stored: changing repeat from 100 to 50 makes the next
        /// tick come 50 ms later.
        /// </summary>
        public static void ModifyTimer(string Tname, int Delay, int RepeatRate)
        {
            foreach (KeyValuePair<string, TimerDetail> kvp in timers)
            {
                if (kvp.Key == Tname)
                {
                    if (kvp.Value.repeat != RepeatRate)
                    {
                        kvp.Value.tm.Change(RepeatRate, 0);
                        kvp.Value.delay = Delay;
                        kvp.Value.repeat = RepeatRate;

                    }
                }
            }
        }
        /// <summary>
        /// Schedules one more tick after the stored repeat time; an unknown name is ignored.
        /// </summary>
        public static void UpdateTimer(string Tname)
        {
            if (timers.ContainsKey(Tname))
            {
                timers[Tname].tm.Change(timers[Tname].repeat, 0);
            }
        }

        /// <summary>
        /// Returns 0 for an unknown name.
        /// </summary>
        public static int GetTickCount(string Tname)
        {
            int iret = 0;
            if (timers.ContainsKey(Tname))
            {
                iret = timers[Tname].TickCount;
            }
            return iret;
            
        }
        public static void IncrementTickCount(string Tname)
        {
            if (timers.ContainsKey(Tname))
            {
                timers[Tname].TickCount = timers[Tname].TickCount + 1;
            }
        }
        #endregion
    }

    #endregion

    /// <summary>
    /// Carries device info, a CID, one integer value and an arbitrary state object as timer state.
    /// </summary>
    public class PieMsg
    {
        #region Private Member Variables
        public int[] _DevInfo;
        public int _CID;
        public int _Val;
        public object _StateVal;
        #endregion

        #region Constructor
        public PieMsg(int[] DevInfo, int CID, int val, object StateVal)
        {
            _DevInfo = DevInfo;
            _CID = CID;
            _Val = val;
            _StateVal = StateVal;
        }
        #endregion
    }

    /// <summary>
    /// Holds one input event for a device so that DoWork can deliver it to the device's script
    /// later.
    /// </summary>
    public class ScriptAction
    {
        #region members
        XKDevice _device;
        int _cid;
        bool _state;
        long _timeStamp;
        int[] _value;
        string _s;
        #endregion

        #region constructor
        public ScriptAction(XKDevice device, int cid, bool state, int[] value, string s, long timeStamp)
        {
            _device = device;
            _cid = cid;
            _state = state;
            _timeStamp = timeStamp;
            _value = value;
            _s = s;
        }
        #endregion

        #region public methods
        /// <summary>
        /// Picks the script call from which payload is null: neither set means a button event
        /// carrying _state, a value array alone means an analog event, and a string alone means a
        /// string event. When both are set, or there is no ScriptInterface, nothing is called.
        /// Exceptions from the script are logged instead of passed on.
        /// </summary>
        public void DoWork()
        {
            try
            {
                if (_device.ScriptInterface != null)
                {
                    if (_value == null && _s == null)
                    {
                        _device.ScriptInterface.XKEvent(_cid, _state, 0, _timeStamp, 0);
                    }
                    if (_value != null && _s == null)
                    {
                        _device.ScriptInterface.XKAnalogEvent(_cid, _value, 0, _timeStamp, 0);
                    }
                    if (_value == null && _s != null)
                    {
                        _device.ScriptInterface.XKStringEvent(_cid, _s, 0, _timeStamp, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                MWLib.MW.LogErrorText(ex, false);
            }
        }
        #endregion
    }
}

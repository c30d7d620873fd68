using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PIEHid32Net;
using System.ServiceModel;
using MWLib;
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;

using System.Drawing;
using MW3r.Tools;
using System.Reflection;
using ControlLib;
using System.Diagnostics;
using System.ServiceModel.Description;
using System.Runtime.CompilerServices;


using System.Security.Principal;
using System.Media;
using System.Threading;
using Microsoft.VisualBasic;
using System.Runtime.InteropServices.ComTypes;
using Interfaces;
using System.ServiceModel.Dispatcher;
using static MWLib.Util;
using System.Drawing.Text;
using System.Xml.Linq;


namespace MW3r
{
    public partial class FormMain : Form, PIEDataHandler, PIEErrorHandler, MW3  
    {
        #region Helper Methods
        private void InitializeDevice(int PID, int DevID)
        {
            cancelInitilization = false;
            Device device = null;
            string scriptFolder = null;
            string existingScriptPath = null;
            string scriptPath = null;
            string reportPath = null;
            string scriptTemplatePath = null;
            bool configFound = false;
            int UID = -1;
            int arbitratedUID = -1;

            /// Check main device directory for script
            if (Directory.Exists(MW.DEVDIRPATH))
            {
                // Takes the first file in the search results whose name starts with
                // "Script_<PID>_<digits>", and the device directory is searched before My Scripts.
                string[] files = Directory.GetFiles(MW.DEVDIRPATH, "*.mw3", SearchOption.AllDirectories);
                foreach (string file in files)
                {
                    // The PID is put straight into the pattern; because it is an int it contains
                    // only digits and a possible minus sign, so it cannot add regex syntax.
                    Match matchScriptFile = Regex.Match(Path.GetFileName(file), "^Script_" + PID + "_([0-9]+).mw3");
                    if (matchScriptFile.Success)
                    {
                        existingScriptPath = file;
                        break;
                    }
                }
            }

            /// Check my script directory for script
            if (string.IsNullOrEmpty(existingScriptPath))
            {
                if (Directory.Exists(MW.MyScriptsPath))
                {
                    string[] files = Directory.GetFiles(MW.MyScriptsPath, "*.mw3", SearchOption.AllDirectories);
                    foreach (string file in files)
                    {
                        Match matchScriptFile = Regex.Match(Path.GetFileName(file), "^Script_" + PID + "_([0-9]+).mw3");
                        if (matchScriptFile.Success)
                        {
                            existingScriptPath = file;
                            break;
                        }
                    }
                }
            }

            /// Lookup config xml file path from script
            reportPath = GetConfigPathFromScript(existingScriptPath);
            // Loops only until a config path is settled: a script-derived path that exists on disk
            // wins; otherwise the preset path from the device folder is taken without a
            // File.Exists check, and an empty preset path ends the search with reportPath left
            // empty.
            while (configFound==false)
            {
                if (!string.IsNullOrEmpty(reportPath) && File.Exists(reportPath))
                {
                    configFound = true;
                }
                else
                {
                    /// else Check for preset config path
                    reportPath = GetConfigPathFromDevFolder(PID);
                    if (string.IsNullOrEmpty(reportPath))
                    {
                        break;
                    }
                    else
                    {
                        configFound = true;
                    }
                }
            }

            /// Get device config file
            if (!string.IsNullOrEmpty(reportPath))
            {
                scriptFolder = Path.GetDirectoryName(reportPath);
                try
                {
                    device = MWLib.XML.ObjectXMLSerializer<Device>.Load(reportPath);
                }
                catch (Exception ex)
                {
                    MW.LogErrorText(ex,true);
                    string msg = "ReportConfig.xml is corrupted for device with PID: " + PID + Environment.NewLine + "Please re-install MacroWorks 3.1" +
                                 Environment.NewLine + reportPath + Environment.NewLine + ex.Message;

                    MyMessageBox.ShowBox(msg, "Corrupt Config File", "", "", "", "&OK");
                }

                if (device != null)
                {
                    UID = ReadUID(reportPath, DevID, device);
                    // A UID of -1 means the read failed. The first three failures sleep one second
                    // and re-enumerate; after that the user is told to replug. The counter is
                    // reset only when the dialog returns "4".
                    if (UID == -1)
                    {
                        if (uidcountout < 3)
                        {
                            // Blocks the calling thread for a full second before the
                            // re-enumeration.
                            System.Threading.Thread.Sleep(1000);
                            EnumerateXKDevices();
                            uidcountout++;

                        }
                        else
                        {

                            SystemSounds.Beep.Play();
                            Exception e = new Exception("Unable to Read Unit ID :" + descriptorReadError);
                            ErrorLog.ErrorRoutine("1", e, true);
                            string msg = "Device with PID: " + PID + " not responding.  Please unplug and replug device.";
                            string dlgvalue = MyMessageBox.ShowBox(msg, "Unable to Read Unit ID", "", "", "", "&OK");
                            if (dlgvalue == "4")
                            {
                                noarrival = false;
                                uidcountout = 0;
                                EnumerateXKDevices();

                            }
                        }
                    }
                    string matchingScriptPath = "";
                    // Decides the UID to use and returns it through arbitratedUID, and may
                    // return an existing script path through matchingScriptPath; it can also set
                    // cancelInitilization, which is checked right after to stop before any script
                    // is chosen.
                    ArbitrateUID(device, PID, UID, DevID, scriptFolder, ref matchingScriptPath, ref arbitratedUID);
                    if(cancelInitilization)
                    {
                        return;
                    }

                    /// If UID settings same 
                    if (arbitratedUID >= 0 && arbitratedUID == UID)
                    {
                        if (!string.IsNullOrEmpty(matchingScriptPath))
                        {
                            scriptPath = matchingScriptPath;
                        }
                        else
                        {
                            // Generate script from XKTemplate, and store in "My Scripts" folder
                            GenerateScriptFromTemplate(device, PID, UID, scriptFolder, ref scriptPath, ref scriptTemplatePath);
                        }
                    }
                    /// If UID settings different 
                    else if (arbitratedUID >= 0 && arbitratedUID != UID)
                    {
                        // Update UIDs on hardware device, sets UID7 to arbitratedUID
                        // The chosen ID is cast to byte before it is written, so only values 0 to
                        // 255 reach the hardware unchanged; the return value is not checked.
                        WriteDevUID(device, DevID, (byte)arbitratedUID);

                        // Generate script from XKTemplate, and store in "My Scripts" folder
                        if (!string.IsNullOrEmpty(matchingScriptPath))
                        {
                            scriptPath = matchingScriptPath;
                        }
                        else
                        {
                            // The script is generated for the new ID, not for the one read from
                            // the unit, so that it matches what was just written.
                            GenerateScriptFromTemplate(device, PID, arbitratedUID, scriptFolder, ref scriptPath, ref scriptTemplatePath);
                        }
                    }
                }
            }
            
            /// Add devices to list
            if (!string.IsNullOrEmpty(scriptPath))
            {
                // Create fake XkDevice
                XKDevice xkd = new XKDevice();

                // Setup LastInputReport holder
                for (int i = 0; i < PIEdevices[DevID].ReadLength; i++)
                {
                    // Pre-fills one zero per input-report byte so that later comparisons with the
                    // previous report have a full-length baseline.
                    xkd.LastInputReport.Add(0);
                }

                // Update properties
                xkd.ConfigPath = reportPath;
                xkd.DeviceFolderPath = scriptFolder;
                xkd.PID = PID;
                // Stores the arbitrated ID rather than the one read from the unit, so the list,
                // the tray name and script lookups all use the value that was written.
                xkd.UID = arbitratedUID;
                xkd.FVersion = pattifversion;
                xkd.DevID = DevID;
                xkd.Online = true;
                xkd.ScriptPath = scriptPath;
                xkd.ScriptSource = MW.GetScriptSource(scriptPath);
                GetScriptTemplatePath(ref xkd);

                /// Get device elements
                LoadDeviceElements(ref xkd, device);

                /// Valid OpenMode || Valid FreeMode
                if (xkd.DeviceMode == DeviceMode.OpenMode || xkd.DeviceMode == DeviceMode.FreeMode)
                {
                    // See if device exists in devices list
                    XKDevice existingDevice = MW.GetXKDevice2(XKdevices, xkd.PID, xkd.UID, true);
                    // If this PID/UID is already in the list (for example, after a replug), the
                    // existing object is reused with its state kept and is rebound to the new
                    // DevID. Its script lock is released and it is removed here so that the Add
                    // below does not create a duplicate.
                    if (existingDevice != null)
                    {
                        xkd = existingDevice;
                        xkd.DevID = DevID;

                        // Release lock with existing device
                        MW.UnlockScriptFile(ref existingDevice);

                        // Remove this instance of device
                        XKdevices.Remove(existingDevice);
                    }
                    else
                    {
                        // A fresh entry whose image path is still empty gets a second
                        // LoadDeviceElements pass.
                        if (string.IsNullOrEmpty(xkd.DeviceImgPath))
                        {
                            LoadDeviceElements(ref xkd, device);
                        }
                    }

                    /// Add device to list
                    XKdevices.Add(xkd);

                    /// Check for any modifications to script
                    InitializeProgSwitch(ref  xkd);               /// Update/replace Program Switch Definitions to latest version
                    // These script checks and conversions run before BuildDeviceScript, so the
                    // build works on the updated script text.
                    VerifyRCPathInScript(ref xkd);                /// Verify that RC is in correct location in script
                    VerifyMyDeviceInScript(ref xkd);              /// Verify myDevice is in local memory and PrivateScriptData
                    MW.GetScriptRotation(ref xkd);
                    ScrConvert.ConvertMW30Script(ref xkd);

                    /// Build device script
                    BuildDeviceScript(ref xkd, true);
                    // Multi-keys, restricted keys and blockers are set up after the build, which
                    // they depend on.
                    InitializeMultiKeys(ref xkd);
                    InitializeRestrictedKeys(ref xkd);
                    InitializeKeyBlockers(ref xkd);

                    /// Add device to task bar
                    TaskBarAddDevice(xkd);

                    // Touch script file to lock it
                    MW.LockScriptFile(ref xkd);
                }
                /// Valid HardwareMode
                else if (xkd.DeviceMode == DeviceMode.HardwareMode)
                {
                    // Add device to list
                    XKdevices.Add(xkd);

                    /// Add device to task bar
                    TaskBarAddDevice(xkd);

                    // Touch script file to lock it
                    MW.LockScriptFile(ref xkd);
                }                    
                
                /// Set callback handler
                PIEdevices[DevID].SetErrorCallback(this);
                // Resets the shared HID error state before data callbacks start for this unit.
                PIEHIDerror = 0;

                /// Activate device
                SetPIEDataCallback(DevID, 1);
            }
        }

        /// <summary>
        /// Registers a hardware-mode unit that has no script: its UID is fixed at -1 and it is only
        /// listed in the tray. Unlike InitializeDevice, it sets no callbacks and takes no script
        /// lock.
        /// </summary>
        private void InitializeHWDevice(int PID, int DevID)
        {
            
            string scriptPath = null;

            bool configFound = false;
            // scriptPath is always null here, so the lookup depends only on how
            // GetConfigPathFromScript treats a null path; the device-folder fallback below is the
            // effective source.
            string reportPath = GetConfigPathFromScript(scriptPath);

            /// Lookup config xml file path from script
            Device device = null;
            while (configFound == false)
            {
                if (!string.IsNullOrEmpty(reportPath) && File.Exists(reportPath))
                {
                    configFound = true;
                }
                else
                {
                    /// else Check for preset config path
                    reportPath = GetConfigPathFromDevFolder(PID);
                    if (string.IsNullOrEmpty(reportPath))
                    {
                        // Unlike InitializeDevice, a missing preset config is reported to the user
                        // here. The unit is still added afterwards with a null config and a null
                        // device.
                        string msg = "MacroWorks 3.1 is unable to find the config file for device with PID: " + PID + Environment.NewLine + "Please re-install and restart MacroWorks 3.1";
                        MyMessageBox.ShowBox(msg, "Missing device", "", "", "", "&OK");
                        break;
                    }
                    else
                    {
                        configFound = true;
                    }
                }
            }
            string scriptFolder = null;
            /// Get device config file
            if (!string.IsNullOrEmpty(reportPath))
            {
                scriptFolder = Path.GetDirectoryName(reportPath);
                try
                {
                    device = MWLib.XML.ObjectXMLSerializer<Device>.Load(reportPath);
                }
                catch (Exception ex)
                {
                    MW.LogErrorText(ex, true);
                    string msg = "ReportConfig.xml is corrupted for device with PID: " + PID + Environment.NewLine + "Please re-install MacroWorks 3.1" +
                                 Environment.NewLine + reportPath + Environment.NewLine + ex.Message;

                    MyMessageBox.ShowBox(msg, "Corrupt Config File", "", "", "", "&OK");
                }
            }

            // Create fake XkDevice
            XKDevice xkd = new XKDevice();

            // Setup LastInputReport holder
            for (int i = 0; i < PIEdevices[DevID].ReadLength; i++)
            {
                xkd.LastInputReport.Add(0);
            }

            // Update properties
            xkd.ConfigPath = reportPath;
            xkd.DeviceFolderPath = scriptFolder;
            xkd.PID = PID;
            xkd.UID = -1;
            xkd.DevID = DevID;
            xkd.Online = true;

            /// Get device elements
            LoadDeviceElements(ref xkd, device);

            // Add device to list
            XKdevices.Add(xkd);

            /// Add device to task bar
            TaskBarAddDevice(xkd);
        }
        #endregion

        ///============================================================///
        /// MACROWORKS 3 - XK-24 API                                   ///
        ///============================================================///
        /// 
        #region XK-24 API

        /// <summary>
        /// Blink the display
        /// </summary>
        /// <param name="xkd"></param>
        private void BlinkDisplay(XKDevice xkd)
        {
            /// OpenMode
            byte[] outBuffer;
            // A buffer is allocated at the unit's write length; report bytes not set by the lookup
            // remain zero.
            outBuffer = new byte[PIEdevices[xkd.DevID].WriteLength];

            /// Lookup output report
            byte b = 0;
            SortedList<byte, byte> report = LookupOutputReport(xkd, b, MWLib.OutputReport.BLINKDISPLAY);

            /// Travel list
            foreach (KeyValuePair<byte, byte> kvp in report)
            {
                // Each key is a byte index into the report. The write throws if the lookup returns
                // an index at or beyond WriteLength, and only the LED overload at the end of this
                // file guards against that.
                outBuffer[kvp.Key] = kvp.Value;
            }

            /// Send report
            PIEdevices[xkd.DevID].WriteData(outBuffer);
        }

        /// <summary>
        /// Disable or enable all xy reader
        /// </summary>
        /// <param name="xkd"></param>
        private void EnableDisableReader(XKDevice xkd, byte status)
        {
            /// OpenMode
            byte[] outBuffer;
            outBuffer = new byte[PIEdevices[xkd.DevID].WriteLength];

            /// Lookup output report
            SortedList<byte, byte> report = LookupOutputReport(xkd, status, MWLib.OutputReport.DISABLEENABLEREADER);

            /// Travel list
            foreach (KeyValuePair<byte, byte> kvp in report)
            {
                outBuffer[kvp.Key] = kvp.Value;
            }

            /// Send report
            PIEdevices[xkd.DevID].WriteData(outBuffer);
        }

        /// <summary>
        /// Show a premade message
        /// </summary>
        /// <param name="xkd"></param>
        private void ShowPreSavedMessage(XKDevice xkd, byte PageNumber)
        {
            /// OpenMode
            byte[] outBuffer;
            outBuffer = new byte[PIEdevices[xkd.DevID].WriteLength];

            /// Lookup output report
            SortedList<byte, byte> report = LookupOutputReport(xkd, PageNumber, MWLib.OutputReport.SHOWPRESAVEDMESSAGE);

            /// Travel list
            foreach (KeyValuePair<byte, byte> kvp in report)
            {
                outBuffer[kvp.Key] = kvp.Value;
            }

            /// Send report
            PIEdevices[xkd.DevID].WriteData(outBuffer);
        }

        /// <summary>
        /// Clear LCD display of text
        /// </summary>
        /// <param name="xkd"></param>
        private void ClearLCD(XKDevice xkd)
        {
            /// OpenMode
            byte[] outBuffer;
            outBuffer = new byte[PIEdevices[xkd.DevID].WriteLength];

            /// Lookup output report
            SortedList<byte, byte> report = LookupOutputReport(xkd, MWLib.OutputReport.CLEARLCD);

            /// Travel list
            foreach (KeyValuePair<byte, byte> kvp in report)
            {
                outBuffer[kvp.Key] = kvp.Value;
            }

            /// Send report
            PIEdevices[xkd.DevID].WriteData(outBuffer);
        }

        /// <summary>
        /// Write LCD message
        /// </summary>
        /// <param name="xkd"></param>
        /// <param name="LCDmessage"></param>
        private void WriteLCD(XKDevice xkd, string LCDmessage, byte defaultTextPage)
        {
            Int32 retval = 0;
            double numbytes;
            string tmpmessage = LCDmessage;
            int length = PIEdevices[xkd.DevID].WriteLength;
            byte[] outBuffer = new byte[length];
            if (defaultTextPage == 0)
            {
                // A page of 0 is read as "not given" and replaced with 48, so page 0 itself cannot
                // be selected.
                defaultTextPage = 48;
            }
            // Messages are cut to 32 characters. Each character is cast to byte, so characters
            // above 0xFF lose their high bits.
            if (tmpmessage.Length > 32) { tmpmessage = tmpmessage.Substring(0, 32); }
            // An empty message has no character to send.
            if (tmpmessage.Length == 0) { return; }
            // Packets start at index 1, with 0xed first and a length byte at index 2. The first
            // packet holds 2, 0x59, the page, up to 3 characters, and then 0x03 when the message
            // ends there. For example, "A" is sent as ed 05 02 59 page 'A' 03.
            if (tmpmessage.Length == 1)
            {
                outBuffer[1] = 0xed;  /// OpenMode
                outBuffer[2] = 5;
                outBuffer[3] = 2;
                outBuffer[4] = 0x59;
                outBuffer[5] = defaultTextPage;
                outBuffer[6] = (byte)tmpmessage[0];
                outBuffer[7] = 0x03;


                retval = 404;

                // Any WriteData result of 404 causes the same packet to be resent; the loop has no
                // retry limit and no delay, so a unit that keeps returning 404 blocks here.
                while (retval == 404)
                {
                    retval = PIEdevices[xkd.DevID].WriteData(outBuffer);
                }
                return;
            }
            if (tmpmessage.Length == 2)
            {
                outBuffer[1] = 0xed;  /// OpenMode
                outBuffer[2] = 6;
                outBuffer[3] = 2;
                outBuffer[4] = 0x59;
                outBuffer[5] = defaultTextPage;
                string tmpchr = tmpmessage.Substring(0, 1);
                outBuffer[6] = (byte)tmpchr[0];
                tmpchr = tmpmessage.Substring(1, 1);
                outBuffer[7] = (byte)tmpchr[0];
                outBuffer[8] = 0x03;


                retval = 404;

                while (retval == 404)
                {
                    retval = PIEdevices[xkd.DevID].WriteData(outBuffer);
                }
                return;

            }
            // Messages of three or more characters send their first three characters with length 6
            // and no terminator. The rest follows in packets of up to 6 characters.
            outBuffer[1] = 0xed;  /// OpenMode
            outBuffer[2] = 6;
            outBuffer[3] = 2;
            outBuffer[4] = 0x59;
            outBuffer[5] = defaultTextPage;

            for (int i = 0; i < 3; i++)
            {
                string tmpchr = tmpmessage.Substring(i, 1);
                outBuffer[i + 6] = (byte)tmpchr[0];

            }

            retval = 404;

            while (retval == 404)
            {
                retval = PIEdevices[xkd.DevID].WriteData(outBuffer);
            }

            // Example for 10 characters: 3 are sent first, then a full packet of 6, and then the
            // last 1 is sent with its 0x03 terminator as length 2.
            tmpmessage = tmpmessage.Substring(3, tmpmessage.Length - 3);
            if (tmpmessage.Length == 0)
            {

                // When exactly 3 characters were sent, a separate packet with length 1 carrying
                // only 0x03 ends the message.
                for (int i = 2; i < 9; i++)
                {
                    outBuffer[i] = 0;
                }
                outBuffer[2] = 1;
                outBuffer[3] = 0x03;

                retval = 404;

                while (retval == 404)
                {
                    retval = PIEdevices[xkd.DevID].WriteData(outBuffer);
                }

            }
            while (tmpmessage.Length > 0)
            {
                // The ratio only selects a branch: below 1 means a final partial chunk, exactly 1
                // means a final full chunk of 6 that needs a separate terminator packet, and above
                // 1 means more chunks follow.
                numbytes = (double)tmpmessage.Length / 6;
                if (numbytes < 1)
                {
                    for (int i = 2; i < 9; i++)
                    {
                        outBuffer[i] = 0;
                    }
                    outBuffer[1] = 0xed;
                    int btlen = tmpmessage.Length;
                    for (int i = 0; i < btlen; i++)
                    {
                        string tmpchr = tmpmessage.Substring(i, 1);
                        outBuffer[i + 3] = (byte)tmpchr[0];

                    }
                    outBuffer[btlen + 3] = 0x03;
                    // The length counts the characters plus the 0x03 terminator.
                    outBuffer[2] = (byte)(Convert.ToInt16(btlen + 1));

                    retval = 404;

                    while (retval == 404)
                    {
                        retval = PIEdevices[xkd.DevID].WriteData(outBuffer);
                    }
                    tmpmessage = "";
                }
                else if (numbytes == 1)
                {
                    outBuffer[2] = 6;
                    for (int i = 0; i < 6; i++)
                    {
                        string tmpchr = tmpmessage.Substring(i, 1);
                        outBuffer[i + 3] = (byte)tmpchr[0];
                    }
                    retval = 404;
                    while (retval == 404)
                    {
                        retval = PIEdevices[xkd.DevID].WriteData(outBuffer);
                    }
                    for (int i = 2; i < 9; i++)
                    {
                        outBuffer[i] = 0;
                    }
                    outBuffer[2] = 1;
                    outBuffer[3] = 0x03;

                    retval = 404;

                    while (retval == 404)
                    {
                        retval = PIEdevices[xkd.DevID].WriteData(outBuffer);
                    }
                    tmpmessage = "";
                }
                else
                {

                    outBuffer[2] = 6;
                    for (int i = 0; i < 6; i++)
                    {
                        string tmpchr = tmpmessage.Substring(i, 1);
                        outBuffer[i + 3] = (byte)tmpchr[0];

                    }
                    retval = 404;

                    while (retval == 404)
                    {
                        retval = PIEdevices[xkd.DevID].WriteData(outBuffer);
                    }

                    // Only the over-six branch continues the loop; the other two branches empty
                    // the message to end it.
                    tmpmessage = tmpmessage.Substring(6, tmpmessage.Length - 6);
                }
            }

        }

        /// <summary>
        /// Set LED backight intensity
        /// </summary>
        /// <param name="xkd"></param>
        private void SetBacklightIntensity(XKDevice xkd, int bank1, int bank2)
        {
            // only applies to 64b devices
            if (xkd.Type != DeviceTypes.Macroworks2) { return; }

            SortedList<byte, byte> report = new SortedList<byte, byte>();
            byte[] outBuffer = new byte[PIEdevices[xkd.DevID].WriteLength];

            // List of commands for this output report
            List<int> list = new List<int>() { bank1, bank2 };

            // Lookup output report
            report = LookupOutputReport(xkd, list, OutputReport.LEDINTENSITY);

            // Travel list
            foreach (KeyValuePair<byte, byte> kvp in report)
            {
                outBuffer[kvp.Key] = kvp.Value;
            }

            // Send report
            PIEdevices[xkd.DevID].WriteData(outBuffer);
        }

        /// <summary>
        /// Incremental adjust IND brightness
        /// </summary>
        /// <param name="xkd"></param>
        private void IncrementalIntensity(XKDevice xkd, int bank, int incdec, int wrap)
        {
            // only applies to 64b devices
            if (xkd.Type != DeviceTypes.Macroworks2) { return; }

            SortedList<byte, byte> report = new SortedList<byte, byte>();
            byte[] outBuffer = new byte[PIEdevices[xkd.DevID].WriteLength];

            // List of commands for this output report
            List<int> list = new List<int>() { bank, incdec, wrap };

            // Lookup output report
            report = LookupOutputReport(xkd, list, OutputReport.INCREMENTALINTENSITY);

            // Travel list
            foreach (KeyValuePair<byte, byte> kvp in report)
            {
                outBuffer[kvp.Key] = kvp.Value;
            }

            // Send report
            PIEdevices[xkd.DevID].WriteData(outBuffer);

        }

        /// <summary>
        /// Toggle LED backight intensity
        /// </summary>
        /// <param name="xkd"></param>
        private void ToggleBacklight(XKDevice xkd)
        {
            // only applies to 64b devices
            if (xkd.Type != DeviceTypes.Macroworks2) { return; }

            SortedList<byte, byte> report = new SortedList<byte, byte>();
            byte[] outBuffer = new byte[PIEdevices[xkd.DevID].WriteLength];

            // No commands for this output report
            List<int> list = null;

            // Lookup output report
            report = LookupOutputReport(xkd, list, OutputReport.TOGGLELEDINTENSITY);

            // Travel list
            foreach (KeyValuePair<byte, byte> kvp in report)
            {
                outBuffer[kvp.Key] = kvp.Value;
            }

            // Send report
            PIEdevices[xkd.DevID].WriteData(outBuffer);
        }

        /// <summary>
        /// Turn on/off beep and adjust volume
        /// </summary>
        /// <param name="xkd"></param>
        private void ControlBeep(XKDevice xkd, string beepstr)
        {
            /// OpenMode
            byte[] outBuffer = new byte[PIEdevices[xkd.DevID].WriteLength];

            byte inarg = 0;
            if (beepstr.Contains("1") || beepstr.Contains("0"))
            {
                // Only strings shorter than 9 that contain a 0 or 1 are parsed as binary, so
                // "00000011" becomes 3. Any other input sends 0.
                if (beepstr.Length < 9) // Length < 9 binary else decimal like 36 or "00000011" = 3
                {
                    inarg = (byte)(BinaryToDecimal(beepstr));
                }
            }
            /// Lookup output report
            SortedList<byte, byte> report = LookupOutputReport(xkd, inarg, MWLib.OutputReport.CONTROLBEEP);

            /// Travel list
            foreach (KeyValuePair<byte, byte> kvp in report)
            {
                outBuffer[kvp.Key] = kvp.Value;
            }

            /// Send report
            PIEdevices[xkd.DevID].WriteData(outBuffer);
        }

        /// <summary>
        /// Attempt to reset device
        /// </summary>
        /// <param name="xkd"></param>
        private void ResetDevice(XKDevice xkd)
        {
            byte[] outBuffer;
            outBuffer = new byte[PIEdevices[xkd.DevID].WriteLength];

            // Sends an all-zero report of the unit's write length.
            PIEdevices[xkd.DevID].WriteData(outBuffer);
        }

        /// <summary>
        /// Set mouse curson
        /// </summary>
        /// <param name="c"></param>
        /// <param name="type"></param>
        private void SetMouseCursor(Control c, System.Windows.Forms.Cursor type)
        {
            // Controls may only be changed on the thread that created them, so calls from other
            // threads are marshalled through Invoke, which blocks until the UI thread runs them.
            if (c.InvokeRequired)
            {
                SetCursorCallback d = new SetCursorCallback(this.SetMouseCursor);
                this.Invoke(d, new object[] { c, type });
            }
            else
            {
                c.Cursor = type;
            }
        }

        /// <summary>
        /// Set text
        /// </summary>
        /// <param name="text"></param>
        private void SetText(string text)
        {
            // InvokeRequired required compares the thread ID of the 
            // calling thread to the thread ID of the creating thread. 
            // If these threads are different, it returns true. 
            // Mono answers false for a control that has no window of its own (the hidden text
            // box) instead of asking its form, so the form is asked as well.
            if (this.textTarget.InvokeRequired || this.InvokeRequired)
            {
                SetTextCallback d = new SetTextCallback(this.SetText);
                this.Invoke(d, new object[] { text });
            }
            else
            {
                this.textTarget.Text = text;
            }
        }

        /// <summary>
        /// Task bar selection event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectDevice_taskbar(object sender, EventArgs e)
        {
            // when in protected mode, not topdevice selection is allowed.
            if (InvisibleMode || ProhibitedMode)
            {
                return;
            }

            // Tray item names have the format XKDevice|name|PID|UID|DevID|Mode|ModeDisplay, as
            // built in TaskBarAddDevice. A click on the placeholder or on a non-menu-item sender
            // skips device selection and goes straight to opening the editor.
            if (sender is ToolStripMenuItem)
            {
                ToolStripMenuItem item = (sender as ToolStripMenuItem);
                string[] split = item.Name.Split('|');

                //////////////////////////////////////////////////
                if (split[0] != "No Device Connected")
                {
                    /// Connected devices
                    /// format --> XKDevice|name|PID|UID|DevID|Type
                    ///
                    DeviceMode devmode = DeviceMode.Unknown;

                    devmode = (DeviceMode)Enum.Parse(typeof(DeviceMode), split[5], true);


                    // Convert.ToInt16 throws for values outside the short range.
                    int DevID = Convert.ToInt16(split[4]);
                    int UID = Convert.ToInt16(split[3]);

                    int PID = Convert.ToInt16(split[2]);

                    // Returns null when nothing matches; both branches below would then throw when
                    // they use it.
                    selecteDevice = MW.GetXKDevice(XKdevices, PID, UID, DevID);
                    if (devmode == DeviceMode.HardwareMode)
                    {
                        ConvertHWModeDevices(selecteDevice);
                        return;

                    }
                    else
                    {
                        // Marks the unit as the one being edited before the editor is started or
                        // brought to the front.
                        selecteDevice.GUIOpen = true;
                    }
                }
            }

            //////////////////////////////////////////////////
            if (MW3gProc == null)
            {
                StartMW3g();
            }
            else
            {
                Interaction.AppActivate(MW3gProc.Id);
                PIWindow.RestoreWindow(MW3gProc.MainWindowHandle);
                PIWindow.WindowToFront(MW3gProc.MainWindowHandle);
            }
        }

        /// <summary>
        /// Returns true when the user confirms the conversion (dialog value "3"), even when a Type
        /// 1 unit's second prompt is cancelled; returns false only on a first-level No or a Type 2
        /// cancel.
        /// </summary>
        bool ConvertHWModeDevices(XKDevice thisdevice)
        {

            string msg = "Must convert hardware mode device before editing.  Do you wish to convert device?";
            string dlgvalue = MyMessageBox.ShowBox(msg, "MacroWorks 3.1", "", "", "&Yes", "&No");
            if (dlgvalue == "3")
            {
                if (thisdevice.Type == (int)DeviceType.PI3_uCot)
                {
                    List<string> pidstrings = new List<string>();
                    string pidstr = thisdevice.PID.ToString();
                    List<int> pidlist = new List<int>();
                    int selmode = -1;
                    int choiceIndex = 0;
                    // Each mode other than the current PID becomes a choice of the form "PID |
                    // endpoint names", skipping endpoint ID "4". The first choice that includes
                    // endpoint "5" is preselected.
                    foreach (Mode m in thisdevice.Modes)
                    {
                        pidlist.Add(m.PID);
                        if (m.PID != thisdevice.PID)
                        {
                            pidstr = m.PID.ToString();
                            foreach (Endpoint ep in m.Endpoints)
                            {
                                if (ep.ID != "4")
                                {
                                    if (ep.ID == "5" && selmode == -1)
                                    {
                                        selmode = choiceIndex;
                                    }
                                    pidstr = pidstr + " | " + ep.Name;
                                }
                            }
                            pidstrings.Add(pidstr);
                            choiceIndex++;
                        }
                    }
                    pidlist.Sort();
                    string pattimsg = "Select desired endpoint combination from the list of those available.  After conversion wait for beeps.";
                    // If no mode has endpoint "5", the first choice is preselected; a unit with no
                    // other mode has no choice, and its OK converts nothing.
                    string select = (selmode == -1) ? pidstrings.FirstOrDefault() : pidstrings[selmode];
                    string pattidlgvalue = MyMessageBox.ShowBox(pattimsg, "Change PID & Endpoints", "", "", "&OK", "&Cancel", pidstrings, ref select);
                    if (pattidlgvalue == "3" && !string.IsNullOrEmpty(select))
                    {
                        // Parses the PID back from the text before " | "; the -1 removes the space
                        // before the bar.
                        int PID = Convert.ToInt16(select.Substring(0, select.IndexOf("|") - 1));
                        int pidposition = -1;
                        for (int i = 0; i < pidlist.Count; i++)
                        {
                            if (PID == pidlist[i])
                            {
                                pidposition = i;
                                break;
                            }
                        }
                        byte[] outBuffer = new byte[PIEdevices[thisdevice.DevID].WriteLength];
                        outBuffer[1] = 204;
                        // The unit is sent the index of the chosen PID within the sorted list of
                        // all mode PIDs, including its current one, not the PID itself; command
                        // 204 sits at index 1.
                        outBuffer[2] = (byte)pidposition;
                        // Saves the current tray entries so that TaskBarAddDevice can recognise
                        // the unit when it comes back with a new PID and flag it as converted.
                        lastdevices.Clear();
                        for (int i = 0; i < contextMenuStripSysTray.Items.Count; i++)
                        {

                            if (contextMenuStripSysTray.Items[i].Name.Contains("|"))
                            {
                                lastdevices.Add(contextMenuStripSysTray.Items[i].Name);
                            }

                        }
                        int writeResult = 404;

                        while (writeResult == 404)
                        {
                            writeResult = PIEdevices[thisdevice.DevID].WriteData(outBuffer);
                        }

                    }

                    else
                    {
                        return false;
                    }
                }
                else if (thisdevice.Type == (int)DeviceType.MW2)
                {
                    string pattimsg = "Move program switch up, red dot showing.  After conversion wait for beeps.";
                    string pattidlgvalue = MyMessageBox.ShowBox(pattimsg, "Change PID & Endpoints", "", "", "&OK", "&Cancel");
                    if (pattidlgvalue == "3")
                    {
                        lastdevices.Clear();
                        for (int i = 0; i < contextMenuStripSysTray.Items.Count; i++)
                        {

                            if (contextMenuStripSysTray.Items[i].Name.Contains("|"))
                            {
                                lastdevices.Add(contextMenuStripSysTray.Items[i].Name);
                            }

                        }
                        PIEdevices[thisdevice.DevID].SendLEDSausage();

                    }
                }
                return true;
            }
            else
            {
                return false;
            }

        }


        /// <summary>
        /// Start MacroWorks 3g process
        /// </summary>
        private void StartMW3g()
        {
            // Stop if file does not exist
            if (!File.Exists("MacroWorks 3g.exe"))
            {
                // With no editor executable in the working directory, MW3gProc is left null, so
                // the next selection tries again.
                MW3gProc = null;
                return;
            }

            /// Create proxy
            try
            {
                // The channel is created before the process starts, so the editor can connect as
                // soon as it runs; the editor receives this process's ID as its argument.
                CreateChannelMW3gProxy();

                /// Start mw3g
                MW3gProc = new Process();
                MW3gProc.StartInfo.FileName = "MacroWorks 3g.exe";
                MW3gProc.StartInfo.Arguments = Process.GetCurrentProcess().Id.ToString();
                MW3gProc.EnableRaisingEvents = true;
                MW3gProc.Exited += MW3gProcess_Exited;
                MW3gProc.Start();
            }
            catch (Exception exp)
            {
                MW.LogErrorText(exp,true);
            }
        }

        private void MW3Proc_debug()
        {
            /// Get process
            Process p = Util.GetProcess("MacroWorks 3g");
            if (p != null)
            {
                /// Save and create event handler
                MW3gProc = p;
                MW3gProc.EnableRaisingEvents = true;
                MW3gProc.Exited += MW3gProcess_Exited;
            }
        }

        /// <summary>
        /// MacroWorks 3g process exited
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void MW3gProcess_Exited(object sender, EventArgs e)
        {
            // Reset
            selecteDevice = null;
            // Runs on a thread-pool thread when the editor exits; clearing MW3gProc makes the next
            // tray selection start a new instance.
            MW3gProc = null;
        }

        /// <summary>
        /// Add device to taskbar item
        /// </summary>
        /// <param name="xkd"></param>
        private void TaskBarAddDevice(XKDevice xkd)
        {
            /// Add placeholder item when no XK device is available
            if (xkd == null)
            {
                // Entries are inserted just after toolStripSeparator1, so later additions appear
                // above earlier ones.
                int index = contextMenuStripSysTray.Items.IndexOf(toolStripSeparator1);
                ToolStripMenuItem item = new ToolStripMenuItem();
                item.Name = "No Device Connected";
                item.Text = "No Device Connected";
                item.Tag = -1;
                item.Click += SelectDevice_taskbar;

                /// Add device to taskbar
                contextMenuStripSysTray.Items.Insert(index + 1, item);
                return;
            }
            if (xkd != null)
            {
                /// if taskbar doesn't have devices, insert
                if (xkd.DevID > -1 && xkd.PID > 0 && !string.IsNullOrEmpty(xkd.DeviceName))
                {
                    int index = contextMenuStripSysTray.Items.IndexOf(toolStripSeparator1);
                    ToolStripMenuItem item = new ToolStripMenuItem();
                    // The name encodes the fields that SelectDevice_taskbar splits and parses, so
                    // their order must match there. It also serves as the key for
                    // CheckSysTrayForItem and lastdevices.
                    item.Name = "XKDevice|" + xkd.DeviceName + '|' + xkd.PID + '|' + xkd.UID + '|' + xkd.DevID + '|' + xkd.DeviceMode + '|' + xkd.DeviceModeDisplay;
                    item.Tag = xkd.DevID;
                    item.Click += SelectDevice_taskbar;

                    /// Lookup device image
                    string imgpath = MW.LookupDeviceImage(xkd.DeviceFolderPath);
                    // Image.FromFile keeps the file open for as long as the image exists.
                    item.Image = Image.FromFile(MW.ValidateImagePath(xkd.DeviceFolderPath, imgpath));

                    /// If device has UID; set text like this = device name | id 
                    if (xkd.UID > -1)
                    {
                        item.Text = xkd.DeviceName + xkd.DeviceModeDisplay + " | ID: " + xkd.UID;
                    }
                    /// Device has no UID
                    else if (xkd.UID == -1)
                    {
                        item.Text = xkd.DeviceName + " | " + xkd.DeviceModeDisplay;
                    }
                    if (!CheckSysTrayForItem(item.Name))
                    {
                        /// Add device to taskbar
                        contextMenuStripSysTray.Items.Insert(index + 1, item);
                    }
                    else
                    {
                        item.Image.Dispose();
                        item.Dispose();
                    }
                    // pattifirstdevice is updated even when the item already existed and was not
                    // inserted.
                    pattifirstdevice = index + 1;

                    // If a list saved before conversion exists and this name is not in it, the
                    // unit reappeared under a new identity, so it is marked converted and the
                    // saved list is discarded.
                    if (lastdevices.Count > 0 && !lastdevices.Contains(item.Name))
                    {
                        xkd.DeviceWasConverted = true;
                        lastdevices.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Set LED backlight rows
        /// </summary>
        /// <param name="xkd"></param>
        /// <param name="color"></param>
        /// <param name="AllON"></param>
        private void SetBacklightRow(XKDevice xkd, byte color, byte AllON)
        {
            SortedList<byte, byte> report = new SortedList<byte, byte>();
            byte[] outBuffer = new byte[PIEdevices[xkd.DevID].WriteLength];

            /// Lookup output report
            report = LookupOutputReport(xkd, color, AllON, OutputReport.LEDBACKLIGHTROWS);

            /// Travel list
            foreach (KeyValuePair<byte, byte> kvp in report)
            {
                outBuffer[kvp.Key] = kvp.Value;
            }

            /// Send report
            PIEdevices[xkd.DevID].WriteData(outBuffer);
        }
        #endregion

        ///============================================================///
        /// MACROWORKS 3 - XKE-152 API                                 ///
        ///============================================================///
        #region XKE-152 API
        /// <summary>
        /// Send output report to device to toggle LED
        /// </summary>
        /// <param name="name"></param>
        /// <param name="status"></param>
        private void SetLED(XKDevice xkd, int CID, byte state)
        {
            // When device is opem, make sure this feature is enabled
            if (xkd.DevID >= 0)
            {
                // List of commands for this output report
                List<int> list = new List<int>();

                /// OpenMode
                byte[] outBuffer;
                // Every LED currently on is sent in each report, because the report carries the
                // full on-set rather than a single change; flashing LEDs are forced off first.
                outBuffer= new byte[PIEdevices[xkd.DevID].WriteLength];

                /// Look in default LCL list  for LEDFLASH states and add them to list
                foreach (XKLed led in xkd.XKControl.XKled)
                {
                    /// When LED is set to flash, disable it
                    if (led.LS == LedState.LEDFLASH)
                    {
                        led.LS = LedState.LEDOFF;
                    }

                    /// When LED is set to On, add it to the list for sending controls to device
                    if (led.LS == LedState.LEDON)
                    {
                        list.Add(led.CID);
                    }
                }

                /// Update state of requested LED
                foreach (XKLed led in xkd.XKControl.XKled)
                {
                    if (led.CID == CID)
                    {
                        if (state == 1)
                        {
                            led.LS = LedState.LEDON;
                            // The requested LED may be added twice if it was already on; an
                            // unmatched CID changes nothing.
                            list.Add(led.CID);
                        }
                        else if (state == 0)
                        {
                            led.LS = LedState.LEDOFF;
                            // List.Remove deletes only the first occurrence of the CID.
                            list.Remove(led.CID);
                        }
                        break;
                    }
                }

                /// Lookup output report
                SortedList<byte, byte> report = LookupOutputReport(xkd, list, MWLib.OutputReport.OPENLED);

                /// Travel list
                foreach (KeyValuePair<byte, byte> kvp in report)
                {
                    outBuffer[kvp.Key] = kvp.Value;
                }

                /// Send report
                PIEdevices[xkd.DevID].WriteData(outBuffer);
            }
        }


        /// <summary>
        /// Pre programmmable sets switch on for led on off for led
        /// </summary>
        /// <param name="name"></param>
        /// <param name="status"></param>
        public static void LorvarioSetLED(XKDevice xkd, int CID, byte state)
        {
            // When device is opem, make sure this feature is enabled
            if (xkd.DevID >= 0)
            {
                // List of commands for this output report
                List<int> list = new List<int>();

                /// OpenMode
                byte[] outBuffer;
                // This is a static twin of SetLED; the same rules apply to the shared PIEdevices
                // list.
                outBuffer = new byte[PIEdevices[xkd.DevID].WriteLength];

                /// Look in default LCL list  for LEDFLASH states and add them to list
                foreach (XKLed led in xkd.XKControl.XKled)
                {
                    /// When LED is set to flash, disable it
                    if (led.LS == LedState.LEDFLASH)
                    {
                        led.LS = LedState.LEDOFF;
                    }

                    /// When LED is set to On, add it to the list for sending controls to device
                    if (led.LS == LedState.LEDON)
                    {
                        list.Add(led.CID);
                    }
                }
                /// Update state of requested LED
                foreach (XKLed led in xkd.XKControl.XKled)
                {
                    if (led.CID == CID)
                    {
                        if (state == 1)
                        {
                            led.LS = LedState.LEDON;
                            list.Add(led.CID);
                        }
                        else if (state == 0)
                        {
                            led.LS = LedState.LEDOFF;
                            list.Remove(led.CID);
                        }
                        break;
                    }
                }

                /// Lookup output report
                SortedList<byte, byte> report = LookupOutputReport(xkd, list, MWLib.OutputReport.OPENLED);

                /// Travel list
                foreach (KeyValuePair<byte, byte> kvp in report)
                {
                    outBuffer[kvp.Key] = kvp.Value;
                }

                /// Send report
                PIEdevices[xkd.DevID].WriteData(outBuffer);
            }
        }
        /// <summary>
        /// Pre Programmable takes out the cleanup icon
        /// </summary>
        public static void LorvarioCleanupIcon()
        {
            // Disposing the tray icon removes it from the notification area.
            _formMain.sysTrayIcon.Dispose();
        }
        /// <summary>
        /// Send output report to device using full device object
        /// </summary>
        /// <param name="device"></param>
        /// <param name="devID"></param>
        /// <param name="CID"></param>
        /// <param name="state"></param>
        private void SetLED(Device device, int devID, int CID, bool state)
        {
            // When device is open, make sure this feature is enabled
            if (devID >= 0 && PIEdevices.Count() > 0 && devID < PIEdevices.Count())
            {
                byte[] outBuffer;
                outBuffer = new byte[PIEdevices[devID].WriteLength];

                /// Lookup output report
                SortedList<byte, byte> report = LookupOutputReport(device, CID, state, MWLib.OutputReport.OPENLED);

                /// Travel list
                foreach (KeyValuePair<byte, byte> kvp in report)
                {
                    if (kvp.Key < outBuffer.Count())
                    {
                        outBuffer[kvp.Key] = kvp.Value;
                    }
                }

                /// Send report
                PIEdevices[devID].WriteData(outBuffer);
            }
        }


        #endregion
    }
}

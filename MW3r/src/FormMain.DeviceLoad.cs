/*
 * Writes a new unit ID to a connected device, builds an XKDevice model from a parsed device
 * configuration, and compiles the device's script. For Macroworks devices, WriteDevUID first waits
 * in ProgSwitchON until the device reports its program switch on. While waiting, a thread-pool
 * timer runs FlashLEDTimerEvent2 to blink an LED; the two methods share ledFlashActive and
 * FlashLedTimer to start and stop that blinking. LoadDeviceElements fills the model in a fixed
 * order, properties before controls, and every collected image path goes through AddDeviceImages.
 * The BuildDeviceScript overloads compile script source, then attach the compiled IScript to the
 * device or report the compile errors.
 */
#region Main Reference list
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using PIEHid32Net;
using System.CodeDom.Compiler;
using ControlLib;
using System.Xml.Serialization;
using System.Xml.Linq;
using Interfaces;
#endregion

namespace MW3r
{
    public partial class FormMain : Form, PIEDataHandler, PIEErrorHandler, MW3
    {
        #region Methods - Private

        #region Device Access
        #region Write UID
        //id device ID to write to using static number per device
        //uid uid to write to device
        //return -1 if no write is made
        //return bytes written if write was made
        private int WriteDevUID(MWLib.Device device, int devID, int newUID)
        {
            // The buffer is sized to the device's write length, so any byte the output report does
            // not set is sent as zero. Each key of OutputReport is a byte index into this buffer;
            // an index at or beyond WriteLength would throw. The new UID is cast to byte, so only
            // its low eight bits reach the report, for example 300 becomes 44 under the default
            // unchecked context.
            byte[] b = new byte[PIEdevices[devID].WriteLength];
            SortedList<byte, byte> OutputReport = LookupOutputReport(device, (byte)newUID, MWLib.OutputReport.SetUnitID);
            // ProgSwitchON only returns once the switch reads on, so a Macroworks device always
            // reaches the write. It just waits for the user first.
            if (device.Type == MWLib.DeviceTypes.Macroworks)
            {
                if (ProgSwitchON(device, devID))
                {
                    #region Write UnitID
                    foreach (KeyValuePair<byte, byte> item in OutputReport)
                    {
                        b[item.Key] = item.Value;
                    }
                    // Returns whatever WriteData reports for this buffer.
                    return PIEdevices[devID].WriteData(b);
                    #endregion
                }
            }
            else if (device.Type == MWLib.DeviceTypes.Macroworks2 || device.Type == MWLib.DeviceTypes.Unrecognized)
            {
                #region Write UnitID
                // Macroworks2 and Unrecognized devices are written straight away, with no
                // program-switch check.
                foreach (KeyValuePair<byte, byte> item in OutputReport)
                {
                    b[item.Key] = item.Value;
                }
                return PIEdevices[devID].WriteData(b);
                #endregion
            }
            // Reached only for device types other than Macroworks, Macroworks2 and Unrecognized.
            return -1;
        }
        //Check to see if the program switch is on before allowing UID writes
        //Pagn 19 USBInterface, the programming switch must be on to reflash memory
        private bool ProgSwitchON(MWLib.Device device, int DevID)
        {
            // Holds the most recent input report read. The program-switch bit is tested against
            // it.
            byte[] buffer = new byte[PIEdevices[DevID].ReadLength];
            bool IsProgSwitchON = false;
            // The outer loop has no exit other than the switch reading on. The prompt offers only
            // OK, so the user is asked again on every pass until the switch is moved.
            while(IsProgSwitchON == false)
            {
                //clear messages from the inputreport
                int readErrors = 0;
                //read the buffer while emptying it's contents
                int readResult = 1;
                // Keeps calling ReadLast while it returns nonzero, so stale reports are drained
                // before the switch is tested. The counter caps the drain at 701 calls, after
                // which the buffer keeps whatever the last call left in it.
                while (readResult != 0)
                {
                    readResult = PIEdevices[DevID].ReadLast(ref buffer);
                    readErrors++;
                    if (readErrors > 700)
                    {
                        break;
                    }
                }


                // The mask is 2 raised to the button's bit. For example, Bit 3 gives 8, and a
                // report byte of 0x0C ANDed with 8 is nonzero, so the switch reads on.
                // Convert.ToByte throws on 256, so the configured bit must be 0 to 7.
                foreach (MWLib.Button b in device.input.generalData.buttons)
                {
                    if (b.Name == "ProgSwitch" && ((buffer[b.Byte] & Convert.ToByte(Math.Pow(2, b.Bit))) != 0))
                    {
                        IsProgSwitchON = true;
                        break;
                    }
                }
                if (IsProgSwitchON == false)
                {
                    // ledFlashActive keeps the flashing timer from being created again on later passes
                    // while the prompt keeps repeating.
                    if (ledFlashActive == false)
                    {
                        ledFlashActive = true;
                        // The flasher starts with state false, so the first tick turns the LED on.
                        // The timer first fires after 500 ms and then every 300 ms, on a
                        // thread-pool thread, while this thread waits in the message box.
                        MWLib.Flasher2 flasherState = new MWLib.Flasher2(device, 3001, DevID, false);
                        FlashLedTimer = new System.Threading.Timer(new
                                TimerCallback(FlashLEDTimerEvent2),
                                flasherState, 500, 300);
                    }
                    string error = "Please move program switch up, red dot showing, on the device with flashing LED (if avaliable)" +
                        Environment.NewLine + device.Name;
                    // The message box blocks until OK is pressed. The loop then drains and
                    // re-reads the input report.
                    ControlLib.MyMessageBox.ShowBox(error, "Program Switch Error", "", "", "", "&OK");
                }
            }
            // Stops the flashing once the switch is on. Clearing ledFlashActive afterwards also makes
            // any callback still pending dispose the timer instead of toggling the LED.
            if (FlashLedTimer != null)
            {
                FlashLedTimer.Dispose();
            }
            ledFlashActive = false;
            // Always true here, because the loop above only ends when the switch is found on.
            return IsProgSwitchON;
        }
        //timer event that flashes an on board LED
        private void FlashLEDTimerEvent2(Object obj)
        {
            // ledFlashActive doubles as a stop flag: once ProgSwitchON clears it, the next tick disposes
            // the timer rather than setting the LED.
            if (ledFlashActive == true)
            {
                // The state object is the Flasher2 handed to the timer when it was created. Its
                // state field carries the LED's last on or off value from one tick to the next.
                MWLib.Flasher2 oState = (MWLib.Flasher2)obj;
                MWLib.Device device = oState.device;

                // Only LED control bytes whose Cid equals the flasher's CID are toggled. If none
                // match, the tick changes nothing.
                foreach (MWLib.ControlByte controlByte in device.output.SetLed.ControlBytes)
                {
                    if (controlByte.Cid == oState.CID)
                    {
                        // Alternates the LED: a stored state of true turns it off, and false turns
                        // it on. The stored state is flipped to match.
                        if (oState.state == true)
                        {
                            SetLED(device, oState.devID, oState.CID, false);
                            oState.state = false;
                        }
                        else
                        {
                            SetLED(device, oState.devID, oState.CID, true);
                            oState.state = true;
                        }
                    }
                }
            }
            else
            {
                // Reached on ticks that arrive after ProgSwitchON has cleared the flag. The timer
                // is disposed here instead of touching the LED.
                if (FlashLedTimer != null)
                {
                    FlashLedTimer.Dispose();
                }
            }

        }
        #endregion
        #endregion


        #region Load Xkontrol
        #region Add Device Images
        //Add custom device images to the image list
        private void AddDeviceImages(ref MWLib.XKDevice xkd, string filePath)
        {
            //check if images already exists
            //we need to do this because custom images can have the same paths as default images
            if (!xkd.Images.Contains(filePath))
            {
                // The list keeps each path once, in the order it was first added.
                xkd.Images.Add(filePath);
            }
        }
        #endregion
        #region Build Device Data
        //all device items: the non-GUI ones first, then the GUI ones
        private void LoadDeviceElements(ref MWLib.XKDevice xkd, MWLib.Device device)
        {
            // LoadDeviceProperties must run first, because it sets xkd.Type. LoadDeviceControls
            // reads Type to choose which backlight report to load.
            LoadDeviceProperties(ref xkd, device);
            LoadDeviceControls(ref xkd, device);
        }
        //items that do not have to be GUI created
        private void LoadDeviceProperties(ref MWLib.XKDevice xkd, MWLib.Device device)
        {
            //XKDevice properties
            SortedList<string, SortedList<byte, string>> DevInputReports = new SortedList<string, SortedList<byte, string>>();
            // The three locals are filled by the config helpers below through ref, then stored on
            // the device model.
            SortedList<string, MWLib.OutputBytes> DevOutputReports = new SortedList<string, MWLib.OutputBytes>();

            List<MWLib.DescriptorInfo> DescriptorInfo = new List<MWLib.DescriptorInfo>();
            //generate endpoints for report corrdinator
            xkd.unitIDByte = device.input.generalData.unitID.Byte;
            //output
            xkd.OutputType.ReportIDByte = device.output.IDByte;
            xkd.OutputType.ReportValue = device.output.Value;
            xkd.Type = device.Type;
            xkd.Rotatable = device.Rotatable;
            xkd.DeviceWasConverted = false;
            xkd.MultiKey = device.MultiKey;
            xkd.DeviceName = device.Name;
            xkd.MemoryCapacity = device.MemoryCapacity;
            xkd.StaticUID = device.StaticUID;

            //add endpoints and modes to list
            foreach (MWLib.Mode m in device.modes)
            {
                // Every mode from the config is listed on the model, whatever PID it belongs to.
                xkd.Modes.Add(m);
            }
            // Picks the first mode whose PID equals xkd.PID, so PID must already be set on the
            // model. With no match, the mode, display name and endpoints stay unchanged.
            foreach (MWLib.Mode m in device.modes)
            {
                //check device PID to get correct mode
                if (m.PID == xkd.PID)
                {
                    // Enum.Parse throws ArgumentException if the mode name from the config is not
                    // a DeviceMode member name.
                    xkd.DeviceMode = (MWLib.DeviceMode)Enum.Parse(typeof(MWLib.DeviceMode), m.Name);
                    xkd.DeviceModeDisplay = m.Display;
                    foreach (MWLib.Endpoint e in m.Endpoints)
                    {
                        // Each endpoint is stored twice: as a parsed EndPoint enum value in
                        // Endpoints, and as the config object in MyEndpoints. The ID string must
                        // name an EndPoint member, or Parse throws.
                        MWLib.EndPoint ep = (MWLib.EndPoint)Enum.Parse(typeof(MWLib.EndPoint), e.ID);
                        xkd.Endpoints.Add(ep);
                        xkd.MyEndpoints.Add(e);
                    }
                    break;
                }
            }

            //get device report bytes to update the report corrdinator
            foreach (MWLib.TimeStampByte ts in device.input.generalData.TimeStamp)
            {
                // Each time-stamp byte is inserted at the position given by its Order, so
                // BytesInOrder follows the configured order, not the file order.
                xkd.TimeStampData.BytesInOrder.Insert(ts.Order, ts.Byte);
            }

            // Output reports, input reports and descriptor data are each built by an MWLib.MW
            // helper from the same device config.
            MWLib.MW.GetOutputReportsFromConfig(device, ref DevOutputReports);
            xkd.OutputType.OutputReport = DevOutputReports;

            MWLib.MW.GetInputReportsFromConfig(device, ref DevInputReports);
            xkd.InputType.InputReport = DevInputReports;

            MWLib.MW.GetDescriptorDataFromConfig(device, ref DescriptorInfo);
            xkd.DescriptorData = DescriptorInfo;
        }
        //items that do have to be GUI created and has to be done after form designer is called
        private void LoadDeviceControls(ref MWLib.XKDevice xkd, MWLib.Device device)
        {
            //xkontrol specific elements
            //this is because custom images (Groups] can be created for the same device type if the user
            //wants to save and change the image for that device
            xkd.Images = new List<String>();
            // Images is replaced with a new list here, so paths from any earlier load of this
            // model are dropped. Only the first image named "device" in the "" or "other" group
            // becomes the device image, because of the break.
            foreach (MWLib.XKImage img in device.images)
            {
                //if image group is device or other image then set the device image
                if (img.groupID == "" || img.groupID == "other")
                {
                    if (img.name == "device")
                    {
                        //returns null if dev is not created yet, aka device load from first time
                        string path = MWLib.MW.ValidateImagePath2(img.path, xkd.DeviceFolderPath);
                        xkd.DeviceImgPath = path;
                        AddDeviceImages(ref xkd, path);
                        break;
                    }
                }
            }
            // Each configured button becomes an XKButton that starts in the xUP state with no text
            // shortcut and no software or hardware macros.
            foreach (MWLib.Button b in device.input.generalData.buttons)
            {
                MWLib.XKButton xkb = new MWLib.XKButton();
                xkb.BS = MWLib.ButtonState.xUP;
                xkb.CID = b.cid;
                xkb.Byte = b.Byte;
                xkb.GUI = b.GUIinterface;
                xkb.Bit = b.Bit;
                xkb.Name = b.Name;
                xkb.Virtual = b.Virtual;
                xkb.Text = b.Text;
                xkb.MultiKey = "";
                xkb.Coordinates = new List<ushort>() { b.x1, b.y1, b.x2, b.y2 };
                xkb.MacroSW = null;
                xkb.MacroHW_dev = null;
                xkb.MacroHW_scr = null;
                xkb.HWModeProgrammable = b.HardwareModeAvaliable;
                //this calculates a HID defined scancode to scan for in HID mode input reports
                List<byte> buttonBytes = new List<byte>();
                // The list gathers the report bytes of every non-virtual button that is
                // hardware-mode capable. It is rebuilt for each button but gives the same result
                // every time. Min throws InvalidOperationException if no button qualifies.
                foreach (MWLib.Button butt in device.input.generalData.buttons)
                {
                    if (!butt.Virtual && butt.HardwareModeAvaliable)
                    {
                        buttonBytes.Add(butt.Byte);
                    }
                }
                byte minByte = buttonBytes.Min();
                // The scan code counts bit positions from the lowest qualifying button byte. For
                // example, with minByte 3, a button at Byte 5, Bit 2 gets (5 - 3) * 8 + 2 = 18. A
                // button whose byte lies below minByte gets a negative code.
                xkb.ScanCode = Convert.ToInt16(((b.Byte - minByte) * 8) + b.Bit);
                // Collects every image whose group equals the button's Image value, keyed by image
                // name. Two images with the same name in that group make Add throw
                // ArgumentException.
                SortedDictionary<string, string> imagePaths = new SortedDictionary<string, string>();
                foreach (MWLib.XKImage img in device.images)
                {
                    if (img.groupID == b.Image)
                    {
                        string path = MWLib.MW.ValidateImagePath2(img.path, xkd.DeviceFolderPath);
                        //add to button
                        imagePaths.Add(img.name, path);
                        AddDeviceImages(ref xkd, path);
                    }
                }
                xkb.ImagePaths = imagePaths;
                xkd.XKControl.XKbutton.Add(xkb);
            }


            // Each analog gets its images in one of two ways. Images whose group equals a.Image
            // are taken, or, when a.Image has the form group/name, the one image with that group
            // and name is taken. Only the first slash splits it, so "knob/left" selects group
            // "knob" and name "left", and "a/b/c" selects group "a" and name "b/c".
            foreach (MWLib.Analog a in device.input.generalData.analogs)
            {
                MWLib.XKAnalog xka = new MWLib.XKAnalog();
                xka.CID = a.CID;
                xka.Byte = a.Byte;
                xka.GUI = a.GUIinterface;
                xka.Cal = a.Cal;
                xka.Val = a.Val;
                xka.Name = a.Name;
                xka.Coordinates = new List<ushort>() { a.x1, a.y1, a.x2, a.y2 };
                xka.Macro = null;

                SortedDictionary<string, string> imagePaths = new SortedDictionary<string, string>();
                foreach (MWLib.XKImage img in device.images)
                {
                    if (img.groupID == a.Image)
                    {
                        string path = MWLib.MW.ValidateImagePath2(img.path, xkd.DeviceFolderPath);
                        //add to analog
                        imagePaths.Add(img.name, path);
                        AddDeviceImages(ref xkd, path);
                    }
                    else
                    {
                        // The group/name lookup runs only for images whose group did not already
                        // match the whole Image value.
                        if (a.Image.Contains('/'))
                        {
                            string idpart1 = a.Image.Substring(0, a.Image.IndexOf('/'));
                            string idpart2 = a.Image.Substring(a.Image.IndexOf('/') + 1);
                            if (img.groupID == idpart1 && img.name == idpart2)
                            {
                                string path = MWLib.MW.ValidateImagePath2(img.path, xkd.DeviceFolderPath);
                                //add to analog
                                imagePaths.Add(img.name, path);
                                AddDeviceImages(ref xkd, path);
                            }
                        }
                    }
                }
                xka.ImagePaths = imagePaths;
                xkd.XKControl.XKanalog.Add(xka);
            }


            // Scrollers use the same two-way image matching as analogs: a whole-group match, or a
            // single image picked by group/name.
            foreach (MWLib.Scroller sc in device.input.generalData.scrollers)
            {
                MWLib.XKScroller xks = new MWLib.XKScroller();
                xks.CID = sc.CID;
                xks.Byte = sc.Byte;
                xks.GUI = sc.GUIinterface;
                xks.Val = sc.Val;
                xks.Name = sc.Name;
                xks.Coordinates = new List<ushort>() { sc.x1, sc.y1, sc.x2, sc.y2 };
                xks.Macro = null;

                SortedDictionary<string, string> imagePaths = new SortedDictionary<string, string>();
                foreach (MWLib.XKImage img in device.images)
                {
                    if (img.groupID == sc.Image)
                    {
                        string path = MWLib.MW.ValidateImagePath2(img.path, xkd.DeviceFolderPath);
                        //add to analog
                        imagePaths.Add(img.name, path);
                        AddDeviceImages(ref xkd, path);
                    }
                    else
                    {
                        if (sc.Image.Contains('/'))
                        {
                            string idpart1 = sc.Image.Substring(0, sc.Image.IndexOf('/'));
                            string idpart2 = sc.Image.Substring(sc.Image.IndexOf('/') + 1);
                            if (img.groupID == idpart1 && img.name == idpart2)
                            {
                                string path = MWLib.MW.ValidateImagePath2(img.path, xkd.DeviceFolderPath);
                                //add to analog
                                imagePaths.Add(img.name, path);
                                AddDeviceImages(ref xkd, path);
                            }
                        }
                    }
                }
                xks.ImagePaths = imagePaths;
                xkd.XKControl.XKscroller.Add(xks);
            }


            // String data bytes carry only an ID, byte, name and value. No images or coordinates
            // are collected for them.
            foreach (MWLib.StringDataByte str in device.input.generalData.stringDataBytes)
            {
                MWLib.XKString xks = new MWLib.XKString();
                xks.CID = str.CID;
                xks.Byte = str.Byte;
                xks.Name = str.Name;
                xks.Value = str.Value;
                xkd.XKControl.XKString.Add(xks);
            }

            // LEDs start Off in the model and use the same two-way image matching as analogs.
            foreach (MWLib.ControlByte c in device.output.SetLed.ControlBytes)
            {
                MWLib.XKLed xkl = new MWLib.XKLed();
                xkl.CID = c.Cid;
                xkl.LS = MWLib.LedState.Off;
                xkl.Bit = c.Bit;
                xkl.Byte = c.Byte;
                xkl.Layer = c.Layer;
                xkl.Name = c.Name;
                xkl.Coordinates = new List<ushort>() { c.x1, c.y1, c.x2, c.y2 };

                SortedDictionary<string, string> imagePaths = new SortedDictionary<string, string>();
                foreach (MWLib.XKImage img in device.images)
                {
                    if (img.groupID == c.Image)
                    {
                        string path = MWLib.MW.ValidateImagePath2(img.path, xkd.DeviceFolderPath);
                        //add to analog
                        imagePaths.Add(img.name, path);
                        AddDeviceImages(ref xkd, path);
                    }
                    else
                    {
                        if (c.Image.Contains('/'))
                        {
                            string idpart1 = c.Image.Substring(0, c.Image.IndexOf('/'));
                            string idpart2 = c.Image.Substring(c.Image.IndexOf('/') + 1);
                            if (img.groupID == idpart1 && img.name == idpart2)
                            {
                                string path = MWLib.MW.ValidateImagePath2(img.path, xkd.DeviceFolderPath);
                                //add to analog
                                imagePaths.Add(img.name, path);
                                AddDeviceImages(ref xkd, path);
                            }
                        }
                    }
                }
                xkl.ImagePaths = imagePaths;
                xkd.XKControl.XKled.Add(xkl);
            }

            // Digital outputs come from the SetDigOutput report, with the same fields, Off start
            // state and image matching as LEDs.
            foreach (MWLib.ControlByte c in device.output.SetDigOutput.ControlBytes)
            {
                MWLib.XKDigiOut xkdo = new MWLib.XKDigiOut();
                xkdo.CID = c.Cid;
                xkdo.LS = MWLib.LedState.Off;
                xkdo.Bit = c.Bit;
                xkdo.Byte = c.Byte;
                xkdo.Layer = c.Layer;
                xkdo.Name = c.Name;
                xkdo.Coordinates = new List<ushort>() { c.x1, c.y1, c.x2, c.y2 };

                SortedDictionary<string, string> imagePaths = new SortedDictionary<string, string>();
                foreach (MWLib.XKImage img in device.images)
                {
                    if (img.groupID == c.Image)
                    {
                        string path = MWLib.MW.ValidateImagePath2(img.path, xkd.DeviceFolderPath);
                        //add to analog
                        imagePaths.Add(img.name, path);
                        AddDeviceImages(ref xkd, path);
                    }
                    else
                    {
                        if (c.Image.Contains('/'))
                        {
                            string idpart1 = c.Image.Substring(0, c.Image.IndexOf('/'));
                            string idpart2 = c.Image.Substring(c.Image.IndexOf('/') + 1);
                            if (img.groupID == idpart1 && img.name == idpart2)
                            {
                                string path = MWLib.MW.ValidateImagePath2(img.path, xkd.DeviceFolderPath);
                                //add to analog
                                imagePaths.Add(img.name, path);
                                AddDeviceImages(ref xkd, path);
                            }
                        }
                    }
                }
                xkdo.ImagePaths = imagePaths;
                xkd.XKControl.XKdigiout.Add(xkdo);
            }

            // Any control whose name contains "Button" is checked first and becomes a joystick
            // button. The axis names reset their matching axis to 0 and "Hat" sets Hat to 8. Any
            // other name is ignored.
            foreach (MWLib.ControlByte c in device.output.SendJoy.ControlBytes)
            {
                if (c.Name.Contains("Button"))
                {
                    MWLib.XKJoystickButton jb = new MWLib.XKJoystickButton();
                    jb.Bit = c.Bit;
                    jb.Byte = c.Byte;
                    jb.Name = c.Name;
                    xkd.XKControl.XKJoystick.Buttons.Add(jb);
                }
                else if (c.Name == "X")
                {
                    xkd.XKControl.XKJoystick.X = 0;
                }
                else if (c.Name == "Y")
                {
                    xkd.XKControl.XKJoystick.Y = 0;
                }
                else if (c.Name == "Z Rotation")
                {
                    xkd.XKControl.XKJoystick.Zr = 0;
                }
                else if (c.Name == "Z")
                {
                    xkd.XKControl.XKJoystick.Z = 0;
                }
                else if (c.Name == "Slider")
                {
                    xkd.XKControl.XKJoystick.Slider = 0;
                }
                else if (c.Name == "Hat")
                {
                    xkd.XKControl.XKJoystick.Hat = 8;
                }
            }

            // Each BeepKeyPress control becomes a beeper with its coordinates and its images,
            // matched the same way as analogs.
            foreach (MWLib.ControlByte c in device.output.BeepKeyPress.ControlBytes)
            {
                MWLib.XKBeeper xkbeep = new MWLib.XKBeeper();
                xkbeep.CID = c.Cid;
                xkbeep.Bit = c.Bit;
                xkbeep.Byte = c.Byte;
                xkbeep.Name = c.Name;
                xkbeep.Coordinates = new List<ushort>() { c.x1, c.y1, c.x2, c.y2 };
                SortedDictionary<string, string> imagePaths = new SortedDictionary<string, string>();
                foreach (MWLib.XKImage img in device.images)
                {
                    if (img.groupID == c.Image)
                    {
                        string path = MWLib.MW.ValidateImagePath2(img.path, xkd.DeviceFolderPath);
                        //add to analog
                        imagePaths.Add(img.name, path);
                        AddDeviceImages(ref xkd, path);
                    }
                    else
                    {
                        if (c.Image.Contains('/'))
                        {
                            string idpart1 = c.Image.Substring(0, c.Image.IndexOf('/'));
                            string idpart2 = c.Image.Substring(c.Image.IndexOf('/') + 1);
                            if (img.groupID == idpart1 && img.name == idpart2)
                            {
                                string path = MWLib.MW.ValidateImagePath2(img.path, xkd.DeviceFolderPath);
                                //add to analog
                                imagePaths.Add(img.name, path);
                                AddDeviceImages(ref xkd, path);
                            }
                        }
                    }
                }
                xkbeep.ImagePaths = imagePaths;
                xkd.XKControl.XKBeeper.Add(xkbeep);
            }

            // The backlight source depends on the Type set in LoadDeviceProperties. Macroworks and
            // Unrecognized read SetBacklight, Macroworks2 reads SetBacklightP3, and any other type
            // gets no backlights.
            if (xkd.Type == MWLib.DeviceTypes.Macroworks || xkd.Type == MWLib.DeviceTypes.Unrecognized)
            {
                foreach (MWLib.ControlByte c in device.output.SetBacklight.ControlBytes)
                {
                    MWLib.XKBacklight xkback = new MWLib.XKBacklight();
                    xkback.CID = c.Cid;
                    xkback.LS = MWLib.LedState.Off;
                    xkback.Bit = c.Bit;
                    xkback.Byte = c.Byte;
                    xkback.Name = c.Name;
                    xkback.Val = c.Value;
                    xkd.XKControl.XKbacklight.Add(xkback);
                }
            }
            else if (xkd.Type == MWLib.DeviceTypes.Macroworks2)
            {
                foreach (MWLib.ControlByte c in device.output.SetBacklightP3.ControlBytes)
                {
                    MWLib.XKBacklight xkback = new MWLib.XKBacklight();
                    xkback.CID = c.Cid;
                    xkback.LS = MWLib.LedState.Off;
                    xkback.Bit = c.Bit;
                    xkback.Byte = c.Byte;
                    xkback.Name = c.Name;
                    xkback.Val = c.Value;
                    xkd.XKControl.XKbacklight.Add(xkback);
                }
            }

            // LCD controls record only their ID, byte, name, coordinates and matched images.
            foreach (MWLib.ControlByte c in device.output.WriteLCD.ControlBytes)
            {
                MWLib.XKLCD xkcd = new MWLib.XKLCD();
                xkcd.CID = c.Cid;
                xkcd.Byte = c.Byte;
                xkcd.Name = c.Name;
                xkcd.Coordinates = new List<ushort>() { c.x1, c.y1, c.x2, c.y2 };
                SortedDictionary<string, string> imagePaths = new SortedDictionary<string, string>();
                foreach (MWLib.XKImage img in device.images)
                {
                    if (img.groupID == c.Image)
                    {
                        string path = MWLib.MW.ValidateImagePath2(img.path, xkd.DeviceFolderPath);
                        //add to analog
                        imagePaths.Add(img.name, path);
                        AddDeviceImages(ref xkd, path);
                    }
                    else
                    {
                        if (c.Image.Contains('/'))
                        {
                            string idpart1 = c.Image.Substring(0, c.Image.IndexOf('/'));
                            string idpart2 = c.Image.Substring(c.Image.IndexOf('/') + 1);
                            if (img.groupID == idpart1 && img.name == idpart2)
                            {
                                string path = MWLib.MW.ValidateImagePath2(img.path, xkd.DeviceFolderPath);
                                //add to analog
                                imagePaths.Add(img.name, path);
                                AddDeviceImages(ref xkd, path);
                            }
                        }
                    }
                }
                xkcd.ImagePaths = imagePaths;
                xkd.XKControl.XKLCD.Add(xkcd);
            }
        }
        #region Build Device Script
        //Both of the following function validate generated device script source
        //One function is for project files (Scripts that do not exist anymore in some form)
        //Those scripts need a sring[] object to return the error and line numbers
        //The other functions deal with regenerated script files.  Those that are
        //generated from the current configuration
        //Build device C# script code
        public static void BuildDeviceScript(ref MWLib.XKDevice xkd, Boolean scriptLoad)
        {
            // The script is compiled repeatedly. After each compile with BC30149 errors, every
            // such error is passed to UpdateScriptForError and the script is compiled again. The
            // loop ends on a clean compile, or as soon as a compile has errors none of which is
            // BC30149. In that case results keeps that last failed compile.
            bool success = false;
            CompilerResults results;
            bool multipleErrors = false;
            while(true)
            {
                //validate the device script
                //One reason for this is that too many similar macro actions on a single event will cause the Macroworks code view compiler to produce erroneous code
                //That erreneous code is like duplicate ActionLacks.  In this case part of the error is also the {*}
                results = CompileScript(xkd.ScriptSource);
                // CompilerResults.Errors also holds warnings, so any warning is treated here as a
                // failed compile.
                if (results.Errors.Count == 0)
                {
                    success = true;
                    break;
                }
                else
                {
                    multipleErrors = false;
                    foreach (CompilerError ce in results.Errors)
                    {
                        // Only the first BC30149 is needed to decide whether another
                        // repair-and-recompile pass is made.
                        if (ce.ErrorNumber == "BC30149")
                        {
                            multipleErrors = true;
                            break;
                        }
                    }
                    if (multipleErrors == false)
                    {
                        break;
                    }
                    foreach (CompilerError ce in results.Errors)
                    {
                        if (ce.ErrorNumber == "BC30149")
                        {
                            MWLib.MW.UpdateScriptForError(ref xkd, ce);
                        }
                    }
                }
            }
            // On success, the IScript found in the compiled assembly is stored on the device and
            // given _formMain through Initialize. Its ScriptLoad runs only when the caller passes
            // scriptLoad as true.
            if (success)
            {
                SetNotifyIcon(MWIcons.DeviceLoaded);
                //interface created, so save  that interface insde the device class
                //the rest of the object can be destroyed from this function because the interface is retained by
                //the device class (xkd)
                IScript iScr = (IScript)Scripting.FindInterface(results.CompiledAssembly, "IScript");
                xkd.ScriptInterface = iScr;
                xkd.ScriptInterface.Initialize(_formMain);
                if (scriptLoad)
                {
                    xkd.ScriptInterface.ScriptLoad();
                }
            }

            else
            {
                // On failure, each compiler error's line and text is listed in a modal message box
                // naming the device and script path. Then TerminateApp is called.
                SetNotifyIcon(MWIcons.ScriptError);
                StringBuilder errorLinesList = new StringBuilder();
                foreach (CompilerError ce in results.Errors)
                {
                    errorLinesList.AppendLine("Error - Line " + ce.Line + ": " + ce.ErrorText);
                }
                string error = "Compile failed. Please fix the error(s) and restart MacroWorks 3.1" + Environment.NewLine +
                    "Device: " + xkd.DeviceName + Environment.NewLine + "Script path: " + xkd.ScriptPath + Environment.NewLine + System.Environment.NewLine +
                    errorLinesList.ToString();
                MessageBox.Show(_formMain, error, "Script compile error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                TerminateApp();
            }
        }
        //Build device C# script code for conversion errors
        //Allows for generation plus feedback of line errors for the preview window in a conversion window
        //(List of string[]) where string[0] is error description and string[1] is line number
        public static List<string[]> BuildDeviceScript(ref MWLib.XKDevice xkd, String ScrSource)
        {
            // This overload compiles the given source once, with no BC30149 repair pass.
            List<String[]> ErrorList = new List<string[]>();
            CompilerResults results = CompileScript(ScrSource);
            if (results.Errors.Count == 0)
            {
                //ok
                SetNotifyIcon(MWIcons.DeviceLoaded);

                //interface created, so save  that interface insde the device class
                //the rest of the object can be destroyed from this function because the interface is retained by
                //the device class (xkd)
                IScript iScr = (IScript)Scripting.FindInterface(results.CompiledAssembly, "IScript");
                // ScriptLoad always runs in this overload. The new source is stored on the device
                // only after a clean compile, so a failed attempt leaves the device's earlier
                // source and interface in place.
                xkd.ScriptInterface = iScr;
                xkd.ScriptInterface.Initialize(_formMain);
                xkd.ScriptInterface.ScriptLoad();
                xkd.ScriptSource = ScrSource;
                // A null return means success, so callers must test for null before reading the
                // list.
                return null; //no error
            }
            else
            {
                SetNotifyIcon(MWIcons.ScriptError);
                foreach (CompilerError ce in results.Errors)
                {
                    // Every entry in Errors, warnings included, becomes one list item. Line is
                    // converted to text with ToString.
                    ErrorList.Add(new String[] { ce.ErrorText, ce.Line.ToString() });
                }
            }
            return ErrorList;
        }
        #endregion
        #endregion
        #endregion
        #endregion
    }
}

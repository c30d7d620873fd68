/*
 * Builds an in-memory model of a device and reacts to requests from outside the form, backed by
 * static fields that the rest of the form shares. LoadDeviceControls copies a Device description
 * into an XKDevice: buttons, analogs, scrollers, string bytes, LEDs, digital outputs, joystick,
 * beeper, backlight and LCD. Along the way it gathers every distinct image path into xkd.Images.
 * Once the buttons exist, InitializeRestrictedKeys, InitializeKeyBlockers and InitializeMultiKeys
 * each reset one per-button field and then set it again from tagged "Case " lines in the device's
 * script text, so they need re-running whenever ScriptSource changes. InitializeProgSwitch reads
 * the latest input report to seed the ProgSwitch button. fileSystemWatcher2_Changed turns INI
 * sections into actions, one per change event, and uses mewriting to let the following event pass
 * without action.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.ServiceModel;
using System.Linq;
using System.Windows.Forms;
using Ini;
using PIEHid32Net;
using MWLib;

namespace MW3g
{
    public partial class FormMain : Form
    {
        private static int VisProgUI_minW = 250;
        private static int VisProgUI_minH = 250;

        public static string fontFamily = "Arial";

        public static bool HWModeEnabled = false;
        public static bool WizardsEnabled = true;
        public static bool AdvEditorEnabled = true;
        public static string ErrLogType = "1";

        static RecordingMode LastRecMode = RecordingMode.recording_na;

        public struct MACRO_TABLE
        {
            public int[,] macro;
            public string[] description;
            public int scanCode;
            public int[] modifierstate;
        }

        public struct SCAN_TABLE
        {
            public int[,] macro;
        }

        public struct PANEL_LABELS
        {
            public bool[] labelexisits;
            public string[,] lines;
            public string[] defaultcaption;
            public Color[] bordercolor;
            public Color[] bkgcolor;
            public int[] penwidth;
            public Font[,] fonts;
            public Color[,] textcolors;
            public ContentAlignment[,] alignments;
            public int[] numlines;
            public Image[] rawimage;
            public String[] imagepath;
            public bool[] stretch;
            public bool[] square;
            public int[] coverage;
            public String[] buttonname;
            public double[] keywidth;
            public double[] keyheight;
            public String[] keyname;
            public bool[] applyimage;
        };

        public struct PANEL_LAYOUTS
        {
            public float[] width;
            public float[] height;
            public float[] left;
            public float[] top;
            public bool landscape;
        };

        private static int ComboBoxAppWidth = 155;

        private delegate void ComboBoxSelectIndexDelegate(System.Windows.Forms.ComboBox c, int index);
        private delegate void ComboBoxSelectValueDelegate(System.Windows.Forms.ComboBox c, object value);

        static XKButton xkbCut = null;
        static XKButton xkbCopy = null;

        public static BindingList<DevItem> DevList = new BindingList<DevItem>();

        /// <summary>
        /// The layer and app that IM_RegionPaint compares macros against when it decides whether a
        /// key region is marked as holding a macro.
        /// </summary>
        public static Scope scope_active = new Scope(new Layer(), new App());
        static GUIMode guimode = GUIMode.ground_ctrl;
        public static bool GUIFocused = false;
        public static FormMain fm = null;

        private static int progfrmwidth = 0;
        public static bool blinkingDevice = false;

        public static bool resized = false;

        public static int junky = 0;

        public static bool firsttime = false;
        public static bool firsttime2 = true;

        public static double originalimagewidth = 0;
        public static double originalimageheight = 0;
        private static int parentProcessID = -1;
        public static bool overwriteblocklk = false;

        public static bool rcmultikey = true;

        readonly static int WM_MW3r_MSG = RegisterWindowMessage("WM_MW3r_MSG");
        readonly static int WM_MW3g_MSG = RegisterWindowMessage("WM_MW3g_MSG");
        public readonly static int WM_ACTIVATEAPP = RegisterWindowMessage("WM_ACTIVATEAPP");

        #region CommFunctions
#pragma warning disable CS0169, CS0414
        private delegate void DelegateAfterDownloading(bool downloaded, string filePath);
        private delegate bool DelegateAfterChecking(string foundNewVersion, string versionName);
        private delegate void LoadDataGridViewDelegate();
        private delegate void LoadingLabelTextUpdateDelegate(string text);
        private delegate void ProgressChangedCallback(object sender, System.Net.DownloadProgressChangedEventArgs e);
        private delegate void SetControlTextDelegate(System.Windows.Forms.Control c, string text);
        private delegate void SetCursorCallback(Control c, Cursor cur);
        private delegate void SetProgressBarCallback(int min, int max, int val, bool visible);
        private delegate void SetStripBarTextCallback(ToolStripLabel toolStripLabel, string text, string tooltiptext);
#pragma warning restore CS0169, CS0414

        #endregion

        private enum TabView
        {
            layout,
            labels,
            macrolist,
            unitdata
        }

        /// <summary>
        /// Fills xkd from device in a fixed order: background image first, then each control kind
        /// in turn. Each control's Coordinates list holds x1, y1, x2, y2 in that order, and each
        /// image path found is also passed to AddDeviceImages, so xkd.Images ends up with every
        /// distinct path in first-seen order. xkd.Images is replaced with a new list here, so any
        /// earlier contents are dropped.
        /// </summary>
        private void LoadDeviceControls(ref XKDevice xkd, Device device)
        {
            //create our background image

            xkd.Images = new List<string>();
            #region background image
            // find the device's image in the Device.Output ... put it in xkd.DeviceImgPath, add it to xkd.Images
            foreach (XKImage i in device.images)
            {
                // Only an image in the empty or "other" group and named "device" becomes the
                // background. The break keeps the first such match, so later duplicates are
                // ignored.
                if (i.groupID == "" || i.groupID == "other")
                {
                    if (i.name == "device")
                    {
                        // The same path is both stored as DeviceImgPath and added to Images, so
                        // the background is the first entry of the image list.
                        string deviceImgPath = MW.ValidateImagePath2(i.path, xkd.DeviceFolderPath);
                        xkd.DeviceImgPath = deviceImgPath;
                        AddDeviceImages(ref xkd, deviceImgPath);
                        break;
                    }
                }
            }
            #endregion
            // populate xkd's elements from the file
            #region buttons
            foreach (MWLib.Button b in device.input.generalData.buttons)
            {
                // Each button starts released, with no multikey tag and no macros;
                // InitializeMultiKeys and the macro loading fill these in later.
                XKButton newXKbutton = new XKButton();

                newXKbutton.BS = MWLib.ButtonState.released;
                newXKbutton.CID = b.cid;
                newXKbutton.Byte = b.Byte;
                newXKbutton.GUI = b.GUIinterface;
                newXKbutton.Bit = b.Bit;
                newXKbutton.Name = b.Name;
                newXKbutton.Virtual = b.Virtual;
                newXKbutton.Text = b.Text;

                newXKbutton.MultiKey = "";

                newXKbutton.Coordinates = new List<ushort>(4) { b.x1, b.y1, b.x2, b.y2 };

                //  2019.02.25 - added to reduce redundant macros and speedup loading
                newXKbutton.MacroSW = null;
                newXKbutton.MacroHW_dev = null;
                newXKbutton.MacroHW_scr = null;

                // Copied per button; the same flag also decides, just below, which buttons count
                // toward the scan code base byte.
                newXKbutton.HWModeProgrammable = b.HardwareModeAvaliable;

                // Collects the Byte of every button that is both non-virtual and hardware-mode
                // capable. If no button qualifies, Min throws InvalidOperationException and
                // loading stops here. The list is rebuilt for each button, but the result is the
                // same every time.
                List<byte> everyByte = new List<byte>();
                foreach (MWLib.Button b2 in device.input.generalData.buttons)
                    if (!b2.Virtual)
                        if (b2.HardwareModeAvaliable)
                            everyByte.Add(b2.Byte);
                byte minByte = everyByte.Min();

                // ScanCode counts bits from the lowest qualifying byte: (Byte - minByte) * 8 +
                // Bit. Example: minByte 3 and a button at Byte 5, Bit 2 gives (5 - 3) * 8 + 2 =
                // 18. Virtual and non-hardware buttons get a value by the same formula, which is
                // negative if their Byte lies below minByte.
                newXKbutton.ScanCode = Convert.ToInt16(((b.Byte - minByte) * 8) + b.Bit);
                // add up the image paths for this XK button and it's included in device.Output.images
                SortedDictionary<string, string> buttonImages = new SortedDictionary<string, string>();
                // Every image whose groupID equals the button's Image field goes into its
                // dictionary, keyed by image name. SortedDictionary.Add throws ArgumentException
                // if two images in that group share a name.
                foreach (XKImage i in device.images)
                    if (i.groupID == b.Image)
                    {
                        string thePath = MW.ValidateImagePath2(i.path, xkd.DeviceFolderPath);
                        buttonImages.Add(i.name, thePath);
                        AddDeviceImages(ref xkd, thePath);
                    }
                newXKbutton.ImagePaths = buttonImages;

                xkd.XKControl.XKbutton.Add(newXKbutton);
            } // buttons
            #endregion
            #region analogs X, Y
            // Analogs, like the scrollers, LEDs, digital outputs, beeper and LCD below, start with
            // no macro and collect images by the same two-way match shown in the loop over
            // device.images.
            foreach (Analog a in device.input.generalData.analogs)
            {
                XKAnalog newXKanalog = new XKAnalog();

                newXKanalog.CID = a.CID;
                newXKanalog.Byte = a.Byte;
                newXKanalog.GUI = a.GUIinterface;
                newXKanalog.Cal = a.Cal;
                newXKanalog.Val = a.Val;
                newXKanalog.Name = a.Name;

                newXKanalog.Coordinates = new List<ushort>(4) { a.x1, a.y1, a.x2, a.y2 };
                newXKanalog.Macro = null;

                // add up the image paths for this XK control and it's included in device.Output.images

                SortedDictionary<string, string> analogImages = new SortedDictionary<string, string>();
                // An image matches either when its whole groupID equals a.Image, or when a.Image
                // has the form "group/name" and both parts match. Example: Image "knobs/left"
                // splits at the first '/' into group "knobs" and name "left", which selects one
                // image.
                foreach (XKImage i in device.images)
                {
                    if (i.groupID == a.Image)
                    {
                        string thePath = MW.ValidateImagePath2(i.path, xkd.DeviceFolderPath);
                        analogImages.Add(i.name, thePath);
                        AddDeviceImages(ref xkd, thePath);
                    }
                    else if (a.Image.Contains('/'))
                    {
                        // Text after the first slash is kept whole, so "a/b/c" looks for group "a"
                        // and name "b/c".
                        string group = a.Image.Substring(0, a.Image.IndexOf('/'));
                        string name = a.Image.Substring(a.Image.IndexOf('/') + 1);
                        if ((i.groupID == group) && (i.name == name))
                        {
                            string thePath = MW.ValidateImagePath2(i.path, xkd.DeviceFolderPath);
                            analogImages.Add(i.name, thePath);
                            AddDeviceImages(ref xkd, thePath);
                        }
                    }
                }
                newXKanalog.ImagePaths = analogImages;
                xkd.XKControl.XKanalog.Add(newXKanalog);
            }

            // Scroller images use the same group or "group/name" matching as the analogs; a
            // duplicate name in one dictionary throws ArgumentException as well.
            foreach (Scroller s in device.input.generalData.scrollers)
            {
                XKScroller newXKScroller = new XKScroller();

                newXKScroller.CID = s.CID;
                newXKScroller.Byte = s.Byte;
                newXKScroller.GUI = s.GUIinterface;
                newXKScroller.Val = s.Val;
                newXKScroller.Name = s.Name;

                newXKScroller.Coordinates = new List<ushort>(4) { s.x1, s.y1, s.x2, s.y2 };
                newXKScroller.Macro = null;

                // add up the image paths for this XK control and it's included in device.Output.images

                SortedDictionary<string, string> scrollerImages = new SortedDictionary<string, string>();
                foreach (XKImage i in device.images)
                {
                    if (i.groupID == s.Image)
                    {
                        string thePath = MW.ValidateImagePath2(i.path, xkd.DeviceFolderPath);
                        scrollerImages.Add(i.name, thePath);
                        AddDeviceImages(ref xkd, thePath);
                    }
                    else if (s.Image.Contains('/'))
                    {
                        string group = s.Image.Substring(0, s.Image.IndexOf('/'));
                        string name = s.Image.Substring(s.Image.IndexOf('/') + 1);
                        if ((i.groupID == group) && (i.name == name))
                        {
                            string thePath = MW.ValidateImagePath2(i.path, xkd.DeviceFolderPath);
                            scrollerImages.Add(i.name, thePath);
                            AddDeviceImages(ref xkd, thePath);
                        }
                    }
                }
                newXKScroller.ImagePaths = scrollerImages;
                xkd.XKControl.XKscroller.Add(newXKScroller);
            }
            #endregion
            #region string data
            // String data bytes carry only identity, byte position and value; they have no
            // coordinates or images.
            foreach (StringDataByte s in device.input.generalData.stringDataBytes)
            {
                XKString newXKString = new XKString();

                newXKString.CID = s.CID;
                newXKString.Byte = s.Byte;
                newXKString.Name = s.Name;
                newXKString.Value = s.Value;

                xkd.XKControl.XKString.Add(newXKString);
            }
            #endregion
            #region controlbytes LEDS
            // LEDs come from the SetLed output report's control bytes and all start off. Layer is
            // copied so each LED keeps the layer it belongs to.
            foreach (ControlByte c in ((OutputReportType)device.output.SetLed).ControlBytes)
            {
                XKLed newXKLed = new XKLed();

                newXKLed.CID = c.Cid;
                newXKLed.LS = LedState.off;
                newXKLed.Bit = c.Bit;
                newXKLed.Byte = c.Byte;
                newXKLed.Layer = c.Layer;
                newXKLed.Name = c.Name;

                newXKLed.Coordinates = new List<ushort>(4) { c.x1, c.y1, c.x2, c.y2 };
                // add up the image paths for this XK led and it's included in device.Output.images

                SortedDictionary<string, string> LedImages = new SortedDictionary<string, string>();
                foreach (XKImage i in device.images)
                {
                    if (i.groupID == c.Image)
                    {
                        string thePath = MW.ValidateImagePath2(i.path, xkd.DeviceFolderPath);
                        LedImages.Add(i.name, thePath);
                        AddDeviceImages(ref xkd, thePath);
                    }
                    else if (c.Image.Contains('/'))
                    {
                        string group = c.Image.Substring(0, c.Image.IndexOf('/'));
                        string name = c.Image.Substring(c.Image.IndexOf('/') + 1);
                        if ((i.groupID == group) && (i.name == name))
                        {
                            string thePath = MW.ValidateImagePath2(i.path, xkd.DeviceFolderPath);
                            LedImages.Add(i.name, thePath);
                            AddDeviceImages(ref xkd, thePath);
                        }
                    }
                }
                newXKLed.ImagePaths = LedImages;

                xkd.XKControl.XKled.Add(newXKLed);
            }
            #endregion
            #region controlbytes Digiout
            // Digital outputs are read from the SetDigOutput report and start off, just as the
            // LEDs do.
            foreach (ControlByte c in ((OutputReportType)device.output.SetDigOutput).ControlBytes)
            {
                XKDigiOut newXKDigiOut = new XKDigiOut();

                newXKDigiOut.CID = c.Cid;
                newXKDigiOut.LS = LedState.off;
                newXKDigiOut.Bit = c.Bit;
                newXKDigiOut.Byte = c.Byte;
                newXKDigiOut.Layer = c.Layer;
                newXKDigiOut.Name = c.Name;

                newXKDigiOut.Coordinates = new List<ushort>(4) { c.x1, c.y1, c.x2, c.y2 };
                // add up the image paths for this XK led and it's included in device.Output.images

                SortedDictionary<string, string> digiOutImages = new SortedDictionary<string, string>();
                foreach (XKImage i in device.images)
                {
                    if (i.groupID == c.Image)
                    {
                        string thePath = MW.ValidateImagePath2(i.path, xkd.DeviceFolderPath);
                        digiOutImages.Add(i.name, thePath);
                        AddDeviceImages(ref xkd, thePath);
                    }
                    else if (c.Image.Contains('/'))
                    {
                        string group = c.Image.Substring(0, c.Image.IndexOf('/'));
                        string name = c.Image.Substring(c.Image.IndexOf('/') + 1);
                        if ((i.groupID == group) && (i.name == name))
                        {
                            string thePath = MW.ValidateImagePath2(i.path, xkd.DeviceFolderPath);
                            digiOutImages.Add(i.name, thePath);
                            AddDeviceImages(ref xkd, thePath);
                        }
                    }
                }
                newXKDigiOut.ImagePaths = digiOutImages;

                xkd.XKControl.XKdigiout.Add(newXKDigiOut);
            }
            #endregion
            #region controlbytes Joystick
            // Joystick entries are split by name. Any name containing "Button" becomes a joystick
            // button with its byte and bit. The exact names X, Y, Z, "Z Rotation", Slider and Hat
            // set their axis fields to starting values, and any other name is ignored.
            foreach (ControlByte c in ((OutputReportType)device.output.SendJoy).ControlBytes)
            {
                if (c.Name.Contains("Button"))
                {
                    XKJoystickButton newXKJButton = new XKJoystickButton();
                    newXKJButton.Bit = c.Bit;
                    newXKJButton.Byte = c.Byte;
                    newXKJButton.Name = c.Name;
                    xkd.XKControl.XKJoystick.Buttons.Add(newXKJButton);
                }
                else if (c.Name == "X")
                    xkd.XKControl.XKJoystick.X = 0;
                else if (c.Name == "Y")
                    xkd.XKControl.XKJoystick.Y = 0;
                else if (c.Name == "Z Rotation")
                    xkd.XKControl.XKJoystick.Zr = 0;
                else if (c.Name == "Z")
                    xkd.XKControl.XKJoystick.Z = 0;
                else if (c.Name == "Slider")
                    xkd.XKControl.XKJoystick.Slider = 0;
                else if (c.Name == "Hat")
                    xkd.XKControl.XKJoystick.Hat = 8;
            }
            #endregion
            #region controlbytes Beeper
            // Beeper entries come from the BeepKeyPress report and get coordinates and images like
            // the LEDs.
            foreach (ControlByte c in ((OutputReportType)device.output.BeepKeyPress).ControlBytes)
            {
                XKBeeper newXKBeeper = new XKBeeper();

                newXKBeeper.CID = c.Cid;
                newXKBeeper.Bit = c.Bit;
                newXKBeeper.Byte = c.Byte;
                newXKBeeper.Name = c.Name;

                newXKBeeper.Coordinates = new List<ushort>(4) { c.x1, c.y1, c.x2, c.y2 };

                SortedDictionary<string, string> BeeperImages = new SortedDictionary<string, string>();
                foreach (XKImage i in device.images)
                {
                    if (i.groupID == c.Image)
                    {
                        string thePath = MW.ValidateImagePath2(i.path, xkd.DeviceFolderPath);
                        BeeperImages.Add(i.name, thePath);
                        AddDeviceImages(ref xkd, thePath);
                    }
                    else if (c.Image.Contains('/'))
                    {
                        string group = c.Image.Substring(0, c.Image.IndexOf('/'));
                        string name = c.Image.Substring(c.Image.IndexOf('/') + 1);
                        if ((i.groupID == group) && (i.name == name))
                        {
                            string thePath = MW.ValidateImagePath2(i.path, xkd.DeviceFolderPath);
                            BeeperImages.Add(i.name, thePath);
                            AddDeviceImages(ref xkd, thePath);
                        }
                    }
                }
                newXKBeeper.ImagePaths = BeeperImages;
                xkd.XKControl.XKBeeper.Add(newXKBeeper);
            }
            #endregion
            #region controlbytes Backlight
            // The backlight source depends on device type. Macroworks and Unrecognized use
            // SetBacklight, Macroworks2 uses SetBacklightP3, and any other type gets no backlight
            // entries at all.
            if (xkd.Type == DeviceTypes.Macroworks || xkd.Type == DeviceTypes.Unrecognized)
            {
                foreach (ControlByte c in ((OutputReportType)device.output.SetBacklight).ControlBytes)
                {
                    XKBacklight newXKBacklight = new XKBacklight();

                    newXKBacklight.CID = c.Cid;
                    newXKBacklight.LS = LedState.off;
                    newXKBacklight.Bit = c.Bit;
                    newXKBacklight.Byte = c.Byte;
                    newXKBacklight.Name = c.Name;
                    // Val is taken from the control byte's Value, so each backlight entry starts
                    // with the value the description gives it.
                    newXKBacklight.Val = c.Value;

                    xkd.XKControl.XKbacklight.Add(newXKBacklight);
                }
            }
            else if (xkd.Type == DeviceTypes.Macroworks2)
            {
                foreach (ControlByte c in ((OutputReportType)device.output.SetBacklightP3).ControlBytes)
                {
                    XKBacklight newXKBacklight = new XKBacklight();

                    newXKBacklight.CID = c.Cid;
                    newXKBacklight.LS = LedState.off;
                    newXKBacklight.Bit = c.Bit;
                    newXKBacklight.Byte = c.Byte;
                    newXKBacklight.Name = c.Name;
                    newXKBacklight.Val = c.Value;

                    xkd.XKControl.XKbacklight.Add(newXKBacklight);
                }
            }
            #endregion
            #region LCD
            // LCD

            foreach (ControlByte c in ((OutputReportType)device.output.WriteLCD).ControlBytes)
            {
                // LCD entries come from the WriteLCD report and get coordinates and images but no
                // bit or layer.
                XKLCD newXKLCD = new XKLCD();
                newXKLCD.CID = c.Cid;
                newXKLCD.Byte = c.Byte;
                newXKLCD.Name = c.Name;

                newXKLCD.Coordinates = new List<ushort>(4) { c.x1, c.y1, c.x2, c.y2 };

                // add up the image paths for this XK led and it's included in device.Output.images
                SortedDictionary<string, string> LCDImages = new SortedDictionary<string, string>();
                foreach (XKImage i in device.images)
                {
                    if (i.groupID == c.Image)
                    {
                        string thePath = MW.ValidateImagePath2(i.path, xkd.DeviceFolderPath);
                        LCDImages.Add(i.name, thePath);
                        AddDeviceImages(ref xkd, thePath);
                    }
                    else if (c.Image.Contains('/'))
                    {
                        string group = c.Image.Substring(0, c.Image.IndexOf('/'));
                        string name = c.Image.Substring(c.Image.IndexOf('/') + 1);
                        if ((i.groupID == group) && (i.name == name))
                        {
                            string thePath = MW.ValidateImagePath2(i.path, xkd.DeviceFolderPath);
                            LCDImages.Add(i.name, thePath);
                            AddDeviceImages(ref xkd, thePath);
                        }
                    }
                }
                newXKLCD.ImagePaths = LCDImages;

                xkd.XKControl.XKLCD.Add(newXKLCD);

            }
            #endregion
        }

        /// <summary>
        /// Sets the ProgSwitch button's state from the device's current input. ReadLast is called
        /// until it returns 0, with a cap of 1001 calls. If the cap is reached, the buffer holds
        /// whatever the last call left in it.
        /// </summary>
        private static void InitializeProgSwitch(ref XKDevice xkd)
        {
            int counter = 0;

            int readResult = 1;
            // The buffer is sized to the device's ReadLength, so every Byte index used below must
            // fall inside that report length.
            byte[] InputReportBuffer = new byte[PIEdevices[xkd.DevID].ReadLength];

            while(readResult != 0)
            {
                readResult = PIEdevices[xkd.DevID].ReadLast(ref InputReportBuffer);
                counter++;
                if (counter > 1000) break;
            }

            // Bit masks are built as 2^Bit; for Bit 3 the mask is 8. Only buttons named exactly
            // "ProgSwitch" are checked, and a clear bit leaves the button's state unchanged.
            foreach (XKButton xkb in xkd.XKControl.XKbutton)
                if (xkb.Name == "ProgSwitch")
                    if ((InputReportBuffer[xkb.Byte] & (byte)(Math.Pow(2, xkb.Bit))) != 0)
                    {
                        xkb.BS = MWLib.ButtonState.pressed;
                        // The stored byte is 2^Bit + 8. For Bit 1 that gives 2 + 8 = 10, written
                        // into LastInputReport at the switch's byte.
                        xkd.LastInputReport[xkb.Byte] = Convert.ToByte(Math.Pow(2, xkb.Bit) + Math.Pow(2, 3));  //hardcoded progswitch helper
                    }
        }

        /// <summary>
        /// Keeps xkd.Images free of duplicates with an exact, case-sensitive comparison, so two
        /// spellings of one path are both kept.
        /// </summary>
        private void AddDeviceImages(ref XKDevice xkd, string filePath)
        {
            if (!xkd.Images.Contains(filePath))
                xkd.Images.Add(filePath);
        }

        /// <summary>
        /// Clears Restricted on every button, then marks only those named in script lines tagged
        /// "-restricted-". A line yields a key only if it also contains "Case ". The four
        /// characters after "Case " are read as the control ID.
        /// </summary>
        public static void InitializeRestrictedKeys(ref XKDevice xkd)
        {

            foreach (XKButton xkb in xkd.XKControl.XKbutton)
            {
                xkb.Restricted = false;
            }

            #region Finding restricted buttons from script
            // The script is split on "\r\n" only, so a script with bare "\n" line ends is scanned
            // as a single line and at most one key per tag is found.
            List<string> targets = new List<string>(Regex.Split(xkd.ScriptSource, "\r\n"));
            foreach (string m in targets)
            {
                if (Regex.IsMatch(m, "-restricted-"))
                {
                    int ind = m.IndexOf("Case ");
                    if (ind >= 0)
                    {
                        // Example: "Case 0012 '-restricted-" gives "0012", which converts to 12.
                        // Fewer than four characters after "Case " makes Substring throw, and
                        // non-digits make Convert.ToInt16 throw FormatException. Either exception
                        // leaves the remaining lines unscanned.
                        string id = m.Substring(ind + 5, 4);
                        int n = Convert.ToInt16(id);
                        // An ID with no matching button returns null and is skipped, so stale tags
                        // in the script have no effect.
                        XKButton xkb = MW.GetXKButton(xkd, (ushort)n);

                        if (xkb != null)
                            xkb.Restricted = true;
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Works like InitializeRestrictedKeys but sets Blocked from lines tagged "-blocked-". It
        /// has the same four-character ID rule and the same exceptions on short or non-numeric IDs.
        /// </summary>
        public static void InitializeKeyBlockers(ref XKDevice xkd)
        {
            //reset
            foreach (XKButton xkb in xkd.XKControl.XKbutton)
            {
                xkb.Blocked = false;
            }

            //identify
            #region Finding blocked buttons from script
            List<string> targets = new List<string>(Regex.Split(xkd.ScriptSource, "\r\n"));
            foreach (string m in targets)
            {
                if (Regex.IsMatch(m, "-blocked-"))
                {
                    int ind = m.IndexOf("Case ");
                    if (ind >= 0)
                    {
                        string id = m.Substring(ind + 5, 4);
                        int n = Convert.ToInt16(id);
                        XKButton xkb = MW.GetXKButton(xkd, (ushort)n);

                        if (xkb != null)
                            xkb.Blocked = true;
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Sets MultiKey on each button from "-mNm-" or "-mN-" tags on "Case " lines. Every button
        /// is reset to "" first, so a tag removed from the script clears the button.
        /// </summary>
        public static void InitializeMultiKeys(ref XKDevice xkd)
        {
            // clear
            foreach (XKButton xkb in xkd.XKControl.XKbutton)
            {
                xkb.MultiKey = "";
            }

            //identify
            #region Finding multikeys from script
            List<string> targets = new List<string>(Regex.Split(xkd.ScriptSource, "\r\n"));
            foreach (string m in targets)
            {
                // Both patterns are tested in turn, so a line holding both forms keeps the "-mNm-"
                // tag only if no "-mN-" form also appears. Example: "-m3m- -m4-" ends with "-m4-".
                // As in the restricted and blocked scans, only a line with "Case " names a key.
                if (Regex.IsMatch(m, "-m[0-9]+m-") && m.Contains("Case "))
                {
                    // The stored tag keeps its dashes, for example "-m12m-"; only the first match
                    // on the line is used.
                    Match matchmulti = Regex.Match(m, "-m[0-9]+m-");
                    string multikey = m.Substring(matchmulti.Index, matchmulti.Length);
                    int n = Convert.ToInt16(m.Substring(m.IndexOf("Case ") + 5, 4));
                    XKButton xkb = MW.GetXKButton(xkd, (ushort)n);
                    if (xkb != null)
                        xkb.MultiKey = multikey;
                }
                if (Regex.IsMatch(m, "-m[0-9]+-") && m.Contains("Case "))
                {
                    Match matchmulti = Regex.Match(m, "-m[0-9]+-");
                    string multikey = m.Substring(matchmulti.Index, matchmulti.Length);
                    // The ID is read as in the other scans, from the four characters after the
                    // first "Case " on the line.
                    int n = Convert.ToInt16(m.Substring(m.IndexOf("Case ") + 5, 4));
                    XKButton xkb = MW.GetXKButton(xkd, (ushort)n);
                    if (xkb != null)
                        xkb.MultiKey = multikey;
                }
            }
            #endregion
        }

        #region Hardware Mode

        /// <summary>
        /// String.Contains is ordinal and case-sensitive, so the bracketed tag must appear exactly
        /// as written here.
        /// </summary>
        private static bool ContainsTag16(string p)
        {
            return p.Contains("[MWTAG16]");
        }

        private static bool ContainsTag15(string p)
        {
            return p.Contains("[MWTAG15]");
        }

        #endregion

        #region Image Region Changing

        /// <summary>
        /// Adds suffixes to controlType for the region of button cid. "Macro" is added if any of
        /// its macros is on the active layer; in software view that macro must also be for the
        /// active app, while hardware view ignores the app. "Selected" is added if cid is in
        /// keysSelected. The order gives "Macro", "Selected" or "MacroSelected". An unknown cid
        /// leaves controlType unchanged.
        /// </summary>
        private void IM_RegionPaint(int cid, ref string controlType)
        {
            XKButton xkb = MW.GetXKButton(xd, (ushort)cid);
            if (xkb == null)
                return;
            bool hw = HWMacrosShown;
            if (MacrosOf(xkb, hw).Any(m => m.Layer.Equals(scope_active.Layer) && (hw || m.App.Equals(scope_active.App))))
                controlType += "Macro";
            if (keysSelected.Contains(cid))
                controlType += "Selected";
        }

        #endregion

        #region Device Files

        /// <summary>
        /// Each change event handles at most one INI request, checked in this order: app list
        /// update, device list update, open programming interface, close. After handling one, it
        /// rewrites that section with null key and value and sets mewriting. The next event then
        /// only clears mewriting and does nothing else.
        /// </summary>
        private void fileSystemWatcher2_Changed(object sender, FileSystemEventArgs e)
        {
            if (mewriting == false)
            {
                try
                {
                    // A non-empty value under "UpdateAppList" is the only condition checked; its
                    // content is never used.
                    string strVal = iniR.IniReadValue("UpdateAppList", "0");

                    if (strVal != "")
                    {
                        UpdateAppCombobox();
                        iniR.IniWriteValue("UpdateAppList", null, null);
                        mewriting = true;
                        return;
                    }

                    strVal = iniR.IniReadValue("DeviceListUpdate", "Count");

                    if (strVal != "")
                    {
                        // The count selects sections "DeviceListUpdate0" up to "DeviceListUpdate"
                        // + (count - 1). Example: Count 2 reads DeviceListUpdate0 and
                        // DeviceListUpdate1. If any field fails to convert, the empty catch drops
                        // the whole update and leaves the request and mewriting as they were.
                        int deviceCount = Convert.ToInt16(strVal);
                        List<DevItem> devItems = new List<DevItem>();
                        for (int i = 0; i < deviceCount; i++)
                        {
                            int PID = Convert.ToInt32(iniR.IniReadValue("DeviceListUpdate" + i.ToString(), "PID"));
                            int UID = Convert.ToInt32(iniR.IniReadValue("DeviceListUpdate" + i.ToString(), "UID"));
                            int devID = Convert.ToInt32(iniR.IniReadValue("DeviceListUpdate" + i.ToString(), "DevID"));
                            devItems.Add(new DevItem(iniR.IniReadValue("DeviceListUpdate" + i.ToString(), "DeviceName"),
                                PID, UID, devID, iniR.IniReadValue("DeviceListUpdate" + i.ToString(), "DeviceModeDisplay")));
                        }
                        UpdateDevList(devItems);
                        iniR.IniWriteValue("DeviceListUpdate", null, null);
                        mewriting = true;
                        return;
                    }

                    strVal = iniR.IniReadValue("OpenProgInterface", "CID");

                    if (strVal != "")
                    {
                        // The CID is passed on as read, with no check here that such a control
                        // exists.
                        int CID = Convert.ToInt32(strVal);
                        OpenProgInterface(CID);
                        iniR.IniWriteValue("OpenProgInterface", null, null);
                        mewriting = true;
                        return;
                    }

                    strVal = iniR.IniReadValue("PCloseGUI", "0");

                    if (strVal != "")
                    {
                        // The request is cleared before Close, so the close is not repeated on a
                        // later change event.
                        iniR.IniWriteValue("PCloseGUI", null, null);
                        mewriting = true;
                        FormMain.fm.Close();
                        return;
                    }
                }
                catch { }
            }
            else
                mewriting = false;
        }
        #endregion

        #region Tools Menu Functions

        #region Absolute Mouse

        /// <summary>
        /// Starts the calibration program from the start directory only if the file exists there.
        /// UseShellExecute is false, so the file is run directly rather than through the shell. The
        /// process is not waited on.
        /// </summary>
        private void absoluteMouseUtilityToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (File.Exists(MW.STARTDIR + "\\AbsoluteMouseCalibration.exe"))
            {
                Process proc = new Process();
                proc.StartInfo.FileName = MW.STARTDIR + "\\AbsoluteMouseCalibration.exe";
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.UseShellExecute = false;
                proc.Start();
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Returns the first running process whose ProcessName equals name exactly, or null if none
        /// does. ProcessName has no ".exe" extension, so name must be given without it, and the
        /// match is case-sensitive.
        /// </summary>
        public static Process GetProcess2(string name)
        {
            Process p = null;

            Process[] pArr = Process.GetProcesses();

            foreach (Process tmpP in pArr)
            {
                if (tmpP.ProcessName == name)
                {
                    p = tmpP;
                    break;
                }
            }

            return p;
        }
    }
}

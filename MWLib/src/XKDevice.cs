using System.Collections.Generic;
using System.Runtime.Serialization;
using Interfaces;

namespace MWLib
{
    /// <summary>
    /// A device known to the runtime: who it is (PID, UID, DevID = index of its open HID
    /// interface, -1 when not connected), its mode, its script and compiled script, its controls
    /// and the report tables built from its device definition. The runtime sends it to the editor
    /// over the pipe; the compiled script stays behind.
    /// </summary>
    public class XKDevice
    {
        public int PID;
        public int UID;
        public int DevID = -1;
        public int Type;
        public int FVersion;
        public string DeviceName = "";
        public DeviceMode DeviceMode;
        public string DeviceModeDisplay = "";
        public bool Online;
        public bool GUIOpen;
        public bool DeviceWasConverted;
        public string ConfigPath = "";
        public string DeviceFolderPath = "";
        public string DeviceImgPath = "";
        public string ScriptPath = "";
        public string ScriptSource = "";
        public string TemplateScriptPath = "";
        [IgnoreDataMember]
        public IScript ScriptInterface;
        /// <summary>
        /// The previous input report, one entry per byte.
        /// </summary>
        public List<byte> LastInputReport = new List<byte>();
        public byte unitIDByte;
        public bool Rotatable;
        public int RotationDegree;
        public bool MultiKey;
        public int MemoryCapacity;
        public bool StaticUID;
        public List<Mode> Modes = new List<Mode>();
        public List<EndPoint> Endpoints = new List<EndPoint>();
        public List<Endpoint> MyEndpoints = new List<Endpoint>();
        public List<string> Images = new List<string>();
        public List<DescriptorInfo> DescriptorData = new List<DescriptorInfo>();
        public XKControl XKControl = new XKControl();
        public XKOutputType OutputType = new XKOutputType();
        public XKInputType InputType = new XKInputType();
        public XKTimeStamp TimeStampData = new XKTimeStamp();
    }

    /// <summary>
    /// The controls of a device.
    /// </summary>
    public class XKControl
    {
        public List<XKButton> XKbutton = new List<XKButton>();
        public List<XKAnalog> XKanalog = new List<XKAnalog>();
        public List<XKScroller> XKscroller = new List<XKScroller>();
        public List<XKString> XKString = new List<XKString>();
        public List<XKLed> XKled = new List<XKLed>();
        public List<XKDigiOut> XKdigiout = new List<XKDigiOut>();
        public List<XKBacklight> XKbacklight = new List<XKBacklight>();
        public List<XKBeeper> XKBeeper = new List<XKBeeper>();
        public List<XKLCD> XKLCD = new List<XKLCD>();
        public XKJoystick XKJoystick = new XKJoystick();
    }

    /// <summary>
    /// Report ID byte and value that start every output report, and the output report table
    /// (report name to its command and control bytes).
    /// </summary>
    public class XKOutputType
    {
        public byte ReportIDByte;
        public byte ReportValue;
        public SortedList<string, OutputBytes> OutputReport = new SortedList<string, OutputBytes>();
    }

    /// <summary>
    /// Input report table: report name to (byte index to the value that marks the report).
    /// </summary>
    public class XKInputType
    {
        public SortedList<string, SortedList<byte, string>> InputReport = new SortedList<string, SortedList<byte, string>>();
    }

    /// <summary>
    /// Input report bytes of the time stamp, least significant first.
    /// </summary>
    public class XKTimeStamp
    {
        public List<byte> BytesInOrder = new List<byte>();
    }

    /// <summary>
    /// One output report of the table: command bytes (Byte or Value -1 = unused) and control
    /// bytes.
    /// </summary>
    public class OutputBytes
    {
        public List<OutputCommandBytes> CommandBytes = new List<OutputCommandBytes>();
        public List<OutputControlBytes> ControlBytes = new List<OutputControlBytes>();
    }

    public class OutputCommandBytes
    {
        public int Byte;
        public int Value;
    }

    public class OutputControlBytes
    {
        public string Name = "";
        public int Byte;
        public int Value;
    }

    /// <summary>
    /// A named field of the descriptor reply: byte Byte, or its bit Bit (-1 = the whole byte).
    /// </summary>
    public class DescriptorInfo
    {
        [System.Xml.Serialization.XmlAttribute]
        public string Name = "";
        [System.Xml.Serialization.XmlAttribute]
        public int Byte;
        [System.Xml.Serialization.XmlAttribute]
        public int Bit = -1;
    }

    /// <summary>
    /// A key. ScanCode is its position counted in bits from the lowest key byte; the macros are
    /// the software macros of the script, the hardware macros of the script and those read from
    /// the device. MultiKey holds the large-key tag ("-mN-", "-mNm-").
    /// </summary>
    public class XKButton
    {
        public ushort CID;
        public byte Byte;
        public int Bit;
        public string Name = "";
        public string Text = "";
        public bool GUI;
        public bool Virtual;
        public ButtonState BS;
        public string MultiKey = "";
        public string MultiKeyHW = "";
        public bool Restricted;
        public bool Blocked;
        public bool BlockedHW;
        public bool Pressed;
        public bool HWModeProgrammable;
        public short ScanCode;
        public List<ushort> Coordinates = new List<ushort>();
        public SortedDictionary<string, string> ImagePaths = new SortedDictionary<string, string>();
        public List<Macro> MacroSW;
        public List<Macro> MacroHW_scr;
        public List<Macro> MacroHW_dev;
    }

    /// <summary>
    /// An analog control; Value holds the last reading.
    /// </summary>
    public class XKAnalog
    {
        public ushort CID;
        public byte Byte;
        public bool GUI;
        public int Cal;
        public int Val;
        public string Name = "";
        public int[] Value;
        public List<ushort> Coordinates = new List<ushort>();
        public SortedDictionary<string, string> ImagePaths = new SortedDictionary<string, string>();
        public List<Macro> Macro;
    }

    /// <summary>
    /// A scroll wheel: an analog control whose reading is one movement byte.
    /// </summary>
    public class XKScroller : XKAnalog
    {
        public new int Value;
    }

    public class XKString
    {
        public ushort CID;
        public byte Byte;
        public string Name = "";
        public string Value = "";
    }

    public class XKLed
    {
        public ushort CID;
        public LedState LS;
        public int Bit;
        public int Byte;
        public int Layer;
        public string Name = "";
        public List<ushort> Coordinates = new List<ushort>();
        public SortedDictionary<string, string> ImagePaths = new SortedDictionary<string, string>();
    }

    public class XKDigiOut
    {
        public ushort CID;
        public LedState LS;
        public int Bit;
        public int Byte;
        public int Layer;
        public string Name = "";
        public List<ushort> Coordinates = new List<ushort>();
        public SortedDictionary<string, string> ImagePaths = new SortedDictionary<string, string>();
    }

    /// <summary>
    /// A key backlight; Val is its index in the device's backlight commands.
    /// </summary>
    public class XKBacklight
    {
        public ushort CID;
        public LedState LS;
        public int Bit;
        public int Byte;
        public string Name = "";
        public int Val;
    }

    public class XKBeeper
    {
        public ushort CID;
        public int Bit;
        public int Byte;
        public string Name = "";
        public List<ushort> Coordinates = new List<ushort>();
        public SortedDictionary<string, string> ImagePaths = new SortedDictionary<string, string>();
    }

    public class XKLCD
    {
        public ushort CID;
        public int Byte;
        public string Name = "";
        public List<ushort> Coordinates = new List<ushort>();
        public SortedDictionary<string, string> ImagePaths = new SortedDictionary<string, string>();
    }

    /// <summary>
    /// The state last sent to the device's game controller: axes, hat (8 = centred) and
    /// buttons, so each report can resend what did not change.
    /// </summary>
    public class XKJoystick
    {
        public List<XKJoystickButton> Buttons = new List<XKJoystickButton>();
        public sbyte X;
        public sbyte Y;
        public sbyte Z;
        public sbyte Zr;
        public sbyte Slider;
        public byte Hat = 8;
    }

    public class XKJoystickButton
    {
        public int Bit;
        public int Byte;
        public string Name = "";
        public ButtonState BS;
    }

    /// <summary>
    /// An entry of the editor's device list. Display and Value are what the list shows and
    /// selects by.
    /// </summary>
    public class DevItem
    {
        public string DeviceName { get; set; }
        public int Pid { get; set; }
        public int UnitID { get; set; }
        public int DevID { get; set; }
        public string DeviceModeDisplay { get; set; }

        public string Display
        {
            get { return DeviceName + DeviceModeDisplay + " | ID: " + UnitID; }
        }

        public int Value
        {
            get { return DevID; }
        }

        public DevItem()
        {
        }

        public DevItem(string deviceName, int pid, int uid, int devID, string deviceModeDisplay)
        {
            DeviceName = deviceName;
            Pid = pid;
            UnitID = uid;
            DevID = devID;
            DeviceModeDisplay = deviceModeDisplay;
        }
    }

    /// <summary>
    /// Which firmware a macro buffer is written for: the device family (DeviceType) and the
    /// firmware version.
    /// </summary>
    public class DeviceFirmware
    {
        public int Type;
        public int FVersion;
    }
}

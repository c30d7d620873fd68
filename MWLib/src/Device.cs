using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace MWLib
{
    /// <summary>
    /// A device definition (the "ReportConfig" XML under MW.DEVDIRPATH), read with
    /// XML.ObjectXMLSerializer&lt;Device&gt;.Load: the modes (PIDs) of one device model, its
    /// pictures, the layout of its input report and its output reports.
    /// </summary>
    [XmlRoot("Device")]
    public class Device
    {
        [XmlAttribute]
        public string Name = "";
        /// <summary>
        /// Device family, see DeviceTypes.
        /// </summary>
        [XmlAttribute]
        public int Type;
        [XmlAttribute]
        public bool Rotatable;
        [XmlAttribute]
        public bool MultiKey;
        /// <summary>
        /// Bytes of macro memory.
        /// </summary>
        [XmlAttribute]
        public int MemoryCapacity;
        [XmlAttribute]
        public bool StaticUID;
        /// <summary>
        /// The model's help file, in the definition's folder ("" when it has none).
        /// </summary>
        [XmlAttribute]
        public string Help = "";

        [XmlArray("Modes"), XmlArrayItem("Mode")]
        public List<Mode> modes = new List<Mode>();
        [XmlArray("Images"), XmlArrayItem("Image")]
        public List<XKImage> images = new List<XKImage>();
        [XmlElement("Input")]
        public DeviceInput input = new DeviceInput();
        [XmlElement("Output")]
        public DeviceOutput output = new DeviceOutput();
    }

    /// <summary>
    /// One mode of the device: the PID it enumerates with, its DeviceMode name, the text shown
    /// for it and its USB endpoints.
    /// </summary>
    public class Mode
    {
        [XmlAttribute]
        public int PID;
        [XmlAttribute]
        public string Name = "";
        [XmlAttribute]
        public string Display = "";
        [XmlElement("Endpoint")]
        public List<Endpoint> Endpoints = new List<Endpoint>();
    }

    /// <summary>
    /// An endpoint of a mode: ID is the interface number, Name the interface it serves.
    /// </summary>
    public class Endpoint
    {
        [XmlAttribute]
        public string ID = "";
        [XmlAttribute]
        public string Name = "";
    }

    /// <summary>
    /// A picture of the device or of its controls. Controls name a group (groupID), or one
    /// picture of a group as "group/name"; paths are relative to the device folder.
    /// </summary>
    public class XKImage
    {
        [XmlAttribute]
        public string groupID = "";
        [XmlAttribute]
        public string name = "";
        [XmlAttribute]
        public string path = "";
    }

    /// <summary>
    /// The input side: the layout of the general data report, the input reports (by the bytes
    /// that tell them apart) and the fields of the descriptor reply.
    /// </summary>
    public class DeviceInput
    {
        [XmlElement("GeneralData")]
        public GeneralData generalData = new GeneralData();
        [XmlArray("Reports"), XmlArrayItem("Report")]
        public List<ReportDefinition> reports = new List<ReportDefinition>();
        [XmlArray("Descriptor"), XmlArrayItem("Field")]
        public List<DescriptorInfo> descriptor = new List<DescriptorInfo>();
    }

    /// <summary>
    /// An input report kind (Name is an InputReport name) and the byte values that mark it.
    /// </summary>
    public class ReportDefinition
    {
        [XmlAttribute]
        public string Name = "";
        [XmlElement("Byte")]
        public List<ReportByte> Bytes = new List<ReportByte>();
    }

    /// <summary>
    /// Byte Byte of a report holds Value (decimal).
    /// </summary>
    public class ReportByte
    {
        [XmlAttribute]
        public byte Byte;
        [XmlAttribute]
        public string Value = "";
    }

    /// <summary>
    /// Where the unit ID, the time stamp and each control sit in the general data report.
    /// </summary>
    public class GeneralData
    {
        [XmlElement("UnitID")]
        public UnitIDByte unitID = new UnitIDByte();
        [XmlElement("TimeStamp")]
        public List<TimeStampByte> TimeStamp = new List<TimeStampByte>();
        [XmlElement("Button")]
        public List<Button> buttons = new List<Button>();
        [XmlElement("Analog")]
        public List<Analog> analogs = new List<Analog>();
        [XmlElement("Scroller")]
        public List<Scroller> scrollers = new List<Scroller>();
        [XmlElement("StringData")]
        public List<StringDataByte> stringDataBytes = new List<StringDataByte>();
    }

    public class UnitIDByte
    {
        [XmlAttribute]
        public byte Byte;
    }

    /// <summary>
    /// Time stamp byte Byte is the Order-th byte of the little-endian time stamp.
    /// </summary>
    public class TimeStampByte
    {
        [XmlAttribute]
        public int Order;
        [XmlAttribute]
        public byte Byte;
    }

    /// <summary>
    /// A key: its control ID, the bit that carries it, its picture group and outline.
    /// </summary>
    public class Button
    {
        [XmlAttribute]
        public ushort cid;
        [XmlAttribute]
        public byte Byte;
        [XmlAttribute]
        public byte Bit;
        [XmlAttribute]
        public string Name = "";
        [XmlAttribute]
        public string Text = "";
        [XmlAttribute]
        public bool GUIinterface = true;
        [XmlAttribute]
        public bool Virtual;
        [XmlAttribute]
        public bool HardwareModeAvaliable;
        [XmlAttribute]
        public string Image = "";
        [XmlAttribute]
        public ushort x1;
        [XmlAttribute]
        public ushort y1;
        [XmlAttribute]
        public ushort x2;
        [XmlAttribute]
        public ushort y2;
    }

    /// <summary>
    /// An analog control; Val > -1 marks one byte of a multi-byte value.
    /// </summary>
    public class Analog
    {
        [XmlAttribute]
        public ushort CID;
        [XmlAttribute]
        public byte Byte;
        [XmlAttribute]
        public bool GUIinterface = true;
        [XmlAttribute]
        public int Cal;
        [XmlAttribute]
        public int Val = -1;
        [XmlAttribute]
        public string Name = "";
        [XmlAttribute]
        public string Image = "";
        [XmlAttribute]
        public ushort x1;
        [XmlAttribute]
        public ushort y1;
        [XmlAttribute]
        public ushort x2;
        [XmlAttribute]
        public ushort y2;
    }

    public class Scroller
    {
        [XmlAttribute]
        public ushort CID;
        [XmlAttribute]
        public byte Byte;
        [XmlAttribute]
        public bool GUIinterface = true;
        [XmlAttribute]
        public int Val = -1;
        [XmlAttribute]
        public string Name = "";
        [XmlAttribute]
        public string Image = "";
        [XmlAttribute]
        public ushort x1;
        [XmlAttribute]
        public ushort y1;
        [XmlAttribute]
        public ushort x2;
        [XmlAttribute]
        public ushort y2;
    }

    /// <summary>
    /// A string input (reader data) control.
    /// </summary>
    public class StringDataByte
    {
        [XmlAttribute]
        public ushort CID;
        [XmlAttribute]
        public byte Byte;
        [XmlAttribute]
        public string Name = "";
        [XmlAttribute]
        public string Value = "";
    }

    /// <summary>
    /// The output side: the report ID byte and value every output report starts with, and the
    /// output reports. The reports the device model code reads directly are fields; every other
    /// child element of Output is a report named after the element (Reports).
    /// </summary>
    public class DeviceOutput
    {
        [XmlAttribute]
        public byte IDByte;
        [XmlAttribute]
        public byte Value;

        public OutputReportType SetLed = new OutputReportType();
        public OutputReportType SetDigOutput = new OutputReportType();
        public OutputReportType SendJoy = new OutputReportType();
        public OutputReportType BeepKeyPress = new OutputReportType();
        public OutputReportType SetBacklight = new OutputReportType();
        public OutputReportType SetBacklightP3 = new OutputReportType();
        public OutputReportType WriteLCD = new OutputReportType();
        public OutputReportType SendDescriptor = new OutputReportType();
        public OutputReportType SetUID = new OutputReportType();

        /// <summary>
        /// The other reports, each an element named after its OutputReport name holding
        /// CommandBytes and ControlBytes elements.
        /// </summary>
        [XmlAnyElement]
        public XmlElement[] Reports = new XmlElement[0];
    }

    /// <summary>
    /// An output report: fixed command bytes and the control bytes (one per LED, axis, ...).
    /// </summary>
    public class OutputReportType
    {
        [XmlElement("CommandBytes")]
        public List<CommandByte> CommandBytes = new List<CommandByte>();
        [XmlElement("ControlBytes")]
        public List<ControlByte> ControlBytes = new List<ControlByte>();
    }

    /// <summary>
    /// Byte Byte of the report is Value.
    /// </summary>
    public class CommandByte
    {
        [XmlAttribute]
        public int Byte = -1;
        [XmlAttribute]
        public int Value = -1;
    }

    /// <summary>
    /// A control driven through an output report: its control ID, byte and bit (or Value), and
    /// its picture group and outline.
    /// </summary>
    public class ControlByte
    {
        [XmlAttribute]
        public ushort Cid;
        [XmlAttribute]
        public byte Byte;
        [XmlAttribute]
        public byte Bit;
        [XmlAttribute]
        public int Value;
        [XmlAttribute]
        public int Layer;
        [XmlAttribute]
        public string Name = "";
        [XmlAttribute]
        public string Image = "";
        [XmlAttribute]
        public ushort x1;
        [XmlAttribute]
        public ushort y1;
        [XmlAttribute]
        public ushort x2;
        [XmlAttribute]
        public ushort y2;
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace MWLib
{
    public static partial class MW
    {
        #region Device definitions
        /// <summary>
        /// Name of the device model that has a mode with this PID, from the definitions under
        /// DEVDIRPATH; "" when none has.
        /// </summary>
        public static string GetDeviceName(int pid)
        {
            XElement device = FindDefinition(pid);
            if (device == null || device.Attribute("Name") == null)
                return "";
            return device.Attribute("Name").Value;
        }

        /// <summary>
        /// For a PID whose mode is a hardware mode (HardwareMode/HW), the device type of that
        /// model (1: an MW2 keypad in hardware mode, 2: a PI3 one); -1 for any other PID.
        /// </summary>
        public static int isMW2HWModeDev(int pid)
        {
            XElement device = FindDefinition(pid);
            if (device == null)
                return -1;
            foreach (XElement mode in device.Elements("Modes").Elements("Mode"))
            {
                if (mode.Attribute("PID") != null && mode.Attribute("PID").Value == pid.ToString())
                {
                    DeviceMode dm;
                    if (mode.Attribute("Name") != null && Enum.TryParse(mode.Attribute("Name").Value, out dm) && dm == DeviceMode.HardwareMode)
                    {
                        return device.Attribute("Type") == null ? -1 : Convert.ToInt32(device.Attribute("Type").Value);
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// The root of the first definition under DEVDIRPATH with a mode of this PID.
        /// </summary>
        private static XElement FindDefinition(int pid)
        {
            if (!Directory.Exists(DEVDIRPATH))
                return null;
            foreach (string file in Directory.GetFiles(DEVDIRPATH, "*.xml", SearchOption.AllDirectories))
            {
                XElement device = XElement.Load(file);
                foreach (XElement mode in device.Elements("Modes").Elements("Mode"))
                {
                    if (mode.Attribute("PID") != null && mode.Attribute("PID").Value == pid.ToString())
                        return device;
                }
            }
            return null;
        }

        /// <summary>
        /// The output report table: every output report of the definition by name (the sections
        /// of Device.output and the other elements under Output) with its command and control
        /// bytes.
        /// </summary>
        public static void GetOutputReportsFromConfig(Device device, ref SortedList<string, OutputBytes> outputReports)
        {
            foreach (FieldInfo f in typeof(DeviceOutput).GetFields())
            {
                if (f.FieldType != typeof(OutputReportType))
                    continue;
                OutputReportType section = (OutputReportType)f.GetValue(device.output);
                if (section == null)
                    continue;
                OutputBytes ob = new OutputBytes();
                foreach (CommandByte cb in section.CommandBytes)
                    ob.CommandBytes.Add(new OutputCommandBytes() { Byte = cb.Byte, Value = cb.Value });
                foreach (ControlByte cb in section.ControlBytes)
                    ob.ControlBytes.Add(new OutputControlBytes() { Name = cb.Name, Byte = cb.Byte, Value = cb.Value });
                outputReports[f.Name] = ob;
            }
            foreach (XmlElement report in device.output.Reports)
            {
                OutputBytes ob = new OutputBytes();
                foreach (XmlElement e in report.ChildNodes.OfType<XmlElement>())
                {
                    if (e.Name == "CommandBytes")
                        ob.CommandBytes.Add(new OutputCommandBytes() { Byte = IntAttribute(e, "Byte", -1), Value = IntAttribute(e, "Value", -1) });
                    else if (e.Name == "ControlBytes")
                        ob.ControlBytes.Add(new OutputControlBytes() { Name = e.GetAttribute("Name"), Byte = IntAttribute(e, "Byte", 0), Value = IntAttribute(e, "Value", 0) });
                }
                outputReports[report.Name] = ob;
            }
        }

        private static int IntAttribute(XmlElement e, string name, int absent)
        {
            return e.HasAttribute(name) ? Convert.ToInt32(e.GetAttribute(name)) : absent;
        }

        /// <summary>
        /// The input report table: report name to (byte index to the value that marks it).
        /// </summary>
        public static void GetInputReportsFromConfig(Device device, ref SortedList<string, SortedList<byte, string>> inputReports)
        {
            foreach (ReportDefinition report in device.input.reports)
            {
                SortedList<byte, string> bytes = new SortedList<byte, string>();
                foreach (ReportByte rb in report.Bytes)
                    bytes[rb.Byte] = rb.Value;
                inputReports[report.Name] = bytes;
            }
        }

        /// <summary>
        /// The named fields of the device's descriptor reply.
        /// </summary>
        public static void GetDescriptorDataFromConfig(Device device, ref List<DescriptorInfo> descriptors)
        {
            foreach (DescriptorInfo di in device.input.descriptor)
                descriptors.Add(new DescriptorInfo() { Name = di.Name, Byte = di.Byte, Bit = di.Bit });
        }

        /// <summary>
        /// The kind of an input report: the first report of the table (in name order) whose
        /// marking bytes all hold their values in data; Unknown when none matches.
        /// </summary>
        public static InputReport GetInputReportType(SortedList<string, SortedList<byte, string>> inputReports, byte[] data)
        {
            if (inputReports == null || data == null)
                return InputReport.Unknown;
            foreach (KeyValuePair<string, SortedList<byte, string>> report in inputReports)
            {
                InputReport type;
                if (!Enum.TryParse(report.Key, out type))
                    continue;
                bool match = report.Value.Count > 0;
                foreach (KeyValuePair<byte, string> b in report.Value)
                {
                    if (b.Key >= data.Length || data[b.Key] != Convert.ToByte(b.Value))
                    {
                        match = false;
                        break;
                    }
                }
                if (match)
                    return type;
            }
            return InputReport.Unknown;
        }

        public static InputReport GetInputReportType(Device device, byte[] data)
        {
            SortedList<string, SortedList<byte, string>> inputReports = new SortedList<string, SortedList<byte, string>>();
            GetInputReportsFromConfig(device, ref inputReports);
            return GetInputReportType(inputReports, data);
        }
        #endregion

        #region Images
        /// <summary>
        /// Path (as the definition gives it) of the device picture of the definition in this
        /// device folder; "" when there is none.
        /// </summary>
        public static string LookupDeviceImage(string deviceFolderPath)
        {
            if (string.IsNullOrEmpty(deviceFolderPath) || !Directory.Exists(deviceFolderPath))
                return "";
            foreach (string file in Directory.GetFiles(deviceFolderPath, "*.xml", SearchOption.AllDirectories))
            {
                XElement device = XElement.Load(file);
                foreach (XElement image in device.Elements("Images").Elements("Image"))
                {
                    string group = image.Attribute("groupID") == null ? "" : image.Attribute("groupID").Value;
                    if ((group == "" || group == "other") && image.Attribute("name") != null && image.Attribute("name").Value == "device")
                        return image.Attribute("path").Value;
                }
            }
            return "";
        }

        /// <summary>
        /// Full path of an image of a device folder.
        /// </summary>
        public static string ValidateImagePath(string deviceFolderPath, string imagePath)
        {
            return ResolveImagePath(imagePath, deviceFolderPath);
        }

        /// <summary>
        /// Full path of an image of a definition; null while the device folder is not known yet.
        /// </summary>
        public static string ValidateImagePath2(string imagePath, string deviceFolderPath)
        {
            if (string.IsNullOrEmpty(deviceFolderPath))
                return null;
            return ResolveImagePath(imagePath, deviceFolderPath);
        }

        /// <summary>
        /// A rooted path is kept; a relative one is taken from the device folder, or from a
        /// subfolder of it that holds a file of that name. Separators are the system's, as image
        /// loading does not map them.
        /// </summary>
        private static string ResolveImagePath(string imagePath, string deviceFolderPath)
        {
            if (string.IsNullOrEmpty(imagePath))
                return imagePath;
            string path = imagePath.Replace('\\', Path.DirectorySeparatorChar);
            string folder = (deviceFolderPath ?? "").Replace('\\', Path.DirectorySeparatorChar);
            if (Path.IsPathRooted(path) && File.Exists(path))
                return path;
            string combined = Path.Combine(folder, path);
            if (!File.Exists(combined) && Directory.Exists(folder))
            {
                string[] found = Directory.GetFiles(folder, Path.GetFileName(path), SearchOption.AllDirectories);
                if (found.Length > 0)
                    return found[0];
            }
            return combined;
        }
        #endregion
    }
}

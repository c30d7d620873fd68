/*
 * Builds the byte layouts of output reports for X-keys devices and for devices described by
 * MWLib.Device, and reads single fields from a device's descriptor report. Each LookupOutputReport
 * overload returns a SortedList that maps byte offsets to values. Every list starts from the
 * report ID and the configured command bytes, then adds bytes taken from the device's control
 * lists, from the config XML at ConfigPath, or from the caller's values. GetDeviceDescriptor
 * copies the SendDescriptor layout into a zeroed buffer and writes it. It then polls reads until
 * the descriptor marker byte appears and decodes the requested field. The code shares static
 * state: PIEdevices indexed by DevID, the PIEHIDerror code, XKdevices, descriptorReadError and
 * pattifversion.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Windows.Forms;
using MWLib;
using PIEHid32Net;
using Interfaces;
using MW = MWLib.MW;
using Device = MWLib.Device;
using InputReport = MWLib.InputReport;
using OutputBytes = MWLib.OutputBytes;
using XKDevice = MWLib.XKDevice;

namespace MW3r
{
	public partial class FormMain : Form, PIEDataHandler, PIEErrorHandler, MW3
	{
		#region "XK"
		//Get XK Device Descriptor
		public static int GetDeviceDescriptor(XKDevice xkd, string DescName)
		{
			// The result is -1 when the device or its DevID is missing, when the write or read
			// fails or times out, or when no descriptor entry matches DescName; otherwise it is a
			// bit (0 or 1) or a whole byte of the reply.
			if (xkd == null) return -1;
			int DevID = xkd.DevID;
			if (DevID == -1) return -1;
			int desc = -1;
			int timer = 0;
			byte[] rID = new byte[2];
			// Both buffers take their sizes from the device, so every offset from
			// LookupOutputReport must be below WriteLength, and the marker and field offsets must
			// be below ReadLength.
			byte[] requestReport = new byte[PIEdevices[DevID].WriteLength];
			byte[] descVal = new byte[PIEdevices[DevID].ReadLength];
			SortedDictionary<string, string> UnitIDData = new SortedDictionary<string, string>();
			List<DescriptorInfo> DescriptorData = new List<DescriptorInfo>();
			// rID holds the offset and the expected value that mark a descriptor reply. If there
			// are several entries, the last one wins; if there are none, both stay 0 and the wait
			// loop compares descVal[0] with 0.
			if (xkd.InputType.InputReport.ContainsKey(InputReport.Descriptor.ToString()))
			{
				foreach (KeyValuePair<byte, string> item in xkd.InputType.InputReport[InputReport.Descriptor.ToString()])
				{
					rID[0] = item.Key;
					rID[1] = Convert.ToByte(item.Value);
				}
			}
			// Offsets that are not in the list stay 0 in the request array.
			SortedList<byte, byte> outputdata = LookupOutputReport(xkd, OutputReport.SendDescriptor);
			foreach (var item in outputdata)
			{
				requestReport[item.Key] = item.Value;
			}
			// The two read flags change only for a request that begins 0x00, 0xD6, and every
			// return after this point puts them back.
			bool originalCallNever = PIEdevices[DevID].callNever;
			bool originalSuppressDup = PIEdevices[DevID].suppressDuplicateReports;
			if (requestReport[0] == 0x00 && requestReport[1] == 0xD6)
			{
				PIEdevices[DevID].callNever = true;
				PIEdevices[DevID].suppressDuplicateReports = false;
			}
			PIEdevices[DevID].WriteData(requestReport);
			// PIEHIDerror is the shared status checked after the write; a value of 408 stops the
			// method before any read.
			if (PIEHIDerror == 408)
			{
				if (requestReport[0] == 0x00 && requestReport[1] == 0xD6)
				{
					PIEdevices[DevID].callNever = originalCallNever;
					PIEdevices[DevID].suppressDuplicateReports = originalSuppressDup;
				}
				return -1;
			}
			
			int rstatus = PIEdevices[DevID].BlockingReadData(ref descVal, 100);
			bool TimedOut = false;
			// timer adds 1 for each report without the marker and 100 for each status 304. The
			// loop gives up after 3001 non-matching reports or 31 results of 304 in a row (31 ×
			// 100 = 3100 > 3000); mixed results add up the same way.
			while ((rstatus == 0 && descVal[rID[0]] != rID[1]) || rstatus == 304)
			{
				if (rstatus == 304)
				{
					timer += 99;
				}
				timer += 1;
				if (timer > 3000)
				{
					// After it gives up, ReadLast refills descVal and its status replaces rstatus.
					// TimedOut still forces -1 unless the error check below returns first.
					rstatus = PIEdevices[DevID].ReadLast(ref descVal);
					TimedOut = true;
					break;
				}
				rstatus = PIEdevices[DevID].BlockingReadData(ref descVal, 100);
			}
			if (rstatus == 307 || PIEHIDerror == 309 || PIEHIDerror == 408)
			{
				if (requestReport[0] == 0x00 && requestReport[1] == 0xD6)
				{
					PIEdevices[DevID].callNever = originalCallNever;
					PIEdevices[DevID].suppressDuplicateReports = originalSuppressDup;
				}
				// The assignment also sets the shared PIEHIDerror to -1 before returning it.
				return PIEHIDerror = -1;
			}
			if (TimedOut)
			{
				if (requestReport[0] == 0x00 && requestReport[1] == 0xD6)
				{
					PIEdevices[DevID].callNever = originalCallNever;
					PIEdevices[DevID].suppressDuplicateReports = originalSuppressDup;
				}
				return -1;
			}
			// All entries are scanned, so the last entry named DescName decides the result.
			// Example: Bit 3 gives the mask 8, and a reply byte of 0x0C yields 1.
			foreach (DescriptorInfo item in xkd.DescriptorData)
			{
				if (DescName == item.Name)
				{
					if (item.Bit > -1)
					{
						if ((descVal[item.Byte] & (byte)Math.Pow(2, item.Bit)) != 0)
						{
							desc = 1;
						}
						else
						{
							desc = 0;
						}
					}
					else desc = descVal[item.Byte];
				}
				else if (DescName == "UnitID")
				{
					// For "UnitID", any entry with a different name reads the byte at unitIDByte,
					// so the device needs at least one descriptor entry.
					desc = descVal[xkd.unitIDByte];
				}
			}
			if (requestReport[0] == 0x00 && requestReport[1] == 0xD6)
			{
				PIEdevices[DevID].callNever = originalCallNever;
				PIEdevices[DevID].suppressDuplicateReports = originalSuppressDup;
			}
			return desc;
		}
		#endregion

		#region "XK Output Reports"
		//Lookup Output Report
		private static SortedList<byte, byte> LookupOutputReport(XKDevice xkd, List<int> CID, OutputReport r)
		{
			// Each overload begins the same way: the report ID goes at its offset, then each
			// command byte whose Byte and Value are both non-negative is added. SortedList.Add
			// throws on a repeated offset, so the configured offsets must differ from one another.
			SortedList<byte, byte> OutputData = new SortedList<byte, byte>();
			OutputData.Add(xkd.OutputType.ReportIDByte, xkd.OutputType.ReportValue);
			foreach (KeyValuePair<string, OutputBytes> rep in xkd.OutputType.OutputReport)
			{
				if (rep.Key == r.ToString())
				{
					foreach (OutputCommandBytes cmdbyte in rep.Value.CommandBytes)
					{
						if (cmdbyte.Byte > -1 && cmdbyte.Value > -1)
						{
							OutputData.Add((byte)cmdbyte.Byte, (byte)cmdbyte.Value);
						}
					}
				}
			}
			// Bits of the listed LEDs that share a byte are added together. For example, bits 0
			// and 2 give 1 + 4 = 5, and they add onto a command value already at that offset. An
			// empty CID sets no LEDs.
			if (r == OutputReport.SetLed)
			{
				foreach (XKLed led in xkd.XKControl.XKled)
				{
					if (CID.Count() > 0 && CID.Contains((int)led.CID))
					{
						byte ByteAddress = (byte)led.Byte;
						byte Bit = (byte)Math.Pow(2, led.Bit);
						if (!OutputData.ContainsKey(ByteAddress))
						{
							OutputData.Add(ByteAddress, Bit);
						}
						else
						{
							OutputData[ByteAddress] = (byte)(OutputData[ByteAddress] + Bit);
						}
					}
				}
			}
			else if (r == OutputReport.SetDigital)
			{
				// SetDigital builds its bits the same way as SetLed, but over the digital outputs.
				foreach (XKDigiOut dout in xkd.XKControl.XKdigiout)
				{
					if (CID.Count() > 0 && CID.Contains((int)dout.CID))
					{
						byte ByteAddress = (byte)dout.Byte;
						byte Bit = (byte)Math.Pow(2, dout.Bit);
						if (!OutputData.ContainsKey(ByteAddress))
						{
							OutputData.Add(ByteAddress, Bit);
						}
						else
						{
							OutputData[ByteAddress] = (byte)(OutputData[ByteAddress] + Bit);
						}
					}
				}
			}
			//Neighbor LED
			else if (r == OutputReport.NeighborLED)
			{
				// The config file is loaded and searched for Output/<report name>/ControlBytes
				// elements in document order.
				XElement xdoc = XElement.Load(xkd.ConfigPath);
				IEnumerable<XElement> xoutput =
				from c in xdoc.Elements("Output").
				Elements(r.ToString()).
				Elements("ControlBytes")
				select c;
				for (int i = 0; i < xoutput.Count(); i++)
				{
					byte cbyte = Convert.ToByte(xoutput.ElementAt(i).Attribute("Byte").Value);
					// The i-th element receives CID[i] cast to a byte (300 becomes 44), so CID
					// needs at least as many entries as there are elements. Offsets that are
					// already used are skipped.
					byte cleds = (byte)CID[i];
					if (!OutputData.ContainsKey(cbyte))
					{
						OutputData.Add(cbyte, cleds);
					}
					else continue;
				}
			}
			//Neighbor LED 2
			else if (r == OutputReport.NeighborLED2)
			{
				// NeighborLED2 works like NeighborLED but reads its own element in the config.
				XElement xdoc = XElement.Load(xkd.ConfigPath);
				IEnumerable<XElement> xoutput =
				from c in xdoc.Elements("Output").
				Elements(r.ToString()).
				Elements("ControlBytes")
				select c;
				for (int i = 0; i < xoutput.Count(); i++)
				{
					byte cbyte = Convert.ToByte(xoutput.ElementAt(i).Attribute("Byte").Value);
					byte cleds = (byte)CID[i];
					if (!OutputData.ContainsKey(cbyte))
					{
						OutputData.Add(cbyte, cleds);
					}
					else continue;
				}
			}
			// The values follow the command bytes, one byte each.
			else if (r == OutputReport.LEDINTENSITY || r == OutputReport.INCREMENTALINTENSITY)
			{
				foreach (int value in CID)
				{
					// Each value goes one past the highest offset so far. With offsets 0 to 2 in
					// use, values {10, 20} land at 3 and 4.
					OutputData.Add((byte)(OutputData.Keys.Last() + 1), (byte)value);
				}
			}
			return OutputData;
		}

		/// <summary>
		/// This overload handles backlight reports, where state is the byte written for backlights
		/// that have no control ID or that follow an index.
		/// </summary>
		private static SortedList<byte, byte> LookupOutputReport(XKDevice xkd, List<int> CID, byte state, OutputReport r)
		{
			SortedList<byte, byte> OutputData = new SortedList<byte, byte>();
			OutputData.Add(xkd.OutputType.ReportIDByte, xkd.OutputType.ReportValue);
			foreach (KeyValuePair<string, OutputBytes> rep in xkd.OutputType.OutputReport)
			{
				if (rep.Key == r.ToString())
				{
					foreach (OutputCommandBytes cmdbyte in rep.Value.CommandBytes)
					{
						if (cmdbyte.Byte > -1 && cmdbyte.Value > -1)
						{
							OutputData.Add((byte)cmdbyte.Byte, (byte)cmdbyte.Value);
						}
					}
				}
			}
			if (r == OutputReport.Backlight)
			{
				// An empty CID returns a new empty list, which drops even the report ID and the
				// command bytes.
				if (CID.Count() > 0)
				{
					foreach (XKBacklight backlight in xkd.XKControl.XKbacklight)
					{
						// The first backlight with a positive, listed CID writes its Val and ends
						// the loop. Entries with CID ≤ 0 that come before it receive state at
						// their byte, and later entries are not visited.
						if (backlight.CID > 0 && CID.Contains((int)backlight.CID))
						{
							byte ByteAddress = (byte)backlight.Byte;
							byte val = (byte)backlight.Val;
							if (!OutputData.ContainsKey(ByteAddress))
							{
								OutputData.Add(ByteAddress, val);
							}
							break;
						}
						else if (backlight.CID <= 0)
						{
							byte ByteAddress2 = (byte)backlight.Byte;
							if (!OutputData.ContainsKey(ByteAddress2))
							{
								OutputData.Add(ByteAddress2, state);
							}
						}
					}
				}
				else
				{
					OutputData = new SortedList<byte, byte>();
				}
				return OutputData;
			}
			else if (r == OutputReport.NeighborLightControl)
			{
				if (CID.Count() > 0)
				{
					foreach (XKBacklight backlight in xkd.XKControl.XKbacklight)
					{
						if (backlight.CID > 0 && CID.Contains((int)backlight.CID))
						{
							byte ByteAddress = (byte)backlight.Byte;
							// Bits of the listed backlights are added per byte, as for SetLed.
							// Entries with CID ≤ 0 are ignored.
							byte Bit = (byte)Math.Pow(2, backlight.Bit);
							if (!OutputData.ContainsKey(ByteAddress))
							{
								OutputData.Add(ByteAddress, Bit);
							}
							else
							{
								OutputData[ByteAddress] = (byte)(OutputData[ByteAddress] + Bit);
							}
						}
					}
				}
				return OutputData;
			}
			// The backlight's index (Val) and the state follow the command bytes.
			else if (r == OutputReport.BACKLIGHT_INT)
			{
				foreach (XKBacklight backlight in xkd.XKControl.XKbacklight)
				{
					// There is no empty-CID check here, so an empty CID appends nothing but keeps
					// the report ID and the command bytes. Two matching backlights append four
					// bytes.
					if (CID.Contains((int)backlight.CID))
					{
						OutputData.Add((byte)(OutputData.Keys.Last() + 1), (byte)backlight.Val);
						OutputData.Add((byte)(OutputData.Keys.Last() + 1), state);
					}
				}
				return OutputData;
			}
			else return OutputData;
		}

		/// <summary>
		/// Here color is the value for Color elements and AllON selects the pattern for the
		/// remaining elements of the config.
		/// </summary>
		private static SortedList<byte, byte> LookupOutputReport(XKDevice xkd, byte color, byte AllON, OutputReport r)
		{
			SortedList<byte, byte> OutputData = new SortedList<byte, byte>();
			OutputData.Add(xkd.OutputType.ReportIDByte, xkd.OutputType.ReportValue);
			foreach (KeyValuePair<string, OutputBytes> rep in xkd.OutputType.OutputReport)
			{
				if (rep.Key == r.ToString())
				{
					foreach (OutputCommandBytes cmdbyte in rep.Value.CommandBytes)
					{
						if (cmdbyte.Byte > -1 && cmdbyte.Value > -1)
						{
							OutputData.Add((byte)cmdbyte.Byte, (byte)cmdbyte.Value);
						}
					}
				}
			}
			if (r == OutputReport.BarLight)
			{
				XElement xdoc = XElement.Load(xkd.ConfigPath);
				IEnumerable<XElement> xoutput =
				from c in xdoc.Elements("Output").
				Elements(r.ToString()).
				Elements("ControlBytes")
				select c;
				// When AllON is 1, every non-Color element adds its 2^Bit mask to its byte. For
				// example, Bit values 1 and 3 on one byte give 2 + 8 = 10. An AllON other than 0
				// or 1 adds only the command bytes.
				if (AllON == 1)
				{
					foreach (XElement item in xoutput)
					{
						if (item.Attribute("Name").Value == "Color")
						{
							byte ByteAddress1 = Convert.ToByte(item.Attribute("Byte").Value);
							if (!OutputData.ContainsKey(ByteAddress1))
							{
								OutputData.Add(ByteAddress1, color);
							}
						}
						else
						{
							byte ByteAddress = Convert.ToByte(item.Attribute("Byte").Value);
							byte Bit = Convert.ToByte(Math.Pow(2, Convert.ToDouble(item.Attribute("Bit").Value)));
							if (!OutputData.ContainsKey(ByteAddress))
							{
								OutputData.Add(ByteAddress, Bit);
							}
							else
							{
								OutputData[ByteAddress] = (byte)(OutputData[ByteAddress] + Bit);
							}
						}
					}
				}
				else if (AllON == 0)
				{
					// When AllON is 0, the non-Color offsets get 0; adding 0 to an offset already
					// present leaves it unchanged.
					foreach (XElement item in xoutput)
					{
						if (item.Attribute("Name").Value == "Color")
						{
							byte ByteAddress1 = Convert.ToByte(item.Attribute("Byte").Value);
							if (!OutputData.ContainsKey(ByteAddress1))
							{
								OutputData.Add(ByteAddress1, color);
							}
						}
						else
						{
							byte ByteAddress = Convert.ToByte(item.Attribute("Byte").Value);
							byte val = 0x00;
							if (!OutputData.ContainsKey(ByteAddress))
							{
								OutputData.Add(ByteAddress, val);
							}
							else
							{
								OutputData[ByteAddress] = (byte)(OutputData[ByteAddress] + val);
							}
						}
					}
				}
			}
			// The bank (color) and the rows (AllON, a bit a row) follow the command bytes.
			else if (r == OutputReport.LEDBACKLIGHTROWS)
			{
				OutputData.Add((byte)(OutputData.Keys.Last() + 1), color);
				OutputData.Add((byte)(OutputData.Keys.Last() + 1), AllON);
			}
			return OutputData;
		}

		/// <summary>
		/// This overload places one caller byte, val, at offsets that depend on the report type.
		/// </summary>
		private static SortedList<byte, byte> LookupOutputReport(XKDevice xkd, byte val, OutputReport r)
		{
			SortedList<byte, byte> OutputData = new SortedList<byte, byte>();
			OutputData.Add(xkd.OutputType.ReportIDByte, xkd.OutputType.ReportValue);
			foreach (KeyValuePair<string, OutputBytes> rep in xkd.OutputType.OutputReport)
			{
				if (rep.Key == r.ToString())
				{
					foreach (OutputCommandBytes cmdbyte in rep.Value.CommandBytes)
					{
						if (cmdbyte.Byte > -1 && cmdbyte.Value > -1)
						{
							OutputData.Add((byte)cmdbyte.Byte, (byte)cmdbyte.Value);
						}
					}
				}
			}
			if (r == OutputReport.Keyswitch)
			{
				// If no "Option" control byte exists, offset 0 is used; if several exist, the last
				// one wins.
				byte control = new byte();
				foreach (KeyValuePair<string, OutputBytes> rep in xkd.OutputType.OutputReport)
				{
					if (rep.Key == r.ToString())
					{
						foreach (OutputControlBytes ctl in rep.Value.ControlBytes)
						{
							if (ctl.Name == "Option")
							{
								control = (byte)ctl.Byte;
							}
						}
					}
				}
				OutputData.Add(control, val);
				return OutputData;
			}
			else if (r == OutputReport.EncoderLed)
			{
				XElement xdoc = XElement.Load(xkd.ConfigPath);
				IEnumerable<XElement> xoutput =
				from c in xdoc.Elements("Output").
				Elements(r.ToString()).
				Elements("ControlBytes")
				select c;
				foreach (XElement item in xoutput)
				{
					// A val of 1 writes each element's bit mask and 0 writes 0x00; any other val
					// adds nothing. A repeated offset makes Add throw.
					if (val == 1)
					{
						OutputData.Add(Convert.ToByte(item.Attribute("Byte").Value), Convert.ToByte(Math.Pow(2, Convert.ToDouble(item.Attribute("Bit").Value))));
					}
					else if (val == 0)
					{
						OutputData.Add(Convert.ToByte(item.Attribute("Byte").Value), 0x00);
					}
				}
			}
			else if (r == OutputReport.EncoderConfig)
			{
				foreach (KeyValuePair<string, OutputBytes> rep in xkd.OutputType.OutputReport)
				{
					if (rep.Key == r.ToString())
					{
						foreach (OutputControlBytes ctl in rep.Value.ControlBytes)
						{
							if (ctl.Name == "Option")
							{
								// Only values from 49 to 60 are written; outside that range, the
								// list holds just the report ID and the command bytes. The indexer
								// overwrites an offset already present.
								if (val >= 49 && val <= 60)
								{
									OutputData[(byte)ctl.Byte] = val;
								}
							}
						}
					}
				}
			}
			else if (r == OutputReport.ActiveBarLight)
			{
				XElement xdoc = XElement.Load(xkd.ConfigPath);
				IEnumerable<XElement> xoutput =
				from c in xdoc.Elements("Output").
				Elements(r.ToString()).
				Elements("ControlBytes")
				select c;
				foreach (XElement item in xoutput)
				{
					// The same val is written at every listed offset.
					OutputData.Add(Convert.ToByte(item.Attribute("Byte").Value), val);
				}
			}
			else if (r == OutputReport.DisplayEnable)
			{
				byte ByteAddress = 0x00;
				byte optionValue = 0x00;
				string option = null;
				// Any value other than 1 selects "Disable". If the option name is not found, optionValue
				// stays 0x00 and is written at the "Option" offset.
				if (val == 1)
					option = "Enable";
				else
					option = "Disable";
				foreach (KeyValuePair<string, OutputBytes> rep in xkd.OutputType.OutputReport)
				{
					if (rep.Key == r.ToString())
					{
						foreach (OutputControlBytes ctl in rep.Value.ControlBytes)
						{
							if (ctl.Name == "Option")
							{
								ByteAddress = (byte)ctl.Byte;
							}
							if (ctl.Name == option)
							{
								optionValue = (byte)ctl.Value;
							}
						}
					}
				}
				OutputData.Add(ByteAddress, optionValue);
			}
				//Display image
			else if (r == OutputReport.ImageFragment)
			{
				XElement xdoc = XElement.Load(xkd.ConfigPath);
				IEnumerable<XElement> xoutput =
				from c in xdoc.Elements("Output").
				Elements(r.ToString()).
				Elements("ControlBytes")
				select c;
				foreach (XElement item in xoutput)
				{
					// As with ActiveBarLight, every listed offset receives val.
					OutputData.Add(Convert.ToByte(item.Attribute("Byte").Value), val);
				}
			}
			// The value follows the command bytes.
			else if (r == OutputReport.CONTROLBEEP || r == OutputReport.SHOWPRESAVEDMESSAGE || r == OutputReport.DISABLEENABLEREADER)
			{
				OutputData.Add((byte)(OutputData.Keys.Last() + 1), val);
			}
			return OutputData;
		}

		/// <summary>
		/// This is the plain layout: only the report ID and the command bytes. The XK
		/// GetDeviceDescriptor uses it for its request.
		/// </summary>
		private static SortedList<byte, byte> LookupOutputReport(XKDevice xkd, OutputReport r)
		{
			SortedList<byte, byte> OutputData = new SortedList<byte, byte>();
			OutputData.Add(xkd.OutputType.ReportIDByte, xkd.OutputType.ReportValue);
			foreach (KeyValuePair<string, OutputBytes> rep in xkd.OutputType.OutputReport)
			{
				if (rep.Key == r.ToString())
				{
					foreach (OutputCommandBytes cmdbyte in rep.Value.CommandBytes)
					{
						if (cmdbyte.Byte > -1 && cmdbyte.Value > -1)
						{
							OutputData.Add((byte)cmdbyte.Byte, (byte)cmdbyte.Value);
						}
					}
				}
			}
			return OutputData;
		}

		/// <summary>
		/// The layout comes from the first connected device in XKdevices with this PID. modifier
		/// goes at the modifier offset, and each HID code goes at the matching HID offset.
		/// </summary>
		private static SortedList<byte, byte> LookupOutputReport(int PID, List<string> HIDcodes, byte modifier, OutputReport r)
		{
			SortedList<byte, byte> OutputData = new SortedList<byte, byte>();
			List<string> HIDoffsets = new List<string>();
			sbyte ModifierByte = -1;
			foreach (XKDevice xkd in XKdevices)
			{
				// Only the first connected device with this PID is used. If none matches,
				// OutputData stays empty and ModifierByte stays -1, which becomes offset 255 when
				// cast below.
				if (xkd.PID == PID && xkd.DevID >= 0)
				{
					OutputData.Add(xkd.OutputType.ReportIDByte, xkd.OutputType.ReportValue);
					foreach (KeyValuePair<string, OutputBytes> rep in xkd.OutputType.OutputReport)
					{
						if (rep.Key == r.ToString())
						{
							foreach (OutputCommandBytes cmdbyte in rep.Value.CommandBytes)
							{
								if (cmdbyte.Byte > -1 && cmdbyte.Value > -1)
								{
									OutputData.Add((byte)cmdbyte.Byte, (byte)cmdbyte.Value);
								}
							}
						}
					}
					if (r == OutputReport.KeyAction)
					{
						XElement xdoc = XElement.Load(xkd.ConfigPath);
						IEnumerable<XElement> xoutput =
						from c in xdoc.Elements("Output").
						Elements(r.ToString()).
						Elements("ControlBytes")
						select c;
						foreach (XElement item in xoutput)
						{
							// Elements whose Name contains "HID" give the key offsets in document
							// order; any other element sets the modifier offset, and the last such
							// element wins.
							if (item.Attribute("Name").Value.Contains("HID"))
							{
								HIDoffsets.Add(item.Attribute("Byte").Value);
							}
							else
							{
								// Convert.ToSByte throws for offsets above 127.
								ModifierByte = Convert.ToSByte(item.Attribute("Byte").Value);
							}
						}
					}
					break;
				}
			}
			OutputData.Add((byte)ModifierByte, modifier);
			// HIDcodes[i] goes at HIDoffsets[i] and is parsed as a decimal string. For example,
			// codes {"4","5"} with offsets {"3","4"} set byte 3 = 4 and byte 4 = 5. More codes
			// than offsets throws, and fewer leaves the extra offsets unset.
			for (int i = 0; i < HIDcodes.Count(); i++)
			{
				OutputData.Add(Convert.ToByte(HIDoffsets[i]), Convert.ToByte(HIDcodes[i]));
			}
			return OutputData;
		}

		#endregion

		/// <summary>
		/// For a Device, the ID byte and value come from device.output, and only SendDescriptor
		/// adds its command bytes, with no check for negative values.
		/// </summary>
		private static SortedList<byte, byte> LookupOutputReport(MWLib.Device device, OutputReport r)
		{
			SortedList<byte, byte> OutputData = new SortedList<byte, byte>();
			OutputData.Add(device.output.IDByte, device.output.Value);
			if (r == OutputReport.SendDescriptor)
			{
				foreach (CommandByte cmdbyte in device.output.SendDescriptor.CommandBytes)
				{
					OutputData.Add((byte)cmdbyte.Byte, (byte)cmdbyte.Value);
				}
			}
			return OutputData;
		}

		private static SortedList<byte, byte> LookupOutputReport(MWLib.Device device, int CID, bool state, OutputReport r)
		{
			SortedList<byte, byte> OutputData = new SortedList<byte, byte>();
			OutputData.Add(device.output.IDByte, device.output.Value);
			if (r == OutputReport.SetLed)
			{
				foreach (CommandByte cmdbyte in device.output.SetLed.CommandBytes)
				{
					OutputData.Add((byte)cmdbyte.Byte, (byte)cmdbyte.Value);
				}
				// A control byte is written only when state is true. When state is false, the
				// offset stays absent, so a zeroed buffer carries 0 there.
				foreach (ControlByte ctlbyt in device.output.SetLed.ControlBytes)
				{
					if (ctlbyt.Cid == CID)
					{
						byte ByteAddress = ctlbyt.Byte;
						byte Bit = (byte)Math.Pow(2, ctlbyt.Bit);
						if (state)
							OutputData.Add(ByteAddress, Bit);
					}
				}
			}
			return OutputData;
		}

		private static SortedList<byte, byte> LookupOutputReport(MWLib.Device device, byte val, OutputReport r)
		{
			SortedList<byte, byte> OutputData = new SortedList<byte, byte>();
			OutputData.Add(device.output.IDByte, device.output.Value);
			if (r == OutputReport.SetUID)
			{
				foreach (CommandByte cmdbyte in device.output.SetUID.CommandBytes)
				{
					OutputData.Add((byte)cmdbyte.Byte, (byte)cmdbyte.Value);
				}
				// val is written at every control byte offset of SetUID.
				foreach (ControlByte ctlbyt in device.output.SetUID.ControlBytes)
				{
					OutputData.Add(ctlbyt.Byte, val);
				}
			}
			return OutputData;
		}

        //Get Device Descriptor
		private static int GetDeviceDescriptor(MWLib.Device device, int DevID, string DescName)
		{
			// Unlike the XK version, this one takes DevID from the caller and reads the marker and
			// the field entries from config through MW. Each failure stores a short code in
			// descriptorReadError, and PIEHIDerror is not changed.
			if (device == null) return -1;
			int desc = -1, timer = 0;
            byte[] rID = new byte[2];
			byte[] requestReport = new byte[PIEdevices[DevID].WriteLength];
			byte[] descVal = new byte[PIEdevices[DevID].ReadLength];
			SortedDictionary<string, string> UnitIDData = new SortedDictionary<string, string>();
			SortedList<string, SortedList<byte, string>> inp = new SortedList<string, SortedList<byte, string>>();
			List<DescriptorInfo> DescriptorData = new List<DescriptorInfo>();
			MW.GetInputReportsFromConfig(device, ref inp);
			if (inp.ContainsKey(InputReport.Descriptor.ToString()))
			{
				foreach (KeyValuePair<byte, string> item in inp[InputReport.Descriptor.ToString()])
				{
					rID[0] = item.Key;
					rID[1] = Convert.ToByte(item.Value);
				}
			}
			SortedList<byte, byte> outputdata = LookupOutputReport(device, OutputReport.SendDescriptor);
			foreach (var item in outputdata)
			{
				requestReport[item.Key] = item.Value;
			}
			bool originalCallNever = PIEdevices[DevID].callNever;
			bool originalSuppressDup = PIEdevices[DevID].suppressDuplicateReports;
			if (requestReport[0] == 0x00 && requestReport[1] == 0xD6)
			{
				PIEdevices[DevID].callNever = true;
				PIEdevices[DevID].suppressDuplicateReports = false;
			}
            PIEdevices[DevID].WriteData(requestReport);
			if (PIEHIDerror == 408)
			{
				// The code begins with a stage number: 1 for the write check, 2 for the read
				// errors and 3 for a timeout.
				descriptorReadError = "1 408";
				if (requestReport[0] == 0x00 && requestReport[1] == 0xD6)
				{
					PIEdevices[DevID].callNever = originalCallNever;
					PIEdevices[DevID].suppressDuplicateReports = originalSuppressDup;
				}
				return -1;
			}          

			int rstatus = PIEdevices[DevID].BlockingReadData(ref descVal, 100);
			bool TimedOut = false;
			while ((rstatus == 0 && descVal[rID[0]] != rID[1]) || rstatus == 304)
			{
				if (rstatus == 304)
				{
					timer += 99;
				}
				timer += 1;
				if (timer > 3000)
				{
					rstatus = PIEdevices[DevID].ReadLast(ref descVal);
					TimedOut = true;
					break;
				}
				rstatus = PIEdevices[DevID].BlockingReadData(ref descVal, 100);
			}
			if (rstatus == 307 || PIEHIDerror == 309 || PIEHIDerror == 408)
			{
				descriptorReadError = "2 307";
				if (requestReport[0] == 0x00 && requestReport[1] == 0xD6)
				{
					PIEdevices[DevID].callNever = originalCallNever;
					PIEdevices[DevID].suppressDuplicateReports = originalSuppressDup;
				}
				return -1;
			}
			else if (TimedOut)
			{
				descriptorReadError = "3 timed out";
				if (requestReport[0] == 0x00 && requestReport[1] == 0xD6)
				{
					PIEdevices[DevID].callNever = originalCallNever;
					PIEdevices[DevID].suppressDuplicateReports = originalSuppressDup;
				}
				return -1;
			}
			MW.GetDescriptorDataFromConfig(device, ref DescriptorData);
			foreach (DescriptorInfo item in DescriptorData)
			{
				if (DescName == item.Name)
				{
					if (item.Bit > -1)
					{
						if ((descVal[item.Byte] & (byte)Math.Pow(2, item.Bit)) != 0)
						{
							desc = 1;
						}
						else
						{
							desc = 0;
						}
					}
					else desc = descVal[item.Byte];
				}
				else if (DescName == "UnitID")
				{
					desc = descVal[device.input.generalData.unitID.Byte];
				}
				if (item.Name == "Version")
				{
					// pattifversion is updated from any entry named "Version" on every successful
					// read, whichever field was asked for.
					pattifversion = descVal[item.Byte];
				}
			}
			if (requestReport[0] == 0x00 && requestReport[1] == 0xD6)
			{
				PIEdevices[DevID].callNever = originalCallNever;
				PIEdevices[DevID].suppressDuplicateReports = originalSuppressDup;
			}
			return desc;
		}
	}
}

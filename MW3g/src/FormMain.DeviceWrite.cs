/*
 * Builds and sends a device's hardware macro memory, and loads a device's description from the
 * settings file and its XML config. WriteDeviceBuffer_pi3 turns each programmable button's layer
 * macros, key blocking and multi-key grouping into hex-token strings indexed by scan code. It
 * gives each non-empty string an address after the key-map table, and aborts if the data would
 * pass MemoryCapacity. It then sends the table and the packed bytes in fixed-size reports. The
 * reset handler clears backlighting, the script and button flags before calling WriteDevice, and
 * LorvarioGetXKDevice rebuilds the shared xd field from a device ID's settings section through
 * LoadDeviceProperties and the Initialize helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.IO;
using System.Security.Permissions;
using Microsoft.Win32;

using ControlLib;
using MWLib;

using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;

using System.ComponentModel.Design;
using System.Diagnostics.Eventing.Reader;
using Ini;

namespace MW3g
{
	public partial class FormMain : Form
	{
		public bool WriteDeviceBuffer_pi3()
		{
			int size = 512;
			// One hex-token string per slot: layer 1 sits at ScanCode and layer 2 at ScanCode +
			// layer2offset. An empty string means the slot gets address 0 and no data.
			string[] returnStrings = Enumerable.Repeat(string.Empty, size).ToArray();
			if (xd == null) return false;

			if (PIdevices == null) return false;

			int ret;

			// Macro data starts right after the key-map table. The table holds a two-byte address
			// for each of the 2 * layer2offset slots, which is 4 * layer2offset bytes.
			int nextAvailAddr = 4 * layer2offset + keymapstart;
			int memoryLength = xd.MemoryCapacity;
			int addressSlots = 512;

			int firstStop = layer2offset;
			int xbInc = 16;
			// Without a layer-2 offset the slot count comes from the grid. For maxcols = 9,
			// firstStop = 40 and the table covers endbut = 80 slots, which is 160 bytes, so data
			// starts at keymapstart + 160.
			if (layer2offset == 0)
			{
				nextAvailAddr = 16 * (maxcols + 1) + keymapstart; // because each row has (maxcols + 1) number of buttons (1 extra button per row)
				firstStop = 8 * (maxcols + 1) / 2; // because each row has (maxcols + 1) number of buttons (1 extra button per row) and since 8 rows, 8 / 2
			}
			int[] addresses = Enumerable.Repeat(0, addressSlots).ToArray();
			for (int i = 0; i < xd.XKControl.XKbutton.Count(); i++)
			{
				if (xd.XKControl.XKbutton[i].HWModeProgrammable)
				{
					string macro1scr = "", macro2scr = "", macro1out = "", macro2out = "";
					string macro_l1scr = "", macro_l2scr = "", macro_l1out = "", macro_l2out = "";

					if (ControlLib.ImageMap.MacroExists(xd.XKControl.XKbutton[i].MacroHW_scr))
					{

						// Layer_1 and Layer_2 macros are each split by state into space-separated
						// hex strings, and Util.BuildLayerMacro then merges each pair into one
						// output string.
						foreach (Macro x in xd.XKControl.XKbutton[i].MacroHW_scr)
						{
							
							if (x.Layer.DisplayName.Equals("Layer_1"))
							{
								if (x.MacroState == MacroState.Inactive)
								{
									macro1scr += (!string.IsNullOrEmpty(macro1scr)) ? ' ' + x.Hex : x.Hex;
								}
								else if (x.MacroState == MacroState.Active)
								{
									macro2scr += (!string.IsNullOrEmpty(macro2scr)) ? ' ' + x.Hex : x.Hex;
								}
							}
							else if (x.Layer.DisplayName.Equals("Layer_2"))
							{
								if (x.MacroState == MacroState.Inactive)
								{
									macro_l1scr += (!string.IsNullOrEmpty(macro_l1scr)) ? ' ' + x.Hex : x.Hex;
								}
								else if (x.MacroState == MacroState.Active)
								{
									macro_l2scr += (!string.IsNullOrEmpty(macro_l2scr)) ? ' ' + x.Hex : x.Hex;
								}
							}
						}
						
						Util.BuildLayerMacro(macro1scr, macro2scr, ref macro1out);
						Util.BuildLayerMacro(macro_l1scr, macro_l2scr, ref macro_l1out);

						returnStrings[xd.XKControl.XKbutton[i].ScanCode] = macro1out;
						// A layer-2 result of "00 00" is not stored, so that slot stays empty
						// unless a later step fills it.
						if (macro_l1out != "00 00") returnStrings[xd.XKControl.XKbutton[i].ScanCode + layer2offset] = macro_l1out;
					}
					else
					{
						returnStrings[xd.XKControl.XKbutton[i].ScanCode] = "";
						returnStrings[xd.XKControl.XKbutton[i].ScanCode + layer2offset] = "";
					}


					// Blocked and multi-key buttons get an extra block spliced into their macro
					// strings. data[0] holds the block's type: 2 for blocked, 1 for a multi-key
					// group and 3 for a group of four keys.
					if (xd.XKControl.XKbutton[i].Blocked || !string.IsNullOrEmpty(xd.XKControl.XKbutton[i].MultiKey))
					{
						List<byte> data = new List<byte>();
						List<string> dataStrings = new List<string>();
						List<byte> data_l = new List<byte>();
						List<string> data_lstrings = new List<string>();

						data.Add(0);
						data_l.Add(0);
						if (xd.XKControl.XKbutton[i].Blocked)
						{
							data[0] = 2;
							data_l[0] = 2;
						}
						string pattern = @"-(m[0-9]+)";
						// A MultiKey value such as "x-m3" yields the group name "m3". Every button
						// whose MultiKey matches "m3m-" has its scan code inserted at index 1, and
						// every one matching "m3-" at index 2, so the collected codes follow
						// data[0].
						Match m = Regex.Match(xd.XKControl.XKbutton[i].MultiKey, pattern);
						if (m.Success)
						{
							// A multi-key match overrides the blocked type 2 set just above.
							data[0] = 1;
							data_l[0] = 1;
							string Mname = m.Groups[1].Value;
							for (int ii = 0; ii < xd.XKControl.XKbutton.Count(); ii++)
							{
								if (Regex.IsMatch(xd.XKControl.XKbutton[ii].MultiKey, Mname + "m-"))
								{
									data.Insert(1, (byte)xd.XKControl.XKbutton[ii].ScanCode);
									data_l.Insert(1, (byte)xd.XKControl.XKbutton[ii].ScanCode);
								}
								else if (Regex.IsMatch(xd.XKControl.XKbutton[ii].MultiKey, Mname + "-"))
								{
									data.Insert(2, (byte)xd.XKControl.XKbutton[ii].ScanCode);
									data_l.Insert(2, (byte)xd.XKControl.XKbutton[ii].ScanCode);
								}
							}
						}
						// Four collected scan codes make data.Count 5, which turns type 1 into
						// type 3.
						if (data[0] == 1 && data.Count == 5) data[0] = 3;
						if (data_l[0] == 1 && data_l.Count == 5) data_l[0] = 3;
						// binsize is the number of collected scan codes, and 0 for a blocked-only
						// button.
						int binsize = data.Count - 1;
						if (data.Count() > 0 && data[0] > 0)
						{
							// A blocked block carries only its type byte, "02". A group block
							// carries its code count followed by the codes, without the type byte.
							if (data[0] == 2)
							{
								foreach (byte b in data) { dataStrings.Add(Util.BinToHex(b)); }
								foreach (byte b in data_l) { data_lstrings.Add(Util.BinToHex(b)); }
							}
							else
							{
								dataStrings.Add(Util.BinToHex((byte)binsize));// reps
								data_lstrings.Add(Util.BinToHex((byte)binsize));// reps
								for (int j = 0; j < binsize; j++)
								{
									dataStrings.Add(Util.BinToHex(data[j + 1]));
									data_lstrings.Add(Util.BinToHex(data_l[j + 1]));
								}
							}
						}
						string macroOut = "";
						// The current layer string is split back into tokens. An empty string
						// splits to one empty token, which the Count == 1 checks below rely on.
						string[] strs = Regex.Split(returnStrings[xd.XKControl.XKbutton[i].ScanCode], " ");
						List<string> macroStringS = new List<string>(strs);
						byte byte0 = 0;
						byte byte1 = 0;
						string macroOut_l = "";
						string[] strs_l = Regex.Split(returnStrings[xd.XKControl.XKbutton[i].ScanCode + layer2offset], " ");
						List<string> macro_lstringS = new List<string>(strs_l);
						byte byte0_l = 0;
						byte byte1_l = 0;
						// The first two tokens are raised by the length of the block about to be
						// inserted. That is data.Count + 3 tokens (FC, count, AA, 02) when
						// blocked, and binsize + 4 tokens (FC, count, A0, binsize, codes)
						// otherwise.
						if (strs[0] != "")
						{
							byte0 = Util.HexToBin(strs[0]);
						}
						if (strs_l[0] != "")
						{
							byte0_l = Util.HexToBin(strs_l[0]);
						}
						if (data[0] == 2)
						{
							byte0 += (byte)(data.Count() + 3);
						}
						else
						{
							byte0 += (byte)(binsize + 4);
						}
						macroStringS[0] = Util.BinToHex(byte0);
						if (data_l[0] == 2)
						{
							byte0_l += (byte)(data_l.Count() + 3);
						}
						else
						{
							byte0_l += (byte)(binsize + 4);
						}
						macro_lstringS[0] = Util.BinToHex(byte0_l);
						
						// A button with no macro starts as a single token, so the second token is
						// created rather than raised: "00" for blocked, binsize + 4 otherwise.
						if (macroStringS.Count == 1)
						{
							if (data[0] == 2)
							{
								macroStringS.Add("00");
							}
							else
							{
								macroStringS.Add(Util.BinToHex((byte)(binsize + 4)));
							}
						}
						else if (data[0] != 2)
						{
							byte1 = Util.HexToBin(strs[1]);
							byte1 += (byte)(binsize + 4);
							macroStringS[1] = Util.BinToHex(byte1);
						}

						if (macro_lstringS.Count == 1)
						{
							if (data_l[0] != 2)
							{
								macro_lstringS.Add(Util.BinToHex((byte)(binsize + 4)));
							}
						}
						else if (data_l[0] != 2)
						{
							byte1_l = Util.HexToBin(strs_l[1]);
							byte1_l += (byte)(binsize + 4);
							macro_lstringS[1] = Util.BinToHex(byte1_l);
						}



						// The block goes in at index 2, after the two leading tokens, and the
						// token after FC gives how many tokens follow it. A group block is
						// inserted a second time at byte0 + 2, with byte0 already counting the
						// first block. Example: no macro and two codes a, b give "06 06 FC 04 A0
						// 02 a b FC 04 A0 02 a b".
						if (data[0] == 2)
						{
							macroStringS.InsertRange(2, dataStrings);
							macroStringS.Insert(2, "FC");
							macroStringS.Insert(3, Util.BinToHex((byte)(data.Count() + 1)));
							macroStringS.Insert(4, "AA");
						}
						else
						{
							macroStringS.InsertRange(2, dataStrings);
							macroStringS.Insert(2, "FC");
							macroStringS.Insert(3, Util.BinToHex((byte)(binsize + 2)));
							macroStringS.Insert(4, "A0");
							macroStringS.InsertRange(byte0 + 2, dataStrings);
							macroStringS.Insert(byte0 + 2, "FC");
							macroStringS.Insert(byte0 + 3, Util.BinToHex((byte)(binsize + 2)));
							macroStringS.Insert(byte0 + 4, "A0");
						}
						// A blocked button's layer-2 list is emptied, so the store below is
						// skipped and the layer-2 slot keeps its earlier value.
						if (data_l[0] == 2)
						{
							macro_lstringS.Clear();
						}
						else
						{
							macro_lstringS.InsertRange(2, data_lstrings);
							macro_lstringS.Insert(2, "FC");
							macro_lstringS.Insert(3, Util.BinToHex((byte)(binsize + 2)));
							macro_lstringS.Insert(4, "A0");
							macro_lstringS.InsertRange(byte0_l + 2, data_lstrings);
							macro_lstringS.Insert(byte0_l + 2, "FC");
							macro_lstringS.Insert(byte0_l + 3, Util.BinToHex((byte)(binsize + 2)));
							macro_lstringS.Insert(byte0_l + 4, "A0");
						}



						if (macroStringS.Count > 0)
						{
							foreach (string s in macroStringS)
							{
								macroOut += s + ' ';
							}
							macroOut = macroOut.Trim();
							returnStrings[xd.XKControl.XKbutton[i].ScanCode] = macroOut;
						}
						if (macro_lstringS.Count > 0)
						{
							foreach (string s in macro_lstringS)
							{
								macroOut_l += s + ' ';
							}
							macroOut_l = macroOut_l.Trim();
							returnStrings[xd.XKControl.XKbutton[i].ScanCode + layer2offset] = macroOut_l;
						}
					}
				}
			
			}



			// The report buffer is sized by the device. The table and data writes below fill up to
			// index 35, so WriteLength must be at least 36.
			byte[] wb = new byte[PIdevices[xd.DevID].WriteLength];
			int endbut = 2 * firstStop;
			bool memoryExceeded = false;
			int lastMacroLength = 0;
			int dataStart = nextAvailAddr;
			for (int i = 0; i < endbut; i++)
			{
				if (returnStrings[i] != "")
				{
					addresses[i] = nextAvailAddr;
					// Each token is written as "XX " with no space after the last, so n tokens
					// take 3n - 1 characters and (Length + 1) / 3 gives n. For example, "06 06"
					// takes 2 bytes.
					nextAvailAddr += (returnStrings[i].Length + 1) / 3;
					lastMacroLength = (returnStrings[i].Length + 1) / 3;
				}
				else
				{
					// Address 0 marks a slot with no macro.
					addresses[i] = 0;
				}

				// The end of the macros so far (nextAvailAddr) is checked, so a macro that starts
				// inside the memory but runs past its end counts too; the reported overrun is
				// measured from that end.
				if (nextAvailAddr > memoryLength)
				{
					memoryExceeded = true;
				}
			}

			// Nothing has been sent to the device yet when this aborts.
			if (memoryExceeded)
			{
				DevWriteState = DeviceWriteState.WriteErrorMemoryOverrun;
				string memoryOverVal = (nextAvailAddr - memoryLength).ToString();
				MessageBox.Show(
					new Form() { TopMost = true, TopLevel = true },
					"Macros will overrun memory limit by " + memoryOverVal + " bytes (there are 3 bytes for one character press/release). Writing aborted, no macros will be written.",
					"Memory Limitation", MessageBoxButtons.OK);
				return false;
			}

			int writeAddress;

			// On 64K devices a first report sends nextAvailAddr + lastMacroLength low byte first
			// and also stores it in MaxAddressToRead. WriteData is retried while it returns 404,
			// as it is for every write here.
			if (xd.MemoryCapacity == MEMORY_CAPACITY_64K)
			{
				wb[0] = 0;
				wb[1] = 0xe4;
				wb[2] = (byte)(nextAvailAddr + lastMacroLength);
				wb[3] = (byte)((nextAvailAddr + lastMacroLength) >> 8);
				do { ret = PIdevices[xd.DevID].WriteData(wb); } while (ret == 404);
				MaxAddressToRead = (nextAvailAddr + lastMacroLength);
				System.Threading.Thread.Sleep(50);
			}

			wb[0] = 0x00;
			wb[1] = 0xf8;
			wb[2] = 0x00;
			wb[3] = 0x00;
			wb[4] = 0x00;
			do { ret = PIdevices[xd.DevID].WriteData(wb); } while (ret == 404);
			// A one-second pause follows this report before the table writes start.
			Thread.Sleep(1000);
			for (int i = 0; i < PIdevices[xd.DevID].WriteLength; i++)
			{
				wb[i] = 0;
			}
			// The key-map table goes out 16 slots per report. With two bytes per slot, slot h
			// lives at keymapstart + 2 * h, and its addresses fill wb[4..35] low byte first. For
			// example, h = 16 writes to keymapstart + 32.
			for (int h = 0; h < endbut; h += xbInc)
			{
				wb[0] = 0x00;
				wb[1] = 0xbc;
				wb[2] = (byte)(2 * h + keymapstart);
				wb[3] = (byte)((2 * h + keymapstart) >> 8);
				
				for (int k = 0; k < xbInc; k++)
				{
					wb[4 + 2 * k] = (byte)(addresses[h + k]);
					wb[5 + 2 * k] = (byte)(addresses[h + k] >> 8);
				}

				do { ret = PIdevices[xd.DevID].WriteData(wb); } while (ret == 404);
			}

			for (int i = 0; i < PIdevices[xd.DevID].WriteLength; i++)
			{
				wb[i] = 0;
			}



			string macroData = "";
			// Joining in slot order matches the order in which addresses were assigned, so each
			// macro's bytes land where the table points.
			for (int i = 0; i < endbut; i++)
			{
				if (addresses[i] != 0)
				{
					macroData += returnStrings[i].Trim().ToUpper() + " ";
				}
			}

			writeAddress = dataStart;
			// Data is sent 32 bytes per report from dataStart, with writeAddress advancing by 32
			// each time. More than 96 characters left means over 32 bytes remain: 40 bytes are 119
			// characters, sent as 32 and then 8. Exactly 32 bytes (95 characters) go in one final
			// report, and with no data a single report with an empty payload is sent.
			for (int i = 1; ; i++)
			{
				bool exitloop = false;
				for (int k = 0; k < 36; k++)
				{
					wb[k] = 0;
				}
				wb[0] = 0x00;
				wb[1] = 0xbc;
				wb[2] = (byte)writeAddress;
				wb[3] = (byte)(writeAddress >> 8);
				macroData = macroData.Trim();
				int len = macroData.Length;
				if (len > 6 * xbInc)
				{
					for (int j = 0; j < 32; j++)
					{
						// Each byte consumes two hex characters, and Trim then drops the space
						// before the next byte.
						string val = macroData.Substring(0, 2);
						wb[j + 4] = Util.HexToBin(val);
						macroData = macroData.Remove(0, 2);
						macroData = macroData.Trim();
					}
				}
				else
				{
					for (int j = 0; j < ((len + 1) / 3); j++)
					{
						string val = macroData.Substring(0, 2);
						wb[j + 4] = Util.HexToBin(val);
						macroData = macroData.Remove(0, 2);
						macroData = macroData.Trim();
					}
					exitloop = true;
				}
				do { ret = PIdevices[xd.DevID].WriteData(wb); } while (ret == 404);
				writeAddress += 2 * xbInc;
				if (exitloop) { break; }
			}

			return true;
		}

		/// <summary>
		/// Acts only on an online device, and only after the user confirms.
		/// </summary>
		private void resetToFactoryDefaultsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (xd != null)
			{
				if (!xd.Online) return;
				string msg = "Resetting will remove all macros in the script and device and reset the backlighting. Select OK to proceed.";
				DialogResult res = MessageBox.Show(this, msg, "Reset To Factory Defaults", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
				if (res == DialogResult.Cancel)
					return;
				else if (res == DialogResult.OK)
				{
					ResetToDefaultBacklighting();
					GenerateScriptFromTemplate();
					LorvarioUpdateSelectedDevice(null, true);
					UpdateScriptInfo();
					// WriteDeviceBuffer_pi3 builds blocked and multi-key entries from Blocked and
					// MultiKey, so these are cleared before WriteDevice(true).
					for (int i = 0; i < xd.XKControl.XKbutton.Count(); i++)
					{
						xd.XKControl.XKbutton[i].BlockedHW = false;
						xd.XKControl.XKbutton[i].Blocked = false;
						xd.XKControl.XKbutton[i].MultiKey = "";
						xd.XKControl.XKbutton[i].MultiKeyHW = "";
					}
					ClearAllGraphics();
					ShowDevice();
					WriteDevice(true);
				}
			}
		}
		/// <summary>
		/// Acts only on iNavigationKeypad devices, and sends four fixed reports in order.
		/// </summary>
		private void ResetToDefaultBacklighting()
		{
			if (xd.Type != (int)DeviceType.iNavigationKeypad) return;
			if (xd != null)
			{
				byte[] wb = new byte[PIdevices[xd.DevID].WriteLength];
				for (int i = 0; i < PIdevices[xd.DevID].WriteLength; i++) { wb[i] = 0; }

				wb[0] = 0;
				wb[1] = 0xb6;
				wb[2] = 0;
				wb[3] = 0;
				int ret = 404;
				while (ret == 404)
				{ ret = PIdevices[xd.DevID].WriteData(wb); }

				wb[0] = 0;
				wb[1] = 0xb6;
				wb[2] = 1;
				wb[3] = 0xFF;
				ret = 404;
				while (ret == 404) { ret = PIdevices[xd.DevID].WriteData(wb); }

				wb[0] = 0;
				wb[1] = 0xbb;
				wb[2] = 0x80;
				wb[3] = 0x80;
				ret = 404;
				while (ret == 404) { ret = PIdevices[xd.DevID].WriteData(wb); }

				wb[0] = 0;
				wb[1] = 0xc7;
				wb[2] = 1;
				ret = 404;
				while (ret == 404) { ret = PIdevices[xd.DevID].WriteData(wb); }
			}
		}
		/// <summary>
		/// The payload is copied into the report from index 1 and index 0 stays zero, so thiswdata
		/// can hold at most WriteLength - 1 bytes.
		/// </summary>
		private void WriteDeviceDatas(XKDevice thisxd, List<byte> thiswdata)
		{
			byte[] thiswb = new byte[PIdevices[thisxd.DevID].WriteLength];
			for (int i = 0; i < PIdevices[thisxd.DevID].WriteLength; i++) { thiswb[i] = 0; }
			for (int i = 0; i < thiswdata.Count; i++) { thiswb[i + 1] = thiswdata[i]; }
			int ret = 404;
			while (ret == 404)
			{ ret = PIdevices[thisxd.DevID].WriteData(thiswb); }
		}

		private void LorvarioGetXKDevice(int PID, int UID, int DevID)
		{
			// xd is replaced first. A device ID whose settings section has no PID, or whose PID or
			// UID differ, leaves xd as a fresh empty XKDevice.
			xd = new XKDevice();
			string pidr = iniR.IniReadValue("XKDevices" + DevID.ToString(), "PID");
			if (pidr != "")
			{
				// Convert throws on a non-numeric UID or FVersion entry.
				Int16 uidr = Convert.ToInt16(iniR.IniReadValue("XKDevices" + DevID.ToString(), "UID"));
				int pidr1 = Convert.ToInt32(pidr);
				if (uidr == UID && pidr1 == PID)
				{
					xd.PID = PID;
					xd.UID = UID;
					xd.ConfigPath = iniR.IniReadValue("XKDevices" + DevID.ToString(), "ConfigPath");
					xd.DeviceFolderPath = iniR.IniReadValue("XKDevices" + DevID.ToString(), "DeviceFolderPath");
					xd.DevID = DevID;
					xd.FVersion = Convert.ToInt16(iniR.IniReadValue("XKDevices" + DevID.ToString(), "FVersion"));
					xd.Online = true;
					// Online stays true unless the entry reads FALSE in any letter case.
					string online = iniR.IniReadValue("XKDevices" + DevID.ToString(), "Online").ToUpper();
					if (online == "FALSE") xd.Online = false;
					xd.ScriptPath = iniR.IniReadValue("XKDevices" + DevID.ToString(), "ScriptPath");
					xd.ScriptSource = MW.GetScriptSource(xd.ScriptPath);
					xd.TemplateScriptPath = iniR.IniReadValue("XKDevices" + DevID.ToString(), "TemplateScriptPath");
					Device device = null;

					try
					{
						// If loading fails, the error is reported and the device's elements are
						// not loaded.
						device = XML.ObjectXMLSerializer<Device>.Load(xd.ConfigPath);
					}
					catch (Exception ex)
					{
						MW.LogErrorText(ex, true);
						string msg = "ReportConfig.xml is corrupted for device with PID: " + PID + Environment.NewLine +
						"Please re-install MacroWorks 3.1" + Environment.NewLine + xd.ConfigPath + Environment.NewLine + ex.Message;
						MyMessageBox.ShowBox(msg, "Corrupt Config File", "", "", "", "&OK");
						// Returning here leaves xd holding the settings values but no config
						// properties.
						return;
					}

					LoadDeviceProperties(ref xd, device);
					// Controls come from the config only when DeviceImgPath is empty.
					if (string.IsNullOrEmpty(xd.DeviceImgPath)) LoadDeviceControls(ref xd, device);

					MW.GetScriptRotation(ref xd);
					InitializeMultiKeys(ref xd);
					InitializeRestrictedKeys(ref xd);
					InitializeKeyBlockers(ref xd);
				}
			}
		}
		/// <summary>
		/// Finds the config file name on the script's [MWTAG18] line and returns it joined to
		/// MW.DEVDIRPATH. Returns an empty string for an empty path, or when no such line holds a
		/// name ending in .xml.
		/// </summary>
		public static string GetConfigPathFromScript(string scriptPath)
		{
			string retPath = "";
			if (!string.IsNullOrEmpty(scriptPath))
			{
				StreamReader sr = null;
				FileStream fs = null;
				try
				{
					sr = new StreamReader(scriptPath, Encoding.Unicode);
				}
				catch
				{
					// If opening as UTF-16 throws, the file is reopened read-only with
					// FileShare.ReadWrite so it can be read while open elsewhere, and the reader
					// uses its default encoding.
					fs = File.Open(scriptPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
					sr = new StreamReader(fs);
				}
				finally
				{
					while (string.IsNullOrEmpty(retPath))
					{
						string sLine = sr.ReadLine();
						if (!string.IsNullOrEmpty(sLine) && sLine.Contains("[MWTAG18]"))
						{
							// The greedy group takes everything after the colon and any spaces, up
							// to the last ".xml". For example, "[MWTAG18]: XK24.xml" gives
							// "XK24.xml".
							Match match = Regex.Match(sLine, @":[\s]*(.*\.xml)");
							if (match.Success)
							{
								string configname = match.Groups[1].Value;
								if (!string.IsNullOrEmpty(configname))
								{
									retPath = Path.Combine(MW.DEVDIRPATH, configname);
								}
							}
						}
						else if (sLine == null)
							break;
					}
					if (fs != null) fs.Close();
					if (sr != null) sr.Close();
				}
			}
			return retPath;
		}
		private void LoadDeviceProperties(ref XKDevice xkd, Device device)
		{
			SortedList<string, SortedList<byte, string>> inputReports = new SortedList<string, SortedList<byte, string>>();
			SortedList<string, OutputBytes> outputReports = new SortedList<string, OutputBytes>();
			List<DescriptorInfo> descriptorData = new List<DescriptorInfo>();

			xkd.unitIDByte = device.input.generalData.unitID.Byte;

			xkd.OutputType.ReportIDByte = device.output.IDByte;
			xkd.OutputType.ReportValue = device.output.Value;
			xkd.Type = device.Type;
			xkd.Rotatable = device.Rotatable;
			xkd.MultiKey = device.MultiKey;
			xkd.DeviceName = device.Name;
			xkd.MemoryCapacity = device.MemoryCapacity;
			xkd.StaticUID = device.StaticUID;
			foreach (Mode md in device.modes) { xkd.Modes.Add(md); }      // used for keeping track of the assigned persistant modes

			// Because of the break, only the first mode whose PID matches is applied.
			foreach (Mode m in device.modes)
			{
				if (m.PID == xkd.PID)
				{
					try
					{
						// A mode name that is not a DeviceMode value falls back on endpoints: any
						// endpoint with ID "5" gives Normal, otherwise Plus.
						xkd.DeviceMode = (DeviceMode)System.Enum.Parse(typeof(DeviceMode), m.Name);
					}
					catch
					{
						//This is a case of a device with no defined mode in the config - sorting based on endpoints
						bool plusMode = true;
						for (int i = 0; i < m.Endpoints.Count; i++)
						{
							if (m.Endpoints[i].ID == "5") plusMode = false;
						}

						if (plusMode) xkd.DeviceMode = DeviceMode.Plus;
						else xkd.DeviceMode = DeviceMode.Normal;
					}
					xkd.DeviceModeDisplay = m.Display;

					foreach (Endpoint e in m.Endpoints)
					{
						EndPoint ep;
						try
						{
							// Endpoint names that do not parse as EndPoint are recorded as If0,
							// while MyEndpoints keeps the config entry itself.
							ep = (EndPoint)Enum.Parse(typeof(EndPoint), e.Name);
						}
						catch
						{
							ep = EndPoint.If0;
						}
						xkd.Endpoints.Add(ep);
						xkd.MyEndpoints.Add(e);
					}
					break;
				}
			}
			foreach (TimeStampByte tstb in device.input.generalData.TimeStamp)
			{
				// List.Insert needs each Order to be no more than the number of bytes already
				// placed, so the entries must come in an order where that holds, such as ascending
				// 0, 1, 2.
				xkd.TimeStampData.BytesInOrder.Insert(tstb.Order, tstb.Byte);
			}
			MW.GetOutputReportsFromConfig(device, ref outputReports);
			xkd.OutputType.OutputReport = outputReports;
			MW.GetInputReportsFromConfig(device, ref inputReports);
			xkd.InputType.InputReport = inputReports;
			MW.GetDescriptorDataFromConfig(device, ref descriptorData);
			xkd.DescriptorData = descriptorData;
		}
	}
}

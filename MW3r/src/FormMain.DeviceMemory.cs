/*
 * Moves macro memory between the host and attached HID devices through the PIEHid32Net objects in
 * PIEdevices, and handles the main form's tray, power, session, exit and plugin-folder events.
 * Writing a PI3 device starts with descriptor values from GetDeviceDescriptor. It then builds one
 * hex-string macro per key slot, packs those after an address table, and sends the table and then
 * the data as addressed reports. The two read methods send one request and collect addressed
 * replies into a flat array indexed by device address. The descriptor query and the reads switch
 * callNever, and in some cases suppressDuplicateReports, for their blocking reads and set them
 * back afterward. The RELEASE symbol defined here keeps this file's calls to the Conditional
 * TerminateApp compiled.
 */
#define RELEASE

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using ControlLib;
using MWLib;
using Interfaces;
using Microsoft.Win32;
using PIEHid32Net; 
using System.Diagnostics;


namespace MW3r
{
    public partial class FormMain : Form, PIEDataHandler, PIEErrorHandler, MW3
    {
        /// <summary>
        /// Builds and writes PI3 key memory: a table of two-byte addresses starting at keymapstart
        /// for two layers of keys, then the macro bytes those addresses point to. It returns early
        /// without writing the table or data if memory would overrun and the user declines.
        /// </summary>
        public static void WriteDeviceBuffer_pi3(XKDevice xkdev)
        {
            // GetDeviceDescriptor returns values in the order of the device's DescriptorData
            // entries, so the indexes below rely on that order being Keymapstart, Layer2offset,
            // MaxColumns.
            List<int> outputlist = GetDeviceDescriptor(xkdev, new List<string>() { "Keymapstart", "Layer2offset", "MaxColumns" });
            int keymapstart = outputlist[0];
            int layer2offset = outputlist[1];
            // The table holds two bytes per key for two layers. With keymapstart 4 and
            // layer2offset 80 this gives 4*80+4 = 324, the first address after the table.
            int keymapsize = 4 * layer2offset + keymapstart;
            int memCap = xkdev.MemoryCapacity;
            int blocksize = 16;
            int maxcolumns = outputlist[2];
            // keycount is the number of keys per layer; the table and the slot loops cover
            // 2*keycount slots.
            int keycount = layer2offset;
            // Both slot arrays hold 512 entries, so 2*keycount and every scan code plus
            // layer2offset must stay below 512.
            int macroslots = 512;
            int addressslots = 512;

            if (layer2offset == 0)
            {
                // Without a layer-2 offset the size comes from the column count. With maxcolumns
                // 9, keycount is 8*10/2 = 40 and keymapsize is 160 + keymapstart, again four table
                // bytes per key.
                keymapsize = 16 * (maxcolumns + 1) + keymapstart;
                keycount = 8 * (maxcolumns + 1) / 2;
            }

            // Slots are indexed by scan code for layer 1 and by scan code plus layer2offset for
            // layer 2. An empty string means the slot gets table address 0 and contributes no
            // data.
            string[] macros = Enumerable.Repeat(string.Empty, macroslots).ToArray();
            int[] addresses = Enumerable.Repeat(0, addressslots).ToArray();

            foreach (XKButton xkb in xkdev.XKControl.XKbutton)
            {
                // Only hardware-programmable buttons change slots; all others keep their empty
                // strings.
                if (xkb.HWModeProgrammable)
                {
                    if (ImageMap.MacroExists(xkb.MacroHW_scr))
                    {
                        string layer1press = "";
                        string layer1release = "";
                        string layer2press = "";
                        string layer2release = "";
                        string layer1macro = "";
                        string layer2macro = "";

                        // Each macro's hex goes onto the press or release string of its layer,
                        // space separated, so "1A" then "2B" become "1A 2B". Layers other than
                        // Layer_1 and Layer_2 are ignored.
                        foreach (Macro macro in xkb.MacroHW_scr)
                        {
                            if (macro.Layer.DisplayName.Equals("Layer_1"))
                            {
                                if (macro.MacroState == MacroState.Press)
                                    layer1press += string.IsNullOrEmpty(layer1press) ? macro.Hex : " " + macro.Hex;
                                else if (macro.MacroState == MacroState.Release)
                                    layer1release += string.IsNullOrEmpty(layer1release) ? macro.Hex : " " + macro.Hex;
                            }
                            else if (macro.Layer.DisplayName.Equals("Layer_2"))
                            {
                                if (macro.MacroState == MacroState.Press)
                                    layer2press += string.IsNullOrEmpty(layer2press) ? macro.Hex : " " + macro.Hex;
                                else if (macro.MacroState == MacroState.Release)
                                    layer2release += string.IsNullOrEmpty(layer2release) ? macro.Hex : " " + macro.Hex;
                            }
                        }

                        // BuildLayerMacro combines press and release into one slot string; its
                        // first hex token is later read and rewritten as a length byte.
                        Util.BuildLayerMacro(layer1press, layer1release, ref layer1macro);
                        Util.BuildLayerMacro(layer2press, layer2release, ref layer2macro);

                        macros[xkb.ScanCode] = layer1macro;
                        // A layer-2 result of "00 00" is not stored, which leaves that slot empty
                        // and without a table address.
                        if (layer2macro != "00 00")
                            macros[xkb.ScanCode + layer2offset] = layer2macro;
                    }
                    else
                    {
                        // Buttons with no macro clear both of their layer slots.
                        macros[xkb.ScanCode] = "";
                        macros[xkb.ScanCode + layer2offset] = "";
                    }

                    // Blocked and multi-key buttons get an extra block spliced into their layer-1
                    // slot. multikeydata[0] is a mode byte: 2 when blocked, 1 when a multi-key
                    // group is found (this overrides 2), and 3 when that group yields four scan
                    // codes.
                    if (xkb.Blocked || !string.IsNullOrEmpty(xkb.MultiKey))
                    {
                        List<byte> multikeydata = new List<byte>();
                        List<string> multikeyhex = new List<string>();
                        multikeydata.Add(0);

                        if (xkb.Blocked)
                            multikeydata[0] = 2;

                        // The capture is the group tag after a dash, such as "m3" from "x-m3".
                        // Each button whose MultiKey contains "m3m-" has its scan code inserted at
                        // index 1, and each that otherwise contains "m3-" at index 2, so later
                        // matches land ahead of earlier ones.
                        Match m = Regex.Match(xkb.MultiKey, "-(m[0-9]+)");
                        if (m.Success)
                        {
                            multikeydata[0] = 1;
                            string group = m.Groups[1].Value;

                            for (int i = 0; i < xkdev.XKControl.XKbutton.Count(); i++)
                            {
                                if (Regex.IsMatch(xkdev.XKControl.XKbutton[i].MultiKey, group + "m-"))
                                    multikeydata.Insert(1, (byte)xkdev.XKControl.XKbutton[i].ScanCode);
                                else if (Regex.IsMatch(xkdev.XKControl.XKbutton[i].MultiKey, group + "-"))
                                    multikeydata.Insert(2, (byte)xkdev.XKControl.XKbutton[i].ScanCode);
                            }
                        }

                        // The mode byte plus four scan codes makes a Count of 5.
                        if (multikeydata[0] == 1 && multikeydata.Count == 5)
                            multikeydata[0] = 3;

                        // Hex tokens are produced only for a nonzero mode; mode 0 leaves
                        // multikeyhex empty.
                        if (multikeydata.Count > 0 && multikeydata[0] > 0)
                        {
                            foreach (byte databyte in multikeydata)
                                multikeyhex.Add(Util.BinToHex(databyte));
                        }

                        string macrostring = "";
                        // Splitting an empty slot yields one empty token, so the length starts at
                        // 0 and a second token "00" is added below.
                        string[] macrobytes = Regex.Split(macros[xkb.ScanCode], " ");
                        List<string> macrolist = new List<string>(macrobytes);
                        byte macrolength = 0;

                        if (macrobytes[0] != "")
                            macrolength = Util.HexToBin(macrobytes[0]);

                        // The length grows by the multikey bytes plus three for FC, the count byte
                        // and AA. A blocked button with no group has multikeydata {2}, so the
                        // length rises by 4 and the block is FC, the hex of 2, AA, then the hex of
                        // the mode byte 2.
                        macrolength += (byte)(multikeydata.Count + 3);
                        macrolist[0] = Util.BinToHex(macrolength);

                        if (macrolist.Count == 1)
                            macrolist.Add("00");

                        // Both inserts go at index 2, after the length and second byte; the FC
                        // group is inserted last, so it ends up ahead of the multikey bytes.
                        macrolist.InsertRange(2, multikeyhex);
                        macrolist.Insert(2, "FC " + Util.BinToHex((byte)(multikeydata.Count + 1)) + " AA");

                        foreach (string hex in macrolist)
                            macrostring = macrostring + hex + " ";

                        macrostring = macrostring.Trim();
                        macros[xkb.ScanCode] = macrostring;
                    }
                }
            }

            // One buffer serves every report; byte 1 carries the command and bytes 2-3 usually a
            // little-endian device address.
            byte[] write_buffer = new byte[PIEdevices[xkdev.DevID].WriteLength];
            int returncode;

            // Devices with capacity above 9999 get this preliminary command and a one-second pause
            // before any address is written.
            if (xkdev.MemoryCapacity > 9999)
            {
                write_buffer[0] = 0;
                write_buffer[1] = 0xF8;
                write_buffer[2] = 0;
                write_buffer[3] = 0;
                write_buffer[4] = 0;

                returncode = 404;
                // WriteData is called again for as long as it returns 404; any other code,
                // including other failures, ends the loop.
                while (returncode == 404)
                    returncode = PIEdevices[xkdev.DevID].WriteData(write_buffer);

                Thread.Sleep(1000);
            }

            bool overrun = false;
            // Macro data is packed upward from keymapsize in slot order. A slot takes (Length+1)/3
            // bytes: "0A 1B 2C" has length 8 and takes 3 bytes, so with keymapsize 324 the next
            // slot starts at 327.
            int address = keymapsize;
            addresses[0] = keymapsize;

            for (int i = 0; i < 2 * keycount; i++)
            {
                if (macros[i] != "")
                {
                    addresses[i] = address;
                    address += (macros[i].Length + 1) / 3;
                    // An overrun is only recorded here; the dialog comes after the end address has
                    // been sent to 65535-capacity devices.
                    if (address > memCap)
                        overrun = true;
                }
                else
                {
                    addresses[i] = 0;
                }
            }

            // Sends the end of the packed data, low byte first: 327 goes out as 0x47, 0x01.
            if (xkdev.MemoryCapacity == 65535)
            {
                write_buffer[0] = 0;
                write_buffer[1] = 0xE4;
                write_buffer[2] = (byte)address;
                write_buffer[3] = (byte)(address >> 8);

                returncode = 404;
                while (returncode == 404)
                    returncode = PIEdevices[xkdev.DevID].WriteData(write_buffer);

                Thread.Sleep(50);
            }

            if (overrun)
            {
                string overrunby = (address - memCap).ToString();
                DialogResult result = MessageBox.Show("Macros will overrun memory limit by " + overrunby + " bytes (there are 3 bytes for one character press/release), continue?", "Memory Limitation", MessageBoxButtons.YesNo);
                // Choosing No returns before the table or data is written, but commands already
                // sent above stay sent.
                if (result == DialogResult.No)
                    return;
            }

            for (int cnt = 0; cnt < PIEdevices[xkdev.DevID].WriteLength; cnt++)
                write_buffer[cnt] = 0;

            //write the address table
            int index = 0;
            // Each report carries 16 table entries as little-endian pairs in bytes 4 to 35,
            // written at device address keymapstart + 2*index. With keymapstart 4, the second
            // report goes to 4+32 = 36.
            while (index < 2 * keycount)
            {
                write_buffer[0] = 0;
                write_buffer[1] = 0xBC;
                write_buffer[2] = (byte)(2 * index + keymapstart);
                write_buffer[3] = (byte)((2 * index + keymapstart) >> 8);

                for (int cnt = 0; cnt < blocksize; cnt++)
                {
                    write_buffer[4 + 2 * cnt] = (byte)addresses[index + cnt];
                    write_buffer[5 + 2 * cnt] = (byte)(addresses[index + cnt] >> 8);
                }

                returncode = 404;
                while (returncode == 404)
                    returncode = PIEdevices[xkdev.DevID].WriteData(write_buffer);

                Thread.Sleep(50);
                index += blocksize;
            }

            for (int cnt = 0; cnt < PIEdevices[xkdev.DevID].WriteLength; cnt++)
                write_buffer[cnt] = 0;

            //write the macro data
            string macrodata = "";
            // Only slots with a table address contribute, in the same slot order used to assign
            // addresses, so each macro lands where the table points.
            for (int i = 0; i < 2 * keycount; i++)
            {
                if (addresses[i] != 0)
                    macrodata = macrodata + macros[i].Trim().ToUpper() + " ";
            }

            // Data writing starts right after the table, at keymapsize.
            int writeaddress = keymapsize;
            bool done = false;

            while (!done)
            {
                // Clears the header and 32 data bytes so a short final report is zero-padded; the
                // buffer must therefore be at least 36 bytes long.
                for (int cnt = 0; cnt < 36; cnt++)
                    write_buffer[cnt] = 0;

                write_buffer[0] = 0;
                write_buffer[1] = 0xBC;
                write_buffer[2] = (byte)writeaddress;
                write_buffer[3] = (byte)(writeaddress >> 8);

                macrodata = macrodata.Trim();
                int datalength = macrodata.Length;

                // More than 96 characters means at least 33 bytes remain, since 32 two-digit
                // tokens with spaces take 95 characters, so a full 32-byte report is sent. 32
                // bytes or fewer go out in one last report.
                if (datalength > 6 * blocksize)
                {
                    for (int cnt = 0; cnt < 32; cnt++)
                    {
                        // Each step reads the leading token, drops it and trims the following
                        // space, so every token must be exactly two hex digits.
                        string hex = macrodata.Substring(0, 2);
                        write_buffer[cnt + 4] = Util.HexToBin(hex);
                        macrodata = macrodata.Remove(0, 2);
                        macrodata = macrodata.Trim();
                    }
                }
                else
                {
                    // Five tokens are 14 characters, and (14+1)/3 = 5. Empty data gives 0 bytes,
                    // so even with no macros one zero-filled report is written at keymapsize.
                    int bytecount = (datalength + 1) / 3;
                    for (int cnt = 0; cnt < bytecount; cnt++)
                    {
                        string hex = macrodata.Substring(0, 2);
                        write_buffer[cnt + 4] = Util.HexToBin(hex);
                        macrodata = macrodata.Remove(0, 2);
                        macrodata = macrodata.Trim();
                    }
                    done = true;
                }

                returncode = 404;
                while (returncode == 404)
                    returncode = PIEdevices[xkdev.DevID].WriteData(write_buffer);

                Thread.Sleep(50);
                // Each report covers 32 device bytes.
                writeaddress += 2 * blocksize;
            }
        }
   
        /// <summary>
        /// Reads a PI3 device's memory from keymapstart up to its capacity. The result is a
        /// 65535-byte array indexed by device address. It returns null for devID -1 and leaves the
        /// buffer null for no device or devices of other types.
        /// </summary>
        public static byte[] ReadDeviceBuffer_pi3(int devID, ref int keymapstart, ref int layer2offset)
        {
            byte[] tempreadbuffer = null; 

            if (devID == -1)
                return null;

            XKDevice xkd = MW.GetXKDevice(XKdevices, devID);

            if (xkd != null && xkd.Type == (int)DeviceType.PI3_uCot)
            {
                byte[] write_buffer = new byte[PIEdevices[xkd.DevID].WriteLength];
                for (int cnt = 0; cnt < PIEdevices[xkd.DevID].WriteLength; cnt++)
                    write_buffer[cnt] = 0;

                List<int> outputlist = GetDeviceDescriptor(xkd, new List<string>() { "Keymapstart", "Layer2offset", "MaxAddressLSB", "MaxAddressMSB"});
                keymapstart = outputlist[0];
                layer2offset = outputlist[1];

                int keymapsize = 4 * layer2offset + keymapstart;
                int memCap = xkd.MemoryCapacity;
                // For 65535-capacity devices the read limit comes from the descriptor:
                // MaxAddressMSB 0x7F and MaxAddressLSB 0xFF give 256*127+255 = 32767.
                if (xkd.MemoryCapacity == 65535)
                    memCap = 256 * outputlist[3] + outputlist[2];

                int retries = 0;
                int datacounttotal = 0;
                byte[] read_buffer = new byte[80];
                tempreadbuffer = new byte[65535];

                write_buffer[0] = 0;
                write_buffer[1] = 0xBF;
                // Only one byte carries keymapstart and byte 3 is zero; Convert.ToByte throws
                // OverflowException for values above 255.
                write_buffer[2] = Convert.ToByte(keymapstart);
                write_buffer[3] = 0;
                write_buffer[4] =  (byte)memCap;
                write_buffer[5] = (byte)(memCap >> 8);

                // The flags are saved here, changed for the blocking reads, and restored after the
                // loop.
                bool oldsuppress = PIEdevices[xkd.DevID].suppressDuplicateReports;
                bool oldcallNever = PIEdevices[xkd.DevID].callNever;

                PIEdevices[xkd.DevID].callNever = true;
                PIEdevices[xkd.DevID].suppressDuplicateReports = false;

                int returncode = PIEdevices[xkd.DevID].WriteData(write_buffer);

                // The loop ends on a nonzero read result, on the 1001st read (whose reply is not
                // stored), or once a reply's offset plus size reaches memCap.
                while (returncode == 0 && datacounttotal < memCap)
                {
                    for (int cnt = 0; cnt < PIEdevices[xkd.DevID].ReadLength; cnt++)
                    {
                        read_buffer[cnt] = 0;
                    }

                    returncode = PIEdevices[xkd.DevID].BlockingReadData(ref read_buffer, 300);
                    retries++;

                    if (retries > 1000)
                        break;

                    if (returncode == 0)
                    {
                        // Reply layout: byte 3 is the payload size, bytes 4-5 a little-endian
                        // device offset, and the payload starts at byte 6. Offset bytes 0x20, 0x01
                        // give 288, so a 32-byte payload fills indexes 288-319 and datacounttotal
                        // becomes 320.
                        int datasize = read_buffer[3];
                        datacounttotal = read_buffer[5] & 0xFF;
                        datacounttotal = (datacounttotal << 8) & 0xFF00;
                        datacounttotal = datacounttotal + read_buffer[4];
                  
                        //put data into appropriate array
                        for (int cnt = 0; cnt < datasize; cnt++)
                        {
                            tempreadbuffer[datacounttotal + cnt] = read_buffer[cnt + 6];
                           
                        }
                        // datacounttotal is taken from each reply rather than summed, so every
                        // payload lands at its own offset whatever order the replies arrive in.
                        datacounttotal = datacounttotal + datasize;
                     }
                 }
               
                //reset pie class for normal operation
                PIEdevices[xkd.DevID].callNever = oldcallNever;
                PIEdevices[xkd.DevID].suppressDuplicateReports = oldsuppress;

                GetDevState(xkd);
            }
            return tempreadbuffer;
        }

        /// <summary>
        /// Reads MW2 device memory into a 35000-byte array indexed by device offset; returns null
        /// when the device is not found or is not MW2.
        /// </summary>
        public static byte[] ReadDeviceBuffer_mw2(int devID)
        {
            byte[] tempreadbuffer = null;                        
            XKDevice xkd = MW.GetXKDevice(XKdevices, devID);

            if (xkd != null && xkd.Type == (int)DeviceType.MW2)
            {
                byte[] write_buffer = new byte[PIEdevices[xkd.DevID].WriteLength];

                int retries = 0;
                int devdatacounttotal = 0;
                byte[] read_buffer = new byte[80];
                tempreadbuffer = new byte[35000];            

                // This request uses report value 2 in byte 0, unlike the PI3 request.
                write_buffer[0] = 2;
                write_buffer[1] = 0xBF;
                //end of device data is unitid (1 byte) + devid (16 bytes) + footer id (1 byte) + device options (4 bytes) + checksum and terminator (2 bytes) = 24 bytes
                    //round that up to the nearest multiple of 28 bytes, 4060 = (1015 * 4)
                uint issuestopread = 4060;
                int step = 28;
                // 4060 is already 145*28, so the loop leaves it unchanged; any other start value
                // would be raised to the next multiple of 28.
                while ((issuestopread % step) != 0)
                {
                    issuestopread++;
                }
                int devbuffertotal = (int)issuestopread;
                // The end offset goes out little-endian: 4060 is 0x0FDC, sent as 0xDC, 0x0F.
                write_buffer[4] = (byte)(issuestopread & 0xff);
                write_buffer[5] = (byte)(issuestopread >> 8 & 0xff);


                PIEdevices[xkd.DevID].SetDataCallback(_formMain);
                // callNever is turned on for the reads and afterward set to false, not restored to
                // a saved value.
                PIEdevices[xkd.DevID].callNever = true;

                int returncode = PIEdevices[xkd.DevID].WriteData(write_buffer);
               
                // Stops on a nonzero result, on the 1001st read, or once a reply's offset plus
                // size reaches 4060.
                while ((returncode == 0) && (devdatacounttotal < devbuffertotal))
                {

                    for (int cnt = 0; cnt < PIEdevices[xkd.DevID].ReadLength; cnt++)
                    {
                        read_buffer[cnt] = 0;
                    }                    

                    returncode = PIEdevices[xkd.DevID].BlockingReadData(ref read_buffer, 300);
                    retries++;

                    if (retries > 1000)
                        break;

                    if (returncode == 0)
                    {
                        // The MW2 reply layout differs from PI3: size in byte 1, little-endian
                        // offset in bytes 2-3, and payload from byte 4.
                        int datasize = read_buffer[1];
                        devdatacounttotal = read_buffer[3];
                        devdatacounttotal = (devdatacounttotal << 8) & 0xFF00;
                        devdatacounttotal = devdatacounttotal + read_buffer[2];

                        
                        //put data into appropriate array
                        for (int cnt = 0; cnt < datasize; cnt++)
                        {
                            tempreadbuffer[devdatacounttotal + cnt] = read_buffer[cnt + 4];

                        }
                        devdatacounttotal = devdatacounttotal + datasize;
                        
                    }
                }
               
                //reset pie class for normal operation
                PIEdevices[xkd.DevID].SetDataCallback(_formMain);
                PIEdevices[xkd.DevID].callNever = false;

                GetDevState(xkd);
            }

            return tempreadbuffer;
        }

        /// <summary>
        /// Both states first set the data callback to the main form; state 0 then turns callNever
        /// on and state 1 turns it off. Any other state changes nothing.
        /// </summary>
        public static void SetPIEDataCallback(int devindex, int state)
        {
            if (state == 0)
            {
                PIEdevices[devindex].SetDataCallback(_formMain);
                PIEdevices[devindex].callNever = true;
            }
            else if (state == 1)
            {
                PIEdevices[devindex].SetDataCallback(_formMain);
                PIEdevices[devindex].callNever = false;
            }
        }

        /// <summary>
        /// Runs from a pooled timer with a PieMsg: it disposes that timer, finds the device, and
        /// forwards the stored value to the device's script interface as a button, analog or string
        /// event.
        /// </summary>
        void PieMessageTimer(object obj)
        {
            PieMsg piemsg = (PieMsg)obj;

            // The key joins DevInfo[0], DevInfo[1], DevInfo[2], the control id and the value with
            // slashes, for example 5/1/2/12/0.
            string key = piemsg._DevInfo[0].ToString() + "/" + piemsg._DevInfo[1].ToString() + "/" + piemsg._DevInfo[2].ToString() + "/" + piemsg._CID.ToString() + "/" + piemsg._Val.ToString();
                TimerPool.DisposeTimer(key);

             XKDevice xkdev;
            xkdev= MW.GetXKDevice(XKdevices, piemsg._DevInfo[0],piemsg._DevInfo[2],true);
            if (xkdev != null)
                    {
                        XKButton xkb;
                        XKAnalog xka;
                        XKString xks;

                        // The control id is tried as a button, then an analog, then a string, and
                        // only the first match is reported. _StateVal is cast to bool, int[] or
                        // string to suit it, so a value of another type throws
                        // InvalidCastException.
                        xkb = MW.GetXKButton(xkdev,(ushort) piemsg._CID);
                        xka = MW.GetXKAnalog(xkdev, (ushort)piemsg._CID);
                        xks = MW.GetXKString(xkdev, (ushort)piemsg._CID);

                        if (xkb != null)
                        {
                            xkdev.ScriptInterface.XKEvent(xkb.CID, (bool)(piemsg._StateVal), -1, Environment.TickCount, piemsg._Val);
                        }
                        else if (xka != null)
                        {
                            xkdev.ScriptInterface.XKAnalogEvent(xka.CID, (int[])(piemsg._StateVal), -1, Environment.TickCount, piemsg._Val); 
                        }
                        else if (xks != null)
                        {
                            xkdev.ScriptInterface.XKStringEvent(xks.CID, (string)(piemsg._StateVal), -1, Environment.TickCount, piemsg._Val);
                        }
                    }
           
                    
        }

        /// <summary>
        /// Moves each top-level script named like &lt;pid&gt;_&lt;n&gt;.mw3 in MyScriptsPath into a
        /// subfolder named after the device directory whose XML lists a Mode with that PID.
        /// </summary>
        void RestructureMyScripts()
        {
            if (System.IO.Directory.Exists(MW.MyScriptsPath))
            {
                string[] filePaths = Directory.GetFiles(MW.MyScriptsPath, "*.mw3",
                                         SearchOption.TopDirectoryOnly);

                foreach (string fp in filePaths)
                {
                    Match m = System.Text.RegularExpressions.Regex.Match(Path.GetFileName(fp), "([0-9]+)_([0-9]+).mw3");
                    if (m.Success)
                    {
                        // The PID is parsed as Int16, so values above 32767 throw. Because it is
                        // compared as pid.ToString(), leading zeros drop: "0405_1.mw3" matches a
                        // PID attribute of "405" but not "0405".
                        int pid = Convert.ToInt16(m.Groups[1].Value);
                        string movetodir = "";
                        string devname = "";

                        if (System.IO.Directory.Exists(MW.DEVDIRPATH))
                        {
                            string[] xmlPaths = Directory.GetFiles(MW.DEVDIRPATH, "*.xml",
                                         SearchOption.AllDirectories);
 
                            // The first XML file in enumeration order with a matching mode decides
                            // the folder name, which is the name of the directory holding that
                            // file.
                            foreach (string xp in xmlPaths)
                            {
                                XElement xml = XElement.Load(xp);
                                IEnumerable<XElement> modes =
                                    from c in xml.Elements("Modes").Elements("Mode")
                                    select c;

                                foreach (XElement mode in modes)
                                {
                                    if (mode.Attribute("PID").Value == pid.ToString())
                                    {
                                        System.IO.FileInfo  f = new System.IO.FileInfo(xp);
                                        System.IO.DirectoryInfo d = f.Directory;
                                        devname = d.Name;
                                        break;
                                    }
                                }
                                if (!string.IsNullOrEmpty(devname))
                                    break;
                            }
                    }
                        // When nothing matches, devname stays empty and Path.Combine returns
                        // MyScriptsPath itself, so the emptiness check still passes.
                        movetodir = System.IO.Path.Combine(MW.MyScriptsPath, devname);
                        if (!string.IsNullOrEmpty(movetodir))
                        {
                            if (!System.IO.Directory.Exists(movetodir))
                                System.IO.Directory.CreateDirectory(movetodir);

                            
                            string fromFile = fp;
                            string toFile = Util.BuildFilePath(new string[] { MW.MyScriptsPath, devname, System.IO.Path.GetFileName(fromFile) });

                            // If a file already exists at the target, the source stays where it
                            // is.
                            if (!System.IO.File.Exists(toFile))
                                System.IO.File.Move(fromFile, toFile);
                        }
                    }
                }


            }

        }

        /// <summary>
        /// Each device script with an interface gets code 0 on resume and 1 on suspend; status
        /// changes are ignored. SessionEnding continues the scheme with 2 and 3.
        /// </summary>
        void PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            switch (e.Mode)
            {
                case PowerModes.Resume:
                    foreach (XKDevice xkd in XKdevices)
                    {
                        if (xkd.ScriptInterface != null)
                            xkd.ScriptInterface.SysPowerChange(0);
                    }
                    break;
                case PowerModes.Suspend:
 
                    foreach (XKDevice xkd in XKdevices)
                    {
                        if (xkd.ScriptInterface != null)
                            xkd.ScriptInterface.SysPowerChange(1);
                    }
                    break;
                case PowerModes.StatusChange:
                    break;

            }
        }


        /// <summary>
        /// Logoff sends 2 and system shutdown sends 3 to each device script that has an interface.
        /// </summary>
        void SessionEnding(object sender, SessionEndingEventArgs e)
        {

            switch (e.Reason)
            {
                case SessionEndReasons.Logoff:
                    foreach (XKDevice xkd in XKdevices)
                    {
                        if (xkd.ScriptInterface != null)
                            xkd.ScriptInterface.SysPowerChange(2);
                    }
                    break;
                case SessionEndReasons.SystemShutdown:
                    foreach (XKDevice xkd in XKdevices)
                    {
                        if (xkd.ScriptInterface != null)
                            xkd.ScriptInterface.SysPowerChange(3);
                    }
                    break;

            }
        }

        void sysTrayIcon_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // NotifyIcon opens its menu only on right click. Invoking the non-public
                // ShowContextMenu through reflection opens it on left click too.
                // Where NotifyIcon has no such method (mono), the menu is shown at the pointer.
                System.Reflection.MethodInfo mi = typeof(NotifyIcon).GetMethod("ShowContextMenu", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                if (mi != null)
                    mi.Invoke(sysTrayIcon, null);
                else
                    contextMenuStripSysTray.Show(Cursor.Position);
            }
           
        }

        /// <summary>
        /// Opens the first tray menu item, in menu order, whose name starts with XKDevice, by
        /// passing it to SelectDevice_taskbar with null event args; nothing happens if there is
        /// none.
        /// </summary>
        void sysTrayIcon_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            
                ToolStripMenuItem selectedmenu = null;

                for (int c = 0; c < contextMenuStripSysTray.Items.Count; c++)
                {
                    if (contextMenuStripSysTray.Items[c].Name.StartsWith("XKDevice"))
                    {
                        selectedmenu = (ToolStripMenuItem)contextMenuStripSysTray.Items[c];
                        break;
                    }
                }
                if (selectedmenu != null)
                {
                    SelectDevice_taskbar(selectedmenu, null);
                }
             
         }

        /// <summary>
        /// Compares window captions exactly and case-sensitively, returning on the first match.
        /// </summary>
        public static bool IsFormAlreadyOpen(string formTitle)
        {
            foreach (Form openForm in Application.OpenForms)
            {
                if (openForm.Text.Equals(formTitle))
                {
                    return true;
                }
            }
            return false;
        }

        private void toolStripMenuItem_Exit_Click(object sender, EventArgs e)
        {
            string message = "Software macros require MacroWorks 3.1 to be running.  Are you sure you want to exit?";

            string userChoice = MyMessageBox.ShowBox(
             message,
             "Confirm Exit",
             "",
             "",
             "E&xit",
             "&Cancel");

             // Only the answer "3" from MyMessageBox exits; null or any other answer keeps the
             // application running.
             if ((userChoice != null) && (userChoice.Equals("3")))
             {
                 TerminateApp();
             }

            
     
        }

        /// <summary>
        /// Conditional("RELEASE") removes calls to this method from any source file where RELEASE
        /// is not defined; the define at the top of this file keeps the call here.
        /// </summary>
        [Conditional("RELEASE")]
        public static void TerminateApp()
        {
            bool isprogramming = false;
            bool processexited = false;
            // If isProgramming returns true and sets isprogramming to false, MW3gProc is killed
            // and shutdown proceeds. If it returns true with isprogramming true, the method does
            // nothing. If it returns false, shutdown proceeds without the kill.
            if (_formMain.isProgramming(ref isprogramming))
            {
                if (!isprogramming)
                {
                    MW3gProc.Kill();
                    processexited = true;
                }
            }
            else
            {
                processexited = true;
            }
            
            if (processexited)
            {
                System.Diagnostics.Debug.WriteLine("Terminating app");
                // Shutdown order: scripts, interfaces, tray icon, pipe, trace listener, then the
                // process exit.
                foreach (XKDevice xkd in XKdevices)
                    if (xkd.ScriptInterface != null)
                        xkd.ScriptInterface.ScriptUnload();
                CloseInterfaceAll();
                _formMain.sysTrayIcon.Dispose();
                AbortPipe();
                _formMain.TerminateTraceListener();
                System.Environment.Exit(0);
            }
 
        }

        private void toolStripMenuItem_About_Click(object sender, EventArgs e)
        {
            
           MW.ShowAbout(this);

        }


        /// <summary>
        /// All four watcher handlers rescan the Plugins folder under STARTDIR and replace the
        /// Plugins list, whatever file changed.
        /// </summary>
        private void fsw_plugin_Changed(object sender, FileSystemEventArgs e)
        {
            Plugins = PluginServices.FindPlugins(Path.Combine(MW.STARTDIR, "Plugins"));
        }

        private void fsw_plugin_Created(object sender, FileSystemEventArgs e)
        {
            Plugins = PluginServices.FindPlugins(Path.Combine(MW.STARTDIR, "Plugins"));
        }

        private void fsw_plugin_Deleted(object sender, FileSystemEventArgs e)
        {
            Plugins = PluginServices.FindPlugins(Path.Combine(MW.STARTDIR, "Plugins"));
        }

        private void fsw_plugin_Renamed(object sender, RenamedEventArgs e)
        {
            Plugins = PluginServices.FindPlugins(Path.Combine(MW.STARTDIR, "Plugins"));
        }


        /// <summary>
        /// Sends the device's descriptor request and decodes the reply into one value per matching
        /// descriptor entry. Returns null for a null device or a final 307 result. Values follow
        /// the order of xkd.DescriptorData, not the order of DescNames.
        /// </summary>
        public static List<int> GetDeviceDescriptor(XKDevice xkd, List<string> DescNames)
        {
            if (xkd == null)
                return null;

            int devid = xkd.DevID;
            List<int> output = new List<int>();
            int retries = 0;
 
            byte[] inputreportvaluebyte = new byte[2];
            byte[] write_buffer = new byte[PIEdevices[devid].WriteLength];
            byte[] read_buffer = new byte[PIEdevices[devid].ReadLength];


            if (xkd.InputType.InputReport.ContainsKey(InputReport.DescriptorInfo.ToString()))
            {
 
               
                // Of the DescriptorInfo entries, the last one wins. Its key is the reply byte to
                // check and its value the byte that marks a descriptor reply. With no entries both
                // stay 0, so any reply whose byte 0 is 0 is accepted.
                foreach (KeyValuePair<byte, string> kvp in xkd.InputType.InputReport[InputReport.DescriptorInfo.ToString()])
                {
                    inputreportvaluebyte[0] = kvp.Key;
                    inputreportvaluebyte[1] = Convert.ToByte(kvp.Value);

                   
                }
            }

                // The request bytes come from the output report table as index/value pairs.
                SortedList<byte, byte> tmpoutput = LookupOutputReport(xkd, OutputReport.Descriptor_Request);
                foreach (KeyValuePair<byte, byte> kvp in tmpoutput)
                {
                    write_buffer[kvp.Key] = kvp.Value;

                }

                bool oldcallNever = PIEdevices[devid].callNever;
                bool oldsuppress = PIEdevices[devid].suppressDuplicateReports;

                // Only a request starting 0, 0xD6 turns callNever on and duplicate suppression
                // off. The same test guards restoring them, so the flags change only together.
                if (write_buffer[0] == 0 && write_buffer[1] == 0xD6)
                {
                    PIEdevices[devid].callNever = true;
                    PIEdevices[devid].suppressDuplicateReports = false;
                }
                PIEdevices[devid].WriteData(write_buffer);
                int returncode = PIEdevices[devid].BlockingReadData(ref read_buffer, 100);

                // && binds tighter than ||, so reading continues while a successful reply lacks
                // the marker byte or while the result is 304. A 304 counts 100 toward the limit
                // and any other read counts 1, so eleven 304 results or 1001 unmatched replies end
                // the wait through ReadLast.
                while (returncode == 0 && read_buffer[inputreportvaluebyte[0]] != inputreportvaluebyte[1] || returncode == 304)
                {
                    if (returncode == 304)
                        retries += 99;
                    retries++;

                    if (retries > 1000)
                    {
                        returncode = PIEdevices[xkd.DevID].ReadLast(ref read_buffer);
                        break;
                    }
                    returncode = PIEdevices[devid].BlockingReadData(ref read_buffer, 100);
                }
                // A 307 result, whether from reading or from ReadLast, restores the flags and
                // returns null.
                if (returncode == 307)
                {
                    if (write_buffer[0] == 0 && write_buffer[1] == 0xD6)
                    {
                        PIEdevices[devid].callNever = oldcallNever;
                        PIEdevices[devid].suppressDuplicateReports = oldsuppress;
                    }

                    return null;
                }
                else
                {
                    foreach (DescriptorInfo di in xkd.DescriptorData)
                    {
                        if (DescNames.Contains(di.Name))
                        {
                            
                            // A Bit of 0 or more yields 1 or 0 from that bit of the byte: Bit 3
                            // with byte 0x0C gives 1, since 0x0C & 8 is 8. A Bit of -1 yields the
                            // whole byte.
                            if (di.Bit > -1)
                            {
                                if ((read_buffer[di.Byte] & (byte)Math.Pow(2, di.Bit)) != 0)
                                    output.Add(1);
                                else
                                    output.Add(0);

                            }
                            else
                                output.Add(read_buffer[di.Byte]);
                        }
                        else if (DescNames.Contains("UnitID"))
                        {
                            output.Add(read_buffer[xkd.unitIDByte]);
                        }
                    }
                }
                if (write_buffer[0] == 0 && write_buffer[1] == 0xD6)
                {
                    PIEdevices[devid].callNever = oldcallNever;
                    PIEdevices[devid].suppressDuplicateReports = oldsuppress;
                }



            return output;
        }

        /// <summary>
        /// Sends one output report with the device's output report value in byte 0 and Wdata from
        /// byte 1, leaving the tail zero. Returns -1 for a null device, otherwise WriteData's
        /// result. Wdata longer than WriteLength - 1 throws IndexOutOfRangeException.
        /// </summary>
        public static int WriteDeviceData(XKDevice xkd, List<byte> Wdata)
        {
            if (xkd == null)
                return -1;

            int devid = xkd.DevID;
           
            byte[] write_buffer = new byte[PIEdevices[devid].WriteLength];
             
            write_buffer[0] = xkd.OutputType.ReportValue;

            for (int cnt = 0; cnt < Wdata.Count; cnt++)
            {
                write_buffer[cnt + 1] = Wdata[cnt];
            }
            return PIEdevices[devid].WriteData(write_buffer);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Collections;
using PIEHid32Net;
using System.Reflection;
using System.Threading;
using Interfaces;
using System.ServiceModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
namespace MW3r
{
    public partial class FormMain : Form, PIEDataHandler, PIEErrorHandler, MW3
    {
        #region Led Commands
        private void SetGreenLED(MWLib.XKDevice xkd, byte state)
        {
            //{0, 65, 187, 0, 1, 255, 1, 255, 255, 255, 255, 255, 255, 255, 255, 255}
            if (xkd.DevID < 0) { return; }

            System.Collections.Generic.List<int> ledCIDs = new System.Collections.Generic.List<int>();

            byte[] tempWriteData = new byte[PIEdevices[xkd.DevID].WriteLength];

            foreach (MWLib.XKLed x in xkd.XKControl.XKled)
            {
                // Init entries are moved to Off so that later calls see a definite state. Only
                // lights that are currently On go into the report mask.
                if (x.LS == MWLib.LedState.Init)
                {
                    x.LS = MWLib.LedState.Off;
                }

                if (x.LS == MWLib.LedState.On)
                {
                    ledCIDs.Add(x.CID);
                }
            }

            int CID = 3001;

            foreach (MWLib.XKLed x in xkd.XKControl.XKled)
            {
                if (x.CID == CID)
                {
                    // States 1 and 2 both turn the light on. Any other non-zero state only ends
                    // the search and leaves the stored state as it was.
                    if (state == 1 || state == 2)
                    {
                        x.LS = MWLib.LedState.On;
                        // If the light was already On, its CID is now in the list twice. Remove
                        // takes out only one copy, so it can remain after turning off.
                        ledCIDs.Add(x.CID);
                        break;
                    }
                    else if (state == 0)
                    {
                        x.LS = MWLib.LedState.Off;
                        ledCIDs.Remove(x.CID);
                        break;
                    }
                    break;
                }
            }

            SortedList<byte, byte> Write;
            if (xkd.Type == MWLib.DeviceTypes.Macroworks2)
            {
                //I don't understand why I send byte[] b = new byte[] {3, state}; to the routine
                //we add the 3rd byte into the template manually set ots a 0, in the function we go to another template, 
                //where the comand bytes are 0, 0 and the mask bytes are 0X FF, equal to what is send, but the proc does not change it, to do that
                //we add a 3rd byte in the data. Well, But, It does not hurt later, when we check type to WriteData
                Write = LookupOutputReport(xkd, ledCIDs, MWLib.OutputReport.LED_BITMAP_GREEN);
                // Byte 3 carries the requested state on type 2 units. Add throws if the looked-up
                // report already has key 3.
                Write.Add(3, state);
            }
            else
            {
                Write = LookupOutputReport(xkd, ledCIDs, MWLib.OutputReport.DEFAULT);
            }
            foreach (KeyValuePair<byte, byte> x in Write)
            {
                // Only the bytes in the report are set, and the rest of the buffer stays zero. So
                // the report keys must be below WriteLength.
                tempWriteData[x.Key] = x.Value;
            }
            PIEdevices[xkd.DevID].WriteData(tempWriteData);
        }

        private void SetRedLED(MWLib.XKDevice xkd, byte state)
        {
            //{0, 65, 187, 0, 2, 255, 2, 255, 255, 255, 255, 255, 255, 255, 255, 255}
            if (xkd.DevID < 0) { return; }

            System.Collections.Generic.List<int> ledCIDs = new System.Collections.Generic.List<int>();

            byte[] tempWriteData = new byte[PIEdevices[xkd.DevID].WriteLength];

            foreach (MWLib.XKLed x in xkd.XKControl.XKled)
            {
                if (x.LS == MWLib.LedState.Init)
                {
                    x.LS = MWLib.LedState.Off;
                }
                if (x.LS == MWLib.LedState.On)
                {
                    ledCIDs.Add(x.CID);
                }
            }

            int CID = 3002;

            foreach (MWLib.XKLed x in xkd.XKControl.XKled)
            {
                if (x.CID == CID)
                {
                    if (state == 1 || state == 2)
                    {
                        x.LS = MWLib.LedState.On;
                        ledCIDs.Add(x.CID);
                        break;
                    }
                    else if (state == 0)
                    {
                        x.LS = MWLib.LedState.Off;
                        ledCIDs.Remove(x.CID);
                        break;
                    }
                    break;
                }
            }
            SortedList<byte, byte> Write;
            if (xkd.Type == MWLib.DeviceTypes.Macroworks2)
            {
                Write = LookupOutputReport(xkd, ledCIDs, MWLib.OutputReport.LED_BITMAP_RED);
                Write.Add(3, state);
            }
            else
            {
                Write = LookupOutputReport(xkd, ledCIDs, MWLib.OutputReport.DEFAULT);
            }

            foreach (KeyValuePair<byte, byte> x in Write)
            {
                tempWriteData[x.Key] = x.Value;
            }
            PIEdevices[xkd.DevID].WriteData(tempWriteData);
        }

        private void SetDigiOut(MWLib.XKDevice xkd, int CID, byte state)
        {
            if (xkd.DevID < 0) { return; }

            System.Collections.Generic.List<int> ledCIDs = new System.Collections.Generic.List<int>();

            byte[] tempWriteData = new byte[PIEdevices[xkd.DevID].WriteLength];

            foreach (MWLib.XKDigiOut x in xkd.XKControl.XKdigiout)
            {
                if (x.LS == MWLib.LedState.Init)
                {
                    x.LS = MWLib.LedState.Off;
                }
                if (x.LS == MWLib.LedState.On)
                {
                    ledCIDs.Add(x.CID);
                }
            }

            foreach (MWLib.XKDigiOut x in xkd.XKControl.XKdigiout)
            {
                if (x.CID == CID)
                {
                    if (state == 1)
                    {
                        x.LS = MWLib.LedState.On;
                        ledCIDs.Add(x.CID);
                        break;
                    }
                    else if (state == 0)
                    {
                        x.LS = MWLib.LedState.Off;
                        ledCIDs.Remove(x.CID);
                        break;
                    }
                    break;
                }
            }
            SortedList<byte, byte> Write = LookupOutputReport(xkd, ledCIDs, MWLib.OutputReport.DIGIOUT_LEDS);
            foreach (KeyValuePair<byte, byte> x in Write)
            {
                tempWriteData[x.Key] = x.Value;
            }
            PIEdevices[xkd.DevID].WriteData(tempWriteData);
        }

        private void SetBacklightLED(MWLib.XKDevice xkd, List<UInt16> CID, byte state)
        {
            // This copy keeps the CIDs the caller asked for, separate from ledCID, which collects
            // every backlight now lit.
            System.Collections.Generic.List<int> listeCID = new System.Collections.Generic.List<int>();
            foreach (UInt16 c in CID)
            {
                listeCID.Add(c);
            }
            System.Collections.Generic.List<int> ledCID = new System.Collections.Generic.List<int>();

            SortedList<byte, byte> Write = new SortedList<byte, byte>();


            byte[] tempWriteData = new byte[PIEdevices[xkd.DevID].WriteLength];


            foreach (MWLib.XKBacklight x in xkd.XKControl.XKbacklight)
            {
                if (x.Name.Contains("Button"))
                {
                    if (x.LS == MWLib.LedState.Init || x.LS == MWLib.LedState.Off)
                    {
                        x.LS = MWLib.LedState.Off;
                    }
                    if (x.LS == MWLib.LedState.On)
                    {
                        ledCID.Add(x.CID);
                    }
                }
            }


            foreach (MWLib.XKBacklight x in xkd.XKControl.XKbacklight)
            {
                // Only backlights whose name contains "Button" are changed. Requested CIDs without
                // such an entry are still sent on type 2 units.
                if (x.Name.Contains("Button") && CID.Contains(x.CID))
                {
                    if (state == 1)
                    {
                        x.LS = MWLib.LedState.On;
                        ledCID.Add(x.CID);
                    }
                    else if (state == 0)
                    {
                        x.LS = MWLib.LedState.Off;
                        ledCID.Remove(x.CID);
                    }
                }
            }

            // Type 2 sends one report per requested CID, with state as the value. Types 0 and 1
            // send one combined report for all lit backlights, and other types send nothing.
            if (xkd.Type == MWLib.DeviceTypes.Macroworks2)
            {
                //For the XK-24, the led intensity is not the byte, we nned the state to be 0xC0 (Orange) or 0xFF
                //so we can't loop for CIDs, there are 2 of them: One for the intensity and one for the state
                //it's better to do each one independantly (using a prepared report too)
                for (int i = 0; i < listeCID.Count; i++)
                {
                    Write = LookupOutputReport(xkd, new List<int>() { listeCID[i] }, state, MWLib.OutputReport.BACKLIGHT_INT);
                    foreach (KeyValuePair<byte, byte> x in Write)
                    {
                        tempWriteData[x.Key] = x.Value;
                    }
                    PIEdevices[xkd.DevID].WriteData(tempWriteData);
                }
            }
            else if (xkd.Type == MWLib.DeviceTypes.Macroworks || xkd.Type == MWLib.DeviceTypes.Unrecognized)
            { 
                Write = LookupOutputReport(xkd, ledCID, state, MWLib.OutputReport.BACKLIGHT);
                foreach (KeyValuePair<byte, byte> x in Write)
                {
                    tempWriteData[x.Key] = x.Value;
                }
                PIEdevices[xkd.DevID].WriteData(tempWriteData);                
            }
        }

        private void SetSingleBacklightLED(MWLib.XKDevice xkd, UInt16 tCID, byte color, byte state)
        {
            //for XK-24 we want a white button at (whatever value we give (from 10 to 30 included) then orange for
            //tCIC + 1000
            //for XK-80 and XK-68 we want a white button at (whatever value we give (from 10 to 30 included) then orange for
            //tCIC + 1000
            UInt16 CID = (UInt16)(tCID + 10000);
            if (color == 1)
            {
                CID = (UInt16)(tCID + 11000);
            }

            System.Collections.Generic.List<int> listeCID = new System.Collections.Generic.List<int>();
            listeCID.Add(CID);

            System.Collections.Generic.List<int> ledCID = new System.Collections.Generic.List<int>();

            SortedList<byte, byte> Write = new SortedList<byte, byte>();


            byte[] tempWriteData = new byte[PIEdevices[xkd.DevID].WriteLength];


            foreach (MWLib.XKBacklight x in xkd.XKControl.XKbacklight)
            {
                if (x.Name.Contains("Button"))
                {
                    if (x.LS == MWLib.LedState.Init || x.LS == MWLib.LedState.Off)
                    {
                        x.LS = MWLib.LedState.Off;
                    }
                    if (x.LS == MWLib.LedState.On)
                    {
                        ledCID.Add(x.CID);
                    }
                }
            }

            foreach (MWLib.XKBacklight x in xkd.XKControl.XKbacklight)
            {
                if (x.Name.Contains("Button") && (CID == x.CID) )
                {
                    if (state == 1)
                    {
                        x.LS = MWLib.LedState.On;
                        ledCID.Add(x.CID);
                    }
                    else if (state == 0)
                    {
                        x.LS = MWLib.LedState.Off;
                        ledCID.Remove(x.CID);
                    }
                }
            }

            
            if (xkd.Type == MWLib.DeviceTypes.Macroworks2)
            {
                //For the XK-24, the led intensity is not the byte, we nned the state to be 0xC0 (Orange) or 0xFF
                //so we can't loop for CIDs, there are 2 of them: One for the intensity and one for the state
                //it's better to do each one independantly (using a prepared report too)
                for (int i = 0; i < listeCID.Count; i++)
                {
                    Write = LookupOutputReport(xkd, new List<int>() { listeCID[i] }, state, MWLib.OutputReport.BACKLIGHT_INT);
                    foreach (KeyValuePair<byte, byte> x in Write)
                    {
                        tempWriteData[x.Key] = x.Value;
                    }
                    PIEdevices[xkd.DevID].WriteData(tempWriteData);
                }
            }
            else if (xkd.Type == MWLib.DeviceTypes.Macroworks || xkd.Type == MWLib.DeviceTypes.Unrecognized)
            {
                Write = LookupOutputReport(xkd, ledCID, state, MWLib.OutputReport.BACKLIGHT);
                foreach (KeyValuePair<byte, byte> x in Write)
                {
                    tempWriteData[x.Key] = x.Value;
                }
                PIEdevices[xkd.DevID].WriteData(tempWriteData);
            }
        }

        private void SetFlashFrequency(MWLib.XKDevice xkd, byte freq)
        {
            if (xkd.Type == MWLib.DeviceTypes.Macroworks2)
            {
                byte[] tempWriteData = new byte[PIEdevices[xkd.DevID].WriteLength];

                SortedList<byte, byte> Write = new SortedList<byte, byte>();
                Write = LookupOutputReport(xkd, MWLib.OutputReport.LED_FLASH_FREQ);
                // Byte 2 carries the flash frequency. This report is only sent for type 2 units,
                // and other types ignore the call.
                Write.Add(2, freq);
                foreach (KeyValuePair<byte, byte> x in Write)
                {
                    tempWriteData[x.Key] = x.Value;
                }
                PIEdevices[xkd.DevID].WriteData(tempWriteData);
            }
        }

        #endregion
        #region .X Config

        //configPath can arrive as an empty string because of having been
        //run on a different machine where it could not find the device config 
        //file. This function tries to fix that if the script is already created.
        private void GetScriptTemplatePath(ref MWLib.XKDevice xkd)
        {
            //Select template file from XKdevice profiles template folder:
            if (String.IsNullOrEmpty(xkd.TemplateScriptPath) && Directory.Exists(xkd.DeviceFolderPath))
            {
                int index = -1;
                List<string> dirTemplates = new List<string>();
                // The search pattern is the exact file name, so the name filter below matches
                // every result. This keeps allTemplates and dirTemplates aligned, which the index
                // into allTemplates depends on.
                string[] allTemplates = Directory.GetFiles(xkd.DeviceFolderPath, "Script_" + xkd.PID.ToString() + "_template.mw3",
                    SearchOption.AllDirectories); // search sub-directories. there may be more than one device of this kind (MWFC2)
                foreach (string f in allTemplates)
                {
                    if (Path.GetFileName(f) == "Script_" + xkd.PID.ToString() + "_template.mw3")
                    {
                        dirTemplates.Add(f);
                    }
                }

                // A single hit is taken without asking. A cancelled selection leaves
                // TemplateScriptPath empty.
                if (dirTemplates.Count() > 1)
                {
                    MultiDeviceSelecter mds = new MultiDeviceSelecter();
                    index = mds.ShowMe(this, xkd.PID, new List<string>(allTemplates), MWLib.ScriptFileType.TEMPLATE);
                }
                else if (dirTemplates.Count() == 1)
                {
                    index = 0;
                }

                if (index > -1)
                {
                    xkd.TemplateScriptPath = allTemplates[index];
                }
            }
        }
        private void GenerateScriptFromTemplate(MWLib.Device device, int pid, int uid, string devFolderPath, ref string DevScriptPath, ref string DevScriptTemplatePath)
        {
            /*
             * Create a MW script with a template and save it to the MyScripts dir:           
             * devFolderPath example:  "QB-44-0-D"
             * (the device name, PID and UID should all be encoded in this!)
             * DevScriptPath example: "C:\Users\<user>\Documents\XKeys\Scripts\QB-44-0-D\Script_134_1.mw3"
             * DevScriptTemplatePath example: "Script_134_template.mw3"
            */
            string templatePath = null;
            // Only the last folder name is kept, so the script lands under
            // MyScriptsPath\<dirName>\Script_<pid>_<uid>.mw3.
            string dirName = devFolderPath.Substring(devFolderPath.LastIndexOf(Path.DirectorySeparatorChar) + 1);
            string file = "Script_" + pid.ToString() + "_" + uid.ToString() + ".mw3";
            
            string devScriptPath = MWLib.Util.BuildFilePath(MWLib.MW.MyScriptsPath, dirName, file);
            Assembly execAssembly = Assembly.GetExecutingAssembly();

            if (Directory.Exists(devFolderPath))
            {
                int index = -1;
                List<string> dirTemplates = new List<string>();
                string[] allTemplates = Directory.GetFiles(devFolderPath, "*_template.mw3",
                    SearchOption.AllDirectories); // search sub-directories. there may be more than one device of this kind (MWFC2)
                foreach (string f in allTemplates)
                {
                    if (Path.GetFileName(f) == "Script_" + pid.ToString() + "_template.mw3")
                    {
                        dirTemplates.Add(f);
                    }
                }

                if (dirTemplates.Count() > 1)
                {
                    MultiDeviceSelecter mds = new MultiDeviceSelecter();
                    index = mds.ShowMe(this, pid, new List<string>(dirTemplates), MWLib.ScriptFileType.TEMPLATE);
                }
                else if (dirTemplates.Count() == 1)
                {
                    index = 0;
                }

                // A chosen template is filled with the final flag set to true. When there is no
                // template or the choice is cancelled (index -1), the embedded resource
                // "MW3.ScripTemplate.mw3" is used with the flag set to false.
                if (index > -1)
                {
                    templatePath = dirTemplates[index];
                    StreamReader r = new StreamReader(templatePath, System.Text.Encoding.Unicode);
                    using (r)
                    {
                        MWLib.MW.ScriptFileWrite(devScriptPath, false, System.Text.Encoding.Unicode,
                            MWLib.MW.FillScripTemplate(r, device, pid, uid, true));
                        r.Close();
                    }
                }
                else if (index == -1)
                {
                    templatePath = "MW3.ScripTemplate.mw3";
                    Stream TemplateStream = execAssembly.GetManifestResourceStream(templatePath);
                    StreamReader r = new StreamReader(TemplateStream, System.Text.Encoding.Unicode);
                    using (r)
                    {
                        MWLib.MW.ScriptFileWrite(devScriptPath, false, System.Text.Encoding.Unicode,
                            MWLib.MW.FillScripTemplate(r, device, pid, uid, false));
                        r.Close();
                    }
                }

                // DevScriptPath is set only when devFolderPath exists. Otherwise the caller's
                // value stays as it was and no script is written.
                DevScriptPath = devScriptPath;
            }
        }


        private bool CheckSysTrayForItem(string ItemName)
        {
            foreach (ToolStripItem x in contextMenuStripSysTray.Items)
            {
                if (x.GetType() == typeof(System.Windows.Forms.ToolStripMenuItem))
                {
                    if (x.Name == ItemName)
                        return true;
                }
            }
            return false;

        }

        //like the old time :-)
        static public List<string> GetDevicesFromSysTray()
        {
            List<string> deviceItemNames = new List<string>();

            foreach (ToolStripItem x in _formMain.contextMenuStripSysTray.Items)
            {
                if (x.GetType() == typeof(System.Windows.Forms.ToolStripMenuItem))
                {
                    // The placeholder "No Device Connected" (Tag -1) is no device.
                    if (x.Tag != null && MWLib.Util.IsNumeric(x.Tag.ToString()) && x.Name.StartsWith("XKDevice"))
                        deviceItemNames.Add(x.Name);
                }
            }
            return deviceItemNames;
        }

        //for the advanced editor which is outside this class, return a shortened list
        static public SortedList<string, string> GetDevicesForAdvEditor()
        {
            SortedList<string, string> deviceScripts = new SortedList<string, string>();//name, script source

            string deviceKey;
            foreach (MWLib.XKDevice xkd in XKdevices)
            {
                // The key joins name, PID, UID and online flag with '|'. Two devices with
                // identical values throw in Add.
                deviceKey = xkd.DeviceName + "|" + xkd.PID.ToString() + "|" + xkd.UID.ToString() + "|" + xkd.Online.ToString();
                deviceScripts.Add(deviceKey, xkd.ScriptSource);
            }
            return deviceScripts;
        }

        private void ArbitrateUID(MWLib.Device device, int devPID, int devUID, int devID, string DevFolderPath, ref string matchingScriptPath, ref int validUID)
        {

            //device may be physically disconnected, so some properties like PID and FolderPath will be resolved from script.
            //the key will be the UID and value the scriptPath
            // 2015 note, fordevID == -1 it's possible the devices has been there IN THIS SESSION and has a Script in script_pid_Uid.mw3 already (BUG1)
            string devDirName = new DirectoryInfo(DevFolderPath).Name;
            SortedList<string, string> conflictingUIDs = new SortedList<string, string>();

            //the script must exist in the folder or in user's Scrips folder and have the right filename
            //BUG1: ?Don't understand, if not found will the function never do the next pass (continue)???
            //2015: BUG1: It's not true, BUG1 didn't exist or was for 2.14. If the device is idle and not found we just won't flash the unit, so
            //the uid will be fixed and happens the same of the next pass, all is rght here in the code in 2015
            if (XKdevices != null && XKdevices.Count() > 0)
            {
                foreach (MWLib.XKDevice x in XKdevices)
                {
                    //take the UIDs already taken (by other devices)
                    if (x.DevID >= 0 && x.PID == devPID && x.UID == devUID)//we also take the disconnected devices!!!
                    {
                        // Keys carry a '*' prefix to mark them as coming from known devices. The
                        // Contains check keeps SortedList.Add from throwing on a duplicate key.
                        if (!conflictingUIDs.Keys.Contains('*' + x.UID.ToString()))
                        {
                            conflictingUIDs.Add('*' + x.UID.ToString(), x.ScriptPath);
                        }

                    }
                }
            }


            if (conflictingUIDs.Count() == 0)
            {
                if (Directory.Exists(DevFolderPath))
                {
                    // The device folder is searched before the user's MyScripts folder, and the
                    // first file with the exact name "Script_<PID>_<UID>.mw3" wins.
                    string[] scriptFiles = Directory.GetFiles(DevFolderPath, "*.mw3", SearchOption.AllDirectories);
                    //check scripts inside device directory
                    foreach (string scriptFile in scriptFiles)
                    {
                        string tempname = System.IO.Path.GetFileName(scriptFile);
                        if (tempname == "Script_" + devPID.ToString() + "_" + devUID.ToString() + ".mw3")
                        {
                            matchingScriptPath = scriptFile;
                            break;                                   //if we find one, exit.
                        }
                    }
                }

                if (String.IsNullOrEmpty(matchingScriptPath) &&
                    Directory.Exists(Path.Combine(MWLib.MW.MyScriptsPath, devDirName)))
                {
                    string[] scriptFiles = Directory.GetFiles(Path.Combine(MWLib.MW.MyScriptsPath, devDirName),
                        "*.mw3", SearchOption.AllDirectories);
                    // check user scripts folder
                    foreach (string scriptFile in scriptFiles)
                    {
                        string tempname = System.IO.Path.GetFileName(scriptFile);
                        if (tempname == "Script_" + devPID.ToString() + "_" + devUID.ToString() + ".mw3")
                        {
                            matchingScriptPath = scriptFile;
                            break;                                   //if we find one, exit.
                        }
                    }
                }


                //at this point we don't have a matching script for the device... 
                //BUG 1 ???: it's wrong, see comment above (2015)
                //(this happens when plugging in an XK-24 whose UID is 0 away from the computer so it's uid is read as 0)
                //We do this whole thing to help the uid conflict with zero as uid....reason for doing this thing?
                if (String.IsNullOrEmpty(matchingScriptPath))
                {
                    // A UID of zero with no script always goes through the prompt, with UIDzero
                    // true. Any other unmatched UID is kept as a new, non-conflicting one.
                    if (devUID == 0)
                    {
                        //ask the user to change this unused device's UID.
                        UserPrompt_UID(device, devDirName, ref conflictingUIDs, devPID, devUID, devID, ref validUID, true);
                        foreach (KeyValuePair<string, string> x in conflictingUIDs)
                        {
                            // The '*' is stripped so the chosen UID matches both device keys and
                            // file keys. An entry with an empty path leaves matchingScriptPath
                            // unset.
                            if (x.Key.TrimStart(new char[] { '*' }) == validUID.ToString())
                            {
                                if (String.IsNullOrEmpty(x.Value))
                                    break;//we decided for a number but we don;t have a populated ScriptPath
                                matchingScriptPath = x.Value;
                                break;
                            }
                        }
                    }
                    else if (devUID > 0)
                    {
                        //we keep the UID, setSpin down there will really set the spinner
                        //else  this is new and non conflicting uid and
                        //we won't over-write config file.
                        validUID = devUID;
                        return;//use UID as purposed by user
                    }
                }

                else//result found so, no need to work anymore
                {
                    validUID = devUID;
                    return;                                                //exit    
                }

            }
            else if (conflictingUIDs.Count() > 0)
            {
                UserPrompt_UID(device, devDirName, ref conflictingUIDs, devPID, devUID, devID, ref validUID, false);
                foreach (KeyValuePair<string, string> x in conflictingUIDs)
                {
                    if (x.Key.TrimStart(new char[] { '*' }) == validUID.ToString())
                    {
                        if (String.IsNullOrEmpty(x.Value))
                            break;//we decided for a number but we don;t have a populated ScriptPath
                        matchingScriptPath = x.Value;
                        break;
                    }
                }
            }
        }
        private int ReadUID(string DevConfigPath, int devID, MWLib.Device device)
        {
            //try to get the uid from the active usb device, else get it from the configure xml (won't happen, all classes have ttheir own UIDs
            int count = 0;
            int resultread = 1;
            int uid = -1;
            // A device with no input report gives -1 at once, and no buffer is allocated.
            if (PIEdevices[devID].ReadLength == 0) { return -1; }
            byte[] readData = new byte[PIEdevices[devID].ReadLength];

            if (device.Type == MWLib.DeviceTypes.Macroworks || device.Type == MWLib.DeviceTypes.Unrecognized)//MFC and QB
            {
                bool breakLoop = false;
                while (resultread != 0)
                {
                    resultread = PIEdevices[devID].ReadLast(ref readData);
                    count++;
                    if (MWLib.MW.GetInputReportType(device, readData) != MWLib.InputReport.GENERAL_DATA_UPDATE_1)
                    { resultread = 1; }

                    // This bounds the busy loop at 500000 reads. If no general-data report
                    // arrives, the method returns -1 and reads no byte from readData.
                    if (count > 500000)
                    {
                        breakLoop = true;
                        break;
                    }
                }

                if (!breakLoop)
                {                   
                    uid = readData[device.input.generalData.unitID.Byte];//this byte has a 5[XX] value, no idea why!
                }
                else
                {
                    uid = -1;
                }                
            }

            // Type 2 units give the UID through a device descriptor, not through an input report.
            // Any type other than 0, 1 or 2 returns -1.
            if (device.Type == MWLib.DeviceTypes.Macroworks2)//else if joystick or K control
            {
                uid = GetDeviceDescriptor(device, devID, "UnitID");
            }

            return uid;
        }
        public static string GetConfigPathFromDevFolder(int PID)
        {
            List<string> pList = new List<string>();
            int userOption = -1;
            string profilePath = "";
            //we get asingle string "filename.xml" then we just have to join MW.DEVDIRPATH + profilepath

            //Look in Devices directory, find xml file with PID matching current.
            //Issues of duxplicate Config files
            if (Directory.Exists(MWLib.MW.DEVDIRPATH))
            {
                string[] xmlFiles = Directory.GetFiles(MWLib.MW.DEVDIRPATH, "*.xml", SearchOption.AllDirectories);
                foreach (string xmlFile in xmlFiles)
                {
                    // Each .xml file is loaded in full, so a malformed file anywhere under
                    // DEVDIRPATH throws out of this method.
                    XElement root = XElement.Load(xmlFile);
                    var modes = from c in root.Elements("Modes").Elements("Mode") select c;

                    foreach (XElement mode in modes)
                    {
                        // Attribute("PID") is dereferenced directly, so a Mode element without a
                        // PID attribute throws here. The break means each file is listed at most
                        // once, even if several of its modes match.
                        if (mode.Attribute("PID").Value == PID.ToString())
                        {
                            pList.Add(xmlFile);//xmlFile is the full path, not the "file path property on XML.Mode element"!
                            break;//break the foreach loop to continue in the initial one
                        }
                    }
                }
            }
            // With more than one match the user picks a file. A cancel, or no match at all,
            // returns an empty string.
            if (pList.Count > 1)
            {
                MultiDeviceSelecter mds = new MultiDeviceSelecter();
                userOption = mds.ShowMe(_formMain, PID, pList, MWLib.ScriptFileType.DEVICE);
                if (userOption >= 0)
                {
                    profilePath = pList[userOption];
                }
            }
            else if (pList.Count == 1)
            {
                profilePath = pList[0];
            }

            return profilePath;
        }
        #endregion
        #region Scripts and Configs
        private void VerifyMyDeviceInScript(ref MWLib.XKDevice xkd)
        {
            int pid = -1;
            int uid = -1;

            StringBuilder sb = new StringBuilder();

            List<string> scriptLines = new List<string>(Regex.Split(xkd.ScriptSource, "\r\n"));
            // FindIndex returns -1 when no line holds [MWTAG8], and scriptLines[-1] below would then
            // throw. So the script is expected to always contain the device-descriptor line.
            int idx = scriptLines.FindIndex(0, new MWLib.stringMatcher("[MWTAG8]").Match);
            // This captures {PID, x, UID}, where the second and third numbers may be negative.
            // Only groups 1 and 3 are used.
            Match m = Regex.Match(scriptLines[idx], "{([0-9]+), (-[0-9]+|[0-9]+), (-[0-9]+|[0-9]+)}");

            if (MWLib.Util.IsNumeric(m.Groups[1].Value) == true)
            {
                // Convert.ToInt16 throws on values above 32767 that pass IsNumeric.
                pid = Convert.ToInt16(m.Groups[1].Value);
            }
            if (MWLib.Util.IsNumeric(m.Groups[3].Value) == true)
            {
                uid = Convert.ToInt16(m.Groups[3].Value);
            }

            // The descriptor line is rewritten whenever the PID or UID differs from the device.
            // The middle value is always written as -1.
            if (pid != xkd.PID || uid != xkd.UID)
            {                
                scriptLines.RemoveAt(idx);
                scriptLines.Insert(idx, "\tDim MyDevice As Integer() = {" + xkd.PID + ", " + (-1) + ", " + xkd.UID + "} 'Device Descriptor [MWTAG8]");
                xkd.ScriptSource = MWLib.MW.ScriptLinesToString(scriptLines);

                MWLib.MW.ScriptFileWrite(xkd.ScriptPath, false, System.Text.Encoding.Unicode, xkd.ScriptSource);
            }

            int index1 = -1;
            int index2 = -1;

            // When a marker appears more than once, the last one wins.
            for (int i = 0; i < scriptLines.Count(); i++)
            {
                if (scriptLines[i].StartsWith("'") && scriptLines[i].Contains("[MWTAG1]"))
                {
                    index1 = i;
                }
                if (scriptLines[i].StartsWith("'") && scriptLines[i].Contains("[/MWTAG1]"))
                {
                    index2 = i;
                }
            }

            if (index1 < 0 || index2 < 0)
            { return; }

            bool configFileWasFound = false;
            // This is split again from ScriptSource, which may have just been rewritten above.
            // index1 and index2 come from scriptLines, so both lists need the same line count, and the
            // rewrite keeps it.
            List<string> lines = new List<string>(Regex.Split(xkd.ScriptSource, "\r\n"));
            // Only the first [MWTAG18] line inside the block is looked at. If a tag line fails the
            // regex, it is still counted as found, so no second tag is inserted.
            for (int i = index1; i <= index2; i++)
            {
                if (lines[i].Contains("[MWTAG18]"))
                {
                    configFileWasFound = true;
                    Match m1 = Regex.Match(lines[i], ":[\\s]*(.*\\.xml)");
                    if (!m1.Success)
                        break;

                    // The +9 skips the 9 characters of "\Devices\", so the tag holds the path
                    // relative to the Devices folder. For example "C:\X\Devices\QB\a.xml" becomes
                    // "QB\a.xml". If ConfigPath has no "\Devices\", IndexOf gives -1 and the +9
                    // cuts off the first 8 characters.
                    string devConfigPath = xkd.ConfigPath.Substring(xkd.ConfigPath.IndexOf(Path.DirectorySeparatorChar + "Devices" + Path.DirectorySeparatorChar) + 9);//storedconfigname
                    string scriptConfigPath = m1.Groups[1].Value;//scriptconfigpath
                    if (scriptConfigPath != devConfigPath)//if names/paths differ update the tag
                    {
                        lines[i] = "' Config Path: " + devConfigPath + " [MWTAG18]";
                        xkd.ScriptSource = MWLib.MW.ScriptLinesToString(lines);

                        MWLib.MW.ScriptFileWrite(xkd.ScriptPath, false, System.Text.Encoding.Unicode, xkd.ScriptSource);
                    }

                    break;
                }
            }

            //this script has no config file path (was generated with 3.01), insert it
            if (!configFileWasFound)
            {
                string newConfigPath = xkd.ConfigPath.Substring(xkd.ConfigPath.IndexOf(Path.DirectorySeparatorChar + "Devices" + Path.DirectorySeparatorChar) + 9);//storedconfigname
                // Inserting at index2 puts the new tag just inside the closing [/MWTAG1] line.
                lines.Insert(index2, "' Config Path: " + newConfigPath + " [MWTAG18]");
                xkd.ScriptSource = MWLib.MW.ScriptLinesToString(lines);
                MWLib.MW.ScriptFileWrite(xkd.ScriptPath, false, System.Text.Encoding.Unicode, xkd.ScriptSource);
            }
        }

        private void VerifyRCPathInScript(ref MWLib.XKDevice xkd)
        {
            //script verify for pathway. hopefully redundant, previous updated as in 70 build
            //update config path to where it ought to be.
            int index1 = -1;
            int index2 = -1;
            bool configFileWasFound = false;

            List<string> lines = new List<string>(Regex.Split(xkd.ScriptSource, "\r\n"));
            for (int i = 0; i < lines.Count(); i++)
            {
                if (lines[i].StartsWith("'") && lines[i].Contains("[MWTAG1]"))
                {
                    index1 = i;
                }
                if (lines[i].StartsWith("'") && lines[i].Contains("[/MWTAG1]"))
                {
                    index2 = i;
                }
            }
            // A script without both [MWTAG1] markers is left unchanged.
            if (index1 >= 0 && index2 >= 0)
            {
                for (int i = index1; i <= index2; i++)
                {
                    if (lines[i].Contains("[MWTAG18]"))
                    {
                        configFileWasFound = true;
                        Match m1 = Regex.Match(lines[i], ":[\\s]*(.*\\.xml)");
                        if (!m1.Success)
                            break;

                        string devConfigPath = xkd.ConfigPath.Substring(xkd.ConfigPath.IndexOf(Path.DirectorySeparatorChar + "Devices" + Path.DirectorySeparatorChar) + 9);//find the subpath in the configpath property
                        string scriptConfigPath = m1.Groups[1].Value;

                        if (scriptConfigPath != devConfigPath)
                        {
                            lines[i] = "' Config Path: " + devConfigPath + " [MWTAG18]";
                            xkd.ScriptSource = MWLib.MW.ScriptLinesToString(lines);

                            MWLib.MW.ScriptFileWrite(xkd.ScriptPath, false, System.Text.Encoding.Unicode, xkd.ScriptSource);
                        }

                        break;
                    }
                }

                if (!configFileWasFound)
                {
                    string newConfigPath = xkd.ConfigPath.Substring(xkd.ConfigPath.IndexOf(Path.DirectorySeparatorChar + "Devices" + Path.DirectorySeparatorChar) + 9);
                    lines.Insert(index2, "' Config Path: " + newConfigPath + " [MWTAG18]");
                    xkd.ScriptSource = MWLib.MW.ScriptLinesToString(lines);
                    MWLib.MW.ScriptFileWrite(xkd.ScriptPath, false, System.Text.Encoding.Unicode, xkd.ScriptSource);
                }
            }
        }

        public static string GetConfigPathFromScript(string scriptPath)
        {
            string ConfigPath = "";

            if (!String.IsNullOrEmpty(scriptPath))
            {
                StreamReader sr = null;
                FileStream fs = null;

                try
                {
                    // The first attempt reads as UTF-16. If opening fails (for example, the file
                    // is locked), the file is reopened with ReadWrite sharing and the reader's
                    // default encoding.
                    sr = new StreamReader(scriptPath, Encoding.Unicode);
                }
                catch
                {
                    fs = File.Open(scriptPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    sr = new StreamReader(fs);
                }

                using (sr)
                {
                    // The loop stops at the first valid tag or at end of file. A tag line without
                    // a ".xml" match does not stop the search.
                    while (String.IsNullOrEmpty(ConfigPath))
                    {
                        string line = sr.ReadLine();
                        if (!String.IsNullOrEmpty(line) && line.Contains("[MWTAG18]"))
                        {
                            Match m = Regex.Match(line, ":[\\s]*(.*\\.xml)");
                            if (m.Success)
                            {
                                string tempConfigPath = m.Groups[1].Value;//now config path has the xml file in it, not the full path!!!                            
                                if (!String.IsNullOrEmpty(tempConfigPath))
                                {
                                    // The tag stores a path relative to DEVDIRPATH, and this turns
                                    // it back into a full path.
                                    ConfigPath = Path.Combine(MWLib.MW.DEVDIRPATH, tempConfigPath);
                                }
                            }
                        }
                        else
                        { if (line == null) { break; } }
                    }

                    if (fs != null)
                    { fs.Close(); }
                    if (sr != null)
                    { sr.Close(); }
                }
            }

            return ConfigPath;
        }

        #endregion
        #region MISC

        public static void SetNotifyIcon(MWIcons icontype)
        {
            _formMain.sysTrayIcon.Icon = icons[icontype];
        }

        private void UserPrompt_UID(MWLib.Device device, string devDirName, ref SortedList<string, string> conflictingUIDs, int devPID, int devUID, int devID, ref int validUID, bool UIDzero)
        {
            //UPDATE: this function looks for the conflicting uid in folders and in opened devices.
            //We should no rely in the XKdevices here, but just to be sure we add it yet.
            // initially conflictingUIDs contains ScriptPaths and UIDs. The ScriptPahts are used for opened devices
            // XKdevices exists in (in the whole program) with all local opend and closed devices
            // researching in folders if not keyed with * will fail in devices already known by the process, so we have to add the files
            // so there is no ScriptPaths listed
            conflictingUIDs = new SortedList<string, string>();
            if (XKdevices != null && XKdevices.Count() > 0)
            {
                foreach (MWLib.XKDevice x in XKdevices)
                {
                    //take the UIDs already taken (by other devices)
                    if (x.DevID >= 0 && x.PID == devPID )//we also take the disconnected devices!!! note UIDs can differ, we want u
                    {
                        if (!conflictingUIDs.Keys.Contains('*' + x.UID.ToString()))
                        {
                            conflictingUIDs.Add('*' + x.UID.ToString(), x.ScriptPath);
                        }

                    }
                }
            }


            //search for UIDS in existent .mw3 files
            if (Directory.Exists(Path.Combine(MWLib.MW.MyScriptsPath, devDirName)))
            {
                string[] scriptFiles = Directory.GetFiles(Path.Combine(MWLib.MW.MyScriptsPath, devDirName),
                        "*.mw3", SearchOption.AllDirectories);
                //in theory, a configfile was found in _formMain.setspinder 
                //so DECIVEMACROLOCATION have a subfolder (a device serial) 
                //and all UIDS have to have a .mw3 script (some can be disconnected and not in 
                // the conflictuids yet but, have a scripts which is the uniqueness of a UID...but,
                // no, UIDS are ALWAYS repopulated in uidconflicts->preferences->device->device list
                //there is always a device in sight there
                // code is correct, but can be simplified (iterating only in the device folders)

                foreach (string scriptFile in scriptFiles)                //I learned that cs allows var format in foreach
                {
                    // The dot is unescaped and the pattern has no end anchor, so any character may
                    // stand before "mw3". For example "Script_134_7.mw3" gives key "7".
                    Match r = Regex.Match(Path.GetFileName(scriptFile), "^Script_" + devPID + @"_([0-9]+).mw3");
                        
                    // File-derived keys have no '*' prefix, so they sit beside "*n" keys of known
                    // devices. A file already listed under a "*" key is skipped by its path, so
                    // the same script does not show up twice.
                    if (r.Success && !conflictingUIDs.Values.Contains(scriptFile) && !conflictingUIDs.Keys.Contains(r.Groups[1].Value))
                    {
                        conflictingUIDs.Add(r.Groups[1].Value, scriptFile);
                    }
                }
            }

            //2015: note that this conflictingUIDs have keys which are UIDs of conflicting devices AND of suggested UIDs "*UID"
            //suggested UIDs can have a folder or script associated or not
            int newSelectedUID = -1;
            if (conflictingUIDs.Count() > 0)
            {
                //Arbitratin suggest an available UID   
                string maxUIDKey = MWLib.Util.MaxValue(conflictingUIDs.Keys);
                if (MWLib.Util.IsNumeric(maxUIDKey) == true)
                {
                    /*
                     * This part needs to be evaluated against tthe original UIDArbitrator's Linkedin
                     * I'm doubting the operator here + Here it's a first approach of a suggestion for a non conflicting UID
                     * Maybe it needs to be tweaked. for instance, In the very first time it suggest the number 8 wich is
                     * weird and can be just an unlucky random number.
                     * How the Work2's code will behave and change is still not clear
                    */
                    newSelectedUID = Convert.ToInt16(maxUIDKey) + 1;    
                }
            }
            else
            {
                newSelectedUID = 1;
            }

            string title = "";
            string msg = "";
            // An empty conflict list gives no message, so no dialog is shown and validUID falls
            // through to 1.
            if (!UIDzero && conflictingUIDs.Count() > 0)// there's nopoint is message of (UIDzero && conflictingUIDs.Count() == 0)
            {
                title = "Unit ID Conflict";
                msg = "MacroWorks 3.1 detected a Unit ID conflict. Please check the conflicting scripts below and select another Unit ID for the device with the flashing indicator (if avaliable).\r\n* You can not select a conflicting script.";
            }
            else if (UIDzero && conflictingUIDs.Count() > 0)
            {
                title = "Unit ID Zero";
                msg = "MacroWorks 3.1 detected a new device with zero Unit ID\r\n(with the flashing indicator)\r\nYou must assign this device a non-zero Unit ID. Please select from the list available or enter a new value and click 'OK'.";

            }

            if(msg != "")
            {
                // ledFlashActive is set for as long as the arbitration dialog is showing and is cleared
                // right after the flash timer is disposed.
                ledFlashActive = true;
                // While the dialog is open, the unit's light 3001 flashes through a timer (first
                // tick at 500 ms, then every 300 ms), so the user can tell which device the prompt
                // is about. The timer is disposed only after ShowArbitrator returns, so the
                // flashing lasts for as long as the modal dialog is open.
                FlashLedTimer = new System.Threading.Timer(new TimerCallback(FlashLEDTimerEvent2), new MWLib.Flasher2(device, 3001, devID, false), 500, 300);
                string newUID = UIDArbitrator.ShowArbitrator(this, devUID.ToString(), msg, title, device.Name, newSelectedUID.ToString(), conflictingUIDs);
                if (!String.IsNullOrEmpty(newUID))
                {
                    // A blank answer from the arbitrator leaves validUID unchanged.
                    validUID = Convert.ToInt16(newUID);
                }
                FlashLedTimer.Dispose();
                ledFlashActive = false;
                return;
            }                    

            // This is reached only when no message was built, for example when conflictingUIDs is
            // empty.
            validUID = 1;//should not happen
        }
        #endregion
    }

}

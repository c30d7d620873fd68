/*
 * Runs the main form's menu and button commands. These cover update download and install prompts,
 * a stop handshake for the update thread, switching between software and hardware-resident modes,
 * editing tagged comment lines in the device's script text, sending command byte lists to the
 * device, launching helper programs, blinking the device LED from a timer, and reconciling
 * hardware macros between script and device. Almost every command works on the currently selected
 * device held in xd and returns early when it is null. Script edits follow one pattern: split
 * xd.ScriptSource into lines, change or insert a tagged line, join the lines back through
 * ScriptLinesToString, store the result, then call LorvarioUpdateSelectedDevice and
 * UpdateScriptInfo so the form reflects the new text. MyMessageBox answers are compared as the
 * strings "2", "3" and "4", and in every dialog here they match the fourth, fifth and sixth
 * arguments, the button label slots.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using Ini;
using MWLib;
using ControlLib;
using System.Linq;
using System.ServiceModel;
using System.Text.RegularExpressions;

namespace MW3g
{
    public partial class FormMain : Form
    {
        #region image handling and update handling

        /// <summary>
        /// Called with the outcome of an installer download. A failed download only shows an error,
        /// while a successful one asks whether to run the installer.
        /// </summary>
        private void OnDownloadFinished(bool downloaded, string filePath)
        {
            if (!downloaded)
            {
                MessageBox.Show("Unable to download the installer. Please try again.", "Download Error",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            String msgText = "Install new version?"+Environment.NewLine+
                "MacroWorks 3.1 will close automatically.";

            // The label slots here are empty, empty, Yes, No, so Yes answers "3". Any other answer
            // ends the method with nothing done.
            string btnPressed = MyMessageBox.ShowBox(msgText, "Check for Updates", "", "", "&Yes", "&No");
            if (btnPressed == "3")
            {
                try
                {
                    // The installer path is recorded before launching, and xd is cleared so that
                    // commands which check for a selected device do nothing afterwards.
                    SaveFilePathToDelete(filePath);
                    xd = null;
                    Process.Start(filePath);
                }
                catch (Exception e)
                {
                    // If launching fails, the downloaded file is deleted. The launch exception is
                    // logged only when that deletion also throws, and the error box is shown in
                    // either case.
                    try
                    {

                        System.IO.File.Delete(filePath);
                    }
                    catch
                    {
                        MWLib.MW.LogErrorText(e, true);
                    }
                    MyMessageBox.ShowBox("Error executing the installer", "MacroWorks 3.1", "", "&OK", "", "");
                }
            }
        }

        /// <summary>
        /// Polled by the update worker, and the zero timeout keeps the check from blocking. When
        /// the stop event is set, it also signals updateThreadStopped, which lets StopThread's wait
        /// loop finish, and it returns true so the worker can exit.
        /// </summary>
        private bool ShouldStop()
        {
            // Stop if Stop event is set
            if (updateStopThread.WaitOne(0, true))
            {
                updateThreadStopped.Set();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Asks the update thread to stop and blocks until it does, in 100 ms waits. Each wait
        /// either sees updateThreadStopped set by ShouldStop or times out, and Application.DoEvents
        /// keeps the form pumping messages between waits. The loop also ends if the thread dies
        /// without calling ShouldStop, and nothing happens when no thread exists or it has already
        /// ended.
        /// </summary>
        public void StopThread()
        {
            if (updateThread != null && updateThread.IsAlive)
            {
                updateStopThread.Set();
                while (updateThread.IsAlive)
                {
                    if (WaitHandle.WaitAll(new ManualResetEvent[] { updateThreadStopped }, 100, true))
                    {
                        break;
                    }
                    Application.DoEvents();
                }
            }
        }

        /// <summary>
        /// Here the slots are empty, Yes, No, Cancel, so only Yes ("2") returns true. No, Cancel
        /// and the no-update case all return false.
        /// </summary>
        private bool OnAskUser(bool newVersion)
        {
            if (!newVersion)
            {
                MyMessageBox.ShowBox("No updates available", "Check for Updates", "", "&OK", "", "");
                return false;
            }
            string btnPressed = MyMessageBox.ShowBox("Download new version?", "Check for Updates", "", "&Yes", "&No", "Cancel");
            if (btnPressed == "2")
                return true;
            else
                return false;
        }
        #endregion

        /// <summary>
        /// Forwards to the Unit ID changer menu handler, with a null EventArgs.
        /// </summary>
        private void buttonuidchange_Click(object sender, EventArgs e)
        {
            this.unitIDChangerToolStripMenuItem_Click(this, null);
        }

        /// <summary>
        /// Needs a selected device that is online. The dialog offers OK ("2"), Save Copy ("3") and
        /// Cancel ("4").
        /// </summary>
        private void ImporttoolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (xd == null || !xd.Online) return;

            string msgText1 = "This action will overwrite the current script and legends.  Click OK to continue, Save Copy to save a copy of the current script and legends and continue or Cancel to abort.";
            string btnChoice1 = MyMessageBox.ShowBox(msgText1, "Load Script and Legends", "", "&OK", "&Save Copy", "&Cancel");
            // Save Copy first runs Save As, then continues exactly like OK with a file picker
            // opened in the device folder. Cancelling the picker leaves the current script
            // untouched.
            if (btnChoice1 == "3")
                saveAsToolStripMenuItem_Click(this, null);
            if (btnChoice1 == "2" || btnChoice1 == "3")
            {
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.Filter = "MW3 Script|*.mw3";
                ofd.InitialDirectory = xd.DeviceFolderPath;
                DialogResult result = ofd.ShowDialog();

                if (result == DialogResult.OK)
                {
                    LorvarioLoadScript(ofd.FileName);
                }
                return;
            }

            if (btnChoice1 == "4") return;
        }

        #region menu code

        /// <summary>
        /// Sets guimode, the status strip text, the two menu check marks and hardware mode
        /// enablement together, so they stay consistent. The tagged variants show the same text and
        /// checks as their plain modes but disable the mode menu, so the user cannot switch away
        /// from them through that menu.
        /// </summary>
        private void ChangeGUIMode(GUIMode gmode)
        {
            if (gmode == GUIMode.HWresident)
            {
                modeToolStripMenuItem.Enabled = true;
                guimode = GUIMode.HWresident;
                SetToolStrip(toolStripStatusLabelMode, "Mode: Hardware Resident", "MacroWorks 3.1 is in Hardware Resident Mode");
                swModeToolStripMenuItem.CheckState = CheckState.Unchecked;
                hwResidentModeToolStripMenuItem.CheckState = CheckState.Checked;

                EnableHWMode(true);
            }
            else if (gmode == GUIMode.Software)
            {
                modeToolStripMenuItem.Enabled = true;
                guimode = GUIMode.Software;
                SetToolStrip(toolStripStatusLabelMode, "Mode: Software", "MacroWorks 3.1 is in Software Mode");
                swModeToolStripMenuItem.CheckState = CheckState.Checked;
                hwResidentModeToolStripMenuItem.CheckState = CheckState.Unchecked;

                EnableHWMode(false);
            }
            else if (gmode == GUIMode.HWTagged)
            {
                guimode = GUIMode.HWTagged;
                SetToolStrip(toolStripStatusLabelMode, "Mode: Hardware Resident", "MacroWorks 3.1 is in Hardware Resident Mode");
                swModeToolStripMenuItem.CheckState = CheckState.Unchecked;
                hwResidentModeToolStripMenuItem.CheckState = CheckState.Checked;
                EnableHWMode(true);
                modeToolStripMenuItem.Enabled = false;
            }
            else if (gmode == GUIMode.SWTagged)
            {
                guimode = GUIMode.SWTagged;
                SetToolStrip(toolStripStatusLabelMode, "Mode: Software", "MacroWorks 3.1 is in Software Mode");
                swModeToolStripMenuItem.CheckState = CheckState.Checked;
                hwResidentModeToolStripMenuItem.CheckState = CheckState.Unchecked;
                EnableHWMode(false);
                modeToolStripMenuItem.Enabled = false;
            }

            // Runs for every mode value, including any not handled above. The cut buffer is
            // cleared, and the layer list, application list and default scope are rebuilt for the
            // new mode.
            xkbCut = null;

            PopulateLayersCombobox();
            PopulateAppsCombobox();
            SelectDefaultScope();
        }



        /// <summary>
        /// Refuses to leave a hardware mode while a button is being programmed. A script already in
        /// SWTagged stays tagged, and every other mode becomes Software. Macros are reloaded only
        /// when a device is selected, and the mode name from the enum's ToString (for example
        /// "Software") is written into the script's tag block.
        /// </summary>
        private void swModeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (guimode == GUIMode.HWresident || guimode == GUIMode.HWTagged)
            {
                if (programming)
                {
                    string msg = "A button is currently being programmed in Hardware Resident Mode." +
                        Environment.NewLine + "Please finish programming and try again.";
                    MessageBox.Show(this, msg, "Unable to Change Mode", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }
            if (guimode == GUIMode.SWTagged) ChangeGUIMode(GUIMode.SWTagged);
            else ChangeGUIMode(GUIMode.Software);
            if (xd != null)
            {
                LoadMacros_SW();
            }
            UpdateScriptMode(guimode.ToString());
        }

        /// <summary>
        /// Mirror of the software handler. It blocks the switch while programming in a software
        /// mode, keeps HWTagged if already in it and otherwise selects HWresident. It then reloads
        /// the script's hardware macros and records the mode in the script.
        /// </summary>
        private void hwResidentModeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (guimode == GUIMode.Software || guimode == GUIMode.SWTagged)
            {
                if (programming)
                {
                    string msg = "A button is currently being programmed in Software Mode." +
                        Environment.NewLine + "Please finish programming and try again.";
                    MessageBox.Show(this, msg, "Unable to Change Mode", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }
            if (guimode == GUIMode.HWTagged) ChangeGUIMode(GUIMode.HWTagged);
            else ChangeGUIMode(GUIMode.HWresident);
            if (xd != null)
            {
                LoadMacros_HW_Script();
            }
            UpdateScriptMode(guimode.ToString());
        }

        /// <summary>
        /// Rewrites the "Default Mode" and "Show Select Mode" comment lines inside the block
        /// bounded by the [MWTAG1] and [/MWTAG1] comment lines. If either bound is missing, the
        /// script is left unchanged and the device view is not refreshed.
        /// </summary>
        private void UpdateScriptMode(string thismode)
        {
            if (xd == null) return;

            string[] parseMacroFile = System.Text.RegularExpressions.Regex.Split(xd.ScriptSource, "\r\n");
            List<string> fileList = new List<string>(parseMacroFile);

            int tagIdxHeader = -1;
            int tagIdxTail = -1;
            // Only lines starting with an apostrophe count, and a later match overwrites an
            // earlier one, so the last opening and last closing tag lines win. "[/MWTAG1]" does
            // not contain "[MWTAG1]", so the two tests never match the same line.
            for (int j = 0; j < fileList.Count(); j++)
            {
                if (fileList[j].StartsWith("'") && fileList[j].Contains("[MWTAG1]"))
                    tagIdxHeader = j;
                if (fileList[j].StartsWith("'") && fileList[j].Contains("[/MWTAG1]"))
                    tagIdxTail = j;
            }

            if (tagIdxHeader >= 0 && tagIdxTail >= 0)
            {
                bool foundmode = false;
                bool foundshow = false;
                for (int i = tagIdxHeader; i <= tagIdxTail; i++)
                {
                    // An existing line is replaced whole, for example with "' Default Mode:
                    // HWresident", and the script source is rebuilt after each replacement.
                    if (fileList[i].StartsWith("'") && fileList[i].Contains("Default Mode:"))//chop default mode up to a newline
                    {
                        foundmode = true;
                        fileList[i] = "' Default Mode: " + thismode;
                        string asource = "";
                        MWLib.MW.ScriptLinesToString(fileList, ref asource);
                        xd.ScriptSource = asource;

                    }
                    if (fileList[i].StartsWith("'") && fileList[i].Contains("Show Select Mode:"))
                    {
                        foundshow = true;
                        string s = "True";
                        // The stored value is the inverse of noshowagain.
                        if (noshowagain) s = "False";
                        fileList[i] = "' Show Select Mode: " + s;
                        string asource = "";
                        MWLib.MW.ScriptLinesToString(fileList, ref asource);
                        xd.ScriptSource = asource;
                    }
                }
                if (!foundmode)
                {
                    // A missing line goes two lines above the closing tag, but never above the
                    // line after the opening tag. With header 10 and tail 15 it lands at 13; with
                    // header 10 and tail 11 it lands at 11, directly before the closing tag.
                    fileList.Insert(Math.Max(tagIdxTail - 2, tagIdxHeader + 1), "' Default Mode: " + thismode);
                    string asource = "";
                    MWLib.MW.ScriptLinesToString(fileList, ref asource);
                    xd.ScriptSource = asource;
                    // The insert pushed the closing tag down one line, so the tail index is
                    // advanced before the show line's position is computed from it.
                    tagIdxTail++;
                }
                if (!foundshow)
                {
                    string s = "True";
                    if (noshowagain) s = "False";
                    fileList.Insert(Math.Max(tagIdxTail - 2, tagIdxHeader + 1), "' Show Select Mode: " + s);
                    string asource = "";
                    MWLib.MW.ScriptLinesToString(fileList, ref asource);
                    xd.ScriptSource = asource;
                }

                LorvarioUpdateSelectedDevice(null, true); //have to do this to update changes
                UpdateScriptInfo();
            }
        }


        private void LayoutViewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Each view command selects a fixed tab index: layout 0, labels 1, macro list 2, unit
            // data 3. Reordering the tabs changes what these menu items show.
            tabControlDevice.SelectTab(0);
        }

        private void LabelsViewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            tabControlDevice.SelectTab(1);
        }

        private void MacroListViewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            tabControlDevice.SelectTab(2);
        }

        private void UnitDataToolStripMenuItem_Click(object sender, EventArgs e)
        {
            tabControlDevice.SelectTab(3);
        }

        /// <summary>
        /// Edits the script description held on the first line containing [MWTAG19]. The current
        /// value is the text before the tag, with spaces and apostrophes trimmed and everything up
        /// to the first colon dropped, so "' Script Description: Lab keys [MWTAG19]" yields "Lab
        /// keys". Without a colon, IndexOf gives -1 and Remove(0, 0) leaves the text whole.
        /// </summary>
        private void buttonScrInfoEdit_Click(object sender, EventArgs e)
        {
            if (xd == null) return;

            string msgText = "Enter desired Script Description.";
            string qresults = "";

            string desc = "";
            List<String> fileList = MWLib.Util.SplitScrLines(xd.ScriptSource);

            // tagidx ends equal to fileList.Count when no line holds the tag, which the OK branch
            // uses to detect a missing description line.
            int tagidx = 0;
            foreach (string str in fileList)
            {
                if (str.Contains("[MWTAG19]"))
                {
                    desc = str.Substring(0, str.IndexOf("[MWTAG19]")).Trim(new char[] { ' ', '\'' });
                    break;
                }
                tagidx++;
            }

            desc = desc.Remove(0, desc.IndexOf(":") + 1);
            desc = desc.Trim();

            // The input field is pre-filled with desc, the typed text comes back in qresults, and
            // OK answers "3".
            string btnChoice = MyMessageBox.ShowBox(msgText, "MacroWorks 3.1", "", "", "&OK", "&Cancel", desc, ref qresults);

            if (btnChoice == "3")
            {
                // A script without the description line gets it as its first line.
                if (tagidx == fileList.Count)
                {
                    tagidx = 0;
                    fileList.Insert(0, "");
                }
                labelScrDesc.Text = "Script Description: " + qresults;
                // The line is rebuilt whole from the label text, so any other text on the old
                // tagged line is dropped.
                fileList[tagidx] = "' " + labelScrDesc.Text + " [MWTAG19]";
                string asource = "";
                MWLib.MW.ScriptLinesToString(fileList, ref asource);
                xd.ScriptSource = asource;

                LorvarioUpdateSelectedDevice(null, true); //have to do this to update changes
                UpdateScriptInfo();
            }
        }

        /// <summary>
        /// Sets the flash frequency of the device's flashing LEDs through the runtime, with the
        /// report its SetFlashFrequency sends for scripts (180, then the frequency).
        /// </summary>
        private void setFlashFrequencyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (xd == null) return;

            // Offers 1 through 255, so every value fits Convert.ToByte, and the first entry, 1, is
            // preselected. Only OK sends the report.
            List<string> choices = Enumerable.Range(1, 255).Select(i => i.ToString()).ToList();
            string choice = choices[0];
            string btnChoice = MyMessageBox.ShowBox("Select the flash frequency of the device's flashing LEDs.", "Set Flash Frequency", "", "", "&OK", "&Cancel", choices, ref choice);
            if (btnChoice == "3")
                MW3rProxy.WriteDeviceDatas(xd, new List<byte> { 0xB4, Convert.ToByte(choice) });
        }
        private void bank1ToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }
        private void bank2ToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void buttonChangeEndpoint_Click(object sender, EventArgs e)
        {
            this.endpointsPIDChangerToolStripMenuItem_Click(this, null);
        }

        /// <summary>
        /// Offers Unit IDs 0 to 126 that no other listed device with the same PID uses and that
        /// differ from the selected device's own. It then sends a type-specific byte list carrying
        /// the new ID.
        /// </summary>
        private void unitIDChangerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (xd == null) return;

            List<int> usedUnitIDs = new List<int>();
            List<string> choices = new List<string>();

            // The selected entry is skipped by index, and its ID is added separately below from
            // xd.UID.
            for (int i = 0; i < comboBoxDevice.Items.Count; i++)
            {
                MWLib.DevItem dev = (MWLib.DevItem)comboBoxDevice.Items[i];
                if (i != comboBoxDevice.SelectedIndex)
                    if (dev.Pid == xd.PID)
                    {
                        usedUnitIDs.Add(dev.UnitID);
                    }
            }

            usedUnitIDs.Add(xd.UID);

            for (int i = 0; i < 127; i++)
                if (!usedUnitIDs.Contains(i))
                    choices.Add(i.ToString());

            string msgText = "This action will reinitialize MW3.1.  This action may result in a new script if one does not exist for the chosen Unit ID.  Select desired Unit ID from the list of those available and wait for New device plugged message.";
            // Devices of type MW2 or Unrecognized get a message saying a restart is needed, which
            // matches the exit path below.
            if (xd.Type == (int)DeviceType.MW2 || xd.Type == (int)DeviceType.Unrecognized) msgText = "This action requires MW3.1 to be restarted.  This action may result in a new script if one does not exist for the chosen Unit ID.  Select desired Unit ID from the list of those available.";

            // The first free ID is preselected, so with IDs 0 and 1 taken the list starts at "2".
            string choice = choices[0];
            string btnChoice = MyMessageBox.ShowBox(msgText, "Change Unit ID", "", "", "&OK", "&Cancel", choices, ref choice);
            if (btnChoice == "3")
            {
                // The chosen ID is a number below 127, so Convert.ToByte accepts it. Each device
                // type gets its own command layout, and MW2 also tells the user to set the program
                // switch before the write.
                List<byte> pData = new List<byte>();
                pData.Clear();
                if (xd.Type == (int)DeviceType.PI3_uCot)
                {
                    pData.Add(0xBD); //189           
                    pData.Add(Convert.ToByte(choice));
                }
                else if (xd.Type == (int)DeviceType.MW2)
                {
                    pData.Add(0xBD);
                    pData.Add(Convert.ToByte(choice));
                    string mText = "Move program switch up, red dot showing.";
                    MyMessageBox.ShowBox(mText, "Change Unit ID", "", "", "", "&Continue");
                }
                else if (xd.Type == (int)DeviceType.Unrecognized)
                {
                    pData.Add(0x89); //137           
                    pData.Add(0x89); //137           
                    pData.Add(0); //00           
                    pData.Add(0); //00           
                    pData.Add(0); //00           
                    pData.Add(0); //00           
                    pData.Add(Convert.ToByte(choice));
                    pData.Add(0x10); //16
                }
                WriteDeviceDatas(xd, pData);
                // PI3_uCot devices get a second one-byte command after the ID change, and the
                // device is then closed without the application exiting.
                if (xd.Type == (int)DeviceType.PI3_uCot)
                {
                    pData.Clear();
                    pData.Add(0xEE);
                    WriteDeviceDatas(xd, pData);
                    this.CloseToolStripMenuItem_Click(this, null);
                }
                else
                {
                    // Every other type must exit. Only the OK answer ("4" in this slot layout)
                    // does so, writing the ini flag and killing each runtime process found by name
                    // before the form terminates.
                    msgText = "MacroWorks 3.1 must exit.";
                    btnChoice = MyMessageBox.ShowBox(msgText, "Exiting", "", "", "", "&OK");
                    if (btnChoice != null && btnChoice.Equals("4"))
                    {
                        xd = null;
                        Process[] procs = Process.GetProcessesByName("MacroWorks3r");
                        for (int i = 0; i < procs.Count(); i++)
                        {
                            iniG.IniWriteValue("PCleanupIcon", "0", "1");
                            procs[i].Kill();
                        }
                        this.TerminateApp();
                    }
                }
            }
        }

        /// <summary>
        /// Lists the other PID and endpoint combinations in xd.Modes, sends the chosen one to the
        /// device, then closes it.
        /// </summary>
        private void endpointsPIDChangerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (xd == null) return;

            List<string> list = new List<string>();
            List<string> choices = new List<string>();
            string str;

            // The current PID and the one from GetOtherEP4PID are left out of the offered list,
            // though every mode's PID still goes into pidcol.
            int certPID = xd.PID;//as in ignore 4th endpoint
            certPID.ToString();
            int otherEP4PID = GetOtherEP4PID(xd.PID, xd.FVersion);

            List<int> pidcol = new List<int>();
            pidcol.Clear();

            int curidx = -1;
            int choiceIndex = 0;
            // For PID 1027 or 1029 with firmware below 37, only the first four modes are kept.
            // This trims xd.Modes itself, so the change outlasts this dialog.
            if (xd.PID == 1027
                || xd.PID == 1029)
            {
                if (xd.FVersion < 37)
                    if (xd.Modes.Count > 4)
                        xd.Modes.RemoveRange(4, xd.Modes.Count - 4);
            }
            foreach (var mode in xd.Modes)//create group so certain PID precedes PID with more endpoints.
            {
                pidcol.Add(mode.PID);
                if (mode.PID != certPID && mode.PID != otherEP4PID)
                {
                    str = mode.PID.ToString();
                    // Each entry reads "PID | name | name", skipping endpoint ID "4". The first
                    // listed mode with an endpoint "5" becomes the preselected entry; otherwise
                    // the first entry is.
                    foreach (var ep in mode.Endpoints)
                    {
                        if (ep.ID != "4")
                        {
                            if (ep.ID == "5" && curidx == -1)
                            {
                                curidx = choiceIndex;
                            }
                            str += " | " + ep.Name;
                        }
                    }
                    list.Add(str);
                    choiceIndex++;
                }

            }

            // Sorting makes the value sent to a PI3_uCot device the chosen PID's position among
            // all mode PIDs in ascending order, excluded ones included.
            pidcol.Sort();

            string msgText = "This action will reinitialize MW3.1.  This action may result in a new script if one does not exist for the chosen PID/Unit ID.  Select desired endpoint combination from the list of those available and wait for the New device plugged message.";
            if (curidx == -1) curidx = 0;
            string choice = list[curidx];//select the show 24 if hardware 24
            string btnChoice = MyMessageBox.ShowBox(msgText, "Change PID & Endpoints", "", "", "&OK", "&Cancel", list, ref choice);
            if (btnChoice == "3")
            {
                List<byte> pData = new List<byte>();
                pData.Clear();
                if (xd.Type == (int)DeviceType.PI3_uCot)
                {
                    pData.Add(0xCC);
                    // The PID is the text before " |": for "1029 | Keyboard", IndexOf("|") is 5
                    // and Substring(0, 4) gives "1029". If pidcol were {1027, 1029, 1030}, this
                    // sends index 1.
                    int chosenPID = Convert.ToInt32(choice.Substring(0, choice.IndexOf("|") - 1));
                    for (int i = 0; i < pidcol.Count; i++)
                    {
                        if (chosenPID == pidcol[i])
                        {
                            pData.Add((byte)(i));
                            break;
                        }
                    }
                }
                else if (xd.Type == (int)DeviceType.MW2)
                {
                    // An MW2 device needs a second confirmation, and cancelling it returns before
                    // anything is written or closed.
                    String str1 = "Move program switch up, red dot showing.";
                    String btnChoice1 = MyMessageBox.ShowBox(str1, "Change PID & Endpoints", "", "", "&OK", "&Cancel");
                    if (btnChoice1 == "3")
                    {
                        pData.Add(0xBE); //190           
                    }
                    else
                    {
                        return;
                    }
                }
                // Clears DeviceWasConverted before the write. The device is then closed for every
                // type, including types for which the byte list stays empty.
                xd.DeviceWasConverted = false;
                WriteDeviceDatas(xd, pData);
                this.CloseToolStripMenuItem_Click(this, null);
            }
        }

        /// <summary>
        /// Starts the backlight helper from the start folder without a window when the file exists.
        /// Nothing is reported when it is missing.
        /// </summary>
        private void buttonSaveBacklighting_Click(object sender, EventArgs e)
        {
            string dpath = MW.STARTDIR + "\\XKeysBacklight.exe";

            if (File.Exists(dpath))
            {
                Process p = new Process();
                p.StartInfo.FileName = dpath;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.UseShellExecute = false;
                p.Start();
            }
        }

        #endregion

        /// <summary>
        /// While pattitrigger is set, checking or unchecking changes only the box and sends
        /// nothing. Otherwise the command carries bank index 0 and 0xFF for checked or 0x00 for
        /// unchecked.
        /// </summary>
        private void checkBoxBank1_CheckedChanged(object sender, EventArgs e)
        {
            if (!pattitrigger)
            {
                List<byte> pData = new List<byte>();
                pData.Clear();
                pData.Add(0xB6);
                pData.Add(0);
                if (checkBoxBank1.Checked) pData.Add(0xFF);
                else pData.Add(0x00);
                WriteDeviceDatas(xd, pData);
            }
        }

        /// <summary>
        /// Same as bank 1, but with bank index 1.
        /// </summary>
        private void checkBoxBank2_CheckedChanged(object sender, EventArgs e)
        {
            if (!pattitrigger)
            {
                List<byte> pData = new List<byte>();
                pData.Clear();
                pData.Add(0xB6);
                pData.Add(1);
                if (checkBoxBank2.Checked) pData.Add(0xFF);
                else pData.Add(0x00);
                WriteDeviceDatas(xd, pData);
            }
        }

        /// <summary>
        /// Sends both banks' values in one command, whichever control changed. The decimal-to-byte
        /// cast throws OverflowException for values outside 0 to 255, so the controls' ranges must
        /// stay within that.
        /// </summary>
        private void numericUpDownBank1_ValueChanged(object sender, EventArgs e)
        {
            List<byte> pData = new List<byte>();
            pData.Clear();
            pData.Add(0xBB);
            pData.Add((byte)numericUpDownBank1.Value);
            pData.Add((byte)numericUpDownBank2.Value);
            WriteDeviceDatas(xd, pData);
        }

        /// <summary>
        /// Looks for the system character map under the windir folder and starts it without a
        /// window. It does nothing if the file is absent.
        /// </summary>
        private void CharacterMaptoolStripMenuItem_Click(object sender, EventArgs e)
        {
            string wDir = System.Environment.GetEnvironmentVariable("windir");
            if (File.Exists(wDir + "\\system32\\charmap.exe"))
            {
                Process p = new Process();
                p.StartInfo.FileName = wDir + "\\system32\\charmap.exe";
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.UseShellExecute = false;
                p.Start();
            }
        }

        /// <summary>
        /// Starts the mouse button test program from the start folder if it is present.
        /// </summary>
        private void MouseUtilitytoolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (File.Exists(MW.STARTDIR + "\\MouseButtonTest.exe"))
            {
                Process p = new Process();
                p.StartInfo.FileName = MW.STARTDIR + "\\MouseButtonTest.exe";
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.UseShellExecute = false;
                p.Start();
            }
        }

        /// <summary>
        /// The menu check mark holds the blinking state. Checking creates a System.Threading.Timer
        /// whose callback runs on a thread-pool thread with a Flasher3 built for the current
        /// device. Unchecking disposes that timer and clears blinkingDevice.
        /// </summary>
        private void BlinkDevicetoolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!BlinkDevicetoolStripMenuItem.Checked)
            {
                blinkingDevice = true;
                // Execute callback after 500ms and repeat every 300ms to blink light.
                FlashLedTimer = new System.Threading.Timer(new TimerCallback(FlashLEDTimerEvent2), // Here is where you add the callback routine
                    new Flasher3(xd, 3001, 0x00), // Pass in the device            
                    500, 300); // Start first event after 500ms and every 300ms afterwards.
                BlinkDevicetoolStripMenuItem.Checked = true;
            }
            else
            {
                FlashLedTimer.Dispose();
                blinkingDevice = false;
                BlinkDevicetoolStripMenuItem.Checked = false;
            }
        }

        // Timer callback that toggles the LED state on each tick
        private void FlashLEDTimerEvent2(object obj)
        {
            // Runs on a timer thread and uses only the ini file and the proxy, never the form's
            // controls. If blinkingDevice has been cleared, the tick disposes the timer instead,
            // which stops further ticks.
            if (blinkingDevice)
            {
                Flasher3 fl = (Flasher3)obj;
                MWLib.XKDevice dev = fl.xkdevice;
                // The request is also written to the PSetLED ini section: command ID 3001, the
                // device's DevID, UID and PID, and the new state.
                iniG.IniWriteValue("PSetLED", "CID", "3001");
                iniG.IniWriteValue("PSetLED", "DevID", dev.DevID.ToString());
                iniG.IniWriteValue("PSetLED", "UID", dev.UID.ToString());
                iniG.IniWriteValue("PSetLED", "PID", dev.PID.ToString());
                // state flips on each tick, 0 to 1 and back, so at a 300 ms period the LED changes
                // every 300 ms.
                if (fl.state == 1)
                {
                    fl.state = 0;
                    iniG.IniWriteValue("PSetLED", "state", "0");
                }
                else
                {
                    fl.state = 1;
                    iniG.IniWriteValue("PSetLED", "state", "1");
                }
                // The runtime sets the LED; a call its pipe drops (under mono one now and then)
                // is made good by the next tick.
                try
                {
                    MW3rProxy.PSetLED(dev, fl.CID, (byte)fl.state);
                }
                catch (CommunicationException)
                {
                }
                catch (IOException)
                {
                }
            }
            else
            {
                if (FlashLedTimer != null) FlashLedTimer.Dispose();
            }
        }

        //updates the script macros with device macros or vice versa
        private bool CompareHWMacrosForDifferences(bool onenter)
        {
            // Returns true when there is nothing to do, when no differences are found, or after
            // most dialog outcomes. It returns false when the user cancels the first dialog and
            // after the non-entry write path. A null device or Unrecognized type returns true at
            // once.
            if (xd != null)
            {
                if (xd.Type != (int)DeviceType.Unrecognized)
                {
                    bool cmpresult = false;
                    bool blockcmpresult = false;
                    bool multikeycmpresult = false;
                    // A button differs when both macro lists exist and differ in length or in any
                    // step's Hex text ignoring case, or when only one list exists and it is
                    // non-empty. A null list and an empty list count as equal.
                    for (int i = 0; i < xd.XKControl.XKbutton.Count; i++)
                    {
                        if (xd.XKControl.XKbutton[i].MacroHW_dev != null && xd.XKControl.XKbutton[i].MacroHW_scr != null)
                        {
                            if (xd.XKControl.XKbutton[i].MacroHW_scr.Count != xd.XKControl.XKbutton[i].MacroHW_dev.Count)
                            {
                                cmpresult = true;
                            }
                            else
                            {
                                for (int j = 0; j < xd.XKControl.XKbutton[i].MacroHW_scr.Count; j++)
                                {
                                    if (xd.XKControl.XKbutton[i].MacroHW_scr[j].Hex.ToUpper() != xd.XKControl.XKbutton[i].MacroHW_dev[j].Hex.ToUpper())
                                        cmpresult = true;
                                }
                            }
                        }
                        else if (xd.XKControl.XKbutton[i].MacroHW_scr != null || xd.XKControl.XKbutton[i].MacroHW_dev != null)
                        {
                            if (xd.XKControl.XKbutton[i].MacroHW_scr != null)
                            {
                                if (xd.XKControl.XKbutton[i].MacroHW_scr.Count > 0)
                                    cmpresult = true;
                            }
                            else
                            {
                                if (xd.XKControl.XKbutton[i].MacroHW_dev != null)
                                    if (xd.XKControl.XKbutton[i].MacroHW_dev.Count > 0)
                                        cmpresult = true;
                            }
                        }
                        // Only PI3_uCot devices also compare the blocker and MultiKey flags
                        // against their hardware copies.
                        if (xd.Type == (int)DeviceType.PI3_uCot)
                        {
                            if (xd.XKControl.XKbutton[i].Blocked != xd.XKControl.XKbutton[i].BlockedHW)
                            {
                                blockcmpresult = true;
                            }
                            if (xd.XKControl.XKbutton[i].MultiKey != xd.XKControl.XKbutton[i].MultiKeyHW)
                            {
                                multikeycmpresult = true;
                            }
                        }
                    }
                    if (cmpresult || blockcmpresult || multikeycmpresult)
                    {
                        string s = xd.DeviceName;
                        string result = "";
                        string msgText = "";
                        string btn1 = "&Yes";
                        string btn2 = "&No";
                        string btn3 = "&Cancel";
                        // When only blocker or large-key flags differ, no dialog is shown. result
                        // is forced to "2" and onenter to false, which sends the flow straight to
                        // the backup-and-write branch below.
                        if (!cmpresult && multikeycmpresult == true && blockcmpresult == true)//blockers and large keys
                        {
                            msgText = "Differences were detected in the hardware mode macros (blockers and large keys).  Write changes to device?";
                            result = "2";
                            onenter = false;
                        }
                        else if (!cmpresult && multikeycmpresult == true && blockcmpresult == false)//only large keys
                        {
                            msgText = "Differences were detected in the hardware mode macros (large keys).  Write changes to device?";
                            result = "2";
                            onenter = false;
                        }
                        else if (!cmpresult && multikeycmpresult == false && blockcmpresult == true)//onloy blockers
                        {
                            msgText = "Differences were detected in the hardware mode macros (blockers).  Write changes to device?";
                            result = "2";
                            onenter = false;
                        }
                        else if (cmpresult && multikeycmpresult == false && blockcmpresult == false)//macros
                        {
                            // On entry the slots are Read, Write, Cancel, so Read answers "2",
                            // Write "3" and Cancel "4". Otherwise they are Write, No, Cancel, so
                            // Write answers "2" and No "3". Every branch with a macro difference
                            // uses these same two dialogs.
                            if (onenter)
                            {
                                btn1 = "    &Read Device";
                                btn2 = "&Write to Device";
                                msgText = "Differences were detected between the hardware mode macros currently in the device and those in the script.\n\nPlease select an action.\n\nRead will copy the macros from the device to the script.\nWrite will copy the macros from the script to the device.\nCancel will do nothing, you can chose Read Device or Write to Device from the File menu at a later time.";
                                result = MyMessageBox.ShowBox(msgText, "Script Out of Alignment with Device", "", btn1, btn2, btn3, 2);
                            }
                            else
                            {
                                btn1 = "&Write to Device";
                                msgText = "Differences were detected in the hardware mode macros.  Write changes to device?";
                                result = MyMessageBox.ShowBox(msgText, "Script Out of Alignment with Device", "", btn1, btn2, btn3, 1);
                            }
                        }
                        else if (cmpresult && multikeycmpresult == true && blockcmpresult == false)//only large keys + macros
                        {
                            if (onenter)
                            {
                                btn1 = "    &Read Device";
                                btn2 = "&Write to Device";
                                msgText = "Differences were detected between the hardware mode macros currently in the device and those in the script.\n\nPlease select an action.\n\nRead will copy the macros from the device to the script.\nWrite will copy the macros from the script to the device.\nCancel will do nothing, you can chose Read Device or Write to Device from the File menu at a later time.";
                                result = MyMessageBox.ShowBox(msgText, "Script Out of Alignment with Device", "", btn1, btn2, btn3, 2);
                            }
                            else
                            {
                                btn1 = "&Write to Device";
                                msgText = "Differences were detected in the hardware mode macros.  Write changes to device?";
                                result = MyMessageBox.ShowBox(msgText, "Script Out of Alignment with Device", "", btn1, btn2, btn3, 1);
                            }
                        }
                        else if (cmpresult && multikeycmpresult == false && blockcmpresult == true)//only blockers + macros
                        {
                            if (onenter)
                            {
                                btn1 = "    &Read Device";
                                btn2 = "&Write to Device";
                                msgText = "Differences were detected between the hardware mode macros currently in the device and those in the script.\n\nPlease select an action.\n\nRead will copy the macros from the device to the script.\nWrite will copy the macros from the script to the device.\nCancel will do nothing, you can chose Read Device or Write to Device from the File menu at a later time.";
                                result = MyMessageBox.ShowBox(msgText, "Script Out of Alignment with Device", "", btn1, btn2, btn3, 2);
                            }
                            else
                            {
                                btn1 = "&Write to Device";
                                msgText = "Differences were detected in the hardware mode macros.  Write changes to device?";
                                result = MyMessageBox.ShowBox(msgText, "Script Out of Alignment with Device", "", btn1, btn2, btn3, 1);
                            }
                        }
                        else if (cmpresult == true)//so it must be there is a blocker difference and cmpresult is true, blockers + macros+ large keys.
                        {
                            // Reached only when all three kinds of difference are present, since
                            // every other combination with a macro difference is handled above.
                            if (multikeycmpresult == true)//so it must be there is a blocker difference and multikeycmpresult is true
                            {
                                if (blockcmpresult == true)//blockers + macros + large keys
                                {
                                    if (onenter)
                                    {
                                        btn1 = "    &Read Device";
                                        btn2 = "&Write to Device";
                                        msgText = "Differences were detected between the hardware mode macros currently in the device and those in the script.\n\nPlease select an action.\n\nRead will copy the macros from the device to the script.\nWrite will copy the macros from the script to the device.\nCancel will do nothing, you can chose Read Device or Write to Device from the File menu at a later time.";
                                        result = MyMessageBox.ShowBox(msgText, "Script Out of Alignment with Device", "", btn1, btn2, btn3, 2);
                                    }
                                    else
                                    {
                                        btn1 = "&Write to Device";
                                        msgText = "Differences were detected in the hardware mode macros.  Write changes to device?";
                                        result = MyMessageBox.ShowBox(msgText, "Script Out of Alignment with Device", "", btn1, btn2, btn3, 1);
                                    }
                                }
                            }
                        }
                        // Cancel on the first dialog returns false without changes.
                        if (result == "4") return false;//cancel
                        else if (result == "3")//yes
                        {
                            // Outside entry, "3" is No and returns true. On entry it is Write,
                            // which asks for confirmation, sets backuphwmacros and reads the
                            // device with all flags false before writing the script's macros to
                            // it.
                            if (!onenter) return true;
                            //write all hw macros and the blockers and large scale keys
                            string fname = xd.ScriptPath + "bk";
                            btn2 = "&Write to Device";
                            btn3 = "&Cancel";
                            msgText = "Hardware macros in the device will be overwritten with those in the script.\n\nMacros will be backed up to " + fname;
                            // The confirm slots are empty, Write, Cancel, so Write answers "3" and
                            // Cancel answers "4", which returns true with nothing written.
                            string result2 = MyMessageBox.ShowBox(msgText, "Confirm", "", "", btn2, btn3, 0);
                            if (result2 == "4") return true;
                            backuphwmacros = true;
                            ReadDevice(false, false, false, false);//save backup of device
                            WriteTotoolStripMenuItem_Click(this, null);
                        }
                        else if (result == "2")
                        {
                            // Outside entry, "2" means write: the device is read for backup with
                            // backuphwmacros set, the script is written, and false is returned.
                            if (!onenter)
                            {
                                backuphwmacros = true;
                                ReadDevice(false, false, false, false);//save backup of device
                                WriteTotoolStripMenuItem_Click(this, null);
                                return false;
                            }
                            //read device hw macros + blockers + large keys
                            string fname = xd.ScriptPath + "bk";
                            btn1 = "&Read Device";
                            btn2 = "&Cancel";
                            msgText = "Hardware macros in the script will be overwritten with those in the device.\n\nCurrent script will be backed up to " + fname;
                            // Here Read answers "3" and Cancel "4". On Read, the script file is
                            // copied to its path plus "bk", overwriting any older backup. The
                            // device is then read with the given flags, and both macro sets are
                            // reloaded under a wait cursor.
                            string result2 = MyMessageBox.ShowBox(msgText, "Confirm", "", "", btn1, btn2, 0);
                            if (result2 == "4") return true;
                            File.Copy(xd.ScriptPath, fname, true);//save script in backup
                            SetMouseCursor(this, Cursors.WaitCursor);
                            ReadDevice(true, false, true, true);
                            LoadMacros_HW_Script();
                            LoadMacros_SW();
                            SetMouseCursor(this, Cursors.Default);
                        }
                    }
                    else
                        return true;
                }
            }
            return true;
        }

        private void BackupHWMacroScript()
        {

        }

        /// <summary>
        /// Marks every button restricted. For buttons with at least one image, it also appends
        /// "-restricted-" to the first script line that stringMatcher matches for "Case " + CID,
        /// unless that line already contains the marker.
        /// </summary>
        private void toolStripMenuItemRestrictAll_Click(object sender, EventArgs e)
        {
            if (xd == null) return;
            Thread.Sleep(50);

            List<string> lines = MWLib.Util.SplitScrLines(xd.ScriptSource);
            int caseIdx;
            foreach (var item in xd.XKControl.XKbutton)
            {
                if (item.ImagePaths.Count > 0)//if it has an image
                {
                    // FindIndex returns -1 when no line matches, which skips the edit, and the
                    // marker check keeps it from being appended twice.
                    caseIdx = lines.FindIndex(0, new stringMatcher("Case " + item.CID).Match);//restrict it
                    if (caseIdx >= 0 && !Regex.IsMatch(lines[caseIdx], "-restricted-"))
                    {
                        lines[caseIdx] += "-restricted-";
                    }
                }
                item.Restricted = true;//even if it doesn't have a image as an indication.
            }
            string asource = "";
            MWLib.MW.ScriptLinesToString(lines, ref asource);
            // The joined lines replace the script, then the device, script info and image maps are
            // refreshed so the restriction shows.
            xd.ScriptSource = asource;
            LorvarioUpdateSelectedDevice(null, true); //have to do this to update changes
            UpdateScriptInfo();
            ImageMapsRefresh();
        }

        /// <summary>
        /// Reverse of the restrict command. It clears Restricted on every button and removes every
        /// "-restricted-" from the matched Case line of each button with images.
        /// </summary>
        private void toolStripMenuItemUnRestrictAll_Click(object sender, EventArgs e)
        {
            if (xd == null) return;
            Thread.Sleep(50);

            List<string> lines = MWLib.Util.SplitScrLines(xd.ScriptSource);
            int caseIdx;
            foreach (var item in xd.XKControl.XKbutton)
            {
                if (item.ImagePaths.Count > 0)//if it has an image
                {
                    caseIdx = lines.FindIndex(0, new stringMatcher("Case " + item.CID).Match);//unrestrict it
                    if (caseIdx >= 0 && Regex.IsMatch(lines[caseIdx], "-restricted-"))
                    {
                        lines[caseIdx] = lines[caseIdx].Replace("-restricted-", "");
                    }
                }
                item.Restricted = false;//even if it doesn't have a image as an indication.
            }
            string asource = "";
            MWLib.MW.ScriptLinesToString(lines, ref asource);
            xd.ScriptSource = asource;
            LorvarioUpdateSelectedDevice(null, true); //have to do this to update changes
            UpdateScriptInfo();
            ImageMapsRefresh();
        }
    }
}

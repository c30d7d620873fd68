/*
 * Turns raw HID input reports into button, analog, scroller and string events, and runs the
 * matching script actions or programming-window requests; it also reads back and rewrites the
 * device EEPROM macro area. HandlePIEHidData compares each report with the device's stored last
 * report, updates per-control state, and routes changes to XKeyHit, XKeyAnalog and XKeyString,
 * which start ScriptAction threads. ProcessTimerEvent repeats held keys and unchanged analog
 * values through the Virtual variants, which call the script interface directly. XKeyHit asks the
 * separate GUI process, via isGUIFocused and isProgramming, where a key should go.
 * WriteDeviceBuffer_mw2 reads the EEPROM into PackedMacrosTemp, then WriteMW2Eeprom calls
 * PackMW2Macros, which uses GetMacroLen, to build PackedMacros and write it back four bytes at a
 * time; currAddr and the static macro arrays are shared along that path.
 */
namespace MW3r
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
	using System.Text.RegularExpressions;
    using System.Threading;
    using System.Timers;
    using System.Windows.Forms;
    using System.Xml.Linq;
    using global::System.ServiceModel;
    using global::System.Threading.Tasks;
    using ControlLib;
    using PIEHid32Net;
	using Microsoft.VisualBasic;
    using MWLib;
    using global::Interfaces;
    using ButtonState = MWLib.ButtonState;
    public partial class FormMain : MW3
    {
        /// <summary>
        /// Reports from units or devices that cannot be resolved return early without touching any
        /// state, so LastInputReport only tracks reports that were dispatched.
        /// </summary>
        public void HandlePIEHidData(byte[] data, PIEDevice sourceDevice, int error)
        {
            var num = data[0];
			List<byte> analogBytes = new List<byte>();
            int pid = sourceDevice.Pid;
            // GetUnitID returning -1 stops processing before any device lookup.
            int uid = GetUnitID(pid, data);
            if (uid == -1)
            {
                return;
            }

            XKDevice xkdev = MW.GetXKDevice(XKdevices, pid, uid, true);
            if (xkdev == null)
            {
                return;
            }
			try
			{	
					long timestamp = 0;
					InputReport reportType = 0;
					// changedBits is keyed by byte index and kept sorted, and the analog pass
					// below removes entries from it as they are handled.
					SortedList<int, List<int>> changedBits = new SortedList<int, List<int>>();
				
					// Only Switch and SwitchAndAnalog reports are processed; any other report type
					// falls through and the method does nothing.
					reportType = MW.GetInputReportType(xkdev.InputType.InputReport, data);
					if (reportType == InputReport.SwitchAndAnalog || reportType == InputReport.Switch)
					{
						int i;
						for (i = 0; i < sourceDevice.ReadLength; i++)
						{						
							// Only bytes that changed since the previous report are examined;
							// changedBits maps each changed byte index to the bit positions that
							// flipped.
							if (data[i] != xkdev.LastInputReport[i])
							{
								int changedMask;
								// XOR leaves a 1 in every flipped position: old 0x05 and new 0x03
								// give 0x06, so bits 1 and 2 are recorded for this byte index.
								changedMask = (data[i]) ^ (xkdev.LastInputReport[i]);
								List<int> flippedBits;
								flippedBits = new List<int>();
								for (int j = 0; j < 8; j++)
								{
									int n = 1 << j;
									int m = n & changedMask;
									if (n == m){
										flippedBits.Add(j);
									}
								}
								changedBits.Add(i, flippedBits);
							}
						}
						// The stored report is overwritten before dispatch, so the next report is
						// compared with this one even if an event handler below throws.
						for (i = 0; i < sourceDevice.ReadLength; i++)
						{						
							xkdev.LastInputReport[i] = data[i];
						}
						
						// BytesInOrder lists report byte indexes from least to most significant:
						// indexes holding 0x10 then 0x02 give 16 + 2 * 256 = 528. Without that
						// list the system tick count is used instead.
						if (xkdev.TimeStampData.BytesInOrder != null && xkdev.TimeStampData.BytesInOrder.Count() > 0)
						{
							for (i = 0; i < xkdev.TimeStampData.BytesInOrder.Count(); i++)
								timestamp += (long)(Math.Pow(256, i) * data[xkdev.TimeStampData.BytesInOrder[i]]);
						}
						else
						{
							timestamp += Environment.TickCount;
						}

						// Each flipped bit toggles the button's stored state whichever way it
						// moved: a button stored ON is treated as released and set OFF, one stored
						// OFF as pressed and set ON. Events are raised only for Switch reports,
						// but the state also toggles for SwitchAndAnalog reports.
						foreach (XKButton xkb in xkdev.XKControl.XKbutton)
						{
							if (changedBits.ContainsKey(xkb.Byte))
							{
								foreach (int bit in changedBits[xkb.Byte])
								{
									if (bit == xkb.Bit)
									{
										if (xkb.BS == ButtonState.ON)
										{
											if (reportType == InputReport.Switch)
											{
												if (xkb.MultiKey.Equals(string.Empty))
												{
													XKeyHit(xkdev, xkb.CID, false, timestamp);
												}
												else
												{
													// Buttons tagged "-mN-" or "-mNm-" form group N, and
													// only the "-mNm-" member's CID is reported. On
													// release, the group's release is sent only when no
													// other member is still ON; this button's own CID is
													// excluded because its state still reads ON until it
													// is cleared below.
													if (Regex.IsMatch(xkb.MultiKey, "-m[0-9]+-") ||
														Regex.IsMatch(xkb.MultiKey, "-m[0-9]+m-"))
													{
														int groupNumber = Convert.ToInt16(Util.ExtractNumbers(xkb.MultiKey));
														bool allowed = true;
														XKButton buttonToFire = null;
														foreach (XKButton loopButton in xkdev.XKControl.XKbutton)
														{
															// The group number is rebuilt into both tag forms,
															// so a member matches only by exact tag text.
															if (loopButton.MultiKey == ("-m" + groupNumber + "-") ||
																loopButton.MultiKey == ("-m" + groupNumber + "m-"))
															{
																if (loopButton.BS == ButtonState.ON && loopButton.CID != xkb.CID)
																{
																	allowed = false;
																}
																if (loopButton.MultiKey == ("-m" + groupNumber + "m-"))
																{
																	buttonToFire = loopButton;
																}
															}
														}
														// A group with no member tagged "-mNm-" has no
														// button to fire.
														if (allowed && buttonToFire != null)
														{
															XKeyHit(xkdev, buttonToFire.CID, false, timestamp);
														}
													}
												}
											}
											xkb.BS = ButtonState.OFF;
										}
										else if (xkb.BS == ButtonState.OFF)
										{
											if (reportType == InputReport.Switch)
											{
												if (xkb.MultiKey.Equals(string.Empty))
												{
													XKeyHit(xkdev, xkb.CID, true, timestamp);
												}
												else
												{
													// On press, the group's press is sent only when no
													// member is ON yet; this button still reads OFF
													// here. Example with A "-m3-" and B "-m3m-":
													// pressing A sends B's press, pressing B while A is
													// held sends nothing, releasing A while B is ON
													// sends nothing, and releasing B sends B's release.
													if (Regex.IsMatch(xkb.MultiKey, "-m[0-9]+-") ||
													Regex.IsMatch(xkb.MultiKey, "-m[0-9]+m-"))
													{
														int groupNumber = Convert.ToInt16(Util.ExtractNumbers(xkb.MultiKey));
														bool onFound = false;
														XKButton buttonToFire = null;
														foreach (XKButton loopButton in xkdev.XKControl.XKbutton)
														{
															if (loopButton.MultiKey == ("-m" + groupNumber + "-") ||
																loopButton.MultiKey == ("-m" + groupNumber + "m-"))
															{
																if (loopButton.BS == ButtonState.ON)
																{
																	onFound = true;
																}
																if (loopButton.MultiKey == ("-m" + groupNumber + "m-"))
																{
																	buttonToFire = loopButton;
																}
															}
														}
														if (!onFound && buttonToFire != null)
														{
															XKeyHit(xkdev, buttonToFire.CID, true, timestamp);
														}
													}
												}
											}
											xkb.BS = ButtonState.ON;
                                        }
                                    }
                                }
                            }
                        }

                        // Analog controls are handled only when their byte changed. With Val above
                        // -1, every analog entry sharing this CID contributes its current byte, in
                        // list order, to one multi-byte value, which is stored on each of them and
                        // sent once.
                        foreach (XKAnalog xkAnalog in xkdev.XKControl.XKanalog)
                        {
                            if (changedBits.ContainsKey(xkAnalog.Byte))
                            {
                                analogBytes = new List<byte>();
                                if (xkAnalog.Val > -1)
                                {
                                    foreach (XKAnalog analog2 in xkdev.XKControl.XKanalog)
                                    {
                                        if (analog2.CID == xkAnalog.CID)
                                        {
                                            analogBytes.Add(data[analog2.Byte]);
                                        }
                                    }
                                    foreach (XKAnalog analog2 in xkdev.XKControl.XKanalog)
                                    {
                                        if (analog2.CID == xkAnalog.CID)
                                        {
                                            analog2.Value = Util.ByteArrayToIntArray(analogBytes.ToArray());
                                        }
                                    }
                                    XKeyAnalog(xkdev, xkAnalog.CID, analogBytes.ToArray(), timestamp);
                                    // Removing the byte stops a later analog entry registered on
                                    // the same byte from sending the value again for this report.
                                    changedBits.Remove(xkAnalog.Byte);
                                }
                                else
                                {
                                    // A Val of -1 or less marks a single-byte analog: just this
                                    // byte is stored and sent.
                                    analogBytes.Add(data[xkAnalog.Byte]);
                                    xkAnalog.Value = Util.ByteArrayToIntArray(analogBytes.ToArray());
                                    XKeyAnalog(xkdev, xkAnalog.CID, analogBytes.ToArray(), timestamp);
                                    changedBits.Remove(xkAnalog.Byte);
                                }
                            }
                        }

                        // Scrollers are not compared with the previous report: any non-zero byte
                        // sends an event, so a byte that stays non-zero is sent again with each
                        // report.
                        foreach (XKScroller scroller in xkdev.XKControl.XKscroller)
                        {
                            byte value = data[((XKAnalog)scroller).Byte];
                            if (value > 0)
                            {
                                analogBytes = new List<byte>();
                                analogBytes.Add(data[((XKAnalog)scroller).Byte]);
                                scroller.Value = data[((XKAnalog)scroller).Byte];
                                XKeyAnalog(xkdev, ((XKAnalog)scroller).CID, analogBytes.ToArray(), timestamp);
                            }
                        }

                        // String input is read only when the device has an XKString control, and
                        // it is always sent under the first one's CID. data[3] holds the count of
                        // bytes that follow from data[4].
                        int length = 0;
                        if (xkdev.XKControl.XKString.Count > 0)
                        {
                            length = data[3];
                            if (length > 0)
                            {
                                // A first byte of 0x02 starts a new string: the buffer is cleared
                                // and collection starts at data[5]. Otherwise the bytes are
                                // appended to what earlier reports left in PCIDValues, so one
                                // string can span several reports.
                                if (data[4] == 0x02)
                                {
                                    PCIDValues.Clear();
                                    for (int charIndex = 1; charIndex < length; charIndex ++)
                                    {
                                        int DataItem = data[3 + charIndex + 1]; 
                                        //Checks for end char '0x03'
                                        if (DataItem == 3)
                                        {
                                            // Reaching 0x03 sends everything gathered so far; if
                                            // no 0x03 arrives within this report, nothing is sent
                                            // yet.
                                            XKeyString(xkdev, xkdev.XKControl.XKString[0].CID, PCIDValues.ToArray(), timestamp);
                                            break;
                                        }
                                        PCIDValues.Add((byte)DataItem);
                                    }
                                }
                                else
                                {
                                    // Here collection starts at data[4], the first byte after the
                                    // count.
                                    for (int charIndex = 0; charIndex < length; charIndex++)
                                    {
                                        int DataItem = data[3 + charIndex + 1];
                                        //Checks for end char '0x03'
                                        if (DataItem == 3)
                                        {
                                            XKeyString(xkdev, xkdev.XKControl.XKString[0].CID, PCIDValues.ToArray(), timestamp);
                                            break;
                                        }
                                        PCIDValues.Add((byte)DataItem);
                                        
                                    }
                                }
                            }
                        }
                    }
                }	
            catch (Exception e)
            {
				MW.LogErrorText(e, true);
            }
        }
        /// <summary>
        /// Copies a key's pressed state onto the matching button of the selected device; nothing
        /// happens when no device is selected or the name matches no button.
        /// </summary>
        private void UpdateControlStateforGUI(string keyname, bool state)
        {
            if (selecteDevice != null) 
            { 
                XKButton xkbutton = MW.GetXKButton(selecteDevice, keyname);   
            
                if (xkbutton != null)
                {
                    if (state)
				    {
                        xkbutton.Pressed = true;
                    }
                    else
				    {
                        xkbutton.Pressed = false;
                    }
                }
            }
        }
		
		/// <summary>
		/// Every error code is stored in PIEHIDerror. For error 307 the text box gets the pid, an
		/// underscore and a digit that flips between 0 and 1 each time, so two 307 errors in a row
		/// from the same device still change the text: with "1234_0" shown and pid 1234, the next
		/// one writes "1234_1".
		/// </summary>
		public void HandlePIEHidError(PIEDevice sourceDevice, int error)
        {
			PIEHIDerror = error;
        
            if (error == 307)
			{
				textTarget = txtThreadSafe;
				int underscoreIndex = textTarget.Text.IndexOf("_");
				// Without an underscore, for example in an empty box, the digit starts at 0.
				if (underscoreIndex == -1)
				{
					SetText(sourceDevice.Pid + "_" + "0");
				}
				else
				{
					if (textTarget.Text.Substring(underscoreIndex + 1, 1) == "0")
					{
						SetText(sourceDevice.Pid + "_" + "1");
					}
					else
					{
						SetText(sourceDevice.Pid + "_" + "0");
					}
				}
			}
		}
		
        /// <summary>
        /// Runs when a repeat timer fires for a held key or analog value. The handle joins
        /// _DevInfo[0], [1], [2] and the CID with slashes, and it is the key for every TimerPool
        /// call below.
        /// </summary>
        private void ProcessTimerEvent(object obj)
        {
			Typer tp = (Typer)obj;

			string timerhandle = tp._DevInfo[0].ToString() + "/" + tp._DevInfo[1].ToString() + "/" + tp._DevInfo[2].ToString() + "/" + tp._CID.ToString();

			// CIDs of exactly four digits starting with 1 are buttons, and those starting with 2
			// are analogs: 1005 takes this branch, 2010 the next, and 12345 neither, so its timer
			// is left as it is.
			if (Regex.IsMatch(tp._CID.ToString(), "^1\\d\\d\\d$"))
			{
				//Check whether switch is still pressed
				if (tp.GetButtState() == ButtonState.ON)
				{
					// While the button stays ON, the tick count is incremented, passed to the
					// script interface with the press, and the timer is updated; once it is OFF
					// the timer is disposed, so repeats stop at the first tick after release.
					XKDevice xkdev = MW.GetXKDevice(XKdevices, tp._DevInfo[0], tp._DevInfo[2], true);
					TimerPool.IncrementTickCount(timerhandle);
					XKeyHitVirtual(xkdev, tp._CID, true, TimerPool.GetTickCount(timerhandle));					
					TimerPool.UpdateTimer(timerhandle);
				}
				else
				{
					TimerPool.DisposeTimer(timerhandle);
				}
			}
			else if (Regex.IsMatch(tp._CID.ToString(), "^2\\d\\d\\d$"))
			{
				//Check whether analog value is still the same
				if (Util.CompareArray(tp.GetAnalogVal(), tp._Val))
				{
					// The analog branch runs the same cycle, resending the value captured in _Val
					// for as long as the current reading compares equal to it.
					XKDevice xkdev = MW.GetXKDevice(XKdevices, tp._DevInfo[0], tp._DevInfo[2], true);
					TimerPool.IncrementTickCount(timerhandle);
					XKeyAnalogVirtual(xkdev, tp._CID, tp._Val, TimerPool.GetTickCount(timerhandle));		
					TimerPool.UpdateTimer(timerhandle);
				}
				else
				{
					TimerPool.DisposeTimer(timerhandle);
				}
			}
        }
        /// <summary>
        /// Sends an analog value to the device's script when the main form is not the active
        /// window, or no form is active, and large key set mode is off.
        /// </summary>
        private void XKeyAnalog(XKDevice device, int cid, byte[] value, long timestamp)
        {
			bool xkbuttonrestricted = false;

			Form form = Form.ActiveForm;

			if ((((form == null) || (form.Name != "FormMain")) && (largeKeySetMode == false)) || (xkbuttonrestricted == true))
			{
				if (device.ScriptInterface != null)
				{
					ScriptAction scriptAction = new ScriptAction(device, cid, false, Util.ByteArrayToIntArray(value), null, timestamp);
					// The action runs ScriptAction.DoWork on its own background thread named
					// PID/cid, so the HID handler does not wait for the script, and the thread
					// does not keep the process alive at exit.
					Thread threadAction = new Thread(new ThreadStart(scriptAction.DoWork));
					threadAction.IsBackground = true;
					threadAction.Name = device.PID + "/" + cid.ToString();
					threadAction.Start();
				}
			}
        }

		/// <summary>
		/// Decodes the collected bytes as ASCII, where bytes above 127 become '?', and hands the
		/// text to the script on its own background thread.
		/// </summary>
		public void XKeyString(XKDevice device, int cid, byte[] value, long timestamp)
		{
            string sValue = Encoding.ASCII.GetString(value);

			if (device.ScriptInterface != null)
			{
                ScriptAction scriptAction = new ScriptAction(device, cid, false, null, sValue, timestamp);
                Thread threadAction = new Thread(new ThreadStart(scriptAction.DoWork));
                threadAction.IsBackground = true;
                threadAction.Name = device.PID + "/" + cid.ToString();
                threadAction.Start();
            }
        }

        /// <summary>
        /// Decides what a key event does in two independent steps: the first may open the
        /// programming window in the GUI process, the second may start a script action. A blocked
        /// button does neither. Restriction, which includes every button while progMode is
        /// HardwareModeProgrammable, suppresses only the first step.
        /// </summary>
        public void XKeyHit(XKDevice device, int cid, bool state, long timestamp)
        {
			bool xkbuttonrestricted = false;
			bool xkbuttonblocked = false;
			bool guiFocused = false;
            bool guiIsProgramming = false;
            bool isDeviceSelected = false;

            // Both queries report false when the GUI process is absent, has exited or the call
            // throws, so without it keys go straight to the script step.
            isGUIFocused(ref guiFocused);
            isProgramming(ref guiIsProgramming);

			XKButton xkbutton = MW.GetXKButton(device, (ushort)cid);

            if (xkbutton != null)
			{
				if (xkbutton.Restricted == true)
					xkbuttonrestricted = true;
			}

            if (xkbutton != null)
			{
				if (xkbutton.Blocked == true)
					xkbuttonblocked = true;
			}

			if (progMode == ProgrammingMode.HardwareModeProgrammable)
			{
				xkbuttonrestricted = true;
			}
            
            // isDeviceSelected decides whether the programming window may open; it has no effect
            // on the script step.
            if (MW.isDeviceMatch(device, selecteDevice))
            {
                isDeviceSelected = true;
            }
            else
            {
                isDeviceSelected = false;
            }

            if (!xkbuttonblocked)
            {
                if (largeKeySetMode == false)
                {
                    if (!xkbuttonrestricted)
                    {
                        if (isDeviceSelected)
                        {
                            if (state == true)
                            {
                                // The test reduces to focused or programming, so while programming
                                // the window opens whatever has focus. Only presses open it, never
                                // releases.
                                if ((guiFocused && !guiIsProgramming) || guiIsProgramming)
                                {
                                    //Do not open window when pressing the prog key
                                    if (xkbutton.Name != "ProgSwitch")
                                    {
                                        //Force to Open and Synch the prog form from the GUI form
                                        OpenProgInterface(xkbutton);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (!xkbuttonblocked)
            {
                if (!guiIsProgramming)
                {
                    if (largeKeySetMode == false)
                    {
                        if (device.ScriptInterface != null)
                        {
                            // While the GUI has focus only ProgSwitch reaches the script, and
                            // while programming no key does. The thread name carries PID, UID, CID
                            // and state.
                            if ((!guiFocused) || (guiFocused && xkbutton.Name == "ProgSwitch"))
                            {
                                ScriptAction scriptAction = new ScriptAction(device, cid, state, null, null, timestamp);
                                Thread threadAction = new Thread(new ThreadStart(scriptAction.DoWork));
                                threadAction.IsBackground = true;
                                threadAction.Name = device.PID + "/" + device.UID + "/" + cid.ToString() + "/" + state;
                                threadAction.Start();
                            }
                        }
                    }
                }
            }
        }
		
        /// <summary>
        /// Timer repeats call the script interface directly on the timer's thread, passing the
        /// repeat count in place of a timestamp and zero for the last two arguments.
        /// </summary>
        private void XKeyHitVirtual(XKDevice device, int cid, bool state, int timercounter)
        {

			if (device.ScriptInterface != null)
			{
				device.ScriptInterface.XKEvent(cid, state, timercounter, 0, 0);
			}
        }
		
        /// <summary>
        /// The analog repeat passes the captured int values unchanged, with the same count and zero
        /// arguments.
        /// </summary>
        private void XKeyAnalogVirtual(XKDevice device, int cid, int[] value, int timercounter)
        {

			if (device.ScriptInterface != null)
			{
				device.ScriptInterface.XKAnalogEvent(cid, value, timercounter, 0, 0);
			}
        }
		
		private void XKeyStringVirtual(XKDevice device, int cid, string s, int timercounter)
        {

			if (device.ScriptInterface != null)
			{
				device.ScriptInterface.XKStringEvent(cid, s, timercounter, 0, 0);
			}
        }

        /// <summary>
        /// Sends the ConfigureDevice output report: each pair from LookupOutputReport puts a value
        /// at a byte index of an otherwise zeroed buffer sized to the device's write length.
        /// Nothing is read back here; GetDevState2 is the variant that waits for the reply.
        /// </summary>
        public static void GetDevState(XKDevice xkd)
        {
            if (xkd != null)
            {
                byte[] buffer = new byte[PIEdevices[xkd.DevID].WriteLength];

                SortedList<byte, byte> pairs = LookupOutputReport(xkd, OutputReport.ConfigureDevice);
                foreach (KeyValuePair<byte, byte> pair2 in pairs)
                {
                    buffer[pair2.Key] = pair2.Value;
                }
                PIEdevices[xkd.DevID].WriteData(buffer);
            }
        }

        /// <summary>
        /// Same request, but the reply is taken with a blocking read, timeout argument 100, while
        /// the data callback setting is 0; the setting is then restored to 1. A non-zero read
        /// result or a null device gives null.
        /// </summary>
        private byte[] GetDevState2(XKDevice xkd)
        {
            if (xkd != null)
            {
                byte[] readBuffer = new byte[PIEdevices[xkd.DevID].ReadLength];
                byte[] writeBuffer = new byte[PIEdevices[xkd.DevID].WriteLength];

                SortedList<byte, byte> pairs = LookupOutputReport(xkd, OutputReport.ConfigureDevice);
                foreach (KeyValuePair<byte, byte> pair2 in pairs)
                {
                    writeBuffer[pair2.Key] = pair2.Value;
                }
                SetPIEDataCallback(xkd.DevID, 0);
                PIEdevices[xkd.DevID].WriteData(writeBuffer);

                int rv = PIEdevices[xkd.DevID].BlockingReadData(ref readBuffer, 100);
                SetPIEDataCallback(xkd.DevID, 1);

                if (rv == 0)
                {
                    return readBuffer;
                }
            }
            return null;
        }
		/// <summary>
		/// Asks the GUI process whether it has focus. The answer goes out through the ref argument,
		/// and the return value only says whether the query worked; a missing or exited process or
		/// an exception yields false in both.
		/// </summary>
		private bool isGUIFocused(ref bool guiFocused)
        {
            bool isSuccess = true;
            if (MW3gProc != null && !MW3gProc.HasExited)
            {
                try
                {
                    guiFocused = MW3gProxy.isGUIFocused();
                }
                catch
                {
                    guiFocused = false;
                    isSuccess = false;
                }
            }
            else
            {
                guiFocused = false;
                isSuccess = false;
            }
            return isSuccess;
        }

        /// <summary>
        /// Same pattern for whether the GUI is programming; the extra null test returns before
        /// HasExited is touched.
        /// </summary>
        private bool isProgramming(ref bool isProgramming)
        {
            bool isSuccess = true;
            if (MW3gProc == null)
            {
                isProgramming = false;
                isSuccess = false;
                return isSuccess;
            }
            if (MW3gProc != null && !MW3gProc.HasExited)
            {
                try
                {
                    isProgramming = MW3gProxy.isProgramming();
                }
                catch
                {
                    isProgramming = false;
                    isSuccess = false;
                }
            }
            else
            {
                isProgramming = false;
                isSuccess = false;
            }
            return isSuccess;
        }

        /// <summary>
        /// Asks the GUI process to open its programming window for this button; returns false if
        /// the process is not running or the call throws, and the exception is otherwise swallowed.
        /// </summary>
        private bool OpenProgInterface(XKButton xkbutton)
        {
            bool isSuccess = true;
            if (MW3gProc != null && !MW3gProc.HasExited)
            {
                try
                {
                    MW3gProxy.OpenProgInterface(xkbutton);
                }
                catch
                {
                    isSuccess = false;
                }
            }
            else
            {
                isSuccess = false;
            }

            return isSuccess;
        }
        /// <summary>
        /// Builds the read request with a length written as two bytes at [4] and [5], low byte
        /// first, and also stores that length in endMacroPosition.
        /// </summary>
        private static void SendReadEepromCommand(XKDevice xkdev, ref int result)
        {
            byte[] temp_transfer = new byte[PIEdevices[xkdev.DevID].WriteLength];
            temp_transfer[0] = 0x02;            //Report ID: Feature
            temp_transfer[1] = 0xBF;            //Start
            uint i = 0xfdc;
            // The loop raises 0xfdc to the next multiple of 28; 0xfdc is 4060, already 28 × 145,
            // so i stays 4060 and the bytes are 0xDC and 0x0F.
            for (int j = 28; (i % j) != 0; i++);    //get macro array length
            endMacroPosition = (int)i;             //store real length of array
            temp_transfer[4] = (byte)(i & 0x00FF);
            temp_transfer[5] = (byte)((i >> 8) & 0x00FF);
            result = PIEdevices[xkdev.DevID].WriteData(temp_transfer);
        }
        /// <summary>
        /// Reads the device's current EEPROM contents, then rewrites them with WriteMW2Eeprom. The
        /// data callback setting is 0 for the whole exchange, which uses blocking reads, and goes
        /// back to 1 at the end. currAddr is reset to 0 here, and WriteMW2Eeprom starts writing
        /// from it.
        /// </summary>
        public static void WriteDeviceBuffer_mw2(XKDevice xkdev)
        {
            if (xkdev == null)
            {
                return;
            }
            SetPIEDataCallback(xkdev.DevID, 0);

            byte[] read_buffer = new byte[PIEdevices[xkdev.DevID].ReadLength];

            // Both arrays have 4180 entries; PackedMacrosTemp keeps the device's old contents for
            // WriteMW2Eeprom to measure, while PackedMacros is rebuilt by packing.
            PackedMacrosTemp = Enumerable.Repeat(0, 4180).ToArray();
            PackedMacros = new int[4180];
            currAddr = 0;
            int result = -1;

            SendReadEepromCommand(xkdev, ref result);   //Send Read Command

            read_buffer[1] = 0;              //Number of valid Data Fields
            int retries = 0;
            int read_result = PIEdevices[xkdev.DevID].BlockingReadData(ref read_buffer, 100);   //Blocking read
            // The loop continues while replies start with 0x03 or reads fail with 304. A 304 adds
            // 100 to retries, so about ten failures, or about a thousand data replies, end the loop.
            while (((read_result == 0) && (read_buffer[0] == 0x03)) ||
                (read_result == 304))
            {
                if (read_result == 304)    //read failed
                {
                    retries += 99;
                }
                retries++;
                if (retries > 1000)
                    break;

                // Each reply carries a count at [1], a little-endian address at [2] and [3], and
                // that many data bytes from [4]: address bytes 0x10 and 0x01 place the data at
                // 0x0110, which is 272.
                int qt_bytes = read_buffer[1];
                int address = (read_buffer[3] << 8) + read_buffer[2];
                for (int k = 0; k < qt_bytes; k++)    //load buffer in eeprom Loacal corrected Array(bufferLoc)
                {
                    PackedMacros[address + k] = read_buffer[4 + k];
                    PackedMacrosTemp[address + k] = read_buffer[4 + k];
                }
                // The next reply is read only after this one is stored, so the loop test sees it
                // before it is taken as data.
                read_result = PIEdevices[xkdev.DevID].BlockingReadData(ref read_buffer, 100);
            }
            WriteMW2Eeprom(xkdev);
            SetPIEDataCallback(xkdev.DevID, 1);
        }
        /// <summary>
        /// Writes PackedMacros from currAddr upward in four-byte blocks, far enough to cover both
        /// the new data and the old data, then sends the 0xBA command.
        /// </summary>
        private static void WriteMW2Eeprom(XKDevice xkdev)
        {				//overwrite eeprom
            if (xkdev == null)
            {
                return;
            }
            byte[] temp_transfer = null;
            // The search runs from index 4059 down to the last non-zero byte of the old contents
            // and ends at -1 when all are zero.
            int lastValidPacked = 4059;
            while (PackedMacrosTemp[lastValidPacked] == 0)
            {
                lastValidPacked--;
                if (lastValidPacked < 0)
                    break;
            }
            PackMW2Macros(xkdev);  //Packing New macros or deprecated Macros into array ready for transfer

            int lastValidLocal = 4059;
            while (PackedMacros[lastValidLocal] == 0)
            {
                lastValidLocal--;
                if (lastValidLocal < 0)
                    break;
            }
            // Writing up to the larger end means new data shorter than the old still zeroes the
            // old tail: an old end of 900 and a new end of 600 give 900.
            int copyTo;
            if (lastValidPacked >= lastValidLocal)
                copyTo = lastValidPacked;
            else
                copyTo = lastValidLocal;

            temp_transfer = Enumerable.Repeat((byte)0, PIEdevices[xkdev.DevID].WriteLength).ToArray();
            temp_transfer[0] = 0x02;            //Report ID: Feature
            temp_transfer[1] = 0xBC;            //Write
            int result = -1;
            while (currAddr < (copyTo + 1))
            {
                // The address goes out little-endian: currAddr 300 gives MSB 1 and LSB 44.
                int MSB = currAddr / 256;
                int LSB = currAddr - (MSB * 256);
                temp_transfer[2] = (byte)(LSB);          //save address on buffer(LSB)
                temp_transfer[3] = (byte)(MSB);        //save address on buffer(MSB)
                for (int i = 0; i < 4; i++)
                    temp_transfer[4 + i] = (byte)PackedMacros[currAddr + i];   //save 4 bytes on temp_transfer[4 .. 7]

                result = 404;
                // WriteData is repeated for as long as it returns 404, so the loop does not
                // advance until a different result comes back.
                while (result == 404)
                {
                    result = PIEdevices[xkdev.DevID].WriteData(temp_transfer);
                }
                // For 411 the -4 here and the +4 below cancel, so after the dialog the same block
                // is sent again; a dialog result of "4" abandons the write, which also skips the
                // final command.
                if (result == 411)
                {
                    currAddr -= 4;
                    string result_dialog = MyMessageBox.ShowBox("Unplug and replug device then click OK", "Write Interrupted", "", "", "", "&OK");
                    if (result_dialog == "4")
                        return;
                }
                currAddr += 4;
            }

            //Unpacking return system to normal (transfer Mode)
            temp_transfer = Enumerable.Repeat((byte)0, PIEdevices[xkdev.DevID].WriteLength).ToArray();
            // After the data, one more report is sent with 0xBA and 0x40 at [7], retried on 404
            // like the blocks.
            temp_transfer[0] = 0x02;            //Report ID: Feature
            temp_transfer[1] = 0xBA;            //Command
            temp_transfer[7] = 0x40;            //Transfer Mode

            result = 404;
            while (result == 404)
            {
                result = PIEdevices[xkdev.DevID].WriteData(temp_transfer);    //end command
            }
        }
        /// <summary>
        /// Builds PackedMacros from each button's hardware macros. It starts with four pointer
        /// tables, one per layer slot, each entry indexed by scan code. Macro bodies follow at
        /// 16-aligned addresses, and identical macros are shared.
        /// </summary>
        private static void PackMW2Macros(XKDevice xkdev)
        {

            int buttons = 0;

            //Load macros
            MyMacroTable = new MACRO_TABLE[128];    //Start Macro_Table
            // Every slot starts at -1. The first -1 after a parsed macro is the end marker that
            // GetMacroLen counts to, and a slot whose first entry is -1 has no macro.
            for (int a = 0; a < 128; a++)
            {   //initialize it, and look for empty space
                MyMacroTable[a].macro = new int[4, 1024];
                for (int b = 0; b < 1024; b++)
                {
                    MyMacroTable[a].macro[0, b] = -1;
                    MyMacroTable[a].macro[1, b] = -1;
                    MyMacroTable[a].macro[2, b] = -1;
                    MyMacroTable[a].macro[3, b] = -1;
                }
            }
            // buttons counts only HWModeProgrammable buttons, while the loop below fills the table
            // for every button in list order; buttons then bounds the packing loops and picks the
            // entry whose scan code sizes the tables.
            foreach (XKButton button in xkdev.XKControl.XKbutton)
            {
                if (button.HWModeProgrammable)
                    buttons++;
            }
            int buttonIndex = 0;
            foreach (XKButton button in xkdev.XKControl.XKbutton)
            {
                MyMacroTable[buttonIndex].scanCode = button.ScanCode;
                // Slot 0 takes Layer_1 macros in state ON, slot 1 other Layer_1 macros, slot 2 ON
                // macros of any other layer, and slot 3 the rest; a later macro for the same slot
                // overwrites from position 0.
                foreach (Macro macroHW in xkdev.XKControl.XKbutton[buttonIndex].MacroHW_scr)
                {
                    if (macroHW.Layer.DisplayName == "Layer_1")
                    {
                        if (macroHW.MacroState == MacroState.ON)
                        {
                            // Hex is split on spaces and each token is converted with
                            // Util.HexToBin; the last token, with no space after it, ends the
                            // loop.
                            string line = macroHW.Hex;
                            int ij = 0;
                            while (line.Length > 0)
                            {
                                int j = line.IndexOf(" ");
                                if (j != -1)
                                {
                                    MyMacroTable[buttonIndex].macro[0, ij] = Convert.ToInt32(Util.HexToBin(line.Substring(0, j)));
                                    line = line.Remove(0, j).Trim();
                                    ij++;
                                }
                                else
                                {
                                    MyMacroTable[buttonIndex].macro[0, ij] = Convert.ToInt32(Util.HexToBin(line));
                                    line = line.Remove(0, 2).Trim();
                                    break;
                                }
                            }
                        }
                        else
                        {
                            string line = macroHW.Hex;
                            int ij = 0;
                            while (line.Length > 0)
                            {
                                int j = line.IndexOf(" ");
                                if (j != -1)
                                {
                                    MyMacroTable[buttonIndex].macro[1, ij] = Convert.ToInt32(Util.HexToBin(line.Substring(0, j)));
                                    line = line.Remove(0, j).Trim();
                                    ij++;
                                }
                                else
                                {
                                    MyMacroTable[buttonIndex].macro[1, ij] = Convert.ToInt32(Util.HexToBin(line));
                                    line = line.Remove(0, 2).Trim();
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (macroHW.MacroState == MacroState.ON)
                        {
                            string line = macroHW.Hex;
                            int ij = 0;
                            while (line.Length > 0)
                            {
                                int j = line.IndexOf(" ");
                                if (j != -1)
                                {
                                    MyMacroTable[buttonIndex].macro[2, ij] = Convert.ToInt32(Util.HexToBin(line.Substring(0, j)));
                                    line = line.Remove(0, j).Trim();
                                    ij++;
                                }
                                else
                                {
                                    MyMacroTable[buttonIndex].macro[2, ij] = Convert.ToInt32(Util.HexToBin(line));
                                    line = line.Remove(0, 2).Trim();
                                    break;
                                }
                            }
                        }
                        else
                        {
                            string line = macroHW.Hex;
                            int ij = 0;
                            while (line.Length > 0)
                            {
                                int j = line.IndexOf(" ");
                                if (j != -1)
                                {
                                    MyMacroTable[buttonIndex].macro[3, ij] = Convert.ToInt32(Util.HexToBin(line.Substring(0, j)));
                                    line = line.Remove(0, j).Trim();
                                    ij++;
                                }
                                else
                                {
                                    MyMacroTable[buttonIndex].macro[3, ij] = Convert.ToInt32(Util.HexToBin(line));
                                    line = line.Remove(0, 2).Trim();
                                    break;
                                }
                            }
                        }
                    }
                }
                buttonIndex++;
            }
            PackedMacros = Enumerable.Repeat(0, 4180).ToArray();
            int layerSize, freeAddr;
            // Table size is that scan code rounded up to a multiple of 16: 70 + 15 = 85, and 85 &
            // 0x0FF0 = 80. Below 80 it is raised to 80, and 96 becomes 128.
            layerSize = freeAddr = (MyMacroTable[buttons - 1].scanCode + 15) & 0x0FF0;
            if (layerSize < 80)
            {
                layerSize = 80;
                freeAddr = 80;
            }
            if (layerSize == 96)
            {
                layerSize = 128;
                freeAddr = 128;
            }
            // Bodies start after the four tables, so a table size of 80 puts the first body at
            // 320.
            freeAddr *= 4;
            for (int layer = 0; layer < 4; layer++)
            {
                for (int keyn = 0; keyn < buttons; keyn++)
                {
                    if (MyMacroTable[keyn].macro[layer, 0] != -1)
                    {
                        // The scan runs over earlier slots, layer by layer then key by key,
                        // stopping at the first one with the same length and identical entries, or
                        // on reaching this slot.
                        int lenn = GetMacroLen(keyn, layer);
                        int prevKey, prevLayer = prevKey = 0;
                        while ((prevLayer < layer) || (prevLayer == layer && prevKey < keyn))
                        {
                            if (GetMacroLen(prevKey, prevLayer) == lenn)
                            {
                                bool found = true;
                                for (int u0 = 0; u0 < lenn; u0++)
                                {

                                    if (MyMacroTable[prevKey].macro[prevLayer, u0] != MyMacroTable[keyn].macro[layer, u0])
                                    {
                                        found = false;
                                    }
                                }
                                if (found)
                                    break;
                            }
                            prevKey++;
                            if (prevKey == buttons)
                            {
                                prevKey = 0;
                                prevLayer++;
                            }
                        }
                        // When the test counts the stopping point as earlier, the table entry
                        // copies that macro's pointer and no body is written.
                        if ((prevKey < keyn) || (prevKey == keyn && prevLayer < layer))
                        {
                            PackedMacros[MyMacroTable[keyn].scanCode + (layer * layerSize)] = PackedMacros[MyMacroTable[prevKey].scanCode + (prevLayer * layerSize)];
                        }
                        else
                        {
                            // A body that would run past 4060 ends packing, leaving later macros
                            // out.
                            if ((lenn + freeAddr) > 4060)
                                return;
                            for (int macroPos = 0; macroPos < lenn; macroPos++)
                            {
                                if (MyMacroTable[keyn].macro[layer, macroPos] == -1)
                                {
                                    // The -1 end marker is written as 0.
                                    PackedMacros[freeAddr + macroPos] = 0;
                                }
                                else
                                {
                                    PackedMacros[freeAddr + macroPos] = MyMacroTable[keyn].macro[layer, macroPos];
                                }
                            }
                            // Table entries hold the body address divided by 16, which works
                            // because bodies are 16-aligned: 320 stores 20. freeAddr then moves
                            // past the body and up to the next multiple of 16, so a 3-entry body
                            // at 320 moves it to 336.
                            PackedMacros[MyMacroTable[keyn].scanCode + (layer * layerSize)] = (freeAddr >> 4) & 0xFF;
                            freeAddr += lenn;
                            freeAddr = (freeAddr + 15) & 0x0FF0;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Counts entries up to and including the -1 end marker, and 0xEC also claims the entry
        /// after it: [4, 5, -1] gives 3, and [0xEC, 0x10, -1] also gives 3. A first entry above 239
        /// gives 2 at once, with no scan.
        /// </summary>
        private static int GetMacroLen(int keynumm, int layernumm)
        {
            int length = 0, u = 0;
            if (MyMacroTable[keynumm].macro[layernumm, u] > 239)
            {
                length = 2;
                return length;
            }
            while (MyMacroTable[keynumm].macro[layernumm, u] != -1)
            {
                if (MyMacroTable[keynumm].macro[layernumm, u] == 0xEC)
                {
                    length++;
                    u++;
                }
                length++;
                u++;
            }
            length++;
            return length;
        }
    }
}

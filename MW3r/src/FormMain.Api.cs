using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using MW3r.Tools;
using MWLib;

namespace MW3r
{
    /// <summary>
    /// Script host API (Interfaces.MW3): the device outputs, timers and desktop output a script
    /// calls. A script names its device by its DevInfo {PID, -1, UID}; the helpers take the device.
    /// </summary>
    public partial class FormMain
    {
        #region Devices
        /// <summary>
        /// A script's call re-enumerates as a device arrival does, so a device already running is
        /// found again as itself and not as a second unit with its unit ID. The script runs on a
        /// thread of its own, so the work is handed to the form's thread (it changes the tray
        /// menu) without waiting for it.
        /// </summary>
        void Interfaces.MW3.EnumerateXKDevices()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(ReEnumerateXKDevices));
                return;
            }
            ReEnumerateXKDevices();
        }
        #endregion

        #region Device outputs
        /// <summary>
        /// Runs action on the connected device of DevInfo; nothing when it is not connected.
        /// </summary>
        private void OnDevice(int[] DevInfo, Action<XKDevice> action)
        {
            XKDevice xkd = MW.GetXKDevice(XKdevices, DevInfo[0], DevInfo[2], true);
            if (xkd != null)
            {
                action(xkd);
            }
        }

        public void SetGreenLED(int[] DevInfo, byte state)
        {
            OnDevice(DevInfo, xkd => SetGreenLED(xkd, state));
        }

        public void SetRedLED(int[] DevInfo, byte state)
        {
            OnDevice(DevInfo, xkd => SetRedLED(xkd, state));
        }

        public void SetLED(int[] DevInfo, int CID, byte state)
        {
            OnDevice(DevInfo, xkd => SetLED(xkd, CID, state));
        }

        public void SetDigiOut(int[] DevInfo, int CID, byte state)
        {
            OnDevice(DevInfo, xkd => SetDigiOut(xkd, CID, state));
        }

        public void SetBacklightLED(int[] DevInfo, List<UInt16> CID, byte state)
        {
            OnDevice(DevInfo, xkd => SetBacklightLED(xkd, CID, state));
        }

        public void SetSingleBacklightLED(int[] DevInfo, UInt16 tCID, byte color, byte state)
        {
            OnDevice(DevInfo, xkd => SetSingleBacklightLED(xkd, tCID, color, state));
        }

        public void SetBacklightRow(int[] DevInfo, byte color, byte AllON)
        {
            OnDevice(DevInfo, xkd => SetBacklightRow(xkd, color, AllON));
        }

        public void SetBacklightIntensity(int[] DevInfo, int bank1, int bank2)
        {
            OnDevice(DevInfo, xkd => SetBacklightIntensity(xkd, bank1, bank2));
        }

        public void IncrementalIntensity(int[] DevInfo, int bank, int incdec, int wrap)
        {
            OnDevice(DevInfo, xkd => IncrementalIntensity(xkd, bank, incdec, wrap));
        }

        public void ToggleBacklight(int[] DevInfo)
        {
            OnDevice(DevInfo, xkd => ToggleBacklight(xkd));
        }

        public void SetFlashFrequency(int[] DevInfo, byte freq)
        {
            OnDevice(DevInfo, xkd => SetFlashFrequency(xkd, freq));
        }

        public void WriteLCD(int[] DevInfo, string LCDmessage, byte defaultTextPage)
        {
            OnDevice(DevInfo, xkd => WriteLCD(xkd, LCDmessage, defaultTextPage));
        }

        public void ClearLCD(int[] DevInfo)
        {
            OnDevice(DevInfo, xkd => ClearLCD(xkd));
        }

        public void BlinkDisplay(int[] DevInfo)
        {
            OnDevice(DevInfo, xkd => BlinkDisplay(xkd));
        }

        public void ShowPreSavedMessage(int[] DevInfo, byte PageNumber)
        {
            OnDevice(DevInfo, xkd => ShowPreSavedMessage(xkd, PageNumber));
        }

        public void EnableDisableReader(int[] DevInfo, byte status)
        {
            OnDevice(DevInfo, xkd => EnableDisableReader(xkd, status));
        }

        public void ControlBeep(int[] DevInfo, string beepstr)
        {
            OnDevice(DevInfo, xkd => ControlBeep(xkd, beepstr));
        }

        public void ResetDevice(int[] DevInfo)
        {
            OnDevice(DevInfo, xkd => ResetDevice(xkd));
        }
        #endregion

        #region Timers
        /// <summary>
        /// The timer is named as ProcessTimerEvent names it; a running one only takes a new
        /// repeat rate.
        /// </summary>
        public void CreateTimer(int[] DevInfo, int CID, int[] Val, int Delay, int RepeatRate)
        {
            string name = DevInfo[0] + "/" + DevInfo[1] + "/" + DevInfo[2] + "/" + CID;
            if (!TimerPool.TimerExists(name))
            {
                TimerPool.CreateTimer(name, ProcessTimerEvent, new Typer(DevInfo, CID, Val, null), Delay, RepeatRate);
            }
            else if (TimerPool.TimerChange(name, RepeatRate))
            {
                TimerPool.ModifyTimer(name, Delay, RepeatRate);
            }
        }

        /// <summary>
        /// The timer is named as PieMessageTimer names it.
        /// </summary>
        public void SendPieMsg(int[] DevInfo, int CID, int Val, object StateVal, int Delay)
        {
            string name = DevInfo[0] + "/" + DevInfo[1] + "/" + DevInfo[2] + "/" + CID + "/" + Val;
            TimerPool.CreateTimer(name, PieMessageTimer, new PieMsg(DevInfo, CID, Val, StateVal), Delay, 0);
        }
        #endregion

        #region Desktop
        public void sendUnicodeString(string Text)
        {
            foreach (char c in Text)
            {
                PISendInput.SendUnicode(c, true);
                PISendInput.SendUnicode(c, false);
            }
        }

        public void RunApp(string AppPath, string Arguments)
        {
            Process.Start(AppPath, Arguments);
        }

        public void sendMouseClick(string Button, bool Down)
        {
            PISendInput.SendMouseButton((MouseButtons)Enum.Parse(typeof(MouseButtons), Button), Down);
        }

        public void sendMouseWheel(int Clicks)
        {
            PISendInput.SendMouseWheel(Clicks);
        }

        public void MouseMoveRelative(int X, int Y)
        {
            PIMouse.Position = new Point(PIMouse.Position.X + X, PIMouse.Position.Y + Y);
        }

        public void MouseMoveAbsoluteHW(int X, int Y)
        {
            PIMouse.Position = new Point(X, Y);
        }

        /// <summary>
        /// Plays what the desktop can of the bytes: keys (HID usages, FE before a release), delays
        /// (FD, tens of ms), mouse buttons (F0) and the wheel (F7). Device commands (FC blocks) and
        /// the other steps, which only the device plays, are passed over with their arguments.
        /// </summary>
        public void RawHWMacro(string Macro)
        {
            string[] bytes = Macro.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Argument count of each step from E8 on (E8..EF game controller, F0..F7 mouse).
            int[] arguments = { 1, 2, 1, 1, 2, 1, 1, 1, 1, 0, 0, 9, 1, 1, 1, 1 };
            string[] buttons = { "Left", "Right", "Middle", "XButton1", "XButton2" };
            bool release = false;
            for (int i = 0; i < bytes.Length; i++)
            {
                byte b = Util.HexToBin(bytes[i]);
                if (b == 0xFC)
                {
                    i += 1 + Util.HexToBin(bytes[i + 1]);
                }
                else if (b == 0xFD)
                {
                    Thread.Sleep(10 * Util.HexToBin(bytes[++i]));
                }
                else if (b == 0xF0)
                {
                    sendMouseClick(buttons[Util.HexToBin(bytes[++i])], !release);
                }
                else if (b == 0xF7)
                {
                    sendMouseWheel((sbyte)Util.HexToBin(bytes[++i]));
                }
                else if (b >= 0xE8 && b <= 0xF7)
                {
                    i += arguments[b - 0xE8];
                }
                else if (b < 0xE8 && MW.hidtoscan[b] > 0)
                {
                    PIKeyboard.SendKey(MW.hidtoscan[b], release ? 0 : 1, x64);
                }
                release = (b == 0xFE);
            }
        }
        #endregion
    }
}

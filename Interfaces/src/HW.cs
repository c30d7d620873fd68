using System.Threading;

namespace Interfaces
{
    /// <summary>
    /// The hardware macro steps the editor writes into a device script as HW.* lines (the same
    /// lines MWLib's HWMacroToHex turns into device bytes), done for the script's own device
    /// through the host. The script template creates it in Initialize:
    /// HW = New Interfaces.HW(Host, MyDevice).
    /// </summary>
    public class HW
    {
        private MW3 host;
        private int[] DevInfo;

        /// <summary>
        /// The text SaveBuffer keeps and SendBuffer types.
        /// </summary>
        private string buffer = "";

        public HW(MW3 host, int[] DevInfo)
        {
            this.host = host;
            this.DevInfo = DevInfo;
        }

        #region LEDs
        /// <summary>
        /// Color "green" or "red": that LED on and the other off (green CID 3001, red 3002).
        /// </summary>
        public void SetLED(string Color)
        {
            host.SetLED(DevInfo, Color == "red" ? 3001 : 3002, 0);
            host.SetLED(DevInfo, Color == "red" ? 3002 : 3001, 1);
        }

        /// <summary>
        /// The device shows its layer with its LEDs, green layer 1 and red layer 2; a script has
        /// no device layer, so the LEDs are what changes.
        /// </summary>
        public void LayerToggle(string Color)
        {
            SetLED(Color);
        }

        public void SetGreenLED(int State)
        {
            host.SetGreenLED(DevInfo, (byte)State);
        }

        public void SetRedLED(int State)
        {
            host.SetRedLED(DevInfo, (byte)State);
        }

        public void SetFlashFrequency(int Frequency)
        {
            host.SetFlashFrequency(DevInfo, (byte)Frequency);
        }
        #endregion

        #region Backlights
        /// <summary>
        /// Bank 0 or 1, every row on (On 1) or off (On 0).
        /// </summary>
        public void SetAllBacklightLED(int Bank, int On)
        {
            host.SetBacklightRow(DevInfo, (byte)Bank, (byte)(On == 0 ? 0 : 0xFF));
        }

        /// <summary>
        /// Bank 0 or 1, Rows one bit a row.
        /// </summary>
        public void SetRowsBacklightLED(int Bank, int Rows)
        {
            host.SetBacklightRow(DevInfo, (byte)Bank, (byte)Rows);
        }

        /// <summary>
        /// Backlight ID of bank Bank (1: the ring LEDs) to Intensity.
        /// </summary>
        public void SetSingleBacklightLED(int ID, int Bank, int Intensity)
        {
            host.SetSingleBacklightLED(DevInfo, (ushort)ID, (byte)Bank, (byte)Intensity);
        }

        public void SetBacklightIntensity(int Bank1, int Bank2)
        {
            host.SetBacklightIntensity(DevInfo, Bank1, Bank2);
        }

        public void IncrementalIntensity(int Bank, int IncDec, int Wrap)
        {
            host.IncrementalIntensity(DevInfo, Bank, IncDec, Wrap);
        }
        #endregion

        #region LCD
        /// <summary>
        /// Text on line Line ('0' + Line is the display's text page), Offset characters in.
        /// </summary>
        public void WriteLCD(string Text, int Line, int Offset)
        {
            host.WriteLCD(DevInfo, new string(' ', Offset) + Text, (byte)('0' + Line));
        }

        public void ClearLCD(int Line, int Offset)
        {
            host.ClearLCD(DevInfo);
        }
        #endregion

        #region Buffer
        /// <summary>
        /// Keeps Text to type later; Name and Time are the device's label and keeping time of its
        /// buffer, which a script's buffer does not need.
        /// </summary>
        public void SaveBuffer(string Name, string Text, int Time)
        {
            buffer = Text;
        }

        public void SendBuffer()
        {
            host.sendUnicodeString(buffer);
        }

        public void ClearBuffer()
        {
            buffer = "";
        }

        public void BackspaceBuffer(int Count)
        {
            buffer = buffer.Substring(0, System.Math.Max(0, buffer.Length - Count));
        }
        #endregion

        #region Macro steps
        /// <summary>
        /// Keys: "scancode:state" pairs, 1 press and 0 release.
        /// </summary>
        public void sendScanCode(string ScanCodeAndKeyState)
        {
            host.sendScanCode(ScanCodeAndKeyState);
        }

        public void insertDelay(int Milliseconds)
        {
            Thread.Sleep(Milliseconds);
        }

        public void RawHWMacro(string Macro)
        {
            host.RawHWMacro(Macro);
        }

        /// <summary>
        /// The device repeats a macro that ends in Repeat while its key is held; a script's key
        /// events repeat through MW3.CreateTimer, so here the step does nothing.
        /// </summary>
        public void Repeat()
        {
        }
        #endregion

        #region Mouse
        public void sendMouseClick(string Button, bool Down)
        {
            host.sendMouseClick(Button, Down);
        }

        public void sendMouseWheel(int Clicks)
        {
            host.sendMouseWheel(Clicks);
        }

        public void MouseMoveRelative(int X, int Y)
        {
            host.MouseMoveRelative(X, Y);
        }

        public void MouseMoveAbsoluteHW(int X, int Y)
        {
            host.MouseMoveAbsoluteHW(X, Y);
        }
        #endregion

        #region Game controller
        public void sendJoystickButton(int Button, int State)
        {
            host.sendJoystickButton(DevInfo, (byte)Button, (byte)State);
        }

        public void sendJoystickXY(int X, int Y)
        {
            host.sendJoystickX(DevInfo, (sbyte)X);
            host.sendJoystickY(DevInfo, (sbyte)Y);
        }

        public void sendJoystickZr(int Zr)
        {
            host.sendJoystickZr(DevInfo, (sbyte)Zr);
        }

        public void sendJoystickZ(int Z)
        {
            host.sendJoystickZ(DevInfo, (sbyte)Z);
        }

        public void sendJoystickSlider(int Slider)
        {
            host.sendJoystickSlider(DevInfo, (sbyte)Slider);
        }

        /// <summary>
        /// Hat 0 centred, 1 to 8 the directions.
        /// </summary>
        public void sendJoystickHat(int Hat)
        {
            host.sendJoystickHat(DevInfo, (byte)Hat);
        }

        public void sendJoystickDeltaX(int DeltaX)
        {
            host.sendJoystickDeltaX(DevInfo, (sbyte)DeltaX);
        }

        public void sendJoystickDeltaY(int DeltaY)
        {
            host.sendJoystickDeltaY(DevInfo, (sbyte)DeltaY);
        }

        public void sendJoystickDeltaSlider(int DeltaSlider)
        {
            host.sendJoystickDeltaSlider(DevInfo, (sbyte)DeltaSlider);
        }
        #endregion
    }
}

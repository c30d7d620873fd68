namespace Interfaces
{
    /// <summary>
    /// The hardware macro steps the editor writes into a key's hardware section of a device script
    /// as HW.* lines (the lines MWLib's HWMacroToHex turns into the bytes Write to Device sends).
    /// They are the device's own macros, which the device plays itself in hardware resident mode:
    /// in the runtime they compile and do nothing, so a key runs only its software macros. The
    /// script template creates it in Initialize: HW = New Interfaces.HW(Host, MyDevice).
    /// </summary>
    public class HW
    {
        public HW(MW3 host, int[] DevInfo)
        {
        }

        #region LEDs
        public void SetLED(string Color)
        {
        }

        public void LayerToggle(string Color)
        {
        }

        public void SetGreenLED(int State)
        {
        }

        public void SetRedLED(int State)
        {
        }

        public void SetFlashFrequency(int Frequency)
        {
        }
        #endregion

        #region Backlights
        public void SetAllBacklightLED(int Bank, int On)
        {
        }

        public void SetRowsBacklightLED(int Bank, int Rows)
        {
        }

        public void SetSingleBacklightLED(int ID, int Bank, int Intensity)
        {
        }

        public void SetBacklightIntensity(int Bank1, int Bank2)
        {
        }

        public void IncrementalIntensity(int Bank, int IncDec, int Wrap)
        {
        }
        #endregion

        #region LCD
        public void WriteLCD(string Text, int Line, int Offset)
        {
        }

        public void ClearLCD(int Line, int Offset)
        {
        }
        #endregion

        #region Buffer
        public void SaveBuffer(string Name, string Text, int Time)
        {
        }

        public void SendBuffer()
        {
        }

        public void ClearBuffer()
        {
        }

        public void BackspaceBuffer(int Count)
        {
        }
        #endregion

        #region Macro steps
        public void sendScanCode(string ScanCodeAndKeyState)
        {
        }

        public void insertDelay(int Milliseconds)
        {
        }

        public void RawHWMacro(string Macro)
        {
        }

        public void Repeat()
        {
        }
        #endregion

        #region Mouse
        public void sendMouseClick(string Button, bool Down)
        {
        }

        public void sendMouseWheel(int Clicks)
        {
        }

        public void MouseMoveRelative(int X, int Y)
        {
        }

        public void MouseMoveAbsoluteHW(int X, int Y)
        {
        }
        #endregion

        #region Game controller
        public void sendJoystickButton(int Button, int State)
        {
        }

        public void sendJoystickXY(int X, int Y)
        {
        }

        public void sendJoystickZr(int Zr)
        {
        }

        public void sendJoystickZ(int Z)
        {
        }

        public void sendJoystickSlider(int Slider)
        {
        }

        public void sendJoystickHat(int Hat)
        {
        }

        public void sendJoystickDeltaX(int DeltaX)
        {
        }

        public void sendJoystickDeltaY(int DeltaY)
        {
        }

        public void sendJoystickDeltaSlider(int DeltaSlider)
        {
        }
        #endregion
    }
}

using System;
using System.Collections.Generic;

namespace Interfaces
{
    /// <summary>
    /// The host API a device script calls back into. The runtime's main form implements it and
    /// passes itself to IScript.Initialize. DevInfo is the script's MyDevice array {PID, -1, UID}.
    /// Only BCL types are used, as scripts are compiled against this assembly alone.
    /// </summary>
    public interface MW3
    {
        void LoadAssembly(int[] DevInfo, string assemblypath);
        void UnloadAssembly(int[] DevInfo, string assemblypath);
        void OnDeviceRemoved2(int pid);
        void EnumerateXKDevices();

        /// <summary>
        /// Comma-separated "scancode:state" pairs, state 1 press and 0 release.
        /// </summary>
        void sendScanCode(string ScanCodeAndKeyState);
        void sendReflectorHidCode(int[] DevInfo, string HidCodeAndKeyState);
        void sendVirtualCode(string vCodeAndKeyState);

        void sendJoystickButton(int[] DevInfo, byte Button, byte State);
        void sendJoystickXYZ(int[] DevInfo, sbyte X, sbyte Y, sbyte Z);
        void sendJoystickX(int[] DevInfo, sbyte X);
        void sendJoystickDeltaX(int[] DevInfo, sbyte dX);
        void sendJoystickY(int[] DevInfo, sbyte Y);
        void sendJoystickDeltaY(int[] DevInfo, sbyte dY);
        void sendJoystickZr(int[] DevInfo, sbyte Zr);
        void sendJoystickDeltaZr(int[] DevInfo, sbyte dZr);
        void sendJoystickZ(int[] DevInfo, sbyte Z);
        void sendJoystickDeltaZ(int[] DevInfo, sbyte dZ);
        void sendJoystickSlider(int[] DevInfo, sbyte Slider);
        void sendJoystickDeltaSlider(int[] DevInfo, sbyte dSlider);
        void sendJoystickReset(int[] DevInfo);
        void sendJoystickHat(int[] DevInfo, byte hat);

        void SetGreenLED(int[] DevInfo, byte state);
        void SetRedLED(int[] DevInfo, byte state);
        void SetLED(int[] DevInfo, int CID, byte state);
        void SetDigiOut(int[] DevInfo, int CID, byte state);
        void SetBacklightLED(int[] DevInfo, List<UInt16> CID, byte state);
        void SetSingleBacklightLED(int[] DevInfo, UInt16 tCID, byte color, byte state);
        void SetBacklightRow(int[] DevInfo, byte color, byte AllON);
        void SetBacklightIntensity(int[] DevInfo, int bank1, int bank2);
        void IncrementalIntensity(int[] DevInfo, int bank, int incdec, int wrap);
        void ToggleBacklight(int[] DevInfo);
        void SetFlashFrequency(int[] DevInfo, byte freq);
        void WriteLCD(int[] DevInfo, string LCDmessage, byte defaultTextPage);
        void ClearLCD(int[] DevInfo);
        void BlinkDisplay(int[] DevInfo);
        void ShowPreSavedMessage(int[] DevInfo, byte PageNumber);
        void EnableDisableReader(int[] DevInfo, byte status);
        void ControlBeep(int[] DevInfo, string beepstr);
        void ResetDevice(int[] DevInfo);

        /// <summary>
        /// While key CID stays pressed (or analog CID keeps the value Val), the script gets its
        /// event again, first after Delay + RepeatRate ms, then every RepeatRate ms, with the
        /// repeat count as TimerCounter.
        /// </summary>
        void CreateTimer(int[] DevInfo, int CID, int[] Val, int Delay, int RepeatRate);

        /// <summary>
        /// After Delay ms the script gets one event of control CID: StateVal is the state (bool),
        /// value (int[]) or text (string) of a key, analog or string control.
        /// </summary>
        void SendPieMsg(int[] DevInfo, int CID, int Val, object StateVal, int Delay);

        void sendUnicodeString(string Text);
        void RunApp(string AppPath, string Arguments);

        /// <summary>
        /// Button is "Left", "Right", "Middle", "XButton1" or "XButton2"; Down false releases it.
        /// </summary>
        void sendMouseClick(string Button, bool Down);
        void sendMouseWheel(int Clicks);
        void MouseMoveRelative(int X, int Y);
        void MouseMoveAbsoluteHW(int X, int Y);

        /// <summary>
        /// Hardware macro bytes in hex, space-separated, as the device stores them.
        /// </summary>
        void RawHWMacro(string Macro);
    }
}

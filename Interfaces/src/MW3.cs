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
    }
}

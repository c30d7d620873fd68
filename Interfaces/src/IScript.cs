namespace Interfaces
{
    /// <summary>
    /// What a compiled device script (or a generic script) implements. The runtime finds the
    /// class by this interface name, hands it the host with Initialize and then forwards device,
    /// application and power events to it.
    /// </summary>
    public interface IScript
    {
        /// <summary>
        /// Called once after the script is compiled, before ScriptLoad; host is the runtime.
        /// </summary>
        void Initialize(MW3 host);

        void ScriptLoad();

        /// <summary>
        /// Returns true when the script wants to stay loaded after its device left.
        /// </summary>
        bool ScriptUnload();

        /// <summary>
        /// DevInfo is {PID, -1, UID} of the device that arrived or left.
        /// </summary>
        void DeviceChange(int[] DevInfo, bool Arrived);

        void ActiveAppChange(string WindowCaption, string ProcessName);

        /// <summary>
        /// A key of the device changed; State is true on press.
        /// </summary>
        void XKEvent(int CID, bool State, int TimerCounter, long TimeStamp, int Val);

        void XKAnalogEvent(int CID, int[] Value, int TimerCounter, long TimeStamp, int Val);

        void XKStringEvent(int CID, string Value, int TimerCounter, long TimeStamp, int Val);

        /// <summary>
        /// Mode: 0 resume, 1 suspend, 2 logoff, 3 shutdown.
        /// </summary>
        void SysPowerChange(int Mode);
    }
}

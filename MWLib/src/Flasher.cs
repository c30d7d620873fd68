namespace MWLib
{
    /// <summary>
    /// State of the runtime's LED flash timer while it waits for the user: the device
    /// definition, the LED, the interface index and whether the LED is on.
    /// </summary>
    public class Flasher2
    {
        public Device device;
        public int CID;
        public int devID;
        public bool state;

        public Flasher2(Device device, int cid, int devID, bool state)
        {
            this.device = device;
            this.CID = cid;
            this.devID = devID;
            this.state = state;
        }
    }

    /// <summary>
    /// State of the editor's "blink device" timer: the device, the LED and its state (1 on).
    /// </summary>
    public class Flasher3
    {
        public XKDevice xkdevice;
        public int CID;
        public int state;

        public Flasher3(XKDevice device, int cid, int state)
        {
            this.xkdevice = device;
            this.CID = cid;
            this.state = state;
        }
    }
}

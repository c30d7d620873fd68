using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace MW3r
{
    /// <summary>
    /// Tells the program when a HID device is plugged in or removed. The window registers its
    /// handle once it exists and hands every message to ParseMessages; the events carry the
    /// device's product ID, boxed as an int, as the sender.
    /// </summary>
    public class usb
    {
        public event EventHandler OnDeviceArrived;
        public event EventHandler OnDeviceRemoved;

        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;

        /// <summary>
        /// Interface class of HID devices.
        /// </summary>
        private static readonly Guid GUID_DEVINTERFACE_HID = new Guid("4D1E55B2-F16F-11CF-88CB-001111000030");

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            public char dbcc_name;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, IntPtr NotificationFilter, int Flags);

        [DllImport("user32.dll")]
        private static extern bool UnregisterDeviceNotification(IntPtr Handle);

        private IntPtr notificationHandle = IntPtr.Zero;

        /// <summary>
        /// Asks for arrival and removal messages of HID interfaces to be sent to this window. A
        /// handle registered before (the window was created again) is unregistered first.
        /// </summary>
        public void RegisterHandle(IntPtr windowHandle)
        {
            if (notificationHandle != IntPtr.Zero)
            {
                UnregisterDeviceNotification(notificationHandle);
            }

            DEV_BROADCAST_DEVICEINTERFACE filter = new DEV_BROADCAST_DEVICEINTERFACE();
            filter.dbcc_size = Marshal.SizeOf(filter);
            filter.dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE;
            filter.dbcc_classguid = GUID_DEVINTERFACE_HID;

            IntPtr buffer = Marshal.AllocHGlobal(filter.dbcc_size);
            try
            {
                Marshal.StructureToPtr(filter, buffer, false);
                notificationHandle = RegisterDeviceNotification(windowHandle, buffer, DEVICE_NOTIFY_WINDOW_HANDLE);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Raises OnDeviceArrived or OnDeviceRemoved for a WM_DEVICECHANGE message about a device
        /// interface whose path holds a product ID, for example
        /// \\?\HID#VID_05F3&amp;PID_0405&amp;MI_00#... gives 0x0405. Other messages are left alone.
        /// </summary>
        public void ParseMessages(ref Message m)
        {
            if (m.Msg != WM_DEVICECHANGE || m.LParam == IntPtr.Zero)
            {
                return;
            }

            int eventType = m.WParam.ToInt32();
            if (eventType != DBT_DEVICEARRIVAL && eventType != DBT_DEVICEREMOVECOMPLETE)
            {
                return;
            }

            // Every broadcast starts with size, device type and a reserved field.
            if (Marshal.ReadInt32(m.LParam, 4) != DBT_DEVTYP_DEVICEINTERFACE)
            {
                return;
            }

            int nameOffset = Marshal.OffsetOf(typeof(DEV_BROADCAST_DEVICEINTERFACE), "dbcc_name").ToInt32();
            string devicePath = Marshal.PtrToStringUni(new IntPtr(m.LParam.ToInt64() + nameOffset));
            Match pid = Regex.Match(devicePath, "PID_([0-9A-Fa-f]{4})");
            if (!pid.Success)
            {
                return;
            }

            object sender = Convert.ToInt32(pid.Groups[1].Value, 16);
            EventHandler handler = (eventType == DBT_DEVICEARRIVAL) ? OnDeviceArrived : OnDeviceRemoved;
            if (handler != null)
            {
                handler(sender, EventArgs.Empty);
            }
        }
    }
}

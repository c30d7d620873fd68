using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace MWLib
{
    /// <summary>
    /// The library's static services: the folders the programs use, device lookups in the
    /// device list, script files, device definitions, hardware macro bytes and error logging.
    /// </summary>
    public static partial class MW
    {
        #region Paths
        /// <summary>
        /// Folder of the running program.
        /// </summary>
        public static string STARTDIR = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        /// <summary>
        /// Per-user data folder (settings, backups, error log).
        /// </summary>
        public static string LOCALAPPDATADIR = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MW3");
        /// <summary>
        /// Folder holding the device definitions, one subfolder per device model.
        /// </summary>
        public static string DEVDIRPATH = Path.Combine(STARTDIR, "Devices");
        /// <summary>
        /// The user's scripts, one subfolder per device model.
        /// </summary>
        public static string MyScriptsPath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "MW3"), "Scripts");
        public static string ERRORLOG = Path.Combine(LOCALAPPDATADIR, "ErrorLog.txt");
        /// <summary>
        /// The per-user settings file (written from the runtime's settings template).
        /// </summary>
        public static string PATH_LOCALAPPSETTING = Path.Combine(Path.Combine(LOCALAPPDATADIR, "AppSettings"), "app.xml");
        public static string APPVERSION = (Assembly.GetEntryAssembly() ?? typeof(MW).Assembly).GetName().Version.ToString();
        #endregion

        #region Device lookups
        /// <summary>
        /// The device with this PID and UID; with connected, only one that has an open interface
        /// (DevID >= 0). Null when there is none.
        /// </summary>
        public static XKDevice GetXKDevice(List<XKDevice> devices, int pid, int uid, bool connected)
        {
            if (devices == null) return null;
            foreach (XKDevice xkd in devices)
            {
                if (xkd.PID == pid && xkd.UID == uid && (!connected || xkd.DevID >= 0))
                    return xkd;
            }
            return null;
        }

        /// <summary>
        /// The device with this PID, UID and DevID.
        /// </summary>
        public static XKDevice GetXKDevice(List<XKDevice> devices, int pid, int uid, int devID)
        {
            if (devices == null) return null;
            foreach (XKDevice xkd in devices)
            {
                if (xkd.PID == pid && xkd.UID == uid && xkd.DevID == devID)
                    return xkd;
            }
            return null;
        }

        /// <summary>
        /// The device whose open interface has index devID.
        /// </summary>
        public static XKDevice GetXKDevice(List<XKDevice> devices, int devID)
        {
            if (devices == null) return null;
            foreach (XKDevice xkd in devices)
            {
                if (xkd.DevID == devID)
                    return xkd;
            }
            return null;
        }

        /// <summary>
        /// The device with this PID and UID whose Online flag equals connected, whatever its
        /// DevID: finds a device known from before it was unplugged and plugged again.
        /// </summary>
        public static XKDevice GetXKDevice2(List<XKDevice> devices, int pid, int uid, bool connected)
        {
            if (devices == null) return null;
            foreach (XKDevice xkd in devices)
            {
                if (xkd.PID == pid && xkd.UID == uid && xkd.Online == connected)
                    return xkd;
            }
            return null;
        }

        public static XKButton GetXKButton(XKDevice device, string name)
        {
            if (device == null) return null;
            foreach (XKButton xkb in device.XKControl.XKbutton)
            {
                if (xkb.Name == name)
                    return xkb;
            }
            return null;
        }

        public static XKButton GetXKButton(XKDevice device, ushort cid)
        {
            if (device == null) return null;
            foreach (XKButton xkb in device.XKControl.XKbutton)
            {
                if (xkb.CID == cid)
                    return xkb;
            }
            return null;
        }

        public static XKAnalog GetXKAnalog(XKDevice device, ushort cid)
        {
            if (device == null) return null;
            foreach (XKAnalog xka in device.XKControl.XKanalog)
            {
                if (xka.CID == cid)
                    return xka;
            }
            return null;
        }

        public static XKString GetXKString(XKDevice device, ushort cid)
        {
            if (device == null) return null;
            foreach (XKString xks in device.XKControl.XKString)
            {
                if (xks.CID == cid)
                    return xks;
            }
            return null;
        }

        /// <summary>
        /// True when both are the same unit: same PID and UID.
        /// </summary>
        public static bool isDeviceMatch(XKDevice a, XKDevice b)
        {
            return a != null && b != null && a.PID == b.PID && a.UID == b.UID;
        }
        #endregion

        #region Errors and About
        /// <summary>
        /// Writes the exception to the error log, and shows it when showMessage is set.
        /// </summary>
        public static void LogErrorText(Exception ex, bool showMessage)
        {
            ErrorLog.ErrorRoutine("1", ex, showMessage);
        }

        public static void ShowAbout(IWin32Window owner)
        {
            MessageBox.Show(owner, "Version " + APPVERSION + Environment.NewLine + "Program folder: " + STARTDIR,
                "About", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        #endregion
    }
}

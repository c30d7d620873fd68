/*
 * Runs the tray-only main form's startup and USB device handling. The constructor wires trace
 * logging, a named-pipe channel to the MW3g process, user settings, USB and power notifications,
 * and the plugin folder watcher, then enumerates PIE HID devices into XKdevices and starts a
 * one-second timer. Each tick reports the foreground window to every device script. An arrival
 * re-enumerates all devices and sends DeviceChange(true) to scripts for each newcomer; a removal
 * unloads the scripts of the vanished units and sends DeviceChange(false). The noarrival and
 * onarrival flags keep arrival handling and enumeration from updating the tray icon on top of each
 * other.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;
using System.Reflection;
using System.IO;
using System.Xml;
using PIEHid32Net;
using MWLib;
using Interfaces;
using System.ServiceModel;
using System.Linq;
using MW3r.Tools;

#endregion

namespace MW3r
{
    public partial class FormMain : Form, PIEDataHandler, PIEErrorHandler, MW3
    {   
        /// <summary>
        /// Needs the window handle from OnHandleCreated and every message from WndProc before it
        /// can raise OnDeviceArrived or OnDeviceRemoved.
        /// </summary>
        private usb usb = new usb();

        private List<byte> PCIDValues = new List<byte>();
        /// <summary>
        /// Caption last reported to scripts; the timer reports only when the current caption
        /// differs from it, and it starts empty so the first non-empty caption is reported.
        /// </summary>
        private string LastActiveWindowTitle = "";
        /// <summary>
        /// GetOSKeyboardRepeatData overwrites both slots in the constructor: [0] becomes the delay
        /// in milliseconds (250 to 1000) and [1] the milliseconds between repeats (400 at speed 0,
        /// 33 at speed 31).
        /// </summary>
        private int[] OSKeyboardRepeatData = new int[2]; // [0] is the delay (0=250, 3=1000) [1] is the value (31=30, 0=2.5)

        #region Plugin assemblies

        /// <summary>
        /// DevInfo holds the PID at [0] and the UID at [2]. If no matching device exists, the
        /// plugin is not even added to Plugins.
        /// </summary>
        public void LoadAssembly(int[] DevInfo, string assemblypath)
        {
            XKDevice device = MW.GetXKDevice(XKdevices, DevInfo[0], DevInfo[2], true);
            if (device != null)
            {
                try
                {
                    // A plugin that fails to load is logged and shown, but the device script below
                    // is still rebuilt.
                    PluginServices.AvailablePlugin plugin = PluginServices.GetPlugin(assemblypath);
                    Plugins.Add(plugin);
                }
                catch (Exception ex)
                {
                    MW.LogErrorText(ex, true);
                    MessageBox.Show(ex.Message, "Plugin Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }

                try
                {
                    // Only BadImageFormatException is handled here and shown with the assembly
                    // path; any other exception from the rebuild reaches the caller.
                    BuildDeviceScript(ref device, true);
                }
                catch (BadImageFormatException ex)
                {
                    MW.LogErrorText(ex, true);
                    MessageBox.Show(
                        ex.Message + Environment.NewLine + Environment.NewLine +
                        "Make sure the referenced file image is a valid managed assembly" + Environment.NewLine +
                        assemblypath,
                        "Script Compile Error",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Hand);
                }
            }
        }

        /// <summary>
        /// Removes only the first plugin whose path matches exactly (case-sensitive), then rebuilds
        /// the device's script even if nothing matched.
        /// </summary>
        public void UnloadAssembly(int[] DevInfo, string assemblypath)
        {
            XKDevice device = MW.GetXKDevice(XKdevices, DevInfo[0], DevInfo[2], true);
            if (device != null)
            {
                for (int i = 0; i < Plugins.Count(); i++)
                {
                    if (Plugins[i].AssemblyPath == assemblypath)
                    {
                        Plugins.RemoveAt(i);
                        break;
                    }
                }

                BuildDeviceScript(ref device, true);
            }
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Disposes the designer's component container, which owns the tray icon and its context
        /// menu.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The form is never meant to be seen (opacity 0, no taskbar entry), so the tray icon and
        /// its menu are the whole UI. fsw_plugin reports *.dll changes on the form's thread through
        /// SynchronizingObject. The hidden txtThreadSafe raises TextChanged.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.sysTrayIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStripSysTray = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem_Header = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem_About = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem_Version = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator12 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem_Exit = new System.Windows.Forms.ToolStripMenuItem();
            this.fsw_plugin = new System.IO.FileSystemWatcher();
            this.txtThreadSafe = new System.Windows.Forms.TextBox();
            this.contextMenuStripSysTray.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fsw_plugin)).BeginInit();
            this.SuspendLayout();
            // 
            // sysTrayIcon
            // 
            this.sysTrayIcon.BalloonTipText = "balloontiptext";
            this.sysTrayIcon.BalloonTipTitle = "balloontiptitle";
            this.sysTrayIcon.ContextMenuStrip = this.contextMenuStripSysTray;
            this.sysTrayIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("sysTrayIcon.Icon")));
            this.sysTrayIcon.Text = "MacroWorks 3.1";
            this.sysTrayIcon.Visible = true;
            this.sysTrayIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(this.sysTrayIcon_MouseClick);
            this.sysTrayIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.sysTrayIcon_MouseDoubleClick);
            // 
            // contextMenuStripSysTray
            // 
            this.contextMenuStripSysTray.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem_Header,
            this.toolStripSeparator1,
            this.toolStripSeparator2,
            this.toolStripMenuItem_About,
            this.toolStripSeparator3,
            this.toolStripMenuItem_Version,
            this.toolStripSeparator12,
            this.toolStripMenuItem_Exit});
            this.contextMenuStripSysTray.Name = "contextMenuStrip1";
            this.contextMenuStripSysTray.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.contextMenuStripSysTray.Size = new System.Drawing.Size(181, 116);
            this.contextMenuStripSysTray.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStripSysTray_Opening);
            // 
            // toolStripMenuItem_Header
            // 
            this.toolStripMenuItem_Header.Image = ((System.Drawing.Image)(resources.GetObject("toolStripMenuItem_Header.Image")));
            this.toolStripMenuItem_Header.Name = "toolStripMenuItem_Header";
            this.toolStripMenuItem_Header.Size = new System.Drawing.Size(180, 22);
            this.toolStripMenuItem_Header.Click += new System.EventHandler(this.toolStripMenuItem_Header_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(177, 6);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(177, 6);
            // 
            // toolStripMenuItem_About
            // 
            this.toolStripMenuItem_About.Name = "toolStripMenuItem_About";
            this.toolStripMenuItem_About.Size = new System.Drawing.Size(180, 22);
            this.toolStripMenuItem_About.Text = "About...";
            this.toolStripMenuItem_About.Click += new System.EventHandler(this.toolStripMenuItem_About_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(177, 6);
            // 
            // toolStripMenuItem_Version
            // 
            this.toolStripMenuItem_Version.Name = "toolStripMenuItem_Version";
            this.toolStripMenuItem_Version.Size = new System.Drawing.Size(180, 22);
            this.toolStripMenuItem_Version.Text = "Version 1.0.0.0";
            this.toolStripMenuItem_Version.Click += new System.EventHandler(this.toolStripMenuItem_About_Click);
            // 
            // toolStripSeparator12
            // 
            this.toolStripSeparator12.Name = "toolStripSeparator12";
            this.toolStripSeparator12.Size = new System.Drawing.Size(177, 6);
            // 
            // toolStripMenuItem_Exit
            // 
            this.toolStripMenuItem_Exit.Name = "toolStripMenuItem_Exit";
            this.toolStripMenuItem_Exit.Size = new System.Drawing.Size(180, 22);
            this.toolStripMenuItem_Exit.Text = "Exit MacroWorks 3.1";
            this.toolStripMenuItem_Exit.Click += new System.EventHandler(this.toolStripMenuItem_Exit_Click);
            // 
            // fsw_plugin
            // 
            this.fsw_plugin.EnableRaisingEvents = true;
            this.fsw_plugin.Filter = "*.dll";
            this.fsw_plugin.IncludeSubdirectories = true;
            this.fsw_plugin.NotifyFilter = ((System.IO.NotifyFilters)((((System.IO.NotifyFilters.FileName | System.IO.NotifyFilters.DirectoryName)
            | System.IO.NotifyFilters.LastWrite)
            | System.IO.NotifyFilters.LastAccess)));
            this.fsw_plugin.SynchronizingObject = this;
            this.fsw_plugin.Changed += new System.IO.FileSystemEventHandler(this.fsw_plugin_Changed);
            this.fsw_plugin.Created += new System.IO.FileSystemEventHandler(this.fsw_plugin_Created);
            this.fsw_plugin.Deleted += new System.IO.FileSystemEventHandler(this.fsw_plugin_Deleted);
            this.fsw_plugin.Renamed += new System.IO.RenamedEventHandler(this.fsw_plugin_Renamed);
            // 
            // txtThreadSafe
            // 
            this.txtThreadSafe.Location = new System.Drawing.Point(12, 12);
            this.txtThreadSafe.Name = "txtThreadSafe";
            this.txtThreadSafe.Size = new System.Drawing.Size(100, 20);
            this.txtThreadSafe.TabIndex = 1;
            this.txtThreadSafe.Visible = false;
            this.txtThreadSafe.TextChanged += new System.EventHandler(this.txtThreadSafe_TextChanged);
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(156, 127);
            this.Controls.Add(this.txtThreadSafe);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "FormMain";
            this.Opacity = 0D;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Form1";
            this.contextMenuStripSysTray.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.fsw_plugin)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #region The stage(s)
        
        /// <summary>
        /// Order matters here: the tray icon must exist before settings can hide it, the pipe proxy
        /// before enumeration sends it the device list, and plugins and settings before devices are
        /// enumerated.
        /// </summary>
        public FormMain(string[] args)
        {
            // Set first so code that reaches the form through FormMain._formMain, such as the
            // timer callback, finds this instance.
            _formMain = this;

            //Enable trace listener with value in LocalAppData
            SetupTraceListener();

            // Must precede LoadUserAppSetting, which hides sysTrayIcon in Invisible mode.
            InitializeComponent();

            // EnumerateXKDevices below sends DeviceListUpdate through MW3gProxy, so the channel is
            // built first.
            CreateChannelMW3gProxy();
            SetupPipe_r();

            //Load UserAppSetting, which has user wanted timeout value
            LoadUserAppSetting();

            //Getting USB handle
            RegisterForUSBEvents();

            //To check if system is wake up from sleeping mode
            SystemEvents.PowerModeChanged +=
                new PowerModeChangedEventHandler(PowerModeChanged);
            // SessionEnding is wired beside PowerModeChanged; both are static SystemEvents events.
            SystemEvents.SessionEnding +=
                new SessionEndingEventHandler(SessionEnding);
            // The icons are loaded before the first SetNotifyIcon call, which comes in
            // EnumerateXKDevices.
            LoadIcons();

            //Set ui data here
            Plugins = PluginServices.FindPlugins(Path.Combine(MW.STARTDIR, "Plugins"));
            // The watcher rescans this folder on every change; it can only watch a folder that
            // exists.
            if (Directory.Exists(Path.Combine(MW.STARTDIR, "Plugins")))
                fsw_plugin.Path = Path.Combine(MW.STARTDIR, "Plugins");
            // Read once at startup; later changes to the Windows keyboard settings are not picked
            // up.
            OSKeyboardRepeatData = GetOSKeyboardRepeatData();
            AppInfoDisplay();

            //Set Error log path
            ErrorLog.LogFilePath = MW.ERRORLOG;
            // 3.0 scripts are converted from the top folder before they are moved into their
            // model's folder.
            ScrConvert.ConvertMW30Scripts();
            RestructureMyScripts();
            GetPlatform();

            //Until here, PlugIn check, UserAppSetting should be loaded already
            EnumerateXKDevices();

            // A first argument of exactly "-g" runs the tray header item's handler once devices
            // are enumerated.
            if (args.Count() > 0)
            {
                if (!string.IsNullOrEmpty(args[0]) && (args[0] == "-g"))
                {
                    toolStripMenuItem_Header_Click(this, null);
                }
            }

            // Due time 0 makes the first tick run at once on a thread-pool thread; after that it
            // ticks every 1000 ms.
            running = true;
            AppCheckTimer = new System.Threading.Timer(
                            new TimerCallback(UpdateActiveApp), null, 0, 1000);
        }

        /// <summary>
        /// Tracing starts only when traceListenerOn is set and LOCALAPPDATADIR names an existing
        /// folder; the folder is never created here. FileMode.Create truncates TraceLog.txt on
        /// every start.
        /// </summary>
        private void SetupTraceListener()
        {
            if (traceListenerOn) 
            {
                if (!string.IsNullOrEmpty(MW.LOCALAPPDATADIR))
                {
                    if (Directory.Exists(MW.LOCALAPPDATADIR))
                    {
                        objTraceStream = new System.IO.FileStream(MW.LOCALAPPDATADIR + "\\TraceLog.txt", System.IO.FileMode.Create);
                        objTraceListener = new TextWriterTraceListener(objTraceStream);
                        Trace.Listeners.Add(objTraceListener);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing if SetupTraceListener never opened the stream.
        /// </summary>
        private void TerminateTraceListener()
        {
            if (objTraceStream != null)
            {
                objTraceStream.Close();
            }
        }

        /// <summary>
        /// Every quota and size limit is raised to int.MaxValue so large messages are not rejected.
        /// The one-day ReceiveTimeout keeps an idle channel alive. Calling this again replaces both
        /// pipeFactory and MW3gProxy.
        /// </summary>
        private void CreateChannelMW3gProxy()
        {
            XmlDictionaryReaderQuotas readerQuotas = new XmlDictionaryReaderQuotas();
            readerQuotas.MaxStringContentLength = int.MaxValue;
            readerQuotas.MaxArrayLength = int.MaxValue;
            readerQuotas.MaxDepth = int.MaxValue;
            readerQuotas.MaxBytesPerRead = int.MaxValue;
            readerQuotas.MaxNameTableCharCount = int.MaxValue;

            var binding = new NetNamedPipeBinding();
            binding.ReceiveTimeout = TimeSpan.FromDays(1.0);
            binding.ReaderQuotas               = readerQuotas;
            binding.MaxReceivedMessageSize     = int.MaxValue;
            binding.MaxBufferPoolSize          = int.MaxValue;
            binding.MaxBufferSize              = int.MaxValue;
            binding.TransferMode               = TransferMode.Streamed;
            // PipeChannel ends a call that is not answered after this time.
            binding.SendTimeout                = TimeSpan.FromSeconds(20);

            pipeFactory = new ChannelFactory<IMacroWorks3g>(
            binding,
            new EndpointAddress("net.pipe://localhost/MW3g/PipeMW3g"));
            // PipeChannel makes the calls one at a time, each within the send timeout, and tries a
            // call again whose connection mono resets (see PipeChannel).
            MW3gProxy = PipeChannel.Create(pipeFactory.CreateChannel());

            ((IClientChannel)MW3gProxy).Faulted += Channel_Faulted;
        }

        /// <summary>
        /// Rebuilds the channel when it faults; the new channel gets this same handler, so each
        /// later fault is handled the same way.
        /// </summary>
        void Channel_Faulted (object sender, EventArgs e)
        {
            CreateChannelMW3gProxy();
        }

        /// <summary>
        /// Looks first for AppSettings\app.xml under STARTDIR (portable), then for
        /// PATH_LOCALAPPSETTING. If neither exists, it writes the embedded template to
        /// PATH_LOCALAPPSETTING and loads it. In that last case appsetting stays empty, so the
        /// Prohibited and Invisible checks below are skipped for this run.
        /// </summary>
        private void LoadUserAppSetting()
        {
            string hidusagepage = "";

            string portableappsetting = Path.Combine(MW.STARTDIR, "AppSettings\\app.xml");
            string appsetting = "";
            if (!string.IsNullOrEmpty(portableappsetting) && File.Exists(portableappsetting))
            {
                appsetting = portableappsetting;
            }
            else if (!string.IsNullOrEmpty(MW.PATH_LOCALAPPSETTING) && File.Exists(MW.PATH_LOCALAPPSETTING))
            {
                appsetting = MW.PATH_LOCALAPPSETTING;
            }
            else
            {
                if (!Directory.Exists(Path.Combine(MW.LOCALAPPDATADIR, "AppSettings")))
                {
                    Directory.CreateDirectory(Path.Combine(MW.LOCALAPPDATADIR, "AppSettings"));
                }

                //Copy app.xml from embedded resource to LocalAppData
                Stream TemplateAppSetting = Assembly.GetExecutingAssembly().GetManifestResourceStream("MW3r.AppSettingTemplate.xml");
                // The template is read as UTF-16 and written back as UTF-16 with no backup,
                // overwriting any file at that path.
                using (StreamReader reader = new StreamReader(TemplateAppSetting, Encoding.Unicode))
                {
                    MW.ScriptFileWrite(
                        MW.PATH_LOCALAPPSETTING,
                        false,
                        Encoding.Unicode,
                        reader.ReadToEnd(),
                        null,
                        MW.ScriptBackup.none);

                    reader.Close();
                }

                MW.LoadUserAppSetting(
                    MW.PATH_LOCALAPPSETTING,
                    out Ffont,
                    out hidusagepage,
                    out ErrLogType,
                    out HWModeEnabled,
                    out WizardsEnabled,
                    out AdvEditorEnabled);
            }

            if (!string.IsNullOrEmpty(appsetting))
            {
                // hidusagepage is matched case-insensitively; only "Prohibited" and "Invisible"
                // change behaviour, and Invisible also hides the tray icon.
                MW.LoadUserAppSetting(appsetting, out Ffont, out hidusagepage, out ErrLogType, out HWModeEnabled, out WizardsEnabled, out AdvEditorEnabled);

                //For special OSD
                if (string.Compare(hidusagepage, "Prohibited", true) == 0)
                {
                    ProhibitedMode = true;
                }
                else if(string.Compare(hidusagepage, "Invisible", true) == 0)
                {
                    InvisibleMode = true;
                    sysTrayIcon.Visible = false;
                }
            }
        }

        /// <summary>
        /// OnDeviceRemoved has an empty body; the removal work is in OnDeviceRemoved2.
        /// </summary>
        private void RegisterForUSBEvents()
        {
            this.usb.OnDeviceArrived += OnDeviceArrived;
            this.usb.OnDeviceRemoved += OnDeviceRemoved;
        }

        /// <summary>
        /// The delay setting d gives 250*(d+1) ms, so 0 gives 250 and 3 gives 1000. The speed
        /// setting s gives 1000/(2.5+0.887*s), truncated: s=0 gives 400 and s=31 gives 1000/29.997
        /// = 33 ms per repeat.
        /// </summary>
        private int[] GetOSKeyboardRepeatData()
        {
            int[] repeatdata = new int[2];
            int keyboarddelay = 0;
            int keyboardrepeatrate = 0;
            
            keyboardrepeatrate = (int)(1000 / (2.5 + (WinKeyboardSettings.GetSysKeyboardRepeatRate() * (0.887))));
            keyboarddelay = 250 * (WinKeyboardSettings.GetSysKeyboardDelay() + 1);

            repeatdata[0] = keyboarddelay;
            repeatdata[1] = keyboardrepeatrate;

            return repeatdata;
        }

        private void AppInfoDisplay()
        {
            this.toolStripMenuItem_Version.Text = "Version " + MW.APPVERSION;
            this.toolStripMenuItem_Header.Text = "MacroWorks 3.1";
            this.Text = "MacroWorks 3.1";
        }

        /// <summary>
        /// USB notifications need a window handle, so registration waits until one exists; if the
        /// handle is recreated, it is registered again.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            this.usb.RegisterHandle(this.Handle);
        }

        /// <summary>
        /// Every message goes to the USB parser first, then to normal processing.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            this.usb.ParseMessages(ref m);
            base.WndProc(ref m);
        }

        /// <summary>
        /// sender must be the arriving PID as a boxed int, or the cast below throws. The error
        /// counters are reset even when the arrival is ignored because an enumeration is running.
        /// onarrival stops EnumerateXKDevices from setting the tray icon, since this handler sets
        /// it after comparing devices.
        /// </summary>
        public void OnDeviceArrived(object sender, EventArgs e)
        {
            PIEHIDerror = 0;
            uidcountout = 0;

            if (noarrival)
            {
                return;
            }

            onarrival = true;

            int pidpre = -1;
            int uidpre = -1;

            // The selected device's PID and UID are kept so it can be bound to the rebuilt object
            // after re-enumeration.
            if (selecteDevice != null)
            {
                pidpre = selecteDevice.PID;
                uidpre = selecteDevice.UID;
            }

            int DevPid = (int)sender;
                string devname = MW.GetDeviceName(DevPid);
                // An unknown PID (no device name) changes nothing beyond the flags.
                if (!string.IsNullOrEmpty(devname))
                {
                    ShowDeviceChangeBalloon(devname, true);

                //Reset up required stuffs for every single device
                List<int[]> XKdevInfo = new List<int[]>();
                // Snapshot of the PID/UID pairs before re-enumeration; any device absent from it
                // afterwards counts as new.
                for (int i = 0; i < XKdevices.Count(); i++)
                {
                    XKdevInfo.Add(new int[]{XKdevices[i].PID,XKdevices[i].UID});
                }

                //Clear tray icon device name list and dispose all devices
                ReEnumerateXKDevices();

                // When a device with the last converted device's name now reports a different
                // mode, it becomes NewConvertedDevice. LastConvertedDevice is replaced by a blank
                // object so the match is not made again. Only the first match counts.
                foreach (XKDevice dev in XKdevices)
                {
                    if (LastConvertedDevice != null)
                    {
                        if (dev.DeviceName == LastConvertedDevice.DeviceName)
                        {
                            if (LastConvertedDevice.DeviceMode != dev.DeviceMode)
                            {
                                LastConvertedDevice = new XKDevice();
                                NewConvertedDevice = dev;

                                break;
                            }
                        }
                    }
                }

                foreach (XKDevice dev in XKdevices)
                {
                    bool existed = false;
                    foreach (int[] item in XKdevInfo)
                    {
                        if (dev.PID == item[0] && dev.UID == item[1])
                        {
                            existed = true;
                        }
                    }
                    if (!existed)
                    {
                        // Same layout as DevInfo elsewhere: PID at [0], UID at [2], with -1 in the
                        // middle slot.
                        int[] devinfo = new int[] { dev.PID, -1, dev.UID };
                        foreach (XKDevice Dev in XKdevices)
                        {
                            if (Dev.ScriptInterface != null)
                            {
                                // Every device script, including the new device's own, hears about
                                // each new device.
                                Dev.ScriptInterface.DeviceChange(devinfo, true);
                            }
                        }
                        foreach (GenericScript Scr in GenericScripts)
                        {
                            Scr.ScriptInterface.DeviceChange(devinfo, true);
                        }
                    }

                    //If there's a new device plugged to PC while the previous loading device still loading (HIDwitch)
                    if (dev.PID == pidpre && dev.UID == uidpre)
                    {
                        // Rebinds selecteDevice to the new object for the same PID and UID.
                        selecteDevice = MW.GetXKDevice(XKdevices, dev.PID, dev.UID, dev.DevID);
                    }
                }

                // DevID >= 0 marks devices found by this enumeration; with none, the tray shows
                // the no-device state.
                if (XKdevices.Count(xks => xks.DevID >= 0) < 1)
                {
                    TaskBarAddDevice(null);
                    SetNotifyIcon(MWIcons.NoDevice);
                }
                else
                {
                    SetNotifyIcon(MWIcons.DeviceLoaded);
                }              
            }

            onarrival = false;
        }

        public void OnDeviceRemoved(object sender, EventArgs e)
        {
            
        }

        /// <remarks>
        /// OnDeviceRemoved will return the device that removed
        /// but there is no means to affect the internal process accordinly
        /// i.e. To mark which device has the status online and offline
        /// </remarks>

        public void OnDeviceRemoved2(int pid)
        {
            // Ignored while an enumeration is running; unlike arrival, the error counters are not
            // reset in that case.
            if (noarrival)
            {
                return;
            }

            PIEHIDerror = 0;
            uidcountout = 0;

            string devname = MW.GetDeviceName(pid);
            if (!string.IsNullOrEmpty(devname))
            {
                ShowDeviceChangeBalloon(devname, false);
                // Backwards, so removing an entry does not skip the one after it.
                for (int i = XKdevices.Count() - 1; i >= 0; i--)
                    {
                        // Matches by PID alone, so every unit with that PID is checked, but only
                        // those whose GetUnitID returns -1 are treated as gone.
                        if (XKdevices[i].PID == pid)
                        {
                            if (XKdevices[i].Online)
                            {
                                if (GetUnitID(XKdevices[i]) == -1)
                                {
                                    int[] devinfo = new int[] { XKdevices[i].PID, -1, XKdevices[i].UID };
                                    XKDevice XKd = MW.GetXKDevice(XKdevices, devinfo[0], devinfo[2], true);
                                    if (XKd != null)
                                    {
                                        if (XKd.ScriptInterface != null)
                                        {
                                            // The device leaves XKdevices only when ScriptUnload
                                            // returns false or there is no script; after a
                                            // successful unload it stays in the list.
                                            bool unloaded = XKd.ScriptInterface.ScriptUnload();
                                            if (!unloaded)
                                            {
                                                MW.UnlockScriptFile(ref XKd);
                                                XKdevices.Remove(XKd);
                                            }
                                        }
                                        else
                                        {
                                            MW.UnlockScriptFile(ref XKd);
                                            XKdevices.Remove(XKd);
                                        }
                                    }

                                    //Changes made for DeviceChange replacing DeviceArrival and DeviceRemoval
                                    foreach (XKDevice dev in XKdevices)
                                    {
                                        if (dev.ScriptInterface != null)
                                        {
                                            dev.ScriptInterface.DeviceChange(devinfo, false);
                                        }
                                    }
                                    foreach (GenericScript Scr in GenericScripts)
                                    {
                                        Scr.ScriptInterface.DeviceChange(devinfo, false);
                                    }
                                }
                            }
                        }
                    }

                // Re-enumerates whatever remains, whether or not anything was removed.
                ReEnumerateXKDevices();
            }  
        }

        /// <summary>
        /// Enumerates the devices anew: the tray names go, every open interface is closed (with a
        /// short pause between closes, because enumeration reopens them all) and every device is
        /// marked not found (DevID -1; EnumerateXKDevices assigns a fresh index only to devices it
        /// finds again), so a device already running is found again as itself.
        /// </summary>
        private void ReEnumerateXKDevices()
        {
            ClearDeviceNames();

            foreach (PIEDevice dev in PIEdevices)
            {
                dev.CloseInterface();
                // Blocks the calling thread 20 ms per device, so eight devices add 160 ms.
                Thread.Sleep(20);
            }

            for (int i = 0; i < XKdevices.Count(); i++)
            {
                XKdevices[i].DevID = -1;
            }

            EnumerateXKDevices();
        }

        /// <summary>
        /// 800 ms is the requested balloon timeout; a system beep plays with every plug or unplug
        /// balloon.
        /// </summary>
        private void ShowDeviceChangeBalloon(string devname, bool plugged)
        {
            if (!plugged)
            {
                sysTrayIcon.ShowBalloonTip(800, "Device unplugged", devname, ToolTipIcon.Info);
            }
            else
            {
                sysTrayIcon.ShowBalloonTip(800, "New device plugged", devname, ToolTipIcon.Info);
            }

            System.Media.SystemSounds.Beep.Play();
        }

        delegate void ClearDeviceNamesDelegate();

        /// <summary>
        /// Called from another thread, it runs itself on the form's thread with a blocking Invoke.
        /// Items named "XKDevice..." or "No Device Connected" are removed. i-- after RemoveAt keeps
        /// the index on the item that moved down, so two such items in a row are both removed.
        /// </summary>
        private void ClearDeviceNames()
        {
            if (InvokeRequired)
            {
                ClearDeviceNamesDelegate d = new ClearDeviceNamesDelegate(ClearDeviceNames);
                Invoke(d);
                return;
            }

            for (int i = 0; i < contextMenuStripSysTray.Items.Count; i++)
                {
                    if (contextMenuStripSysTray.Items[i].Name.StartsWith("XKDevice") || contextMenuStripSysTray.Items[i].Name == "No Device Connected")
                    {
                        contextMenuStripSysTray.Items.RemoveAt(i);
                        i--;
                    }
                }

            contextMenuStripSysTray.Refresh();
        }

        /// <summary>
        /// Reflects the bitness of this process, not of Windows. Any pointer size other than 4 or 8
        /// leaves x64 as it was.
        /// </summary>
        private void GetPlatform()
        {
            if (IntPtr.Size == 4)
            {
                x64 = false;
            }
            else if (IntPtr.Size == 8)
            {
                x64 = true;
            }
        }
        #endregion

        //The timer call back

        private void UpdateActiveApp(object obj)
        {
            // Every exception is swallowed so a failing tick never ends the timer callback with an
            // exception.
            try
            {
                // Devices arrive and go on the form's thread, which owns the tray menu too, so the
                // timer's tick is handed there once the form has its window.
                if (IsHandleCreated && InvokeRequired)
                {
                    // Handed over asynchronously, so a busy form thread does not block the timer
                    // thread. Ticks before the handle exists run directly on the timer thread.
                    BeginInvoke(new TimerCallback(UpdateActiveApp), obj);
                    return;
                }
                bool Blank = true;

                int activeProcID = Tools.PIWindow.ActiveWindow.ProcessID;
                string activeWindowCaption = Tools.PIWindow.ActiveWindow.Text;

                if (!String.IsNullOrEmpty(activeWindowCaption))
                {
                    if (activeWindowCaption.Contains("- "))
                    {
                        // Keeps only the text after the first "- ": "notes.txt - Notepad" becomes
                        // "Notepad".
                        activeWindowCaption = activeWindowCaption.Substring(activeWindowCaption.IndexOf("- ") + 2);
                    }
                }

                // Blank stays true only if there is no open window or every one is minimized.
                foreach (PIWindow window in PIWindow.OpenWindows)
                {
                    if (window.WindowState != FormWindowState.Minimized)
                    {
                        Blank = false;
                        break;
                    }
                }

                // A new, non-empty caption from a real process is reported. LastActiveWindowTitle
                // is updated only when the process name could be read, so a failed lookup is
                // retried on the next tick.
                if ((LastActiveWindowTitle != activeWindowCaption) && !String.IsNullOrEmpty(activeWindowCaption) && (activeProcID > 0))
                {                        
                    string activeProcName = "";
                    try
                    {
                        Process activeProcess = Process.GetProcessById(activeProcID);
                        activeProcName = activeProcess.ProcessName;

                        activeProcess.Dispose();
                    }
                    catch { }
                    if (!string.IsNullOrEmpty(activeProcName))
                    {
                        if (MW3gProc != null)
                        {
                            if (!MW3gProc.HasExited)
                            {
                                //When user focused on a new window, the opened and saved profile should change accordingly
                                try
                                {
                                    // MW3g is told about the focus change only while its process
                                    // is running; failures are ignored.
                                    MW3gProxy.UpdateAppList();
                                }
                                catch { }
                            }
                        }
                        LastActiveWindowTitle = activeWindowCaption;
                        foreach (XKDevice Dev in XKdevices)
                        {
                            if (Dev.ScriptInterface != null)
                            {
                                // Scripts receive the caption in lower case and the process name
                                // unchanged.
                                Dev.ScriptInterface.ActiveAppChange(activeWindowCaption.ToLower(), activeProcName);
                            }
                        }
                        // Focusing a process named "MacroWorks 3 Launch" makes the form topmost
                        // and runs the header item's handler.
                        if (activeProcName == "MacroWorks 3 Launch")
                        {
                            FormMain._formMain.TopMost = true;
                            toolStripMenuItem_Header_Click(this, null);
                        }
                    }
                }
                else if ((LastActiveWindowTitle != activeWindowCaption) && string.IsNullOrEmpty(activeWindowCaption) && (activeProcID > 0) && Blank)
                {
                    // An empty caption while every window is minimized is reported as the desktop:
                    // "Program Manager" with process "explorer".
                    LastActiveWindowTitle = "Program Manager";
                    foreach (XKDevice Dev in XKdevices)
                    {
                        if (Dev.ScriptInterface != null)
                        {
                            Dev.ScriptInterface.ActiveAppChange("Program Manager", "explorer");
                        }
                    }
                }
                else
                {
                    // This branch also runs while the caption is unchanged, so the handler fires
                    // on every tick while a window with this exact caption stays in front.
                    if (activeWindowCaption == "MacroWorks 3.1 Launch")
                    {
                        toolStripMenuItem_Header_Click(this, null);
                    }
                }
            }
            catch { }
        }

        #region Events

        /// <summary>
        /// The file names are relative, so they resolve against the current working directory; a
        /// missing file throws from the Icon constructor.
        /// </summary>
        private void LoadIcons()
        {
            icons.Add(MWIcons.DeviceLoaded, new Icon("MW3.ico"));
            icons.Add(MWIcons.ScriptError, new Icon("MW3 Error.ico"));
            icons.Add(MWIcons.DeviceLoading, new Icon("MW3 Loading.ico"));
            icons.Add(MWIcons.NoDevice, new Icon("MW3 NoDevice.ico"));
        }

        /// <summary>
        /// noarrival stays set for the whole run so arrivals and removals raised meanwhile are
        /// ignored. Each device's script file is unlocked before the devices are enumerated again.
        /// </summary>
        public void EnumerateXKDevices()
        {
            noarrival = true;

            for (int i = 0; i < XKdevices.Count(); i++)
            {
                XKDevice dev = XKdevices[i];
                MW.UnlockScriptFile(ref dev);
            }

            PIEdevices = PIEDevice.EnumeratePIE();
            if (PIEdevices.Length < 1)
            {
                SetNotifyIcon(MWIcons.NoDevice);
            }
            else
            {
                SetNotifyIcon(MWIcons.DeviceLoading);

                int count = PIEdevices.Length;

                for (int i = 0; i < count; i++)
                {
                    // Usage page 12 devices are started only if they have a read length; those
                    // with none start only when isMW2HWModeDev reports PI3_uCot. Other devices
                    // start only with a write length of 2 and MW2 mode.
                    if (PIEdevices[i].HidUsagePage == 12) // (0x0C consumer) = PIE device
                    {
                        int hwmode = MW.isMW2HWModeDev(PIEdevices[i].Pid);

                        //Followings are for HIDwitch
                        if (PIEdevices[i].ReadLength > 0)
                        {
                            PIEdevices[i].SetupInterface();

                            if (hwmode == -1)
                            {
                                // Waits 1.5 s on the calling thread for each such device before it
                                // is used.
                                Thread.Sleep(1500);
                            }

                            PIEdevices[i].suppressDuplicateReports = true;
                            // The index i ties the initialized device to its slot in PIEdevices.
                            InitializeDevice(PIEdevices[i].Pid, i);

                        }
                        else if (hwmode == (int)DeviceType.PI3_uCot)
                        {
                            /* PIEdevices[i].ReadLength Zero */

                            PIEdevices[i].SetupInterface();
                            InitializeHWDevice(PIEdevices[i].Pid, i); //HIDwitch(read not possible)
                        }                
                    }
                    else if ((PIEdevices[i].WriteLength == 2))
                    {
                        int hwmode = MW.isMW2HWModeDev(PIEdevices[i].Pid);
                        
                        if (hwmode == (int)DeviceType.MW2)
                        {
                            InitializeHWDevice(PIEdevices[i].Pid, i); // HW1 mode
                        }
                    }                              
                }
            }

            noarrival = false;

            // Skipped during an arrival, because OnDeviceArrived sets the tray icon itself after
            // comparing devices.
            if (!onarrival)
            {
                if (XKdevices.Count(xks => xks.DevID >= 0) < 1)
                {
                    TaskBarAddDevice(null);
                    SetNotifyIcon(MWIcons.NoDevice);
                }
                else
                {
                    SetNotifyIcon(MWIcons.DeviceLoaded);
                }
            }

            // Stores the raw caption, while the timer compares the caption cut after the first "-
            // ". For such captions the next tick still reports the app to the freshly loaded
            // scripts.
            LastActiveWindowTitle = Tools.PIWindow.ActiveWindow.Text;

            // Tell the UI this devicelist has been updated, so that the proper device list can be displayed
            if (MW3gProc != null)
            {
                if (!MW3gProc.HasExited)
                {
                    List<DevItem> devlist = new List<DevItem>();
                    foreach (XKDevice Dev in XKdevices)
                    {
                        devlist.Add(new DevItem(Dev.DeviceName, Dev.PID, Dev.UID, Dev.DevID, Dev.DeviceModeDisplay));
                    }
                    try
                    {
                        // A failed device-list update is logged and not rethrown, so enumeration
                        // still completes.
                        MW3gProxy.DeviceListUpdate(devlist);
                    }
                    catch (Exception ex)
                    {
                        MW.LogErrorText(ex, true);
                    }
                }
            }
        }

        #endregion
    }
}

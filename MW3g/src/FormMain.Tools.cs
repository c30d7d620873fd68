using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using ControlLib;
using MWLib;

namespace MW3g
{
    /// <summary>
    /// Script code view, the backlight tool, help, update check and about box.
    /// </summary>
    public partial class FormMain : Form
    {
        #region Script code view

        /// <summary>
        /// Shows the device's script in a plain window. Compile has the runtime compile the text and
        /// lists its errors with their lines; Save compiles it too and, without errors, saves it and
        /// has the runtime load it again.
        /// </summary>
        private void ScrCodeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (xd == null)
                return;
            TextBox code;
            Form window = TextWindow("Script Code - " + xd.DeviceName + xd.DeviceModeDisplay, xd.ScriptSource, out code);
            ListBox errors = new ListBox();
            errors.Dock = DockStyle.Bottom;
            errors.Height = 80;
            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Top;
            buttons.AutoSize = true;
            System.Windows.Forms.Button compile = new System.Windows.Forms.Button();
            compile.Text = "Compile";
            compile.Click += (s, a) => CompileScriptCode(code, errors);
            System.Windows.Forms.Button save = new System.Windows.Forms.Button();
            save.Text = "Save";
            save.Click += (s, a) =>
            {
                if (!CompileScriptCode(code, errors))
                    return;
                xd.ScriptSource = MW.ScriptLinesToString(new List<string>(code.Lines));
                LorvarioUpdateSelectedDevice(null, true);
                // The device is shown again as the runtime now holds it.
                xd = null;
                comboBoxDevice_SelectedIndexChanged(this, EventArgs.Empty);
                window.Close();
            };
            buttons.Controls.Add(compile);
            buttons.Controls.Add(save);
            window.Controls.Add(errors);
            window.Controls.Add(buttons);
            window.ShowDialog(this);
        }

        /// <summary>
        /// True when the runtime compiles the script without errors; the list shows the outcome.
        /// </summary>
        private bool CompileScriptCode(TextBox code, ListBox errors)
        {
            errors.Items.Clear();
            List<string[]> compileErrors = MW3rProxy.AdvEditorScrCompile(xd.DeviceName, xd.PID, xd.UID, xd.Online,
                MW.ScriptLinesToString(new List<string>(code.Lines)));
            if (compileErrors == null)
            {
                errors.Items.Add("Compiled without errors");
                return true;
            }
            foreach (string[] error in compileErrors)
                errors.Items.Add("Line " + error[1] + ": " + error[0]);
            return false;
        }

        /// <summary>
        /// A window filled by a text box holding the text.
        /// </summary>
        private static Form TextWindow(string title, string text, out TextBox box)
        {
            Form window = new Form();
            window.Text = title;
            window.Size = new Size(800, 600);
            box = new TextBox();
            box.Multiline = true;
            box.WordWrap = false;
            box.AcceptsTab = true;
            box.ScrollBars = ScrollBars.Both;
            box.Font = new Font(FontFamily.GenericMonospace, 9);
            box.Dock = DockStyle.Fill;
            box.Text = text;
            TextBox shown = box;
            window.Shown += (s, a) => shown.Select(0, 0);
            window.Controls.Add(box);
            return window;
        }

        #endregion

        #region Tools

        private void xkeysBacklightUtilityToolStripMenuItem_Click(object sender, EventArgs e)
        {
            buttonSaveBacklighting_Click(sender, e);
        }

        /// <summary>
        /// Opens the folder in the file manager: through the shell on Windows, elsewhere with
        /// xdg-open (mono's shell start opens no folder).
        /// </summary>
        private static void OpenFolder(string path)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                Process.Start(path);
            else
                Process.Start("xdg-open", "\"" + path + "\"");
        }

        #endregion

        #region Help

        /// <summary>
        /// The editor's help page, Help\Help.txt in the program folder.
        /// </summary>
        private void HelpMeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowHelp("Help", Path.Combine(MW.STARTDIR, "Help", "Help.txt"));
        }

        /// <summary>
        /// The help file that the definition of the device shown names (its Help entry, a file in the
        /// definition's folder).
        /// </summary>
        private void advancedHelpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (xd == null)
                return;
            Device device = XML.ObjectXMLSerializer<Device>.Load(xd.ConfigPath);
            if (device.Help != "")
                ShowHelp("Help - " + device.Name, Path.Combine(Path.GetDirectoryName(xd.ConfigPath), device.Help));
        }

        private void ShowHelp(string title, string path)
        {
            TextBox text;
            Form window = TextWindow(title, File.ReadAllText(path), out text);
            text.ReadOnly = true;
            window.Show(this);
        }

        #endregion

        #region Update check and about

        /// <summary>
        /// Checks for a newer version in the background, at the address the setting UpdateAddress
        /// (appSettings of the program's .config file) gives: absolute, or relative to the program
        /// folder.
        /// </summary>
        private void CheckUpdateStripMenuItem_Click(object sender, EventArgs e)
        {
            if (updateThread != null && updateThread.IsAlive)
                return;
            string address = ConfigurationManager.AppSettings["UpdateAddress"];
            updateStopThread.Reset();
            updateThreadStopped.Reset();
            updateThread = new Thread(() => CheckForUpdate(address));
            updateThread.IsBackground = true;
            updateThread.Start();
        }

        /// <summary>
        /// The file at the address holds the newest version on its first line and the address of its
        /// installer (absolute, or relative to the file) on the second. When that version is newer
        /// than this one and the user wants it, the installer is downloaded into the temporary folder.
        /// </summary>
        private void CheckForUpdate(string address)
        {
            string[] lines = null;
            Uri installer = null;
            try
            {
                Uri update = new Uri(new Uri(MW.STARTDIR + Path.DirectorySeparatorChar), address);
                using (WebClient client = new WebClient())
                {
                    lines = client.DownloadString(update).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                }
                if (new Version(lines[0].Trim()) > new Version(MW.APPVERSION))
                    installer = new Uri(update, lines[1].Trim());
            }
            catch (Exception ex)
            {
                MW.LogErrorText(ex, false);
                if (!ShouldStop())
                    Invoke(new Action(() => MyMessageBox.ShowBox("Unable to check for updates. Please try again.", "Check for Updates", "", "&OK", "", "")));
                return;
            }
            if (ShouldStop())
                return;
            if (!(bool)Invoke(new DelegateAfterChecking(OnCheckFinished), installer == null ? null : installer.AbsoluteUri, lines[0].Trim()))
                return;

            string filePath = Path.Combine(Path.GetTempPath(), Path.GetFileName(installer.LocalPath));
            bool downloaded = true;
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(installer, filePath);
                }
            }
            catch (WebException ex)
            {
                MW.LogErrorText(ex, false);
                downloaded = false;
            }
            if (ShouldStop())
                return;
            Invoke(new DelegateAfterDownloading(OnDownloadFinished), downloaded, filePath);
        }

        /// <summary>
        /// foundNewVersion is the installer's address, null when the version there (versionName) is
        /// not newer. True when the user wants it downloaded.
        /// </summary>
        private bool OnCheckFinished(string foundNewVersion, string versionName)
        {
            return OnAskUser(foundNewVersion != null);
        }

        private void aboutMacroworks3ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MW.ShowAbout(this);
        }

        #endregion
    }
}

// Stand-in for the programs the editor starts and that cannot be had on this machine: the tools it
// looks for beside itself in the program folder (DeviceFinder.exe, MouseButtonTest.exe,
// AbsoluteMouseCalibration.exe, XKeysBacklight.exe) and the system's Character Map
// (%windir%\system32\charmap.exe). The build copies this one program under each of those names; it
// only shows a window titled with its own file name, its path and the arguments it was given.
using System;
using System.IO;
using System.Windows.Forms;

namespace ToolStandIn
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Form form = new Form();
            form.Text = Path.GetFileName(Application.ExecutablePath);
            form.Controls.Add(new Label
            {
                Dock = DockStyle.Fill,
                Text = "Stand-in for " + form.Text + Environment.NewLine + Application.ExecutablePath +
                    Environment.NewLine + "Arguments: " + string.Join(" ", args)
            });
            Application.Run(form);
        }
    }
}

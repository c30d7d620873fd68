/*
 * Shows a modal picker for several candidate files that match one device, and returns the position
 * of the one the user chose. ShowMe stores the kind code in Type, then DisplayRCs builds one radio
 * button and one Show link per path inside panel1, and the dialog runs modally. The radio buttons
 * write the chosen path into selectedRCpath, which ShowMe looks up once ShowDialog returns, so the
 * result is -1 whenever that field holds no path from the input.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Linq;
using System.Drawing;


namespace MW3r
{
    public class MultiDeviceSelecter : Form
    {
        FormMain parent;
        MultiDeviceSelecter newSelector;
        string selectedRCpath = "";
        byte Type;


        public MultiDeviceSelecter()
        {
            InitializeComponent();

            if (Type == 1)
            {
                this.Text = "MacroWorks 3-Multiple Configuration File Detected";
                return;
            }

            if (Type == 2)
            {
                this.Text = "MacroWorks 3-Multiple Script Template Detected";
                return;
            }
        }

      


        /// <summary>
        /// Returns the position of the chosen path in RCs; Type must be set before DisplayRCs runs
        /// because the message wording and the title depend on it.
        /// </summary>
        public int ShowMe(FormMain _parent,int DevPID,List<string> RCs,byte type)
        {

            Type = type;

            newSelector = new MultiDeviceSelecter();
            this.parent = _parent;

            DisplayRCs(RCs, DevPID);

            this.ShowDialog(_parent);

            return RCs.IndexOf(selectedRCpath);
           
        }

        /// <summary>
        /// Copies the keys in their sorted order, so the button order and IndexOfKey on RCs agree;
        /// the returned index counts sorted keys, not insertion order.
        /// </summary>
        public int ShowMe(FormMain _parent, int DevPID, SortedList<string,string> RCs, byte type)
        {

            Type = type;

            newSelector = new MultiDeviceSelecter();
            this.parent = _parent;
            List<string> RCsList = new List<string>();

            foreach (KeyValuePair<string, string> kvp in RCs)
            {
                RCsList.Add(kvp.Key);
            }


            DisplayRCs(RCsList, DevPID);

            this.ShowDialog(_parent);

            return RCs.IndexOfKey(selectedRCpath);

        }

       
        
       private void DisplayRCs(List<string> RCs, int pid)
        {

            string filetype = (Type == 1) ? " configuration " : " template script ";
            // Type is set only after the constructor ran, so the title follows it here.
            this.Text = (Type == 1) ? "MacroWorks 3-Multiple Configuration File Detected" : "MacroWorks 3-Multiple Script Template Detected";

            this.labelmsg.Text = "There are " + RCs.Count() + filetype + "files detected matching the device with PID: "
                + pid + Environment.NewLine + "Please select a file from the list below." + Environment.NewLine + Environment.NewLine
                + "Click the link to display the file in its folder.";

            // Rows are 17 px tall with a 5 px gap, so each new row starts 22 px lower; panel1
            // scrolls once the rows pass its height.
            Size rbsize = new Size(314, 17);
            int x = 10, y = 5, rowGap = 5;

            foreach (string path in RCs)
            {
                // Drops everything up to three folders above the file from the label: for
                // C:\A\B\C\D\f.cfg the three calls give C:\A\B, so the button reads ...\C\D\f.cfg
                // while Tag keeps the full path.
                string userprofilepart = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(path)));
                string displayPath = "..." + path.Replace(userprofilepart, "");

                RadioButton rb = new RadioButton();
                rb.Tag = path;
                rb.Text = displayPath;
                rb.Checked = false;
                rb.Location = new Point(x, y);
                rb.Size = rbsize;
                rb.AutoSize = false;
                rb.CheckedChanged += new EventHandler(radioButton_CheckedChanged);



                LinkLabel LL = new LinkLabel();
                LL.Tag = displayPath;
                LL.AutoSize = true;
                // The link sits 20 px to the right of the fixed-width radio button, at x = 344, on
                // the same row.
                LL.Location = new Point(x + 20 + rb.Size.Width, y);
                LL.Text = "Show";
                // The link data carries the full file path, which LL_LinkClicked turns into its
                // folder.
                LL.Links.Add(0, LL.Text.ToString().Length, path);
                LL.LinkClicked += new LinkLabelLinkClickedEventHandler(LL_LinkClicked);

                y += rbsize.Height + rowGap;




                this.panel1.Controls.Add(LL);
                // All buttons share panel1, so WinForms lets only one of them be checked at a
                // time.
                this.panel1.Controls.Add(rb);


            }

            List<RadioButton> rlist = new List<RadioButton>();

            foreach (Control c in this.panel1.Controls)
            {
                if (c is RadioButton)
                {
                    RadioButton rb = (RadioButton)c;
                    rlist.Add(rb);
                }
            }

            // Checking the first button raises CheckedChanged, which stores its path and enables
            // OK, so a non-empty list opens with a selection already made.
            if (rlist.Count() > 0) { rlist[0].Checked = true; }

        }

       private void LL_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {

            LinkLabel tempLL = (LinkLabel)sender;
            tempLL.Links[tempLL.Links.IndexOf(e.Link)].Visited = true;
            // Asks the shell to open the file's directory rather than the file itself.
            Process.Start(Path.GetDirectoryName(e.Link.LinkData.ToString()));

        }

        private void radioButton_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton tempRB = (RadioButton)sender;

            // OK is disabled in the designer until this handler first runs.
            buttonOK.Enabled = true;
            selectedRCpath = tempRB.Tag.ToString();
           

        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {

            // Clearing the path makes ShowMe's lookup return -1 unless an input entry is itself
            // empty.
            selectedRCpath = "";
        }

        #region Windows Form Designer generated code

        private IContainer components = null;
        private Label labelmsg;
        private Button buttonOK;
        private Panel panel1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// DisplayRCs replaces the title set here; the control box is hidden, and the OK button's
        /// DialogResult closes the dialog.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelmsg = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // labelmsg
            // 
            this.labelmsg.Location = new System.Drawing.Point(12, 12);
            this.labelmsg.Name = "labelmsg";
            this.labelmsg.Size = new System.Drawing.Size(394, 61);
            this.labelmsg.TabIndex = 1;
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Enabled = false;
            this.buttonOK.Location = new System.Drawing.Point(331, 167);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 2;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // panel1
            // 
            this.panel1.AutoScroll = true;
            this.panel1.AutoScrollMargin = new System.Drawing.Size(5, 5);
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel1.Location = new System.Drawing.Point(12, 81);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(394, 77);
            this.panel1.TabIndex = 4;
            // 
            // MultiDeviceSelecter
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(418, 197);
            this.ControlBox = false;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.labelmsg);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "MultiDeviceSelecter";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = Application.ProductName + " -Multiple Configuration File Detected";
            this.ResumeLayout(false);

        }

        #endregion


    }
}

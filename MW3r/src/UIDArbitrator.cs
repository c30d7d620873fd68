/*
 * Asks the user to pick a unit ID from 0 to 255 for a device, listing the scripts that hold each
 * ID. ShowArbitrator puts its arguments into static fields, then builds the form, whose
 * constructor reads those fields, so they must be set first. It then shows the form modally,
 * disposes it and returns the static SelectedUID. The text box, the list and the FormClosing
 * handler keep SelectedUID up to date, and the form refuses to close on an empty ID or the ID of a
 * running script. A USB plug or unplug marks the dialog submitted, passes the event to FormMain on
 * a new thread and closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Text.RegularExpressions;
using MWLib;


namespace MW3r
{
    public class UIDArbitrator : Form
    {
        /// <summary>
        /// Static and not cleared by ShowArbitrator, so a value left from an earlier call stays
        /// until the text box changes it.
        /// </summary>
        public static string SelectedUID = "";
        private static string DeviceName = "";
        private static string Message = "";
        private static string Title = "";
        private static string SuggestedUID = "";
        private static string DeviceUID = "";
        
        private FormMain formMain;

        private usb usb = new usb();

        /// <summary>
        /// The instance currently shown; the USB handlers close this one.
        /// </summary>
        static UIDArbitrator newArbitrator;
        bool IsValSubmitted = false;
        /// <summary>
        /// Keys are unit IDs, with a leading '*' marking a running script; values become the row
        /// tool tips.
        /// </summary>
        static SortedList<string, string> ConflictingUID;

        public UIDArbitrator(FormMain MainForm)
        {
            InitializeComponent();

            RegisterForUSBEvents(); 

            formMain = MainForm;

            labelmsg.Text = Message;
            // Setting the text raises TextChanged, which already puts a numeric suggestion into
            // SelectedUID.
            textBoxUID.Text = SuggestedUID;
            this.Text = Title;
         
            populateConflictingScripts();
          
        }

        public static string ShowArbitrator(FormMain MainForm,string uid,string message,string title, string deviceName, string suggestedUID, SortedList<string, string> conflictingUID)
        {
            DeviceName = deviceName;
            Message = message;
            SuggestedUID = suggestedUID;
            ConflictingUID = conflictingUID;
            DeviceUID = uid;
            Title = title;

            newArbitrator = new UIDArbitrator(MainForm);
            newArbitrator.ShowDialog();
            newArbitrator.Dispose();

            return SelectedUID;

        }

        /// <summary>
        /// Every window message is offered to the usb helper before normal processing.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            usb.ParseMessages(ref m);
            base.WndProc(ref m);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            // The helper gets the handle only after the base call has created it.
            base.OnHandleCreated(e);
            usb.RegisterHandle(Handle);
        }
      
        /// <summary>
        /// Populates the list of conflicting scripts along with the device name
        /// </summary>

        private void populateConflictingScripts()
        {
            ListViewItem lvi;
            foreach (string uid in ConflictingUID.Keys)
            {
                lvi = new ListViewItem();
                lvi.Name = uid;
                lvi.Text = DeviceName;
                lvi.ToolTipText = ConflictingUID[uid];

                // A starred ID fills the Unit ID, Running and Conflict columns with the ID, Yes,
                // and a Yes only when it equals the device's own ID; other IDs get No and No. For
                // key "*3" and DeviceUID "3" the row reads 3, Yes, Yes.
                if (uid.StartsWith(@"*"))
                {
                    lvi.SubItems.Add(uid.Substring(1));
                    lvi.SubItems.Add("Yes");

                    if (uid.Substring(1) == DeviceUID)
                    {
                        lvi.SubItems.Add("Yes");
                    }
                    else
                    {
                        lvi.SubItems.Add("No");
                    }

                }
                else
                {
                    lvi.SubItems.Add(uid);
                    lvi.SubItems.Add("No");
                    lvi.SubItems.Add("No");
                }

                listView1.Items.Add(lvi);
                listView1.EnsureVisible(listView1.Items.Count - 1);
            }

        }

        /// <summary>
        /// Validates the manual unit id selection and set the currently selcted id accordingly.
        /// Validates ways: replaces any alphabets; maxvalue = 255, if enters a value greater than
        /// 255 it will reset to 255; does not allow to enter blank values
        /// </summary>

        private void textBoxUID_TextChanged(object sender, EventArgs e)
        {
            TextBox tb = (TextBox)sender;

            try
            {
                // Strips non-digits that KeyPress cannot block, such as pasted text; assigning
                // Text raises this handler again, and that pass finds nothing to strip.
                tb.Text = Regex.Replace(tb.Text, @"[^0-9]", "");
            }
            catch (Exception ex)
            {
                MW.LogErrorText(ex, true); 
            }

            if (Util.IsNumeric(tb.Text))
            {
                // Values above 255 are clamped, so "300" becomes "255" and SelectedUID follows.
                try { if (Convert.ToInt16(tb.Text) > 255) { tb.Text = "255"; } SelectedUID = textBoxUID.Text; } catch (Exception ex) { MW.LogErrorText(ex, true); }
            }
            else if (tb.Text == "")
            {
                SelectedUID = "";
                // An empty field clears the selection, which FormClosing then rejects after OK.
                toolTip1.Show("You cannot leave this field empty", this.labelUID, 3000);
            }


 
        }


        /// <summary>
        /// Allow only numbers/backspace keys to be entered in the unit id field
        /// </summary>

        private void textBoxUID_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Character 8 is backspace; every other non-digit key is swallowed.
            if (Char.IsDigit(e.KeyChar) || e.KeyChar == (char)8)
            {
                e.Handled = false;
                return;
            }

            e.Handled = true;

        }

        private void UIDArbitrator_FormClosing(object sender, FormClosingEventArgs e)
        {

            DialogResult dr;

            // Mono raises FormClosing for the OK button (DialogResult OK) before its Click
            // handler, so the submission is taken from the dialog result as well.
            if (DialogResult == DialogResult.OK)
                IsValSubmitted = true;

            // If the user attempts to close the form without samitting the selection:
            //  - Ask if they wish to continue, use the suggested UID or stop

            if ((e.CloseReason == CloseReason.UserClosing) && !IsValSubmitted)
            {

                // Cancel sets e.Cancel so the form stays open; OK lets the close go ahead with
                // SelectedUID set to SuggestedUID.
                string message = "A valid Unit ID must be selected to continue." + Environment.NewLine + "Click 'Cancel' to select a value or click 'OK' to close the dialog and proceed with the suggested value (" + SuggestedUID + ")";
                DialogResult result = MessageBox.Show(this, message, "Value not selected", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);

                if (result == DialogResult.OK)
                {
                    SelectedUID = SuggestedUID;
                }
                else if (result == DialogResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
            }
            // A plug or unplug closes the dialog for detection to start again, so its value is not
            // checked.
            else if (IsValSubmitted && !formMain.cancelInitilization)
            {
                //  - Inform the user of the validity issue and revert to letting the user to select a value.

                foreach (string UID in ConflictingUID.Keys)
                {
                    // Only starred, running IDs count as conflicts here; picking one resets the
                    // box to the suggestion and keeps the form open.
                    if (UID.StartsWith("*") && (UID.Substring(1) == SelectedUID))
                    {

                        string message = "You can not select the conflicting Unit ID: " + SelectedUID + Environment.NewLine + "A valid Unit ID must be selected to continue.";
                        dr = MessageBox.Show(this, message, "Conflicting Unit ID Selected", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                        if (dr == DialogResult.OK)
                        {
                            textBoxUID.Text = SuggestedUID;
                            e.Cancel = true;
                        }
                        break;
                    }
                }


                // Checked separately from the conflict loop; an empty selection likewise resets
                // the box to SuggestedUID and cancels the close.
                if (string.IsNullOrEmpty(SelectedUID))
                {
                    string message = "You have not selected a Unit ID." + Environment.NewLine + "A valid Unit ID must be selected to continue.";
                    dr = MessageBox.Show(this, message, "No Unit ID Selected", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    if (dr == DialogResult.OK)
                    {
                        textBoxUID.Text = SuggestedUID;
                        e.Cancel = true;
                    }
                }

            }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            IsValSubmitted = true;
        }

        private void listView1_SelectedIndexChanged(object sender, EventArgs e)
        {

            if (listView1.SelectedItems.Count == 1)
            {
                // SubItems[2] is the Running column, so rows of running scripts are deselected and
                // cannot supply an ID.
                if (listView1.SelectedItems[0].SubItems[2].Text == "Yes")
                {
                    listView1.SelectedItems[0].Selected = false;
                    return;
                }
                else
                {
                    // Copying the ID into the box sets SelectedUID through TextChanged.
                    textBoxUID.Text = listView1.SelectedItems[0].SubItems[1].Text;
                }

            }
        }

        private void RegisterForUSBEvents()
        {
            usb.OnDeviceArrived += OnDeviceArrived;
            usb.OnDeviceRemoved += OnDeviceRemoved;

        }

        private void OnDeviceArrived(object sender, EventArgs e)
        {
            // Marking the dialog submitted and cancelling initialisation makes FormClosing skip
            // every prompt and check, so the Close below is not refused.
            IsValSubmitted = true;
            formMain.cancelInitilization = true;

            // FormMain's handler runs on its own thread, so this handler can return and the dialog
            // can close without waiting for it.
            ThreadStart operation = delegate()
            {
                formMain.OnDeviceArrived(sender, e);
            };

            Thread opThread = new Thread(operation);
            opThread.Start();

            // ShowDialog then returns, and ShowArbitrator returns whatever SelectedUID holds at
            // that point.
            newArbitrator.Close();



        }

        private void OnDeviceRemoved(object sender, EventArgs e)
        {
            // Same sequence as OnDeviceArrived, for a removal.
            IsValSubmitted = true;
            formMain.cancelInitilization = true;

            ThreadStart operation = delegate()
            {
                formMain.OnDeviceRemoved(sender, e);
            };

            Thread opThread = new Thread(operation);
            opThread.Start();

            newArbitrator.Close();
        }

        #region Windows Form Designer generated code

        private IContainer components = null;
        private GroupBox groupBoxConflict;
        private Label labelmsg;
        private ListView listView1;
        private ColumnHeader columnHeaderDevice;
        private ColumnHeader columnHeaderUID;
        private ColumnHeader columnHeaderRunning;
        private ColumnHeader columnHeaderConflicting;
        private TextBox textBoxUID;
        private Label labelUID;
        private System.Windows.Forms.Button buttonOK;
        private Label label1;
        private ToolTip toolTip1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// AcceptButton makes Enter act as OK, and MaxLength 3 limits the typed ID to three digits.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.groupBoxConflict = new System.Windows.Forms.GroupBox();
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnHeaderDevice = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderUID = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderRunning = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderConflicting = new System.Windows.Forms.ColumnHeader();
            this.labelmsg = new System.Windows.Forms.Label();
            this.textBoxUID = new System.Windows.Forms.TextBox();
            this.labelUID = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.groupBoxConflict.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxConflict
            // 
            this.groupBoxConflict.Controls.Add(this.listView1);
            this.groupBoxConflict.Location = new System.Drawing.Point(12, 83);
            this.groupBoxConflict.Name = "groupBoxConflict";
            this.groupBoxConflict.Size = new System.Drawing.Size(362, 100);
            this.groupBoxConflict.TabIndex = 0;
            this.groupBoxConflict.TabStop = false;
            this.groupBoxConflict.Text = "Scripts";
            // 
            // listView1
            // 
            this.listView1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderDevice,
            this.columnHeaderUID,
            this.columnHeaderRunning,
            this.columnHeaderConflicting});
            this.listView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView1.FullRowSelect = true;
            this.listView1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listView1.Location = new System.Drawing.Point(3, 16);
            this.listView1.MultiSelect = false;
            this.listView1.Name = "listView1";
            this.listView1.ShowItemToolTips = true;
            this.listView1.Size = new System.Drawing.Size(356, 81);
            this.listView1.TabIndex = 0;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            this.listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
            // 
            // columnHeaderDevice
            // 
            this.columnHeaderDevice.Text = "Device";
            this.columnHeaderDevice.Width = 195;
            // 
            // columnHeaderUID
            // 
            this.columnHeaderUID.Text = "Unit ID";
            this.columnHeaderUID.Width = 50;
            // 
            // columnHeaderRunning
            // 
            this.columnHeaderRunning.Text = "Running";
            this.columnHeaderRunning.Width = 53;
            // 
            // columnHeaderConflicting
            // 
            this.columnHeaderConflicting.Text = "Conflict";
            this.columnHeaderConflicting.Width = 51;
            // 
            // labelmsg
            // 
            this.labelmsg.Location = new System.Drawing.Point(12, 9);
            this.labelmsg.Name = "labelmsg";
            this.labelmsg.Size = new System.Drawing.Size(359, 61);
            this.labelmsg.TabIndex = 1;
            this.labelmsg.Text = "label1";
            // 
            // textBoxUID
            // 
            this.textBoxUID.Location = new System.Drawing.Point(121, 189);
            this.textBoxUID.MaxLength = 3;
            this.textBoxUID.Name = "textBoxUID";
            this.textBoxUID.Size = new System.Drawing.Size(40, 20);
            this.textBoxUID.TabIndex = 43;
            this.textBoxUID.TextChanged += new System.EventHandler(this.textBoxUID_TextChanged);
            this.textBoxUID.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxUID_KeyPress);
            // 
            // labelUID
            // 
            this.labelUID.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelUID.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelUID.Location = new System.Drawing.Point(12, 191);
            this.labelUID.Name = "labelUID";
            this.labelUID.Size = new System.Drawing.Size(108, 17);
            this.labelUID.TabIndex = 42;
            this.labelUID.Text = "Selected Unit ID: ";
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(296, 188);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 44;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(166, 191);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(59, 16);
            this.label1.TabIndex = 45;
            this.label1.Text = "(0 - 255)";
            // 
            // toolTip1
            // 
            this.toolTip1.AutoPopDelay = 5000;
            this.toolTip1.InitialDelay = 0;
            this.toolTip1.IsBalloon = true;
            this.toolTip1.ReshowDelay = 100;
            this.toolTip1.ShowAlways = true;
            // 
            // UIDArbitrator
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(386, 219);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.textBoxUID);
            this.Controls.Add(this.labelUID);
            this.Controls.Add(this.labelmsg);
            this.Controls.Add(this.groupBoxConflict);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UIDArbitrator";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Unit ID Conflict";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UIDArbitrator_FormClosing);
            this.groupBoxConflict.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

      
    }
}

using System.Windows.Forms;

namespace ControlLib
{
	partial class MyMessageBox
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MyMessageBox));
			this.btn2 = new System.Windows.Forms.Button();
			this.lblTimer = new System.Windows.Forms.Label();
			this.btn1 = new System.Windows.Forms.Button();
			this.lblMessage = new System.Windows.Forms.Label();
			this.btn3 = new System.Windows.Forms.Button();
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.btn4 = new System.Windows.Forms.Button();
			this.chbSaveResponse = new System.Windows.Forms.CheckBox();
			this.textboxInput = new System.Windows.Forms.TextBox();
			this.labelInput = new System.Windows.Forms.Label();
			this.textboxInput2 = new System.Windows.Forms.TextBox();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// btn2
			// 
			this.btn2.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btn2.Location = new System.Drawing.Point(95, 138);
			this.btn2.Name = "btn2";
			this.btn2.Size = new System.Drawing.Size(74, 25);
			this.btn2.TabIndex = 1;
			this.btn2.Text = "Brn2";
			this.btn2.UseVisualStyleBackColor = true;
			this.btn2.Click += new System.EventHandler(this.btn2_Click);
			// 
			// lblTimer
			// 
			this.lblTimer.AutoSize = true;
			this.lblTimer.BackColor = System.Drawing.Color.Transparent;
			this.lblTimer.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
			this.lblTimer.Location = new System.Drawing.Point(22, 121);
			this.lblTimer.Name = "lblTimer";
			this.lblTimer.Size = new System.Drawing.Size(0, 16);
			this.lblTimer.TabIndex = 4;
			// 
			// btn1
			// 
			this.btn1.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btn1.Location = new System.Drawing.Point(12, 138);
			this.btn1.Name = "btn1";
			this.btn1.Size = new System.Drawing.Size(74, 25);
			this.btn1.TabIndex = 5;
			this.btn1.Text = "Btn1";
			this.btn1.UseVisualStyleBackColor = true;
			this.btn1.Click += new System.EventHandler(this.btn1_Click);
			// 
			// lblMessage
			// 
			this.lblMessage.BackColor = System.Drawing.SystemColors.Control;
			this.lblMessage.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
			this.lblMessage.Location = new System.Drawing.Point(12, 25);
			this.lblMessage.Margin = new System.Windows.Forms.Padding(3);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new System.Drawing.Size(325, 78);
			this.lblMessage.TabIndex = 0;
			// 
			// btn3
			// 
			this.btn3.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btn3.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btn3.Location = new System.Drawing.Point(178, 138);
			this.btn3.Name = "btn3";
			this.btn3.Size = new System.Drawing.Size(74, 25);
			this.btn3.TabIndex = 9;
			this.btn3.Text = "Btn3";
			this.btn3.UseVisualStyleBackColor = true;
			this.btn3.Click += new System.EventHandler(this.btn3_Click);
			// 
			// comboBox1
			// 
			this.comboBox1.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox1.FormattingEnabled = true;
			this.comboBox1.Location = new System.Drawing.Point(12, 110);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new System.Drawing.Size(234, 21);
			this.comboBox1.TabIndex = 10;
			this.comboBox1.Visible = false;
			this.comboBox1.DropDown += new System.EventHandler(this.comboBox1_DropDown);
			this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
			this.comboBox1.DropDownClosed += new System.EventHandler(this.comboBox1_DropDownClosed);
			// 
			// btn4
			// 
			this.btn4.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btn4.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btn4.Location = new System.Drawing.Point(261, 138);
			this.btn4.Name = "btn4";
			this.btn4.Size = new System.Drawing.Size(74, 25);
			this.btn4.TabIndex = 11;
			this.btn4.Text = "Btn4";
			this.btn4.UseVisualStyleBackColor = true;
			this.btn4.Click += new System.EventHandler(this.btn4_Click);
			// 
			// chbSaveResponse
			// 
			this.chbSaveResponse.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chbSaveResponse.Location = new System.Drawing.Point(12, 110);
			this.chbSaveResponse.Name = "chbSaveResponse";
			this.chbSaveResponse.Size = new System.Drawing.Size(104, 16);
			this.chbSaveResponse.TabIndex = 12;
			this.chbSaveResponse.Visible = false;
			// 
			// textboxInput
			// 
			this.textboxInput.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.textboxInput.Location = new System.Drawing.Point(12, 108);
			this.textboxInput.Name = "textboxInput";
			this.textboxInput.Size = new System.Drawing.Size(75, 21);
			this.textboxInput.TabIndex = 13;
			this.textboxInput.Visible = false;
			this.textboxInput.TextChanged += new System.EventHandler(this.textboxInput_TextChanged);
			this.textboxInput.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textboxInput_KeyPress);
			// 
			// labelInput
			// 
			this.labelInput.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.labelInput.AutoSize = true;
			this.labelInput.Location = new System.Drawing.Point(93, 111);
			this.labelInput.Name = "labelInput";
			this.labelInput.Size = new System.Drawing.Size(31, 13);
			this.labelInput.TabIndex = 14;
			this.labelInput.Text = "input";
			this.labelInput.Visible = false;
			// 
			// textboxInput2
			// 
			this.textboxInput2.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.textboxInput2.Location = new System.Drawing.Point(12, 112);
			this.textboxInput2.Name = "textboxInput2";
			this.textboxInput2.Size = new System.Drawing.Size(325, 21);
			this.textboxInput2.TabIndex = 15;
			this.textboxInput2.Visible = false;
			this.textboxInput2.TextChanged += new System.EventHandler(this.textboxInput2_TextChanged);
			// 
			// checkBox1
			// 
			this.checkBox1.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.checkBox1.AutoSize = true;
			this.checkBox1.Location = new System.Drawing.Point(12, 111);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.Size = new System.Drawing.Size(77, 17);
			this.checkBox1.TabIndex = 16;
			this.checkBox1.Text = "checkBox1";
			this.checkBox1.UseVisualStyleBackColor = true;
			this.checkBox1.Visible = false;
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer) (resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Magenta;
			this.imageList1.Images.SetKeyName(0, "read.bmp");
			this.imageList1.Images.SetKeyName(1, "write.bmp");
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(305, 13);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(35, 13);
			this.label1.TabIndex = 17;
			this.label1.Text = "label1";
			this.label1.Visible = false;
			// 
			// MyMessageBox
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.CancelButton = this.btn3;
			this.ClientSize = new System.Drawing.Size(349, 168);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.checkBox1);
			this.Controls.Add(this.textboxInput2);
			this.Controls.Add(this.labelInput);
			this.Controls.Add(this.textboxInput);
			this.Controls.Add(this.chbSaveResponse);
			this.Controls.Add(this.lblMessage);
			this.Controls.Add(this.btn4);
			this.Controls.Add(this.comboBox1);
			this.Controls.Add(this.btn3);
			this.Controls.Add(this.btn1);
			this.Controls.Add(this.lblTimer);
			this.Controls.Add(this.btn2);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon) (resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MyMessageBox";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Macroworks 3";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.MyMessageBox_Load);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.MyMessageBox_Paint);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private Button btn2;
		private Label lblTimer;
		private Button btn1;
		private Label lblMessage;
		private Button btn3;
		private ComboBox comboBox1;
		private Button btn4;
		private CheckBox chbSaveResponse;
		private TextBox textboxInput;
		private Label labelInput;
		private TextBox textboxInput2;
		private CheckBox checkBox1;
		private ImageList imageList1;
		private Label label1;
	}
}

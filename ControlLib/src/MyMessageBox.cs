using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ControlLib
{
	public partial class MyMessageBox : Form
	{
		/// <summary>
		/// The one open instance. The click handlers and timer_tick reach the form through this
		/// field rather than through this.
		/// </summary>
		static MyMessageBox newMessageBox;
		public Timer msgTimer;
		/// <summary>
		/// These statics are shared by every ShowBox call. Button_id is set by the four
		/// button click handlers; the constructor clears all three for each new box.
		/// </summary>
		static String Button_id;
		static String selectedVal;
		static String ComboBoxSelectedItem = "";
		private int disposeFormTimer;

		public MyMessageBox()
		{
			// A box closed without a button, or with nothing chosen or typed, answers null and
			// hands back empty values, not those of the box before it.
			Button_id = null;
			selectedVal = "";
			ComboBoxSelectedItem = "";
			InitializeComponent();
		}

		/// <summary>
		/// Returns the first open form whose runtime type equals FormType exactly, so subclasses do
		/// not match, or null when none is open.
		/// </summary>
		public static Form IsFormAlreadyOpen(Type FormType)
		{
			foreach (Form OpenForm in Application.OpenForms)
			{
				if (OpenForm.GetType() == FormType)
					return OpenForm;
			}
			return null;
		}

		/// <summary>
		/// This overload sets no title or captions, so the designer's title and button texts show
		/// and all four buttons stay visible.
		/// </summary>
		public static string ShowBox(String txtMessage)
		{
			// Only one MyMessageBox may be open at a time. When one already is, it is brought to
			// the front and null is returned without showing anything, so null means the caller
			// got no answer.
			newMessageBox = (MyMessageBox)MyMessageBox.IsFormAlreadyOpen(typeof(MyMessageBox));
			if (newMessageBox == null)
			{
				// The label is auto-sized once to read its single-line width and height, then
				// fixed at 325 wide with one line per 325 pixels. A 700-pixel line 13 pixels high
				// gives ceil(700/325) = 3 lines and a 39-pixel label. With Top 25 and 25-pixel
				// buttons the form height is 25 + 39 + 25 + 25 + 11 = 125 plus the caption. A
				// measured width of 0 gives 0 lines and a label with no height.
				newMessageBox = new MyMessageBox();

				// Set the text of the lblMessage to the message text
				newMessageBox.lblMessage.Text = txtMessage;
				// Set the lblMessage to AutoSize
				newMessageBox.lblMessage.AutoSize = true;
				// Get someone to temporary hold the height of the lblMessage
				int lblheight = newMessageBox.lblMessage.Height;
				// Get someone to temporary hold the width of the lblMessage
				int lblWidth = newMessageBox.lblMessage.Width;
				// Measure how many lines the lblMessage's text is going to go over and round it up
				// This is done by measuring how many times the text which was measured from a certain font size can fit into a certain width
				int lineNum = (int)Math.Ceiling(lblWidth / 325.0);
				// Turn off the AutoSize
				newMessageBox.lblMessage.AutoSize = false;
				// Then set the new height by measuring the preauto size height multiplied by the number of lines text went over for a particular width
				newMessageBox.lblMessage.Height = lblheight * lineNum;
				// Then set the new width as the standard width
				newMessageBox.lblMessage.Width = 325;

				// Determine the total height of the msg box
				int totalHeight = newMessageBox.lblMessage.Top + newMessageBox.lblMessage.Height + 25 + newMessageBox.btn1.Height + 11;
				// Get the height of the form caption height itself
				int caption = SystemInformation.CaptionHeight;
				// Then set the total height for the message box
				newMessageBox.Height = caption + totalHeight;

				// Check if there is a MDI Parent form that msg box can be below to
				if (!(newMessageBox.ParentForm is Form))
				{
					// When ParentForm is null or not a Form, the dialog is centred on the screen;
					// otherwise the designer's CenterParent stays.
					newMessageBox.StartPosition = FormStartPosition.CenterScreen;
				}

				// ShowDialog blocks until the form is disposed by a button handler or closed some
				// other way; Button_id is read only after it returns.
				newMessageBox.ShowDialog();
				newMessageBox.BringToFront();
				newMessageBox.TopMost = true;
				// Closed by the caption's close button the modal form is only hidden, so it is
				// released here whichever way it closed.
				newMessageBox.Dispose();

				return Button_id;
			}
			else
			{
				newMessageBox.BringToFront();
				return null;
			}
		}

		// Declares a prototype for a method with certain variables
		public static string ShowBox(String txtMessage, String txtTitle, String txtBtn1, String txtBtn2, String txtBtn3, String txtBtn4)
		{
			newMessageBox = (MyMessageBox)MyMessageBox.IsFormAlreadyOpen(typeof(MyMessageBox));
			if (newMessageBox == null)
			{
				newMessageBox = new MyMessageBox();

				// Check if the buttons are empty
				newMessageBox.btn1.Text = txtBtn1;
				newMessageBox.btn2.Text = txtBtn2;
				newMessageBox.btn3.Text = txtBtn3;
				newMessageBox.btn4.Text = txtBtn4;

				// if the button is empty just make it invisible
				if (txtBtn1 == "") { newMessageBox.btn1.Visible = false; }
				// Only an exact empty string hides a button. A null caption leaves the button
				// visible with empty text.
				if (txtBtn2 == "") { newMessageBox.btn2.Visible = false; }
				if (txtBtn3 == "") { newMessageBox.btn3.Visible = false; }
				if (txtBtn4 == "") { newMessageBox.btn4.Visible = false; }

				// Show the parameters into the form like message and Title
				newMessageBox.Text = txtTitle;
				newMessageBox.lblMessage.Text = txtMessage;

				// Then readjust the height of the form since a combo box is placed below
				newMessageBox.Height = newMessageBox.Height - newMessageBox.comboBox1.Height - 10;

				// Set the lblMessage's AutoSize value to true so it can autosize to the longest amount
				// of text in that label currently.
				newMessageBox.lblMessage.AutoSize = true;
				// Just get someone to temporary hold the height of the lblMessage whilst its in autosize
				int lblheight = newMessageBox.lblMessage.Height;
				// Get someone to temporary hold the width of the lblMessage
				int lblWidth = newMessageBox.lblMessage.Width;
				// Measure how many lines the lblMessage's text is going to go over and round it up
				// This is done by measuring how many times the text which was measured from a certain font size can fit into a certain width
				int lineNum = (int)Math.Ceiling(lblWidth / 325.0);
				// Turn off the AutoSize
				newMessageBox.lblMessage.AutoSize = false;
				// Then set the new height by measuring the preauto size height multiplied by the number of lines text went over for a particular width
				newMessageBox.lblMessage.Height = lblheight * lineNum;
				// Then set the new width as the standard width that you want
				newMessageBox.lblMessage.Width = 325;

				// Determine the total height of the msg box
				int totalHeight = newMessageBox.lblMessage.Top + newMessageBox.lblMessage.Height + 25 + newMessageBox.btn1.Height + 11;
				// Then get the height of the form caption height itself
				int caption = SystemInformation.CaptionHeight;
				// Then just set the total height for the message box
				newMessageBox.Height = caption + totalHeight;

				// Check if there is a MDI Parent form that msg box can be below to
				if (!(newMessageBox.ParentForm is Form))
				{
					newMessageBox.StartPosition = FormStartPosition.CenterScreen;
				}

				newMessageBox.ShowDialog();
				newMessageBox.BringToFront();
				newMessageBox.TopMost = true;
				newMessageBox.Dispose();

				return Button_id;
			}
			else
			{
				newMessageBox.BringToFront();
				return null;
			}
		}

		// Declares this prototype for another msgbox method, the only thing different is that this
		// method allows u to have button with images. Warning: I haven't tested every single possible
		// possibilities of images on buttons yet.
		public static string ShowBox(String txtMessage, String txtTitle, String txtBtn1, String txtBtn2, String txtBtn3, String txtBtn4, int BtnImages)
		{
			newMessageBox = (MyMessageBox)MyMessageBox.IsFormAlreadyOpen(typeof(MyMessageBox));
			if (newMessageBox == null)
			{
				newMessageBox = new MyMessageBox();

				// Check if the buttons are empty
				newMessageBox.btn1.Text = txtBtn1;
				newMessageBox.btn2.Text = txtBtn2;
				newMessageBox.btn3.Text = txtBtn3;
				newMessageBox.btn4.Text = txtBtn4;

				// Prepare temporary variables for calculating button's width.
				int addWidth = 0;
				int addPadding = 0;

				// if the button is empty just make it invisible
				if (txtBtn1 == "") { newMessageBox.btn1.Visible = false; }
				if (txtBtn2 == "") { newMessageBox.btn2.Visible = false; }
				if (txtBtn3 == "") { newMessageBox.btn3.Visible = false; }
				if (txtBtn4 == "") { newMessageBox.btn4.Visible = false; }


				// Calculate biggest Button
				int bWidth = 0;
				// label1 is hidden and AutoSize, and serves only to measure text. After the four
				// assignments bWidth holds the widest caption; for captions 40 and 80 pixels wide
				// it is 80.
				newMessageBox.label1.Text = txtBtn1;
				if (bWidth < newMessageBox.label1.Width)
				{
					bWidth = newMessageBox.label1.Width;
				}
				newMessageBox.label1.Text = txtBtn2;
				if (bWidth < newMessageBox.label1.Width)
				{
					bWidth = newMessageBox.label1.Width;
				}
				newMessageBox.label1.Text = txtBtn3;
				if (bWidth < newMessageBox.label1.Width)
				{
					bWidth = newMessageBox.label1.Width;
				}
				newMessageBox.label1.Text = txtBtn4;
				if (bWidth < newMessageBox.label1.Width)
				{
					bWidth = newMessageBox.label1.Width;
				}

				// btn With image
				if (BtnImages == 2)
				{
					// With BtnImages 2, btn2 gets image 0 (read.bmp) and btn3 gets image 1
					// (write.bmp). Only this branch also sets btn1 and btn4 to bWidth; the other
					// branches leave them at the designer's 74. Any value other than 0, 1 or 2
					// adds no images and leaves addWidth and addPadding at 0.
					newMessageBox.btn2.ImageList = newMessageBox.imageList1;
					newMessageBox.btn3.ImageList = newMessageBox.imageList1;

					newMessageBox.btn2.ImageIndex = 0;
					newMessageBox.btn3.ImageIndex = 1;

					newMessageBox.btn2.TextAlign = ContentAlignment.MiddleCenter;
					newMessageBox.btn3.TextAlign = ContentAlignment.MiddleRight;

					newMessageBox.btn2.ImageAlign = ContentAlignment.MiddleLeft;
					newMessageBox.btn3.ImageAlign = ContentAlignment.MiddleLeft;

					// The extra 25 pixels leave room for the image to the left of the text.
					addWidth = 25;

					newMessageBox.btn1.Width = bWidth;
					newMessageBox.btn2.Width = bWidth + addWidth;
					newMessageBox.btn3.Width = bWidth + addWidth;
					newMessageBox.btn4.Width = bWidth;

					// label addPadding value
					addPadding = 8;

				}
				else if (BtnImages == 1)
				{
					newMessageBox.btn2.ImageList = newMessageBox.imageList1;

					newMessageBox.btn2.ImageIndex = 1;

					newMessageBox.btn2.TextAlign = ContentAlignment.MiddleRight;

					newMessageBox.btn2.ImageAlign = ContentAlignment.MiddleLeft;

					addWidth = 25;

					newMessageBox.btn2.Width = bWidth + addWidth;

					// label addPadding value
					addPadding = 1;

				}
				else if (BtnImages == 0)
				{
					newMessageBox.btn3.ImageList = newMessageBox.imageList1;
					// Only the exact caption "&Write to Device" gets image 1; any other btn3
					// caption gets image 0.
					if (txtBtn3 == "&Write to Device")
					{
						newMessageBox.btn3.ImageIndex = 1;
					}
					else { newMessageBox.btn3.ImageIndex = 0; }

					newMessageBox.btn3.TextAlign = ContentAlignment.MiddleRight;

					newMessageBox.btn3.ImageAlign = ContentAlignment.MiddleLeft;

					addWidth = 25;

					newMessageBox.btn3.Width = bWidth + addWidth;

					// label addPadding value
					addPadding = 5;

				}



				// Show the parameters into the form like message and Title
				newMessageBox.Text = txtTitle;
				newMessageBox.lblMessage.Text = txtMessage;
				// Then readjust the height of the form since a combo box is placed below
				newMessageBox.Height = newMessageBox.Height - newMessageBox.comboBox1.Height - 10;

				// Determine max chars in a line to calculate lines in the form
				newMessageBox.label1.Text = txtMessage;
				int lineHeight = 13;
				int messageWidth;
				// MeasureString needs a Graphics object, and a 1x1 bitmap supplies one without a
				// window.
				using (Bitmap bitmap = new Bitmap(1, 1))
				using (Graphics graph = Graphics.FromImage(bitmap))
				{
					SizeF messageSize = graph.MeasureString(txtMessage, newMessageBox.lblMessage.Font);
					// Convert.ToInt16 rounds the float width and throws OverflowException above
					// 32767.
					messageWidth = Convert.ToInt16(messageSize.Width);
				}

				int lineNum = (int)Math.Ceiling(messageWidth / 325.0);

				newMessageBox.lblMessage.AutoSize = false;
				// The height is a fixed 13 pixels per line plus addPadding extra lines. For
				// example, lineNum 2 with addPadding 8 gives 13 * 10 = 130.
				newMessageBox.lblMessage.Height = lineHeight * (lineNum + addPadding);
				newMessageBox.lblMessage.Width = 325;

				int totalHeight = newMessageBox.lblMessage.Top + newMessageBox.lblMessage.Height + newMessageBox.btn1.Height + 8 + 8;

				// Get the height of the form caption height itself
				int caption = SystemInformation.CaptionHeight;

				// Check and re-distribute Btns
				if (txtBtn4 != "") { newMessageBox.btn4.Left = newMessageBox.Width - 12 - newMessageBox.btn4.Width; }
				// The buttons are packed from the right edge, with a 12-pixel margin and an
				// 8-pixel gap, each one left of the next. With a form Width of 365 and 74-pixel
				// buttons, btn4 goes to 279 and btn3 to 197. They are anchored Bottom|Right, so
				// the later Height change carries them down with the bottom edge.
				if (txtBtn3 != "") { newMessageBox.btn3.Left = newMessageBox.Width - 12 - newMessageBox.btn4.Width - 8 - newMessageBox.btn3.Width; }
				if (txtBtn2 != "") { newMessageBox.btn2.Left = newMessageBox.Width - 12 - newMessageBox.btn4.Width - 8 - newMessageBox.btn3.Width - 8 - newMessageBox.btn2.Width; }
				if (txtBtn1 != "") { newMessageBox.btn1.Left = newMessageBox.Width - 12 - newMessageBox.btn4.Width - 8 - newMessageBox.btn3.Width - 8 - newMessageBox.btn2.Width - 8 - newMessageBox.btn1.Width; }

				// Then set the total height for the message box
				newMessageBox.Height = caption + totalHeight;

				// Check if there is a MDI Parent form that msg box can be below to
				if (!(newMessageBox.ParentForm is Form))
				{
					newMessageBox.StartPosition = FormStartPosition.CenterScreen;
				}

				newMessageBox.ShowDialog();
				newMessageBox.BringToFront();
				newMessageBox.TopMost = true;
				newMessageBox.Dispose();

				return Button_id;
			}
			else
			{
				newMessageBox.BringToFront();
				return null;
			}
		}

		// Declares this prototype for another msgbox method, the only thing different is that this
		// method allows u to input values for a MsgBox and get returned with a value too, this makes
		// Parameter usage easier when you wanna use my msgbox for inputing stuff
		public static string ShowBox(String txtMessage, String txtTitle, String txtBtn1, String txtBtn2, String txtBtn3, String txtBtn4, String Valtitle, int suggestedVal, ref int SelectedVal)
		{
			newMessageBox = (MyMessageBox)MyMessageBox.IsFormAlreadyOpen(typeof(MyMessageBox));
			if (newMessageBox == null)
			{
				newMessageBox = new MyMessageBox();
				// Check if the buttons are empty
				newMessageBox.btn1.Text = txtBtn1;
				newMessageBox.btn2.Text = txtBtn2;
				newMessageBox.btn3.Text = txtBtn3;
				newMessageBox.btn4.Text = txtBtn4;
				// Assigning Text raises textboxInput_TextChanged, which strips non-digits and
				// copies the result into selectedVal. The suggestion is therefore returned even if
				// the user never edits it, and a negative suggestion such as -5 comes back as 5.
				newMessageBox.textboxInput.Text = suggestedVal.ToString();
				newMessageBox.labelInput.Text = Valtitle;
				newMessageBox.labelInput.Visible = true;

				// if the button is empty just make it invisible
				if (txtBtn1 == "") { newMessageBox.btn1.Visible = false; }
				if (txtBtn2 == "") { newMessageBox.btn2.Visible = false; }
				if (txtBtn3 == "") { newMessageBox.btn3.Visible = false; }
				if (txtBtn4 == "") { newMessageBox.btn4.Visible = false; }

				newMessageBox.textboxInput.Visible = true;

				// Show the parameters into the form like message and Title
				newMessageBox.Text = txtTitle;
				newMessageBox.lblMessage.Text = txtMessage;


				// Set the lblMessage's AutoSize value to true so it can autosize to the longest amount
				// of text in that label currently.
				newMessageBox.lblMessage.AutoSize = true;
				// Just get someone to temporary hold the height of the lblMessage whilst its in autosize
				int lblheight = newMessageBox.lblMessage.Height;
				// Get someone to temporary hold the width of the lblMessage
				int lblWidth = newMessageBox.lblMessage.Width;
				// Measure how many lines the lblMessage's text is going to go over and round it up
				// This is done by measuring how many times the text which was measured from a certain font size can fit into a certain width
				int lineNum = (int)Math.Ceiling(lblWidth / 325.0);
				// Turn off the AutoSize
				newMessageBox.lblMessage.AutoSize = false;
				// Then set the new height by measuring the preauto size height multiplied by the number of lines text went over for a particular width
				newMessageBox.lblMessage.Height = lblheight * lineNum;
				// Then set the new width as the standard width that you want
				newMessageBox.lblMessage.Width = 325;

				// Determine the total height of the msg box
				int totalHeight = newMessageBox.lblMessage.Top + newMessageBox.lblMessage.Height + 25 + newMessageBox.btn1.Height + 7 +
					newMessageBox.textboxInput.Height + 11;
				// Then get the height of the form caption height itself
				int caption = SystemInformation.CaptionHeight;
				// Then just set the total height for the message box
				newMessageBox.Height = caption + totalHeight;

				// Check if there is a MDI Parent form that msg box can be below to
				if (!(newMessageBox.ParentForm is Form))
				{
					newMessageBox.StartPosition = FormStartPosition.CenterScreen;
				}

				newMessageBox.ShowDialog();
				// The filtered digits are parsed after the dialog has closed. An emptied box, or a
				// number too large for an int, leaves the caller's value as it was.
				if (int.TryParse(selectedVal, out int enteredVal))
					SelectedVal = enteredVal;
				newMessageBox.BringToFront();
				newMessageBox.TopMost = true;
				newMessageBox.Dispose();

				return Button_id;
			}
			else
			{
				newMessageBox.BringToFront();
				return null;
			}
		}

		// Declares this prototype for enabling checkbox
		public static string ShowBox(String txtMessage, String txtTitle, String txtBtn1, String txtBtn2, String txtBtn3, String txtBtn4, String Valtitle, bool suggestedCheck, ref bool selectedCheck)
		{
			newMessageBox = (MyMessageBox)MyMessageBox.IsFormAlreadyOpen(typeof(MyMessageBox));
			if (newMessageBox == null)
			{
				newMessageBox = new MyMessageBox();

				// Check if the buttons are empty
				newMessageBox.btn1.Text = txtBtn1;
				newMessageBox.btn2.Text = txtBtn2;
				newMessageBox.btn3.Text = txtBtn3;
				newMessageBox.btn4.Text = txtBtn4;
				newMessageBox.checkBox1.Checked = suggestedCheck;
				newMessageBox.checkBox1.Text = Valtitle;

				// if the button is empty just make it invisible
				if (txtBtn1 == "") { newMessageBox.btn1.Visible = false; }
				if (txtBtn2 == "") { newMessageBox.btn2.Visible = false; }
				if (txtBtn3 == "") { newMessageBox.btn3.Visible = false; }
				if (txtBtn4 == "") { newMessageBox.btn4.Visible = false; }

				newMessageBox.checkBox1.Visible = true;

				// Show the parameters into the form like message and Title
				newMessageBox.Text = txtTitle;
				newMessageBox.lblMessage.Text = txtMessage;

				// Use a fixed size for the message label
				newMessageBox.lblMessage.AutoSize = false;
				// This size is fixed at 330 by 195 whatever the message length. The form height
				// reserves a row the height of textboxInput for the checkbox.
				newMessageBox.lblMessage.Height = 195;
				newMessageBox.lblMessage.Width = 330;

				// Determine the total height of the msg box
				int totalHeight = newMessageBox.lblMessage.Top + newMessageBox.lblMessage.Height + 25 + newMessageBox.btn1.Height + 7 +
					newMessageBox.textboxInput.Height + 11;
				// Then get the height of the form caption height itself
				int caption = SystemInformation.CaptionHeight;
				// Then just set the total height for the message box
				newMessageBox.Height = caption + totalHeight;

				// Check if there is a MDI Parent form that msg box can be below to
				if (!(newMessageBox.ParentForm is Form))
				{
					newMessageBox.StartPosition = FormStartPosition.CenterScreen;
				}

				newMessageBox.ShowDialog();
				// This is read after ShowDialog returns, so it holds the checkbox state at the
				// moment the dialog closed.
				selectedCheck = newMessageBox.checkBox1.Checked;
				newMessageBox.BringToFront();
				newMessageBox.TopMost = true;
				newMessageBox.Dispose();

				return Button_id;
			}
			else
			{
				newMessageBox.BringToFront();
				return null;
			}
		}

		// Declares this prototype for another msgbox method, the only thing different is that this
		// method allows u to input values for a MsgBox and get returned with a value too, this makes
		// Parameter usage easier when you wanna use my msgbox for inputing stuff
		public static string ShowBox(String txtMessage, String txtTitle, String txtBtn1, String txtBtn2, String txtBtn3, String txtBtn4, List<string>comboboxItems, ref string SelectedItem)
		{
			newMessageBox = (MyMessageBox) MyMessageBox.IsFormAlreadyOpen(typeof (MyMessageBox));
			if (newMessageBox == null)
			{
				newMessageBox = new MyMessageBox();

				// Check if the buttons are empty
				newMessageBox.btn1.Text = txtBtn1;
				newMessageBox.btn2.Text = txtBtn2;
				newMessageBox.btn3.Text = txtBtn3;
				newMessageBox.btn4.Text = txtBtn4;

				// if the button is empty just make it invisible
				if (txtBtn1 == "") { newMessageBox.btn1.Visible = false; }
				if (txtBtn2 == "") { newMessageBox.btn2.Visible = false; }
				if (txtBtn3 == "") { newMessageBox.btn3.Visible = false; }
				if (txtBtn4 == "") { newMessageBox.btn4.Visible = false; }

				// Show the parameters into the form like message and Title
				newMessageBox.Text = txtTitle;
				newMessageBox.lblMessage.Text = txtMessage;

				// Set the lblMessage's AutoSize value to true so it can autosize to the longest amount
				// of text in that label currently.
				newMessageBox.lblMessage.AutoSize = true;
				// Just get someone to temporary hold the height of the lblMessage whilst its in autosize
				int lblheight = newMessageBox.lblMessage.Height;
				// Get someone to temporary hold the width of the lblMessage
				int lblWidth = newMessageBox.lblMessage.Width;
				// Measure how many lines the lblMessage's text is going to go over and round it up
				// This is done by measuring how many times the text which was measured from a certain font size can fit into a certain width
				// The label width is the form width minus the label's Left minus 18, so the line
				// count follows the current form width.
				double fixedWidth = newMessageBox.Width - newMessageBox.lblMessage.Left - 18;
				int lineNum = (int)Math.Ceiling(lblWidth / fixedWidth);
				// Turn off the AutoSize
				newMessageBox.lblMessage.AutoSize = false;
				// Then set the new height by measuring the preauto size height multiplied by the number of lines text went over for a particular width
				newMessageBox.lblMessage.Height = lblheight * lineNum;
				// Then set the new width as the standard width that you want
				newMessageBox.lblMessage.Width = (int)fixedWidth;

				// Determine the total height of the msg box
				int totalHeight = newMessageBox.lblMessage.Top + newMessageBox.lblMessage.Height + 25 + newMessageBox.btn1.Height + 7 +
					newMessageBox.textboxInput.Height + 11;
				// Then get the height of the form caption height itself
				int caption = SystemInformation.CaptionHeight;
				// Then just set the total height for the message box
				newMessageBox.Height = caption + totalHeight;

				// Check if there is a MDI Parent form that msg box can be below to
				if (!(newMessageBox.ParentForm is Form))
				{
					newMessageBox.StartPosition = FormStartPosition.CenterScreen;
				}

				// Fill Combobox
				int longestString = 0;
				// With a null or empty list the combo stays hidden, and SelectedItem can change
				// only through ComboBoxSelectedItem.
				if (comboboxItems != null && comboboxItems.Count > 0)
				{
					foreach (string sItem in comboboxItems)
					{
						newMessageBox.comboBox1.Items.Add(sItem);
						Size itemSize = TextRenderer.MeasureText(sItem, newMessageBox.comboBox1.Font);
						if (longestString < itemSize.Width + 30)
						{
							longestString = itemSize.Width + 30;
						}
					}
					newMessageBox.comboBox1.Visible = true;
					
					if (!string.IsNullOrEmpty(SelectedItem))
					{
						for (int selectedComboItem = 0;
							 selectedComboItem < newMessageBox.comboBox1.Items.Count;
							 selectedComboItem++)
						{
							// Matching is by case-sensitive substring and the first hit wins. With
							// items "COM1" and "COM10", a SelectedItem of "COM1" selects the
							// first.
							if (newMessageBox.comboBox1.Items[selectedComboItem].ToString().Contains(SelectedItem))
							{
								// Setting SelectedIndex raises comboBox1_SelectedIndexChanged,
								// which fills ComboBoxSelectedItem, so the preselected entry is
								// returned even if the user never opens the list.
								newMessageBox.comboBox1.SelectedIndex = selectedComboItem;
								break;
							}
						}
					}
					// The form widens only when the longest item exceeds its current width. The
					// label was sized earlier, so its width and line count do not follow this
					// change.
					if (longestString > newMessageBox.Width)
					{
						// Readjust width - buttons should be easy. There is no other element in the window...
						newMessageBox.Width = longestString + newMessageBox.comboBox1.Left + 18;
					}
					newMessageBox.comboBox1.Width = longestString;
				}

				newMessageBox.ShowDialog();
				newMessageBox.BringToFront();
				newMessageBox.TopMost = true;
				newMessageBox.Dispose();

				// Update reference
				if (!string.IsNullOrEmpty(ComboBoxSelectedItem))
				{
					// ComboBoxSelectedItem is static and shared by all calls. SelectedItem is
					// overwritten only when it is non-empty; otherwise the caller's value stays as
					// passed in.
					SelectedItem = ComboBoxSelectedItem;
				}

				return Button_id;
			}
			else
			{
				newMessageBox.BringToFront();
				return null;
			}
		}
		
		// End of Combo Prototype

		// Declares this prototype for another msgbox method, the only thing different is that this
		// method allows u to input values for a MsgBox and get returned with a value too, this makes
		// Parameter usage easier when you wanna use my msgbox for inputing stuff
		public static string ShowBox(String txtMessage, String txtTitle, String txtBtn1, String txtBtn2, String txtBtn3, String txtBtn4, String suggestedVal, ref string SelectedVal)
		{
			newMessageBox = (MyMessageBox)MyMessageBox.IsFormAlreadyOpen(typeof(MyMessageBox));
			if (newMessageBox == null)
			{
				newMessageBox = new MyMessageBox();
				// Check if the buttons are empty
				newMessageBox.btn1.Text = txtBtn1;
				newMessageBox.btn2.Text = txtBtn2;
				newMessageBox.btn3.Text = txtBtn3;
				newMessageBox.btn4.Text = txtBtn4;
				// Assigning a non-empty suggestion raises textboxInput2_TextChanged, which copies
				// it into selectedVal, so it is returned unchanged when the user does not edit the
				// box.
				newMessageBox.textboxInput2.Text = suggestedVal;

				// if the button is empty just make it invisible
				if (txtBtn1 == "") { newMessageBox.btn1.Visible = false; }
				if (txtBtn2 == "") { newMessageBox.btn2.Visible = false; }
				if (txtBtn3 == "") { newMessageBox.btn3.Visible = false; }
				if (txtBtn4 == "") { newMessageBox.btn4.Visible = false; }

				newMessageBox.textboxInput2.Visible = true;

				// Show the parameters into the form like message and Title
				newMessageBox.Text = txtTitle;
				newMessageBox.lblMessage.Text = txtMessage;


				// Set the lblMessage's AutoSize value to true so it can autosize to the longest amount
				// of text in that label currently.
				newMessageBox.lblMessage.AutoSize = true;
				// Just get someone to temporary hold the height of the lblMessage whilst its in autosize
				int lblheight = newMessageBox.lblMessage.Height;
				// Get someone to temporary hold the width of the lblMessage
				int lblWidth = newMessageBox.lblMessage.Width;
				// Measure how many lines the lblMessage's text is going to go over and round it up
				// This is done by measuring how many times the text which was measured from a certain font size can fit into a certain width
				int lineNum = (int)Math.Ceiling(lblWidth / 325.0);
				// Turn off the AutoSize
				newMessageBox.lblMessage.AutoSize = false;
				// Then set the new height by measuring the preauto size height multiplied by the number of lines text went over for a particular width
				newMessageBox.lblMessage.Height = lblheight * lineNum;
				// Then set the new width as the standard width that you want
				newMessageBox.lblMessage.Width = 325;

				// Determine the total height of the msg box
				int totalHeight = newMessageBox.lblMessage.Top + newMessageBox.lblMessage.Height + 25 + newMessageBox.btn1.Height + 7 +
					newMessageBox.textboxInput.Height + 11;
				// Then get the height of the form caption height itself
				int caption = SystemInformation.CaptionHeight;
				// Then just set the total height for the message box
				newMessageBox.Height = caption + totalHeight;

				// Check if there is a MDI Parent form that msg box can be below to
				if (!(newMessageBox.ParentForm is Form))
				{
					newMessageBox.StartPosition = FormStartPosition.CenterScreen;
				}

				newMessageBox.ShowDialog();
				newMessageBox.BringToFront();
				newMessageBox.TopMost = true;
				newMessageBox.Dispose();

				// Update reference before dismissal and return
				SelectedVal = selectedVal;
				return Button_id;
			}
			else
			{
				newMessageBox.BringToFront();
				return null;
			}
		}
		
		// Clicking buttons here Macroworks 3 button's ID setting
		private void MyMessageBox_Load(object sender, EventArgs e)
		{
			// Start of the countdown for timer_tick. At one decrement per tick, lblTimer shows 29
			// down to 0 and the form closes on the 31st tick, which does not set Button_id.
			disposeFormTimer = 30;
		}

		private void MyMessageBox_Paint(object sender, PaintEventArgs e)
		{
		}

		private void btn1_Click(object sender, EventArgs e)
		{
			// Button_id must be set before Dispose, because ShowBox reads it as soon as ShowDialog
			// returns; closing the form ends the modal loop (under mono, Dispose alone leaves the
			// other windows disabled). The values "1" to "4" match btn1 to btn4.
			Button_id = "1";
			newMessageBox.Close();
			newMessageBox.Dispose();
		}

		private void btn2_Click(object sender, EventArgs e)
		{
			Button_id = "2";
			newMessageBox.Close();
			newMessageBox.Dispose();
		}

		private void btn3_Click(object sender, EventArgs e)
		{
			// btn3 is the form's CancelButton, so pressing Esc also lands here and reports "3".
			Button_id = "3";
			newMessageBox.Close();
			newMessageBox.Dispose();
		}

		private void btn4_Click(object sender, EventArgs e)
		{
			Button_id = "4";
			newMessageBox.Close();
			newMessageBox.Dispose();
		}

		private void timer_tick(object sender, EventArgs e)
		{
			disposeFormTimer--;
			if (disposeFormTimer < 0)
			{
				this.Close();
			}
			else
			{
				newMessageBox.lblTimer.Text = disposeFormTimer.ToString();
			}
		}

		private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
		{
			ComboBoxSelectedItem = comboBox1.SelectedItem.ToString();
		}

		private void comboBox1_DropDown(object sender, EventArgs e)
		{

		}

		private void comboBox1_DropDownClosed(object sender, EventArgs e)
		{

		}

		private void textboxInput_TextChanged(object sender, EventArgs e)
		{
			// Writing the filtered text back raises TextChanged once more. The second pass finds
			// nothing left to strip, so the text does not change again and the recursion stops.
			try
			{
				((TextBox) sender).Text = System.Text.RegularExpressions.Regex.Replace(((TextBox)sender).Text, "[^0-9]", "");
			}
			catch
			{
			}
			// selectedVal is a single static shared by the numeric and the text overloads; each
			// overload reads it right after ShowDialog returns.
			selectedVal = textboxInput.Text;
		}

		private void textboxInput_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Only digits and Backspace get through when typed. Pasted text does not pass through
			// KeyPress, which is why textboxInput_TextChanged filters again.
			if (char.IsDigit(e.KeyChar) || e.KeyChar == (char)Keys.Back)
				e.Handled = false;
			else
				e.Handled = true;
		}

		private void textboxInput2_TextChanged(object sender, EventArgs e)
		{
			selectedVal = textboxInput2.Text;
		}
	}
}

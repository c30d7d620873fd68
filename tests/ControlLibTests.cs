/*
 * Tests of the ControlLib message box and button layout. Each box test starts a polling timer with
 * ClickWhenShown before calling ShowBox, since ShowBox only returns after the box is answered. The
 * timer then acts as the user on the open box.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ControlLib;
using Xunit;

namespace Tests
{
	public class ControlLibTests
	{
		/// <summary>
		/// Clicks the named control of the open MyMessageBox once it shows, after an optional step on
		/// the box (e.g. choosing a combo item), as a user would; with no name the box is closed as
		/// its caption's close button does.
		/// </summary>
		internal static void ClickWhenShown(string controlName, System.Action<Form> before = null)
		{
			// A Windows Forms timer ticks on the calling thread's message loop, so its ticks can
			// reach the box while ShowBox is still waiting.
			var timer = new Timer { Interval = 50 };
			timer.Tick += (s, e) =>
			{
				Form box = MyMessageBox.IsFormAlreadyOpen(typeof(MyMessageBox));
				if (box == null || !box.Visible)
					return;
				// The timer is stopped before acting, so a later tick cannot click a second time
				// or touch the next box.
				timer.Stop();
				before?.Invoke(box);
				if (controlName == null)
					box.Close();
				else
					((Button)box.Controls.Find(controlName, true)[0]).PerformClick();
			};
			timer.Start();
		}

		[Fact]
		public void ShowBoxReturnsTheIdOfTheClickedButton()
		{
			ClickWhenShown("btn2");
			Assert.Equal("2", MyMessageBox.ShowBox("Save changes?", "Title", "&Yes", "&No", "", ""));
		}

		[Fact]
		public void ShowBoxWithListHandsBackTheChosenItem()
		{
			string selected = "";
			// Index 1 picks the second item, so the test expects "Script_B" back.
			ClickWhenShown("btn1", box => ((ComboBox)box.Controls.Find("comboBox1", true)[0]).SelectedIndex = 1);
			string id = MyMessageBox.ShowBox("Pick one", "Title", "&OK", "", "", "", new List<string> { "Script_A", "Script_B" }, ref selected);
			Assert.Equal("1", id);
			Assert.Equal("Script_B", selected);
		}

		[Fact]
		public void ABoxClosedWithoutAButtonAnswersNothingAndIsReleased()
		{
			ClickWhenShown("btn2");
			MyMessageBox.ShowBox("Save changes?", "Title", "&Yes", "&No", "", "");
			Form closed = null;
			// The step keeps a reference to the box, so the test can check after ShowBox that
			// closing it disposed it.
			ClickWhenShown(null, box => closed = box);
			Assert.Null(MyMessageBox.ShowBox("Save changes?", "Title", "&Yes", "&No", "", ""));
			Assert.True(closed.IsDisposed);
		}

		[Fact]
		public void EachInputBoxHandsBackItsOwnValueNotTheLastBoxs()
		{
			string text = "", item = "";
			ClickWhenShown("btn1", box => box.Controls.Find("textboxInput2", true)[0].Text = "Old legend");
			MyMessageBox.ShowBox("Legend", "Title", "&OK", "", "", "", "", ref text);
			// The first box gets text and this one gets none, so its answer must be the empty
			// string rather than "Old legend".
			ClickWhenShown("btn1");
			MyMessageBox.ShowBox("Legend", "Title", "&OK", "", "", "", "", ref text);
			Assert.Equal("", text);

			ClickWhenShown("btn1", box => ((ComboBox)box.Controls.Find("comboBox1", true)[0]).SelectedIndex = 1);
			MyMessageBox.ShowBox("Pick one", "Title", "&OK", "", "", "", new List<string> { "Script_A", "Script_B" }, ref item);
			item = "Mine";
			ClickWhenShown("btn1");
			// An empty list offers nothing to choose, so item keeps the value the caller set.
			MyMessageBox.ShowBox("Pick one", "Title", "&OK", "", "", "", new List<string>(), ref item);
			Assert.Equal("Mine", item);

			int number = 7;
			// An emptied number field leaves number at its earlier 7.
			ClickWhenShown("btn1", box => box.Controls.Find("textboxInput", true)[0].Text = "");
			Assert.Equal("1", MyMessageBox.ShowBox("Count", "Title", "&OK", "", "", "", "Count", 5, ref number));
			Assert.Equal(7, number);
		}

		[Fact]
		public void AddRectangleGivesTheSameRegionForEitherPairOfCorners()
		{
			var a = new ButtonLayout();
			var b = new ButtonLayout();
			// Corners may be given in any order: (10,20)-(30,40) must give x 10, y 20, width 30 -
			// 10 = 20 and height 40 - 20 = 20.
			a.AddRectangle(10, 20, 30, 40);
			b.AddRectangle(30, 20, 10, 40);
			var c = new ButtonLayout();
			c.AddRectangle(30, 40, 10, 20);
			Assert.Equal(new RectangleF(10, 20, 20, 20), a.PathData.GetBounds());
			Assert.Equal(a.PathData.GetBounds(), b.PathData.GetBounds());
			Assert.Equal(a.PathData.GetBounds(), c.PathData.GetBounds());
		}
	}
}

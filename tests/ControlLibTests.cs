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
		/// the box (e.g. choosing a combo item), as a user would.
		/// </summary>
		internal static void ClickWhenShown(string controlName, System.Action<Form> before = null)
		{
			var timer = new Timer { Interval = 50 };
			timer.Tick += (s, e) =>
			{
				Form box = MyMessageBox.IsFormAlreadyOpen(typeof(MyMessageBox));
				if (box == null || !box.Visible)
					return;
				timer.Stop();
				before?.Invoke(box);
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
			ClickWhenShown("btn1", box => ((ComboBox)box.Controls.Find("comboBox1", true)[0]).SelectedIndex = 1);
			string id = MyMessageBox.ShowBox("Pick one", "Title", "&OK", "", "", "", new List<string> { "Script_A", "Script_B" }, ref selected);
			Assert.Equal("1", id);
			Assert.Equal("Script_B", selected);
		}

		[Fact]
		public void AddRectangleGivesTheSameRegionForEitherPairOfCorners()
		{
			var a = new ButtonLayout();
			var b = new ButtonLayout();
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

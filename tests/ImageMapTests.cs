/*
 * Exercises an image map control, a combo box whose index change can be cancelled, and the image
 * map's static macro check. The click test sends real left clicks through the X test extension at
 * screen points taken from the control, then runs the form's message loop so the control receives
 * them. It therefore needs a running X display.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ControlLib;
using MWLib;
using Xunit;

namespace Tests
{
	public class ImageMapTests
	{
		[DllImport("libX11.so.6")]
		static extern IntPtr XOpenDisplay(IntPtr name);
		[DllImport("libX11.so.6")]
		static extern int XFlush(IntPtr display);
		[DllImport("libX11.so.6")]
		static extern int XCloseDisplay(IntPtr display);
		[DllImport("libXtst.so.6")]
		static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, uint delay);
		[DllImport("libXtst.so.6")]
		static extern int XTestFakeButtonEvent(IntPtr display, uint button, bool isPress, uint delay);

		/// <summary>
		/// Clicks the left button at the given point of the control on the X display, as a user
		/// would, and lets the form handle the events.
		/// </summary>
		static void ClickAt(Control c, Point p)
		{
			// XTest motion events take absolute screen positions, so the client point is converted
			// first.
			Point s = c.PointToScreen(p);
			IntPtr dpy = XOpenDisplay(IntPtr.Zero);
			// Screen -1 tells XTest to use the screen the pointer is currently on.
			XTestFakeMotionEvent(dpy, -1, s.X, s.Y, 0);
			// Button 1 is the left button; a press followed by a release makes one click.
			XTestFakeButtonEvent(dpy, 1, true, 0);
			XTestFakeButtonEvent(dpy, 1, false, 0);
			XFlush(dpy);
			XCloseDisplay(dpy);
			// This waits a fixed 500 ms and does not check whether the click was handled.
			DateTime end = DateTime.Now.AddMilliseconds(500);
			while (DateTime.Now < end)
				Application.DoEvents();
		}

		[Fact]
		public void ClickRaisesRegionClickWithTheKeyUnderTheMouseOnly()
		{
			var form = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(0, 0), Size = new Size(300, 200) };
			var im = new ImageMap { Location = new Point(0, 0), Size = new Size(200, 100) };
			var key = new ButtonLayout { CID = 1003 };
			// Point (30, 25) falls inside this rectangle and (150, 80) falls outside it.
			key.AddRectangle(10, 10, 50, 40);
			im.DeviceLayout.Add(key);
			var clicked = new List<int>();
			im.RegionClick += (cid, e) => clicked.Add(cid);
			form.Controls.Add(im);
			form.Show();
			try
			{
				ClickAt(im, new Point(30, 25));
				ClickAt(im, new Point(150, 80));
			}
			finally
			{
				form.Close();
			}
			// Only the first click lands on the key, so exactly one CID is expected.
			Assert.Equal(new List<int> { 1003 }, clicked);
		}

		[Fact]
		public void CancellingSelectedIndexChangingKeepsTheOldSelection()
		{
			var combo = new ComboBoxEx();
			combo.Items.AddRange(new object[] { "Device A", "Device B" });
			combo.SelectedIndex = 0;
			bool cancel = true;
			int changed = 0;
			// The handler reads the captured flag on each change, so setting it to false later
			// lets the next change through.
			combo.SelectedIndexChanging += (s, e) => e.Cancel = cancel;
			combo.SelectedIndexChanged += (s, e) => changed++;
			combo.SelectedIndex = 1;
			Assert.Equal(0, combo.SelectedIndex);
			Assert.Equal(0, changed);
			cancel = false;
			combo.SelectedIndex = 1;
			Assert.Equal(1, combo.SelectedIndex);
			Assert.Equal(1, changed);
		}

		[Fact]
		public void MacroExistsOnlyForAListHoldingAMacro()
		{
			Assert.True(ImageMap.MacroExists(new List<Macro> { new Macro() }));
			Assert.False(ImageMap.MacroExists(new List<Macro>()));
			// A null list counts the same as an empty one.
			Assert.False(ImageMap.MacroExists(null));
		}
	}
}

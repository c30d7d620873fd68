using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using MW3r;
using MW3r.Tools;
using MWLib;
using Button = System.Windows.Forms.Button;
using ButtonState = MWLib.ButtonState;
using Xunit;

namespace Tests
{
	public class ScriptApiTests
	{
		static string Output
		{
			get { return Path.Combine(RuntimeTests.DevicesDir, "KP-12", "output"); }
		}

		/// <summary>
		/// The reports the device got so far, read while the runtime's timers may write more.
		/// </summary>
		static string[] Reports()
		{
			using (StreamReader reader = new StreamReader(new FileStream(Output, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite)))
			{
				return reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
			}
		}

		/// <summary>
		/// The stub device's script made from the shipped template, with lines added on the press of
		/// keys 1001, 1002, 1003 and in ScriptLoad, compiled and loaded through FormMain's own path.
		/// </summary>
		static XKDevice Load(string key1, string key2 = "", string key3 = "", string load = "")
		{
			Assert.NotNull(RuntimeTests.Runtime);
			XKDevice xkd = MW.GetXKDevice(FormMain.XKdevices, 1300, 1, true);
			string source = File.ReadAllText(Path.Combine(MW.DEVDIRPATH, "KP-12", "Script_1300_template.mw3"), Encoding.Unicode)
				.Replace("%PID%", "1300").Replace("%UID%", "1");
			source = Regex.Replace(source, "Sub ScriptLoad.*\r\n", "$0" + load + "\r\n");
			source = Regex.Replace(source, "Case 1001 .*\r\n.*\r\n", "$0" + key1 + "\r\n");
			source = Regex.Replace(source, "Case 1002 .*\r\n.*\r\n", "$0" + key2 + "\r\n");
			source = Regex.Replace(source, "Case 1003 .*\r\n.*\r\n", "$0" + key3 + "\r\n");
			Assert.Null(FormMain.BuildDeviceScript(ref xkd, source));
			return xkd;
		}

		/// <summary>
		/// Presses key cid of the script; returns the reports the device got meanwhile.
		/// </summary>
		static List<string> Press(XKDevice xkd, int cid)
		{
			int before = Reports().Length;
			xkd.ScriptInterface.XKEvent(cid, true, 0, 0, 0);
			return Reports().Skip(before).Select(r => r.Substring(0, 26)).ToList();
		}

		[Fact]
		public void LedBacklightLcdAndBeeperCallsWriteTheirReports()
		{
			XKDevice xkd = Load("MW3.SetRedLED(MyDevice, 0)\r\nMW3.SetGreenLED(MyDevice, 1)\r\nMW3.SetBacklightIntensity(MyDevice, 10, 20)\r\nMW3.WriteLCD(MyDevice, \"Hi\", AscW(\"0\"))\r\n" +
				"MW3.ControlBeep(MyDevice, \"1\")\r\nMW3.SetSingleBacklightLED(MyDevice, 3, 1, 1)\r\nMW3.SetBacklightRow(MyDevice, 0, 5)\r\nMW3.SetLED(MyDevice, 3001, 0)\r\nMW3.SetLED(MyDevice, 3002, 1)");
			Assert.Equal(new[] {
				"00 B3 07 00 00 00 00 00 00",	// red LED off
				"00 B3 06 01 00 00 00 00 00",	// green LED on
				"00 BB 0A 14 00 00 00 00 00",	// backlight intensity of the two banks
				"00 ED 06 02 59 30 48 69 03",	// "Hi" on the LCD's first page
				"00 A7 01 00 00 00 00 00 00",	// beeper
				"00 B5 22 01 00 00 00 00 00",	// red backlight of key 3 (index 34)
				"00 B6 00 05 00 00 00 00 00",	// rows 1 and 3 of bank 0
				"00 BA 00 00 00 00 00 00 00",	// green off,
				"00 BA 80 00 00 00 00 00 00" },	// red on
				Press(xkd, 1001));
		}

		[Fact]
		public void KeysSentThroughTheDeviceGoAsKeyboardReports()
		{
			XKDevice xkd = Load("MW3.sendReflectorHidCode(MyDevice, \"4:1,4:0\")");
			Assert.Equal(new[] { "00 C9 00 00 04 00 00 00 00", "00 C9 00 00 00 00 00 00 00" }, Press(xkd, 1001));
		}

		[Fact]
		public void GameControllerCallsSendItsReports()
		{
			XKDevice xkd = Load("MW3.sendJoystickReset(MyDevice)\r\nMW3.sendJoystickButton(MyDevice, 2, 1)\r\nMW3.sendJoystickX(MyDevice, 5)\r\nMW3.sendJoystickY(MyDevice, -5)\r\nMW3.sendJoystickHat(MyDevice, 3)");
			Assert.Equal(new[] {
				"00 CB 00 00 00 00 00 08 00",
				"00 CB 00 00 00 00 00 08 02",
				"00 CB 05 00 00 00 00 08 02",
				"00 CB 05 FB 00 00 00 08 02",
				"00 CB 05 FB 00 00 00 02 02" },
				Press(xkd, 1001));
		}

		[Fact]
		public void MouseAndTextCallsActOnTheDisplay()
		{
			string touched = Path.Combine(Path.GetTempPath(), "scriptapitests-" + Guid.NewGuid().ToString("N"));
			using (Form form = new Form() { StartPosition = FormStartPosition.Manual, Location = new Point(0, 0) })
			{
				Button button = new Button() { Location = new Point(10, 10) };
				TextBox text = new TextBox() { Location = new Point(10, 60) };
				int clicks = 0;
				button.Click += (sender, e) => clicks++;
				form.Controls.AddRange(new Control[] { button, text });
				form.Show();
				Point center = button.PointToScreen(new Point(button.Width / 2, button.Height / 2));
				XKDevice xkd = Load("MW3.MouseMoveAbsoluteHW(" + (center.X - 5) + ", " + (center.Y - 5) + ")\r\nMW3.MouseMoveRelative(5, 5)\r\n" +
						"MW3.sendMouseClick(\"Left\", True)\r\nMW3.sendMouseClick(\"Left\", False)",
					"MW3.sendUnicodeString(\"ab!\")\r\nMW3.RawHWMacro(\"FC 02 B4 01 06 FE 06\")",
					"MW3.RunApp(\"touch\", \"" + touched + "\")");

				Press(xkd, 1001);
				for (int i = 0; i < 50 && clicks == 0; i++)
				{
					Application.DoEvents();
					Thread.Sleep(20);
				}
				Assert.Equal(center, PIMouse.Position);
				Assert.Equal(1, clicks);

				text.Focus();
				Press(xkd, 1002);
				for (int i = 0; i < 50 && text.Text != "ab!c"; i++)
				{
					Application.DoEvents();
					Thread.Sleep(20);
				}
				Assert.Equal("ab!c", text.Text);
			}
			Press(MW.GetXKDevice(FormMain.XKdevices, 1300, 1, true), 1003);
			for (int i = 0; i < 50 && !File.Exists(touched); i++)
			{
				Thread.Sleep(20);
			}
			Assert.True(File.Exists(touched));
			File.Delete(touched);
		}

		[Fact]
		public void TimersRaiseTheScriptsKeyEventsLater()
		{
			XKDevice xkd = Load("MW3.SendPieMsg(MyDevice, 1002, 0, True, 100)",
				"MW3.SetRedLED(MyDevice, 1)",
				"MW3.CreateTimer(MyDevice, 1003, Nothing, 100, 50)\r\nMW3.SetFlashFrequency(MyDevice, TimerCounter)");
			int before = Reports().Length;
			Assert.Empty(Press(xkd, 1001));
			Assert.True(Written("00 B3 07 01", before));

			// While the key stays pressed its press comes again, counted.
			XKButton key = MW.GetXKButton(xkd, (ushort)1003);
			key.BS = ButtonState.Pressed;
			before = Reports().Length;
			Assert.Equal(new[] { "00 B4 00 00 00 00 00 00 00" }, Press(xkd, 1003));
			Assert.True(Written("00 B4 02", before));
			key.BS = ButtonState.Released;
			for (int i = 0; i < 100 && TimerPool.TimerExists("1300/-1/1/1003"); i++)
			{
				Thread.Sleep(20);
			}
			Assert.False(TimerPool.TimerExists("1300/-1/1/1003"));
		}

		/// <summary>
		/// Waits up to 2 s for a report starting with report after the first lines of the output.
		/// </summary>
		static bool Written(string report, int after)
		{
			for (int i = 0; i < 100 && !Reports().Skip(after).Any(r => r.StartsWith(report)); i++)
			{
				Thread.Sleep(20);
			}
			return Reports().Skip(after).Any(r => r.StartsWith(report));
		}

		[Fact]
		public void LoadAndUnloadAssemblyChangeThePluginsAndReloadTheScript()
		{
			string plugin = typeof(Interfaces.HW).Assembly.Location;
			XKDevice xkd = Load("MW3.LoadAssembly(MyDevice, \"" + plugin + "\")", "MW3.UnloadAssembly(MyDevice, \"" + plugin + "\")", "", "MW3.SetGreenLED(MyDevice, 2)");
			Assert.Equal(new[] { "00 B3 06 02 00 00 00 00 00" }, Press(xkd, 1001));
			Assert.Contains(plugin, FormMain.Plugins.Select(p => p.AssemblyPath));
			Assert.Equal(new[] { "00 B3 06 02 00 00 00 00 00" }, Press(xkd, 1002));
			Assert.DoesNotContain(plugin, FormMain.Plugins.Select(p => p.AssemblyPath));
		}

		[Fact]
		public void OldScriptsAreConvertedAtStartIntoTheDeviceFolderAndCompile()
		{
			// The runtime started with a 3.0 script at the top of its scripts folder.
			Assert.NotNull(RuntimeTests.Runtime);
			Assert.False(File.Exists(Path.Combine(MW.MyScriptsPath, "Script_1300_42.mw3")));
			string converted = File.ReadAllText(Path.Combine(MW.MyScriptsPath, "KP-12", "Script_1300_42.mw3"), Encoding.Unicode);
			Assert.Contains("'<Keys[a↓a↑]>\r\nMW3.sendScanCode(\"30:1,30:0\")\r\n'</Keys[a↓a↑]>\r\nMW3.RunApp(\"xterm\",\"\")", converted);
			Assert.Empty(FormMain.CompileScript(converted).Errors);
		}

		[Fact]
		public void OldScriptsWhoseFirstLineIsAKeyTagAreConvertedToo()
		{
			Assert.NotNull(RuntimeTests.Runtime);
			string tagged = "'<\"a\">\r\nMW3.sendScanCode(\"30:1,30:0\")\r\n'</\"a\">\r\n";
			string converted = "'<Keys[a↓a↑]>\r\nMW3.sendScanCode(\"30:1,30:0\")\r\n'</Keys[a↓a↑]>\r\n";
			// At start, from the top of the scripts folder into the model's folder.
			File.WriteAllText(Path.Combine(MW.MyScriptsPath, "Script_1300_43.mw3"), tagged, Encoding.Unicode);
			typeof(FormMain).Assembly.GetType("MW3r.ScrConvert").GetMethod("ConvertMW30Scripts").Invoke(null, null);
			string moved = Path.Combine(MW.MyScriptsPath, "KP-12", "Script_1300_43.mw3");
			Assert.StartsWith(converted, File.ReadAllText(moved, Encoding.Unicode));
			// A device's script, as the editor has it converted.
			XKDevice xkd = MW.GetXKDevice(FormMain.XKdevices, 1300, 1, true);
			string source = xkd.ScriptSource, path = xkd.ScriptPath;
			xkd.ScriptSource = tagged + source;
			xkd.ScriptPath = moved;
			try
			{
				new MW3rPipe().PattiConvertMW3Scripts(xkd);
				Assert.StartsWith(converted, xkd.ScriptSource);
			}
			finally
			{
				xkd.ScriptSource = source;
				xkd.ScriptPath = path;
				File.Delete(moved);
			}
		}

		[Fact]
		public void EnumerationFromAScriptRunsOnTheFormsThreadAndFindsTheRunningDeviceAgainAsItself()
		{
			XKDevice xkd = Load("MW3.EnumerateXKDevices()");
			int before = Reports().Length;
			// The form's window is made on this thread, which pumps its messages as the runtime's does.
			Assert.NotEqual(IntPtr.Zero, RuntimeTests.Runtime.Handle);
			ToolStrip menu = RuntimeJobsTests.Private<ToolStrip>(RuntimeTests.Runtime, "contextMenuStripSysTray");
			bool added = false, offThread = false;
			ToolStripItemEventHandler onAdded = (sender, e) =>
			{
				added = true;
				offThread |= RuntimeTests.Runtime.InvokeRequired;
			};
			menu.ItemAdded += onAdded;
			// A unit ID conflict would open its dialog: it is noted and its suggestion taken.
			bool conflict = false;
			var timer = new System.Windows.Forms.Timer { Interval = 50 };
			timer.Tick += (sender, e) =>
			{
				foreach (Form box in Application.OpenForms.OfType<UIDArbitrator>().ToArray())
				{
					conflict = true;
					((Button)box.Controls.Find("buttonOK", true)[0]).PerformClick();
				}
			};
			timer.Start();
			try
			{
				// The key's script runs on a thread of its own, as on a key press.
				Thread key = new Thread(new ScriptAction(xkd, 1001, true, null, null, 0).DoWork);
				key.Start();
				RuntimeJobsTests.WaitFor(() => !key.IsAlive && added);
			}
			finally
			{
				timer.Stop();
				menu.ItemAdded -= onAdded;
				RuntimeJobsTests.DestroyHandle();
			}
			Assert.False(offThread);
			Assert.False(conflict);
			Assert.Single(FormMain.GetDevicesFromSysTray(), d => d.StartsWith("XKDevice|KP-12|1300|1|0|"));
			Assert.DoesNotContain(Reports().Skip(before), r => r.StartsWith("00 BD"));
			Assert.NotNull(MW.GetXKDevice(FormMain.XKdevices, 1300, 1, true).ScriptInterface);
		}
	}
}

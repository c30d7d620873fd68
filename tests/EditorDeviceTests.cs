using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MWLib;
using Xunit;
using Button = System.Windows.Forms.Button;

namespace Tests
{
	/// <summary>
	/// The editor's device menu jobs, clicked in the editor started on the runtime's stub device
	/// KP-12, whose replies file holds the device's memory (see tests/data/devices/KP-12/replies).
	/// </summary>
	public class EditorDeviceTests : IClassFixture<EditorDeviceTests.Editor>
	{
		static string Output
		{
			get { return Path.Combine(RuntimeTests.DevicesDir, "KP-12", "output"); }
		}

		/// <summary>
		/// One editor for the tests of this class: under mono the runtime's pipe now and then
		/// refuses a call that follows another too closely, as the calls of an editor's start do.
		/// </summary>
		public class Editor : IDisposable
		{
			Form form;
			Thread ui;

			/// <summary>
			/// Runs the step on the editor's window thread with the device's output emptied first;
			/// starts the editor when there is none (changing the unit ID or endpoints closes it).
			/// With hw the step runs in hardware resident mode, which the device memory items serve.
			/// </summary>
			internal void Run(Action<Form> step, bool hw = false)
			{
				if (form == null || form.IsDisposed)
					form = EditorTests.StartEditor(out ui);
				File.WriteAllText(Output, "");
				form.Invoke(new Action(() =>
				{
					if (hw)
						EditorTests.Item(form, "hwResidentModeToolStripMenuItem").PerformClick();
					try
					{
						step(form);
					}
					finally
					{
						if (hw)
							EditorTests.Item(form, "swModeToolStripMenuItem").PerformClick();
					}
				}));
			}

			/// <summary>
			/// Closes the editor. The runtime's pipe takes its next call once the editor's last
			/// pipe connection is closed, which mono leaves to the garbage collector.
			/// </summary>
			public void Dispose()
			{
				if (form != null && !form.IsDisposed)
					form.Invoke(new Action(form.Close));
				if (ui != null)
					Assert.True(ui.Join(10000));
				GC.Collect();
				GC.WaitForPendingFinalizers();
			}
		}

		readonly Editor fixture;

		public EditorDeviceTests(Editor fixture)
		{
			this.fixture = fixture;
		}

		static T Field<T>(Form editor, string name)
		{
			return (T)typeof(MW3g.FormMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(editor);
		}

		/// <summary>
		/// Answers the next window titled title once it shows (on this thread's message loop), by
		/// clicking its button reading text, after an optional step on the window. Stopping the
		/// timer returned gives up waiting.
		/// </summary>
		internal static System.Windows.Forms.Timer Answer(string title, string text, Action<Form> before = null)
		{
			var timer = new System.Windows.Forms.Timer { Interval = 100 };
			timer.Tick += (s, e) =>
			{
				Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Text == title);
				if (box == null)
					return;
				timer.Stop();
				before?.Invoke(box);
				Buttons(box).First(b => b.Text.Replace("&", "") == text).PerformClick();
			};
			timer.Start();
			return timer;
		}

		static IEnumerable<Button> Buttons(Control control)
		{
			return control.Controls.OfType<Button>().Concat(control.Controls.Cast<Control>().SelectMany(Buttons));
		}

		/// <summary>
		/// Puts the script back as it was before the read (its backup), in the editor too, and has
		/// the runtime load it.
		/// </summary>
		static void RestoreScript(XKDevice xd)
		{
			xd.ScriptSource = MW.GetScriptSource(xd.ScriptPath + "bk");
			MW.ScriptFileWrite(xd.ScriptPath, false, System.Text.Encoding.Unicode, xd.ScriptSource);
			MW3g.FormMain.MW3rProxy.UpdateSelectedDevice(xd, true);
		}

		/// <summary>
		/// Device memory by address from hex reports: the address at bytes at, at + 1 (low byte
		/// first), the data from at + 2 (count bytes, or up to the end).
		/// </summary>
		static byte[] Memory(IEnumerable<string> reports, int at, bool counted)
		{
			byte[] memory = new byte[4096];
			foreach (string report in reports)
			{
				byte[] b = report.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(h => Convert.ToByte(h, 16)).ToArray();
				int count = counted ? b[at - 1] : b.Length - at - 2;
				Array.Copy(b, at + 2, memory, b[at] + (b[at + 1] << 8), count);
			}
			return memory;
		}

		static byte[] DeviceMemory()
		{
			IEnumerable<string> replies = File.ReadAllLines(Path.Combine(RuntimeTests.DevicesDir, "KP-12", "replies"))
				.Where(l => l.StartsWith("00 BF")).Select(l => l.Substring(l.IndexOf("=>") + 2));
			return Memory(replies, 4, true);
		}

		/// <summary>
		/// Runs the step with the device's memory as change makes it, which its memory read then
		/// sends, 27 bytes a report; the replies are put back afterwards.
		/// </summary>
		static void WithMemory(Action<byte[]> change, Action step)
		{
			Assert.NotNull(RuntimeTests.Runtime);
			string path = Path.Combine(RuntimeTests.DevicesDir, "KP-12", "replies");
			string[] replies = File.ReadAllLines(path);
			byte[] memory = DeviceMemory();
			change(memory);
			File.WriteAllLines(path, replies.Where(l => !l.StartsWith("00 BF")).Concat(Enumerable.Range(0, (memory.Length + 26) / 27).Select(r =>
			{
				byte[] data = memory.Skip(27 * r).Take(27).ToArray();
				return "00 BF 00 00 00 10 => 00 01 BF " + BitConverter.ToString(new[] { (byte)data.Length, (byte)(27 * r), (byte)(27 * r >> 8) }.Concat(data).ToArray()).Replace('-', ' ');
			})));
			try
			{
				step();
			}
			finally
			{
				File.WriteAllLines(path, replies);
			}
		}

		/// <summary>
		/// Puts the press macro (hex) of the key with that scan code at address, in layer 1.
		/// </summary>
		static void Put(byte[] memory, int scanCode, int address, string press)
		{
			byte[] bytes = press.Split(' ').Select(h => Convert.ToByte(h, 16)).ToArray();
			memory[2 * scanCode] = (byte)address;
			memory[2 * scanCode + 1] = (byte)(address >> 8);
			memory[address] = (byte)bytes.Length;
			memory[address + 1] = 0;
			bytes.CopyTo(memory, address + 2);
		}

		[Fact]
		public void ReadDeviceMakesTheDevicesMacrosBlockersAndLargeKeysTheScriptsAndListsThem()
		{
			XKDevice xd = null;
			string script = null;
			string[] press = null;
			fixture.Run(editor =>
			{
				xd = Field<XKDevice>(editor, "xd");
				Answer("Confirm", "Read Device");
				EditorTests.Item(editor, "ReadDevicetoolStripMenuItem").PerformClick();
				script = File.ReadAllText(xd.ScriptPath, System.Text.Encoding.Unicode);
				try
				{
					EditorTests.Item(editor, "hwResidentModeToolStripMenuItem").PerformClick();
					press = EditorTests.Find<DataGridView>(editor, "dgwList").Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[1].Value).ToArray();
				}
				finally
				{
					RestoreScript(xd);
				}
			}, true);

			List<Macro> key1 = xd.XKControl.XKbutton[0].MacroHW_scr;
			Assert.Equal("04 FE 04 05 FE 05", Assert.Single(key1).Hex);
			Assert.Equal("Layer_1", key1[0].Layer.DisplayName);
			Assert.Equal(MacroState.Press, key1[0].MacroState);
			Assert.Equal("ab", key1[0].MacroElements[0].Description);
			Assert.Equal(new[] { "1", "Device LED Green" }, xd.XKControl.XKbutton[1].MacroHW_scr.Select(m => m.MacroElements[0].Description));
			Assert.Equal(new[] { "", "-m1m-", "-m1-", "" }, xd.XKControl.XKbutton.Skip(7).Take(4).Select(b => b.MultiKey));
			Assert.Equal(11, xd.XKControl.XKbutton.FindIndex(b => b.Blocked && b.BlockedHW));
			Assert.Contains("'<ab>", script);
			Assert.Contains("HW.SetLED(\"green\")", script);
			Assert.Contains("Case 1012 'Button 12 -blocked-", script);
			Assert.Contains("Case 1009 'Button 9 -m1m-", script);
			Assert.Equal(new[] { "ab", "1", "", "" }, press.Take(4));
		}

		/// <summary>
		/// Key 3 releases the left button and then types a; key 4 types a, has a byte that is no
		/// key (03) and types b, so the whole macro is one raw step.
		/// </summary>
		[Fact]
		public void ReadDeviceDecodesAButtonReleaseBeforeAKeyAndAMacroWithAByteThatIsNoKey()
		{
			XKDevice xd = null;
			WithMemory(memory =>
			{
				Put(memory, 2, 0x300, "FE F0 00 04 FE 04");
				Put(memory, 3, 0x310, "04 FE 04 03 05 FE 05");
			}, () => fixture.Run(editor =>
			{
				xd = Field<XKDevice>(editor, "xd");
				Answer("Save As", "Cancel");
				EditorTests.Item(editor, "hWMacrosToFileToolStripMenuItem").PerformClick();
			}, true));

			Func<int, IEnumerable<string>> steps = k => xd.XKControl.XKbutton[k].MacroHW_dev.Single().MacroElements.Select(me => me.CustomMacro.Single());
			Assert.Equal(new[] { "HW.sendMouseClick(\"Left\",false)", "HW.sendScanCode(\"30:1,30:0\")" }, steps(2));
			Assert.Equal(new[] { "HW.RawHWMacro(\"04 FE 04 03 05 FE 05\")" }, steps(3));
		}

		[Fact]
		public void WriteToDeviceWritesTheScriptsMacrosBackIntoTheDeviceMemory()
		{
			fixture.Run(editor =>
			{
				XKDevice xd = Field<XKDevice>(editor, "xd");
				Answer("Confirm", "Read Device");
				EditorTests.Item(editor, "ReadDevicetoolStripMenuItem").PerformClick();
				RestoreScript(xd);
				File.WriteAllText(Output, "");
				Answer("Write to Device", "OK");
				EditorTests.Item(editor, "WriteTotoolStripMenuItem").PerformClick();
			}, true);

			string[] output = File.ReadAllLines(Output);
			Assert.Contains(output, l => l.StartsWith("00 F8 00 00 00"));
			Assert.Equal(DeviceMemory(), Memory(output.Where(l => l.StartsWith("00 BC")), 2, false));
		}

		/// <summary>
		/// Fifteen press macros of 80 characters (240 bytes each, 242 with their lengths) from
		/// address 512: the last starts at 3900, inside the 4096 bytes, and ends past them.
		/// </summary>
		[Fact]
		public void WriteToDeviceWritesNothingWhenTheLastMacroRunsPastTheMemory()
		{
			bool limit = false;
			fixture.Run(editor =>
			{
				XKDevice xd = Field<XKDevice>(editor, "xd");
				string script = xd.ScriptSource;
				MethodInfo construct = typeof(MW3g.FormMain).GetMethod("ConstructScript", BindingFlags.NonPublic | BindingFlags.Instance);
				try
				{
					for (int i = 0; i < 15; i++)
					{
						XKButton xkb = xd.XKControl.XKbutton[i % 12];
						if (i < 12)
							xkb.MacroHW_scr = new List<Macro>();
						xkb.MacroHW_scr.Add(new Macro { Layer = new Layer("Layer_" + (1 + i / 12), "Layer_" + (1 + i / 12)), MacroState = MacroState.Press,
							MacroElements = { new MacroElement { Description = "a", isTextMacro = true, Text = new string('a', 80) } } });
						construct.Invoke(editor, new object[] { xkb });
					}
					var written = Answer("Write to Device", "OK");
					var over = Answer("Memory Limitation", "OK", box => limit = true);
					EditorTests.Item(editor, "WriteTotoolStripMenuItem").PerformClick();
					written.Stop();
					over.Stop();
				}
				finally
				{
					xd.ScriptSource = script;
					typeof(MW3g.FormMain).GetMethod("ReloadDevice", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, null);
				}
			}, true);

			Assert.True(limit);
			Assert.DoesNotContain(File.ReadAllLines(Output), l => l.StartsWith("00 BC"));
		}

		[Fact]
		public void HWMacrosToFileSavesTheDecodedMacrosOfTheDevice()
		{
			string folder = Path.Combine(Path.GetTempPath(), "editordevicetests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			fixture.Run(editor =>
			{
				Field<SaveFileDialog>(editor, "saveFileDialog1").InitialDirectory = folder;
				Answer("Save As", "Save");
				EditorTests.Item(editor, "hWMacrosToFileToolStripMenuItem").PerformClick();
			}, true);

			string[] lines = File.ReadAllLines(Path.Combine(folder, "HWMacros_1300_1.txt"));
			Assert.Equal("Button 1\tLayer_1\tPress\tab\t04 FE 04 05 FE 05", lines[0]);
			Assert.Equal("Button 2\tLayer_1\tRelease\tDevice LED Green\tFC 02 BA 40", lines[2]);
			Assert.Equal(new[] { "Button 9\tLarge key -m1m-", "Button 10\tLarge key -m1-", "Button 12\tBlocked" }, lines.Skip(3));
		}

		[Fact]
		public void ResetToFactoryDefaultsWritesTheDeviceAnewWithoutBlockersAndLargeKeys()
		{
			XKDevice xd = null;
			fixture.Run(editor =>
			{
				xd = Field<XKDevice>(editor, "xd");
				xd.XKControl.XKbutton[11].Blocked = true;
				xd.XKControl.XKbutton[8].MultiKey = "-m1m-";
				Answer("Reset To Factory Defaults", "OK");
				EditorTests.Item(editor, "resetToFactoryDefaultsToolStripMenuItem").PerformClick();
			});

			string[] output = File.ReadAllLines(Output);
			Assert.Contains(output, l => l.StartsWith("00 F8 00 00 00"));
			// The whole address table: 256 entries of 2 bytes, 16 a report.
			Assert.Equal(16, output.Count(l => l.StartsWith("00 BC") && Convert.ToInt32(l.Substring(9, 2) + l.Substring(6, 2), 16) < 512));
			Assert.DoesNotContain(xd.XKControl.XKbutton, b => b.Blocked || b.BlockedHW || b.MultiKey != "" || b.MultiKeyHW != "");
		}

		[Fact]
		public void AfterTheRuntimesListMovesTheDeviceToAnotherDevIDItsBacklightIsWrittenToIt()
		{
			// The runtime's list as its enumeration sends it to the editor it started, handed to the
			// editor's pipe service (an editor of the tests has no pipe of its own after the first).
			Action send = () => new MW3g.MW3gPipe().DeviceListUpdate(MW3r.FormMain.XKdevices
				.Select(d => new DevItem(d.DeviceName, d.PID, d.UID, d.DevID, d.DeviceModeDisplay)).ToList());
			// A unit enumerated before KP-12 gives it DevID 1.
			string folder = RuntimeJobsTests.Plug("A-KP-12", 4);
			int devID = -1;
			string[] output;
			try
			{
				fixture.Run(editor =>
				{
					send();
					devID = Field<XKDevice>(editor, "xd").DevID;
					CheckBox bank = EditorTests.Find<CheckBox>(editor, "checkBoxBank1");
					bank.Checked = false;
					bank.Checked = true;
				});
				output = File.ReadAllLines(Output);
			}
			finally
			{
				RuntimeJobsTests.Unplug(folder, 4);
				fixture.Run(editor => send());
			}
			Assert.Equal(1, devID);
			// Command 182 for bank 0, all keys on.
			Assert.Contains(output, l => l.StartsWith("00 B6 00 FF"));
		}

		[Fact]
		public void UnitIDChangerWritesTheChosenUnitIDAndRestartsTheDevice()
		{
			fixture.Run(editor =>
			{
				Answer("Change Unit ID", "OK", box => ((ComboBox)box.Controls.Find("comboBox1", true)[0]).SelectedItem = "5");
				EditorTests.Item(editor, "unitIDChangerToolStripMenuItem").PerformClick();
			});

			string[] output = File.ReadAllLines(Output);
			Assert.StartsWith("00 BD 05 00", output[0]);
			Assert.StartsWith("00 EE 00", output[1]);
		}

		[Fact]
		public void SetFlashFrequencyHasTheRuntimeWriteTheChosenFrequency()
		{
			foreach (string frequency in new[] { "5", "200" })
			{
				fixture.Run(editor =>
				{
					Answer("Set Flash Frequency", "OK", box => ((ComboBox)box.Controls.Find("comboBox1", true)[0]).SelectedItem = frequency);
					EditorTests.Item(editor, "setFlashFrequencyToolStripMenuItem").PerformClick();
				});
				// Command 180 with the frequency.
				Assert.StartsWith("00 B4 " + byte.Parse(frequency).ToString("X2") + " 00", File.ReadAllLines(Output).Single());
			}
		}

		[Fact]
		public void EndpointsPIDChangerWritesTheIndexOfTheChosenMode()
		{
			fixture.Run(editor =>
			{
				Answer("Change PID & Endpoints", "OK");
				EditorTests.Item(editor, "endpointsPIDChangerToolStripMenuItem").PerformClick();
			});

			// Modes sorted by PID: 1300 (the device's), 1301 (the only other, offered).
			Assert.StartsWith("00 CC 01 00", File.ReadAllLines(Output)[0]);
		}

		[Fact]
		public void BlinkDeviceSwitchesTheGreenLedUntilSetLEDIsDisabled()
		{
			bool blinkEnabled = true;
			fixture.Run(editor =>
			{
				EditorTests.Item(editor, "BlinkDevicetoolStripMenuItem").PerformClick();
				Thread.Sleep(1500);
				EditorTests.Item(editor, "disableSetLEDToolStripMenuItem").PerformClick();
				blinkEnabled = EditorTests.Item(editor, "BlinkDevicetoolStripMenuItem").Enabled;
			});

			// A tick under way when the blinking stops still ends; none comes after.
			Thread.Sleep(600);
			string[] leds = File.ReadAllLines(Output);
			Assert.False(blinkEnabled);
			Assert.All(leds, l => Assert.StartsWith("00 BA", l));
			// Byte 2 holds the LEDs that are on; 0x40 is the green one.
			Assert.Contains(leds, l => (Convert.ToByte(l.Substring(6, 2), 16) & 0x40) != 0);
			Assert.Contains(leds, l => (Convert.ToByte(l.Substring(6, 2), 16) & 0x40) == 0);
			Thread.Sleep(600);
			Assert.Equal(leds.Length, File.ReadAllLines(Output).Length);
		}

		[Fact]
		public void GetDeviceFoldersCopiesTheDeviceFoldersIntoTheChosenFolder()
		{
			string folder = Path.Combine(Path.GetTempPath(), "editordevicetests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			fixture.Run(editor =>
			{
				Field<FolderBrowserDialog>(editor, "folderBrowserDialog1").SelectedPath = folder;
				Answer("Browse For Folder", "OK");
				EditorTests.Item(editor, "getDeviceFoldersToolStripMenuItem").PerformClick();
			});

			Assert.True(File.Exists(Path.Combine(folder, "Devices", "KP-12", "KP-12.xml")));
			Assert.True(File.Exists(Path.Combine(folder, "Devices", "KP-12", "device.png")));
		}
	}
}

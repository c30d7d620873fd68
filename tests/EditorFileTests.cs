/*
 * Drives the editor's File menu, mode items and script description edit end to end on the
 * runtime's device. Each test writes a script for the device, starts the editor window on its own
 * STA thread with its runtime proxy routed to an in-process channel, and clicks menu items on the
 * editor's UI thread. It then checks the script file, the runtime's copy of the script and the
 * editor's device. Dialogs that a click opens are answered by a timer set up just before the
 * click. WithEditor puts the original script back and reloads the device afterwards, so each test
 * starts from the script the device had.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using ControlLib;
using MWLib;
using Xunit;
using Button = System.Windows.Forms.Button;

namespace Tests
{
	/// <summary>
	/// The editor's File menu, mode switch and script description on the runtime's stub device,
	/// through the menu items and buttons as a user clicks them.
	/// </summary>
	public class EditorFileTests
	{
		static XKDevice RuntimeDevice
		{
			get
			{
				// Asserting first makes a test fail on the assertion, not on a null reference,
				// when the runtime is not up; the device is looked up anew in the runtime's list
				// on each access.
				Assert.NotNull(RuntimeTests.Runtime);
				return MW.GetXKDevice(MW3r.FormMain.XKdevices, 1300, 1, true);
			}
		}

		static XKDevice EditorDevice(Form editor)
		{
			// Reads the editor's private field xd by reflection: the editor's own device object,
			// which tests check alongside RuntimeDevice.
			return (XKDevice)typeof(MW3g.FormMain).GetField("xd", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(editor);
		}

		/// <summary>
		/// The script with lines added to the press of key 1001 and, when given, a hardware macro
		/// of the key.
		/// </summary>
		static string ScriptWith(string script, string[] press, params string[] hw)
		{
			List<string> lines = Util.SplitScrLines(script);
			// Press lines go two lines below the first line whose trimmed text starts with "Case
			// 1001", indented four tabs, and hw lines go right below it. Inserting the press lines
			// first matters: with lines [Case, X, Y], press goes between X and Y, then hw at i + 1
			// pushes both down to give [Case, hw, X, press, Y]. In the reverse order the press
			// lines would land inside the hw lines.
			int i = lines.FindIndex(l => l.Trim().StartsWith("Case 1001"));
			lines.InsertRange(i + 2, press.Select(l => "\t\t\t\t" + l));
			lines.InsertRange(i + 1, hw);
			return MW.ScriptLinesToString(lines);
		}

		static void WriteScript(string path, string text)
		{
			// Every script these tests write goes through here as UTF-16, the encoding
			// EditorKeyTests.Case reads the file back with.
			MW.ScriptFileWrite(path, false, Encoding.Unicode, text);
		}

		/// <summary>
		/// Answers the dialogs the next step opens, in turn: "btnN" clicks that button of a
		/// MyMessageBox ("btnN=x" first picks x in its list or types x into its text box; "close"
		/// closes it as its caption does), a path is typed into a file dialog and opened or saved.
		/// </summary>
		static void Answer(params string[] answers)
		{
			// One answer is taken per dialog found, in order, so the answers must be listed in the
			// order the step opens its dialogs.
			Queue<string> queue = new Queue<string>(answers);
			// Dialogs already answered are remembered, so a dialog still visible while it closes
			// is not given the next answer.
			List<Form> answered = new List<Form>();
			// A Windows Forms timer ticks on the thread that starts it. Answer must therefore be
			// called on the editor's UI thread before the click. The modal dialog the click opens
			// runs a message loop that still delivers these ticks.
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
			timer.Tick += (s, e) =>
			{
				// Only visible MyMessageBox forms and forms whose type is named DialogForm are
				// taken. The file dialogs are recognised by that type name alone.
				Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && !answered.Contains(f) && (f is MyMessageBox || f.GetType().Name == "DialogForm"));
				if (dialog == null)
					return;
				answered.Add(dialog);
				string answer = queue.Dequeue();
				// The timer stops once the last answer is taken, so any later dialog goes
				// unanswered.
				if (queue.Count == 0)
					timer.Stop();
				List<Control> controls = All(dialog).ToList();
				if (dialog is MyMessageBox)
				{
					// Splits at the first '=' only. "btn3=Keys for the test" gives the button btn3
					// and the text "Keys for the test". An answer without '=' is a bare button
					// name.
					string[] parts = answer.Split(new[] { '=' }, 2);
					ComboBox list = (ComboBox)dialog.Controls.Find("comboBox1", true)[0];
					// The value goes into comboBox1 when that list is shown, otherwise into
					// textboxInput2. For example, "btn3=Script_1300_7" picks that script in the
					// Assign list.
					if (parts.Length > 1 && list.Visible)
						list.SelectedItem = parts[1];
					else if (parts.Length > 1)
						dialog.Controls.Find("textboxInput2", true)[0].Text = parts[1];
					// "close" is compared with the whole answer, so it never reaches the button
					// lookup.
					if (answer == "close")
						dialog.Close();
					else
						((Button)dialog.Controls.Find(parts[0], true)[0]).PerformClick();
				}
				else
				{
					// The path is typed into the first editable (DropDown) combo box, which is the
					// file name box. The first button labelled Open or Save then confirms it.
					controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = answer;
					controls.OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
				}
			};
			timer.Start();
		}

		/// <summary>
		/// Depth-first and lazy: each control is yielded before its children.
		/// </summary>
		static IEnumerable<Control> All(Control control)
		{
			foreach (Control c in control.Controls)
			{
				yield return c;
				foreach (Control d in All(c))
					yield return d;
			}
		}

		static void Click(Form editor, string menuItem)
		{
			// PerformClick runs the handler at once on the calling thread, so callers wrap this in
			// editor.Invoke.
			EditorTests.Item(editor, menuItem).PerformClick();
		}

		/// <summary>
		/// The editor's channel to the runtime within this process: a call goes to the runtime's
		/// service with its arguments and result copied, as the pipe copies them. (Under mono the
		/// named pipe resets now and then a call that closely follows another.)
		/// </summary>
		class RuntimeChannel : RealProxy
		{
			/// <summary>
			/// A single service instance serves every call made through one channel.
			/// </summary>
			readonly MW3r.MW3rPipe runtime = new MW3r.MW3rPipe();

			/// <summary>
			/// The transparent proxy made from this channel implements IMacroWorks3r, and every
			/// interface call arrives in Invoke.
			/// </summary>
			public RuntimeChannel() : base(typeof(MW3g.IMacroWorks3r))
			{
			}

			public override IMessage Invoke(IMessage msg)
			{
				IMethodCallMessage call = (IMethodCallMessage)msg;
				// Arguments are copied before the call, so the service never holds the editor's
				// own objects.
				object[] args = call.Args.Select(Copy).ToArray();
				// The service method is matched by name and by the interface method's parameter
				// types, so an overload resolves to the one the editor called.
				MethodInfo method = typeof(MW3r.MW3rPipe).GetMethod(call.MethodName, call.MethodBase.GetParameters().Select(p => p.ParameterType).ToArray());
				object result = method.Invoke(runtime, args);
				// The result is copied. The argument array is copied again after the call and
				// handed back as out arguments, so by-reference parameters reach the caller as
				// copies too.
				return new ReturnMessage(Copy(result), args.Select(Copy).ToArray(), args.Length, call.LogicalCallContext, call);
			}

			static object Copy(object o)
			{
				// Null has no type to serialize, so it passes through as null.
				if (o == null)
					return null;
				// A round trip through DataContractSerializer for the object's runtime type gives
				// a deep copy. A type it cannot serialize throws here, and the editor's call fails
				// with it.
				DataContractSerializer serializer = new DataContractSerializer(o.GetType());
				MemoryStream stream = new MemoryStream();
				serializer.WriteObject(stream, o);
				// Rewinds so ReadObject reads from the start of what was written.
				stream.Position = 0;
				return serializer.ReadObject(stream);
			}
		}

		/// <summary>
		/// The editor window as program.Main shows it, on the runtime of this process.
		/// </summary>
		static Form StartEditor(out Thread ui)
		{
			Assert.NotNull(RuntimeTests.Runtime);
			// Set before the form is constructed, so the editor's constructor already reaches the
			// runtime through the copying channel.
			MW3g.FormMain.MW3rProxy = (MW3g.IMacroWorks3r)new RuntimeChannel().GetTransparentProxy();
			Form form = null;
			// The editor gets its own STA thread and message loop, because the test thread blocks
			// while waiting on it.
			ui = new Thread(() =>
			{
				// This process's id is passed as the editor's argument.
				form = new MW3g.FormMain(new[] { System.Diagnostics.Process.GetCurrentProcess().Id.ToString() });
				Application.Run(form);
			});
			ui.SetApartmentState(ApartmentState.STA);
			ui.Start();
			// form stays null until the UI thread constructs it. Polling lasts up to 600 × 100 ms,
			// about a minute.
			for (int i = 0; i < 600 && !EditorTests.Shown(form); i++)
				Thread.Sleep(100);
			return EditorTests.Detached(form);
		}

		/// <summary>
		/// Runs the test on an editor started on the runtime, on the device's script as given;
		/// afterwards the editor is closed and the script put back as it was.
		/// </summary>
		static void WithEditor(string script, Action<Form, Thread> test)
		{
			string path = RuntimeDevice.ScriptPath;
			// The original text is read before anything is written, so finally can put it back.
			string original = MW.GetScriptSource(path);
			// A null script rewrites the original text, so the file goes through the same writer
			// either way.
			WriteScript(path, script ?? original);
			// The runtime reloads the device from the file before the editor starts, so both begin
			// on the same script.
			new MW3r.MW3rPipe().UpdateSelectedDevice(RuntimeDevice, true);
			Thread ui;
			Form editor = StartEditor(out ui);
			try
			{
				test(editor, ui);
			}
			finally
			{
				// When the test has already closed the editor, its thread has ended and Invoke on
				// the closed form would throw, so this step is skipped.
				if (ui.IsAlive)
				{
					editor.Invoke(new Action(() =>
					{
						// Setting the editor's script to the file's text first leaves nothing
						// changed, so closing asks no save question that nobody would answer.
						EditorDevice(editor).ScriptSource = MW.GetScriptSource(path);
						editor.Close();
					}));
					// Waits at most 10 s, and the test does not fail if the thread outlives that.
					ui.Join(10000);
				}
				// The file and the runtime's device are restored even when the test throws.
				WriteScript(path, original);
				new MW3r.MW3rPipe().UpdateSelectedDevice(RuntimeDevice, true);
			}
		}

		[Fact]
		public void NewStartsTheScriptOverFromTheTemplate()
		{
			string macro = ScriptWith(RuntimeDevice.ScriptSource, new[] { "'<x>", "MW3.sendScanCode(\"45:1,45:0\")", "'</x>" });
			WithEditor(macro, (editor, ui) =>
			{
				editor.Invoke(new Action(() =>
				{
					// btn2 answers the question that New asks. Invoke returns only after the
					// handler and its dialog are done, so the file can be read right after.
					Answer("btn2");
					Click(editor, "newToolStripMenuItem");
				}));
				string script = MW.GetScriptSource(RuntimeDevice.ScriptPath);
				Assert.DoesNotContain("45:1", script);
				Assert.Contains("Dim MyDevice As Integer() = {1300, -1, 1}", script);
				// The template gives the device line with the device's numbers and the description
				// line, drops the added scan code, and leaves key 1001 without software macros.
				Assert.Contains("' Script Description: KP-12 key macros [MWTAG19]", script);
				Assert.Equal(script, RuntimeDevice.ScriptSource);
				Assert.Empty(MW.GetXKButton(EditorDevice(editor), 1001).MacroSW);
			});
		}

		[Fact]
		public void OpenMakesAnotherScriptTheDevicesScriptWithItsMacros()
		{
			string other = Path.Combine(Path.GetTempPath(), "editorfiletests-" + Guid.NewGuid().ToString("N") + ".mw3");
			string text = ScriptWith(RuntimeDevice.ScriptSource, new[] { "'<h>", "MW3.sendScanCode(\"35:1,35:0\")", "'</h>" },
				"\t\t'Layer_1\t[HWTAG1]", "\t\t'Press\t[HWTAG2]", "\t\t\t'<a>", "\t\t\tMW3.sendScanCode(\"30:1,30:0\")", "\t\t\t'</a>");
			// The opened file's device line names 5 where the device has 1. The expected result is
			// the unchanged text with 1, so opening rewrites that line to the device's own
			// numbers.
			WriteScript(other, text.Replace("{1300, -1, 1}", "{1300, -1, 5}"));
			WithEditor(null, (editor, ui) =>
			{
				editor.Invoke(new Action(() =>
				{
					Answer(other);
					Click(editor, "openToolStripMenuItem");
				}));
				Assert.Equal(text, MW.GetScriptSource(RuntimeDevice.ScriptPath));
				Assert.Equal(text, RuntimeDevice.ScriptSource);
				XKButton key = MW.GetXKButton(EditorDevice(editor), 1001);
				// The tagged lines under the press are parsed back into one key capture step,
				// "35:1,35:0" becoming the pairs {35,1} and {35,0}.
				MacroElement sw = key.MacroSW.Single(m => m.MacroState == MacroState.Press && m.Layer.Equals(Scope.LayerDefault_SW)).MacroElements.Single();
				Assert.True(sw.isKeycaptureMacro);
				Assert.Equal(new[] { new[] { 35, 1 }, new[] { 35, 0 } }, sw.ScanCodes);
				Macro hw = key.MacroHW_scr.Single();
				// The hw lines written by ScriptWith right under Case 1001 become the key's one
				// hardware macro, on Layer_1.
				Assert.Equal("Layer_1", hw.Layer.DisplayName);
				Assert.Equal(new[] { 30, 1 }, hw.MacroElements.Single().ScanCodes[0]);
				Assert.Equal("04 FE 04", hw.Hex);
			});
			File.Delete(other);
		}

		[Fact]
		public void ImportWithSaveCopyKeepsACopyAndLoadsTheScriptAndItsLegends()
		{
			string folder = Path.Combine(Path.GetTempPath(), "editorfiletests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			string other = Path.Combine(folder, "Other.mw3");
			string copy = Path.Combine(folder, "Copy.mw3");
			string before = RuntimeDevice.ScriptSource;
			string text = ScriptWith(before, new[] { "'<x>", "MW3.sendScanCode(\"45:1,45:0\")", "'</x>" });
			WriteScript(other, text);
			// The legend file is named after the imported script and sits beside it. After import
			// its content is expected in the legend file named after the device's script.
			File.WriteAllText(Path.Combine(folder, "Legends_Other.lgd"), "0_Text1Text=Hello\r\n");
			string legends = Path.Combine(Path.GetDirectoryName(RuntimeDevice.ScriptPath), "Legends_Script_1300_1.lgd");
			WithEditor(null, (editor, ui) =>
			{
				editor.Invoke(new Action(() =>
				{
					// Three dialogs, in order: btn3 chooses to keep a copy, the first file dialog
					// saves the current script as Copy.mw3, and the second opens Other.mw3.
					Answer("btn3", copy, other);
					Click(editor, "ImporttoolStripMenuItem");
				}));
				// The copy holds the script as it was before the import.
				Assert.Equal(before, MW.GetScriptSource(copy));
				Assert.Equal(text, MW.GetScriptSource(RuntimeDevice.ScriptPath));
				Assert.Equal(text, RuntimeDevice.ScriptSource);
				Assert.Equal("0_Text1Text=Hello\r\n", File.ReadAllText(legends));
				// The Labels tab shows them at once.
				Assert.Equal("Hello", (string)editor.Invoke(new Func<string>(() => ((MW3g.FormMain)editor).panellabels[0].lines[0, 0])));
			});
			// WithEditor restores only the script, so the legend file the import made is removed
			// here.
			File.Delete(legends);
			Directory.Delete(folder, true);
		}

		[Fact]
		public void SaveWritesTheScriptAndTheRuntimeRunsItsKeyMacro()
		{
			string marker = Path.Combine(Path.GetTempPath(), "editorfiletests-" + Guid.NewGuid().ToString("N"));
			WithEditor(null, (editor, ui) =>
			{
				// The key's press macro writes "pressed" to the marker file, so the file appearing
				// shows that the runtime compiled the saved script and ran the macro.
				string text = ScriptWith(RuntimeDevice.ScriptSource, new[] { "'<mark>", "System.IO.File.WriteAllText(\"" + marker + "\", \"pressed\")", "'</mark>" });
				editor.Invoke(new Action(() =>
				{
					EditorDevice(editor).ScriptSource = text;
					Click(editor, "SaveToolStripMenuItem");
				}));
				Assert.Equal(text, MW.GetScriptSource(RuntimeDevice.ScriptPath));
				Assert.Equal(text, RuntimeDevice.ScriptSource);

				// Key 1001 (byte 3, bit 0) pressed and released on the stub device.
				string rest = string.Join(" ", Enumerable.Repeat("00", 29));
				// Each line is one input report of 33 hex bytes: four given bytes and 29 zeros.
				// The first report sets the key's bit and the second clears it.
				File.AppendAllText(Path.Combine(RuntimeTests.DevicesDir, "KP-12", "input"), "00 01 00 01 " + rest + "\n00 01 00 00 " + rest + "\n");
				// Polls for the marker up to 100 × 100 ms.
				for (int i = 0; i < 100 && !File.Exists(marker); i++)
					Thread.Sleep(100);
				Assert.Equal("pressed", File.ReadAllText(marker));
			});
			File.Delete(marker);
		}

		[Fact]
		public void SaveAsWritesACopyAndLeavesTheDevicesScript()
		{
			string copy = Path.Combine(Path.GetTempPath(), "editorfiletests-" + Guid.NewGuid().ToString("N") + ".mw3");
			WithEditor(null, (editor, ui) =>
			{
				string before = MW.GetScriptSource(RuntimeDevice.ScriptPath);
				string text = ScriptWith(before, new[] { "'<x>", "MW3.sendScanCode(\"45:1,45:0\")", "'</x>" });
				editor.Invoke(new Action(() =>
				{
					EditorDevice(editor).ScriptSource = text;
					Answer(copy);
					Click(editor, "saveAsToolStripMenuItem");
					// The editor's script is set back within the same Invoke, right after the Save
					// As dialog has been answered.
					EditorDevice(editor).ScriptSource = before;
				}));
				Assert.Equal(text, MW.GetScriptSource(copy));
				// Save As writes only the chosen file; the device's script file keeps its text.
				Assert.Equal(before, MW.GetScriptSource(RuntimeDevice.ScriptPath));
			});
			File.Delete(copy);
		}

		[Fact]
		public void AssignMakesAScriptOfTheFolderTheDevicesScript()
		{
			// The script is placed in the device's script folder so the Assign list offers it. Its
			// device line names 7, and the device's script must end up as text with 1.
			string other = Path.Combine(Path.GetDirectoryName(RuntimeDevice.ScriptPath), "Script_1300_7.mw3");
			string text = ScriptWith(RuntimeDevice.ScriptSource, new[] { "'<x>", "MW3.sendScanCode(\"45:1,45:0\")", "'</x>" });
			WriteScript(other, text.Replace("{1300, -1, 1}", "{1300, -1, 7}"));
			try
			{
				WithEditor(null, (editor, ui) =>
				{
					editor.Invoke(new Action(() =>
					{
						Answer("btn3=Script_1300_7");
						Click(editor, "AssignScrtoolStripMenuItem");
					}));
					Assert.Equal(text, MW.GetScriptSource(RuntimeDevice.ScriptPath));
					Assert.Equal(text, RuntimeDevice.ScriptSource);
				});
			}
			finally
			{
				// The extra script is removed even when the test fails.
				File.Delete(other);
			}
		}

		[Fact]
		public void CloseAsksToSaveAChangedScriptAndLeavesTheRuntimeRunning()
		{
			WithEditor(null, (editor, ui) =>
			{
				string text = ScriptWith(RuntimeDevice.ScriptSource, new[] { "'<x>", "MW3.sendScanCode(\"45:1,45:0\")", "'</x>" });
				editor.Invoke(new Action(() =>
				{
					EditorDevice(editor).ScriptSource = text;
					Answer("btn4");
					// Neither btn4 nor closing the question box by its caption closes the editor,
					// which the live UI thread then shows.
					Click(editor, "CloseToolStripMenuItem");
					Answer("close");
					Click(editor, "CloseToolStripMenuItem");
				}));
				Assert.True(ui.IsAlive);
				editor.Invoke(new Action(() =>
				{
					// btn2 saves and closes. The thread must end within 10 s, the file must hold
					// the changed script, and the runtime's service host must still be open.
					Answer("btn2");
					Click(editor, "CloseToolStripMenuItem");
				}));
				Assert.True(ui.Join(10000));
				Assert.Equal(text, MW.GetScriptSource(RuntimeDevice.ScriptPath));
				Assert.Equal(text, RuntimeDevice.ScriptSource);
				Assert.Equal(System.ServiceModel.CommunicationState.Opened, MW3r.FormMain.MW3rHost.State);
			});
		}

		[Fact]
		public void ExitWithoutSavingLeavesTheScriptAsItWas()
		{
			WithEditor(null, (editor, ui) =>
			{
				string before = MW.GetScriptSource(RuntimeDevice.ScriptPath);
				editor.Invoke(new Action(() =>
				{
					EditorDevice(editor).ScriptSource = ScriptWith(before, new[] { "'<x>", "MW3.sendScanCode(\"45:1,45:0\")", "'</x>" });
					// btn3 answers the exit question without saving, so the file keeps its text.
					Answer("btn3");
					Click(editor, "exitToolStripMenuItem");
				}));
				Assert.True(ui.Join(10000));
				Assert.Equal(before, MW.GetScriptSource(RuntimeDevice.ScriptPath));
			});
		}

		[Fact]
		public void ModeSwitchRewritesTheScriptsDefaultMode()
		{
			WithEditor(null, (editor, ui) =>
			{
				string layer = null;
				bool readDevice = false;
				editor.Invoke(new Action(() =>
				{
					// HW resident mode writes its default mode line, selects Layer_1 in the layer
					// box and enables Read Device. Software mode writes its own line and disables
					// Read Device.
					Click(editor, "hwResidentModeToolStripMenuItem");
					layer = ((Layer)EditorTests.Find<ComboBoxEx>(editor, "comboBoxLayer").SelectedItem).DisplayName;
					readDevice = EditorTests.Item(editor, "ReadDevicetoolStripMenuItem").Enabled;
				}));
				Assert.Contains("' Default Mode: HWresident\r\n", MW.GetScriptSource(RuntimeDevice.ScriptPath));
				Assert.Equal("Layer_1", layer);
				Assert.True(readDevice);

				editor.Invoke(new Action(() =>
				{
					Click(editor, "swModeToolStripMenuItem");
					readDevice = EditorTests.Item(editor, "ReadDevicetoolStripMenuItem").Enabled;
				}));
				Assert.Contains("' Default Mode: Software\r\n", MW.GetScriptSource(RuntimeDevice.ScriptPath));
				Assert.False(readDevice);
			});
		}

		[Fact]
		public void ModeSwitchWithNoDeviceShownChangesTheMode()
		{
			WithEditor(null, (editor, ui) =>
			{
				bool hw = false;
				editor.Invoke(new Action(() =>
				{
					try
					{
						// An empty device list leaves no device shown. finally rebuilds the list
						// from the runtime's devices even if a click throws, so the editor shows
						// its devices again for WithEditor's cleanup.
						MW3g.FormMain.UpdateDevList(new List<DevItem>());
						Click(editor, "hwResidentModeToolStripMenuItem");
						hw = EditorTests.Item(editor, "hwResidentModeToolStripMenuItem").Checked;
						Click(editor, "swModeToolStripMenuItem");
					}
					finally
					{
						MW3g.FormMain.UpdateDevList(MW3r.FormMain.XKdevices.Select(d => new DevItem(d.DeviceName, d.PID, d.UID, d.DevID, d.DeviceModeDisplay)).ToList());
					}
				}));
				Assert.True(hw);
			});
		}

		/// <summary>
		/// Also for a script without the description line, which then gets it.
		/// </summary>
		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void ScriptDescriptionEditShowsInUnitDataAndIsWritten(bool withLine)
		{
			// For false, the regex drops the description line up to its tag and line end, so the
			// editor starts on a script without it. Null keeps the device's script.
			string script = withLine ? null : Regex.Replace(RuntimeDevice.ScriptSource, "' Script Description: .*\\[MWTAG19\\]\r\n", "");
			WithEditor(script, (editor, ui) =>
			{
				string name = null, desc = null;
				editor.Invoke(new Action(() =>
				{
					Click(editor, "UnitDataToolStripMenuItem");
					// Queued before the edit button is clicked, since the click blocks until the
					// box that takes the new description is answered.
					Answer("btn3=Keys for the test");
					EditorTests.Find<Button>(editor, "buttonScrInfoEdit").PerformClick();
					name = EditorTests.Find<Label>(editor, "labelScrName").Text;
					desc = EditorTests.Find<Label>(editor, "labelScrDesc").Text;
				}));
				Assert.Equal("Script: Script_1300_1.mw3", name);
				Assert.Equal("Script Description: Keys for the test", desc);
				Assert.Contains("' Script Description: Keys for the test [MWTAG19]\r\n", MW.GetScriptSource(RuntimeDevice.ScriptPath));
			});
		}
	}
}
